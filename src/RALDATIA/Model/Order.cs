/*
 * Models one line of an order taken from Taobao, with snake_case properties over private backing
 * fields that start as empty strings, zero or false. The money properties hold strings and return
 * them re-formatted to two decimals, falling back to "0.00". refund_statusText and statusText are
 * read-only views that translate the stored refund and trade status codes into Chinese text or a
 * small integer code.
 */
using System;
using System.Collections.Generic;

namespace RALDATIA.Model
{
    /// <summary>
    /// 淘宝订单订单详细
    /// </summary>
    public class Order
    {  
        ///<summary>
        /// 标题
        ///</summary>
        public string title
        {
            get { return _title; }
            set { _title = value; }
        }
        /// <summary>
        /// 子订单
        /// </summary>
        public List<Trade> order
        {
            // The backing list starts empty, so order is never null unless a caller assigns null.
            get { return _order; }
            set { _order = value; }
        }

        /// <summary>
        /// 宝贝图片地址
        /// </summary>
        public String pic_path
        {
            get { return _pic_path; }
            set { _pic_path = value; }
        }
        /// <summary>
        /// 价格
        /// </summary>
        public decimal price
        {
            get
            {
                try
                {
                    // _price is already a decimal, so the conversion returns it unchanged.
                    return Convert.ToDecimal(_price);
                }
                catch
                {
                   return 0.00M; 
                }
              
            }
            set
            {
                _price = value;
            }
        }
        /// <summary>
        /// 购买数量
        /// </summary>
        public int num
        {
            get { return _num; }
            set { _num = value; }
        }
        /// <summary>
        /// 商品数字id
        /// </summary>

        public string iid
        {
            get { return _iid; }
            set { _iid = value; }
        }
        /// <summary>
        /// 商品SKU的ID
        /// </summary>
        public string sku_id
        {
            get { return _sku_id; }
            set { _sku_id = value; }
        }
        /// <summary>
        /// 退款状态
        /// </summary>
        public string refund_status
        {
            get { return _refund_status; }
            set { _refund_status = value; }
        }

        /// <summary>
        /// 退款状态说明
        /// </summary>
        public string refund_statusText
        {
            get
            {
                string strStatusText=string.Empty;
                // Six refund codes map to Chinese descriptions. Any other value, including the
                // initial empty string, gives an empty string.
                switch (_refund_status)
                {
                    case "WAIT_SELLER_AGREE":
                        strStatusText = "买家已经申请退款，等待卖家同意";
                        break;
                    case "WAIT_BUYER_RETURN_GOODS":
                        strStatusText = "卖家已经同意退款，等待买家退货";
                        break;
                    case "WAIT_SELLER_CONFIRM_GOODS":
                        strStatusText = "买家已经退货，等待卖家确认收货";
                        break;
                    case "SELLER_REFUSE_BUYER":
                        strStatusText = "卖家拒绝退款";
                        break;
                    case "CLOSED":
                        strStatusText = "退款关闭";
                        break;
                    case "SUCCESS":
                        strStatusText = "退款成功";
                        break;
                    default:
                        strStatusText = "" ;
                        break;
                }
                return strStatusText;
            }
        }

        /// <summary>
        /// 商品交易唯一编号
        /// </summary>
        public string oid
        {
            get { return _oid; }
            set { _oid = value; }
        }

