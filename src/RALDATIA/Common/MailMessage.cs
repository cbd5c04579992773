/*
 * Holds one outgoing mail as plain settable state: sender, receivers, subject, body, attachments,
 * encoding and body type, with UTF8 and Html as the defaults. Email.SendMail fills one instance
 * and passes it to KSN_Smtp.SendMail, where the values are read; nothing in this class checks or
 * formats them. Receivers and Attachments are get-only collections created with the object, so
 * callers add entries to them rather than assigning new lists.
 */
using System.Web;
namespace RALDATIA.Common
{
    #region 枚举类型

    /// <summary>
    /// 邮件编码类型
    /// </summary>
    public enum MailEncodings
    {
        /// <summary>
        /// 默认
        /// </summary>
        Default,
        /// <summary>
        /// UTF7
        /// </summary>
        UTF7,
        /// <summary>
        /// UTF8
        /// </summary>
        UTF8,
        /// <summary>
        /// ASCII
        /// </summary>
        ASCII,
        /// <summary>
        /// ISO-88591-1
        /// </summary>
        ISO88591,
        /// <summary>
        /// GB2312
        /// </summary>
        GB2312
    }

    /// <summary>
    /// 邮件类型
    /// </summary>
    public enum MailTypes
    {
        /// <summary>
        /// 纯文本
        /// </summary>
        Plain,
        /// <summary>
        /// Html文本
        /// </summary>
        Html
    }
    #endregion

    /// <summary>
    /// 邮件消息
    /// </summary>
    public class MailMessage
    {
        #region 私有变量
        /// <summary>
        /// Sender, SenderName and MailBody start as null, so a message sent without setting them
        /// carries null rather than empty text.
        /// </summary>
        private string sender = null;
        private string sendername = null;
        /// <summary>
        /// Created once per message and never replaced; the Receivers property hands out this same
        /// instance, so every Add lands here. Email.SendMail adds its whole receiver string as one
        /// entry.
        /// </summary>
        private System.Collections.Specialized.StringCollection receivers = new System.Collections.Specialized.StringCollection();
        /// <summary>
        /// Subject and XMailer start as empty text rather than null.
        /// </summary>
        private string subject = "";
        private string xMailer = "";
        /// <summary>
        /// Holds attachment entries as strings and, like the receivers, is filled through its
        /// get-only property.
        /// </summary>
        private System.Collections.Specialized.StringCollection attachments = new System.Collections.Specialized.StringCollection();

        /// <summary>
        /// The body encoding stays UTF8 unless changed; Email.SendMail sets it to GB2312.
        /// </summary>
        private MailEncodings mailEncoding = MailEncodings.UTF8;
        /// <summary>
        /// Bodies count as Html unless changed; Email.SendMail passes an HTML body and leaves this
        /// as it is.
        /// </summary>
        private MailTypes mailType = MailTypes.Html;

        private string mailBody=null;
        #endregion

        #region 公共属性
        /// <summary>
        /// 发件人邮箱
        /// </summary>
        public string Sender
        {
            get
            {
                return sender;
            }
            set
            {
                sender = value;
            }
        }

        /// <summary>
        /// 发件人
        /// </summary>
        public string SenderName
        {
            get
            {
                return sendername;
            }
            set
            {
                sendername = value;
            }
        }

        /// <summary>
        /// 收件人
        /// 必须用Html形式,为了兼容163,最好不要带有别名
        /// </summary>
        public System.Collections.Specialized.StringCollection Receivers
        {
            get
            {
                return receivers;
            }
        }

        /// <summary>
        /// 主题
        /// </summary>
        public string Subject
        {
            get
            {
                return subject;
            }
            set
            {
                subject = value;
            }
        }

        /// <summary>
        /// 发送邮件程序名称
        /// </summary>
        public string XMailer
        {
            get
            {
                return this.xMailer;
            }
            set
            {
                this.xMailer = value; 
            }
        }

        #region 附件
        /// <summary>
        /// 添加附件
        /// </summary>
        public System.Collections.Specialized.StringCollection Attachments
        {
            // Returns the live collection, so adding to the result adds an attachment to this
            // message.
            get
            {
                return this.attachments; 
            }
        }

        #endregion

        /// <summary>
        /// 邮件编码
        /// </summary>
        public MailEncodings MailEncoding
        {
            get
            {
                return this.mailEncoding; 
            }
            set
            {
                this.mailEncoding = value; 
            }
        }

		/// <summary>
		/// 邮件类型
		/// </summary>
        public MailTypes MailType
        {
            get
            {
                return this.mailType; 
            }
            set
            {
                this.mailType = value; 
            }
        }

        /// <summary>
        /// 邮件内容
        /// </summary>
        public string MailBody
        {
            get
            {
                return mailBody;
            }
            set
            {
                mailBody = value;
            }
        }

        #endregion
    }
}
