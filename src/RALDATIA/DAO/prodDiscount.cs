/*
 * Data access for the Discount table: insert, update, load by id and delete, all through SqlHelper
 * against SHOP_CONN_STR. Insert and update pass field values as SqlParameters. Load and delete
 * take the id as text, check it with Verify.IsNumber, and then build the SQL by concatenation. A
 * failed check returns null from LoadPromotion and false from DelDiscount, without running any
 * query.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using RALDATIA.Common;
using RALDATIA.Model;

namespace RALDATIA.DAO
{
    public  class prodDiscount
    {
        public prodDiscount() { }
        public static bool AddDiscount(RALDATIA.Model.Discount dis, string username)
        {
            // The parameter names match the column names. DiscountLimitationId and LimitationTimes
            // are fixed at 1 whatever the Discount holds, and AddDate is the server time of the
            // call.
            SqlParameter[] parms = { 
                                       new SqlParameter("DiscountTypeId",dis.DiscountTypeId),
                                       new SqlParameter("Name",dis.Name),
                                       new SqlParameter("StartDate",dis.StartTime),
                                       new SqlParameter("EndDate",dis.EndTime),
                                       new SqlParameter("UseCoupon",dis.RequiresCouponCode),
                                       new SqlParameter("DiscountPercentage",dis.DiscountPercentage),
                                       new SqlParameter("DiscountLimitationId",1),
                                       new SqlParameter("LimitationTimes",1),
                                       new SqlParameter("UsePercentage",dis.UsePercentage),
                                       new SqlParameter("DiscountAmount",dis.DiscountAmount),
                                       new SqlParameter("AddUser",username),
                                       new SqlParameter("AddDate",DateTime.Now)
                                   };

            // True when ExecuteInsert reports more than zero affected rows.
            return SqlHelper.ExecuteInsert("Discount", parms) > 0;
        }
        public static System.Data.DataTable LoadPromotion(string ID)
        {
            if (!RALDATIA.Common.Verify.IsNumber(ID))
                return null;
            // Reached only when the id passed Verify.IsNumber above.
            string sql = @"select Id, Name, DiscountTypeId, UsePercentage, DiscountPercentage, DiscountAmount, StartDate, EndDate, UseCoupon, DiscountLimitationId, LimitationTimes from discount where id=" + ID;

            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }
        public static bool DelDiscount(string ID)
       
        {
            if (!RALDATIA.Common.Verify.IsNumber(ID))
                return false;
            string sql = @"delete from discount where id=" + ID;

            // False both for a non-numeric id and when no row matched.
            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql)>0;
        }
        public static bool UpdateDiscount(RALDATIA.Model.Discount dis,string username)
        {
            // Writes the same column set as AddDiscount, so AddUser and AddDate are overwritten
            // with the editing user and the current time on each update.
            SqlParameter[] parms = { 
                                       new SqlParameter("DiscountTypeId",dis.DiscountTypeId),
                                       new SqlParameter("Name",dis.Name),
                                       new SqlParameter("StartDate",dis.StartTime),
                                       new SqlParameter("EndDate",dis.EndTime),
                                       new SqlParameter("UseCoupon",dis.RequiresCouponCode),
                                       new SqlParameter("DiscountPercentage",dis.DiscountPercentage),
                                       new SqlParameter("DiscountLimitationId",1),
                                       new SqlParameter("LimitationTimes",1),
                                       new SqlParameter("UsePercentage",dis.UsePercentage),
                                       new SqlParameter("DiscountAmount",dis.DiscountAmount),
                                       new SqlParameter("AddUser",username),
                                       new SqlParameter("AddDate",DateTime.Now)
                                   };

            // The row to change is chosen by dis.DiscountID; the result is true when at least one
            // row is affected.
            return SqlHelper.ExecuteUpdate("Discount", parms," id=" + dis.DiscountID) > 0;
        }
    }
}
