/*
 * Exercises coupons, gift cards and group-buy deals against the shop's database, Redis and session
 * carts. Each test builds its own products, users, batches and deals, using the reserved ids and
 * the "h8b" name prefix. The constructor wipes those rows before every test. The private helpers
 * write a product, log in a fresh customer, issue coupon or gift-card batches, insert raw orders
 * and create deals, and return the ids or codes that the tests then pass to the business classes.
 * Prices, limits and cart contents are chosen so that each assertion follows from simple sums.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDATIA.Business;
using RALDATIA.Common;
using RALDATIA.DAO;
using RALDATIA.Model;
using RALDATIA.User;
using Xunit;

namespace RALDATIA.Tests
{
    /// <summary>
    /// Coupons, gift cards and group buys: products 40001xx-40002xx, users 4999xx, orders
    /// 48000000xx, coupon batches and deals named "h8b...".
    /// </summary>
    public class CouponGiftTuanTests
    {
        /// <summary>
        /// A property, not a field: each read takes the clock again, so two uses within one test
        /// can differ slightly. The tests allow for this by using margins of whole days.
        /// </summary>
        private static DateTime Now { get { return DateTime.Now; } }

        /// <summary>
        /// xUnit builds a new instance for every test, so this cleanup runs before each one.
        /// Sub-batches and gift cards are deleted before their batches because they are found
        /// through a subquery on the batch name. If the batches went first, those rows would no
        /// longer match and would be left behind.
        /// </summary>
        public CouponGiftTuanTests()
        {
            Shop.Exec("DELETE FROM WEB_COUPON_SUB_BATCH WHERE BATCH_ID IN (SELECT BATCH_ID FROM WEB_COUPON_BATCH WHERE COUPON_NAME LIKE 'h8b%')");
            Shop.Exec("DELETE FROM WEB_GIFT_CARD WHERE BATCH_ID IN (SELECT BATCH_ID FROM WEB_COUPON_BATCH WHERE COUPON_NAME LIKE 'h8b%')");
            Shop.Exec("DELETE FROM WEB_COUPON_BATCH WHERE COUPON_NAME LIKE 'h8b%'");
            Shop.Exec("DELETE FROM WEB_COUPON_ORDER WHERE ORDER_ID LIKE '48000000%'");
            Shop.Exec("DELETE FROM WEB_ORDER WHERE ORDER_ID LIKE '48000000%'");
            Shop.Exec("DELETE FROM WEB_COUPON_USER WHERE USER_ID BETWEEN 499900 AND 499999");
            Shop.Exec("DELETE FROM WEB_GIFTCARD_USED_HISTORY WHERE USER_ID BETWEEN 499900 AND 499999");
            Shop.Exec("DELETE FROM WEB_TUAN WHERE TITLE LIKE 'h8b%'");
        }

        /// <summary>
        /// A product of branch, department, sort and sub-sort 40, written afresh.
        /// </summary>
        private static void Put(string id, decimal price, int limit = 0)
        {
            // Any earlier product and promotion rows with this id are deleted, so the add starts
            // from nothing. LIMIT_TYPE is written by a separate update after the add and is 0 by
            // default. Callers reload the catalogue after their last Put.
            Shop.Exec("DELETE FROM ERP_PRODUCT WHERE PRODID=@id", "id", id);
            Shop.Exec("DELETE FROM WEB_PROMOTION WHERE PRODUCT_ID=@id", "id", id);
            Shop.AddProduct(id, "h8b" + id, price, 40, 40, 40, 40, 40);
            Shop.Exec("UPDATE ERP_PRODUCT SET LIMIT_TYPE=@l WHERE PRODID=@id", "l", limit, "id", id);
        }

        /// <summary>
        /// A new visitor session logged in as a customer with the given id.
        /// </summary>
        private static Session LogIn(int userID)
        {
            // The user row is rebuilt each time with this login name and the MD5 of "pw", which is
            // what SetUserLogin is then called with. Cached coupon and gift-card picks for this id
            // are cleared, so nothing from an earlier test carries over. Web.Request runs before
            // the Session is built, and a return of 1 from SetUserLogin is the expected success.
            string name = "h8b" + userID + "@h8b.com";
            Shop.Exec("DELETE FROM WEB_USER WHERE UserID=@u", "u", userID);
            Shop.Exec("INSERT INTO WEB_USER(UserID,LoginName,Password) VALUES(@u,@n,@p)", "u", userID, "n", name, "p", Utility.GetMd5String("pw"));
            OrderCache.ClearCouponAndGiftCard(userID);
            Web.Request();
            Session session = new Session(true);
            Assert.Equal(1, session.SetUserLogin(name, "pw"));
            return session;
        }

        /// <summary>
        /// A batch of count coupons; each code comes back as "id,password".
        /// </summary>
        private static string[] Coupons(string name, int type, int count, DateTime start, DateTime end, decimal value, decimal limit, string prodID = null)
        {
            // Only the codes are returned, in the order they are listed; callers split each at the
            // comma into id and password.
            string batch = Coupon.CreateCouponBatch(name, type, count, start, end, value, limit, prodID, null, "备注");
            return Coupon.GetCouponListByBatchID(batch).ToArray();
        }

        /// <summary>
        /// Gift cards of value 100 from a new batch; each as [card id, password].
        /// </summary>
        private static string[][] GiftCards(int count, DateTime start, DateTime end)
        {
            // Product type with value 100 makes a gift-card batch, and GenGiftCard writes its
            // cards. Each listed entry is "id,value,password", so fields 0 and 2 are kept and the
            // value is dropped.
            string batch = Coupon.CreateCouponBatch("h8b礼品卡", (int)CouponType.Product, count, start, end, 100m, 0m, null, null, "");
            new GiftCardOp().GenGiftCard(batch);
            return GirfCardDao.GetGiftCardList(batch).Select(s => s.Split(',')).Select(a => new[] { a[0], a[2] }).ToArray();
        }

        private static void AddOrder(string orderID, int userID, decimal sumPay, int status = 0)
        {
            // SUM_MONEY and SUM_PAY both start at sumPay, so a later gift-card payment shows up as
            // SUM_PAY falling. The gift-card test pays orders of status 0 and expects an order of
            // status 1 to be refused.
            Shop.Exec("INSERT INTO WEB_ORDER(ORDER_ID,USER_ID,SUM_MONEY,SUM_PAY,STATUS) VALUES(@o,@u,@s,@s,@t)", "o", orderID, "u", userID, "s", sumPay, "t", status);
        }

        private static int AddTuan(string title, decimal price, DateTime start, DateTime end, string prodID, int maxCount = 100)
        {
            // VPrice is set 10 above the price, so a deal at 9.9 reads back with a VPrice of 19.9.
            Assert.True(GroupBuying.AddProdTuan(new GroupBuy
            {
                Title = title, SubTitle = "副标题", VPrice = price + 10, Price = price, StartTime = start, EndTime = end,
                MaxCount = maxCount, ProductID = prodID, CreateUser = "h8b", CreateTime = Now.ToString("yyyy-MM-dd HH:mm:ss")
            }));
            // AddProdTuan returns only a bool, so the new id is read back as the highest id under
            // this title. The constructor has already removed older "h8b" deals.
            return Convert.ToInt32(Shop.Scalar("SELECT MAX(ID) FROM WEB_TUAN WHERE TITLE='" + title + "'"));
        }

        [Fact]
        public void CouponIsCheckedAgainstTheCartAndApplied()
        {
            // Prices of 30, 40 and 25 drive the cart sums below. 4000102 gets limit type 4, which
            // the last cart check expects to refuse the coupon.
            Put("4000101", 30m);
            Put("4000102", 40m, limit: 4);
            Put("4000103", 25m);
            // The catalogue is reloaded after the products are written, so the cart can find them.
            Shop.LoadCatalogue();
            // Three coupons worth 10 on orders of at least 50, valid from yesterday for ten days.
            // a0 is spent on an order, a1 tests cart contents and use by the user, and a2 tests
            // values held in Redis.
            string[][] a = Coupons("h8b满50减10", (int)CouponType.SumLimited, 3, Now.AddDays(-1), Now.AddDays(10), 10m, 50m).Select(c => c.Split(',')).ToArray();
            string[] a0 = a[0], a1 = a[1], a2 = a[2];
            // One coupon whose validity ended yesterday, and one exchange coupon tied to product
            // 4000103 that is created with value 0.
            string[] old = Coupons("h8b过期", (int)CouponType.SumLimited, 1, Now.AddDays(-10), Now.AddDays(-1), 10m, 0m)[0].Split(',');
            string[] prod = Coupons("h8b兑换券", (int)CouponType.Product, 1, Now.AddDays(-1), Now.AddDays(1), 0m, 0m, "4000103")[0].Split(',');

            // The password is passed in lower case and still matches, and the SumLimited type
            // reads back as 0.
            CouponInfo info = Coupon.GetCoupon(a0[0], a0[1].ToLower());
            Assert.Equal(new object[] { 10m, 50m, 0, false }, new object[] { info.value, info.SumLimited, info.Type, info.IsUsed });
            // The exchange coupon's value comes out as 25, the price of 4000103, rather than the 0
            // it was created with.
            Assert.Equal(25m, Coupon.GetCoupon(prod[0], prod[1]).value);
            Assert.Null(Coupon.GetCoupon(a0[0], "WRONG1"));
            Assert.Null(Coupon.GetCoupon("12345", "x"));
            // Eleven-character codes serve only the two fixed mobile-card batches.
            Assert.Null(Coupon.GetCoupon("m" + a0[0], a0[1]));
            // A fixed code is looked up with no password and gives its stored end time; the same
            // code with its last character changed is not found.
            Assert.Equal(new DateTime(2012, 1, 1), Coupon.GetCoupon("8XMOH9KB").EndTime);
            Assert.Null(Coupon.GetCoupon("8XMOH9KC"));

            Session session = LogIn(499901);
            ShopCartV2.AddProductToCart(session, "4000101", 1);
            // One item at 30 is under the limit of 50, so the check fails. With the last argument
            // true, a passing coupon is stored in OrderCache; this failure leaves the coupon slot
            // empty.
            CouponInfo low = OrderHelper.CheckCoupon(session, a0[0], a0[1], true);
            Assert.False(low.IsValid);
            Assert.StartsWith("此优惠券订单金额满50", low.Error);
            Assert.Equal("", OrderCache.GetGiftCardAndCoupon(session.UserID)[0] ?? "");

            // Two items make 60, which reaches the limit of 50, so the same coupon passes. Its id
            // and password fill the first two slots of the cached array.
            ShopCartV2.AppendProductCount(session, "4000101", 1);
            CouponInfo ok = OrderHelper.CheckCoupon(session, a0[0], a0[1], true);
            Assert.True(ok.IsValid);
            Assert.Equal(10m, ok.value);
            Assert.Equal(new[] { a0[0], a0[1] }, OrderCache.GetGiftCardAndCoupon(session.UserID).Take(2));
            // With false the check still reports errors, here for the coupon whose end was
            // yesterday.
            Assert.Contains("过期", OrderHelper.CheckCoupon(session, old[0], old[1], false).Error);
            // the exchange coupon needs its own product in the cart
            Assert.Contains("4000103", OrderHelper.CheckCoupon(session, prod[0], prod[1], false).Error);
            // With 4000103 in the cart, the exchange coupon passes.
            ShopCartV2.AddProductToCart(session, "4000103", 1);
            Assert.True(OrderHelper.CheckCoupon(session, prod[0], prod[1], false).IsValid);

            // Binding the coupon to an order marks it used, and the next check reports it as used.
            Assert.True(Coupon.BindCouponOrder(ok, "4800000001"));
            CouponInfo used = OrderHelper.CheckCoupon(session, a0[0], a0[1], false);
            Assert.Equal("对不起！此优惠券已被使用！", used.Error);

            // The product group becomes a cart item of type 1, and while it is there the check of
            // a1 fails with an error naming N元N件. Deleting that item by its ITEM_ID leaves 2 × 30
            // + 25 = 85, and a1 passes again.
            ShopCartV2.AddProdGroupToCart(session, new[] { "4000101", "4000103" }, 1, "49999");
            Assert.Contains("N元N件", OrderHelper.CheckCoupon(session, a1[0], a1[1], false).Error);
            string group = ShopCartV2.GetShopCart(session).Rows.Cast<DataRow>().Single(r => (int)r["CART_ITEM_TYPE"] == 1)["ITEM_ID"].ToString();
            ShopCartV2.DeleteShopCartItem(session, group);
            Assert.True(OrderHelper.CheckCoupon(session, a1[0], a1[1], false).IsValid);
            // 4000102, with limit type 4, makes the check fail with an error naming that product,
            // even though the sum is above 50.
            ShopCartV2.AddProductToCart(session, "4000102", 1);
            Assert.Contains("4000102", OrderHelper.CheckCoupon(session, a1[0], a1[1], false).Error);

            // Coupons handed out through KA channels carry their value in Redis.
            Redis.SetEntryInHash("TEMP", "TEMP_KA_COUPON", a2[0] + a2[1].ToUpper(), 30);
            CouponInfo ka = CouponHelper.GetCouponKa(a2[0], a2[1]);
            Assert.Equal(30m, ka.value);
            Assert.Equal(30m, Coupon.GetCoupon(a2[0], a2[1]).value);
            Redis.DeleteEntryFromHash("TEMP", "TEMP_KA_COUPON", a2[0] + a2[1].ToUpper());
            Assert.Null(CouponHelper.GetCouponKa(a2[0], a2[1]));

            // CheckUserCoupon is true while a1 is unused. After UseCoupon it is false, also when
            // the id is given in lower case, and CancelCoupon makes it true again.
            Assert.True(Coupon.CheckUserCoupon(session.UserID, a1[0]));
            Coupon.UseCoupon(session.UserID, a1[0]);
            Assert.False(Coupon.CheckUserCoupon(session.UserID, a1[0].ToLower()));
            Assert.True(Coupon.CancelCoupon(session.UserID, a1[0]));
            Assert.True(Coupon.CheckUserCoupon(session.UserID, a1[0]));
        }

        [Fact]
        public void CouponBatchesIssueAndExportCodes()
        {
            // A SumLimited batch of 3 coupons worth 20 on orders of 100. Its row starts with
            // COUPON_GENERATE_COUNT 0 and keeps the note. COUPON_VALUE is compared with an int and
            // COUPON_SUM_LIMIT with a decimal, so the boxed column types must match those.
            string batch = Coupon.CreateCouponBatch("h8b批次", (int)CouponType.SumLimited, 3, Now.AddDays(-1), Now.AddDays(1), 20m, 100m, null, null, "备注");
            DataRow row = Coupon.GetCouponBatch(batch).Rows[0];
            Assert.Equal(new object[] { "h8b批次", 20, 3, 0, 100m, "备注" },
                new[] { row["COUPON_NAME"], row["COUPON_VALUE"], row["COUPON_MAX_COUNT"], row["COUPON_GENERATE_COUNT"], row["COUPON_SUM_LIMIT"], row["Note"] });
            DateTime end = new DateTime(2031, 1, 2, 3, 4, 5);
            // The update changes the name and the end time. The end is compared to the second, so
            // the stored time must keep its seconds.
            Assert.True(Coupon.UpdateCouponBatch(batch, "h8b新批次", Now.AddDays(-1), end));
            Assert.Equal(new object[] { "h8b新批次", end }, new[] { Coupon.GetCouponBatch(batch).Rows[0]["COUPON_NAME"], Coupon.GetCouponBatch(batch).Rows[0]["END_TIME"] });

            // Listing the batch gives 3 distinct codes, all built from the batch's one sub-batch
            // id.
            List<string> codes = Coupon.GetCouponListByBatchID(batch);
            Assert.Equal(3, codes.Distinct().Count());
            string sub = Shop.Scalar("SELECT BATCH_SUB_ID FROM WEB_COUPON_SUB_BATCH WHERE BATCH_ID='" + batch + "'").ToString();
            for (int i = 0; i < 3; i++)
            {
                string[] c = codes[i].Split(',');
                // Each id is the first three characters of the sub-batch id, then "00", then the
                // rest of the sub-batch id, then the two-digit index. For example, sub-batch
                // ABC123 with index 0 gives ABC0012300. Each code also reads back with its own
                // batch id.
                Assert.Equal(sub.Substring(0, 3) + "00" + sub.Substring(3) + i.ToString("D2"), c[0]);
                Assert.Equal(batch, Coupon.GetCoupon(c[0], c[1]).BatchID);
            }

            // Codes one at a time come only from weighted batches, until the batch is used up.
            string weighted = Coupon.CreateCouponBatch("h8b权重", (int)CouponType.SumLimitedWeight, 2, Now.AddDays(-1), Now.AddDays(1), 5m, 0m, null, null, "n");
            CouponInfo first = Coupon.GetCouponByBatchID(weighted);
            CouponInfo second = Coupon.GetCouponByBatchID(weighted);
            Assert.Null(Coupon.GetCouponByBatchID(weighted));
            Assert.Equal(new[] { "01", "02" }, new[] { first.CouponID.Substring(8), second.CouponID.Substring(8) });
            Assert.Equal(5m, Coupon.GetCouponByID(second.CouponID).value);
            Assert.Equal(2, Coupon.GetCouponBatch(weighted).Rows[0]["COUPON_GENERATE_COUNT"]);
            // Each way of fetching codes serves one kind of batch: GetCouponByBatchID gives
            // nothing for the plain batch, and GetCouponListByBatchID gives null for the weighted
            // one.
            Assert.Null(Coupon.GetCouponByBatchID(batch));
            Assert.Null(Coupon.GetCouponListByBatchID(weighted));
            // the 10000th code of a sub-batch keeps a four-digit serial, 0000
            string big = Coupon.CreateCouponBatch("h8b权重满", (int)CouponType.SumLimitedWeight, 10000, Now.AddDays(-1), Now.AddDays(1), 5m, 0m, null, null, "n");
            // Setting the generate count to 9999 skips issuing that many codes, so the next call
            // issues the 10000th. The test reads the two digits at index 3 and the two at index 8
            // together as its serial.
            Shop.Exec("UPDATE WEB_COUPON_BATCH SET COUPON_GENERATE_COUNT=9999 WHERE BATCH_ID=@b", "b", big);
            string last = Coupon.GetCouponByBatchID(big).CouponID;
            Assert.Equal("0000", last.Substring(3, 2) + last.Substring(8, 2));

            // An id that is not in the table gives no row, and updating it fails.
            Assert.Null(Coupon.GetCouponBatch("12a"));
            Assert.False(Coupon.UpdateCouponBatch("12a", "h8b", Now, Now));
        }

        [Fact]
        public void MyCouponsAreTheOnesBoundToTheUser()
        {
            // Three coupons worth 10 with no sum limit; only the first two are bound to user
            // 499903.
            string[][] codes = Coupons("h8b我的券", (int)CouponType.SumLimited, 3, Now.AddDays(-1), Now.AddDays(1), 10m, 0m).Select(c => c.Split(',')).ToArray();
            int user = 499903;
            // CheckCouponExist is false before binding and true after, so it tests for a binding
            // to a user rather than for the coupon itself. An unknown id can neither be bound nor
            // found.
            Assert.False(Coupon.CheckCouponExist(codes[0][0]));
            Assert.True(Coupon.BindCouponUser(codes[0][0], user));
            Assert.True(Coupon.BindCouponUser(codes[1][0], user));
            Assert.True(Coupon.CheckCouponExist(codes[0][0]));
            Assert.False(Coupon.BindCouponUser("123", user));
            Assert.False(Coupon.CheckCouponExist("123"));

            // Binding the second coupon to an order moves it from the user's unused list to the
            // used list.
            CouponInfo spent = Coupon.GetCoupon(codes[1][0], codes[1][1]);
            Coupon.BindCouponOrder(spent, "4800000002");
            Assert.Equal(new[] { codes[0][0] }, Coupon.GetUserCouponList(user, false).Select(c => c.CouponID));
            Assert.Equal(new[] { codes[1][0] }, Coupon.GetUserCouponList(user, true).Select(c => c.CouponID));

            // Page 0 with 10 per page holds the one unused coupon and gives a page count of 1.
            // Page 1 is past the end and comes back null, while another user's coupon list is
            // empty rather than null.
            List<CouponInfo> page = MyHtml.GetUserCoupon(user, false, 0, 10, out int pageCount);
            Assert.Equal(1, pageCount);
            Assert.Equal(codes[0][0], page.Single().CouponID);
            Assert.Null(MyHtml.GetUserCoupon(user, false, 1, 10, out pageCount));
            Assert.Empty(Coupon.GetUserCouponList(499904, false));
        }

        [Fact]
        public void GiftCardsAreGeneratedOnceForAGiftCardBatch()
        {
            // A Product-type batch of 3 cards worth 100, valid for thirty days.
            string batch = Coupon.CreateCouponBatch("h8b礼品卡", (int)CouponType.Product, 3, Now.AddDays(-1), Now.AddDays(30), 100m, 0m, null, null, "");
            new GiftCardOp().GenGiftCard(batch);
            List<string> cards = GirfCardDao.GetGiftCardList(batch);
            Assert.Equal(3, cards.Count);
            string key = Coupon.GetCouponBatch(batch).Rows[0]["COUPON_KEY"].ToString();
            foreach (string[] card in cards.Select(c => c.Split(',')))
            {
                // The id has 16 characters and starts with the batch id. The password is what
                // GenPassword makes from the id and the batch's COUPON_KEY: ten upper-case letters
                // or digits.
                Assert.Equal(16, card[0].Length);
                Assert.StartsWith(batch, card[0]);
                Assert.Equal(100m, decimal.Parse(card[1]));
                Assert.Equal(GirfCardDao.GenPassword(card[0], key), card[2]);
                Assert.Matches("^[A-Z0-9]{10}$", card[2]);
            }
            // Generation sets the count to 3; a second GenGiftCard on the same batch fails and
            // adds no cards.
            Assert.Equal(3, Coupon.GetCouponBatch(batch).Rows[0]["COUPON_GENERATE_COUNT"]);
            Assert.False(GirfCardDao.GenGiftCard(batch));
            Assert.Equal(3, GirfCardDao.GetGiftCardList(batch).Count);

            // A SumLimited batch is not a gift-card batch, so generation fails and its list is
            // empty. An unknown batch id gives null instead of an empty list.
            string coupons = Coupon.CreateCouponBatch("h8b非礼品卡", (int)CouponType.SumLimited, 2, Now, Now.AddDays(1), 10m, 0m, null, null, "");
            Assert.False(GirfCardDao.GenGiftCard(coupons));
            Assert.Empty(GirfCardDao.GetGiftCardList(coupons));
            Assert.False(GirfCardDao.GenGiftCard("12a"));
            Assert.Null(GirfCardDao.GetGiftCardList("12a"));
        }

        [Fact]
        public void GiftCardsAreActivatedByTheirOwnerAndViewed()
        {
            // Two live cards and one card whose validity ended yesterday, each given as id and
            // password.
            string[][] cards = GiftCards(2, Now.AddDays(-1), Now.AddDays(30));
            string[] expired = GiftCards(1, Now.AddDays(-30), Now.AddDays(-1))[0];
            int user = 499905;
            // Activation fails with a wrong password or on the expired card, and succeeds with the
            // password in lower case.
            Assert.False(GiftCardOp.ActivateGirfCart(user, cards[0][0], "WRONG12345"));
            Assert.False(GiftCardOp.ActivateGirfCart(user, expired[0], expired[1]));
            Assert.True(GiftCardOp.ActivateGirfCart(user, cards[0][0], cards[0][1].ToLower()));
            // an activated card stays its owner's
            Assert.False(GiftCardOp.ActivateGirfCart(499906, cards[0][0], cards[0][1]));

            // The user's card list holds the one activated card. Its balance equals its value of
            // 100, since nothing has been spent yet.
            Assert.Equal(new[] { cards[0][0] }, GiftCardOp.GetGriftCardByUser(user).Rows.Cast<DataRow>().Select(r => (string)r["GIFTCARD_ID"]));
            GiftCard card = GiftCardOp.GetGriftCard(cards[0][0], cards[0][1]);
            Assert.Equal(new object[] { user, true, 100m, 100m, true }, new object[] { card.UserID, card.IsActivated, card.CardValue, card.Banlance, card.IsValid });
            // Looking a card up by id alone returns its password. The card that was never
            // activated has no user and IsActivated false. An empty or wrong password finds no
            // card, and no use has been recorded yet.
            Assert.Equal(cards[0][1], GiftCardOp.GetGriftCardByID(cards[0][0]).Password);
            Assert.Null(GiftCardOp.GetGriftCardByID(cards[1][0]).UserID);
            Assert.False(GiftCardOp.GetGriftCardByID(cards[1][0]).IsActivated);
            Assert.Null(GiftCardOp.GetGriftCard(cards[0][0], ""));
            Assert.Null(GiftCardOp.GetGriftCard(cards[0][0], "WRONG12345"));
            Assert.Null(GiftCardOp.GetGriftCardByID("123"));
            Assert.Equal(0, GiftCardOp.GetUsedGiftCard(cards[0][0]).Rows.Count);
            Assert.Equal(0, GiftCardOp.GetAllUsedGiftCard(user).Rows.Count);
        }

        [Fact]
        public void GiftCardPaysOrdersInOneTransaction()
        {
            // Two items at 60 make an order of 120. cards[0] is activated by this user, 499906,
            // and cards[1] by 499907.
            Put("4000111", 60m);
            Shop.LoadCatalogue();
            string[][] cards = GiftCards(2, Now.AddDays(-1), Now.AddDays(30));
            Session session = LogIn(499906);
            int user = session.UserID;
            GiftCardOp.ActivateGirfCart(user, cards[0][0], cards[0][1]);
            GiftCardOp.ActivateGirfCart(499907, cards[1][0], cards[1][1]);

            ShopCartV2.AddProductToCart(session, "4000111", 2);
            // The other user's card fails the check for this session. This user's card passes and
            // is cached in slots 2 and 3, after the coupon's two slots.
            Assert.False(OrderHelper.CheckGiftCard(session, cards[1][0], cards[1][1], true));
            Assert.True(OrderHelper.CheckGiftCard(session, cards[0][0], cards[0][1], true));
            Assert.Equal(new[] { cards[0][0], cards[0][1] }, OrderCache.GetGiftCardAndCoupon(user).Skip(2));
            // For an order of 120, the card's 100 is used in full and 20 is left to pay. Asked for
            // by another user, the same card pays nothing.
            OrderPayInfo pay = OrderHelper.GetGiftCardPayInfo(new OrderPayInfo { OrderAmount = 120m }, user, cards[0][0], cards[0][1]);
            Assert.Equal(new object[] { 100m, 20m, cards[0][0] }, new object[] { pay.GiftCartAmount, pay.OrderPayAmount, pay.GiftCardID });
            pay = OrderHelper.GetGiftCardPayInfo(new OrderPayInfo { OrderAmount = 120m }, 499907, cards[0][0], cards[0][1]);
            Assert.Equal(0m, pay.GiftCartAmount);

            // Orders of 30 and 150 are open, and one of 50 has status 1. The card pays all 30 of
            // the first order, leaving 70, then 70 of the 150. SUM_PAY drops to 80,
            // GIFT_CARD_VALUE holds 70, the balance is 0, and the history has one row per use.
            AddOrder("4800000011", user, 30m);
            AddOrder("4800000012", user, 150m);
            AddOrder("4800000013", user, 50m, status: 1);
            Assert.True(GiftCardOp.UseGiftCard("4800000011", cards[0][0], cards[0][1]));
            Assert.True(GiftCardOp.UseGiftCard("4800000012", cards[0][0], cards[0][1]));
            DataRow order = RALDATIA.Business.Order.GetOrderInfo("4800000012").Rows[0];
            Assert.Equal(new object[] { 80m, cards[0][0] }, new[] { order["SUM_PAY"], order["GIFT_CARD_ID"] });
            Assert.Equal(70m, Shop.Scalar("SELECT GIFT_CARD_VALUE FROM WEB_ORDER WHERE ORDER_ID='4800000012'"));
            Assert.Equal(0m, GiftCardOp.GetGriftCard(cards[0][0], cards[0][1]).Banlance);
            Assert.Equal(new[] { 30m, 70m }, GiftCardOp.GetUsedGiftCard(cards[0][0]).Rows.Cast<DataRow>().Select(r => (decimal)r["VALUE"]).OrderBy(v => v));
            // A card of another user, or an order no longer open.
            Assert.False(GiftCardOp.UseGiftCard("4800000011", cards[1][0], cards[1][1]));
            // Reverting the history of the first order gives its 30 back to the card, and one
            // history row is left for the user.
            Assert.True(GiftCardOp.UpdateGiftUsedHistory("4800000011", user));
            Assert.Equal(30m, GiftCardOp.GetGriftCard(cards[0][0], cards[0][1]).Banlance);
            // The status 1 order is refused and its SUM_PAY stays at 50. An empty order id cannot
            // be reverted.
            Assert.False(GiftCardOp.UseGiftCard("4800000013", cards[0][0], cards[0][1]));
            Assert.Equal(50m, RALDATIA.Business.Order.GetOrderInfo("4800000013").Rows[0]["SUM_PAY"]);
            Assert.Single(GiftCardOp.GetAllUsedGiftCard(user).Rows.Cast<DataRow>());
            Assert.False(GiftCardOp.UpdateGiftUsedHistory("", user));
        }

        [Fact]
        public void GroupBuysAreListedNowAndInHistory()
        {
            // The cached lists are removed so the next calls read the new deals. There are four
            // deals on one product: one running, one ended two days ago, one starting in two days,
            // and one running that is deleted below.
            Redis.Remove("TEMP", "TUAN_LIST_NOW_v6");
            Redis.Remove("TEMP", "TUAN_LIST_PASS_v7");
            int now = AddTuan("h8b团购中", 9.9m, Now.AddDays(-1), Now.AddDays(3), "4000201");
            int past = AddTuan("h8b已结束", 5m, Now.AddDays(-9), Now.AddDays(-2), "4000201");
            int later = AddTuan("h8b未开始", 5m, Now.AddDays(2), Now.AddDays(5), "4000201");
            int ended = AddTuan("h8b提前结束", 5m, Now.AddDays(-1), Now.AddDays(3), "4000201");

            // The default list keeps the running deal and leaves out the ended one. With true, the
            // not-yet-started deal is left out. Both forms hold the running ones until
            // DelTuanProduct removes one, after which neither lists it.
            Assert.Contains(now.ToString(), TuanOP.GetTuanListNow());
            Assert.DoesNotContain(past.ToString(), TuanOP.GetTuanListNow());
            Assert.DoesNotContain(later.ToString(), TuanOP.GetTuanListNow(true));
            Assert.Contains(now.ToString(), TuanOP.GetTuanListNow(true));
            Assert.Contains(ended.ToString(), TuanOP.GetTuanListNow(true));
            Assert.True(GroupBuying.DelTuanProduct(ended.ToString()));
            Assert.DoesNotContain(ended.ToString(), TuanOP.GetTuanListNow(false));
            Assert.DoesNotContain(ended.ToString(), TuanOP.GetTuanListNow(true));
            // History holds the ended deal and not the running one. With a page size of 100000 the
            // whole history is one page, so the count equals the list length.
            List<string> history = TuanOP.GetTuanListHistory(0, 100000, out int count);
            Assert.Contains(past.ToString(), history);
            Assert.DoesNotContain(now.ToString(), history);
            Assert.Equal(history.Count, count);
            Assert.Contains(GroupBuyDao.GetProductList(), t => t.ID == past && t.Title == "h8b已结束");
            // From the cache, page 1 of size 1 is the second history entry. A negative page gives
            // null.
            Assert.Equal(history.Skip(1).Take(1), TuanOP.GetTuanListHistoryFromCache(1, 1, out count));
            Assert.Null(TuanOP.GetTuanListHistory(-1, 10, out count));

            // The deal reads back with VPrice 19.9, the price plus the 10 that AddTuan adds. Its
            // note, description and images are unset, both in the table and in the cache.
            GroupBuy info = TuanOP.GetTuanInfo(now.ToString());
            Assert.Equal(new object[] { "h8b团购中", 9.9m, 19.9m, "4000201" }, new object[] { info.Title, info.Price, info.VPrice, info.ProductID });
            Assert.Equal(new string[] { null, null, null }, new[] { info.Note, info.Description, info.SmallImg });
            GroupBuy cached = TuanOP.GetTuanInfo(now.ToString(), true);
            Assert.Equal(new object[] { "h8b团购中", null, null }, new object[] { cached.Title, cached.Note, cached.BigImg });
            Assert.Equal("4000201", GroupBuying.GetGroupBuyPro(past).ProductID);
            // An ended or not-yet-started deal is invalid. So is a deal whose sale count is equal
            // to or above MaxCount: 6 of 5 and 5 of 5 both fail.
            Assert.True(info.IsValid);
            Assert.False(GroupBuying.GetGroupBuyPro(past).IsValid);
            Assert.False(GroupBuying.GetGroupBuyPro(later).IsValid);
            Assert.False(new GroupBuy { StartTime = Now.AddDays(-1), EndTime = Now.AddDays(1), MaxCount = 5, SaleCount = 6 }.IsValid);
            Assert.False(new GroupBuy { StartTime = Now.AddDays(-1), EndTime = Now.AddDays(1), MaxCount = 5, SaleCount = 5 }.IsValid);
            // A non-numeric id and a negative id both find nothing.
            Assert.Null(TuanOP.GetTuanInfo("12a"));
            Assert.Null(GroupBuying.GetGroupBuyPro(-1));

            // upTo counts the deals with ids up to the running one. With 10 deals to a page, page
            // (upTo - 1) / 10 + 1 holds it; for example, upTo 23 gives page 3. The page count is
            // the whole table's count rounded up to tens: 23 rows give (23 + 9) / 10 = 3.
            int upTo = Convert.ToInt32(Shop.Scalar("SELECT COUNT(*) FROM WEB_TUAN WHERE ID<=" + now));
            List<GroupBuy> page = GroupBuying.GetTuanListNow((upTo - 1) / 10 + 1, out int pages);
            Assert.Equal("h8b团购中", page.Single(t => t.ID == now).Title);
            Assert.Equal((Convert.ToInt32(Shop.Scalar("SELECT COUNT(*) FROM WEB_TUAN")) + 9) / 10, pages);
        }

        [Fact]
        public void GroupBuyCartCountsAndPricesItsDeals()
        {
            // Deal one costs 9.9 with at most 3 sold, and deal two costs 15. Gone is deleted
            // later, and over ended yesterday. The session is anonymous and is made after
            // Web.Request.
            Put("4000211", 20m);
            Put("4000212", 30m);
            Shop.LoadCatalogue();
            string one = AddTuan("h8b团购一", 9.9m, Now.AddDays(-1), Now.AddDays(3), "4000211", maxCount: 3).ToString();
            string two = AddTuan("h8b团购二", 15m, Now.AddDays(-1), Now.AddDays(3), "4000212").ToString();
            string gone = AddTuan("h8b团购三", 1m, Now.AddDays(-1), Now.AddDays(3), "4000212").ToString();
            string over = AddTuan("h8b团购过期", 1m, Now.AddDays(-3), Now.AddDays(-1), "4000212").ToString();
            Web.Request();
            Session session = new Session(true);

            // AddTuanCart returns the deal's new count in the cart: 2, then 3 after one more. The
            // ended deal is not added and gives 0.
            Assert.Equal(2, TuanCart.AddTuanCart(session, one, 2, 1));
            Assert.Equal(2, TuanCart.GetProdCount(session, one));
            Assert.Equal(3, TuanCart.AddTuanCart(session, one, 1, 1));
            Assert.Equal(0, TuanCart.AddTuanCart(session, over, 1, 1));
            // Setting two's count to 2 and then to 0 leaves 2 in the cart, as the sum shows: 3 ×
            // 9.9 + 2 × 15 = 59.70.
            TuanCart.SetTuanCartCount(session, two, 2, 1);
            TuanCart.SetTuanCartCount(session, two, 0, 1);
            Assert.Equal(3 * 9.9m + 2 * 15m, TuanCart.GetTuanCartSum(session));

            // The cart rows carry the deal's id, product, title, price and VPrice. The html shows
            // the 5 items, 3 + 2, and the total of 59.70.
            DataTable cart = TuanCart.GetUserTuanCart(session);
            DataRow r0 = cart.Rows[0];
            Assert.Equal(new object[] { one, "4000211", "h8b团购一", 9.9m, 19.9m }, new[] { r0["TUAN_ID"], r0["PRODUCT_ID"], r0["TITLE"], r0["PRICE"], r0["VPRICE"] });
            string html = TuanCart.GetUserTuanCartHtml(session);
            Assert.Contains("商品件数：</em>5件", html);
            Assert.Contains("商品金额(不含运费)：</em>￥59.70元", html);
            Assert.Contains("目前此商品最多可购买", html);

            // A deal that is deleted drops out of the cart.
            TuanCart.AddTuanCart(session, gone, 1, 1);
            GroupBuying.DelTuanProduct(gone);
            // Once its deal is deleted, gone is absent from both cart views, which keep one and
            // two in that order.
            Assert.Equal(new[] { one, two }, TuanCart.GetUserTuanCart(session).Rows.Cast<DataRow>().Select(r => (string)r["TUAN_ID"]));
            Assert.Equal(2, TuanCart.GetTuanCart(session).Rows.Count);

            // Adding -3 to a count of 3 brings it to 0. RemoveProduct returns the remaining cart:
            // an unknown id leaves the one row for two, and removing two leaves none.
            Assert.Equal(0, TuanCart.AddTuanCart(session, one, -3, 1));
            Assert.Equal(0, TuanCart.GetProdCount(session, one));
            Assert.Single(TuanCart.RemoveProduct(session, "999").Rows.Cast<DataRow>());
            Assert.Equal(0, TuanCart.RemoveProduct(session, two).Rows.Count);
            // Clearing empties the cart even after two is put back, and the html then shows the
            // empty-cart message.
            TuanCart.SetTuanCartCount(session, two, 4, 1);
            TuanCart.ClearUserTuanCart(session);
            Assert.Equal(0, TuanCart.GetTuanCart(session).Rows.Count);
            Assert.Contains("您的购物车中没有商品", TuanCart.GetUserTuanCartHtml(session));
        }

        [Fact]
        public void GroupBuyAdminEditsDealsAndTheirCache()
        {
            string id = AddTuan("h8b后台团购", 12m, Now.AddDays(-1), Now.AddDays(3), "4000221").ToString();
            // a note written before the deal is cached leaves a hash of that field alone: a miss
            Assert.True(TuanOP.SetTuanNote(id, "先写说明"));
            // GetTuanInfo with true reads through the cache, so the deal is cached here. Editing
            // the fetched object and calling UpdateProdTuan changes the price in the table and the
            // title in the cache.
            Assert.Equal("h8b后台团购", TuanOP.GetTuanInfo(id, true).Title);
            GroupBuy tuan = TuanOP.GetTuanInfo(id);
            tuan.Price = 11m;
            tuan.Title = "h8b后台团购改";
            tuan.UpdateUser = "h8b2";
            Assert.True(GroupBuying.UpdateProdTuan(tuan));
            Assert.Equal(11m, GroupBuying.GetGroupBuyPro(int.Parse(id)).Price);
            Assert.Equal("h8b后台团购改", TuanOP.GetTuanInfo(id, true).Title);

            // The GroupBuying edits write the table, and all three fields read back from it; the
            // cache shows the new description and note.
            Assert.True(GroupBuying.EditProductDesc(id, "简介"));
            Assert.True(GroupBuying.EditProductComm(id, "描述"));
            Assert.True(GroupBuying.EditProductNote(id, "说明"));
            GroupBuy saved = GroupBuying.GetGroupBuyPro(int.Parse(id));
            Assert.Equal(new[] { "简介", "描述", "说明" }, new[] { saved.Description, saved.Comments, saved.Note });
            Assert.Equal(new[] { "简介", "说明" }, new[] { TuanOP.GetTuanInfo(id, true).Description, TuanOP.GetTuanInfo(id, true).Note });
            // The TuanOP setters change only the cached copy: the cache shows the new texts while
            // the table keeps its earlier note.
            Assert.True(TuanOP.SetTuanNote(id, "缓存说明"));
            Assert.True(TuanOP.SetTuanDesc(id, "缓存简介"));
            Assert.Equal(new[] { "缓存简介", "缓存说明" }, new[] { TuanOP.GetTuanInfo(id, true).Description, TuanOP.GetTuanInfo(id, true).Note });
            Assert.Equal("说明", GroupBuying.GetGroupBuyPro(int.Parse(id)).Note);

            // GroupBuying.AddSaleCount brings both the table and the cache to 3, and
            // TuanOP.AddSaleCount adds 2 more in the table, giving 5. SetTuanInfoToCache writes
            // the whole object, so the cache then shows 7.
            Assert.True(GroupBuying.AddSaleCount(id, 3));
            Assert.Equal(3, GroupBuying.GetGroupBuyPro(int.Parse(id)).SaleCount);
            Assert.Equal(3, TuanOP.GetTuanInfo(id, true).SaleCount);
            Assert.True(TuanOP.AddSaleCount(id, 2));
            Assert.Equal(5, GroupBuying.GetGroupBuyPro(int.Parse(id)).SaleCount);
            tuan.SaleCount = 7;
            TuanOP.SetTuanInfoToCache(tuan);
            Assert.Equal(7, TuanOP.GetTuanInfo(id, true).SaleCount);

            // An id containing a semicolon, a non-numeric id and a null text are all refused. A
            // deleted deal is gone from the table, and deleting or editing it again fails.
            Assert.False(GroupBuying.EditProductNote("1;x", "n"));
            Assert.False(GroupBuying.AddSaleCount("x", 1));
            Assert.False(TuanOP.SetTuanDesc(id, null));
            Assert.True(GroupBuying.DelTuanProduct(id));
            Assert.Null(GroupBuying.GetGroupBuyPro(int.Parse(id)));
            Assert.False(GroupBuying.DelTuanProduct(id));
            Assert.False(GroupBuying.EditProductComm(id, "x"));
        }
    }
}
