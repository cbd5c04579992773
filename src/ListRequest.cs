/*
 * Turns the query-string filters of a product list page into a product search, runs that search
 * once in the constructor, and then builds the page title, breadcrumb, category tag list, side
 * menu and filter links from the same stored values. A filter that is absent holds the placeholder
 * "n", and every method tests whether a filter is present by comparing against that placeholder.
 * Most links share one ten-slot URL pattern. Each link builder copies the current values, replaces
 * one slot and sets the page back to 1, except the pager pattern, which leaves the page slot open.
 * Titles and links rely on fields the constructor fills, so the constructor must finish first.
 */
using System;
using System.Text;

using System.Web;
using System.Xml.XPath;
using System.Collections.Generic;

using RALDATIA.DAO;
using RALDATIA.Cofig;
using RALDATIA.Common;
using RALDATIA.Business;

/// <summary>
/// 列表页，请求对象，负责筛选条件，查询数据
/// </summary>
public class ListRequest
{

    #region 字段及属性定义
    /// <summary>
    /// 产品搜索服务
    /// </summary>
    public ProductSearchV2 PS { get; set; }
    /// <summary>
    /// 分类ID,拼接用的ID
    /// </summary>
    public string FullSortID { get; set; }
    /// <summary>
    /// 返回的数据
    /// </summary>
    public List<ProductInfo> ProductList { get; set; }
    private System.Web.HttpRequest Request { get; set; }
    /// <summary>
    /// 当前URL
    /// </summary>
    public string PageUrl { get; set; }
    /// <summary>
    /// Navigation ID. It fills the first URL slot and, when present, adds its own search query and
    /// decides the page title.
    /// </summary>
    public string NavID { get; private set; }
    /// <summary>
    /// 分公司ID
    /// </summary>
    public string BranchID { get; private set; }
    /// <summary>
    /// 部门ID
    /// </summary>
    public string DepartmentID { get; private set; }
    /// <summary>
    /// 分类ID
    /// </summary>
    public string SortID { get; private set; }
    /// <summary>
    /// 二级分类ID
    /// </summary>
    public string SubSortID { get; private set; }
    /// <summary>
    /// 当前页码
    /// </summary>
    public int PageNumber { get; private set; }
    /// <summary>
    /// 排序方式
    /// </summary>
    public int SortIndex { get; private set; }
    /// <summary>
    /// 搜索关键字
    /// </summary>
    public string KeyWord { get; private set; }
    /// <summary>
    /// 品牌ID
    /// </summary>
    public string BrandID { get; set; }
    /// <summary>
    /// 价格区间
    /// </summary>
    public string PriceSection { get; set; }
    /// <summary>
    /// 产品数
    /// </summary>
    public int ProductCount;
    /// <summary>
    /// Receives the page count from the same search call that fills ProductCount, which asks for 20
    /// products per page.
    /// </summary>
    public int PageCount;
    /// <summary>
    /// Joins the four category levels in the order branch, department, sort, sub-sort; with only
    /// branch 3 set the result is "3-n-n-n".
    /// </summary>
    private static string sortFormate = "{0}-{1}-{2}-{3}";
    /// <summary>
    /// Slots in order: nav, branch, department, sort, sub-sort, sort order, brand, price, keyword,
    /// page. For example, branch 3, department 12, sort order 1, page 2 and nothing else gives
    /// "/products/n-3-12-n-n-1-n-n-n-p2.html". Every call must pass all ten values, or
    /// string.Format throws FormatException.
    /// </summary>
    private static string urlFormate = "/products/{0}-{1}-{2}-{3}-{4}-{5}-{6}-{7}-{8}-p{9}.html";
    /// <summary>
    /// Placeholder for an absent filter. It is also written literally into every unused URL slot.
    /// </summary>
    private static string NullParamter = "n";

    #endregion

    #region 构造函数

