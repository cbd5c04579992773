/*
 * Holds a storefront user's UserID and LoginName in the global namespace, set by the constructor
 * or the setters.
 */
using System.Data.SqlClient;
using RALDATIA.DAO;
using RALDATIA.Common;

/// <summary>
/// 前台用户的信息
/// </summary>
public class UserInfo
{
    public UserInfo()
    { }
    public UserInfo(int userID, string loginName)
    {
        UserID = userID;
        LoginName = loginName;
    }

    public int UserID { get; set; }
    public string LoginName { get; set; }
}
