/*
 * Works out what a customer owes for an order. GetShopCartPayInfo totals the main cart and the
 * mini (promotion) cart into an OrderPayInfo holding amount, weight and discount. Coupon, freight
 * and gift-card steps then adjust that object in turn, each taking the object the previous step
 * returned. GetOrderPay runs them in this order: cart totals, the coupon checked against those
 * totals, freight for the province held in the order cache, and the gift card only while something
 * is still payable. Coupon and gift-card IDs and passwords are read from OrderCache and are
 * written back only when a check passes and the caller asks. Group-buy carts take a separate path:
 * price times count, then freight.
 */
using System;
using System.Data;
using System.Collections;

using RALDATIA;
using RALDATIA.Cofig;
using RALDATIA.Common;
using RALDATIA.Model;
using RALDATIA.User;

namespace RALDATIA.Business
{
    /// <summary>  
    /// OrderHelper 的摘要说明  
    /// </summary>  
    public class OrderHelper
    {
        public OrderHelper()
        { 
        }

        /// <summary>
        /// Loads the session's group-buy cart and prices it for the session's user.
        /// </summary>
        public static OrderPayInfo GetTuanPayInfo(Session session)  
        {  
            DataTable shopCart = TuanCart.GetUserTuanCart(session);

            return GetTuanPayInfo(shopCart, session.UserID);
        }

        /// <summary>
        /// Freight comes after the cart total because the freight rules read OrderAmount;
        /// DiscountAmount and CouponAmount are never set on this path.
        /// </summary>
        public static OrderPayInfo GetTuanPayInfo(DataTable shopCart, int userID)
        {
            OrderPayInfo payInfo = GetTuanShopCartPayInfo(shopCart);
            payInfo = SetOrderPayInfoWithFreight(payInfo, userID);

            return payInfo;
        }

        /// <summary>
        /// Totals PRICE times COUNT over every row, so rows of 30 × 2 and 15 × 1 give 75.
        /// OrderWeight is not set here.
        /// </summary>
        private static OrderPayInfo GetTuanShopCartPayInfo(DataTable shopCart)
        {
            OrderPayInfo payInfo = new OrderPayInfo();

            decimal tuanAmount = new decimal(0);

            for (int i = 0; i < shopCart.Rows.Count; i++)
            {
                // The direct casts require TUAN_ID and PRODUCT_ID as string, COUNT as int and
                // PRICE and VPRICE as decimal; a DBNull or any other type throws
                // InvalidCastException.
                string tuanID = (string)shopCart.Rows[i]["TUAN_ID"];
                int count = (int)shopCart.Rows[i]["COUNT"];
                string prodID = (string)shopCart.Rows[i]["PRODUCT_ID"];
                decimal price = (decimal)shopCart.Rows[i]["PRICE"];
                decimal vipPrice = (decimal)shopCart.Rows[i]["VPRICE"];

                ProductInfo product = Product.GetProductFromCache(prodID, true);

                tuanAmount += price * (decimal)count;
            }
            payInfo.OrderAmount = tuanAmount;

            return payInfo;
        }

        //检查优惠券是否有效，并返回金额
        public static OrderPayInfo GetOrderPay(Session session)
        {
            DataTable shopCart = ShopCartV2.GetShopCart(session);
            DataTable miniShopCart = MiniShopCart.GetMiniShopCart(session);

            // Cart totals must come first, because GetCoupon checks SumLimited against OrderAmount
            // and caps the coupon value by OrderAmount minus DiscountAmount.
            OrderPayInfo payInfo = GetShopCartPayInfo(shopCart, miniShopCart);

            //获取礼品券,优惠券信息
            string[] cardCoupon = OrderCache.GetGiftCardAndCoupon(session.UserID);
            // The cached array is read as coupon ID, coupon password, gift card ID and gift card
            // password in slots 0 to 3, so it needs at least four entries.
            string couponID = cardCoupon[0];
            string couponPassword = cardCoupon[1];
            string giftCardID = cardCoupon[2];
            string giftCardPassword = cardCoupon[3];
            CouponInfo coupon = GetCoupon(payInfo, shopCart, miniShopCart, couponID, couponPassword);

            payInfo = GetCouponPayInfo(payInfo, coupon);
            // Freight is set after the coupon because both freight thresholds subtract
            // CouponAmount from the order amount.
            payInfo = SetOrderPayInfoWithFreight(payInfo, session.UserID);
            //如果订单金额已经为零，则返回：
            if (payInfo.OrderPayAmount <= 0)
            {
                // Returns before any gift-card balance is applied when the coupon already covers
                // the order.
                return payInfo;
            }

            //设置赠品券、优惠券信息
            payInfo = GetGiftCardPayInfo(payInfo, session.UserID, giftCardID, giftCardPassword);
            return payInfo;
        }

