/*
 * Builds, prices and reads shop orders on top of OrderDao, working on shopping-cart DataTables
 * whose COUNT, CART_ITEM_TYPE, ITEM_VALUE and DISCOUNT_ID columns are unboxed by direct casts.
 * CreateOrder first validates the cart. It then rebuilds every cart row into a detail table priced
 * from the product cache and promotions, and works out the totals through OrderHelper. It saves
 * the order with OrderDao.AddOrder and only then binds the coupon and uses the gift card. The
 * GetOrderPayInfo overloads compute preview totals as positional ArrayLists. CancelOrder reverses
 * coupon and gift-card use after an owner check.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using RALDATIA.Dao;
using RALDATIA.Model;
using RALDATIA.Common;
using System.Data;

namespace RALDATIA.Business
{
    /// <summary>
    /// Holds no state: every member shown is static, and the public constructor does nothing.
    /// </summary>
    public class Order
    {
        /// <summary>
        /// 订单类型(ORDER_TYPE)：10 团购
        /// </summary>
        public enum OrderType { Tuan = 10 }

        public Order()
        {

        }

        /// <summary>
        /// 获取订单Detail
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static List<OrderDetail> GetOrderDetailList(string orderID)
        {
            // Each result row carries both line columns and order-header columns. Every
            // OrderDetail therefore gets its own new OrderInfo filled from its own row, so the
            // header values are repeated per item rather than shared. A null table from the DAO
            // gives null, and a table with no rows gives an empty list.
            DataTable dt = OrderDao.GetOrderDetails(orderID);
            if (dt != null)
            {
                List<OrderDetail> lstDts = new List<OrderDetail>();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    OrderDetail item = new OrderDetail();
                    item.OrderID = dt.Rows[i]["ORDER_ID"].ToString();
                    item.ProductID = dt.Rows[i]["PRODUCT_ID"].ToString();
                    item.ProductName = dt.Rows[i]["PRODUCT_NAME"].ToString();
                    // These are unboxing casts, so they throw InvalidCastException if the column
                    // holds DBNull or a different numeric type. For example, FREIGHT must come
                    // back as int, and PRICE and SUM_MONEY as decimal.
                    item.Price = (decimal)dt.Rows[i]["PRICE"];
                    item.Count = (int)dt.Rows[i]["COUNT"];
                    item.orderInfo = new RALDATIA.Model.OrderInfo();//订单信息
                    item.orderInfo.SumMoney = (decimal)dt.Rows[i]["SUM_MONEY"];//商品总额
                    item.orderInfo.Freight = (int)dt.Rows[i]["FREIGHT"];//运费
                    item.orderInfo.SumPaied = (decimal)dt.Rows[i]["SUM_PAIED"];//实付
                    item.orderInfo.DiscountSum = (decimal)dt.Rows[i]["DISCOUNT_SUM"];//优惠
                    item.orderInfo.UserName = dt.Rows[i]["USER_NAME"].ToString();
                    item.orderInfo.Consignee = dt.Rows[i]["CONSIGNEE"].ToString();//收货人
                    item.orderInfo.Address = dt.Rows[i]["ADDRESS"].ToString();//送货地址
                    item.orderInfo.Telphone = dt.Rows[i]["TELPHONE"].ToString();//座机
                    item.orderInfo.Mobile = dt.Rows[i]["MOBILE"].ToString();//手机
                    item.orderInfo.Note = dt.Rows[i]["Order_note"].ToString();//备注
                    item.orderInfo.Coupon = dt.Rows[i]["COUPON_ID"].ToString();//优惠券
                    item.orderInfo.CouponValue = (decimal)dt.Rows[i]["COUPON_VALUE"];
                    item.orderInfo.GiftCardID = dt.Rows[i]["GIFT_CARD_ID"].ToString();
                    item.orderInfo.DeliverTime = dt.Rows[i]["DELIVER_TIME"].ToString();
                    item.orderInfo.GiftValue = (decimal)dt.Rows[i]["GIFT_CARD_VALUE"];
                    lstDts.Add(item);
                }
                if (lstDts != null) return lstDts;
                return lstDts;
            }

            return null;
        }
        /// <summary>
        /// 只检查是否改订单是否有效，不修改数据
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static bool CheckOrderStatus(string orderID)
        {
            // Pure pass-through: the status check itself lives in the DAO, and nothing here
            // writes.
            return OrderDao.CheckOrderStatus(orderID);
        }

        /// <summary>
        /// 获取订单状态
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static int GetOrderStatus(string orderID)
        {
            return RALDATIA.Dao.OrderDao.GetOrderStatus(orderID);
        }

        /// <summary>
        /// 跟新订单状态
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public static bool UpdateOrderStatus(string orderID, int status)
        {
            // Writes the given status code as is; no transition rule is checked at this layer.
            return OrderDao.UpdateOrderStatus(orderID, status);
        }

        /// <summary>
        /// 修改订单的支付信息
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="typeID"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool UpdateOrderPayType(string orderID, string typeID, string type)
        {
            return OrderDao.UpdateOrderPayType(orderID, typeID, type);
        }

        /// <summary>
        /// 生成订单的基本方法
        /// 根据订单信息生成订单编号
        /// 并插入数据库，更改库存
        /// </summary>
        /// <param name="orderInfo"></param>
        /// <returns></returns>
        public static ArrayList CreateOrder(OrderInfo orderInfo)
        {
            #region 参数验证
            // Rejects an empty cart before any lookup, so nothing is priced or saved. Source is
            // normalised to an empty string so AddOrder never receives null for it.
            if (orderInfo.ProductTable == null || orderInfo.ProductTable.Rows.Count == 0)
            {
                return ReturnMessage("ERROR", "购物车不能为空！");
            }
            if (orderInfo.Source == null) orderInfo.Source = "";
            // HasInvalidCount treats a null table as valid, so a missing mini cart passes. Any row
            // with COUNT of zero or less in either table rejects the whole order.
            if (HasInvalidCount(orderInfo.ProductTable) || HasInvalidCount(orderInfo.MiniCartTable))
            {
                return ReturnMessage("ERROR", "商品数量无效！");
            }
            #endregion

            #region 正式生成订单
            // The pay info is first computed from the raw cart tables, and the coupon is judged
            // against that amount. A null coupon skips the check; a coupon that comes back invalid
            // aborts with its own Error text.
            OrderPayInfo payInfo = OrderHelper.GetShopCartPayInfo(orderInfo.ProductTable, orderInfo.MiniCartTable);
            CouponInfo cp = OrderHelper.GetCoupon(payInfo, orderInfo.ProductTable, orderInfo.MiniCartTable, orderInfo.Coupon, orderInfo.CouponPwd);
            if (cp != null && !cp.IsValid)//优惠券无效
            {
                return ReturnMessage("ERROR", cp.Error);
            }
            // The saved detail rows are rebuilt from the product cache and current promotions
            // rather than copied from the cart. The prices stored are therefore the ones in force
            // at order time.
            DataTable dt = GetOrderDetailTable();
            for (int i = 0; i < orderInfo.ProductTable.Rows.Count; i++)
            {
                int cnt = (int)orderInfo.ProductTable.Rows[i]["COUNT"];
                // A group row's ITEM_VALUE is a comma-separated list of product IDs, and each one
                // becomes its own detail row with the group row's COUNT. For example, "A,B,C" with
                // COUNT 2 yields three rows, each with count 2. If the group lookup returns null,
                // the whole row is skipped without error.
                if ((ShoppingCartType)orderInfo.ProductTable.Rows[i]["CART_ITEM_TYPE"] == ShoppingCartType.ProductGroup)
                {
                    string groupID = (string)orderInfo.ProductTable.Rows[i]["ITEM_VALUE"];
                    string discountID = orderInfo.ProductTable.Rows[i]["DISCOUNT_ID"].ToString();
                    ProductVariant pgp = GroupProductOp.GetGroupProduct(discountID, groupID);
                    if (pgp == null) continue;
                    string[] items = groupID.Split(',');
                    for (int j = 0; j < items.Length; j++)
                    {
                        string pid = items[j];
                        ProductInfo pinfo = Product.GetProductFromCache(pid, true);
                        if (pinfo == null)
                        {
                            // One product missing from the cache aborts the entire order; no
                            // partial order is saved.
                            return ReturnMessage("ERROR", "无法获取商品信息：任选三" + pid);
                        }
                        // GetPromotionPrice returns a two-item list with an int promotion id at
                        // index 0 and a decimal price at index 1. Only the price is written to the
                        // detail row.
                        ArrayList pay = Promotion.GetPromotionPrice(pinfo);
                        int promID = (int)pay[0];
                        decimal promPrice = (decimal)pay[1];
                        DataRow dr = dt.NewRow();
                        dr["ITEM_VALUE"] = pid;
                        dr["PRODUCT_NAME"] = pinfo.ProductName;
                        dr["COUNT"] = cnt;
                        dr["PRICE"] = promPrice;
                        dr["DISCOUNT_ID"] = 0;
                        dt.Rows.Add(dr);
                    }
                }
                else
                {
                    // Ordinary rows are priced the same way: one detail row per cart row at the
                    // current promotion price. VPRICE is left unset, so it stays DBNull.
                    string pid = orderInfo.ProductTable.Rows[i]["ITEM_VALUE"].ToString();
                    ProductInfo productInfo = Product.GetProductFromCache(pid, true);
                    if (productInfo == null)
                    {
                        return ReturnMessage("ERROR", "无法获取商品信息：" + pid);
                    }

                    ArrayList pay = Promotion.GetPromotionPrice(productInfo);
                    int promID = (int)pay[0];
                    decimal promPrice = (decimal)pay[1];
                    cnt = (int)orderInfo.ProductTable.Rows[i]["COUNT"];
                    DataRow dr = dt.NewRow();
                    dr["ITEM_VALUE"] = pid;
                    dr["PRODUCT_NAME"] = productInfo.ProductName;
                    dr["COUNT"] = cnt;
                    dr["PRICE"] = promPrice;
                    dr["DISCOUNT_ID"] = 0;
                    dt.Rows.Add(dr);
                }

            }
            // Mini-cart rows behave differently from the main cart. A product missing from the
            // cache is skipped rather than aborting, and a row whose promotion is missing or
            // invalid is dropped. Kept rows get the "[换购]" name prefix, the promotion price, the
            // cache price in VPRICE and the promotion id in DISCOUNT_ID.
            if (orderInfo.MiniCartTable != null)//有促销商品
            {
                for (int i = 0; i < orderInfo.MiniCartTable.Rows.Count; i++)
                {
                    string pid = orderInfo.MiniCartTable.Rows[i]["PRODUCT_ID"].ToString();
                    ProductInfo productInfo = Product.GetProductFromCache(pid, true);
                    if (productInfo == null)
                    {
                        continue;
                    }

                    string promID = orderInfo.MiniCartTable.Rows[i]["PROM_ID"].ToString();
                    int cnt = (int)orderInfo.MiniCartTable.Rows[i]["COUNT"];
                    ProdPromotion prom = Promotion.GetProdPromotion(promID);
                    if (prom != null && prom.IsValid)
                    {
                        decimal promPrice = prom.GetPromPrice(pid);
                        DataRow dr = dt.NewRow();
                        dr["ITEM_VALUE"] = pid;
                        dr["PRODUCT_NAME"] = "[换购]" + productInfo.ProductName;
                        dr["COUNT"] = cnt;
                        dr["PRICE"] = promPrice;
                        dr["VPRICE"] = productInfo.Price;
                        dr["DISCOUNT_ID"] = promID;
                        dt.Rows.Add(dr);
                    }
                }
            }
            //使用优惠券最终数据
            payInfo = OrderHelper.GetCouponPayInfo(payInfo, cp);
            //使用礼品卡后数据


            payInfo = OrderHelper.GetGiftCardPayInfo(payInfo, orderInfo.UserID, orderInfo.GiftCardID, orderInfo.GiftPwd);


            //设置最终运费数据
            payInfo = OrderHelper.GetGiftCardPayInfo(payInfo, orderInfo.UserID, orderInfo.GiftCardID, orderInfo.GiftPwd);
            // Freight is set last, after the coupon and gift-card adjustments, and it depends on
            // the delivery province.
            payInfo = OrderHelper.SetOrderPayInfoWithFreight(payInfo, orderInfo.Province);
            //组织最终数据
            orderInfo.SumMoney = payInfo.OrderAmount;
            // Payable = goods amount + freight − coupon − discount. For example, 200 + 0 − 20 − 0
            // gives 180.
            orderInfo.SumPay = payInfo.OrderAmount + payInfo.Freight - payInfo.CouponAmount - payInfo.DiscountAmount;
            orderInfo.DiscountSum = payInfo.DiscountAmount;
            orderInfo.CouponValue = payInfo.CouponAmount;
            orderInfo.Coupon = payInfo.CouponID ?? "";
            orderInfo.Freight = payInfo.Freight;
            orderInfo.Note = orderInfo.Note ?? "";

            // A negative payable is clamped to zero, and a notification mail carrying the OrderID
            // is sent; the order is still saved.
            if (orderInfo.SumPay < 0)
            {
                orderInfo.SumPay = 0;
                Email.SendMail("orders@shop.example", "有负订单", orderInfo.OrderID, "商城");
            }

            // ProductTable is swapped for the rebuilt detail table before saving, so AddOrder
            // receives the detail columns (ITEM_VALUE, PRODUCT_NAME, COUNT, PRICE, DISCOUNT_ID,
            // VPRICE) instead of the cart columns. CreateOrder itself never assigns OrderID; the
            // value returned on success is whatever orderInfo holds after AddOrder.
            orderInfo.ProductTable = dt;
            bool isOK = OrderDao.AddOrder(orderInfo);
            if (isOK)
            {
                // The coupon is bound only after the order is saved. A failed bind does not undo
                // or fail the order; it only sends a mail with the coupon and order numbers.
                if (cp != null && cp.IsValid)
                {
                    bool ok = Coupon.BindCouponOrder(cp, orderInfo.OrderID);
                    if (!ok)
                    {
                        Email.SendMail("orders@shop.example", "订单出错！", "优惠券绑定订单错误:优惠券号-" + cp.CouponID + "+订单号-" + orderInfo.OrderID, " ");
                    }
                }
                // The gift card is applied only once the order exists. The result of UseGiftCard
                // is not checked, and the mail is sent for every order that names a gift card.
                if (!string.IsNullOrEmpty(orderInfo.GiftCardID))
                {
                    bool ok = GiftCardOp.UseGiftCard(orderInfo.OrderID, orderInfo.GiftCardID, orderInfo.GiftPwd);
                    Email.SendMail("orders@shop.example", "有礼品卡使用了", "礼品卡号-" + orderInfo.GiftCardID + "+订单号-" + orderInfo.OrderID, " ");
                }
                return ReturnMessage("OK", orderInfo.OrderID);
            }
            else
            {
                return ReturnMessage("ERROR", "订单生成错误！");
            }
            #endregion
        }

        /// <summary>
        /// 从前段购物车信息转换到订单表信息
        /// </summary>
        /// <param name="shopCart"></param>
        /// <returns></returns>
        public static ArrayList GetOrderPayInfo(DataTable shopCart, DataTable miniCart, string couponID, string couponPwd, string giftCardID, string password, string province)
        {
            // Resolves the coupon and the gift card from their IDs and passwords, then delegates
            // to the object overload, which returns seven values.
            CouponInfo cp = Coupon.GetCoupon(couponID, couponPwd);
            GiftCard gc = GiftCardOp.GetGriftCard(giftCardID, password);
            return GetOrderPayInfo(shopCart, miniCart, cp, gc, province);
        }
        /// <summary>
        /// Same as the public overload but without a gift card. It delegates to the four-argument
        /// overload, which returns five values.
        /// </summary>
        private static ArrayList GetOrderPayInfo(DataTable shopCart, DataTable miniCart, string couponID, string couponPwd, string province)
        {
            CouponInfo cp = Coupon.GetCoupon(couponID, couponPwd);
            return GetOrderPayInfo(shopCart, miniCart, cp, province);
        }

        /// <summary>
        /// 从前段购物车信息转换到订单表信息(带优惠券和礼品卡信息)
        /// </summary>
        /// <param name="shopCart"></param>
        /// <returns></returns>
        public static ArrayList GetOrderPayInfo(DataTable shopCart, DataTable miniCart, CouponInfo coupon, GiftCard giftCard, string province)
        {
            // Returns seven positional values for callers to read by index: payment,
            // promotionPrice, couponValue, freight (int), sumPayment, useGiftCardValue and
            // sumPaymentGiftCard.
            ArrayList lst = new ArrayList();
            decimal payment = 0;
            decimal promotionPrice = 0;
            decimal couponValue = 0;
            int freight = 0;
            decimal sumPayment = 0;
            bool isGroupPromotion = false;
            bool containsFreeCard = false;

            decimal sumPaymentGiftCard = 0;
            decimal useGiftCardValue = 0;

            if (shopCart != null)
            {
                for (int i = 0; i < shopCart.Rows.Count; i++)
                {
                    string pid = shopCart.Rows[i]["ITEM_VALUE"].ToString();
                    int cnt = (int)shopCart.Rows[i]["COUNT"];
                    // Group rows add their list price to payment and the gap to SpecialPrice to
                    // promotionPrice. For example, price 100, special 80 and count 2 add 200 and
                    // 40. SpecialPrice.Value throws if it has no value. Here the whole ITEM_VALUE
                    // is passed to the lookup as the group key.
                    if ((ShoppingCartType)shopCart.Rows[i]["CART_ITEM_TYPE"] == ShoppingCartType.ProductGroup)
                    {
                        string discountID = shopCart.Rows[i]["DISCOUNT_ID"].ToString();
                        ProductVariant pgp = GroupProductOp.GetGroupProduct(discountID, pid);
                        if (pgp == null) continue;
                        promotionPrice += (pgp.Price - pgp.SpecialPrice.Value) * cnt;
                        payment += pgp.Price * cnt;
                        isGroupPromotion = true;
                    }
                    else
                    {
                        ProductInfo productInfo = Product.GetProductFromCache(pid, true);
                        if (productInfo == null)
                        {
                            continue;
                        }
                        ArrayList pay = Promotion.GetPromotionPrice(productInfo);
                        int promID = (int)pay[0];
                        decimal promPrice = (decimal)pay[1];
                        // Ordinary rows are added at their promotion price, so their discount is
                        // already inside payment and not in promotionPrice.
                        payment += cnt * promPrice;
                        // A cart holding this product ID gets nothing from a product coupon.
                        if (pid == "1001126")
                        {
                            containsFreeCard = true;
                        }
                    }
                }
            }
            if (miniCart != null)//有促销商品
            {
                for (int i = 0; i < miniCart.Rows.Count; i++)
                {
                    string pid = miniCart.Rows[i]["PRODUCT_ID"].ToString();
                    ProductInfo productInfo = Product.GetProductFromCache(pid, true);
                    if (productInfo == null)
                    {
                        continue;
                    }
                    string promID = miniCart.Rows[i]["PROM_ID"].ToString();
                    int cnt = (int)miniCart.Rows[i]["COUNT"];
                    ProdPromotion prom = Promotion.GetProdPromotion(promID);
                    if (prom == null || !prom.IsValid)
                    {
                        continue;
                    }
                    decimal promPrice = prom.GetPromPrice(pid);
                    payment += promPrice * cnt;
                }
            }
            // The order-level discount sits at index 1 as a decimal and is truncated to int, so
            // 15.9 becomes 15. In this overload it is added even when group rows are present.
            ArrayList orderDiscount = Promotion.GetOrderDiscout(shopCart);
            if (orderDiscount != null)
            {
                int discount = (int)(decimal)orderDiscount[1];
                if (discount > 0)
                {
                    promotionPrice += discount;
                }
            }

            // Any group row in the cart disables the coupon entirely.
            if (coupon != null && coupon.IsValid && !isGroupPromotion)//优惠券生效
            {
                // A product coupon is worth the current promotion price of its own product,
                // counted once, if that product is in the cart. Other coupons give their fixed
                // value once payment reaches SumLimited.
                if (coupon.Type == (int)CouponType.Product)
                {
                    if (!containsFreeCard)
                    {
                        //订单中不包含免费明信片才给内卷
                        for (int i = 0; i < shopCart.Rows.Count; i++)
                        {
                            string pid = shopCart.Rows[i]["ITEM_VALUE"].ToString();
                            if (coupon.ProductID == pid)
                            {
                                ProductInfo productInfo = Product.GetProductFromCache(pid, true);
                                if (productInfo != null)
                                {
                                    ArrayList pay = Promotion.GetPromotionPrice(productInfo);
                                    couponValue = (decimal)pay[1];
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (coupon.SumLimited <= payment)
                {
                    couponValue = coupon.value;
                }
            }
            // A positive coupon replaces all promotion, including the group-row discount. The two
            // never stack.
            if (couponValue > 0)//优惠卷不兼容促销
            {
                promotionPrice = 0;
            }
            // Caps the coupon at what is left. For example, with payment 30 and no promotion, a
            // coupon worth 50 becomes 30.
            if (payment - promotionPrice < couponValue)//优惠卷金额过大
            {
                couponValue = payment - promotionPrice;
            }

            // Freight: 8 for province code "642" when the net is below 50; otherwise 12 when the
            // net is below 198, else 0. For example, payment 150 with coupon 20 gives a net of
            // 130, which is below 198, so freight is 12. The cap runs before this check here, so
            // the threshold sees the capped coupon.
            if (province == "642")//台湾运费
            {
                if (payment - couponValue - promotionPrice < 50)
                {
                    freight = 8;
                }
            }
            else
            {
                if (payment - couponValue - promotionPrice < 198)
                {
                    freight = 12;

                }
            }

            // If the balance does not exceed payment, the whole balance is used. Otherwise the
            // card covers payment + freight, and useGiftCardValue becomes payment − coupon +
            // freight. For example, balance 500, payment 200, coupon 20 and freight 0 give 200 and
            // 180.
            if (giftCard != null && giftCard.IsValid)
            {
                if (giftCard.Banlance <= payment)
                {
                    //礼品卡余额小于订单总额
                    useGiftCardValue = giftCard.Banlance;
                    sumPaymentGiftCard = giftCard.Banlance;
                }
                else
                {
                    sumPaymentGiftCard = payment + freight;
                    useGiftCardValue = payment - couponValue + freight;
                }
            }
            // For example, 200 + 0 − 0 − 20 − 200 = −20, which is clamped to 0.
            sumPayment = payment + freight - promotionPrice - couponValue - sumPaymentGiftCard;
            if (sumPayment < 0) sumPayment = 0;
            lst.Add(payment);
            lst.Add(promotionPrice);
            lst.Add(couponValue);
            lst.Add(freight);
            lst.Add(sumPayment);
            lst.Add(useGiftCardValue);
            lst.Add(sumPaymentGiftCard);
            return lst;
        }

        /// <summary>
        /// 从前段购物车信息转换到订单表信息(带优惠券信息)
        /// </summary>
        /// <param name="shopCart"></param>
        /// <returns></returns>
        public static ArrayList GetOrderPayInfo(DataTable shopCart, DataTable miniCart, CouponInfo coupon, string province)
        {
            // Returns the first five positions of the gift-card overload: payment, promotionPrice,
            // couponValue, freight and sumPayment.
            ArrayList lst = new ArrayList();
            decimal payment = 0;
            decimal promotionPrice = 0;
            decimal couponValue = 0;
            int freight = 0;
            decimal sumPayment = 0;
            bool isGroupPromotion = false;
            bool containsFreeCard = false;

            if (shopCart != null)
            {
                for (int i = 0; i < shopCart.Rows.Count; i++)
                {
                    string pid = shopCart.Rows[i]["ITEM_VALUE"].ToString();
                    int cnt = (int)shopCart.Rows[i]["COUNT"];
                    if ((ShoppingCartType)shopCart.Rows[i]["CART_ITEM_TYPE"] == ShoppingCartType.ProductGroup)
                    {
                        string discountID = shopCart.Rows[i]["DISCOUNT_ID"].ToString();
                        ProductVariant pgp = GroupProductOp.GetGroupProduct(discountID, pid);
                        if (pgp == null) continue;
                        promotionPrice += (pgp.Price - pgp.SpecialPrice.Value) * cnt;
                        payment += pgp.Price * cnt;
                        isGroupPromotion = true;
                    }
                    else
                    {
                        ProductInfo productInfo = Product.GetProductFromCache(pid, true);
                        if (productInfo == null)
                        {
                            continue;
                        }
                        ArrayList pay = Promotion.GetPromotionPrice(productInfo);
                        int promID = (int)pay[0];
                        decimal promPrice = (decimal)pay[1];
                        payment += cnt * promPrice;
                        if (pid == "1001126")
                        {
                            containsFreeCard = true;
                        }
                    }
                }
            }
            if (miniCart != null)//有促销商品
            {
                for (int i = 0; i < miniCart.Rows.Count; i++)
                {
                    string pid = miniCart.Rows[i]["PRODUCT_ID"].ToString();
                    ProductInfo productInfo = Product.GetProductFromCache(pid, true);
                    if (productInfo == null)
                    {
                        continue;
                    }
                    string promID = miniCart.Rows[i]["PROM_ID"].ToString();
                    int cnt = (int)miniCart.Rows[i]["COUNT"];
                    ProdPromotion prom = Promotion.GetProdPromotion(promID);
                    if (prom == null || !prom.IsValid)
                    {
                        continue;
                    }
                    decimal promPrice = prom.GetPromPrice(pid);
                    payment += promPrice * cnt;
                }
            }
            ArrayList orderDiscount = Promotion.GetOrderDiscout(shopCart);
            // Unlike the gift-card overload, the order-level discount is skipped whenever a group
            // row is present.
            if (orderDiscount != null && !isGroupPromotion)
            {
                int discount = (int)(decimal)orderDiscount[1];
                if (discount > 0)
                {
                    promotionPrice += discount;
                }
            }

            if (coupon != null && coupon.IsValid && !isGroupPromotion)//优惠券生效
            {
                if (coupon.Type == (int)CouponType.Product)
                {
                    if (!containsFreeCard)
                    {
                        //订单中不包含免费明信片才给内卷
                        for (int i = 0; i < shopCart.Rows.Count; i++)
                        {
                            string pid = shopCart.Rows[i]["ITEM_VALUE"].ToString();
                            if (coupon.ProductID == pid)
                            {
                                ProductInfo productInfo = Product.GetProductFromCache(pid, true);
                                if (productInfo != null)
                                {
                                    ArrayList pay = Promotion.GetPromotionPrice(productInfo);
                                    couponValue = (decimal)pay[1];
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (coupon.SumLimited <= payment)
                {
                    couponValue = coupon.value;
                }
            }
            if (couponValue > 0)//优惠卷不兼容促销
            {
                promotionPrice = 0;
            }
            // Here freight is decided before the coupon is capped, so the threshold compares
            // against the uncapped coupon value.
            if (province == "642")
            {
                if (payment - promotionPrice - couponValue < 50)
                {
                    freight = 8;
                }
            }
            else
            {
                if (payment - couponValue - promotionPrice < 198)
                {
                    freight = 12;

                }
            }
            if (payment - promotionPrice < couponValue)//优惠卷金额过大
            {
                couponValue = payment - promotionPrice;
            }
            // sumPayment is not clamped at zero in this overload.
            sumPayment = payment + freight - promotionPrice - couponValue;
            lst.Add(payment);
            lst.Add(promotionPrice);
            lst.Add(couponValue);
            lst.Add(freight);
            lst.Add(sumPayment);
            return lst;
        }
        #region 团购活动
        /// <summary>
        /// Group-buy order. Each cart row names a group-buy by TUAN_ID, and the cast throws if that
        /// column is not a string. A missing or invalid group-buy aborts the order. No coupon or
        /// gift card applies, and OrderType is set to Tuan.
        /// </summary>
        public static ArrayList CreateTuanOrder(OrderInfo orderInfo)
        {
            #region 参数验证
            if (orderInfo.ProductTable == null || orderInfo.ProductTable.Rows.Count == 0)
            {
                return ReturnMessage("ERROR", "购物车不能为空！");
            }
            if (orderInfo.Source == null) orderInfo.Source = "";
            // Only ProductTable is validated; group-buy orders ignore the mini cart entirely.
            if (HasInvalidCount(orderInfo.ProductTable))
            {
                return ReturnMessage("ERROR", "商品数量无效！");
            }

            #endregion

            DataTable dt = GetOrderDetailTable();
            for (int i = 0; i < orderInfo.ProductTable.Rows.Count; i++)
            {
                string tuanID = (string)orderInfo.ProductTable.Rows[i]["TUAN_ID"];
                GroupBuy tuan = TuanOP.GetTuanInfo(tuanID);
                if (tuan == null || !tuan.IsValid)
                {
                    return ReturnMessage("ERROR", "无法获取商品信息");
                }
                string pid = tuan.ProductID;
                ProductInfo productInfo = Product.GetProductFromCache(pid, true);
                if (productInfo == null)
                {
                    return ReturnMessage("ERROR", "无法获取商品信息：" + pid);
                }
                int cnt = (int)orderInfo.ProductTable.Rows[i]["COUNT"];
                // The group-buy price fills both PRICE and VPRICE, and the product cache supplies
                // only the name.
                decimal promPrice = tuan.Price;
                DataRow dr = dt.NewRow();
                dr["ITEM_VALUE"] = pid;
                dr["PRODUCT_NAME"] = productInfo.ProductName;
                dr["COUNT"] = cnt;
                dr["PRICE"] = promPrice;
                dr["VPRICE"] = promPrice;
                dr["DISCOUNT_ID"] = 0;
                dt.Rows.Add(dr);
            }
            #region 计算金额
            // Totals come from OrderHelper.GetTuanPayInfo using the raw cart rows and the user,
            // before ProductTable is replaced. Payable is simply amount + freight, with no
            // discount or coupon subtracted.
            OrderPayInfo orderPayInfo = OrderHelper.GetTuanPayInfo(orderInfo.ProductTable, orderInfo.UserID);
            orderInfo.SumMoney = orderPayInfo.OrderAmount;
            orderInfo.SumPay = orderPayInfo.OrderAmount + orderPayInfo.Freight;
            // Coupon and gift card are forced to empty strings, and nothing after saving binds
            // either one.
            orderInfo.Coupon = string.Empty;
            orderInfo.Freight = orderPayInfo.Freight;

            orderInfo.GiftCardID = string.Empty;
            orderInfo.OrderType = (int)OrderType.Tuan;
            if (orderInfo.SumPay < 0)
            {
                orderInfo.SumPay = 0;
                Email.SendMail("orders@shop.example", "有负订单", orderInfo.OrderID, "商城");
            }
            #endregion
            // As in CreateOrder, the detail rows are saved in place of the cart rows.
            orderInfo.ProductTable = dt;
            bool isOK = OrderDao.AddOrder(orderInfo);
            if (isOK)
            {
                return ReturnMessage("OK", orderInfo.OrderID);
            }
            else
            {
                return ReturnMessage("ERROR", "订单生成错误！");
            }
        }
        #endregion
        #region 内部辅助方法
        /// <summary>
        /// 获取订单详细表的数据结构
        /// </summary>
        /// <returns></returns>
        private static DataTable GetOrderDetailTable()
        {
            // Shared detail schema for both create paths. VPRICE is filled only for mini-cart and
            // group-buy rows and stays DBNull elsewhere.
            return new DataTable
            {
                Columns = 
                { 
                    { "ITEM_VALUE",typeof(string)},
                    { "PRODUCT_NAME", typeof(string)},
                    { "COUNT", typeof(int)},
                    { "PRICE", typeof(decimal)},
                    { "DISCOUNT_ID", typeof(string)},
                    { "VPRICE", typeof(decimal)}
                }
            };
        }
        /// <summary>
        /// 返回结果消息
        /// </summary>
        /// <param name="isOk">结果</param>
        /// <param name="message">消息</param>
        /// <returns></returns>
        private static ArrayList ReturnMessage(string isOk, string message)
        {
            // Index 0 is "OK" or "ERROR". Index 1 is the order ID on success, or the message to
            // show on failure.
            return new ArrayList() { isOk, message };
        }
        /// <summary>
        /// 检查商品数量是否有不大于零的行
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        private static bool HasInvalidCount(DataTable table)
        {
            // A null table counts as valid. The unboxing cast throws if COUNT is DBNull or not an
            // int.
            if (table == null) return false;
            foreach (DataRow row in table.Rows)
            {
                if ((int)row["COUNT"] <= 0) return true;
            }
            return false;
        }

        #endregion

        #region 历史订单
        /// <summary>
        /// 获取订单信息(主表)
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static DataTable GetOrderInfo(string orderID)
        {
            return OrderDao.GetOrderInfo(orderID);
        }
        /// <summary>
        /// 根据订单编号获取订单相关信息
        /// </summary>
        /// <param name="userID">用户ID，用于检察是否有权查看该用户的订单</param>
        /// <param name="orderID">订单编号</param>
        /// <returns>订单信息(索引0-订单信息，索引1-订单详细信息)</returns>
        public static ArrayList GetOrderInfoWithDetail(int userID, string orderID)
        {
            // Returns null when the order is missing or belongs to another user, so callers cannot
            // tell the two cases apart.
            ArrayList lstOrder = new ArrayList(2);

            //获取订单主表
            DataTable orderInfo = OrderDao.GetOrderInfo(orderID);
            // Ownership is checked against USER_ID on the first row before the detail rows are
            // fetched.
            if (orderInfo == null || orderInfo.Rows.Count == 0 || (int)orderInfo.Rows[0]["USER_ID"] != userID)
            {
                return null;
            }
            DataTable dt = OrderDao.GetOrderDetail(orderID);

            if (orderInfo == null || orderInfo.Rows.Count == 0)
            {
                return null;
            }
            //订单信息循环读取
            lstOrder.Add(orderInfo);
            // The detail table is added as the DAO returned it, which may be empty.
            lstOrder.Add(dt);

            return lstOrder;
        }
        /// <summary>
        /// The type value is passed to the DAO untouched.
        /// </summary>
        public static DataTable GetOrderList(int userID, int type)
        {
            return OrderDao.GetOrderInfo(userID, type);
        }
        /// <summary>
        /// Same as the two-argument version, except that the type is passed to the header lookup.
        /// </summary>
        public static ArrayList GetOrderInfoWithDetail(int userID, int type, string orderID)
        {
            ArrayList lstOrder = new ArrayList(2);
            //获取订单主表
            DataTable orderInfo = OrderDao.GetOrderInfo(orderID, type);
            if (orderInfo == null || orderInfo.Rows.Count == 0 || (int)orderInfo.Rows[0]["USER_ID"] != userID)
            {
                return null;
            }
            DataTable dt = OrderDao.GetOrderDetail(orderID);

            if (orderInfo == null || orderInfo.Rows.Count == 0)
            {
                return null;
            }
            //订单信息循环读取
            lstOrder.Add(orderInfo);
            lstOrder.Add(dt);
            return lstOrder;
        }
        /// <summary>
        /// 根据订单编号获取订单详情(包括图片)
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static DataTable GetOrderDetail(string orderID)
        {
            // Non-numeric IDs return null before any query is made.
            if (!Verify.IsNumber(orderID))
            {
                return null;
            }
            return OrderDao.GetOrderDetail(orderID);
        }
        /// <summary>
        /// 取消订单
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static bool CancelOrder(int userID, string orderID)
        {
            // Only the owner can cancel, and only while STATUS is 0. The order is marked −1
            // through the generic field updater.
            DataTable dt = OrderDao.GetOrderInfo(orderID);
            if (dt == null || dt.Rows.Count == 0)
            {
                return false;
            }
            //进行下权限验证--避免别人用户手工修改URL以后取消掉他人的订单
            if (userID != (int)dt.Rows[0]["USER_ID"])
            {
                return false;
            }
            int status = (int)dt.Rows[0]["STATUS"];
            if (status != 0) return false;

            if (UpdateOrderOrderID(orderID, "STATUS", -1))
            {
                // The as-cast yields null for DBNull, which IsNullOrEmpty below treats as no gift
                // card.
                string giftCardID = dt.Rows[0]["GIFT_CARD_ID"] as string;

                // The coupon record is deleted on every successful cancel, whether or not the
                // order used a coupon. Gift-card usage is reverted and mailed only when the order
                // has a card ID.
                Coupon.DeleteCouponRecord(orderID);
                if (!string.IsNullOrEmpty(giftCardID))//取消订单恢复礼品卡余额
                {
                    GiftCardOp.UpdateGiftUsedHistory(orderID, userID);
                    Email.SendMail("orders@shop.example", "取消礼品卡订单！", "订单号_" + orderID + "_礼品卡号" + giftCardID, "系统");
                }
                return true;
            }
            else
                return false;
        }
        #endregion

        #region 订单扩展方法
        /// <summary>
        /// 强制修改订单的具体数据
        /// 新后台专用方法
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="fieldName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool UpdateOrderOrderID(string orderID, string fieldName, object value)
        {
            // fieldName names the column to set, as CancelOrder's "STATUS" shows; value is passed
            // through as given.
            return OrderDao.UpdateOrderOByID(orderID, fieldName, value);
        }
        /// <summary>
        /// 修改订单信息(根据OrderID)
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="fieldName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool UpdateOrderByID(string orderID, string fieldName, object value)
        {
            // Calls the same DAO method as UpdateOrderOrderID.
            return OrderDao.UpdateOrderOByID(orderID, fieldName, value);
        }
        /// <summary>
        /// 后台经办人记录
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public static bool InsertOrderOPLog(OrderOPLog log)
        {
            return OrderDao.InsertOrderOPLog(log);
        }
        /// <summary>
        /// 确定订单支付方式
        /// </summary>
        /// <param name="shopCart"></param>
        /// <returns></returns>
        public static PayType GetOrderPayType(DataTable shopCart)
        {
            // Reads PRODUCT_ID, not ITEM_VALUE. A null or empty cart allows any pay type.
            if (shopCart == null || shopCart.Rows.Count == 0) return PayType.NoLimit;
            decimal promotionPrice = 0;
            for (int i = 0; i < shopCart.Rows.Count; i++)
            {
                string pid = shopCart.Rows[i]["PRODUCT_ID"].ToString();
                ProductInfo productInfo = Product.GetProductFromCache(pid, true);
                if (productInfo == null)
                {
                    continue;
                }
                ArrayList pay = Promotion.GetPromotionPrice(productInfo);
                decimal promPrice = (decimal)pay[1];
                int cnt = (int)shopCart.Rows[i]["COUNT"];
                promotionPrice += promPrice * cnt;
            }
            // A zero total forces online payment. That happens when every item's promotion price
            // is 0, or when no product is found in the cache.
            if (promotionPrice == 0) return PayType.OnLineOnly;
            return PayType.NoLimit;
        }
        #endregion
    }
}
