/*
 * Handles storefront registration, login and password changes by wrapping UserDao. Passwords go
 * through Utility.GetMd5String before they are stored, and login and password checks compare the
 * same transform of the input with the stored value. Results come back as integer codes: negative
 * values for rejected input, otherwise what the DAO returns or the user ID.
 */
using System.Data;
using RALDATIA.DAO;
using RALDATIA.Common;

namespace RALDATIA.Business
{
    /// <summary>
    /// User 的摘要说明
    /// </summary>
    public class User
    {
        public User()
        { }

        /// <summary>
        /// 检查用户是否已存在
        /// </summary>
        public static bool CheckUserExist(string loginName)
        {
            return UserDao.UserIsExist(loginName);
        }

        public static bool CheckTaoBaoUserExist(string userName)
        {
            return UserDao.TaoBaoUserIsExist(userName);
        }

        /// <summary>
        /// 用户注册
        /// </summary>
        public static int RegisterUser(string loginName, string password, string source)
        {
            // Returns -1 for a name Verify.IsValidUserName rejects, -2 for an existing name, and
            // otherwise UserDao.RegisterUser's result. A null source is stored as an empty string.
            if (!Verify.IsValidUserName(loginName))
            {
                return -1;
            }
            if (UserDao.UserIsExist(loginName))
            {
                return -2;
            }
            password = Utility.GetMd5String(password);
            if (source == null)
                source = "";
            return UserDao.RegisterUser(loginName, password, source);
        }

        /// <summary>
        /// Unlike RegisterUser, this method does not validate the name or check whether it exists
        /// before the insert.
        /// </summary>
        public static int RegisterTaoBaoUser(string loginName, string password, string source, string userName)
        {
            password = Utility.GetMd5String(password);
            if (source == null)
                source = "";

            return UserDao.RegisterTaoBaoUser(loginName, password, source, userName);
        }

        /// <summary>
        /// 用户登陆
        /// </summary>
        public static int Login(string loginName, string password)
        {
            // Returns -1 for an invalid name, 0 when no user row exists, -2 on a password
            // mismatch, and otherwise the UserID of the first row.
            if (!Verify.IsValidUserName(loginName))
            {
                return -1;
            }
            DataTable table = UserDao.GetUserInfo(loginName);
            if ((table != null) && (table.Rows.Count > 0))
            {
                string pwd = table.Rows[0]["Password"].ToString();
                if (Utility.GetMd5String(password) == pwd)
                {
                    return (int)table.Rows[0]["UserID"];
                }
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        public static int UpdatePwd(int userID, string oldPwd, string newPwd)
        {
            // Returns -1 for an unknown user, -2 when the old password does not match, and
            // otherwise UserDao.UpdatePwd's result.
            DataTable table = UserDao.GetUserInfoByID(userID);
            if ((table == null) || (table.Rows.Count == 0))
            {
                return -1;
            }
            string pwd = table.Rows[0]["Password"].ToString();
            if (Utility.GetMd5String(oldPwd) != pwd)
            {
                return -2;
            }
            newPwd = Utility.GetMd5String(newPwd);
            return UserDao.UpdatePwd(userID, newPwd);
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        public static bool UpdatePwd(int userID, string newPwd)
        {
            // Sets the password without checking the old one. Returns true when at least one row
            // was updated.
            newPwd = Utility.GetMd5String(newPwd);
            return UserDao.UpdatePwd(userID, newPwd) > 0;
        }
    }
}