    public ListRequest(HttpRequest request)
    {
        Request = request;

        // Each text filter is read with NullParamter as the second argument, and all later
        // presence checks compare against this same string, so the two must stay in step. The
        // branch value is read under the key "brach".
        NavID = Utility.FwRequest("nav", NullParamter);
        BranchID = Utility.FwRequest("brach", NullParamter);
        DepartmentID = Utility.FwRequest("dept", NullParamter);
        SortID = Utility.FwRequest("sort", NullParamter);
        SubSortID = Utility.FwRequest("subsort", NullParamter);

        // Sort order and page are read as numbers, with 1 as the second argument.
        SortIndex = Utility.FwRequest("sortby", 1);
        // PageNumber is 1-based; the search later receives PageNumber - 1, so page 1 asks for
        // index 0.
        PageNumber = Utility.FwRequest("page", 1);
        KeyWord = Utility.FwRequest("keyword", ListRequest.NullParamter);

        BrandID = Utility.FwRequest("brand", ListRequest.NullParamter);
        PriceSection = Utility.FwRequest("price", ListRequest.NullParamter);

        //拼接分类ID
        FullSortID = string.Format(ListRequest.sortFormate, BranchID, DepartmentID, SortID, SubSortID);

        // The category query is added even when all four levels are absent, in which case it
        // carries "n-n-n-n". The keyword, brand, price and nav queries are added only when
        // present. All queries are added before ExcuteSearch runs, and results are read only after
        // it.
        PS = new ProductSearchV2();
        //加入搜索关键字
        if (KeyWord != ListRequest.NullParamter)
        { PS.AddKeyword(KeyWord); }

        //加入分类查询
        PS.AddQuery("S", FullSortID);

        //加入品牌查询
        if (BrandID != ListRequest.NullParamter)
        { PS.AddQuery("B", BrandID); }

        //加入价格查询
        if (PriceSection != ListRequest.NullParamter)
        { PS.AddQuery("P", PriceSection); }

        //加入专场查询
        if (NavID != NullParamter)
        { PS.AddQuery("N", NavID); }

        //执行搜索
        PS.ExcuteSearch();

        //获取搜索结果
        ProductList = PS.GetSearchResult(PageNumber - 1, 20, SortIndex, out ProductCount, out PageCount);

        //获取当前链接
        PageUrl = string.Format(urlFormate, NavID, BranchID, DepartmentID, SortID, SubSortID, SortIndex, BrandID, PriceSection, KeyWord, PageNumber);
    }

    #endregion

    /// <summary>
    /// 列表页标题
    /// </summary>
    public string PageTitle
    {
        // Title priority is the nav name first, then the name of the full category path, then a
        // fixed slogan. "n-n-n-n" is the FullSortID when no category level is set.
        get
        {
            if (NavID != NullParamter)
            { return ProductPropertyV2.GetNavName(NavID); }
            else if (FullSortID != "n-n-n-n")
            { return ProductPropertyV2.GetSortName(FullSortID); }
            else
            { return "最全的优质食品、农产品销售平台"; }
        }
    }

    #region 路径引导

    /// <summary>
    /// 获取搜索关键词的导航数据
    /// </summary>
    /// <param name="keyword"></param>
    /// <returns></returns>
    private string[] GetSearchUrl(string keyword)
    {
        // Builds a keyword-only link: nav and all category slots are reset to the placeholder,
        // sort order, brand and price are kept, and the page returns to 1.
        string sortUrl = string.Format(urlFormate, NullParamter, NullParamter, NullParamter, NullParamter, NullParamter, SortIndex, BrandID, PriceSection, keyword, 1);
        return new string[] { keyword, sortUrl };
    }

    /// <summary>
    /// 获取分类对应的导航数组
    /// </summary>
    /// <param name="keyword"></param>
    /// <param name="branchID"></param>
    /// <param name="deptID"></param>
    /// <param name="sortID"></param>
    /// <param name="subsortID"></param>
    /// <returns></returns>
    private string[] GetSortUrl(string keyword, string branchID, string deptID, string sortID, string subsortID)
    {
        // Looks up the name of the category path given by the four levels. When no name is found
        // the method returns null, so the caller drops that level.
        string fullSortID = string.Format(ListRequest.sortFormate, branchID, deptID, sortID, subsortID);
        string sortName = ProductPropertyV2.GetSortName(fullSortID);
        if (string.IsNullOrEmpty(sortName)) { return null; }

        // The link keeps the current nav, sort order, brand and price and starts at page 1.
        string sortUrl = string.Format(urlFormate, NavID, branchID, deptID, sortID, subsortID, SortIndex, BrandID, PriceSection, keyword, 1);

        return new string[] { sortName, sortUrl };
    }

