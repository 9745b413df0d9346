/*
 * Runs one SQL statement against either SQL Server or SQLite, choosing the provider command from
 * the connection's type. The constructor takes the provider connection object from
 * SqlConnectionEx, which exists only after Open, and every execute method branches on that same
 * type. Reads are copied into a SqlDataset whose cells are all strings. ExecuteScalarEx appends an
 * identity query so that one round trip both runs the statement and returns the new row id.
 */
using System;
using System.Data;
using System.Collections;
using System.Data.SqlClient;
using System.Data.SQLite;

namespace SqlClientEx
{

    /// <summary>
    /// 结构：数据库执行
    /// </summary>
    public class SqlCommandEx
    {
        /// <summary>
        /// MSSQLSERVER命令
        /// </summary>
        private SqlCommand _cmdSql;
        /// <summary>
        /// SQLite命令
        /// </summary>
        private SQLiteCommand _cmdSQLite;
        /// <summary>
        /// 数据库连接
        /// </summary>
        private SqlConnectionEx _conn;
        /// <summary>
        /// 执行表达式
        /// </summary>
        private string _sql;

		/// <summary>
		/// Sets nothing; every execute method reads _conn and a command field, which only the
		/// two-argument constructor assigns.
		/// </summary>
		public SqlCommandEx()
		{
		}

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="conn"></param>
        public SqlCommandEx(string sql, SqlConnectionEx conn)
        {
            _conn = conn;
            _sql = sql;
            // Only the command for the connection's type is created; a type code outside the three
            // enum values leaves both command fields null.
            if (_conn._SQLTYPE == SqlConnectionEx.SQLTYPE.MSSQL2005
                || _conn._SQLTYPE == SqlConnectionEx.SQLTYPE.MSSQL2008)
            {
                _cmdSql = new SqlCommand(_sql, _conn.GetSqlConnection());
            }
            else if (_conn._SQLTYPE == SqlConnectionEx.SQLTYPE.SQLite)
            {
                _cmdSQLite = new SQLiteCommand(_sql, _conn.GetSQLiteConnection());
            }
        }

        /// <summary>
        /// 执行数据库读取操作
        /// </summary>
        /// <param name="limit"></param>
        /// <returns></returns>
        public SqlDataset ExecuteReaderEx(int limit)
        {
            if (_conn._SQLTYPE == SqlConnectionEx.SQLTYPE.MSSQL2005
                || _conn._SQLTYPE == SqlConnectionEx.SQLTYPE.MSSQL2008)
            {
                return ExecuteReaderExMSSQL(limit);
            }
            else if (_conn._SQLTYPE == SqlConnectionEx.SQLTYPE.SQLite)
            {
                return ExecuteReaderExSQLite(limit);
            }
            else { 
                // Reached only for a type code outside the enum.
                return null; 
            }
        }

        /// <summary>
        /// 执行MSSQLSERVER读取操作
        /// </summary>
        /// <param name="limit"></param>
        /// <returns></returns>
        public SqlDataset ExecuteReaderExMSSQL(int limit) { 
            SqlDataset result = new SqlDataset();
            result.Count = 0;
            result.Colmuns = null;
            result.Values=null;
            ArrayList lv = new ArrayList();
            if(limit>0){
                // string.Replace is case-sensitive and replaces every occurrence, so select * FROM
                // T with limit 10 becomes select top 10 * FROM T; the rewritten text stays in
                // CommandText.
                _cmdSql.CommandText = _cmdSql.CommandText.Replace("select", "select top "+limit.ToString());
            }

            SqlDataReader dr =   _cmdSql.ExecuteReader();
            Type dt;
            int count;
            while (dr.Read())
            {
                count = dr.FieldCount;
                // Column names are taken from the first row, so an empty result leaves Colmuns and
                // Values null with Count 0.
                if (result.Colmuns == null)
                {
                    result.Colmuns = new string[count];
                    for (int i = 0; i < count; i++)
                    {
                        result.Colmuns[i] = dr.GetName(i);
                    }
                }
                string[] row = new string[count];
                for (int i = 0; i < count; i++)
                {
                    dt = dr.GetFieldType(i);
                    // SQL NULL becomes a null string; every other value is turned into text with
                    // ToString, so dates follow the current culture's format.
                    if (dr.IsDBNull(i))
                    {
                        row[i] = null;
                    }
                    else if (dt == typeof(Int16))
                    {
                        row[i] = dr.GetInt16(i).ToString();
                    }
                    else if (dt == typeof(Int32))
                    {
                        row[i] = dr.GetInt32(i).ToString();
                    }
                    else if (dt == typeof(Int64))
                    {
                        row[i] = dr.GetInt64(i).ToString();
                    }
                    else if (dt == typeof(DateTime))
                    {
                        row[i] = dr.GetDateTime(i).ToString();
                    }
                    else
                    {
                        row[i] = dr.GetValue(i).ToString();
                    }
                }
                
                result.Count++;
                lv.Add(row);
            }

            // Rows are gathered in an ArrayList because their number is known only when the reader
            // ends; they are then copied into a jagged array of exact size.
            if (result.Count > 0)
            {
                result.Values = new string[result.Count][];
                for (int i = 0; i < result.Count; i++)
                {
                    result.Values[i] = (string[])lv[i];
                }
            }
            // Closing the reader frees the connection for the next command.
            dr.Close();
            dr = null;
            return result;
        }

