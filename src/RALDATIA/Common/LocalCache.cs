using System;
using System.Collections.Generic;
using System.Web;

namespace RALDATIA.Common
{
    /// <summary>
    /// 本地缓存操作类（使用ASP.Net Cache实现）。
    /// </summary>
    public class LocalCache
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public LocalCache()
        {
        }

        #region SetLocalCache方法
        /// <summary>
        /// 设置本地缓存，单位：分钟
        /// </summary>
        /// <param name="key">Key名</param>
        /// <param name="value">Value值</param>
        public static void SetLocalCache(string key, object value)
        {
            // The default lifetime is 10 minutes.
            SetLocalCache(key, value, 10);
        }

        /// <summary>
        /// 设置本地缓存
        /// </summary>
        /// <param name="key">Key名</param>
        /// <param name="value">Value值</param>
        /// <param name="expireMinute">过期时间（单位：分钟）</param>
        public static void SetLocalCache(string key, object value, int expireMinute)
        {
            // Cache.Insert rejects null, so a null value is skipped and any entry already under
            // the key stays.
            if (value == null)
                return;
            // Zero minutes stores nothing.
            if (expireMinute == 0)
                return;

            // Expiry is absolute from now with no sliding window, so reads do not extend it.
            // Insert replaces any entry under the same key.
            HttpRuntime.Cache.Insert(key, value, null,
                DateTime.Now.AddMinutes(expireMinute), TimeSpan.Zero);
        }
        #endregion

        #region GetLocalCache方法
        /// <summary>
        /// 获取本地缓存
        /// </summary>
        /// <param name="key">Key名</param>
        /// <returns>返回Value值</returns>
        public static object GetLocalCache(string key)
        {
            return HttpRuntime.Cache[key];
        }

        /// <summary>
        /// 获取本地缓存给 泛型参数
        /// </summary>
        /// <typeparam name="T">缓存类型</typeparam>
        /// <param name="key">Key名</param>
        /// <returns>返回Value值</returns>
        public static T GetLocalCache<T>(string key)
        {
            object cacheValue = HttpRuntime.Cache[key];

            // Missing and wrong-type entries both give default(T), so callers cannot tell them
            // apart; for value types that is 0 or false.
            if (cacheValue == null)
                return default(T);

            if (cacheValue is T)
            {
                return (T)HttpRuntime.Cache[key];
            }

            return default(T);
        }
        #endregion

        #region 移除缓存方法
        /// <summary>
        /// 移除本地缓存项
        /// </summary>
        /// <param name="key">Key名</param>
        public void Remove(string key)
        {
            // Removing an absent key does nothing.
            HttpRuntime.Cache.Remove(key);
        }
        #endregion
    }
}
