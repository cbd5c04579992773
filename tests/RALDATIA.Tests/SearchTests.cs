/*
 * Integration tests of product search. A static constructor writes three products into the shop
 * database, loads the in-memory catalogue and rebuilds the searchd index before any test runs.
 * Each test then queries through ProductSearchV2, the legacy ProductSearch, or the request parsers
 * ListRequest, ListRequst and NavReqest. The Sphinx helper runs a tool on the config under
 * SHOP_ROOT, then polls a keyword search until both products with 饼干 in their names come back. The
 * searchd-down test restarts searchd in a finally block so later tests still find it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using RALDATIA.Business;
using RALDATIA.User;
using Xunit;

namespace RALDATIA.Tests
{
    /// <summary>
    /// Product search and list filtering: the keyword part goes to the real searchd on
    /// 127.0.0.1:9312, whose index (db/sphinx.conf) is rebuilt here from the shop database.
    /// </summary>
    public class SearchTests
    {
        /// <summary>
        /// Runs once before the first test of the class. LoadCatalogue must follow the inserts so
        /// the in-memory lists hold the new products, and reindexing comes last so searchd indexes
        /// them too.
        /// </summary>
        static SearchTests()
        {
            // All three share branch 50 and department 51; sorts 52/56 and brands 54/55 split
            // them. Brand 54 picks 5000001 and 5000003, and the 120 price sets 5000002 apart from
            // 25 and 18.
            Shop.AddProduct("5000001", "巧克力夹心饼干", 25m, 50, 51, 52, 53, 54);
            Shop.AddProduct("5000002", "奶油饼干礼盒", 120m, 50, 51, 52, 53, 55);
            Shop.AddProduct("5000003", "鲜榨苹果汁", 18m, 50, 51, 56, 57, 54);
            Shop.LoadCatalogue();
            Reindex();
        }

        /// <summary>
        /// Rebuilds the index from the database and waits until searchd serves the new one.
        /// </summary>
        static void Reindex()
        {
            // --rotate has the running searchd switch to the rebuilt index; Sphinx then waits
            // until it is served.
            Sphinx("indexer", "--all --rotate");
        }

        /// <summary>
        /// Runs a Sphinx tool on db/sphinx.conf (its paths come from the environment test.sh
        /// sets); unless it stops searchd, waits until searchd answers with the test's products.
        /// </summary>
        static void Sphinx(string tool, string args)
        {
            // If SHOP_ROOT is unset, the null concatenates as empty and the path starts at /db.
            string conf = Environment.GetEnvironmentVariable("SHOP_ROOT") + "/db/sphinx.conf";
            Process p = Process.Start(new ProcessStartInfo(tool, "--config " + conf + " " + args) { UseShellExecute = false, RedirectStandardOutput = true });
            // Standard output is drained before waiting, so a full pipe cannot block the tool from
            // exiting.
            p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // Polls up to 50 times at 200 ms, about 10 seconds, until a 饼干 search returns at least
            // two rows; --stopwait skips the loop, and hitting the limit returns without failing.
            for (int i = 0; i < 50 && args != "--stopwait" && Keyword("饼干").Count < 2; i++) System.Threading.Thread.Sleep(200);
        }

        /// <summary>
        /// Runs a one-keyword ProductSearchV2 and returns the first page of up to 20 rows. A null
        /// result becomes an empty list so callers can count and assert on it; the row and page
        /// counts are discarded.
        /// </summary>
        static System.Collections.Generic.List<ProductInfo> Keyword(string word)
        {
            ProductSearchV2 search = new ProductSearchV2();
            search.AddKeyword(word);
            search.ExcuteSearch();
            int rows, pages;
            return search.GetSearchResult(0, 20, 1, out rows, out pages) ?? new System.Collections.Generic.List<ProductInfo>();
        }

        [Fact]
        public void KeywordSearchFindsProductsByAChineseWordInTheirNames()
        {
            // Only ids starting with 500 are compared, so other matching rows do not break the
            // test; ordering removes dependence on ranking.
            Assert.Equal(new[] { "5000001", "5000002" }, Keyword("饼干").Select(p => p.ProductID).Where(id => id.StartsWith("500")).OrderBy(id => id));
            // A word in no product name must give no rows.
            Assert.Empty(Keyword("螺丝刀"));

            // The legacy engine is checked as well, through its overload taking a sort field and a
            // flag.
            ProductSearch legacy = new ProductSearch();
            legacy.AddKeyword("苹果");
            legacy.ExcuteSearch();
            int rows, pages;
            Assert.Equal(new[] { "5000003" }, legacy.GetSearchResult(0, 20, "price", true, out rows, out pages).Select(p => p.ProductID).Where(id => id.StartsWith("500")));
        }

        [Fact]
        public void SearchWhileSearchdIsDownFindsNothing()
        {
            // Stops searchd and waits for it to exit; Sphinx does not poll for --stopwait.
            Sphinx("searchd", "--stopwait");
            try
            {
                // With searchd down, the search must come back empty rather than throw.
                Assert.Empty(Keyword("饼干"));
            }
            finally
            {
                // Restarting in finally keeps searchd up for later tests even if the assertion
                // fails, and Sphinx waits until it answers again.
                Sphinx("searchd", "");
            }
        }

        [Fact]
        public void ListRequestFiltersByRequestAndBuildsItsLinks()
        {
            // Of the two 饼干 products only 5000001 is brand 54, so one row and a count of 1 are
            // expected.
            Web.Request("brach=50&dept=51&keyword=" + HttpUtility.UrlEncode("饼干") + "&brand=54&sortby=2");
            ListRequest list = new ListRequest(HttpContext.Current.Request);
            Assert.Equal(new[] { "5000001" }, list.ProductList.Select(p => p.ProductID));
            Assert.Equal(1, list.ProductCount);
            // The branch crumb links to the same path with the department slot set to n, keeping
            // sortby 2, brand 54 and the keyword; the department is plain text.
            Assert.Equal("<a href=\"/products/n-50-n-n-n-2-54-n-饼干-p1.html\">馆50</a>&nbsp;&gt;&nbsp;部51", list.GetNavHtml());
            // Each href helper rewrites one slot of the same path: brand 55 replaces 54, p3 fills
            // the price slot, 1 replaces sortby 2, and each resets to page 1.
            Assert.Equal("/products/n-50-51-n-n-2-54-n-饼干-p{0}.html", list.GetPageHrefFormat());
            Assert.Equal("/products/n-50-51-n-n-2-55-n-饼干-p1.html", list.GetBrandHref("55"));
            Assert.Equal("/products/n-50-51-n-n-2-54-p3-饼干-p1.html", list.GetPriceHref("p3"));
            Assert.Equal("/products/n-50-51-n-n-1-54-n-饼干-p1.html", list.GetSortByHref("1"));
            Assert.Equal("部51", list.PageTitle);

            // Without a keyword, price=3 keeps only the 120 product of the three (25, 120, 18).
            Web.Request("brach=50&dept=51&price=3");
            list = new ListRequest(HttpContext.Current.Request);
            Assert.Equal(new[] { "5000002" }, list.ProductList.Select(p => p.ProductID));
        }
        [Fact]
        public void LegacyListAndNavRequestsFilterThroughTheLegacyEngine()
        {
            // The legacy parser reads sort as dash-separated ids, writes them back dot-separated
            // in PageHref, and falls back to page 1 for page=x.
            Web.Request("sort=50-51&brand=54&page=x");
            ListRequst list = new ListRequst(HttpContext.Current.Request);
            Assert.Equal("/list.aspx?&sort=50.51&brand=54", list.PageHref);
            Assert.Equal(1, list.Page);
            Assert.Equal("<a href=\"/list.aspx?\">馆50</a>&gt;部51", list.GetNavHtml());
            // GetExclueHref drops the named key and keeps the rest, without the leading slash
            // PageHref has.
            Assert.Equal("list.aspx?&sort=50.51", list.GetExclueHref("brand"));
            ProductSearch search = list.GetProductSearch();
            search.ExcuteSearch();
            int rows, pages;
            // No keyword here, so branch 50, department 51 and brand 54 match 5000001 and 5000003.
            Assert.Equal(new[] { "5000001", "5000003" }, search.GetSearchResult(0, 20, "price", false, out rows, out pages).Select(p => p.ProductID).OrderBy(id => id));

            // order=9 reads back as SortOrder 0 and is left out of PageHref, while nav, price and
            // s stay.
            Web.Request("nav=1&s=" + HttpUtility.UrlEncode("饼干") + "&price=p3&order=9");
            NavReqest nav = new NavReqest(HttpContext.Current.Request);
            Assert.Equal("0", nav.SortOrder);
            Assert.Equal("/nav.aspx?nav=1&price=p3&s=" + HttpUtility.UrlEncode("饼干"), nav.PageHref);
            search = nav.GetProductSearch();
            search.ExcuteSearch();
            // With nav=1 the result is null, although the same s and price without nav, below,
            // return 5000002.
            Assert.Null(search.GetSearchResult(0, 20, "price", false, out rows, out pages));

            Web.Request("s=" + HttpUtility.UrlEncode("饼干") + "&price=p3");
            search = new NavReqest(HttpContext.Current.Request).GetProductSearch();
            search.ExcuteSearch();
            Assert.Equal(new[] { "5000002" }, search.GetSearchResult(0, 20, "price", false, out rows, out pages).Select(p => p.ProductID));
        }

        [Fact]
        public void CategoryMenusListTheSortsOfABranch()
        {
            // The branch menu must list department 51 and both sorts the static constructor added.
            string html = Html.GetSortHtml("50");
            Assert.Contains("部51", html);
            Assert.Contains("类52", html);
            Assert.Contains("类56", html);
            Web.Request("brach=50");
            ListRequest list = new ListRequest(HttpContext.Current.Request);
            // All three products are in branch 50, so the branch filter alone counts 3.
            Assert.Equal(3, list.ProductCount);
            // the menus mark the visitor's own sort, whoever asked first
            Func<string, string> marked = h => Regex.Match(h, "class=\"sel\"[^>]*>([^<]*)<").Groups[1].Value;
            // The regex captures the text of the first element with class sel. ListRequest takes
            // dash paths with key s; the static Html version takes dotted paths with key sort.
            Assert.Equal("类52", marked(list.GetNavSortHtml("50-51-52-n", "s", "50-n-n-n")));
            Assert.Equal("类56", marked(list.GetNavSortHtml("50-51-56-n", "s", "50-n-n-n")));
            Assert.Equal("类52", marked(Html.GetNavSortHtml("50.51.52", "sort", "50")));
            Assert.Equal("类56", marked(Html.GetNavSortHtml("50.51.56", "sort", "50")));
        }
    }
}
