/*
 * Holds one order's data: the buyer, the delivery address and contacts, the payment type, money
 * totals, coupon and gift-card details, promotion, order type, and the product and mini-cart
 * tables. Construction stamps the current time, generates an order ID, and sets the status to 0
 * and the source to an empty string. After that, OrderID, CreateTime and Status cannot be assigned
 * from outside the class or its subclasses. Every other property is a plain settable value with no
 * validation, so callers must fill in and check those values themselves.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using RALDATIA.DAO;

namespace RALDATIA.Model
{
    /// <summary>
    /// OrderInfo
    /// </summary>
    public class OrderInfo
    {
        /// <summary>
        /// Source starts as an empty string rather than null, while the other strings and both
        /// tables stay null until a caller sets them.
        /// </summary>
        public OrderInfo()
        {
            CreateTime = System.DateTime.Now;
            CreateNewOrderID();
            Status = 0;
            Source = "";
        }

        public void CreateNewOrderID()
        {
            // The ID is "1", then the two-digit year, month and day, then whatever GetRandomNum(5)
            // returns, so orders made on the same day differ only in that random tail.
            OrderID = "1" + DateTime.Now.ToString("yyMMdd") + Common.Utility.GetRandomNum(5);
        }

        private string _OrderID;
        public string OrderID
        {
            get { return _OrderID; }
            // The protected setter means outside code can only get a new ID by calling
            // CreateNewOrderID.
            protected set { _OrderID = value; }
        }

        private int _UserID;
        public int UserID
        {
            get { return _UserID; }
            set { _UserID = value; }
        }

        private string _UserName;
        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; }
        }

        private int _AddressID;
        public int AddressID
        {
            get { return _AddressID; }
            set { _AddressID = value; }
        }

        private string _Consignee;
        public string Consignee
        {
            get { return _Consignee; }
            set { _Consignee = value; }
        }

        private string _Telphone;
        public string Telphone
        {
            get { return _Telphone; }
            set { _Telphone = value; }
        }

        private string _Mobile;
        public string Mobile
        {
            get { return _Mobile; }
            set { _Mobile = value; }
        }

        private string _Province;
        public string Province
        {
            get { return _Province; }
            set { _Province = value; }
        }

        private string _City;
        public string City
        {
            get { return _City; }
            set { _City = value; }
        }

        private string _Area;
        public string Area
        {
            get { return _Area; }
            set { _Area = value; }
        }

        private string _Address;
        public string Address
        {
            get { return _Address; }
            set { _Address = value; }
        }

        /// <summary>
        /// 商品与运费总价
        /// </summary>
        private decimal _SumMoney;
        public decimal SumMoney
        {
            get { return _SumMoney; }
            set { _SumMoney = value; }
        }

        private decimal _SumPay;
        public decimal SumPay
        {
            get { return _SumPay; }
            set { _SumPay = value; }
        }

        private decimal _SumPaied;
        public decimal SumPaied
        {
            get { return _SumPaied; }
            set { _SumPaied = value; }
        }

        private string _Source;
        public string Source
        {
            get { return _Source; }
            set { _Source = value; }
        }

        private string _Note;
        public string Note
        {
            get { return _Note; }
            set { _Note = value; }
        }

        private string _IP;
        public string IP
        {
            get { return _IP; }
            set { _IP = value; }
        }

        private string _PayTypeID;
        public string PayTypeID
        {
            get { return _PayTypeID; }
            set { _PayTypeID = value; }
        }

        private int _Freight;
        /// <summary>
        /// Freight is an integer while the money totals are decimal, so freight amounts carry no
        /// fractional part.
        /// </summary>
        public int Freight
        {
            get { return _Freight; }
            set { _Freight = value; }
        }

        public string PayTypeName
        {
            get
            {
                // Only the exact code "01" maps to cash on delivery; any other code, including
                // null, is reported as online payment.
                if (PayTypeID == "01")
                    return "货到付款";
                return "在线支付";
            }
        }

        private System.Data.DataTable _ProductTable;
        /// <summary>
        /// The setter stores the DataTable reference as given, and the class never checks its
        /// columns.
        /// </summary>
        public System.Data.DataTable ProductTable
        {
            get { return _ProductTable; }
            set { _ProductTable = value; }
        }

        private System.Data.DataTable _MiniCartTable;
        public System.Data.DataTable MiniCartTable
        {
            get { return _MiniCartTable; }
            set { _MiniCartTable = value; }
        }

        private DateTime _CreateTime;
        public DateTime CreateTime
        {
            get { return _CreateTime; }
            // CreateTime is fixed at the local time of construction, and no setter is reachable
            // from outside this class.
            private set{_CreateTime = value;}
        }

        /// <summary>
        /// 订单状态
        /// </summary>
        private int _Status;
        /// <summary>
        /// The constructor sets Status to 0, and no public member can change it afterwards.
        /// </summary>
        public int Status
        {
            get { return _Status; }
            private set { _Status = value; }
        }

        private string _DeliverTime;
        public string DeliverTime
        {
            get { return _DeliverTime; }
            set { _DeliverTime = value; }
        }

        /// <summary>
        /// 优惠券
        /// </summary>
        private string _Coupon;
        public string Coupon
        {
            get { return _Coupon; }
            set { _Coupon = value; }
        }

        /// <summary>
        /// 优惠券使用密码
        /// </summary>
        private string _CouponPwd;
        public string CouponPwd
        {
            get { return _CouponPwd; }
            set { _CouponPwd = value; }
        }

        private string _GiftCardID;
        public string GiftCardID
        {
            get { return _GiftCardID; }
            set { _GiftCardID = value; }
        }

        /// <summary>
        /// 密码
        /// </summary>
        private string _GiftPwd;
        public string GiftPwd
        {
            get { return _GiftPwd; }
            set { _GiftPwd = value; }
        }

        private decimal _GiftValue;
        /// <summary>
        /// GiftValue, DiscountSum and CouponValue are independent fields; nothing here derives one
        /// from another or recomputes SumPay from them.
        /// </summary>
        public decimal GiftValue
        {
            get { return _GiftValue; }
            set { _GiftValue = value; }
        }

        private decimal _DiscountSum;
        public decimal DiscountSum
        {
            get { return _DiscountSum; }
            set { _DiscountSum = value; }
        }

        /// <summary>
        /// 订单促销活动
        /// </summary>
        private int _PromotionID;
        public int PromotionID
        {
            get { return _PromotionID; }
            set { _PromotionID = value; }
        }

        /// <summary>
        /// 订单类型
        /// </summary>
        private int _OrderType;
        public int OrderType
        {
            get { return _OrderType; }
            set { _OrderType = value; }
        }

        private decimal _CouponValue;
        public decimal CouponValue
        {
            get { return _CouponValue; }
            set { _CouponValue = value; }
        }
    }
}
