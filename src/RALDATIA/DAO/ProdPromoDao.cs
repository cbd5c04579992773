/*
 * Reads and writes rows of WEB_PROD_PROMOTION through SqlHelper on SHOP_CONN_STR. It covers a
 * promotion's header fields, the IDs of promotions of one type, and the PRODUCT_LIST column, which
 * stores a DataTable as JSON. SetProductList serializes with Json.Obj2JSON, and GetProductList
 * reverses it with Json.fromJSON. A NULL column gives an empty table with the PRODUCT_ID, PRICE
 * and SORT columns. Boolean results mean at least one row was affected.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using RALDATIA.Common;
using RALDATIA.Model;

namespace RALDATIA.DAO
{
    /// <summary>
    /// 限时抢购数据库操作类
    /// </summary>
    public class ProdPromoDao
    {
        /// <summary>
        /// 添加
        /// </summary>
        public static bool AddProdPromotion(int type, string title, DateTime starttime, DateTime endtime, int limit, bool availability)
        {
            // Each parameter is named after the column it fills, matching the columns read back in
            // GetProdPromotion.
            SqlParameter[] param = new SqlParameter[]
            {
                new SqlParameter("TYPE", type),
                new SqlParameter("TITLE", title),
                new SqlParameter("START_TIME", starttime),
                new SqlParameter("END_TIME", endtime),
                new SqlParameter("LIMITED_SUM", limit),
                new SqlParameter("IS_VALID", availability)
            };

            return SqlHelper.ExecuteInsert("WEB_PROD_PROMOTION", param) > 0;
        }

        public static bool DelPromProduct(string productID)
        {
            // A non-numeric ID returns false without reaching the database.
            if (!Verify.IsNumber(productID))
            {
                return false;
            }
            string sql = "delete WEB_PROD_PROMOTION where PROMOTION_ID=" + productID;

            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql) > 0;
        }

        public static ProdPromoInfo GetProdPromotion(int promoID)
        {
            string sql = "select TYPE,TITLE,START_TIME,END_TIME,LIMITED_SUM,IS_VALID from WEB_PROD_PROMOTION where PROMOTION_ID=" + promoID;

            using (SqlDataReader dr = SqlHelper.ExecuteReader(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql))
            {
                ProdPromoInfo promo = null;
                // Returns null when no row matches. Fields are read by ordinal in the select's
                // column order, so changing the column list means changing the indexes. A NULL in
                // any of these columns makes its typed getter throw.
                if (dr.Read())
                {
                    promo = new ProdPromoInfo();
                    promo.TYPE = dr.GetInt32(0);
                    promo.TITLE = dr.GetString(1);
                    promo.START_TIME = dr.GetDateTime(2);
                    promo.END_TIME = dr.GetDateTime(3);
                    promo.LIMITED_SUM = dr.GetInt32(4);
                    promo.IS_VALID = dr.GetBoolean(5);
                }

                return promo;
            }
        }

        /// <summary>
        /// 获得某一类型的所有促销编号
        /// </summary>
        public static DataTable GetProdPromotionIDs(int type)
        {
            string sql = "select PROMOTION_ID from WEB_PROD_PROMOTION where TYPE=@TYPE";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql, new SqlParameter("TYPE", type));
        }

        /// <summary>
        /// 修改促销信息
        /// </summary>
        public static bool UpdateProdPromotion(int promoID, int type, string title, DateTime starttime, DateTime endtime, int limit, bool availability)
        {
            SqlParameter[] param = new SqlParameter[]
            {
                new SqlParameter("TYPE", type),
                new SqlParameter("TITLE", title),
                new SqlParameter("START_TIME", starttime),
                new SqlParameter("END_TIME", endtime),
                new SqlParameter("LIMITED_SUM", limit),
                new SqlParameter("IS_VALID", availability)
            };

            return SqlHelper.ExecuteUpdate("WEB_PROD_PROMOTION", param, "PROMOTION_ID=" + promoID) > 0;
        }

        /// <summary>
        /// 获得商品列表
        /// </summary>
        public static DataTable GetProductList(int promoID)
        {
            string sql = "select PRODUCT_LIST from WEB_PROD_PROMOTION where promotion_id=" + promoID;
            // ExecuteScalar gives null when no row matches and DBNull when the column is NULL. So
            // a missing promotion returns null and an empty list returns an empty table.
            object list = SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
            if (list != null)
            {
                if (list is DBNull)
                {
                    return GetEmptyProdDt();
                }
                // The "as" cast gives null if the JSON does not turn into a DataTable.
                return Json.fromJSON((string)list) as DataTable;
            }
            return null;
        }

        /// <summary>
        /// 设置商品列表。
        /// </summary>
        public static bool SetProductList(int promoID, DataTable prodList)
        {
            // Replaces the whole stored list. To change one item, read the table, edit it and
            // write it all back.
            var json = Json.Obj2JSON(prodList);
            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("PRODUCT_LIST", json)
            };
            return SqlHelper.ExecuteUpdate("WEB_PROD_PROMOTION", param, "promotion_id=" + promoID) > 0;
        }

        /// <summary>
        /// 获得空的促销商品集合。
        /// </summary>
        /// <returns></returns>
        static DataTable GetEmptyProdDt()
        {
            // These column names and types are the shape an empty list takes, and they should
            // match the tables stored by SetProductList.
            return new DataTable
            {
                Columns = { { "PRODUCT_ID", typeof(string) }, { "PRICE", typeof(decimal) }, { "SORT", typeof(int) } }
            };
        }
    }
}
