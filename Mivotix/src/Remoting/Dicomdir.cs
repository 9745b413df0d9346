/*
 * Builds a DICOMDIR for one study from database rows and returns its encoded bytes, reusing a file
 * already at the output path when it was created after a fixed cutoff. GetDicomdir loads and
 * checks the study row, then CreateDicomdir queries series and images through the shared
 * connection and appends PATIENT, STUDY, SERIES and IMAGE records to one directory record sequence
 * in depth-first order. A running byte offset is threaded through the CreateDir* methods; it gives
 * each record's start and fills the next-record and lower-level links once each subtree is
 * written. The dataset is written to the output path and read back as the result.
 */
using System;
using System.IO;
using System.Data;
using System.Collections;

using Mivotix.Trace;
using Mivotix.Dicom.Data;
using SqlClientEx;

namespace Mivotix.Remoting
{

	/// <summary>
	/// One instance keeps one connection and reuses it for every study, series and image query; no
	/// other state survives between calls.
	/// </summary>
	public class Dicomdir
	{
		private SqlConnectionEx _conn;
		/// <summary>
		/// The same encoding both measures records with CalcLength and writes the file, so the
		/// computed offsets match the written bytes; its UID is also put as the meta header
		/// transfer syntax.
		/// </summary>
		private DcmEncodeParam encParam	= DcmDecodeParam.ValueOf("1.2.840.10008.1.2.1");

		public Dicomdir(SqlConnectionEx conn) {
			_conn = conn;
			encParam = DcmDecodeParam.ValueOf("1.2.840.10008.1.2.1");
		}

