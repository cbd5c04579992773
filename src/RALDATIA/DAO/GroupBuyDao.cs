/*
 * Reads and writes group-buy rows in the WEB_TUAN table through SqlHelper on the shop connection.
 * The list queries return raw DataTables, GetProductList turns the full table into GroupBuy
 * objects, and GetTuanInfo reads one row by column position into a GroupBuy. Inserts and full
 * updates pass parameter arrays to SqlHelper, while NOTE, DESCRIPTION and COMMENTS are written
 * only by the three single-column edit methods. Each method that takes an ID string checks it with
 * Verify.IsNumber first and returns null, 0 or false without querying when the check fails.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using RALDATIA.Common;
using System.Data.SqlClient;
using RALDATIA.Business;

namespace RALDATIA.DAO
{
    public class GroupBuyDao
    {


        public GroupBuyDao()
        {

        }

        /// <summary>
        /// 获取所有团购产品
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAllProduct()
        {
            // Returns every row with no filter or ordering, ended deals included; SORT and
            // COMMENTS are not selected, so objects built from this table lack them.
            string sqlStr = @"select ID,TITLE,SUBTITLE,NOTE,DESCRIPTION,VPRICE,PRICE,START_TIME,END_TIME,SALE_COUNT,MAX_COUNT,DEFAULT_COUNT ,IMAGE ,DETAIL_IMAGE ,PRODUCT_ID from WEB_TUAN ";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, System.Data.CommandType.Text, sqlStr);
        }
        /// <summary>
        /// 获取团购产品列表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetTuanListNow()
        {
            // The clock is read once, so both date bounds come from the same moment.
            DateTime dt = System.DateTime.Now;

            // Dates are cut to the day, so both bounds are midnights: a deal is listed only if it
            // started by midnight today and ends at or after midnight tomorrow. A deal ending at
            // some hour later today is left out even while running, and one starting at noon today
            // waits until tomorrow.
            string sqlStr = "select ID,TITLE,SUBTITLE,NOTE,DESCRIPTION,VPRICE,PRICE,START_TIME,END_TIME,SALE_COUNT"
                          + ",MAX_COUNT,DEFAULT_COUNT ,IMAGE ,DETAIL_IMAGE ,PRODUCT_ID from WEB_TUAN where START_TIME<='"
                          + dt.ToString("yyyy-MM-dd") + "' and END_TIME>='" + dt.AddDays(1).ToString("yyyy-MM-dd") + "'";
            // Rows come back in SORT order; rows with equal SORT have no set order.
            sqlStr += " order BY SORT";

            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, System.Data.CommandType.Text, sqlStr);
        }
        /// <summary>
        /// 获取团购产品历史列表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetTuanListHistory()
        {
            DateTime dt = System.DateTime.Now;

            // Takes every deal whose end is before midnight tomorrow, so one ending at any hour
            // today appears here even before it ends. On the same day this list and GetTuanListNow
            // do not overlap, since one needs END_TIME before that midnight and the other at or
            // after it. No ORDER BY is given.
            string sqlStr = "select ID,TITLE,SUBTITLE,NOTE,DESCRIPTION,VPRICE,PRICE,"
                          + "START_TIME,END_TIME,SALE_COUNT";
                          sqlStr+=",MAX_COUNT,DEFAULT_COUNT ,IMAGE ,DETAIL_IMAGE,PRODUCT_ID"
                         + " from WEB_TUAN where  END_TIME<'" + dt.AddDays(1).ToString("yyyy-MM-dd") + "'";

            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, System.Data.CommandType.Text, sqlStr);
        }

        /// <summary>
        /// Turns GetAllProduct's table into GroupBuy objects, giving an empty list when the table
        /// is null or has no rows.
        /// </summary>
        public static List<GroupBuy> GetProductList()
        {
            DataTable dt = GetAllProduct();

            // Keyed by the ID text; Add throws ArgumentException when two rows share an ID, so IDs
            // must be unique for this method to return.
            IDictionary<string, GroupBuy> dict = new Dictionary<string, GroupBuy>();

            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    GroupBuy temp = new GroupBuy();
                    // A NULL ID prints as empty text, and int.Parse then throws FormatException.
                    temp.ID = int.Parse(dt.Rows[i]["ID"].ToString());
                    temp.Title = dt.Rows[i]["TITLE"].ToString();
                    temp.SubTitle = dt.Rows[i]["SUBTITLE"].ToString();
                    temp.Note = dt.Rows[i]["NOTE"].ToString();
                    temp.Description = dt.Rows[i]["DESCRIPTION"].ToString();
                    // A NULL price leaves Price unset; a non-null value is unboxed straight to
                    // decimal, which needs the column to hold decimals.
                    if (dt.Rows[i]["PRICE"] != DBNull.Value)
                    {
                        temp.Price = (decimal)dt.Rows[i]["PRICE"];
                    }
                    if (dt.Rows[i]["VPRICE"] != DBNull.Value)
                    {
                        temp.VPrice = (decimal)dt.Rows[i]["VPRICE"];
                    }
                    // Convert throws InvalidCastException on DBNull, so START_TIME, END_TIME and
                    // the three count columns must be non-null, unlike the text columns, where
                    // ToString turns NULL into empty text.
                    temp.StartTime = Convert.ToDateTime(dt.Rows[i]["START_TIME"]);
                    temp.EndTime = Convert.ToDateTime(dt.Rows[i]["END_TIME"]);
                    temp.SaleCount = Convert.ToInt32(dt.Rows[i]["SALE_COUNT"]);
                    temp.MaxCount = Convert.ToInt32(dt.Rows[i]["MAX_COUNT"]);
                    temp.DefaultCount = Convert.ToInt32(dt.Rows[i]["DEFAULT_COUNT"]);
                    temp.SmallImg = dt.Rows[i]["IMAGE"].ToString();
                    temp.BigImg = dt.Rows[i]["DETAIL_IMAGE"].ToString();
                    temp.ProductID = dt.Rows[i]["PRODUCT_ID"].ToString();
                    dict.Add(temp.ID.ToString(), temp);
                }
            }


            return dict.Values.ToList();
        }

        /// <summary>
        /// 发布团购
        /// </summary>
        /// <param name="tuan"></param>
        /// <returns></returns>
        public static bool AddProdTuan(GroupBuy tuan)
        {
            // Parameter names match WEB_TUAN columns. NOTE, DESCRIPTION and COMMENTS are not set
            // here; EditProductNote, EditProductDesc and EditProductComm write them.
            SqlParameter[] param = {
                               new SqlParameter("TITLE",tuan.Title),
                               new SqlParameter("SUBTITLE",tuan.SubTitle),                              
                               new SqlParameter("VPRICE",tuan.VPrice),  
                               new SqlParameter("PRICE",tuan.Price),  
                               new SqlParameter("START_TIME",tuan.StartTime),
                               new SqlParameter("END_TIME",tuan.EndTime),   
                               new SqlParameter("CREATE_TIME",tuan.CreateTime),
                               new SqlParameter("CREATE_USER",tuan.CreateUser), 
                               new SqlParameter("SALE_COUNT",tuan.SaleCount), 
                               new SqlParameter("MAX_COUNT",tuan.MaxCount),  
                               new SqlParameter("DEFAULT_COUNT",tuan.DefaultCount),
                               new SqlParameter("IMAGE",tuan.SmallImg),  
                               new SqlParameter("DETAIL_IMAGE",tuan.BigImg),  
                               new SqlParameter("PRODUCT_ID",tuan.ProductID),  
                               new SqlParameter("Sort",tuan.Sort)
                              };

            return SqlHelper.ExecuteInsert("WEB_TUAN", param) > 0;
        }

        /// <summary>
        /// 获取单个专场的结果集
        /// </summary>
        /// <param name="tuanID"></param>
        /// <returns></returns>
        public static GroupBuy GetTuanInfo(string tuanID)
        {

            // Only an ID that Verify.IsNumber accepts reaches the query; otherwise null comes
            // back, the same result as an ID with no row.
            if (!Verify.IsNumber(tuanID)) return null;

            // Fields are read below by position, so this column order must stay in step with
            // ordinals 0 to 16.
            string sqlStr = "select ID,TITLE,SUBTITLE,NOTE,DESCRIPTION,VPRICE,PRICE,START_TIME,END_TIME,SALE_COUNT,MAX_COUNT";
            sqlStr += @",DEFAULT_COUNT ,IMAGE,DETAIL_IMAGE,PRODUCT_ID,sort,COMMENTS from WEB_TUAN where ID=" + tuanID;
            using (SqlDataReader sdr = SqlHelper.ExecuteReader(SqlHelper.SHOP_CONN_STR, CommandType.Text, sqlStr))
            {
                GroupBuy result = null;
                if (sdr.Read())
                {
                    result = new GroupBuy();
                    result.ID = sdr.GetInt32(0);
                    // GetString and GetDecimal throw on NULL. Only NOTE, DESCRIPTION, the image
                    // columns and PRODUCT_ID are read with "as string", so a NULL in those is
                    // allowed and reads as null.
                    result.Title = sdr.GetString(1);
                    result.SubTitle = sdr.GetString(2);
                    result.Note = sdr[3] as string;
                    result.Description = sdr[4] as string;
                    result.VPrice = sdr.GetDecimal(5);
                    result.Price = sdr.GetDecimal(6);
                    result.StartTime = sdr.GetDateTime(7);
                    result.EndTime = sdr.GetDateTime(8);
                    result.SaleCount = sdr.GetInt32(9);
                    result.MaxCount = sdr.GetInt32(10);
                    result.DefaultCount = sdr.GetInt32(11);
                    result.SmallImg = sdr[12] as string;
                    result.BigImg = sdr[13] as string;
                    result.ProductID = sdr[14] as string;

                    // A NULL SORT becomes 0, while a NULL COMMENTS leaves Comments unset.
                    if (sdr.IsDBNull(15))
                    {
                        result.Sort = 0;
                    }
                    else
                    {
                        result.Sort = sdr.GetInt32(15);
                    }
                    if (!sdr.IsDBNull(16))
                    {
                        result.Comments = sdr.GetString(16);
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// 更新团购
        /// </summary>
        /// <param name="tuan"></param>
        /// <returns></returns>
        public static bool UpdateProdTuan(GroupBuy tuan)
        {

            // Writes every column AddProdTuan writes except CREATE_TIME and CREATE_USER, with
            // UPDATE_TIME and UPDATE_USER in their place; note, description and comments keep
            // their stored values.
            SqlParameter[] param = {
                               new SqlParameter("TITLE",tuan.Title),
                               new SqlParameter("SUBTITLE",tuan.SubTitle),                              
                               new SqlParameter("VPRICE",tuan.VPrice),  
                               new SqlParameter("PRICE",tuan.Price),  
                               new SqlParameter("START_TIME",tuan.StartTime),
                               new SqlParameter("END_TIME",tuan.EndTime), 
                               new SqlParameter("UPDATE_TIME",tuan.UpdateTime),
                               new SqlParameter("UPDATE_USER",tuan.UpdateUser),
                               new SqlParameter("SALE_COUNT",tuan.SaleCount),  
                               new SqlParameter("MAX_COUNT",tuan.MaxCount),  
                               new SqlParameter("DEFAULT_COUNT",tuan.DefaultCount),
                               new SqlParameter("IMAGE",tuan.SmallImg),  
                               new SqlParameter("DETAIL_IMAGE",tuan.BigImg),  
                               new SqlParameter("PRODUCT_ID",tuan.ProductID),  
                               new SqlParameter("Sort",tuan.Sort) 
                              };

            // The row is chosen by the int tuan.ID, and the result is true only if some row
            // changed, so an ID with no row gives false.
            return SqlHelper.ExecuteUpdate("WEB_TUAN", param, "ID=" + tuan.ID) > 0;
        }

		/// <summary>
		/// Replaces DESCRIPTION alone and returns SqlHelper's count of affected rows, or 0 for a
		/// rejected ID, so callers cannot tell a rejected ID from a missing row.
		/// </summary>
		public static int EditProductDesc(string tuanID, string prodDesc)
		{
            if (!Verify.IsNumber(tuanID))
            {
                return 0;
            }

			SqlParameter[] param = {
                                       new SqlParameter("DESCRIPTION", prodDesc)
                                   };

			return SqlHelper.ExecuteUpdate("WEB_TUAN", param, "ID=" + tuanID);
		}
        /// <summary>
        /// Same pattern as EditProductDesc, writing COMMENTS, which GetTuanInfo reads back as
        /// Comments.
        /// </summary>
        public static int EditProductComm(string tuanID, string prodComm)
        {
            if (!Verify.IsNumber(tuanID))
            {
                return 0;
            }

            SqlParameter[] param = {
                                       new SqlParameter("COMMENTS", prodComm)
                                   };

            return SqlHelper.ExecuteUpdate("WEB_TUAN", param, "ID=" + tuanID);
        }
		public static int EditProductNote(string tuanID, string note)
		{
            if (!Verify.IsNumber(tuanID))
            {
                return 0;
            }

			SqlParameter[] param = {
                                       new SqlParameter("NOTE", note)
                                   };

			return SqlHelper.ExecuteUpdate("WEB_TUAN", param, "ID=" + tuanID);
		}

        /// <summary>
        /// 更新团购销量
        /// </summary>
        /// <param name="tuanID"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static bool AddSaleCount(string tuanID, int count)
        {
            if (!Verify.IsNumber(tuanID))
            {
                return false;
            }

            // The increment runs inside the UPDATE, so it adds to the stored count, not to a value
            // read earlier. A count of 3 gives SALE_COUNT=SALE_COUNT+3; a negative count lowers
            // the total, and nothing compares the result with MAX_COUNT.
            string sqlStr = "UPDATE WEB_TUAN SET SALE_COUNT=SALE_COUNT+" + count + " WHERE ID=" + tuanID;
            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, System.Data.CommandType.Text, sqlStr) > 0;
        }
        /// <summary>
        /// 废弃团购
        /// </summary>
        /// <param name="tuanID"></param>
        public static bool DelTuanProduct(string tuanID)
        {
            if (!Verify.IsNumber(tuanID))
            {
                return false;
            }

            // Deletes the row outright, so the deal also drops out of the history list; false
            // means no row had that ID.
            string sqlStr = "DELETE WEB_TUAN WHERE ID=" + tuanID;

            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, System.Data.CommandType.Text, sqlStr) > 0;
        }

    }
}
