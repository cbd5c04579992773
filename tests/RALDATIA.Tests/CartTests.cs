/*
 * Tests the two carts, ShopCartV2 (current) and ShopCart (legacy), together with the mini cart of
 * gifts and trade-ups, bundles, the ShoppingCart object model and the page summaries. Most tests
 * write their products with Product, reload the catalogue with Shop.LoadCatalogue and then take a
 * fresh visitor Session from Web.Request, so that prices and stock are read from the reloaded
 * catalogue. Shared static state that a test changes, such as the bundle list built by
 * GroupProductOp's type initializer or the entries in Promotion.PordPromotionList, is reread or
 * removed by that test. Rows in shared tables are found by their t8 names and deleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using RALDATIA.Business;
using RALDATIA.Common;
using RALDATIA.Model;
using RALDATIA.PageBase;
using RALDATIA.User;
using Xunit;

namespace RALDATIA.Tests
{
    /// <summary>
    /// The carts: the visitor session from a request, the catalogue loaded as the
    /// site's start loads it. Product ids 3000100-3000799, branch/department/sort/brand 30.
    /// </summary>
    public class CartTests
    {
        /// <summary>
        /// Writes a product on sale (again) with the lookup rows of branch 30.
        /// </summary>
        private static void Product(string id, string name, decimal price, int stock = 100, int? limitType = null, int? miniSaleUnit = null, int brand = 30)
        {
            // Removes the product and its promotion row before writing it again, so each run
            // starts from the same state.
            Shop.Exec("DELETE FROM ERP_PRODUCT WHERE PRODID=@id", "id", id);
            Shop.Exec("DELETE FROM WEB_PROMOTION WHERE PRODUCT_ID=@id", "id", id);
            Shop.AddProduct(id, name, price, 30, 30, 30, 30, brand, stock);
            // Sets the limit type and minimum sale unit that AddProduct does not take.
            Shop.Exec("UPDATE ERP_PRODUCT SET LIMIT_TYPE=@l, MiniSaleUnit=@m WHERE PRODID=@id", "l", limitType, "m", miniSaleUnit, "id", id);
        }

        private static Session Visitor()
        {
            // A fresh request, so the Session belongs to a new visitor with an empty cart.
            Web.Request();
            return new Session(true);
        }

        private static string Lines(DataTable cart, string id = "ITEM_ID")
        {
            // Renders a cart as "id:count" pairs, for example "3000101:4 3000102:1". The V2 cart
            // is keyed by ITEM_ID, while the legacy and mini carts are keyed by PRODUCT_ID.
            return string.Join(" ", cart.AsEnumerable().Select(r => r[id] + ":" + r["COUNT"]));
        }

        [Fact]
        public void CartCurrentKeepsOneRowPerProductAcrossRequests()
        {
            Product("3000101", "t8面粉", 10m, limitType: 1);
            Product("3000102", "t8大米", 20m, limitType: 4);
            Shop.LoadCatalogue();
            var first = Web.Request();
            Session session = new Session(true);

            // AddProductToCart returns the new count of that product's line, so the second add
            // gives 2+3=5.
            Assert.Equal(2, ShopCartV2.AddProductToCart(session, "3000101", 2));
            Assert.Equal(5, ShopCartV2.AddProductToCart(session, "3000101", 3));
            Assert.Equal(1, ShopCartV2.AddProductToCart(session, "3000102", 1));
            // An id that is not a valid product id gives 0.
            Assert.Equal(0, ShopCartV2.AddProductToCart(session, "30001-", 1));
            // AppendProductCount adds the delta to an existing line (5-1=4) and gives 0 for a
            // product that is not in the cart.
            Assert.Equal(4, ShopCartV2.AppendProductCount(session, "3000101", -1));
            Assert.Equal(0, ShopCartV2.AppendProductCount(session, "3000103", 1));

            Web.NextRequest(first);
            session = new Session(true);
            DataTable cart = ShopCartV2.GetShopCart(session);
            Assert.Equal("3000101:4 3000102:1", Lines(cart));
            // Both products carry a limit type, and the expected 5 equals the 4+1 of their counts.
            // The session-based and table-based overloads agree.
            Assert.Equal(5, ShopCartV2.GetShopCartLimitd(session));
            Assert.Equal(5, OrderHelper.GetShopCartLimitd(cart));

            // A negative count on add gives -2.
            Assert.Equal(-2, ShopCartV2.AddProductToCart(session, "3000102", -3));
            ShopCartV2.DeleteShopCartItem(session, "3000101");
            Assert.Empty(ShopCartV2.GetShopCart(session).Rows);
            ShopCartV2.AddProductToCart(session, "3000101", 1);
            ShopCartV2.ClearUserShopCart(session);
            Assert.Empty(ShopCartV2.GetShopCart(session).Rows);
            Assert.Equal(0, ShopCartV2.GetShopCartLimitd(session));
        }

        [Fact]
        public void CartBundleIsPickedInTheSessionAndPricedAtItsUniformPrice()
        {
            Product("3000201", "t8饼干", 10m, stock: 7);
            Product("3000202", "t8糖果", 20m);
            Product("3000203", "t8茶叶", 30m);
            Shop.LoadCatalogue();
            Shop.Exec("DELETE FROM WEB_UNIFORM_PRODUCT WHERE NAME LIKE 't8%'");
            // The arguments are uniform price, start, end, number of pieces and name. The second
            // bundle has already ended, so it stands for the expired case.
            Assert.True(UniformProduct.AddUniform(25m, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(10), 2, "t8任选2件25元"));
            Assert.True(UniformProduct.AddUniform(25m, DateTime.Now.AddDays(-10), DateTime.Now.AddDays(-1), 2, "t8过期组合"));
            string group = BundleID("t8任选2件25元"), expired = BundleID("t8过期组合");
            foreach (string id in new[] { group, expired })
            {
                UniformProduct.AddProductItem(int.Parse(id), "3000201");
                UniformProduct.AddProductItem(int.Parse(id), "3000202");
            }
            // The bundles are read once, when GroupProductOp is first used (as at the site's
            // start): read them again now that these are in the table.
            typeof(GroupProductOp).TypeInitializer.Invoke(null, null);
            Session session = Visitor();
            // Empties this session's slots for the bundle in case an earlier use left products
            // there.
            GroupProductOp.ClearGroupCache(session, group);

            Assert.True(GroupProductOp.AddGroupToCache(session, group, "3000202"));
            // The cache takes only products that belong to a live bundle: a product outside it,
            // the expired bundle and an unknown bundle id all give false.
            Assert.False(GroupProductOp.AddGroupToCache(session, group, "3000203"));
            Assert.False(GroupProductOp.AddGroupToCache(session, expired, "3000201"));
            Assert.False(GroupProductOp.AddGroupToCache(session, "999999", "3000201"));
            Assert.True(GroupProductOp.AddGroupToCache(session, group, "3000201"));
            // Slots fill in the order of adding. Deleting index 0 leaves a null in place, so each
            // product keeps its position.
            Assert.Equal(new[] { "3000202", "3000201" }, GroupProductOp.GetGroupProductFromCache(session, group));
            Assert.Equal(new[] { null, "3000201" }, GroupProductOp.DeleteProdFromGroup(session, group, 0));
            Assert.Equal(new[] { null, "3000201" }, GroupProductOp.GetGroupProductFromCache(session, group));
            GroupProductOp.ClearGroupCache(session, group);
            // After clearing, the bundle shows as many empty slots as it takes pieces, here 2.
            Assert.Equal(new string[2], GroupProductOp.GetGroupProductFromCache(session, group));
            Assert.Null(GroupProductOp.GetGroupProductFromCache(session, "999999"));

            // Only the exact number of pieces, all of them from the bundle, passes.
            Assert.True(GroupProductOp.CheckGroupProduct(group, "3000201,3000202"));
            Assert.False(GroupProductOp.CheckGroupProduct(group, "3000201"));
            Assert.False(GroupProductOp.CheckGroupProduct(group, "3000201,3000203"));
            ProductVariant picked = GroupProductOp.GetGroupProduct(group, "3000201,3000202");
            // Price is the sum of the list prices (10+20=30), and SpecialPrice is the bundle's
            // price. Stock is the lower of the two products' stocks (7 and 100).
            Assert.Equal(30m, picked.Price);
            Assert.Equal(25m, picked.SpecialPrice);
            Assert.Equal(7, picked.Stock);
            Assert.Null(GroupProductOp.GetGroupProduct(group, "3000201,3000203"));

            ShopCartV2.AddProductToCart(session, "3000203", 1);
            // Two bundles go in after the plain product, so the bundle line is row 1.
            Assert.Equal(2, ShopCartV2.AddProdGroupToCart(session, new List<string> { "3000201", "3000202" }, 2, group));
            DataTable cart = ShopCartV2.GetShopCart(session);
            DataRow row = cart.Rows[1];
            Assert.Equal("3000201,3000202", row["ITEM_VALUE"]);
            Assert.Equal((int)ShoppingCartType.ProductGroup, row["CART_ITEM_TYPE"]);
            Assert.EndsWith("_" + group, (string)row["ITEM_ID"]);
            OrderPayInfo pay = OrderHelper.GetShopCartPayInfo(cart, MiniShopCart.GetMiniShopCart(session));
            // Worked total: 30 for 3000203 plus 2×30 for the two bundles gives 90. The discount is
            // 2×(30-25)=10.
            Assert.Equal(90m, pay.OrderAmount);
            Assert.Equal(10m, pay.DiscountAmount);
            Shop.Exec("DELETE FROM WEB_UNIFORM_PRODUCT WHERE NAME LIKE 't8%'");
        }

        private static string BundleID(string name)
        {
            // The id is returned as a string because the callers parse it or pass it on as a
            // bundle id.
            return SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text,
                "SELECT ID FROM WEB_UNIFORM_PRODUCT WHERE NAME=@n", new SqlParameter("n", name)).ToString();
        }

        [Fact]
        public void CartTradeUpRefusesTheExpiredPromotionsAndChecksTheRulesOfLiveOnes()
        {
            Product("3000301", "t8酱油", 30m);
            Product("3000302", "t8醋", 100m, brand: 31);
            Product("3000303", "t8赠品杯", 9m);
            Product("3000304", "t8换购盘", 15m);
            // The trade-up promotion is made in the admin and loaded as the site's start loads it.
            Shop.Exec("DELETE FROM WEB_PROD_PROMOTION WHERE TITLE LIKE 't8%'");
            // A trade-up whose minimum spend, going by the refusal below, is 100. It runs from
            // yesterday to a year ahead.
            Assert.True(ProdPromo.AddProdPromo((int)PromotionType.HG, "t8满100换购", DateTime.Today.AddDays(-1), DateTime.Today.AddYears(1), 100, true));
            int hg = Convert.ToInt32(Shop.Scalar("SELECT PROMOTION_ID FROM WEB_PROD_PROMOTION WHERE TITLE='t8满100换购'"));
            // The third argument is the trade-up price, which comes back as 5 when 3000304 is
            // taken.
            Assert.True(ProdPromo.AddProduct(hg, "3000304", 5, 1));
            Assert.True(ProdPromo.AddProduct(hg, "3000302", 60, 2));
            Shop.LoadCatalogue();
            // Gift promotions are fixed in the code (Promotion's static constructor); this live one
            // is added the same way for this test only.
            GiftPromotion gift = new GiftPromotion { PromID = 8001, PromoType = PromotionType.GIFT, IsValid = true, Title = "t8满50赠杯", StartTime = DateTime.Today.AddDays(-1), EndTime = DateTime.Today.AddYears(1), BrandID = 30, SpendAmount = 50, MaxCount = 2 };
            gift.AddProduct("3000303", 1);
            // Registering under key "8001" makes the gift reachable by that promotion id. The
            // finally block removes it and reloads the trade-ups, so other tests see the usual
            // lists.
            Promotion.PordPromotionList["8001"] = gift;
            try
            {
                TradeUp(hg.ToString());
            }
            finally
            {
                Promotion.PordPromotionList.Remove("8001");
                ProdPromo.DelPromProduct(hg.ToString());
                Promotion.LoadHGPromotion();
            }
        }

        private static void TradeUp(string hg)
        {
            Session session = Visitor();
            ShopCartV2.AddProductToCart(session, "3000301", 1);

            // Promotion 15 is refused with the message that its dates have passed.
            ArrayList result = MiniShopCart.AddProductToCart(session, "15", "1001276", 1);
            Assert.False((bool)result[0]);
            Assert.Equal("对不起，活动日期已截止！请您期待近期新的活动！", result[1]);
            Assert.False(Promotion.GetProdPromotion("11").IsValid);
            // Promotion "0" does not exist; with a cart of 30 the trade-up's minimum of 100 is not
            // met.
            Assert.Equal(new ArrayList { false, "此活动不存在！" }, MiniShopCart.AddProductToCart(session, "0", "3000303", 1));
            Assert.Equal(new ArrayList { false, "您的购物车总金额不满足换购商品最低额度！" }, MiniShopCart.AddProductToCart(session, hg, "3000304", 1));
            // Only brand 30 counts toward the gift: 30 of the 130 spent is below 50.
            ShopCartV2.AddProductToCart(session, "3000302", 1);
            Assert.Equal(new ArrayList { false, "商品不符合赠品规则，不能换购！联系客服！" }, MiniShopCart.AddProductToCart(session, "8001", "3000303", 1));

            // There are now 4×30=120 of brand 30, which allows two gifts of 50. The third add hits
            // the MaxCount of 2.
            ShopCartV2.AddProductToCart(session, "3000301", 3);
            Assert.Equal(new ArrayList { true }, MiniShopCart.AddProductToCart(session, "8001", "3000303", 1));
            Assert.Equal(new ArrayList { true }, MiniShopCart.AddProductToCart(session, "8001", "3000303", 1));
            Assert.Equal(new ArrayList { false, "对不起，该商品最多可换购2件！" }, MiniShopCart.AddProductToCart(session, "8001", "3000303", 1));
            // A product that is not listed in the promotion is refused for the gift and for the
            // trade-up alike.
            Assert.Equal(new ArrayList { false, "商品不符合赠品规则，不能换购！联系客服！" }, MiniShopCart.AddProductToCart(session, "8001", "3000301", 1));
            Assert.Equal(new ArrayList { false, "商品不符合换购规则，不能换购！联系客服！" }, MiniShopCart.AddProductToCart(session, hg, "3000301", 1));
            // Success returns true and the trade-up price. A second trade-up in the same session
            // is refused.
            Assert.Equal(new ArrayList { true, 5m }, MiniShopCart.AddProductToCart(session, hg, "3000304", 1));
            Assert.Equal(new ArrayList { false, "对不起，你已参加过此活动了！" }, MiniShopCart.AddProductToCart(session, hg, "3000304", 1));

            DataTable mini = MiniShopCart.GetMiniShopCart(session);
            Assert.Equal("3000303:2 3000304:1", Lines(mini, "PRODUCT_ID"));
            // From index 4 on, the row holds the name, the list price, the promotion price, a
            // flag, a type number and the promotion title.
            Assert.Equal(new object[] { "t8赠品杯", 9m, 1m, true, 1, "t8满50赠杯" }, mini.Rows[0].ItemArray.Skip(4));
            Assert.Equal(new object[] { "t8换购盘", 15m, 5m, true, 2, "t8满100换购" }, mini.Rows[1].ItemArray.Skip(4));

            // With 60 of brand 30 left only one gift is allowed, so the row of two goes.
            ShopCartV2.AppendProductCount(session, "3000301", -2);
            // The trade-up stays, because 60+100=160 still meets its minimum of 100.
            Assert.Equal("3000304:1", Lines(MiniShopCart.GetMiniShopCart(session), "PRODUCT_ID"));
            // Removing a product that is already gone returns the mini cart as it is.
            Assert.Equal("3000304:1", Lines(MiniShopCart.RemoveProduct(session, "3000303"), "PRODUCT_ID"));
            Assert.Empty(MiniShopCart.RemoveMiniProduct(session, "3000304").Rows);
            MiniShopCart.AddProductToCart(session, hg, "3000304", 1);
            MiniShopCart.ClearMiniShopCart(session);
            Assert.Empty(MiniShopCart.GetMiniShopCart(session).Rows);
        }

        [Fact]
        public void CartPageHtmlShowsTheCurrentCartAndTheOlderViewsTheLegacyOne()
        {
            Product("3000401", "t8核桃", 12.5m);
            // Minimum sale unit 3, so adding only 2 of it drops the line.
            Product("3000402", "t8整箱水", 3m, miniSaleUnit: 3);
            Product("3000403", "t8红枣", 8m, stock: 1);
            Shop.LoadCatalogue();
            Session session = Visitor();
            Assert.Contains("您的购物车中没有商品", ShopCart.GetUserShopCartHtmlV4(session));
            ShopCartV2.AddProductToCart(session, "3000401", 2);
            ShopCartV2.AddProductToCart(session, "3000402", 2);
            ShopCartV2.AddProductToCart(session, "3000499", 1);

            string html = ShopCart.GetUserShopCartHtmlV4(session);
            Assert.Contains(">t8核桃</a>", html);
            Assert.Contains("id=\"cnt_3000401\"", html);
            // The line price is 12.5×2=25.00. The unknown 3000499 and the under-unit 3000402 are
            // not rendered.
            Assert.Contains("<span class=\"price\">￥25.00</span>", html);
            Assert.DoesNotContain("3000402", html);
            Assert.Contains("商品件数：</em>2件", html);
            Assert.Contains("原始金额：</em>￥25.00元", html);
            // The product below its minimum sale unit and the one no longer sold leave the cart.
            Assert.Equal("3000401:2", Lines(ShopCartV2.GetShopCart(session)));

            // The legacy cart is kept apart from the V2 cart: 3000401 already has 2 in V2, yet
            // this add returns 2, not 4.
            Assert.Equal(2, ShopCart.AddShopCart(session, "3000401", 2));
            ShopCart.AddShopCart(session, "3000403", 1);
            html = ShopCart.GetUserShopCartHtml(session);
            Assert.Contains("<td>t8核桃</td>", html);
            Assert.Contains("id=\"cnt_3000403\" value='1'", html);
            html = ShopCart.GetUserShopCartHtml2(session);
            // Worked total: 2×12.5+8=33.00 for 3 pieces.
            Assert.Contains("￥</c>33.00</b>", html);
            Assert.Contains("共计：<b style=\"color:#ea1000\">3</b>件商品", html);
            html = ShopCart.GetUserShopCartHtml3(session);
            Assert.Contains("商品件数：</em>3件", html);
            Assert.Contains("原始金额：</em>￥33.00元", html);
            Assert.Contains("商品金额(不含运费)：</em><b class=\"price f14\">￥33.00</b>", html);
        }

        [Fact]
        public void CartLegacyAddsSetsAndSumsAtThePromotionPrice()
        {
            Product("3000501", "t8花生", 10m);
            Product("3000502", "t8瓜子", 6m);
            Product("3000503", "t8杏仁", 15m);
            // Gives 3000501 a promotion price of 8 in place of 10, valid from yesterday to
            // tomorrow.
            Assert.True(Promotion.EditPromotion("3000501", DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1), 8m, "t8", 0));
            Shop.LoadCatalogue();
            Session session = Visitor();

            Assert.Equal(2, ShopCart.AddShopCart(session, "3000501", 2));
            Assert.Equal(5, ShopCart.AddShopCart(session, "3000501", 3));
            Assert.Equal(1, ShopCart.AddShopCart(session, "3000502", 1));
            // SetShopCartCount overwrites an existing count and adds a missing product. A count of
            // 0 is ignored, which leaves 3000501 at 5.
            ShopCart.SetShopCartCount(session, "3000502", 4);
            ShopCart.SetShopCartCount(session, "3000503", 1);
            ShopCart.SetShopCartCount(session, "3000501", 0);
            Assert.Equal(5, ShopCart.GetProdCount(session, "3000501"));
            Assert.Equal(0, ShopCart.GetProdCount(session, "3000599"));
            // The sum uses the promotion price: 5×8+4×6+15=79.
            Assert.Equal(5 * 8m + 4 * 6m + 15m, ShopCart.GetShopCartSum(session));

            DataTable cart = ShopCart.GetUserShopCart(session);
            // The PRICE column holds the list price, 6.
            Assert.Equal(new object[] { "3000502", 4, "t8瓜子", 6m }, new[] { "PRODUCT_ID", "COUNT", "PRODUCT_NAME", "PRICE" }.Select(c => cart.Rows[1][c]));
            // 4-5 leaves no positive count, so the call returns -1 and 3000502 is missing from the
            // next listing.
            Assert.Equal(-1, ShopCart.AddShopCart(session, "3000502", -5));
            Assert.Equal("3000501:5 3000503:1", Lines(ShopCart.RemoveProduct(session, "3000599"), "PRODUCT_ID"));
            Assert.Equal("3000501:5", Lines(ShopCart.RemoveProduct(session, "3000503"), "PRODUCT_ID"));
            // A product no longer sold is left out of the sum and taken out of the cart.
            ShopCart.AddShopCart(session, "3000599", 1);
            // Only 3000501 is left: 5×8=40.
            Assert.Equal(40m, ShopCart.GetShopCartSum(session));
            Assert.Equal("3000501:5", Lines(ShopCart.GetShopCart(session), "PRODUCT_ID"));
            ShopCart.ClearUserShopCart(session);
            Assert.Empty(ShopCart.GetShopCart(session).Rows);
        }

        [Fact]
        public void CartObjectModelReadsTheProductsOfTheCurrentCart()
        {
            Session session = Visitor();
            ShopCartV2.AddProductToCart(session, "3000601", 2);
            ShopCartV2.AddProductToCart(session, "3000602", 1);
            ShopCartV2.AddProdGroupToCart(session, new List<string> { "3000601", "3000602" }, 1, "7");

            // The object read from the session lists only the two product lines, each with cart
            // type 0.
            ShoppingCart cart = ShoppingCartOp.GetShoppingCart(session);
            Assert.Equal(new[] { "3000601:2:0", "3000602:1:0" }, cart.CartItemList.Select(i => i.ItemID + ":" + i.Count + ":" + i.CartTypeID));
            Assert.True(cart.AddProductToCart("3000601", 1));
            Assert.True(cart.AddGiftToCart("3000603", 1, 8001));
            Assert.True(cart.AddGiftToCart("3000603", 1, 8001));
            Assert.True(cart.AddGroupToCart("3000601,3000602", 1, 7));
            // Adding a product again raises its count (2+1=3), and the second gift add raises the
            // gift's count to 2. Gifts carry type 3 with their promotion id, and the bundle
            // carries type 1 with its id.
            Assert.Equal(new[] { "3000601:3000601:3:0:", "3000602:3000602:1:0:", "3000603:3000603:2:3:8001", "7:3000601,3000602:1:1:7" },
                cart.CartItemList.Select(i => i.ItemID + ":" + i.ItemValue + ":" + i.Count + ":" + i.CartTypeID + ":" + i.DiscountID));
            // The session cart still has three rows, the two products and the bundle written
            // through ShopCartV2, not the four lines of the object.
            Assert.Equal(3, ShoppingCartOp.GetShopCart(session).Rows.Count);
        }

        [Fact]
        public void CartMiniSummaryCountsPiecesAndAmount()
        {
            Product("3000701", "t8牛肉干", 12.5m);
            Product("3000702", "t8豆干", 5m);
            Shop.LoadCatalogue();
            Session session = Visitor();
            // GetMiniCart reads the cart through the page's webSession.
            RALDATIA.PageBase.PageBase page = new RALDATIA.PageBase.PageBase { webSession = session };
            int count;
            Assert.Equal("您的购物车暂无商品！", PageHelper.GetMiniCart(page, out count));
            Assert.Equal(0, count);
            ShopCartV2.AddProductToCart(session, "3000701", 3);
            ShopCartV2.AddProductToCart(session, "3000702", 2);
            ShopCartV2.AddProductToCart(session, "3000799", 1);
            ShopCartV2.AddProdGroupToCart(session, new List<string> { "3000701" }, 1, "999999");

            string html = PageHelper.GetMiniCart(page, out count);
            // The count is 3+2=5 and the amount is 12.5×3+5×2=47.50. The unsold 3000799 adds
            // nothing to either.
            Assert.Equal(5, count);
            Assert.Contains("<strong>￥12.50×3</strong>", html);
            Assert.Contains("共<strong>5</strong>件商品&nbsp;&nbsp;&nbsp;金额总计：<strong>￥47.50</strong>", html);
            // The bundle that is no longer offered leaves the cart; the product not sold stays.
            Assert.Equal("3000701:3 3000702:2 3000799:1", Lines(ShopCartV2.GetShopCart(session)));
            // PageHelperV2 reports the same figures in its own markup.
            html = PageHelperV2.GetMiniCart(page, out count);
            Assert.Equal(5, count);
            Assert.Contains("共<b>5</b>件商品，金额合计：<b>￥47.50</b>", html);
        }
    }
}
