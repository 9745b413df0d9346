/*
 * Writes the study-level database row for an incoming DICOM dataset. Select looks up an existing
 * study by accession number or, when there is none, by Study Instance UID. It caches the matches
 * in _dataList and seeds the counts, row id, modalities, path and storage from the first one.
 * InsertOrUpdate then picks Insert or Update from how many rows matched, so Select must run first.
 * Both paths use CopyData to turn dataset tags into column values. CopyData keeps patient fields
 * that the stored row already has.
 */
using System;
using System.IO.Compression;
using System.Text;

using Mivotix.Trace;
using Mivotix.Dicom.Data;
using Mivotix.Dicom.Data.Decode;
using Mivotix.Dicom.Util;
using System.Text.RegularExpressions;
using SqlClientEx;
using Mivotix.Data.Table;

namespace Mivotix.Remoting
{
    public class RegistStudy
    {
        // Fields -------------------

        private StudyData[] _dataList = new StudyData[0];

        /// <summary>
        /// Shared with SqlStudy and every SqlCommandEx created here.
        /// </summary>
        private SqlConnectionEx _conn;

        /// <summary>
        /// Storage name for new rows. Select replaces it with the value from the matched row.
        /// </summary>
        public string Storage;

        /// <summary>
        /// Prefix for study paths built from the row id. No separator is added after it.
        /// </summary>
        public string DirName;
        public string StudyPath = "";
        private string _archive;

        private RegistSeries _series;
        private RegistImage _image;
        private Mivotix.Dicom.Data.Dataset _ds;
        private string ModalitiesInStudy = "";

        /// <summary>
        /// Filled by Select for an existing study, or by Insert from the value the insert returns.
        /// </summary>
        public long StudyRowId = 0;
        public int SeriesCount = 0;
        public int ImageCount = 0;
        /// <summary>
        /// Any nonzero value turns on 10-digit zero padding of numeric patient IDs in CopyData. The
        /// value itself is not used as the width.
        /// </summary>
        public int FixPatientIDLength = 0;

        // Constructors ---------------------

        public RegistStudy(SqlConnectionEx conn, Mivotix.Dicom.Data.Dataset ds, string archive)
        {
            _conn = conn;
            _ds = ds;
            _archive = archive;
        }

        /// <summary>
        /// Stores the series and image helpers and then runs Select.
        /// </summary>
        public void SelectAndCheck(RegistSeries series, RegistImage image)
        {
            _series = series;
            _image = image;
            Select();
        }

        /// <summary>
        /// Returns 1 when a study with a nonzero row id was found, -1 when the match has row id 0,
        /// and 0 when there is no match.
        /// </summary>
        public int Select()
        {
            string sql = "";

            try
            {
                SqlStudy sqlStudy = new SqlStudy(_conn);

                StudyData data = new StudyData();

                string accessionNumber = _ds.GetString(DCM.AccessionNumber, "");
                string StudyInstanceUID = _ds.GetString(DCM.StudyInstanceUID, "");

                // When there is an accession number, the lookup uses it alone and never the UID.
                if (accessionNumber != "")
                {
                    data.AccessionNumber = accessionNumber;
                }
                else
                {
                    data.StudyInstanceUID = StudyInstanceUID;
                }

                _dataList = sqlStudy.Select(data, null);
                if (_dataList == null)
                {
                    _dataList = new StudyData[0];
                }
                // Only the first match is used here, even when several rows came back.
                if (_dataList.Length > 0)
                {
                    SeriesCount = _dataList[0].NumberOfSeries;
                    ImageCount = _dataList[0].NumberOfImage;
                    StudyRowId = _dataList[0].StudyRowId;
                    ModalitiesInStudy = _dataList[0].ModalitiesInStudy;
                    StudyPath = _dataList[0].StudyPath;

                    Storage = _dataList[0].Storage;

                    if (StudyPath == null)
                    {
                        StudyPath = "";
                    }
                    if (ModalitiesInStudy == null)
                    {
                        ModalitiesInStudy = "";
                    }
                    if (StudyRowId == 0)
                    {
                        return -1;
                    }
                    return 1;
                }
                else
                {
                    StudyPath = "";
                    return 0;
                }
            }
            catch (Exception e)
            {
                throw new Exception(sql + e.ToString());
            }

        }

