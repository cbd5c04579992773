/*
 * Keeps static in-memory discount tables, filled once by the static constructor, and forwards
 * adding, loading, deleting and updating discounts to prodDiscount. The dictionaries are shared by
 * every caller in the process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RALDATIA.DAO;
using RALDATIA.Model;

namespace RALDATIA.Business
{
    public class DiscountOp
    {
        /// <summary>
        /// Key：DiscountID
        /// </summary>
        private static Dictionary<string, Discount> _discountList;

        /// <summary>
        /// 品牌折扣与品牌ID的对应，Key：brandID,Value：DiscountID
        /// </summary>
        private static Dictionary<string, string> _brandDiscount;

        /// <summary>
        /// 产品折扣与品牌ID的对应，Key：productID，Value：DiscountID
        /// </summary>
        private static Dictionary<string, string> _productDiscount;

        /// <summary>
        /// 购物活动折扣与品牌ID的对应
        /// </summary>
        private static List<string> _shoppingDiscount;

        /// <summary>
        /// Discount的要求，Key：discountID
        /// </summary>
        private static Dictionary<string, DiscountRequirement> _discountRequirment;

        /// <summary>
        /// Runs once, before the first use of DiscountOp. It creates the discount and requirement
        /// dictionaries and registers a single order-subtotal discount. A repeated DiscountID would
        /// make Dictionary.Add throw, and that would fail the type initializer.
        /// </summary>
        static DiscountOp()
        {
            _discountList = new Dictionary<string, Discount>();
            _discountRequirment = new Dictionary<string, DiscountRequirement>();

            #region 满额赠送
            Discount discount = new Discount()
            {
                DiscountID = 1,
                Name = "满100赠",
                FixedAmount = 0,
                StartTime = new DateTime(2012, 1, 1),
                EndTime = new DateTime(2012, 3, 29),
                DiscountType = DiscountType.AssignedToOrderSubTotal,
            };

            // Entries are keyed by the DiscountID as a string, so this one is stored under "1".
            _discountList.Add(discount.DiscountID.ToString(), discount);
            #endregion

        }


        private static void InitDiscountReqirement()
        {
        }




        /// <summary>
        /// 向数据库中添加一个折扣方式
        /// </summary>
        /// <param name="dis">折扣方式信息，要求折扣ID唯一</param>
        /// <param name="username">操作员名称</param>
        /// <returns></returns>
        public static bool AddDiscount(Discount dis, string username)
        {
            // The result is whatever prodDiscount.AddDiscount reports. Only the database is
            // written; the in-memory _discountList is left as it is.
            return prodDiscount.AddDiscount(dis, username);
        }

        /// <summary>
        /// 从数据库中载入一个折扣方式
        /// </summary>
        /// <param name="ID">折扣方式唯一id</param>
        /// <returns>返回DataTable结果集</returns>
        public static DataTable LoadPromotion(string ID)
        {
            // Passes the ID through unchanged and returns prodDiscount's DataTable as is, with no
            // conversion to a Discount object.
            return prodDiscount.LoadPromotion(ID);
        }

        /// <summary>
        /// 从数据库中删除一个折扣方式,删除方式为逻辑删除，即暂时不可用
        /// </summary>
        /// <param name="ID">折扣方式唯一id</param>
        /// <returns>成功or失败</returns>
        public static bool DelDiscount(string ID)
        {
            return prodDiscount.DelDiscount(ID);
        }

        /// <summary>
        /// 向数据库中更新一个折扣方式
        /// </summary>
        /// <param name="dis">折扣方式信息</param>
        /// <param name="username">操作员名称</param>
        /// <returns>成功or失败</returns>
        public static bool UpdateDiscount(Discount dis, string username)
        {
            return prodDiscount.UpdateDiscount(dis, username);
        }
    }
}
