/*
 * Stores per-session values as fields of a Redis hash addressed by "SESSION" and the session ID.
 * Each key can carry a companion field "EXPIRE" plus the key that holds a DateTime. Expiry is
 * checked only when a value is read: an expired value has both fields deleted and reads as null.
 * Setting a value without an expiry deletes any companion field, while the expiry-setting methods
 * write or replace it.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Collections;
using RALDATIA.Business;

namespace RALDATIA.Common
{
    public class SessionOP
    {
        private const string EXPIRE_PREFIX = "EXPIRE";
        /// <summary>
        /// Both fields are fetched in one call. A missing value gives null even if an expiry field
        /// exists. The expiry is compared with local DateTime.Now, so an expiry of 10:00 read at
        /// 10:05 deletes both fields and returns null.
        /// </summary>
        public static Object GetSession(string sessionID, string key)
        {
            if (string.IsNullOrEmpty(sessionID) || key==null)
            {
                return null;
            }
            string realKey = key;
            string expireKey = EXPIRE_PREFIX + key;
            string[] keys = new string[] { realKey, expireKey };
            Hashtable table = Redis.GetAllEntriesFromHash("SESSION", sessionID, keys);
            if (!table.Contains(realKey))
            {
                return null;
            }
            if (table.Contains(expireKey) && (DateTime)table[expireKey] < DateTime.Now)
            {                
                Redis.DeleteEntryFromHash("SESSION", sessionID, keys);                
                return null;
            }
            return table[realKey];
        }
        /// <summary>
        /// A missing value or one of another type gives default(T). A key holding a string read as
        /// int therefore returns 0, the same as a stored 0.
        /// </summary>
        public static T GetSession<T>(string sessionID, string key)
        {
            Object o = GetSession(sessionID, key);
            if (o == null ||  !(o is T))
                return default(T);
            return (T)o;
        }
        public static bool SetSession(string sessionID,string key, Object value)
        {
            if (string.IsNullOrEmpty(sessionID) || key==null) return false;            
            // A value set without expiry drops any expiry an earlier value left.
            Redis.DeleteEntryFromHash("SESSION", sessionID, EXPIRE_PREFIX + key);
            return Redis.SetEntryInHash("SESSION",sessionID, key, value);
        }
        /// <summary>
        /// An expiry already in the past returns false and writes nothing. The expiry field is
        /// written before the value.
        /// </summary>
        public static bool SetSession(string sessionID, string key, Object value, DateTime expireTime)
        {
            if (string.IsNullOrEmpty(sessionID) || key==null || expireTime < DateTime.Now)
                return false;            
            string expireKey = EXPIRE_PREFIX + key;
            Redis.SetEntryInHash("SESSION", sessionID, expireKey, expireTime);
            return Redis.SetEntryInHash("SESSION", sessionID, key, value);
        }
        /// <summary>
        /// A negative span gives a time in the past, so nothing is stored and the result is false.
        /// </summary>
        public static bool SetSession(string sessionID, string key, Object value, TimeSpan ts)
        {
            return SetSession(sessionID, key, value, DateTime.Now + ts);
        }
        /// <summary>
        /// Deletes the value and its expiry field and always returns true once both arguments are
        /// non-null.
        /// </summary>
        public static bool RemoveSession(string sessionID, string key)
        {
            if (sessionID==null || key==null)
                return false;
            string realKey = key;
            string expireKey = EXPIRE_PREFIX + key;
            Redis.DeleteEntryFromHash("SESSION", sessionID, realKey);
            Redis.DeleteEntryFromHash("SESSION", sessionID, expireKey);
            return true;
        }
        /// <summary>
        /// Sets an expiry only for a value that exists. With a past expiryTime the value is removed
        /// first, so the lookup below finds nothing and the method returns false.
        /// </summary>
        public static bool SetSessionExpireTime(string sessionID, string key, DateTime expireTime)
        {
            if (sessionID == null || key == null)
                return false;
            if (expireTime < DateTime.Now)
            {
                RemoveSession(sessionID, key);
            }
            object o = Redis.GetValueFromHash("SESSION", sessionID, key);
            if (o == null)
                return false;
            string expireKey = EXPIRE_PREFIX + key;
            return Redis.SetEntryInHash("SESSION", sessionID, expireKey, expireTime);            
        }
        public static bool SetSessionExpireTime(string sessionID, string key, TimeSpan ts)
        {
            return SetSessionExpireTime(sessionID, key, DateTime.Now + ts);
        }
    }
}
