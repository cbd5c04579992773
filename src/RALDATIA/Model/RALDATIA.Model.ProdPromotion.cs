/*
 * The base for product promotions. It holds the ID, type, title, time window, on/off switch and
 * exclusive flag, plus a map from each participating product ID to its promotion price. Subclasses
 * supply the cart checks and read productList directly.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
namespace RALDATIA.Model
{
    /// <summary>
    /// 促销实体
    /// </summary>
    public abstract class ProdPromotion
    {
        int _PromID;//promotionid

        /// <summary>
        /// 促销ID
        /// </summary>
        public int PromID
        {
            get { return _PromID; }
            set { _PromID = value; }
        }
        PromotionType _PromoType;
        /// <summary>
        /// 促销类型
        /// </summary>
        public PromotionType PromoType
        {
            get { return _PromoType; }
            set { _PromoType = value; }
        }
        String _Title;
        /// <summary>
        /// 促销标题
        /// </summary>
        public String Title
        {
            get { return _Title; }
            set { _Title = value; }
        }
        DateTime _StartTime;
        /// <summary>
        /// 促销活动开始时间
        /// </summary>
        public DateTime StartTime
        {
            get { return _StartTime; }
            set { _StartTime = value; }
        }

        DateTime _EndTime;
        /// <summary>
        /// 促销活动结束时间
        /// </summary>
        public DateTime EndTime
        {
            get { return _EndTime; }
            set { _EndTime = value; }
        }

        /// <summary>
        /// Maps product ID to promotion price. The constructor creates it empty and AddProduct
        /// fills it.
        /// </summary>
        protected Dictionary<string, decimal> productList;
        /// <summary>
        /// 增加产品的mallStockProductId
        /// </summary>
        /// <param name="prodID"></param>
        /// <param name="promPrice"></param>
        /// <returns></returns>
        public bool AddProduct(string prodID, double promPrice)
        {
            // The double price is converted to decimal. Adding the same product twice throws
            // ArgumentException, so this method either returns true or throws.
            productList.Add(prodID, (decimal)promPrice);
            return true;
        }

        /// <summary>
        /// 构造函数，默认初始化productList
        /// </summary>
        public ProdPromotion()
        {
            productList = new Dictionary<string, decimal>();
        }

        bool _IsValid;//总开关
        /// <summary>
        /// 此活动是否有效
        /// </summary>
        public bool IsValid
        {
            get
            {
                // The promotion is valid only while the switch is on and the current time lies
                // between StartTime and EndTime, both ends included. The comparison uses the full
                // time of day.
                DateTime now = DateTime.Now;
                if (!_IsValid || StartTime > now || now > EndTime)
                    return false;
                else
                    return true;
            }
            set { _IsValid = value; }
        }

        bool _isExclusive;

        /// <summary>
        /// 活动的唯一性，如果为ture，那设置此活动参加以后，将不会重复参加其他活动
        /// </summary>
        public bool Exclusive
        {
            get { return _isExclusive; }
            set { _isExclusive = value; }
        }

        /// <summary>
        /// 检测添加到购物车时这个产品能否参加此次活动,这个方法会检测activeTime和timeValid活动时间和私有的订制逻辑，
        /// 第二个参数表明购物车原先的产品数量，要参加活动，总数量是这个数量加上准备加入购物车的商品数量
        /// </summary>
        /// <param name="shopCart"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public abstract bool CheckProduct(DataTable shopCart, string prodID, int count);

        public abstract ArrayList CheckProduct(string promID, string prodID, DataTable shopCart, DataTable miniShopCart);
        /// <summary>
        /// 获取促销的价格
        /// </summary>
        /// <param name="prodID"></param>
        /// <returns></returns>
        public decimal GetPromPrice(string prodID)
        {
            // Throws KeyNotFoundException for a product that is not in the promotion, so callers
            // should check ContainProduct first.
            return productList[prodID];
        }

        /// <summary>
        /// 检测购物车的参加活动的状况，返回true表示此活动在此车上还成立
        /// </summary>
        /// <param name="shopCart"></param>
        /// <returns></returns>
        public abstract bool CheckPromotion(DataTable shopCart, DataTable miniCart);



        /// <summary>
        /// 检测购物车中是否可以参与其他活动，返回true表示此活动在此车上还成立，如限量换购，只能参加一个
        /// 检测购物车的参加活动的状况，返回true表示此活动在此车上还成立
        /// </summary>
        /// <param name="shopCart"></param>
        /// <returns></returns>
        public abstract bool CheckPromotion(DataTable shopCart, DataTable miniCart, string promID);

        /// <summary>
        /// 检测某个商品id是否在活动列表里面
        /// </summary>
        /// <param name="prodID"></param>
        /// <returns></returns>
        public bool ContainProduct(string prodID)
        {
            if (productList.ContainsKey(prodID))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取产品活动列表
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, decimal> GetProductList()
        {
            // Returns the live dictionary, so any change a caller makes to it changes this
            // promotion.
            return productList;
        }
    }
}
