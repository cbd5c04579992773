/*
 * Builds a share link for one of four targets named by source, formatting the page URL, text and
 * image URL into that target's query string; an unrecognised or null source matches no case and
 * returns an empty string.
 */
using System.Text;

 

namespace RALDATIA.User
{
    public class Share
    {
        public static string GetShareUrl(string source, string url, string content, string img)
        {
            StringBuilder sb = new StringBuilder();
            string APPKEY = "";
            string http = "";
            string WEBSITE = "";
            switch (source)
            { 
                case "sina":
                    APPKEY = "YOUR_SINA_APP_KEY";
                    http = "http://service.weibo.com/share/share.php?";
                    sb.AppendFormat("{0}url={1}&title={2}&pic={3}&appkey={4}", http, url, content, img, APPKEY);
                    break;
                case "tqq":
                    http = "http://share.v.t.qq.com/index.php?c=share&a=index&";
                    WEBSITE = "http://www.norvoro.example";
                    // The appkey slot gets null, which AppendFormat writes as an empty value, and
                    // this case alone adds a site parameter.
                    sb.AppendFormat("{0}url={1}&title={2}&pic={3}&appkey={4}&site={5}", http, url, content, img, null, WEBSITE); 
                    break;
                case "kaixin":

                    http = "http://share.renren.com/share/buttonshare/post/1004?";
                    // This case uses the same endpoint as "renren" but the rurl, rtitle and
                    // rcontent names, sending content as both title and body.
                    sb.AppendFormat("{0}rurl={1}&rtitle={2}&pic={3}&rcontent={4}", http, url, content, img, content);

                    break;
                case "renren":
                    http = "http://share.renren.com/share/buttonshare/post/1004?";
                    sb.AppendFormat("{0}url={1}&title={2}&pic={3}", http, url, content, img);
                    break; 
            }
            return sb.ToString();
        }

    }
}
