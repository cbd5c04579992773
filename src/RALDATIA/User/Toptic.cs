/*
 * Gives user-facing code the site headline items for a CMS key by calling
 * Business.Toptic.GetTopticItemList with a count of 5.
 */
using System.Collections.Generic;
using System.Web;
using RALDATIA.Common;

namespace RALDATIA.User
{
    public  class Toptic
    {
        /// <summary>
        /// 获取网站头条信息
        /// </summary>
        public static List<TopticItem> GetToptic(string cmsKey)
        {
            return Business.Toptic.GetTopticItemList(cmsKey, 5);
        }
    }
}
