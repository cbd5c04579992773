/*
 * Plain data holder for one menu entry: its id, name, URL, parent id and visibility flag, each a
 * get/set property over a private field with no validation.
 */
using System.Web;

namespace RALDATIA.Model
{
  public  class Menu
    {
      public Menu()
      {
      }
      /// <summary>
      /// ID
      /// </summary>
      private string _id;
      public string ID
      {
          get { return _id; }
          set { _id = value; }
      }

      /// <summary>
      /// 菜单名
      /// </summary>
      private string _menuName;
      public string MenuName
      {
          get { return _menuName; }
          set { _menuName = value; }
      }

      /// <summary>
      /// 菜单url
      /// </summary>
      private string _menuUrl;
      public string MenuUrl
      {
          get { return _menuUrl; }
          set { _menuUrl = value; }
      }

      /// <summary>
      /// 显示标识
      /// </summary>
      private bool _isShow;
      /// <summary>
      /// GetItemPriceList in AddMenuOP returns only entries where this flag is true.
      /// </summary>
      public bool IsShow
      {
          get { return _isShow; }
          set { _isShow = value; }
      }

      /// <summary>
      /// 父级id
      /// </summary>
      private string _parentID;
      /// <summary>
      /// Kept as text, exactly as read from the ParentID column.
      /// </summary>
      public string ParentID
      {
          get { return _parentID; }
          set { _parentID = value; }
      }

    }
}