		/// <summary>
		/// Returns null when no row matches StudyRowId, when the row has no path or storage, when
		/// it has zero images or zero series, or when any step throws; dicomdir is both the cache
		/// path and the output path, while studyPath and Storage only shape file IDs and size
		/// lookups.
		/// </summary>
		public byte[] GetDicomdir(long StudyRowId, string studyPath, string dicomdir, string Storage) {
			try {
				if (File.Exists(dicomdir)) {
					// A file at the output path is returned as is only when its creation time is
					// later than this cutoff; an older file is rebuilt and overwritten.
					DateTime sinceDate = new DateTime(2010, 4, 16);
					DateTime dateTime = File.GetCreationTime(dicomdir);
					if (sinceDate < dateTime) {
						//キャッシュファイルを読み込む
						return File.ReadAllBytes(dicomdir);
					}
				}
				SqlStudy st = new SqlStudy(_conn);
				Mivotix.Data.Table.StudyData key = new Mivotix.Data.Table.StudyData();
				key.StudyRowId = StudyRowId;
				// Only the first row is checked, but the whole array goes to CreateDicomdir, which
				// groups it by patient.
				Mivotix.Data.Table.StudyData[] sts = st.Select(key, "");
				if (sts == null || sts.Length == 0) {
					return null;
				}
				Mivotix.Data.Table.StudyData studyData = sts[0];
				if (studyData.StudyPath == "" || studyData.StudyPath == null) {
					return null;
				}
				if (studyData.Storage == "" || studyData.Storage == null) {
					return null;
				}
				if (studyData.NumberOfImage == 0) {
					return null;
				}
				if (studyData.NumberOfSeries == 0) {
					return null;
				}
				Dataset dicomdirDataSet = CreateDicomdir(sts, studyPath, Storage);
				// FileMode.Create truncates an existing file, so a rebuild replaces the old
				// content whole.
				using (Stream outstream = new System.IO.FileStream(dicomdir, FileMode.Create)) {
					dicomdirDataSet.WriteFile(outstream, encParam);
					outstream.Close();
				}
				dicomdirDataSet = null;
				//キャッシュファイルを読み込む
				return File.ReadAllBytes(dicomdir);
			} catch {
				// Exceptions from the queries, from building records, from a short ImagePath or
				// from writing the file all end here as null.
				return null;
			}
		}
		/// <summary>
		/// True when no image has a non-empty PhotometricInterpretation, and also for an empty
		/// array, so such series get no record; a null value counts as present because null != ""
		/// is true.
		/// </summary>
		private bool IsAllNoImage(Mivotix.Data.Table.ImageData[] ImageList) {
			for (int i = 0; i < ImageList.Length; i++) {
				if (ImageList[i].PhotometricInterpretation != "") {
					return false; 
				}
			}
			return true;
		}
		/// <summary>
		/// Every record goes into the one sequence in the order patient, its studies, each study's
		/// series, each series' images, so len, the running end offset, is also the start of the
		/// next record appended. A level's next-record link is set only after its children, when
		/// len has moved past them.
		/// </summary>
		private Dataset CreateDicomdir(Mivotix.Data.Table.StudyData[] StudyList, string StudyPath, string Storage) {
			Dataset ds = new Dataset();
			Dataset dirInfo = null;
			FileMetaInfo fmi = new FileMetaInfo();
			int ofst=0;
			int len=0;
			int lastRoot=0;
			// The meta header is filled before anything is measured, because fmi.length() feeds
			// the first record offset.
			fmi.PutOB(Tags.FileMetaInformationVersion,	FileMetaInformationVersion);
			fmi.PutUI(Tags.MediaStorageSOPClassUID,		"1.2.840.10008.1.3.10");
			fmi.PutUI(Tags.MediaStorageSOPInstanceUID,		"1.2.752.24.3.1466306563.20070826123858");
			fmi.PutUI(Tags.TransferSyntaxUID,				"1.2.840.10008.1.2.1");
			fmi.PutUI(Tags.ImplementationClassUID,		"1.2.752.24.3.3.25.7");
			fmi.PutSH(Tags.ImplementationVersionName,		"WIMEFSCR_10_20");

			ds.SetFileMetaInfo(fmi);
			// make dicomdir dataset
			ds.PutCS(Tags.FileSetID,			"SOLIDCD");
			// Both root offsets are put now so CalcLength counts their elements; UL values are
			// four bytes whatever they hold, so replacing them later does not change the measured
			// length.
			ds.PutUL(Tags.OffsetOfFirstRootDirectoryRecord,		0);
			ds.PutUL(Tags.OffsetOfLastRootDirectoryRecord,		9999);
			ds.PutUS(Tags.FileSetConsistencyFlag,		0);
			DcmElement root		=ds.PutSQ(Tags.DirectoryRecordSequence);

			// The first PATIENT record starts after the 128-byte preamble, the meta header and the
			// dataset as measured with its sequence still empty.
			len = 128 + ds.CalcLength(encParam) + fmi.length() - 4;
			ds.Remove(Tags.OffsetOfFirstRootDirectoryRecord);
			ds.PutUL(Tags.OffsetOfFirstRootDirectoryRecord, len);

			Mivotix.Data.Table.StudyData[] PatData = GetPatientList(StudyList);

			for (int p=0; p<PatData.Length; ++p) {
				Dataset rt = new Dataset();
				dirInfo = rt;
				// lastRoot keeps the start of the latest PATIENT record; after the loop that is
				// the last root record.
				lastRoot = len;
				// The patient's lower-level link becomes the returned len, which is where its
				// first STUDY record is appended next.
				len = CreateDirPatient(rt, len, PatData[p]);
				root.AddItem(rt);
				Mivotix.Data.Table.StudyData[] StuData =GetStudyList(StudyList, PatData[p]);
				for (int d=0; d<StuData.Length; ++d) {
					Dataset st = new Dataset();
					dirInfo = st;
					len =CreateDirStudy(st, len, StuData[d]);
					root.AddItem(st);
					long StudyRowId = StuData[d].StudyRowId;

					//このStudyに属するSeriesを列挙
					SqlSeries sqlSer = new SqlSeries(_conn);
					Mivotix.Data.Table.SeriesData key = new Mivotix.Data.Table.SeriesData();
					key.StudyRowId = StudyRowId;
					Mivotix.Data.Table.SeriesData[] SerList = sqlSer.Select(key, 0);
					Dataset lastSe = null;
					for (int s=0;s<SerList.Length;++s) {
						long SeriesRowId = SerList[s].SeriesRowId;

						//このSeriesに属するImageを列挙
						SqlImage sqlIm = new SqlImage(_conn);
						Mivotix.Data.Table.ImageData imageKey = new Mivotix.Data.Table.ImageData();
						imageKey.StudyRowId = StudyRowId;
						imageKey.SeriesRowId = SeriesRowId;
						Mivotix.Data.Table.ImageData[] ImageList = sqlIm.Select(imageKey);
						// A skipped series adds nothing to len, so the offsets of later records
						// are unaffected.
						if (IsAllNoImage(ImageList)) {
							continue;
						}
						Dataset se = new Dataset();
						lastSe = se;
						dirInfo = se;
						len = CreateDirSeries(se, len, SerList[s]);
						root.AddItem(se);
						for (int i=0;i<ImageList.Length;++i) {
							Dataset im = new Dataset();
							dirInfo = im;
							len =CreateDirImage(im, len, ImageList[i], StudyPath, Storage);
							root.AddItem(im);
							// The next link is replaced once this record's length is known: it
							// points to the end of this image, where the next image starts, or is
							// 0 for the series' last image; e.g. an image starting at 1000 that
							// measures 300 ends at 1316, which becomes the link.
							im.Remove(Tags.OffsetOfTheNextDirectoryRecord);
							ofst = (i+1)<ImageList.Length ? len : 0;
							im.PutUL(Tags.OffsetOfTheNextDirectoryRecord,	ofst);
						}
						se.Remove(Tags.OffsetOfTheNextDirectoryRecord);
						// The series offset is also set from the last image written. It uses
						// SerList.Length, which still counts any skipped series, so the last
						// series written gets 0 below.
						ofst = (s+1)<SerList.Length ? len : 0;
						se.PutUL(Tags.OffsetOfTheNextDirectoryRecord,	ofst);
					}
					if (lastSe != null) {
						lastSe.Remove(Tags.OffsetOfTheNextDirectoryRecord);
						lastSe.PutUL(Tags.OffsetOfTheNextDirectoryRecord,	0);
					}
					// The study's next link is len after all its series and images, where the next
					// study starts, or 0 for the patient's last study.
					st.Remove(Tags.OffsetOfTheNextDirectoryRecord);
					ofst = (d+1)<StuData.Length ? len : 0;
					st.PutUL(Tags.OffsetOfTheNextDirectoryRecord,	ofst);
				}
				// The patient's next link skips past all its studies' records to where the next
				// PATIENT record will start, or is 0 for the last patient.
				rt.Remove(Tags.OffsetOfTheNextDirectoryRecord);
				ofst = (p+1)<PatData.Length ? len : 0;
				rt.PutUL(Tags.OffsetOfTheNextDirectoryRecord,	ofst);
			}
			// dirInfo holds the last record written at any level. Its lower-level link is forced
			// to 0; the last root record is the last patient record.
			if (dirInfo != null) {
				dirInfo.Remove(Tags.OffsetOfReferencedLowerLevelDirectoryEntity);
				//最後のレコードには必ず0
				dirInfo.PutUL(Tags.OffsetOfReferencedLowerLevelDirectoryEntity,	0);
			}
			// With no patients lastRoot stays 0, and so does the last root offset.
			ds.Remove(Tags.OffsetOfLastRootDirectoryRecord);
			ds.PutUL(Tags.OffsetOfLastRootDirectoryRecord, lastRoot);
			return ds;
		}
		/// <summary>
		/// Collapses runs of adjacent studies sharing PatientID and PatientName, keeping the first
		/// study of each run as the patient's row; studies for A, A, B give two entries, A and B. A
		/// null ID or name starts a new entry for that study and for the next one.
		/// </summary>
		private Mivotix.Data.Table.StudyData[] GetPatientList(Mivotix.Data.Table.StudyData[] StudyList) {
			ArrayList ret = new ArrayList();
			string PatientID = null;
			string PatientName = null;
			for (int i=0; i<StudyList.Length; i++) {
				if (!((PatientID !=null) && (PatientName != null))) {
					PatientID	= StudyList[i].PatientID;
					PatientName = StudyList[i].PatientName;
					ret.Add(StudyList[i]);
				}
				else if (!(PatientID.Equals(StudyList[i].PatientID) &&
					PatientName.Equals(StudyList[i].PatientName))) {
					PatientID	= StudyList[i].PatientID;
					PatientName	= StudyList[i].PatientName;
					ret.Add(StudyList[i]);
				}
			}
			return (Mivotix.Data.Table.StudyData[])ret.ToArray(typeof(Mivotix.Data.Table.StudyData));
		}
		/// <summary>
		/// Returns every study in StudyList, wherever it sits, whose PatientID and PatientName
		/// equal the given row's; string == compares values, and two nulls match.
		/// </summary>
		private Mivotix.Data.Table.StudyData[] GetStudyList(Mivotix.Data.Table.StudyData[] StudyList, Mivotix.Data.Table.StudyData PatientData) {
			ArrayList ret = new ArrayList();
			for (int i=0; i<StudyList.Length; i++) {
				if ((PatientData.PatientID == StudyList[i].PatientID &&
					(PatientData.PatientName == StudyList[i].PatientName)
					)
				) {
					ret.Add(StudyList[i]);
				}
			}
			return (Mivotix.Data.Table.StudyData[])ret.ToArray(typeof(Mivotix.Data.Table.StudyData));
		}

