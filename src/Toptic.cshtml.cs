/*
 * Reads three levels of category data from the shop database: all departments, then the sorts of
 * one department, then the sub-sorts of one department and sort. The two lower levels are limited
 * to branchid 0. Each method runs one text query through SqlHelper.ExecuteDataset and returns the
 * first table, or null when no data set or table comes back. The DEPARTMENTID values from GetDept
 * and the SORTID values from GetSort are the keys the next level takes.
 */
using System.Linq;
using System.Data.SqlClient;
using System.Data;

public class Test
{
    public Test(){}
    /// <summary>
    /// 获得类别
    /// </summary>
    /// <returns></returns>
    public static DataTable GetDept()
    {
        // Reads every row of erp_department with no filter.
        string  strSql = "SELECT  [BRANCHID],[DEPARTMENTID],[DEPARTMENT]  from erp_department "; 
        DataSet ds = RALDATIA.Common.SqlHelper.ExecuteDataset(RALDATIA.Common.SqlHelper.SHOP_CONN_STR, CommandType.Text, strSql);
        if (ds != null && ds.Tables.Count > 0)
        {
            return ds.Tables[0];
        }
        else
            return null;
    }

    /// <summary>
    /// 获取一级目录
    /// </summary>
    /// <returns></returns>
    public static DataTable GetSort(int deptid)
    {
        // deptid is an int, so its concatenated text holds only digits and possibly a minus sign.
        string strSql ="SELECT  [BRANCHID] ,[DEPARTMENTID],[SORTID],[SORT] FROM [ERP_SORT]  where branchid=0 and  departmentid=" + deptid;
        DataSet ds = RALDATIA.Common.SqlHelper.ExecuteDataset(RALDATIA.Common.SqlHelper.SHOP_CONN_STR, CommandType.Text, strSql);
        if (ds != null && ds.Tables.Count > 0)
        {
            return ds.Tables[0];
        }
        else
            return null;
    }

    /// <summary>
    /// 获取二级目录
    /// </summary>
    /// <param name="deptid"></param>
    /// <param name="sortid"></param>
    /// <returns></returns>
    public static DataTable GetSortSub(int deptid, int sortid)
    {
    
        // Both filters come from int arguments, matching DEPARTMENTID from GetDept and SORTID from
        // GetSort.
        string strSql = "SELECT  [BRANCHID] ,[DEPARTMENTID],[SORTSUBID],[SORTSUB] FROM [erp_sort_sub] where branchid=0 and departmentid=" + deptid+ " and sortid="  + sortid + "  ";
        DataSet ds = RALDATIA.Common.SqlHelper.ExecuteDataset(RALDATIA.Common.SqlHelper.SHOP_CONN_STR, CommandType.Text, strSql);
        if (ds != null && ds.Tables.Count > 0)
        {
            return ds.Tables[0];
        }
        else
            return null;

    }
}
