/*
 * Looks up an incoming DICOM dataset's image row by the dataset value stored as the SOP instance
 * UID, then inserts a new row or updates the matched one through SqlBuilder-generated SQL.
 * SelectAndCheck must run before InsertOrUpdate, Insert or GetImagePath, because Select fills the
 * matched rows, ImageRowId and ImagePath they depend on. For an image with no row, Select also
 * raises the image counts of the shared RegistStudy and RegistSeries objects, and the series count
 * becomes part of the new file name. The caller sets Storage and FileSize before writing.
 */
using System;
using System.Text;
using SqlClientEx;
using Mivotix.Data.Table;

using Mivotix.Dicom.Data;
using Mivotix.Dicom.Data.Decode;

namespace Mivotix.Remoting
{
    /// <summary>
    /// Finds the image row of an incoming dataset by SOPInstanceUID and then inserts or updates
    /// it, in step with RegistStudy and RegistSeries.
    /// </summary>
    public class RegistImage
    {
        SqlConnectionEx _conn;
        Dataset _ds;
        public string Storage;
        public string DirName;
        public int FileSize;
        string _archive;

        RegistStudy _study;
        RegistSeries _series;

        /// <summary>
        /// Starts empty and is replaced by Select. Its length picks InsertOrUpdate's branch.
        /// </summary>
        ImageData[] _dataList = new ImageData[0];

        /// <summary>
        /// Set from the matched row by Select, or from the scalar result of the insert statement.
        /// </summary>
        public long ImageRowId;
        /// <summary>
        /// Empty until Select finds a row; GetImagePath then builds a new path.
        /// </summary>
        public string ImagePath = "";

        public RegistImage(SqlConnectionEx conn, Dataset ds, string archive)
        {
            _conn = conn;
            _ds = ds;
            _archive = archive;
        }

        /// <summary>
        /// A new image counts into the study and series image counts.
        /// </summary>
        public void SelectAndCheck(RegistStudy study, RegistSeries series)
        {
            // Select dereferences these when no row matches, so they must be stored before it
            // runs.
            _study = study;
            _series = series;

            Select();
        }

        public int Select()
        {
            SqlImage sqlImage = new SqlImage(_conn);
            ImageData query = new ImageData();
            query.SOPInstanceUID = _ds.GetString(0x00080018u, "");

            _dataList = sqlImage.Select(query);
            // A null result becomes an empty array, so the Length checks here and in
            // InsertOrUpdate never see null.
            if (_dataList == null)
            {
                _dataList = new ImageData[0];
            }

            // Only the first match is read here. With more than one match, InsertOrUpdate refuses
            // to write.
            if (_dataList.Length > 0)
            {
                ImageRowId = _dataList[0].ImageRowId;
                ImagePath = _dataList[0].ImagePath;
                // A null stored path becomes "", so GetImagePath builds a fresh path for that row
                // too.
                if (ImagePath == null)
                {
                    ImagePath = "";
                }
            }
            else
            {
                // Counts rise before the insert, so the new file name uses the raised count. A
                // series holding 4 images names its 5th image "..._i5.dcm".
                _study.ImageCount += 1;
                _series.ImageCount += 1;
                ImagePath = "";
            }
            return 0;
        }

        public int InsertOrUpdate()
        {
            // Several rows share this UID: returns -1 and writes nothing.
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
                SqlBuilder sb = new SqlBuilder(Image.TableName);

                // Only a new row gets the parent study and series row ids, status "0", archive,
                // storage and path. Update leaves these columns as stored.
                sb.AddValues(Image.StudyRowId, _study.StudyRowId);
                sb.AddValues(Image.SeriesRowId, _series.SeriesRowId);
                sb.AddValues(Image.Status, "0");
                sb.AddValues(Image.Archive, _archive);
                sb.AddValues(Image.Storage, Storage);
                // Called after Select, so an empty ImagePath here yields a newly built path.
                sb.AddValues(Image.ImagePath, GetImagePath());
                sb.AddValues(Image.FileSize, FileSize);

                CopyData(_ds, sb);

                sqlstr = sb.GetInsertSQL();

                SqlCommandEx cmd = new SqlCommandEx(sqlstr, _conn);
                // The scalar returned by executing the insert SQL is taken as the new row's id.
                ImageRowId = cmd.ExecuteScalarEx();

                return 0;
            }
            catch
            {
                // Any failure, even one while building values, is rethrown as a plain Exception
                // whose message is the SQL text built so far. That text is "" if the failure came
                // before GetInsertSQL. The original exception is not kept.
                throw new Exception(sqlstr);
            }
        }

        public int Update()
        {
            string sqlstr = "";

            try
            {
                SqlBuilder sb = new SqlBuilder(Image.TableName);

                // An update rewrites only the file size and the columns copied from the dataset.
                sb.AddValues(Image.FileSize, FileSize);

                CopyData(_ds, sb);

                // Limits the update to the row id Select found.
                sb.AddWhere("AND", Image.ImageRowId, ImageRowId);

                sqlstr = sb.GetUpdateSQL();
                SqlCommandEx cmd = new SqlCommandEx(sqlstr, _conn);
                // Returns the affected row count, whereas Insert returns 0.
                return cmd.ExecuteNonQuery();
            }
            catch
            {
                throw new Exception(sqlstr);
            }
        }

        /// <summary>
        /// Relative to the storage disk, under the series path: an existing row keeps its path,
        /// a new image is stored as sxx_ixx.dcm (series number, image count of the series).
        /// </summary>
        public string GetImagePath()
        {
            if (ImagePath == "")
            {
                // For series number "3" and a series ImageCount of 5, this gives the series path
                // followed by "s3_i5.dcm". A missing series number gives "s0". The count is
                // whatever the series object holds when this runs.
                return _series.GetSeriesPath() + "s" + _ds.GetString(DCM.SeriesNumber, "0") + "_i" + _series.ImageCount + ".dcm";
            }

            return ImagePath;
        }

