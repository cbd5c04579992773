/*
 * Data object for a gift card with two derived values: whether the current time falls within its
 * usable window, and its remaining balance.
 */
using System;

namespace RALDATIA.Model
{
    /// <summary>
    /// 礼品卡
    /// </summary>
    public class GiftCard
    {
        /// <summary>
        /// 卡号
        /// </summary>
        public string CardID { set; get; }
        /// <summary>
        /// 密码
        /// </summary>
        public string Password { set; get; }
        /// <summary>
        /// 启用日期
        /// </summary>
        public DateTime StartTime { set; get; }
        public DateTime EndTime { set; get; }
        public bool IsActivated { set; get; }
        public bool IsBind { set; get; }
        public int? UserID { set; get; }
        public string BatchID { set; get; }
        public decimal CardValue { set; get; }
        public DateTime CreateTime { set; get; }
        public DateTime ActibatedTime { set; get; }
        public decimal UsedAmount { set; get; }
        /// <summary>
        /// 是否过期
        /// </summary>
        public bool IsValid
        {
            get
            {
                DateTime dtNow = DateTime.Now;
                // Both ends are inclusive and compared with local DateTime.Now, so a card whose
                // EndTime is exactly now is still valid. An unset EndTime is DateTime.MinValue,
                // which makes the card invalid.
                if (dtNow > this.EndTime || dtNow < this.StartTime)
                    return false;
                else return true;
            }
        }
        /// <summary>
        /// 余额
        /// </summary>
        public decimal Banlance
        {
            get
            {
                // Computed on each read, e.g. CardValue 100 and UsedAmount 30 give 70. It goes
                // negative if UsedAmount exceeds CardValue.
                return this.CardValue - this.UsedAmount;
            }
        }
    }
}