		/// <summary>
		/// Each record-building method takes the offset where the record ends and returns the new
		/// offset. The lower-level link of a patient, study or series points right after this
		/// record, where its first child is written next; an IMAGE record's link is 0.
		/// </summary>
		private int CreateDirPatient(Dataset pt, int len, Mivotix.Data.Table.StudyData PatientData) {
			// The next link starts at 0 and is set by CreateDicomdir after this patient's studies;
			// the lower-level link is put now so its four bytes are counted before its real value
			// is known.
			pt.PutUL(Tags.OffsetOfTheNextDirectoryRecord,	0);
			pt.PutUS(Tags.RecordInUseFlag,					0xffff);
			pt.PutUL(Tags.OffsetOfReferencedLowerLevelDirectoryEntity,		9999);
			pt.PutCS(Tags.DirectoryRecordType,				"PATIENT");
			// The character set is fixed for patient records, while STUDY and SERIES records take
			// theirs from the row.
			pt.PutCS(Tags.SpecificCharacterSet, "ISO 2022 IR 13\\ISO 2022 IR 87");
			pt.PutPN(Tags.PatientName,	PatientData.PatientName);
			pt.PutLO(Tags.PatientID,	PatientData.PatientID);
			pt.PutDA(Tags.PatientBirthDate,	PatientData.PatientBirthDate);
			pt.PutCS(Tags.PatientSex,	PatientData.PatientSex);
			pt.PutCS(Tags.PatientWeight,	PatientData.PatientWeight);
			// Because UL links are fixed width, replacing their values afterward keeps len valid;
			// e.g. len 500 with a measured length of 200 becomes 716.
			len += pt.CalcLength(encParam) + 16;
			pt.Remove(Tags.OffsetOfReferencedLowerLevelDirectoryEntity);
			pt.PutUL(Tags.OffsetOfReferencedLowerLevelDirectoryEntity,		len);
			return len;
		}
		/// <summary>
		/// Same pattern as the patient record; the returned len is where the study's first SERIES
		/// record starts.
		/// </summary>
		private int CreateDirStudy(Dataset st, int len, Mivotix.Data.Table.StudyData studyData) {
			st.PutUL(Tags.OffsetOfTheNextDirectoryRecord,	0);
			st.PutUS(Tags.RecordInUseFlag,					0xffff);
			st.PutUL(Tags.OffsetOfReferencedLowerLevelDirectoryEntity,		9999);
			st.PutCS(Tags.DirectoryRecordType,		"STUDY");
			st.PutCS(Tags.SpecificCharacterSet,		studyData.SpecificCharacterSet);
			st.PutDA(Tags.StudyDate,		studyData.StudyDate);
			st.PutTM(Tags.StudyTime,		studyData.StudyTime);
			st.PutSH(Tags.AccessionNumber,	studyData.AccessionNumber);
			st.PutCS(Tags.Modality,			studyData.Modality);
			st.PutCS(Tags.ModalitiesInStudy,			studyData.ModalitiesInStudy);
			st.PutLO(Tags.StudyDescription,			studyData.StudyDescription);
			st.PutCS(Tags.BodyPartExamined,			studyData.BodyPartExamined);
			st.PutUI(Tags.StudyInstanceUID,	studyData.StudyInstanceUID);
			st.PutSH(Tags.StudyID,			studyData.StudyID);
			st.PutCS(Tags.RefStudyRowId,	studyData.StudyRowId.ToString());
			len += st.CalcLength(encParam) + 16;
			st.Remove(Tags.OffsetOfReferencedLowerLevelDirectoryEntity);
			st.PutUL(Tags.OffsetOfReferencedLowerLevelDirectoryEntity,		len);
			return len;
		}
		/// <summary>
		/// Same pattern again; the returned len is where the series' first IMAGE record starts, and
		/// the row ids are carried as text.
		/// </summary>
		private int CreateDirSeries(Dataset se, int len, Mivotix.Data.Table.SeriesData seriesData) {
			se.PutUL(Tags.OffsetOfTheNextDirectoryRecord,	0);
			se.PutUS(Tags.RecordInUseFlag,					0xffff);
			se.PutUL(Tags.OffsetOfReferencedLowerLevelDirectoryEntity,		9999);
			se.PutCS(Tags.DirectoryRecordType,				"SERIES");
			se.PutCS(Tags.SpecificCharacterSet, seriesData.SpecificCharacterSet);
			se.PutDA(Tags.SeriesDate,	seriesData.SeriesDate);
			se.PutTM(Tags.SeriesTime,	seriesData.SeriesTime);
			se.PutCS(Tags.Modality,		seriesData.Modality);
			se.PutLO(Tags.SeriesDescription,		seriesData.SeriesDescription);
			se.PutUI(Tags.SeriesInstanceUID,seriesData.SeriesInstanceUID);
			se.PutIS(Tags.SeriesNumber,		seriesData.SeriesNumber);
			se.PutCS(Tags.RefStudyRowId,seriesData.StudyRowId.ToString());
			se.PutCS(Tags.RefSeriesRowId,	seriesData.SeriesRowId.ToString());
			se.PutCS(Tags.ConversionType,	seriesData.ConversionType);
			se.PutLO(Tags.ProtocolName,	seriesData.ProtocolName);
			len += se.CalcLength(encParam) + 16;
			se.Remove(Tags.OffsetOfReferencedLowerLevelDirectoryEntity);
			se.PutUL(Tags.OffsetOfReferencedLowerLevelDirectoryEntity,		len);
			return len;
		}

