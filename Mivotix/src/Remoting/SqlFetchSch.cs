using System;
using System.Text;
using Mivotix.Data.Table;
using SqlClientEx;

namespace Mivotix.Remoting
{
    /// <summary>
    /// SQL FetchSch Class
    /// </summary>
    /// <remarks>
    /// Contains queries on the FetchSch table.
    /// </remarks>
    public class SqlFetchSch
    {
        /// <summary>
        /// A remote client to connect with the server
        /// </summary>
        RemoteClient client;

        /// <summary>
        /// The connection to the SQL database
        /// </summary>
        SqlConnectionEx conn;
        /// <summary>
        /// Constructor for the SqlFetchSch class that takes in a RemoteClient as the parameter
        /// </summary>
        /// <param name="client">Remote client used to intialize the client field</param>
        public SqlFetchSch(RemoteClient client)
        {
            // Only the remote path is used, because conn stays null and every query checks client
            // first.
            this.client = client;
            this.conn = null;
        }

        /// <summary>
        /// Constructor for the SqlFetchSch class that takes in SqlConnectionEx object as the parameter
        /// </summary>
        /// <param name="conn">Connection to the SQL database to initialize the conn field</param>
        public SqlFetchSch(SqlConnectionEx conn)
        {
            // With client null, every query runs directly on this connection; a null conn here
            // leads to a null reference on the remote branch instead.
            this.client = null;
            this.conn = conn;
        }

        // UPDATE
        //
        // Return --
        //   >0: Count updated
        //
        /// <summary>
        /// Updates the row in the table identified by the FetchSchRowId of the FetchSchData object.
        /// </summary>
        /// <param name="data">The FetchSchData object with the strings.</param>
        /// <returns>The number of rows updated.</returns>
        public int Update(FetchSchData data)
        {
            // Kept outside the try so the catch can put the SQL text in front of the error.
            String sqlstr = "";

            try
            {
                SqlBuilder sb = new SqlBuilder(FetchSch.TableName);
                // Fields left null, and a sw of -1, are skipped.
                sb.AddWhere("AND", FetchSch.FetchSchRowId, data.FetchSchRowId);
                if (data.sw != -1) sb.AddValues(FetchSch.sw, data.sw);
                if (data.ScheduleFm != null) sb.AddValues(FetchSch.ScheduleFm, data.ScheduleFm);
                if (data.ScheduleTo != null) sb.AddValues(FetchSch.ScheduleTo, data.ScheduleTo);
                if (data.FetchFm != null) sb.AddValues(FetchSch.FetchFm, data.FetchFm);
                if (data.FetchTo != null) sb.AddValues(FetchSch.FetchTo, data.FetchTo);
                sqlstr = sb.GetUpdateSQL();
                int count = 0;
                // The direct connection is used only when no client is set; otherwise the client
                // must be non-null.
                if (client == null && conn != null)
                {
                    SqlCommandEx cmd = new SqlCommandEx(sqlstr, conn);
                    count = cmd.ExecuteNonQuery();
                }
                else
                    count = client.ExecuteNonQuery(sqlstr);
                return count;
            }
            catch (Exception ex)
            {
                // The original exception is not kept as the inner exception; only its text
                // survives after the SQL.
                throw new Exception(sqlstr + ex.ToString());
            }
        }

        // INSERT
        //
        // Return --
        //   FetchSchRowId of the inserted row
        //
        /// <summary>
        /// Inserts a row in the table and returns the FetchSchRowId of the row.
        /// </summary>
        /// <param name="data">The FetchSchData object with the strings.</param>
        /// <returns>The FetchSchRowId of the inserted row.</returns>
        public long Insert(FetchSchData data)
        {
            String sqlstr = "";

            try
            {
                SqlBuilder sb = new SqlBuilder(FetchSch.TableName);
                // The row id is passed as a where clause even for an insert; the id written back
                // below is the one the query returns.
                sb.AddWhere("AND", FetchSch.FetchSchRowId, data.FetchSchRowId);
                if (data.sw != -1) sb.AddValues(FetchSch.sw, data.sw);
                if (data.ScheduleFm != null) sb.AddValues(FetchSch.ScheduleFm, data.ScheduleFm);
                if (data.ScheduleTo != null) sb.AddValues(FetchSch.ScheduleTo, data.ScheduleTo);
                if (data.FetchFm != null) sb.AddValues(FetchSch.FetchFm, data.FetchFm);
                if (data.FetchTo != null) sb.AddValues(FetchSch.FetchTo, data.FetchTo);
                sqlstr = sb.GetInsertSQL();
                if (client == null && conn != null)
                {
                    SqlCommandEx cmd = new SqlCommandEx(sqlstr, conn);
                    // Overwrites the caller's FetchSchRowId with the scalar the insert returns, so
                    // the same object holds the new id afterwards.
                    data.FetchSchRowId = cmd.ExecuteScalarEx();
                }
                else
                    data.FetchSchRowId = client.ExecuteScalarEx(sqlstr);
                return data.FetchSchRowId;
            }
            catch (Exception ex)
            {
                throw new Exception(sqlstr + ex.ToString());
            }
        }

