/*
 * Holds server, connection and switch settings as constants, which are copied into callers at
 * build time, so changing one means rebuilding those callers. The last three are mutable static
 * fields instead.
 */
namespace RALDATIA.Common
{
    public class WebCfg
    {
        public const string SphinxServer = "127.0.0.1";
        public const int SphinxPort = 9312;
        public const string RedisServer = "10.1.1.98";
        public const int RedisPort = 6389;
        public const bool IsLoadAllProduct = true;

        public const string ErpConstr = @"Data Source=10.1.1.10;Initial Catalog=norvoro_web;User Id=sa;Password=YOUR_PASSWORD;";

        public static string JsVersion = "201221";
        public static string CssVersion = "201221";
        public static string BFD_CLIENT = "YOUR_BFD_CLIENT_ID";
    }
}