		private int CreateDirImage(Dataset im, int len, Mivotix.Data.Table.ImageData imageData,
			string StudyPath, string Storage)
		{
			// The next link is replaced by CreateDicomdir after this returns, and no lower-level
			// link is computed since images have no children.
			im.PutUL(Tags.OffsetOfTheNextDirectoryRecord,	9999);
			im.PutUS(Tags.RecordInUseFlag,					0xffff);
			im.PutUL(Tags.OffsetOfReferencedLowerLevelDirectoryEntity,		0);
			im.PutCS(Tags.DirectoryRecordType,	"IMAGE");
			string fname = imageData.ImagePath;
			// ReferencedFileID is ImagePath minus its first StudyPath.Length characters, e.g.
			// StudyPath "a\b\" and ImagePath "a\b\s1.dcm" give "s1.dcm"; a path shorter than
			// StudyPath throws, which GetDicomdir turns into null.
			fname = fname.Substring(StudyPath.Length, fname.Length - StudyPath.Length);
			im.PutCS(Tags.ReferencedFileID,		fname);
			im.PutUI(Tags.ReferencedTransferSyntaxInstanceUID,	imageData.TransferSyntaxUID);
			im.PutDA(Tags.ContentDate,			imageData.ContentDate);//0008,0023
			im.PutUI(Tags.ReferencedSOPClassUIDInFile,		imageData.SOPClassUID);
			im.PutUI(Tags.ReferencedSOPInstanceUIDInFile,	imageData.SOPInstanceUID);
			im.PutDA(Tags.AcquisitionDate,		imageData.AcquisitionDate);
			im.PutTM(Tags.AcquisitionTime,		imageData.AcquisitionTime);
			im.PutTM(Tags.ContentTime,			imageData.ContentTime);
			im.PutDS(Tags.EchoTime,				imageData.EchoTime);
			im.PutIS(Tags.EchoNumbers,			imageData.EchoNumber);
			im.PutIS(Tags.AcquisitionNumber,	imageData.AcquisitionNumber);
			im.PutIS(Tags.ImageNumber,			imageData.InstanceNumber);
			im.PutCS(Tags.ImageType,			imageData.ImageType);
			im.PutLO(Tags.ProtocolName,		imageData.ProtocolName);
			im.PutTM(Tags.SeriesTime,			imageData.SeriesTime);
			im.PutDS(Tags.ImagePositionPatient,	imageData.ImagePosition);
			im.PutDS(Tags.ImageOrientationPatient,		imageData.ImageOrientation);
			im.PutIS(Tags.TemporalPositionIdentifier,	imageData.TemporalPositionIdentifier);
			im.PutIS(Tags.NumberOfTemporalPositions,	imageData.NumberOfTemporalPositions);
			im.PutLO(Tags.PositionReferenceIndicator,	imageData.PositionReferenceIndicator);
			im.PutDS(Tags.SliceLocation,			imageData.SliceLocation);
			im.PutDS(Tags.SliceThickness,			imageData.SliceThickness);
			//DICOM以外の情報
			im.PutCS(Tags.RefStudyRowId,		imageData.StudyRowId.ToString());
			im.PutCS(Tags.RefSeriesRowId,		imageData.SeriesRowId.ToString());
			im.PutCS(Tags.RefImageRowId,		imageData.ImageRowId.ToString());
			im.PutLO(Tags.General1,			imageData.General1);
			im.PutLO(Tags.General2,			imageData.General2);
			im.PutLO(Tags.General3,			imageData.General3);
			// A stored size of zero or less is replaced by the length of Storage\ImagePath on
			// disk; when that lookup throws, the stored value is written unchanged.
			int sz = imageData.FileSize;
			if (sz <= 0) {
				try {
					fname = Storage + @"\" + imageData.ImagePath;
					FileInfo f = new FileInfo(fname);
					sz = (int)f.Length;
				} catch {
				}
			}
			im.PutCS(Tags.FileSize, sz.ToString());
			im.PutIS(Tags.NumberOfFrames,			imageData.NumberOfFrames);
			len += im.CalcLength(encParam) + 16;
			return len;
		}

		/// <summary>
		/// OB value for the meta header version element, shared by every call.
		/// </summary>
		private static byte[] FileMetaInformationVersion = new byte[] { 0, 1 };
	}
}