        /// <summary>
        /// Returns -1 without writing anything when the lookup matched more than one study.
        /// Otherwise it returns the result of Insert or Update.
        /// </summary>
        public int InsertOrUpdate()
        {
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

        /// <summary>
        /// True only when the modality contains "CR" and tag 0x00181400 contains MAMMOGRAPHY or
        /// BREAST. The modality is then stored as "MG".
        /// </summary>
        bool IsMAMMOGRAPHY(Dataset ds)
        {
            string EquipmentModality = _ds.GetString(DCM.Modality);

            if (EquipmentModality.IndexOf("CR") == -1)
            {
                return false;
            }
            string EquipmentBodyPartExamined = _ds.GetString(0x00181400, "");
            if (EquipmentBodyPartExamined.IndexOf("MAMMOGRAPHY") != -1)
            {
                return true;
            }
            else if (EquipmentBodyPartExamined.IndexOf("BREAST") != -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inserts the row first to get its id, then runs a second UPDATE to set StudyPath, because
        /// the path is built from that id.
        /// </summary>
        public int Insert() 
        {
            string sql = "";

            try
            {
                SqlBuilder sqlSeries = new SqlBuilder(Study.TableName);

                sqlSeries.AddValues(Study.Status, "0");
                sqlSeries.AddValues(Study.RepStatus, "40");
                sqlSeries.AddValues(Study.Storage, Storage);

                sqlSeries.AddValues(Study.NumberOfSeries, SeriesCount.ToString());
                sqlSeries.AddValues(Study.NumberOfImage, ImageCount.ToString());


                // 처음 입력될 때 Series Modality 와 같은 값을 갖도록 처리함
                ModalitiesInStudy = _ds.GetString(DCM.Modality);
                
                if (IsMAMMOGRAPHY(_ds))
                {
                    ModalitiesInStudy = "MG";
                }
                // ModalitiesInStudy must hold the series modality before this call, because
                // CopyData writes it. CopyData overwrites it when the dataset has its own
                // ModalitiesInStudy tag.
                CopyData(_ds, sqlSeries);

                sql = sqlSeries.GetInsertSQL();

                SqlCommandEx cmd = new SqlCommandEx(sql, _conn);

                // The returned id is what GetStudyPath appends to DirName just below.
                StudyRowId = cmd.ExecuteScalarEx();

                cmd = null;

                sqlSeries = new SqlBuilder(Study.TableName);
                sqlSeries.AddValues(Study.StudyPath, GetStudyPath());
                sqlSeries.AddWhere("AND", Study.StudyRowId, StudyRowId);
                sql = sqlSeries.GetUpdateSQL();

                cmd = new SqlCommandEx(sql, _conn);

                cmd.ExecuteNonQuery();

                return 0;

            }
            catch
            {
                // The original exception is dropped and only the SQL text is thrown, which is
                // empty if building the SQL failed.
                throw new Exception(sql);
            }

        }

        /// <summary>
        /// Updates the counts and dataset columns of the single matched row, chosen by StudyRowId.
        /// </summary>
        public int Update()
        {
            string sql = "";

            try
            {
                SqlBuilder sqlSeries = new SqlBuilder(Study.TableName);

                sqlSeries.AddValues(Study.NumberOfSeries, SeriesCount.ToString());
                sqlSeries.AddValues(Study.NumberOfImage, ImageCount.ToString());

                // RepStatus is set only when the stored value is 0, so any other stored value is
                // left alone.
                if (_dataList[0].RepStatus == 0)
                {
                    sqlSeries.AddValues(Study.RepStatus, "40");

                }

                string ModalityInSeries = _ds.GetString(DCM.Modality, "");
                if (IsMAMMOGRAPHY(_ds))
                {
                    ModalityInSeries = "MG";
                }

                string PhotometricInterpretation = _ds.GetString(HexTags.PhotometricInterpretation, "");

                // Appends the series modality when no part of the current list already contains
                // it. For example "CT" plus "MR" gives "CT\MR". A series without
                // PhotometricInterpretation adds nothing.
                if (ModalitiesInStudy.IndexOf(ModalityInSeries) == -1 && PhotometricInterpretation != "")
                {
                    ModalitiesInStudy += (ModalitiesInStudy != "") ? @"\" + ModalityInSeries : ModalityInSeries;
                }

                CopyData(_ds, sqlSeries);
                // Storage and StudyPath are written only when the stored row has none, so existing
                // values are never moved.
                if (_dataList[0].Storage == null || _dataList[0].Storage == "")
                {
                    sqlSeries.AddValues(Study.Storage, Storage);
                }

                if (_dataList[0].StudyPath == null || _dataList[0].StudyPath == "")
                {
                    sqlSeries.AddValues(Study.StudyPath, GetStudyPath());
                }
                sqlSeries.AddWhere("AND", Study.StudyRowId, StudyRowId);

                sql = sqlSeries.GetUpdateSQL();

                SqlCommandEx cmd = new SqlCommandEx(sql, _conn);

                cmd.ExecuteNonQuery();

                cmd = null;

                return 0;
            }
            catch
            {
                throw new Exception(sql);
            }
        }

        /// <summary>
        /// With DirName "D:\data\" and row id 1234, the result is "D:\data\1234\". A path already
        /// known from Select is returned unchanged.
        /// </summary>
        public string GetStudyPath()
        {
            if (StudyPath == "")
            {
                return DirName + StudyRowId + @"\";
            }
            else
            {
                return StudyPath;
            }

        }

        /// <summary>
        /// Only one or more ASCII digits match, so an empty string gives false. Regex.IsMatch
        /// throws on null.
        /// </summary>
        public static bool IsNumeric(string strToCheck)
        {
            Regex objNotIntPattern = new Regex("^[0-9]+$");
            if (!objNotIntPattern.IsMatch(strToCheck))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds the study columns from the dataset. The patient columns are added only when there
        /// is no stored row or the stored value is null or empty.
        /// </summary>
        private void CopyData(Dataset ds, SqlBuilder sql)
        {

            sql.AddValues(Study.TransferSyntax, ds.GetString(DCM.TransferSyntaxUID)
                , 128);
            sql.AddValues(Study.StudyDate, ds.GetString(DCM.StudyDate)
                , 128);
            sql.AddValues(Study.StudyTime, ds.GetString(DCM.StudyTime)
                , 128);
            sql.AddValues(Study.AccessionNumber, ds.GetString(DCM.AccessionNumber)
                , 128);

            if (IsMAMMOGRAPHY(_ds))
            {
                sql.AddValues(Study.Modality, "MG", 128);
            }
            else
            {
                sql.AddValues(Study.Modality, ds.GetString(DCM.Modality)
                , 128);
            }

            // A ModalitiesInStudy tag in the dataset wins over the value built by Insert or
            // Update.
            string setModalitiesInStudy = ds.GetString(Tags.ModalitiesInStudy, "");
            if (setModalitiesInStudy != "")
            {
                ModalitiesInStudy = setModalitiesInStudy;
            }

            sql.AddValues(Study.ModalitiesInStudy, ModalitiesInStudy
                , 128);

            sql.AddValues(Study.Manufacturer, ds.GetString(DCM.Manufacturer)
                , 128);
            sql.AddValues(Study.InstitutionName, ds.GetString(DCM.InstitutionName)
                , 128);
            sql.AddValues(Study.ReferringPhysicianName, ds.GetString(DCM.ReferringPhysicianName)
                , 128);
            sql.AddValues(Study.StationName, ds.GetString(DCM.StationName)
                , 128);
            sql.AddValues(Study.StudyDescription, ds.GetString(DCM.StudyDescription)
                , 128);
            sql.AddValues(Study.PerformingPhysicianName, ds.GetString(DCM.PerformingPhysicianName)
                , 128);
            sql.AddValues(Study.OperatorName, ds.GetString(DCM.OperatorName)
                , 128);
            sql.AddValues(Study.ManufacturerModelName, ds.GetString(DCM.ManufacturerModelName)
                , 128);
            sql.AddValues(Study.BodyPartExamined, ds.GetString(DCM.BodyPartExamined)
                , 128);
            sql.AddValues(Study.StudyInstanceUID, ds.GetString(DCM.StudyInstanceUID)
                , 128);
            sql.AddValues(Study.StudyID, ds.GetString(DCM.StudyID)
                , 128);
            sql.AddValues(Study.SoftwareVersion, ds.GetString(DCM.SoftwareVersion)
                , 128);
            sql.AddValues(Study.DeviceSerialNumber, ds.GetString(DCM.DeviceSerialNumber)
                , 128);
            sql.AddValues(Study.SpecificCharacterSet, ds.GetString(DCM.SpecificCharacterSet)
                , 128);
            sql.AddValues(Study.StudyComments, ds.GetString(DCM.StudyComments)
                , 128);

            if (_dataList == null || _dataList.Length == 0
                || _dataList[0].PatientName == null || _dataList[0].PatientName == "")
            {
                sql.AddValues(Study.PatientName, ds.GetString(DCM.PatientName)
                    , 128);
            }
            if (_dataList == null || _dataList.Length == 0
                || _dataList[0].PatientID == null || _dataList[0].PatientID == "")
            {
                string patientID = ds.GetString(DCM.PatientID);
                try
                {
                    // Pads IDs of up to 9 digits, so int.Parse cannot overflow. For example
                    // "12345" becomes "0000012345". Any exception leaves the ID as it was read.
                    if (FixPatientIDLength != 0 && IsNumeric(patientID) && patientID.Length < 10)
                    {
                        int dd = int.Parse(patientID);
                        patientID = String.Format("{0:D10}", dd);
                    }
                }
                catch
                {
                }
                sql.AddValues(Study.PatientID, patientID
                    , 128);
            }

            if (_dataList == null || _dataList.Length == 0
                || _dataList[0].PatientBirthDate == null || _dataList[0].PatientBirthDate == "")
            {
                sql.AddValues(Study.PatientBirthDate, ds.GetString(DCM.PatientBirthDate)
                    , 128);
            }
            if (_dataList == null || _dataList.Length == 0
                || _dataList[0].PatientSex == null || _dataList[0].PatientSex == "")
            {
                sql.AddValues(Study.PatientSex, ds.GetString(DCM.PatientSex)
                    , 128);
            }
            if (_dataList == null || _dataList.Length == 0
                || _dataList[0].PatientAge == null || _dataList[0].PatientAge == "")
            {
                sql.AddValues(Study.PatientAge, ds.GetString(DCM.PatientAge)
                    , 128);
            }
            if (_dataList == null || _dataList.Length == 0
                || _dataList[0].PatientWeight == null || _dataList[0].PatientWeight == "")
            {
                sql.AddValues(Study.PatientWeight, ds.GetString(DCM.PatientWeight)
                    , 128);
            }
        }

    }
}
