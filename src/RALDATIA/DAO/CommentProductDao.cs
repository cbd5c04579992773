/*
 * Reads and writes product comments in WEB_COMMENT_PRODUCT and the per-order comment slots in
 * WEB_COMMENT_USER, all through static SqlHelper calls on the shop connection. ImportCommentOrder
 * fills WEB_COMMENT_USER with pending slots (STATUS 0) taken from orders, and CheckUserProduct
 * looks for such a slot. AddComment stores a comment with VERIFY_STATUS 1, and
 * UpdateCommentUserStatus links the newest pending slot to a comment id and sets STATUS 1.
 * ResetComment reverses that pairing by putting the slot back to 0 and the comment to
 * VERIFY_STATUS 2. The listing and counting queries only see comments with VERIFY_STATUS 0, so a
 * newly added comment stays out of them until that value is set.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using RALDATIA.Common;
using System.Data;
using RALDATIA.Model;

namespace RALDATIA.DAO
{
    /// <summary>
    /// 用户评价管理类
    /// </summary>
    public class CommentProductDao
    {
        /// <summary>
        /// 获取评价总数
        /// </summary>
        /// <param name="productID">商品ID</param>
        /// <returns></returns>
        public static int GetRowsCount(string productID)
        {
            // A product ID that fails Verify.IsProductID yields -1, so a caller can tell a
            // rejected ID from a real count of 0. COUNT always returns one int row, which the cast
            // unboxes.
            if (!Verify.IsProductID(productID)) return -1;
            string sql = " select   COUNT(COMMENT_ID) from dbo.WEB_COMMENT_PRODUCT where VERIFY_STATUS=0 and [PRODUCT_ID]='" + productID + "'";
            return (int)SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }
        /// <summary>
        /// 获取好评数
        /// </summary>
        /// <param name="productID">商品ID</param>
        /// <returns></returns>
        public static int GetGoodCount(string productID)
        {
            if (!Verify.IsProductID(productID)) return -1;
            // Good comments are those whose COMMENT_SCORE4 is 1. GetMiddleCount uses 2 in the same
            // way, and rows with a NULL score fall into neither count.
            string sql = "select  COUNT(COMMENT_ID) from dbo.WEB_COMMENT_PRODUCT where VERIFY_STATUS=0 and COMMENT_SCORE4=1 and [PRODUCT_ID]='" + productID + "'";
            return (int)SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }
        /// <summary>
        /// 获取中评数
        /// </summary>
        /// <param name="productID">商品ID</param>
        /// <returns></returns>
        public static int GetMiddleCount(string productID)
        {
            if (!Verify.IsProductID(productID)) return -1;
            string sql = "select  COUNT(COMMENT_ID) from dbo.WEB_COMMENT_PRODUCT where VERIFY_STATUS=0 and COMMENT_SCORE4=2 and [PRODUCT_ID]='" + productID + "'";
            return (int)SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }
        /// <summary>
        /// 根据商品编号获取评价列表
        /// </summary>
        /// <param name="productId">商品ID</param>
        /// <returns></returns>
        public static DataTable GetCommentByProductId(string productId)
        {
            // An invalid ID gives null rather than an empty table.
            if (!Verify.IsProductID(productId)) return null;
            // isnull turns each missing score into 5, so readers of this table never see DBNull in
            // the four score columns. The newest comments come first.
            string sql = "select COMMENT_ID, USER_ID, PRODUCT_ID, COMMENT_TITLE,COMMENT_CONTENT,isnull(COMMENT_SCORE1,5) as COMMENT_SCORE1, isnull(COMMENT_SCORE2,5) as COMMENT_SCORE2,isnull(COMMENT_SCORE3,5) as COMMENT_SCORE3,isnull(COMMENT_SCORE4,5) as COMMENT_SCORE4,CREATE_TIME,";
            sql += "COMMENT_REPLY, VERIFY_TIME, VERIFY_USER, VERIFY_STATUS ,USER_NAME from WEB_COMMENT_PRODUCT where VERIFY_STATUS=0 and PRODUCT_ID='" + productId + "' order by CREATE_TIME desc ";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }
        /// <summary>
        /// 根据用户取评价列表
        /// </summary>
        /// <param name="status">状态</param>
        /// <param name="userID">用户ID</param>
        /// <returns></returns>
        public static DataTable GetCommentUserAll(int status, int userID)
        {
            // The inner join on COMMENT_ID keeps only slots already linked to a comment, so
            // pending slots with a NULL COMMENT_ID never appear here. Both filters are ints, so
            // they go into the text as plain numbers.
            string sql = "select  c.USER_ID, ORDER_ID, ORDER_TIME, [STATUS],c.PRODUCT_ID,COMMENT_CONTENT, COMMENT_SCORE1, COMMENT_SCORE2, COMMENT_SCORE3,  CREATE_TIME, COMMENT_REPLY, VERIFY_TIME, VERIFY_USER, VERIFY_STATUS   ";
            sql += "from WEB_COMMENT_PRODUCT as a inner join WEB_COMMENT_USER as c on a.COMMENT_ID=c.COMMENT_ID where c.STATUS=" + status + " and c.USER_ID=" + userID;
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }
        /// <summary>
        /// 根据商品编号获取用户订单
        /// </summary>
        /// <param name="productID">商品ID</param>
        /// <param name="userID">用户ID</param>
        /// <returns></returns>
        public static DataTable GetCommentUser(string productID, int userID)
        {
            if (!Verify.IsProductID(productID)) return null;
            string sql = "select USER_ID, ORDER_ID, ORDER_TIME, [STATUS],PRODUCT_ID,COMMENT_ID ";
            // Returns every slot of that user and product, whether pending or used, in no set
            // order.
            sql += " from WEB_COMMENT_USER where USER_ID=" + userID + " and  PRODUCT_ID='" + productID + "'";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }
        /// <summary>
        /// 获取评论ID
        /// </summary>
        /// <param name="productID">商品ID</param>
        /// <param name="userID">用户ID</param>
        /// <returns></returns>
        public static int GetCommentID(string productID, int userID)
        {
            if (!Verify.IsProductID(productID)) return -1;
            // When a user has commented on the same product more than once, ordering by COMMENT_ID
            // descending returns the highest id for that pair.
            string sql = "select top(1) COMMENT_ID from WEB_COMMENT_PRODUCT where USER_ID=" + userID + " and  PRODUCT_ID='" + productID + "' order by comment_id desc ";
            return (int)SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }
        /// <summary>
        /// 检测用户是否可以评价
        /// </summary>
        /// <param name="productID"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static bool CheckUserProduct(string productID, int userID)
        {
            if (!Verify.IsProductID(productID)) return false;
            string time, sql;
            DateTime dt = DateTime.Now;
            // The cut-off is today minus three months, written as yyyy-MM-dd and so read as
            // midnight of that day. An order placed three months and one day ago no longer counts,
            // while one placed yesterday does.
            dt = dt.AddMonths(-3);
            time = dt.ToString("yyyy-MM-dd");
            sql = "select count(product_id) from WEB_COMMENT_USER where STATUS=0 and ORDER_TIME > '" + time + "'";
            sql += " and product_id='" + productID + "' and user_id=" + userID;
            // Only pending slots (STATUS 0) count, so once UpdateCommentUserStatus has used a
            // slot, that order line no longer allows another comment.
            return (int)SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql) > 0;
        }
        /// <summary>
        /// 更新评论后订单信息
        /// </summary>
        /// <param name="productID">商品ID</param>
        /// <param name="userID">用户ID</param>
        /// <param name="commentID">评论ID</param>
        /// <returns></returns>
        public static bool UpdateCommentUserStatus(string productID, int userID, int commentID)
        {
            if (!Verify.IsProductID(productID)) return false;
            //获取记录ID
            string sql = "select top(1) ID from WEB_COMMENT_USER  where  status=0 and product_id='" + productID + "' and user_id=" + userID + "  order by ORDER_TIME desc";
            // The newest pending slot by ORDER_TIME is chosen, so when several unreviewed orders
            // hold the same product, one comment closes only the latest.
            DataTable dt = SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
            // With no pending slot, false is returned before any update.
            if (dt == null || dt.Rows.Count == 0) return false;
            int id = (int)dt.Rows[0][0];

            //更新该记录
            string updateSql = "update  WEB_COMMENT_USER set comment_id=" + commentID + " ,[STATUS]=1 Where  id=" + id;
            // A commentID of 0 or less leaves the slot untouched and returns false, even though
            // the lookup above has already run.
            if (commentID > 0)
                return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, updateSql) > 0;
            return false;
        }

        /// <summary>
        ///  插入商品评论
        /// </summary>
        /// <param name="commentInfo">评论实例类</param>
        /// <returns>执行成功则返回插入行数</returns>
        public static int AddComment(Comment commentInfo)
        {
            // A null comment gives -1; otherwise the result is whatever SqlHelper.ExecuteInsert
            // returns.
            if (commentInfo == null) return -1;
            // Content and Title are replaced on the passed object itself before the insert, so the
            // caller sees the values Utility.GetSaleString returned.
            commentInfo.Content = Utility.GetSaleString(commentInfo.Content);
            commentInfo.Title = Utility.GetSaleString(commentInfo.Title);
            // CREATE_TIME comes from the clock here, not from commentInfo. VERIFY_STATUS starts at
            // 1, which keeps the comment out of every query in this class that filters on
            // VERIFY_STATUS 0.
            SqlParameter[] dp = new SqlParameter[] {             
			new SqlParameter( "USER_ID", commentInfo.UserID),
			new SqlParameter( "PRODUCT_ID", commentInfo.ProductID),
			new SqlParameter( "COMMENT_TITLE", commentInfo.Title), 
			new SqlParameter( "COMMENT_CONTENT", commentInfo.Content ),
			new SqlParameter("COMMENT_SCORE1",commentInfo.Score1),
			new SqlParameter("COMMENT_SCORE2",commentInfo.Score2),
			new SqlParameter("COMMENT_SCORE3",commentInfo.Score3),
			new SqlParameter("COMMENT_SCORE4",commentInfo.Score4),
			new SqlParameter( "CREATE_TIME",DateTime.Now),
            new SqlParameter("VERIFY_STATUS",1),
            new SqlParameter("USER_NAME", commentInfo.UserName)
		    };
            return SqlHelper.ExecuteInsert("WEB_COMMENT_PRODUCT", dp);
        }

        /// <summary>
        /// 根据用户编号获取用户名
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <returns>执行成功则返回姓名</returns>
        private static string GetUserName(int userID)
        {
            string sql = "select LoginName from WEB_User where userId=" + userID;
            return SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql) as string;


        }
        /// <summary>
        ///  更新商品评论(主要是修改)
        /// </summary>
        /// <param name="commentInfo">评论实例类</param>
        /// <returns>执行成功则返回true</returns>
        public static bool UpdateCommentById(Comment commentInfo)
        {
            if (commentInfo == null) return false;
            // Title, Score4, PRODUCT_ID and USER_ID are not in the list, so an edit keeps their
            // stored values. The row is picked by CommentID, and a result of 0 or less gives
            // false.
            SqlParameter[] dp = new SqlParameter[] {                    
			new SqlParameter( "COMMENT_CONTENT", commentInfo.Content),
			new SqlParameter( "COMMENT_SCORE1",commentInfo.Score1),
			new SqlParameter( "COMMENT_SCORE2", commentInfo.Score2),
			new SqlParameter("COMMENT_SCORE3",commentInfo.Score3),
			new SqlParameter("CREATE_TIME", commentInfo.CreateTime),
			new SqlParameter("COMMENT_REPLY",commentInfo.CommentReply),
			new SqlParameter("VERIFY_TIME",commentInfo.ReplyTime),
			new SqlParameter("VERIFY_USER",commentInfo.ReplayUser),
			new SqlParameter("VERIFY_STATUS",commentInfo.VerifyStatus),
            new SqlParameter("USER_NAME",commentInfo.UserName)
		    };
            return SqlHelper.ExecuteUpdate("WEB_COMMENT_PRODUCT", dp, "COMMENT_ID=" + commentInfo.CommentID) > 0;
        }
        /// <summary>
        /// 检查是否已被重新评论
        /// </summary>
        /// <returns></returns>
        public static bool CheckCommentStatus(string commentID)
        {
            int id;
            // A non-numeric id gives false without running a query.
            if (!int.TryParse(commentID, out id)) return false;
            string sql = "select STATUS from  WEB_COMMENT_USER  where COMMENT_ID=" + id;
            object obj = SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
            if (obj != null)
            {
                // STATUS is unboxed as bool, so the column must come back as a bit. true means
                // UpdateCommentUserStatus has linked a comment to the slot, and a missing row
                // gives false.
                if ((bool)obj) return true;
                return false;
            }
            return false;
        }
        /// <summary>
        /// 退回评论
        /// </summary>
        /// <param name="commentID"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static bool ResetComment(string commentID, int userID)
        {
            int id;
            if (!int.TryParse(commentID, out id)) return false;
            // Setting the slot back to STATUS 0 lets CheckUserProduct accept a new comment for
            // that order line.
            string sql = "update dbo.WEB_COMMENT_USER set STATUS=0 where COMMENT_ID=" + id;
            if (SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql) > 0)
            {
                // VERIFY_STATUS 2 takes the old comment out of the lists and counts that filter on
                // 0. This runs only when the first update touched a row, and true needs both
                // updates to touch at least one row.
                string sql1 = "update dbo.WEB_COMMENT_PRODUCT set VERIFY_STATUS=2 where COMMENT_ID=" + id;
                if (SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql1) > 0)
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// 根据ID得到评论
        /// </summary>
        /// <param name="commentID"></param>
        /// <returns></returns>
        public static Comment GetCommentById(int commentID)
        {
            // The reads below go by ordinal, so the columns must stay in this order, from 0 for
            // COMMENT_ID through 15 for USER_NAME.
            string sql = "select COMMENT_ID, USER_ID, PRODUCT_ID, COMMENT_TITLE, COMMENT_CONTENT, COMMENT_SCORE1, COMMENT_SCORE2, COMMENT_SCORE3, COMMENT_SCORE4, COMMENT_SCORE5,";
            sql += "CREATE_TIME, COMMENT_REPLY, VERIFY_TIME, VERIFY_USER, VERIFY_STATUS ,USER_NAME from web_comment_product where comment_id= " + commentID;
            using (SqlDataReader dr = SqlHelper.ExecuteReader(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql))
            {
                // Stays null when no row has that id.
                Comment comment = null;
                if (dr.Read())
                {
                    comment = new Comment();
                    comment.CommentID = dr.GetInt32(0);
                    comment.UserID = dr.GetInt32(1);
                    comment.ProductID = dr.GetString(2);
                    comment.Title = dr.GetSqlString(3).ToString();
                    comment.Content = dr.GetString(4);
                    comment.Score1 = dr.GetInt32(5);
                    comment.Score2 = dr.GetInt32(6);
                    comment.Score3 = dr.GetInt32(7);
                    // A SqlTypes null prints as "Null", so this text test skips NULL columns and
                    // leaves the property at its default. Score1 to Score3, CreateTime,
                    // VerifyStatus and UserName are read without such a test and need non-null
                    // values.
                    if (dr.GetSqlValue(8).ToString() != "Null")
                    {
                        comment.Score4 = dr.GetInt32(8);
                    }
                    if (dr.GetSqlValue(9).ToString() != "Null")
                    {
                        comment.Score5 = dr.GetInt32(9);
                    }
                    comment.CreateTime = dr.GetDateTime(10);
                    if (dr.GetSqlValue(11).ToString() != "Null")
                    {
                        comment.CommentReply = dr.GetSqlValue(11).ToString();
                    }
                    if (dr.GetSqlValue(12).ToString() != "Null")
                    {
                        comment.ReplyTime = dr.GetDateTime(12);
                    }
                    if (dr.GetSqlValue(13).ToString() != "Null")
                    {
                        comment.ReplayUser = dr.GetString(13);
                    }
                    comment.VerifyStatus = dr.GetInt32(14);
                    comment.UserName = dr.GetString(15);
                }
                return comment;
            }

        }
        /// <summary>
        /// 导入指定时间段用户订单到评价用户订单表
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public static int ImportCommentOrder(DateTime startTime, DateTime endTime)
        {
            // Each order line of an order with STATUS above 0 becomes one pending slot, with
            // STATUS 0, no COMMENT_ID and ORDER_TIME copied from the order. Nothing checks for
            // existing slots, so importing overlapping ranges twice adds the same lines again.
            string sql = "  insert WEB_COMMENT_USER (USER_ID,ORDER_ID,ORDER_TIME, STATUS,PRODUCT_ID,COMMENT_ID)  ";
            sql += " select  oo.USER_ID,oo.ORDER_ID,oo.CREATE_TIME,0,od.PRODUCT_ID,null  ";
            sql += " from  WEB_ORDER_DETAIL od inner join WEB_ORDER oo on od.ORDER_ID=oo.ORDER_ID";
            // Both bounds drop the time of day. The end moves one day on, so an endTime on day D
            // becomes midnight of D+1 and covers all of D. Because of <=, an order stamped exactly
            // at that midnight is also taken.
            sql += " where STATUS>0 and oo.CREATE_TIME>='" + startTime.ToString("yyyy-MM-dd") + "' and CREATE_TIME<='" + endTime.AddDays(1).ToString("yyyy-MM-dd") + "' ";
            // Returns the number of slots inserted.
            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }
        /// <summary>
        /// 根据EXCEL首行数据导入用户评论
        /// </summary>
        /// <param name="table">数据集</param>
        /// <returns>成功则true 失败则false</returns>
        public static bool importCommentFromDataTable(DataTable table)
        {
            bool result = true;
            //第一行是标题
            for (int j = 0; j < table.Rows.Count; j++)
            {
                //循环行
                string sql = "insert into WEB_COMMENT_PRODUCT(PRODUCT_ID,USER_NAME,COMMENT_TITLE,COMMENT_CONTENT,COMMENT_SCORE1,COMMENT_SCORE2,COMMENT_SCORE3,CREATE_TIME,COMMENT_SCORE4,USER_ID,VERIFY_STATUS,VERIFY_USER,VERIFY_TIME) values(";

                // Columns are appended in order, so column 0 fills PRODUCT_ID, column 1 fills
                // USER_NAME, and so on along the named column list.
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    //循环列            
                    string value = table.Rows[j][i].ToString().Replace("'", "''");
                    // Columns 1, 2, 3, 7, 11 and 12 are always quoted as text. Other columns go in
                    // bare when they parse as decimal, otherwise quoted. For example, "4.5" is
                    // written as 4.5, "1,234" as 1234 and "n/a" as 'n/a'.
                    if (i == 1 || i == 2 || i == 3 || i == 7 || i == 11 || i == 12)
                        sql += "'" + value + "',";
                    else
                    {
                        decimal number;
                        // Parsing uses the current culture, but the number is written back in the
                        // invariant culture, so the SQL always gets a dot as the decimal
                        // separator.
                        sql += (decimal.TryParse(value, out number) ? number.ToString(System.Globalization.CultureInfo.InvariantCulture) : "'" + value + "'") + ",";
                    }
                }
                //去掉最后的逗号
                sql = sql.Substring(0, sql.Length - 1);
                //填充数据时间、用户状态、用户ID默认值
                sql += ",1,1,0,'100001','2012-01-01')";
                // The five literals appended above fill the last five named columns, so the table
                // needs exactly eight columns for the value count to match the thirteen names;
                // with eight, the literals supply COMMENT_SCORE4 through VERIFY_TIME. The loop
                // returns false at the first row whose insert affects no rows and leaves later
                // rows untried, while an empty table returns true.
                if (!(SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql) > 0))
                {
                    result = false;
                    return result;
                }
            }
            return result;
        }
    }
}
