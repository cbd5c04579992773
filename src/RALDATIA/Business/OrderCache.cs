/*
 * Keeps a user's in-progress checkout choices (delivery address, pay and delivery-time codes,
 * coupon and gift card ID/password pairs) as fields of one hash per user, read and written through
 * Business.Redis under the server name "TEMP". Each setter builds a small Hashtable holding only
 * its own fields and passes it to SetRangeInHash. Every getter reads the whole hash back through
 * GetOrderCacth, which turns a missing or empty hash into null. Values are read back with direct
 * casts, so each field must come back with the type it was written with.
 */
using System.Collections;

namespace RALDATIA.Business
{
    /// <summary>
    /// 订单缓存控制类
    /// </summary>
    public class OrderCache
    {

        #region 私有变量及方法

        private const string ORDER_CHACHE_KEY = "ORDER_CACHE_";
        private const string CHACHE_SERVER = "TEMP";


        /// <summary>
        /// Builds the per-user key by appending the ID to the prefix, e.g. userID 42 gives
        /// "ORDER_CACHE_42"; every read and write in this class goes through it, so all of a user's
        /// fields share one hash.
        /// </summary>
        protected static string GetCahceKey(int userID)
        {
            return ORDER_CHACHE_KEY + userID;
        }


        #endregion

        #region 公共方法

        #region 设置收货人地址
        public static void SetDefaultAddress(int userID, Model.AddressInfo ads)
        {
            // A null address writes nothing, so any address already cached stays.
            if (ads == null) return;
             
            string cacheKey = GetCahceKey(userID);
            Hashtable hash = new Hashtable(); 
            hash["ADDRESS"] = ads.Address;
            hash["PROVINCE_ID"] = ads.ProvinceID;
            hash["CITY_ID"] = ads.CityID;
            hash["AREA_ID"] = ads.AreaID;
            hash["CONSIGNEE"] = ads.Consignee;
            // Null phone numbers are stored as empty strings, so GetDefaultAddress returns ""
            // rather than null for them; Address and Consignee are stored as given.
            hash["MOBILE"] = ads.Mobile??"";
            hash["TELPHONE"] = ads.Telphone??"";

            Business.Redis.SetRangeInHash(CHACHE_SERVER, cacheKey, hash);
             

        }

        /// <summary>
        /// Returns null when the user has no cached hash or the hash has no ADDRESS field, e.g.
        /// when only a pay type was saved. Otherwise the three ID fields are unboxed with (int)
        /// casts, so PROVINCE_ID, CITY_ID and AREA_ID must be present as boxed ints in the returned
        /// hash.
        /// </summary>
        public static Model.AddressInfo GetDefaultAddress(int userID, bool isLoad)
        {
            Hashtable hash = GetOrderCacth(userID);
            if (hash == null) return null;
            if (!hash.ContainsKey("ADDRESS")) return null;

            Model.AddressInfo ads = new RALDATIA.Model.AddressInfo();
            ads.Address = (string)hash["ADDRESS"];
            ads.ProvinceID = (int)hash["PROVINCE_ID"];
            ads.CityID = (int)hash["CITY_ID"];
            ads.AreaID = (int)hash["AREA_ID"];
            ads.Consignee = (string)hash["CONSIGNEE"];
            ads.Mobile = (string)hash["MOBILE"];
            ads.Telphone = (string)hash["TELPHONE"];

            return ads;
        }
         

        #endregion

        #region 设置,获取支付方式

        /// <summary>
        /// 获取订单的支付方式
        /// </summary>
        /// <param name="userID">用户id</param>
        public static Model.OrderPayType GetOrderPayType(int userID)
        {
            Hashtable hash = GetOrderCacth(userID); 
            // Both codes start at "01" and keep that value when the hash is missing or lacks the
            // field; a field present with a non-string value becomes null through the as cast.
            Model.OrderPayType payType = new Model.OrderPayType();
            payType.PayType = "01";//默认货到付款
            payType.DeliverTime = "01";//默认只工作日送货
            if (hash == null) return payType;

            if (hash.ContainsKey("PAY_TYPE")) payType.PayType = hash["PAY_TYPE"] as string;
            if (hash.ContainsKey("DELIVER_TIME")) payType.DeliverTime = hash["DELIVER_TIME"] as string;


            return payType;

        }

        public static void SetOrderPayType(int userID, Model.OrderPayType payType)
        {

            string cacheKey = GetCahceKey(userID);
            Hashtable hash = new Hashtable();
            // Null codes fall back to "01", the same defaults GetOrderPayType uses, so these two
            // fields are never written as null.
            hash["PAY_TYPE"] = payType.PayType??"01";
            hash["DELIVER_TIME"] = payType.DeliverTime??"01";
 
            Business.Redis.SetRangeInHash(CHACHE_SERVER, cacheKey, hash);

        }