        /// <summary>  
        /// 通过抵用延提设置礼品券及礼品券  
        /// </summary>  
        /// <param name="payInfo"></param>  
        /// <returns></returns>  
        public static OrderPayInfo GetGiftCardInfo(OrderPayInfo payInfo, GiftCard card)
        {
            // Applies the smaller of the payable amount and the card balance: payable 120 with
            // balance 50 applies 50, and payable 30 with balance 50 applies 30. Unlike the
            // overload that takes a userID, this one does not check validity or ownership.
            decimal banlance = card.Banlance;
            decimal amount = 0;
            if (payInfo.OrderPayAmount < banlance)
            {
                amount = payInfo.OrderPayAmount;
            }
            else
            {
                amount = banlance;
            }
            payInfo.GiftCartAmount = amount;
            payInfo.GiftPassword = card.Password;
            // A card ID of exactly 10 characters is stored with its BatchID prefixed; IDs of any
            // other length are stored as they are.
            if (card.CardID.Length == 10)
            {
                payInfo.GiftCardID = card.BatchID + card.CardID;
            }
            else
            {
                payInfo.GiftCardID = card.CardID;
            }
            return payInfo;
        }

        /// <summary>
        /// Checks a coupon against the session's current cart totals. It returns null when no
        /// coupon matches, and caches the ID and password only when the coupon is valid and isCatch
        /// is true.
        /// </summary>
        public static CouponInfo CheckCoupon(Session session, string couponID, string password, bool isCatch)
        {
            DataTable shopCart = ShopCartV2.GetShopCart(session);
            DataTable miniShopCart = MiniShopCart.GetMiniShopCart(session);

            OrderPayInfo payInfo = GetShopCartPayInfo(shopCart, miniShopCart);

            CouponInfo coupon = GetCoupon(payInfo, shopCart, miniShopCart, couponID, password);
            if (coupon != null && coupon.IsValid && isCatch)
            {
                OrderCache.SetCoupon(session.UserID, couponID, password);
            }
            return coupon;
        }
        /// <summary>  
        /// 检查有效性并返回一个抵用券对象  
        /// </summary>  
        /// <param name="couponID"></param>  
        /// <param name="couponPwd"></param>  
        /// <returns></returns>  
        public static CouponInfo GetCoupon(OrderPayInfo payInfo, DataTable shopCart, DataTable miniShopCart, string couponID, string couponPwd)
        {
            // The checks run in a fixed order: start date, end date, used, minimum spend, empty
            // cart, grouped items, then product rules. The first failure sets IsValid to false,
            // sets Error and returns the coupon. When every check passes, IsValid is left as
            // Coupon.GetCoupon set it.
            CouponInfo coupon = Coupon.GetCoupon(couponID, couponPwd);
            if (coupon == null) return null;

            if (coupon.StartTime > System.DateTime.Now)
            {
                coupon.Error = "对不起！此优惠券到" + coupon.StartTime.ToString("yyyy-MM-dd") + "方可使用。";
                coupon.IsValid = false;
                return coupon;
            }
            if (coupon.EndTime < System.DateTime.Now)
            {
                coupon.IsValid = false;
                coupon.Error = "对不起！此优惠券已经于" + coupon.EndTime.ToString("yyyy-MM-dd") + "过期。";
                return coupon;
            }
            if (coupon.IsUsed)
            {
                coupon.IsValid = false;
                coupon.Error = "对不起！此优惠券已被使用！";
                return coupon;
            }

            // Compares the gross OrderAmount, before discounts, so with SumLimited at 100 an order
            // of 99 is refused.
            if (payInfo.OrderAmount < coupon.SumLimited)
            {
                coupon.IsValid = false;
                coupon.Error = "此优惠券订单金额满" + coupon.SumLimited + "方可使用！";
                return coupon;
            }

            DataTable dtCart = shopCart;

            if (dtCart == null || dtCart.Rows.Count == 0)
            {
                coupon.IsValid = false;
                coupon.Error = "对不起！你的购物车为空，不能使用优惠券！";
                return coupon;
            }
            // Any ProductGroup row in the main cart blocks coupons.
            if (ShopCartFinder(dtCart, "CART_ITEM_TYPE", ShoppingCartType.ProductGroup))
            {
                coupon.IsValid = false;
                coupon.Error = "对不起！你的订单包含N元N件商品，不能使用优惠券。";
                return coupon;
            }

            // A product-exchange coupon needs its ProductID in the cart; other types are
            // refused when any product has limit bit 4 set.
            if (coupon.Type == (int)CouponType.Product)
            {
                // ShopCartFinder casts each ITEM_ID cell to the type of coupon.ProductID, so the
                // two types must match.
                if (!ShopCartFinder(dtCart, "ITEM_ID", coupon.ProductID))
                {
                    coupon.IsValid = false;
                    coupon.Error = "对不起！此优惠券只可用于兑换商品编号为 " + coupon.ProductID + " 的商品！";
                    return coupon;
                }
            }
            else
            {
                for (int i = 0; i < dtCart.Rows.Count; i++)
                {
                    string prodID = (string)shopCart.Rows[i]["ITEM_VALUE"];
                    ProductInfo prod = Product.GetProductFromCache(prodID, true);
                    if (prod == null) continue;
                    // Bit 4 of a product's LimitType marks it as excluding coupons; products
                    // missing from the cache are skipped.
                    if ((prod.LimitType & 4) == 4)
                    {
                        coupon.IsValid = false;
                        coupon.Error = "对不起！编号为 " + prodID + " 的商品不能使用优惠券！";
                        return coupon;
                    }
                }
            }


            // Caps the coupon at the net amount and writes the cap back into coupon.value: a value
            // of 50 on an order of 80 with 40 discount becomes 40.
            if (coupon.value >= payInfo.OrderAmount - payInfo.DiscountAmount)
            {
                coupon.value = payInfo.OrderAmount - payInfo.DiscountAmount;
            }
            return coupon;
        }