        /// <summary>
        /// 执行SQlite读取操作
        /// </summary>
        /// <param name="limit"></param>
        /// <returns></returns>
        public SqlDataset ExecuteReaderExSQLite(int limit)
        {
            SqlDataset result = new SqlDataset();
            result.Count = 0;
            result.Colmuns = null;
            result.Values = null;
            ArrayList lv = new ArrayList();
            if (limit > 0)
            {
                // The limit is appended at the end of the text, after any ORDER BY: select * FROM
                // T ORDER BY Name becomes select * FROM T ORDER BY Name limit 10. This change also
                // stays in CommandText.
                _cmdSQLite.CommandText = _cmdSQLite.CommandText + " limit " + limit.ToString();
            }

            SQLiteDataReader dr = _cmdSQLite.ExecuteReader();
            Type dt;
            int count;
            // Conversion works as in the SQL Server reader above: columns come from the first row,
            // NULL becomes null, and everything else becomes ToString text.
            while (dr.Read())
            {
                count = dr.FieldCount;
                if (result.Colmuns == null)
                {
                    result.Colmuns = new string[count];
                    for (int i = 0; i < count; i++)
                    {
                        result.Colmuns[i] = dr.GetName(i);
                    }
                }
                string[] row = new string[count];
                for (int i = 0; i < count; i++)
                {
                    dt = dr.GetFieldType(i);
                    if (dr.IsDBNull(i))
                    {
                        row[i] = null;
                    }
                    else if (dt == typeof(Int16))
                    {
                        row[i] = dr.GetInt16(i).ToString();
                    }
                    else if (dt == typeof(Int32))
                    {
                        row[i] = dr.GetInt32(i).ToString();
                    }
                    else if (dt == typeof(Int64))
                    {
                        row[i] = dr.GetInt64(i).ToString();
                    }
                    else if (dt == typeof(DateTime))
                    {
                        row[i] = dr.GetDateTime(i).ToString();
                    }
                    else
                    {
                        row[i] = dr.GetValue(i).ToString();
                    }
                }

                result.Count++;
                lv.Add(row);
            }

            if (result.Count > 0)
            {
                result.Values = new string[result.Count][];
                for (int i = 0; i < result.Count; i++)
                {
                    result.Values[i] = (string[])lv[i];
                }
            }
            dr.Close();
            dr = null;
            return result;
        }


        /// <summary>
        /// 执行数据库非读取操作
        /// </summary>
        /// <returns></returns>
        public int ExecuteNonQuery()
        {
            int result = 0;
            if (_conn._SQLTYPE == SqlConnectionEx.SQLTYPE.MSSQL2005
                || _conn._SQLTYPE == SqlConnectionEx.SQLTYPE.MSSQL2008)
            {
                // Returns the provider's affected-row count; the transaction statements sent by
                // SqlConnectionEx ignore it.
                result = _cmdSql.ExecuteNonQuery();
            }
            else if (_conn._SQLTYPE == SqlConnectionEx.SQLTYPE.SQLite)
            {
                result = _cmdSQLite.ExecuteNonQuery();
            }
            
            // Stays 0 when the type matches neither provider.
            return result;
        }

        /// <summary>
        /// 执行数据库非读取操作
        /// 并且获取最后自动增长ID
        /// </summary>
        /// <returns></returns>
        public long ExecuteScalarEx()
        {
            object strobj=null;
            if (_conn._SQLTYPE == SqlConnectionEx.SQLTYPE.MSSQL2005
                || _conn._SQLTYPE == SqlConnectionEx.SQLTYPE.MSSQL2008)
            {
                // The appended @@IDENTITY runs in the same batch as the statement. SQL Server
                // returns it as numeric, so it is unboxed to Decimal before being converted to
                // long. If no identity value was produced, the result is DBNull and the cast
                // throws.
                _cmdSql.CommandText += ";SELECT @@IDENTITY";
                strobj = _cmdSql.ExecuteScalar();
                return Decimal.ToInt64((Decimal)strobj);
            }
            else if (_conn._SQLTYPE == SqlConnectionEx.SQLTYPE.SQLite)
            {
                // last_insert_rowid returns a 64-bit integer, so the result unboxes straight to
                // Int64.
                _cmdSQLite.CommandText += ";SELECT last_insert_rowid()";
                strobj = _cmdSQLite.ExecuteScalar();
                return (Int64)strobj;
            }
            // Returned only when the type matches neither provider.
            return 0;
        }

    }
}
