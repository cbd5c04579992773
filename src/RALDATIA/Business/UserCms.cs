/*
 * Stores each CMS block's items as a JSON array in two copies through UserCmsDao: a working copy
 * that the add, edit and delete methods change, and a published copy written only by
 * PublishUserCms. Item methods load the full working list, change it and save it all back, and
 * every read sorts by Sort ascending. The three-argument GetCmsItemList chooses between them.
 * Review mode reads the working copy uncached, while normal mode reads the published copy and
 * caches it in LocalCache under "WEB_CMSITEM_" plus the key.
 */
using RALDATIA.Model;
using System;
using System.Collections.Generic;
using System.Web;
using RALDATIA.Common;
using RALDATIA.DAO;
using System.Web.Script.Serialization;

namespace RALDATIA.Business
{
    public class UserCms
    {
        #region CmsItem操作
        /// <summary>
        /// A null item returns false, and missing content starts an empty list. An existing ItemID
        /// is not checked, so the same ID can be stored twice.
        /// </summary>
        public static bool AddCmsItem(int cmsID, CmsItem cmsItem)
        {
            if (cmsItem == null)
                return false;
            List<CmsItem> itemList = GetCmsItemList(cmsID);
            if (itemList == null)
            {
                itemList = new List<CmsItem>();
            }
            itemList.Add(cmsItem);
            return SaveCmsContent(cmsID, itemList);
        }

        /// <summary>
        /// Finds the first item with the same ItemID, removes it and appends the new one. Order
        /// does not matter because reads sort by Sort. A missing list or no match returns false
        /// without saving.
        /// </summary>
        public static bool EditCmsItem(int cmsID, CmsItem cmsItem)
        {
            if (cmsItem == null)
                return false;
            List<CmsItem> itemList = GetCmsItemList(cmsID);
            if (itemList == null)
            {
                return false;
            }
            var find = itemList.Find(item => item.ItemID == cmsItem.ItemID);
            if (find == null)
                return false;
            itemList.Remove(find);
            itemList.Add(cmsItem);
            return SaveCmsContent(cmsID, itemList);
        }

        /// <summary>
        /// Writes only the working copy, so readers of the published copy see no change until
        /// PublishUserCms runs.
        /// </summary>
        public static bool SaveCmsContent(int cmsID, List<CmsItem> itemList)
        {
            JavaScriptSerializer sr = new JavaScriptSerializer();
            string result = sr.Serialize(itemList);
            return UserCmsDao.SaveCmsContent(cmsID, result) > 0;
        }

        /// <summary>
        /// Writes only the published copy. PublishUserCms calls it after the working copy has been
        /// saved.
        /// </summary>
        public static bool SaveCmsContentPublish(int cmsID, List<CmsItem> itemList)
        {
            JavaScriptSerializer sr = new JavaScriptSerializer();
            string result = sr.Serialize(itemList);
            return UserCmsDao.SaveCmsContentPublish(cmsID, result) > 0;
        }

        /// <summary>
        /// Null content gives null. Otherwise items are sorted by Sort, for example 2, 0, 1 becomes
        /// 0, 1, 2, and equal Sort values may come back in either order.
        /// </summary>
        public static List<CmsItem> GetCmsItemList(int cmsID)
        {
            string content = UserCmsDao.GetCmsContent(cmsID);
            if (content != null)
            {
                JavaScriptSerializer sr = new JavaScriptSerializer();
                List<CmsItem> itemList = sr.Deserialize(content, typeof(List<CmsItem>)) as List<CmsItem>;
                if (itemList != null)
                {
                    itemList.Sort((a, b) => a.Sort.CompareTo(b.Sort));
                }
                return itemList;
            }
            return null;
        }

        public static List<CmsItem> GetCmsItemList(string cmsKey)
        {
            string content = UserCmsDao.GetCmsContentByKey(cmsKey);
            if (content != null)
            {
                JavaScriptSerializer sr = new JavaScriptSerializer();
                List<CmsItem> itemList = sr.Deserialize(content, typeof(List<CmsItem>)) as List<CmsItem>;
                if (itemList != null)
                {
                    itemList.Sort((a, b) => a.Sort.CompareTo(b.Sort));
                }
                return itemList;
            }
            return null;
        }

