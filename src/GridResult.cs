/*
 * Holds one page of query results and renders it as JSON text with the page number, record count,
 * page count and a rows array whose entries each carry an id and an array of cell values. Callers
 * set the properties and then call ToString; GetErrorResult returns the same shape with zeroes, no
 * rows and a message.
 */
using System;
using System.Text;
using System.Web;
using System.Data;
using System.Text.RegularExpressions;
using RALDATIA.Common;

public class GridResult
{
    private int pageSize = 20;

    public GridResult()
    {
    }

    /// <summary>
    /// 总记录数
    /// </summary>
    public int RowsCount { get; set; }

    public int Page { get; set; }

    /// <summary>
    /// 20 until it is set, as DefaultValue tells.
    /// </summary>
    [System.ComponentModel.DefaultValue(20)]
    public int PageSize
    {
        get { return pageSize; }
        set
        {
            // Rejecting zero and below also keeps the divisions in ToString from dividing by zero.
            if (value <= 0)
                throw (new IndexOutOfRangeException("页码不能小于0"));
            pageSize = value;
        }
    }

    public DataTable ResultDataTable { get; set; }

    public static string GetErrorResult(string message)
    {
        // The message is written as a JSON string, so a quote or backslash in it is escaped.
        return "{\"msg\":" + Json.Obj2JSON(message) + ",\"page\":0,\"records\":0,\"total\":0,\"rows\":[]}";
    }

    public override string ToString()
    {
        int pageCount = 0;
        // Rounds up: 45 records at 20 per page gives 45/20 = 2 with remainder 5, so 3 pages; 40
        // records gives exactly 2.
        if (RowsCount%PageSize == 0)
        {
            pageCount = RowsCount/PageSize;
        }
        else
        {
            pageCount = RowsCount/PageSize + 1;
        }
        StringBuilder gridString = new StringBuilder();

        gridString.Append("{");
        gridString.Append("\"page\":" + Page + ",\"records\":" + RowsCount + ",\"total\":" + pageCount + ",\"rows\":");
        gridString.Append("[");
        if (ResultDataTable != null)
        {
            for (int i = 0; i < ResultDataTable.Rows.Count; i++)
            {
                gridString.Append("{\"id\":" + i + ",\"cell\":[");
                for (int j = 0; j < ResultDataTable.Columns.Count; j++)
                {
                    object value = ResultDataTable.Rows[i][j];
                    // Text matching a slash-separated date followed by a time is rewritten with
                    // hyphens; any other value is written unchanged.
                    Regex regex = new Regex(@"^\d{4}/\d{1,2}/\d{1,2}\s{1}\d{1,2}:\d{2}:\d{2}$");
                    if (regex.IsMatch(value.ToString()))
                    {
                        value = value.ToString().Replace('/', '-');
                    }

                    gridString.Append(Json.Obj2JSON(value) + ",");
                }
                // Drops the comma after the last cell; with no columns the last character is "["
                // and nothing is removed.
                gridString.Replace(",", "", gridString.Length - 1, 1);
                gridString.Append("]},");
            }
        }
        // Drops the comma after the last row; with no rows or no table the text ends in "[" and
        // stays as is, giving an empty array.
        gridString.Replace(",", "", gridString.Length - 1, 1);
        gridString.Append("]}");

        return gridString.ToString();
    }
}
