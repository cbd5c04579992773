/*
 * Runs the shop's mail, SMS, marketplace import, upload and merchant messaging code against
 * services on this machine: an SMTP server started inside the test, and gateways reached through
 * the configured settings. Each gateway is seeded by posting JSON to /seed on the host and port of
 * its configured URL before the import or send under test runs. Afterwards the database rows, or
 * the gateway's own log, are checked. Run gives each test's ids, mobile numbers and sessions a
 * suffix of their own, because rows and gateway data persist between runs. The upload, image and
 * XML parser tests work on temporary folders and in-memory data instead.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Hosting;
using ICSharpCode.SharpZipLib.Zip;
using netDumbster.smtp;
using RALDATIA.Business;
using RALDATIA.Cofig;
using RALDATIA.Common;
using RALDATIA.Dao;
using RALDATIA.Model;
using RALDATIA.OrderAPI;
using RALDATIA.SMS;
using Xunit;

namespace RALDATIA.Tests
{
    /// <summary>
    /// Mail, SMS, marketplace order import, uploaded images and the merchant TCP message, each
    /// against its host on this machine: netDumbster for SMTP (started here on the SmtpPort setting)
    /// and stubs/Gateways for the SMS, TaoBao and JD gateways and the merchant peer (their
    /// addresses are the settings SMSAPI, TopApiUrl, JDApiUrl, MerchantHost/MerchantPort).
    /// </summary>
    public class MessagingTests
    {
        // Unique per run: the database and the gateways outlive a test run.
        static readonly string Run = DateTime.Now.ToString("MMddHHmmss") + new Random().Next(100, 999);

        [Fact]
        public void SendMail_DeliversReceiverSubjectAndBody()
        {
            // The server listens on the port the mail code is configured to use. Disposing it
            // stops the server, so the send after the block finds nothing listening.
            using (SimpleSmtpServer server = SimpleSmtpServer.Start(int.Parse(Setting("SmtpPort"))))
            {
                // The receivers are split at the semicolon, and the display-name form is reduced
                // to its address. The last argument becomes the sender's display name.
                bool sent = Email.SendMail("张三<zhang@shop.test>;li@shop.test", "订单确认", "<p>订单 1001 已收到</p>", "商城");

                Assert.True(sent);
                Assert.Equal(1, server.ReceivedEmailCount);
                SmtpMessage received = server.ReceivedEmail[0];
                Assert.Equal(new[] { "zhang@shop.test", "li@shop.test" }, received.ToAddresses.Select(a => a.Address));
                // The raw data is parsed with MimeKit so the subject and sender name are read in
                // decoded form. The body may arrive as a text part or an HTML part.
                MimeKit.MimeMessage mime = MimeKit.MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(received.Data)));
                Assert.Equal("订单确认", mime.Subject);
                Assert.Equal("商城", mime.From.Mailboxes.Single().Name);
                Assert.Contains("订单 1001 已收到", mime.TextBody ?? mime.HtmlBody);
            }
            // no server there any more: the failure is reported, not thrown
            Assert.False(Email.SendMail("li@shop.test", "s", "b", "商城"));
        }

        [Fact]
        public void SendSMS_RecordsTheMessageAndItsGatewayStatus()
        {
            // Run is 13 digits, ten from the clock and three random. Its last 8 digits after 139
            // make an 11-digit number that differs from run to run.
            string mobile = "139" + Run.Substring(Run.Length - 8);

            // SmsPost returns the status text for the gateway's answer.
            Assert.Equal("短信成功", smsPlan.SmsPost(mobile, "您的订单已发货 A&B"));
            // the gateway decides by the number: not a mobile number gives code 6, answered alone
            Assert.Equal("有效号码为空", SMSMessage.SendSMS("12345" + Run, "验证码 1234"));

            // The gateway's log line is status, mobile and message, separated by tabs. web_sms
            // keeps the message with status 1 for the delivered text and 6 for the refused number.
            Assert.Contains("1\t" + mobile + "\t您的订单已发货 A&B", GatewayGet(SMSConfig.SMSAPI, "/log"));
            DataTable sms = Shop.Query("select Message, Status from web_sms where Mobile=@m", "@m", mobile);
            Assert.Equal("您的订单已发货 A&B", sms.Rows[0]["Message"]);
            Assert.Equal("1", sms.Rows[0]["Status"].ToString());
            Assert.Equal("6", Shop.Query("select Status from web_sms where Mobile=@m", "@m", "12345" + Run).Rows[0][0].ToString());
        }

        [Fact]
        public void SmsSend_TextsMembersWithMobileLoginNames_AndDelSmsMessageRemovesOne()
        {
            // Both members are flagged with usersendmessage 1. Of these two, only the one whose
            // login name is a mobile number gets a text; the other gets no web_sms row.
            string mobile = "138" + Run.Substring(Run.Length - 8);
            Shop.Exec("insert into WEB_User(LoginName, Password, RegisterTime, usersendmessage) values(@n, 'x', getdate(), 1)", "@n", mobile);
            Shop.Exec("insert into WEB_User(LoginName, Password, RegisterTime, usersendmessage) values(@n, 'x', getdate(), 1)", "@n", "member" + Run);

            try
            {
                smsPlan.smsSend();
            }
            finally
            {
                // texted once: later runs of smsSend leave them alone
                Shop.Exec("update WEB_User set usersendmessage=2 where LoginName=@n", "@n", mobile);
                Shop.Exec("update WEB_User set usersendmessage=2 where LoginName=@n", "@n", "member" + Run);
            }

            // The texted row is then deleted by its SmsID, which leaves no row for that mobile.
            DataTable sent = Shop.Query("select SmsID, Status from web_sms where Mobile=@m", "@m", mobile);
            Assert.Equal("1", sent.Rows[0]["Status"].ToString());
            Assert.Equal(0, Shop.Query("select SmsID from web_sms where Mobile=@m", "@m", "member" + Run).Rows.Count);

            Assert.True(smsPlan.DelSmsMessage(sent.Rows[0]["SmsID"].ToString()));
            Assert.Equal(0, Shop.Query("select SmsID from web_sms where Mobile=@m", "@m", mobile).Rows.Count);
        }

        [Fact]
        public void AddTaoBaoOrder_ImportsPaidTradesWithDetailsAndNewBuyers()
        {
            // The paid trade has two sub-orders and status WAIT_SELLER_SEND_GOODS; the other trade
            // waits for payment. Their ids start with 1 and 2 before Run, so they differ within a
            // run.
            string session = "session" + Run;
            string paid = "1" + Run, unpaid = "2" + Run;
            SeedTop(session, "["
                + TradeJson(paid, "buyer" + Run, "WAIT_SELLER_SEND_GOODS", "[" + OrderJson(paid + "1", "SKU-A" + Run, 2, "WAIT_SELLER_SEND_GOODS")
                    + "," + OrderJson(paid + "2", "SKU-B" + Run, 1, "WAIT_SELLER_SEND_GOODS") + "]") + ","
                + TradeJson(unpaid, "other" + Run, "WAIT_BUYER_PAY", "[" + OrderJson(unpaid + "1", "SKU-C" + Run, 1, "WAIT_BUYER_PAY") + "]")
                + "]");

            string msg;
            // The seeded trade has total_fee 100, post_fee 10 and payment 100. The expected
            // SUM_PAY of 110 is the first two added, SUM_PAIED is the payment, and DISCOUNT_SUM is
            // 10. The order's user is a WEB_USER row whose UserName is the buyer nick.
            Assert.True(TaoBaoOrderOP.AddTaoBaoOrder(session, out msg));

            DataTable order = Shop.Query("select USER_ID, USER_NAME, SUM_PAY, SUM_PAIED, DISCOUNT_SUM, SOURCE from WEB_ORDER where ORDER_ID=@id", "@id", paid);
            Assert.Equal("buyer" + Run, order.Rows[0]["USER_NAME"]);
            Assert.Equal(110m, Convert.ToDecimal(order.Rows[0]["SUM_PAY"]));
            Assert.Equal(100m, Convert.ToDecimal(order.Rows[0]["SUM_PAIED"]));
            Assert.Equal(10m, Convert.ToDecimal(order.Rows[0]["DISCOUNT_SUM"]));
            Assert.Equal("taobao", order.Rows[0]["SOURCE"]);
            DataTable buyer = Shop.Query("select UserID from WEB_USER where UserName=@n", "@n", "buyer" + Run);
            Assert.Equal(Convert.ToInt32(buyer.Rows[0]["UserID"]), Convert.ToInt32(order.Rows[0]["USER_ID"]));
            // the trade's sub-orders are the details of its order
            DataTable detail = Shop.Query("select PRODUCT_ID, PRODUCT_NAME, COUNT from WEB_ORDER_DETAIL where ORDER_ID=@id order by PRODUCT_ID", "@id", paid);
            Assert.Equal(new[] { "SKU-A" + Run, "SKU-B" + Run }, detail.Rows.Cast<DataRow>().Select(r => r["PRODUCT_ID"]));
            // The seeded title has 26 characters and is stored cut to 25. The count of 2 is the
            // sub-order's num.
            Assert.Equal(25, detail.Rows[0]["PRODUCT_NAME"].ToString().Length);
            Assert.Equal(2, Convert.ToInt32(detail.Rows[0]["COUNT"]));
            // the unpaid trade is not imported
            Assert.Equal(0, Shop.Query("select ORDER_ID from WEB_ORDER where ORDER_ID=@id", "@id", unpaid).Rows.Count);

            // a second import adds nothing twice
            Assert.True(TaoBaoOrderOP.AddTaoBaoOrder(session, out msg));
            Assert.Equal(2, Shop.Query("select ORDER_ID from WEB_ORDER_DETAIL where ORDER_ID=@id", "@id", paid).Rows.Count);
            Assert.Equal(1, Shop.Query("select ORDER_ID from WEB_ORDER where ORDER_ID=@id", "@id", paid).Rows.Count);
        }

        [Fact]
        public void JDOrders_SearchParseAndAdd()
        {
            // Two JD orders for one buyer: one waiting for stock-out and one finished.
            string waiting = "3" + Run, finished = "4" + Run, buyer = "jdbuyer" + Run;
            SeedJd("[" + JdOrderJson(waiting, "WAIT_SELLER_STOCK_OUT", buyer) + "," + JdOrderJson(finished, "FINISHED_L", buyer) + "]");

            // the '+' of the time's offset reaches the gateway as sent, so the signature holds
            string rsp = JDAPI.Post(JDConfig.Url, JDConfig.Appkey, JDConfig.AppSecret, JDConfig.Method, JDConfig.Access_token,
                new Dictionary<string, string> { { "360buy_param_json", "{\"order_state\":\"WAIT_SELLER_STOCK_OUT\",\"page\":\"1\",\"page_size\":\"10\",\"start_date\":\"2013-05-01T00:00:00+08:00\"}" } });
            List<ParentOrder> orders = new List<ParentOrder>();
            string total, code;
            // Filtering on WAIT_SELLER_STOCK_OUT leaves only the waiting order, so total is "1".
            // Its delivery text comes out as 01. sumPay is 125.00, which equals the seeded
            // order_total_price of 115 plus the freight_price of 10.
            Assert.True(JDAPI.JsonParseOrder(rsp, orders, out total, out code));
            Assert.Equal("1", total);
            ParentOrder order = orders.Single();
            Assert.Equal(waiting, order.order_id);
            Assert.Equal(buyer, order.fullname);
            Assert.Equal("01", order.delivery_type);
            Assert.Equal("SKU-" + Run, order.item_info_list.Single().sku_id);
            Assert.Equal("125.00", order.sumPay);
            // a model's time and number fields are read as such
            List<JdOrderTimes> times = new List<JdOrderTimes>();
            Assert.True(JDAPI.JsonParseOrder(rsp, times, out total, out code));
            Assert.Equal(new DateTime(2013, 5, 2, 10, 20, 30), times.Single().order_start_time);
            Assert.Equal(10d, times.Single().freight_price);

            // The order.get method returns the finished order by its id, with its state kept.
            rsp = JDAPI.Post(JDConfig.Url, JDConfig.Appkey, JDConfig.AppSecret, "360buy.order.get", JDConfig.Access_token,
                new Dictionary<string, string> { { "360buy_param_json", "{\"order_id\":\"" + finished + "\"}" } });
            ParentOrder one = JDAPI.JsonParseOneOrder<ParentOrder>(rsp, out code);
            Assert.Equal(finished, one.order_id);
            Assert.Equal("FINISHED_L", one.order_state);

            // The buyer is registered with source jingdong under the consignee name before the
            // order is added. The stored order keeps the consignee, the 125 and the source
            // jingdong.
            RALDATIA.Business.User.RegisterTaoBaoUser("137" + Run.Substring(Run.Length - 8), "888888", "jingdong", buyer);
            Assert.True(OrderDao.AddJDOrder(order, "07", "10"));
            DataTable row = Shop.Query("select CONSIGNEE, SUM_PAY, SOURCE from WEB_ORDER where ORDER_ID=@id", "@id", waiting);
            Assert.Equal(buyer, row.Rows[0]["CONSIGNEE"]);
            Assert.Equal(125m, Convert.ToDecimal(row.Rows[0]["SUM_PAY"]));
            Assert.Equal("jingdong", row.Rows[0]["SOURCE"]);
        }

        [Fact]
        public void GatewayErrors_AreRefused()
        {
            // TaoBao: a session the platform does not know gives an error response
            SeedTop("session" + Run, "[]");
            // Seeding gives the gateway a session of its own. An import with a different session
            // then fails, and msg carries error code 27 and its text.
            string msg;
            Assert.False(TaoBaoOrderOP.AddTaoBaoOrder("no-such-session" + Run, out msg));
            Assert.Contains("27", msg);
            Assert.Contains("Invalid session", msg);

            // JD: a wrong secret fails the signature, and the error text comes back as the code
            SeedJd("[]");
            string rsp = JDAPI.Post(JDConfig.Url, JDConfig.Appkey, "wrong-secret", JDConfig.Method, JDConfig.Access_token,
                new Dictionary<string, string> { { "360buy_param_json", "{\"page\":\"1\",\"page_size\":\"10\"}" } });
            // The parse fails, code holds the error text, and no orders are added.
            List<ParentOrder> orders = new List<ParentOrder>();
            string total, code;
            Assert.False(JDAPI.JsonParseOrder(rsp, orders, out total, out code));
            Assert.Equal("签名无效", code);
            Assert.Empty(orders);
            // no gateway there: the call fails with the reason as the code
            rsp = JDAPI.Post("http://127.0.0.1:9/", JDConfig.Appkey, JDConfig.AppSecret, JDConfig.Method, JDConfig.Access_token, new Dictionary<string, string>());
            Assert.False(JDAPI.JsonParseOrder(rsp, orders, out total, out code));
            Assert.NotEmpty(code);
        }

        [Fact]
        public void UploadedImages_UnZipAndFullPaths()
        {
            // A temporary site folder with an upload folder inside it. The zip holds one file, one
            // folder entry, one nested file and 1500 empty entries, so 1502 files are expected.
            string site = Path.Combine(Path.GetTempPath(), "shop-site-" + Run);
            Directory.CreateDirectory(Path.Combine(site, "upload"));
            string zip = Path.Combine(site, "pics.zip");
            using (ZipOutputStream z = new ZipOutputStream(File.Create(zip)))
            {
                z.PutNextEntry(new ZipEntry("front.jpg"));
                z.Write(new byte[] { 1, 2, 3 }, 0, 3);
                z.PutNextEntry(new ZipEntry("side/"));
                z.PutNextEntry(new ZipEntry("side/back.png"));
                z.Write(new byte[] { 4, 5 }, 0, 2);
                for (int i = 0; i < 1500; i++)
                    z.PutNextEntry(new ZipEntry("bulk/" + i + ".jpg"));
            }
            List<Dictionary<string, string>> files;
            string full, sized;
            // The upload calls run in a new AppDomain that copies this domain's setup, through a
            // SiteUploads proxy created in it. The domain is unloaded in finally, even if the call
            // throws.
            AppDomain domain = AppDomain.CreateDomain("site-" + Run, null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                SiteUploads uploads = (SiteUploads)domain.CreateInstanceAndUnwrap(typeof(SiteUploads).Assembly.FullName, typeof(SiteUploads).FullName);
                files = uploads.UnZipFiles(site, zip, "upload", out full, out sized);
            }
            finally
            {
                AppDomain.Unload(domain);
            }

            // The folder entry gives no file, and the nested file keeps only its name. Each
            // extracted file holds its bytes and keeps its extension, and the zip is gone
            // afterwards.
            Assert.Equal(new[] { "front.jpg", "back.png" }, files.Take(2).Select(f => f["orig_name"]));
            // among many uploads each gets a name of its own, none overwrites another
            Assert.Equal(1502, files.Select(f => f["new_name"]).Distinct().Count());
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(site, "upload", files[0]["new_name"])));
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Path.Combine(site, "upload", files[1]["new_name"])));
            Assert.EndsWith(".png", files[1]["new_name"]);
            Assert.False(File.Exists(zip));

            // Image paths map into the site's img folder. A size of 160 is inserted before the
            // extension, and a path already starting with /img is not prefixed again.
            Assert.Equal(Path.Combine(site, "img", "p", "1.jpg"), full);
            Assert.Equal(Path.Combine(site, "img", "p", "1_160.jpg"), sized);
            Directory.Delete(site, true);
        }

        [Fact]
        public void ResizeImage_FitsTheBox_AndSharpeningRaisesContrast()
        {
            string dir = Path.Combine(Path.GetTempPath(), "shop-img-" + Run);
            Directory.CreateDirectory(dir);
            // A 240 by 120 checkerboard is resized into a 100 by 100 box twice, once with the last
            // argument 0 and once with 2. A return of 0 is the success value.
            byte[] upload = MakeJpeg(240, 120);

            Assert.Equal(0, RALDATIA.Common.Image.ResizeImage(System.Drawing.Image.FromStream(new MemoryStream(upload)), Path.Combine(dir, "plain.jpg"), 100, 100, 0));
            Assert.Equal(0, RALDATIA.Common.Image.ResizeImage(System.Drawing.Image.FromStream(new MemoryStream(upload)), Path.Combine(dir, "sharp.jpg"), 100, 100, 2));

            using (Bitmap plain = new Bitmap(Path.Combine(dir, "plain.jpg")))
            using (Bitmap sharp = new Bitmap(Path.Combine(dir, "sharp.jpg")))
            {
                // 240x120 into a 100x100 box keeps the 2:1 shape
                Assert.Equal(new Size(100, 50), plain.Size);
                Assert.Equal(new Size(100, 50), sharp.Size);
                // Sharpening must raise the edge energy by more than 10 percent; if it does not,
                // the failure message shows both values.
                Assert.True(EdgeEnergy(sharp) > EdgeEnergy(plain) * 1.1, EdgeEnergy(sharp) + " vs " + EdgeEnergy(plain));
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ParserXmlToObject2_ReadsTradesWithOrders_AndFillsAnErrorResponse()
        {
            // Two trades: 501 with one order and a pay time, and 502 with two orders and no pay
            // time.
            string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><trades_sold_get_response><total_results>2</total_results><trades list=\"true\">"
                + "<trade><tid>501</tid><buyer_nick>买家一</buyer_nick><payment>99.50</payment><pay_time>2013-05-02 10:20:30</pay_time><status>WAIT_SELLER_SEND_GOODS</status>"
                + "<orders list=\"true\"><order><oid>5011</oid><num>2</num><price>30.25</price><title>茶杯</title></order></orders></trade>"
                + "<trade><tid>502</tid><buyer_nick>买家二</buyer_nick><payment>12</payment><status>TRADE_FINISHED</status>"
                + "<orders list=\"true\"><order><oid>5021</oid><num>1</num><price>12.00</price></order><order><oid>5022</oid><num>3</num><price>0</price></order></orders></trade>"
                + "</trades></trades_sold_get_response>";
            Parser parser = new Parser();
            List<Trade> trades = new List<Trade>();
            ErrorRsp error = new ErrorRsp();

            // Without a parent id, the method fills only the trade fields. It converts payment,
            // pay time and status, where WAIT_SELLER_SEND_GOODS gives 1, and leaves orders empty.
            parser.XmlToObject2(xml, "trades_sold_get", "trades/trade", trades, error);

            Assert.False(error.IsError);
            Assert.Equal(new[] { "501", "502" }, trades.Select(t => t.tid));
            Assert.Equal("买家一", trades[0].buyer_nick);
            Assert.Equal(99.50m, trades[0].payment);
            Assert.Equal(new DateTime(2013, 5, 2, 10, 20, 30), trades[0].pay_time);
            Assert.Equal(1, trades[0].statusText);
            Assert.Empty(trades[0].orders);

            // Given a trade id and the orders path, the same method fills that trade's orders:
            // 5021 and 5022, the second with num 3.
            parser.XmlToObject2(xml, "trades_sold_get", "trades/trade", trades[1].tid, "orders/order", trades[1].orders);
            Assert.Equal(new[] { "5021", "5022" }, trades[1].orders.Select(o => o.oid));
            Assert.Equal(3, trades[1].orders[1].num);
            Assert.Equal(12.00m, trades[1].orders[0].price);

            // An error_response fills each ErrorRsp field and sets IsError, and no trade is added.
            string errorXml = "<error_response><code>27</code><msg>Invalid session</msg><sub_code>isv.session-expired</sub_code><sub_msg>会话已过期</sub_msg></error_response>";
            List<Trade> none = new List<Trade>();
            ErrorRsp refused = new ErrorRsp();
            parser.XmlToObject2(errorXml, "trades_sold_get", "trades/trade", none, refused);
            Assert.True(refused.IsError);
            Assert.Equal("27", refused.code);
            Assert.Equal("Invalid session", refused.msg);
            Assert.Equal("isv.session-expired", refused.sub_code);
            Assert.Equal("会话已过期", refused.sub_msg);
            Assert.Empty(none);
        }

        [Fact]
        public void SendAndReceive_GetsThePeersReply()
        {
            // The peer's answer is ACK, then the UTF-8 byte count of the message, then the message
            // itself.
            string message = "PAY|" + config.merchantID + "|订单" + Run;

            string reply = new config().sendAndReceive(message);

            Assert.Equal("ACK " + Encoding.UTF8.GetByteCount(message) + " " + message, reply);
            // a reply longer than one read returns comes back whole
            message += new string('茶', 20000);
            Assert.Equal("ACK " + Encoding.UTF8.GetByteCount(message) + " " + message, new config().sendAndReceive(message));
        }

        // ---- helpers ----

        /// <summary>A caller's order model with a time and a number field.</summary>
        public class JdOrderTimes
        {
            /// <summary>
            /// The property names match keys of the seeded JD order.
            /// </summary>
            public DateTime order_start_time { get; set; }
            public double freight_price { get; set; }
        }

        static string Setting(string key)
        {
            // Reads appSettings from the test's configuration.
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// The upload calls as a page of a site whose root folder is root runs them, so that
        /// Server.MapPath maps into it. It runs in an AppDomain of its own: once a request of a site
        /// is made, the domain reads its settings from that site's web.config, not App.config.
        /// </summary>
        public class SiteUploads : MarshalByRefObject
        {
            /// <summary>
            /// The application virtual path and a current HttpContext rooted at root are set before
            /// the calls, so their path mapping lands under the site folder.
            /// </summary>
            public List<Dictionary<string, string>> UnZipFiles(string root, string zip, string folder, out string full, out string sized)
            {
                AppDomain.CurrentDomain.SetData(".appVPath", "/");
                HttpContext.Current = new HttpContext(new SiteWorkerRequest(root));
                List<Dictionary<string, string>> files = Utility.UnZipFiles(zip, folder, true);
                full = RALDATIA.Common.Image.GetImageFullPath("p/1.jpg");
                sized = RALDATIA.Common.Image.GetImageFullPath("/img/p/1.jpg", 160);
                return files;
            }
        }

        class SiteWorkerRequest : SimpleWorkerRequest
        {
            readonly string root;

            /// <summary>
            /// The base request is for default.aspx at virtual path / under root, with an empty
            /// query string. Its output goes to a StringWriter that is never read.
            /// </summary>
            public SiteWorkerRequest(string root) : base("/", root, "default.aspx", "", new StringWriter())
            {
                this.root = root;
            }

            public override string MapPath(string virtualPath)
            {
                // The leading slash is trimmed so Path.Combine does not treat the virtual path as
                // rooted. For example, /img/p/1.jpg maps to root\img\p\1.jpg.
                return Path.Combine(root, virtualPath.TrimStart('/'));
            }
        }

        static byte[] MakeJpeg(int width, int height)
        {
            using (Bitmap b = new Bitmap(width, height))
            {
                // Squares of 12 pixels alternate between a red and a blue colour. A 240 by 120
                // image gets 20 by 10 squares, giving many sharp edges for the sharpening test.
                for (int x = 0; x < width; x++)
                    for (int y = 0; y < height; y++)
                        b.SetPixel(x, y, ((x / 12) + (y / 12)) % 2 == 0 ? Color.FromArgb(200, 60, 40) : Color.FromArgb(40, 90, 210));
                MemoryStream jpeg = new MemoryStream();
                b.Save(jpeg, ImageFormat.Jpeg);
                return jpeg.ToArray();
            }
        }

        /// <summary>Sum of the brightness steps between horizontal neighbours.</summary>
        static long EdgeEnergy(Bitmap b)
        {
            long sum = 0;
            for (int y = 0; y < b.Height; y++)
                for (int x = 1; x < b.Width; x++)
                {
                    // Brightness is R + G + B, from 0 to 765. Each pair of horizontal neighbours
                    // adds the absolute difference of their brightness.
                    Color p = b.GetPixel(x - 1, y), q = b.GetPixel(x, y);
                    sum += Math.Abs((p.R + p.G + p.B) - (q.R + q.G + q.B));
                }
            return sum;
        }

        static string TradeJson(string tid, string nick, string status, string orders)
        {
            // Fees and payment are sent as strings. The receiver mobile is 136 plus the last 8
            // characters of the tid.
            return "{\"tid\":\"" + tid + "\",\"buyer_nick\":\"" + nick + "\",\"status\":\"" + status + "\","
                + "\"receiver_name\":\"王五\",\"receiver_mobile\":\"136" + tid.Substring(tid.Length - 8) + "\",\"receiver_phone\":\"\","
                + "\"receiver_address\":\"上海市 浦东新区 1号\",\"total_fee\":\"100.00\",\"post_fee\":\"10.00\",\"payment\":\"100.00\","
                + "\"pay_time\":\"2013-05-02 10:20:30\",\"buyer_memo\":\"请尽快发货\",\"orders\":" + orders + "}";
        }

        static string OrderJson(string oid, string sku, int num, string status)
        {
            // Each sub-order has price 33.33, the given count, and the sku as outer_iid. The
            // 26-character title is what gets cut to 25 when stored.
            return "{\"oid\":\"" + oid + "\",\"title\":\"景德镇手绘青花瓷茶杯套装六件套礼盒装（送杯垫）蓝色款\",\"num\":\"" + num + "\",\"price\":\"33.33\","
                + "\"outer_iid\":\"" + sku + "\",\"status\":\"" + status + "\"}";
        }

        /// <summary>A JD order as the gateway gives it; order_remark and telephone are JSON null.</summary>
        static string JdOrderJson(string id, string state, string buyer)
        {
            // A total of 115, freight of 10, and one sku at 57.50 with item_total 2. The delivery
            // text is the one the parser turns into 01.
            return "{\"order_id\":\"" + id + "\",\"order_state\":\"" + state + "\",\"order_total_price\":\"115.00\",\"freight_price\":\"10\","
                + "\"seller_discount\":\"0\",\"delivery_type\":\"只工作日送货(双休日、假日不用送)\",\"invoice_info\":\"不需要发票\",\"order_remark\":null,"
                + "\"order_start_time\":\"2013-05-02 10:20:30\",\"consignee_info\":{\"fullname\":\"" + buyer + "\",\"full_address\":\"北京 朝阳区 2号\","
                + "\"telephone\":null,\"mobile\":\"13500000000\",\"province\":\"北京\",\"city\":\"北京市\",\"county\":\"朝阳区\"},"
                + "\"item_info_list\":[{\"sku_id\":\"SKU-" + Run + "\",\"sku_name\":\"茶杯\",\"jd_price\":\"57.50\",\"item_total\":\"2\"}]}";
        }

        static void SeedTop(string session, string trades)
        {
            // The gateway is given the configured app key and secret together with a session and
            // its trades. The import test then calls it with that same session.
            GatewayPost(Setting("TopApiUrl"), "{\"app_key\":\"" + Setting("TopAppKey") + "\",\"secret\":\"" + Setting("TopAppSecret")
                + "\",\"session\":\"" + session + "\",\"trades\":" + trades + "}");
        }

        static void SeedJd(string orders)
        {
            // The gateway is given the configured key, secret and access token with its orders,
            // matching what JDAPI.Post later signs and sends.
            GatewayPost(JDConfig.Url, "{\"app_key\":\"" + JDConfig.Appkey + "\",\"secret\":\"" + JDConfig.AppSecret
                + "\",\"access_token\":\"" + JDConfig.Access_token + "\",\"orders\":" + orders + "}");
        }

        /// <summary>Gives data to the gateway serving url (POST /seed on the same host and port).</summary>
        static void GatewayPost(string url, string json)
        {
            // The seed call must answer ok, or the test fails here before anything is run against
            // the gateway.
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                Assert.Equal("ok", client.UploadString(GatewayUrl(url, "/seed"), json));
            }
        }

        static string GatewayGet(string url, string path)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                return client.DownloadString(GatewayUrl(url, path));
            }
        }

        static string GatewayUrl(string url, string path)
        {
            // Keeps the scheme, host and port of url and replaces its path and query with path.
            Uri uri = new Uri(url);
            return uri.Scheme + "://" + uri.Host + ":" + uri.Port + path;
        }
    }
}
