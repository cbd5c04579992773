using System.Configuration;

namespace RALDATIA.Cofig
{
    /// <summary>
    /// 短信网关的配置信息，取自 appSettings
    /// </summary>
    public class SMSConfig
    {
        /// <summary>
        /// 短信接口地址模板：{0}用户名 {1}密码 {2}手机号 {3}内容 {4}空 {5}产品编号
        /// </summary>
        public static string SMSAPI
        {
            get { return ConfigurationManager.AppSettings["SMSAPI"]; }
        }

        /// <summary>
        /// 短信账号
        /// </summary>
        public static string UserName
        {
            get { return ConfigurationManager.AppSettings["SMSUserName"]; }
        }

        /// <summary>
        /// 短信密码
        /// </summary>
        public static string Pwd
        {
            get { return ConfigurationManager.AppSettings["SMSPwd"]; }
        }

        /// <summary>
        /// 短信产品编号
        /// </summary>
        public static string ProductID
        {
            get { return ConfigurationManager.AppSettings["SMSProductID"]; }
        }
    }
}
