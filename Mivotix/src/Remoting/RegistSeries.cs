/*
 * Registers one series of an incoming dataset in the series table. SelectAndCheck stores the study
 * and image helpers and looks up rows matching the dataset's accession number and its study and
 * series UIDs. InsertOrUpdate then inserts when nothing matched, updates the single match, and
 * refuses when several rows matched. Storage must be set before an insert, and ImageCount, which
 * Select seeds from an existing row, is written in both cases. For a new series the lookup also
 * raises the study's SeriesCount, which in turn names the new series folder.
 */
using System;
using System.Text;
using SqlClientEx;
using Mivotix.Data.Table;

using Mivotix.Dicom.Data;
using Mivotix.Dicom.Util;
using Mivotix.Dicom.Data.Decode;

namespace Mivotix.Remoting
{
    public class RegistSeries
    {
        SqlConnectionEx _conn;
        Dataset _ds;
        public string Storage;
        public string DirName;
        string _archive;

        RegistStudy _study;
        RegistImage _image;

        /// <summary>
        /// Holds the matches of the last Select; after Select it is never null, because a null
        /// result is replaced by an empty array.
        /// </summary>
        Mivotix.Data.Table.SeriesData[] _dataList = new Mivotix.Data.Table.SeriesData[0];

        /// <summary>
        /// Holds the stored description of the matched row, or an empty string for a new series;
        /// CopyData uses it to decide whether to overwrite the description.
        /// </summary>
        public string SeriesDescription = "";
        public long SeriesRowId;
        public int ImageCount;

        public string SeriesPath = "";

        public RegistSeries(SqlConnectionEx conn, Dataset ds, string archive)
        {
            _conn = conn;
            _ds = ds;
            _archive = archive;
        }
        public void SelectAndCheck(RegistStudy study, RegistImage image)
        {
            _study = study;
            _image = image;

            Select();
        }
        public int Select()
        {
            string sqlstr = "";
            try
            {
                SqlSeries sqlSeries = new SqlSeries(_conn);

                SeriesData query = new SeriesData();

                string AccessionNumber = _ds.GetString(DCM.AccessionNumber, "");
                string StudyInstanceUID = _ds.GetString(DCM.StudyInstanceUID, "");
                string SeriesInstanceUID = _ds.GetString(DCM.SeriesInstanceUID, "");
                query.AccessionNumber = AccessionNumber;
                query.StudyInstanceUID = StudyInstanceUID;
                query.SeriesInstanceUID = SeriesInstanceUID;

                _dataList = sqlSeries.Select(query, 0);

                if (_dataList == null)
                {
                    _dataList = new SeriesData[0];
                }

                // Only the first match seeds these fields, even when several rows match;
                // InsertOrUpdate later refuses that case.
                if (_dataList.Length > 0)
                {
                    ImageCount = _dataList[0].NumberOfImage;
                    SeriesRowId = _dataList[0].SeriesRowId;
                    SeriesDescription = _dataList[0].SeriesDescription;
                    SeriesPath = _dataList[0].SeriesPath;

                    if (SeriesRowId == 0)
                    {
                        return -1;
                    }
                }
                else
                {
                    // Counting the new series here lets GetSeriesPath number its folder: with
                    // SeriesCount at 2 before this call, the new series goes under im_3.
                    _study.SeriesCount += 1;
                    SeriesDescription = "";
                    SeriesPath = "";
                }
            }
            catch (Exception e)
            {
                throw new Exception(sqlstr + e.ToString());
            }
            return 0;
        }

        public int InsertOrUpdate()
        {
            // More than one match is ambiguous, so nothing is written and -1 is returned.
            if (_dataList.Length > 1)
            {
                return -1;
            }
            else if (_dataList.Length == 0)
            {
                return Insert();
            }
            else
            {
                return Update();
            }
        }

