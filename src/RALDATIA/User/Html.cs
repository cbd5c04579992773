/*
 * Builds HTML fragments for list and product pages: a pager made of li links around the current
 * page, and category link panels grouped by department. The pager is computed fresh on every call.
 * The three panel builders first look up a local cache by a string key; on a miss they build the
 * markup from ProductProperty data and store it for reuse. Display text is HTML-encoded and
 * property ids are URL-encoded before they enter the markup. A null lookup result returns an empty
 * string, and that case is not cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace RALDATIA.User
{
    /// <summary>
    /// 生成分页html
    /// </summary>
    public class Html
    {

        /// <summary>
        /// 获取分页html
        /// </summary>
        /// <param name="pagesCount">页数</param>
        /// <param name="curIndex">当前页索引(0开始)</param>
        /// <param name="showCount">显示页数</param>
        /// <param name="preCount">当前页前显示页数</param>
        /// <param name="format">连接地址格式，如"a-{0}.html"</param>
        public static string GetPages(int pagesCount, int curIndex, int showCount, int preCount, string format)
        {
            // curIndex is zero-based, and an index outside 0 to pagesCount-1 yields no pager. This
            // also covers a pagesCount of zero or less.
            if (curIndex < 0 || curIndex > pagesCount - 1)
                return "";

            // The window has showCount slots: preCount pages before the current page, the current
            // page, and nextCount pages after it. Slots one side cannot fill move to the other
            // side. Example with pagesCount=10, curIndex=5, showCount=7, preCount=3: nextCount=3,
            // prevShown=3, nextShown=3, startIndex=2 and endIndex=8, so pages 3 to 9 are shown.
            int nextCount = showCount - preCount - 1;
            // Near the start there are fewer earlier pages than preCount, so only those are
            // counted; for example, curIndex=1 gives prevShown=1.
            int prevShown = curIndex > preCount - 1 ? preCount : curIndex;
            int nextShown = (nextCount + curIndex) >= pagesCount - 1 ? pagesCount - curIndex - 1 : nextCount;
            // Unused slots after the current page (nextCount-nextShown) push the window backward,
            // clamped at index 0. With curIndex=1 and the other values above, startIndex=0 and
            // endIndex=6, so seven pages still show.
            int startIndex = (prevShown + (nextCount - nextShown)) >= (curIndex + 1) ? 0 : curIndex - (prevShown + nextCount - nextShown);
            // Unused slots before the current page (preCount-prevShown) push the window forward,
            // clamped at the last index.
            int endIndex = (nextShown + preCount - prevShown + curIndex) > pagesCount - 1 ? pagesCount - 1 : nextShown + preCount - prevShown + curIndex;
            string html = "";
            // The format string takes 1-based page numbers, so the previous page of zero-based
            // curIndex is page number curIndex.
            if (curIndex > 0)
            {
                html += "<li><a class=\"next\" href=\"" + string.Format(format, curIndex) + "\">上一页</a></li>";

                // A link to page 1 is added when the window does not already start there. The
                // ellipsis follows only when at least one page lies between page 1 and the window.
                if (startIndex > 0)
                    html += "<li><a href=\"" + string.Format(format, 1) + "\">1</a></li>";

                if (startIndex > 1)
                    html += "<li>...</li>";
            }
            else
            {
                // On the first page the previous link goes nowhere and is styled lastNone.
                html += "<li><a href=\"javascript:void(0);\" class=\"lastNone\">上一页</a></li>";
            }

            // Window pages before the current one: i is zero-based, while the label and link use
            // i+1.
            for (int i = startIndex; i < curIndex; i++)
            {
                html += "<li><a class=\"next\" href=\"" + string.Format(format, i + 1) + "\">" + (i + 1).ToString() + "</a></li>";
            }

            // The current page is shown as a non-navigating item styled pageChoose.
            html += "<li><a href=\"javascript:void(0);\" class=\"pageChoose\">" + (curIndex + 1).ToString() + "</a></li>";

            for (int i = curIndex + 1; i <= endIndex; i++)
            {
                html += "<li><a class=\"next\" href=\"" + string.Format(format, i + 1) + "\">" + (i + 1).ToString() + "</a></li>";
            }
            if (curIndex + 1 < pagesCount)
            {
                // The ellipsis appears only when at least one page lies between endIndex and the
                // last page. In the example, endIndex=8 of 10 pages gives no ellipsis but still
                // adds a link to page 10.
                if (endIndex < pagesCount - 2)
                {
                    html += "<li>...</li>";
                }
                if (endIndex < pagesCount - 1)
                    html += "<li><a href=\"" + string.Format(format, pagesCount) + "\" class=\"next\">" + (pagesCount).ToString() + "</a></li>";

                // The next page number is curIndex+2 because the format takes 1-based numbers.
                html += "<li><a href=\"" + string.Format(format, (curIndex + 2)) + "\" class=\"next\">下一页</a></li>";
            }
            else
            {
                // On the last page the next link goes nowhere and is styled lastNone.
                html += "<li><a href=\"javascript:void(0);\" class=\"lastNone\">下一页</a></li>";
            }

            return html;

        }

        /// <summary>
        /// 生成排序搜索的html
        /// </summary>
        public static string GetNavSortHtml(string curSortID, string sort, string value)
        {
            // The cache key combines sort, value and the current sort. A null result means a
            // miss and triggers a rebuild.
            string html = RALDATIA.Common.LocalCache.GetLocalCache<string>("LIST_SORT_" + sort + "_" + value + "_" + curSortID);
            // On a miss, the heading and link base depend on sort. "nav" looks up a nav name and
            // keeps the value as the nav parameter; any other sort looks up a property name and
            // links use nav=n.
            if (html == null)
            {
                string top = String.Empty;
                string url = "/nav.aspx?nav=" + HttpUtility.UrlEncode(value);
                if (sort == "nav")
                {
                    top = RALDATIA.DAO.ProductProperty.GetNavName(value);
                    url = "/nav.aspx?nav=" + HttpUtility.UrlEncode(value);
                }
                else
                {
                    url = "/nav.aspx?nav=n";
                    top = RALDATIA.DAO.ProductProperty.GetPropertyName(value);
                }
                // An unknown name returns empty markup without caching it, so the next call
                // queries again.
                if (top == null) return "";
                StringBuilder sb = new StringBuilder();
                sb.Append("<div id=\"sort_left\">");
                sb.Append("<h2>" + HttpUtility.HtmlEncode(top) + "</h2>");
                // The returned dictionary maps "DEPT" to the group headings, and "DEPT:" plus a
                // group id to that group's entries. The indexer throws KeyNotFoundException if
                // either key is absent.
                Dictionary<string, List<RALDATIA.Model.ProdProperty>> sortDic = RALDATIA.DAO.ProductProperty.GetNavSort(sort.ToUpper(), value);
                for (int i = 0; i < sortDic["DEPT"].Count; i++)
                {
                    sb.Append("<dl>");
                    sb.Append("<dt>" + HttpUtility.HtmlEncode(sortDic["DEPT"][i].PropertyValue) + "</dt>");
                    sb.Append("<dd>");
                    List<RALDATIA.Model.ProdProperty> deptProps = sortDic["DEPT:" + sortDic["DEPT"][i].PropertyID];
                    for (int j = 0; j < deptProps.Count; j++)
                    {
                        // The entry whose id equals curSortID gets class sel. Because curSortID is
                        // part of the cache key, each selection is cached separately.
                        if (curSortID == deptProps[j].PropertyID)
                            sb.Append("<a class=\"sel\" href=\"" + url + "&sort=" + HttpUtility.UrlEncode(deptProps[j].PropertyID) + "\">" + HttpUtility.HtmlEncode(deptProps[j].PropertyValue) + "</a>");
                        else
                            sb.Append("<a href=\"" + url + "&sort=" + HttpUtility.UrlEncode(deptProps[j].PropertyID) + "\">" + HttpUtility.HtmlEncode(deptProps[j].PropertyValue) + "</a>");
                    }
                    sb.Append("<br class=\"clear\" />");
                    sb.Append("</dd>");
                    sb.Append("</dl>");

                }
                sb.Append("</div>");
                html = sb.ToString();
                // Stored under the same key used for the lookup above, with the value 10 passed to
                // SetLocalCache.
                RALDATIA.Common.LocalCache.SetLocalCache("LIST_SORT_" + sort + "_" + value + "_" + curSortID, html, 10);
            }
            return html;
        }

        /// <summary>
        /// 生成品牌列表
        /// </summary>
        /// <param name="sortID">品牌id</param>
        public static string GetSortHtml(string sortID)
        {
            // Same department-grouped panel as GetNavSortHtml, but keyed only by sortID, always
            // queried with "SORT", and with no selected-entry marking.
            string html = RALDATIA.Common.LocalCache.GetLocalCache<string>("LIST_SORT_" + sortID);
            if (html == null)
            {
                string top = RALDATIA.DAO.ProductProperty.GetPropertyName(sortID);
                if (top == null) return "";
                StringBuilder sb = new StringBuilder();

                sb.Append("<div id=\"sort_left\">");
                sb.Append("<h2>" + HttpUtility.HtmlEncode(top) + "</h2>");
                Dictionary<string, List<RALDATIA.Model.ProdProperty>> sortDic = RALDATIA.DAO.ProductProperty.GetNavSort("SORT", sortID);
                // Each link appends &sort= and the URL-encoded property id to this base.
                string baseUrl = "nav.aspx?";
                for (int i = 0; i < sortDic["DEPT"].Count; i++)
                {
                    sb.Append("<dl>");
                    sb.Append("<dt>" + HttpUtility.HtmlEncode(sortDic["DEPT"][i].PropertyValue) + "</dt>");
                    sb.Append("<dd>");
                    List<RALDATIA.Model.ProdProperty> deptProps = sortDic["DEPT:" + sortDic["DEPT"][i].PropertyID];
                    for (int j = 0; j < deptProps.Count; j++)
                    {
                        sb.Append("<a href=\"" + baseUrl + "&sort=" + HttpUtility.UrlEncode(deptProps[j].PropertyID) + "\">" + HttpUtility.HtmlEncode(deptProps[j].PropertyValue) + "</a>");
                    }
                    sb.Append("</dd>");
                    sb.Append("</dl>");

                }
                sb.Append("</div>");
                html = sb.ToString();
                RALDATIA.Common.LocalCache.SetLocalCache("LIST_SORT_" + sortID, html, 10);
            }
            return html;
        }

        /// <summary>
        /// 商品详细页 品牌分类html代码
        /// </summary>
        /// <param name="sortid">品牌id</param>
        /// <param name="sortName">品牌名</param>
        public static string GetProdSortHtml(string sortid, string sortName)
        {
            // Builds a flat list of related categories for the product page, cached under
            // PRODUCT_SORT_ plus sortid.
            string html = RALDATIA.Common.LocalCache.GetLocalCache<string>("PRODUCT_SORT_" + sortid);
            if (html == null)
            {
                List<RALDATIA.Model.ProdProperty> listProdSort = RALDATIA.DAO.ProductProperty.GetProductSort(sortid);
                // A null list gives empty markup and is not cached. An empty list still yields the
                // heading and an empty ul, and that markup is cached.
                if (listProdSort == null) return "";

                StringBuilder sb = new StringBuilder();

                sb.Append("<div class=\"goods_fenlei\">");
                sb.Append("<div class=\"goods_fenleibj\">" + HttpUtility.HtmlEncode(sortName) + "相关分类</div>");
                sb.Append("<div class=\"goods_fenleili\">");
                sb.Append("<ul>");
                for (int i = 0; i < listProdSort.Count; i++)
                {
                    // Each category links to /nav.aspx with its URL-encoded id as the sort
                    // parameter.
                    sb.Append("<li><a href=\"/nav.aspx?sort=" + HttpUtility.UrlEncode(listProdSort[i].PropertyID) + "\" >" + HttpUtility.HtmlEncode(listProdSort[i].PropertyValue) + "</a></li>");
                }
                sb.Append("</ul>");
                sb.Append("</div>");
                sb.Append("</div>");
                html = sb.ToString();
                RALDATIA.Common.LocalCache.SetLocalCache("PRODUCT_SORT_" + sortid, html, 10);
            }
            return html;
        }
    }
}
