/*
 * Holds an administrator account's fields, set either by the seven-argument constructor or by the
 * property setters.
 */
using System;
using System.Data.SqlClient;
using RALDATIA.DAO;
using RALDATIA.Common;

namespace RALDATIA.Model
{
    /// <summary>
    /// 管理员信息
    /// </summary>
    public class AdminUserInfo
    {
        public AdminUserInfo()
        { }
        /// <summary>
        /// userName fills LoginName and createTime fills UserCreatTime. Password keeps whatever
        /// string the caller passes, unchanged.
        /// </summary>
        public AdminUserInfo(int userID, string userName, string realName, string userPwd, int groupID, bool forbidden, DateTime createTime)
        {
            UserID = userID;
            LoginName = userName;
            RealName = realName;
            Password = userPwd;
            GroupID = groupID;
            Forbidden = forbidden;
            UserCreatTime = createTime;
        }
        public int UserID { get; set; }
        public string LoginName { get; set; }
        public string RealName { get; set; }
        public string Password { get; set; }
        public int GroupID { get; set; }
        public bool Forbidden { get; set; }
        public DateTime UserCreatTime { get; set; }
    }
}
