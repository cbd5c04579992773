/*
 * Reads and writes the WEB_TIER_PRICE table, where each row is keyed by PRODUCT_ID and holds a
 * validity window, a PRICE_LIST JSON string and create/update audit columns. Every method taking a
 * product ID first checks it with Verify.IsProductID and returns null or false when it fails.
 * AddProduct and UpdateProduct manage the window, SavaContent and GetContentList the JSON, and
 * LoadAllTierPrice returns the rows whose window covers the current time, which PromotionOp
 * parses.
 */
using System.Data;
using System.Data.SqlClient;
using RALDATIA.Common;
using RALDATIA.Model;
using System;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.Configuration;

namespace RALDATIA.DAO
{
    /// <summary>
    /// Summary description for LadderPrice
    /// </summary>
    public class LadderPriceDao
    {
        public LadderPriceDao()
        { 
        }

        #region 获取商品的列表信息
        /// <summary>
        /// 根据指定的ID，获取价格列表.
        /// </summary>
        /// <param name="ID">ID</param>
        /// <returns>返回各个字段的列表。 价格，次数，备注</returns>
        public static string GetContentList(string ID)
        {
            //获取各个价格描述信息 
            //1.验证是否为合法ID
            if (!Verify.IsProductID(ID))
                return null;

            string strSql = "select PRICE_LIST from WEB_TIER_PRICE where PRODUCT_ID= @PRODUCT_ID";
            // ExecuteScalar yields null when no row matches, and "as string" also turns a NULL
            // column into null.
            object obj = SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, strSql, new SqlParameter("@PRODUCT_ID", ID));
            if (obj != null) return obj as string;
            else return null;
        }
        #endregion

        /// <summary>
        /// 保存指定ID的商品的阶梯价格名称JSON字符串.
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="jsonData"></param>
        /// <returns></returns>
        public static bool SavaContent(string ID, string jsonData)
        {
            if (!Verify.IsProductID(ID)) //验证是否为合法ID
                return false;
            SqlParameter[] sps = new SqlParameter[] { new SqlParameter("PRICE_LIST", jsonData) };
            // The where clause embeds ID as text and is only reached after Verify.IsProductID
            // accepts it; the result is true when at least one row changed.
            return SqlHelper.ExecuteUpdate("WEB_TIER_PRICE", sps, " PRODUCT_ID='" + ID + "'") > 0;
        }

            /// <summary>
        /// 获取阶梯价格的管理信息
        /// GetInformation
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static DataTable GetInformation(string id)
        {
            if (!Verify.IsProductID(id)) //验证是否为合法ID
                return null;
            // Returns only the validity window, not the price list.
            string strSql = "select START_TIME, END_TIME from WEB_TIER_PRICE where PRODUCT_ID=@PRODUCT_ID";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, strSql, new SqlParameter("@PRODUCT_ID", id));
        }

        /// <summary>
        /// 删除指定的阶梯价格
        /// DelProduct
        /// </summary>
        /// <param name="id"></param>
        public static bool DelProduct(string id)
        {
            if (!Verify.IsProductID(id)) //验证是否为合法ID
                return false;
            string strSql = "delete WEB_TIER_PRICE where PRODUCT_ID=@PRODUCT_ID";
            return (SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, strSql, new SqlParameter("@PRODUCT_ID", id)) > 0);
        }

        /// <summary>
        /// 判断指定ID的商品是否已经纳入阶梯价格
        /// CheckIsExist
        /// </summary>
        /// <param name="prodcutID"></param>
        /// <returns></returns>
        public static bool CheckProdExits(string prodcutID)
        {
            if (!Verify.IsProductID(prodcutID)) //验证是否为合法ID
                return false;
            string strSql = "select count(PRODUCT_ID) from WEB_TIER_PRICE where PRODUCT_ID=@PRODUCT_ID";
            // count() returns an int, so the cast gives the number of rows for this product.
            return (int)SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, System.Data.CommandType.Text, strSql, new SqlParameter("@PRODUCT_ID", prodcutID)) > 0;
        }

        /// <summary>
        /// Inserts a row without PRICE_LIST, so the product has no tiers until SavaContent stores
        /// the JSON.
        /// </summary>
        public static bool AddProduct(string prodcutID, DateTime starttime, DateTime endtime, string username)
        {
            if (!Verify.IsProductID(prodcutID)) //验证是否为合法ID
                return false;
            SqlParameter[] parm = new SqlParameter[] { 
                new SqlParameter("PRODUCT_ID", prodcutID),
                new SqlParameter("START_TIME", starttime) ,
                new SqlParameter("END_TIME", endtime),
                new SqlParameter("CREATE_USER", username),
                new SqlParameter("CRATE_TIME", DateTime.Now) 
            };
            // ExecuteInsertNoIdentity returns a count, and any positive count means the row was
            // inserted.
            return SqlHelper.ExecuteInsertNoIdentity("WEB_TIER_PRICE", parm) > 0;
        }

        public static bool UpdateProduct(string prodcutID, DateTime starttime, DateTime endtime, string username)
        {
            if (!Verify.IsProductID(prodcutID)) //验证是否为合法ID
                return false;
            SqlParameter[] parm = new SqlParameter[] {
                new SqlParameter("START_TIME", starttime),
                new SqlParameter("END_TIME", endtime),
                new SqlParameter("UPDATE_USER", username),
                new SqlParameter("UPDATE_TIME", DateTime.Now) 
            };
            // Updates only the window and audit columns, leaving PRICE_LIST as it was.
            return SqlHelper.ExecuteUpdate("WEB_TIER_PRICE", parm, " PRODUCT_ID='" + prodcutID + "'") > 0;
        }

        /// <summary>
        /// 加载所有当前生效的阶梯价格信息/
        /// LoadAllTierPrice
        /// </summary>
        public static DataTable LoadAllTierPrice()
        {
            // PRODUCT_ID and PRICE_LIST are the columns PromotionOp.InitTierPrice reads.
            string strSql = "select PRODUCT_ID ,START_TIME,END_TIME,CRATE_TIME ,CREATE_USER,PRICE_LIST ";
            // The current time is embedded to the minute, and with both bounds inclusive a row is
            // active from start_time through end_time.
            strSql += "from WEB_TIER_PRICE where  start_time<='" + DateTime.Now.ToString("yyy-MM-dd HH:mm") + "'"; //起始时间很重要.
            strSql += " and end_time>='" + DateTime.Now.ToString("yyy-MM-dd HH:mm") + "'";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, strSql);
        }
    }
}
