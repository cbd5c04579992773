/*
 * Data access for the web_sms table and for the usersendmessage flag on WEB_User, all through
 * SqlHelper on the shop connection string. Each boolean method reports whether its count or number
 * of affected rows was above zero. Mobile numbers and string IDs are checked or parsed first, and
 * failing input returns false without a query.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using RALDATIA.Common;

namespace RALDATIA.DAO
{
    public class SmsDao
    {

        public static bool CheckExits(string mobile)
        {
            // A number rejected by Verify.IsValidMobile returns false without querying, the same
            // result as "not found".
            if (!Verify.IsValidMobile(mobile))
            {
                return false;
            }
            string sql = "select count(SmsID) from web_sms where Mobile='" + mobile + "'";

            // The cast relies on COUNT returning an int scalar; true when at least one row has
            // this mobile.
            return (int)SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, System.Data.CommandType.Text, sql) > 0 ? true : false;
        }

        public static bool UpdateStatus(int smsID, string code)
        {
            SqlParameter[] parms = new SqlParameter[] {
                new SqlParameter("status", code)};
            // Writes the given code into the status column of one SmsID row; false when no row
            // matched.
            return SqlHelper.ExecuteUpdate("web_sms", parms, "SmsID=" + smsID) > 0 ? true : false;
        }


        public static DataTable GetVipMobile()
        {

            // Lists users whose flag is 1; UpdateSendStatus sets a user's flag to 2, which removes
            // that user from this list.
            string sql = "select USerID, LoginName  from WEB_User where usersendmessage=1";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, System.Data.CommandType.Text, sql);
        }

        public static bool UpdateSendStatus(string userID)
        {
            int id;
            // A non-numeric userID returns false before any SQL is built.
            if (!int.TryParse(userID, out id))
            {
                return false;
            }
            string sql = "update WEB_User set usersendmessage=2 where USerID=" + id;
            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, System.Data.CommandType.Text, sql) > 0 ? true : false;
            
        }


        public  static int AddSms(String mobile, string content,string code)
        {
            SqlParameter[] parms = new SqlParameter[] {
                new SqlParameter("Mobile", mobile),
                new SqlParameter("Message", content),
                new SqlParameter("SendDate", System.DateTime.Now),
                new SqlParameter("Status", code)};
          

            // SendDate comes from the local server clock; the ExecuteInsert result is passed back
            // unchanged.
            return SqlHelper.ExecuteInsert("web_sms", parms);
        }


        public static bool DelSmsMessage(string id)
        {
            int smsID;
            if (!int.TryParse(id, out smsID))
            {
                return false;
            }
            string sql = "delete from web_sms where smsID=" + smsID;
            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, System.Data.CommandType.Text, sql) > 0 ? true : false;
        }

        public static DataTable SmsMessage()
        {
            // Returns every row, unfiltered and unordered.
            string sql = "select Mobile, Message, SendDate, Status from web_sms";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, System.Data.CommandType.Text, sql);
        }
    }
}
