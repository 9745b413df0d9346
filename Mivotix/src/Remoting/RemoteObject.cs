/*
 * A MarshalByRefObject that exposes server-side work to remote callers: reading and writing files,
 * appending CSV audit rows, issuing numbers from a counter file, returning the tail of trace logs,
 * running SQL through SqlConnectionEx, and querying or printing through DICOM SCU classes. The
 * class holds no fields, so each database or DICOM method opens its own connection or association,
 * does one job and closes it. Multi-frame access is split into LoadMultiFrameInfo, which returns
 * each frame's byte offset and length, and LoadFile(path,pos,len), which can then fetch one frame.
 * Most failures come back as null, -1, 0 or false rather than as exceptions.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Collections;
using System.Text;
using SqlClientEx;
using Mivotix;
using Mivotix.Data;
using Mivotix.Data.Table;
using Mivotix.Dicom.Util;
using Mivotix.Dicom.Data;
using Mivotix.Dicom.Scu;
using System.Diagnostics;

namespace Mivotix.Remoting
{
	/// <summary>
	/// Summary description for RemoteObject.
	/// </summary>
	public class RemoteObject : MarshalByRefObject
	{
		//------------------------------------------------------------------------------------------------
		//constructor
		//------------------------------------------------------------------------------------------------
		public RemoteObject(){}

		//------------------------------------------------------------------------------------------------
		//Public
		//------------------------------------------------------------------------------------------------
		//LoadDicomdir
		//Dicomdirのデータを返し、StudyのためにDicomdirの作成も行う
		public byte[] LoadDicomdir(string[] sqlConnect, long StudyRowId, string studyPath, string dicomdir, string Storage)
		{
			// The connection is built from the caller's array; if Open fails, null is returned
			// before any Dicomdir work starts.
			SqlClientEx.SqlConnectionEx sqlConnectionEx = new SqlConnectionEx(sqlConnect);
			if(!sqlConnectionEx.Open())
			{
				return null;
			}

			// Dicomdir does the query and the build on the open connection, and the connection is
			// closed once the bytes are in hand.
			Dicomdir dir = new Dicomdir(sqlConnectionEx);
			byte[] data = dir.GetDicomdir(StudyRowId, studyPath, dicomdir, Storage);

			sqlConnectionEx.Close();

			return data;
		}

		//-----------------------------------------------------------------------------------------------
		//DataTakeOutLog
		//-----------------------------------------------------------------------------------------------
		public int DataTakeOutLog(string loginID, string Name, string PatientID, string AccNo, string contents)
		{
			string title = "日付,時間,ログインID,ログイン者,患者ID,AccNo,内容";
			string date  = DateTime.Now.ToString("yyyy/MM/dd");
			// The relative path resolves against the process working directory, and the yyyyMM
			// suffix starts a new file each month.
			string fpath = "../log/TAKEOUT_" + DateTime.Now.ToString("yyyyMM") + ".csv";
			// Each value is wrapped in double quotes and joined by commas, in the same order as
			// the header columns.
			string text  = "\"" + date + "\",\"" + DateTime.Now.ToString("HH:mm:ss") + "\",\"" + loginID + "\",\"" + Name + "\",\"" + PatientID + "\",\"" + AccNo + "\",\"" + contents + "\"";

			// Up to three attempts are made. A failure, such as the file being held by another
			// writer, sleeps 100 ms and retries. After three failures the row is dropped, and 0 is
			// still returned.
			for(int n=0; n<3; n++)
			{
				try
				{
					// The check runs again on each retry, so a header is never written twice if
					// another writer created the file in the meantime.
					if(File.Exists(fpath))
						title="";

					// The file is opened in append mode with Shift_JIS, so the header and every
					// row share one encoding.
					using(StreamWriter sw = new StreamWriter(fpath, true, Encoding.GetEncoding("shift_jis")))
					{
						if(title!="") sw.WriteLine(title);
						sw.WriteLine(text);
					}
					break;
				}
				catch
				{
					System.Threading.Thread.Sleep(100);
				}
			}
			return 0;
		}

		/// <summary>アクセスNoを生成</summary>
		/// <param name="path">カウントを記録するパス</param>
		/// <param name="Max">最大アクセスNo。超えると1に戻る</param>
		public int GetAccessionNumber(string path, int Max)
		{
			int i;
			// Up to ten attempts are made. Because the file is opened with FileShare.None,
			// concurrent callers fail to open it, sleep 100 ms and retry, which serializes
			// increments. After ten failures 0 is returned, which lies outside the normal range of
			// 1..Max.
			for(i=0;i<10;i++)
			{
				try
				{
					int accessionNo = 0;
					string accessionNo_str = "";

					// OpenOrCreate creates an empty file on first use, so the first number issued
					// is 1.
					using(FileStream fs = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
					{
						long ln		   = fs.Length;
						byte[] data	   = new byte[ln];
						fs.Read(data, 0, (int)ln);

						accessionNo_str	= System.Text.Encoding.ASCII.GetString(data);
						// TryParse sets accessionNo to 0 when the content is empty or not a
						// number, so a damaged counter restarts at 1.
						int.TryParse(accessionNo_str, out accessionNo);
						accessionNo++;

						// Example: with Max=9999 and a stored value of 9999, the next value is
						// 10000, which exceeds Max, so 1 is returned and stored.
						if(accessionNo>Max) accessionNo = 1;

						accessionNo_str = accessionNo.ToString();
						data = System.Text.Encoding.ASCII.GetBytes(accessionNo_str);

						fs.Seek(0, SeekOrigin.Begin);
						fs.Write(data, 0, data.Length);
						// Truncation is needed when the new text is shorter. Without it, writing
						// "1" over a stored "10" would leave "10" in the file.
						fs.SetLength(data.Length);
					}
					// The using block has already closed the stream, so the new value is on disk
					// before the caller receives it.
					return accessionNo;
				}
				catch
				{
					System.Threading.Thread.Sleep(100);
				}
			}
			return 0;
		}

		/// <summary>指定したログレベルのログファイルの最後のlineMax行を読み込む</summary>
		/// <param name="level">0:ERROR/1:WARNING/2:REPORT/3:DEBUG</param>
		/// <param name="LineMax">最大行数</param>
		/// <returns>ログファイルの内容</returns>
		public ArrayList LoadLogData(int level, int LineMax)
		{
			string filePath = "";

			// A level outside 0-3 leaves filePath empty, and File.Exists("") is false, so null is
			// returned.
			switch(level)
			{
				case 0 : filePath = Mivotix.Trace.MivotixTrace.GetFilePath("ERROR") ;break;
				case 1 : filePath = Mivotix.Trace.MivotixTrace.GetFilePath("WARNING") ;break;
				case 2 : filePath = Mivotix.Trace.MivotixTrace.GetFilePath("REPORT") ;break;
				case 3 : filePath = Mivotix.Trace.MivotixTrace.GetFilePath("DEBUG") ;break;
			}
			if(!File.Exists(filePath)) return null;

			ArrayList logs = new ArrayList();

			using(System.IO.StreamReader sr = new System.IO.StreamReader(filePath))
			{
				// 読み込んだファイルを1行ずつ処理する
				string line;
				// The whole file is read, but only a sliding window of the last LineMax lines is
				// kept. Example: with LineMax=3 and lines a,b,c,d, adding d makes the count 4, so
				// a is removed and b,c,d remain. A LineMax of 0 or less keeps nothing.
				while((line = sr.ReadLine())!=null)
				{
					logs.Add(line);
					if(logs.Count>LineMax) logs.RemoveAt(0);
				} 
			}

			// An empty file, or an empty window, gives null rather than an empty list.
			if(logs.Count==0) return null;

			return logs;
		}

		/// <summary>
		/// GetFiles フォルダ下のファイルを指定したパターンで検索し取得
		/// </summary>
		/// <param name="path">フォルダのパス</param>
		/// <param name="searchPattern">ファイル検索パターン</param>
		/// <returns>ファイルのFullパス</returns>
		public string[] GetFiles(string path, string searchPattern)
		{
			try
			{
				// The search is recursive through all subfolders. Any exception, such as a missing
				// folder or denied access, gives null.
				return System.IO.Directory.GetFiles(path, searchPattern, System.IO.SearchOption.AllDirectories);
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Single fileのMultiframe時の画像位置を戻す
		/// </summary>
		/// <param name="path">XMLファイルのパス</param>
		private Hashtable[] LoadMultiFrameInfoXml(string path)
		{
			// This reads the layout written by SaveMultiFrameInfoXml: child elements named "frame"
			// under the root, each with pos and len attributes. Both values come back boxed as
			// int.
			ArrayList al =new ArrayList();
			try
			{
				byte[] data = System.IO.File.ReadAllBytes(path);
				// An empty file gives an empty array rather than an XML load error.
				if(data==null||data.Length==0)
				{
					return (Hashtable[])al.ToArray(typeof(Hashtable));
				}

				System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
				MemoryStream ms = new MemoryStream(data);
				doc.Load(ms);
				System.Xml.XmlNode root = doc.DocumentElement;

				foreach(System.Xml.XmlNode node in root.ChildNodes)
				{
					if(node.Name.Equals("frame"))
					{
						Hashtable frame = new Hashtable();
						frame["pos"] = GetInt(node, "pos", 0);
						frame["len"] = GetInt(node, "len", 0);
						al.Add(frame);
					}
				}
			}
			catch
			{
				// On a read or parse error, the frames collected up to that point are returned.
				return (Hashtable[])al.ToArray(typeof(Hashtable));
			}

			return (Hashtable[])al.ToArray(typeof(Hashtable));
		}
		/// <summary>
		/// Xml Get integer value,
		/// </summary>
		/// <param name="node">Xml Node</param>
		/// <param name="name">property name</param>
		/// <param name="def">Default value</param>
		/// <returns>value</returns>
		public int GetInt(System.Xml.XmlNode node, string name, int def)
		{
			// The cast throws if the node is not an element. For an element, a missing attribute
			// gives an empty string.
			string str = ((System.Xml.XmlElement)node).GetAttribute(name);
			// A missing or empty attribute returns def.
			if(str==null || str=="") return def;
			int ret = 0;
			// A value that is present but not numeric returns 0, not def. For example, pos="abc"
			// yields 0.
			int.TryParse(str, out ret);
			return ret;
		}
		/// <summary>
		/// マルチフレームの画像情報をファイルに保存
		/// </summary>
		/// <param name="path">ファイルのフルパス</param>
		/// <param name="mfi">マルチフレーム情報</param>
		private void SaveMultiFrameInfoXml(string path, Hashtable[] mfi)
		{
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			System.Xml.XmlDeclaration xmldecl;
			xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
			doc.AppendChild(xmldecl);
			System.Xml.XmlElement root = doc.CreateElement("root");
			doc.AppendChild(root);
			for(int i=0; i<mfi.Length; i++)
			{
				System.Xml.XmlElement frame = doc.CreateElement("frame");
				// Each entry must hold boxed int values under "pos" and "len". Unboxing any other
				// numeric type throws InvalidCastException.
				frame.SetAttribute("pos", ((int)mfi[i]["pos"]).ToString());
				frame.SetAttribute("len", ((int)mfi[i]["len"]).ToString());
				root.AppendChild(frame);
			}
			MemoryStream ms = new MemoryStream();
			doc.Save(ms);
			byte[] data = ms.ToArray();
			// SaveFile creates the parent folder first and overwrites any existing file.
			SaveFile(path, data);
			ms.Dispose();
			ms = null;
		}

		/// <summary>
		/// マルチフレームの画像情報を解析 位置情報を返す
		/// </summary>
		/// <param name="path">ファイルのフルパス</param>
		public Hashtable[] LoadMultiFrameInfo(string path)
		{
			Mivotix.Dicom.Data.Dataset ds = new Dataset();
			ds.ReadFile(path, true);

			ArrayList al =new ArrayList();

			// Element 0 is a header entry that receives the dataset without pixel data under
			// "data". Frame entries start at index 1.
			Hashtable me = new Hashtable();
			al.Add(me);

			DcmElement e = ds.Get(Tag.PixelData);
			// For encapsulated pixel data, fragment 0 is skipped because the DICOM format uses the
			// first item as the Basic Offset Table. Each later fragment is treated as one frame.
			// The +8 matches the size of a DICOM item header, a 4-byte tag plus a 4-byte length.
			if(e is FragmentElement)
			{
				FragmentElement fe = (FragmentElement)e;
				for(int i=0, count=fe.vm(); i<count; i++)
				{
					if(i!=0)
					{
						ByteBuffer bb = fe.GetDataFragment(i);
						Hashtable frame = new Hashtable();
						frame["pos"] = bb.FileSeekPos()+8;
						frame["len"] = bb.length();
						al.Add(frame);
					}
				}
			}
			else
			{
				ByteBuffer bb = ds.GetByteBuffer(Tag.PixelData);
				int frameNo = ds.GetInt(Tag.NumberOfFrames, 1);
				int len = bb.length();
				// For native pixel data, the length is split evenly with integer division.
				// Example: len=1048576 with 4 frames gives onelen=262144, and frame 2 starts at
				// base+12+524288. The +12 matches an explicit-VR OB/OW element header.
				int onelen = len/frameNo;
				int pos = (int)bb.FileSeekPos()+ 12;

				for(int i=0; i<frameNo; i++)
				{
					Hashtable frame = new Hashtable();
					// pos is stored as a long and len as an int, so the values fit the pos and len
					// parameters of LoadFile(path,pos,len).
					frame["pos"] = (long)pos + i * onelen;
					frame["len"] = onelen;
					al.Add(frame);
				}
			}
			// Pixel data is removed before writing, so "data" carries only the other elements and
			// frames are fetched separately by offset.
			ds.Remove(Tag.PixelData);
			MemoryStream bs = new MemoryStream();
			ds.WriteFile(bs, null);
			me["data"] = bs.ToArray();
			bs.Close();
			bs.Dispose();
			bs = null;
			return (Hashtable[])al.ToArray(typeof(Hashtable));
		}

		//-----------------------------------------------------------------------------------------------
		//DeleteStudy
		//-----------------------------------------------------------------------------------------------
		/// <summary>
		/// 指定したStudyを削除
		/// </summary>
		/// <param name="sqlConnect">SQL SERVERの接続情報</param>
		/// <param name="Storage">Dicomファイルの保存場所</param>
		/// <param name="StudyRowId">ローカルのStudyRowId</param>
		/// <param name="IsComplete">Completeか</param>
		public int DeleteStudy(string[] sqlConnect, string Storage, long StudyRowId, bool IsComplete)
		{
			// Returns -1 when the connection fails; otherwise returns DeleteStudy.Delete's result.
			SqlClientEx.SqlConnectionEx sqlConnectionEx = new SqlConnectionEx(sqlConnect);
			if(!sqlConnectionEx.Open())
			{
				return -1;
			}

			DeleteStudy delete = new DeleteStudy(sqlConnectionEx);
			int ret = delete.Delete(Storage, StudyRowId, IsComplete);

			sqlConnectionEx.Close();

			return ret;
		}
		//-----------------------------------------------------------------------------------------------
		//Storageからの画像取得
		//-----------------------------------------------------------------------------------------------
		/// <summary>
		/// ネットワーク越しに画像(SVRまたはDCOM)を得る
		/// </summary>
		/// <param name="path">フルパス</param>
		/// <param name="compress">圧縮フォーマット(RAW,RLE,SVR,JPG,JPL,C01のいずれか)</param>
		/// <returns>Dicomファイルのバイナリイメージ</returns>
		public byte[] LoadStorage(string path, string compress)
		{
			try
			{
				//file check
				if (File.Exists(path))
				{
					// For RAW, the file is decoded into a temporary file whose bytes are returned.
					// Deleting the temp file is best effort.
					if(compress.Equals("RAW"))
					{
						string szTmpFile = Path.GetTempFileName();
						Mivotix.Dicom.Data.DcmDecoder dcmdec = new DcmDecoder();
						dcmdec._dcmdrle(true, path, szTmpFile);
						byte[] data = File.ReadAllBytes(szTmpFile);
						try{File.Delete(szTmpFile);}catch{}
						return data;
					}

					// SVR and RLE return the stored bytes unchanged.
					if(compress.Equals("SVR")) return File.ReadAllBytes(path);
					if(compress.Equals("RLE")) return File.ReadAllBytes(path);
					
					// For JPG, the file is decoded to a temp file and then JPEG-encoded in place
					// on that same file. A nonzero result from either step deletes the temp file
					// and returns null.
					if(compress.Equals("JPG"))
					{
						string szTmpFile = Path.GetTempFileName();
						Mivotix.Dicom.Data.DcmDecoder dcmdec = new DcmDecoder();
						if(dcmdec._dcmdrle(true, path, szTmpFile)!=0)
						{
							try{File.Delete(szTmpFile);}catch{}
							return null;
						}
						Mivotix.Dicom.Data.DcmEncoder dcmenc = new DcmEncoder();
						if(dcmenc.cjpeg(true, szTmpFile, szTmpFile, 0, 0, 0)!=0)
						{
							try{File.Delete(szTmpFile);}catch{}
							return null;
						}
						byte[] data = File.ReadAllBytes(szTmpFile);
						try{File.Delete(szTmpFile);}catch{}
						return data;
					}
					// C01, any other format name, and a missing file all give null. A null
					// compress throws in Equals, and the catch turns that into null.
					if(compress.Equals("C01"))
					{
						return null;
					}

					return null;
				}
				return null;
			}
			catch
			{
				return null;
			}
		}


		//-----------------------------------------------------------------------------------------------
		//Storageへのファイルの保存
		//-----------------------------------------------------------------------------------------------
		/// <summary>
		/// ネットワーク越しに画像を送信する。
		/// </summary>
		/// <param name="sqlConnect">SQL SERVERの接続設定</param>
		/// <param name="storages">接続用パラメタ</param>
		/// <param name="data">Dicomファイルのバイナリ</param>
		/// <param name="FixPatientIDLength">PatientIDの長さを固定化（先頭ゼロをを１８桁になるように）</param>
		public bool StoreDicomFile(string[] sqlConnect, StorageInfo[] storages, byte[] data, int FixPatientIDLength)
		{
			SqlClientEx.SqlConnectionEx conn = new SqlConnectionEx(sqlConnect);
			if(!conn.Open())
			{
				return false;
			}

			// DoStore works on a path, so the received bytes are first written to a fresh temp
			// file.
			string tempFile = Path.GetTempFileName();
			using(FileStream fs = new FileStream(tempFile, FileMode.Create))
			{
				fs.Write(data, 0, data.Length);
			}

			CfgStorage cfg = new CfgStorage(storages);
			Storage storage = new Storage(conn, cfg);
			// Success means DoStore returned a non-null result.
			bool stored = storage.DoStore(tempFile, false , FixPatientIDLength) != null;

			conn.Close();

			return stored;
		}

		//-------------------------------------------------------------------
		//ファイルのロード
		//-------------------------------------------------------------------
		/// <summary>
		/// ネット越しにファイルを得る
		/// </summary>
		/// <param name="path">ファイルのフルパス</param>
		/// <returns>ファイルの中の全データ</returns>
		public byte[] LoadFile(string path)
		{
			try
			{
				// A missing file or any read error gives null.
				if(File.Exists(path))
				{
					return File.ReadAllBytes(path);
				}
				return null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// ネット越しにファイルを得る
		/// </summary>
		/// <param name="path">ファイルのフルパス</param>
		/// <param name="pos">位置</param>
		/// <param name="len">戻す個数</param>
		/// <returns>ファイルの中の全データ</returns>
		public byte[] LoadFile(string path, long pos, int len)
		{
			try
			{
				using(FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
				{
					fs.Seek(pos, SeekOrigin.Begin);
					byte[] data = new byte[len];
					int ln = fs.Read(data, 0, len);
					// Only one Read call is made, so the caller gets exactly len bytes or null. A
					// negative pos or len throws, which the catch turns into null.
					if(ln != len) return null;
					return data;
				}
			}
			catch (System.Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// ネット越しにファイルを保存する
		/// </summary>
		/// <param name="path">ファイルのフルパス</param>
		/// <param name="data">ファイルのモノ</param>
		public int SaveFile(string path, byte[] data)
		{
			try
			{
				// The parent folder is created first. FileMode.Create replaces any existing file.
				CreateDir(path);
				Stream stream = new FileStream(path, FileMode.Create);
				stream.Write(data, 0, data.Length);
				// Dispose flushes and closes the file before 0 is returned.
				stream.Dispose();
				stream = null;
				return 0;
			}
			catch
			{
				return -1;
			}
		}

		public int CopyFile(string src, string dst)
		{
			try
			{
				CreateDir(dst);
				// File.Copy does not overwrite, so an existing dst throws and -1 is returned.
				File.Copy(src, dst);
				return 0;
			}
			catch
			{
				return -1;
			}
		}
		/// <summary>
		///ディレクトリ作成
		/// </summary>
		private int CreateDir(string fileName)
		{
			try
			{
				FileInfo fileinfo		= new FileInfo(fileName);
				DirectoryInfo fldrinfo	= fileinfo.Directory;
				// Creation is skipped when a file or folder with that name already exists.
				// CreateDirectory also creates any missing intermediate folders.
				if(!File.Exists(fldrinfo.FullName) && !Directory.Exists(fldrinfo.FullName))
				{
					Directory.CreateDirectory(fldrinfo.FullName);
				}
			}
			catch{return -1;}
			return 0;
		}
		//-------------------------------------------------------------------
		//SQL Server関連
		//-------------------------------------------------------------------
		/// <summary>
		/// データベースを検索
		/// </summary>
		/// <param name="sqlConnect">SqlServerへの接続文字列</param>
		/// <param name="sql">検索したいSQL文</param>
		/// <param name="limit">戻す個数</param>
		/// <returns>Count/Colmuns/Valuesを持つHashtable</returns>
		public Hashtable ExecuteReaderEx(string[] sqlConnect, string sql, int limit)
		{
			SqlClientEx.SqlConnectionEx conn = new SqlConnectionEx(sqlConnect);
			conn.Open();

			SqlClientEx.SqlCommandEx cmd = new SqlCommandEx(sql, conn);
			// limit is passed straight to SqlCommandEx.ExecuteReaderEx.
			SqlClientEx.SqlDataset ds = cmd.ExecuteReaderEx(limit);

			conn.Close();
			Hashtable ht = new Hashtable();

			// The result is reshaped into a Hashtable for remote callers. Callers must use these
			// keys exactly, including the spelling "Colmuns".
			ht["Count"] = ds.Count;
			ht["Colmuns"] = ds.Colmuns;
			ht["Values"] = ds.Values;
			return ht;
		}

		/// <summary>
		/// SQL文を実行
		/// </summary>
		/// <param name="sqlConnect">SqlServerへの接続文字列</param>
		/// <param name="sql">実行したいSQL文</param>
		public int ExecuteNonQuery(string[] sqlConnect, string sql)
		{
			SqlClientEx.SqlConnectionEx conn = new SqlConnectionEx(sqlConnect);
			conn.Open();

			SqlClientEx.SqlCommandEx cmd = new SqlCommandEx(sql, conn);
			// Returns whatever SqlCommandEx.ExecuteNonQuery returns, after closing the connection.
			int ret = cmd.ExecuteNonQuery();

			conn.Close();

			return ret;
		}

		/// <summary>
		/// 影響のある行数を戻します
		/// </summary>
		/// <param name="sqlConnect">sqlServerへの接続文字列</param>
		/// <param name="sql">実行したいsql</param>
		/// <returns>０以上＝＞影響のある行数／エラーならー１</returns>
		public long ExecuteScalarEx(string[] sqlConnect, string sql)
		{
			SqlClientEx.SqlConnectionEx conn = new SqlConnectionEx(sqlConnect);
			conn.Open();

			SqlClientEx.SqlCommandEx cmd = new SqlCommandEx(sql, conn);
			// Returns whatever SqlCommandEx.ExecuteScalarEx returns, after closing the connection.
			long ret = cmd.ExecuteScalarEx();

			conn.Close();

			return ret;
		}
		//-------------------------------------------------------------------
		//FindSCU
		//-------------------------------------------------------------------
		/// <summary>
		/// FindSCUサービスの提供
		/// </summary>
		/// <param name="sqlConnect">SqlServerへの接続文字列</param>
		/// <param name="SCPTYPE">ScpType(1=Mds/2=Cstore/3=Mfmv)</param>
		/// <param name="CalledHost">CalledHost</param>
		/// <param name="CalledPort">CalledPort</param>
		/// <param name="CalledAET">CalledAET</param>
		/// <param name="CallingAET">CallingAET</param>
		/// <param name="MaxPduLength">MaxPduLength</param>
		/// <param name="PatientID">PatientID</param>
		/// <param name="PatientName">PatientName</param>
		/// <param name="AccessionNumber">AccessionNumber</param>
		/// <param name="fmDateTime">fmDateTime</param>
		/// <param name="toDateTime">toDateTime</param>
		/// <returns>Hashtableの配列</returns>
		public Hashtable[] FindStudy
		(
			string[] sqlConnect, int SCPTYPE, string CalledHost, int CalledPort, string CalledAET, string CallingAET, int MaxPduLength,
			string PatientID, string PatientName, string AccessionNumber, DateTime fmDateTime, DateTime toDateTime
		)
		{
			SqlClientEx.SqlConnectionEx conn = new SqlConnectionEx(sqlConnect);
			// The database is opened first because each remote study is matched against the local
			// Study table.
			if(!conn.Open())
			{
				return null;
			}

			string sql = "";

			FindSCU find_scu = new FindSCU(SCPTYPE);
			find_scu.Host = CalledHost;
			find_scu.Port = CalledPort;
			find_scu.CalledAET = CalledAET;
			find_scu.CallingAET = CallingAET;
			find_scu.MaxPduLength = MaxPduLength;
			// If the association fails, the database connection is closed and null is returned.
			if(!find_scu.Open())
			{
				conn.Close();
				return null;
			}

			Mivotix.Dicom.Data.Dataset[] dss = find_scu.FindStudy(PatientID, PatientName, AccessionNumber, fmDateTime, toDateTime);

			Hashtable[] rets = null;
			if(dss != null)
			{
				rets = new Hashtable[dss.Length];
				for(int i=0; i<rets.Length; i++)
				{
					rets[i] = new Hashtable();
					rets[i]["StudyRowId"]			= (long)0;
					rets[i]["PatientID"]			= dss[i].GetString(Tag.PatientID, "");
					rets[i]["AccessionNumber"]		= dss[i].GetString(Tag.AccessionNumber, "");
					rets[i]["StudyInstanceUID"]		= dss[i].GetString(Tag.StudyInstanceUID, "");
					rets[i]["StudyDescription"]		= dss[i].GetString(Tag.StudyDescription, "");
					rets[i]["StudyID"]				= dss[i].GetString(Tag.StudyID, "");
					rets[i]["StudyDate"]			= dss[i].GetString(Tag.StudyDate, "");
					rets[i]["StudyTime"]			= dss[i].GetString(Tag.StudyTime, "");
					rets[i]["Modality"]				= dss[i].GetString(Tag.Modality, "");
					rets[i]["ModalitiesInStudy"]	= dss[i].GetString(Tag.ModalitiesInStudy, ""); 
					rets[i]["NumberOfSeries"]		= dss[i].GetInt(Tag.NumberOfStudyRelatedSeries, 0);
					rets[i]["NumberOfImage"]		= dss[i].GetInt(Tag.NumberOfStudyRelatedInstances, 0);
					rets[i]["PatientName"]			= dss[i].GetString(Tag.PatientName, "");
					rets[i]["PatientBirthDate"]		= dss[i].GetString(Tag.PatientBirthDate, "");
					rets[i]["PatientSex"]			= dss[i].GetString(Tag.PatientSex, "");
					rets[i]["IsLocalData"]			= false;

					// Single quotes in the UID are doubled so the value stays a valid SQL string
					// literal.
					sql = "select StudyRowId,ModalitiesInStudy from Study where StudyInstanceUID='" + ((string)rets[i]["StudyInstanceUID"]).Replace("'", "''") + "'";
					SqlClientEx.SqlCommandEx cmd = new SqlCommandEx(sql, conn);
					SqlClientEx.SqlDataset ds = cmd.ExecuteReaderEx(0);
					// When a local row exists, its ModalitiesInStudy replaces the remote value,
					// and row 0 supplies StudyRowId.
					if(ds!=null && ds.Count>0)
					{
						rets[i]["StudyRowId"]			= ds.GetLong(Study.StudyRowId, 0);
						rets[i]["ModalitiesInStudy"]	= ds.GetString(Study.ModalitiesInStudy, 0);
						rets[i]["IsLocalData"]			= true;
					}
				}
			}
			// The association is closed even when dss is null, in which case null is returned.
			find_scu.Close(true);

			conn.Close();
			return rets;
		}

		/// <summary>
		/// Study下のSeriesテーブルの値を検索
		/// </summary>
		/// <param name="SCPTYPE">ScpType(1=Mds/2=Cstore/3=Mfmv)</param>
		/// <param name="CalledHost">CalledHost</param>
		/// <param name="CalledPort">CalledPort</param>
		/// <param name="CalledAET">CalledAET</param>
		/// <param name="CallingAET">CallingAET</param>
		/// <param name="MaxPduLength">MaxPduLength</param>
		/// <param name="StudyInstanceUID">StudyInstanceUID</param>
		public Hashtable[] FindSeries
		(
			int SCPTYPE, string CalledHost, int CalledPort, string CalledAET, string CallingAET, int MaxPduLength,
			string StudyInstanceUID
		)
		{
			FindSCU find_scu = new FindSCU(SCPTYPE);
			find_scu.Host = CalledHost;
			find_scu.Port = CalledPort;
			find_scu.CalledAET = CalledAET;
			find_scu.CallingAET = CallingAET;
			find_scu.MaxPduLength = MaxPduLength;
			if(!find_scu.Open())
			{
				return null;
			}

			Mivotix.Dicom.Data.Dataset[] dss = find_scu.FindSeries(StudyInstanceUID);
			// The association is closed right after the query, before conversion. Null is returned
			// on open failure or when the query gives no result.
			find_scu.Close(true);

			if(dss==null) return null;

			Hashtable[] rets = new Hashtable[dss.Length];

			for(int i=0;i<rets.Length;i++)
			{
				rets[i] = new Hashtable();
				rets[i]["SeriesNumber"]			= dss[i].GetString(Tag.SeriesNumber, "");
				rets[i]["SeriesDescription"]	= dss[i].GetString(Tag.SeriesDescription, "");
				rets[i]["SeriesInstanceUID"]	= dss[i].GetString(Tag.SeriesInstanceUID, "");
				rets[i]["NumberOfImage"]		= dss[i].GetInt(Tag.NumberOfSeriesRelatedInstances, 0);
				rets[i]["Modality"]				= dss[i].GetString(Tag.Modality, "");
			}

			return rets;
		}
		/// <summary>
		/// Dcmファイルを更新する
		/// </summary>
		/// <param name="server">WEBサーバの場所</param>
		/// <param name="imageFilePath">更新したDicomファイルの場所</param>
		/// <param name="tags">更新するタグと値</param>
		/// <returns>ゼロ／エラー時１</returns>
		public int DcmModifyFile(string server, string imageFilePath, Mivotix.Dicom.Data.DcmModifyTags tags)
		{
			// The dicomdir one level above the image's folder is deleted, so it no longer lists
			// the file's old contents. Deletion errors are ignored.
			string dicomdir = System.IO.Path.GetDirectoryName(imageFilePath) + @"\..\dicomdir";
			try{if(System.IO.File.Exists(dicomdir))System.IO.File.Delete(dicomdir);}
			catch{}
			Mivotix.Dicom.Data.DcmModify dcm = new DcmModify(tags);
			// The same path is both source and destination, so the file is modified in place.
			return dcm.ModifyToFile(imageFilePath, imageFilePath);
		}

		/// <summary>Dicomファイルの削除</summary>
		/// <param name="server">WEBサーバの場所</param>
		/// <param name="imageFilePath">削除するDicomファイルの場所</param>
		/// <returns>ゼロ／エラー時１</returns>
		public int DcmDeleteFile(string server, string imageFilePath)
		{
			string dicomdir = System.IO.Path.GetDirectoryName(imageFilePath) + @"\..\dicomdir";
			try{if(System.IO.File.Exists(dicomdir))System.IO.File.Delete(dicomdir);}
			catch{}
			// Exceptions from deleting the image propagate to the caller. If the file is missing,
			// 0 is returned anyway.
			if(System.IO.File.Exists(imageFilePath))System.IO.File.Delete(imageFilePath);
			return 0;
		}

		//----------------------------------------------------
		//------------ for XPAC -------------------------
		//----------------------------------------------------
		public string[] GetColorMapList()
		{
			try
			{
				// Lists only the top level of ..\rgb, relative to the working directory. No
				// matches gives null rather than an empty array.
				string[] rgbfiles = System.IO.Directory.GetFiles("..\\rgb\\", "*.RGB", System.IO.SearchOption.TopDirectoryOnly);
				if(rgbfiles==null || rgbfiles.Length==0) return null;
				return rgbfiles;
			}
			catch
			{
				return null;
			}
		}

		public byte[] GetColorMap(string RGB_FileName)
		{
			// This delegates to LoadFile, so the name must be a usable path, such as one returned
			// by GetColorMapList. A missing file gives null.
			return LoadFile(RGB_FileName);
		}

		public int DicomPrint(Mivotix.Dicom.Scu.PrinterInfo printer, byte[][] _imageBoxArray)
		{
			// Each byte array is parsed into a Dataset. Null entries stay null, so image box
			// positions are preserved.
			Mivotix.Dicom.Data.Dataset[] imageBoxArray = new Dataset[_imageBoxArray.Length];
			for(int i=0; i<_imageBoxArray.Length; i++)
			{
				if(_imageBoxArray[i] == null)
				{
					imageBoxArray[i] = null;
				}
				else
				{
					imageBoxArray[i] = new Mivotix.Dicom.Data.Dataset(_imageBoxArray[i]);
				}
			}

			PrintSCU printer_scu = new PrintSCU();
			printer_scu.Host = printer.IP;
			int iPort = 104;
			int.TryParse(printer.PORT, out iPort);
			printer_scu.Port = iPort;
			printer_scu.CalledAET = printer.CalledAET;
			printer_scu.CallingAET = printer.CallingAET;
			// Returns PrintSCU.Print's result unchanged.
			return printer_scu.Print(printer, imageBoxArray);
		}
	}//--------
}//------------
