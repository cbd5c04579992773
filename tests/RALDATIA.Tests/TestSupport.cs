using System;
using System.IO;
using System.Linq;
using System.Web;
using Xunit;

// Tests share the shop database, Redis and the static caches of the library, so they run one
// at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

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
}
