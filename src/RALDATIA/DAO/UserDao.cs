/*
 * Data access for WEB_USER covering registration inserts, existence checks, lookups by login name,
 * user name or ID, and password updates. Inserts, updates and existence checks hand SqlParameter
 * arrays to SqlHelper helpers. Lookups by name go through the private QueryUserTable, which binds
 * one named parameter on its own connection. The lookup by ID uses SqlHelper with inline SQL text.
 */
#region Using

using System;
using System.Data;
using System.Data.SqlClient;
using RALDATIA.Model;
using RALDATIA.Common;

#endregion

namespace RALDATIA.DAO
{
    public class UserDao
    {
        public UserDao()
        { }

        #region  验证

        /// <summary>
        /// 检查是否存在
        /// </summary>
        public bool CheckUserExist(string loginID, string password)
        {
            return false;
        }


        /// <summary>
        /// 注册用户
        /// </summary>
        /// <returns></returns>
        public static int RegisterUser(string loginName, string password,string source)
        {
            // RegisterTime is taken from the server clock at insert; the ExecuteInsert result is
            // returned as is.
            SqlParameter[] parms = new SqlParameter[] {	
				new SqlParameter("LoginName", loginName),
				new SqlParameter("Password", password),
				new SqlParameter("RegisterTime", System.DateTime.Now),
                new SqlParameter("Source", source)
			};

            return SqlHelper.ExecuteInsert("WEB_USER", parms);
        }

        /// <summary>
        /// 注册用户
        /// </summary>
        /// <returns></returns>
        public static int RegisterTaoBaoUser(string loginName, string password, string source, string userName)
        {
            // Same insert as RegisterUser plus a UserName column, which is the column
            // TaoBaoUserIsExist and GetUserIDByUserName search.
            SqlParameter[] parms = new SqlParameter[] {	
				new SqlParameter("LoginName", loginName),
				new SqlParameter("Password", password),
				new SqlParameter("RegisterTime", System.DateTime.Now),
                new SqlParameter("Source", source),
                new SqlParameter("UserName", userName)
			};

            return SqlHelper.ExecuteInsert("WEB_USER", parms);
        }

        /// <summary>
        /// 检查用户是否已存在
        /// </summary>
        public static bool UserIsExist(string loginName)
        {
            SqlParameter[] parms = new SqlParameter[] {
                new SqlParameter("LoginName", loginName)};

            // Existence is decided by SqlHelper.CheckExist on LoginName alone.
            return SqlHelper.CheckExist("WEB_User", parms);

        }

        /// <summary>
        /// 检查用户是否已存在
        /// </summary>
        public static bool TaoBaoUserIsExist(string userName)
        {
            SqlParameter[] parms = new SqlParameter[] {
                new SqlParameter("UserName", userName)};

            return SqlHelper.CheckExist("WEB_User", parms);

        }

        /// <summary>
        /// 检查用是否存在
        /// 若存在，返回用户信息
        /// </summary>
        public static DataTable GetUserInfo(string loginName)
        {
            // A name containing an apostrophe returns null, not an empty table, so callers must
            // handle both. A null loginName throws at IndexOf.
            if (loginName.IndexOf("'") >= 0)
                return null;

            string sql = "select UserID,LoginName,Password from WEB_USER where"
                + " LoginName=@LoginName";
            // When no user matches, the result is an empty table rather than null.
            return QueryUserTable(sql, "@LoginName", loginName);

        }

        /// <summary>
        /// 检查用是否存在
        /// 若存在，返回用户信息
        /// </summary>
        public static DataTable GetUserInfoByID(int userID)
        {
            // The int ID is written into the SQL text in quotes and compared with the UserID
            // column.
            string sql = "select UserID,LoginName,Password from WEB_USER where"
                + " UserID='" + userID + "'";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);

        }


        /// <summary>
        /// 根据用户名
        /// 返回用户信息
        /// </summary>
        public static DataTable GetUserIDByUserName(string userName)
        {
            // Same rule as GetUserInfo: an apostrophe yields null, and a null userName throws.
            if (userName.IndexOf("'") >= 0)
                return null;

            string sql = "select UserID,LoginName,Password,UserName from WEB_USER where"
                + " UserName=@UserName";
            return QueryUserTable(sql, "@UserName", userName);

        }

        /// <summary>
        /// Runs one text query with one parameter and returns the filled table. There is no
        /// explicit Open because SqlDataAdapter.Fill opens and closes a closed connection by
        /// itself.
        /// </summary>
        private static DataTable QueryUserTable(string sql, string paramName, string value)
        {
            using (SqlConnection conn = new SqlConnection(SqlHelper.SHOP_CONN_STR))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandType = CommandType.Text;
                // A null value is bound as DBNull, because a parameter whose value is null is not
                // sent.
                cmd.Parameters.AddWithValue(paramName, (object)value ?? DBNull.Value);
                DataTable dt = new DataTable();
                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    adapter.Fill(dt);
                }
                return dt;
            }
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <returns></returns>
        public static int UpdatePwd(int userID, string password)
        {
            SqlParameter[] parms = new SqlParameter[] {	
				new SqlParameter("Password", password)
			};
            // Only the Password column is changed, in rows matching this UserID; the number of
            // rows affected is returned.
            return SqlHelper.ExecuteUpdate("WEB_USER", parms, "UserID='" + userID + "'");
        }
        #endregion

    }
}
