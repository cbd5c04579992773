/*
 * Tests the account side of the shop against a live database, using the Shop and Web helpers. It
 * covers login across two simulated requests, registration, password changes, the address book
 * with its data and HTML views, and favourites. Every test makes its own login name with NewName
 * or its own user id with NewUserId, so runs do not meet each other's rows. Regions inserts its
 * three rows only when they are absent, so any test may call it again. Web.Request sets up the
 * request that a new Session reads, and Web.NextRequest(first) lets a later Session see the
 * earlier login.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Web;
using RALDATIA.Business;
using RALDATIA.Common;
using RALDATIA.Model;
using RALDATIA.User;
using Xunit;

namespace RALDATIA.Tests
{
    /// <summary>
    /// Customer accounts: login, register, password, address book and regions, favourites.
    /// Login names t7_*, regions 7001-7003, user ids 7xxxxxx, products 2000000-2099999.
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// One generator shared by NewUserId and the favourites test for drawing ids inside their
        /// fixed ranges.
        /// </summary>
        private static readonly Random Rnd = new Random();

        private static string NewName()
        {
            // The "N" format writes the Guid as 32 hex digits with no hyphens, and the first 12 of
            // them make the name unique; the t7_ prefix marks the row as this class's data.
            return "t7_" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.com";
        }

        private static int NewUserId()
        {
            // Next(999999) returns 0 to 999998, so ids fall in 7000000 to 7999998.
            return 7000000 + Rnd.Next(999999);
        }

        /// <summary>
        /// Province 7001 > city 7002 > area 7003.
        /// </summary>
        private static void Regions()
        {
            // Each array holds id, name, parent and depth: the province hangs under 0 at depth 1,
            // and the area under the city at depth 3. WHERE NOT EXISTS keeps a second call from
            // inserting duplicate rows, and AreaId is set to the row's own id.
            foreach (object[] r in new[] { new object[] { 7001, "t7省", 0, 1 }, new object[] { 7002, "t7市", 7001, 2 }, new object[] { 7003, "t7区", 7002, 3 } })
                Shop.Exec("INSERT INTO WEB_REGIONS(RegionID,RegionName,ParentID,Sort,Depth,IS_PAY_ONLINE,AreaId) SELECT @id,@n,@p,0,@d,0,@id WHERE NOT EXISTS(SELECT 1 FROM WEB_REGIONS WHERE RegionID=@id)",
                    "id", r[0], "n", r[1], "p", r[2], "d", r[3]);
        }

        // ---- login and logout ----

        [Fact]
        public void LoginKeepsTheVisitorSignedInUntilLogout()
        {
            string name = NewName();
            int id = Business.User.RegisterUser(name, "pw123", "t7");
            HttpContext first = Web.Request();
            Session s = new Session(true);
            // Going by these four calls, SetUserLogin returns -2 for a wrong password, 0 for a
            // well-formed name nobody registered, -1 for a name that fails validation (it is
            // refused at registration too) and 1 on success.
            Assert.Equal(-2, s.SetUserLogin(name, "wrong"));
            Assert.Equal(0, s.SetUserLogin(NewName(), "pw123"));
            Assert.Equal(-1, s.SetUserLogin("t7_no-name", "pw123"));
            Assert.Equal(1, s.SetUserLogin(name, "pw123"));
            Assert.Equal(id, s.UserID);
            // The uid cookie written by the successful login, kept so it can be replayed once the
            // user has logged out.
            string token = first.Response.Cookies["uid"].Value;

            // A second request following the first: the new Session has to restore the same user
            // id and login name.
            Web.NextRequest(first);
            Session again = new Session(true);
            Assert.Equal(id, again.UserID);
            Assert.Equal(name, again.LoginName);
            Assert.True(again.Logout());
            Assert.Equal(-1, again.UserID);

            // a browser that still sends the old token is signed out
            Web.Request("", new HttpCookie("session_id", s.SessionID), new HttpCookie("uid", token));
            Session after = new Session(true);
            Assert.Equal(s.SessionID, after.SessionID);
            Assert.True(after.UserID <= 0);
            Assert.Null(after.LoginName);
        }

        // ---- register ----

        [Fact]
        public void RegisterStoresTheHashedPasswordAndRefusesTakenOrInvalidNames()
        {
            string name = NewName();
            Assert.False(Business.User.CheckUserExist(name));
            int id = Business.User.RegisterUser(name, "pw123", null);
            Assert.True(id > 0);
            Assert.True(Business.User.CheckUserExist(name));
            // The stored password is the MD5 string of the plain one, and a null source is stored
            // as an empty string.
            DataRow row = SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, "SELECT Password,Source FROM WEB_USER WHERE UserID=" + id).Rows[0];
            Assert.Equal(Utility.GetMd5String("pw123"), row["Password"]);
            Assert.Equal("", row["Source"]);

            // For a name that is already taken RegisterUser returns -2, and for an invalid name it
            // returns -1, instead of a new id.
            Assert.Equal(-2, Business.User.RegisterUser(name, "x", "web"));
            Assert.Equal(-1, Business.User.RegisterUser("t7_no-name", "x", "web"));
            // An eleven-digit number is accepted as a user name and a ten-digit one is not.
            Assert.True(Verify.IsValidUserName("13812345678"));
            Assert.False(Verify.IsValidUserName("1381234567"));
        }

        // ---- change password ----

        [Fact]
        public void ChangingThePasswordNeedsTheOldOne()
        {
            string name = NewName();
            int id = Business.User.RegisterUser(name, "old1", "t7");
            // The three-argument UpdatePwd returns -2 for a wrong old password, 1 on success and
            // -1 for an unknown user. The two-argument overload sets the password without the old
            // one and returns a bool.
            Assert.Equal(-2, Business.User.UpdatePwd(id, "wrong", "new1"));
            Assert.Equal(1, Business.User.UpdatePwd(id, "old1", "new1"));
            // Login returns the user id, or -2 when the password is wrong, so the old password
            // stops working after a change.
            Assert.Equal(id, Business.User.Login(name, "new1"));
            Assert.Equal(-2, Business.User.Login(name, "old1"));
            Assert.True(Business.User.UpdatePwd(id, "new2"));
            Assert.Equal(id, Business.User.Login(name, "new2"));

            Assert.Equal(-1, Business.User.UpdatePwd(-7, "a", "b"));
            Assert.False(Business.User.UpdatePwd(-7, "x"));
        }

        // ---- address book and regions ----

        [Fact]
        public void AddressBookAddsEditsListsDefaultsAndDeletes()
        {
            Regions();
            int user = NewUserId();
            int a = Business.Address.AddAddress(user, "张三", 7001, 7002, 7003, "长安街1号", "010-1234567", "13812345678");
            // Sets the two additions apart in time; the list and the default below expect the
            // newer address, b, to come first.
            Thread.Sleep(20);
            int b = Business.Address.AddAddress(user, "李四", 7001, 7002, 7003, "西单2号", "", "13812345679");
            Assert.True(a > 0 && b > a);
            AddressInfo got = Business.Address.GetAddress(a);
            Assert.Equal(user + "|张三|7001|7002|7003|长安街1号|010-1234567|13812345678",
                string.Join("|", got.UserID, got.Consignee, got.ProvinceID, got.CityID, got.AreaID, got.Address, got.Telphone, got.Mobile));

            // EditAddress returns 1 only for the owning user. With another user id it returns 0
            // and changes nothing, as the read back below shows.
            Assert.Equal(1, Business.Address.EditAddress(a, user, "张三丰", 7001, 7002, 7003, "长安街3号", "", "13812345670"));
            Assert.Equal(0, Business.Address.EditAddress(a, user + 1, "某人", 7001, 7002, 7003, "别处", "", ""));
            got = Business.Address.GetAddress(a);
            Assert.Equal("张三丰|长安街3号|13812345670", got.Consignee + "|" + got.Address + "|" + got.Mobile);

            Assert.Equal(new[] { b, a }, Business.Address.GetAddresList(user).Select(x => x.AddressID));
            Assert.Equal(b, Business.Address.GetDefaultAddress(user).AddressID);   // none chosen: the newest
            // The id is passed as a string; a non-numeric one such as "x" makes SetDefaultAddress
            // return false.
            Assert.True(Business.Address.SetDefaultAddress(user, a.ToString()));
            Assert.Equal(a, Business.Address.GetDefaultAddress(user).AddressID);
            // The check matches consignee and address together, so a known consignee with another
            // address gives false.
            Assert.True(Business.Address.CheckAddressExist(user, "李四", "西单2号"));
            Assert.False(Business.Address.CheckAddressExist(user, "李四", "长安街3号"));

            // Deleting needs the owner: another user's id gives false and keeps the row.
            Assert.False(Business.Address.DeleteAddress(user + 1, b));
            Assert.True(Business.Address.DeleteAddress(user, b));
            Assert.Equal(new[] { a }, Business.Address.GetAddresList(user).Select(x => x.AddressID));
            Assert.Null(Business.Address.GetDefaultAddress(user + 1));
            Assert.False(Business.Address.SetDefaultAddress(user, "x"));
            Assert.Null(Business.Address.GetAddress(-7));
        }

        [Fact]
        public void RegionNamesAndAddressPagesShowTheBook()
        {
            Regions();
            int user = NewUserId();
            int a = Business.Address.AddAddress(user, "张<三>", 7001, 7002, 7003, "长安街1号", "", "13812345678");

            // GetRegion takes a parent id and returns its children, so province 7001 yields only
            // city 7002.
            Assert.Equal(new object[] { 7002 }, Business.Address.GetRegion(7001).Rows.Cast<DataRow>().Select(r => r["RegionID"]));
            Assert.Equal("t7市", Business.Address.GetRegionName("7002"));
            Assert.Null(Business.Address.GetRegionName("7x"));
            // The result starts with "OK" and then the three names joined. If any of the ids is
            // unknown it holds only "ERROR".
            Assert.Equal(new object[] { "OK", "t7省t7市t7区" }, Business.Address.GetFullRegion("7001", "7002", "7003").ToArray());
            Assert.Equal(new object[] { "ERROR" }, Business.Address.GetFullRegion("7001", "7999", "7003").ToArray());

            string list = User.Address.GetAddressList(user);
            // The consignee is HTML-encoded, and the empty telephone is shown as "-" before the
            // mobile number.
            Assert.Contains("张&lt;三&gt;", list);
            Assert.Contains(">-&nbsp;/&nbsp;13812345678<", list);
            Assert.Contains("DeleteAddress(" + a + ")", list);
            string form = User.Address.GetAddress(user, a);
            // The edit form preselects the stored city. Its hidden txtID carries the address id,
            // or -1 for a new address, and another user's address gives null.
            Assert.Contains("<option selected value=\"7002\">t7市</option>", form);
            Assert.Contains("value=\"" + a + "\" id=\"txtID\"", form);
            Assert.Contains("value=\"-1\" id=\"txtID\"", User.Address.GetAddress(user, -1));
            Assert.Null(User.Address.GetAddress(user + 1, a));

            int rows;
            // Page 1 of the address table, with the total row count in rows. AddressOp returns
            // null for page -1.
            Assert.Equal(a, (int)MyHtml.GetAddressTable(user, 1, out rows).Rows[0]["ADDRESS_ID"]);
            Assert.Equal(1, rows);
            Assert.Equal(a, (int)AddressOp.GetAddressTable(user, 1, out rows).Rows[0]["ADDRESS_ID"]);
            Assert.Null(AddressOp.GetAddressTable(user, -1, out rows));
            string mine = MyHtml.GetAddressList(user, 1);
            Assert.Contains("dispayAddress(" + a + ")", mine);
            Assert.Contains("<td width=\"20%\">-&nbsp;/&nbsp;13812345678</td>", mine);
            string edit = MyHtml.GetAddress(user, a);
            Assert.Contains("编辑收货地址", edit);
            Assert.Contains("<option selected value=\"7003\">t7区</option>", edit);
            Assert.Contains("新增收货地址", MyHtml.GetAddress(user, -1));
            Assert.Null(MyHtml.GetAddress(user + 1, a));
        }

        // ---- favourites ----

        [Fact]
        public void FavouritesAreListedWithTheirProductsAndRemoved()
        {
            // Next(99000) returns 0 to 98998, so start+2 is at most 2099000 and all three ids stay
            // within the 2000000-2099999 range.
            int start = 2000000 + Rnd.Next(99000);
            string[] p = { start.ToString(), (start + 1).ToString(), (start + 2).ToString() };
            foreach (string id in p)
            {
                // Clears rows left from an earlier run that drew the same ids.
                Shop.Exec("DELETE FROM ERP_PRODUCT WHERE PRODID=@p", "p", id);
                Shop.Exec("DELETE FROM WEB_FAVORITES WHERE PRODUCT_ID=@p", "p", id);
            }
            Shop.AddProduct(p[0], "t7_收藏0", 12.5m, 20, 21, 22, 23, 24);
            Shop.AddProduct(p[1], "t7_收藏1", 8m, 20, 21, 22, 23, 24);
            // Reloads the cached catalogue so that the products just written are found when the
            // favourites are rendered.
            Shop.LoadCatalogue();
            int user = NewUserId();
            foreach (string id in p) Assert.True(FavoriteOP.AddFavoriteProd(user, id));   // p[2] is no product

            Assert.True(FavoriteOP.CheckFavoriteExist(user, p[0]));
            Assert.False(FavoriteOP.CheckFavoriteExist(user + 1, p[0]));
            Assert.Equal(3, FavoriteOP.GetRowsCount(user));
            // PRODUCT_ID is read back as a string and sorted, so the comparison does not depend on
            // the order of rows.
            Assert.Equal(p, FavoriteOP.GetAllbyUserID(user).Rows.Cast<DataRow>().Select(r => (string)r["PRODUCT_ID"]).OrderBy(s => s));
            int rows;
            // The table holds all three favourites, but the HTML below lists only those with a
            // product, and p[2] does not appear.
            Assert.Equal(3, MyHtml.GetCollectTable(user, 1, out rows).Rows.Count);
            Assert.Equal(3, rows);
            string[] html = MyHtml.GetCollectHtml(user, 1);
            // Prices are rendered with two decimals after the ￥ sign, so 12.5 becomes ￥12.50.
            Assert.Contains(">t7_收藏0</a></td><td>￥12.50&nbsp;</td>", html[0]);
            Assert.Contains("delCollectProduct(" + p[1] + ")", html[0]);
            Assert.DoesNotContain(p[2], html[0]);
            // html[1] holds the pager, which marks page 1 as the current one.
            Assert.Contains("class=\"pageChoose\">1<", html[1]);

            Assert.True(FavoriteOP.DelFavoriteProd(user, p[0]));
            // A second delete of the same favourite returns false, and the count drops from 3 to 2
            // only once.
            Assert.False(FavoriteOP.DelFavoriteProd(user, p[0]));
            Assert.Equal(2, FavoriteOP.GetRowsCount(user));
            // A non-numeric product id is refused.
            Assert.False(FavoriteOP.AddFavoriteProd(user, "abc"));
            Assert.Contains("收藏夹里还未添加有收藏商品", MyHtml.GetCollectHtml(user + 1, 1)[0]);
        }
    }
}
