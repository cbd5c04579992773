/*
 * Holds one TaoBao trade filled from XML nodes, with derived values worked out on each read. The
 * status is mapped through Order's statusText, the amount payable is goods plus freight, and the
 * discount is payable minus paid.
 */
using System;
using System.Collections.Generic;

namespace RALDATIA.Model
{
    /// <summary>
    /// 淘宝交易(taobao.trades.sold.get 的 trade 节点)，字段按 XML 节点名填充
    /// </summary>
    public class Trade
    {
        public string tid { get; set; }
        public string buyer_nick { get; set; }
        public string receiver_name { get; set; }
        public string receiver_mobile { get; set; }
        public string receiver_phone { get; set; }
        public string receiver_address { get; set; }
        /// <summary>
        /// 商品金额
        /// </summary>
        public decimal total_fee { get; set; }
        /// <summary>
        /// 运费
        /// </summary>
        public decimal post_fee { get; set; }
        /// <summary>
        /// 实付金额
        /// </summary>
        public decimal payment { get; set; }
        public DateTime pay_time { get; set; }
        public string buyer_memo { get; set; }
        public string status { get; set; }

        private List<Order> _orders = new List<Order>();
        /// <summary>
        /// 子订单
        /// </summary>
        public List<Order> orders
        {
            get { return _orders; }
            // A null assignment is replaced with an empty list, so orders is never null.
            set { _orders = value ?? new List<Order>(); }
        }

        /// <summary>
        /// 交易状态，与子订单同义：0待付款;1待发货;2待收货;-1关闭;9交易完成
        /// </summary>
        public int statusText
        {
            // Creates a temporary Order that carries only this status and reuses its mapping.
            get { return new Order { status = status }.statusText; }
        }

        /// <summary>
        /// 应付款金额：商品金额加运费
        /// </summary>
        public decimal sumPay
        {
            get { return total_fee + post_fee; }
        }

        /// <summary>
        /// 优惠金额：应付款与实付款之差
        /// </summary>
        public decimal discountSum
        {
            // Example: total_fee 100, post_fee 10 and payment 95 give sumPay 110 and discountSum
            // 15. A payment above sumPay gives a negative value.
            get { return sumPay - payment; }
        }
    }
}
