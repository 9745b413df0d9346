/*
 * Reads, updates and deletes rows of the series table, sending the SQL either straight over a
 * SqlConnectionEx or through a RemoteClient. The route is chosen on each call: the direct
 * connection is used only when no client was given and a connection was, and the client is used
 * otherwise. Query and data objects use -1 for unset numbers and null for unset strings, and only
 * set fields become conditions or assigned values. Select turns result rows into SeriesData
 * objects and returns null, not an empty array, when nothing matched.
 */
using System;
using System.Text;
using SqlClientEx;
using Mivotix.Data.Table;


namespace Mivotix.Remoting
{
	public class SqlSeries
	{
		/// <summary>
		/// Every call made through an instance built this way goes to the remote client, and conn
		/// stays null.
		/// </summary>
		public SqlSeries(RemoteClient client)
		{
			this.client = client;
			this.conn = null;
		}
		RemoteClient client;
		SqlConnectionEx conn;
		public SqlSeries(SqlConnectionEx conn)
		{
			this.client = null;
			this.conn = conn;
		}

		/// <summary>
		/// Builds a select of all columns with one AND condition for each set field of query, then
		/// runs it through the string overload. AccessDate, InsertDate, UpdateDate and
		/// ConversionType are never used as conditions.
		/// </summary>
		public SeriesData[] Select(SeriesData query, int limit)
		{

			SqlBuilder sb = new SqlBuilder(Series.TableName);

			sb.AddSelectAll();

			if (query.SeriesRowId != -1)
				sb.AddWhere("AND", Series.SeriesRowId, query.SeriesRowId);
			if (query.StudyRowId != -1)
				sb.AddWhere("AND", Series.StudyRowId, query.StudyRowId);
			if (query.Status != -1)
				sb.AddWhere("AND", Series.Status, query.Status);
			if (query.Storage != null)
				sb.AddWhere("AND", Series.Storage, query.Storage);
			if (query.SeriesPath != null)
				sb.AddWhere("AND", Series.SeriesPath, query.SeriesPath);
			if (query.NumberOfImage != -1)
				sb.AddWhere("AND", Series.NumberOfImage, query.NumberOfImage);
			if (query.SeriesDate != null)
				sb.AddWhere("AND", Series.SeriesDate, query.SeriesDate);
			if (query.SeriesTime != null)
				sb.AddWhere("AND", Series.SeriesTime, query.SeriesTime);
			if (query.AccessionNumber != null)
				sb.AddWhere("AND", Series.AccessionNumber, query.AccessionNumber);
			if (query.Modality != null)
				sb.AddWhere("AND", Series.Modality, query.Modality);
			if (query.SeriesDescription != null)
				sb.AddWhere("AND", Series.SeriesDescription, query.SeriesDescription);
			if (query.BodyPartExamined != null)
				sb.AddWhere("AND", Series.BodyPartExamined, query.BodyPartExamined);
			if (query.ProtocolName != null)
				sb.AddWhere("AND", Series.ProtocolName, query.ProtocolName);
			if (query.StudyInstanceUID != null)
				sb.AddWhere("AND", Series.StudyInstanceUID, query.StudyInstanceUID);
			if (query.SeriesInstanceUID != null)
				sb.AddWhere("AND", Series.SeriesInstanceUID, query.SeriesInstanceUID);
			if (query.StudyID != null)
				sb.AddWhere("AND", Series.StudyID, query.StudyID);
			if (query.SeriesNumber != null)
				sb.AddWhere("AND", Series.SeriesNumber, query.SeriesNumber);
			if (query.SpecificCharacterSet != null)
				sb.AddWhere("AND", Series.SpecificCharacterSet, query.SpecificCharacterSet);
			if (query.PatientPosition != null)
				sb.AddWhere("AND", Series.PatientPosition, query.PatientPosition);

			return Select(sb.GetSelectSQL(), limit);
		}
		/// <summary>
		/// Runs sqlstr with the row limit and copies each result row, in result order, into a new
		/// SeriesData column by column. Zero rows give null, so callers must check for it, as
		/// RegistSeries does.
		/// </summary>
		public SeriesData[] Select(string sqlstr, int limit)
		{

			try
			{
				SqlDataset ds = null;

				SqlCommandEx cmd;

				if (client == null && conn != null)
				{
					cmd = new SqlCommandEx(sqlstr, conn);
					ds = cmd.ExecuteReaderEx(limit);
				}
				else
				{
					ds = client.ExecuteReaderEx(sqlstr, limit);
				}

				if (ds.Count == 0)
				{
					return null;
				}
				else
				{
					SeriesData[] dataList = new SeriesData[ds.Count];

					for (int i = 0; i < ds.Count; i++)
					{
						dataList[i] = new SeriesData();

						// Every column is read back, including ConversionType and the access,
						// insert and update dates, so each result carries more fields than Select
						// can filter on.
						dataList[i].SeriesRowId = ds.GetLong(Series.SeriesRowId, i);
						dataList[i].StudyRowId = ds.GetLong(Series.StudyRowId, i);
						dataList[i].Status = ds.GetInt(Series.Status, i);
						dataList[i].Storage = ds.GetString(Series.Storage, i);
						dataList[i].SeriesPath = ds.GetString(Series.SeriesPath, i);
						dataList[i].NumberOfImage = ds.GetInt(Series.NumberOfImage, i);
						dataList[i].AccessDate = ds.GetString(Series.AccessDate, i);
						dataList[i].InsertDate = ds.GetString(Series.InsertDate, i);
						dataList[i].UpdateDate = ds.GetString(Series.UpdateDate, i);
						dataList[i].SeriesDate = ds.GetString(Series.SeriesDate, i);
						dataList[i].SeriesTime = ds.GetString(Series.SeriesTime, i);
						dataList[i].AccessionNumber = ds.GetString(Series.AccessionNumber, i);
						dataList[i].Modality = ds.GetString(Series.Modality, i);
						dataList[i].SeriesDescription = ds.GetString(Series.SeriesDescription, i);
						dataList[i].BodyPartExamined = ds.GetString(Series.BodyPartExamined, i);
						dataList[i].ProtocolName = ds.GetString(Series.ProtocolName, i);
						dataList[i].StudyInstanceUID = ds.GetString(Series.StudyInstanceUID, i);
						dataList[i].SeriesInstanceUID = ds.GetString(Series.SeriesInstanceUID, i);
						dataList[i].StudyID = ds.GetString(Series.StudyID, i);
						dataList[i].SeriesNumber = ds.GetString(Series.SeriesNumber, i);
						dataList[i].SpecificCharacterSet = ds.GetString(Series.SpecificCharacterSet, i);
						dataList[i].PatientPosition = ds.GetString(Series.PatientPosition, i);
						dataList[i].ConversionType = ds.GetString(Series.ConversionType, i);
					}
					return dataList;
				}
			}
			catch (Exception e)
			{
				// Any failure, including one from the client, is rethrown as a new Exception whose
				// message is the SQL text followed by the original error.
				throw new Exception(sqlstr + e.ToString());
			}
		}


