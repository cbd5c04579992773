/*
 * Keeps each topic's items as a single JSON array, made with JavaScriptSerializer, in one content
 * field reached through TopticDao. The add, edit and delete item methods each load the whole list,
 * change it in memory and write the whole list back through SaveTopticContent. Readers get the
 * list sorted by Sort ascending, and the key-based read can be served from LocalCache under
 * "WEB_TOPTICITEM_" plus the key. Topic-level methods pass straight to TopticDao and report
 * success when it returns a count above zero.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RALDATIA.Common;
using RALDATIA.Model;
using RALDATIA.DAO;
using System.Web.Script.Serialization;

namespace RALDATIA.Business
{
    public class Toptic
    {
        #region TopticItem操作
        /// <summary>
        /// A null item returns false with nothing saved, and a topic with no stored content starts
        /// from an empty list. ItemID is not checked, so adding an existing ItemID stores a second
        /// entry, which EditTopticItem's Find then shadows because it only sees the first match.
        /// </summary>
        public static bool AddTopticItem(int topticID, TopticItem topticitem)
        {
            if (topticitem == null)
                return false;
            List<TopticItem> itemlist = GetTopticItemList(topticID);
            if (itemlist == null)
            {
                itemlist = new List<TopticItem>();
            }
            itemlist.Add(topticitem);
            return SaveTopticContent(topticID, itemlist);
        }
        /// <summary>
        /// Replaces the first stored item whose ItemID matches by removing it and appending the new
        /// one. Stored position is unimportant because every read re-sorts by Sort. A missing list
        /// or no match returns false without saving.
        /// </summary>
        public static bool EditTopticItem(int topticID, TopticItem topticitem)
        {
            if (topticitem == null)
                return false;
            List<TopticItem> itemlist = GetTopticItemList(topticID);
            if (itemlist == null)
            {
                return false;
            }
            var find = itemlist.Find(item => item.ItemID == topticitem.ItemID);
            if (find == null)
                return false;
            itemlist.Remove(find);
            itemlist.Add(topticitem);
            return SaveTopticContent(topticID, itemlist);
        }

        /// <summary>
        /// Serializes the whole list, so an empty list is stored as an empty JSON array rather than
        /// cleared. True means the DAO reported at least one row changed.
        /// </summary>
        public static bool SaveTopticContent(int topticID, List<TopticItem> itemList)
        {
            JavaScriptSerializer sr = new JavaScriptSerializer();
            string result = sr.Serialize(itemList);
            return TopticDao.SaveTopticContent(topticID, result) > 0;
        }

        /// <summary>
        /// Null content from the DAO gives null, which callers such as AddTopticItem treat as
        /// "start empty". Sorting by Sort turns stored values 3, 1, 2 into 1, 2, 3. List.Sort is
        /// not stable, so items with equal Sort values may come back in either order.
        /// </summary>
        public static List<TopticItem> GetTopticItemList(int topticID)
        {
            string content = TopticDao.GetTopticContent(topticID);
            if (content != null)
            {
                JavaScriptSerializer sr = new JavaScriptSerializer();
                List<TopticItem> itemList = sr.Deserialize(content, typeof(List<TopticItem>)) as List<TopticItem>;
                if (itemList != null)
                {
                    itemList.Sort((a, b) => a.Sort.CompareTo(b.Sort));
                }
                return itemList;
            }
            return null;
        }

        public static List<TopticItem> GetTopticItemList(string topticKey)
        {
            string content = TopticDao.GetTopticContentByKey(topticKey);
            if (content != null)
            {
                JavaScriptSerializer sr = new JavaScriptSerializer();
                List<TopticItem> itemList = sr.Deserialize(content, typeof(List<TopticItem>)) as List<TopticItem>;
                if (itemList != null)
                {
                    itemList.Sort((a, b) => a.Sort.CompareTo(b.Sort));
                }
                return itemList;
            }
            return null;
        }


        /// <summary>
        /// With cacheMinute above zero, a non-null cached list is returned without reading the DAO.
        /// Otherwise the list is reloaded and stored under the same key. A null result is never
        /// served as a hit, because null counts as a miss.
        /// </summary>
        public static List<TopticItem> GetTopticItemList(string topticKey, int cacheMinute)
        {
            if (cacheMinute > 0)
            {
                var result = LocalCache.GetLocalCache<List<TopticItem>>("WEB_TOPTICITEM_" + topticKey);
                if (result != null)
                {
                    return result;
                }
            }
            var itemList = GetTopticItemList(topticKey);
            LocalCache.SetLocalCache("WEB_TOPTICITEM_" + topticKey, itemList, cacheMinute);
            return itemList;


        }

        #endregion

        #region Toptic操作
        public static bool AddToptic(string topticName, string startTime, string endTime)
        {
            return TopticDao.AddToptic(topticName, startTime, endTime) > 0;
        }

        public static bool UpdateToptic(int topticID, string topticName, string startTime, string endTime)
        {
            return TopticDao.UpdateToptic(topticID, topticName, startTime, endTime) > 0;
        }

        /// <summary>
        /// Reads through UserCmsDao, the same call that UserCms.GetUserCms makes.
        /// </summary>
        public static Model.UserCms GetUserCms(int cmsID)
        {
            return UserCmsDao.GetUserCms(cmsID);
        }
        /// <summary>
        /// A missing or empty list returns false. Otherwise every entry with that ItemID is removed
        /// and the list is saved even if nothing matched, so the result reflects the save and not
        /// whether the item existed.
        /// </summary>
        public static bool DeleteTopticItem(int topticID, string itemID)
        {
            List<TopticItem> itemlist = GetTopticItemList(topticID);
            if (itemlist == null || itemlist.Count == 0)
            {
                return false;
            }
            itemlist.RemoveAll(item => item.ItemID == itemID);
            return SaveTopticContent(topticID, itemlist);
        }

        public static bool DeleteToptic(int topticID)
        {
            return TopticDao.DeleteToptic(topticID) > 0;
        }

        public static string GetTopContent(int topticID)
        {
            return TopticDao.GetTopContent(topticID);
        }
        /// <summary>
        /// Writes the description through its own DAO call and leaves the JSON item list alone.
        /// </summary>
        public static bool EditTopticContent(int topticID, string description)
        {
            return TopticDao.EditTopticContent(topticID, description) > 0;
        }
        #endregion

        public static Model.Toptic GetTopticInfo(int topticID)
        {
            return TopticDao.GetToptic(topticID);
        }
    }
}
