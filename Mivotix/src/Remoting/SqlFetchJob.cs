/*
 * Reads and writes rows of the FetchJob table by building SQL text with SqlBuilder and running it
 * either directly on an SqlConnectionEx or through a RemoteClient. The constructor decides the
 * route: each method uses the direct connection only when client is null and conn is set, and
 * calls client otherwise. A FetchJobData field holding -1 or null counts as unset and is left out
 * of the generated statement. Failures while running a statement are rethrown as a new Exception
 * whose message is the SQL text followed by the original exception text.
 */
using System;
using System.Runtime.Remoting;
using SqlClientEx;
using Mivotix.Data.Table;

namespace Mivotix.Remoting
{
	public class SqlFetchJob
	{
		/// <summary>
		/// Each constructor sets one route and nulls the other. If the route it was given is itself
		/// null, every method ends up calling client and fails there.
		/// </summary>
		private RemoteClient client;
		private SqlConnectionEx conn;
		public SqlFetchJob(RemoteClient client)
		{
			this.client = client;
			conn = null;
		}
		public SqlFetchJob(SqlConnectionEx conn)
		{
			client = null;
			this.conn = conn;
		}

		/// <summary>
		/// Builds an UPDATE that writes only the fields carrying a value and matches the row by
		/// FetchJobRowId. For example, data with Status 2 and every other field -1 or null changes
		/// just the Status column of that one row. Returns the count reported by ExecuteNonQuery on
		/// the chosen route.
		/// </summary>
		public int Update(Mivotix.Data.Table.FetchJobData data)
		{
			string sql = "";
			try
			{
				SqlBuilder sql_bld = new SqlBuilder(Mivotix.Data.Table.FetchJob.TableName);
				sql_bld.AddWhere("AND", Mivotix.Data.Table.FetchJob.FetchJobRowId ,data.FetchJobRowId);
				// -1 marks an unset integer field, so the column is skipped and keeps its stored
				// value.
				if(data.Command != -1)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob.Command, data.Command);
				}
				// null marks an unset text field. Such a field is left out of the SET list rather
				// than written as NULL.
				if(data.QueryLevel != null)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob.QueryLevel, data.QueryLevel);
				}
				if(data.Status != -1)
				{
					// Status and the counters below reach the builder as text, while Command above
					// is passed as an int.
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob.Status, data.Status.ToString());
				}
				if(data.Priority != -1)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob.Priority, data.Priority.ToString());
				}
				if(data.RetrieveImages != -1)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob.RetrieveImages, data.RetrieveImages.ToString());
				}
				if(data.ReceivedImages != -1)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob.ReceivedImages , data.ReceivedImages.ToString());
				}
				if(data.ErrorRetry != -1)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob.ErrorRetry, data.ErrorRetry.ToString());
				}
				if(data._00080060 != null)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob._00080060, data._00080060);
				}
				if(data._0020000D != null)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob._0020000D, data._0020000D);
				}
				if(data._0020000E != null)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob._0020000E, data._0020000E);
				}
				if(data._00080018 != null)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob._00080018, data._00080018);
				}
				if(data._00080020 != null)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob._00080020, data._00080020);
				}
				if(data._00080030 != null)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob._00080030, data._00080030);
				}
				if(data._00080050 != null)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob._00080050, data._00080050);
				}
				if(data._00100010 != null)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob._00100010, data._00100010);
				}
				if(data._00100020 != null)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob._00100020, data._00100020);
				}
				sql = sql_bld.GetUpdateSQL();
				int result = 0;
				// The direct connection is used only when no client was given. Every other case,
				// including both being null, goes to client.
				if(client == null && conn != null)
				{
					SqlCommandEx cmd = new SqlCommandEx(sql, conn);
                    result = cmd.ExecuteNonQuery();
				}
				else
				{
					result = client.ExecuteNonQuery(sql);
				}
				return result;
			}
			catch(Exception ex)
			{
				// The SQL is put in front of the message so the failing statement can be seen.
				// Only the original exception's text is kept, not its type.
				throw new Exception(sql + ex.ToString());
			}
		}

		/// <summary>
		/// Builds an INSERT from the same set fields as Update, then stores the value returned by
		/// ExecuteScalarEx into data.FetchJobRowId. The caller's object is therefore changed as
		/// well as the value returned.
		/// </summary>
		public long Insert(Mivotix.Data.Table.FetchJobData data)
		{
			string sql = "";
			try
			{
				SqlBuilder sql_bld = new SqlBuilder(Mivotix.Data.Table.FetchJob.TableName);
				sql_bld.AddWhere("AND", Mivotix.Data.Table.FetchJob.FetchJobRowId ,data.FetchJobRowId);
				if(data.Command != -1)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob.Command, data.Command);
				}
				if(data.QueryLevel != null)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob.QueryLevel, data.QueryLevel);
				}
				if(data.Status != -1)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob.Status, data.Status.ToString());
				}
				if(data.Priority != -1)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob.Priority, data.Priority.ToString());
				}
				if(data.RetrieveImages != -1)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob.RetrieveImages, data.RetrieveImages.ToString());
				}
				if(data.ReceivedImages != -1)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob.ReceivedImages , data.ReceivedImages.ToString());
				}
				if(data.ErrorRetry != -1)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob.ErrorRetry, data.ErrorRetry.ToString());
				}
				if(data._00080060 != null)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob._00080060, data._00080060);
				}
				if(data._0020000D != null)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob._0020000D, data._0020000D);
				}
				if(data._0020000E != null)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob._0020000E, data._0020000E);
				}
				if(data._00080018 != null)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob._00080018, data._00080018);
				}
				if(data._00080020 != null)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob._00080020, data._00080020);
				}
				if(data._00080030 != null)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob._00080030, data._00080030);
				}
				if(data._00080050 != null)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob._00080050, data._00080050);
				}
				if(data._00100010 != null)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob._00100010, data._00100010);
				}
				if(data._00100020 != null)
				{
					sql_bld.AddValues(Mivotix.Data.Table.FetchJob._00100020, data._00100020);
				}
				sql = sql_bld.GetInsertSQL();

				if(client == null && conn != null)
				{
					SqlCommandEx cmd = new SqlCommandEx(sql, conn);
					data.FetchJobRowId = cmd.ExecuteScalarEx();
				}
				else
				{
					data.FetchJobRowId = client.ExecuteScalarEx(sql);
				}

				return data.FetchJobRowId;
			}
			catch(Exception ex)
			{
				throw new Exception(sql + ex.ToString());
			}
		}
		/// <summary>
		/// Filters only on FetchJobRowId, Command, QueryLevel, _0020000D, _0020000E and _00080018.
		/// Other set fields of query are ignored. Each set field adds one AND condition, so a query
		/// with Command 3 and everything else unset matches on Command alone.
		/// </summary>
		public FetchJobData[] Select(Mivotix.Data.Table.FetchJobData query, int limit)
		{
			string sql = "";
			SqlBuilder sql_bld = new SqlBuilder(Mivotix.Data.Table.FetchJob.TableName);
			sql_bld.AddSelectAll();
			if(query.FetchJobRowId != -1)
			{
				sql_bld.AddWhere("AND", Mivotix.Data.Table.FetchJob.FetchJobRowId ,query.FetchJobRowId);
			}
			if(query.Command != -1)
			{
				sql_bld.AddWhere("AND", Mivotix.Data.Table.FetchJob.Command ,query.Command);
			}
			if(query.QueryLevel != null)
			{
				sql_bld.AddWhere("AND", Mivotix.Data.Table.FetchJob.QueryLevel ,query.QueryLevel);
			}
			if(query._0020000D != null)
			{
				sql_bld.AddWhere("AND", Mivotix.Data.Table.FetchJob._0020000D ,query._0020000D);
			}
			if(query._0020000E != null)
			{
				sql_bld.AddWhere("AND", Mivotix.Data.Table.FetchJob._0020000E ,query._0020000E);
			}
			if(query._00080018 != null)
			{
				sql_bld.AddWhere("AND", Mivotix.Data.Table.FetchJob._00080018 ,query._00080018);
			}
		
			// This SQL is built outside any try, so a builder failure here is not wrapped with the
			// SQL text. Errors from running it are wrapped by the overload below.
			sql = sql_bld.GetSelectSQL();
			return Select(sql, limit);
		}

		/// <summary>
		/// Runs the given SQL and copies each result row into a new FetchJobData. It reads every
		/// column, including AccessDate, InsertDate and UpdateDate, which Update and Insert never
		/// set. limit is passed unchanged to the chosen route.
		/// </summary>
		public Mivotix.Data.Table.FetchJobData[] Select(string sqlstr, int limit)
		{
			try
			{
				SqlDataset ds = null;
				if(client == null && conn != null)
				{
					SqlCommandEx cmd = new SqlCommandEx(sqlstr, conn);
					ds = cmd.ExecuteReaderEx(limit);
				}
				else
				{
					ds = client.ExecuteReaderEx(sqlstr, limit);
				}

				// No rows gives null rather than an empty array, so callers must check for null
				// before reading Length.
				if(ds.Count == 0)
				{
					return null;
				}
			// The array is sized from ds.Count, and row i of the dataset fills rows[i]. Three rows
			// give indexes 0 to 2.
			Mivotix.Data.Table.FetchJobData[] rows = new Mivotix.Data.Table.FetchJobData[ds.Count];
				for(int i=0;i<ds.Count;i++)
				{
					rows[i] = new Mivotix.Data.Table.FetchJobData();
					rows[i].FetchJobRowId = ds.GetLong(Mivotix.Data.Table.FetchJob.FetchJobRowId,i);
					rows[i].Command = ds.GetInt(Mivotix.Data.Table.FetchJob.Command,i);
					rows[i].QueryLevel = ds.GetString(Mivotix.Data.Table.FetchJob.QueryLevel,i);
					rows[i].Status = ds.GetInt(Mivotix.Data.Table.FetchJob.Status,i);
					rows[i].Priority = ds.GetInt(Mivotix.Data.Table.FetchJob.Priority,i);
					rows[i].RetrieveImages = ds.GetInt(Mivotix.Data.Table.FetchJob.RetrieveImages,i);
					rows[i].ReceivedImages = ds.GetInt(Mivotix.Data.Table.FetchJob.ReceivedImages,i);
					rows[i].ErrorRetry = ds.GetInt(Mivotix.Data.Table.FetchJob.ErrorRetry,i);
					rows[i].AccessDate = ds.GetString(Mivotix.Data.Table.FetchJob.AccessDate,i);
					rows[i].InsertDate = ds.GetString(Mivotix.Data.Table.FetchJob.InsertDate,i);
					rows[i].UpdateDate = ds.GetString(Mivotix.Data.Table.FetchJob.UpdateDate,i);
					rows[i]._00080060 = ds.GetString(Mivotix.Data.Table.FetchJob._00080060, i);
					rows[i]._0020000D = ds.GetString(Mivotix.Data.Table.FetchJob._0020000D, i);
					rows[i]._0020000E = ds.GetString(Mivotix.Data.Table.FetchJob._0020000E, i);
					rows[i]._00080018 = ds.GetString(Mivotix.Data.Table.FetchJob._00080018, i);
					rows[i]._00080020 = ds.GetString(Mivotix.Data.Table.FetchJob._00080020, i);
					rows[i]._00080030 = ds.GetString(Mivotix.Data.Table.FetchJob._00080030, i);
					rows[i]._00080050 = ds.GetString(Mivotix.Data.Table.FetchJob._00080050, i);
					rows[i]._00100010 = ds.GetString(Mivotix.Data.Table.FetchJob._00100010, i);
					rows[i]._00100020 = ds.GetString(Mivotix.Data.Table.FetchJob._00100020, i);

				}
				return rows;
			}
			catch(Exception ex)
			{
				throw new Exception(sqlstr + ex.ToString());
			}
		}

		/// <summary>
		/// Deletes the row whose FetchJobRowId matches the argument and returns the count reported
		/// by the chosen route. The condition is always built, so this statement never targets the
		/// whole table through this method.
		/// </summary>
		public int Delete(long FetchJobRowId)
		{
			string sql = "";
			try
			{
				SqlBuilder sql_bld = new SqlBuilder(Mivotix.Data.Table.FetchJob.TableName);
				sql_bld.AddWhere("AND", Mivotix.Data.Table.FetchJob.FetchJobRowId ,FetchJobRowId);
				sql = sql_bld.GetDeleteSQL();
				int result = 0;
				if(client == null && conn != null)
				{
					SqlCommandEx cmd = new SqlCommandEx(sql, conn);
					result = cmd.ExecuteNonQuery();
				}
				else
				{
					result = client.ExecuteNonQuery(sql);
				}
				return result;
			}
			catch(Exception ex)
			{
				throw new Exception(sql + ex.ToString());
			}
		}
	}
} 
