/*
 * Reads and writes rows of WEB_UNIFORM_PRODUCT through SqlHelper. It adds, updates, deletes and
 * reads an entry's name, value, limit and date window, and stores its PRODUCT_LIST as an opaque
 * JSON string. GetAllProductGroup lists the entries whose window covers today. Boolean results
 * mean at least one row was affected.
 */
using System;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using RALDATIA.Common;
using System.Data;

namespace RALDATIA.DAO
{
    /// <summary>
    /// 统一定价数据库操作类
    /// </summary>
    public class UniformDao
    {

        public UniformDao()
        { }

        public static bool AddUniform(decimal price, DateTime starttime, DateTime endtime, int limitCount, string name)
        {
            SqlParameter[] param = new SqlParameter[]
            {
                new SqlParameter("NAME", name),
                new SqlParameter("VALUE", price),
                new SqlParameter("START_TIME", starttime),
                new SqlParameter("END_TIME", endtime),
                new SqlParameter("LIMITED_COUNT", limitCount)

            };

            return SqlHelper.ExecuteInsert("WEB_UNIFORM_PRODUCT", param) > 0;
        }

        public static DataTable GetInformation(int id)
        {
            // Returns the NAME, VALUE, LIMITED_COUNT, START_TIME and END_TIME columns, with no row
            // when the ID does not match.
            string sql = "select NAME, VALUE,LIMITED_COUNT, START_TIME, END_TIME from WEB_UNIFORM_PRODUCT where id=" + id;

            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }

        public static bool UpdateInformation(decimal price, DateTime starttime, DateTime endtime, int limitCount, int id, string name)
        {
            SqlParameter[] param = new SqlParameter[]
            {
                new SqlParameter("NAME", name),
                new SqlParameter("VALUE", price),
                new SqlParameter("START_TIME", starttime),
                new SqlParameter("END_TIME", endtime),
                    new SqlParameter("LIMITED_COUNT", limitCount)
            };

            return SqlHelper.ExecuteUpdate("WEB_UNIFORM_PRODUCT", param, "ID=" + id) > 0;
        }

        public static string GetContentList(int ID)
        {
            string sql = "select PRODUCT_LIST from WEB_UNIFORM_PRODUCT where id= " + ID;
            // Returns null when no row matches or PRODUCT_LIST is NULL.
            return SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql) as string;
        }

        /// <summary>
        /// 保存jsonData。
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="jsonData"></param>
        /// <returns></returns>
        public static bool SavaContent(int ID, string jsonData)
        {
            SqlParameter[] param = new SqlParameter[] {                
                    new SqlParameter("PRODUCT_LIST",jsonData)
            };
            // Replaces the whole PRODUCT_LIST value with the given string.
            return SqlHelper.ExecuteUpdate("WEB_UNIFORM_PRODUCT", param, " id=" + ID) > 0;
        }

        /// <summary>
        /// 删除团购商品
        /// </summary>
        public static bool DelUniformProduct(int id)
        {
            string sql = "delete WEB_UNIFORM_PRODUCT where id=" + id;

            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql) > 0;
        }


        /// <summary>
        /// 获取所有有效期的团购商品
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAllProductGroup()
        {
            DateTime now = DateTime.Now;
            // Today is formatted as yyyy-MM-dd, which compares as midnight. An entry ending at
            // 08:00 today still appears after 08:00, and one starting at 09:00 today does not
            // appear until tomorrow.
            string sql = "select ID, NAME, VALUE,LIMITED_COUNT, START_TIME, END_TIME,PRODUCT_LIST from WEB_UNIFORM_PRODUCT where END_TIME>='" + now.ToString("yyyy-MM-dd") + "' and  START_TIME<='" + now.ToString("yyyy-MM-dd") + "'";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }
    }
}
