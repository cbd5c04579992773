/*
 * Builds and runs a paged SELECT over one table against the shop connection. Callers create it
 * with a table name and add filter conditions through the Add*Param methods. Each of these appends
 * a parameterised clause to a shared WHERE string and a matching SqlParameter to a list. GetResult
 * then pages on the client: it streams the whole filtered result, skips earlier rows, copies one
 * page into a DataTable and runs a separate COUNT with the same conditions for the total.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Text;
namespace RALDATIA.Common
{
    /// <summary>
    /// 公用查询模型
    /// </summary>
    public class DataQuery
    {
        /// <summary>
        /// where
        /// </summary>
        private string sqlWhere;
        /// <summary>
        /// Kept in step with sqlWhere: each condition adds one parameter per placeholder, and
        /// GetResult decides whether to emit a WHERE clause from this list's count alone.
        /// </summary>
        List<SqlParameter> sqlParaList = new List<SqlParameter>();
		private string _tableName;
		public string TableName
		{
			get { return _tableName; }
			private set { _tableName = value; }
		}
        public DataQuery(string tableName)
        {
			// Null or empty names are rejected here, and TableName has only a private setter, so
			// every instance has a table name.
			if (string.IsNullOrEmpty(tableName))
			{
				throw new NullReferenceException("表名不能为空;");
			}
			else
			{
				this.TableName = tableName;
			}
        }

        public void SetColumns(string[] columns)
        {

        }

        /// <summary>
        /// 添加普通where查询
        /// </summary>
        /// <param name="name"></param>
        /// <param name="paramValue"></param>
        public void AddQueryParam(string name, object paramValue)
        {
            // Every clause ends in " and ", leaving the string open for GetResult to close with
            // 1=1; e.g. AddQueryParam("STATUS", 1) appends "STATUS=@STATUS and ", using the name
            // both as column and parameter.
            sqlWhere += name + "=@" + name + " and ";
            sqlParaList.Add(new System.Data.SqlClient.SqlParameter(name, paramValue));
        }
        /// <summary>
        /// 添加like 查询
        /// </summary>
        /// <param name="name"></param>
        /// <param name="paramValue"></param>
        public void AddLikeQueryParam(string name, object paramValue)
        {
            // The wildcards are joined around the parameter in SQL, so the value matches as a
            // substring without being changed in C#.
            sqlWhere += name + " like '%'+@" + name + "+'%' and ";
            sqlParaList.Add(new System.Data.SqlClient.SqlParameter(name, paramValue));
        }
        public void AddNoEqualParam(string name, object paramValue)
        {
            sqlWhere += name + "<>@" + name + " and ";
            sqlParaList.Add(new System.Data.SqlClient.SqlParameter(name, paramValue));
        }
        /// <summary>
        /// 添加 > 与< 运算
        /// </summary>
        /// <param name="starttime"></param>
        /// <param name="endtime"></param>
        /// <param name="paramValue1"></param>
        /// <param name="paramValue2"></param>
        public void AddBetweenQueryParam(string starttime, string endtime, object paramValue1, object paramValue2)
        {
            // Both bounds are exclusive and apply to two different columns: the starttime column
            // must exceed paramValue1 and the endtime column must be below paramValue2.
            sqlWhere += starttime + " > @" + starttime + " and ";
            sqlWhere += endtime + "< @" + endtime + "  and ";
            sqlParaList.Add(new System.Data.SqlClient.SqlParameter(starttime, paramValue1));
            sqlParaList.Add(new System.Data.SqlClient.SqlParameter(endtime, paramValue2));
        }
        /// <summary>
        /// 查询返回值
        /// </summary>
        /// <param name="columns">要返回的列的名称</param>
        /// <param name="page">当前页数</param>
        /// <param name="pageSize">一页中显示的多少条</param>
        /// <param name="sortIndex">按哪一列分页</param>
        /// <param name="rowsCount">要返回的记录条数(输出)</param>
        /// <returns></returns>


        public DataTable GetResult(string[] columns, int page, int pageSize, int sortIndex, string sortDirction, out int rowsCount)
        {
            rowsCount = 0;
            // Invalid paging or an empty column list returns null and leaves rowsCount at 0.
            if (page < 1 || pageSize <= 0 || columns == null || columns.Length <= 0)
                return null;

            //拼接sql语句
            StringBuilder sbSearch = new StringBuilder();

            sbSearch.Append("select ");
            if (columns == null || columns.Length == 0)
                sbSearch.Append(" * ");
            else
            {
                for (int i = 0; i < columns.Length; i++)
                {
                    sbSearch.Append(columns[i] + ",");
                }
                // Drops the trailing comma after the last column.
                sbSearch.Remove(sbSearch.Length - 1, 1);
            }

            sbSearch.Append(" from " + TableName);

            //拼接计数器sql语句
            string sqlCount = "select count(1) from " + TableName;
            {
                // A WHERE is added only when at least one condition was registered; with none,
                // sqlWhere is still null.
                if (sqlParaList != null && sqlParaList.Count > 0)
                {
                    string where = sqlWhere + " 1=1";
                    sbSearch.Append(" where " + where);
                    sqlCount = sqlCount + " where " + where;
                }
            }

            //排序
            if (sortIndex >= 0 && sortIndex < columns.Length)
            {
                // Sorting is by position in columns; an out-of-range index adds no ORDER BY, and a
                // direction other than lower-case "asc" or "desc" is left out.
                sbSearch.Append(" order by " + columns[sortIndex]);
                if (sortDirction != null && (sortDirction == "asc" || sortDirction == "desc"))
                {
                    sbSearch.Append(" " + sortDirction);
                }
            }

            //设置起始和截止索引
            int startRow = (page - 1) * pageSize;
            int endRow = page * pageSize;



            StringBuilder querySQL = new StringBuilder();

            DataTable searchTable;
            using (var reader = SqlHelper.ExecuteReader(SqlHelper.SHOP_CONN_STR, CommandType.Text, sbSearch.ToString(), sqlParaList.ToArray()))
            {
                // The schema is read before any row, giving an empty table whose columns match the
                // SELECT list.
                searchTable = GetResultTable(reader);

                // Skips earlier pages row by row: page 3 with pageSize 10 discards 20 rows, then
                // copies at most 10. If the result runs out while skipping, the method returns
                // null and rowsCount stays 0.
                for (int i = 0; i < startRow; i++)
                {
                    if (!reader.Read())
                    {
                        return null;
                    }
                }

                for (int i = 0; i < pageSize; i++)
                {
                    if (reader.Read())
                    {
                        var newRow = searchTable.NewRow();
                        for (var j = 0; j < searchTable.Columns.Count;j++ )
                        {
                            // Values are copied by column name rather than position.
                            newRow[searchTable.Columns[j].ColumnName] = reader[searchTable.Columns[j].ColumnName];
                        }
                        searchTable.Rows.Add(newRow);
                    }
                    else
                    {
                        break;
                    }
                }
            }
   
            // The count is a second command with the same conditions, so rowsCount is the total
            // across all pages, not the number of rows returned.
            rowsCount = (int)SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sqlCount, sqlParaList.ToArray());
            return searchTable;
        }

        private DataTable GetResultTable(SqlDataReader reader)
        {
            // GetSchemaTable gives one row per result column, carrying its name and CLR type.
            DataTable dt = reader.GetSchemaTable();
            if (dt == null || dt.Rows.Count == 0)
                return new DataTable();


            DataTable resultDT = new DataTable();
            for (int i = 0; i < dt.Rows.Count; i++)
            {

                string columnName = (string)dt.Rows[i]["ColumnName"];
                Type type = (Type)dt.Rows[i]["DataType"];
                // A repeated column name keeps the first column's type and skips later ones.
                if (!resultDT.Columns.Contains(columnName))
                    resultDT.Columns.Add(columnName, type);
            }
            return resultDT;
        }
    }
}
