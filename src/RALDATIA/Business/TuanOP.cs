/*
 * Caches group-buy deal data in Redis under the TEMP key space and falls back to GroupBuyDao
 * database reads on a miss or when the cache is bypassed. IDs of current and past deals are
 * rebuilt from the database into sorted sets, scored by row order, with a ten-minute expiry. Each
 * deal's fields go into a per-deal hash that expires five minutes after each full write. Reads
 * that skip the cache always hit the database and rewrite that hash. Sale count, note and
 * description updates each change a single hash field in place.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using RALDATIA.Common;
using RALDATIA.DAO;

namespace RALDATIA.Business
{
    /// <summary>
    /// TuanOP 的摘要说明
    /// </summary>
    public class TuanOP
    {
        /// <summary>
        /// Every Redis call in this class passes this key space together with one of the keys
        /// below.
        /// </summary>
        private const string KEY_SPACE = "TEMP";
        /// <summary>
        /// Key of the sorted set of current deal IDs, rebuilt by InitTuanListNow.
        /// </summary>
        private const string KEY_LIST_NOW = "TUAN_LIST_NOW_v6";
        /// <summary>
        /// Key of the sorted set of past deal IDs; its entry count is also what the history paging
        /// reports.
        /// </summary>
        private const string KEY_LIST_PASS = "TUAN_LIST_PASS_v7";
        /// <summary>
        /// Prefix of per-deal hash keys: GetTuanKey appends an underscore and the deal ID, so deal
        /// 42 uses TUAN_INFO_V6_42.
        /// </summary>
        private const string KEY_INFO = "TUAN_INFO_V6";
        

        public TuanOP()
        {
            
        }

        /// <summary>
        /// 当前的团购编号
        /// </summary>
        /// <returns></returns>
        public static List<string> GetTuanListNow()
        {
            // The no-argument form skips the cache, so each call reloads from the database and
            // rebuilds the cached set.
            return GetTuanListNow(false);
        }
        public static List<string> GetTuanListNow(bool isCache)
        {
            List<string> list;

            // Only a non-empty cached result is returned; null or an empty list falls through to
            // the rebuild.
            if (isCache)
            {
                list = Redis.GetRangeFromList(KEY_SPACE, KEY_LIST_NOW, 0, -1);
                if (list!=null && list.Count!=0)
                {
                    return list;
                }
            }

            //重新初始化缓存
            list = InitTuanListNow();

            // Null when the database returns no table.
            return list;
        }
        /// <summary>
        /// 历史团购列表
        /// </summary>
        /// <param name="index">开始位置</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="pageCount">返回页码</param>
        public static List<string> GetTuanListHistory(int index, int pageSize, out int pageCount)
        {
            // The index is passed on as a zero-based page number, not as a row offset.
            return GetTuanListHistoryFromCache(index, pageSize, out pageCount);
        }

        public static List<string> GetTuanListHistoryFromCache(int pageNum, int pageSize, out int pageCount)
        {
            // The out value is the number of entries in the history set, and a count of 0 is taken
            // to mean the set has not been built or has expired.
            pageCount = Redis.GetSortedSetCount(KEY_SPACE, KEY_LIST_PASS);
            //表尚未建立
            if (pageCount == 0)
            {
                // Rebuilds from the database and counts again; if the query yields no table or no
                // rows, the count stays 0.
                InitTuanListHistory();
                pageCount = Redis.GetSortedSetCount(KEY_SPACE, KEY_LIST_PASS);
            }
                        
            //类似于分页的作用了
            if (pageNum<0 || pageSize<=0) return null;
           
            // Example: pageNum 2 with pageSize 10 gives ranks 20 to 29, read in ascending score
            // order, which is the database row order.
            int fr =  pageSize * pageNum;
            int to = fr + pageSize - 1;

            return Redis.GetRangeFromListWithScore(KEY_SPACE, KEY_LIST_PASS, fr, to, "ASC");
        }


        /// <summary>
        /// 商品信息
        /// </summary>
        /// <param name="tuanID"></param>
        /// <param name="isCache">是否使用缓存</param>
        /// <returns></returns>
        public static GroupBuy GetTuanInfo(string tuanID, bool isCache)
        {
            GroupBuy info;
            if (isCache)
            {
                // A hash without its ID field comes back as null here and falls through to the
                // database read.
                info = GetTuanInfoFromCahce(tuanID);
                if (info !=null)
                {
                    return info;
                }
            }
            //初始化缓存
            info = GroupBuyDao.GetTuanInfo(tuanID);
            // Every database read refreshes the cached hash; a null result writes nothing.
            SetTuanInfoToCache(info);
            
            return info;
        }
        public static GroupBuy GetTuanInfo(string tuanID)
        {
            // Defaults to no cache, so this overload always queries the database.
            return GetTuanInfo(tuanID, false);
        }
        

        private static GroupBuy GetTuanInfoFromCahce(string tuanID)
        {
            string key = GetTuanKey(tuanID);
            Hashtable ht = Redis.GetAllValueFromHash(KEY_SPACE, key);
            // A missing hash, or one without "ID" (only single fields written), counts as a miss,
            // so the caller falls back to the database.
            if (ht!=null && ht.ContainsKey("ID"))
            {
                return ConverTuanFromHash(ht);
            }

            return null;
        }

        /// <summary>
        /// 转换
        /// </summary>
        /// <param name="htInfo"></param>
        /// <returns></returns>
        private static GroupBuy ConverTuanFromHash(Hashtable htInfo)
        {

            if (htInfo == null)
            {
                return null;
            }

            return new GroupBuy(htInfo);
        }
        private static Hashtable ConverTuanFromEntry(GroupBuy tuanInfo)
        {
            if (tuanInfo == null)
            {
                return null;
            }

            Hashtable ht = new Hashtable();

            // ID is always written, which is how GetTuanInfoFromCahce tells a complete hash from
            // one with only single fields.
            ht["ID"] = tuanInfo.ID;

            ht["TITLE"] = tuanInfo.Title;
            ht["SUBTITLE"] = tuanInfo.SubTitle;
            
            ht["VPRICE"] = tuanInfo.VPrice;
            ht["PRICE"] = tuanInfo.Price;

            
            // A null note or description is left out of the hash instead of being stored.
            if (tuanInfo.Note!=null)
            {
                ht["NOTE"] = tuanInfo.Note;
            }

            if (tuanInfo.Description != null)
            {
                ht["DESCRIPTION"] = tuanInfo.Description;
            }
            
            ht["START_TIME"] = tuanInfo.StartTime;
            ht["END_TIME"] = tuanInfo.EndTime;
            ht["MAX_COUNT"] = tuanInfo.MaxCount;
            ht["SALE_COUNT"] = tuanInfo.SaleCount;

            ht["BIG_IMG"] = tuanInfo.BigImg;
            ht["SMALL_IMG"] = tuanInfo.SmallImg;
            
            ht["PRODUCT_ID"] = tuanInfo.ProductID;

            return ht;
        }

        /// <summary>
        /// 从文本中初始化进缓存，并返回
        /// </summary>
        /// <returns></returns>
        private static List<string> InitTuanListNow()
        {
            DataTable dt = GroupBuyDao.GetTuanListNow();
            if (dt == null)return null;

            List<string> list = new List<string>();
            // The old set goes first, so deals that have ended or were removed leave the list.
            Redis.Remove(KEY_SPACE, KEY_LIST_NOW);
            // Each ID is scored by its row index, so rank order follows the order of rows from the
            // database.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string tuanID = dt.Rows[i]["ID"].ToString();
                Redis.AddItemToSortedSet(KEY_SPACE, KEY_LIST_NOW, tuanID, i);
                list.Add(tuanID);
            }

            //加入10分钟有效期
            Redis.ExpireKey(KEY_SPACE, KEY_LIST_NOW, new TimeSpan(0, 10, 0));

            return list;
        }

        private static void InitTuanListHistory()
        {
            DataTable dt = GroupBuyDao.GetTuanListHistory();
            // Unlike InitTuanListNow, the old set is not removed first; this runs only when the
            // set's count is 0.
            if (dt == null)return;

            List<string> list = new List<string>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string tuanID = dt.Rows[i]["ID"].ToString();
                Redis.AddItemToSortedSet(KEY_SPACE, KEY_LIST_PASS, tuanID, i);
                list.Add(tuanID);
            }

            //加入10分钟有效期
            Redis.ExpireKey(KEY_SPACE, KEY_LIST_PASS, new TimeSpan(0, 10, 0));
        }

        public static void SetTuanInfoToCache(GroupBuy tuanInfo)
        {
            if (tuanInfo == null)
            {
                return;
            }
            Hashtable ht = ConverTuanFromEntry(tuanInfo);
            string key = GetTuanKey(tuanInfo.ID.ToString());

            Redis.SetRangeInHash(KEY_SPACE, key, ht);
            // The five-minute expiry starts again with each full write of the hash.
            Redis.ExpireKey(KEY_SPACE, key, new TimeSpan(0, 5, 0));
        }
        private static string GetTuanKey(string tuanID)
        {
            return KEY_INFO + "_" + tuanID;
        }

        /// <summary>
        /// 立即增加销量
        /// </summary>
        /// <param name="tuanID"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static bool AddSaleCount(string tuanID, int count)
        {
            // Non-numeric IDs are refused before the database is touched.
            if (!Verify.IsNumber(tuanID)) return false;
            //同时更新缓存
            if (GroupBuyDao.AddSaleCount(tuanID, count))
            {
                // The cached count changes only after the database update reports success.
                SetSaleCountToCache(tuanID, count);
            }
                
            return true;
        }

        private static bool SetSaleCountToCache(string tuanID, int count)
        {
            string key = GetTuanKey(tuanID);
            // Read, add, write back: a cached 10 with count 3 becomes 13, done as two separate
            // calls.
            int saleCount = Redis.GetValueFromHash<int>(KEY_SPACE, key, "SALE_COUNT");
            return Redis.SetEntryInHash(KEY_SPACE, key, "SALE_COUNT", saleCount + count);
        }


        /// <summary>
        /// 立即刷新备注
        /// </summary>
        /// <param name="tuanID"></param>
        /// <param name="note"></param>
        /// <returns></returns>
        public static bool SetTuanNote(string tuanID, string note)
        {
            if (!Verify.IsNumber(tuanID))
            {
                return false;
            }
            if (note == null) return false;

            string key = GetTuanKey(tuanID);
            
            // Only the NOTE field is written, and no expiry is set here.
            return Redis.SetEntryInHash(KEY_SPACE, key, "NOTE", note);
        }

        public static bool SetTuanDesc(string tuanID, string desc)
        {
            if (!Verify.IsNumber(tuanID))
            {
                return false;
            }
            if (desc == null) return false;

            string key = GetTuanKey(tuanID);

            // Same pattern as SetTuanNote, for the DESCRIPTION field.
            return Redis.SetEntryInHash(KEY_SPACE, key, "DESCRIPTION", desc);
        }


    }
}
