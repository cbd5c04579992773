/*
 * Holds one line of an order: order and product IDs, the product name, its original unit price,
 * the quantity, VPrice, a promotion ID and a link to the OrderInfo.
 */
namespace RALDATIA.Model
{
    public class OrderDetail
    {
        public string OrderID { get; set; }

        public string ProductID { get; set; }

        public string ProductName { get; set; }
        /// <summary>
        /// 商品原价
        /// </summary>
        public decimal Price { get; set; }
        /// <summary>
        /// 商品数量
        /// </summary>
        public int Count { get; set; }

        public decimal VPrice { get; set; }

        public string PromotionID { get; set; }

        public OrderInfo orderInfo { get; set; }
    }
}
