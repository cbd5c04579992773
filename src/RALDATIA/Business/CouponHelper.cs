/*
 * Thin business wrappers over DAO and cache calls. GetCouponKa accepts a card-style coupon only if
 * its id plus upper-cased password has a nonzero value in a Redis hash; it then loads the coupon
 * and fills in the used flag, value and password.
 */
using System;
using System.Data;
namespace RALDATIA.Business
{
    public class Edm
    {
        public static bool AddEdmCount(int edmID, int count)
        {
            return RALDATIA.DAO.EdmDao.AddEdmCount(edmID, count);
        }
    }

    public class CouponHelper
    {
        //得到代金卡的信息
        public static RALDATIA.Model.CouponInfo GetCouponKa(string couponID, string pwd)
        {

            string key = couponID + pwd.ToUpper();
            int val = Redis.GetValueFromHash<int>("TEMP", "TEMP_KA_COUPON", key);
            // A missing or zero cached value means the id and password pair is unknown, so null is
            // returned before any database lookup.
            if (val == 0) return null;
            RALDATIA.Model.CouponInfo ci = Coupon.GetCouponByID(couponID);
            if (ci == null)
                return null;
            // The coupon counts as used when at least one order row is found for the same id plus
            // upper-cased password key.
            DataTable dt = RALDATIA.DAO.CouponDao.GetCouponOrder(couponID + pwd.ToUpper());
            if (dt == null || dt.Rows.Count == 0)
            {
                ci.IsUsed = false;
            }
            else
            {
                ci.IsUsed = true;
            }
            ci.value = val;
            ci.Password = pwd;
            return ci;

        }
    }
}