    /// <summary>
    /// 获取位置导航信息
    /// </summary>
    /// <returns></returns>
    public string GetNavHtml()
    {
        // Breadcrumb entries are built one level at a time, each including the levels above it.
        // With branch 3 and department 12, the entries are for "3-n-n-n" and then "3-12-n-n".
        List<string[]> arr = new List<string[]>();
        string[] tmp;
        if (BranchID != NullParamter)
        {
            tmp = GetSortUrl(KeyWord, BranchID, NullParamter, NullParamter, NullParamter);
            if (tmp != null) { arr.Add(tmp); }
        }

        if (DepartmentID != NullParamter)
        {
            tmp = GetSortUrl(KeyWord, BranchID, DepartmentID, NullParamter, NullParamter);
            if (tmp != null) { arr.Add(tmp); }
        }

        if (SortID != NullParamter)
        {
            tmp = GetSortUrl(KeyWord, BranchID, DepartmentID, SortID, NullParamter);
            if (tmp != null) { arr.Add(tmp); }
        }

        if (SubSortID != NullParamter)
        {
            tmp = GetSortUrl(KeyWord, BranchID, DepartmentID, SortID, SubSortID);
            if (tmp != null) { arr.Add(tmp); }
        }
        // When no level yields a name, the fixed text for all categories is returned.
        if (arr.Count == 0) return "全部分类";
        string html = string.Empty;
        for (int i = 0; i < arr.Count; i++)
        {
            // Every entry except the last becomes a link followed by a " > " separator, and the
            // last, the current level, is plain text. For entries A and B the result is a link to
            // A, the separator, then B.
            if (i < arr.Count - 1)
            { html += "<a href=\"" + HttpUtility.HtmlAttributeEncode(arr[i][1]) + "\">" + arr[i][0] + "</a>&nbsp;&gt;&nbsp;"; }
            else
            { html += arr[i][0]; }
        }
        return html;
    }

    /// <summary>
    /// 构造完整链接
    /// </summary>
    /// <param name="branchID"></param>
    /// <param name="deptID"></param>
    /// <param name="sortID"></param>
    /// <param name="subsortID"></param>
    /// <param name="keyWord"></param>
    /// <param name="page"></param>
    /// <returns></returns>
    private string FormatUrl(string navID, string branchID, string deptID, string sortID, string subsortID, string keyWord, int page)
    {
        // Shared by the overloads below. Sort order, brand and price come from the current request
        // in every case.
        return string.Format(urlFormate, navID, branchID, deptID, sortID, subsortID, SortIndex, BrandID, PriceSection, keyWord, page);
    }

    /// <summary>
    /// 构建搜索链接
    /// </summary>
    /// <param name="keyword"></param>
    /// <returns></returns>
    private string FormateSearchUrl(string keyword)
    { return this.FormatUrl(NullParamter, NullParamter, NullParamter, NullParamter, NullParamter, keyword, 1); }

    /// <summary>
    /// 构建分公司链接
    /// </summary>
    /// <param name="brachID"></param>
    /// <returns></returns>
    private string FormatUrl(string keyword, string brachID)
    { return this.FormatUrl(brachID, NullParamter, NullParamter, NullParamter, NullParamter, keyword, 1); }
    /// <summary>
    /// 构建部门链接
    /// </summary>
    /// <param name="brachID"></param>
    /// <param name="deptID"></param>
    /// <returns></returns>
    private string FormatUrl(string keyword, string brachID, string deptID)
    { return this.FormatUrl(brachID, deptID, NullParamter, NullParamter, NullParamter, keyword, 1); }

