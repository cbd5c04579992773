/*
 * Business layer for group-buy offers. The admin methods write through GroupBuyDao, and
 * UpdateProdTuan, EditProductDesc and EditProductNote first push the change into the TuanOP cache.
 * GetTuanListNow reads one page of WEB_TUAN rows through DataQuery and maps them onto GroupBuy
 * objects. AddSaleCount validates the ID before TuanOP updates the sold count.
 */
using System;
using System.Data;
using System.Collections.Generic;
using RALDATIA.Common;
using RALDATIA.Model;

namespace RALDATIA.Business
{
    /// <summary>
    /// 团购业务类
    /// </summary>
    public class GroupBuying
    {

        #region 团购商品的后台管理

        public static bool AddProdTuan(GroupBuy tuan)
        {
            return DAO.GroupBuyDao.AddProdTuan(tuan);
        }
        public static GroupBuy GetGroupBuyPro(int tuanID)
        {
            // The DAO takes the ID as a string, so the int is converted here.
            return DAO.GroupBuyDao.GetTuanInfo(tuanID.ToString());
        }

        public static bool UpdateProdTuan(GroupBuy tuan)
        {
            // The cached copy is replaced first; the method then returns the DAO's result.
            TuanOP.SetTuanInfoToCache(tuan);
            return DAO.GroupBuyDao.UpdateProdTuan(tuan);
        }

        public static bool DelTuanProduct(string tuanID)
        {
            return DAO.GroupBuyDao.DelTuanProduct(tuanID);
        }

        /// <summary>
        /// 编辑团购商品简介
        /// </summary>
        /// <param name="tuanID"></param>
        /// <param name="prodDesc"></param>
        /// <returns></returns>
        public static bool EditProductDesc(string tuanID, string prodDesc)
        {
            TuanOP.SetTuanDesc(tuanID, prodDesc);
            // The DAO returns a count, and any value above zero counts as success.
            return DAO.GroupBuyDao.EditProductDesc(tuanID, prodDesc) > 0;
        }

        /// <summary>
        /// 编辑团购商品的描述
        /// </summary>
        /// <param name="tuanID"></param>
        /// <param name="prodComm"></param>
        /// <returns></returns>
        public static bool EditProductComm(string tuanID, string prodComm)
        {
            // Only the database is written here; the TuanOP cache is not touched.
            return DAO.GroupBuyDao.EditProductComm(tuanID, prodComm) > 0;
        }

        /// <summary>
        /// 编辑团购商品的优惠说明
        /// </summary>
        /// <param name="tuanID"></param>
        /// <param name="note"></param>
        /// <returns></returns>
        public static bool EditProductNote(string tuanID, string note)
        {
            TuanOP.SetTuanNote(tuanID, note);
            return DAO.GroupBuyDao.EditProductNote(tuanID, note) > 0;
        }
        #endregion
        public static List<GroupBuy> GetTuanListNow(int page, out int pageCount)
        {
            // Assigned up front because an out parameter must be set on every path.
            pageCount = 0;

            DataQuery data = new DataQuery("WEB_TUAN");
            string[] fields = new string[] { "ID", "TITLE", "SUBTITLE", "NOTE", "DESCRIPTION", "VPRICE", "PRICE", "START_TIME", "END_TIME", "SALE_COUNT", "MAX_COUNT", "DEFAULT_COUNT", "IMAGE" };
            int total = 0;
            // Pages are fixed at 10 rows, and the same size feeds GetPageCount so the page count
            // matches the query.
            int pageSize = 10;
            //获取团购列表
            DataTable dt = data.GetResult(fields, page, pageSize, 0, "ASC", out total);
            List<GroupBuy> tuanList = new List<GroupBuy>();
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    GroupBuy tuan = new GroupBuy();
                    // Only ID, TITLE and SUBTITLE are copied; the other queried columns stay at
                    // their GroupBuy defaults.
                    tuan.ID = (Int32)dt.Rows[i]["ID"];
                    tuan.Title = (string)dt.Rows[i]["TITLE"];
                    tuan.SubTitle = (string)dt.Rows[i]["SUBTITLE"];
                    tuanList.Add(tuan);
                }
            }
            // Runs even when dt is null, using whatever total GetResult reported.
            pageCount = Utility.GetPageCount(total, pageSize);
            return tuanList;
        }

        //增加已售数量
        public static bool AddSaleCount(string tuanID, int count)
        {
            // A non-numeric ID returns false before TuanOP is reached.
            if (!Verify.IsNumber(tuanID))
            {
                return false;
            }
            return TuanOP.AddSaleCount(tuanID, count);
        }

    }
}
