/*
 * Turns the query string of the product listing page into filter values, links and a search
 * object. The constructor reads each parameter with "n" standing for absent, normalizes the sort
 * and paging values, then collects the active filters into NavList in a fixed order. PageHref and
 * the link builders below walk NavList to rebuild query strings, so they depend on the constructor
 * having run. GetNavHtml, PageTitle and GetBFDCategory look up display names for the nav and the
 * dotted sort path through ProductProperty.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using RALDATIA.Common;
using RALDATIA.DAO;
using RALDATIA.Model;
using RALDATIA.Business;
using System.Collections.Generic;

public class NavReqest
{
    System.Web.HttpRequest _Request;

    private System.Web.HttpRequest Request
    {
        get { return _Request; }
        set { _Request = value; }
    }

    private string _PageHref;

    /// <summary>
    /// 查询链接
    /// </summary>
    public string PageHref
    {
        get { return _PageHref; }
        private set { _PageHref = value; }
    }


    /// <summary>
    /// 标题
    /// </summary>
    public string PageTitle
    {
        get
        {
            // The sort property wins over the nav, so a request with both nav and sort is titled
            // by the sort's name.
            if (SortID != "n")
            {
                return RALDATIA.DAO.ProductProperty.GetPropertyName(SortID);
            }
            else if (NavID != "n")
            {
                return RALDATIA.DAO.ProductProperty.GetNavName(NavID);
            }
            else
            {
                return "休闲食品 保健食品";
            }
        }
    }



    private int _Page;

    /// <summary>
    /// 当前页
    /// </summary>
    public int Page
    {
        get { return _Page; }
        private set { _Page = value; }
    }

    private string _NavID;

    public string NavID
    {
        get { return _NavID; }
        set { _NavID = value; }
    }

    private string _BrandID;
    /// <summary>
    /// 品牌标识
    /// </summary>
    public string BrandID
    {
        get { return _BrandID; }
        set { _BrandID = value; }
    }

    private string _SortID;
    /// <summary>
    /// 属性标识
    /// </summary>
    public string SortID
    {
        get { return _SortID; }
        set { _SortID = value; }
    }

    private string _PriceRang;
    /// <summary>
    /// 价格区间 15-100
    /// </summary>
    public string PriceRang
    {
        get { return _PriceRang; }
        set { _PriceRang = value; }
    }

    private string _SortOrder;
    /// <summary>
    /// 排序标识
    /// </summary>
    public string SortOrder
    {
        get { return _SortOrder; }
        private set { _SortOrder = value; }
    }

    private string _Direction;

    /// <summary>
    /// 排序方向
    /// </summary>
    public string Direction
    {
        get { return _Direction; }
        private set { _Direction = value; }
    }

    private string _KeyWord;
    /// <summary>
    /// 查询条件
    /// </summary>
    public string KeyWord
    {
        get { return _KeyWord; }
        set { _KeyWord = value; }
    }

    /// <summary>
    /// The active filters as tag/value pairs in the order sort, price, brand, s. Every href builder
    /// appends them in this order.
    /// </summary>
    private List<ProdProperty> NavList = new List<ProdProperty>();

    public NavReqest(System.Web.HttpRequest request)
    {
        // Request must be set before any GetRequestValue call, because that method reads the query
        // string through it.
        this.Request = request;
        NavID = GetRequestValue("nav", "n");
        BrandID = GetRequestValue("brand", "n");
        PriceRang = GetRequestValue("price", "n");
        SortOrder = GetRequestValue("order", "n");
        Direction = GetRequestValue("dic", "n");
        KeyWord = GetRequestValue("s", "n");

        // Only a real keyword is decoded, so the "n" marker is never touched.
        if (KeyWord != "n")
        {
            KeyWord = HttpUtility.UrlDecode(KeyWord);
        }

        // Sort paths arrive with dashes and are kept with dots, e.g. sort=12-3-5 becomes "12.3.5".
        // GetNavHtml, GetSortLengh and GetBFDCategory split on the dot.
        SortID = GetRequestValue("sort", "n").Replace('-', '.');

        // Any missing or unknown value falls back to "0", so SortOrder is always "0", "1" or "2"
        // and Direction is always "0" or "1".
        if (SortOrder == "n" || (SortOrder != "0" && SortOrder != "1" && SortOrder != "2"))
            SortOrder = "0";
        if (Direction == "n" || (Direction != "0" && Direction != "1"))
            Direction = "0";

        // Must run after all the filter fields above are read, and before PageHref is built from
        // NavList.
        InitSort();

        string page = request.QueryString["page"];
        Page = 1;
        // A page that is missing, non-numeric, zero or negative gives page 1, e.g. page=-3 gives
        // 1.
        if (Verify.IsNumber(page))
        {
            Page = int.Parse(page);

            if (Page <= 0)
                Page = 1;
        }

        // The base link carries nav plus every active filter but no page, order or dic. For nav=5,
        // sort=1.2 and brand=7 it is "/nav.aspx?nav=5&sort=1.2&brand=7".
        PageHref = "/nav.aspx?nav=" + HttpUtility.UrlEncode(NavID);

        for (int i = 0; i < NavList.Count; i++)
        {
            PageHref += GetPropertyUrl(NavList[i].TagName, NavList[i].PropertyID);
        }
    }

    /// <summary>
    /// 按照原始的排序添加过滤器
    /// </summary>
    private void InitSort()
    {
        // Only filters that are present are added, in this order. Reordering these checks changes
        // the parameter order of every generated link.
        if (SortID != "n")
        {
            NavList.Add(new ProdProperty("sort", SortID, string.Empty));
        }
        if (PriceRang != "n")
        {
            NavList.Add(new ProdProperty("price", PriceRang, string.Empty));
        }
        if (BrandID != "n")
        {
            NavList.Add(new ProdProperty("brand", BrandID, string.Empty));
        }
        if (KeyWord != "n")
        {
            NavList.Add(new ProdProperty("s", KeyWord, string.Empty));
        }
    }

    private string GetPropertyUrl(string name, string value)
    {
        // The value is URL-encoded and the name is not, so names must already be valid in a query
        // string.
        return "&" + name + "=" + HttpUtility.UrlEncode(value);
    }

    /// <summary>
    /// 定义查询导航栏
    /// </summary>
    public string GetNavHtml()
    {
        string html = string.Empty;
        string href = "/nav.aspx?";

        // A keyword search gives a single link with the keyword, and the nav and sort breadcrumb
        // is skipped.
        if (KeyWord != "n")
        {
            href += "&s=" + HttpUtility.UrlEncode(KeyWord);

            html += "<a href=\"" + href + "\">" + HttpUtility.HtmlEncode(KeyWord) + "</a>";
            return html;
        }

        if (NavID == "n" && SortID == "n")
            return "";

        string navName = RALDATIA.DAO.ProductProperty.GetNavName(NavID);

        // With a nav and no sort, the bare nav name is returned without a link.
        if (NavID != "n" && SortID == "n")
            return navName;

        if (NavID != "n")
        {
            href += GetPropertyUrl("nav", NavID);
            html += "<a href=\"" + href + "\">" + navName + "</a>&nbsp;&gt;&nbsp;";
        }

        // Each level adds a segment to the prefix, so "1.2.3" looks up "1", then "1.2", then
        // "1.2.3".
        string[] ids = SortID.Split('.');

        string _ID = string.Empty;
        for (int i = 0; i < ids.Length; i++)
        {
            _ID += ids[i];
            string _Name = RALDATIA.DAO.ProductProperty.GetPropertyName(_ID);
            if (i < ids.Length - 1 && i < 2)
            {
                html += "<a href=\"" + href + "&sort=" + HttpUtility.UrlEncode(_ID) + "\">" + _Name + "</a>&nbsp;&gt;&nbsp;";
            }
            else
            {
                html += "&nbsp;" + _Name;
            }
            _ID += ".";
        }
        return html;
    }

    public string GetPageHrefFormat()
    {
        // Leaves "{0}" as a placeholder for string.Format to fill with a page number. Sort order
        // and direction are kept.
        return PageHref + "&page={0}&order=" + SortOrder + "&dic=" + Direction;
    }

    public string GetPageUrl(int page)
    {
        return PageHref + "&page=" + page + "&order=" + SortOrder + "&dic=" + Direction;
    }

    public string GetExclueHref(string properyName)
    {
        // Drops the filter whose tag equals properyName. With sort and price active, "price" gives
        // "nav.aspx?nav=5&sort=1.2". No page or order parameters are added.
        string href = "nav.aspx?nav=" + HttpUtility.UrlEncode(NavID);

        for (int i = 0; i < NavList.Count; i++)
        {
            if (properyName == NavList[i].TagName)
                continue;

            href += GetPropertyUrl(NavList[i].TagName, NavList[i].PropertyID);
        }
        return href;
    }

    public string ReplaceHref(string properyName, string properyID)
    {
        string href = "nav.aspx?nav=" + HttpUtility.UrlEncode(NavID);

        for (int i = 0; i < NavList.Count; i++)
        {
            // Only a filter that is already active gets its value swapped. If no entry has this
            // tag, the new value is not added.
            if (properyName == NavList[i].TagName)
            {
                href += GetPropertyUrl(properyName, properyID);
            }
            else
            {
                href += GetPropertyUrl(NavList[i].TagName, NavList[i].PropertyID);
            }
        }
        return href;
    }

    public string GetSortHref(string sort)
    {
        string href = "nav.aspx?nav=" + HttpUtility.UrlEncode(NavID);

        for (int i = 0; i < NavList.Count; i++)
        {
            // Puts the given sort path in place of the current one. When no sort filter is active,
            // the link has no sort parameter.
            if ("sort" == NavList[i].TagName)
            {
                href += GetPropertyUrl(NavList[i].TagName, sort);
            }
            else
            {
                href += GetPropertyUrl(NavList[i].TagName, NavList[i].PropertyID);
            }
        }
        return href;
    }

    public string GetHrefExt(string tagName, string value)
    {
        // The value is appended as given, without the URL-encoding that GetPropertyUrl applies.
        return PageHref + "&" + tagName + "=" + value;
    }

    public string GetSortLengh(int length)
    {
        // Cuts the sort path to its first length levels, e.g. "1.2.3" with length 2 gives "1.2". A
        // length larger than the depth returns the whole path, and zero gives an empty string.
        string[] ids = SortID.Split('.');
        if (length > ids.Length)
            return SortID;

        string result = string.Empty;
        for (int i = 0; i < length; i++)
        {
            result += ids[i] + ".";
        }
        return result.TrimEnd('.');
    }

    public ProductSearch GetProductSearch()
    {
        ProductSearch search = new ProductSearch();

        // Maps each present filter to a search field. The keyword goes through AddKeyword instead
        // of AddQuery.
        if (NavID != "n")
        {
            search.AddQuery("NAV", NavID);
        }
        if (SortID != "n")
        {
            search.AddQuery("SORT", SortID);
        }
        if (PriceRang != "n")
        {
            search.AddQuery("PRICE", PriceRang);
        }
        if (BrandID != "n")
        {
            search.AddQuery("BRAND", BrandID);
        }
        if (KeyWord != "n")
        {
            search.AddKeyword(KeyWord);
        }

        return search;
    }

    /// <summary>
    /// 获取request值
    /// </summary>
    public string GetRequestValue(string name, string defaultValue)
    {
        // Null and empty parameters both give the default.
        if (string.IsNullOrEmpty(Request.QueryString[name]))
            return defaultValue;
        else
            return Request.QueryString[name];
    }

    /// <summary>
    /// 获取百分点统计的分类名称
    /// </summary>
    public string GetBFDCategory()
    {
        // Builds a bracketed, quoted list of names, e.g. "['Snacks','Nuts']". Levels with no name
        // are skipped, and with no names at all the result is "[]".
        string category = "[";
        if (NavID != "n")
        {
            string navName = RALDATIA.DAO.ProductProperty.GetNavName(NavID);
            if (!string.IsNullOrEmpty(navName))
            {
                category += "'" + navName + "',";
            }
        }

        if (SortID != "n")
        {
            string[] ids = SortID.Split('.');
            string _ID = string.Empty;
            for (int i = 0; i < ids.Length; i++)
            {
                _ID += ids[i];
                string _Name = RALDATIA.DAO.ProductProperty.GetPropertyName(_ID);
                if (string.IsNullOrEmpty(_Name))
                {
                    _ID += ".";
                    continue;
                }
                category += "'" + _Name + "',";
                _ID += ".";
            }
        }
        // Removes the comma left after the last name before closing the bracket.
        category = category.TrimEnd(',') + "]";

        return category;
    }
}