        // SELECT
        //
        // Return --
        //   null: Nothing selected
        //
        /// <summary>
        /// Selects the rows in the table matching the non default values of the FetchSchData object passed as a parameter,
        /// with a limit to restrict the total rows returned.
        /// </summary>
        /// <param name="query">FetchSchData object with the query information: to use only non default values.</param>
        /// <param name="limit">The number of rows that can be returned.</param>
        /// <returns>Array of FetchSchData objects that hold the information of the rows or null of none found.</returns>
        public FetchSchData[] Select(FetchSchData query, int limit)
        {
            String sqlstr = "";

            SqlBuilder sb = new SqlBuilder(FetchSch.TableName);
            sb.AddSelectAll();
            // -1 in FetchSchRowId or sw means "any value"; both -1 builds a select with no filter.
            if (query.FetchSchRowId != -1)
                sb.AddWhere("AND", FetchSch.FetchSchRowId, query.FetchSchRowId);
            if (query.sw != -1)
                sb.AddWhere("AND", FetchSch.sw, query.sw);
            sqlstr = sb.GetSelectSQL();

            // Exceptions raised above, while building the SQL, are not wrapped with the SQL text;
            // only the overload below wraps them.
            return Select(sqlstr, limit);
        }

        // SELECT
        //
        // Return --
        //   null: Nothing selected
        //
        /// <summary>
        /// Selects the rows in the table using a SQL query string.
        /// </summary>
        /// <param name="sqlstr">SQL query string used to select the rows.</param>
        /// <param name="limit">The number of rows that can be returned.</param>
        /// <returns>Array of FetchSchData objects that hold the information of the rows or null of none found.</returns>
        public FetchSchData[] Select(string sqlstr, int limit)
        {
            try
            {
                SqlDataset ds = null;
                if (client == null && conn != null)
                {
                    SqlCommandEx cmd = new SqlCommandEx(sqlstr, conn);
                    // limit is handed to the reader as is; what 0 or a negative value means is up
                    // to ExecuteReaderEx.
                    ds = cmd.ExecuteReaderEx(limit);
                }
                else
                    ds = client.ExecuteReaderEx(sqlstr, limit);
                // Returns null rather than an empty array, so callers must check for null before
                // using Length.
                if (ds.Count == 0)
                    return null;

                FetchSchData[] datas = new FetchSchData[ds.Count];

                for (int i = 0; i < ds.Count; i++)
                {
                    datas[i] = new FetchSchData();
                    // Reads every FetchSch column by name; a column missing from a custom sqlstr
                    // will fail here and be wrapped with that SQL.
                    datas[i].FetchSchRowId = ds.GetLong(FetchSch.FetchSchRowId, i);
                    datas[i].sw = ds.GetInt(FetchSch.sw, i);
                    datas[i].ScheduleFm = ds.GetString(FetchSch.ScheduleFm, i);
                    datas[i].ScheduleTo = ds.GetString(FetchSch.ScheduleTo, i);
                    datas[i].FetchFm = ds.GetString(FetchSch.FetchFm, i);
                    datas[i].FetchTo = ds.GetString(FetchSch.FetchTo, i);
                    datas[i].AccessDate = ds.GetString(FetchSch.AccessDate, i);
                    datas[i].InsertDate = ds.GetString(FetchSch.InsertDate, i);
                    datas[i].UpdateDate = ds.GetString(FetchSch.UpdateDate, i);
                }
                return datas;
            }
            catch (Exception ex)
            {
                throw new Exception(sqlstr + ex.ToString());
            }
        }

        // DELETE
        //
        // Return --
        //   >0: Count delete
        //
        /// <summary>
        /// Deletes the row in the table based on the FetchSchRowId.
        /// </summary>
        /// <param name="FetchSchRowId">The FetchSchRowId of rows to be deleted.</param>
        /// <returns>0 if no rows affected by the query, else the number of rows affected.</returns>
        public int Delete(long FetchSchRowId)
        {
            String sqlstr = "";

            try
            {
                SqlBuilder sb = new SqlBuilder(FetchSch.TableName);
                // Only one id per call; a result of 0 means no row had that id.
                sb.AddWhere("AND", FetchSch.FetchSchRowId, FetchSchRowId);
                sqlstr = sb.GetDeleteSQL();

                int count = 0;
                if (client == null && conn != null)
                {
                    SqlCommandEx cmd = new SqlCommandEx(sqlstr, conn);
                    count = cmd.ExecuteNonQuery();
                }
                else
                    count = client.ExecuteNonQuery(sqlstr);
                return count;
            }
            catch (Exception ex)
            {
                throw new Exception(sqlstr + ex.ToString());
            }
        }

    } // class SqlFetchSch

} // namespace Mivotix.Remoting
