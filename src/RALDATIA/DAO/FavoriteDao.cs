/*
 * Static data access for the WEB_FAVORITES table, where each row links a user to a product ID with
 * a creation time. The add, delete and exists methods first check the product ID with
 * Verify.IsProductID and return false on a bad ID without querying. The listing and counting
 * methods take only the user ID.
 */
using System.Data;
using System.Data.SqlClient;
using RALDATIA.Common;
using RALDATIA.Model;
using System;
using System.Linq;

namespace RALDATIA.DAO
{
    public class FavoriteDao
    {
        public FavoriteDao()
        {

        }
        public static bool AddFavoriteProd(int userID, string productID)
        {
            if (!Verify.IsProductID(productID))
                return false;
            SqlParameter[] para = { 
                                 new SqlParameter("USER_ID",userID),
                                 new SqlParameter("PRODUCT_ID",productID),
                                 new SqlParameter("CREATE_TIME",DateTime.Now)
                             };
            // No duplicate check is made here; call CheckFavoriteExist first if a user should not
            // save the same product twice. Success means at least one row was inserted.
            return SqlHelper.ExecuteInsert("WEB_FAVORITES", para) > 0;
        }
        public static bool DelFavoriteProd(int userID, string productID)
        {
            if (!Verify.IsProductID(productID))
                return false;
            string sql = "delete from WEB_FAVORITES where PRODUCT_ID='" + productID + "' and USER_ID=" + userID;
            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql) > 0;
        }
        public static DataTable GetAllbyUserID(int userID)
        {
            // Rows come back in no guaranteed order because the query has no ORDER BY.
            string sql = "select PRODUCT_ID,CREATE_TIME from WEB_FAVORITES where user_id=" + userID;
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }

        public static bool CheckFavoriteExist(int userID, string productID)
        {
            if (!Verify.IsProductID(productID))
                return false;
            string sql = "select count(id) from  WEB_FAVORITES where PRODUCT_ID='" + productID + "' and USER_ID=" + userID;
            // SQL count() returns an int, which the cast relies on. The method is true when at
            // least one matching row exists.
            return ((int)SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql)) > 0;
        }

        public static int GetRowsCount(int userID)
        {
            string sql = "select count(id) from WEB_FAVORITES where User_ID=" + userID;
            return (int)SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }

    }
}
