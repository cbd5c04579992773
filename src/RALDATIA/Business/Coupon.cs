/*
 * Looks up, generates and verifies batch coupons, records per-user coupon use in the Redis "TEMP"
 * store, and binds coupons to users and orders through CouponDao. A batch coupon ID is ten digits
 * formed by interleaving a six-digit sub-batch ID with a four-digit serial number. Its password is
 * recomputed on demand from an MD5 hash of the batch ID, serial, sub-batch ID and batch key, so
 * GetCouponByID can rebuild a coupon from its digits alone. GetCoupon(couponID, pwd) routes
 * 11-character IDs to GetProdCoupon, and sends all other IDs first to the KA helper, then to
 * GetCouponByID. UseCoupon, CheckUserCoupon and CancelCoupon share one Redis key per user and
 * coupon, built by GetCouponKey.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using RALDATIA.Common;
using RALDATIA.DAO;
using RALDATIA.Model;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace RALDATIA.Business
{
    public class Coupon
    {
        /// <summary>
        /// 获取确定的优惠券信息
        /// </summary>
        /// <param name="couponID">优惠券号</param>
        /// <returns></returns>
        public static CouponInfo GetCoupon(string couponID)
        {
            // One fixed code is matched case-insensitively and answered with a new CouponInfo that
            // has a hardcoded window, SumLimited 50 and value 10. Every other code gives null, and
            // a null couponID throws on ToLower.
            if (couponID.ToLower() == "8xmoh9kb")
            {
                return new CouponInfo()
                {
                    CouponID = couponID,
                    StartTime = new DateTime(2011, 12, 1),
                    EndTime = new DateTime(2012, 1, 1),
                    SumLimited = 50,
                    value = 10
                };
            }
            return null;
        }

        /// <summary>
        /// 检查优惠卷是否被此人使用过
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="couponID"></param>
        /// <returns></returns>
        public static bool CheckUserCoupon(int userID, string couponID)
        {
            string key = GetCouponKey(userID, couponID);
            // Only the existence of the key matters; the use count stored under it is never read.
            // So a user with any recorded use gets false, and true means the user may still use
            // the coupon.
            if (Redis.Exists("TEMP", key)) return false;

            return true;
        }

        public static bool CheckCouponExist(string couponID)
        {
            return CouponDao.CheckCouponExist(couponID);
        }

        /// <summary>
        /// 增加用户使用某优惠卷的次数
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="couponID"></param>
        public static void UseCoupon(int userID, string couponID)
        {
            string key = GetCouponKey(userID, couponID);
            // Each use increments the counter and then resets the expiry to 30 days. The record
            // therefore lives until 30 days after the latest use, not the first.
            Redis.Increment("TEMP", key);
            Redis.ExpireKey("TEMP", key, new TimeSpan(30, 0, 0, 0));
        }

        /// <summary>
        /// 取消使用优惠卷。在优惠卷没有被实际使用前，取消使用不会增加优惠卷使用次数。
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="couponID"></param>
        /// <returns></returns>
        public static bool CancelCoupon(int userID, string couponID)
        {
            string key = GetCouponKey(userID, couponID);
            // Deletes the whole key whatever its count, so after a cancel CheckUserCoupon returns
            // true again even if UseCoupon ran several times.
            return Redis.Remove("TEMP", key);
        }

        private static string GetCouponKey(int userID, string couponID)
        {
            // For example, user 42 with coupon "ab12" gives "COUPON_V3_42_AB12". Upper-casing
            // makes all three Redis operations treat coupon codes case-insensitively.
            return "COUPON_V3_" + userID + "_" + couponID.ToUpper();
        }


        /// <summary>
        /// 生成批量优惠券批次
        /// </summary>
        /// <param name="batchID"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static CouponInfo GetCouponByBatchID(string batchID)
        {

            // The Synchronized attribute makes calls to this static method run one at a time
            // within the process. As a result, reading COUPON_GENERATE_COUNT and writing count + 1
            // below do not interleave between threads; processes that share the database are not
            // covered by this lock.
            DataTable dtBatchInfo = CouponDao.GetCouponBatch(batchID);
            if (dtBatchInfo == null || dtBatchInfo.Rows.Count == 0) return null;

            DateTime today = DateTime.Now;
            int count = (int)dtBatchInfo.Rows[0]["COUPON_GENERATE_COUNT"];//现在卡号的数量
            int maxCount = (int)dtBatchInfo.Rows[0]["COUPON_MAX_COUNT"];//批次的卡的最大限额量

            int type = (int)dtBatchInfo.Rows[0]["COUPON_TYPE"];//优惠券的类型，优惠券根据类型区分，最简单的分优惠金额优惠券，优惠产品优惠券

            #region 计算时间
            string key = dtBatchInfo.Rows[0]["COUPON_KEY"].ToString();
            DateTime startTime = (DateTime)dtBatchInfo.Rows[0]["START_TIME"];
            DateTime endTime = (DateTime)dtBatchInfo.Rows[0]["END_TIME"];
            string note = (string)dtBatchInfo.Rows[0]["Note"];

            //不是满额可用权值类型的
            if (type != (int)CouponType.SumLimitedWeight) return null;

            // The window is inclusive. A batch outside it, or one that has already issued maxCount
            // codes, returns null without touching the stored count.
            if (startTime > today || endTime < today)
            {//判断优惠券时间
                return null;

            }
            //数量
            if (count >= maxCount)
            {
                return null;
            }
            #endregion

            DataTable dtSubBatch = CouponDao.GetSubBatchInfo(batchID);
            if (dtSubBatch == null || dtSubBatch.Rows.Count == 0) return null;

            //根据子批次的号进行排序
            Utility.SortDataTable(dtSubBatch, "BATCH_SUB_ID", true);
            //根据当前情况选择批次
            int batchCount = count / 10000;
            // Each sub-batch holds 10000 serials, and rows are sorted ascending by BATCH_SUB_ID.
            // For example, count 23456 picks index 2, the third sub-batch. If there are fewer rows
            // than that, the method returns null and the count is not advanced.
            if (batchCount > dtSubBatch.Rows.Count - 1)
            {
                return null;
            }
            string subID = dtSubBatch.Rows[batchCount]["BATCH_SUB_ID"].ToString();

            //更新优惠券批次
            CouponDao.UpdateCouponBatchInfo(batchID, "COUPON_GENERATE_COUNT", count + 1);
            //生成优惠券
            // The serial keeps four digits: the 10000th code of a sub-batch takes 0000.
            string couponID = GenerateCoupon(batchID, subID, key, (count + 1) % 10000);

            // The count is already stored as count + 1 when this object is built. Apart from the
            // password, the returned fields come from the batch row.
            return new CouponInfo
            {
                CouponID = couponID,
                StartTime = startTime,
                EndTime = endTime,
                IsUsed = false,
                SumLimited = (decimal)dtBatchInfo.Rows[0]["COUPON_SUM_LIMIT"],
                value = (int)dtBatchInfo.Rows[0]["COUPON_VALUE"],
                Note = note
            };
        }


        /// <summary>
        /// 生成批量优惠券批次
        /// </summary>
        /// <param name="batchID"></param>
        /// <returns></returns>
        public static List<string> GetCouponListByBatchID(string batchID)
        {

            // Builds the full list of "couponID,password" strings for serials 0 to maxCount - 1.
            // It does not read or change COUPON_GENERATE_COUNT and does not check the time window.
            // Only SumLimited and Product batches are accepted.
            DataTable dtBatchInfo = CouponDao.GetCouponBatch(batchID);
            if (dtBatchInfo == null || dtBatchInfo.Rows.Count == 0) return null;

            DateTime today = DateTime.Now;
            int count = (int)dtBatchInfo.Rows[0]["COUPON_GENERATE_COUNT"];//现在卡号的数量
            int maxCount = (int)dtBatchInfo.Rows[0]["COUPON_MAX_COUNT"];//批次的卡的最大限额量

            int type = (int)dtBatchInfo.Rows[0]["COUPON_TYPE"];//优惠券的类型，优惠券根据类型区分，最简单的分优惠金额优惠券，优惠产品优惠券


            #region 计算时间
            string key = dtBatchInfo.Rows[0]["COUPON_KEY"].ToString();
            DateTime startTime = (DateTime)dtBatchInfo.Rows[0]["START_TIME"];
            DateTime endTime = (DateTime)dtBatchInfo.Rows[0]["END_TIME"];
            if (type != (int)CouponType.SumLimited && type != (int)CouponType.Product) return null;

            #endregion

            DataTable dtSubBatch = CouponDao.GetSubBatchInfo(batchID);
            if (dtSubBatch == null || dtSubBatch.Rows.Count == 0) return null;

            //根据子批次的号进行排序
            Utility.SortDataTable(dtSubBatch, "BATCH_SUB_ID", true);

            List<string> list = new List<string>();
            // Here the serial is i % 10000, so the first code of each sub-batch takes 0000. For
            // example, with maxCount 25000 and two sub-batch rows, i from 20000 to 24999 is
            // skipped by continue and the list holds 20000 entries.
            for (int i = 0; i < maxCount; i++)
            {
                int subBatchCount = i / 10000;

                int serNum = i % 10000;
                if (subBatchCount > dtSubBatch.Rows.Count - 1)
                {
                    continue;
                }
                string subID = dtSubBatch.Rows[subBatchCount]["BATCH_SUB_ID"].ToString();
                //生成优惠券
                string couponID = GenerateCoupon(batchID, subID, key, serNum);
                string pwd = GenerateCouponPwd(batchID, subID, key, serNum);
                list.Add(couponID + "," + pwd);
            }
            return list;
        }

        /// <summary>
        /// 获取优惠券的信息
        /// </summary>
        /// <param name="couponID"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public static CouponInfo GetCoupon(string couponID, string pwd)
        {
            if (string.IsNullOrEmpty(couponID))
            {
                return null;
            }

            // An 11-character ID is treated as a one-character mark followed by a ten-digit batch
            // code. Any other length tries the KA channel first and falls back to a plain batch
            // lookup with the same password.
            if (couponID.Length == 11)
            {
                return GetProdCoupon(couponID, pwd);
            }
            else
            {
                //KA渠道(KA团购卡切免单卡)
                CouponInfo cci = CouponHelper.GetCouponKa(couponID, pwd);
                if (cci != null)
                {
                    return cci;
                }
                return GetCouponByID(couponID, pwd);
            }
        }

        /// <summary>
        /// 获取正式库Coupon
        /// </summary>
        /// <param name="couponID"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        private static CouponInfo GetProdCoupon(string couponID, string pwd)
        {
            if (string.IsNullOrEmpty(couponID) || couponID.Length != 11)
            {
                return null;
            }

            // The mark is split off and the remaining ten characters are verified with the
            // password as an ordinary batch coupon. The mark then decides below whether the result
            // is kept.
            char mark = couponID[0];

            CouponInfo cci = GetCouponByID(couponID.Substring(1, 10), pwd);

            if (cci == null) return null;

            mark = char.ToLower(mark);
            //手机卡信息修改
            if (mark == 'm' && (cci.BatchID == "363360" || cci.BatchID == "620534"))
            {
                cci.ProductID = "1001406";
                cci.StartTime = new DateTime(2012, 3, 23);
                cci.EndTime = new DateTime(2012, 4, 8, 23, 59, 59);
                cci.Type = (int)CouponType.Product;

                ProductInfo pi = Product.GetProductFromCache(cci.ProductID, true);
                if (pi == null)
                {
                    return null;
                }

                ArrayList result = Promotion.GetPromotionPrice(pi);
                // The second element of the ArrayList returned by Promotion.GetPromotionPrice,
                // unboxed as decimal, becomes the coupon value.
                cci.value = (decimal)result[1];
                cci.SumLimited = 0;
            }
            else
            {
                cci = null;
            }

            return cci;
        }

        /// <summary>
        /// 根据优惠券卡号获取优惠券信息
        /// </summary>
        /// <param name="couponID"></param>
        /// <returns></returns>
        public static CouponInfo GetCouponByID(string couponID, string pwd)
        {
            if (!Verify.IsNumber(couponID) || couponID.Length != 10) return null;
            CouponInfo cci = GetCouponByID(couponID);
            if (cci == null) return null;
            // The password is compared case-insensitively against the recomputed one. A null pwd
            // throws on ToUpper instead of returning null.
            if (cci.Password.ToUpper() != pwd.ToUpper()) return null;
            return cci;
        }

        public static CouponInfo GetCouponByID(string couponID)
        {
            // Decoding reverses GenerateCoupon. For "1234567890", subID = "123" + "678" = "123678"
            // and the serial = "45" + "90" = "4590". GenerateCoupon("123678", 4590) rebuilds
            // "1234567890".
            if (!Verify.IsNumber(couponID) || couponID.Length != 10) return null;

            //根据卡号获取批次的子号
            string subID = couponID.Substring(0, 3) + couponID.Substring(5, 3);
            //根据卡号获取序列号
            string serialNumber = couponID.Substring(3, 2) + couponID.Substring(8, 2);

            DataTable dtSubBatchInfo = CouponDao.GetSubBatchItem(subID);
            if (dtSubBatchInfo == null || dtSubBatchInfo.Rows.Count == 0) return null;

            //批次号
            string batchID = dtSubBatchInfo.Rows[0]["BATCH_ID"].ToString();

            DataTable dtBatchInfo = CouponDao.GetCouponBatch(batchID);
            if (dtBatchInfo == null || dtBatchInfo.Rows.Count == 0) return null;


            int maxSerial = (int)dtBatchInfo.Rows[0]["COUPON_MAX_COUNT"];//批次的卡的最大限额量
            string key = dtBatchInfo.Rows[0]["COUPON_KEY"].ToString(); //批次的KEY

            CouponInfo cci = new CouponInfo();
            cci.CouponID = couponID;
            // int.Parse turns "0045" into 45. This matters because GenerateCouponPwd appends the
            // serial unpadded, so the hash input matches the one used when the batch was
            // generated.
            cci.Password = GenerateCouponPwd(batchID, subID, key, int.Parse(serialNumber));
            cci.StartTime = (DateTime)dtBatchInfo.Rows[0]["START_TIME"];
            cci.EndTime = (DateTime)dtBatchInfo.Rows[0]["END_TIME"];
            cci.Type = (int)dtBatchInfo.Rows[0]["COUPON_TYPE"];
            cci.Note = (string)dtBatchInfo.Rows[0]["Note"];
            cci.BatchID = batchID;

            //优惠卷为指定产品可用
            if (cci.Type == (int)CouponType.Product)
            {
                string productID = (string)dtBatchInfo.Rows[0]["PRODUCT_ID"];

                ProductInfo pi = Product.GetProductFromCache(productID, true);
                if (pi == null) return null;

                cci.ProductID = productID;
                ArrayList result = Promotion.GetPromotionPrice(pi);
                cci.value = (decimal)result[1];
            }
            else
            {
                // COUPON_VALUE is stored as an int, so it is unboxed as int first and only then
                // widened to decimal.
                cci.value = (decimal)(int)dtBatchInfo.Rows[0]["COUPON_VALUE"];
            }
            //如果Coupon_ID有相应的订单,则已用
            if (cci.Type != (int)CouponType.FGift)
            {
                DataTable dt = CouponDao.GetCouponOrder(couponID + cci.Password.ToUpper());
                if (dt == null || dt.Rows.Count == 0)
                {
                    cci.IsUsed = false;
                }
                else
                {
                    cci.IsUsed = true;
                }
            }
            else
            {
                cci.IsUsed = false;
            }

            cci.SumLimited = (decimal)dtBatchInfo.Rows[0]["COUPON_SUM_LIMIT"];
            return cci;

        }

        /// <summary>
        /// 生成优惠券的密码
        /// </summary>
        /// <param name="batchID"></param>
        /// <param name="subID"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string GenerateCouponPwd(string batchID, string subID, string key, int serialNumber)
        {
            // The hash input is batchID + serial (unpadded) + subID + key. It is encoded with
            // Encoding.Default, the machine's default code page, so non-ASCII keys hash the same
            // only under the same code page.
            MD5 md5 = MD5.Create();
            string source = batchID + serialNumber + subID + key;
            byte[] hashed = md5.ComputeHash(Encoding.Default.GetBytes(source));

            md5.Clear();
            // The 16-byte MD5 gives 24 Base64 characters. These are upper-cased, and GetLetterStr
            // keeps the first six letters or digits, dropping '+', '/' and '='.
            string strCoupon = Convert.ToBase64String(hashed).ToUpper();

            return GetLetterStr(strCoupon, 6);
        }

        private static string GenerateCoupon(string batchID, string subID, string key, int serialNumber)
        {
            // D4 pads the serial, so 45 becomes "0045". The split below needs exactly four digits,
            // which callers ensure by passing values below 10000. subID must have at least six
            // characters.
            string serial = serialNumber.ToString("D4");

            return subID.Substring(0, 3) + serial.Substring(0, 2) + subID.Substring(3, 3) + serial.Substring(2, 2);
        }

        /// <summary>
        /// 反转字符串
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Reverse(string str)
        {
            // Null or empty input throws ArgumentException rather than returning an empty string.
            if (string.IsNullOrEmpty(str))
            {
                throw new ArgumentException("参数不合法");
            }
            StringBuilder sb = new StringBuilder(str.Length);
            for (int i = str.Length - 1; i >= 0; i--)
            {
                sb.Append(str[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 截取字母
        /// </summary>
        /// <param name="str"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string GetLetterStr(string str, int length)
        {
            // Scans left to right and keeps characters that pass char.IsLetterOrDigit, which
            // includes non-Latin Unicode letters, until length is reached. For example, ("A+b/9=",
            // 2) gives "Ab", and length 0 gives "". A string with too few matches returns whatever
            // was found.
            if (str == null || length < 0) return null;
            int len = 0;

            StringBuilder result = new StringBuilder(str.Length);
            for (int i = 0; i < str.Length && len < length; i++)
            {
                if (char.IsLetterOrDigit(str[i]))
                {
                    result.Append(str[i]);
                    len++;
                }
            }
            return result.ToString();
        }


        /// <summary>
        /// 创建优惠券
        /// </summary>
        /// <returns></returns>
        public static string CreateCouponBatch(string name, int couponType, int maxCount, DateTime startTime, DateTime endTime, decimal couponValue, decimal limitPrice, string prodID, string categoryID, string note)
        {
            return CouponDao.CreateCouponBatch(name, couponType, maxCount, startTime, endTime, couponValue, limitPrice, prodID, categoryID, note);
        }

        /// <summary>
        /// 获取优惠券的信息
        /// </summary>
        /// <param name="batchID">批次号</param>
        /// <returns></returns>
        public static DataTable GetCouponBatch(string batchID)
        {
            return CouponDao.GetCouponBatch(batchID);
        }


        /// <summary>
        /// 修改优惠券批次
        /// </summary>
        public static bool UpdateCouponBatch(string batchID, string name, DateTime starttime, DateTime endtime)
        {
            return CouponDao.UpdateCouponBatch(batchID, name, starttime, endtime);
        }

        /// <summary>
        /// 获取用户的优惠券
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="isUsed"></param>
        /// <returns></returns>
        public static List<CouponInfo> GetUserCouponList(int userID, bool isUsed)
        {
            // Each stored COUPON_ID is resolved again through GetCouponByID. IDs that no longer
            // resolve are skipped, as are coupons whose IsUsed differs from the requested flag.
            // Null is returned only when the DAO returns null; no matches give an empty list.
            DataTable dt = CouponDao.GetUserCoupon(userID);
            if (dt == null) return null;

            List<CouponInfo> listCoupon = new List<CouponInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string couponID = dt.Rows[i]["COUPON_ID"].ToString();
                CouponInfo cci = GetCouponByID(couponID);
                if (cci == null || cci.IsUsed != isUsed)
                {
                    continue;
                }
                listCoupon.Add(cci);
            }

            return listCoupon;
        }

        /// <summary>
        /// 绑定优惠券和用户
        /// </summary>
        /// <param name="couponID"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static bool BindCouponUser(string couponID, int userID)
        {
            // Only the length is checked here, not that the characters are digits; a null couponID
            // throws.
            if (couponID.Length != 10)
            {
                return false;
            }
            return CouponDao.BindCouponUser(couponID, userID);
        }

        /// <summary>
        /// 绑定优惠券与订单
        /// </summary>
        /// <param name="couponInfo"></param>
        /// <param name="orderID"></param>
        public static bool BindCouponOrder(CouponInfo couponInfo, string orderID)
        {
            //如果优惠券为免单券，不需要订单。则直接返回true，防止免单券被其他订单二次使用
            if (couponInfo.Type == (int)CouponType.FGift) return true;
            // Non-FGift coupons return whatever CouponDao.BindCouponOrder reports, and that bound
            // order is what GetCouponByID later reads to mark the coupon used.
            return CouponDao.BindCouponOrder(couponInfo, orderID);
        }

        public static bool DeleteCouponRecord(string orderID)
        {
            return CouponDao.DeleteCouponRecord(orderID);
        }
    }
}
