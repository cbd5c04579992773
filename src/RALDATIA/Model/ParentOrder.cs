using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
namespace RALDATIA.Model
{
    /// <summary>
    /// 订单
    /// </summary>
    public class ParentOrder
    {
        /// <summary>
        /// Nested orders start as an empty list; the setter accepts null, which replaces it.
        /// </summary>
        private List<ParentOrder> _order = new List<ParentOrder>();
        /// <summary>
        /// 父订单号信息
        /// </summary>
        public List<ParentOrder> order
        {
            get { return _order; }
            set { _order = value; }
        }

        /// <summary>
        /// 子订单数
        /// </summary>
        public string order_total { get; set; }

        /// <summary>
        /// 订单编号
        /// </summary>
        public string order_id { get; set; }

        /// <summary>
        /// 运营商编号
        /// </summary>
        public string vender_id { get; set; }

        /// <summary>
        /// 支付方式 1 货物 2 预占库存 
        /// </summary>
        public string pay_type { get; set; }

        /// <summary>
        /// 订单总价
        /// </summary>
        public string order_total_price { get { try { return Convert.ToDouble(_order_total_price).ToString("f2"); } catch { return "0.00"; } } set { _order_total_price = value; } }

        /// <summary>
        /// 应支付金额
        /// </summary>
        public string order_seller_price { get { try { return Convert.ToDouble(_order_seller_price).ToString("f2"); } catch { return "0.00"; } } set { _order_seller_price = value; } }
        /// <summary>
        /// 支付方式(支付编号, 1-货到付款、2-邮局汇款、3-在线支付、4-公司转账)
        /// </summary>
        public string order_payment { get; set; }

        /// <summary>
        /// 运费
        /// </summary>
        public string freight_price { get { try { return Convert.ToDouble(_freight_price).ToString("0"); } catch { return "0"; } } set { _freight_price = value; } }

        /// <summary>
        /// 商品总额，含运费
        /// </summary>
        public string sumPay { get { try { return (Convert.ToDouble(_order_total_price)+ Convert.ToDouble(_freight_price)).ToString("f2"); } catch { return order_total_price; } } set { _sumPay = value; } }

        /// <summary>
        /// 商家优惠金额
        /// </summary>
        public string seller_discount { get; set; }

        /// <summary>
        /// 订单状态(1、部分处理、2、未处理、3、已取消、4、已完成、5、已付款、5、等待确认 6、等待付款)
        /// </summary>
        public string order_state { get; set; }

        /// <summary>
        /// 订单状态说明
        /// </summary>
        public string order_state_remark { get; set; }

        /// <summary>
        /// 配送编号
        /// </summary>
        public string delivery_type { get; set; }

        /// <summary>
        /// 发票信息
        /// </summary>
        public string invoice_info { get; set; }

        /// <summary>
        /// 售后服务单号
        /// </summary>
        public string order_remark { get; set; }

        /// <summary>
        /// 下单时间
        /// </summary>
        public string order_start_time { get; set; }

        /// <summary>
        /// 完成时间
        /// </summary>
        public string order_end_time { get; set; }

        /// <summary>
        /// 订单商品
        /// </summary>
        public List<OrderItem> item_info_list
        {
            get { return _item_info_list; }
            set { _item_info_list = value; }
        }

        /// <summary>
        /// 收货人
        /// </summary>
        public string fullname { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public string full_address { get; set; }

        /// <summary>
        /// 固定电话
        /// </summary>
        public string telephone { get; set; }

        /// <summary>
        /// 移动电话
        /// </summary>
        public string mobile { get; set; }

        /// <summary>
        /// 省
        /// </summary>
        public string province { get; set; }

        /// <summary>
        /// 市
        /// </summary>
        public string city { get; set; }

        /// <summary>
        /// 县
        /// </summary>
        public string county { get; set; }

        /// <summary>
        /// Starts empty, so item_info_list is non-null until null is assigned.
        /// </summary>
        private List<OrderItem> _item_info_list = new List<OrderItem>();

        /// <summary>
        /// The backing values are raw strings. order_total_price renders them with two decimals and
        /// gives "0.00" when the text cannot be parsed, e.g. "12.5" gives "12.50" and "" gives
        /// "0.00". Parsing follows the current culture.
        /// </summary>
        private string _order_total_price = string.Empty;
        /// <summary>
        /// order_seller_price uses the same formatting and fallback.
        /// </summary>
        private string _order_seller_price = string.Empty;
        /// <summary>
        /// freight_price rounds to a whole number, e.g. "8.6" gives "9". sumPay adds the unrounded
        /// values, so total "12.5" and freight "8.6" give "21.10". If either value cannot be parsed
        /// it falls back to order_total_price, so an empty freight yields "12.50".
        /// </summary>
        private string _freight_price = string.Empty;
        private string _sumPay = string.Empty;
    }
}
