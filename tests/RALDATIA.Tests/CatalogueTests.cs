/*
 * Integration tests that run the catalogue, product pages, navigation, product editing, the click
 * counter, the Catagory table and product reviews against the shop database and the TEMP key
 * store. Tests that need products first call NewProducts, which clears this id range and hands out
 * a fresh block of ids. They then write rows through the Shop helpers and call Shop.LoadCatalogue
 * before reading any cached view, so the cached lists reflect the rows just written. Review tests
 * chain Purchase, Review and Approve: a purchase row is written before AddComment, and
 * GetRowsCount counts a review only after Approve has run on it. Col flattens one column into a
 * sorted string array, so assertions don't depend on row order.
 */
using System;
using System.Collections;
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
    /// Catalogue, product page, navigation, product upkeep, click counter, category table and
    /// reviews. Products 2000000-2099999, lookup ids 20-29.
    /// </summary>
    public class CatalogueTests
    {
        /// <summary>
        /// One shared generator supplies the product block start, order ids and user ids, so keys
        /// from separate runs differ unless two draws happen to coincide.
        /// </summary>
        private static readonly Random Rnd = new Random();

        /// <summary>
        /// n new product ids; the products of this range left by earlier tests are removed first.
        /// </summary>
        private static string[] NewProducts(int n)
        {
            // Rows in the other tables keyed by PRODUCT_ID are deleted before the ERP_PRODUCT
            // rows, whose key column is PRODID. The bounds are compared as text; seven-digit ids
            // sort the same way as numbers, so '2050000' falls inside the range.
            foreach (string t in new[] { "ERP_PRODUCT_EXTENTSION", "WEB_IMAGE", "WEB_PROMOTION", "WEB_COMMENT_PRODUCT", "WEB_COMMENT_USER", "WEB_FAVORITES" })
                Shop.Exec("DELETE FROM " + t + " WHERE PRODUCT_ID BETWEEN '2000000' AND '2099999'");
            Shop.Exec("DELETE FROM ERP_PRODUCT WHERE PRODID BETWEEN '2000000' AND '2099999'");
            // The largest start is 2000000 + 98999 = 2098999, so a block of n ids ends at or below
            // 2099999 for any n up to 1001. The tests ask for at most four.
            int start = 2000000 + Rnd.Next(99000);
            string[] ids = Enumerable.Range(start, n).Select(i => i.ToString()).ToArray();
            // Drops anything left in TEMP under this id's review key by an earlier run that used
            // the same id.
            foreach (string id in ids) Redis.Remove("TEMP", "PRODUCT_COMMENT_PRODUCT_" + id);
            return ids;
        }

        private static void Purchase(string prod, int user, DateTime when)
        {
            // STATUS 0 marks an open purchase, which CheckUserProduct accepts while it is recent.
            // The order id is "7" followed by up to eight random digits (for example "712345"),
            // the prefix that the import test's cleanup filters on. Arguments after the SQL come
            // as name/value pairs.
            Shop.Exec("INSERT INTO WEB_COMMENT_USER(USER_ID,ORDER_ID,ORDER_TIME,STATUS,PRODUCT_ID) VALUES(@u,@o,@t,0,@p)",
                "u", user, "o", "7" + Rnd.Next(100000000), "t", when, "p", prod);
        }

        /// <summary>
        /// A buyer posts a review (it waits for moderation); returns its id.
        /// </summary>
        private static int Review(string prod, int user, int score, string text)
        {
            // The purchase is dated one day back, inside the window that the posting test shows is
            // accepted (two days yes, four months no).
            Purchase(prod, user, DateTime.Now.AddDays(-1));
            Assert.True(CommentProduct.AddComment(new Comment { UserID = user, ProductID = prod, Title = "t7", Content = text, Score1 = score, Score2 = 5, Score3 = 5, UserName = "t7_buyer@example.com" }));
            // The new review's id is looked up from the product and user pair.
            return CommentProductDao.GetCommentID(prod, user);
        }

        private static void Approve(int commentID, string reply = null)
        {
            Comment c = CommentProduct.GetCommentById(commentID);
            // VerifyStatus 0 is the state in which a review is counted. The moderation test shows
            // GetRowsCount going from 0 to 1 after this call.
            c.VerifyStatus = 0;
            c.CommentReply = reply;
            c.ReplyTime = DateTime.Now;
            c.ReplayUser = "t7_admin";
            Assert.True(CommentProduct.UpdateCommentById(c));
        }

        private static string[] Col(DataTable dt, string name)
        {
            // DBNull cells become empty strings through ToString, and the values are sorted so row
            // order from the query doesn't matter.
            return dt.Rows.Cast<DataRow>().Select(r => r[name].ToString()).OrderBy(s => s).ToArray();
        }

        // ---- load the catalogue ----

        [Fact]
        public void LoadCatalogueIndexesProductsByPropertyPriceBrandAndSort()
        {
            string[] p = NewProducts(3);
            Shop.AddProduct(p[0], "t7_枣", 25m, 20, 21, 22, 23, 24);
            Shop.AddProduct(p[1], "t7_茶", 150m, 20, 21, 22, 25, 24);
            Shop.AddProduct(p[2], "t7_旧", 250m, 20, 21, 22, 23, 24);
            Shop.Exec("UPDATE ERP_PRODUCT SET SHOW=0 WHERE PRODID=@p", "p", p[2]);
            // A NAV property with id 3 is indexed as "N:3" in V2 and "NAV:3" in the legacy list.
            Shop.Exec("INSERT INTO ERP_PRODUCT_EXTENTSION(PRODUCT_ID,PROPERTY_ID,PROPERTY_NAME,PROPERTY_VALUE) VALUES(@p,'3','NAV','1')", "p", p[0]);
            Assert.True(Product.EditProductImg(p[0], 0, "/p/a.jpg"));
            Assert.True(Product.EditProductImg(p[0], 1, "/p/b.jpg"));
            // Runs after every write, because the lists and lookups read below are built by this
            // call.
            Shop.LoadCatalogue();

            ProductInfo prod = ProductPropertyV2.GetProduct(p[0]);
            Assert.Equal("t7_枣", prod.ProductName);
            Assert.Equal(25m, prod.Price);
            Assert.Equal("部21/类22/子类23/品牌24", prod.DepartmentName + "/" + prod.SortName + "/" + prod.SortSubName + "/" + prod.BrandName);
            Assert.Equal(new[] { "/p/a.jpg", "/p/b.jpg" }, prod.ImgList);
            // the new list keeps shown products only, the legacy list all of them
            Assert.Null(ProductPropertyV2.GetProduct(p[2]));
            Assert.Equal("t7_旧", ProductProperty.GetProduct(p[2]).ProductName);
            Assert.Null(ProductPropertyV2.GetProduct("2099999x"));

            // V2 keys are N: nav, P: price band, S: top-dept-sort-subsort with "n" for an unset
            // level, and B: brand. Price 25 lands in band 1 and 150 in band 3.
            IDictionary<string, HashSet<string>> v2 = ProductPropertyV2.PRODUCT_PROPERTIES_LIST;
            Assert.Contains(p[0], v2["N:3"]);
            Assert.Contains(p[0], v2["P:1"]);
            Assert.Contains(p[1], v2["P:3"]);
            // The sort-level key holds p[0] and p[1] even though their sub-sorts differ (23 and
            // 25), because "n" gathers every product below that level. p[2] is missing from both
            // this key and the sub-sort key because it is hidden.
            Assert.Equal(new[] { p[0], p[1] }, v2["S:20-21-22-n"].OrderBy(s => s));
            Assert.Equal(new[] { p[0] }, v2["S:20-21-22-23"]);
            Assert.Equal(new[] { p[0], p[1] }, v2["B:24"].OrderBy(s => s));
            Assert.Equal(new[] { "馆20", "部21", "类22", "子类23", "品牌24" },
                new[] { "S:20-n-n-n", "S:20-21-n-n", "S:20-21-22-n", "S:20-21-22-23", "B:24" }.Select(k => ProductPropertyV2.SORT_NAME_LIST[k]));

            IDictionary<string, HashSet<string>> legacy = ProductProperty.PRODUCT_PROPERTIES_LIST;
            Assert.Contains(p[0], legacy["NAV:3"]);
            // The legacy list keeps hidden p[2] and uses "p"-prefixed price bands, so 250 falls in
            // p4. Its sort paths are dotted instead of dashed.
            Assert.Contains(p[2], legacy["PRICE:p4"]);
            Assert.Equal(new[] { p[0], p[2] }, legacy["SORT:20.21.22.23"].OrderBy(s => s));
            // SORT_LIST maps a sort path to the paths of its sub-sorts that have products.
            Assert.Equal(new[] { "20.21.22.23", "20.21.22.25" }, ProductProperty.SORT_LIST["20.21.22"].OrderBy(s => s));
            Assert.Equal("部21", ProductProperty.GetPropertyName("20.21"));
            Assert.Equal("品牌24", ProductProperty.GetBrandName("24"));
        }

        // ---- show one product ----

        [Fact]
        public void ProductPageShowsImagesPricesDescriptionNavAndRelatedSorts()
        {
            string[] p = NewProducts(3);
            // The three products share every level but the sub-sort: 23, 24 and 25.
            for (int i = 0; i < 3; i++) Shop.AddProduct(p[i], "t7_品" + i, 100m, 20, 21, 22, 23 + i, 24);
            Product.EditProductImg(p[0], 0, "/p/a.jpg");
            Product.EditProductImg(p[0], 1, "/p/b.jpg");
            foreach (string nav in new[] { "1", "4", "9" })
                Shop.Exec("INSERT INTO ERP_PRODUCT_EXTENTSION(PRODUCT_ID,PROPERTY_ID,PROPERTY_NAME) VALUES(@p,@n,'NAV')", "p", p[0], "n", nav);
            DateTime from = DateTime.Now.AddDays(-1), to = DateTime.Now.AddDays(1);
            Assert.True(Promotion.AddProductPromotion(p[0], from, to, 80m, "t7", 0));
            Assert.True(Promotion.AddProductPromotion(p[1], from, to, 70m, "t7", 1));
            Assert.True(Promotion.AddProductPromotion(p[2], from, to, 120m, "t7", 0));
            Shop.Exec("UPDATE ERP_PRODUCT SET IS_SALE=0 WHERE PRODID=@p", "p", p[2]);
            Shop.LoadCatalogue();

            ProductInfo prod = Product.GetProductFromCache(p[0]);
            // The stored path gets "_" plus the size inserted before the extension and an image
            // host prefixed. Index 2 is past the two stored images, so it gives null.
            Assert.Equal("http://img.shop.example/p/a_200.jpg", prod.GetImage(0, 200));
            Assert.Equal(new[] { "http://img.shop.example/p/a_60.jpg", "http://img.shop.example/p/b_60.jpg" }, prod.GetImgList(60));
            Assert.Null(prod.GetImage(2, 60));
            Assert.Equal("/product/" + p[0] + ".html", prod.ProdUrl);
            Assert.Equal("20.21|20.21.22", prod.FullDept + "|" + prod.FullSortID);
            // With no reviews, the count is 0 and the star rating defaults to 5.
            Assert.Equal(0, prod.CommentCount);
            Assert.Equal(5, prod.Star);
            Assert.Equal(prod.ProductName, ProductPropertyV2.GetProduct(p[0]).ProductName);

            Assert.Equal(new object[] { 1, 80m }, Promotion.GetPromotionPrice(prod).ToArray());
            ArrayList flash = Promotion.GetPromotionPrice(Product.GetProductFromCache(p[1]));
            Assert.Equal(2, flash[0]);
            Assert.Equal(70m, flash[1]);
            Assert.Equal(4, flash.Count);
            // a "discount" above the list price is ignored
            Assert.Equal(new object[] { 0, 100m }, Promotion.GetPromotionPrice(Product.GetProductFromCache(p[2], false)).ToArray());

            Assert.Equal("t7_品0", Product.GetProductDesc(p[0]));
            Assert.Equal(new[] { "/p/a.jpg", "/p/b.jpg" }, Col(Product.GetProductImg(p[0]), "IMAGE"));
            Dictionary<string, string> navs = Product.GetNavList(p[0]);
            // The dictionary holds the keys NAV0 to NAV5 and a null value reads as "0". Navs 1 and
            // 4 set their slots, while nav 9 has no slot here.
            Assert.Equal("0,1,0,0,1,0", string.Join(",", new[] { "NAV0", "NAV1", "NAV2", "NAV3", "NAV4", "NAV5" }.Select(k => navs[k] ?? "0")));

            // Builds links to the sub-sorts of 20.21.22 under the given sort name.
            string html = Html.GetProdSortHtml(prod.FullSortID, "类22");
            Assert.Contains("类22相关分类", html);
            Assert.Contains("<a href=\"/nav.aspx?sort=20.21.22.23\" >子类23</a>", html);
            Assert.Contains("子类24", html);
            Assert.DoesNotContain("子类25", html);   // the only product of that sub-sort is off sale

            // off-sale products and ids that are no product ids are not shown
            Assert.Null(Product.GetProductFromCache(p[2]));
            Assert.Null(Product.GetProductFromCache("abc"));
            Assert.Null(Product.GetNavList("abc"));
        }

        // ---- navigation ----

        [Fact]
        public void NavigationListsDepartmentsAndSortsOfTheChosenProducts()
        {
            // p[0] and p[1] share department 21 but differ in sort (22 and 26). p[2] is in
            // department 28 and p[3] in department 29, and p[3] is then taken off sale.
            string[] p = NewProducts(4);
            Shop.AddProduct(p[0], "t7_a", 10m, 20, 21, 22, 23, 24);
            Shop.AddProduct(p[1], "t7_b", 10m, 20, 21, 26, 27, 24);
            Shop.AddProduct(p[2], "t7_c", 10m, 20, 28, 22, 23, 24);
            Shop.AddProduct(p[3], "t7_d", 10m, 20, 29, 22, 23, 24);
            Shop.Exec("UPDATE ERP_PRODUCT SET IS_SALE=0 WHERE PRODID=@p", "p", p[3]);
            foreach (string id in p)
                Shop.Exec("INSERT INTO ERP_PRODUCT_EXTENTSION(PRODUCT_ID,PROPERTY_ID,PROPERTY_NAME) VALUES(@p,'5','NAV')", "p", id);
            Shop.LoadCatalogue();

            // Department 29 is missing here because its only product, p[3], is off sale. The
            // channel list and the legacy list below still include it.
            Dictionary<string, List<string[]>> nav = ProductPropertyV2.GetNavSort("s", "20-n-n-n");
            Assert.Equal(new[] { "20-21-n-n 部21", "20-28-n-n 部28" }, nav["DEPT"].Select(a => a[0] + " " + a[1]).OrderBy(s => s));
            Assert.Equal(new[] { "20-21-22-n 类22", "20-21-26-n 类26" }, nav["DEPT:20-21-n-n"].Select(a => a[0] + " " + a[1]).OrderBy(s => s));
            // An unknown top level still returns a "DEPT" entry, only empty.
            Assert.Empty(ProductPropertyV2.GetNavSort("s", "99-n-n-n")["DEPT"]);

            Dictionary<string, SortedSet<string>> channel = ProductPropertyV2.GetChannelSort("S", "20-n-n-n");
            // "root" lists the sort-level keys under the top level, and each sort key maps to the
            // sub-sort keys under it.
            Assert.Equal(new[] { "20-21-22-n", "20-21-26-n", "20-28-22-n", "20-29-22-n" }, channel["root"]);
            Assert.Equal(new[] { "20-21-26-27" }, channel["20-21-26-n"]);

            Dictionary<string, List<ProdProperty>> old = ProductProperty.GetNavSort("sort", "20");
            Assert.Equal(new[] { "20.21", "20.28", "20.29" }, old["DEPT"].Select(x => x.PropertyID).OrderBy(s => s));
            Assert.Equal(new[] { "20.21.22 类22", "20.21.26 类26" }, old["DEPT:20.21"].Select(x => x.PropertyID + " " + x.PropertyValue).OrderBy(s => s));
            // Filtering by nav 5 still reaches department 28, since every product carries nav 5.
            Assert.Contains(ProductProperty.GetNavSort("NAV:5")["DEPT"], x => x.PropertyID == "20.28");

            Assert.Equal("部21", ProductPropertyV2.GetSortName("20-21-n-n"));
            // The all-"n" key has a fixed name, and an unknown path gives null.
            Assert.Equal("全部分类", ProductPropertyV2.GetSortName("n-n-n-n"));
            Assert.Null(ProductPropertyV2.GetSortName("20-99-n-n"));
            Assert.Equal("机关福利", ProductPropertyV2.GetNavName("5"));
            Assert.Equal("机关福利", ProductProperty.GetNavName("5"));
            Assert.Null(ProductPropertyV2.GetNavName("9"));
            Assert.Equal("30-100元", ProductPropertyV2.GetPriceSectionName("2"));
            decimal[] prices = { 30m, 30.01m, 100m, 200m };
            // Band edges: 30 is still band 1 and 30.01 starts band 2. 100 is band 3 and 200 band
            // 4. The legacy bands match, with a "p" prefix.
            Assert.Equal(new[] { "1", "2", "3", "4" }, prices.Select(x => ProductPropertyV2.GetPriceRang(new ProductInfo { Price = x })));
            Assert.Equal(new[] { "p1", "p2", "p3", "p4" }, prices.Select(x => ProductProperty.GetPriceRang(new ProductInfo { Price = x })));
        }

        [Fact]
        public void CategoryPickerReadsBranchZeroOnly()
        {
            // Each insert runs only when the row is missing, so reruns against the same database
            // add nothing.
            Shop.Exec("INSERT INTO ERP_DEPARTMENT(BRANCHID,DEPARTMENTID,DEPARTMENT) SELECT 0,27,'t7部' WHERE NOT EXISTS(SELECT 1 FROM ERP_DEPARTMENT WHERE BRANCHID=0 AND DEPARTMENTID=27)");
            foreach (int[] s in new[] { new[] { 0, 21 }, new[] { 0, 22 }, new[] { 20, 23 } })
                Shop.Exec("INSERT INTO ERP_SORT(BRANCHID,DEPARTMENTID,SORTID,SORT) SELECT @b,27,@s,'t7类' WHERE NOT EXISTS(SELECT 1 FROM ERP_SORT WHERE BRANCHID=@b AND DEPARTMENTID=27 AND SORTID=@s)", "b", s[0], "s", s[1]);
            Shop.Exec("INSERT INTO ERP_SORT_SUB(BRANCHID,DEPARTMENTID,SORTID,SORTSUBID,SORTSUB) SELECT 0,27,21,23,'t7子' WHERE NOT EXISTS(SELECT 1 FROM ERP_SORT_SUB WHERE BRANCHID=0 AND DEPARTMENTID=27 AND SORTID=21)");

            Assert.Contains(Test.GetDept().Rows.Cast<DataRow>(), r => Convert.ToInt32(r["BRANCHID"]) == 0 && Convert.ToInt32(r["DEPARTMENTID"]) == 27);
            Assert.Equal(new[] { "21", "22" }, Col(Test.GetSort(27), "SORTID"));
            Assert.Equal(new[] { "23" }, Col(Test.GetSortSub(27, 21), "SORTSUBID"));
            // Sort 22 has no sub-sort rows, so the result is empty.
            Assert.Empty(Test.GetSortSub(27, 22).Rows);
        }

        // ---- product upkeep, click counter ----

        [Fact]
        public void AdminEditsProductFieldsDescriptionAndImages()
        {
            string[] p = NewProducts(1);
            Shop.AddProduct(p[0], "t7_旧名", 10m, 20, 21, 22, 23, 24);
            DateTime now = DateTime.Now;
            Assert.True(Product.UpdateProductionClick(p[0], "t7_新名", 42, "新品", 1, 0, 3, 2, "限时", now.AddDays(-1), now.AddDays(1), "北京", 0));
            DataRow info = Product.GetInformation(p[0]).Rows[0];
            Assert.Equal("t7_新名|42|新品|3|2|限时|北京|0", string.Join("|", new[] { "prodname", "click_count", "TAG", "LIMIT_TYPE", "imageTag", "SubName", "SaleRegion", "MiniSaleUnit" }.Select(c => info[c])));
            Shop.LoadCatalogue();
            ProductInfo prod = Product.GetProductFromCache(p[0]);
            Assert.Equal("限时", prod.SubTitle);
            Assert.Equal(1, prod.MiniSaleUnit);   // a stored 0 sells one at a time

            Assert.True(Product.UpdateProductionClick(p[0], "t7_新名", 42, null, 1, 0, 3, 2, "过期", now.AddDays(-3), now.AddDays(-1), null, null));
            info = Product.GetInformation(p[0]).Rows[0];
            Assert.Equal(DBNull.Value, info["MiniSaleUnit"]);
            Shop.LoadCatalogue();
            prod = Product.GetProductFromCache(p[0]);
            Assert.Null(prod.SubTitle);
            Assert.Equal(0, prod.MiniSaleUnit);

            Assert.True(Product.EditProductDesc(p[0], "<p>说明</p>"));
            Assert.Equal("<p>说明</p>", Product.GetProductDesc(p[0]));
            Assert.True(Product.SetProductProperty("TAG", p[0], "热卖"));
            Assert.Equal("热卖", Product.GetInformation(p[0]).Rows[0]["TAG"]);
            Assert.True(Product.EditProductImg(p[0], 0, "/p/a.jpg"));
            Assert.True(Product.EditProductImg(p[0], 0, "/p/c.jpg"));   // same position: replaced
            Assert.Equal(new[] { "/p/c.jpg" }, Col(Product.GetProductImg(p[0]), "IMAGE"));

            // "abc" is no product id: the update returns false and the read returns null.
            Assert.False(Product.UpdateProductionClick("abc", "x", 0, null, 1, 0, 0, 0, null, null, null, null, null));
            Assert.Null(Product.GetInformation("abc"));
        }

        [Fact]
        public void ClicksAreWrittenToTheProductOnceTheyPassTen()
        {
            string[] p = NewProducts(1);
            Shop.AddProduct(p[0], "t7_点", 10m, 20, 21, 22, 23, 24);
            // Starts from a stored count of 5 and an empty pending counter, so the sums below are
            // exact.
            Shop.Exec("UPDATE ERP_PRODUCT SET CLICK_COUNT=5 WHERE PRODID=@p", "p", p[0]);
            Redis.Remove("TEMP", "PRODUCT_CLICK_" + p[0]);
            Func<int> clicks = () => Convert.ToInt32(Shop.Scalar("SELECT CLICK_COUNT FROM ERP_PRODUCT WHERE PRODID=@p", "@p", p[0]));

            // Ten clicks stay pending in TEMP and the stored count is unchanged.
            for (int i = 0; i < 10; i++) SysLog.LogProdClick(p[0]);
            Assert.Equal(5, clicks());
            SysLog.LogProdClick(p[0]);
            Assert.Equal(16, clicks());   // added to the stored count, and counting starts again
            Assert.False(Redis.Exists("TEMP", "PRODUCT_CLICK_" + p[0]));
            // clicks at the same time are each written or still counted, once
            System.Threading.Tasks.Task.WaitAll(Enumerable.Range(0, 4).Select(t => System.Threading.Tasks.Task.Factory.StartNew(() =>
                { for (int i = 0; i < 50; i++) SysLog.LogProdClick(p[0]); }, System.Threading.Tasks.TaskCreationOptions.LongRunning)).ToArray());
            // Increment adds one and the -1 takes it back out, so the sum is the stored count plus
            // the clicks still pending: 16 + 200 = 216.
            Assert.Equal(216, clicks() + Redis.Increment("TEMP", "PRODUCT_CLICK_" + p[0]) - 1);

            // clicks on an id that is no product id are counted and then dropped
            for (int i = 0; i < 11; i++) SysLog.LogProdClick("t7_x");
            Assert.False(Redis.Exists("TEMP", "PRODUCT_CLICK_t7_x"));
        }

        // ---- Catagory table ----

        [Fact]
        public void CategoriesNestAndGetTheirFullNames()
        {
            // A random eight-character tag keeps the category names unique, because the ids are
            // read back by name.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            string rootName = "t7_根" + tag, childName = "t7_子" + tag;
            Assert.True(CategoryOp.addCategory(new Category { Name = rootName, Published = 1, CreateUser = "t7", CreateDate = new DateTime(2026, 1, 2) }));
            string root = Shop.Scalar("SELECT ID FROM Catagory WHERE Name=@n", "@n", rootName).ToString();
            Assert.True(CategoryOp.addCategory(new Category { Name = childName, ParentId = int.Parse(root) }));
            string child = Shop.Scalar("SELECT ID FROM Catagory WHERE Name=@n", "@n", childName).ToString();

            DataRow r = CategoryOp.getCategoryInfo(root).Rows[0];
            Assert.Equal("t7|2026-01-02|1", r["CreateUser"] + "|" + ((DateTime)r["CreateDate"]).ToString("yyyy-MM-dd") + "|" + r["Published"]);
            // getFullName returns two strings: the id route and the name route, each root first
            // and joined by ">>".
            ArrayList full = CategoryOp.getFullName(child);
            Assert.Equal(new object[] { root + ">>" + child, rootName + ">>" + childName }, full.ToArray());

            Assert.True(CategoryOp.updateCategory(new Category { Id = int.Parse(child), Name = childName, ParentId = int.Parse(root), DisplayOrder = 3, FullName = (string)full[0] }));
            Assert.Equal(3, Convert.ToInt32(CategoryOp.getCategoryInfo(child).Rows[0]["DisplayOrder"]));
            // getAllCateFullName exposes the same two routes as the columns FullRoute and
            // FullName.
            Assert.Contains(CategoryOp.getAllCateFullName().Rows.Cast<DataRow>(), x => (string)x["FullRoute"] == (string)full[0] && (string)x["FullName"] == (string)full[1]);
            Assert.True(CategoryOp.IsExitCategory(childName));

            Assert.True(CategoryOp.delCategoryInfo(root));
            // a parent whose row is gone ends the route
            Assert.Equal(new object[] { child, childName }, CategoryOp.getFullName(child).ToArray());
            Assert.True(CategoryOp.delCategoryInfo(child));
            // Deleting or updating a row that is already gone returns false.
            Assert.False(CategoryOp.delCategoryInfo(child));
            Assert.False(CategoryOp.updateCategory(new Category { Id = int.Parse(child), Name = "x" }));
        }

        // ---- read reviews ----

        [Fact]
        public void ReviewsCountOnlyApprovedOnesAndRateByScore()
        {
            string[] p = NewProducts(1);
            Shop.AddProduct(p[0], "t7_米", 10m, 20, 21, 22, 23, 24);
            // Random user ids start at 7000000, which keeps them away from the product range's
            // numbers.
            int user = 7000000 + Rnd.Next(999999);
            foreach (int score in new[] { 5, 3, 1 }) Approve(Review(p[0], user, score, "评" + score));
            // The fourth review is never approved, so none of the counts below include it.
            Review(p[0], user, 5, "待审");
            Shop.LoadCatalogue();

            Assert.Equal(3, CommentProduct.GetRowsCount(p[0]));
            Assert.Equal(new[] { "评1", "评3", "评5" }, Col(CommentProduct.GetCommentByProductId(p[0]), "COMMENT_CONTENT"));
            ArrayList summary = CommentProduct.GetDefaultComment(p[0]);
            // Items 0 to 2 of the summary are each 1, item 3 holds the three approved rows, and
            // item 4 is their count.
            Assert.Equal(new object[] { 1, 1, 1 }, summary.GetRange(0, 3).ToArray());
            Assert.Equal(3, ((DataTable)summary[3]).Rows.Count);
            Assert.Equal(3, summary[4]);
            ProductInfo prod = Product.GetProductFromCache(p[0]);
            Assert.Equal(3, prod.CommentCount);
            Assert.Equal(4, prod.Star);   // 2 of 3 above one point: 67%
            // Pages are numbered from 1. With 3 approved reviews and a page size of 2, page 1 has
            // 2 rows and page 2 has 1.
            Assert.Equal(2, CommentProduct.GetCommentList(p[0], 1, 2).Rows.Count);
            Assert.Equal(1, CommentProduct.GetCommentList(p[0], 2, 2).Rows.Count);

            // A number that isn't a seven-digit product id gives -1, and "abc" gives null for the
            // list.
            Assert.Equal(-1, CommentProduct.GetRowsCount("123"));
            Assert.Null(CommentProduct.GetCommentList("abc", 2, 2));
        }

        // ---- post a review ----

        [Fact]
        public void PostingAReviewNeedsARecentOpenPurchaseAndClosesIt()
        {
            string[] p = NewProducts(2);
            int user = 7000000 + Rnd.Next(999999);
            Purchase(p[0], user, DateTime.Now.AddDays(-2));
            // This purchase is four months old, outside the accepted window, and it stays open for
            // the page list checks below.
            Purchase(p[1], user, DateTime.Now.AddMonths(-4));
            Assert.True(CommentProduct.CheckUserProduct(p[0], user));
            Assert.False(CommentProduct.CheckUserProduct(p[1], user));   // bought too long ago
            Assert.False(CommentProduct.CheckUserProduct("abc", user));

            Comment c = new Comment { UserID = user, ProductID = p[0], Title = "好<b>", Content = "it's good", Score1 = 5, Score2 = 4, Score3 = 3, Score4 = 1, UserName = "13812345678" };
            Assert.True(CommentProduct.AddComment(c));
            Assert.Equal("138****5678", c.UserName);
            Assert.False(CommentProduct.CheckUserProduct(p[0], user));
            Comment saved = CommentProduct.GetCommentById(CommentProductDao.GetCommentID(p[0], user));
            // The tag brackets became square brackets and the apostrophe an underscore.
            // VerifyStatus 1 means the review is waiting for moderation.
            Assert.Equal("好[b]|it_s good|4|1|1|138****5678", string.Join("|", saved.Title, saved.Content, saved.Score2, saved.Score4, saved.VerifyStatus, saved.UserName));

            DataTable done = CommentProduct.GetCommentUserAll(1, user);
            Assert.Equal(new[] { p[0] }, Col(done, "PRODUCT_ID"));
            Assert.Equal("it_s good", done.Rows[0]["COMMENT_CONTENT"]);
            int pages;
            // The page list shows purchases that are still open. Only the old p[1] purchase is
            // left, giving one page.
            DataTable open = CommentProduct.GetCommentUserAllPageList(user, 0, 1, out pages);
            Assert.Equal(new[] { p[1] }, Col(open, "PRODUCT_ID"));
            Assert.Equal(1, pages);
            // 100 rows a page, newest first: 100 later purchases push the old one to page 2
            for (int i = 0; i < 100; i++) Purchase(p[0], user, DateTime.Now.AddDays(-1));
            // With 101 open rows at 100 per page there are 2 pages, and the oldest row is on the
            // second.
            Assert.Equal(new[] { p[1] }, Col(CommentProduct.GetCommentUserAllPageList(user, 0, 2, out pages), "PRODUCT_ID"));
            Assert.Equal(2, pages);

            Assert.False(CommentProduct.AddComment(null));
            // A negative page index gives null.
            Assert.Null(CommentProduct.GetCommentUserAllPageList(user, 0, -1, out pages));
        }

        // ---- moderate and import reviews ----

        [Fact]
        public void ModeratorApprovesRepliesAndSendsBackAReview()
        {
            string[] p = NewProducts(1);
            int user = 7000000 + Rnd.Next(999999);
            int id = Review(p[0], user, 4, "还行");
            Assert.True(CommentProduct.CheckCommentStatus(id.ToString()));
            Assert.Equal(0, CommentProduct.GetRowsCount(p[0]));

            Approve(id, "谢谢");
            Comment c = CommentProduct.GetCommentById(id);
            Assert.Equal("谢谢|t7_admin|0|还行", string.Join("|", c.CommentReply, c.ReplayUser, c.VerifyStatus, c.Content));
            Assert.Equal(1, CommentProduct.GetRowsCount(p[0]));

            // Sending the review back sets status 2, removes it from the count and reopens the
            // purchase for another review.
            Assert.True(CommentProduct.ResetComment(id.ToString(), user));
            Assert.Equal(2, CommentProduct.GetCommentById(id).VerifyStatus);
            Assert.False(CommentProduct.CheckCommentStatus(id.ToString()));
            Assert.True(CommentProduct.CheckUserProduct(p[0], user));   // the buyer may review again
            Assert.Equal(0, CommentProduct.GetRowsCount(p[0]));

            // A non-numeric id fails the reset, and a missing id reads as null.
            Assert.False(CommentProduct.ResetComment("x", user));
            Assert.Null(CommentProduct.GetCommentById(-7));
        }

        [Fact]
        public void ImportsTakePaidOrderLinesOfTheDaysAndSpreadsheetRows()
        {
            string[] p = NewProducts(3);
            int user = 7000000 + Rnd.Next(999999);
            // Order details are deleted before their orders. Only "7…" orders created before the
            // cutoff are touched, and that is the range the random day below is drawn from.
            Shop.Exec("DELETE FROM WEB_ORDER_DETAIL WHERE ORDER_ID IN (SELECT ORDER_ID FROM WEB_ORDER WHERE ORDER_ID LIKE '7%' AND CREATE_TIME < '1980-01-01')");
            Shop.Exec("DELETE FROM WEB_ORDER WHERE ORDER_ID LIKE '7%' AND CREATE_TIME < '1980-01-01'");
            DateTime day = new DateTime(1977, 1, 1).AddDays(Rnd.Next(300));
            Action<string, DateTime, int, string[]> order = (id, when, status, prods) =>
            {
                Shop.Exec("INSERT INTO WEB_ORDER(ORDER_ID,USER_ID,STATUS,CREATE_TIME) VALUES(@o,@u,@s,@t)", "o", id, "u", user, "s", status, "t", when);
                foreach (string pr in prods) Shop.Exec("INSERT INTO WEB_ORDER_DETAIL(ORDER_ID,PRODUCT_ID) VALUES(@o,@p)", "o", id, "p", pr);
            };
            string paid = "7" + Rnd.Next(100000000);
            // Only the paid order (status 1) on the chosen day counts. The unpaid order on the
            // same day and the paid one two days later are left out. The 23:00 order still counts,
            // so the range covers the whole day.
            order(paid, day.AddHours(23), 1, new[] { p[0], p[1] });
            order(paid + "1", day.AddHours(10), 0, new[] { p[2] });
            order(paid + "2", day.AddDays(2), 1, new[] { p[2] });

            Assert.Equal(2, CommentProductDao.ImportCommentOrder(day, day));
            DataTable rows = Shop.Query(
                "SELECT PRODUCT_ID,ORDER_ID,STATUS,COMMENT_ID FROM WEB_COMMENT_USER WHERE USER_ID=" + user);
            Assert.Equal(new[] { p[0], p[1] }, Col(rows, "PRODUCT_ID"));
            // Each imported row carries the order id, a STATUS that reads as False and an empty
            // COMMENT_ID.
            Assert.All(rows.Rows.Cast<DataRow>(), r => Assert.Equal(paid + "|False|", r["ORDER_ID"] + "|" + r["STATUS"] + "|" + r["COMMENT_ID"]));

            DataTable sheet = new DataTable();
            foreach (string c in new[] { "PRODUCT_ID", "USER_NAME", "TITLE", "CONTENT", "S1", "S2", "S3", "TIME" }) sheet.Columns.Add(c);
            sheet.Rows.Add(p[2], "t7_甲", "标题", "好'吃", "5", "4", "3", "2012-05-06 10:00:00");
            sheet.Rows.Add(p[2], "t7_乙", "标题", "一般", "2", "2", "2", "2012-05-07 10:00:00");
            Assert.True(CommentProductDao.importCommentFromDataTable(sheet));
            DataTable shown = CommentProduct.GetCommentByProductId(p[2]);
            // Reviews come back newest first: 乙's review is a day later than 甲's.
            Assert.Equal(new[] { "t7_乙", "t7_甲" }, shown.Rows.Cast<DataRow>().Select(r => (string)r["USER_NAME"]));
            // The spreadsheet content keeps its apostrophe, unlike text posted through AddComment.
            // Score 4 is 1 and USER_ID is 1, values the sheet doesn't supply.
            Assert.Equal("好'吃|5|1|1", string.Join("|", new[] { "COMMENT_CONTENT", "COMMENT_SCORE1", "COMMENT_SCORE4", "USER_ID" }.Select(c => shown.Rows[1][c])));
        }
    }
}
