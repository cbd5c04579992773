/*
 * Business layer for product comments: most methods pass straight through to CommentProductDao.
 * AddComment, the paged per-user list and the two cached readers add logic of their own.
 * Per-product comment data is kept in a Redis hash under "TEMP" and key "PRODUCT_COMMENT_PRODUCT_"
 * plus the product ID. It holds the full comment table and three score-band counts, and
 * InitCommentCatchByID writes it with a ten-minute expiry. GetDefaultComment puts a LocalCache
 * entry in front of that hash. GetCommentList rebuilds the hash from the database on every call
 * before paging it.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using RALDATIA.Model;
using RALDATIA.DAO;
using System.Collections;
using RALDATIA.Common;

namespace RALDATIA.Business
{
    public class CommentProduct
    {
        /// <summary>
        /// Gets all comment by user.
        /// </summary>
        /// <param name="status">The status.<br/>
        /// 0:未评论<br/>
        /// 1:未展示<br/>
        /// 2:已展示
        /// </param>
        /// <returns></returns>
        public static DataTable GetCommentUserAll(int status, int userID)
        {
            return CommentProductDao.GetCommentUserAll(status, userID);
        }

        /// <summary>
        /// 取得某一订单的评论列表（未评论的）（加分页和排序功能）
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static DataTable GetCommentUserAllPageList(int userID, int status, int index, out int pageCount)
        {
            // Set first, so the out value is defined even when a negative index returns null.
            pageCount = 0;
            if (index < 0)
            {
                return null;
            }

            //订单:显示条数
            int rowsShow = 100;
            String[] returnColumns = new[] { "USER_ID", "PRODUCT_ID", "STATUS", "ORDER_TIME", "COMMENT_ID", "ORDER_ID" };

            DataQuery dq = new DataQuery("WEB_COMMENT_USER");
            dq.AddQueryParam("USER_ID", userID);
            dq.AddQueryParam("STATUS", status);
            int totalCount = 0;
            // Results come back sorted descending, and totalCount receives the match count across
            // all pages, which the next line turns into a page count.
            DataTable dpt = dq.GetResult(returnColumns, index, rowsShow, 3, "desc", out totalCount);
            pageCount = Utility.GetPageCount(totalCount, rowsShow);

            return dpt;
        }

        public static bool CheckUserProduct(string productID, int userID)
        {
            return CommentProductDao.CheckUserProduct(productID, userID);
        }
        /// <summary>
        /// Gets the comment by product id.
        /// </summary>
        /// <param name="productId">The product id.</param>
        /// <returns></returns>
        public static DataTable GetCommentByProductId(string productId)
        {
            return CommentProductDao.GetCommentByProductId(productId);
        }


        public static bool AddComment(Comment commentInfo)
        {
            if (commentInfo == null)
            {
                return false;
            }
            // Overwrites the caller's own object, so after this call commentInfo.UserName holds
            // the transformed name, not the original.
            commentInfo.UserName = Utility.EncryptUserName(commentInfo.UserName); //評論昵稱要加密
            int commentID = CommentProductDao.AddComment(commentInfo);
            // The DAO's return value is treated as the new comment ID; zero or below means the
            // insert failed and false is returned.
            if (commentID > 0)
            {
                //如果用户发表评论成功，更新该用户待评论状态表中该订单的状态 
                if (!CommentProductDao.UpdateCommentUserStatus(commentInfo.ProductID, commentInfo.UserID, commentID))
                {
                    Email.SendMail("service@shop.example", "评论成功，状态更新失败", commentInfo.UserID + commentInfo.ProductID, "商城");
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Gets the count of the rows by product id.
        /// </summary>
        /// <param name="productID">The product ID.</param>
        /// <returns></returns>
        public static int GetRowsCount(string productID)
        {
            return CommentProductDao.GetRowsCount(productID);
        }


        public static Comment GetCommentById(int commentID)
        {
            return CommentProductDao.GetCommentById(commentID);
        }

        public static bool CheckCommentStatus(string commentID)
        {
            return CommentProductDao.CheckCommentStatus(commentID);
        }

        public static bool ResetComment(string commentID, int userID)
        {
            return CommentProductDao.ResetComment(commentID, userID);
        }

        public static bool UpdateCommentById(Comment commentInfo)
        {
            return CommentProductDao.UpdateCommentById(commentInfo);
        }

        /// <summary>
        /// 取得某一条当日的老的评论数据（line=index），关于商品的（每个商品一个缓存，评论更新时删除该缓存）
        /// </summary>
        /// <returns></returns>
        public static DataTable GetCommentList(string productID, int index, int pageSize)
        {
            // An invalid product ID returns null before any cache or database access.
            if (!Verify.IsProductID(productID))
            {
                return null;
            }
            string listKey = "PRODUCT_COMMENT_PRODUCT_" + productID;
            DataTable dt = Redis.GetValueFromHash<DataTable>("TEMP", listKey, "COMMENT_TABLE");
            // The value read from Redis on the previous line is replaced here.
            // InitCommentCatchByID queries the database and rewrites the hash on every call.
            Hashtable cacheTable = InitCommentCatchByID(productID);
            dt = (DataTable)cacheTable["COMMENT_TABLE"];
            return Utility.GetPagedTable(dt, index, pageSize);
        }


        /// <summary>
        /// 取得某一条当日的老的评论数据，关于商品的，整评论不带分页
        /// </summary>
        /// <returns></returns>
        public static ArrayList GetDefaultComment(string productID)
        {
            // Uses a separate key prefix from the Redis hash. A local miss falls through to Redis,
            // and a Redis miss falls through to the database.
            string listKey = "PRODUCT_COMMENT_DEF_" + productID;
            ArrayList al = LocalCache.GetLocalCache<ArrayList>(listKey);
            if (al != null)
            {
                return al;
            }
            al = GetDefaultCommentFromCache(productID);
            if (al != null)
            {
                // Only non-null lists are stored, with 10 passed as the entry's lifetime.
                LocalCache.SetLocalCache(listKey, al, 10);
            }
            return al;
        }
        /// <summary>
        /// Builds and stores the Redis hash for one product. A null table gives three zero counts
        /// and a null COMMENT_TABLE entry, and both are still written.
        /// </summary>
        private static Hashtable InitCommentCatchByID(string productID)
        {
            int level1 = 0;
            int level2 = 0;
            int level3 = 0;

            DataTable dt = CommentProductDao.GetCommentByProductId(productID);
            if (dt != null)
            {
                //为取得各种评论总数，这里需要迭代
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // The cast needs a non-null int column; a DBNull score throws
                    // InvalidCastException.
                    int commentScore = (int)dt.Rows[i]["COMMENT_SCORE1"];

                    // Bands by score: 4 or more goes to LEVEL_3, 2 or 3 to LEVEL_2, and 1 or less
                    // to LEVEL_1.
                    if (commentScore > 3) level3++;
                    else if (commentScore > 1) level2++;
                    else level1++;
                }
            }
            Hashtable ht = new Hashtable();
            ht.Add("LEVEL_1", level1);
            ht.Add("LEVEL_2", level2);
            ht.Add("LEVEL_3", level3);
            ht.Add("COMMENT_TABLE", dt);
            string htKey = "PRODUCT_COMMENT_PRODUCT_" + productID;
            Redis.SetRangeInHash("TEMP", htKey, ht);
            // The expiry is set after the write, so the whole hash for this product lapses ten
            // minutes after its last rebuild.
            Redis.ExpireKey("TEMP", htKey, new TimeSpan(0, 10, 0));
            return ht;
        }
        private static ArrayList GetDefaultCommentFromCache(string productID)
        {
            string htKey = "PRODUCT_COMMENT_PRODUCT_" + productID;
            Hashtable ht = Redis.GetAllValueFromHash("TEMP", htKey);
            // An absent or empty hash triggers a rebuild from the database.
            if (ht == null || ht.Count == 0)
            {
                ht = InitCommentCatchByID(productID);
                if (ht == null)
                    return null; //有可能0条评论，再取无意义
            }

            DataTable dt = (DataTable)ht["COMMENT_TABLE"];
            // Only the first page of five comments is returned for display.
            DataTable dtShow = Utility.GetPagedTable(dt, 1, 5);
            // List layout is [LEVEL_1, LEVEL_2, LEVEL_3, first five rows, total row count].
            // Callers read these by position.
            ArrayList al = new ArrayList();//总是返回arraylist，线程安全
            al.Add(ht["LEVEL_1"]);
            al.Add(ht["LEVEL_2"]);
            al.Add(ht["LEVEL_3"]);
            al.Add(dtShow);
            if (dt != null)
            {
                al.Add(dt.Rows.Count);
            }
            else
            {
                // A null table counts as zero comments, so index 4 is always present.
                al.Add(0);
            }
            return al;
        }
    }
}