		/// <summary>
		/// Deletes by SeriesRowId, StudyRowId or both, joined with AND; every other field of query
		/// is ignored. Unlike Select and Update, this method lets errors propagate unwrapped.
		/// </summary>
		public int Delete(SeriesData query)
		{
			SqlBuilder sb = new SqlBuilder(Series.TableName);

			if (query.SeriesRowId != -1)
				sb.AddWhere("AND", Series.SeriesRowId, query.SeriesRowId);
			if (query.StudyRowId != -1)
				sb.AddWhere("AND", Series.StudyRowId, query.StudyRowId);

			string sqlstr = sb.GetDeleteSQL();

			if (client == null && conn != null)
			{
				SqlCommandEx cmd = new SqlCommandEx(sqlstr, conn);
				return cmd.ExecuteNonQuery();
			}
			else
			{
				return client.ExecuteNonQuery(sqlstr);
			}
		}
		/// <summary>
		/// Updates the row named by data.SeriesRowId, assigning only the fields DataCopy finds set,
		/// and returns the count given by whichever executor ran the statement.
		/// </summary>
		public int Update(SeriesData data)
		{
			string sqlstr = "";
			try
			{
				SqlBuilder sb = new SqlBuilder(Series.TableName);

				sb.AddWhere("AND", Series.SeriesRowId, data.SeriesRowId);

				DataCopy(data, sb);

				sqlstr = sb.GetUpdateSQL();

				int res = 0;

				if (client == null && conn != null)
				{
					SqlCommandEx cmd = new SqlCommandEx(sqlstr, conn);
					res = cmd.ExecuteNonQuery();
				}
				else
				{
					res = client.ExecuteNonQuery(sqlstr);
				}
				return res;
			}
			catch (Exception e)
			{
				// The error is printed to the console before it is rethrown, wrapped with the SQL
				// text.
				Console.WriteLine(e.ToString());

				throw new Exception(sqlstr + e.ToString());
			}
		}

