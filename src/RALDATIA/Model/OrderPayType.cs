/*
 * Holds the payment and delivery codes of an order as strings and turns them into display text.
 */
namespace RALDATIA.Model
{
	/// <summary>
    /// 支付付款方式
	/// </summary>
    public struct OrderPayType
    {
        /// <summary>
        /// 01：货到付款；其他：在线支付；
        /// </summary>
        public string PayType;
        /// <summary>
        /// Any value but "01", including null, gives the online-payment text.
        /// </summary>
        public string PayTypeName
        {
            get
            {
                if (PayType == "01")
                    return "货到付款";
                else
                    return "在线支付";
            }
        }
        /// <summary>
        /// 01:"只工作日送货"; 02:"工作日、双休日与假日均可送货"; 03:"只双休日、假日送货";
        /// </summary>
        public string DeliverTime;
        /// <summary>
        /// Any value besides "01" and "02", null included, gives the third text.
        /// </summary>
        public string DeliverTimeName
        {
            get
            {
                if (DeliverTime == "01")
                    return "只工作日送货";
                else if (DeliverTime == "02")
                    return "工作日、双休日与假日均可送货";
                else
                    return "只双休日、假日送货";
            }
        }
    }
}
