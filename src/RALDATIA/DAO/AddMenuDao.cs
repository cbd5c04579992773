/*
 * Manages the AdminMenu table, which stores the admin menu as rows linked by ParentID. Its methods
 * read one level of children and add, rename and delete items. Ids that go into SQL text are
 * parsed to int first, and a value that fails parsing ends the call with null or false.
 */
using System.Linq;
using RALDATIA.Common;
using System.Data.SqlClient;
using System.Data;

namespace RALDATIA.DAO
{
    /// <summary>
    ///订面添加菜单栏目
    /// </summary>
    public class AddMenuDao
    {
        public AddMenuDao()
        {
        }
        /// <summary>
        /// 获取菜单树
        /// </summary>
        /// <param name="parentID"></param>
        /// <returns></returns>
        public static DataTable GetMenuTree(string parentID)
        {
            int parent;
            // Only direct children of parentID are returned, so a full tree needs one call per
            // level. A non-numeric parentID returns null.
            if (!int.TryParse(parentID, out parent)) return null;
            string sql = "select Id, MenuName, ParentID, IsShow, PageUrl from AdminMenu where ParentID=" + parent;
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }
        /// <summary>
        /// 添加页面包屑
        /// </summary>
        /// <param name="name"></param>
        /// <param name="url"></param>
        /// <param name="parentID"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool AddMenuItem(string name, string url, string parentID, string id)
        {
            // A new item is always visible because IsShow is true. parentID goes in as a string
            // parameter without being parsed.
            SqlParameter[] para = new SqlParameter[] { 
			    new SqlParameter("MenuName", name),
			    new SqlParameter("PageUrl", url),
			    new SqlParameter("IsShow", true),
			    new SqlParameter("ParentID", parentID)
			    };
            return SqlHelper.ExecuteInsert("AdminMenu", para) > 0;
        }
        /// <summary>
        /// 更新界面包屑
        /// </summary>
        /// <returns></returns>
        public static bool UpdateMenuItem(string name, string url, string id)
        {
            int menuID;
            if (!int.TryParse(id, out menuID)) return false;
            SqlParameter[] para = new SqlParameter[]{
			    new SqlParameter("MenuName", name),
			    new SqlParameter("PageUrl", url) };
            // Only the name and URL change, so IsShow and ParentID keep their stored values.
            return SqlHelper.ExecuteUpdate("AdminMenu", para, " Id=" + menuID) > 0;
        }
        /// <summary>
        /// 删除界面包屑
        /// </summary>
        /// <returns></returns>
        public static bool DelMenuItem(string id)
        {
            int menuID;
            if (!int.TryParse(id, out menuID)) return false;
            string sql = "delete from AdminMenu where Id=" + menuID;
            string sql1 = "delete from AdminMenu where ParentID=" + menuID;
            int rows = SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
            // Children are removed only when the item itself was deleted, and only one level down,
            // so rows whose parent was one of those children remain. The return value reflects the
            // first delete alone.
            if (rows > 0)
            {
                 SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql1);
            }
            return rows > 0;
        }
    }
}
