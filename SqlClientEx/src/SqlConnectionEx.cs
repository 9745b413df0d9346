/*
 * Holds a database type code and a connection string, and opens and closes one connection for
 * either SQL Server or SQLite. Open must run before any SqlCommandEx is built on it, because
 * commands take the connection object that Open creates. Transactions are sent as plain SQL text
 * through SqlCommandEx on this same connection. Errors go to the trace log, and Open and Close
 * report failure only through that log and Open's return value.
 */
using System;
using System.Data.SqlClient;
using System.Data.SQLite;

namespace SqlClientEx
{
    /// <summary>
    /// 结构：数据库连接
    /// </summary>
    public class SqlConnectionEx
    {
        /// <summary>
        /// 数据库类型：MSSQL2005、MSSQL2008、SQLite
        /// </summary>
        public SQLTYPE _SQLTYPE;
        /// <summary>
        /// 连接字符串
        /// </summary>
        private string _ConnectionString;
        /// <summary>
        /// MSSQLSERVER连接
        /// </summary>
        private SqlConnection _SqlConnection;
        /// <summary>
        /// SQLite连接
        /// </summary>
        private SQLiteConnection _SQLiteConnection;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="sqlConnect"></param>
        public SqlConnectionEx(string[] sqlConnect)
        {
            // Element 0 is the numeric type code matching SQLTYPE (0, 1 or 2) and element 1 is the
            // connection string. Non-numeric text throws, while a number such as 5 casts without
            // error; Open then opens nothing and still returns true.
            _SQLTYPE = (SQLTYPE)int.Parse(sqlConnect[0]);
            _ConnectionString = sqlConnect[1];
        }

        /// <summary>
        /// 获取MSSQLSERVER连接
        /// </summary>
        /// <returns></returns>
        public SqlConnection GetSqlConnection()
        {
            return _SqlConnection;
        }

        /// <summary>
        /// 获取SQLite连接
        /// </summary>
        /// <returns></returns>
        public SQLiteConnection GetSQLiteConnection()
        {
            return _SQLiteConnection;
        }

        /// <summary>
        /// 开启连接
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            try
            {
                if (_SQLTYPE == SQLTYPE.MSSQL2005 || _SQLTYPE == SQLTYPE.MSSQL2008)
                {
                    // A new connection object is created on every call and replaces any earlier
                    // one held in the field.
                    _SqlConnection = new SqlConnection();
                    _SqlConnection.ConnectionString = _ConnectionString;
                    _SqlConnection.Open();
                }
                else if (_SQLTYPE == SQLTYPE.SQLite)
                {
                    _SQLiteConnection = new SQLiteConnection();
                    _SQLiteConnection.ConnectionString = _ConnectionString;
                    _SQLiteConnection.Open();
                }
            }
            catch (Exception ex)
            {
                Mivotix.Trace.MivotixTrace.LogError("DATABASE OPEN ERROR",ex.ToString());
                // Exceptions from opening are logged and turned into false, so callers must check
                // the result.
                return false;
            }
            return true;
        }

        /// <summary>
        /// 关闭连接并释放
        /// </summary>
        public void Close()
        {
            try
            {
                if (_SQLTYPE == SQLTYPE.MSSQL2005 || _SQLTYPE == SQLTYPE.MSSQL2008)
                {
                    if (_SqlConnection != null)
                    {
                        _SqlConnection.Close();
                        _SqlConnection.Dispose();
                        // Clearing the field means a second Close finds null and does nothing.
                        _SqlConnection = null;
                    }
                }
                else if (_SQLTYPE == SQLTYPE.SQLite)
                {
                    if (_SQLiteConnection != null)
                    {
                        _SQLiteConnection.Close();
                        _SQLiteConnection.Dispose();
                        _SQLiteConnection = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Mivotix.Trace.MivotixTrace.LogError("DATABASE CLOSE ERROR", ex.ToString());
            }
        }

        /// <summary>
        /// 开启事务
        /// </summary>
        public void BeginTransaction()
        {
            try
            {
                // Sent as ordinary SQL rather than through the provider's transaction API, so
                // later commands run inside the transaction just by using the same open
                // connection.
                string sql = "begin transaction";
                SqlCommandEx cmd = new SqlCommandEx(sql, this);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Mivotix.Trace.MivotixTrace.LogError("DATABASE BeginTransaction ERROR", ex.ToString());
                // Rethrown so the caller does not go on as if a transaction had begun.
                throw;
            }
        }
        /// <summary>
        /// 事务回滚
        /// </summary>
        public void Rollback()
        {
            try
            {
                string sql = "rollback transaction";
                SqlCommandEx cmd = new SqlCommandEx(sql, this);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Rollback failures are only logged, so Rollback can be called from an error path
                // without raising a second exception.
                Mivotix.Trace.MivotixTrace.LogError("DATABASE Rollback ERROR", ex.ToString());
            }
        }

        /// <summary>
        /// 提交事务
        /// </summary>
        public void Commit()
        {
            try
            {
                string sql = "commit transaction";
                SqlCommandEx cmd = new SqlCommandEx(sql, this);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Mivotix.Trace.MivotixTrace.LogError("DATABASE commit ERROR", ex.ToString());
                // Unlike Rollback, a failed commit is rethrown so the caller can react, for
                // example by rolling back.
                throw;
            }
        }

        /// <summary>
        /// 枚举 数据库类型
        /// </summary>
        public enum SQLTYPE
        {
            /// <summary>
            /// These numbers are the codes read from the first constructor argument.
            /// </summary>
            MSSQL2005 = 0,
            MSSQL2008 = 1,
            SQLite = 2
        }

    }

}
