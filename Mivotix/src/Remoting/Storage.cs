/*
 * Places an incoming DICOM file into configured storage and records it in the database. DoImport
 * and DoStore(string) open the file exclusively, parse it into a Dataset, close it and pass it to
 * DoStore(Dataset, ...); the import copies and keeps the source, the store moves or deletes it.
 * The core method reuses the study's storage or takes the active IMAGES storage, registers study,
 * series and image rows, and puts the file at the image path, re-encoded to RLE for some transfer
 * syntaxes. It then deletes the study folder's dicomdir file, since that no longer lists the new
 * image.
 */
using System;
using System.IO;

using Mivotix.Trace;
using Mivotix.Dicom;
using Mivotix.Dicom.Data;
using Mivotix.Dicom.Util;
using SqlClientEx;

namespace Mivotix.Remoting
{
	public class Storage
	{
		private CfgStorage _cfgStorage;
		private SqlConnectionEx _conn;
		private string _archive="dcm";
		public Storage(SqlConnectionEx conn, CfgStorage cfgStorage) {
			_conn = conn;
			_cfgStorage = cfgStorage;
		}
		private string MakeRandamFileName(Dataset ds) {
			int hash = ds.GetHashCode();
			return DateTime.Now.ToString("yyyyMMddHHmmss_")+hash.ToString()+".dcm";
		}
		/// <summary>
		/// Builds a folder path from an 8-character StudyDate split into year, month and day, e.g.
		/// "YYYYMMDD" becomes "YYYY\MM\DD\".
		/// </summary>
		private string GetDirName(Dataset ds) {
			string studyDate=null;
			string dirName="";
			studyDate = ds.GetString(Tags.StudyDate);		//	0008, 0020
			// A missing StudyDate, or one of any other length, falls back to today's date.
			if (studyDate==null || studyDate.Length != 8) {
				studyDate = string.Format("{0:yyyyMMdd}", DateTime.Today);
			}
			dirName
				= dirName
				+ studyDate.Substring(0,4) + @"\"
				+ studyDate.Substring(4,2) + @"\"
				+ studyDate.Substring(6,2) + @"\"
				;
			return dirName;
		}
		/// <summary>
		/// Returns -1 if resolving or creating the parent directory throws, else 0; callers ignore
		/// the result, so a failure shows up when the file is moved or copied.
		/// </summary>
		private int CreateDir(string fileName) {
			try {
				FileInfo FI = new FileInfo(fileName);
				DirectoryInfo dir = FI.Directory;
				// The parent is created only when no file or directory already has its name;
				// CreateDirectory also builds missing ancestors.
				if (!(File.Exists(dir.FullName) || Directory.Exists(dir.FullName))) {
					Directory.CreateDirectory(dir.FullName);
				}
			} catch {
				return -1;
			}
			return 0;
		}
		/// <summary>
		/// Returns null when the file cannot be opened for exclusive read-write; exceptions from
		/// parsing or storing propagate to the caller.
		/// </summary>
		public Dataset DoImport(string dcmFile, int FixPatientIDLength){
			FileStream fis = null;
			try {
				fis = new System.IO.FileStream(dcmFile, System.IO.FileMode.Open,
					System.IO.FileAccess.ReadWrite, System.IO.FileShare.None);
			} catch {
				return null;
			}
			try {
				Dataset ds = new Dataset();
				ds.ReadFile(fis, false);
				// The stream is closed before DoStore because it was opened with FileShare.None,
				// which would block the later copy or re-encode of the same file.
				fis.Close();
				fis = null;
				// With canMove false the file is copied into storage and the source stays in
				// place.
				return DoStore(ds, dcmFile, null, null, false, FixPatientIDLength);
			} finally {
				if (fis != null) {
					fis.Close();
					fis = null;
				}
			}
		}
		/// <summary>
		/// Same opening rules as DoImport, but canMove is true, so on success the source is moved
		/// or deleted.
		/// </summary>
		public Dataset DoStore(string dcmFile, bool demo, int FixPatientIDLength) {
			FileStream fis = null;
			try {
				fis = new System.IO.FileStream(dcmFile, System.IO.FileMode.Open,
					System.IO.FileAccess.ReadWrite, System.IO.FileShare.None);
			} catch {
				return null;
			}
			try {
				Dataset ds = new Dataset();
				ds.ReadFile(fis, null, Tags.PixelData);
				fis.Close();
				fis = null;
				return DoStore(ds, dcmFile, null, null, true, FixPatientIDLength);
			} catch (Exception e) {
				throw e;
			} finally {
				if (fis != null) {
					fis.Close();
					fis = null;
				}
			}
		}
		/// <summary>
		/// A missing file or a failed delete is ignored, which is why callers check File.Exists
		/// afterward where the result matters.
		/// </summary>
		private void DeleteFile(string fname) {
			try {
				if (File.Exists(fname)) {
					File.Delete(fname);
				}
			} catch {
			}
		}
		/// <summary>
		/// Database rows are written inside one transaction. The transaction commits only after the
		/// file has been placed and, when canMove, the source deleted; without canMove the source
		/// stays where it is. It rolls back on any exception, which is then rethrown.
		/// </summary>
		public Dataset DoStore(Dataset ds, string dcmFile, DcmParser parser, DcmEncodeParam encParam,
			bool canMove, int FixPatientIDLength){
			string orgpath="";
			try {
////////////////////////////////
//選択情報の取得
////////////////////////////////
				int r;
				string transferSyntaxUID= ds.GetString (Tags.TransferSyntaxUID, "");
				string photometricInterpretation= ds.GetString (Tags.PhotometricInterpretation, "");
				string modality= ds.GetString (Tags.Modality, "");
////////////////////////////////
//新規登録
////////////////////////////////
				RegistStudy study = new RegistStudy(_conn,ds,_archive);
				RegistSeries series = new RegistSeries(_conn,ds,_archive);
				RegistImage image=new RegistImage(_conn,ds,_archive);
				study.FixPatientIDLength = FixPatientIDLength;
				string dirName = GetDirName(ds);
				study.DirName	= dirName;
				series.DirName	= dirName;
				image.DirName	= dirName;
				// The size is taken from the source before any re-encoding, so a file stored as
				// RLE records its incoming size.
				image.FileSize	= (int)new FileInfo(dcmFile).Length;
////////////////////////////////
//ストレージが必要であれば登録する
//ストレージから、phisxxxのパスを格納する。
////////////////////////////////
				string storage="";
				string storagePath="";
				// When the study check leaves StudyPath non-empty, the study's recorded storage is
				// reused for the new series and image; otherwise the active IMAGES storage is
				// assigned to all three.
				study.SelectAndCheck(series, image);
				if (study.StudyPath != "") {
					storage = study.Storage;
					storagePath = _cfgStorage.FindStorage(storage) + "\\";
					series.Storage = storage;
					image.Storage = storage;
				}else{
					storage= _cfgStorage.GetActiveStorage("IMAGES");
					if (storage==null) {
						MivotixTrace.LogError("必要なストレージが見つかりません。設定を確認して下さい");
						throw new Exception("Storage Not Found "+modality);
					}
					storagePath = _cfgStorage.FindStorage(storage) + "\\";
					study.Storage = storage;
					series.Storage = storage;
					image.Storage = storage;
				}
////////////////////////////////
//ここから、DB登録までトランザクションをはる
////////////////////////////////
				series.SelectAndCheck(study, image);
				image.SelectAndCheck(study, series);
				_conn.BeginTransaction();
				study.InsertOrUpdate();
				series.InsertOrUpdate();
				image.InsertOrUpdate();
////////////////////////////////
//変換テーブルを読み込み、転送構文が一致しているか調べる
////////////////////////////////
				orgpath = storagePath + image.GetImagePath();
				// The branch is chosen by the file meta transfer syntax: JPEG and the uncompressed
				// syntaxes other than Explicit VR little endian are stored as RLE, Explicit VR little
				// endian and RLE are stored as they are. A syntax not listed, or none, fails the store:
				// the rows roll back and the source stays.
				if (transferSyntaxUID!="") {
					DcmEncoder enc=new DcmEncoder();
					DcmDecoder dec=new DcmDecoder();
					FileMetaInfo fmi=ds.GetFileMetaInfo();
					string srcTransferSyntaxUID=fmi.GetString(Tags.TransferSyntaxUID, "");
					switch (srcTransferSyntaxUID) {
						case UIDs.JPEGBaseline1:
						case UIDs.JPEGExtended24:
						case UIDs.JPEGLossless:
						case UIDs.JPEGLossless14:
						case UIDs.JPEGLSNearLossless:
						case UIDs.JPEGLSLossless:
						{
							//jpegを解凍してから、RLE圧縮する
							DeleteFile(dcmFile+".org.tmp");
							r=dec._dcmdjpeg(dcmFile, dcmFile+".org.tmp");
							//OXを取る。ファイルがなければ異常だから。
							if (File.Exists(dcmFile+".org.tmp") == false || r!=0){
								DeleteFile(dcmFile+".org.tmp");
								MivotixTrace.LogError("JPG解凍 ERROR "+dcmFile);
								throw new Exception("JPG解凍 ERROR");
							}
							//次に、RLEへ変換する
							DeleteFile(dcmFile+".tmp");
							r=enc.crle(dcmFile+".org.tmp", dcmFile+".tmp");
							//OXを取る。ファイルがなければ異常だから。
							if (File.Exists(dcmFile+".tmp") == false || r!=0){
								DeleteFile(dcmFile+".tmp");
								DeleteFile(dcmFile+".org.tmp");
								MivotixTrace.LogError("RLE圧縮 ERROR "+dcmFile);
								throw new Exception("RLE圧縮 ERROR");
							}
							//sxx_ixx.dcmとして移動する
							//org.dcmは以降使わないので消す
							DeleteFile(dcmFile+".org.tmp");
							CreateDir(orgpath);
							// File.Move throws when the target exists, so any earlier file at
							// orgpath is removed first.
							DeleteFile(orgpath);
							File.Move(dcmFile+".tmp", orgpath);
							//OXを取る。ファイルがなければ異常だから。
							if (File.Exists(orgpath) == false){
								DeleteFile(dcmFile+".tmp");
								MivotixTrace.LogError("STORAGE書き込み ERROR "+dcmFile);
								throw new Exception("STORAGE書き込み ERROR");
							}
							break;
						}
						case UIDs.ExplicitVRLittleEndian:
						case UIDs.RLELossless:
						{
							CreateDir(orgpath);
							DeleteFile(orgpath);
							// A move removes the source now; after a copy the source stays, and
							// canMove alone decides whether it is deleted further down.
							if (canMove) File.Move(dcmFile, orgpath); else File.Copy(dcmFile, orgpath);
							break;
						}
						case UIDs.ImplicitVRLittleEndian:
						case UIDs.ExplicitVRLittleEndianDefl:
						case UIDs.ExplicitVRBigEndian:
						{
							//まず、RLEにしてから、
							//sxx_ixx.dcmとして移動する
							DeleteFile(dcmFile+".rle.tmp");
							r=enc.crle(dcmFile, dcmFile+".rle.tmp");
							//OXを取る。ファイルがなければ異常だから。
							if (File.Exists(dcmFile+".rle.tmp") == false || r!=0){
								DeleteFile(dcmFile+".rle.tmp");
								MivotixTrace.LogError("RLE圧縮 ERROR "+dcmFile);
								throw new Exception("RLE圧縮 ERROR");
							}
							CreateDir(orgpath);
							DeleteFile(orgpath);
							File.Move(dcmFile+".rle.tmp",orgpath);
							//OXを取る。ファイルがなければ異常だから。
							if (File.Exists(orgpath) == false){
								DeleteFile(dcmFile+".rle.tmp");
								MivotixTrace.LogError("STORAGE書き込み ERROR "+dcmFile);
								throw new Exception("STORAGE書き込み ERROR");
							}
							break;
						}
						default:
						{
							MivotixTrace.LogError("転送構文 ERROR "+dcmFile);
							throw new Exception("転送構文 ERROR "+srcTransferSyntaxUID);
						}
					}
				} else {
					MivotixTrace.LogError("転送構文 ERROR "+dcmFile);
					throw new Exception("転送構文 ERROR");
				}
////////////////////////////////
//古いdicomdirを削除する。
////////////////////////////////
				string dirPath = storagePath+ study.GetStudyPath() +"dicomdir";
				DeleteFile(dirPath);
////////////////////////////////
//元のdcmを削除する
////////////////////////////////
				if (canMove) DeleteFile(dcmFile);
////////////////////////////////
//ここまで。
////////////////////////////////
				_conn.Commit();
			} catch (Exception e) {
				try {
					// Rollback is also attempted when the failure came before BeginTransaction;
					// its own errors are swallowed so the original exception is what reaches the
					// caller.
					_conn.Rollback();
				} catch {
				}
				throw e;
			}
			return ds;
		}

	}
}
