/*
 * Reads and writes administrator rows in the ADMIN_USERS table through static methods on
 * SqlHelper. Lookups build SQL text from the ID or name. Inserts and updates pass column-named
 * SqlParameter arrays to SqlHelper's insert and update helpers, and updates are limited by a
 * USER_ID condition.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using RALDATIA.Model;
using RALDATIA.Common;
namespace RALDATIA.DAO
{
	/// <summary>
	/// 管理员信息操作接口.管理员的所有操作必须调此接口
	/// </summary>
	public class AdminUserDao
	{
		private static string TABLE_NAME="ADMIN_USERS";
		
		/// <summary>
		/// 读取用户信息
		/// </summary>
		public static AdminUserInfo GetUser(int userID)
		{
			// The column order here fixes the reader indexes below. GetUser returns null when no
			// row matches, and the finally block disposes the reader whether or not reading
			// succeeds.
			string strSQL ="select USER_NAME,USER_REALNAME,USER_GROUP_ID,USER_FORBIDDEN from "+TABLE_NAME+" where USER_ID="+userID;
			SqlDataReader sdrData=SqlHelper.ExecuteReader(SqlHelper.SHOP_CONN_STR,CommandType.Text,strSQL);
			
			try{
				AdminUserInfo userInfo=null;
				if (sdrData.Read())
				{
					userInfo=new AdminUserInfo();
					userInfo.LoginName=sdrData.GetString(0);
					userInfo.RealName=sdrData.GetString(1);
					userInfo.GroupID=sdrData.GetInt32(2);
					userInfo.Forbidden=sdrData.GetBoolean(3);
				}

				return userInfo;
			}finally{
				if (sdrData!=null) sdrData.Dispose();
			}
		}
		
		
		/// <summary>
		/// 通过用户名获取用户信息
		/// </summary>
		public static DataTable GetUserInfoByName(string userName)
		{
			// A name containing an apostrophe returns null without querying, so callers must
			// handle null as well as an empty table.
			if(userName.IndexOf("'")>=0)return null;
			string strSQL = "select USER_ID,USER_NAME,USER_PASSWORD,USER_FORBIDDEN from ADMIN_USERS where USER_NAME='" + userName + "'";
			return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, strSQL);
		}
		
		
		
		/// <summary>
		/// 通过用户ID获取用户信息
		/// </summary>
		public static DataTable GetUserInfoByID(int userID)
		{
			string strSQL = "select USER_ID,USER_NAME,USER_PASSWORD,USER_FORBIDDEN from ADMIN_USERS where USER_ID=" + userID;
			return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, strSQL);
		}
		
		
		/// <summary>
		/// 创建管理员
		/// </summary>
		public static int AddUser(string userName,string loginName, string password,int groupID,bool bidden)
		{
			// Here userName goes to USER_NAME and loginName to USER_REALNAME, the reverse of
			// UpdateUser's parameter names. The creation time comes from the local server clock.
			SqlParameter[] paramArray=new SqlParameter[]{new SqlParameter("USER_NAME",userName),new SqlParameter("USER_REALNAME",loginName),new SqlParameter("USER_PASSWORD",password),new SqlParameter("USER_GROUP_ID",groupID),new SqlParameter("USER_FORBIDDEN",bidden),new SqlParameter("USER_CREATE_TIME",DateTime.Now)};
			return SqlHelper.ExecuteInsert(TABLE_NAME,paramArray);
		}

		/// <summary>
		/// 删除用户
		/// </summary>
		public static int DeleteUser(int userID)
		{
			string strSQL="delete "+TABLE_NAME+" where USER_ID="+userID;
			return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR,CommandType.Text,strSQL);
		}

		/// <summary>
		/// 修改用户信息
		/// </summary>
		public static int UpdateUser(int userID,string loginName, string userName,int groupID,bool bidden)
		{
			// An update never touches USER_PASSWORD or USER_CREATE_TIME.
			// Passwords change only through ResetPwd.
			SqlParameter[] paramArray=new SqlParameter[]{new SqlParameter("USER_NAME",loginName),new SqlParameter("USER_REALNAME",userName),new SqlParameter("USER_GROUP_ID",groupID),new SqlParameter("USER_FORBIDDEN",bidden)};
			return SqlHelper.ExecuteUpdate(TABLE_NAME,paramArray,"USER_ID="+userID);
		}


		
		/// <summary>
		/// 重置密码
		/// </summary>
		public static int ResetPwd(int userID,string password)
		{
			// Only USER_PASSWORD changes, and this method passes the password string through
			// unchanged.
			SqlParameter[] paramArray=new SqlParameter[]{new SqlParameter("USER_PASSWORD",password)};
			return SqlHelper.ExecuteUpdate(TABLE_NAME,paramArray,"USER_ID="+userID);
		}
	
			
		/// <summary>
		/// 判断管理员是否存在
		/// </summary>
		public static bool AdminIsExist(string userName)
		{
			// Existence is checked on USER_NAME, the column that AddUser fills from its userName
			// argument and UpdateUser from loginName.
			SqlParameter[] paramArray=new SqlParameter[]{new SqlParameter("USER_NAME",userName)};
			return SqlHelper.CheckExist("ADMIN_USERS",paramArray);
		}

	}
        
}
