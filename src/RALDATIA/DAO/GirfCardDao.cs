/*
 * Creates, lists, activates and redeems gift cards stored in WEB_GIFT_CARD, with batches in
 * WEB_COUPON_BATCH and redemptions in WEB_GIFTCARD_USED_HISTORY. A card id is the batch id
 * followed by the output of Utility.GetRandomNum(10), and lookups take the first six characters of
 * a 16-character id as the batch id. Passwords are never stored: GenPassword derives them from the
 * card id plus the batch COUPON_KEY, so export, lookup and activation all recompute them, and
 * changing a batch key changes every password in that batch. Redemption writes history rows, and
 * soft-deleting them lowers the used amount reported for the card.
 */
using System;
using System.Text;
using RALDATIA.Common;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

namespace RALDATIA.DAO
{
    public class GirfCardDao
    {
         /// <summary>
         /// Returns null instead of retrying when the candidate id already exists; CreatGrifCard
         /// reports that as a failed creation.
         /// </summary>
         private static  string GetCartNumber(string batchID)
        {
            string randomNum = Utility.GetRandomNum(10);
            string cardID = batchID + randomNum;
            SqlParameter[] parms = new SqlParameter[] { 
                                new SqlParameter( "CARD_ID"        , cardID),
                                };
            bool exist = SqlHelper.CheckExist("WEB_GIFT_CARD", parms);
            if (!exist)
                return cardID;
            else
                return null;
        }


        //生成礼品卡，传入批次号
        public static bool GenGiftCard(string batchID)
        {
            if (!RALDATIA.Common.Verify.IsNumber(batchID))
                return false;
            System.Data.DataTable dt = RALDATIA.DAO.CouponDao.GetCouponBatch(batchID);
            if (dt == null || dt.Rows.Count == 0) return false;
            // These casts assume the batch row is non-null and has exactly these column types; a
            // DBNull or a different numeric type throws InvalidCastException.
            int cardRuleCount = (int)(dt.Rows[0]["COUPON_GENERATE_COUNT"]);
            int cardCount = (int)dt.Rows[0]["COUPON_MAX_COUNT"];
            int type = ((int)dt.Rows[0]["COUPON_TYPE"]);
            string key = dt.Rows[0]["COUPON_KEY"].ToString();
            DateTime startTime = (DateTime)dt.Rows[0]["START_TIME"];
            DateTime endTime = (DateTime)dt.Rows[0]["END_TIME"];
            int cardValue = (int)dt.Rows[0]["COUPON_VALUE"];
            //验证

            if (type != 10)
            {
                return false;
            }
            else if (cardRuleCount > 0)
            {
                return false;
            }
            // A failed creation decrements i so the same slot is tried again. The loop ends only
            // after cardCount successful inserts; for example, cardCount 3 with one id collision
            // takes four attempts.
            for (int i = 0; i < cardCount; i++)
            {
                if (CreatGrifCard(batchID, cardValue, startTime, endTime) == false)
                {
                    i--;
                }
            }
            // Stores cardCount as the generated count, which the check above uses to refuse a
            // second run.
            UpateGiftCardBatch(batchID, cardCount);
            return true;
        }

        //生成一张礼品卡
        private static bool CreatGrifCard(string batchID, int cardValue, DateTime startTime, DateTime endTime)
        {

            string carID = GetCartNumber(batchID);
            
            if (carID == null)
                return false;
            SqlParameter[] parms = new SqlParameter[] { 
                                new SqlParameter( "BATCH_ID"        , batchID),
                                new SqlParameter(   "CARD_VALUE"       , cardValue),
                                new SqlParameter(   "CARD_ID"       , carID),
                                new SqlParameter(   "CREATE_TIME"   , DateTime.Now),
                                new SqlParameter("START_TIME"     ,startTime),
                                new SqlParameter("END_TIME"       ,endTime)
                                };
            // A zero result from the insert counts as failure, so GenGiftCard retries this slot.
            if (SqlHelper.ExecuteInsertNoIdentity("WEB_GIFT_CARD", parms) == 0) return false;
            return true;
        }
        //修改批次数目
        private static bool UpateGiftCardBatch(string batchID, int count)
        {
            if (!RALDATIA.Common.Verify.IsNumber(batchID))
                return false;
            SqlParameter[] parms = new SqlParameter[] { 
                                new SqlParameter( "COUPON_GENERATE_COUNT"        , count),
                                };
            // The coupon_type=10 condition limits the update to the same batch kind that
            // GenGiftCard accepts; true means at least one row changed.
            return SqlHelper.ExecuteUpdate("WEB_COUPON_BATCH",
              parms, " coupon_type=10 and batch_id=" + batchID) > 0;

        }