        /// <summary>
        /// Same parsing and sorting as the other readers, but it reads the published copy by key.
        /// </summary>
        public static List<CmsItem> GetCmsItemPublishList(string cmsKey)
        {
            string content = UserCmsDao.GetCmsContentPublishByKey(cmsKey);
            if (content != null)
            {
                JavaScriptSerializer sr = new JavaScriptSerializer();
                List<CmsItem> itemList = sr.Deserialize(content, typeof(List<CmsItem>)) as List<CmsItem>;
                if (itemList != null)
                {
                    itemList.Sort((a, b) => a.Sort.CompareTo(b.Sort));
                }
                return itemList;
            }
            return null;
        }

        /// <summary>
        /// isReview true always reads the working copy and ignores cacheMinute. Otherwise a
        /// non-null cached list is returned when cacheMinute is above zero, and a miss reloads the
        /// published copy and stores it. Nothing in this class clears that cache key, so publishing
        /// does not remove an entry that is already cached.
        /// </summary>
        public static List<CmsItem> GetCmsItemList(string cmsKey, bool isReview, int cacheMinute)
        {
            if (isReview)
            {
                return GetCmsItemList(cmsKey);
            }
            else
            {
                if (cacheMinute > 0)
                {
                    var result = LocalCache.GetLocalCache<List<CmsItem>>("WEB_CMSITEM_" + cmsKey);
                    if (result != null)
                    {
                        return result;
                    }
                }
                var itemList = GetCmsItemPublishList(cmsKey);
                LocalCache.SetLocalCache("WEB_CMSITEM_" + cmsKey, itemList, cacheMinute);
                return itemList;
            }
        }

        #endregion

        #region UserCms操作
        public static bool AddUserCms(string cmsTitle, string cmsDesc, string cmsPage)
        {
            return UserCmsDao.AddUserCms(cmsTitle, cmsDesc, cmsPage) > 0;
        }

        public static bool UpdateUserCms(int cmsID, string cmsTitle, string cmsDesc, string cmsPage)
        {
            return UserCmsDao.UpdateUserCms(cmsID, cmsTitle, cmsDesc, cmsPage) > 0;
        }

        public static Model.UserCms GetUserCms(int cmsID)
        {
            return UserCmsDao.GetUserCms(cmsID);
        }
        /// <summary>
        /// A missing or empty list returns false. Otherwise every entry with that ItemID is removed
        /// and the list is saved even if nothing matched.
        /// </summary>
        public static bool DeleteCmsItem(int cmsID, string itemID)
        {
            List<CmsItem> itemList = GetCmsItemList(cmsID);
            if (itemList == null || itemList.Count == 0)
            {
                return false;
            }
            itemList.RemoveAll(item => item.ItemID == itemID);
            return SaveCmsContent(cmsID, itemList);
        }

        public static bool DeleteUserCms(int cmsID)
        {
            return UserCmsDao.DeleteUserCms(cmsID) > 0;
        }

        /// <summary>
        /// Sets IsPublish on every working item and then writes the same list to both copies. For
        /// example, three items with IsPublish false are all marked true and stored identically in
        /// both copies. A failed working save returns false and leaves the published copy as it
        /// was. A failed published save returns false after the working copy already holds
        /// IsPublish true. A missing working list returns false.
        /// </summary>
        public static bool PublishUserCms(int cmsID)
        {
            List<CmsItem> itemList = GetCmsItemList(cmsID);
            if (itemList == null)
            {
                return false;
            }
            for (int i = 0; i < itemList.Count; i++)
            {
                itemList[i].IsPublish = true;
            }
            if (SaveCmsContent(cmsID, itemList))
            {
                return (SaveCmsContentPublish(cmsID, itemList));
            }
            return false;
        }

        #endregion
    }
}
