using RALDATIA.Model;
using System;
using System.Collections.Generic;
using System.Web;
using RALDATIA.Common;
using RALDATIA.DAO;
using System.Web.Script.Serialization;

namespace RALDATIA.Business
{
    /// <summary>
    /// Content blocks: a draft item list and a published item list per CMS record, both stored as
    /// serialized JSON.
    /// </summary>
    public class UserCms
    {
        #region CmsItem操作
        public static bool AddCmsItem(int cmsID, CmsItem cmsItem)
        {
            if (cmsItem == null)
                return false;
            List<CmsItem> reviewList = GetCmsItemList(cmsID);
            if (reviewList == null)
            {
                reviewList = new List<CmsItem>();
            }
            reviewList.Add(cmsItem);
            return SaveCmsContent(cmsID, reviewList);
        }

        public static bool EditCmsItem(int cmsID, CmsItem cmsItem)
        {
            if (cmsItem == null)
                return false;
            List<CmsItem> reviewList = GetCmsItemList(cmsID);
            if (reviewList == null)
            {
                return false;
            }
            // Items are matched by ItemID; only the first match is replaced, and the edited item
            // is appended at the end, so position is restored by Sort on the next read.
            var find = reviewList.Find(item => item.ItemID == cmsItem.ItemID);
            if (find == null)
                return false;
            reviewList.Remove(find);
            reviewList.Add(cmsItem);
            return SaveCmsContent(cmsID, reviewList);
        }

        public static bool SaveCmsContent(int cmsID, List<CmsItem> itemList)
        {
            JavaScriptSerializer sr = new JavaScriptSerializer();
            string result = sr.Serialize(itemList);
            // Success means the DAO reported at least one affected row.
            return UserCmsDao.SaveCmsContent(cmsID, result) > 0;
        }

        public static bool SaveCmsContentPublish(int cmsID, List<CmsItem> itemList)
        {
            JavaScriptSerializer sr = new JavaScriptSerializer();
            string result = sr.Serialize(itemList);
            return UserCmsDao.SaveCmsContentPublish(cmsID, result) > 0;
        }

        public static List<CmsItem> GetCmsItemList(int cmsID)
        {
            string sReview = UserCmsDao.GetCmsContent(cmsID);
            // Null content gives null; a stored empty array gives an empty list. Callers tell "no
            // record" apart from "no items" this way.
            if (sReview != null)
            {
                JavaScriptSerializer sr = new JavaScriptSerializer();
                List<CmsItem> listReview = sr.Deserialize(sReview, typeof(List<CmsItem>)) as List<CmsItem>;
                if (listReview != null)
                {
                    // Items come back ordered by their Sort value, not by insertion order.
                    listReview.Sort((a, b) => a.Sort.CompareTo(b.Sort));
                }
                return listReview;
            }
            return null;
        }

        public static List<CmsItem> GetCmsItemList(string cmsKey)
        {
            string sReview = UserCmsDao.GetCmsContentByKey(cmsKey);
            if (sReview != null)
            {
                JavaScriptSerializer sr = new JavaScriptSerializer();
                List<CmsItem> listReview = sr.Deserialize(sReview, typeof(List<CmsItem>)) as List<CmsItem>;
                if (listReview != null)
                {
                    listReview.Sort((a, b) => a.Sort.CompareTo(b.Sort));
                }
                return listReview;
            }
            return null;
        }

        public static List<CmsItem> GetCmsItemPublishList(string cmsKey)
        {
            string sReview = UserCmsDao.GetCmsContentPublishByKey(cmsKey);
            if (sReview != null)
            {
                JavaScriptSerializer sr = new JavaScriptSerializer();
                List<CmsItem> listReview = sr.Deserialize(sReview, typeof(List<CmsItem>)) as List<CmsItem>;
                if (listReview != null)
                {
                    listReview.Sort((a, b) => a.Sort.CompareTo(b.Sort));
                }
                return listReview;
            }
            return null;
        }

        /// <summary>
        /// Review mode reads the draft list uncached; otherwise the published list is read, through
        /// the local cache when cacheMinute is positive.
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
                    // Draft and published reads use different sources but only published results
                    // are cached, under a key prefixed with WEB_CMSITEM_.
                    var result = LocalCache.GetLocalCache<List<CmsItem>>("WEB_CMSITEM_" + cmsKey);
                    if (result != null)
                    {
                        return result;
                    }
                }
                var result2 = GetCmsItemPublishList(cmsKey);
                // The result is stored even when it is null or cacheMinute is zero or negative; a
                // null result is never returned from the cache because of the check above.
                LocalCache.SetLocalCache("WEB_CMSITEM_" + cmsKey, result2, cacheMinute);
                return result2;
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
        public static bool DeleteCmsItem(int cmsID, string itemID)
        {
            List<CmsItem> reviewList = GetCmsItemList(cmsID);
            if (reviewList == null || reviewList.Count == 0)
            {
                return false;
            }
            // Every item with the given ItemID is removed; saving still happens when nothing
            // matched.
            reviewList.RemoveAll(item => item.ItemID == itemID);
            return SaveCmsContent(cmsID, reviewList);
        }

        public static bool DeleteUserCms(int cmsID)
        {
            return UserCmsDao.DeleteUserCms(cmsID) > 0;
        }

        public static bool PublishUserCms(int cmsID)
        {
            // A stored empty list still publishes, clearing the published content.
            List<CmsItem> reviewList = GetCmsItemList(cmsID);
            if (reviewList == null)
            {
                return false;
            }
            for (int i = 0; i < reviewList.Count; i++)
            {
                reviewList[i].IsPublish = true;
            }
            // The draft is saved with IsPublish set first; the published copy is written only if
            // that save succeeds, so a failure between the two writes leaves the draft marked
            // published while the published list is unchanged.
            if (SaveCmsContent(cmsID, reviewList))
            {
                return (SaveCmsContentPublish(cmsID, reviewList));
            }
            return false;
        }

        #endregion
    }
}
