/*
 * Records one operation on an order as plain properties: order number, status, payment method id
 * and name, user, the sums before and after, and client IP. It does no work itself; the
 * constructor only sets defaults.
 */
namespace RALDATIA.Model
{
    /// <summary>
    /// 订单确定时信息
    /// </summary>
    public class OrderOPLog
    {

        public OrderOPLog()
        {
            // Status, both payment fields and both sums start at 0 or empty text, so they are
            // never null on a fresh object, while OrderID, UserName and IP stay null until set.
            Status = 0;
            PayTypeID = "";
            PayType = "";
            OldSumPay = 0;
            SumPay = 0;
        }

        /// <summary>
        /// 表示订单号
        /// </summary>
        public string OrderID
        {
            get { return orderId; }
            set { orderId = value; }
        }

        /// <summary>
        /// 表示处理状态
        /// </summary>
        public new int Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// 表示支付方式ID
        /// </summary>
        public string PayTypeID
        {
            get { return payTypeID; }
            set { payTypeID = value; }
        }

        /// <summary>
        /// 表示支付方式名
        /// </summary>
        public string PayType
        {
            get { return payType; }
            set { payType = value; }
        }

        /// <summary>
        /// 表示用户
        /// </summary>
        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        /// <summary>
        /// 表示修改前价格
        /// </summary>
        public decimal OldSumPay
        {
            // OldSumPay and SumPay are set separately by callers; nothing here ties one to the
            // other.
            get { return oldSumPay; }
            set { oldSumPay = value; }
        }

        /// <summary>
        /// 表示支付金额
        /// </summary>
        public decimal SumPay
        {
            get { return sumPay; }
            set { sumPay = value; }
        }

        /// <summary>
        /// 表示客户IP
        /// </summary>
        public string IP
        {
            get { return ip; }
            set { ip = value; }
        }




        #region 私有成员
        private string orderId;
        private int status;
        private string payTypeID;
        private string payType;
        private string userName;
        private decimal oldSumPay;
        private decimal sumPay;
        private string ip;
        #endregion
    }
}
