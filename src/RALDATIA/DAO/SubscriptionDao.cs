using System;
using System.Linq;
using RALDATIA.DAO;
using RALDATIA.Common;
using System.Data.SqlClient;
using System.Data;

namespace RALDATIA.DAO
{
    /// <summary>
    /// 电子杂志订阅
    /// </summary>
    public class SubscriptionDao
    {
        /// <summary>
        /// 添加杂志订阅信息用户
        /// </summary>
        /// <param name="type">订阅信息类型</param>
        /// <param name="consignee">订阅者</param>
        /// <param name="email">邮箱</param>
        /// <param name="province">省份</param>
        /// <param name="city">城市</param>
        /// <param name="area">区域</param>
        /// <param name="address">详细地址</param>
        /// <param name="createtime">创建时间</param>
        /// <param name="mobile">手机</param>
        /// <param name="postalcode">邮编</param>
        /// <returns>true or false</returns>
        public static bool AddMagazineSubscription(
            int type,
            string consignee,
            string email,
            string province,
            string city,
            string area,
            string address,
            DateTime createtime,
            string mobile,
            string postalcode)
        {
            // These names go to ExecuteInsert together with the table name. Keep them matching the
            // WEB_SUBSCRIPTION columns.
            SqlParameter[] dp = new SqlParameter[] {             
            new SqlParameter( "TYPE", type),
			new SqlParameter( "CONSIGNEE", consignee),
			new SqlParameter( "EMAIL", email ), 
			new SqlParameter( "PROVINCE", province),
			new SqlParameter( "CITY", city),
			new SqlParameter( "AREA", area),
			new SqlParameter( "ADDRESS",address),
			new SqlParameter( "CREATE_TIME", createtime),
			new SqlParameter( "Mobile", mobile),
			new SqlParameter( "Postalcode",postalcode),
		};
            // True only when the insert reports at least one affected row. Zero or a negative
            // result gives false.
            return SqlHelper.ExecuteInsert("WEB_SUBSCRIPTION", dp) > 0 ? true : false;
        }
        /// <summary>
        /// 添加电子杂志订阅信息
        /// </summary>
        /// <param name="type"></param>
        /// <param name="userid"></param>
        /// <param name="email"></param>
        /// <param name="createtime"></param>
        /// <returns></returns>
        public static bool AddEmailSubscription(int type,
            int userid,
            string email,
            DateTime createtime)
        {
            // An email subscription stores only type, user ID, address and time. The postal fields
            // of the magazine form stay unset in this row.
            SqlParameter[] dp = new SqlParameter[] {             
            new SqlParameter( "TYPE", type),
			new SqlParameter( "USER_ID", userid),
			new SqlParameter( "EMAIL", email ), 
			new SqlParameter( "CREATE_TIME", createtime)
		};
            return SqlHelper.ExecuteInsert("WEB_SUBSCRIPTION", dp) > 0 ? true : false;
        }
        /// <summary>
        /// 修改用户订阅信息
        /// </summary>
        /// <param name="consignee">订阅者</param>
        /// <param name="email">邮箱</param>
        /// <param name="province">省份</param>
        /// <param name="city">城市</param>
        /// <param name="area">区域</param>
        /// <param name="address">详细地址</param>
        /// <param name="createtime">创建时间</param>
        /// <param name="mobile">手机</param>
        /// <param name="postalcode">邮编</param>
        /// <returns>true or false</returns>
        public static bool UpdateMagazineSubscription(
            string consignee,
            string email,
            string province,
            string city,
            string area,
            string address,
            DateTime createtime,
            string mobile,
            string postalcode)
        {
            // There is no TYPE here, so an update keeps the type the row was added with, and
            // EMAIL is written back unchanged.
            SqlParameter[] dp = new SqlParameter[] {             
			new SqlParameter( "CONSIGNEE", consignee),
			new SqlParameter( "EMAIL", email ), 
			new SqlParameter( "PROVINCE", province),
			new SqlParameter( "CITY", city),
			new SqlParameter( "AREA", area),
			new SqlParameter( "ADDRESS",address),
			new SqlParameter( "CREATE_TIME", createtime),
			new SqlParameter( "Mobile", mobile),
			new SqlParameter( "Postalcode",postalcode),
		};
            // The row is matched on EMAIL, the same value being written, so the subscription of
            // that address gets the new details.
            return SqlHelper.ExecuteUpdate("WEB_SUBSCRIPTION", dp, "EMAIL=@EMAIL") > 0 ? true : false;
        }
        /// <summary>
        /// 用户是否存在订阅信息
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public static bool UserIsExist(int userid)
        {
            SqlParameter[] dp = new SqlParameter[] {             
			    new SqlParameter( "USER_ID",userid)
		        };
            // This looks across all subscription types, so an email row and a magazine row count
            // alike.
            return SqlHelper.CheckExist("WEB_SUBSCRIPTION", dp);
        }
        /// <summary>
        /// 邮箱是否存在订阅信息
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public static bool EmailIsExist(string email)
        {
            SqlParameter[] dp = new SqlParameter[] {             
			    new SqlParameter( "EMAIL",email)
		        };
            // Same as UserIsExist: any type of subscription with this address counts.
            return SqlHelper.CheckExist("WEB_SUBSCRIPTION", dp);
        }
        /// <summary>
        /// 获取所有省
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAllProvince()
        {
            // Depth=1 selects the top level of WEB_REGIONS, which this method returns as the
            // provinces.
            string sql = "select RegionId,RegionName from dbo.WEB_REGIONS where Depth=1";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }
    }
}
