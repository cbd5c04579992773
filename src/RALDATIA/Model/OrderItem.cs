using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
namespace RALDATIA.Model
{
    /// <summary>
    /// 订单商品详细
    /// </summary>
    public class OrderItem
    {
        /// <summary>
        /// 商品ID
        /// </summary>
        public string sku_id { get; set; }

        /// <summary>
        /// 外部SKUID
        /// </summary>
        public string outer_sku_id { get; set; }
        /// <summary>
        /// SKU_NAME
        /// </summary>
        public string sku_name { get; set; }

        /// <summary>
        /// 京东价格
        /// </summary>
        public string jd_price { get; set; }

        /// <summary>
        /// 赠送积分
        /// </summary>
        public string gift_point { get; set; }

        /// <summary>
        /// 同一订单下的仓库号
        /// </summary>
        public string ware_id { get; set; }

        /// <summary>
        /// 同一订单下的同一仓库商品金额
        /// </summary>
        public string item_total { get; set; }

        /// <summary>
        /// 生产商品货号
        /// </summary>
        public string product_no { get; set; }
    }
}
