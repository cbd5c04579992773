/*
 * Keeps promotion data in static fields shared by the whole process and answers price and
 * order-discount questions from them. The static constructor registers three gift promotions in
 * PordPromotionList and one tiered discount in OrderDiscountList. LoadProductPromotion fills the
 * two per-product tables that GetPromotionPrice reads. Until it has run, those tables are null and
 * GetPromotionPrice returns the list price. LoadHGPromotion replaces the trade-up entries in
 * PordPromotionList on each call. GetOrderDiscout adds the tiered discounts to per-product
 * discounts from PromotionOp, and the remaining methods pass straight through to PromotionDao.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDATIA.DAO;
using RALDATIA.Model;
using System.Collections;
using RALDATIA.Common;
using RALDATIA.Business;
namespace RALDATIA.Business
{
    /// <summary>
    /// Keeps promotions in static memory shared by all requests. Gift promotions and order
    /// discounts are built in the static constructor; per-product price tables are filled by
    /// LoadProductPromotion, the trade-up promotions of WEB_PROD_PROMOTION by LoadHGPromotion.
    /// </summary>
    public class Promotion
    {
        /// <summary>
        /// Keyed by PromID as a string, such as "14", which is the key GetProdPromotion looks up.
        /// The reference is readonly, but the contents change: the constructor adds gift entries
        /// and LoadHGPromotion removes and re-adds trade-up entries.
        /// </summary>
        public static readonly Dictionary<string, ProdPromotion> PordPromotionList = new Dictionary<string, ProdPromotion>();

        /// <summary>
        /// Filled only in the static constructor and only read by GetOrderDiscount_MJ, so its
        /// contents stay the same for the life of the process.
        /// </summary>
        private static List<OrderDiscount> OrderDiscountList = new List<OrderDiscount>();
        /// <summary>
        /// 所有商品的打折信息
        /// </summary>
        private static Dictionary<string, decimal> PRODUCT_PROMOTION_LIST;
        /// <summary>
        /// 限时抢购的商品信息
        /// </summary>
        private static Dictionary<string, ArrayList> PRODUCT_LIMITED_TIME_LIST;
        /// <summary>
        /// Runs once, before the first use of the class. The entries are added with Dictionary.Add,
        /// so two promotions with the same PromID would throw here and leave the type unusable.
        /// </summary>
        static Promotion()
        {
            GiftPromotion giftPromo1 = new GiftPromotion()
            {
                PromID = 11,
                PromoType = PromotionType.GIFT,
                IsValid = true,
                Title = "五谷康满15元送南瓜面粉一袋(可累计)",
                StartTime = DateTime.Parse("2012-07-05"),
                EndTime = DateTime.Parse("2012-08-13 23:59:59"),
                BrandID = 287,
                SpendAmount = 15
            };


            giftPromo1.AddProduct("1001758",0);
            // The key is the PromID text, so GetProdPromotion("11") returns this object.
            PordPromotionList.Add(giftPromo1.PromID.ToString(), giftPromo1);

            // This entry sets BuyCount and a comma-separated RestrictedProductIds list instead of
            // BrandID and SpendAmount. How those fields combine is decided by GiftPromotion.
            GiftPromotion giftPromo2 = new GiftPromotion() { 
                PromID=14,
                PromoType=PromotionType.GIFT,
                IsValid=true,
                Title="哈尔信杂粮买一赠一",
                StartTime=DateTime.Parse("2012-07-02"),
                EndTime=DateTime.Parse("2012-08-17 23:59:59"),
                BuyCount = 1,
                RestrictedProductIds = "1000179,1000180,1000182,1000184,1000187,1000188,1000189,1000190,1000191,1000192,1000193,1000194,1000195,1000196,1000197,1000198,1000199,1000200,1000206"
            };


            giftPromo2.AddProduct("1001388",0);
            PordPromotionList.Add(giftPromo2.PromID.ToString(), giftPromo2);

            // Same shape as giftPromo2, but it also sets MaxCount to 1.
            GiftPromotion giftPromo3 = new GiftPromotion() { 
                PromID=15,
                PromoType=PromotionType.GIFT,
                IsValid=true,
                Title="消暑凉茶,买茶赠杯",
                StartTime=DateTime.Parse("2012-07-02"),
                EndTime=DateTime.Parse("2012-08-13 23:59:59"),
                BuyCount = 1,
                MaxCount = 1,
                RestrictedProductIds ="1001273,1001274,1001275,1001600,1001599,1001601,1000721"
            };

            giftPromo3.AddProduct("1001276",0);
            PordPromotionList.Add(giftPromo3.PromID.ToString(), giftPromo3);

          





            // One tiered order discount for every brand ("*"). JietiJia gets ten threshold/amount
            // pairs, each 200 higher in threshold and 30 higher in amount than the one before,
            // from 200/30 to 2000/300. GetOrderDisCount is what reads these pairs.
            OrderDiscount discount4 = new OrderDiscount();
            discount4.StartTime = DateTime.Parse("2012-07-06");                                  
            discount4.EndTime =DateTime.Parse("2012-07-18 23:59:59");

            discount4.IsValid = true;
            discount4.DiscountType = 1;
            discount4.BrandID = "*";
            discount4.JietiJia.Add(200, 30);
            discount4.JietiJia.Add(400, 60);
            discount4.JietiJia.Add(600, 90);
            discount4.JietiJia.Add(800, 120);
            discount4.JietiJia.Add(1000, 150);
            discount4.JietiJia.Add(1200, 180);
            discount4.JietiJia.Add(1400, 210);
            discount4.JietiJia.Add(1600, 240);
            discount4.JietiJia.Add(1800, 270);
            discount4.JietiJia.Add(2000, 300);
            OrderDiscountList.Add(discount4);
        }
        /// <summary>
        /// 获取当前生效的打折信息
        /// </summary>
        /// <returns></returns>
        public static List<ProdPromotion> GetPromtionList()
        {
            // Builds a new list on each call and filters on IsValid alone; StartTime and EndTime
            // are not compared here.
            List<ProdPromotion> promoList = new List<ProdPromotion>();
            foreach (ProdPromotion promo in PordPromotionList.Values)
            {
                if (promo.IsValid)
                    promoList.Add(promo);
            }
            return promoList;
        }
        /// <summary>
        /// 增加打折
        /// </summary>
        /// <param name="prodID"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="value"></param>
        /// <param name="userName"></param>
        /// <param name="promType"></param>
        /// <returns></returns>
        public static bool AddProductPromotion(string prodID, DateTime startTime, DateTime endTime, decimal value, string userName, int promType)
        {
            // Refuses to insert when PromotionDao already has a row for the product, and then
            // returns false without writing. No in-memory table changes, so GetPromotionPrice sees
            // the new value only after LoadProductPromotion runs again.
            if (CheckExist(prodID))
            {
                return false;
            }
            return PromotionDao.AddProductPromotion(prodID, startTime, endTime, value, userName, promType);
        }
        /// <summary>
        /// 打折修改
        /// </summary>
        /// <param name="prodID"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="value"></param>
        /// <param name="userName"></param>
        /// <param name="promType"></param>
        /// <returns></returns>
        public static bool UpdateProductPromotion(string prodID, DateTime startTime, DateTime endTime, decimal value, string userName, int promType)
        {
            // Writes without checking first whether a row exists; the DAO result is returned as
            // is.
            return PromotionDao.UpdateProductPromotion(prodID, startTime, endTime, value, userName, promType);
        }
        /// <summary>
        /// 编辑设置
        /// </summary>
        /// <param name="prodID"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="value"></param>
        /// <param name="userName"></param>
        /// <param name="promType"></param>
        /// <returns></returns>
        public static bool EditPromotion(string prodID, DateTime startTime, DateTime endTime, decimal value, string userName, int promType)
        {
            // Acts as an upsert: it updates when a row exists and inserts otherwise. The check and
            // the write are two separate DAO calls.
            if (CheckExist(prodID))
            {
                return PromotionDao.UpdateProductPromotion(prodID, startTime, endTime, value, userName, promType);
            }
            else
            {
                return PromotionDao.AddProductPromotion(prodID, startTime, endTime, value, userName, promType);
            }
        }

        /// <summary>
        /// 检查是否已存在相应的打折信息
        /// </summary>
        /// <param name="prodID"></param>
        /// <returns></returns>
        public static bool CheckExist(string prodID)
        {
            return PromotionDao.CheckExist(prodID);
        }
        /// <summary>
        /// Returns an ArrayList whose first item is the promotion kind: 2 for an active
        /// limited-time price, 1 for a table discount, 0 for none. The second item is the price to
        /// charge; kind 2 adds the start and end times. It returns null for a null product.
        /// Example: with a list price of 50, an active limited entry of 40 gives [2, 40, start,
        /// end]. If the limited price were 55, the table is tried next; a table value of 45 gives
        /// [1, 45], and with no usable entry the result is [0, 50].
        /// </summary>
        public static ArrayList GetPromotionPrice(ProductInfo product)
        {
            if (product == null) return null;
            ArrayList al = new ArrayList();
            decimal price = product.Price;
            int promotionType = 0;
            // A limited-time price is checked first, so it wins over a plain discount for the same
            // product.
            if (PRODUCT_LIMITED_TIME_LIST != null && PRODUCT_LIMITED_TIME_LIST.ContainsKey(product.ProductID))
            {
                ArrayList arrayList = PRODUCT_LIMITED_TIME_LIST[product.ProductID];
                DateTime timenow = DateTime.Now;
                // The item layout is [price, start, end], as built in LoadProductPromotion; these
                // casts depend on that order.
                DateTime startTime = (DateTime)arrayList[1];
                DateTime endTime = (DateTime)arrayList[2];
                price = (decimal)arrayList[0];
                // Both time bounds are inclusive. The special price must be above zero and
                // strictly below the list price, otherwise the code falls through to the discount
                // table.
                if (timenow <= endTime && timenow >= startTime && price < product.Price && price > 0)
                {
                    promotionType = 2;
                    al.Add(promotionType);
                    al.Add(price);
                    al.Add(startTime);
                    al.Add(endTime);
                    return al;
                }
            }
            if (PRODUCT_PROMOTION_LIST != null && PRODUCT_PROMOTION_LIST.ContainsKey(product.ProductID))
            {
                price = PRODUCT_PROMOTION_LIST[product.ProductID];
                // Plain discounts have no time window here, only the same above-zero and
                // below-list-price checks.
                if (price < product.Price && price > 0)
                {
                    promotionType = 1;
                    al.Add(promotionType);
                    al.Add(price);
                    return al;
                }
            }
            // Fallback when no usable promotion exists: kind 0 and the unchanged list price.
            al.Add(0);
            al.Add(product.Price);
            return al;
        }
        /// <summary>
        /// 把全部商品的打折信息记载到内存中
        /// </summary>
        public static void LoadProductPromotion()
        {
            // Every reload builds both tables afresh and puts them in place only once they are
            // full, so readers meanwhile keep the previous tables.
            Dictionary<string, decimal> promotionList = new Dictionary<string, decimal>();
            Dictionary<string, ArrayList> limitedTimeList = new Dictionary<string, ArrayList>();
            // The rows read with argument 0 fill the plain discount table; those read with
            // argument 1 below fill the limited-time table.
            DataTable dt = PromotionDao.GetPromotionPrice(0);
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // The casts need non-null PRODUCT_ID and PROMOTION_VALUE columns; a DBNull
                    // value throws, and then neither static field is replaced.
                    string prodID = (string)dt.Rows[i]["PRODUCT_ID"];
                    decimal val = (decimal)dt.Rows[i]["PROMOTION_VALUE"];
                    // When a product appears twice, the first row wins and later rows are skipped,
                    // so the row order returned by the DAO decides.
                    if (promotionList.ContainsKey(prodID))
                    {
                        continue;
                    }
                    promotionList.Add(prodID, val);
                }
            }
            DataTable dt2 = PromotionDao.GetPromotionPrice(1);
            if (dt2 != null)
            {
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    string prodID = (string)dt2.Rows[i]["PRODUCT_ID"];
                    decimal val = (decimal)dt2.Rows[i]["PROMOTION_VALUE"];
                    DateTime startTime = (DateTime)dt2.Rows[i]["START_TIME"];
                    DateTime endTime = (DateTime)dt2.Rows[i]["END_TIME"];
                    if (limitedTimeList.ContainsKey(prodID))
                    {
                        continue;
                    }
                    else
                    {
                        // Built as [value, start, end], the order GetPromotionPrice reads back by
                        // index.
                        ArrayList item = new ArrayList();
                        item.Add(val);
                        item.Add(startTime);
                        item.Add(endTime);
                        limitedTimeList.Add(prodID, item);
                    }
                }
            }
            PRODUCT_PROMOTION_LIST = promotionList;
            PRODUCT_LIMITED_TIME_LIST = limitedTimeList;
        }
        /// <summary>
        /// 加载后台设置的换购促销（WEB_PROD_PROMOTION），每次加载替换先前加载的换购促销
        /// </summary>
        public static void LoadHGPromotion()
        {
            // ToList copies the keys before removal starts, because removing from a Dictionary
            // while enumerating it throws. Only HGPromotion entries are dropped; the gift
            // promotions from the constructor stay.
            foreach (string key in PordPromotionList.Where(p => p.Value is HGPromotion).Select(p => p.Key).ToList())
                PordPromotionList.Remove(key);
            DataTable dt = ProdPromoDao.GetProdPromotionIDs((int)PromotionType.HG);
            // With no rows returned, the list is left without any trade-up promotions, since they
            // were already removed above.
            if (dt == null) return;
            foreach (DataRow row in dt.Rows)
            {
                int promID = (int)row["PROMOTION_ID"];
                ProdPromoInfo info = ProdPromoDao.GetProdPromotion(promID);
                HGPromotion promo = new HGPromotion
                {
                    PromID = promID,
                    PromoType = PromotionType.HG,
                    Title = info.TITLE,
                    StartTime = info.START_TIME,
                    EndTime = info.END_TIME,
                    IsValid = info.IS_VALID,
                    LimitedSum = info.LIMITED_SUM
                };
                // Each product row adds its PRODUCT_ID and its PRICE, converted to double.
                foreach (DataRow prod in ProdPromoDao.GetProductList(promID).Rows)
                    promo.AddProduct((string)prod["PRODUCT_ID"], Convert.ToDouble(prod["PRICE"]));
                // The indexer overwrites, so a trade-up ID equal to a gift PromID (11, 14 or 15)
                // replaces that gift entry.
                PordPromotionList[promID.ToString()] = promo;
            }
        }
        /// <summary>
        /// 取得某个商品的打折信息
        /// </summary>
        /// <param name="prodID"></param>
        /// <returns></returns>
        public static DataTable GetPromotion(string prodID)
        {
            return PromotionDao.GetPromotion(prodID);
        }
        /// <summary>
        /// The thresholds are checked from the highest down, so each sum maps to one gift. For
        /// example, 250 gets the first product, 150 the second and 60 the third; under 50 the
        /// result is null.
        /// </summary>
        public static ProductInfo GetGift(decimal orderSum)
        {
            ProductInfo prod = null;

            if (orderSum >= 200)
            {
                prod = Product.GetProductFromCache("1000674", true);
            }
            else if (orderSum >= 100)
            {
                prod = Product.GetProductFromCache("1000692", true);
            }
            else if (orderSum >= 50)
            {
                prod = Product.GetProductFromCache("1000414", true);
            }

            return prod;

        }
        /// <summary>
        /// Returns a gift or trade-up promotion by its PromID text, or null when no entry has that
        /// key.
        /// </summary>
        public static ProdPromotion GetProdPromotion(string promoID)
        {
            if (PordPromotionList.ContainsKey(promoID))
                return PordPromotionList[promoID];
            else
                return null;
        }
        /// <summary>
        /// 获取订单优惠(满赠和满折)
        /// </summary>
        /// <param name="shopCart"></param>
        /// <returns></returns>
        public static ArrayList GetOrderDiscout(DataTable shopCart)
        {
            // The result is [description, total]: the description lists only the IDs of the tiered
            // discounts, and the total is a decimal. The per-product discount is added into the
            // total. Example: a tiered 30 plus a per-product 12.5 gives 42.5.
            ArrayList arrayList = GetOrderDiscount_MJ(shopCart);
            decimal discount_MZ = GetDiscount_MZ(shopCart);
            if (discount_MZ > 0)
            {
                // The unboxing to decimal works because GetOrderDiscount_MJ always stores a
                // decimal in slot 1.
                arrayList[1] = (decimal)arrayList[1] + discount_MZ;
            }
            return arrayList;
        }
        /// <summary>
        /// 计算打折优惠
        /// </summary>
        /// <param name="shopTable"></param>
        /// <returns></returns>
        private static decimal GetDiscount_MZ(DataTable shopTable)
        {
            decimal result = 0;
            // Each cart row must carry ITEM_VALUE and an Int32 COUNT column. Rows whose product is
            // not in the cache add nothing.
            for (int i = 0; i < shopTable.Rows.Count; i++)
            {

                string prodID = shopTable.Rows[i]["ITEM_VALUE"].ToString();
                int count = (int)shopTable.Rows[i]["COUNT"];
                ProductInfo product = Product.GetProductFromCache(prodID, true);
                if (product == null) continue;
                result += PromotionOp.GetProductDiscount(product, count);

            }
            return result;
        }
        /// <summary>
        /// 获取订单优惠
        /// </summary>
        /// <param name="shopCart"></param>
        /// <returns>字符串描述和金额</returns>
        private static ArrayList GetOrderDiscount_MJ(DataTable shopCart)
        {
            string disInfo = string.Empty;
            decimal result = 0;
            // Discounts with IsValid false are skipped. Any further rule, such as time or brand,
            // is applied inside GetOrderDisCount.
            for (int i = 0; i < OrderDiscountList.Count; i++)
            {
                if (!OrderDiscountList[i].IsValid)
                    continue;
                decimal orderDis = (decimal)OrderDiscountList[i].GetOrderDisCount(shopCart);
                if (orderDis > 0)
                {
                    // Each discount that contributes adds a space and its ID, so the description
                    // starts with a space whenever it is not empty.
                    disInfo += " " + OrderDiscountList[i].ID;
                    result += orderDis;
                }
            }
            return new ArrayList()
            {
                disInfo,
                result
            };
        }

        /// <summary>
        /// 获取限时抢购
        /// </summary>
        /// <returns></returns>
        public static DataTable GetLimitedTimePrice(int index, int type, out int pageCount)
        {
            int count = 0;

            DataTable table = GetLimitedTimePrice();

            if (table != null && table.Rows.Count != 0)
            {
                // The row count is the total count. It is capped at 5 and then paged at one
                // item per page.
                count = table.Rows.Count;
            }
            if (count > 5) //当显示商品大于于5个
                count = 5;
            pageCount = Utility.GetPageCount(count, 1);

            // The full table is returned, not cut to the capped count; FilterProductPageCount does
            // the paging.
            return table;
        }

        public static DataTable FilterProductPageCount(int page, int type, out int pageCount)
        {
            // pageCount is set from the unfiltered table, before rows for products missing from
            // the cache are removed below.
            DataTable table = GetLimitedTimePrice(1, 1, out pageCount);
            // Sorted on the sortTime column, with the third argument passed as true. A null
            // result, for example from a null source table, ends the method with null.
            DataTable newTable = Utility.SortDataTable(table, "sortTime", true);
            if (newTable == null)
            {
                return null;
            }


            for (int i = 0; i < newTable.Rows.Count; i++)
            {
                string prodID = newTable.Rows[i]["PRODUCT_ID"].ToString();
                ProductInfo product = Product.GetProductFromCache(prodID, true);
                if (product == null)   //如果无此货品ID 删除行
                {
                    newTable.Rows.RemoveAt(i);
                    // After RemoveAt, the next row shifts into slot i, so i is stepped back to
                    // check that row as well.
                    i--;
                }
            }
            // Returns the single row of the requested page, since the page size is 1.
            return Utility.GetPagedTable(newTable, page, 1);
        }

        public static DataTable GetNewTable(DataTable dt, string filter)
        {
            // Clone copies only the schema. Each selected row is re-added through its ItemArray,
            // because a DataRow that already belongs to dt cannot be added to another table.
            DataTable newTable = dt.Clone();
            DataRow[] dr = dt.Select(filter);
            foreach (DataRow row in dr)
            {
                newTable.Rows.Add(row.ItemArray);
            }
            return newTable;
        }
      
   

        /// <summary>
        /// 获取整个限时抢购商品记录
        /// </summary>
        /// <returns></returns>
        public static DataTable GetLimitedTimePrice()
        {
            return PromotionDao.GetAllLimitedTime();
        }
        public static bool DelPromProduct(string productID)
        {
            // Only the stored row is deleted; GetPromotionPrice keeps the old value until
            // LoadProductPromotion runs again.
            return PromotionDao.DelPromProduct(productID);
        }
       
    }
}
