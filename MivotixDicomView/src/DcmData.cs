/*
 * Holds the viewer's in-memory DICOM catalogue of patients and studies. It fills the catalogue
 * from query datasets, database study rows, local .dcm and DICOMDIR files, and image bytes passed
 * in by the caller. Each collection is kept twice: a private ArrayList that gets changed, and a
 * public array snapshot rebuilt from it after each change. The lookup methods scan only the
 * snapshots. AddDcmInstance is the shared path for single instances: it finds or creates the
 * patient, study, series and image in that order, copies the tags onto the image, and attaches a
 * new image to its series only after its overlay and pixel data load. Clear and the file and byte
 * loaders serialize on the shared _Lock.
 */
using System;
using System.IO;
using System.Collections;
using Mivotix.Data.Table;
using Mivotix.Dicom.Data;
using Mivotix.Remoting;
using System.Windows.Forms;

namespace Mivotix.Dicom.View {
	public class DcmData {
		/// <summary>
		/// Records where an entry came from. The AddPatient and AddStudy overloads for Dataset set
		/// DICOM_SERVER, those for StudyData set SOLID_SERVER, and local file loading passes
		/// LOCAL_IMAGES down to the DICOMDIR reader.
		/// </summary>
		public enum DcmMode {SOLID_SERVER, DICOM_SERVER, LOCAL_IMAGES};

		private GlobalInfo _globalInfo;
		/// <summary>
		/// Monitor taken by Clear, the private file loader, the byte loader and AddMultiFrameInfo,
		/// so a Clear cannot run while one of those loaders is building the tree.
		/// </summary>
		public object _Lock = new Object();
		private ArrayList PatientList = new ArrayList();
		/// <summary>
		/// Snapshot of PatientList that GetPatientData searches. It starts as an empty array rather
		/// than null so lookups work before anything is added.
		/// </summary>
		public DcmDataPatient[] DcmDataPatientList = new DcmDataPatient[0];
		private ArrayList StudyList = new ArrayList();
		/// <summary>
		/// Snapshot of StudyList kept in sorted order by AddStudy. GetStudyData and Clear read this
		/// array, not the list.
		/// </summary>
		public DcmDataStudy[] DcmDataStudyList = new DcmDataStudy[0];

		public DcmData() {
		}

		public DcmData(GlobalInfo globalInfo) {
			this._globalInfo = globalInfo;
		}

		public GlobalInfo globalInfo {
			get { return _globalInfo; }
			// A null assignment is ignored, so once set, the configuration can be replaced but not
			// removed through this property.
			set {
				if (value == null) return;
				_globalInfo = value;
			}
		}

		public void Clear() {
			// Disposes every study in the current snapshot before dropping the references. All
			// four collections are then replaced with fresh empty ones, so existing snapshot
			// arrays held elsewhere keep their old contents.
			lock(_Lock) {
				for (int i=0; i<DcmDataStudyList.Length; i++) DcmDataStudyList[i].Dispose();
				StudyList.Clear();
				DcmDataPatientList = new DcmDataPatient[0];
				DcmDataStudyList = new DcmDataStudy[0];
				PatientList = new ArrayList();
				StudyList = new ArrayList();
			}
		}
		public void Remove(DcmDataStudy std) {
			StudyList.Remove(std);
			// Rebuilds the snapshot so GetStudyData stops finding the removed study.
			DcmDataStudyList = (DcmDataStudy[])StudyList.ToArray(typeof(DcmDataStudy));
		}
		public void AddPatient(DcmDataPatient pat) {
			PatientList.Add(pat);
			// Patients keep insertion order. Nothing here sorts PatientList, and SortPatient only
			// re-copies it.
			DcmDataPatientList = (DcmDataPatient[])PatientList.ToArray(typeof(DcmDataPatient));
		}

		/// <summary>
		/// Adds a patient from a query result only when no patient with the same non-empty
		/// PatientID exists. An existing entry is left unchanged rather than updated.
		/// </summary>
		public void AddPatient(Dataset ds) {
			string PatientID = ds.GetString((uint)DcmTag.PatientID, "");
			DcmDataPatient PatientData = GetPatientData(PatientID);
			// GetPatientData never matches an empty ID, so every dataset without a PatientID adds
			// another patient entry.
			if (PatientData == null) {
				PatientData = new DcmDataPatient();
				PatientData.dcmMode = DcmMode.DICOM_SERVER;
				PatientData.PatientID = ds.GetString((uint)DcmTag.PatientID, "");
				PatientData.PatientName = ds.GetString((uint)DcmTag.PatientName, "");
				PatientData.PatientSex = ds.GetString((uint)DcmTag.PatientSex, "");
				PatientData.PatientBirthday = ds.GetString((uint)DcmTag.PatientBirthDate, "");
				PatientData.PatientAge = ds.GetString((uint)DcmTag.PatientAge, "");
				PatientData.PatientWeight = ds.GetString((uint)DcmTag.PatientWeight, "");
				AddPatient(PatientData);
			}
		}

