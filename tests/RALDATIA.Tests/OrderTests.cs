/*
 * Integration tests for checkout that run against the shop database and cache, not against mocks.
 * Each test seeds its own products, regions, coupon batches and gift cards through
 * delete-then-insert helpers, so a rerun starts from the same rows. It then logs in a customer
 * through Customer, fills a cart and checks one of three things: the priced figures, the HTML of
 * the checkout blocks, or the rows that placing, cancelling or updating an order writes. Tests
 * that add products call Shop.LoadCatalogue afterwards, and the tier-price and bundle tests reload
 * those sources too, before any cart or price call reads them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using RALDATIA.Business;
using RALDATIA.Common;
using RALDATIA.Model;
using RALDATIA.User;
using Xunit;
using Order = RALDATIA.Business.Order;

namespace RALDATIA.Tests
{
    /// <summary>
    /// Checkout and orders for a logged-in customer. Product ids 3001100-3001899, regions
    /// 8100-8899, coupon and gift-card batches 80xxxx.
    /// </summary>
    public class OrderTests
    {
        /// <summary>
        /// Used for both registration and login in Customer, so the two must match.
        /// </summary>
        private const string Password = "t8pass";

        /// <summary>
        /// Registers the customer (once), logs in on a new request and clears what earlier runs
        /// left for them: orders, addresses, gift cards and the remembered checkout choices.
        /// </summary>
        private static Session Customer(string login)
        {
            // The result is not checked, so registering a login that already exists does not stop
            // the test; the login below is what must succeed.
            RALDATIA.Business.User.RegisterUser(login, Password, "t8");
            Web.Request();
            Session session = new Session(true);
            // SetUserLogin must return 1. Otherwise the test stops here, before any of this user's
            // data is deleted.
            Assert.Equal(1, session.SetUserLogin(login, Password));
            int user = session.UserID;
            // Details and logs are deleted before WEB_ORDER because both are found through a
            // subquery on WEB_ORDER. Deleting the orders first would leave those rows out of reach
            // of this filter.
            Shop.Exec("DELETE FROM WEB_ORDER_DETAIL WHERE ORDER_ID IN (SELECT ORDER_ID FROM WEB_ORDER WHERE USER_ID=@u)", "u", user);
            Shop.Exec("DELETE FROM WEB_ORDER_LOG WHERE ORDER_ID IN (SELECT ORDER_ID FROM WEB_ORDER WHERE USER_ID=@u)", "u", user);
            Shop.Exec("DELETE FROM WEB_ORDER WHERE USER_ID=@u", "u", user);
            Shop.Exec("DELETE FROM WEB_ADDRESS WHERE USER_ID=@u", "u", user);
            Shop.Exec("DELETE FROM WEB_GIFT_CARD WHERE USER_ID=@u", "u", user);
            // Drops the cached entry keyed by this user id, so a default address, coupon or gift
            // card cached by an earlier run does not carry over.
            Redis.Remove("TEMP", "ORDER_CACHE_" + user);
            return session;
        }

        private static void Product(string id, string name, decimal price, decimal weight = 0.5m)
        {
            // The old row is deleted first, so the price and weight are exactly the ones given
            // even if an earlier run used other values. The weight defaults to 0.5 when none is
            // passed.
            Shop.Exec("DELETE FROM ERP_PRODUCT WHERE PRODID=@id", "id", id);
            Shop.AddProduct(id, name, price, 30, 30, 30, 30, 30, 100, weight);
        }

        private static void Region(int id, string name, int parent, bool payOnline)
        {
            Shop.Exec("DELETE FROM WEB_REGIONS WHERE RegionID=@r", "r", id);
            // IS_PAY_ONLINE is the flag GetRegionPayType reads: true gives OnLineOnly and false
            // gives NoLimit, as the first test checks with 8101 and 8102.
            Shop.Exec("INSERT INTO WEB_REGIONS(RegionID,RegionName,ParentID,Sort,Depth,IS_PAY_ONLINE) VALUES(@r,@n,@p,0,1,@o)", "r", id, "n", name, "p", parent, "o", payOnline);
        }

        private static void Batch(string batch, int value, decimal sumLimit)
        {
            // Coupon order rows and sub-batches go before the batch row they point to. The batch
            // is valid from yesterday to 30 days ahead, so the time of day a test runs does not
            // matter.
            Shop.Exec("DELETE FROM WEB_COUPON_ORDER WHERE BATCH_ID=@b", "b", batch);
            Shop.Exec("DELETE FROM WEB_COUPON_SUB_BATCH WHERE BATCH_ID=@b", "b", batch);
            Shop.Exec("DELETE FROM WEB_COUPON_BATCH WHERE BATCH_ID=@b", "b", batch);
            Shop.Exec("INSERT INTO WEB_COUPON_BATCH(BATCH_ID,COUPON_NAME,COUPON_KEY,COUPON_VALUE,COUPON_MAX_COUNT,COUPON_SUM_LIMIT,START_TIME,END_TIME,COUPON_TYPE,Note) "
                + "VALUES(@b,'t8',@k,@v,100,@l,@s,@e,0,'')", "b", batch, "k", "K" + batch, "v", value, "l", sumLimit, "s", DateTime.Now.AddDays(-1), "e", DateTime.Now.AddDays(30));
        }

        /// <summary>
        /// Coupon number 0001 of a batch of its own (sub-batch id = batch id): { id, password }.
        /// </summary>
        private static string[] NewCoupon(string batch, int value, decimal sumLimit)
        {
            Batch(batch, value, sumLimit);
            // Inserts one sub-batch whose id equals the batch id, which the id built below relies
            // on.
            Shop.Exec("INSERT INTO WEB_COUPON_SUB_BATCH(BATCH_SUB_ID,BATCH_ID) VALUES(@b,@b)", "b", batch);
            // For batch "801100" this gives "801" + "00" + "100" + "01" = "8010010001". The
            // password is then read back from the store, so the test never needs to know how it is
            // made.
            string id = batch.Substring(0, 3) + "00" + batch.Substring(3, 3) + "01";
            return new[] { id, RALDATIA.Business.Coupon.GetCouponByID(id).Password };
        }

        /// <summary>
        /// An activated gift card of the user, nothing spent yet: { id, password }.
        /// </summary>
        private static string[] NewGiftCard(string batch, int user, decimal value)
        {
            // Coupon value and limit are 0 here because the card's value is kept on the card row
            // itself.
            Batch(batch, 0, 0);
            // For batch "802100" the card id is "8021000000000001".
            string id = batch + "0000000001";
            // The usage history is cleared first, so amounts spent in an earlier run don't lower
            // the new card's balance.
            Shop.Exec("DELETE FROM WEB_GIFTCARD_USED_HISTORY WHERE GIFT_CARD_ID=@c", "c", id);
            Shop.Exec("DELETE FROM WEB_GIFT_CARD WHERE CARD_ID=@c", "c", id);
            // The card is inserted as activated and bound to the user. User binding matters
            // because GetGiftCardPayInfo gives 0 to any other user id.
            Shop.Exec("INSERT INTO WEB_GIFT_CARD(CARD_ID,BATCH_ID,CARD_VALUE,START_TIME,END_TIME,IS_ACTIVATED,USER_ID,ACTIVATED_TIME) VALUES(@c,@b,@v,@s,@e,1,@u,@s)",
                "c", id, "b", batch, "v", value, "s", DateTime.Now.AddDays(-1), "e", DateTime.Now.AddDays(30), "u", user);
            return new[] { id, GiftCardOp.GetGriftCardByID(id).Password };
        }

        private static OrderInfo NewOrder(Session session, DataTable products)
        {
            // The address region ids 8401/8402/8403 have no freight rate seeded, and pay type is
            // "01". MiniCartTable is always read fresh from the session, whatever product table is
            // passed in.
            return new OrderInfo
            {
                UserID = session.UserID, UserName = session.LoginName, Consignee = "张三", Telphone = "010-12345678", Mobile = "13800000000",
                Province = "8401", City = "8402", Area = "8403", Address = "长安街1号", IP = "127.0.0.1", PayTypeID = "01", DeliverTime = "01", Note = "t8",
                ProductTable = products, MiniCartTable = MiniShopCart.GetMiniShopCart(session)
            };
        }

        /// <summary>
        /// Places the current cart as an order (optionally with a coupon and a gift card).
        /// </summary>
        private static string PlaceOrder(Session session, string[] coupon = null, string[] card = null)
        {
            // Uses the session's current cart, so callers fill the cart first.
            OrderInfo order = NewOrder(session, ShopCartV2.GetShopCart(session));
            if (coupon != null) { order.Coupon = coupon[0]; order.CouponPwd = coupon[1]; }
            if (card != null) { order.GiftCardID = card[0]; order.GiftPwd = card[1]; }
            // CreateOrder returns a two-item list: "OK" with the new order id, or "ERROR" with a
            // message, as the other tests assert.
            ArrayList result = Order.CreateOrder(order);
            Assert.Equal("OK", result[0]);
            return (string)result[1];
        }

        private static object[] Cells(DataRow row, params string[] columns)
        {
            // Returns the named columns in the order given, so one Assert.Equal can compare many
            // columns of a row.
            return columns.Select(c => row[c]).ToArray();
        }

        [Fact]
        public void OrderPriceOfTheCartTakesTierDiscountCouponGiftCardAndFreightByProvince()
        {
            // Cart figures: 100 at 2 kg plus 50 at 1 kg. The zero-priced 3001103 is used later
            // only to switch the pay type.
            Product("3001101", "t8牛奶", 100m, 2m);
            Product("3001102", "t8面包", 50m, 1m);
            Product("3001103", "t8样品", 0m);
            Shop.LoadCatalogue();
            Shop.Exec("DELETE FROM WEB_TIER_PRICE WHERE PRODUCT_ID='3001102'");
            // A tier price of 45 for quantity 1 of 3001102, valid around now. This gives a tier
            // discount of 50 − 45 = 5.
            Shop.Exec("INSERT INTO WEB_TIER_PRICE(PRODUCT_ID,PRICE_LIST,START_TIME,END_TIME) VALUES('3001102',@l,@s,@e)",
                "l", "[{\"Quantity\":1,\"Price\":45}]", "s", DateTime.Now.AddDays(-1), "e", DateTime.Now.AddDays(1));
            // Reloads tier prices after the insert, before the cart is priced.
            PromotionOp.InitTierPrice();
            Region(8101, "t8省甲", 0, true);
            Region(8102, "t8省乙", 0, false);
            Shop.Exec("DELETE FROM FreihtRates WHERE RegionID=8101");
            // Rate for 8101 only: 10 for the first 1 kg, 5 for each further kg.
            Shop.Exec("INSERT INTO FreihtRates(RegionID,CompanyID,OriginalWeight,OriginalPrice,SubsequentPrice) VALUES(8101,1,1,10,5)");
            Session session = Customer("t8_price@t8shop.cn");
            int user = session.UserID;
            ShopCartV2.AddProductToCart(session, "3001101", 1);
            ShopCartV2.AddProductToCart(session, "3001102", 1);
            DataTable cart = ShopCartV2.GetShopCart(session), mini = MiniShopCart.GetMiniShopCart(session);

            // The cart totals 100 + 50 = 150, the tier discount is 5 and the weight is 2 + 1 = 3
            // kg. Freight for 8101 is therefore 10 + (3 − 1) × 5 = 20.
            OrderPayInfo pay = OrderHelper.GetShopCartPayInfo(cart, mini);
            Assert.Equal(new[] { 150m, 5m, 3m }, new[] { pay.OrderAmount, pay.DiscountAmount, pay.OrderWeight });
            // 145 net and 3 kg: the rate of 8101 (10 for the first kg, 5 for each more), nothing
            // in 642 above 50, nothing without a province, 12 where no rate is set.
            Assert.Equal(20, OrderHelper.SetOrderPayInfoWithFreight(pay, "8101").Freight);
            Assert.Equal(0, OrderHelper.SetOrderPayInfoWithFreight(pay, "642").Freight);
            Assert.Equal(0, OrderHelper.SetOrderPayInfoWithFreight(pay, "0").Freight);
            Assert.Equal(12, OrderHelper.SetOrderPayInfoWithFreight(pay, "8199").Freight);

            // Coupon worth 20 with a sum limit of 100, and a gift card worth 50 owned by this
            // user.
            string[] coupon = NewCoupon("801100", 20, 100m);
            string[] card = NewGiftCard("802100", user, 50m);
            OrderCache.SetDefaultAddress(user, new AddressInfo { ProvinceID = 8101, CityID = 0, AreaID = 0, Address = "长安街1号", Consignee = "张三" });
            OrderCache.SetCoupon(user, coupon[0], coupon[1]);
            OrderCache.SetGiftCard(user, card[0], card[1]);
            // GetOrderPay takes only the session and reads the address, coupon and card cached
            // just above. Goods are 150, the coupon takes 20 instead of the tier 5, and freight is
            // 20 for 3 kg at 8101, so 150 − 20 + 20 = 150 is due. The card's 50 leaves 100.
            pay = OrderHelper.GetOrderPay(session);
            // The coupon replaces the tier discount; the gift card pays 50 of the 150 due.
            Assert.Equal(new object[] { 150m, 20m, 0m, 20, 50m, 100m, coupon[0], card[0] },
                new object[] { pay.OrderAmount, pay.CouponAmount, pay.DiscountAmount, pay.Freight, pay.GiftCartAmount, pay.OrderPayAmount, pay.CouponID, pay.GiftCardID });
            // With a wrong password the coupon gives 0 and the tier discount of 5 stays in place.
            pay = OrderHelper.GetCouponPayInfo(OrderHelper.GetShopCartPayInfo(cart, mini), cart, mini, coupon[0], "WRONG1");
            Assert.Equal(new[] { 0m, 5m }, new[] { pay.CouponAmount, pay.DiscountAmount });
            // The card is bound to its owner: for any other user id it gives 0. For the owner, an
            // order of 30 takes only 30 of the card's 50.
            Assert.Equal(0m, OrderHelper.GetGiftCardPayInfo(new OrderPayInfo { OrderAmount = 30 }, user + 1, card[0], card[1]).GiftCartAmount);
            Assert.Equal(30m, OrderHelper.GetGiftCardPayInfo(new OrderPayInfo { OrderAmount = 30 }, user, card[0], card[1]).GiftCartAmount);
            // With an order of 80, the whole 50 of the card is used, and the card's id and
            // password are copied onto the result.
            pay = OrderHelper.GetGiftCardInfo(new OrderPayInfo { OrderAmount = 80 }, GiftCardOp.GetGriftCard(card[0], card[1]));
            Assert.Equal(new object[] { 50m, card[0], card[1] }, new object[] { pay.GiftCartAmount, pay.GiftCardID, pay.GiftPassword });

            // The older pricing: goods, promotion, coupon, freight (12 under 198, 8 under 50 in
            // 642), amount due, gift-card figures.
            Assert.Equal(new ArrayList { 150m, 0m, 20m, 12, 142m, 0m, 0m }, Order.GetOrderPayInfo(cart, mini, coupon[0], coupon[1], "", "", "8101"));
            // This older path charges 12 at 8101, not the 20 from the rate table, so with the
            // coupon it gives 150 − 20 + 12 = 142. In 642, without a coupon, the tier 5 applies
            // and freight is 0, giving 150 − 5 = 145.
            Assert.Equal(new ArrayList { 150m, 5m, 0m, 0, 145m, 0m, 0m }, Order.GetOrderPayInfo(cart, mini, "", "", "", "", "642"));
            // a card of 50, below the goods, pays 50 of the 142 due
            Assert.Equal(new ArrayList { 150m, 0m, 20m, 12, 92m, 50m, 50m }, Order.GetOrderPayInfo(cart, mini, coupon[0], coupon[1], card[0], card[1], "8101"));
            // The overload that takes a Coupon object returns only the first five figures, with no
            // gift-card entries.
            Assert.Equal(new ArrayList { 150m, 0m, 20m, 12, 142m }, Order.GetOrderPayInfo(cart, mini, RALDATIA.Business.Coupon.GetCoupon(coupon[0], coupon[1]), "8101"));

            // Pay type is read from the cart as ShopCart returns it. Adding the zero-priced
            // 3001103 makes it OnLineOnly, and adding another 3001101 turns it back to NoLimit.
            Assert.Equal(PayType.NoLimit, Order.GetOrderPayType(ShopCart.GetShopCart(session)));
            ShopCart.AddShopCart(session, "3001103", 1);
            Assert.Equal(PayType.OnLineOnly, Order.GetOrderPayType(ShopCart.GetShopCart(session)));
            ShopCart.AddShopCart(session, "3001101", 1);
            Assert.Equal(PayType.NoLimit, Order.GetOrderPayType(ShopCart.GetShopCart(session)));
            Assert.Equal(PayType.OnLineOnly, RALDATIA.Business.Address.GetRegionPayType("8101"));
            Assert.Equal(PayType.NoLimit, RALDATIA.Business.Address.GetRegionPayType("8102"));
            // 8199 is not seeded by this test and, like 8102, gives NoLimit.
            Assert.Equal(PayType.NoLimit, RALDATIA.Business.Address.GetRegionPayType("8199"));
        }

        [Fact]
        public void OrderCheckoutBlocksShowTheChoicesOfTheCustomer()
        {
            // A three-level chain (8301 → 8302 → 8303). Its region names are joined in the address
            // text checked below.
            Region(8301, "t8省", 0, false);
            Region(8302, "t8市", 8301, false);
            Region(8303, "t8区", 8302, false);
            Session session = Customer("t8_checkout@t8shop.cn");
            int user = session.UserID;
            // The first address has markup in the consignee and a phone number but no mobile. The
            // other three have a mobile only.
            int first = RALDATIA.Business.Address.AddAddress(user, "张三<b>", 8301, 8302, 8303, "长安街1号", "010-12345678", "");
            foreach (string name in new[] { "李四", "王五", "赵六" })
                RALDATIA.Business.Address.AddAddress(user, name, 8301, 8302, 8303, "西单2号", "", "13800000000");

            // With no default address cached, the block lists the saved addresses with the
            // consignee HTML-encoded. The hidden province field then carries 642.
            string html = OrderHtml.GetAddress(user);
            Assert.Contains("id=\"addr_" + first + "\"", html);
            Assert.Contains("<strong>张三&lt;b&gt;</strong>&nbsp;t8省t8市t8区长安街1号</label>", html);
            Assert.Contains("id=\"hd_province\"  value=\"642\"", html);
            // Once a default is cached, the block shows it as a summary with an edit link instead
            // of the list.
            OrderCache.SetDefaultAddress(user, RALDATIA.Business.Address.GetAddress(first));
            html = OrderHtml.GetAddress(user);
            Assert.Contains("[修改]", html);
            Assert.Contains("<td>张三&lt;b&gt;</td>", html);
            Assert.Contains("<td>t8省t8市t8区</td>", html);

            // The default pay-type text depends on the flag: cash on delivery without it, online
            // payment with it.
            Assert.Contains("<td>货到付款</td>", OrderHtml.GetDefaultPayType(user));
            Assert.Contains("<td>在线支付</td>", OrderHtml.GetDefaultPayType(user, true));
            // The detail built for this user has no pay_cod option, while the overload given false
            // includes it.
            Assert.DoesNotContain("pay_cod", OrderHtml.GetPayTypeDetail(user));
            Assert.Contains("pay_cod", OrderHtml.GetPayTypeDetail(false));

            // Figures for the total block: 150 − 20 + 12 − 50 = 92 due, with freight shown as 12.
            OrderPayInfo pay = new OrderPayInfo { OrderAmount = 150, CouponAmount = 20, GiftCartAmount = 50, Freight = 12, CouponID = "8013000301" };
            html = OrderHtml.GetOrderTotal(pay);
            Assert.Contains("运费：</em>￥12</span>", html);
            Assert.Contains("应付总金额：</em>￥92.00", html);
            Assert.Contains("您已经使用了&nbsp;20.00&nbsp;的优惠券", OrderHtml.GetOrderCoupon(pay));
            // With no coupon on the pay info, the coupon block falls back to the input field, as
            // the unused-coupon block does.
            Assert.Contains("id=\"txt_coupon\"", OrderHtml.GetOrderCoupon(new OrderPayInfo()));
            Assert.Contains("id=\"txt_coupon\"", OrderHtml.GetCouponUnused());

            // A plain message is returned when the user has no gift card, rather than an empty
            // select list.
            Assert.Equal("你没有可用的礼品卡", OrderHtml.GetGiftCardUnused(user));
            string[] card = NewGiftCard("803300", user, 60m);
            Assert.Contains("<option value=\"" + card[0] + "\">", OrderHtml.GetGiftCardUnused(user));
            pay.GiftCardID = card[0];
            // A wrong password keeps the card in the select list instead of showing it as applied.
            pay.GiftPassword = "WRONG1";
            Assert.Contains("<option value=\"" + card[0] + "\">", OrderHtml.GetGiftCardHtml(user, pay));
            pay.GiftPassword = card[1];
            // With the right password the card is shown as applied. The amount shown is the pay
            // info's 50, not the card's 60.
            html = OrderHtml.GetGiftCardHtml(user, pay);
            Assert.Contains("<td>" + card[0] + "</td>", html);
            Assert.Contains(">50.00</b>", html);

            List<AddressInfo> list = RALDATIA.Business.Address.GetAddresList(user);
            AddressInfo address = list.Single(a => a.AddressID == first);
            // SetAddress attribute-encodes the consignee. With a null address it renders an empty
            // value.
            Assert.Contains("value=\"" + HttpUtility.HtmlAttributeEncode("张三<b>") + "\" maxlength=\"20\" class=\"txt\" id=\"txtConsignee\"", RALDATIA.User.Address.SetAddress(address));
            Assert.Contains("value=\"\" maxlength=\"20\" class=\"txt\" id=\"txtConsignee\"", RALDATIA.User.Address.SetAddress(null));
            Assert.Equal(3, RALDATIA.User.Address.SetAddressList(list).Split(new[] { "name=\"rbtnAddr\"" }, StringSplitOptions.None).Length - 1);
            html = AddressOp.GetOrderAddressList(list);
            Assert.StartsWith("<table width=\"100%\" class=\"order-ad-list\"><tbody><tr><td width=\"20px\"><input type=\"radio\"\" name=\"rbtnAddr\" value=\"" + list[3].AddressID + "\"", html);
            // Each line shows the number its address has: the phone for the first address, the
            // mobile for the others.
            Assert.Contains("长安街1号&emsp;010-12345678</td>", html);
            Assert.Contains("西单2号&emsp;13800000000</td>", html);
        }

        [Fact]
        public void OrderPlacedWritesHeaderAndLinesAndUsesCouponAndGiftCard()
        {
            // Goods total 100 + 30 = 130. Coupon 801400 and card 802400 are used for the first
            // order.
            Product("3001401", "t8牛奶", 100m);
            Product("3001402", "t8面包", 30m);
            Shop.LoadCatalogue();
            Session session = Customer("t8_order@t8shop.cn");
            string[] coupon = NewCoupon("801400", 20, 100m);
            string[] card = NewGiftCard("802400", session.UserID, 50m);
            // Before anything is added to the cart, CreateOrder refuses with an ERROR pair.
            Assert.Equal(new ArrayList { "ERROR", "购物车不能为空！" }, Order.CreateOrder(NewOrder(session, ShopCartV2.GetShopCart(session))));
            ShopCartV2.AddProductToCart(session, "3001401", 1);
            ShopCartV2.AddProductToCart(session, "3001402", 1);

            string id = PlaceOrder(session, coupon, card);
            // 130 of goods less the coupon of 20, freight 12 (no rate for 8401, under 198): 122,
            // of which the gift card pays 50.
            DataRow order = Shop.Query("SELECT * FROM WEB_ORDER WHERE ORDER_ID=@id", "id", id).Rows[0];
            // SUM_PAY 72 is the 122 due less the card's 50. The discount is 0 because the coupon
            // replaces it. Pay type "01" comes from NewOrder, and status and order type both start
            // at 0.
            Assert.Equal(new object[] { session.UserID, "张三", 130m, 12, 20m, 0m, coupon[0], 72m, card[0], 50m, "01", "货到付款", 0, 0 },
                Cells(order, "USER_ID", "CONSIGNEE", "SUM_MONEY", "FREIGHT", "COUPON_VALUE", "DISCOUNT_SUM", "COUPON_ID", "SUM_PAY", "GIFT_CARD_ID", "GIFT_CARD_VALUE", "PAY_TYPE_ID", "PAY_TYPE", "STATUS", "ORDER_TYPE"));
            // One detail row per product, each at its catalogue price with a count of 1.
            Assert.Equal(new[] { "3001401 t8牛奶 100.00 1", "3001402 t8面包 30.00 1" },
                Shop.Query("SELECT PRODUCT_ID,PRODUCT_NAME,PRICE,COUNT FROM WEB_ORDER_DETAIL WHERE ORDER_ID=@id ORDER BY PRODUCT_ID", "id", id).AsEnumerable()
                    .Select(r => r[0] + " " + r[1] + " " + r[2] + " " + r[3]));
            // The coupon-use row is keyed by the coupon id followed by its password in upper case.
            // It records the order and the 20 used.
            Assert.Equal(new object[] { id, 20m }, Cells(Shop.Query("SELECT * FROM WEB_COUPON_ORDER WHERE COUPON_ID=@c", "c", coupon[0] + coupon[1].ToUpper()).Rows[0], "ORDER_ID", "USED_VALUE"));
            // The gift-card history row holds the order and the 50 spent, not yet marked deleted.
            // The card's balance then drops to 0.
            Assert.Equal(new object[] { id, 50m, false }, Cells(Shop.Query("SELECT * FROM WEB_GIFTCARD_USED_HISTORY WHERE GIFT_CARD_ID=@c", "c", card[0]).Rows[0], "ORDER_ID", "VALUE", "DELETED"));
            Assert.Equal(0m, GiftCardOp.GetGriftCard(card[0], card[1]).Banlance);

            OrderInfo again = NewOrder(session, ShopCartV2.GetShopCart(session));
            again.Coupon = coupon[0];
            again.CouponPwd = coupon[1];
            // A coupon already tied to an order is refused on the next attempt.
            Assert.Equal(new ArrayList { "ERROR", "对不起！此优惠券已被使用！" }, Order.CreateOrder(again));
            DataTable zero = ShopCartV2.GetShopCart(session);
            // Sets the first line's count to 0 in a copy of the cart table, which is enough to
            // have the order refused.
            zero.Rows[0]["COUNT"] = 0;
            Assert.Equal(new ArrayList { "ERROR", "商品数量无效！" }, Order.CreateOrder(NewOrder(session, zero)));
            // 3001499 is never seeded, so the refusal message names that id.
            ShopCartV2.AddProductToCart(session, "3001499", 1);
            Assert.Equal(new ArrayList { "ERROR", "无法获取商品信息：3001499" }, Order.CreateOrder(NewOrder(session, ShopCartV2.GetShopCart(session))));
            // After the three refusals, only the first order exists for this user.
            Assert.Single(Shop.Query("SELECT ORDER_ID FROM WEB_ORDER WHERE USER_ID=@u", "u", session.UserID).Rows);
            // A line without promotion (empty DISCOUNT_ID) is written with promotion 0.
            OrderInfo plain = NewOrder(session, new DataTable { Columns = { "ITEM_VALUE", "PRODUCT_NAME", { "COUNT", typeof(int) }, { "PRICE", typeof(decimal) }, "DISCOUNT_ID" } });
            plain.ProductTable.Rows.Add("3001402", "t8面包", 1, 30m, "");
            // OrderDao.AddOrder is called directly, without the checks in CreateOrder.
            Assert.True(RALDATIA.Dao.OrderDao.AddOrder(plain));
            Assert.Equal(0, Shop.Scalar("SELECT PROMOTION_ID FROM WEB_ORDER_DETAIL WHERE ORDER_ID=@id", "id", plain.OrderID));

            // A product picked in a bundle (count 1) and again on its own (count 2) is one line of 3.
            Shop.Exec("DELETE FROM WEB_UNIFORM_PRODUCT WHERE NAME='t8订单组合'");
            // A bundle priced 100, valid from yesterday for ten days, with 2 as its fourth
            // argument.
            Assert.True(UniformProduct.AddUniform(100m, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(10), 2, "t8订单组合"));
            int group = Convert.ToInt32(Shop.Scalar("SELECT ID FROM WEB_UNIFORM_PRODUCT WHERE NAME='t8订单组合'"));
            UniformProduct.AddProductItem(group, "3001401");
            UniformProduct.AddProductItem(group, "3001402");
            // Runs GroupProductOp's static constructor again, so whatever it builds at type load
            // is built again after the bundle was added.
            typeof(GroupProductOp).TypeInitializer.Invoke(null, null);
            ShopCartV2.ClearUserShopCart(session);
            // The cart is emptied first, then gets the bundle with both products at count 1 and
            // 3001402 two more times on its own.
            ShopCartV2.AddProdGroupToCart(session, new List<string> { "3001401", "3001402" }, 1, group.ToString());
            ShopCartV2.AddProductToCart(session, "3001402", 2);
            id = PlaceOrder(session);
            Assert.Equal(new[] { "3001401 1", "3001402 3" },
                Shop.Query("SELECT PRODUCT_ID,COUNT FROM WEB_ORDER_DETAIL WHERE ORDER_ID=@id ORDER BY PRODUCT_ID", "id", id).AsEnumerable().Select(r => r[0] + " " + r[1]));
        }

        [Fact]
        public void OrderGroupBuyIsPricedAtTheGroupPricePlusFreight()
        {
            // A group-buy item listed at 20, with a group price of 9.9.
            Product("3001501", "t8团购米", 20m);
            Shop.LoadCatalogue();
            Shop.Exec("DELETE FROM WEB_TUAN WHERE TITLE='t8团购C5'");
            Assert.True(GroupBuying.AddProdTuan(new GroupBuy
            {
                Title = "t8团购C5", SubTitle = "t8", VPrice = 20m, Price = 9.9m, StartTime = DateTime.Now.AddDays(-1), EndTime = DateTime.Now.AddDays(1),
                CreateTime = DateTime.Now.ToString("yyyy-MM-dd"), CreateUser = "t8", MaxCount = 10, DefaultCount = 1, SmallImg = "", BigImg = "", ProductID = "3001501"
            }));
            // The new group-buy id is read back by its unique title.
            string tuan = Shop.Query("SELECT ID FROM WEB_TUAN WHERE TITLE='t8团购C5'").Rows[0][0].ToString();
            Session session = Customer("t8_tuan@t8shop.cn");
            // Delivery goes to 642, where this order's 19.8 is under 50 and freight is therefore
            // 8.
            OrderCache.SetDefaultAddress(session.UserID, new AddressInfo { ProvinceID = 642, Address = "长安街1号", Consignee = "张三" });
            Assert.Equal(new ArrayList { "ERROR", "购物车不能为空！" }, Order.CreateTuanOrder(NewOrder(session, TuanCart.GetUserTuanCart(session))));
            // AddTuanCart returns the count now in the group-buy cart.
            Assert.Equal(2, TuanCart.AddTuanCart(session, tuan, 2, 0));

            OrderPayInfo pay = OrderHelper.GetTuanPayInfo(session);
            // 2 × 9.9 = 19.8, plus freight 8, gives 27.8.
            Assert.Equal(new object[] { 19.8m, 8, 27.8m }, new object[] { pay.OrderAmount, pay.Freight, pay.OrderPayAmount });
            DataTable cart = TuanCart.GetUserTuanCart(session);
            ArrayList result = Order.CreateTuanOrder(NewOrder(session, cart));
            Assert.Equal("OK", result[0]);
            DataRow order = Shop.Query("SELECT * FROM WEB_ORDER WHERE ORDER_ID=@id", "id", result[1]).Rows[0];
            // A group-buy order is written with ORDER_TYPE 10 and no coupon id.
            Assert.Equal(new object[] { 10, 19.8m, 8, 27.8m, "" }, Cells(order, "ORDER_TYPE", "SUM_MONEY", "FREIGHT", "SUM_PAY", "COUPON_ID"));
            // The detail line carries the group price of 9.9, not the listed 20.
            Assert.Equal(new object[] { "3001501", "t8团购米", 9.9m, 2 }, Cells(Shop.Query("SELECT * FROM WEB_ORDER_DETAIL WHERE ORDER_ID=@id", "id", result[1]).Rows[0], "PRODUCT_ID", "PRODUCT_NAME", "PRICE", "COUNT"));

            // A group-buy id of "0" cannot be resolved, so the order is refused.
            cart.Rows[0]["TUAN_ID"] = "0";
            Assert.Equal(new ArrayList { "ERROR", "无法获取商品信息" }, Order.CreateTuanOrder(NewOrder(session, cart)));
            // Removes the group-buy row so a rerun can add it again under the same title.
            Shop.Exec("DELETE FROM WEB_TUAN WHERE TITLE='t8团购C5'");
        }

        [Fact]
        public void OrderListAndDetailsAreTheCustomers()
        {
            Product("3001601", "t8酸奶", 6m);
            Product("3001602", "t8饼干", 4m);
            Shop.LoadCatalogue();
            Session session = Customer("t8_myorders@t8shop.cn");
            int user = session.UserID;
            // 2 × 6 + 4 = 16 of goods. Freight is 12 (8401 has no rate and the order is under
            // 198), so 28 is due.
            ShopCartV2.AddProductToCart(session, "3001601", 2);
            ShopCartV2.AddProductToCart(session, "3001602", 1);
            string id = PlaceOrder(session);
            string tuan = PlaceOrder(session);
            // The second order is turned into a group-buy order, so the type filters below can
            // tell the two apart.
            Assert.True(Order.UpdateOrderByID(tuan, "ORDER_TYPE", (int)Order.OrderType.Tuan));

            Assert.Equal(new object[] { user, 16m, 12, 28m }, Cells(Order.GetOrderInfo(id).Rows[0], "USER_ID", "SUM_MONEY", "FREIGHT", "SUM_PAY"));
            ArrayList both = Order.GetOrderInfoWithDetail(user, id);
            Assert.Equal(id, ((DataTable)both[0]).Rows[0]["ORDER_ID"]);
            Assert.Equal(2, ((DataTable)both[1]).Rows.Count);
            // Another user id gets null. The overload that filters by type 10 also gives null for
            // the ordinary order but finds the group-buy one.
            Assert.Null(Order.GetOrderInfoWithDetail(user + 1, id));
            Assert.Null(Order.GetOrderInfoWithDetail(user, 10, id));
            Assert.NotNull(Order.GetOrderInfoWithDetail(user, 10, tuan));
            // Type 0 lists only the ordinary order.
            Assert.Equal(new[] { id }, Order.GetOrderList(user, 0).AsEnumerable().Select(r => r["ORDER_ID"]));
            Assert.Equal(2, Order.GetOrderDetail(id).Rows.Count);
            Assert.Null(Order.GetOrderDetail("1x"));

            // Each detail line carries its order header in orderInfo.
            OrderDetail line = Order.GetOrderDetailList(id).Single(d => d.ProductID == "3001601");
            Assert.Equal(new object[] { "t8酸奶", 6m, 2, 16m, 12, "张三", "长安街1号", "t8" },
                new object[] { line.ProductName, line.Price, line.Count, line.orderInfo.SumMoney, line.orderInfo.Freight, line.orderInfo.Consignee, line.orderInfo.Address, line.orderInfo.Note });

            Assert.Equal(0, Order.GetOrderStatus(id));
            // -2 is returned for an id that is not a number and for "0".
            Assert.Equal(-2, Order.GetOrderStatus("1x"));
            Assert.Equal(-2, Order.GetOrderStatus("0"));
            Assert.True(Order.CheckOrderStatus(id));
            // Paid online and shipped (status 2): no longer open.
            Order.UpdateOrderByID(id, "PAY_TYPE_ID", "02");
            Order.UpdateOrderByID(id, "IFPAY", 1);
            Order.UpdateOrderByID(id, "STATUS", 2);
            Assert.False(Order.CheckOrderStatus(id));

            int rows;
            DataTable page = MyHtml.GetOrderTable(user, 1, out rows);
            // Page 1 holds both orders, and page 2 is null because there are only two.
            Assert.Equal(2, rows);
            Assert.Equal(new[] { id, tuan }.OrderBy(x => x), page.AsEnumerable().Select(r => (string)r["ORDER_ID"]).OrderBy(x => x));
            page = MyHtml.GetTuanOrderTable(user, 1, out rows);
            Assert.Equal(1, rows);
            Assert.Equal(tuan, page.Rows[0]["ORDER_ID"]);
            // The pay-state page returns the order id with IFPAY 1, as set above.
            page = MyHtml.GetOrderIfpayTable(id, 1, out rows);
            Assert.Equal(new object[] { id, 1 }, page.Rows[0].ItemArray);
            Assert.Null(MyHtml.GetOrderTable(user, 2, out rows));
        }

        [Fact]
        public void OrderCancelledGivesBackCouponAndGiftCard()
        {
            Product("3001701", "t8礼盒", 150m);
            Shop.LoadCatalogue();
            Session session = Customer("t8_cancel@t8shop.cn");
            int user = session.UserID;
            string[] coupon = NewCoupon("801700", 20, 100m);
            string[] card = NewGiftCard("802700", user, 50m);
            ShopCartV2.AddProductToCart(session, "3001701", 1);
            // 150 of goods is above the coupon's limit of 100, so placing the order marks the
            // coupon as used.
            string id = PlaceOrder(session, coupon, card);
            Assert.True(RALDATIA.Business.Coupon.GetCoupon(coupon[0], coupon[1]).IsUsed);

            // Cancelling fails for another user and for an unknown order id.
            Assert.False(Order.CancelOrder(user + 1, id));
            Assert.False(Order.CancelOrder(user, "1000000000001"));
            // Cancelling sets status -1, frees the coupon and marks the card's history row
            // deleted, so the card's balance returns to 50.
            Assert.True(Order.CancelOrder(user, id));
            Assert.Equal(-1, Order.GetOrderStatus(id));
            Assert.False(RALDATIA.Business.Coupon.GetCoupon(coupon[0], coupon[1]).IsUsed);
            Assert.Equal(true, Shop.Query("SELECT DELETED FROM WEB_GIFTCARD_USED_HISTORY WHERE ORDER_ID=@id", "id", id).Rows[0][0]);
            Assert.Equal(50m, GiftCardOp.GetGriftCard(card[0], card[1]).Banlance);
            // A second cancel of the same order fails.
            Assert.False(Order.CancelOrder(user, id));
        }

        [Fact]
        public void OrderBackOfficeUpkeepKeepsToTheOpenStatuses()
        {
            Product("3001801", "t8坚果", 40m);
            Shop.LoadCatalogue();
            Session session = Customer("t8_upkeep@t8shop.cn");
            int user = session.UserID;
            // The region ids of this address are not seeded as regions. The address is only read
            // back below.
            RALDATIA.Business.Address.AddAddress(user, "张三", 8801, 8802, 8803, "长安街1号", "010-12345678", "13800000000");
            ShopCartV2.AddProductToCart(session, "3001801", 1);
            string id = PlaceOrder(session);

            // These changes succeed while the order is still open: status 1, pay type, a note and
            // the paid sum.
            Assert.True(Order.UpdateOrderStatus(id, 1));
            Assert.True(Order.UpdateOrderPayType(id, "02", "在线支付"));
            Assert.True(Order.UpdateOrderOrderID(id, "ORDER_NOTE", "加急"));
            Assert.True(Order.UpdateOrderByID(id, "SUM_PAIED", 52m));
            Assert.True(Order.UpdateOrderStatus(id, 5));
            // After status 5, both going back to status 0 and changing the pay type are refused.
            Assert.False(Order.UpdateOrderStatus(id, 0));
            Assert.False(Order.UpdateOrderPayType(id, "01", "货到付款"));
            // Ids that are not numbers or that match no order give false rather than throwing.
            Assert.False(Order.UpdateOrderStatus("1x", 1));
            Assert.False(Order.UpdateOrderOrderID("1000000000001", "ORDER_NOTE", "x"));
            Assert.Equal(new object[] { 5, "02", "在线支付", "加急", 52m }, Cells(Shop.Query("SELECT * FROM WEB_ORDER WHERE ORDER_ID=@id", "id", id).Rows[0], "STATUS", "PAY_TYPE_ID", "PAY_TYPE", "ORDER_NOTE", "SUM_PAIED"));

            // The log row keeps the old and new sum paid with the operator name.
            Assert.True(Order.InsertOrderOPLog(new OrderOPLog { OrderID = id, PayTypeID = "02", PayType = "在线支付", Status = 5, OldSumPay = 52m, SumPay = 50m, UserName = "t8_admin", IP = "127.0.0.1" }));
            Assert.Equal(new object[] { "02", 5, 52m, 50m, "t8_admin" }, Cells(Shop.Query("SELECT * FROM WEB_ORDER_LOG WHERE ORDER_ID=@id", "id", id).Rows[0], "PAYTYPE_ID", "STATUS", "OLD_SUM_PAY", "SUM_PAY", "USER_NAME"));
            // GetAddress returns consignee, address, phone and mobile, in that order.
            Assert.Equal(new object[] { "张三", "长安街1号", "010-12345678", "13800000000" }, RALDATIA.Dao.OrderDao.GetAddress(user).Rows[0].ItemArray);
        }
    }
}
