/*
 * Turns the product list page's query string into filter values, a base link and a product search.
 * The constructor reads each filter through GetRequestValue, which returns "n" for an absent or
 * empty parameter. InitSort then collects the filters that are set into NavList in the fixed order
 * nav, sort, price, brand, and PageHref is built from that list. The link builders, GetNavHtml and
 * GetProductSearch all read these values later, so they depend on the constructor having finished.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RALDATIA.DAO;
using RALDATIA.Common;
using RALDATIA.Model;
using RALDATIA.Business;

public class ListRequst
{
    /// <summary>
    /// Must be assigned before any GetRequestValue call, because that method reads the query string
    /// through this property.
    /// </summary>
    private HttpRequest Request { get; set; }

    //用于构造Href的UrlList
    private List<ProdProperty> NavList = new List<ProdProperty>();

    #region 公有属性

    /// <summary>
    /// 页数
    /// </summary>
    public int Page { get; private set; }
    /// <summary>
    /// 产品页面
    /// </summary>
    public string PageHref { get; private set; }
    /// <summary>
    /// 大类导航Html列表
    /// </summary>
    public string NavHtml { get; set; }
    /// <summary>
    /// 大类导航名称
    /// </summary>
    public string NavName { get; set; }
    /// <summary>
    /// 品牌名称
    /// </summary>
    public string BrandName { get; set; }
    /// <summary>
    /// 业务类型
    /// </summary>
    public string BranchName { get; set; }
    /// <summary>
    /// 部门名称
    /// </summary>
    public string DeptName { get; set; }
    /// <summary>
    /// 分类名称
    /// </summary>
    public string SortName { get; set; }
    /// <summary>
    /// 子分类名称
    /// </summary>
    public string SortSubName { get; set; }
    /// <summary>
    /// 价格区间名称
    /// </summary>
    public string PriceRangName { get; set; }

    /// <summary>
    /// 大类导航ID
    /// </summary>
    public string NavID { get; set; }
    /// <summary>
    /// 品牌ID
    /// </summary>
    public string BrandID { get; set; }
    /// <summary>
    /// 业务类型ID
    /// </summary>
    public string BranchID { get; set; }
    /// <summary>
    /// 部门ID
    /// </summary>
    public string DeptID { get; set; }
    /// <summary>
    /// 分类ID
    /// </summary>
    public string SortID { get; set; }
    /// <summary>
    /// 子分类ID
    /// </summary>
    public string SortSubID { get; set; }

    /// <summary>
    /// 价格区间
    /// </summary>
    public string PriceRang { get; set; }
    
    /// <summary>
    /// 排序方式
    /// </summary>
     public string SortOrder { get; private set; }
     /// <summary>
     /// 顺序方式
     /// </summary>
     public string Direction { get; private set; }

     #endregion

     /// <summary>
     /// 构造函数
     /// </summary>
     /// <param name="request"></param>
    public ListRequst(HttpRequest request)
    {
        Request = request;

        // A missing or empty parameter becomes "n", and every later check compares against that
        // exact string.
        NavID = this.GetRequestValue("nav", "n");
        BrandID = this.GetRequestValue("brand", "n");
        PriceRang = this.GetRequestValue("price", "n");
        SortOrder = this.GetRequestValue("order", "n");
        Direction = this.GetRequestValue("dic", "n");
        
        //以.替换-，以.作为链接符与分隔符
        SortID = this.GetRequestValue("sort", "n").Replace('-', '.');

        // Runs after all IDs are read and before PageHref is built, since the loop below walks the
        // NavList this call fills.
        InitSort();//SortIDArr为.号拼接

        string pageStr = request.QueryString["page"];
        // Page stays 1 unless Verify.IsNumber accepts the value; a parsed zero or negative number
        // is also reset to 1, so "page=0" gives page 1.
        Page = 1;
        if (Verify.IsNumber(pageStr))
        {
            Page = int.Parse(pageStr);
            if (Page <= 0) Page = 1;
        }

        // With nav=3 and brand=7 set, the result is "/list.aspx?&nav=3&brand=7"; the "&" right
        // after "?" comes from GetPropertyUrl.
        PageHref = "/list.aspx?";
        for (int i = 0; i < NavList.Count; i++)
            PageHref += GetPropertyUrl(NavList[i]);
    }

    /// <summary>
    /// 初始化条件
    /// </summary>
    private void InitSort()
    {
        // The order of these checks fixes the order of parameters in PageHref and in
        // GetExclueHref; the third argument of each entry is left empty.
        if (NavID != "n")
        {
            NavList.Add(new ProdProperty("nav", NavID, ""));
        }
        if (SortID!= "n")
        {
            NavList.Add(new ProdProperty("sort", SortID, ""));
        }
        if (PriceRang != "n")
        {            
            NavList.Add(new ProdProperty("price", PriceRang, ""));
        }
       
        if (BrandID != "n")
        {
            NavList.Add(new ProdProperty("brand", BrandID, ""));
        }
    }

    private string GetPropertyUrl(ProdProperty property)
    {
        // Only the value is URL-encoded and the tag name is written as is; the dots in a sort ID
        // such as "12.34" are left unencoded.
        return "&" + property.TagName + "=" + HttpUtility.UrlEncode(property.PropertyID);
    }

    private string GetPropertyUrl(string name, string value)
    {
        return "&" + name + "=" + HttpUtility.UrlEncode(value);
    }

    /// <summary>
    /// 导航html
    /// </summary>
    /// <returns></returns>
    public string GetNavHtml()
    {
        // href gains the nav filter only when a nav name is found, and the sort-level links below
        // reuse it, so without a nav they point to plain "/list.aspx?".
        string html = string.Empty;
        string href = "/list.aspx?";
        if (NavID != "n")
        {
            // Also stores the name in NavName for callers; a null name leaves the nav part out of
            // both the HTML and href.
            NavName = ProductProperty.GetNavName(NavID);
            if (NavName != null)
            {
                href += GetPropertyUrl("nav", NavID);
                html = html + "<a href=\"" + href + "\">" + NavName + "</a>";
            }
        }

        if (SortID != "n")
        {
            // Builds cumulative IDs for the breadcrumb, "12" then "12.34". Every level except the
            // last is a link, and all those links use the nav-only href. "&gt;" goes only between
            // two levels.
            string[] SortFilterIDArr = SortID.Split('.');
            string id = string.Empty;
            for (int i = 0; i < SortFilterIDArr.Length; i++)
            {
                id = id + SortFilterIDArr[i];
                string str = ProductProperty.GetPropertyName(id);
                if (i < SortFilterIDArr.Length - 1)
                {
                    html = html + (html.Length > 0 ? "&gt;" : "") + "<a href=\"" + href + "\">" + str + "</a>";
                }
                else
                {
                    html = html + (html.Length > 0 ? "&gt;" : "") + str;
                }

                id = id + ".";
            }
        }
       
        return html;
    }

    public string GetPageHrefFormat()
    {
    	// The {0} placeholder is left for the caller to fill with a page number through
    	// string.Format; when no order or dic parameter was given, both are written as "n".
    	return PageHref + "&page={0}&order=" + HttpUtility.UrlEncode(SortOrder) +"&dic=" + HttpUtility.UrlEncode(Direction);
    }

    public string GetExclueHref(string properyName)
    {
    	// Starts from "list.aspx?" without the leading slash that PageHref has; passing "brand"
    	// with nav=3 and brand=7 set gives "list.aspx?&nav=3".
    	string href = "list.aspx?";
    	for(int i = 0; i < NavList.Count; i++)
    	{
    		if(properyName == NavList[i].TagName)
    			continue;
    		href += GetPropertyUrl(NavList[i]);
    	}
    	return href;
    }

    public string GetHrefExt(string tagName, string value)
    {
        // Appends one more pair after every filter already in PageHref and removes nothing.
        return PageHref + "&" + tagName + "=" + HttpUtility.UrlEncode(value);
    }

    public ProductSearch GetProductSearch()
    {
    	// Uses the same "n" checks as InitSort but upper-case keys; SortID is passed in its dotted
    	// form.
    	ProductSearch search = new ProductSearch();
    	if(NavID != "n")
    	{
            search.AddQuery("NAV", NavID);
    	}
    	if(SortID != "n")
    	{
            search.AddQuery("SORT", SortID);
    	}
    	if(PriceRang != "n")
    	{
            search.AddQuery("PRICE", PriceRang);
    	}
    	if(BrandID != "n")
    	{
            search.AddQuery("BRAND", BrandID);

    	}
        return search;
    }
    /// <summary>
    /// 获取请求的值
    /// </summary>
    /// <param name="name"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public string GetRequestValue(string name,string defaultValue)
    {
        // Treats null and "" alike and answers both with defaultValue; any other value, including
        // whitespace, is returned unchanged.
        if (string.IsNullOrEmpty(Request.QueryString[name]))
            return defaultValue;
        return Request.QueryString[name];
    }

}
