/*
 * Stores and reads promotional prices in the WEB_PROMOTION table, one or more rows per product,
 * each with a type, a value and a start and end time. Writes check the product ID, and the add and
 * update also check the time range and value, before touching the database; all three report
 * success as a positive affected-row count. Reads select rows whose window contains the current
 * time, comparing against the local clock. The per-product price read returns decimal.MaxValue
 * when nothing is active, and the bulk read keeps the lowest active value for each product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDATIA.Common;
using System.Data.SqlClient;
using System.Data;

namespace RALDATIA.DAO
{
    public class PromotionDao
    {
        /// <summary>
        /// 创建提交的信息
        /// </summary>
        /// <param name="prodID"></param>
        /// <param name="userName"></param>
        /// <param name="promType"></param>
        /// <returns></returns>
        public static bool AddProductPromotion(string prodID, DateTime startTime, DateTime endTime, decimal value,string userName,int promType)
        {
            // Refused when the product id is not a number, the end comes before the start or the
            // value is not positive.
            if (!Verify.IsNumber(prodID) || startTime > endTime || value <= 0)
            {
                return false;
            }
            // Only types 0 and 1 have names; any other type is stored with an empty name.
            string promName = GetPromName(promType);
            // Parameter names carry no @ and match the WEB_PROMOTION column names used in this
            // class's SQL. CREATE_TIME takes the local clock at the moment of the call.
            SqlParameter[] parm ={
                                     new SqlParameter("PRODUCT_ID",prodID),
                                     new SqlParameter("PROMOTION_NAME",promName),
                                     new SqlParameter("PROMOTION_TYPE",promType),
                                     new SqlParameter("END_TIME",endTime),
                                     new SqlParameter("START_TIME",startTime),
                                     new SqlParameter("PROMOTION_VALUE",value),
                                     new SqlParameter("CREATE_TIME",DateTime.Now),
                                     new SqlParameter("ADD_USER",userName),

                                 };
            return SqlHelper.ExecuteInsertNoIdentity("WEB_PROMOTION", parm) >0;

        }

        private static string GetPromName(int promType)
        {
            string returnPromName = string.Empty;
            if (promType == 0)
            {
                returnPromName = "促销_特价";
            }
            else if (promType == 1)
            {
                returnPromName = "促销_限时特价";
            }
            return returnPromName;
        }

        /// <summary>
        /// 更新提交的信息
        /// </summary>
        /// <param name="prodID"></param>
        /// <param name="userName"></param>
        /// <param name="promType"></param>
        /// <returns></returns>
        public static bool UpdateProductPromotion(string prodID, DateTime startTime, DateTime endTime, decimal value, string userName, int promType)
        {
            // Uses the same checks as AddProductPromotion.
            if (!Verify.IsNumber(prodID) || startTime > endTime || value <= 0)
            {
                return false;
            }
            string promName = GetPromName(promType);
            // PRODUCT_ID, ADD_USER and CREATE_TIME are not in this list, so they keep their stored
            // values; UPDATE_TIME takes the local clock.
            SqlParameter[] parm ={                        
                                     new SqlParameter("PROMOTION_NAME",promName),
                                     new SqlParameter("PROMOTION_TYPE",promType),
                                     new SqlParameter("END_TIME",endTime),
                                     new SqlParameter("START_TIME",startTime),
                                     new SqlParameter("PROMOTION_VALUE",value),
                                     new SqlParameter("UPDATE_TIME",DateTime.Now),
                                     new SqlParameter("UPDAER_USER",userName),

                                 };
            // The condition matches every row of the product, so all its promotion rows, of
            // whatever type, get the same values. Single quotes in the id are doubled before it
            // goes inside the quoted literal, and a null id becomes an empty string.
            return SqlHelper.ExecuteUpdate("WEB_PROMOTION", parm,"PRODUCT_ID='"+(prodID ?? string.Empty).Replace("'", "''")+"'") > 0;

        }


        /// <summary>
        /// 检测是否存在，如果存在返回true
        /// </summary>
        /// <param name="prodID"></param>
        /// <returns></returns>
        public static bool CheckExist(string prodID)
        {
            // A non-numeric id returns false without a query, the same result as an id with no
            // row.
            if (!Verify.IsNumber(prodID))
            {
                return false;
            }
            SqlParameter[] sqlParams ={
                                       new SqlParameter("PRODUCT_ID",prodID),
                               };
            return SqlHelper.CheckExist("WEB_PROMOTION", sqlParams);
        }



        /// <summary>
        /// 删除以产品为记录的信息
        /// </summary>
        /// <param name="productID"></param>
        /// <returns></returns>
        public static bool DelPromProduct(string productID)
        {
            // This delete checks the id with Verify.IsProductID, not Verify.IsNumber like the
            // other writes. It removes every promotion row of the product, whatever its type.
            if (!Verify.IsProductID(productID))
            {
                return false;
            }
            string sql = "delete web_promotion where PRODUCT_ID=@PRODUCT_ID";
            SqlParameter[] parm ={
                                     new SqlParameter("@PRODUCT_ID",productID)
                                 };
            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql, parm) > 0;
        }

        /// <summary>
        /// 获取产品当前的促销价格
        /// </summary>
        /// <param name="prodID"></param>
        /// <returns></returns>
        public static decimal GetPromotionPrice(string prodID)
        {
            // A promotion counts as active when now lies between start_time and end_time, both
            // ends included, compared to the minute. With several active rows, ExecuteScalar takes
            // the first column of the first row returned, and no ORDER BY decides which row that
            // is.
            string sql = "select promotion_value from web_promotion where product_id=@prodID and  start_time<='"+DateTime.Now.ToString("yyy-MM-dd HH:mm") +"' and end_time>='"+DateTime.Now.ToString("yyy-MM-dd HH:mm")+"'";
            SqlParameter[] parm ={
                                     new SqlParameter("@prodID",prodID ?? string.Empty)
                                 };
            object returnValue = SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql, parm);
            // With no active row the result is decimal.MaxValue, so a caller that takes the lower
            // of this and a regular price keeps the regular price.
            if (returnValue != null)
                return (decimal)returnValue;
            else
                return decimal.MaxValue;
        }

        /// <summary>
        /// 获取某类型的促销
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static DataTable GetPromotionPrice(int type)
        {
            string sql = @"SELECT PRODUCT_ID, PROMOTION_VALUE,START_TIME,END_TIME FROM WEB_PROMOTION ";            
            // The type is an int, so it is appended as digits; the same active-now window as the
            // per-product read applies.
            sql = sql + "where promotion_type=" + type +" and start_time<='"+DateTime.Now.ToString("yyy-MM-dd HH:mm") +"' and end_time>='"+DateTime.Now.ToString("yyy-MM-dd HH:mm")+"'";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }
        /// <summary>
        /// 获取全部的促销价格
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string,decimal> GetAllPromotionPrice()
        {            
            Dictionary<string, decimal> promPriceDic = new Dictionary<string, decimal>();
            string sql = "select product_id, promotion_value from web_promotion where  start_time<='" + DateTime.Now.ToString("yyy-MM-dd HH:mm") + "' and end_time>='" + DateTime.Now.ToString("yyy-MM-dd HH:mm") + "'"; 
           
            using (SqlDataReader dr = SqlHelper.ExecuteReader(SqlHelper.SHOP_CONN_STR,CommandType.Text,sql))
            {
                // A product with several active rows keeps its lowest value: rows of 80 then 65
                // for one product leave 65, and rows of 65 then 80 also leave 65.
                while (dr.Read())
                {
                    string prodID = dr.GetString(0);
                    decimal promPrice = dr.GetDecimal(1);
                    //判断促销价格与现价
                    if (promPriceDic.ContainsKey(prodID))
                    {
                        //如果字典中的价格大于促销价格，那么用促销价格替换字典中的价格
                        if (promPriceDic[prodID] > promPrice)
                        {
                            promPriceDic[prodID] = promPrice;
                        }
                    }
                    else
                    {
                        //字典中不存在就写入字典
                        promPriceDic.Add(prodID, promPrice);
                    }
                }
            }

            return promPriceDic;
        }


        /// <summary>
        /// 获取某产品的信息
        /// </summary>
        /// <param name="prodID"></param>
        /// <returns></returns>
        public static DataTable GetPromotion(string prodID)
        {
            // Returns all columns of every row of the product, active or not, in no set order.
            string sql = @"select * from web_promotion where product_id=@prodID";
            SqlParameter[] parm ={
                                     new SqlParameter("@prodID",prodID ?? string.Empty)
                                 };
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql, parm);
        }

        /// <summary>
        /// 获取限时促销的产品列表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAllLimitedTime()
        {
            DateTime curTime = DateTime.Now;

            // ROW_NUMBER and sortTime rank rows by seconds left until END_TIME, while the final
            // ORDER BY sorts by the total length of each promotion. So row does not follow the
            // order of the returned rows, and TOP 120 is applied after that ordering.
            string sql = "select top 120 PRODUCT_ID,PROMOTION_VALUE as PRICE,START_TIME,END_TIME, "+
                         "ROW_NUMBER() over(order by datediff(second,getdate(),END_TIME) asc ) as row,datediff(second,getdate(),END_TIME) as  sortTime "+
                         " from web_promotion where promotion_type=1";
            // Dates are cut to the day. A row qualifies when it started before today's midnight,
            // ends after today's midnight and ends before midnight fourteen days ahead, so a
            // promotion that started earlier today is left out.
            sql = sql + " and start_time<'" + curTime.ToString("yyyy-MM-dd") + "' and  end_time<'" + curTime.AddDays(14).ToString("yyyy-MM-dd") + "'" +
            "and  END_TIME>'" + curTime.ToString("yyyy-MM-dd") + "' order by datediff(second,START_TIME,END_TIME) asc";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }
    }
}
