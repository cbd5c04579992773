namespace RALDATIA.Business {
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using RALDATIA.Model;
using RALDATIA.DAO;
using RALDATIA.Common;

/// <summary>
/// Summary description for AdminUser
/// </summary>
public class AdminUser {

    /// <summary>
    /// 获取单个用户的信息
    /// </summary>
    /// <param name="userID">用户ID</param>
    public static AdminUserInfo GetUser(int userID) {
        return AdminUserDao.GetUser(userID);
    }

    /// <summary>
    /// 重设用户的密码
    /// </summary>
    /// <param name="userID">用户ID</param>
    /// <param name="oldPwd">原密码</param>
    /// <param name="newPwd">新密码</param>
    public static bool ResetPassword(int userID, string oldPwd, string newPwd) {
        // ResetPassword returns false both when the user ID has no row and when the old password
        // is wrong, so callers cannot tell the two cases apart.
        DataTable dt = AdminUserDao.GetUserInfoByID(userID);
        if (dt == null || dt.Rows.Count == 0) //原密码出错
            return false;

        string originalPwd = (string)dt.Rows[0]["USER_PASSWORD"];
        // The stored value is compared as the exact string Utility.GetMd5String produces, so
        // USER_PASSWORD must hold that form or no old password will ever match.
        if (Utility.GetMd5String(oldPwd) != originalPwd)
            return false;
        return SetUserPassword(userID, newPwd);
    }

    /// <summary>
    /// 设置用户密码
    /// </summary>
    /// <param name="userID">用户ID</param>
    /// <param name="password">新密码</param>
    /// <returns></returns>
    public static bool SetUserPassword(int userID, string password) {
        // Hashing happens here, so callers pass the plain password; a value that is already hashed
        // would be hashed a second time.
        password = Utility.GetMd5String(password);
        return AdminUserDao.ResetPwd(userID, password) > 0;
    }

    /// <summary>
    /// 新增登录用户信息.
    /// AddUser
    /// </summary>
    /// <param name="loginName"></param>
    /// <param name="userName"></param>
    /// <param name="password"></param>
    /// <param name="groupID"></param>
    /// <param name="bidden"></param>
    /// <returns></returns>
    public static bool AddUser(string loginName, string userName, string password, int groupID, bool bidden) {
        return (AdminUserDao.AddUser(loginName, userName, password, groupID, bidden) > 0);
    }

    /// <summary>
    /// 该管理账户是否已经存在
    /// </summary>
    /// <param name="userName"></param>
    /// <returns></returns>
    public static bool CheckAdminExist(string userName) {
        return AdminUserDao.AdminIsExist(userName);
    }

    /// <summary>
    /// 该用户账户是否已经存在
    /// </summary>
    /// <param name="userName"></param>
    /// <returns></returns>
    public static bool CheckUserExist(string userName) {
        return UserDao.UserIsExist(userName);
    }

    /// <summary>
    /// 删除管理用户
    /// </summary>
    /// <param name="userID"></param>
    /// <returns></returns>
    public static bool DeleteUser(int userID) {
        return (AdminUserDao.DeleteUser(userID) > 0);
    }

    /// <summary>
    /// 更新管理用户
    /// </summary>
    /// <param name="userID"></param>
    /// <param name="loginName"></param>
    /// <param name="userName"></param>
    /// <param name="groupID"></param>
    /// <param name="bidden"></param>
    /// <returns></returns>
    public static bool UpdateUser(int userID, string loginName, string userName, int groupID, bool bidden) {
        return (AdminUserDao.UpdateUser(userID, loginName, userName, groupID, bidden) > 0);
    }

    /// <summary>
    /// 管理用户登录
    /// </summary>
    /// <param name="loginName"></param>
    /// <param name="password"></param>
    /// <returns></returns>
    public static int UserLogin(string loginName, string password) {
        // Return codes: the User_ID on success, -1 when the password matches but USER_FORBIDDEN is
        // not "True", -2 for a wrong password, and 0 when no row has this login name. Only the
        // first row is read.
        DataTable dt = AdminUserDao.GetUserInfoByName(loginName);
        if (dt != null && dt.Rows.Count > 0) {
            string pwd = dt.Rows[0]["USER_PASSWORD"].ToString();
            // USER_FORBIDDEN is compared by its string form, so only a value whose ToString gives
            // exactly "True" reaches the success branch; "true" or "1" would return -1.
            string Bidden = dt.Rows[0]["USER_FORBIDDEN"].ToString();

            if (Utility.GetMd5String(password) == pwd) {
                if (Bidden == "True") {
                    // The cast requires User_ID to be a non-null int column.
                    return (int)dt.Rows[0]["User_ID"];
                } else {
                    return -1;
                }
            } else {
                return -2;
            }
        } else
            return 0;
    }
}
}
