/*
 * Runs SQL Server commands through ADO.NET, either on a new connection made from a connection
 * string or on the connection of an existing transaction. It also builds simple INSERT, UPDATE and
 * existence-check statements from parameter lists. Every command is built by CreateCommand, which
 * turns null parameter values into DBNull. After each successful execution the command's
 * parameters are cleared, so the same SqlParameter objects can be attached to a later command. The
 * table helpers always use SHOP_CONN_STR, and the column names come from the parameter names with
 * the leading @ removed.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace RALDATIA.Common
{
    /// <summary>
    /// 数据库访问类：所有 SQL 都在商城库(SHOP_CONN_STR)上执行。
    /// 表操作方法的参数名不带 @，即列名；null 值按 DBNull 传送；每条命令执行后参数都会被释放，
    /// 所以同一组 SqlParameter 可以再交给下一条命令。
    /// </summary>
    public class SqlHelper
    {
        /// <summary>
        /// 商城库连接字符串(配置文件 connectionStrings 中的 SHOP_CONN_STR)
        /// </summary>
        public static readonly string SHOP_CONN_STR = ConfigurationManager.ConnectionStrings["SHOP_CONN_STR"].ConnectionString;

        /// <summary>
        /// A parameter whose Value is null is changed in place to DBNull.Value, so the caller's
        /// SqlParameter object is modified.
        /// </summary>
        private static SqlCommand CreateCommand(SqlConnection conn, SqlTransaction trans, CommandType cmdType, string cmdText, SqlParameter[] parms)
        {
            SqlCommand cmd = new SqlCommand(cmdText, conn, trans);
            cmd.CommandType = cmdType;
            if (parms != null)
            {
                foreach (SqlParameter p in parms)
                {
                    if (p.Value == null) p.Value = DBNull.Value;
                    cmd.Parameters.Add(p);
                }
            }
            return cmd;
        }

        public static int ExecuteNonQuery(string connString, CommandType cmdType, string cmdText, params SqlParameter[] parms)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                // The connection is opened here and closed when the using block ends, even if the
                // command throws.
                return ExecuteNonQuery(conn, null, cmdType, cmdText, parms);
            }
        }

        public static int ExecuteNonQuery(SqlTransaction trans, CommandType cmdType, string cmdText, params SqlParameter[] parms)
        {
            // Runs on the transaction's own connection. The caller owns that connection and must
            // commit or roll back; nothing is closed here.
            return ExecuteNonQuery(trans.Connection, trans, cmdType, cmdText, parms);
        }

        private static int ExecuteNonQuery(SqlConnection conn, SqlTransaction trans, CommandType cmdType, string cmdText, SqlParameter[] parms)
        {
            using (SqlCommand cmd = CreateCommand(conn, trans, cmdType, cmdText, parms))
            {
                int rows = cmd.ExecuteNonQuery();
                // Clearing detaches the parameters. A SqlParameter that is still in one command's
                // collection cannot be added to another.
                cmd.Parameters.Clear();
                return rows;
            }
        }

        /// <summary>
        /// 返回第一行第一列：没有行时为 null，值为 NULL 时为 DBNull
        /// </summary>
        public static object ExecuteScalar(string connString, CommandType cmdType, string cmdText, params SqlParameter[] parms)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                using (SqlCommand cmd = CreateCommand(conn, null, cmdType, cmdText, parms))
                {
                    object val = cmd.ExecuteScalar();
                    cmd.Parameters.Clear();
                    return val;
                }
            }
        }

        /// <summary>
        /// 返回的 DataReader 关闭时一并关闭连接
        /// </summary>
        public static SqlDataReader ExecuteReader(string connString, CommandType cmdType, string cmdText, params SqlParameter[] parms)
        {
            SqlConnection conn = new SqlConnection(connString);
            try
            {
                conn.Open();
                using (SqlCommand cmd = CreateCommand(conn, null, cmdType, cmdText, parms))
                {
                    // CloseConnection ties the connection to the reader, so the caller must
                    // dispose the reader to release the connection.
                    SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    cmd.Parameters.Clear();
                    return reader;
                }
            }
            catch
            {
                // The connection is closed here only when something fails. On success, the reader
                // owns it.
                conn.Close();
                throw;
            }
        }

        public static DataSet ExecuteDataset(string connString, CommandType cmdType, string cmdText, params SqlParameter[] parms)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            using (SqlCommand cmd = CreateCommand(conn, null, cmdType, cmdText, parms))
            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
            {
                DataSet ds = new DataSet();
                // Fill opens and closes the connection itself. Each result set becomes one table.
                da.Fill(ds);
                cmd.Parameters.Clear();
                return ds;
            }
        }

        public static DataTable ExecuteDataTable(string connString, CommandType cmdType, string cmdText, params SqlParameter[] parms)
        {
            // If the command returns no result set, as a bare UPDATE does, Tables[0] throws.
            return ExecuteDataset(connString, cmdType, cmdText, parms).Tables[0];
        }

        /// <summary>
        /// INSERT INTO table(列...) VALUES(@列...)，返回新行的自增 ID
        /// </summary>
        public static int ExecuteInsert(string table, SqlParameter[] parms)
        {
            // The INSERT and SELECT SCOPE_IDENTITY() run as one batch on one connection, so the ID
            // is the one this insert created. Without an identity column, the result is DBNull and
            // Convert.ToInt32 throws InvalidCastException.
            return Convert.ToInt32(ExecuteScalar(SHOP_CONN_STR, CommandType.Text, InsertSql(table, parms) + ";SELECT SCOPE_IDENTITY()", parms));
        }

        /// <summary>
        /// INSERT INTO table(列...) VALUES(@列...)，返回影响的行数(主键由调用方给出)
        /// </summary>
        public static int ExecuteInsertNoIdentity(string table, SqlParameter[] parms)
        {
            return ExecuteNonQuery(SHOP_CONN_STR, CommandType.Text, InsertSql(table, parms), parms);
        }

        /// <summary>
        /// UPDATE table SET 列=@列,... WHERE where，返回影响的行数
        /// </summary>
        public static int ExecuteUpdate(string table, SqlParameter[] parms, string where)
        {
            // Example: @NAME and PRICE give SET NAME=@NAME,PRICE=@PRICE. The where text is
            // appended as given. Every parameter becomes a SET column, so any parameter that the
            // where text uses is also assigned.
            string set = string.Join(",", parms.Select(p => Name(p) + "=@" + Name(p)));
            return ExecuteNonQuery(SHOP_CONN_STR, CommandType.Text, "UPDATE " + table + " SET " + set + " WHERE " + where, parms);
        }

        /// <summary>
        /// 是否存在各列都等于参数值的行
        /// </summary>
        public static bool CheckExist(string table, SqlParameter[] parms)
        {
            // Each parameter adds one equality test, joined with AND. A null value is sent as
            // DBNull, and under standard NULL comparison col=NULL is not true for any row.
            string where = string.Join(" AND ", parms.Select(p => Name(p) + "=@" + Name(p)));
            return Convert.ToInt32(ExecuteScalar(SHOP_CONN_STR, CommandType.Text, "SELECT COUNT(*) FROM " + table + " WHERE " + where, parms)) > 0;
        }

        private static string InsertSql(string table, SqlParameter[] parms)
        {
            // Example: table ORDERS with @ID and NAME gives INSERT INTO ORDERS(ID,NAME)
            // VALUES(@ID,@NAME).
            return "INSERT INTO " + table + "(" + string.Join(",", parms.Select(Name)) + ") VALUES("
                + string.Join(",", parms.Select(p => "@" + Name(p))) + ")";
        }

        private static string Name(SqlParameter p)
        {
            // Both "@NAME" and "NAME" give NAME, so the SQL text always refers to @NAME whichever
            // form the caller used.
            return p.ParameterName.TrimStart('@');
        }
    }
}
