/*
 * Thin wrapper over ProdPromoDao for managing product promotions and the products listed in each.
 * Only AddProduct adds logic: it reads the promotion's full product table, rejects a duplicate
 * product, appends a row and writes the whole table back.
 */
using System;
using System.Data;
using RALDATIA.DAO;
using RALDATIA.Model;

namespace RALDATIA.Business
{
    public class ProdPromo
    {
        /// <summary>
        /// 增加一个产品促销
        /// </summary>
        /// <param name="type">类型</param>
        /// <param name="title">标题</param>
        /// <param name="starttime">开始时间</param>
        /// <param name="endtime">结束时间</param>
        /// <param name="limit">限额</param>
        /// <param name="availability">是否可用</param>
        /// <returns></returns>
        public static bool AddProdPromo(int type, string title, DateTime starttime, DateTime endtime, int limit, bool availability)
        {
            return ProdPromoDao.AddProdPromotion(type, title, starttime, endtime, limit, availability);
        }

        /// <summary>
        /// 获取产品促销
        /// </summary>
        /// <returns></returns>
        public static ProdPromoInfo GetProdPromo(int promoID)
        {
            return ProdPromoDao.GetProdPromotion(promoID);
        }

        /// <summary>
        /// 更新产品促销
        /// </summary>
        /// <returns></returns>
        public static bool UpdateProdPromo(int promoID, int type, string title, DateTime starttime, DateTime endtime, int limit, bool availability)
        {
            return ProdPromoDao.UpdateProdPromotion(promoID, type, title, starttime, endtime, limit, availability);
        }

        /// <summary>
        /// 获取产品促销中的所有产品信息
        /// </summary>
        /// <returns></returns>
        public static DataTable GetProductList(int promoID)
        {
            return ProdPromoDao.GetProductList(promoID);
        }

        /// <summary>
        /// Takes only a product ID with no promotion ID, and the result is whatever
        /// ProdPromoDao.DelPromProduct reports.
        /// </summary>
        public static bool DelPromProduct(string productID)
        {
            return ProdPromoDao.DelPromProduct(productID);
        }

        /// <summary>
        /// 增加一个促销产品
        /// </summary>
        /// <param name="promoID"></param>
        /// <param name="prodID"></param>
        /// <param name="price"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        public static bool AddProduct(int promoID, string prodID, int price, int sort)
        {
            // A null table returns false. An empty table is valid, and the new product becomes its
            // first row.
            DataTable dt = GetProductList(promoID);
            if (dt == null) return false;

            #region 检测是否存在
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // The direct cast requires PRODUCT_ID to be non-null in every row, since DBNull
                // cannot be cast to string. The comparison is exact and case-sensitive.
                string productID = (string)dt.Rows[i]["PRODUCT_ID"];
                if (productID == prodID)
                {
                    return false;
                }
            }
            #endregion

            // NewRow follows the schema of the table that was read, so PRODUCT_ID, PRICE and SORT
            // must be columns there. Any other columns keep their default values.
            DataRow dr = dt.NewRow();
            dr["PRODUCT_ID"] = prodID;
            dr["PRICE"] = price;
            dr["SORT"] = sort;

            dt.Rows.Add(dr);

            // The whole table, old rows plus the new one, is handed to SetProductList, so the
            // promotion's stored list is replaced rather than appended to.
            return ProdPromoDao.SetProductList(promoID, dt);
        }
    }
}