        /// <summary>  
        /// 返回购物车的类型  
        /// 1.为同类普通商品，2.批发商品，3.限时抢购商品，
        /// 4.为同类普通商品 + 批发商品，5为：普通 + 限时
        /// 6.为：限时 + 批发  7.为：普通 + 批发 + 限时
        /// </summary>  
        /// <param name="shopCart"></param>  
        /// <returns></returns>  
        public static int GetShopCartLimitd(DataTable shopCart)
        {
            // ORs together the LimitType bit flags of every cached product, so flags 1 and 2 give
            // 3. An empty cart, or one with no cached products, gives 0.
            int cartType = 0;
            for (int i = 0; i < shopCart.Rows.Count; i++)
            {
                string prodID = (string)shopCart.Rows[i]["ITEM_VALUE"];
                ProductInfo prod = Product.GetProductFromCache(prodID, true);
                if (prod == null) continue;
                cartType = prod.LimitType | cartType;
            }
            return cartType;
        }

        /// <summary>
        /// Recomputes the cart totals and applies the cached coupon, returning false if nothing is
        /// left to pay. The card must then exist, be valid and belong to the session user. It is
        /// cached only when isSaveCatch is true.
        /// </summary>
        public static bool CheckGiftCard(Session session, string giftCardID, string password, bool isSaveCatch)
        {
            DataTable shopCart = ShopCartV2.GetShopCart(session);
            DataTable miniShopCart = MiniShopCart.GetMiniShopCart(session);

            OrderPayInfo payInfo = GetShopCartPayInfo(shopCart, miniShopCart);

            payInfo = GetCouponPayInfo(payInfo, session.UserID, shopCart, miniShopCart);
            if (payInfo.OrderPayAmount <= 0)
            {
                return false;
            }

            GiftCard card = GiftCardOp.GetGriftCard(giftCardID, password);
            if (card != null && card.IsValid && card.UserID == session.UserID)
            {
                if (isSaveCatch)
                {
                    OrderCache.SetGiftCard(session.UserID, giftCardID, password);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Scans the rows in order and stops at the first match. Each cell is cast to T, so the
        /// column type must be T or the cast throws; value must not be null, because Equals is
        /// called on it. A null table gives false.
        /// </summary>
        public static bool ShopCartFinder<T>(DataTable shopCart, string name, T value)
        {
            if (shopCart == null) return false;

            for (int i = 0; i < shopCart.Rows.Count; i++)
            {
                T currentValue = (T)shopCart.Rows[i][name];
                // 如果找到指定的项  
                if (value.Equals(currentValue))
                    return true;
            }
            return false;
        }

        /// <summary>  
        /// 得到购物车的金额  
        /// </summary>  
        /// <param name="shopCart"></param>  
        /// <returns></returns>  
        private static decimal GetShopCartAmount(DataTable shopCart)
        {
            // A null table totals 0.
            if (shopCart == null) return 0;

            decimal shopCartAmount = 0;
            for (int i = 0; i < shopCart.Rows.Count; i++)
            {
                string prodID = shopCart.Rows[i]["ITEM_VALUE"].ToString();
                int prodCount = (int)shopCart.Rows[i]["COUNT"];

                // A ProductGroup row is priced at its group variant's Price; any other row is
                // priced at the promotion price, the second entry of GetPromotionPrice. Rows whose
                // product or variant can't be found add nothing.
                if ((ShoppingCartType)shopCart.Rows[i]["CART_ITEM_TYPE"] == ShoppingCartType.ProductGroup)
                {
                    string groupID = shopCart.Rows[i]["DISCOUNT_ID"].ToString();

                    ProductVariant p = GroupProductOp.GetGroupProduct(groupID, prodID);
                    if (p == null) continue;

                    shopCartAmount += p.Price * (decimal)prodCount;
                    continue;
                }


                ProductInfo prod = Product.GetProductFromCache(prodID, true);
                if (prod == null)
                {
                    continue;
                }
                ArrayList alist = Promotion.GetPromotionPrice(prod);
                int prodType = (int)alist[0];
                decimal prodPrice = (decimal)alist[1];
                shopCartAmount += (decimal)prodCount * prodPrice;
            }
            return shopCartAmount;
        }

        /// <summary>
        /// Sums each row's promotion price times COUNT. A row adds nothing if its product is
        /// missing from the cache or its promotion is missing or invalid.
        /// </summary>
        private static decimal GetMiniShopCartAmount(DataTable shopCart)
        {
            if (shopCart == null) return 0;

            decimal shopCartAmount = 0;
            for (int i = 0; i < shopCart.Rows.Count; i++)
            {
                string prodID = shopCart.Rows[i]["PRODUCT_ID"].ToString();
                ProductInfo prod = Product.GetProductFromCache(prodID, true);
                if (prod == null) continue;

                string promID = shopCart.Rows[i]["PROM_ID"].ToString();
                int prodCount = (int)shopCart.Rows[i]["COUNT"];

                ProdPromotion prom = Promotion.GetProdPromotion(promID);

                if (prom == null || !prom.IsValid) continue;
                decimal promPrice = prom.GetPromPrice(prodID);
                shopCartAmount += promPrice * (decimal)prodCount;
            }
            return shopCartAmount;
        }

        /// <summary>
        /// Looks up the card by ID and password, then applies it under the owner and validity rules
        /// of the overload below.
        /// </summary>
        public static OrderPayInfo GetGiftCardPayInfo(OrderPayInfo payInfo, int userID, string giftCardID, string giftCardPwd)
        {
            GiftCard card = GiftCardOp.GetGriftCard(giftCardID, giftCardPwd);
            return GetGiftCardInfo(payInfo, userID, card);
        }

        /// <summary>
        /// Leaves payInfo unchanged for a missing, invalid or other user's card, or when nothing is
        /// payable. Otherwise it applies the smaller of the payable amount and the balance.
        /// </summary>
        public static OrderPayInfo GetGiftCardInfo(OrderPayInfo payInfo, int userID, GiftCard card)
        {
            if (card == null || !card.IsValid || card.UserID != userID)
            {
                return payInfo;
            }
            if (payInfo.OrderPayAmount == 0)
            {
                return payInfo;
            }
            decimal banlance = card.Banlance;
            decimal amount = 0;
            if (payInfo.OrderPayAmount < banlance)
            {
                amount = payInfo.OrderPayAmount;
            }
            else
            {
                amount = banlance;
            }
            payInfo.GiftCartAmount = amount;
            payInfo.GiftPassword = card.Password;
            if (card.CardID.Length == 10)
            {
                payInfo.GiftCardID = card.BatchID + card.CardID;
            }
            else
            {
                payInfo.GiftCardID = card.CardID;
            }
            return payInfo;
        }

        /// <summary>
        /// Uses the coupon ID and password cached for the user, in slots 0 and 1.
        /// </summary>
        public static OrderPayInfo GetCouponPayInfo(OrderPayInfo payInfo, int userID, DataTable shopCart, DataTable miniShopCart)
        {
            string[] cardCoupon = OrderCache.GetGiftCardAndCoupon(userID);
            string couponID = cardCoupon[0];
            string couponPassword = cardCoupon[1];
            CouponInfo coupon = GetCoupon(payInfo, shopCart, miniShopCart, couponID, couponPassword);

            return GetCouponPayInfo(payInfo, coupon);
        }

        public static OrderPayInfo GetCouponPayInfo(OrderPayInfo payInfo, DataTable shopCart, DataTable miniShopCart,
            string couponID, string couponPwd)
        {
            CouponInfo coupon = GetCoupon(payInfo, shopCart, miniShopCart, couponID, couponPwd);

            return GetCouponPayInfo(payInfo, coupon);
        }

        /// <summary>
        /// Copies the coupon onto payInfo only when it is valid. Unless the coupon's batch matches
        /// the one compared here, DiscountAmount is zeroed, so the coupon replaces the promotion
        /// discount rather than adding to it.
        /// </summary>
        public static OrderPayInfo GetCouponPayInfo(OrderPayInfo payInfo, CouponInfo coupon)
        {
            if (coupon != null && coupon.IsValid)
            {
                payInfo.CouponID = coupon.CouponID;
                payInfo.CouponPassword = coupon.Password;
                payInfo.CouponAmount = coupon.value;
                if (coupon.BatchID != "511233")
                {
                    payInfo.DiscountAmount = 0;
                }
            }

            return payInfo;
        }

        //2008/12/11修改:改变下面的函数,改变算法,将促销活动和优惠方式结合
        public static OrderPayInfo GetShopCartPayInfo(DataTable shopCart, DataTable miniShopCart)
        {
            // Main-cart rows add amount and weight; mini-cart rows add promotion-priced amount and
            // weight; order-level discounts are added last.
            OrderPayInfo payInfo = new OrderPayInfo();

            for (int i = 0; i < shopCart.Rows.Count; i++)
            {
                string prodID = shopCart.Rows[i]["ITEM_VALUE"].ToString();
                int count = (int)shopCart.Rows[i]["COUNT"];

                // A group row adds its list Price to OrderAmount and any positive gap to
                // SpecialPrice to DiscountAmount. Price 20, SpecialPrice 15 and count 3 add 60 and
                // 15. No weight is added, and SpecialPrice must have a value.
                if ((ShoppingCartType)shopCart.Rows[i]["CART_ITEM_TYPE"] == ShoppingCartType.ProductGroup)
                {
                    string groupID = shopCart.Rows[i]["DISCOUNT_ID"].ToString();

                    ProductVariant v = GroupProductOp.GetGroupProduct(groupID, prodID);
                    if (v == null) continue;

                    payInfo.OrderAmount = payInfo.OrderAmount + v.Price * (decimal)count;
                    decimal discount = v.Price * (decimal)count - v.SpecialPrice.Value * (decimal)count;
                    if (discount > 0)
                    {
                        payInfo.DiscountAmount = payInfo.DiscountAmount + discount;
                    }

                    continue;
                }


                ProductInfo prod = Product.GetProductFromCache(prodID, true);
                if (prod == null)
                {
                    continue;
                }
                // A row below the product's minimum sale unit is skipped entirely: with
                // MiniSaleUnit 6, a count of 4 adds neither amount nor weight.
                if (prod.MiniSaleUnit > count) continue;
                // The first entry of the returned list is the price type, the second the unit
                // price.
                ArrayList alist = Promotion.GetPromotionPrice(prod);
                int prodType = (int)alist[0];
                decimal prodPrice = (decimal)alist[1];

                payInfo.OrderAmount = payInfo.OrderAmount + prodPrice * (decimal)count;
                payInfo.OrderWeight = payInfo.OrderWeight + prod.Weight * (decimal)count;
            }

            //mini 
            for (int i = 0; i < miniShopCart.Rows.Count; i++)
            {
                // A mini-cart row is skipped if its product is missing from the cache or its
                // promotion is missing or invalid.
                string prodID = miniShopCart.Rows[i]["PRODUCT_ID"].ToString();

                ProductInfo prod = Product.GetProductFromCache(prodID, true);
                if (prod == null)
                {
                    continue;
                }

                string miniPromID = miniShopCart.Rows[i]["PROM_ID"].ToString();
                int miniCount = (int)miniShopCart.Rows[i]["COUNT"];

                ProdPromotion miniProm = Promotion.GetProdPromotion(miniPromID);
                if (miniProm == null || !miniProm.IsValid) continue;
                decimal miniPrice = miniProm.GetPromPrice(prodID);

                payInfo.OrderAmount = payInfo.OrderAmount + miniPrice * (decimal)miniCount;

                payInfo.OrderWeight = payInfo.OrderWeight + prod.Weight * (decimal)miniCount;
            }

            // The order discount is computed from the main cart only; entry 1 of the list is added
            // when it is positive.
            ArrayList discountAmountList = Promotion.GetOrderDiscout(shopCart);
            if (discountAmountList != null)
            {
                decimal discountDiscountAmount = (decimal)discountAmountList[1];
                if (discountDiscountAmount > 0)
                {
                    payInfo.DiscountAmount = payInfo.DiscountAmount + discountDiscountAmount;
                }
            }

            return payInfo;
        }

        public static OrderPayInfo SetOrderPayInfoWithFreight(OrderPayInfo payInfo, int userID)
        {
            // Reads the province from the order cache as an int, so 0 or a non-numeric value gives
            // no freight below.
            int provinceID = OrderCache.GetOrderCatchItem<int>(userID, "PROVINCE_ID");

            return SetOrderPayInfoWithFreight(payInfo, provinceID.ToString());
        }

        /// <summary>
        /// A non-numeric province or "0" gives freight 0. Province "642" pays 8 when amount minus
        /// discount minus coupon is under 50, else 0. Any other province ships free under 5 weight
        /// with a net above 198; otherwise its rate table decides.
        /// </summary>
        public static OrderPayInfo SetOrderPayInfoWithFreight(OrderPayInfo payInfo, string provinceID)
        {
            //物流信息

            if (!Verify.IsNumber(provinceID) || provinceID == "0")
            {
                payInfo.Freight = 0;
            }
            else if (provinceID == "642")
            {
                if(payInfo.OrderAmount - payInfo.DiscountAmount - payInfo.CouponAmount<50)
                {
                    payInfo.Freight = 8;
                }
                else
                {
                    payInfo.Freight = 0;
                }
            }
            else
            {
                // Both conditions must hold: weight 4 with net 200 ships free, but a net of
                // exactly 198 is still charged, because the comparison is strict.
                if (payInfo.OrderWeight < 5 && (payInfo.OrderAmount - payInfo.DiscountAmount - payInfo.CouponAmount) >198)    // 满198包邮
                {
                    payInfo.Freight = 0;
                }
                else
                {
                    // The cost is the rate table's amount rounded up to a whole number, so 10.2
                    // becomes 11; a province with no rate table pays 12.
                    FreightRate rates = FreightOp.GetFreightRate(int.Parse(provinceID), 1);
                    if (rates == null) payInfo.Freight = 12;
                    else payInfo.Freight = (int)Math.Ceiling(rates.CalculateAmount(payInfo.OrderWeight));
                }
            }

            return payInfo;
        }
    }
}
