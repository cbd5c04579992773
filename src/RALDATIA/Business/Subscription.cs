using System;
using System.Data;
using RALDATIA.DAO;

namespace RALDATIA.Business
{
    /// <summary>
    /// Subscription 的摘要说明
    /// </summary>
    public class Subscription
    {
        /// <summary>
        /// Static field shared by every call and every request in the process.
        /// </summary>
        private static int type;

        public Subscription()
        {
        }


        /// <summary>
        /// 检查用户是否存在数据库中
        /// </summary>
        /// <param name="userid">用户id</param>
        /// <returns>存在返回true</returns>
        public static bool CheckIsExist(int userid)
        {
            return SubscriptionDao.UserIsExist(userid);
        }
        /// <summary>
        /// 检查用户是否已经在数据库中
        /// </summary>
        /// <param name="email">邮箱地址</param>
        /// <returns>在数据库中返回true,否则返回false</returns>
        private static bool CheckIsExist(string email)
        {
            return SubscriptionDao.EmailIsExist(email);
        }
        /// <summary>
        /// 增加一条新闻订阅
        /// </summary>
        /// <param name="consignee">收货人姓名</param>
        /// <param name="email">收货人邮箱</param>
        /// <param name="province">省份</param>
        /// <param name="city">城市</param>
        /// <param name="area">区县</param>
        /// <param name="address">详细地址</param>
        /// <param name="createtime">创建时间</param>
        /// <param name="mobile">手机号</param>
        /// <param name="postalcode">邮编</param>
        /// <returns></returns>
        public static bool AddMagazineSubscription(string consignee, string email,
            string province, string city, string area, string address, DateTime createtime,
            string mobile, string postalcode)
        {
            // An e-mail already on file has its record updated; a new one is added.
            if (!CheckIsExist(email))
            {
                // type holds whatever was last assigned, which is 0 only once AddEmailSubscription
                // has run in this process.
                return (SubscriptionDao.AddMagazineSubscription(type, consignee, email, province, city, area,address,
                                                              createtime, mobile, postalcode));
            }

            return (SubscriptionDao.UpdateMagazineSubscription(consignee, email, province, city, area, address,
                                                            createtime, mobile, postalcode));
        }

        /// <summary>
        /// 添加一条订阅信息，仅仅是邮箱
        /// </summary>
        /// <param name="email">邮箱地址</param>
        /// <returns></returns>
        public static bool AddEmailSubscription(string email)
        {
            //type 为0：新品邮件通知
            type = 0;
            // Zero is stored as the user ID for e-mail-only subscriptions.
            int userId = 0;
            if (!CheckIsExist(email))
            {
                return (SubscriptionDao.AddEmailSubscription(type, userId, email, System.DateTime.Now));

            }
            else
            {
                // An address already on file gives false rather than updating the record.
                return false;
            }

        }

        public static DataTable GetAllProvince() 
        {
            return SubscriptionDao.GetAllProvince();
        }
    }
}