        /*
         * 获取礼品卡列表
         *返回格式：礼品卡/面值/密码
         */
        public static List<string> GetGiftCardList(string batchID)
        {

            if (!RALDATIA.Common.Verify.IsNumber(batchID))
            {
                return null;
            }
            // Without a batch key no password can be derived, so the whole list is null.
            string key = GetBatchKey(batchID);
            if (key == null) return null;
            string SQL = "select CARD_ID,BATCH_ID,CARD_VALUE from WEB_GIFT_CARD where batch_ID=" + batchID;
            DataTable dt = SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, SQL);
            if (dt == null) return null;
            List<string> list = new List<string>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string card_id = dt.Rows[i]["CARD_ID"].ToString();
                decimal value = (decimal)dt.Rows[i]["CARD_VALUE"];
                string pwd = GenPassword(card_id, key);
                // Each entry is id, value and password joined by commas, with no header or
                // escaping.
                list.Add(card_id + "," + value + "," + pwd);


            }
            return list;
        }

        //生成密码
        public static string GenPassword(string cardID, string key)
        {

            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            string code = cardID + key;
            // The bytes come from Encoding.Default, which depends on the platform, so a key
            // containing non-ASCII text can hash differently, and give a different password, where
            // that encoding differs.
            byte[] cipherBytes = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(code));
            md5.Clear();
            // The 16-byte MD5 digest becomes 24 Base64 characters ending in '=='. Upper-casing
            // folds letter case, and GetLetterStr keeps the first ten letters or digits, dropping
            // '+', '/' and '='.
            string baseStr = Convert.ToBase64String(cipherBytes);
            baseStr = baseStr.ToUpper();
            return GetLetterStr(baseStr, 10);

        }
        //去掉BASE64中避免密码符号
        public static string GetLetterStr(string str, int length)
        {
            // A negative length gives null, and a length of 0 gives an empty string.
            if (str == null || length < 0)
                return null;

            int n = 0;
            StringBuilder sb = new StringBuilder(str.Length);

            // Characters that are not letters or digits are skipped, not replaced, and scanning
            // stops once length characters have been kept.
            for (int i = 0; i < str.Length && n < length; i++)
            {
                if (Char.IsLetterOrDigit(str[i]))
                {
                    sb.Append(str[i]);
                    n++;
                }

            }

            // Pads with 'N' when the input has too few letters or digits; for example, 'A+B' with
            // length 4 becomes 'ABNN'.
            if (sb.Length < length)
            {
                for (int i = sb.Length; i < length; i++)
                {
                    sb.Append("N");
                }
            }
            return sb.ToString();


        }

        /*
         * 激活礼品卡
         * @id 礼品卡ID
         *@cardpassword 卡密
         * 
         * return 是否可以用
         */
        public static bool ActivateGirfCart(int userID, String gifeCardID, string password)
        {
            RALDATIA.Model.GiftCard card = GetGriftCard(gifeCardID,  password);
            if (card != null)
            {
                //并不在使用时期，或已被激活
                DateTime now = DateTime.Now;
                // Rejects a card outside its StartTime to EndTime window or one already activated,
                // comparing against the local current time.
                if( now >card.EndTime || now < card.StartTime || card.IsActivated)

                    return false;
                // When the activation update changes no row, a notification mail is sent and false
                // is returned.
                if (!UpdateActivated(userID,now, card.CardID))
                {
                    RALDATIA.Common.Email.SendMail("admin@shop.example", "礼品卡！",
                        "可以使用的礼品卡激活错误:礼品卡-"
                         + card.CardID + "+用户id-" + userID, "礼品卡使用");
                }
                else
                {
                    return true;
                }

            }
            return false;
        }
        /**
         * 更新礼品卡激活
         */
        private static bool UpdateActivated(int userID,DateTime now, string cardID)
        {
            // ACTIVATED_TIME is written as a date only (yyyy-MM-dd), so the time of day is lost;
            // the card id is passed as a parameter.
            string  SQL ="update WEB_GIFT_CARD set IS_ACTIVATED=1 ,USER_ID="
                +userID+",ACTIVATED_TIME='"+now.ToString("yyyy-MM-dd") +"' where CARD_ID=@card_id";
           return (SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR,CommandType.Text, SQL, new SqlParameter("@card_id", cardID))>0);
            

        }

        /*
     注意：批次key,生成卡密
         */
        private static string GetBatchKey(string batchID)
        {
            string SQL = "select COUPON_KEY from WEB_COUPON_BATCH where BATCH_ID=@batch_id";
            object result = SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, SQL, new SqlParameter("@batch_id", batchID));
            // 'as string' also returns null for a DBNull or non-string key, and callers treat that
            // like a missing batch.
            if (result != null)
                return result as string;
            return null;
        }

        //得到某个用户的已经激活的礼品卡列表
        public static DataTable GetGriftCardByUser(int userID)
        {
            DateTime now = DateTime.Now;
            String SQL = " select  CARD_ID  as GIFTCARD_ID, CARD_ID, BATCH_ID, CARD_VALUE, CREATE_TIME,START_TIME, END_TIME, IS_ACTIVATED,";
              // END_TIME is compared with today's date at midnight, so a card ending at any time
              // today is still listed.
              SQL +=" USER_ID, ACTIVATED_TIME from WEB_GIFT_CARD WHERE IS_ACTIVATED=1 and END_TIME>='"+now.ToString("yyyy-MM-dd")+"' and USER_ID="+userID ;
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, SQL);

        }

        //返回某个礼品卡的使用历史
        public static DataTable GetUsedGiftCard(string cardID)
        {
            // Only 16-digit numeric ids are accepted; any other id gives null, which
            // GetGiftCartUsedSum treats as zero use.
            if (!Verify.IsNumber(cardID) || cardID.Length != 16)
                return null;
            String SQL = "select ID, GIFT_CARD_ID, ORDER_ID, VALUE, CRATE_TIME, DELETED from  WEB_GIFTCARD_USED_HISTORY where DELETED=0 and GIFT_CARD_ID=@gift_card_id";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, SQL, new SqlParameter("@gift_card_id", cardID));
          

        }

        public static DataTable GetAllUsedGiftCard(int userId)
        {
            String SQL = "select ID, GIFT_CARD_ID, ORDER_ID, VALUE, CRATE_TIME, DELETED,USER_ID from  WEB_GIFTCARD_USED_HISTORY where DELETED=0 and USER_ID="+userId;
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, SQL);
          

        }
       

        //得到礼品卡祥细信息 ,使用的时候检查用
        public static RALDATIA.Model.GiftCard GetGriftCard(string gifeCardID, string password)
        {
            // A null password or a malformed id gives null. The match below ignores case on both
            // sides, and GenPassword output is already upper case.
            if (!RALDATIA.Common.Verify.IsNumber(gifeCardID) || gifeCardID.Length != 16 || password == null)
                return null;
            //获取礼品卡信息

            RALDATIA.Model.GiftCard card = GetGriftCardByID(gifeCardID);
            if (card == null)
            {
                return null;
            }
            //验证密码
            if (card.Password.ToUpper() != password.ToUpper())
            {
                return null;
            }
            return card;
        }


       
        //得到一张礼品卡的信息 信息
        public static RALDATIA.Model.GiftCard GetGriftCardByID(string gifeCardID)
        {
            
                if (string.IsNullOrEmpty(gifeCardID) || gifeCardID.Length != 16)
                    return null;
                string seq = gifeCardID.Substring(6, gifeCardID.Length - 6);
                // The batch id is taken as the first six characters, matching the batch-id prefix
                // that GetCartNumber adds; this holds only for six-character batch ids.
                string batchID = gifeCardID.Substring(0, 6);

                //批次KEY
                string key = GetBatchKey(batchID);
                if (key == null)
                    return null;
                    string SQL = "SELECT  CARD_ID,BATCH_ID,CARD_VALUE,CREATE_TIME,START_TIME ,END_TIME ,IS_ACTIVATED,USER_ID,ACTIVATED_TIME ";
                    SQL += " FROM WEB_GIFT_CARD WHERE CARD_ID=@card_id" ;
                    using (SqlDataReader objReader = SqlHelper.ExecuteReader(SqlHelper.SHOP_CONN_STR, CommandType.Text, SQL, new SqlParameter("@card_id", gifeCardID)))
                    {
                        if (objReader.Read())
                        {
                            RALDATIA.Model.GiftCard card = new RALDATIA.Model.GiftCard();
                            // Columns 0 to 5 are read without NULL checks, so a NULL in any of
                            // them throws.
                            card.CardID = objReader.GetString(0);
                            card.BatchID = objReader.GetString(1);
                            card.CardValue = objReader.GetDecimal(2);
                            card.CreateTime = objReader.GetDateTime(3);
                            card.StartTime = objReader.GetDateTime(4);
                            card.EndTime = objReader.GetDateTime(5);
                            // The password is recomputed from the id and batch key, never read
                            // from the table.
                            card.Password = GenPassword(gifeCardID, key);
                            // A NULL IS_ACTIVATED counts as not activated; a NULL USER_ID or
                            // ACTIVATED_TIME leaves the property at its default.
                            if (objReader.IsDBNull(6))
                            {
                                card.IsActivated = false;
                            }
                            else
                            {
                                card.IsActivated = objReader.GetBoolean(6);
                            }
           
                                if (!objReader.IsDBNull(7))
                                {
                                    card.UserID = objReader.GetInt32(7);
                                }
                                if (!objReader.IsDBNull(8))
                                {
                                    card.ActibatedTime = objReader.GetDateTime(8);
                                }
                            //计算已经的礼品卡使用
                            card.UsedAmount = GetGiftCartUsedSum(gifeCardID);
                            // UsedAmount, set just above, totals the card's non-deleted history
                            // values through a separate query.
                            return card;
                        }
                    }
                    return null;
                 
            
            
        }


        /*
         * 删除礼品卡防止历史，当一笔订单被废弃的时候，需要调用此函数
         * @paran orderID订单号(父订单号)(原来的，现在推广码的前置--other_id)
         * @param userID: 由于会话失效和IP限制，所以不能确保用户还登陆
         * 
         */
        public static bool DeleteGiftUsedHistory(string orderID, int userID)
        {
            // Soft-deletes by setting deleted=1, so these rows drop out of GetUsedGiftCard and the
            // card's used sum. A null orderID is sent as an empty string and so matches only rows
            // with an empty order id.
            string SQL = "update WEB_GIFTCARD_USED_HISTORY set deleted=1 where order_ID=@order_id and user_id=" + userID;
            return (SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, SQL, new SqlParameter("@order_id", orderID ?? string.Empty)) > 0);
        }

        /*
         * 获取礼品卡总共使用
         * @giftCardID 礼品卡ID
         * return 礼品卡总共使用金额
         */
        private static decimal GetGiftCartUsedSum(string giftCardID)
        {
            DataTable dt = GetUsedGiftCard(giftCardID);
            if (dt == null)
            {
                return 0;
            }
            decimal sum = 0;
            // Adds VALUE over the returned rows; for example, uses of 30 and 20 give a used amount
            // of 50.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (!(bool)(dt.Rows[i]["DELETED"]))
                {
                    sum += (decimal)(dt.Rows[i]["VALUE"]);
                }
            }
            return sum;
        }


        /**
         * 使用礼品卡
         * @param cardID 卡ID
         * @param orderID 订单ID
         * @param userID 用户ID
         * @param shouldPAy ORDER应支付金额
         * @param discountValue 使用卡减免金额
         * 
         * return bool 成功否/修改价格
         * 
         * */
        public static bool UseGiftCard(string cardID, string orderID, int userID, decimal shoudPay, decimal discountValue)
        {
            // Both statements get the same array: @amount_pay is used only by the update and
            // @user_id only by the insert.
            SqlParameter[] parms = new SqlParameter[] {
                 new System.Data.SqlClient.SqlParameter("@amount_pay", SqlDbType.Decimal,4),
                new SqlParameter( "@dicount_value"        , SqlDbType.Decimal,4),
                new SqlParameter(   "@gift_card_id"       , SqlDbType.VarChar,25),
                new SqlParameter(   "@order_id"   ,SqlDbType.VarChar,25),
                new SqlParameter(   "@user_id"   ,SqlDbType.Int,4)
                                };

            parms[0].Value = shoudPay; parms[1].Value = discountValue; parms[2].Value = cardID; parms[3].Value = orderID; parms[4].Value = userID;
                          


            // STATUS=0 restricts the price change to orders in that status; when no order matches,
            // the exception below forces a rollback, so no history row is written.
            string UpdateOrderSQL = "update WEB_ORDER set SUM_PAY=@amount_pay,GIFT_CARD_VALUE=@dicount_value,GIFT_CARD_ID=@gift_card_id where STATUS=0 and  ORDER_ID=@order_id";
            string InsertUsedHS = "insert WEB_GIFTCARD_USED_HISTORY(GIFT_CARD_ID,ORDER_ID,VALUE,CRATE_TIME,DELETED,USER_ID)";
            InsertUsedHS+="values(@gift_card_id,@order_id,@dicount_value,getdate(),0,@user_id)";

            SqlConnection  cn = new SqlConnection(SqlHelper.SHOP_CONN_STR);
            cn.Open();
            // The order update and the history insert commit together: either the order gets the
            // new price and card and a history row records discountValue, or neither change is
            // kept.
            SqlTransaction  trans = cn.BeginTransaction();
            try
            {
                //更新ORDER的金额

                int updateCount = SqlHelper.ExecuteNonQuery(trans,CommandType.Text, UpdateOrderSQL, parms);
                if (updateCount == 0)
                { throw new Exception("订单更新失败"); }

                SqlHelper.ExecuteNonQuery(trans, CommandType.Text, InsertUsedHS, parms);
                trans.Commit();
            }
            catch (Exception)
            {
                // Any failure, including the no-matching-order case, is rolled back and reported
                // as false instead of being thrown.
                trans.Rollback();
                return false;
            }
            finally
            {
                // The connection is closed on both the success path and the failure path.
                if (cn.State == ConnectionState.Open)
                {
                    cn.Close();
                }
            }
            return true;


        }


       



        public GirfCardDao()
        {
        }
    }
}
