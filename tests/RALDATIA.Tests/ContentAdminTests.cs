/*
 * Tests the shop's content and admin features against a live database: CMS articles, item lists,
 * topics, admin users, the admin menu, freight, subscriptions, the campaign counter and paged
 * queries. Each test creates its own rows and checks them through the business and data classes.
 * Helpers such as SqlHelper and Shop read back what those calls did not return. Article,
 * item-list, topic, user and subscription names get a fresh suffix from NewKey, and other ids come
 * from Rnd, so reruns do not meet rows left by earlier runs. IdOf recovers generated ids by those
 * unique names. Regions must run before any test that needs region 7001, 7002 or 7003.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using RALDATIA.Business;
using RALDATIA.Common;
using RALDATIA.Dao;
using RALDATIA.Model;
using RALDATIA.User;
using Xunit;

namespace RALDATIA.Tests
{
    /// <summary>
    /// CMS articles, item lists and topics, admin users and menu, freight, subscriptions, e-mail
    /// campaign counter and paged queries. Titles and names t7_*, regions 7001-7003, other keys 7*.
    /// </summary>
    public class ContentAdminTests
    {
        /// <summary>
        /// Shared source of random ids. Next(999999) yields 0 to 999998, so the ids built from it
        /// fall in 7000000 to 7998998.
        /// </summary>
        private static readonly Random Rnd = new Random();

        /// <summary>
        /// Appends the first 10 hex digits of a new GUID, so NewKey("文") gives "t7_文" plus 10 hex
        /// characters. This keeps names unique across runs.
        /// </summary>
        private static string NewKey(string what)
        {
            return "t7_" + what + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        private static int IdOf(string sql, string name)
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql, new SqlParameter("@n", name)));
        }

        /// <summary>
        /// Builds a province 7001 (depth 1), a city 7002 under it (depth 2) and a district 7003
        /// under the city (depth 3). The NOT EXISTS guard makes repeated calls from several tests
        /// insert each region only once.
        /// </summary>
        private static void Regions()
        {
            // Each array holds the region id, name, parent id and depth in that order. AreaId is
            // set to the region id.
            foreach (object[] r in new[] { new object[] { 7001, "t7省", 0, 1 }, new object[] { 7002, "t7市", 7001, 2 }, new object[] { 7003, "t7区", 7002, 3 } })
                Shop.Exec("INSERT INTO WEB_REGIONS(RegionID,RegionName,ParentID,Sort,Depth,IS_PAY_ONLINE,AreaId) SELECT @id,@n,@p,0,@d,0,@id WHERE NOT EXISTS(SELECT 1 FROM WEB_REGIONS WHERE RegionID=@id)",
                    "id", r[0], "n", r[1], "p", r[2], "d", r[3]);
        }

        // ---- CMS articles ----

        [Fact]
        public void ArticlesAreEditedAsDraftsAndPublished()
        {
            string title = NewKey("文");
            Assert.True(Business.Cms.AddCms(title, "描述", 7, "关键"));
            // AddCms returns only a bool, so the new id is read back by its unique title.
            int id = IdOf("SELECT CMS_ID FROM WEB_CMS WHERE CMS_TITLE=@n", title);
            Assert.True(Business.Cms.EditCmsContent(id, "<p>草稿</p>"));
            Assert.Equal("<p>草稿</p>", Business.Cms.GetCmsContent(id));
            // Publishing copies the draft into CMS_CONTENT_PUBLIC and sets IS_PUBLIC to 1, which
            // the row read back below confirms.
            Assert.True(Business.Cms.CmsContentPublish(id));
            DataRow row = SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, "SELECT CMS_CONTENT_PUBLIC,IS_PUBLIC FROM WEB_CMS WHERE CMS_ID=" + id).Rows[0];
            Assert.Equal("<p>草稿</p>|1", row[0] + "|" + row[1]);

            Assert.True(Business.Cms.EditCms(id, title + "b", "新描述", 8, "新关键"));
            CmsInfo info = Business.Cms.GetUserCms(id);
            Assert.Equal(title + "b|新描述|新关键|8", string.Join("|", info.Title, info.Description, info.Keyword, info.Type));
            // This one-argument read returns the draft column and, as the next read shows, fills a
            // cache for this id.
            Assert.Equal("<p>草稿</p>", Business.Cms.GetCmsDT(id.ToString()).Rows[0]["CMS_CONTENT"]);
            Assert.True(Business.Cms.EditCmsContent(id, "<p>二稿</p>"));
            Assert.Equal("<p>草稿</p>", Business.Cms.GetCmsDT(id.ToString()).Rows[0]["CMS_CONTENT"]);   // cached for 5 minutes
            // Passing 0 as the second argument returns the second draft at once, so that argument
            // governs whether the cached copy is used.
            Assert.Equal("<p>二稿</p>", Business.Cms.GetCmsDT(id.ToString(), 0).Rows[0]["CMS_CONTENT"]);

            // A non-numeric id and a negative id both yield null rather than an empty result.
            Assert.Null(Business.Cms.GetCmsDT("abc"));
            Assert.Null(Business.Cms.GetUserCms(-7));
        }

        // ---- CMS item lists ----

        [Fact]
        public void ItemListsAreEditedAsDraftAndShownOncePublished()
        {
            string key = NewKey("轮");
            Assert.True(Business.UserCms.AddUserCms(key, "首页轮播", "/index.aspx"));
            int id = IdOf("SELECT CMS_ID FROM WEB_USER_CMS WHERE CMS_TITLE=@n", key);
            // A list with no items yet yields null, not an empty list.
            Assert.Null(Business.UserCms.GetCmsItemList(id));
            // The four-argument CmsItem takes no id, while the five-argument form takes the id
            // first. The last argument is the sort value, so b sorts second though it is added
            // first.
            CmsItem b = new CmsItem("/i/b.jpg", "第二", "/b", "2") { Color = "red" };
            CmsItem a = new CmsItem("a1", "/i/a.jpg", "第一", "/a", "1");
            Assert.True(Business.UserCms.AddCmsItem(id, b));
            Assert.True(Business.UserCms.AddCmsItem(id, a));
            Assert.True(Business.UserCms.AddCmsItem(id, new CmsItem("c1", "/i/c.jpg", "第三", "/c", "3")));
            Assert.Equal(new[] { "第一", "第二", "第三" }, Business.UserCms.GetCmsItemList(id).Select(x => x.Desciption));
            Assert.True(Business.UserCms.EditCmsItem(id, new CmsItem("a1", "/i/a2.jpg", "第一改", "/a2", "1")));
            // Editing an item whose id the list does not hold returns false.
            Assert.False(Business.UserCms.EditCmsItem(id, new CmsItem("zz", "", "", "", "9")));
            Assert.True(Business.UserCms.DeleteCmsItem(id, "c1"));
            // Lookup by key gives the same items as lookup by id. The deleted "c1" is gone and the
            // rest keep sort order 1, 2.
            Assert.Equal(new[] { "第一改", "第二" }, Business.UserCms.GetCmsItemList(key).Select(x => x.Desciption));

            // visitors see nothing until the list is published; a preview shows the draft
            Assert.Null(RALDATIA.User.Cms.GetCmsList(key, false));
            // With preview set to true, the unpublished draft's two items come back.
            Assert.Equal(2, RALDATIA.User.Cms.GetCmsList(key, true).Count);
            Assert.True(Business.UserCms.PublishUserCms(id));
            List<CmsItem> shown = RALDATIA.User.Cms.GetCmsList(key, false);
            Assert.Equal(new[] { "/a2", "/b" }, shown.Select(x => x.Href));
            Assert.All(shown, x => Assert.True(x.IsPublish));
            // Items are joined with the given separator. A Color becomes a style attribute placed
            // before href, and items without one get a bare link.
            Assert.Equal("<a href=\"/a2\">第一改</a> | <a style=\"color:red\" href=\"/b\">第二</a>", RALDATIA.User.Cms.GetCmsHrefList(key, " | ", 5, false));
            // The count argument caps the links. A cap of 1 keeps only the first item in sort
            // order.
            Assert.Equal("<a href=\"/a2\">第一改</a>", RALDATIA.User.Cms.GetCmsHrefList(key, " | ", 1, false));
            // An unknown key gives null even in preview mode.
            Assert.Null(RALDATIA.User.Cms.GetCmsHrefList(NewKey("无"), ",", 5, true));

            Assert.True(Business.UserCms.UpdateUserCms(id, key + "b", "新说明", "/new.aspx"));
            Model.UserCms cms = Business.UserCms.GetUserCms(id);
            Assert.Equal(key + "b|新说明|/new.aspx", cms.Title + "|" + cms.Description + "|" + cms.Page);
            Assert.True(Business.UserCms.DeleteUserCms(id));
            Assert.Null(Business.UserCms.GetUserCms(id));
            // Once the list is deleted, publishing it and adding a null item both return false.
            Assert.False(Business.UserCms.PublishUserCms(id));
            Assert.False(Business.UserCms.AddCmsItem(id, null));
        }

        // ---- topic pages ----

        [Fact]
        public void TopicPagesKeepTheirHeadAndSortedItems()
        {
            string title = NewKey("专题");
            // Start and end dates are passed as strings and come back as DateTime values.
            Assert.True(Business.Toptic.AddToptic(title, "2026-01-01", "2026-12-31"));
            int id = IdOf("SELECT TOPTIC_ID FROM WEB_TOPTIC WHERE TITLE=@n", title);
            Assert.True(Business.Toptic.AddTopticItem(id, new TopticItem("t2", "/i/2.jpg", "乙", "/2", "2")));
            Assert.True(Business.Toptic.AddTopticItem(id, new TopticItem("t1", "/i/1.jpg", "甲", "/1", "1")));
            // This item has no id, as with CmsItem's four-argument form.
            Assert.True(Business.Toptic.AddTopticItem(id, new TopticItem("/i/3.jpg", "丙", "/3", "3")));
            Assert.True(Business.Toptic.EditTopticItem(id, new TopticItem("t2", "/i/2b.jpg", "乙改", "/2b", "2")));
            Assert.False(Business.Toptic.EditTopticItem(id, new TopticItem("zz", "", "", "", "9")));
            Assert.True(Business.Toptic.DeleteTopticItem(id, "t1"));
            // "t1" is deleted and the remaining items come back in sort order 2, 3.
            Assert.Equal(new[] { "乙改", "丙" }, Business.Toptic.GetTopticItemList(id).Select(x => x.Desciption));
            Assert.True(Business.Toptic.EditTopticContent(id, "<h1>头</h1>"));
            Assert.Equal("<h1>头</h1>", Business.Toptic.GetTopContent(id));

            Assert.True(Business.Toptic.UpdateToptic(id, title + "b", "2026-02-01", "2026-03-01"));
            Model.Toptic t = Business.Toptic.GetTopticInfo(id);
            // GetTopticInfo bundles the title, the head content and the sorted item list in one
            // object.
            Assert.Equal(title + "b|<h1>头</h1>|乙改,丙", t.Title + "|" + t.TopContent + "|" + string.Join(",", t.TopticItemList.Select(x => x.Desciption)));
            Assert.Equal(new[] { new DateTime(2026, 2, 1), new DateTime(2026, 3, 1) }, new[] { t.StartTime, t.EndTime });
            // The creation time is set when the topic is inserted, so it must fall within the last
            // five minutes.
            Assert.InRange(t.CreateTime, DateTime.Now.AddMinutes(-5), DateTime.Now);
            // The visitor-side lookup finds the topic by its new title and returns its items.
            Assert.Equal(new[] { "/2b", "/3" }, RALDATIA.User.Toptic.GetToptic(title + "b").Select(x => x.Href));
            // SaveTopticContent replaces the whole item list. The result is ordered by sort value,
            // so "5" comes before "9" whatever the input order.
            Assert.True(Business.Toptic.SaveTopticContent(id, new List<TopticItem> { new TopticItem("t9", "", "后", "/9", "9"), new TopticItem("t5", "", "前", "/5", "5") }));
            Assert.Equal(new[] { "前", "后" }, Business.Toptic.GetTopticItemList(id).Select(x => x.Desciption));

            Assert.True(Business.Toptic.DeleteToptic(id));
            Assert.Null(Business.Toptic.GetTopticInfo(id));
            Assert.Null(RALDATIA.User.Toptic.GetToptic(NewKey("无")));
            string undated = NewKey("专题");
            // Null dates are accepted, and StartTime then reads back as default(DateTime).
            Assert.True(Business.Toptic.AddToptic(undated, null, null));
            int undatedId = IdOf("SELECT TOPTIC_ID FROM WEB_TOPTIC WHERE TITLE=@n", undated);
            Model.Toptic u = Business.Toptic.GetTopticInfo(undatedId);
            Assert.Equal(new object[] { undated, default(DateTime) }, new object[] { u.Title, u.StartTime });
            Assert.True(Business.Toptic.DeleteToptic(undatedId));
            // After its topic is deleted, deleting one of its items returns false.
            Assert.False(Business.Toptic.DeleteTopticItem(id, "t2"));
        }

        // ---- admin users ----

        [Fact]
        public void AdminUsersAreAddedChangedAndRemoved()
        {
            string name = NewKey("管");
            // CheckAdminExist looks only at admin users, so a fresh name is absent before AddUser.
            Assert.False(AdminUser.CheckAdminExist(name));
            Assert.True(AdminUser.AddUser(name, "真名", "pw", 7, true));
            Assert.True(AdminUser.CheckAdminExist(name));
            Assert.False(AdminUser.CheckUserExist(name));   // shop customers only
            int id = IdOf("SELECT USER_ID FROM ADMIN_USERS WHERE USER_NAME=@n", name);
            AdminUserInfo u = AdminUser.GetUser(id);
            // The fifth AddUser argument becomes Forbidden, and 7 becomes the group id.
            Assert.Equal(name + "|真名|7|True", string.Join("|", u.LoginName, u.RealName, u.GroupID, u.Forbidden));

            // SetUserPassword needs no old password. ResetPassword only succeeds when the old one
            // matches.
            Assert.True(AdminUser.SetUserPassword(id, "pw2"));
            Assert.False(AdminUser.ResetPassword(id, "wrong", "pw3"));
            Assert.True(AdminUser.ResetPassword(id, "pw2", "pw3"));
            // A successful login returns the user's id.
            Assert.Equal(id, AdminUser.UserLogin(name, "pw3"));

            // Setting a fixed past creation time lets the next lines show that UpdateUser leaves
            // it untouched.
            Shop.Exec("UPDATE ADMIN_USERS SET USER_CREATE_TIME='2012-01-02' WHERE USER_ID=@i", "i", id);
            Assert.True(AdminUser.UpdateUser(id, name, "新名", 8, false));
            Assert.Equal(new DateTime(2012, 1, 2), Shop.Scalar("SELECT USER_CREATE_TIME FROM ADMIN_USERS WHERE USER_ID=@i", "i", id));
            u = AdminUser.GetUser(id);
            Assert.Equal(name + "|新名|8|False", string.Join("|", u.LoginName, u.RealName, u.GroupID, u.Forbidden));
            Assert.True(AdminUser.DeleteUser(id));
            Assert.Null(AdminUser.GetUser(id));
            Assert.False(AdminUser.DeleteUser(id));
            // ResetPassword on a deleted user returns false even with the last valid password.
            Assert.False(AdminUser.ResetPassword(id, "pw3", "x"));
        }

        // ---- admin menu ----

        [Fact]
        public void AdminMenuTreeShowsVisibleChildren()
        {
            // The parent id is only a random key and no menu row with that id is created. Its
            // children are found through it.
            string parent = (7000000 + Rnd.Next(999999)).ToString();
            Assert.True(AddMenuOP.AddMenuItem("t7_订单", "/a/order.aspx", parent, null));
            Assert.True(AddMenuOP.AddMenuItem("t7_商品", "/a/prod.aspx", parent, null));
            Assert.True(AddMenuOP.AddMenuItem("t7_隐藏", "/a/hide.aspx", parent, null));
            // Finds a direct child of the parent by name. First throws if no child has that name.
            Func<string, string> idOf = n => AddMenuOP.GetMenuTree(parent).Rows.Cast<DataRow>().First(r => (string)r["MenuName"] == n)["Id"].ToString();
            // Hiding one child lets the test tell the full tree apart from the visible list.
            Shop.Exec("UPDATE AdminMenu SET IsShow=0 WHERE Id=@i", "i", int.Parse(idOf("t7_隐藏")));
            string order = idOf("t7_订单");
            Assert.True(AddMenuOP.AddMenuItem("t7_退货", "/a/back.aspx", order, null));

            // GetMenuTree counts the three direct children, including the hidden one, but not the
            // grandchild "t7_退货".
            Assert.Equal(3, AddMenuOP.GetMenuTree(parent).Rows.Count);
            // GetItemPriceList returns only the visible children. The assertion sorts them because
            // their order is not fixed.
            List<Menu> shown = AddMenuOP.GetItemPriceList(parent);
            Assert.Equal(new[] { "t7_商品 /a/prod.aspx", "t7_订单 /a/order.aspx" }, shown.Select(m => m.MenuName + " " + m.MenuUrl).OrderBy(s => s));
            Assert.All(shown, m => Assert.Equal(parent, m.ParentID));

            Assert.True(AddMenuOP.UpdateMenuItem("t7_订单2", "/a/order2.aspx", order));
            Assert.Equal("t7_订单2 /a/order2.aspx", AddMenuOP.GetItemPriceList(parent).Where(m => m.ID == order).Select(m => m.MenuName + " " + m.MenuUrl).Single());
            Assert.True(AddMenuOP.DelMenuItem(order));   // the item and its children
            // No rows remain under the deleted item, so its child went with it.
            Assert.Empty(AddMenuOP.GetMenuTree(order).Rows);
            // Two children remain: "t7_商品" and the hidden one.
            Assert.Equal(2, AddMenuOP.GetMenuTree(parent).Rows.Count);
            Assert.True(AddMenuOP.DelMenuItem(idOf("t7_商品")));   // an item without children
            Assert.Single(AddMenuOP.GetMenuTree(parent).Rows);

            // A non-numeric parent gives null. Deleting an item that is already gone returns
            // false.
            Assert.Null(AddMenuOP.GetMenuTree("abc"));
            Assert.False(AddMenuOP.DelMenuItem(order));
        }

        // ---- freight and carriers ----

        [Fact]
        public void FreightRatesPerRegionAndCarrierPriceTheWeight()
        {
            Regions();
            // Clears rates left in the 7000-7999 region range by earlier runs, so the existence
            // check starts false.
            Shop.Exec("DELETE FROM FreihtRates WHERE RegionID BETWEEN 7000 AND 7999");
            string co = NewKey("快递");
            Assert.False(FreightDao.CheckCompanyExist(co));
            Assert.True(FreightDao.AddCompany(co, "次日达"));
            Assert.True(FreightDao.CheckCompanyExist(co));
            int cid = IdOf("SELECT Id FROM DeliverCompany WHERE CompanyName=@n", co);
            Assert.True(FreightDao.UpdateCompany(cid, co, "当日达"));
            Assert.Equal("当日达", FreightDao.GetCompanyInfo(cid).Rows[0]["Note"]);
            Assert.Contains(FreightDao.getCompanies().Rows.Cast<DataRow>(), r => (string)r["CompanyName"] == co);

            Assert.False(FreightDao.CheckFreihtExist(7001, cid));
            Assert.True(FreightDao.AddFreiht(7001, cid, 1m, 10m, 5m));
            Assert.True(FreightDao.CheckFreihtExist(7001, cid));
            FreightRate rate = FreightDao.GetFreightRate(7001, cid);
            // The numbers fit a first weight of 1 at price 10 plus 5 per extra unit rounded up.
            // Weight 0.5 costs 10, and 2.3 has 1.3 extra, rounded up to 2 units, for 10 + 2*5 =
            // 20.
            Assert.Equal(new[] { 10m, 20m }, new[] { 0.5m, 2.3m }.Select(rate.CalculateAmount));   // extra weight in whole units
            // The province list includes 7001. The city list for 7001 holds only its child 7002.
            Assert.Contains(FreightDao.getProvs().Rows.Cast<DataRow>(), r => Convert.ToInt32(r["RegionId"]) == 7001);
            Assert.Equal(new object[] { 7002 }, FreightDao.getCitys(7001).Rows.Cast<DataRow>().Select(r => r["RegionId"]));

            Assert.True(FreightDao.UpdateFreiht(rate.Id, 2m, 12m, 6m));
            DataRow info = FreightDao.GetInformation(rate.Id.ToString()).Rows[0];
            // The read-back joins region and company names, and OriginalPrice is the updated 12.
            Assert.Equal("t7省|" + co + "|12", info["RegionName"] + "|" + info["CompanyName"] + "|" + Convert.ToDecimal(info["OriginalPrice"]).ToString("0"));
            // After the update to 2, 12 and 6, weight 3 has 1 extra unit, giving 12 + 6 = 18.
            Assert.Equal(18m, FreightDao.GetFreightRate(7001, cid).CalculateAmount(3m));

            Assert.True(FreightDao.DelCompany(cid));
            // Deleting the company also removes its rates, so the joined lookup is empty.
            Assert.Empty(FreightDao.GetInformation(rate.Id.ToString()).Rows);
            Assert.Null(FreightDao.GetInformation("abc"));
            // No rate exists for region 7002 with this company, so the lookup gives null.
            Assert.Null(FreightDao.GetFreightRate(7002, cid));
        }

        // ---- subscriptions, e-mail campaign counter ----

        [Fact]
        public void SubscriptionsAreStoredOncePerEmail()
        {
            Regions();
            string mail = NewKey("订") + "@example.com";
            Assert.True(Business.Subscription.AddEmailSubscription(mail));
            // A second e-mail subscription with the same address is rejected.
            Assert.False(Business.Subscription.AddEmailSubscription(mail));
            Assert.True(Business.Subscription.CheckIsExist(0));   // e-mail only subscriptions carry user 0
            Assert.False(Business.Subscription.CheckIsExist(7000000 + Rnd.Next(999999)));

            string name = NewKey("收");
            // The region arguments are province, city and district ids as strings.
            Assert.True(Business.Subscription.AddMagazineSubscription(name, mail, "7001", "7002", "7003", "长安街1号", new DateTime(2026, 5, 6), "13812345678", "100000"));
            DataRow row = SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, "SELECT TYPE,EMAIL,CITY,Postalcode FROM WEB_SUBSCRIPTION WHERE CONSIGNEE=@n", new SqlParameter("@n", name)).Rows[0];
            Assert.Equal("0|" + mail + "|7002|100000", string.Join("|", row.ItemArray));
            // A count of 1 shows the magazine subscription shares the row of the earlier e-mail
            // subscription rather than adding one. That row keeps TYPE 0.
            Assert.Equal(1, Convert.ToInt32(Shop.Scalar("SELECT COUNT(*) FROM WEB_SUBSCRIPTION WHERE EMAIL=@m", "@m", mail)));
            // Only top-level regions are listed, so 7001 appears and its city 7002 does not.
            Assert.Contains(Business.Subscription.GetAllProvince().Rows.Cast<DataRow>(), r => Convert.ToInt32(r["RegionId"]) == 7001);
            Assert.DoesNotContain(Business.Subscription.GetAllProvince().Rows.Cast<DataRow>(), r => Convert.ToInt32(r["RegionId"]) == 7002);
        }

        [Fact]
        public void CampaignCounterAddsPositiveCounts()
        {
            int edm = 7000000 + Rnd.Next(999999);
            // Removes any row left by a run that drew the same id, so the insert cannot collide.
            Shop.Exec("DELETE FROM WEB_EDM WHERE EDM_ID=@e", "e", edm);
            Shop.Exec("INSERT INTO WEB_EDM(EDM_ID,COUNT) VALUES(@e,5)", "e", edm);
            Assert.True(Edm.AddEdmCount(edm, 3));
            // A zero count is refused and not applied, so the total is 5 + 3 = 8.
            Assert.False(Edm.AddEdmCount(edm, 0));
            Assert.Equal(8, Convert.ToInt32(Shop.Scalar("SELECT COUNT FROM WEB_EDM WHERE EDM_ID=" + edm)));
            // An id with no row returns false.
            Assert.False(Edm.AddEdmCount(edm + 1, 3));
            Shop.Exec("DELETE FROM WEB_EDM WHERE EDM_ID=@e", "e", edm);
        }

        // ---- paged queries ----

        [Fact]
        public void DataQueryFiltersSortsAndPages()
        {
            int user = 7000000 + Rnd.Next(999999);
            // Three addresses contain "路" and "丁"'s contains "街", so the LIKE filter leaves out
            // "丁".
            foreach (string[] a in new[] { new[] { "甲", "东路1号" }, new[] { "乙", "西路2号" }, new[] { "丙", "南路3号" }, new[] { "丁", "北街4号" } })
                Business.Address.AddAddress(user, a[0], 7001, 7002, 7003, a[1], "", "");
            string[] cols = { "CONSIGNEE", "ADDRESS", "ADDRESS_ID" };
            DataQuery q = new DataQuery("WEB_ADDRESS");
            q.AddQueryParam("USER_ID", user);
            q.AddLikeQueryParam("ADDRESS", "路");
            // The not-equal filter removes "乙", leaving "甲" and "丙" as the 2 rows counted in rows.
            q.AddNoEqualParam("CONSIGNEE", "乙");
            int rows;
            // Page 1 with page size 1 in descending order returns "丙", which was added after "甲".
            DataTable page1 = q.GetResult(cols, 1, 1, 2, "desc", out rows);
            Assert.Equal(new[] { "丙" }, page1.Rows.Cast<DataRow>().Select(r => (string)r["CONSIGNEE"]));
            Assert.Equal(2, rows);
            Assert.Equal("甲", q.GetResult(cols, 2, 1, 2, "desc", out rows).Rows[0]["CONSIGNEE"]);
            // The page just past the data gives an empty table. Two pages beyond it and page 0
            // give null, with rows set to 0.
            Assert.Empty(q.GetResult(cols, 3, 1, 2, "desc", out rows).Rows);
            Assert.Null(q.GetResult(cols, 4, 1, 2, "desc", out rows));   // past the end
            Assert.Equal(0, rows);
            Assert.Null(q.GetResult(cols, 0, 1, 2, "desc", out rows));

            // between: rows whose start is after the first value and whose end is before the second
            string[] p = { "2099990", "2099991", "2099992" };
            // Clears rows from earlier runs so the like filter below matches only these three
            // products.
            foreach (string id in p) Shop.Exec("DELETE FROM WEB_PROMOTION WHERE PRODUCT_ID=@p", "p", id);
            DateTime jan = new DateTime(1977, 1, 1);
            // p0 runs from day 10 to day 20, p1 from day 4 to day 20 and p2 from day 10 to day 40,
            // all counted from the 1977 date.
            Shop.Exec("INSERT INTO WEB_PROMOTION(PRODUCT_ID,START_TIME,END_TIME,PROMOTION_VALUE) VALUES(@a,@s1,@e1,1),(@b,@s2,@e1,1),(@c,@s1,@e2,1)",
                "a", p[0], "b", p[1], "c", p[2], "s1", jan.AddDays(10), "s2", jan.AddDays(4), "e1", jan.AddDays(20), "e2", jan.AddDays(40));
            DataQuery between = new DataQuery("WEB_PROMOTION");
            between.AddLikeQueryParam("PRODUCT_ID", "209999");
            between.AddBetweenQueryParam("START_TIME", "END_TIME", jan.AddDays(7), jan.AddDays(31));
            // With the range day 7 to day 31, p1 starts too early and p2 ends too late, so only p0
            // remains.
            Assert.Equal(new[] { p[0] }, between.GetResult(new[] { "PRODUCT_ID" }, 1, 10, 0, "asc", out rows).Rows.Cast<DataRow>().Select(r => (string)r["PRODUCT_ID"]));
            // An empty table name makes the constructor throw NullReferenceException.
            Assert.Throws<NullReferenceException>(() => new DataQuery(""));
        }
    }
}
