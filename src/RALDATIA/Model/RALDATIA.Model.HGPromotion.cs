/*
 * Implements an exchange-purchase promotion: a listed product can be added at its promotion price
 * once the cart reaches a minimum amount, within the promotion's dates and while its switch is on.
 * The four-argument CheckProduct returns an ArrayList holding false and a message on rejection, or
 * ending with true and the promotion price. The three-argument CheckProduct uses GetDiscountSum,
 * which is the cart total after order discounts. Group rows are priced by the variant's special
 * price and other rows by Promotion.GetPromotionPrice. The mini cart lists the promotions already
 * joined, which the checks use to block joining the same promotion twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDATIA.Business;
using System.Data;
using System.Collections;
namespace RALDATIA.Model
{
    /// <summary>
    /// 换购，满额可换，日期有效，开关促销
    /// </summary>
    public class HGPromotion : ProdPromotion
    {
        /// <summary>
        /// The minimum cart amount. A value of 0 turns the threshold check off.
        /// </summary>
        int _limit;
        public int LimitedSum
        {
            get { return _limit; }
            set { _limit = value; }
        }

        public override ArrayList CheckProduct(string promID, string prodID, DataTable shopCart, DataTable miniShopCart)
        {
            ArrayList al = new ArrayList();

            #region 检查此时间段活动是否可用??查询是否已经参加过此活动
            // Round-tripping through ToShortDateString drops the time of day, so the whole start
            // and end days count. With EndTime at 18:00 on a given day, a check at 22:00 that same
            // day is not past the end.
            DateTime nowDateTime = DateTime.Parse(DateTime.Now.ToShortDateString());
            if (nowDateTime < DateTime.Parse(StartTime.ToShortDateString()))
            {
                al.Add(false);
                al.Add("对不起，活动还未开始，请您关注，活动开始时间！");
            }
            if (nowDateTime > DateTime.Parse(EndTime.ToShortDateString()))
            {
                al.Add(false);
                al.Add("对不起，活动日期已截止！请您期待近期新的活动！");
            }

            #endregion

            #region 检查所参加产品是否属于此活动
            // An unlisted product is rejected before any cart pricing is done.
            if (!ContainProduct(prodID))
            {
                al.Add(false);//换购条件不满足，添加产品失败
                al.Add("商品不符合换购规则，不能换购！联系客服！");
                return al;
            }
            #endregion

            #region 检查购物车内产品总金额必须满足此活动最低金额
            // For example, with LimitedSum at 100, two items at 49.50 total 99, so the add is
            // rejected with the threshold message.
            if (LimitedSum > 0)
            {
                decimal cartTotalSum = 0;//此时购物车内所有产品总额
                for (int i = 0; i < shopCart.Rows.Count; i++)
                {
                    int tempCount = (int)shopCart.Rows[i]["COUNT"];

                    // Group rows are priced from the variant's SpecialPrice. Rows whose variant or
                    // product cannot be found add nothing to the total.
                    if ((ShoppingCartType)shopCart.Rows[i]["CART_ITEM_TYPE"] == ShoppingCartType.ProductGroup)
                    {
                        string itemValue = (string)shopCart.Rows[i]["ITEM_VALUE"];
                        string discounceID = shopCart.Rows[i]["DISCOUNT_ID"].ToString();
                        ProductVariant variant = GroupProductOp.GetGroupProduct(discounceID, itemValue);
                        if (variant == null) continue;
                        cartTotalSum += (variant.SpecialPrice.Value) * tempCount;
                    }
                    else
                    {
                        string tempProdID = shopCart.Rows[i]["ITEM_VALUE"].ToString();
                        ProductInfo tempInfo = Product.GetProductFromCache(tempProdID, true);
                        if (tempInfo == null) continue;
                        // Element 1 of the returned list is used as the unit price and element 0
                        // as the promotion ID.
                        ArrayList promList = Promotion.GetPromotionPrice(tempInfo);
                        decimal itemPrice = (decimal)promList[1];
                        int itemPromID = (int)promList[0];
                        cartTotalSum += itemPrice * tempCount;
                    }
                }
                //添加某产品前，若此时购物车产品金额小于限额，不能添加成功
                if (cartTotalSum < LimitedSum)
                {
                    al.Add(false);//换购条件不满足，添加产品失败
                    al.Add("您的购物车总金额不满足换购商品最低额度！");
                    return al;
                }
            }
            #endregion

            #region 检查限量换购活动，检查是否已经参加过此活动了以及是否已经参加过此活动类型的活动了
            // Both tables are keyed by PROM_ID. When a promotion has several mini cart rows, the
            // first row's type and title are kept.
            Hashtable htProm = new Hashtable();
            Hashtable typeHt = new Hashtable();
            for (int i = 0; i < miniShopCart.Rows.Count; i++)
            {
                string tempPromId = (string)miniShopCart.Rows[i]["PROM_ID"];
                string promTitle = miniShopCart.Rows[i]["PROM_TITLE"].ToString();
                int promType = (int)miniShopCart.Rows[i]["PROM_TYPE"];
                if (!typeHt.Contains(tempPromId)) typeHt.Add(tempPromId, promType);
                if (!htProm.Contains(tempPromId)) htProm.Add(tempPromId, promTitle);
            }
            // Only a promotion whose own type is not HG is refused when the mini cart already
            // holds a promotion of that type. HG promotions skip this check and rely on the ID
            // check below.
            if (!(PromoType == PromotionType.HG))
            {
                if (typeHt.ContainsValue((int)this.PromoType))
                {
                    al.Add(false);
                    al.Add("已经参加过满增活动！");
                    return al;
                }
            }
            if (htProm.Contains(promID))
            {
                al.Add(false);
                al.Add("对不起，你已参加过此活动了！");
                return al;
            }
            #endregion
            al.Add(true);
            // ContainProduct above guarantees the key is present, so the indexer yields the
            // promotion price.
            al.Add(this.productList[prodID]);
            return al;
        }

        /// <summary>
        /// 计算购物车总额，不包含运费
        /// </summary>
        /// <param name="shopCart"></param>
        /// <returns></returns>
        public static decimal GetDiscountSum(DataTable shopCart)
        {
            // For example, two units at 50 and one at 20 give 120, and an order discount of 10
            // leaves 110.
            decimal sum = 0;
            for (int i = 0; i < shopCart.Rows.Count; i++)
            {
                int tempCount = (int)shopCart.Rows[i]["COUNT"];
                if ((ShoppingCartType)shopCart.Rows[i]["CART_ITEM_TYPE"] == ShoppingCartType.ProductGroup)
                {
                    string itemValue = (string)shopCart.Rows[i]["ITEM_VALUE"];
                    string discounceID = shopCart.Rows[i]["DISCOUNT_ID"].ToString();
                    ProductVariant variant = GroupProductOp.GetGroupProduct(discounceID, itemValue);
                    if (variant == null) continue;
                    sum += (variant.SpecialPrice.Value) * tempCount;
                }
                else
                {
                    string tempProdID = shopCart.Rows[i]["ITEM_VALUE"].ToString();
                    ProductInfo tempInfo = Product.GetProductFromCache(tempProdID, true);
                    if (tempInfo == null) continue;
                    ArrayList al = Promotion.GetPromotionPrice(tempInfo);
                    decimal itemPrice = (decimal)al[1];
                    int promID = (int)al[0];
                    sum += itemPrice * tempCount;
                }
            }
            // When GetOrderDiscout returns a list, its element 1 is subtracted as the order
            // discount.
            ArrayList orderDiscount = Promotion.GetOrderDiscout(shopCart);
            if (orderDiscount != null)
            {
                sum -= (decimal)orderDiscount[1];
            }
            return sum;
        }

        public override bool CheckProduct(DataTable shopCart, string prodID, int count)
        {
            //判断活动是否有效
            if (!IsValid) return false;
            //检查所参加产品是否属于此活动

            if (!ContainProduct(prodID))
            {
                return false;
            }
            //购物车内产品总金额必须满足此活动最低金额
            if (LimitedSum == 0)
            {
                // A zero threshold accepts any cart. Otherwise the total after order discounts
                // must reach LimitedSum, so a threshold of 100 accepts a total of exactly 100.
                return true;
            }
            #region
            //此时购物车内所有产品总额
            if (GetDiscountSum(shopCart) < LimitedSum)
            {
                //添加某产品前，若此时购物车产品金额小于限额，不能添加成功
                return false;
            }
            #endregion
            //若购物车金额大于限额，活动继续
            return true;
        }

        public override bool CheckPromotion(DataTable shopCart, DataTable miniShopCart, string promID)
        {
            //当前购物车内优惠活动列表
            HashSet<string> originalList = new HashSet<string>();
            originalList.Clear();
            #region
            //原始购物车金额
            decimal cartTotalAmount = 0;
            // The result depends only on the mini cart: false when promID is already among its
            // PROM_ID values, and true otherwise, including when miniShopCart is null.
            bool result = true;
            if (shopCart != null)
            {
                for (int k = 0; k < shopCart.Rows.Count; k++)
                {
                    string prodID = shopCart.Rows[k]["ITEM_VALUE"].ToString();
                    int count = (int)shopCart.Rows[k]["COUNT"];
                    ProductInfo tempProd = Product.GetProductFromCache(prodID, true);
                    //未打折计入原始金额
                    if (tempProd == null) continue;
                    ArrayList al = Promotion.GetPromotionPrice(tempProd);
                    decimal itemPrice = (decimal)al[1];
                    int itemPromID = (int)al[0];
                    cartTotalAmount += itemPrice * count;
                }
            }
            if (miniShopCart != null)
            {
                for (int i = 0; i < miniShopCart.Rows.Count; i++)
                {
                    string tempProdID = (string)miniShopCart.Rows[i]["PRODUCT_ID"];
                    string tempPromId = (string)miniShopCart.Rows[i]["PROM_ID"];
                    string promTitle = miniShopCart.Rows[i]["PROM_TITLE"].ToString();
                    int promType = (int)miniShopCart.Rows[i]["PROM_TYPE"];
                    if (!originalList.Contains(tempPromId))
                        originalList.Add(tempPromId);
                }
            }
            //如果购物车中的活动集合包含这个活动，
            if (originalList.Contains(promID)) result = false;

            #endregion
            return result;
        }

        public override bool CheckPromotion(DataTable shopCart, DataTable miniCart)
        {
            // Reports the promotion as not holding for any cart.
            return false;
        }
    }
}