        public int Insert()
        {
            string sqlstr = "";

            try
            {
                SqlBuilder sb = new SqlBuilder(Series.TableName);

                sb.AddValues(Series.NumberOfImage, ImageCount.ToString());

                sb.AddValues(Series.StudyRowId, _study.StudyRowId);
                // A new row starts with Status 0 and the path from GetSeriesPath, which depends on
                // SeriesCount having been raised by Select.
                sb.AddValues(Series.Status, "0");
                sb.AddValues(Series.Storage, Storage);

                sb.AddValues(Series.SeriesPath, GetSeriesPath());

                CopyData(_ds, sb);

                sqlstr = sb.GetInsertSQL();

                SqlCommandEx cmd = new SqlCommandEx(sqlstr, _conn);
                // The scalar that the insert returns is kept as SeriesRowId for later use as this
                // series' row id.
                SeriesRowId = cmd.ExecuteScalarEx();

                return 0;
            }
            catch
            {
                // Any failure is rethrown with only the SQL text as its message.
                throw new Exception(sqlstr);
            }
        }

        public int Update()
        {
            string sqlstr = "";

            try
            {
                SqlBuilder sb = new SqlBuilder(Series.TableName);

                sb.AddValues(Series.NumberOfImage, ImageCount.ToString());

                CopyData(_ds, sb);

                sb.AddWhere("AND", Series.SeriesRowId, SeriesRowId);

                sqlstr = sb.GetUpdateSQL();
                SqlCommandEx cmd = new SqlCommandEx(sqlstr, _conn);
                return cmd.ExecuteNonQuery();
            }
            catch
            {
                throw new Exception(sqlstr);
            }
        }


        /// <summary>
        /// An existing path is kept. A new one is the study path followed by im_, the series count
        /// and a backslash; with SeriesCount 3 the suffix is im_3 and a backslash.
        /// </summary>
        public string GetSeriesPath()
        {
            if (SeriesPath == "")
            {
                return _study.GetStudyPath() + "im_" + _study.SeriesCount + "\\";
            }

            return SeriesPath;
        }

        private void CopyData(Dataset ds, SqlBuilder sql)
        {
            sql.AddValues(Series.SeriesDate
                , ds.GetString(DCM.SeriesDate), 128);
            sql.AddValues(Series.SeriesTime
                , ds.GetString(DCM.SeriesTime), 128);
            sql.AddValues(Series.AccessionNumber
                , ds.GetString(DCM.AccessionNumber), 128);

            //mammo의 경우 modality 가 CT로 오는 경우가 있다.
            string imageType = ds.GetString(0x00181400u, "");
            // The match is case-sensitive and looks for the word anywhere in the tag value, so any
            // image type containing it is stored as MG, whatever Modality says.
            if (imageType.IndexOf("MAMMOGRAPHY") != -1)
            {
                sql.AddValues(Series.Modality, "MG", 128);
            }
            else
            {
                sql.AddValues(Series.Modality
                    , ds.GetString(DCM.Modality), 128);
            }

            sql.AddValues(Series.BodyPartExamined
                , ds.GetString(DCM.BodyPartExamined), 128);
            sql.AddValues(Series.ProtocolName
                , ds.GetString(DCM.ProtocolName), 128);
            sql.AddValues(Series.StudyInstanceUID
                , ds.GetString(DCM.StudyInstanceUID), 128);
            sql.AddValues(Series.SeriesInstanceUID
                , ds.GetString(DCM.SeriesInstanceUID), 128);
            sql.AddValues(Series.StudyID
                , ds.GetString(DCM.StudyID), 128);
            sql.AddValues(Series.SeriesNumber
                , ds.GetString(DCM.SeriesNumber));
            sql.AddValues(Series.SpecificCharacterSet
                , ds.GetString(DCM.SpecificCharacterSet), 128);
            sql.AddValues(Series.PatientPosition
                , ds.GetString(DCM.PatientPosition), 128);
            sql.AddValues(Series.ConversionType
                , ds.GetString(DCM.ConversionType), 128);

            // The dataset's description is written only when none was stored or the stored one is
            // SURVEY in any letter case; any other stored description is left as it is on update.
            // After a Select that found no row, SeriesDescription is empty here, so a new series
            // always gets the dataset's description.
            if (SeriesDescription != "" && SeriesDescription.ToUpper().Equals("SURVEY"))
            {
                sql.AddValues(Series.SeriesDescription, ds.GetString(DCM.SeriesDescription), 128);
            }
            if (SeriesDescription == "")
            {
                sql.AddValues(Series.SeriesDescription, ds.GetString(DCM.SeriesDescription), 128);
            }
        }

    }

}