		/// <summary>
		/// Same find-or-add rule as the Dataset overload, but the fields come from a database study
		/// row and the mode is SOLID_SERVER.
		/// </summary>
		public void AddPatient(StudyData studyData ) {
			string PatientID = studyData.PatientID;
			DcmDataPatient PatientData = GetPatientData(PatientID);
			if (PatientData == null) {
				PatientData = new DcmDataPatient();
				PatientData.dcmMode = DcmMode.SOLID_SERVER;
				PatientData.PatientID = PatientID;
				PatientData.PatientName = studyData.PatientName;
				PatientData.PatientSex = studyData.PatientSex;
				PatientData.PatientBirthday = studyData.PatientBirthDate;
				PatientData.PatientAge = studyData.PatientAge;
				PatientData.PatientWeight = studyData.PatientWeight;
				AddPatient(PatientData);
			}
		}
		public void SortPatient() {
			DcmDataPatientList = (DcmDataPatient[])PatientList.ToArray(typeof(DcmDataPatient));
		}

		public void AddStudy(DcmDataStudy std) {
			StudyList.Add(std);
			// ArrayList.Sort uses the default comparer, so this relies on DcmDataStudy's own
			// comparison and throws if the studies cannot be compared.
			StudyList.Sort();
			DcmDataStudyList = (DcmDataStudy[])StudyList.ToArray(typeof(DcmDataStudy));
		}

		/// <summary>
		/// Finds an existing study by accession number, then by study UID (no row id is passed),
		/// and overwrites its fields from the dataset. A new study object is added and sorted into
		/// the list only after it is filled in.
		/// </summary>
		public void AddStudy(Dataset ds) {
			string AccessionNumber = ds.GetString((uint)DcmTag.AccessionNumber, "");
			string StudyInstanceUID = ds.GetString((uint)DcmTag.StudyInstanceUID, "");
			DcmDataStudy std = GetStudyData(0, AccessionNumber, StudyInstanceUID);
			bool isNew = false;
			if (std == null) {
				std = new DcmDataStudy();
				isNew = true;
			}
			// These assignments run for both new and existing studies, so a repeated query result
			// refreshes the study in place.
			std.dcmData = this;
			std.dcmMode = DcmMode.DICOM_SERVER;
			std.PatientID = ds.GetString((uint)DcmTag.PatientID, "");
			std.AccessionNumber = ds.GetString((uint)DcmTag.AccessionNumber, "");
			std.StudyInstanceUID = ds.GetString((uint)DcmTag.StudyInstanceUID,"");
			std.StudyDescription = ds.GetString((uint)DcmTag.StudyDescription, "");
			std.StudyID = ds.GetString((uint)DcmTag.StudyID, "");
			std.StudyDate = ds.GetString((uint)DcmTag.StudyDate, "");
			std.StudyTime = ds.GetString((uint)DcmTag.StudyTime, "");
			std.Modality = ds.GetString((uint)DcmTag.Modality, "");
			std.ModalitiesInStudy = ds.GetString((uint)DcmTag.ModalitiesInStudy, "");
			std.NumberOfSeries = ds.GetInt((uint)DcmTag.NumberOfSeries, 0);
			std.NumberOfImage = ds.GetInt((uint)DcmTag.NumberOfImages, 0);
			std.InstitutionName = ds.GetString((uint)DcmTag.InstitutionName, "");
			std.OperatorName = ds.GetString((uint)DcmTag.OperatorName, "");
			std.ReferringPhysicianName = ds.GetString((uint)DcmTag.ReferringPhysicianName, "");
			if (isNew) AddStudy(std);
		}

