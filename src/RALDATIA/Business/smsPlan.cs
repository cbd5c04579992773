/*
 * Sends one fixed notice by SMS to every row of the VIP list from SmsDao whose LoginName passes
 * Verify.IsValidMobile. Plan deletion and single-message sending forward directly to SmsDao and
 * SMSMessage.
 */
using RALDATIA.SMS;
using RALDATIA.DAO;
using RALDATIA.Common;
using System.Data;

namespace RALDATIA.Business
{
    public class smsPlan
    {
        public smsPlan()
        { }

        public static void smsSend() {
            // The message embeds the MemberDefaultPwd app setting, read on each call; a missing
            // key concatenates as null and leaves that part of the text empty.
            string content = "尊敬的会员，您的手机号即您的网站登录用户名，密码为" + System.Configuration.ConfigurationManager.AppSettings["MemberDefaultPwd"] + "，请尽快修改密码更改送货地址，更多促销www.shop.example";
            DataTable dt= GetVipMoblie();
            // A null or empty table sends nothing.
            if (dt != null && dt.Rows.Count != 0)
            {
                for (int index = 0; index < dt.Rows.Count; index++)
                {
                    // LoginName is used as the phone number, so rows with a non-mobile login are
                    // skipped.
                    string moblie = dt.Rows[index]["LoginName"].ToString();
                    if (!Verify.IsValidMobile(moblie))
                        continue;
                    // The send result string is discarded, so one failed send does not stop the
                    // loop.
                    SmsPost(moblie, content);
                }
            }
        }

        static DataTable GetVipMoblie()
        {
            return SmsDao.GetVipMobile();
        }

        /// <summary>
        /// 删除短信计划
        /// </summary>
        /// <param name="id">计划id</param>
        /// <returns>true为成功；false为否</returns>
        public static bool DelSmsMessage(string id)
        {
            return SmsDao.DelSmsMessage(id);
        }

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="mobile">手机号码</param>
        /// <param name="content">发送内容</param>
        /// <returns>发送结果</returns>
        public static string SmsPost(string mobile, string content)
        {
            return SMSMessage.SendSMS(mobile, content);
        }
    }
}