		//data corpy
		public int DataCopy(SeriesData data, SqlBuilder sql)
		{
			// Each set field of data becomes an assignment, so -1 numbers and null strings leave
			// their columns untouched. SeriesRowId and StudyRowId are never assigned, which keeps
			// a row's identity and its study link fixed on update. The method always returns 0.
			if (data.Status != -1)
				sql.AddValues(Series.Status, data.Status);
			if (data.Storage != null)
				sql.AddValues(Series.Storage, data.Storage);
			if (data.SeriesPath != null)
				sql.AddValues(Series.SeriesPath, data.SeriesPath);
			if (data.NumberOfImage != -1)
				sql.AddValues(Series.NumberOfImage, data.NumberOfImage);
			if (data.AccessDate != null)
				sql.AddValues(Series.AccessDate, data.AccessDate);
			if (data.InsertDate != null)
				sql.AddValues(Series.InsertDate, data.InsertDate);
			if (data.UpdateDate != null)
				sql.AddValues(Series.UpdateDate, data.UpdateDate);
			if (data.SeriesDate != null)
				sql.AddValues(Series.SeriesDate, data.SeriesDate);
			if (data.SeriesTime != null)
				sql.AddValues(Series.SeriesTime, data.SeriesTime);
			if (data.AccessionNumber != null)
				sql.AddValues(Series.AccessionNumber, data.AccessionNumber);
			if (data.Modality != null)
				sql.AddValues(Series.Modality, data.Modality);
			if (data.SeriesDescription != null)
				sql.AddValues(Series.SeriesDescription, data.SeriesDescription);
			if (data.BodyPartExamined != null)
				sql.AddValues(Series.BodyPartExamined, data.BodyPartExamined);
			if (data.ProtocolName != null)
				sql.AddValues(Series.ProtocolName, data.ProtocolName);
			if (data.StudyInstanceUID != null)
				sql.AddValues(Series.StudyInstanceUID, data.StudyInstanceUID);
			if (data.SeriesInstanceUID != null)
				sql.AddValues(Series.SeriesInstanceUID, data.SeriesInstanceUID);
			if (data.StudyID != null)
				sql.AddValues(Series.StudyID, data.StudyID);
			if (data.SeriesNumber != null)
				sql.AddValues(Series.SeriesNumber, data.SeriesNumber);
			if (data.SpecificCharacterSet != null)
				sql.AddValues(Series.SpecificCharacterSet, data.SpecificCharacterSet);
			if (data.PatientPosition != null)
				sql.AddValues(Series.PatientPosition, data.PatientPosition);
			if (data.ConversionType != null)
				sql.AddValues(Series.ConversionType, data.ConversionType);
			return 0;
		}
	}
}
