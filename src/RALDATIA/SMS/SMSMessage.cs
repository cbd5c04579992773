/*
 * Sends a text message through an HTTP gateway. The message is first stored through SmsDao, then
 * the gateway URL is built from SMSConfig and requested, and the status code in the reply is saved
 * against the stored record. The code is turned into a Chinese description, and the caller
 * receives that text, not the code. Any exception inside the request block sends an alert mail and
 * is reported as code "-2".
 */
using System;
using System.Text;

using System.Net;
using System.IO;

using RALDATIA.DAO;
using RALDATIA.Model;

namespace RALDATIA.SMS
{
    public class SMSMessage
    {
        public SMSMessage()
        {

        }

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="mobile"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string SendSMS(string mobile, string content)
        {
            string status = string.Empty;
            //写入数据库
            int ID = SmsDao.AddSms(mobile, content, "80");
            // Content is URL-encoded for the query string; the copy stored above is the raw text.
            content = System.Web.HttpUtility.UrlEncode(content);
            // The arguments fill the SMSAPI pattern in order: user name, password, mobile,
            // content, an empty string, product ID.
            string url = string.Format(Cofig.SMSConfig.SMSAPI, Cofig.SMSConfig.UserName, Cofig.SMSConfig.Pwd, mobile, content, "", Cofig.SMSConfig.ProductID);

            try
            {
                HttpWebRequest httpWebReq = (HttpWebRequest)WebRequest.Create(url);
                HttpWebResponse httpWebRes = (HttpWebResponse)httpWebReq.GetResponse();

                Stream stream = httpWebRes.GetResponseStream();
                // At most 1024 bytes of the reply are kept. Once count reaches the buffer length,
                // Read is asked for 0 bytes, returns 0, and the loop ends.
                byte[] buffer = new byte[1024];
                // A reply may come in more than one read; count is the bytes it holds.
                int count = 0, read;
                while ((read = stream.Read(buffer, count, buffer.Length - count)) > 0)
                    count += read;
                // Closing the response frees its connection: left open, every reply kept one of the
                // two connections allowed to a host, and the third message waited out the timeout.
                httpWebRes.Close();

                string sData = System.Text.Encoding.UTF8.GetString(buffer, 0, count);
                // The status is the text before the first comma, or the whole trimmed reply when
                // there is no comma; a reply of "1,123" gives "1".
                status = sData.IndexOf(",") < 0 ? sData.Trim() : sData.Substring(0, sData.IndexOf(","));
                // Runs only when the request succeeded. After an exception, the stored record's
                // status is not updated here.
                SmsDao.UpdateStatus(ID, status);
            }
            catch (Exception ex)
            {
                // The exception message is mailed as an alert, and the status becomes "-2".
                Common.Email.SendMail("alerts@shop.example", "短信发送失败", ex.Message, "shopmailer");
                status = "-2";
            }

            status = SmsMessage(status);

            return status;

        }

        /// <summary>
        /// 短信.
        /// </summary>
        /// <returns></returns>
        private static string SmsMessage(string code)
        {
            string msg = string.Empty;
            // Maps the codes "-2" through "11" to their descriptions. Any other code, including an
            // empty reply, yields an empty string.
            switch (code)
            {
                case "-2":
                    msg = "系统错误";
                    break;
                case "-1":
                    msg = "用户名密码错误";
                    break;
                case "0":
                    msg = "失败";
                    break;
                case "1":
                    msg = "短信成功";
                    break;
                case "2":
                    msg = "余额不够";
                    break;
                case "3":
                    msg = "黑词审核中";
                    break;
                case "4":
                    msg = "出现异常，人工处理中";
                    break;
                case "5":
                    msg = "提交频率太快";
                    break;
                case "6":
                    msg = "有效号码为空";
                    break;
                case "7":
                    msg = "短信内容为空";
                    break;
                case "8":
                    msg = "一级黑词";
                    break;
                case "9":
                    msg = "没有url提交权限";
                    break;
                case "10":
                    msg = "发送号码过多";
                    break;
                case "11":
                    msg = "产品编号异常";
                    break;
            }
            return msg;
        }
    }
}
