/*
 * Reads and writes coupon batches, their sub-batches, user bindings and order usages in the shop
 * database through SqlHelper. CreateCouponBatch inserts a batch row under a fresh ID, then
 * CreateCouponBatchSubID adds one sub-batch row per 10,000 coupons, each under an unused ID from
 * GetSubBatchID. If a sub-batch insert fails, DeleteCouponBatch removes the batch and its
 * sub-batches. Most methods check IDs with Verify first, returning null from reads and false from
 * writes when the check fails.
 */
using System;
using System.Data;
using System.Web;
using RALDATIA.Common;
using RALDATIA.Model;
using System.Data.SqlClient;

namespace RALDATIA.DAO
{
    public class CouponDao
    {
        public CouponDao()
        { 
        
        }

        public static bool CheckCouponExist(string couponID)
        {
            // Only 10-character IDs reach the database; any other length counts as not existing.
            if (couponID.Length != 10)
                return false;

            SqlParameter[] parms = {
                                    new SqlParameter("COUPON_ID",couponID)
                                       };

            return SqlHelper.CheckExist("WEB_COUPON_USER", parms);

        }

        public static DataTable GetCouponBatch(string batchID)
        {
            // A non-numeric batch ID returns null without querying.
            if (!RALDATIA.Common.Verify.IsNumber(batchID))
            {
                return null;
            }
            string query = @"select BATCH_ID,COUPON_NAME,COUPON_KEY,COUPON_VALUE,COUPON_MAX_COUNT";
            query +=",COUPON_GENERATE_COUNT,CREATE_USER,CREATE_TIME,COUPON_SUM_LIMIT,START_TIME ,END_TIME,COUPON_TYPE,PRODUCT_ID,Note";
            query = query + " FROM WEB_COUPON_BATCH WHERE BATCH_ID=" + batchID;
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, query);
        }