        private static Hashtable GetOrderCacth(int userID)
        {
            string cacheKey = GetCahceKey(userID);
            Hashtable hash = Redis.GetAllValueFromHash(CHACHE_SERVER, cacheKey);

            if (hash == null || hash.Count == 0)
            {
                return null;
            }


            return hash;
        }

        /// <summary>
        /// Returns default(T) (0 for int, null for string) when itemName is empty, the user has no
        /// cache, or the field is absent; otherwise the stored object is cast to T, which for value
        /// types must match the stored type exactly. OrderHtml.GetPayTypeDetail reads PROVINCE_ID
        /// through this with T = int.
        /// </summary>
        public static T GetOrderCatchItem<T>(int userID,string itemName)
        {
            if (string.IsNullOrEmpty(itemName)) return default(T);

            Hashtable hash = GetOrderCacth(userID);
            if (hash == null)
            {
                return default(T);
            }
            if (hash.ContainsKey(itemName))
            {
                return (T)hash[itemName];
            }
            return default(T);
        }


        /// <summary>
        /// 设置优惠券的ID与密码
        /// </summary>
        public static void SetCoupon(int userID, string couponID, string password)
        {
            // Both the ID and the password must be non-empty; otherwise nothing is written and any
            // coupon already cached stays.
            if (string.IsNullOrEmpty(couponID) || string.IsNullOrEmpty(password)) return;

             string cacheKey = GetCahceKey(userID);
            Hashtable hash = new Hashtable(); 
            hash["COUPON_ID"] = couponID;
            hash["COUPON_PASSWORD"] = password;
             
            Business.Redis.SetRangeInHash(CHACHE_SERVER, cacheKey, hash);
        }

        /// <summary>
        /// 设置礼品卡的ID与密码
        /// </summary>
        public static void SetGiftCard(int userID, string giftCardID, string password)
        {
            // Same rule as SetCoupon: an empty card ID or password leaves the cached card
            // untouched.
            if (string.IsNullOrEmpty(giftCardID) ||string.IsNullOrEmpty(password)) return;

            string cacheKey = GetCahceKey(userID);
            Hashtable hash = new Hashtable();
            hash["GIFT_CARD_ID"] = giftCardID;
            hash["GIFT_CARD_PASSWORD"] = password;

            Business.Redis.SetRangeInHash(CHACHE_SERVER, cacheKey, hash);
             

        }

        /// <summary>
        /// 清除缓存的优惠券及礼品卡信息
        /// </summary>
        public static void ClearCouponAndGiftCard(int userID)
        {
          
            string cacheKey = GetCahceKey(userID);
            Hashtable hash = new Hashtable();
            // Fields are overwritten with empty strings, not removed, so GetGiftCardAndCoupon
            // returns "" for them afterwards.
            hash["COUPON_ID"] = "";
            hash["COUPON_PASSWORD"] = "";
            hash["GIFT_CARD_ID"] = "";
            hash["GIFT_CARD_PASSWORD"] = "";

            Business.Redis.SetRangeInHash(CHACHE_SERVER, cacheKey, hash);
           
        }

        /// <summary>
        /// 清除缓存的优惠券信息
        /// </summary>
        public static void ClearCoupon(int userID)
        {

            string cacheKey = GetCahceKey(userID);
            Hashtable hash = new Hashtable();
            hash["COUPON_ID"] = "";
            hash["COUPON_PASSWORD"] = "";
            Business.Redis.SetRangeInHash(CHACHE_SERVER, cacheKey, hash);
        }

        /// <summary>
        /// 清除缓存的礼品卡信息
        /// </summary>
        public static void ClearGiftCard(int userID)
        {
            string cacheKey = GetCahceKey(userID);
            Hashtable hash = new Hashtable(); 
            hash["GIFT_CARD_ID"] = "";
            hash["GIFT_CARD_PASSWORD"] = "";

            Business.Redis.SetRangeInHash(CHACHE_SERVER, cacheKey, hash);

        }

        /// <summary>
        /// Returns an array of four: coupon ID, coupon password, gift card ID, gift card password.
        /// With no cached hash all four are null; a field never written reads as null through the
        /// Hashtable indexer, and a cleared one as "".
        /// </summary>
        public static string[] GetGiftCardAndCoupon(int userID)
        {

            Hashtable hash = GetOrderCacth(userID);
            string[] info = new string[4];
            if (hash == null) return info; 
             
            info[0] = (string)hash["COUPON_ID"];
            info[1] = (string)hash["COUPON_PASSWORD"];
            info[2] = (string)hash["GIFT_CARD_ID"];
            info[3] = (string)hash["GIFT_CARD_PASSWORD"];

            return info;
            
        }
        #endregion
        #endregion
    }
}