		/// <summary>
		/// Like the Dataset overload, but the lookup can also match on StudyRowId, and the row id
		/// is copied onto the study.
		/// </summary>
		public void AddStudy(StudyData db) {
			DcmDataStudy std = GetStudyData(db.StudyRowId, db.AccessionNumber, db.StudyInstanceUID);
			bool isNew = false;
			if (std == null) {
				std = new DcmDataStudy();
				isNew = true;
			}
			std.dcmData = this;
			std.dcmMode = DcmMode.SOLID_SERVER;
			std.StudyRowId = db.StudyRowId;
			std.PatientID = db.PatientID;
			std.AccessionNumber = db.AccessionNumber;
			std.StudyInstanceUID = db.StudyInstanceUID;
			std.StudyDescription = db.StudyDescription;
			std.StudyID = db.StudyID;
			std.StudyDate = db.StudyDate;
			std.StudyTime = db.StudyTime;
			std.Modality = db.Modality;
			std.ModalitiesInStudy = db.ModalitiesInStudy;
			std.NumberOfSeries = db.NumberOfSeries;
			std.NumberOfImage = db.NumberOfImage;
			std.InstitutionName =db.InstitutionName;
			std.OperatorName = db.OperatorName;
			std.ReferringPhysicianName = db.ReferringPhysicianName;
			if (isNew) AddStudy(std);
		}

		public void SortStudy() {
			DcmDataStudyList = (DcmDataStudy[])StudyList.ToArray(typeof(DcmDataStudy));
		}

		/// <summary>
		/// Loads each existing path and returns the first non-null study produced. Missing paths
		/// are skipped silently, and an empty array returns null.
		/// </summary>
		public DcmDataStudy AddData(string[] fileNames) {
			DcmDataStudy retDataStudy = null;
			for (int i=0; i<fileNames.Length; i++) {
				if (File.Exists(fileNames[i])) {
					DcmDataStudy dataStudy = AddData(fileNames[i], DcmMode.LOCAL_IMAGES);
					if (dataStudy != null && retDataStudy == null) retDataStudy = dataStudy;
				}
			}
			return retDataStudy;
		}
		public DcmDataStudy AddData(string fileNames) {
			// Wraps the single path in a one-element array so the same loop handles it.
			string[] fileName = {fileNames};
			return AddData(fileName);
		}

