/*
 * Per-request view of a browser session whose data lives in the Redis "SESSION" store, under
 * SESSION_USER_KEY plus a session id kept in the session_id cookie. The constructor order matters:
 * InitUserSession sets SessionID, which every later key is built from; InitUserSource may then
 * store the source; and InitUserInfo reads the stored fields back. A user counts as logged in only
 * when the uid cookie equals the LOGIN_TOKEN stored in the session hash. SetUserLogin writes that
 * token to both the hash and the cookie, and Logout removes both. The Get, Set and Remove methods
 * pass values to SessionOP under the same per-session key.
 */
using System;
using System.Web;
using RALDATIA.Common;
using System.Collections;
using System.Net.Sockets;
using System.Security.Cryptography;
using RALDATIA.Business;

namespace RALDATIA.User
{
    public class Session
    {
        private static readonly string SESSION_NAME = "session_id"; //sessionid存放于cookie中的key名称
        private static readonly string USER_AUTH = "uid"; //userid存放于cookie中的key名称
        private static readonly int SESSION_EXPIRE = 1440; //会话默认过期时间
        private static readonly string SESSION_USER_KEY = "SESSION_USER"; //用户会话存储在keystore中的key的前缀

        /// <summary>
        /// Holds the 32 hex digits of a GUID in "N" format, read from the cookie or newly issued.
        /// </summary>
        public string SessionID { get; private set; }
        /// <summary>
        /// Set to -1 by Logout or by a failed token check. It stays at 0 when the hash holds no
        /// USER_ID or LOGIN_TIME.
        /// </summary>
        public int UserID { get; private set; }
        public string LoginName { get; private set; }
        public DateTime LastAccessTime { get; private set; }
        public string Source { get; set; } //用户来源
        public string NiceName { get; set; } //用户昵称
        /// <summary>
        /// Needs HttpContext.Current, since each Init method reads the current request or writes
        /// response cookies.
        /// </summary>
        public Session(bool status)
        {
            InitUserSession();
            InitUserSource();
            InitUserInfo();
        }
        /// <summary>
        /// 获取最后一次访问时间
        /// </summary>
        public string GetLastAccessTime()
        {
            return GetSession<DateTime>("LAST_ACCESS_TIME").ToString();
        }
        /// <summary>
        /// 设置最后一次访问时间
        /// </summary>
        /// <param name="dateTime"></param>
        private void SetLastAccessTime(DateTime dateTime)
        {
            SetSession("LAST_ACCESS_TIME", dateTime);
        }
        /// <summary>
        /// 设置session
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetSession(string key, object value)
        {
            // Every SetSession, GetSession and RemoveSession overload uses the key
            // SESSION_USER_KEY + SessionID, so values are scoped to this browser session.
            SessionOP.SetSession(SESSION_USER_KEY + SessionID, key, value);
        }
        /// <summary>
        /// 移除session
        /// </summary>
        /// <param name="key"></param>
        public void RemoveSession(string key)
        {
            SessionOP.RemoveSession(SESSION_USER_KEY + SessionID, key);
        }
        /// <summary>
        /// 设置
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="expireTime"></param>
        public void SetSession(string key, object value, DateTime expireTime)
        {
            SessionOP.SetSession(SESSION_USER_KEY + SessionID, key, value, expireTime);
        }
        /// <summary>
        /// 设置
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="ts"></param>
        public void SetSession(string key, object value, TimeSpan ts)
        {
            SessionOP.SetSession(SESSION_USER_KEY + SessionID, key, value, ts);
        }
        /// <summary>
        /// 获取session对应的value值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetSession(string key)
        {
            return SessionOP.GetSession<string>(SESSION_USER_KEY + SessionID, key);
        }
        /// <summary>
        /// 获取session对应的value值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public T GetSession<T>(string key)
        {
            return SessionOP.GetSession<T>(SESSION_USER_KEY + SessionID, key);
        }
        /// <summary>
        /// 退出用户登录
        /// </summary>
        /// <returns></returns>
        public bool Logout()
        {
            // Only USER_ID, USER_NAME and LOGIN_TOKEN are removed; NICE_NAME, LOGIN_TIME and
            // SOURCE stay in the hash. With USER_ID gone, InitUserInfo skips the login check on
            // later requests. The method returns true in every case.
            UserID = -1;
            LoginName = null;
            Redis.DeleteEntryFromHash("SESSION", SESSION_USER_KEY + SessionID, new string[] { "USER_ID", "USER_NAME", "LOGIN_TOKEN" });
            HttpCookie cookie = new HttpCookie(USER_AUTH);
            cookie.Value = string.Empty;
            // A past expiry date tells the browser to drop the uid cookie.
            cookie.Expires = DateTime.Now.AddDays(-1);
            HttpContext.Current.Response.Cookies.Set(cookie);
            return true;
        }
        /// <summary>
        /// 用户登录
        /// </summary>
        /// <param name="loginName">用户名</param>
        /// <param name="password">密码</param>
        /// <returns></returns>
        public int SetUserLogin(string loginName, string password)
        {
            // A positive return from User.Login means success, and the method then returns 1, not
            // the id. For example, an id of 1234 gives UserID 1234 and a result of 1, while a
            // Login result of -2 is passed back unchanged.
            int userID = RALDATIA.Business.User.Login(loginName, password);
            if (userID > 0)
            {
                UserID = userID;
                LoginName = loginName;
                // Stored as a uint Unix timestamp; InitUserInfo unboxes LOGIN_TIME as uint, so the
                // value must come back from Redis with that type.
                uint timeSptap = Utility.GetUnixTimeStamp(DateTime.Now);
                string loginToken = NewLoginToken();
                //userinfo written into redis
                Hashtable ht = new Hashtable();
                ht["USER_ID"] = userID;
                ht["USER_NAME"] = loginName;
                // The nickname starts out equal to the login name.
                ht["NICE_NAME"] = loginName;
                ht["LOGIN_TIME"] = timeSptap;
                ht["LOGIN_TOKEN"] = loginToken;
                Redis.SetRangeInHash("SESSION", SESSION_USER_KEY + SessionID, ht);
                //userinfo written into cookie
                HttpCookie cookie = new HttpCookie(USER_AUTH);
                // The uid cookie is given no Expires, so the browser keeps it only for its own
                // session, while session_id persists.
                cookie.Value = loginToken;
                HttpContext.Current.Response.Cookies.Set(cookie);
                return 1;
            }
            else
                return userID;
        }
        /// <summary>
        /// 清除用户登录信息
        /// </summary>
        /// <param name="userID"></param>
        public void ClearUserInfo(int userID)
        {

        }
        /// <summary>
        /// 初始化用户信息
        /// </summary>
        private void InitUserInfo()
        {
            string[] members = new string[] { "USER_ID", "USER_NAME", "LAST_ACCESS_TIME", "SOURCE", "NICE_NAME", "LOGIN_TIME" };
            Hashtable ht = Redis.GetAllEntriesFromHash("SESSION", SESSION_USER_KEY + SessionID, members);
            // The token check runs only when both USER_ID and LOGIN_TIME are present.
            if (ht.Contains("USER_ID") && ht.Contains("LOGIN_TIME"))
            {
                int userID = (int)ht["USER_ID"];
                uint loginTime = (uint)ht["LOGIN_TIME"];
                //判断是否是已登录状态
                if (CheckUserLogin(userID, loginTime))
                {
                    UserID = userID;
                    // Reached only after the uid cookie matched the stored token.
                    LoginName = ht["USER_NAME"].ToString();
                }
                else
                {
                    UserID = -1;
                }
            }
            if (ht.Contains("SOURCE"))
            {
                Source = ht["SOURCE"].ToString();
            }
            if (ht.Contains("NICE_NAME"))
            {
                NiceName = ht["NICE_NAME"].ToString();
            }
            if (ht.Contains("LAST_ACCESS_TIME"))
            {
                LastAccessTime = (DateTime)ht["LAST_ACCESS_TIME"];
                // Writes a new time only when the stored one is more than 5 minutes old. For
                // example, a stored 10:00 checked at 10:04 is left as is, but at 10:06 it is
                // rewritten.
                if (DateTime.Now.AddMinutes(-5) > LastAccessTime)
                {
                    SetLastAccessTime(DateTime.Now);
                }
            }
            else
            {
                // First visit, or no stored time: record the current time.
                SetLastAccessTime(DateTime.Now);
            }
        }
        /// <summary>
        /// 检查用户是否已登录
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="loginTime"></param>
        /// <returns></returns>
        private bool CheckUserLogin(int userID, uint loginTime)
        {
            HttpRequest request = HttpContext.Current.Request;
            // The uid cookie holds the token that SetUserLogin issued.
            HttpCookie tokenCookie = request.Cookies[USER_AUTH];
            //如果没有cookie
            if (tokenCookie == null)
            {
                return false;
            }
            string storedToken = GetLoginToken(userID, loginTime);
            if (string.IsNullOrEmpty(storedToken))
            {
                return false;
            }
            // Plain string equality between the cookie value and the token stored for this session
            // id.
            return tokenCookie.Value == storedToken;
        }
        /// <summary>
        /// 获取登录验证token
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="loginTime"></param>
        /// <returns></returns>
        private string GetLoginToken(int userID, uint loginTime)
        {
            // Reads LOGIN_TOKEN from this session's hash; the result is null when the hash, the
            // field or its value is absent.
            Hashtable ht = Redis.GetAllEntriesFromHash("SESSION", SESSION_USER_KEY + SessionID, new string[] { "LOGIN_TOKEN" });
            if (ht == null || !ht.Contains("LOGIN_TOKEN") || ht["LOGIN_TOKEN"] == null)
            {
                return null;
            }
            return ht["LOGIN_TOKEN"].ToString();
        }
        /// <summary>
        /// 生成登录验证token
        /// </summary>
        /// <returns></returns>
        private static string NewLoginToken()
        {
            // 32 random bytes become 64 lowercase hex characters once BitConverter's dashes are
            // removed.
            byte[] bytes = new byte[32];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// 生成新的session_id/更新cookie session_id
        /// </summary>
        /// <returns></returns>
        private Guid GetNewSessionID()
        {
            Guid guid = Guid.NewGuid();
            // Draws GUIDs until one has no existing session entry, then sends it in a session_id
            // cookie with Expires set to DateTime.MaxValue, so the browser keeps it.
            while (Redis.Exists("SESSION", SESSION_USER_KEY + guid.ToString("N")))
            {
                guid = Guid.NewGuid();
            }
            HttpCookie cookie = new HttpCookie(SESSION_NAME);
            cookie.Value = guid.ToString("N");
            cookie.Expires = DateTime.MaxValue;
            HttpContext.Current.Response.Cookies.Set(cookie);
            return guid;
        }
        /// <summary>
        /// 初始化session_id
        /// </summary>
        private void InitUserSession()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpCookieCollection collection = request.Cookies;
            Guid guid = Guid.Empty;
            // When the request has no cookie collection, no cookie is issued and guid keeps its
            // initial value.
            if (collection != null)
            {
                HttpCookie cookie = collection[SESSION_NAME];
                if (cookie != null)
                {
                    string guidStr = cookie.Value.ToString();
                    // A cookie that is not a 32-digit "N" GUID is replaced with a new id and a new
                    // cookie.
                    if (!Guid.TryParseExact(guidStr, "N", out guid))
                    {
                        guid = GetNewSessionID();
                    }
                }
                else
                {
                    guid = GetNewSessionID();
                }
            }
            SessionID = guid.ToString("N");
        }
        /// <summary>
        /// 初始化访用户来源信息
        /// </summary>
        private void InitUserSource()
        {
            // A non-empty source query parameter is stored for 30 days through the TimeSpan
            // overload; InitUserInfo later reads it back as SOURCE.
            string source = HttpContext.Current.Request.QueryString["source"];
            if (!string.IsNullOrEmpty(source))
            {
                SetSession("SOURCE", source, new TimeSpan(30, 0, 0, 0));
            }
        }

    }
}
