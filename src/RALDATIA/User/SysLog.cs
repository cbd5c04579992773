/*
 * Keeps two Redis-backed activity logs: product clicks buffered per product in the TEMP store and
 * written to the database once a count passes 10, and a recent-purchase sorted set in the SESSION
 * store scored by Unix time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RALDATIA.Business;
using System.Web;

namespace RALDATIA.User
{
	public class SysLog
	{
		const string ClickKey = "PRODUCT_CLICK";

		public SysLog()
		{
		}


		
		private static object lockObj = new object();
		public static void LogProdClick(string prodID)
		{
            string clickKey = GetProdClickKey(prodID);
            
            // The count is taken and sent under one lock, so within this process each click is
            // sent once and none made between the send and the removal is lost.
            lock (lockObj)
            {
				// E.g. the eleventh buffered click makes cnt 11, so 11 clicks are written and the
				// counter key removed, and the next batch starts from zero.
				var cnt = Redis.Increment("TEMP", clickKey);
                if (cnt > 10)
                {
					WriteToServer(prodID, cnt);
				}
            }
		}

        private static void WriteToServer(string prodID, long count)
        {
            string clickKey = GetProdClickKey(prodID);
            // Re-entering lockObj from LogProdClick works because C# monitors are reentrant on the
            // same thread.
            lock (lockObj)
            {
                Business.Product.IncProductClick(prodID, Convert.ToInt32(count));
                Redis.Remove("TEMP", clickKey);
            }
        }

		private static string GetProdClickKey(string prodID)
		{
			return "PRODUCT_CLICK_" + prodID;
		}

		public static void SetUserBuyLog(DataTable shopCart)
		{

			double score = Common.Utility.GetUnixTimeStamp(DateTime.Now);
			string listKey = "SYS_BUY_LOG_LIST";
            for (int i = 0; i < shopCart.Rows.Count; i++)
            {
				string prodID = (string)shopCart.Rows[i]["ITEM_VALUE"];
				// These four product IDs are never added to the purchase log.
				if (Common.Utility.CheckStrInArrayList(prodID, new string[]{"1000418", "1000414","1000674","1000692"}))
				{
					continue;
				}
				Redis.AddItemToSortedSet("SESSION", listKey,prodID, score);
            }
			if (DateTime.Now.Millisecond < 100)
			{
				Redis.RemoveRangeFromSortedSet("SESSION", listKey, 0, -50);

			}
		}

		public static List<string> GetUserBuyLog()
		{
			string listKey = "SYS_BUY_LOG_LIST";
			return Redis.GetRangeFromList("SESSION", listKey, 0, 10, "DESC");
		}

	}
}
