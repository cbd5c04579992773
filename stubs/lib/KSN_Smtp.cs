// Stands in for KSN_Smtp, the outside SMTP sender class the shop used, which no package registry
// serves. It holds only the members the shop calls (Common/Email.cs): the constructor,
// SmtpValidateType, UserID, Password and SendMail, plus the SmtpValidateTypes enum. The message
// goes out through System.Net.Mail.SmtpClient.
using System;
using System.Net;
using System.Text;

namespace RALDATIA.Common
{
    /// <summary>
    /// SMTP 验证方式
    /// </summary>
    public enum SmtpValidateTypes
    {
        /// <summary>
        /// 不验证
        /// </summary>
        None,
        /// <summary>
        /// 用户名、密码登录验证
        /// </summary>
        Login
    }

    /// <summary>
    /// Sends a RALDATIA.Common.MailMessage to an SMTP server.
    /// </summary>
    public class KSN_Smtp
    {
        private string server;
        private int port;
        private SmtpValidateTypes smtpValidateType = SmtpValidateTypes.None;
        private string userID = null;
        private string password = null;

        public KSN_Smtp(string server, int port)
        {
            this.server = server;
            this.port = port;
        }

        /// <summary>
        /// 验证方式; with Login, UserID and Password go to the server as credentials.
        /// </summary>
        public SmtpValidateTypes SmtpValidateType
        {
            get { return smtpValidateType; }
            set { smtpValidateType = value; }
        }

        /// <summary>
        /// 登录用户名
        /// </summary>
        public string UserID
        {
            get { return userID; }
            set { userID = value; }
        }

        /// <summary>
        /// 登录密码
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// Sends the message and returns true once the server has accepted it. Each Receivers entry
        /// may hold several receivers separated by ";", each "address" or "name&lt;address&gt;";
        /// Attachments holds file paths. A failure (no receiver, a malformed address, the server
        /// refusing or unreachable) is not turned into false: the exception goes to the caller,
        /// and Email.SendMail catches it and reports false.
        /// </summary>
        public bool SendMail(MailMessage mail)
        {
            Encoding encoding = GetEncoding(mail.MailEncoding);
            using (System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage())
            {
                message.From = new System.Net.Mail.MailAddress(mail.Sender, mail.SenderName ?? "", encoding);
                foreach (string receivers in mail.Receivers)
                {
                    if (receivers == null)
                        continue;
                    foreach (string receiver in receivers.Split(';'))
                    {
                        if (receiver.Trim().Length > 0)
                            message.To.Add(ParseAddress(receiver.Trim(), encoding));
                    }
                }
                // Mono's SmtpClient would send a message with no RCPT at all
                if (message.To.Count == 0)
                    throw new InvalidOperationException("KSN_Smtp: the message has no receiver");
                message.Subject = mail.Subject;
                message.SubjectEncoding = encoding;
                message.HeadersEncoding = encoding;
                message.Body = mail.MailBody ?? "";
                message.BodyEncoding = encoding;
                message.IsBodyHtml = mail.MailType == MailTypes.Html;
                if (!string.IsNullOrEmpty(mail.XMailer))
                    message.Headers.Add("X-Mailer", mail.XMailer);
                foreach (string file in mail.Attachments)
                    message.Attachments.Add(new System.Net.Mail.Attachment(file));

                using (System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient(server, port))
                {
                    client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                    if (smtpValidateType == SmtpValidateTypes.Login)
                        client.Credentials = new NetworkCredential(userID, password);
                    client.Send(message);
                }
            }
            return true;
        }

        /// <summary>
        /// "name&lt;address&gt;" or a bare address.
        /// </summary>
        private static System.Net.Mail.MailAddress ParseAddress(string receiver, Encoding encoding)
        {
            int open = receiver.IndexOf('<');
            int close = receiver.LastIndexOf('>');
            if (open >= 0 && close > open)
            {
                string name = receiver.Substring(0, open).Trim().Trim('"');
                string address = receiver.Substring(open + 1, close - open - 1).Trim();
                return new System.Net.Mail.MailAddress(address, name, encoding);
            }
            return new System.Net.Mail.MailAddress(receiver);
        }

        private static Encoding GetEncoding(MailEncodings mailEncoding)
        {
            switch (mailEncoding)
            {
                case MailEncodings.UTF7:
                    return Encoding.UTF7;
                case MailEncodings.UTF8:
                    // no byte-order mark in front of the body
                    return new UTF8Encoding(false);
                case MailEncodings.ASCII:
                    return Encoding.ASCII;
                case MailEncodings.ISO88591:
                    return Encoding.GetEncoding("iso-8859-1");
                case MailEncodings.GB2312:
                    return Encoding.GetEncoding("gb2312");
                default:
                    return Encoding.Default;
            }
        }
    }
}
