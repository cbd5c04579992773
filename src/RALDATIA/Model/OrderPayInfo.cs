/*
 * Carries the amounts and codes for paying one order and derives the sum due from them.
 * OrderPayAmount is computed on each read, so it always follows the current amount, freight and
 * deductions. The coupon and gift card numbers and passwords are only carried, not used here.
 */
namespace RALDATIA.Model
{
    public class OrderPayInfo
    {
        public OrderPayInfo()
        { }

        /// <summary>
        /// 订单总额
        /// </summary>
        public decimal OrderAmount
        {
            get { return orderAmount; }
            set { orderAmount = value; }
        }

        /// <summary>
        /// 订单支付金额
        /// </summary>
        public decimal OrderPayAmount
        {
            get
            {
                // Adds freight to the order amount, then subtracts the coupon, discount and gift
                // card amounts with no floor at zero: 100 + 8 − 10 − 5 − 20 gives 73, while
                // deductions above the total give a negative sum. The int Freight is widened to
                // decimal.
                return OrderAmount + Freight-CouponAmount - DiscountAmount - GiftCartAmount;
            }
        }

        /// <summary>
        /// 运费金额
        /// </summary>
        public int Freight
        {
            get { return freight; }
            set { freight = value; }
        }

        /// <summary>
        /// 优惠卷金额
        /// </summary>
        public decimal CouponAmount
        {
            get { return couponAmount; }
            set { couponAmount = value; }
        }

        /// <summary>
        /// 礼品卡金额
        /// </summary>
        public decimal GiftCartAmount
        {
            get { return giftCartAmount; }
            set { giftCartAmount = value; }
        }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal DiscountAmount
        {
            get { return discountAmount; }
            set { discountAmount = value; }
        }

        /// <summary>
        /// 礼品卡号
        /// </summary>
        public string GiftCardID
        {
            get { return giftCardID; }
            set { giftCardID = value; }
        }

        /// <summary>
        /// 礼品密码
        /// </summary>
        public string GiftPassword
        {
            get { return giftPassword; }
            set { giftPassword = value; }
        }

        /// <summary>
        /// 优惠券号
        /// </summary>
        public string CouponID
        {
            get { return couponID; }
            set { couponID = value; }
        }

        /// <summary>
        /// 优惠券密码
        /// </summary>
        public string CouponPassword
        {
            get { return couponPassword; }
            set { couponPassword = value; }
        }

        /// <summary>
        /// 订单重量
        /// </summary>
        public decimal OrderWeight
        {
            get { return orderWeight; }
            set { orderWeight = value; }
        }


        #region 私有成员
        private decimal orderAmount;
        /// <summary>
        /// Freight and the three deductions start at 0, so an order with none of them pays exactly
        /// OrderAmount.
        /// </summary>
        private int freight = 0;
        private decimal couponAmount = 0;
        private decimal giftCartAmount = 0;
        private decimal discountAmount = 0;
        private string giftCardID;
        private string giftPassword;
        private string couponID;
        private string couponPassword;
        /// <summary>
        /// OrderWeight does not enter OrderPayAmount; only Freight does, so freight worked out from
        /// the weight has to be stored in Freight, which holds whole numbers only.
        /// </summary>
        private decimal orderWeight;
        #endregion
    }
}