		/// <summary>
		/// Dispatches on the file name. A file named dicomdir in any letter case goes to the
		/// directory reader. A .dcm extension is parsed as one instance. Any other file yields
		/// null.
		/// </summary>
		private DcmDataStudy AddData(string fileName, DcmMode dcmMode) {
			StudyData studyData = new StudyData();
			lock (_Lock) {
				try {
					if (Path.GetFileName(fileName).ToLower().Equals("dicomdir")) {
						// The directory path gets a trailing backslash before it is handed to the
						// reader.
						string dirPath = Path.GetDirectoryName(fileName)+ "\\";
						byte[] dirData = File.ReadAllBytes(fileName);
						DcmDirReader dirReader = new DcmDirReader();
						DcmDataStudy dataStudy = dirReader.AddDicomdir(this, studyData, dirPath, dirData, dcmMode);
						return dataStudy;
					} else {
						string ext = Path.GetExtension(fileName).ToLower();
						if (ext.Equals(".dcm")) {
							Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);

							try {
								// Local files get study row id 0, so study matching falls back to
								// accession number or study UID. The path is stored as the image's
								// file path.
								DcmDataImage dataImage = AddDcmInstance(DicomRead(stream), 0, studyData.Server, fileName, null);
								if (dataImage != null) return dataImage.dcmDataStudy;
							} finally {
								if (stream != null) stream.Dispose();
							}
						}
					}
				} catch (Exception e) {
					// Any failure is shown to the user and the method falls through to return
					// null, so one bad file does not stop the rest of a multi-file load.
					MessageBox.Show(e.ToString(), "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			return null;
		}

		/// <summary>
		/// Parses instance bytes fetched for an image that already exists and reuses that image's
		/// row id, server and file path. It returns true only when AddDcmInstance produced an
		/// image. Errors are shown in a message box and give false.
		/// </summary>
		public bool AddData(DcmDataImage img, byte[] data) {
			lock (_Lock) {
				try {
					MemoryStream stream = new MemoryStream(data);
					try {
						Dataset ds = DicomRead(stream);
						if (AddDcmInstance(ds, img.StudyRowId, img.Server, img.ImageFilePath, null) == null) return false;
						return true;
					} finally {
						if (stream != null) stream.Dispose();
					}
				} catch (Exception e) {
					MessageBox.Show(e.ToString());
					return false;
				}
			}
		}

		/// <summary>
		/// Needs at least two entries. The first entry's "data" value holds the bytes to parse, and
		/// the whole array goes on to SetPixelData. A missing key, wrong type or any other
		/// exception gives false without a message.
		/// </summary>
		public bool AddMultiFrameInfo(DcmDataImage img, Hashtable[] info) {
			lock (_Lock) {
				try {
					if (info == null || info.Length <= 1) return false;
					byte[] data = (byte[])info[0]["data"];
					MemoryStream stream = new MemoryStream(data);

					try {
						Dataset ds = DicomRead(stream);
						if (AddDcmInstance(ds, img.StudyRowId, img.Server, img.ImageFilePath, info) == null) return false;
						return true;
					} finally {
						if (stream != null) stream.Dispose();
					}
				} catch {
					return false;
				}
			}
		}

		/// <summary>
		/// Builds the study tree from DICOMDIR bytes, then copies the storage, study path and key
		/// image path from the database row onto the returned study. Unlike the file loader, this
		/// overload does not take _Lock itself.
		/// </summary>
		public DcmDataStudy AddData(StudyData studyData, string dirPath, byte[] dirData, long StudyRowId, DcmMode dcmMode) {
			DcmDirReader dirReader = new DcmDirReader();
			DcmDataStudy dataStudy = dirReader.AddDicomdir(this, studyData, dirPath, dirData, dcmMode);
			dataStudy.Storage = studyData.Storage;
			dataStudy.StudyPath = studyData.StudyPath;
			dataStudy.KeyImagePath = studyData.KeyImagePath;
			return dataStudy;
		}

		public DcmDataStudy LoadDicomdir(StudyData studyData) {
			RemoteClient client = new RemoteClient(_globalInfo.SqlConnect, _globalInfo.UseRemoting);	// server
			// Resolves the storage name to a base directory. The study folder is that base plus a
			// backslash plus StudyPath, and the dicomdir name is appended directly to it.
			string basePath = _globalInfo.cfgStorage.FindStorage(studyData.Storage);
			string dirPath = basePath+"\\"+studyData.StudyPath;
			byte[] dirData = client.LoadDicomdir(studyData.Server, studyData.StudyRowId, studyData.StudyPath, dirPath+"dicomdir", basePath);		//server
			// A null result from the server means nothing is loaded and no catalogue entries are
			// created.
			if (dirData == null) return null;
			DcmDataStudy dataStudy = AddData(studyData, dirPath, dirData, studyData.StudyRowId, DcmMode.SOLID_SERVER);
			return dataStudy;
		}

		public DcmDataStudy LoadDicomdir(long StudyRowId) {
			RemoteClient client = new RemoteClient(_globalInfo.SqlConnect, _globalInfo.UseRemoting);	// server
			StudyData[] dbStudyList;
			StudyData dbStudy = new StudyData();
			SqlStudy sqlStudy = new SqlStudy(client);
			dbStudy.StudyRowId = StudyRowId;
			// Queries by row id only and uses the first row returned. An empty or null result
			// gives null.
			dbStudyList = sqlStudy.Select(dbStudy, "");
			if (dbStudyList == null || dbStudyList.Length == 0) return null;
			return LoadDicomdir(dbStudyList[0]);
		}

		/// <summary>
		/// Builds or updates the patient, study, series and image for one parsed instance,
		/// returning the image or null. A null dataset, an instance with the excluded SOP class
		/// UID, or a failed overlay or pixel load all yield null.
		/// </summary>
		private DcmDataImage AddDcmInstance(Dataset ds, long StudyRowId, string Server, string ImageFilePath, Hashtable[] MultiFrameInfo) {
			if (ds == null) return null;
			string PatientID = ds.GetString((uint)DcmTag.PatientID, "");
			string AccessionNumber = ds.GetString((uint)DcmTag.AccessionNumber, "");
			string StudyInstanceUID = ds.GetString((uint)DcmTag.StudyInstanceUID,"");
			string SeriesInstanceUID = ds.GetString((uint)DcmTag.SeriesInstanceUID,"");
			string SOPInstanceUID = ds.GetString((uint)DcmTag.SOPInstanceUID, "");
			string SOPClassUID = ds.GetString((uint)DcmTag.SOPClassUID, "");
			if (SOPClassUID.Equals("1.2.840.10008.5.1.4.1.1.88.33")) return null;

			DcmDataPatient PatientData = GetPatientData(PatientID);
			// A patient first seen here gets no dcmMode or weight, unlike the AddPatient
			// overloads.
			if (PatientData == null) {
				PatientData = new DcmDataPatient();
				PatientData.PatientID = PatientID;
				PatientData.PatientName = ds.GetString((uint)DcmTag.PatientName, "");
				PatientData.PatientSex = ds.GetString((uint)DcmTag.PatientSex, "");
				PatientData.PatientBirthday = ds.GetString((uint)DcmTag.PatientBirthDate, "");
				PatientData.PatientAge = ds.GetString((uint)DcmTag.PatientAge, "");
				AddPatient(PatientData);
			}

			DcmDataStudy StudyData = GetStudyData(StudyRowId, AccessionNumber, StudyInstanceUID);
			// A study first seen here is linked to its patient and sorted into StudyList through
			// AddStudy. For an existing study only the institution, operator and referring
			// physician are refreshed.
			if (StudyData == null) {
				StudyData = new DcmDataStudy();
				StudyData.dcmDataPatient = PatientData;
				StudyData.StudyRowId = StudyRowId;
				StudyData.dcmData = this;
				StudyData.PatientID = PatientID;
				StudyData.AccessionNumber = AccessionNumber;
				StudyData.StudyInstanceUID = StudyInstanceUID;
				StudyData.StudyDescription = ds.GetString((uint)DcmTag.StudyDescription, "");
				StudyData.Modality = ds.GetString((uint)DcmTag.Modality, "");
				StudyData.StudyDate = ds.GetString((uint)DcmTag.StudyDate, "");
				StudyData.StudyTime = ds.GetString((uint)DcmTag.StudyTime, "");
				StudyData.InstitutionName = ds.GetString((uint)DcmTag.InstitutionName, "");
				StudyData.OperatorName = ds.GetString((uint)DcmTag.OperatorName, "");
				StudyData.ReferringPhysicianName = ds.GetString((uint)DcmTag.ReferringPhysicianName, "");
				AddStudy(StudyData);
			} else {
				StudyData.InstitutionName = ds.GetString((uint)DcmTag.InstitutionName, "");
				StudyData.OperatorName = ds.GetString((uint)DcmTag.OperatorName, "");
				StudyData.ReferringPhysicianName = ds.GetString((uint)DcmTag.ReferringPhysicianName, "");
			}

			// Series are matched by SeriesInstanceUID within this study, because row id 0 is
			// passed.
			DcmDataSeries SeriesData = GetSeriesData(StudyData, 0, SeriesInstanceUID);
			if (SeriesData == null) {
				SeriesData = new DcmDataSeries();
				SeriesData.StudyRowId = StudyRowId;
				SeriesData.dcmData = this;
				SeriesData.dcmDataStudy = StudyData;
				SeriesData.AccessionNumber = AccessionNumber;
				SeriesData.StudyInstanceUID = StudyInstanceUID;
				SeriesData.SeriesInstanceUID = SeriesInstanceUID;
				SeriesData.ProtocolName = ds.GetString((uint)DcmTag.ProtocolName, "");
				SeriesData.ConversionType = ds.GetString((uint)DcmTag.ConversionType, "");
				SeriesData.SeriesDescription = ds.GetString((uint)DcmTag.SeriesDescription, "");
				SeriesData.BodyPartExamined = ds.GetString((uint)DcmTag.BodyPartExamined, "");
				SeriesData.Modality = ds.GetString((uint)DcmTag.Modality, "");
				SeriesData.SeriesNumber = ds.GetString((uint)DcmTag.SeriesNumber, "");
				SeriesData.SOPInstanceUIDofThumbnail = "";
				StudyData.AddSeries(SeriesData);
			} else {
				SeriesData.BodyPartExamined = ds.GetString((uint)DcmTag.BodyPartExamined, "");
			}

			// An existing image with the same SOP instance UID is reused and all its tag fields
			// below are overwritten. isNew decides whether it still has to be attached to the
			// series.
			DcmDataImage ImageData = GetImageData(SeriesData, 0, SOPInstanceUID);
			bool isNew = false;
			if (ImageData == null) {
				ImageData = new DcmDataImage();
				isNew = true;
			}
			ImageData.StudyRowId = StudyRowId;
			ImageData.dcmData = this;
			ImageData.dcmDataStudy = StudyData;
			ImageData.dcmDataSeries = SeriesData;
			ImageData.AccessionNumber = AccessionNumber;
			ImageData.StudyInstanceUID = StudyInstanceUID;
			ImageData.SeriesInstanceUID = SeriesInstanceUID;
			ImageData.SOPInstanceUID = SOPInstanceUID;
			ImageData.EchoTime = ds.GetString((uint)DcmTag.EchoTime, "");
			ImageData.EchoNumber = ds.GetInt((uint)DcmTag.EchoNumber, 0);
			/////////////////
			ImageData.AcquisitionNumber = ds.GetInt((uint)DcmTag.AcquisitionNumber, 0);
			ImageData.TemporalPositionIdentifier = ds.GetInt((uint)DcmTag.TemporalPositionIdentifier, 0);
			ImageData.NumberOfTemporalPositions = ds.GetInt((uint)DcmTag.NumberOfTemporalPositions, 0);
			/////////////////
			ImageData.PositionReferenceIndicator = ds.GetString((uint)DcmTag.PositionReferenceIndicator, "");
			ImageData.SliceLocation = ds.GetFloat((uint)DcmTag.SliceLocation, 0);
			ImageData.SOPClassUID = ds.GetString((uint)DcmTag.SOPClassUID, "");
			ImageData.ImageType = ds.GetString((uint)DcmTag.ImageType, "");
			ImageData.ProtocolName = ds.GetString((uint)DcmTag.ProtocolName, "");
			// Defaults to 1 when the tag is absent, so single-frame images report one frame.
			ImageData.NumberOfFrames = ds.GetInt((uint)DcmTag.NumberOfFrames, 1);
			ImageData.AcquisitionDate = ds.GetString((uint)DcmTag.AcquisitionDate, "");
			ImageData.AcquisitionTime = ds.GetString((uint)DcmTag.AcquisitionTime, "");
			ImageData.InstanceNumber = ds.GetString((uint)DcmTag.InstanceNumber, "");
			ImageData.ImagePosition = ds.GetFloats((uint)DcmTag.ImagePosition);
			ImageData.ImageOrientation = ds.GetFloats((uint)DcmTag.ImageOrientation);
			ImageData.FrameOfReferenceUID = ds.GetString((uint)DcmTag.FrameOfReferenceUID, "");
			ImageData.SamplesPerPixel = ds.GetInt((uint)DcmTag.SamplesPerPixel, 0);
			ImageData.PhotometricInterpretation = ds.GetString((uint)DcmTag.PhotometricInterpretation, "");
			ImageData.PlanarConfiguration = ds.GetInt((uint)DcmTag.PlanarConfiguration, 0);
			ImageData.Rows = ds.GetInt((uint)DcmTag.Rows, 0);
			ImageData.Columns = ds.GetInt((uint)DcmTag.Columns, 0);
			// Keeps the stored dimensions separately from Rows and Columns.
			ImageData.RowsOrg = ImageData.Rows;
			ImageData.ColumnsOrg = ImageData.Columns;
			ImageData.PixelSpacing = ds.GetFloats((uint)DcmTag.PixelSpacing);
			ImageData.BitsAllocated = ds.GetInt((uint)DcmTag.BitsAllocated, 0);
			ImageData.BitsStored = ds.GetInt((uint)DcmTag.BitsStored, 0);
			ImageData.HighBit = ds.GetInt((uint)DcmTag.HighBit, 0);
			////// for original Image DICOM Format
			if (!ds.Contains((uint)DcmTag.SliceLocation) && ImageData.ImagePosition != null && ImageData.ImagePosition.Length == 3) {
				// Without a SliceLocation tag, the z coordinate of a three-value ImagePosition is
				// used. For example, a position of (-120, -95, 42.5) gives a slice location of
				// 42.5.
				ImageData.SliceLocation = ImageData.ImagePosition[2];
			}
			/////////////////////////////////////
			if (this.globalInfo != null) ImageData.CR_WWWL = this.globalInfo.cfgSystem.CR_WWWL;
			/// CineRate 요구사항 없을때 Defalut 값이 CineRate 와 FrameTime 이 없는 경우 즉 0 인 경우.. 
			ImageData.CineRate = ds.GetInt((uint)DcmTag.RecommendedDisplayFrameRate, 0);
			// Frame rate precedence: the recommended display frame rate, then the cine rate, then
			// one derived from the frame time, then 15. For example, a frame time of 40 ms gives
			// 1000/40 + 0.5 = 25.5.
			if (ImageData.CineRate <= 0) {
				ImageData.CineRate = ds.GetInt((uint)DcmTag.CineRate, 0);
				if (ImageData.CineRate<=0) {
					float display_frame_time = ds.GetFloat((uint)DcmTag.FrameTime, 0);	////Tag(0018,1063)  frame time in miliseconds
					if (display_frame_time != 0) {
						ImageData.CineRate = 1000/display_frame_time + 0.5f;
					}
				}
				if (ImageData.CineRate<=0) ImageData.CineRate = 15;		// defalut
			}
			//////////////////
			Dicom.Data.FileMetaInfo fileMetaInfo = ds.GetFileMetaInfo();
			if (fileMetaInfo != null) {
				ImageData.TransferSyntaxUID = fileMetaInfo.GetString((uint)DcmTag.TransferSyntaxUID, "");
			} else {
				ImageData.TransferSyntaxUID = "";
			}
			//////////////////
			if (!ds.Contains((uint)DcmTag.WindowCenter) || !ds.Contains((uint)DcmTag.WindowWidth)) {
				ImageData.WindowWidthOrg = (float)Math.Pow(2, (double)ImageData.BitsStored);
				ImageData.WindowCenterOrg = ImageData.WindowWidthOrg/2;
			} else {
				ImageData.WindowCenterOrg = ds.GetFloat((uint)DcmTag.WindowCenter, 0);
				ImageData.WindowWidthOrg = ds.GetFloat((uint)DcmTag.WindowWidth, 0);
			}
			// Only an image whose current window is still 0/0 takes the file's values. A reused
			// image keeps whatever window it already has.
			if (ImageData.WindowCenter == 0 && ImageData.WindowWidth == 0) {
				ImageData.WindowCenter = ImageData.WindowCenterOrg;
				ImageData.WindowWidth = ImageData.WindowWidthOrg;
			}
			// Defaults to 1 when the tag is absent, and the rescale slope defaults to 1 so an
			// absent slope leaves values unscaled.
			ImageData.PixelRepresentation = ds.GetInt((uint)DcmTag.PixelRepresentation, 1);
			ImageData.RescaleIntercept = ds.GetFloat((uint)DcmTag.RescaleIntercept, 0);
			ImageData.RescaleSlope = ds.GetFloat((uint)DcmTag.RescaleSlope, 1);
			ImageData.RescaleType = ds.GetString((uint)DcmTag.RescaleType, "");
			ImageData.SliceThickness = ds.GetFloat((uint)DcmTag.SliceThickness, 0);
			ImageData.ReconstructionDiameter = ds.GetFloat((uint)DcmTag.ReconstructionDiameter, 0);
			ImageData.SpacingBetweenSlices = ds.GetFloat((uint)DcmTag.SpacingBetweenSlices, 0);
			// Slice spacing minus thickness. For example, spacing 5 and thickness 3 give 2. If
			// spacing is absent it reads as 0, so thickness 3 gives -3.
			ImageData.GAP = ImageData.SpacingBetweenSlices - ImageData.SliceThickness;
			ImageData.FlipAngle = ds.GetFloat((uint)DcmTag.FlipAngle, 0);
			ImageData.RepetitionTime = ds.GetString((uint)DcmTag.RepetitionTime, "");
			ImageData.ExposureTime = ds.GetInt((uint)DcmTag.ExposureTime, 0);
			ImageData.XRayTubeCurrent = ds.GetInt((uint)DcmTag.XRayTubeCurrent, 0);
			ImageData.Exposure = ds.GetInt((uint)DcmTag.Exposure, 0);
			ImageData.KVP = ds.GetFloat((uint)DcmTag.KVP, 0);
			ImageData.DerivationDescription = ds.GetString((uint)DcmTag.DerivationDescription, "");
			ImageData.ReferringPhysicianName = ds.GetString((uint)DcmTag.ReferringPhysicianName, "");
			ImageData.OperatorName = ds.GetString((uint)DcmTag.OperatorName, "");
			double [] revolutionTime = ds.GetDoubles((uint)DcmTag.RevolutionTime);
			if (revolutionTime != null && revolutionTime.Length > 0) {
				ImageData.RevolutionTime = revolutionTime[0];
			}
			ImageData.ReceiveCoilName = ds.GetString((uint)DcmTag.ReceiveCoilName, "");
			ImageData.AcquisitionMatrix = ds.GetInts((uint)DcmTag.AcquisitionMatrix);
			// Server and file path are kept from the first load. A reused image is never
			// re-pointed at a new source.
			if (ImageData.Server == null) ImageData.Server = Server;
			if (ImageData.ImageFilePath == null) ImageData.ImageFilePath = ImageFilePath;

			///////////////////////////////////
			if (!ImageData.SetOverlayData(ds)) return null;
			if (!ImageData.SetPixelData(ds, MultiFrameInfo)) return null;
			///////////////////////////////////
			if (!ds.Contains((uint)DcmTag.WindowCenter) || !ds.Contains((uint)DcmTag.WindowWidth)) {
				// Marks images whose window came from the bit-depth fallback above rather than
				// from the file.
				ImageData.NeedCalcWWWC = true;
			}
			if (isNew) SeriesData.AddImage(ImageData);
			// Set only after every step succeeded, so a status of 1 means this method finished for
			// the image.
			ImageData.LoadStatus = 1;
			return ImageData;
		}

		public DcmDataPatient GetPatientData(string PatientID) {
			DcmDataPatient PatientData;
			for (int i=0; i<DcmDataPatientList.Length; i++) {
				PatientData = DcmDataPatientList[i];
				// A stored patient with an empty ID never matches, so empty IDs never merge
				// patients.
				if (PatientData.PatientID !="" && PatientID == PatientData.PatientID) {
					return PatientData;
				}
			}
			return null;
		}

		public DcmDataStudy GetStudyData(long StudyRowId, string AccessionNumber, string StudyInstanceUID) {
			DcmDataStudy StudyData;
			for (int i=0; i<DcmDataStudyList.Length; i++) {
				StudyData = DcmDataStudyList[i];
				// Each stored study is tested by the first key both sides have. If both row ids
				// are non-zero, only row ids are compared. Otherwise, if both accession numbers
				// are non-empty, only they are compared. Otherwise the study UIDs are compared.
				// For example, incoming row 7 against stored row 5 fails even if the accession
				// numbers match.
				if (StudyRowId != 0 && StudyData.StudyRowId !=0) {
					if (StudyRowId == StudyData.StudyRowId) {
						return StudyData;
					}
				} else if (AccessionNumber != null && AccessionNumber != "" && StudyData.AccessionNumber !=null && StudyData.AccessionNumber != "") {
					if (AccessionNumber == StudyData.AccessionNumber) {
						return StudyData;
					}
				} else if (StudyInstanceUID != null && StudyInstanceUID != "" && StudyData.StudyInstanceUID !=null && StudyData.StudyInstanceUID != "") {
					if (StudyInstanceUID == StudyData.StudyInstanceUID) {
						return StudyData;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first study in sorted order, or null when there are none.
		/// </summary>
		public DcmDataStudy GetStudyData() {
			if (DcmDataStudyList.Length == 0) return null;
			return DcmDataStudyList[0];
		}

		public DcmDataSeries GetSeriesData(DcmDataStudy std, long SeriesRowId, string SeriesInstanceUID) {
			DcmDataSeries[] dcmDataList = std.DcmDataSeriesList;
			int len = dcmDataList.Length;
			// Row id 0 means match on the UID. Any other value matches on SeriesRowId alone.
			if (SeriesRowId == 0) {
				for (int i=0; i<len; i++) {
					// Calls Equals on the stored UID, so every series in the list is expected to
					// have a non-null SeriesInstanceUID.
					if (dcmDataList[i].SeriesInstanceUID.Equals(SeriesInstanceUID)) {
						return dcmDataList[i];
					}
				}
			} else {
				for (int i=0; i<len; i++) {
					if (dcmDataList[i].SeriesRowId == SeriesRowId) {
						return dcmDataList[i];
					}
				}
			}
			return null;
		}

		public DcmDataImage GetImageData(DcmDataSeries ser, long ImageRowId, string SOPInstanceUID) {
			DcmDataImage[] dcmDataList = ser.DcmDataImageList;
			int len = dcmDataList.Length;
			// Row id 0 means match on the SOP instance UID. Any other value matches on ImageRowId
			// alone, mirroring GetSeriesData.
			if (ImageRowId == 0) {
				for (int i=0; i<len; i++) {
					if (dcmDataList[i].SOPInstanceUID.Equals(SOPInstanceUID)) {
						return dcmDataList[i];
					}
				}
			} else {
				for (int i=0; i<len; i++) {
					if (dcmDataList[i].ImageRowId == ImageRowId) {
						return dcmDataList[i];
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Parses the whole stream into a new Dataset. Parse errors propagate to the caller's
		/// catch, and the caller disposes the stream.
		/// </summary>
		private Dataset DicomRead(Stream ifs) {
			Dataset ds = new Dataset();
			ds.ReadFile(ifs, false);
			return ds;
		}
	}
}
