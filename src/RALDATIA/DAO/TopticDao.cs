/*
 * Reads and writes WEB_TOPTIC topic rows through SqlHelper. It covers creating, updating and
 * deleting a topic, its title and time window, its top content, and its data column, which holds a
 * JSON list of TopticItem. GetToptic reads a whole row, deserializes the data with
 * JavaScriptSerializer and sorts the items by Sort. SaveTopticContent writes that JSON back as a
 * single string. The single-column readers return null when no row matches or the value is NULL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Data;
using RALDATIA.Common;

namespace RALDATIA.DAO
{
    /// <summary>
    /// 专题DAO
    /// </summary>
    public class TopticDao
    {
        /// <summary>
        /// 表名。
        /// </summary>
        private static string TABLE_NAME = "WEB_TOPTIC";

        /// <summary>
        /// Overwrites TOP_CONTENT only and returns the number of rows affected.
        /// </summary>
        public static int EditTopticContent(int topticID, string description)
        {
            SqlParameter[] param = new SqlParameter[]
            {
                new SqlParameter("TOP_CONTENT", description)
            };
            return SqlHelper.ExecuteUpdate("web_toptic", param, "toptic_id=" + topticID);
        }
        /// <summary>
        /// 获得专题数据。
        /// </summary>
        /// <param name="topticID"></param>
        /// <returns></returns>
        public static string GetTopticData(int topticID)
        {
            // Issues the same query as GetTopticContent at the end of the class.
            string sql = "select data from web_toptic where TOPTIC_ID=" + topticID;
            return SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql) as string;
        }
        /// <summary>
        /// 根据Title(专题Key)获得Data。
        /// </summary>
        /// <param name="topticKey"></param>
        /// <returns></returns>
        public static string GetTopticContentByKey(string topticKey)
        {
            // The key passes through Verify.GetSafeString and is then bound as a parameter. A null
            // key binds DBNull, and with the default ANSI_NULLS setting "title = NULL" matches no
            // row, so the result is null.
            topticKey = Verify.GetSafeString(topticKey);
            string sql = "select data from web_toptic where title=@title";
            return SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql, new SqlParameter("@title", (object)topticKey ?? DBNull.Value)) as string;
        }
        /// <summary>
        /// 保存专题内容。
        /// </summary>
        /// <param name="topticContent">topticContent为json序列化的专题数据集合。</param>
        /// <returns></returns>
        public static int SaveTopticContent(int topticID, string topticContent)
        {
            // Replaces the whole data column. The string should be a JSON list of TopticItem, or
            // GetToptic's deserialization will fail.
            SqlParameter[] param = new SqlParameter[] {                
                new SqlParameter("DATA", topticContent) 
            };
            return SqlHelper.ExecuteUpdate(TABLE_NAME, param, "TOPTIC_ID=" + topticID);
        }
        /// <summary>
        /// 添加新专题。
        /// </summary>
        /// <param name="topticName"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public static int AddToptic(string topticName, string startTime, string endTime)
        {
            // Start and end times go in as strings for SQL Server to convert. ADD_TIME is the
            // local time of the insert, and the result is whatever ExecuteInsert returns.
            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("TITLE", topticName), 
                    new SqlParameter("START_TIME", startTime),
                    new SqlParameter("END_TIME", endTime),
                    new SqlParameter("ADD_TIME", DateTime.Now)
            };
            return SqlHelper.ExecuteInsert(TABLE_NAME, param);
        }
        /// <summary>
        /// 修改专题
        /// </summary>
        /// <param name="topticID"></param>
        /// <param name="topticName"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public static int UpdateToptic(int topticID, string topticName, string startTime, string endTime)
        {
            // ADD_TIME is also reset here, so the CreateTime read later reflects the last update
            // rather than the creation.
            SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter("TITLE", topticName), 
                    new SqlParameter("START_TIME", startTime),
                    new SqlParameter("END_TIME", endTime),
                    new SqlParameter("ADD_TIME", DateTime.Now)
            };
            return SqlHelper.ExecuteUpdate(TABLE_NAME, param, " TOPTIC_ID=" + topticID);
        }
        /// <summary>
        /// 获得专题。
        /// </summary>
        /// <param name="topticID"></param>
        /// <returns></returns>
        public static Model.Toptic GetToptic(int topticID)
        {
            // Column ordinals are 0 title, 1 top_content, 2 data, 3 start_time, 4 end_time and 5
            // add_time. The reads below depend on that order.
            string sql = "select title,top_content,data,start_time,end_time,add_time from " + TABLE_NAME + " where toptic_id=" + topticID;
            using (SqlDataReader dr = SqlHelper.ExecuteReader(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql))
            {
                Model.Toptic toptic = null;
                if (dr.Read())
                {
                    toptic = new Model.Toptic();
                    // Title and top content are read without a NULL check, so a NULL in either
                    // throws. The three times are guarded and keep their defaults when NULL.
                    toptic.Title = dr.GetString(0);
                    toptic.TopContent = dr.GetString(1);
                    if (!dr.IsDBNull(3)) toptic.StartTime = dr.GetDateTime(3);
                    if (!dr.IsDBNull(4)) toptic.EndTime = dr.GetDateTime(4);
                    if (!dr.IsDBNull(5)) toptic.CreateTime = dr.GetDateTime(5);
                    if (!(dr.IsDBNull(2)))
                    {
                        var json = dr.GetString(2);
                        System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
                        // Invalid JSON makes Deserialize throw. A null result leaves the list null
                        // and unsorted.
                        List<TopticItem> itemList = ser.Deserialize(json, typeof(List<TopticItem>)) as List<TopticItem>;
                        if (itemList != null)
                        {
                            // Sorts in ascending Sort order: items with 3, 1, 2 come out as 1, 2,
                            // 3. List.Sort is not stable, so items with equal Sort values may swap
                            // places.
                            itemList.Sort(delegate(TopticItem a, TopticItem b)
                            {
                                return a.Sort.CompareTo(b.Sort);
                            });
                        }
                        // When the data column is NULL this line is skipped and TopticItemList
                        // keeps its default.
                        toptic.TopticItemList = itemList;
                    }
                }
                return toptic;
            }
        }
        /// <summary>
        /// 删除专题
        /// </summary>
        /// <returns></returns>
        public static int DeleteToptic(int topticID)
        {
            // Returns the number of rows deleted, which is 0 for an unknown ID.
            string sql = "delete " + TABLE_NAME + " where TOPTIC_ID=" + topticID;
            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }

        public static string GetTopContent(int topticID)
        {
            string sql = "select top_content from web_toptic where toptic_id=" + topticID;
            return SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql) as string;
        }
        public static string GetTopticContent(int topticID)
        {
            string sql = "select data from web_toptic where toptic_id=" + topticID;
            return SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql) as string;
        }
    }
}
