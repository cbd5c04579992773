/*
 * Business layer for menu records that passes each call straight to AddMenuDao. The one exception
 * is the list method, which turns the DAO's DataTable rows into Menu objects and keeps only the
 * visible ones. Add, update and delete return the DAO's boolean result unchanged.
 */
using System.Data;
using System.Collections.Generic;
using RALDATIA.Model;

namespace RALDATIA.Business
{
    /// <summary>
    /// 加载菜单树形结构
    /// </summary>
    public class AddMenuOP
    {
       public AddMenuOP()
       { }
       /// <summary>
       /// 加载菜单树形结构
       /// </summary>
       public static DataTable GetMenuTree(string parentID)
       {
           return RALDATIA.DAO.AddMenuDao.GetMenuTree(parentID);
       }
       /// <summary>
       /// 获取菜单列表页菜单
       /// </summary>
       public static List<Model.Menu> GetItemPriceList(string parentID)
       {
           // When the DAO returns no table, the caller gets an empty list rather than null.
           List<Model.Menu> lstMenu = new List<Model.Menu>();
           DataTable dt = DAO.AddMenuDao.GetMenuTree(parentID);
           if (dt != null)
           {
               for (int i = 0; i < dt.Rows.Count; i++)
                 {
                   Model.Menu ent = new Model.Menu();
                   // Each row must have the columns Id, MenuName, PageUrl, ParentID and IsShow,
                   // and PageUrl is stored as MenuUrl. IsShow is unboxed with a cast, so a DBNull
                   // value throws InvalidCastException.
                   ent.ID = dt.Rows[i]["Id"].ToString();
                   ent.MenuName = dt.Rows[i]["MenuName"].ToString();
                   ent.MenuUrl = dt.Rows[i]["PageUrl"].ToString();
                   ent.ParentID = dt.Rows[i]["ParentID"].ToString();
                   ent.IsShow = (bool)dt.Rows[i]["IsShow"];
                   if (!(bool)dt.Rows[i]["IsShow"])
                   {
                      
                       // Hidden rows are dropped here, so every Menu in the returned list has
                       // IsShow set to true.
                       continue;
                   }
                   lstMenu.Add(ent);
                 }
           }
           return lstMenu;
     
       }
       /// <summary>
       /// 增加菜单
       /// </summary>
       public static bool AddMenuItem(string name,string url,string parentID,string id)
       {
           return RALDATIA.DAO.AddMenuDao.AddMenuItem(name, url, parentID, id);
       }

       /// <summary>
       /// 更新菜单
       /// </summary>
       public static bool UpdateMenuItem(string name, string url, string id)
       {
           return RALDATIA.DAO.AddMenuDao.UpdateMenuItem(name, url, id);
       }

       /// <summary>
       ///删除菜单
       /// </summary>
       public static bool DelMenuItem(string id)
       {
           return RALDATIA.DAO.AddMenuDao.DelMenuItem(id);
       }
    }
}
