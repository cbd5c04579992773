/*
 * Process-wide settings for calls to an external order API: app key, secret, method name, access
 * token and endpoint URL. Each value lives in a private static field behind a public static
 * property with a setter, so a change made anywhere applies to every later caller in the process.
 */
namespace RALDATIA.Cofig
{
    /// <summary>
    /// 京东的一些配置信息
    /// </summary>
    public class JDConfig
    {

        /// <summary>
        /// 我的京东的Key
        /// </summary>
        private static string appkey = "YOUR_APP_KEY";
        /// <summary>
        /// app的秘钥
        /// </summary>
        private static string appSecret = "YOUR_APP_SECRET";
        /// <summary>
        /// The method name can be replaced through Method before a request is built.
        /// </summary>
        private static string method = "360buy.order.search";//查询订单信息
        private static string access_token = "YOUR_ACCESS_TOKEN";
        /// <summary>
        /// Read once, when the class is first used. If the setting is absent the built-in endpoint
        /// is used, and later edits to the config file take effect only if Url is set again.
        /// </summary>
        private static string url = System.Configuration.ConfigurationManager.AppSettings["JDApiUrl"] ?? "http://gw.api.360buy.com/routerjson?";//京东Api接口，取自设置 JDApiUrl
        /// <summary>
        /// 我的京东的Key
        /// </summary>
        public static string Appkey
        {
            get { return appkey; }
            set { appkey = value; }
        }

        /// <summary>
        /// APP密钥获取参数签名 
        /// </summary>
        public static string AppSecret
        {
            get { return appSecret; }
            set { appSecret = value; }
        }

        /// <summary>
        /// 方法名
        /// </summary>
        public static string Method
        {
            get { return method; }
            set { method = value; }
        }

        /// <summary>
        /// 授权应用的请求标识符
        /// </summary>
        public static string Access_token
        {
            get { return access_token; }
            set { access_token = value; }
        }

        /// <summary>
        /// 京东Api接口
        /// </summary>
        public static string Url
        {
            get { return url; }
            set { url = value; }
        }
    }
}