        public static DataTable GetSubBatchInfo(string batchID)
        {

            if (!RALDATIA.Common.Verify.IsNumber(batchID))
            {
                return null;
            }
            string query = @"select BATCH_SUB_ID,BATCH_ID";
            query = query + " FROM WEB_COUPON_SUB_BATCH WHERE BATCH_ID=" + batchID;
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, query);
        }


        /// <summary>
        /// Same lookup as GetSubBatchInfo, but it matches one sub-batch by BATCH_SUB_ID instead of
        /// all sub-batches of a batch.
        /// </summary>
        public static DataTable GetSubBatchItem(string subID)
        {
            if (!RALDATIA.Common.Verify.IsNumber(subID))
            {
                return null;
            }
            string query = @"select BATCH_SUB_ID,BATCH_ID";
            query = query + " FROM WEB_COUPON_SUB_BATCH WHERE BATCH_SUB_ID=" + subID;
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, query);
        }

        public static string CreateCouponBatch(string name, int couponType, int maxCount, DateTime startTime, DateTime endTime,decimal couponValue,decimal limitPrice,string prodID,string categoryID,string note)
        {
            //创建批号
            string batchID = RALDATIA.Common.Utility.GetRandomNum(6);
            // The first ID is used without retry: if GetRandomNum returns null or the ID is
            // already taken, no batch is created and null is returned.
            if (batchID == null || SqlHelper.CheckExist("WEB_COUPON_BATCH", new SqlParameter[] { new SqlParameter("BATCH_ID", batchID) }))
                return null;
            //创建batch 记录
            string key = RALDATIA.Common.Utility.GetRandomNum(12);
            // COUPON_GENERATE_COUNT is declared by type and size, a constructor that sets no
            // value, so its value is set through index 4 below; moving entries in this array
            // shifts that index.
            SqlParameter[] parm = {
                                       new SqlParameter("BATCH_ID",batchID),
                                       new SqlParameter("COUPON_NAME",name),
                                       new SqlParameter("COUPON_KEY",key),
                                       new SqlParameter("COUPON_MAX_COUNT",maxCount),
                                       new SqlParameter("COUPON_GENERATE_COUNT",SqlDbType.Int,4),
                                       new SqlParameter("CREATE_USER","system"),
                                       new SqlParameter("CREATE_TIME",DateTime.Now),
                                       new SqlParameter("COUPON_SUM_LIMIT",limitPrice),
                                       new SqlParameter("START_TIME",startTime),
                                       new SqlParameter("END_TIME",endTime),
                                       new SqlParameter("COUPON_TYPE",couponType),
                                       new SqlParameter("COUPON_VALUE",couponValue),
                                       new SqlParameter("PRODUCT_ID",prodID),
                                       new SqlParameter("Category",categoryID),
                                       new SqlParameter("Note",note)
                                   };
            parm[4].Value = 0;
            // A zero result from the insert returns null before any sub-batch is made.
            if (SqlHelper.ExecuteInsertNoIdentity("WEB_COUPON_BATCH", parm) == 0)
                return null;

            // The rollback deletes the batch and any sub-batch rows already inserted before the
            // failure.
            if (!CreateCouponBatchSubID(batchID, maxCount))
            {
                DeleteCouponBatch(batchID);
                return null;
            }

            return batchID;
        }

        public static bool UpdateCouponBatchInfo(string batchID, string name, object value)
        {
            if (!RALDATIA.Common.Verify.IsNumber(batchID))
                return false;

            // Only the column names CREATE_USER and COUPON_GENERATE_COUNT pass this check; any
            // other name returns false with no update, since name becomes the updated column.
            if(!RALDATIA.Common.Utility.CheckStrInArrayList(name, new string[]{"CREATE_USER","COUPON_GENERATE_COUNT"}))
            {
                return false;
            }

            SqlParameter[] parms = {
                                    new SqlParameter(name,value)
                                      };
            // True only when at least one row with that batch_id was changed.
            return SqlHelper.ExecuteUpdate("WEB_COUPON_BATCH", parms, "batch_id=" + batchID) > 0;

        }

        public static bool UpdateCouponBatch(string batchID,string name,DateTime starttime,DateTime endtime)
        {
            if (!RALDATIA.Common.Verify.IsNumber(batchID))
                return false;
            
            // The name and both times are always written together.
            SqlParameter[] parms = {                                    
                                    new SqlParameter("COUPON_NAME",name),
                                    new SqlParameter("START_TIME",starttime),
                                    new SqlParameter("END_TIME",endtime)
                                      };
            return SqlHelper.ExecuteUpdate("WEB_COUPON_BATCH", parms, "batch_id=" + batchID) > 0;

        }

        private static bool CreateCouponBatchSubID(string batchID, int maxCount)
        {
            // One sub-batch per 10,000 coupons, rounded up: maxCount 25000 gives 25000 % 10000 =
            // 5000 > 0, so 2 + 1 = 3; maxCount 10000 gives exactly 1; maxCount 0 gives 0, the loop
            // is skipped and true is returned.
            int totalCount =  maxCount % 10000 >0 ? maxCount /10000 + 1:maxCount/10000;
            for (int i=0; i<totalCount; i++)
            {
                string batchSubID = GetSubBatchID();
                // GetSubBatchID returns null when its ID already exists, so this keeps drawing new
                // IDs until an unused one comes back, with no cap on attempts.
                while (batchSubID==null)
                {
                    batchSubID = GetSubBatchID();
                }

                SqlParameter[] parms = {
                                           new SqlParameter("BATCH_ID",batchID),
                                           new SqlParameter("BATCH_SUB_ID",batchSubID)
                                       };
                // A failed insert stops at once, leaving earlier sub-batch rows for the caller's
                // DeleteCouponBatch to remove.
                if (SqlHelper.ExecuteInsertNoIdentity("WEB_COUPON_SUB_BATCH", parms) <= 0)
                    return false;
            }

            return true;

        }

        /// <summary>
        /// Draws one candidate batch ID and returns it only if no WEB_COUPON_BATCH row has it,
        /// otherwise null, so a caller wanting an ID must retry.
        /// </summary>
        private static string GetBatchID()
        {
            string batchID = RALDATIA.Common.Utility.GetRandomNum(6);
            SqlParameter[] parms = {
                                       new SqlParameter("BATCH_ID",batchID)
                                   };
            if (!SqlHelper.CheckExist("WEB_COUPON_BATCH", parms))
                return batchID;
            else
                return null;
          
        }

        /// <summary>
        /// Same pattern as GetBatchID, checked against WEB_COUPON_SUB_BATCH.
        /// </summary>
        private static string GetSubBatchID()
        {
            string batchSubID = RALDATIA.Common.Utility.GetRandomNum(6);
            SqlParameter[] parms = {
                                       new SqlParameter("BATCH_SUB_ID",batchSubID)
                                   };
            if (!SqlHelper.CheckExist("WEB_COUPON_SUB_BATCH", parms))
                return batchSubID;
            else
                return null;

        }

        public static bool DeleteCouponBatch(string batchID)
        {
            if (!RALDATIA.Common.Verify.IsNumber(batchID))
                return false;
            // The batch row is removed before its sub-batch rows, in two separate statements.
            string strSql = "delete from web_coupon_batch where batch_id="+batchID;

            string strSql1 = "delete from WEB_COUPON_SUB_BATCH  where batch_id=" + batchID;

            SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, strSql);
            SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, strSql1);
            // Returns true for any numeric ID, even when neither statement matched a row.
            return true;
        }

        public static DataTable GetUserCoupon(int userID)
        {
            string query = "select COUPON_ID,USER_ID from WEB_COUPON_USER where user_id=" + userID;
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, query);
        }

        public static DataTable GetAllUserCoupon()
        {
            // Returns every user binding with no filter.
            string query = "select COUPON_ID,USER_ID from WEB_COUPON_USER ";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, query);
        }

        public static DataTable GetCouponOrder(string couponID)
        {
            // Only letter-or-digit IDs are accepted; others return null before the quoted query is
            // built.
            if (!RALDATIA.Common.Verify.IsLetterOrNumber(couponID))
            {
                return null;
            }

            string query = "select COUPON_ID,BATCH_ID,ORDER_ID,USED_VALUE,USED_TIME from WEB_COUPON_ORDER where COUPON_ID='"+couponID+"'";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, query);
        }

        public static bool BindCouponUser(string couponID,int userID)
        {
            // couponID and userID are inserted as given, and the result is true when a row was
            // added.
            SqlParameter[] parms = {
                                       new SqlParameter("COUPON_ID",couponID),
                                       new SqlParameter("USER_ID",userID),
                                   };

            return SqlHelper.ExecuteInsertNoIdentity("WEB_COUPON_USER", parms) > 0;
        }

        public static bool BindCouponOrder(CouponInfo couponInfo, string orderID)
        {
            // A non-numeric order ID or a null coupon returns false without inserting.
            if (!RALDATIA.Common.Verify.IsNumber(orderID) || couponInfo==null)
            {
                return false;
            }
            // The stored COUPON_ID is the coupon ID followed by its upper-cased password: CouponID
            // AB12 with Password xy becomes AB12XY.
            SqlParameter[] parms = {
                                       new SqlParameter("COUPON_ID",couponInfo.CouponID + couponInfo.Password.ToUpper()),
                                       new SqlParameter("BATCH_ID",couponInfo.BatchID),
                                       new SqlParameter("ORDER_ID",orderID),
                                       new SqlParameter("USED_VALUE",couponInfo.value),
                                       new SqlParameter("USED_TIME",DateTime.Now),
                                   };

            return SqlHelper.ExecuteInsertNoIdentity("WEB_COUPON_ORDER", parms) > 0;
        }

        /// <summary>
        /// 删除优惠券记录，该方法仅供部分退换货情况下重新添加优惠券信息
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static bool DeleteCouponRecord(string orderID)
        {
            if (!RALDATIA.Common.Verify.IsNumber(orderID))
            {
                return false;
            }
            // Removes every coupon usage row of the order, and the method returns true whether or
            // not any row matched.
            string query = "delete from web_coupon_order where  order_id='" + orderID + "'";
            SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, query);
            return true;
        }
    }
}
