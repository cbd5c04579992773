/*
 * Thin static layer over CmsDao for reading, creating, editing and publishing content records,
 * with a local cache in front of the DataTable read, keyed by the content ID. The write methods
 * return true when the DAO's affected-row count is above zero.
 */
using System.Data;
using System.Web;
using RALDATIA.Common;
using RALDATIA.Model;
using RALDATIA.DAO;
namespace RALDATIA.Business
{
    public class Cms
    {
 
        public Cms()
        {
        }

        public static string GetCmsContent(int cmsID)
        {
            return CmsDao.GetCmsContent(cmsID); 
        }

        public static DataTable GetCmsDT(string cmsID)
        {
            // Passes 5 as the cacheMinute value.
            return GetCmsDT(cmsID, 5);
        }

        public static DataTable GetCmsDT(string cmsID,int cacheMinute)
        {
            // A non-numeric ID returns null before any cache or database access.
            if (!RALDATIA.Common.Verify.IsNumber(cmsID))
                return null;

            DataTable dt = null;
            // With cacheMinute zero or less the cache is not read, but the fresh table is still
            // passed to SetLocalCache with that value.
            if (cacheMinute > 0)
            {
                // The key joins the ID text, so ID 12 reads WEB_CMS_DT_12.
                dt = RALDATIA.Common.LocalCache.GetLocalCache<DataTable>("WEB_CMS_DT_" + cmsID);
                if (dt != null)
                {
                    return dt;
                }
            }

            dt = CmsDao.GetCmsContentDT(int.Parse(cmsID));
            LocalCache.SetLocalCache("WEB_CMS_DT_" + cmsID, dt, cacheMinute);
            return dt;
        }

        public static bool AddCms(string title,string description,int type,string keyword)
        {
           return CmsDao.AddCms(title, description, type, keyword) > 0;
        }

        public static bool EditCmsContent(int cmsID, string description)
        {
            return CmsDao.EditCmsContent(cmsID, description) > 0;
        }

        public static bool CmsContentPublish(int cmsID)
        {
            return CmsDao.CmsContentPublish(cmsID);
        }
        public static bool EditCms(int cmsID, string title,string description, int type, string keyword)
        {
            return CmsDao.EditCms(cmsID, title, description, type, keyword) >0;
        }

        public static CmsInfo GetUserCms(int cmsID)
        {
            return CmsDao.GetUserCms(cmsID);
        }
    }
}
