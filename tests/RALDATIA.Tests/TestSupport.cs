using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using RALDATIA.Business;
using RALDATIA.Common;
using RALDATIA.DAO;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// Tests share the shop database, Redis and the static caches of the library, so they run one
// at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
// Before any test: App.config stays the configuration (see MonoWebTestFramework).
[assembly: TestFramework("RALDATIA.Tests.MonoWebTestFramework", "RALDATIA.Tests")]

namespace RALDATIA.Tests
{
    /// <summary>
    /// Requests made in the test, as ASP.NET would hand them to the shop's code.
    /// </summary>
    static class Web
    {
        static Web()
        {
            // HttpCookie needs the application's virtual path outside a server.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
        }

        /// <summary>
        /// Makes HttpContext.Current a request for url with the given query and cookies; the
        /// cookies the response sets are in the returned context's Response.Cookies.
        /// </summary>
        public static HttpContext Request(string query = "", params HttpCookie[] cookies)
        {
            HttpRequest request = new HttpRequest("", "http://localhost/default.aspx", query);
            foreach (HttpCookie c in cookies) request.Cookies.Add(c);
            HttpContext context = new HttpContext(request, new HttpResponse(new StringWriter()));
            HttpContext.Current = context;
            return context;
        }

        /// <summary>
        /// The next request of the same visitor: it sends back the cookies the last one set.
        /// </summary>
        public static HttpContext NextRequest(HttpContext last, string query = "")
        {
            HttpCookieCollection set = last.Response.Cookies;
            return Request(query, set.AllKeys.Select(k => new HttpCookie(k, set[k].Value)).ToArray());
        }
    }

    /// <summary>
    /// Rows the tests write into the shop database (the SQL Server stand-in) with plain INSERTs
    /// where the shop has no add call of its own.
    /// </summary>
    static class Shop
    {
        /// <summary>
        /// Runs one statement; args are name/value pairs bound to @name (Scalar and Query alike).
        /// </summary>
        public static int Exec(string sql, params object[] args)
        {
            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql, Params(args));
        }

        public static object Scalar(string sql, params object[] args)
        {
            return SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql, Params(args));
        }

        public static DataTable Query(string sql, params object[] args)
        {
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql, Params(args));
        }

        static SqlParameter[] Params(object[] args)
        {
            SqlParameter[] ps = new SqlParameter[args.Length / 2];
            for (int i = 0; i < ps.Length; i++) ps[i] = new SqlParameter((string)args[2 * i], args[2 * i + 1] ?? DBNull.Value);
            return ps;
        }

        /// <summary>
        /// A product on sale with its branch, department, sort, sub-sort and brand names (ids
        /// not yet in the lookup tables are added); an earlier row of the same id is replaced.
        /// </summary>
        public static void AddProduct(string id, string name, decimal price, int branch, int dept, int sort, int sub, int brand, int stock = 100, decimal weight = 0.5m)
        {
            Exec("DELETE FROM ERP_PRODUCT WHERE PRODID=@id", "id", id);
            Exec("INSERT INTO ERP_PRODUCT(PRODID,PRODNAME,PRICE,XSPRICE,STOCK,BRANDID,BRANCHID,DEPARTMENTID,SORTID,SORTSUBID,SHOW,GROSSWEIGH,IS_SALE,IS_GIFT,DESCRIPTION) "
                + "VALUES(@id,@name,@price,@price,@stock,@brand,@branch,@dept,@sort,@sub,1,@w,1,0,@name)",
                "id", id, "name", name, "price", price, "stock", stock, "brand", brand, "branch", branch, "dept", dept, "sort", sort, "sub", sub, "w", weight);
            Exec("INSERT INTO ERP_BRANCH(BRANCHID,BRANCH) SELECT @b,@n WHERE NOT EXISTS(SELECT 1 FROM ERP_BRANCH WHERE BRANCHID=@b)", "b", branch, "n", "馆" + branch);
            Exec("INSERT INTO ERP_DEPARTMENT(BRANCHID,DEPARTMENTID,DEPARTMENT) SELECT @b,@d,@n WHERE NOT EXISTS(SELECT 1 FROM ERP_DEPARTMENT WHERE BRANCHID=@b AND DEPARTMENTID=@d)", "b", branch, "d", dept, "n", "部" + dept);
            Exec("INSERT INTO ERP_SORT(BRANCHID,DEPARTMENTID,SORTID,SORT) SELECT @b,@d,@s,@n WHERE NOT EXISTS(SELECT 1 FROM ERP_SORT WHERE BRANCHID=@b AND DEPARTMENTID=@d AND SORTID=@s)", "b", branch, "d", dept, "s", sort, "n", "类" + sort);
            Exec("INSERT INTO ERP_SORT_SUB(BRANCHID,DEPARTMENTID,SORTID,SORTSUBID,SORTSUB) SELECT @b,@d,@s,@u,@n WHERE NOT EXISTS(SELECT 1 FROM ERP_SORT_SUB WHERE BRANCHID=@b AND DEPARTMENTID=@d AND SORTID=@s AND SORTSUBID=@u)", "b", branch, "d", dept, "s", sort, "u", sub, "n", "子类" + sub);
            Exec("INSERT INTO ERP_BRAND(BRANDID,BRAND) SELECT @b,@n WHERE NOT EXISTS(SELECT 1 FROM ERP_BRAND WHERE BRANDID=@b)", "b", brand, "n", "品牌" + brand);
        }

        /// <summary>
        /// Loads the catalogue, the promotion prices and the trade-up promotions into memory, as
        /// the site's start does.
        /// </summary>
        public static void LoadCatalogue()
        {
            ProductProperty.LoadProductList();
            ProductPropertyV2.LoadProductList();
            Promotion.LoadProductPromotion();
            Promotion.LoadHGPromotion();
        }
    }

    /// <summary>
    /// xunit's test framework with one step first, before any test runs: Mono's System.Web, at its
    /// first use in a process (HttpUtility, HttpRuntime), points ConfigurationManager at the web
    /// configuration, which outside a hosted site is machine.config alone, so every later read of
    /// App.config's settings (connection string, Redis, gateways) gives null. That first use is
    /// made here, and ConfigurationManager is pointed back at App.config.
    /// </summary>
    public class MonoWebTestFramework : XunitTestFramework
    {
        public MonoWebTestFramework(IMessageSink messageSink) : base(messageSink)
        {
            HttpUtility.UrlEncode("a b");
            Type client = typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem");
            typeof(ConfigurationManager).GetMethod("ChangeConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new[] { Activator.CreateInstance(client, true) });
        }
    }
}