    #endregion

    /// <summary>
    /// 获取页面超链接格式
    /// </summary>
    /// <returns></returns>
    public string GetPageHrefFormat()
    {
        // Leaves the literal text "{0}" in the page slot so a pager can format each page number
        // into it. string.Format does not re-read placeholders inside its arguments, so the braces
        // survive and the pattern ends in "-p{0}.html".
        return string.Format(urlFormate, NavID, BranchID, DepartmentID, SortID, SubSortID, SortIndex, BrandID, PriceSection, KeyWord, "{0}");
    }

    /// <summary>
    /// 获取百分点分类字符串
    /// </summary>
    /// <returns></returns>
    public string GetBFDCategory()
    {
        // Builds a bracketed list of quoted names, nav first and then each category level from
        // branch down, such as ['Nav','Fruit','Apples']. A level with no name is skipped. The nav
        // name comes from ProductProperty and the level names from ProductPropertyV2.
        string bfdCategory = "[";
        string name;
        if (NavID != NullParamter)
        {
            name = ProductProperty.GetNavName(NavID);
            if (!string.IsNullOrEmpty(name))
            {
                bfdCategory += "'" + name + "',";
            }

        }
        string fullSort;
        if (BranchID != NullParamter)
        {
            fullSort = string.Format(ListRequest.sortFormate, BranchID, NullParamter, NullParamter, NullParamter);
            name = ProductPropertyV2.GetSortName(fullSort);
            if (!string.IsNullOrEmpty(name))
            {
                bfdCategory += "'" + name + "',";
            }
        }
        if (DepartmentID != NullParamter)
        {
            fullSort = string.Format(ListRequest.sortFormate, BranchID, DepartmentID, NullParamter, NullParamter);
            name = ProductPropertyV2.GetSortName(fullSort);
            if (!string.IsNullOrEmpty(name))
            {
                bfdCategory += "'" + name + "',";
            }
        }
        if (SortID != NullParamter)
        {
            fullSort = string.Format(ListRequest.sortFormate, BranchID, DepartmentID, SortID, NullParamter);
            name = ProductPropertyV2.GetSortName(fullSort);
            if (!string.IsNullOrEmpty(name))
            {
                bfdCategory += "'" + name + "',";
            }
        }
        if (SubSortID != NullParamter)
        {
            fullSort = string.Format(ListRequest.sortFormate, BranchID, DepartmentID, SortID, SubSortID);
            name = ProductPropertyV2.GetSortName(fullSort);
            if (!string.IsNullOrEmpty(name))
            {
                bfdCategory += "'" + name + "',";
            }
        }
        // Removes the comma left after the last name; with no names the result is "[]".
        bfdCategory = bfdCategory.TrimEnd(',') + "]";
        return bfdCategory;
    }

    /// <summary>
    /// 获取子分类链接
    /// </summary>
    /// <param name="subID"></param>
    /// <returns></returns>
    public string GetSubSortHref(string subID)
    {
        // Uses the shorter seven-slot form: nav, the given sub-category ID, sort order, brand,
        // price, keyword and page 1. The four category levels collapse into the single ID.
        return string.Format("/products/{0}-{1}-{2}-{3}-{4}-{5}-p{6}.html", NavID, subID, SortIndex, BrandID, PriceSection, KeyWord, 1);
    }

    /// <summary>
    /// 获取父分类链接
    /// </summary>
    /// <param name="subID"></param>
    /// <returns></returns>
    public string GetAllSubSortHref(string subID)
    {
        // Builds the current link with the sub-sort slot reset to the placeholder and the page set
        // to 1, which gives the parent level with every other filter kept.
        return string.Format(urlFormate, NavID, BranchID, DepartmentID, SortID, NullParamter, SortIndex, BrandID, PriceSection, KeyWord, 1);
    }

    /// <summary>
    /// 获取品牌链接
    /// </summary>
    /// <param name="brandID"></param>
    /// <returns></returns>
    public string GetBrandHref(string brandid)
    {
        // Replaces only the brand slot; the page goes back to 1.
        return string.Format(urlFormate, NavID, BranchID, DepartmentID, SortID, SubSortID, SortIndex, brandid, PriceSection, KeyWord, 1);
    }

