/*
 * Removes a study's image folder and its series and image rows, and then either deletes the study
 * row or empties it to zero counts with a blank storage and path. Delete returns -1 when the row
 * id does not match exactly one study, or when the lookup or the emptying update throws; otherwise
 * it returns 0. Failures of the folder removal and of the row deletions are swallowed.
 */
using System.IO;

namespace Mivotix.Remoting
{
	public class DeleteStudy
	{
		SqlClientEx.SqlConnectionEx _conn;

		public DeleteStudy(SqlClientEx.SqlConnectionEx conn)
		{
			_conn = conn;
		}

		// IsComplete 인 경우... study를 삭제한다.
		public int Delete(string Storage, long StudyRowId, bool IsComplete)
		{
			try
			{
				SqlStudy sqlStudy = new SqlStudy(_conn);

				Mivotix.Data.Table.StudyData query = new Mivotix.Data.Table.StudyData();
				query.StudyRowId = StudyRowId;

				Mivotix.Data.Table.StudyData[] list = sqlStudy.Select(query, null);

				if (list == null || list.Length != 1)
				{
					return -1;
				}

				Mivotix.Data.Table.StudyData study = list[0];

				string LocalPath = study.StudyPath;
				string FullPath = Storage + "\\" + LocalPath;
				
				// Directory Delete
				if(Storage != null && Storage != "" &&
					LocalPath != null && LocalPath != "" &&
					study.NumberOfImage > 0)
				{
					try
					{
						Directory.Delete(FullPath, true);
					}
					catch{}
				}

				if (IsComplete)
				{
					try
					{
						sqlStudy.Delete(query);
					}
					catch { }
				}
				else
				{
					query.NumberOfImage = 0;
					query.NumberOfSeries = 0;
					query.Storage = "";
					query.StudyPath = "";
					// This update sits outside its own try, so a failure here returns -1 after the
					// folder is already gone and before the series and image rows are touched.
					sqlStudy.Update(query);
				}


				// series exec 처리
				SqlSeries sqlSeries = new SqlSeries(_conn);

				Mivotix.Data.Table.SeriesData query_series = new Mivotix.Data.Table.SeriesData();
				query_series.StudyRowId = StudyRowId;
				try
				{
					sqlSeries.Delete(query_series);
				}
				catch { }

				// image exec 처리
				SqlImage sqlImage = new SqlImage(_conn);

				Mivotix.Data.Table.ImageData query_image = new Mivotix.Data.Table.ImageData();
				query_image.StudyRowId = StudyRowId;
				try
				{
					sqlImage.Delete(query_image);
				}
				catch { }

				return 0;
			}
			catch
			{
				return -1;
			}
		}
	}
}
