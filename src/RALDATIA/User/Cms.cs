/*
 * Exposes CMS item lists for display, either as the list returned by Business.UserCms or as one
 * string of HTML anchor tags.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDATIA.Business;
using RALDATIA.Model;

namespace RALDATIA.User
{
    public class Cms
    {
        /// <summary>
        /// 获取轮窗列表
        /// </summary>
        /// <param name="isReview">是否预览</param>
        public static List<CmsItem> GetCmsList(string cmsKey, bool isReview)
        {
            return Business.UserCms.GetCmsItemList(cmsKey, isReview, 5);
        }

        /// <summary>
        /// 获取轮窗列表链接标签
        /// </summary>
        /// <param name="cmsKey">分站key值</param>
        /// <param name="separator">分隔符</param>
        /// <param name="maxCount">最大数量</param>
        /// <param name="isReview">是否预览</param>
        public static string GetCmsHrefList(string cmsKey, string separator, int maxCount, bool isReview)
        {
            if (separator == null) separator = "";

            // The list is fetched with the same fixed argument 5 as GetCmsList; a null list
            // returns null, while an empty one yields an empty string.
            List<CmsItem> list = Business.UserCms.GetCmsItemList(cmsKey, isReview, 5);
            if (list == null) return null;
            // Emits at most maxCount links; zero or a negative maxCount leaves the loop unrun and
            // returns "". The separator goes only between links, e.g. three items with " | " give
            // a | b | c.
            int count = list.Count > maxCount ? maxCount : list.Count;
            StringBuilder sb = new StringBuilder(); 
            for (int i = 0; i < count; i++)
            {
                sb.Append("<a");
                if (!string.IsNullOrEmpty(list[i].Color))
                {
                    sb.Append(" style=\"color:" + list[i].Color + "\"");
                }
                sb.Append(" href=\"" + list[i].Href + "\">" + list[i].Desciption + "</a>");
                if (i < count - 1)
                {
                    sb.Append(separator);
                }
            }

            return sb.ToString();
        }
    }
}