    /// <summary>
    /// 获取价格链接
    /// </summary>
    /// <param name="p"></param>
    /// <returns></returns>
    public string GetPriceHref(string pid)
    {
        // Same as the brand link, but for the price slot.
        return string.Format(urlFormate, NavID, BranchID, DepartmentID, SortID, SubSortID, SortIndex, BrandID, pid, KeyWord, 1);

    }

    /// <summary>
    /// 获取排序链接
    /// </summary>
    /// <param name="sortBy"></param>
    /// <returns></returns>
    public string GetSortByHref(string sortBy)
    {
        // Same pattern for the sort-order slot. sortBy is a string here while SortIndex is an int,
        // and both format the same way.
        return string.Format(urlFormate, NavID, BranchID, DepartmentID, SortID, SubSortID, sortBy, BrandID, PriceSection, KeyWord, 1);

    }

    /// <summary>
    /// 获取专场分类
    /// </summary>
    /// <param name="curSortID">当前分类ID</param>
    /// <param name="sort">专场:n,分类:s</param>
    /// <param name="value"></param>
    /// <returns></returns>
    public string GetNavSortHtml(string curSortID, string sort, string value)
    {
        // The cache key combines sort, value and curSortID, so each highlighted entry gets its own
        // cached copy of the menu.
        string html = LocalCache.GetLocalCache<string>("LIST_SORT_" + sort + "_" + value + "_" + curSortID);
        if (html == null)
        {
            string name = string.Empty;
            if (sort == "n")
            {
                name = ProductPropertyV2.GetNavName(value);
            }
            else
            {
                name = ProductPropertyV2.GetSortName(value);
            }
            // A null name returns an empty string without caching, so the lookup repeats on every
            // call. An empty name still builds the menu.
            if (name == null) { return string.Empty; }
            StringBuilder strHtml = new StringBuilder();
            strHtml.Append("<div id=\"sort_left\">");
            strHtml.Append("<h2>" + name + "</h2>");
            // sort is upper-cased for the lookup, so "n" becomes "N". The dictionary must hold a
            // "DEPT" list of [id, name] pairs and a "DEPT:id" list for each of them, or the
            // indexer throws KeyNotFoundException.
            Dictionary<string, List<string[]>> sortDic = ProductPropertyV2.GetNavSort(sort.ToUpper(), value);
            for (int i = 0; i < sortDic["DEPT"].Count; i++)
            {
                strHtml.Append("<dl>");
                strHtml.Append("<dt>" + sortDic["DEPT"][i][1] + "</dt>");
                strHtml.Append("<dd>");
                List<string[]> sortList = sortDic["DEPT:" + sortDic["DEPT"][i][0]];
                for (int j = 0; j < sortList.Count; j++)
                {
                    // Menu links use the seven-slot form with only the category ID set, so
                    // choosing an entry drops keyword, brand, price and nav.
                    string href = string.Format("/products/{0}-{1}-{2}-{3}-{4}-{5}-p{6}.html", NullParamter, sortList[j][0], NullParamter, NullParamter, NullParamter, NullParamter, 1);
                    // The entry matching curSortID gets the "sel" class.
                    if (curSortID == sortList[j][0])
                    { strHtml.Append("<a class=\"sel\" href=\"" + href + "\">" + sortList[j][1] + "</a>"); }
                    else
                    { strHtml.Append("<a href=\"" + href + "\">" + sortList[j][1] + "</a>"); }
                }
                strHtml.Append("<br class=\"clear\" />");
                strHtml.Append("</dd>");
                strHtml.Append("</dl>");
            }
            strHtml.Append("</div>");
            html = strHtml.ToString();
            // Stored with 10 as the third argument. The cached string already includes the
            // highlight for curSortID.
            LocalCache.SetLocalCache("LIST_SORT_" + sort + "_" + value + "_" + curSortID, html, 10);
        }
        return html;

    }
}
