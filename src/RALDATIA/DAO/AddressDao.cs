/*
 * Reads and writes users' delivery addresses in WEB_ADDRESS and the region tree in WEB_REGIONS,
 * each call running its own command through SqlHelper on SHOP_CONN_STR. The class holds no state,
 * and every method is static and independent. Reads map columns by position, so each select list
 * and its reader indexes must change together. Setting a default address relies on two updates run
 * in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using RALDATIA.Common;

using RALDATIA.Model;

namespace RALDATIA.DAO
{
    public class AddressDao
    {
        public AddressDao()
        {

        }

        /// <summary>
        /// 根据父ID获取地区
        /// </summary>
        /// <param name="parentID"></param>
        /// <returns></returns>
        public static DataTable GetRegionByPid(int parentID)
        {
            // Returns the direct children of parentID, with RegionID and RegionName, ordered by
            // the Sort column.
            string sql = "select RegionID,RegionName from [WEB_REGIONS] where parentid=" + parentID + " order by sort";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }

        /// <summary>
        /// 添加地址
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="Name"></param>
        /// <param name="Province"></param>
        /// <param name="City"></param>
        /// <param name="Area"></param>
        /// <param name="Address"></param>
        /// <param name="Telphone"></param>
        /// <param name="Mobile"></param>
        /// <returns></returns>
        public static int AddAddress(int userID, string Name, int Province, int City, int Area, string Address, string Telphone, string Mobile)
        {
            // Each parameter name matches a WEB_ADDRESS column. CREATE_TIME takes the local time
            // of the machine running this code, and GetAddresList later sorts by it, newest first.
            // IS_DEFAULT and EMAIL are not set here.
            SqlParameter[] val = new SqlParameter[] {
                new SqlParameter("USER_ID",userID),
                new SqlParameter("PROVINCE",Province),
                new SqlParameter("CITY",City),
                new SqlParameter("AREA",Area),
                new SqlParameter("ADDRESS",Address),
                new SqlParameter("CONSIGNEE",Name),
                new SqlParameter("TELPHONE",Telphone),
                new SqlParameter("MOBILE",Mobile),
                new SqlParameter("CREATE_TIME",DateTime.Now)
            };
            return SqlHelper.ExecuteInsert("WEB_ADDRESS", val);
        }

        /// <summary>
        /// 获取地址
        /// </summary>
        /// <param name="addressID"></param>
        /// <returns></returns>
        public static AddressInfo GetAddress(int addressID)
        {
            string sql = "select ADDRESS_ID,USER_ID,CONSIGNEE,PROVINCE,CITY,AREA,ADDRESS,MOBILE,TELPHONE,EMAIL from WEB_ADDRESS where ADDRESS_ID=" + addressID;
            AddressInfo address = null;
            // Returns null when no row matches; only the first row is read.
            using (SqlDataReader read = SqlHelper.ExecuteReader(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql))
            {
                if (read.Read())
                {
                    address = new AddressInfo();
                    address.AddressID = read.GetInt32(0);
                    address.UserID = read.GetInt32(1);
                    // CONSIGNEE and ADDRESS are read without a null check, so a NULL in either
                    // makes GetString throw. The mobile, phone and email columns are optional.
                    address.Consignee = read.GetString(2);
                    address.ProvinceID = read.GetInt32(3);
                    address.CityID = read.GetInt32(4);
                    address.AreaID = read.GetInt32(5);
                    address.Address = read.GetString(6);
                    if (!read.IsDBNull(7)) { address.Mobile = read.GetString(7); }
                    if (!read.IsDBNull(8)) { address.Telphone = read.GetString(8); }
                    if (!read.IsDBNull(9)) { address.Email = read.GetString(9); }
                }
            }

            return address;
        }

        /// <summary>
        /// 更新地址
        /// </summary>
        /// <param name="addressID"></param>
        /// <param name="userID"></param>
        /// <param name="name"></param>
        /// <param name="province"></param>
        /// <param name="city"></param>
        /// <param name="area"></param>
        /// <param name="address"></param>
        /// <param name="telphone"></param>
        /// <param name="mobile"></param>
        /// <returns></returns>
        public static int EditAddress(int addressID, int userID, string name, int province, int city, int area, string address, string telphone, string mobile)
        {
            // An edit does not touch EMAIL or IS_DEFAULT.
            SqlParameter[] val = new SqlParameter[] { new SqlParameter("CONSIGNEE",name),
                                                        new SqlParameter("PROVINCE",province),
                                                        new SqlParameter("CITY",city),
                                                        new SqlParameter("AREA",area),
                                                        new SqlParameter("ADDRESS",address),
                                                        new SqlParameter("MOBILE",mobile),
                                                        new SqlParameter("TELPHONE",telphone)
               };
            // The condition includes user_id, so an address that belongs to another user is left
            // unchanged.
            return SqlHelper.ExecuteUpdate("WEB_ADDRESS", val, "ADDRESS_ID=" + addressID + " and user_id=" + userID);
        }


        /// <summary>
        /// 删除地址
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="addressID"></param>
        /// <returns></returns>
        public static int DeleteAddress(int userID, int addressID)
        {
            // Restricts the delete to the row with this ID that belongs to this user.
            string sql = "DELETE WEB_ADDRESS WHERE USER_ID=" + userID + "AND  ADDRESS_ID=" + addressID;
            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);

        }

        /// <summary>
        /// 获取根据Id获取地区
        /// </summary>
        /// <param name="regionID"></param>
        /// <returns></returns>
        public static DataTable GetRegionByID(string regionID)
        {
            // regionID arrives as text, so Verify.IsNumber checks it before it goes into the SQL;
            // a rejected value returns null instead of a table.
            if (!Verify.IsNumber(regionID))
            { return null; }
            string sql = "select RegionID,RegionName,IS_PAY_ONLINE from [WEB_REGIONS] where RegionId=" + regionID;
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);

        }

        /// <summary>
        /// 获取地址列表
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static List<AddressInfo> GetAddresList(int userID)
        {
            // Lists addresses newest first by CREATE_TIME. It also returns IS_DEFAULT, which
            // GetAddress does not read.
            string sql = "select ADDRESS_ID,USER_ID,CONSIGNEE,PROVINCE,CITY,AREA,ADDRESS,MOBILE,TELPHONE,EMAIL,IS_DEFAULT FROM WEB_ADDRESS where USER_ID=" + userID + " ORDER BY CREATE_TIME DESC";
            // The list starts empty, so a user with no addresses gets an empty list rather than
            // null.
            List<AddressInfo> addressList = new List<AddressInfo>();
            using (SqlDataReader read = SqlHelper.ExecuteReader(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql))
            {
                while (read.Read())
                {
                    AddressInfo address = new AddressInfo();
                    address.AddressID = read.GetInt32(0);
                    address.UserID = read.GetInt32(1);
                    address.Consignee = read.GetString(2);
                    address.ProvinceID = read.GetInt32(3);
                    address.CityID = read.GetInt32(4);
                    address.AreaID = read.GetInt32(5);
                    address.Address = read.GetString(6);
                    if (!read.IsDBNull(7)) { address.Mobile = read.GetString(7); }
                    if (!read.IsDBNull(8)) { address.Telphone = read.GetString(8); }
                    if (!read.IsDBNull(9)) { address.Email = read.GetString(9); }
                    // GetBoolean needs IS_DEFAULT to be non-null; a NULL throws.
                    address.IsDefault = read.GetBoolean(10);
                    if (!read.IsDBNull(9)) { address.Email = read.GetString(9); }
                    if (!read.IsDBNull(9)) { address.Email = read.GetString(9); }
                    addressList.Add(address);
                }
            }

            return addressList;
        }

        /// <summary>
        /// 检查地址是否存在
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="consignee"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        public static bool CheckAddressExist(int userID, string consignee, string address)
        {
            SqlParameter[] val = new SqlParameter[] { 
                new SqlParameter("CONSIGNEE",consignee),
                new SqlParameter("ADDRESS",address),
                new SqlParameter("USER_ID",userID)
            };
            // Consignee, address and user ID must all match; the same address under another
            // consignee counts as new.
            return SqlHelper.CheckExist("WEB_ADDRESS", val);
        }

        /// <summary>
        /// 获取所有地区
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAllRegion()
        {
            // Sorted by ParentId, then Sort, so each parent's children sit together in display
            // order.
            string sql = "select RegionID,RegionName,ParentID,IS_PAY_ONLINE from [WEB_REGIONS] order by ParentId, Sort";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }

        /// <summary>
        /// 设置默认地址
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="addressID"></param>
        /// <returns></returns>
        public static bool SetDefaultAddress(int userID, string addressID)
        {
            // A value rejected by Verify.IsNumber returns false before any update runs.
            if (!Verify.IsNumber(addressID))
            { return false; }
            string sqlUpdateOld = "UPDATE WEB_ADDRESS SET IS_DEFAULT=0 WHERE USER_ID=" + userID;
            string sql = "UPDATE WEB_ADDRESS  SET IS_DEFAULT=1  WHERE USER_ID=" + userID + " AND ADDRESS_ID=" + addressID;
            // Clears every default for the user first, then sets the chosen one; in reverse order
            // the first update would clear the new default. If addressID is not one of this user's
            // rows, the clearing still happens, the user is left with no default, and false is
            // returned.
            SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, sqlUpdateOld);
            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql) > 0;
        }

    }
}
