/*
 * Keeps a per-session browsing history in Redis under the key "USER_HISTORY:" plus the session ID.
 * Each viewed product is scored by the current Unix time, and reads fetch entries in descending
 * order.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RALDATIA.Business;
using RALDATIA.Common;

/// <summary>
/// 用户浏览历史记录
/// </summary>

namespace RALDATIA.User
{
    public class UserLog
    {
        public static void SetUserHistory(string sessionID, string prodID)
        {
            if (sessionID == null) return;
            double score = Utility.GetUnixTimeStamp(DateTime.Now);
            string channel = "USER_HISTORY:" + sessionID;

            Redis.AddItemToSortedSet("SESSION", channel, prodID, score);
            // Trimming runs only when the clock's millisecond is below 100, about one write in
            // ten, not on every call.
            if (DateTime.Now.Millisecond < 100)
            {
                Redis.RemoveRangeFromSortedSet("SESSION", channel, 0, -50);
            }
        }

        public static List<string> GetUserHistory(string sessionID)
        {
            if (sessionID == null) return null;
            string channel = "USER_HISTORY:" + sessionID;

            return Redis.GetRangeFromList("SESSION", channel, 0, 10, "DESC");
        }
    }
}