        private void CopyData(Dataset ds, SqlBuilder sql)
        {
            // Each column gets the string form of one attribute. GetString without a default
            // returns null for an absent tag. Binary VRs come back as invariant-culture numbers
            // joined by backslashes, e.g. "512\512".
            sql.AddValues(Image.TransferSyntaxUID, ds.GetString(DCM.TransferSyntaxUID), 128);
            sql.AddValues(Image.ImageType, ds.GetString(0x00080008u), 128);
            sql.AddValues(Image.ProtocolName, ds.GetString(DCM.ProtocolName), 128);
            sql.AddValues(Image.SeriesTime, ds.GetString(DCM.SeriesTime), 128);
            sql.AddValues(Image.SOPClassUID, ds.GetString(0x00080016u), 128);
            sql.AddValues(Image.SOPInstanceUID, ds.GetString(0x00080018u), 128);
            sql.AddValues(Image.AcquisitionDate, ds.GetString(0x00080022u), 128);
            sql.AddValues(Image.AcquisitionTime, ds.GetString(0x00080032u), 128);
            sql.AddValues(Image.AccessionNumber, ds.GetString(DCM.AccessionNumber), 128);
            sql.AddValues(Image.StudyInstanceUID, ds.GetString(DCM.StudyInstanceUID), 128);
            sql.AddValues(Image.SeriesInstanceUID, ds.GetString(DCM.SeriesInstanceUID), 128);
            sql.AddValues(Image.StudyID, ds.GetString(DCM.StudyID), 128);
            sql.AddValues(Image.SeriesNumber, ds.GetString(DCM.SeriesNumber), 128);
            sql.AddValues(Image.InstanceNumber, ds.GetString(0x00200013u), 128);
            sql.AddValues(Image.ImagePosition, ds.GetString(0x00200032u), 128);
            sql.AddValues(Image.ImageOrientation, ds.GetString(0x00200037u), 128);
            sql.AddValues(Image.FrameOfReferenceUID, ds.GetString(0x00200052u), 128);
            sql.AddValues(Image.SamplesPerPixel, ds.GetString(0x00280002u), 128);
            // Unlike its neighbours, this passes "" as the default, so an absent value is stored
            // as an empty string, not null.
            sql.AddValues(Image.PhotometricInterpretation, ds.GetString(0x00280004u, ""), 128);
            sql.AddValues(Image.PlanarConfiguration, ds.GetString(0x00280006u), 128);
            sql.AddValues(Image.NumberOfFrames, ds.GetString(0x00280008u), 128);
            sql.AddValues(Image.Rows, ds.GetString(0x00280010u), 128);
            sql.AddValues(Image.Columns, ds.GetString(0x00280011u), 128);
            sql.AddValues(Image.PixelSpacing, ds.GetString(0x00280030u), 128);
            sql.AddValues(Image.BitsAllocated, ds.GetString(0x00280100u), 128);
            sql.AddValues(Image.BitsStored, ds.GetString(0x00280101u), 128);
            sql.AddValues(Image.WindowCenter, ds.GetString(0x00281050u), 128);
            sql.AddValues(Image.WindowWidth, ds.GetString(0x00281051u), 128);
            sql.AddValues(Image.RescaleIntercept, ds.GetString(0x00281052u), 128);
            sql.AddValues(Image.RescaleSlope, ds.GetString(0x00281053u), 128);
            sql.AddValues(Image.RescaleType, ds.GetString(0x00281054u), 128);
            sql.AddValues(Image.SpecificCharacterSet, ds.GetString(DCM.SpecificCharacterSet), 128);
            sql.AddValues(Image.InstanceCreationDate, ds.GetString(0x00080012u), 128);
            sql.AddValues(Image.InstanceCreationTime, ds.GetString(0x00080013u), 128);
            sql.AddValues(Image.InstanceCreatorUID, ds.GetString(0x00080014u), 128);
            sql.AddValues(Image.ContentDate, ds.GetString(0x00080023u), 128);
            sql.AddValues(Image.ContentTime, ds.GetString(0x00080033u), 128);
            sql.AddValues(Image.ScanningSeq, ds.GetString(0x00180020u), 128);
            sql.AddValues(Image.SeqVariant, ds.GetString(0x00180021u), 128);
            sql.AddValues(Image.ScanOptions, ds.GetString(0x00180022u), 128);
            sql.AddValues(Image.MRAcquisitionType, ds.GetString(0x00180023u), 128);
            sql.AddValues(Image.SliceThickness, ds.GetString(0x00180050u), 128);
            sql.AddValues(Image.EchoTime, ds.GetString(0x00180081u), 128);
            sql.AddValues(Image.EchoNumber, ds.GetString(0x00180086u), 128);
            sql.AddValues(Image.AcquisitionNumber, ds.GetString(0x00200012u), 128);
            sql.AddValues(Image.TemporalPositionIdentifier, ds.GetString(0x00200100u), 128);
            sql.AddValues(Image.NumberOfTemporalPositions, ds.GetString(0x00200105u), 128);
            sql.AddValues(Image.PositionReferenceIndicator, ds.GetString(0x00201040u), 128);
            sql.AddValues(Image.SliceLocation, ds.GetString(0x00201041u), 128);
            sql.AddValues(Image.PixelAspectRatio, ds.GetString(0x00280034u), 128);
        }
    }
}
