/*
 * Holds a discount's time window and two decimal amounts as plain properties. Nothing here checks
 * the start is before the end.
 */
using System;
using System.Web;

namespace RALDATIA.Model
{
    /// <summary>
    /// 每笔订单优惠券结构
    /// </summary>
    public class OrderDiscout
    {
        public DateTime StartTime
        {
            set;
            get;
        }

        public DateTime EndTime
        {
            set;
            get;
        }

        public Decimal DiscoutValue
        {
            set;
            get;
        }

        public Decimal SumLimited
        {
            set;
            get;
        }
    }
}