        /// <summary>
        /// 总费用
        /// </summary>
        public string total_fee
        {
            get {
                try
                {
                    return Convert.ToDouble(_total_fee).ToString("f2");
                }
                catch
                {
                    return "0.00";
                }
            }
            set { _total_fee = value; }
        }
        /// <summary>
        /// 实付金额
        /// </summary>
        public string payment
        {
            get {
                try
                {
                    // Same parse-and-format rule as total_fee, applied to the paid amount.
                    return Convert.ToDouble(_payment).ToString("f2");
                }
                catch
                {
                    return "0.00";
                }
            }
            set { _payment = value; }
        }
        /// <summary>
        /// 折扣费用 
        /// </summary>
        public string discount_fee
        {
            get
            {
                try
                {
                   // Same parse-and-format rule as total_fee; an unset discount reads as "0.00".
                   return Convert.ToDouble(_discount_fee).ToString("f2");
                }
                catch
                {
                    return "0.00";
                }
            }
            set { _discount_fee = value; }
        }
        /// <summary>
        /// 手动优惠金额
        /// </summary>
        public string adjust_fee
        {
            get
            {
                try
                {
                    // Same parse-and-format rule as total_fee; the backing field starts empty, so
                    // an unset value also reads as "0.00".
                    return Convert.ToDouble(_adjust_fee).ToString("f2");
                }
                catch
                {
                    return "0.00";
                }
            }
            set { _adjust_fee = value; }
        }
        /// <summary>
        /// 订单状态
        /// TRADE_NO_CREATE_PAY(没有创建支付宝交易), 
        /// WAIT_BUYER_PAY(等待买家付款), 
        /// WAIT_SELLER_SEND_GOODS(等待卖家发货),
        /// WAIT_BUYER_CONFIRM_GOODS(等待买家确认收货),
        /// TRADE_BUYER_SIGNED(买家已签收,货到付款专用), 
        /// TRADE_FINISHED(交易成功),
        /// TRADE_CLOSED(付款以后用户退款成功，交易自动关闭),
        /// TRADE_CLOSED_BY_TAOBAO(付款以前，卖家或买家主动关闭交易),
        /// ALL_WAIT_PAY(包含：WAIT_BUYER_PAY、TRADE_NO_CREATE_PAY),
        /// ALL_CLOSED(包含：TRADE_CLOSED、TRADE_CLOSED_BY_TAOBAO
        /// </summary>
        public string status
        {
            get { return _status; }
            set { _status = value; }
        }
        /// <summary>
        /// 订单状态
        /// 0待付款;1待发货;2待收货;-1下单状态异常或关闭;9交易完成
        /// </summary>
        public int statusText
        {
            get
            {
                // Codes map as follows: 0 waiting for payment, 1 waiting for shipment, 2 waiting
                // for receipt, 9 done, -1 closed or abnormal. Both TRADE_BUYER_SIGNED and
                // TRADE_FINISHED give 9, the ALL_WAIT_PAY and ALL_CLOSED aggregates give 0 and -1,
                // and TRADE_NO_CREATE_PAY gives -1. Any unlisted or empty status keeps the initial
                // -1.
                int intStatusText = -1 ;
                switch (_status)
                {
                    case "TRADE_NO_CREATE_PAY":
                        intStatusText = -1 ;
                        break;
                    case "WAIT_BUYER_PAY":
                        intStatusText = 0 ;
                        break;
                    case "WAIT_SELLER_SEND_GOODS":
                        intStatusText = 1 ;
                        break;
                    case "WAIT_BUYER_CONFIRM_GOODS":
                        intStatusText = 2;
                        break;
                    case "TRADE_BUYER_SIGNED":
                        intStatusText = 9;
                        break;
                    case "TRADE_FINISHED":
                        intStatusText = 9 ;
                        break;
                    case "TRADE_CLOSED":
                        intStatusText = -1 ;
                        break;
                    case "TRADE_CLOSED_BY_TAOBAO":
                        intStatusText = -1;
                        break;
                    case "ALL_WAIT_PAY":
                        intStatusText = 0;
                        break;
                    case "ALL_CLOSED":
                        intStatusText = -1;
                        break;
                }
                return intStatusText;
            }
        }

        /// <summary>
        /// 商家外部编码(可与商家外部系统对接) 
        /// </summary>
        public string outer_iid
        {
            get { return _outer_iid; }
            set { _outer_iid = value; }
        }
        /// <summary>
        /// 商品SKU的外部ID  
        /// </summary>
        public string outer_sku_id
        {
            get { return _outer_sku_id; }
            set { _outer_sku_id = value; }
        }
        /// <summary>
        /// sku的值
        /// </summary>
        public string sku_properties_name
        {
            get { return _sku_properties_name; }
            set { _sku_properties_name = value; }
        }
        /// <summary>
        /// 套餐的值
        /// </summary>
        public string item_meal_name
        {
            get { return _item_meal_name; }
            set { _item_meal_name = value; }
        }
        /// <summary>
        /// 买家是否已评价
        /// </summary>
        public bool buyer_rate
        {
            get { return _buyer_rate; }
            set { _buyer_rate = value; }
        }
        /// <summary>
        /// 卖家是否已评价
        /// </summary>
        public bool seller_rate
        {
            get { return _seller_rate; }
            set { _seller_rate = value; }
        }
        /// <summary>
        /// 申请退款的编号,当存在退款的时候，返回该字段。
        /// </summary>
        public string refund_id
        {
            get { return _refund_id; }
            set { _refund_id = value; }
        }
        /// <summary>
        /// 卖家类型,可选值为：B(Business--商家),C(Customer--非商家)  
        /// </summary>
        public string seller_type
        {
            get { return _seller_type; }
            set { _seller_type = value; }
        }

        /// <summary>
        /// String fields start as string.Empty rather than null, so getters return "" for unset
        /// text and the fee getters return "0.00".
        /// </summary>
        private string _title = string.Empty;
        private List<Trade> _order = new List<Trade>();
        private string _pic_path = string.Empty;
        private decimal _price = 0;
        private int _num = 0;
        private string _iid = string.Empty;
        private string _sku_id = string.Empty;
        private string _refund_status = string.Empty;
        private string _oid = string.Empty;
        private string _total_fee = string.Empty;
        private string _payment = string.Empty;
        private string _discount_fee = string.Empty;
        private string _adjust_fee = string.Empty;
        private string _status = string.Empty;
        private string _outer_iid = string.Empty;
        private string _outer_sku_id = string.Empty;
        private string _sku_properties_name = string.Empty;
        private string _item_meal_name = string.Empty;
        private bool _buyer_rate = false;
        private bool _seller_rate = false;
        private string _refund_id = string.Empty;
        private string _seller_type = string.Empty;
    }

   

}
