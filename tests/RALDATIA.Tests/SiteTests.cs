/*
 * End-to-end tests of the running site over HTTP, plus in-process runs of the admin page base
 * class. SiteHttp sends GETs or the admin login form with a caller's cookie jar and without
 * following redirects. It returns status, Location, body and cookies so tests can assert on
 * redirects, and one jar carries a visitor's session across calls. Storefront tests check the
 * search box, menus, mini-cart and footer, and DraftMenu shows a draft menu is visible only under
 * ?rw. Admin tests cover login codes, group access and logout, while AdminPage runs an ErpBase
 * page with hand-made session values to test the five-hour expiry and the access check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.SessionState;
using RALDATIA.Business;
using RALDATIA.Common;
using RALDATIA.PageBase;
using RALDATIA.User;
using Xunit;

namespace RALDATIA.Tests
{
    /// <summary>
    /// Pages of the running site (web/ served by stubs/WebHost on 127.0.0.1:18080, started by
    /// services.sh start_site over the sample rows of db/sample.sql).
    /// </summary>
    public class SiteTests
    {
        [Fact]
        public void StorefrontHeaderShowsSearchMenuMiniCartAndFooter()
        {
            // the visitor's cart is kept in Redis under the session_id cookie, which the site reads
            var visit = Web.Request();
            // Session works on HttpContext.Current, which Web.Request just set, so its session_id
            // cookie is read afterwards from visit's response.
            Session session = new Session(true);
            ShopCartV2.AddProductToCart(session, "1000001", 2);
            ShopCartV2.AddProductToCart(session, "1000003", 1);
            ShopCartV2.AddProductToCart(session, "1099999", 5); // no such product: not shown, not counted
            CookieContainer jar = new CookieContainer();
            jar.Add(new Cookie("session_id", visit.Response.Cookies["session_id"].Value, "/", "127.0.0.1"));

            string page = SiteHttp.Get(jar, "/?keyword=" + Uri.EscapeDataString("咖啡")).Body;

            Assert.Contains("<input type=\"text\" name=\"keyword\" value=\"咖啡\" id=\"txt_search\">", page);
            // The hot-word list marks the current keyword 咖啡 in red and links the other words
            // plainly.
            Assert.Contains("<dd><a href=\"/search?keyword=大枣\">大枣</a>&nbsp;|&nbsp<a style=\"color:#c00\" href=\"/search?keyword=咖啡\">咖啡</a>&nbsp;|&nbsp<a href=\"/search?keyword=大米\">大米</a></dd>", page);
            Assert.Contains("<dl class=\"cate_con clearfix sps-1\"><dt><a href=\"/products/n-1-1-1-n-n-n-n-n-p1.html\">干果</a></dt><dd><em><a href=\"/products/n-1-1-1-1-n-n-n-n-p1.html\">红枣</a></em><em><a href=\"/products/n-1-1-1-2-n-n-n-n-p1.html\">核桃</a></em></dd></dl>", page);
            // 3 is the 2 + 1 units of the two existing products.
            Assert.Contains("<span id=\"cart-cnt\" style=\" padding:0 2px;  color:Red;\">3</span>件", page);
            Assert.Contains("<a href=\"/product/1000001.html\">新疆和田大枣500g</a></dd><dd class=\"p-extra\"><strong>￥39.90×2</strong>", page);
            Assert.Contains("<img src=\"http://img.shop.example/product/1000003/1_4.jpg\">", page);
            // 137.80 less 39.90 × 2 leaves 58.00 for the one unit of 1000003.
            Assert.Contains("共<b>3</b>件商品，金额合计：<b>￥137.80</b>", page);
            Assert.DoesNotContain("1099999", page);
            Assert.Contains("<div class=\"foot-about\">", page);
            // EndsWith proves nothing is written after the layout's closing tags.
            Assert.EndsWith("</script></body>\n</html>\n", page);
            DraftMenu("MENU_SX", "/");
        }

        [Fact]
        public void OlderStorefrontLayoutFillsItsHeaderAndFooter()
        {
            // A fresh jar sends no session cookie, so the older layout shows the login link and an
            // empty cart.
            string page = SiteHttp.Get(new CookieContainer(), "/list.aspx?keyword=" + Uri.EscapeDataString("大米")).Body;

            Assert.Contains("<input id=\"txt_search\" value=\"大米\" name=\"keyword\" type=\"text\" />", page);
            Assert.Contains("<a href=\"/user/login.aspx\">登录</a>", page);
            Assert.Contains("<a href=\"/order/my_cart.aspx\">购物车0件</a>", page);
            Assert.Contains("<div class=\"foot-title\">", page);
            DraftMenu("MENU_CF", "/list.aspx");
        }

        /// <summary>A category menu with a draft only shows in review mode (?rw) alone.</summary>
        static void DraftMenu(string menu, string path)
        {
            // Deleting first lets the test rerun without a duplicate row for the title.
            Shop.Exec("DELETE FROM WEB_USER_CMS WHERE CMS_TITLE=@t", "t", menu);
            // CMS_CONTENT holds the menu items as JSON; the item text 草稿菜单 is what the assertions
            // look for.
            Shop.Exec("INSERT INTO WEB_USER_CMS(CMS_TITLE,CMS_DESC,CMS_PAGE,CMS_CONTENT) VALUES(@t,N'草稿',N'/',@c)",
                "t", menu, "c", "[{\"Sort\":\"1\",\"ItemID\":\"1\",\"Desciption\":\"草稿菜单\",\"Href\":\"/draft\"}]");
            // Each request uses a fresh jar, so visibility depends on rw alone, not on a session.
            Assert.Contains("草稿菜单", SiteHttp.Get(new CookieContainer(), path + "?rw=1").Body);
            Assert.DoesNotContain("草稿菜单", SiteHttp.Get(new CookieContainer(), path).Body);
        }

        [Fact]
        public void StorefrontForANewVisitorShowsTheEmptyCartAndEncodesTheKeyword()
        {
            // The keyword a"b&c checks that the search box HTML-encodes the quote and the
            // ampersand.
            SiteHttp.Reply reply = SiteHttp.Get(new CookieContainer(), "/default.aspx?keyword=" + Uri.EscapeDataString("a\"b&c"));

            Assert.Contains("value=\"a&quot;b&amp;c\" id=\"txt_search\"", reply.Body);
            Assert.Contains("<span id=\"cart-cnt\" style=\" padding:0 2px;  color:Red;\">0</span>件", reply.Body);
            Assert.Contains("<p class=\"empty\">您的购物车暂无商品！<p>", reply.Body);
            // A first visit without cookies must be given a session_id cookie.
            Assert.NotNull(reply.Cookies["session_id"]);
            // The keyword n yields 饮料 in the box rather than n.
            Assert.Contains("value=\"饮料\" id=\"txt_search\"", SiteHttp.Get(new CookieContainer(), "/?keyword=n").Body);
        }

        [Fact]
        public void AdminLoginRefusesWrongPasswordAndReachesTheModulePage()
        {
            CookieContainer jar = new CookieContainer();
            // A wrong password stays on the login page with status 200 and code -2; an unknown
            // user gives code 0.
            SiteHttp.Reply wrong = SiteHttp.Login(jar, "admin", "admin12");
            Assert.Equal(200, wrong.Status);
            Assert.Contains("<p id=\"login_error\">登录失败 (-2)</p>", wrong.Body);
            Assert.Contains("登录失败 (0)", SiteHttp.Login(jar, "nobody_h11", "admin123").Body);
            // Without a login, a module page redirects to /admin/index.aspx.
            Assert.Equal("/admin/index.aspx", SiteHttp.Get(jar, "/admin/product.aspx").Location);

            SiteHttp.Reply right = SiteHttp.Login(jar, "admin", "admin123");
            // A correct login answers 302 to the module page.
            Assert.Equal(302, right.Status);
            Assert.Equal("/admin/product.aspx", right.Location);
            SiteHttp.Reply module = SiteHttp.Get(jar, "/admin/product.aspx");
            Assert.Equal(200, module.Status);
            Assert.Contains("<p id=\"admin_user\">admin (1)</p>", module.Body);

            // Logout answers 200, after which the same jar is sent back to the login page.
            Assert.Equal(200, SiteHttp.Get(jar, "/admin/index.aspx?action=logout").Status);
            Assert.Equal("/admin/index.aspx", SiteHttp.Get(jar, "/admin/product.aspx").Location);
        }

        [Fact]
        public void AdminModuleOutsideTheGroupsAccessGoesToTheErrorPage()
        {
            // group_2 of web.config lists only "order": the module "Product" is not in its access
            Shop.Exec("DELETE FROM ADMIN_USERS WHERE USER_NAME=@n", "n", "clerk_h11");
            // AddUser receives the MD5 string of the password and group 2; the DELETE above keeps
            // reruns from colliding.
            Assert.True(AdminUser.AddUser("clerk_h11", "店员", Utility.GetMd5String("clerk123"), 2, true));
            CookieContainer jar = new CookieContainer();

            // The login itself succeeds; only opening the module is refused.
            Assert.Equal("/admin/product.aspx", SiteHttp.Login(jar, "clerk_h11", "clerk123").Location);
            SiteHttp.Reply module = SiteHttp.Get(jar, "/admin/product.aspx");
            Assert.Equal(302, module.Status);
            Assert.Equal("/admin/error.htm", module.Location);
            SiteHttp.Reply error = SiteHttp.Get(jar, "/admin/error.htm");
            Assert.Equal(200, error.Status);
            Assert.Contains("no_access", error.Body);
            // The refused user can still open the login page.
            Assert.Equal(200, SiteHttp.Get(jar, "/admin/index.aspx").Status);
            // a page with no controls of its own is checked the same way
            Assert.Equal("/admin/error.htm", AdminPage.Run(DateTime.Now, "Order").Response.RedirectLocation);
        }

        [Fact]
        public void AdminLoginExpiresFiveHoursAfterLogin()
        {
            // ErpSessionBase keeps the login in the ASP.NET session of the site; here the same
            // session values on a module page, with a login time either side of the 5 hours
            AdminPage late = AdminPage.Run(DateTime.Now.AddHours(-5).AddMinutes(-1));
            // Past 5 hours the page redirects to login and clears USER_ID and LAST_ACCESS_TIME but
            // keeps USER_NAME; UserID reads -1.
            Assert.Equal("/admin/index.aspx", late.Response.RedirectLocation);
            Assert.Null(late.Session["USER_ID"]);
            Assert.Null(late.Session["LAST_ACCESS_TIME"]);
            Assert.Equal("admin", late.Session["USER_NAME"]);
            Assert.Equal(-1, late.UserID);
            // With a back query the redirect still goes to /admin/index.aspx.
            Assert.Equal("/admin/index.aspx", AdminPage.Run(DateTime.Now.AddHours(-6), query: "back=/admin/index.aspx").Response.RedirectLocation);

            AdminPage inTime = AdminPage.Run(DateTime.Now.AddHours(-5).AddMinutes(1));
            // One minute inside the limit there is no redirect, and the session's id and name come
            // through.
            Assert.Null(inTime.Response.RedirectLocation);
            Assert.Equal(1, inTime.UserID);
            Assert.Equal("admin", inTime.UserName);
        }

        [Fact]
        public void AdminHeaderAndFooterWrapTheModulePage()
        {
            CookieContainer jar = new CookieContainer();
            SiteHttp.Login(jar, "admin", "admin123");
            string page = SiteHttp.Get(jar, "/admin/product.aspx").Body;

            Assert.Contains("<html>\n<head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />\n<meta http-equiv=\"Content-Language\" content=\"zh-CN\" />\n<title>商品管理</title>\n", page);
            // IndexOf gives -1 for a missing script, so the chain also fails when any script is
            // absent; the first must be past position 0.
            int jquery = page.IndexOf("/admin/js/jquery-1.6.2.min.js"), ui = page.IndexOf("/admin/js/jquery-ui-1.8.16.custom.min.js"),
                locale = page.IndexOf("grid.locale-cn.js"), grid = page.IndexOf("jquery.jqGrid.min.js"), admin = page.IndexOf("/admin/js/admin.js");
            Assert.True(0 < jquery && jquery < ui && ui < locale && locale < grid && grid < admin);
            Assert.Contains("<script src=\"/admin/js/admin.js\" type=\"text/javascript\"></script>\n</head>\n", page);
            Assert.EndsWith("<div class=\"footer\">    </div></body>\n</html>\n", page);
            // The login page carries its own title, not the module's.
            Assert.Contains("<title>Admin Panel</title>", SiteHttp.Get(jar, "/admin/index.aspx").Body);
        }

        /// <summary>A module page run in the test with an admin's session values.</summary>
        class AdminPage : ErpBase
        {
            /// <summary>
            /// Builds a request for /admin/product.aspx with the query, attaches a session holding
            /// user 1 named admin, access to Product only and the given login time, and runs it
            /// through ProcessRequest so ErpBase's checks act on it.
            /// </summary>
            public static AdminPage Run(DateTime loginTime, string module = "Product", string query = "")
            {
                // Called first so Web's static setup of the application path runs; its context is
                // replaced on the next line.
                Web.Request();
                HttpContext context = HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/admin/product.aspx?" + query, query), new HttpResponse(new StringWriter()));
                // An in-process session container is attached so context.Session returns it to the
                // page.
                HttpSessionStateContainer session = new HttpSessionStateContainer("h11", new SessionStateItemCollection(),
                    new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
                SessionStateUtility.AddHttpSessionStateToContext(context, session);
                context.Session["USER_ID"] = 1;
                context.Session["USER_NAME"] = "admin";
                context.Session["LAST_ACCESS_TIME"] = loginTime;
                // Access lists the modules the user may open; running with module Order falls
                // outside it.
                context.Session["Access"] = new HashSet<string> { "Product" };
                AdminPage page = new AdminPage { ModuleName = module };
                page.ProcessRequest(context);
                return page;
            }
        }

        /// <summary>Requests to the running site, redirects not followed.</summary>
        static class SiteHttp
        {
            /// <summary>
            /// Every request goes to the site host on port 18080.
            /// </summary>
            const string Site = "http://127.0.0.1:18080";

            public class Reply
            {
                public int Status;
                public string Location, Body;
                public CookieCollection Cookies;
            }

            public static Reply Get(CookieContainer jar, string path)
            {
                return Send(jar, path, null);
            }

            public static Reply Login(CookieContainer jar, string user, string password)
            {
                return Send(jar, "/admin/index.aspx", "username=" + Uri.EscapeDataString(user) + "&password=" + Uri.EscapeDataString(password));
            }

            /// <summary>
            /// A null form sends a GET; otherwise the form is posted URL-encoded as UTF-8.
            /// </summary>
            static Reply Send(CookieContainer jar, string path, string form)
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Site + path);
                request.CookieContainer = jar;
                // Redirects are left unfollowed so tests can read the 3xx status and Location
                // header.
                request.AllowAutoRedirect = false;
                if (form != null)
                {
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    byte[] body = Encoding.UTF8.GetBytes(form);
                    using (Stream s = request.GetRequestStream()) s.Write(body, 0, body.Length);
                }
                HttpWebResponse response;
                try { response = (HttpWebResponse)request.GetResponse(); }
                catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
                // The body is always read as UTF-8 whatever charset the response declares, and
                // disposing the response releases the connection.
                using (response)
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return new Reply { Status = (int)response.StatusCode, Location = response.Headers["Location"], Body = reader.ReadToEnd(), Cookies = response.Cookies };
            }
        }
    }
}
