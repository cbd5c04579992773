/*
 * Checks the shop's promotion layer against a live database: special and flash prices, the
 * flash-sale listing and its pages, order discounts from brand tiers and tier prices, tier-price
 * lists stored as JSON, trade-up promotions, discounts, and uniform-price bundles. Each test first
 * deletes its own rows, either through Put or with DELETE statements keyed by "h8b" names or
 * 40000xx ids, so a rerun starts from a known state. Prices read through the product cache only
 * reflect promotion rows written before Shop.LoadCatalogue. Tier-price discounts also need
 * PromotionOp.InitTierPrice after that reload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDATIA.Business;
using RALDATIA.Model;
using RALDATIA.User;
using Xunit;

namespace RALDATIA.Tests
{
    /// <summary>
    /// Promotions on the shop database: products 40000xx, titles and names starting "h8b".
    /// </summary>
    public class PromotionTests
    {
        /// <summary>
        /// Read afresh on each access, so two windows in one test differ by the time elapsed
        /// between them; the time checks below allow slack for that.
        /// </summary>
        private static DateTime Now { get { return DateTime.Now; } }

        /// <summary>
        /// A product of branch, department, sort and sub-sort 40, written afresh with no promotion
        /// or tier-price rows.
        /// </summary>
        private static void Put(string id, decimal price, int brand = 40, int limit = 0, bool onSale = true)
        {
            // The three deletes clear the product and any promotion or tier-price rows left from
            // an earlier run, so AddProduct meets no duplicate id and the test sees only its own
            // rows.
            Shop.Exec("DELETE FROM ERP_PRODUCT WHERE PRODID=@id", "id", id);
            Shop.Exec("DELETE FROM WEB_PROMOTION WHERE PRODUCT_ID=@id", "id", id);
            Shop.Exec("DELETE FROM WEB_TIER_PRICE WHERE PRODUCT_ID=@id", "id", id);
            // The name is "h8b" plus the id, matching the prefix this class uses for its data;
            // brand defaults to 40 like the four classification values.
            Shop.AddProduct(id, "h8b" + id, price, 40, 40, 40, 40, brand);
            // Limit type and sale flag are set after the insert because AddProduct takes no
            // arguments for them; the flash-sale test relies on onSale false to keep 4000013 out
            // of the paged listing.
            Shop.Exec("UPDATE ERP_PRODUCT SET LIMIT_TYPE=@l, IS_SALE=@s WHERE PRODID=@id", "l", limit, "s", onSale, "id", id);
        }

        private static int IdOf(string table, string idColumn, string nameColumn, string name)
        {
            // Finds the id of a row the Add methods just created, since those methods return only
            // a success flag.
            return Convert.ToInt32(Shop.Scalar("SELECT " + idColumn + " FROM " + table + " WHERE " + nameColumn + "='" + name + "'"));
        }

        [Fact]
        public void SpecialAndFlashPricesAreStoredAndLoaded()
        {
            Put("4000001", 10m);
            Put("4000002", 20m);
            Put("4000003", 30m);
            Put("4000004", 40m);
            Assert.True(Promotion.AddProductPromotion("4000001", Now.AddDays(-1), Now.AddDays(1), 8m, "h8b", 0));
            Assert.False(Promotion.AddProductPromotion("4000001", Now.AddDays(-1), Now.AddDays(1), 6m, "h8b", 0));
            Assert.True(Promotion.EditPromotion("4000001", Now.AddDays(-1), Now.AddDays(1), 7m, "h8b2", 0));
            // An end before the start is refused by EditPromotion too, so the price stays 7 and
            // the remark stays h8b2.
            Assert.False(Promotion.EditPromotion("4000001", Now, Now.AddDays(-1), 5m, "h8b3", 0));
            Assert.True(Promotion.EditPromotion("4000002", Now.AddHours(-1), Now.AddDays(1), 15m, "h8b", 1));
            Assert.True(Promotion.AddProductPromotion("4000003", Now.AddDays(-1), Now.AddDays(1), 35m, "h8b", 0));
            // UpdateProductPromotion returns false for a product with no promotion row, so it does
            // not create one.
            Assert.False(Promotion.UpdateProductPromotion("4000004", Now, Now.AddDays(1), 5m, "h8b", 0));

            // One row per product: PROMOTION_NAME is the fixed name for type 0, not the remark
            // passed in, and UPDAER_USER holds the last editor.
            DataTable row = Promotion.GetPromotion("4000001");
            Assert.Equal(1, row.Rows.Count);
            Assert.Equal(7m, row.Rows[0]["PROMOTION_VALUE"]);
            Assert.Equal("促销_特价", row.Rows[0]["PROMOTION_NAME"]);
            Assert.Equal("h8b2", row.Rows[0]["UPDAER_USER"]);

            Shop.LoadCatalogue();
            // GetPromotionPrice returns type code then price, here type 1 with the special price
            // 7.
            Assert.Equal(new object[] { 1, 7m }, Promotion.GetPromotionPrice(Product.GetProductFromCache("4000001")).ToArray());
            // For a flash sale the first two entries are type 2 and price 15, and index 3 holds
            // the end time, compared within a minute because Now moved on.
            ArrayList flash = Promotion.GetPromotionPrice(Product.GetProductFromCache("4000002"));
            Assert.Equal(new object[] { 2, 15m }, flash.GetRange(0, 2).ToArray());
            Assert.Equal(Now.AddDays(1), (DateTime)flash[3], TimeSpan.FromMinutes(1));
            // A "discount" above the list price is ignored.
            Assert.Equal(new object[] { 0, 30m }, Promotion.GetPromotionPrice(Product.GetProductFromCache("4000003")).ToArray());

            // Deletion reports false when there is nothing left to remove, so the second call
            // fails.
            Assert.True(Promotion.DelPromProduct("4000001"));
            Assert.False(Promotion.CheckExist("4000001"));
            Assert.False(Promotion.DelPromProduct("4000001"));
            // An end before the start is refused.
            Assert.False(Promotion.AddProductPromotion("4000004", Now, Now.AddDays(-1), 5m, "h8b", 0));
            // The refused add leaves no row behind.
            Assert.False(Promotion.CheckExist("4000004"));
        }

        [Fact]
        public void FlashSaleListingPagesOnSaleProductsSoonestEndingFirst()
        {
            // Removes every flash promotion, not only this test's, so the page count below counts
            // only the flash sales written here.
            Shop.Exec("DELETE FROM WEB_PROMOTION WHERE PROMOTION_TYPE=1");
            Put("4000011", 10m);
            Put("4000012", 10m);
            Put("4000013", 10m, onSale: false);
            Put("4000014", 10m);
            Put("4000015", 10m);
            Put("4000016", 10m);
            // 4000011 ends in five days and 4000012 in two, which fixes the page order checked at
            // the end.
            Promotion.EditPromotion("4000011", Now.AddDays(-1), Now.AddDays(5), 7m, "h8b", 1);
            Promotion.EditPromotion("4000012", Now.AddDays(-10), Now.AddDays(2), 8m, "h8b", 1);
            Promotion.EditPromotion("4000013", Now.AddDays(-1), Now.AddDays(1), 9m, "h8b", 1);
            Promotion.EditPromotion("4000014", Now.AddDays(-1), Now.AddDays(20), 9m, "h8b", 1); // ends too late
            Promotion.EditPromotion("4000015", DateTime.Today.AddHours(1), Now.AddDays(2), 9m, "h8b", 1); // starts today
            Promotion.EditPromotion("4000016", Now.AddDays(-1), Now.AddDays(2), 9m, "h8b", 0); // not a flash sale
            Shop.LoadCatalogue();

            // The listing holds 4000011, 4000012 and the off-sale 4000013, but not 4000014 ending
            // in 20 days, 4000015 starting today, or the type-0 4000016.
            DataTable all = Promotion.GetLimitedTimePrice();
            // A string comparison on PRODUCT_ID keeps only this class's seven-digit ids from
            // whatever else the shop lists.
            DataRow[] mine = all.Select("PRODUCT_ID >= '4000000' AND PRODUCT_ID <= '4099999'");
            Assert.Equal(new[] { "4000011", "4000012", "4000013" }, mine.Select(r => (string)r["PRODUCT_ID"]).OrderBy(s => s));
            // GetNewTable copies the rows that match a DataTable.Select filter.
            DataTable one = Promotion.GetNewTable(all, "PRODUCT_ID='4000012'");
            Assert.Equal(1, one.Rows.Count);
            Assert.Equal(8m, one.Rows[0]["PRICE"]);
            // sortTime counts seconds until the end: two days is 2 × 86400 = 172800, with 60
            // seconds of slack for the time between write and read.
            Assert.InRange(Convert.ToInt32(one.Rows[0]["sortTime"]), 2 * 86400 - 60, 2 * 86400 + 60);
            // With page size 1 this overload still returns the whole table, but reports one page
            // per listed row through listPages.
            Assert.Equal(all.Rows.Count, Promotion.GetLimitedTimePrice(1, 1, out int listPages).Rows.Count);
            Assert.Equal(3, listPages);   // one a page, for the three listed

            List<string> shown = new List<string>();
            // Pages are walked until one comes back empty; the cap of 200 bounds the loop.
            for (int page = 1; page < 200; page++)
            {
                DataTable t = Promotion.FilterProductPageCount(page, 1, out int pageCount);
                if (t.Rows.Count == 0) break;
                Assert.Equal(1, t.Rows.Count);
                shown.Add((string)t.Rows[0]["PRODUCT_ID"]);
            }
            // Only on-sale rows are paged, soonest end first: 4000012 (two days) before 4000011
            // (five days), and the off-sale 4000013 is absent.
            Assert.Equal(new[] { "4000012", "4000011" }, shown.Where(id => id.StartsWith("40")).ToArray());
        }

        [Fact]
        public void OrderDiscountsAddBrandTiersAndTierPrices()
        {
            Put("4000021", 10m);
            Put("4000022", 10m, brand: 41);
            Put("4000023", 10m, limit: LimitType.NoBrandActivity);
            Put("4000024", 20m);
            // 4000024 gets a special price of 15 against its list price of 20; the cart below
            // counts it at 15.
            Promotion.EditPromotion("4000024", Now.AddDays(-1), Now.AddDays(1), 15m, "h8b", 0);
            // Tiers for 4000021, listed at 10: 9 from 3 units and 8 from 10 units.
            LadderPriceOp.AddProduct("4000021", Now.AddDays(-1), Now.AddDays(1), "h8b");
            LadderPriceOp.AddProdIDItem("4000021", new TierPrice { Quantity = 3, Price = 9m });
            LadderPriceOp.AddProdIDItem("4000021", new TierPrice { Quantity = 10, Price = 8m });
            Shop.LoadCatalogue();
            // Tier prices are loaded after the catalogue reload so they apply to the freshly
            // cached products.
            PromotionOp.InitTierPrice();

            ProductInfo p = Product.GetProductFromCache("4000021");
            // The discount is per unit, list price minus the price of the highest tier reached: 2
            // units reach no tier (0), 3 give 10 − 9 = 1, 10 give 10 − 8 = 2.
            Assert.Equal(0m, PromotionOp.GetProductDiscount(p, 2));
            Assert.Equal(1m, PromotionOp.GetProductDiscount(p, 3));
            Assert.Equal(2m, PromotionOp.GetProductDiscount(p, 10));   // the best tier alone, not 1 + 2
            // A product with no tier row gives no discount.
            Assert.Equal(0m, PromotionOp.GetProductDiscount(Product.GetProductFromCache("4000022"), 10));

            // Sets up a request context, which Session and the cart need.
            Web.Request();
            Session session = new Session(true);
            ShopCartV2.AddProductToCart(session, "4000021", 10);
            ShopCartV2.AddProductToCart(session, "4000022", 10);
            ShopCartV2.AddProductToCart(session, "4000023", 10);
            ShopCartV2.AddProductToCart(session, "4000024", 2);
            DataTable cart = ShopCartV2.GetShopCart(session);

            // Brand 40: 10 x 10 + 2 x 15 (its discounted price) = 130; 4000023 takes no brand activity.
            OrderDiscount brand = new OrderDiscount { StartTime = Now.AddHours(-1), EndTime = Now.AddHours(1), IsValid = true, BrandID = "40" };
            // JietiJia maps an order threshold to a discount. Brand 40 totals 130 ≥ 120, giving
            // 12. Brand 41 has 10 × 10 = 100 ≥ 50 but < 120, giving 5. Brand 42 has no items,
            // giving 0.
            brand.JietiJia.Add(50, 5);
            brand.JietiJia.Add(120, 12);
            Assert.True(brand.IsValid);
            Assert.Equal(12, brand.GetOrderDisCount(cart));
            brand.BrandID = "41";
            Assert.Equal(5, brand.GetOrderDisCount(cart));
            brand.BrandID = "42";
            Assert.Equal(0, brand.GetOrderDisCount(cart));

            // The built-in 2012 tiers are over, so only the tier prices of 4000021 count.
            ArrayList order = Promotion.GetOrderDiscout(cart);
            Assert.Equal("", order[0]);
            Assert.Equal(2m, order[1]);
            // No gift is returned for an order total of 49.9.
            Assert.Null(Promotion.GetGift(49.9m));
        }

        [Fact]
        public void TierPricesAreKeptAsOneJsonListPerProduct()
        {
            Put("4000031", 10m);
            // AddProduct creates the tier row with its window and editor but no price list, so the
            // list reads as null.
            Assert.True(LadderPriceOp.AddProduct("4000031", Now.AddDays(-1), Now.AddDays(1), "h8b"));
            Assert.True(LadderPriceOp.CheckProdExits("4000031"));
            Assert.Null(LadderPriceOp.GetItemPriceList("4000031"));
            Assert.True(LadderPriceOp.AddProdIDItem("4000031", new TierPrice { Quantity = 3, Price = 9.5m }));
            Assert.True(LadderPriceOp.AddProdIDItem("4000031", new TierPrice { Quantity = 10, Price = 8m }));
            // A quantity already in the list is refused, and the first price, 9.5, is kept.
            Assert.False(LadderPriceOp.AddProdIDItem("4000031", new TierPrice { Quantity = 3, Price = 9m }));
            // The list is stored as one JSON array in insertion order.
            Assert.Equal("[{\"Quantity\":3,\"Price\":9.5},{\"Quantity\":10,\"Price\":8}]",
                Shop.Scalar("SELECT PRICE_LIST FROM WEB_TIER_PRICE WHERE PRODUCT_ID='4000031'"));

            // Items are removed by quantity.
            Assert.True(LadderPriceOp.DeletePriceItem("4000031", 3));
            List<TierPrice> left = LadderPriceOp.GetItemPriceList("4000031");
            Assert.Equal(10, left.Single().Quantity);
            Assert.Equal(8m, left.Single().Price);
            // SaveCmsContent replaces the whole list.
            Assert.True(LadderPriceOp.SaveCmsContent("4000031", new List<TierPrice> { new TierPrice { Quantity = 5, Price = 7m } }));
            Assert.Equal(5, LadderPriceOp.GetItemPriceList("4000031").Single().Quantity);

            DateTime end = new DateTime(2031, 2, 3, 4, 5, 6);
            Assert.True(LadderPriceOp.UpdateProduct("4000031", Now.AddDays(-2), end, "h8b2"));
            // An end time with seconds shows that the stored datetime comes back unchanged.
            Assert.Equal(end, LadderPriceOp.GetInformation("4000031").Rows[0]["END_TIME"]);

            // Deleting the product removes its tier row, so later item calls find nothing and
            // return false.
            Assert.True(LadderPriceOp.DelProduct("4000031"));
            Assert.False(LadderPriceOp.CheckProdExits("4000031"));
            Assert.Null(LadderPriceOp.GetItemPriceList("4000031"));
            // No tier row for the product, or not a product id.
            Assert.False(LadderPriceOp.AddProdIDItem("4000031", new TierPrice { Quantity = 1, Price = 1m }));
            Assert.False(LadderPriceOp.DeletePriceItem("4000031", 10));
            Assert.False(LadderPriceOp.AddProduct("400003", Now, Now.AddDays(1), "h8b"));
        }

        [Fact]
        public void TradeUpPromotionsKeepTheirProductsInTheDatabase()
        {
            // Clears trade-up promotions by title prefix, as this test cannot know their ids in
            // advance.
            Shop.Exec("DELETE FROM WEB_PROD_PROMOTION WHERE TITLE LIKE 'h8b%'");
            // The arguments are type, title, start, end, limited sum and validity.
            Assert.True(ProdPromo.AddProdPromo(2, "h8b换购", Now.AddDays(-1), Now.AddDays(1), 100, true));
            int id = IdOf("WEB_PROD_PROMOTION", "PROMOTION_ID", "TITLE", "h8b换购");
            // An update can change every field, including the type and the validity flag.
            Assert.True(ProdPromo.UpdateProdPromo(id, 1, "h8b满赠", Now.AddDays(-2), Now.AddDays(2), 200, false));
            ProdPromoInfo info = ProdPromo.GetProdPromo(id);
            Assert.Equal(new object[] { 1, "h8b满赠", 200, false }, new object[] { info.TYPE, info.TITLE, info.LIMITED_SUM, info.IS_VALID });

            Assert.Equal(0, ProdPromo.GetProductList(id).Rows.Count);
            Assert.True(ProdPromo.AddProduct(id, "4000041", 5, 2));
            Assert.True(ProdPromo.AddProduct(id, "4000042", 6, 1));
            // The same product cannot be added twice to one promotion.
            Assert.False(ProdPromo.AddProduct(id, "4000041", 4, 3));
            DataTable products = ProdPromo.GetProductList(id);
            // Products come back in insertion order, each with its own price.
            Assert.Equal(new[] { "4000041", "4000042" }, products.Rows.Cast<DataRow>().Select(r => (string)r["PRODUCT_ID"]));
            Assert.Equal(6, Convert.ToInt32(products.Rows[1]["PRICE"]));

            // DelPromProduct takes the id as a string and removes the promotion with its products,
            // after which both reads return null rather than empty results; a non-numeric id
            // returns false.
            Assert.True(ProdPromo.DelPromProduct(id.ToString()));
            Assert.Null(ProdPromo.GetProdPromo(id));
            Assert.Null(ProdPromo.GetProductList(id));
            Assert.False(ProdPromo.AddProduct(id, "4000043", 1, 1));
            Assert.False(ProdPromo.DelPromProduct("x"));

            // The gift and trade-up promotions built into the code ended in 2012.
            Assert.Empty(Promotion.GetPromtionList());
            // GetProdPromotion looks up the promotions defined in code by id, returning null for
            // an unknown id.
            Assert.Equal("哈尔信杂粮买一赠一", Promotion.GetProdPromotion("14").Title);
            Assert.Null(Promotion.GetProdPromotion("99"));
        }

        [Fact]
        public void DiscountsAreAddedLoadedUpdatedAndDeleted()
        {
            Shop.Exec("DELETE FROM Discount WHERE Name LIKE 'h8b%'");
            Discount dis = new Discount
            {
                Name = "h8b满100减10",
                DiscountType = DiscountType.AssignedToOrderSubTotal,
                StartTime = new DateTime(2030, 1, 1),
                EndTime = new DateTime(2030, 2, 1),
                DiscountAmount = 10m,
                RequiresCouponCode = true
            };
            // AddDiscount returns only a flag, so the new row's id is looked up by name.
            Assert.True(DiscountOp.AddDiscount(dis, "h8b"));
            dis.DiscountID = IdOf("Discount", "Id", "Name", "h8b满100减10");
            DataRow row = DiscountOp.LoadPromotion(dis.DiscountID.ToString()).Rows[0];
            // The order-subtotal type is stored as 1, and LimitationTimes is 1 although the object
            // never sets it.
            Assert.Equal(new object[] { 1, 10m, true, false, 1, new DateTime(2030, 2, 1) },
                new[] { row["DiscountTypeId"], row["DiscountAmount"], row["UseCoupon"], row["UsePercentage"], row["LimitationTimes"], row["EndDate"] });

            dis.Name = "h8b九折";
            dis.UsePercentage = true;
            dis.DiscountPercentage = 10m;
            // The update is matched by DiscountID, so the name can change along with the
            // percentage fields.
            Assert.True(DiscountOp.UpdateDiscount(dis, "h8b2"));
            row = DiscountOp.LoadPromotion(dis.DiscountID.ToString()).Rows[0];
            Assert.Equal(new object[] { "h8b九折", true, 10m }, new[] { row["Name"], row["UsePercentage"], row["DiscountPercentage"] });

            // After deletion LoadPromotion returns an empty table and an update returns false; a
            // malformed id makes DelDiscount return false and LoadPromotion return null.
            Assert.True(DiscountOp.DelDiscount(dis.DiscountID.ToString()));
            Assert.Equal(0, DiscountOp.LoadPromotion(dis.DiscountID.ToString()).Rows.Count);
            Assert.False(DiscountOp.UpdateDiscount(dis, "h8b"));
            Assert.False(DiscountOp.DelDiscount("1;x"));
            Assert.Null(DiscountOp.LoadPromotion("x"));
        }

        [Fact]
        public void UniformPriceBundlesKeepTheirProductListAsJson()
        {
            Shop.Exec("DELETE FROM WEB_UNIFORM_PRODUCT WHERE NAME LIKE 'h8b%'");
            // The arguments are price, start, end, limited count and name.
            Assert.True(UniformProduct.AddUniform(19.9m, Now.AddDays(-1), Now.AddDays(1), 2, "h8b任选2件"));
            int id = IdOf("WEB_UNIFORM_PRODUCT", "ID", "NAME", "h8b任选2件");
            Assert.True(UniformProduct.UpdateInformation(25m, Now.AddDays(-1), Now.AddDays(1), 3, id, "h8b任选3件"));
            DataRow info = UniformProduct.GetInformation(id).Rows[0];
            Assert.Equal(new object[] { "h8b任选3件", 25m, 3 }, new[] { info["NAME"], info["VALUE"], info["LIMITED_COUNT"] });

            // A new bundle has no product list, so it reads as null rather than empty.
            Assert.Null(UniformProduct.GetUniformItemList(id));
            Assert.True(UniformProduct.AddProductItem(id, "4000051"));
            Assert.True(UniformProduct.AddProductItem(id, "4000052"));
            Assert.True(UniformProduct.AddProductItem(id, "4000053"));
            // A product already in the bundle is refused.
            Assert.False(UniformProduct.AddProductItem(id, "4000051"));
            Assert.True(UniformProduct.Del_item(id, "4000051"));
            // After Del_item the remaining ids keep their order and are stored as a JSON array.
            Assert.Equal(new object[] { "4000052", "4000053" }, UniformProduct.GetUniformItemList(id).ToArray());
            Assert.Equal("[\"4000052\",\"4000053\"]", Shop.Scalar("SELECT PRODUCT_LIST FROM WEB_UNIFORM_PRODUCT WHERE ID=" + id));

            // GetAllGroupProduct presents each bundle as a ProductVariant: the bundle id becomes
            // ProductID, the limited count becomes MaxNumberOfGroup, and the products are joined
            // with commas.
            ProductVariant group = UniformProduct.GetAllGroupProduct().Single(g => g.ProductID == id.ToString());
            Assert.Equal(new object[] { "h8b任选3件", 25m, 3, "4000052,4000053" },
                new object[] { group.ProductName, group.Price, group.MaxNumberOfGroup, group.RequiredProductVariantIds });

            // A second delete and an item added to the deleted bundle both return false.
            Assert.True(UniformProduct.DelUniformProduct(id));
            Assert.Equal(0, UniformProduct.GetInformation(id).Rows.Count);
            Assert.False(UniformProduct.DelUniformProduct(id));
            Assert.False(UniformProduct.AddProductItem(id, "4000051"));
        }
    }
}
