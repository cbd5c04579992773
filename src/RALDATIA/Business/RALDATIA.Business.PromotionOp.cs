/*
 * Computes tier-price discounts from a per-product tier table kept in a static dictionary. The
 * static constructor fills it once through InitTierPrice, which reads the rows LadderPriceDao
 * reports as active now and parses each PRICE_LIST JSON into TierPrice entries. GetProductDiscount
 * then compares a product's promotion price with the tiers the bought quantity qualifies for and
 * returns the largest saving.
 */
using System.Collections.Generic;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.Script.Serialization;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using RALDATIA.DAO;
using RALDATIA.Common;
using System.Web.UI.HtmlControls;
using System.Web.Configuration;
using RALDATIA.Model;

namespace RALDATIA.Business
{
    /// <summary>
    /// Summary description for PromotionOp
    /// </summary>
    public class PromotionOp
    {
        //阶梯价格表.
        private static Dictionary<string, IList<TierPrice>> _TierPriceList;
        /// <summary>
        /// Runs once before the first use of PromotionOp, so tiers are loaded from the database at
        /// most once unless InitTierPrice is called again.
        /// </summary>
        static PromotionOp()
        {
            InitTierPrice();
        }

        /// <summary>
        ///购买某个商品，的优惠价格
        /// </summary>
        /// <param name="product"></param>
        /// <param name="count">购买数量</param>
        public static decimal GetProductDiscount(ProductInfo product, int count)
        {
            decimal ret = 0; //总优惠.

            if (product == null || count <= 0 || !_TierPriceList.ContainsKey(product.ProductID))
            {
                return ret;
            }
            // Element 1 of the list from Promotion.GetPromotionPrice is read as the current
            // discounted price.
            ArrayList pricelist = Promotion.GetPromotionPrice(product);
            decimal discountPrice = (decimal)pricelist[1];

            foreach (TierPrice tierPrice in _TierPriceList[product.ProductID])
            {
                // A tier applies only when count reaches its Quantity and its Price does not
                // exceed the discounted price.
                if (tierPrice.Quantity > count || discountPrice < tierPrice.Price) //阶梯优惠
                {
                    continue;
                }

                // With a discounted price of 100, tiers (10 at 90) and (50 at 80), and count 30,
                // only the first qualifies and the result is 10, a price difference not multiplied
                // by count.
                ret = System.Math.Max(ret, discountPrice - tierPrice.Price); //只取最优的一档
            }
            return ret;
        }

        /// <summary>
        /// 初始化阶梯价格列表
        /// InitTierPrice
        /// </summary>
        public static void InitTierPrice()
        {
            // A fresh dictionary replaces the old one, so a reload drops tiers that are no longer
            // active.
            _TierPriceList = new Dictionary<string, IList<TierPrice>>();
            DataTable all = LadderPriceDao.LoadAllTierPrice();
            if (all == null || all.Rows.Count == 0)
                return;
            for (int i = 0; i < all.Rows.Count; i++)
            {
                string prodID = (string)all.Rows[i]["PRODUCT_ID"];
                // "as string" turns a database NULL into null, and such products are left out of
                // the table.
                string jsonData = all.Rows[i]["PRICE_LIST"] as string;
                List<TierPrice> tierPriceList = GetTierList(jsonData);
                if (tierPriceList != null)
                {
                    _TierPriceList[prodID] = tierPriceList;
                }
            }
        }

        /// <summary>
        /// 把一个商品的阶梯价格,转换为价格
        /// GetTierList
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static List<TierPrice> GetTierList(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;
            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
            // Expects a JSON array of TierPrice objects; malformed JSON makes Deserialize throw
            // and aborts the load.
            return jsonSerializer.Deserialize(value, typeof(List<TierPrice>)) as List<TierPrice>;
        }
    }

}
