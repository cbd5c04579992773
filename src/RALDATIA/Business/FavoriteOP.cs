using System;
using System.Data;
using System.Web;
using RALDATIA.DAO;
namespace RALDATIA.Business
{
    /// <summary>
    /// Thin pass-through to FavoriteDao with no checks of its own on user or product values.
    /// </summary>
    public class FavoriteOP
    {
        public FavoriteOP()
        {
        }
        /// <summary>
        ///  添加收藏产品 
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="productID"></param>
        /// <returns></returns>
        public static Boolean AddFavoriteProd(int userID, string productID)
        {
            return FavoriteDao.AddFavoriteProd(userID, productID);
        }
        /// <summary>
        /// 检测是否已收藏过
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="productID"></param>
        /// <returns></returns>
        public static Boolean CheckFavoriteExist(int userID, string productID)
        {
            return FavoriteDao.CheckFavoriteExist(userID,productID);
        }
        /// <summary>
        /// 根据用户ID返回 收藏的产品 
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static DataTable GetAllbyUserID(int userID)
        {
            return FavoriteDao.GetAllbyUserID(userID);
        }

        /// <summary>
        /// 删除收藏
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="productID"></param>
        /// <returns></returns>
        public static bool DelFavoriteProd(int userID, string productID)
        {
            return FavoriteDao.DelFavoriteProd(userID, productID);
        }
        /// <summary>
        /// 获取列表总数
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static int GetRowsCount(int userID)
        {
            return FavoriteDao.GetRowsCount(userID);
        }
    }
}
