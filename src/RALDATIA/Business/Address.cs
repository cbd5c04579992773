/*
 * Business layer over DAO.AddressDao for a user's delivery addresses and the region hierarchy.
 * Most methods pass their arguments straight through. The rest turn DAO results into booleans,
 * pick a default from the user's address list, or resolve region IDs to names. Names are read from
 * a Redis hash and filled from the database on a miss, so GetFullRegion and the AddressInfo name
 * properties share one cache. GetRegionPayType reads the region row directly and does not use that
 * cache.
 */
using System.Data;
using RALDATIA.Model;
using RALDATIA.Common;
using System.Collections.Generic;
using System.Collections;
using RALDATIA.Business;

namespace RALDATIA.Business
{
    public class Address
    {
        public Address()
        {

        }

        /// <summary>
        /// Returns the DAO's table of regions whose parent is parentID, with no checks at this
        /// layer.
        /// </summary>
        public static DataTable GetRegion(int parentID)
        {
            return DAO.AddressDao.GetRegionByPid(parentID);
        }

        /// <summary>
        /// 插入用户地址
        /// </summary>
        /// <returns></returns>
        public static int AddAddress( int userID,
            string Name,// 收货人姓名
			int Province,
			int City,
			int Area,
			string Address,
			string Telphone,
			string Mobile
            )
        {
            // Returns whatever integer the DAO reports. Nothing here looks for an identical
            // existing address, so callers that want to avoid duplicates call CheckAddressExist
            // first.
            return DAO.AddressDao.AddAddress(userID, Name, Province, City, Area, Address, Telphone, Mobile);
        }

        /// <summary>
        /// 获取用户地址
        /// </summary>
        /// <param name="addressID"></param>
        /// <returns></returns>
        public static AddressInfo GetAddress(int addressID)
        {
            return DAO.AddressDao.GetAddress(addressID);
        }

        /// <summary>
        /// 修改用户地址
        /// </summary>
        /// <returns></returns>
        public static int EditAddress(int addressID,
        int userID,
        string name,
        int province,
        int city,
        int area,
        string address,
        string telphone,
		string mobile
            )
        {
            return DAO.AddressDao.EditAddress(addressID, userID, name, province, city, area, address, telphone, mobile);
        }

        public static List<AddressInfo> GetAddresList(int userID)
        {
            return DAO.AddressDao.GetAddresList(userID);
        }
        /// <summary>
        /// 删除地址
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="addressID"></param>
        /// <returns></returns>
        public static bool DeleteAddress(int userID, int addressID)
        {
            // Any positive affected-row count becomes true; 0 or a negative result becomes false.
            int num = DAO.AddressDao.DeleteAddress(userID, addressID);
            if (num > 0)
                return true;
            else
                return false;
        }

        /// <param name="userID"></param>
        /// <param name="consignee"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        public static bool CheckAddressExist(int userID, string consignee, string address)
        {
            return DAO.AddressDao.CheckAddressExist(userID, consignee, address);

        }

        /// <param name="province"></param>
        /// <param name="city"></param>
        /// <param name="area"></param>
        /// <returns></returns>
        public static ArrayList GetFullRegion(string province, string city, string area)
        {
            // The result is a status list: index 0 holds "OK" or "ERROR", and only on OK does
            // index 1 hold the three names joined with no separator, e.g. names A, B and C give
            // "ABC".
            ArrayList list = new ArrayList();
            string prov = GetRegionName(province);
            // Lookups stop at the first region that fails, so a bad province skips the city and
            // area lookups.
            if (prov == null)
            {
                list.Add("ERROR");
                return list;
            }
            string c = GetRegionName(city);
            if (c == null)
            {
                list.Add("ERROR");
                return list;
            }
            string a = GetRegionName(area);
            if (a == null)
            {
                list.Add("ERROR");
                return list;

            }
            list.Add("OK");
            list.Add(prov + c + a);
            return list;
        }

        /// <summary>
        /// 返回该地区的支持的支付方式
        /// </summary>
        /// <param name="regionID"></param>
        /// <returns></returns>
        public static PayType GetRegionPayType(string regionID)
        {
            // A missing region (null or empty table) falls back to NoLimit rather than failing.
            DataTable dt = DAO.AddressDao.GetRegionByID( regionID);
            if (dt == null  || dt.Rows.Count == 0)
                return PayType.NoLimit;
            // The cast expects a non-null boolean column; a DBNull value makes it throw
            // InvalidCastException.
            bool IS_PAY_ONLINE = (bool)dt.Rows[0]["IS_PAY_ONLINE"];
            if (IS_PAY_ONLINE)//是否支持在线支付
                return PayType.OnLineOnly;

            return PayType.NoLimit;
        }

        /// <summary>
        /// 根据地区代号获取地区名
        /// </summary>
        /// <param name="regionID"></param>
        /// <returns></returns>
        public static string GetRegionName(string regionID)
        {
            // IDs that are null or contain anything other than ASCII digits and hyphens return
            // null without touching the cache or database.
            if (regionID == null || !Verify.IsNumber(regionID))
            {
                return null;
            }
            // All region names share one Redis hash under "TEMP", keyed by the region ID string
            // exactly as given, so "12" and "012" are separate fields.
            string key = "SYS_ADDRESS_NAME_LIST";
            string field = regionID;
            string cachevalue = Redis.GetValueFromHash<string>("TEMP", key, field);
            // On a cache miss the name is read from the database and written back. An ID with no
            // row is never cached, so it is queried again on every call and null is returned.
            if (cachevalue == null)
            {
                DataTable dt = DAO.AddressDao.GetRegionByID( regionID);
                if (dt != null && dt.Rows.Count > 0)
                {
                    cachevalue = (string)dt.Rows[0]["RegionName"];
                    Redis.SetEntryInHash("TEMP", key, field, cachevalue);
                }
            }
            return cachevalue;
        }

        /// <summary>
        /// 设置为默认的收获地址
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="addressID"></param>
        /// <returns></returns>
        public static bool SetDefaultAddress(int userID, string addressID)
        {
            // addressID is a string here, unlike the int IDs the other methods take, and the DAO's
            // boolean is returned unchanged.
            return DAO.AddressDao.SetDefaultAddress(userID, addressID);
        }

        /// <summary>
        /// 获取默认的AddreesInfo，若无设置最新的那个
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static AddressInfo GetDefaultAddress(int userID)
        {
            List<AddressInfo> list = GetAddresList(userID);
            // Returns null when the user has no addresses at all.
            if (list == null || list.Count == 0)
                return null;
            // Find returns the first entry flagged IsDefault, so if several are flagged, the
            // earliest in list order wins.
            AddressInfo adr = list.Find(ad => ad.IsDefault == true);
            if (adr == null)
            {
                
                // With no default set, the first entry is taken: the DAO lists the newest first.
                adr = list[0];
            }
            return adr;
        }

    }
}
