/*
 * Adds a positive click count to the COUNT column of one WEB_EDM row through SqlHelper on the shop
 * connection, and reports whether any row was updated.
 */
using System.Data;
using RALDATIA.Common;
namespace RALDATIA.DAO
{
    /// <summary>
    /// Edm 数据操作
    /// </summary>
    public class EdmDao
    {
        public EdmDao()
        {
        }

        /// <summary>
        /// 添加点击数
        /// </summary>
        /// <param name="edmID"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static bool AddEdmCount(int edmID, int count)
        {
            // A zero or negative count returns false without touching the database.
            if (count <= 0) return false;
            string sql = "UPDATE WEB_EDM SET COUNT+="+count+"  WHERE EDM_ID=" + edmID;
            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql) > 0;
        }
    }
}
