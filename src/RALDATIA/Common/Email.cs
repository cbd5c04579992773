using System.Web;
using System.Web.Mail;
namespace RALDATIA.Common
{
	/// <summary>
	/// Sends mail through a fixed SMTP account using login authentication.
	/// </summary>
	public class Email
	{
        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="receiver">接收方，格式：收件人姓名1<xxx@xxx.com>，收件人姓名2<收件人地址哈哈;带别名称>；以;间隔</param>
        /// <param name="subject">邮件主题</param>
        /// <param name="body">邮件内容(html)</param>
        /// <param name="senderName">发件人名称</param>
        /// <returns></returns>
		public static bool SendMail(string receiver, string subject,string body, string senderName)
		{
			// Any exception while building or sending the message is caught and reported as false,
			// so the cause is lost.
			MailMessage message = new MailMessage();
			try
			{
				// The server comes from the settings SmtpHost and SmtpPort, with the old fixed
				// address as the default.
				KSN_Smtp smtp = new KSN_Smtp(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"] ?? "smtp.ym.163.com",
					int.Parse(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"] ?? "25"));
                smtp.SmtpValidateType = SmtpValidateTypes.Login;
                smtp.UserID = "orders@shop.example";
                message.Sender = "orders@shop.example";
                smtp.Password = "SMTP_PASSWORD_PLACEHOLDER";

                message.SenderName = senderName;
                // The whole receiver string goes in as one entry. Any splitting on ";" is left to
                // the SMTP sender.
                message.Receivers.Add(receiver);
                message.Subject = subject;
                // The mail encoding is set to GB2312 here, overriding the UTF8 default in
                // MailMessage.
                message.MailEncoding = MailEncodings.GB2312;
                message.MailBody = body;
                
				smtp.SendMail(message);
			}
			catch
			{
				return false;
			}
			return true;
		}

	}
}
