/*
 * Limits how many gift or exchange items a customer may add to the mini cart, based on what is in
 * the main cart. Main-cart rows count only if they match the brand and the optional
 * comma-separated product list. The allowance is the qualifying spend divided by SpendAmount, or
 * the item count divided by BuyCount, rounded down and capped by MaxCount. CheckProduct and
 * CheckPromotion compare that allowance with the mini-cart quantity already held under this
 * promotion's PromID.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using RALDATIA.Model;
using RALDATIA.Business;
using RALDATIA.Common;
using RALDATIA.User;

namespace RALDATIA.Model
{
    public class GiftPromotion : ProdPromotion
    {
        /// <summary>
        /// Built once, on first read, from RestrictedProductIds; a later change to
        /// RestrictedProductIds is not seen unless this field is reset.
        /// </summary>
        private HashSet<string> _restrictedProductList = null;

        public int BrandID { get; set; }

        public string RestrictedProductIds { get; set; }

        public int MaxCount { get; set; }

        /// <summary>  
        /// 限制的商品列表  
        /// </summary>  
        private HashSet<string> RestrictedProductList
        {
            get { return _restrictedProductList ?? (_restrictedProductList = GetRestrictedProductList()); }
            set { _restrictedProductList = value; }
        }

        public decimal? SpendAmount { get; set; }

        public int? BuyCount { get; set; } 

        /// <summary>  
        /// 构造函数  
        /// </summary>  
        public GiftPromotion()
        {
            // MaxCount starts at int.MaxValue, so there is no cap until one is set.
            this.MaxCount = int.MaxValue;
        }

        /// <summary>
        /// Compares count against the allowance only, not against gifts already in the mini cart.
        /// </summary>
        public override bool CheckProduct(DataTable shopCart, string prodID, int count)
        {
            if (!IsValid) return false;

            if (!this.ContainProduct(prodID)) return false;

            int maxCount = GetMaxGiftCount(shopCart);

            if (count > maxCount) return false;

            return true;  
        }

        /// <summary>
        /// SpendAmount takes precedence over BuyCount; with neither set, the allowance is 0.
        /// </summary>
        public int GetMaxGiftCount(DataTable shopCart)  
        {  
            int maxCount = 0;
            List<CartItem2> productList = GetProductListFromCart(shopCart);
            if (this.SpendAmount != null)  
            {  
                maxCount = GetMaxGiftCountBySpendAmount(productList);
            }  
            else if (BuyCount != null)  
            {  
                maxCount = GetMaxGiftCountByCount(productList);
            }

            if (maxCount > this.MaxCount) maxCount = this.MaxCount;

            return maxCount;
        }

        private int GetMaxGiftCountBySpendAmount(List<CartItem2> productList)
        {
            decimal amount = 0;

            for (int i = 0; i < productList.Count; i++)
            {
                ProductInfo p = productList[i].Product;
                int c = productList[i].Count;

                ArrayList promList = Promotion.GetPromotionPrice(p);
                decimal prodPrice = (decimal)promList[1];
                int prodType = (int)promList[0];

                amount += prodPrice * (decimal)c;
            }

            if (amount < SpendAmount) return 0;

            // A qualifying spend of 250 with SpendAmount 100 allows 2 gifts; a spend below
            // SpendAmount allows none.
            return (int)Math.Floor(amount / (decimal)SpendAmount);
        }

        private int GetMaxGiftCountByCount(List<CartItem2> productList)
        {
            decimal productCount = 0;

            for (int i = 0; i < productList.Count; i++)
            {
                productCount += productList[i].Count;
            }

            if (productCount < this.BuyCount) return 0;

            // Seven qualifying items with BuyCount 3 allow 2 gifts.
            return (int)Math.Floor(productCount / (decimal)BuyCount);
        }

        private HashSet<string> GetRestrictedProductList()
        {
            HashSet<string> restrictedProductList = new HashSet<string>();

            if (this.RestrictedProductIds == null) return restrictedProductList;

            // Splits on commas without trimming, so "a, b" stores " b" with its leading space.
            string[] ids = this.RestrictedProductIds.Split(',');

            foreach (string id in ids)
            {
                restrictedProductList.Add(id);
            }

            return restrictedProductList;
        }

        private List<CartItem2> GetProductListFromCart(DataTable shopCart)
        {
            List<CartItem2> productList = new List<CartItem2>();

            for (int i = 0; i < shopCart.Rows.Count; i++)
            {
                string prodID = shopCart.Rows[i]["ITEM_VALUE"].ToString();
                int count = (int)shopCart.Rows[i]["COUNT"];

                ProductInfo product = Product.GetProductFromCache(prodID, true);
                if (product == null) continue;

                // A BrandID of 0 or less turns the brand filter off.
                if (this.BrandID > 0 && product.BrandID != this.BrandID) continue;

                if (this.RestrictedProductIds != null && !this.RestrictedProductList.Contains(product.ProductID)) continue;

                productList.Add(new CartItem2 { Product = product, Count = count });
            }

            return productList;
        }

        /// <summary>  
        /// 检查是否可以换购  
        /// </summary>  
        /// <param name="promID"></param>  
        /// <param name="prodID"></param>  
        /// <param name="shopCart"></param>  
        /// <param name="miniShopCart"></param>  
        /// <returns></returns>  
        public override ArrayList CheckProduct(string promID, string prodID, DataTable shopCart, DataTable miniShopCart)
        {
            // The result list starts with a bool, followed by a message when the bool is false.
            ArrayList al = new ArrayList();
            // 是否在活动时间之内  
            DateTime currentTime = System.DateTime.Parse(System.DateTime.Now.ToShortDateString());
            if (currentTime < System.DateTime.Parse(this.StartTime.ToShortDateString()))
            {
                al.Add(false);
                al.Add("对不起，活动还未开始，请您关注，活动开始时间！");
            }
            if (currentTime > System.DateTime.Parse(this.EndTime.ToShortDateString()))
            {
                al.Add(false);
                al.Add("对不起，活动日期已截止！请您期待近期新的活动！");
            }

            if (!this.ContainProduct(prodID))
            {
                al.Add(false);
                al.Add("商品不符合赠品规则，不能换购！联系客服！");
                return al;
            }

            decimal maxCount = (decimal)GetMaxGiftCount(shopCart);
            if (maxCount <= 0)
            {
                al.Add(false);
                al.Add("商品不符合赠品规则，不能换购！联系客服！");
                return al;
            }

            int giftCount = 0;
            // 累计购物车中换购该商品总数量  
            for (int i = 0; i < miniShopCart.Rows.Count; i++)
            {
                string miniPromID = (string)miniShopCart.Rows[i]["PROM_ID"];
                string miniPromTitle = miniShopCart.Rows[i]["PROM_TITLE"].ToString();
                int miniPromType = (int)miniShopCart.Rows[i]["PROM_TYPE"];

                if (miniPromID == this.PromID.ToString())
                {
                    giftCount += (int)miniShopCart.Rows[i]["COUNT"];
                }
            }

            // Refuses once the mini cart holds the allowance: with an allowance of 2 and 2 already
            // held, a third is refused.
            if ((decimal)giftCount >= maxCount)
            {
                al.Add(false);
                al.Add("对不起，该商品最多可换购" + maxCount + "件！");
                return al;
            }

            al.Add(true);
            return al;
        }

        /// <summary>
        /// True while the mini-cart quantity under this PromID is below the allowance, so an
        /// allowance of 0 always gives false.
        /// </summary>
        public override bool CheckPromotion(DataTable shopCart, DataTable miniShopCart)
        {
            int maxCount = GetMaxGiftCount(shopCart);

            int giftCount = 0;
            // 累计购物车中换购该商品总数量  
            for (int i = 0; i < miniShopCart.Rows.Count; i++)
            {
                string promID = (string)miniShopCart.Rows[i]["PROM_ID"];
                string promTitle = miniShopCart.Rows[i]["PROM_TITLE"].ToString();
                int promType = (int)miniShopCart.Rows[i]["PROM_TYPE"];

                if (promID == this.PromID.ToString())
                {
                    int count = (int)miniShopCart.Rows[i]["COUNT"];
                    giftCount += count;
                }
            }

            if (giftCount < maxCount) return true;

            return false;
        }

        public override bool CheckPromotion(DataTable shopCart, DataTable miniCart, string promID)
        {
            // This overload always returns false.
            return false;
        }
    }

    /// <summary>
    /// Pairs a cached product with its main-cart quantity, for the allowance calculations.
    /// </summary>
    public class CartItem2
    {
        public ProductInfo Product { get; set; }
        public int Count { get; set; }
        public CartItem2()
        { 
        }
    }
}
