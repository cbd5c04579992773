/*
 * Business-layer access to categories: lookup, add, update, delete and existence checks go
 * straight to CategoryDao, and two methods build ">>"-separated category paths. getAllCateFullName
 * takes every stored ID route from the DAO and turns each one into a name path, with one
 * CategoryDao.getName call per segment. getFullName starts at one category and climbs its ParentId
 * links with repeated getCategoryInfo calls. It returns the ID path and the name path together.
 */
using System;
using System.Collections;
using System.Data;
using RALDATIA.Dao;
using RALDATIA.Model;

namespace RALDATIA.Business
{
    public class CategoryOp
    {
       public CategoryOp()
        { }
       /// <summary>
       /// 通过ＩＤ查询信息
       /// </summary>
       /// <param name="cateId"></param>
       /// <returns></returns>
       public static DataTable getCategoryInfo(string cateId)
       {
           return CategoryDao.getCategoryInfo(cateId);
       }
       /// <summary>
       /// 取得所有类别的全称
       /// </summary>
       /// <returns></returns>
       public static DataTable getAllCateFullName()
       {
           // Only the first column of each row is read, as a ">>"-separated ID route.
           DataTable dt = CategoryDao.getAllCateFullName();
           DataTable res = new DataTable("FullInfo");
           res.Columns.Add("FullRoute");
           res.Columns.Add("FullName");
           for (int i = 0; i < dt.Rows.Count; i++)
           {
               string fullRoute = dt.Rows[i][0].ToString();
               String[] strs;
               // A DBNull route becomes "" through ToString, so null and empty routes are skipped,
               // and res can hold fewer rows than dt.
               if (!String.IsNullOrEmpty(fullRoute))
               {
                   // RemoveEmptyEntries drops blank segments, so "1>>>>5>>" still yields just "1"
                   // and "5".
                   strs = fullRoute.Split(new string[] { ">>" }, StringSplitOptions.RemoveEmptyEntries);
                   string fullName = String.Empty;
                   for (int j = 0; j < strs.Length; j++)
                   {
                       // Each segment costs one DAO lookup, and segment order is kept; route
                       // "1>>5" builds ">>name1>>name5".
                       fullName += ">>" + CategoryDao.getName(strs[j]);
                   };
                   DataRow newRow = res.NewRow();
                   newRow["FullRoute"] = fullRoute;
                   // Cuts the leading ">>" added before the first name, so ">>name1>>name5"
                   // becomes "name1>>name5". This needs at least one non-empty segment, because
                   // Substring throws on an empty fullName.
                   newRow["FullName"] = fullName.Substring(2, fullName.Length - 2);
                   res.Rows.Add(newRow);
               }
           }
           return res;
       }
       /// <summary>
       /// 更新类别
       /// </summary>
       /// <param name="category"></param>
       /// <returns></returns>
       public static bool updateCategory(Category category)
       {
           return CategoryDao.updateCategory(category);
       }
       /// <summary>
       /// 添加类别
       /// </summary>
       /// <param name="category"></param>
       /// <returns></returns>
       public static bool addCategory(Category category)
       {
           return CategoryDao.addCategory(category);
       }
       /// <summary>
       /// 删除类别
       /// </summary>
       /// <param name="id"></param>
       /// <returns></returns>
       public static bool delCategoryInfo(string id)
       {
           return CategoryDao.delCategoryInfo(id);
       }
       /// <summary>
       /// 类别是否已经存在
       /// </summary>
       /// <param name="name"></param>
       /// <returns></returns>
       public static bool IsExitCategory(string name)
       {
           return CategoryDao.IsExitCategory(name);
       }
       /// <summary>
       /// Walks from id up through ParentId until a parent is empty or has no row. Returns [ids
       /// route, names route], both with the root first; for example, 12 under 5 under 1 gives
       /// "1&gt;&gt;5&gt;&gt;12".
       /// </summary>
       public static ArrayList getFullName(string id)
       {
           ArrayList all = new ArrayList();
           string fatherInfo = "";
           string fatherId = "";
           string thisName = "";
           string fullRoute = "";
           do
            {
                DataTable dt = CategoryDao.getCategoryInfo(id);
                // Cleared before each lookup so that a missing row ends the loop instead of
                // reusing the previous parent.
                fatherId = "";
                if (dt.Rows.Count > 0)
                {
                    fatherId = Convert.ToString(dt.Rows[0]["ParentId"]);
                    thisName = Convert.ToString(dt.Rows[0]["Name"]);
                    // Each step prepends its own value, so the topmost ancestor reached ends up
                    // first in both strings.
                    fatherInfo = thisName + ">>" + fatherInfo;
                    fullRoute = id + ">>" + fullRoute;
                    id = fatherId;
                }
            } while (!String.IsNullOrEmpty(fatherId));
           // Removes the trailing ">>" left from the first prepend onto "". If the starting id has
           // no row, both strings stay empty and this Substring throws.
           fatherInfo = fatherInfo.Substring(0, fatherInfo.Length - 2);
           fullRoute =  fullRoute.Substring(0, fullRoute.Length - 2); ;
           all.Add(fullRoute);
           all.Add(fatherInfo);
           return all;
       }
    }
    
}
