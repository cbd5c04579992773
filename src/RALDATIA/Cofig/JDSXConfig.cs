/*
 * Holds static settings for calling a remote order-search API: app key, secret, method name,
 * access token and gateway URL. Each one has a static property to read or replace it. The values
 * are shared across the whole process, so a setter changes them for every caller.
 */
namespace RALDATIA.Cofig
{
    public class JDSXConfig
    {
        private static string appkey = "YOUR_APP_KEY";
        private static string appSecret ="YOUR_APP_SECRET";
        private static string method = "360buy.order.search";
        private static string access_token = "YOUR_ACCESS_TOKEN";
        private static string url = "http://gw.api.360buy.com/routerjson?";

        public static string Appkey
        {
            get { return JDSXConfig.appkey; }
            set { JDSXConfig.appkey = value; }
        }
        public static string AppSecret
        {
            get { return JDSXConfig.appSecret; }
            set { JDSXConfig.appSecret = value; }
        }
        public static string Method
        {
            get { return JDSXConfig.method; }
            set { JDSXConfig.method = value; }
        }
        public static string Access_token
        {
            get { return JDSXConfig.access_token; }
            set { JDSXConfig.access_token = value; }
        }
        public static string Url
        {
            get { return JDSXConfig.url; }
            set { JDSXConfig.url = value; }
        }

    }

}
