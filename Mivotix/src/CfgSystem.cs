/*
 * Holds system-wide settings read from one XML file, ..\etc\CfgSystem.xml, through RemoteClient:
 * database connection values, option flags, general limits, the temp directory, and colored lists
 * of modalities, report statuses, priorities and annotation tags. Load pushes each item element
 * into an ArrayList through the Add methods and, once the whole file has been read, copies every
 * list into the matching public array. Save serializes from those arrays, while the Find and Get
 * methods search the ArrayLists. DoStart and IsExit share ProcessId to write and test a marker
 * file under TmpDir\pid. SqlConnect turns the database fields into a type-code and
 * connection-string pair. ModalityInfo, RepStatus, RepPriority, AnnotationItem and KeyAssignItem
 * are the plain entry types for these lists.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using System.Diagnostics;
using Mivotix.Remoting;
using SqlClientEx;
using Mivotix;

namespace Mivotix
{
	/// <summary>
	///   global info
	/// </summary>
	public class CfgSystem : CfgBase
	{

		// 環境
		// database
		public SqlConnectionEx.SQLTYPE DBType;
		public string DBhost = "localhost";
		public string DBname = "Solid";
		public string DBuser = "sa";
		public string DBpass = "<db-password>";
		public bool DBDemo = false;

		/// <summary>
		/// Stays 0 until DoStart stores the current process id, so IsExit called earlier looks for
		/// a file ending in ".0".
		/// </summary>
		private int ProcessId = 0;
		public int CR_WWWL = 0;

		// オプション
		public bool Reporting   = false;
		public bool ExportCD    = false;
		public bool DualReport  = false;
		public bool TumorCheck  = false;
		public bool RemoteRepo  = false;
		public bool DCMIMP      = false;
		public bool DCMCNV      = false;

		// 画像状態フィルタ用
		public int RepStatusNonExam = 40;	// レポート画像以外

		private GlobalInfo globalInfo;
		/// <summary>
		/// Snapshot arrays rebuilt at the end of a successful Load; Save reads these rather than
		/// the ArrayLists below.
		/// </summary>
		public ModalityInfo[]    ModalityItems    = new ModalityInfo[0];
		public AnnotationItem[]  AnnotationItems  = new AnnotationItem[0];
		public RepPriority[]     RepPriorityItems = new RepPriority[0];
		public RepStatus[]       RepStatusItems   = new RepStatus[0];
		public bool       LOGIN_AUTH = true;		// user authentication
		public string SynapseURL = "";
		public string TopPageURL = "";
		public string TmpDir = @"c:\tmp";
		public int RepStatusFix  = 10;
		public int RepStatusFix2 = 20;
		public int RepStatusFix1 = 30;
		public int RepStatusNonFix = 40;

		/// <summary>
		/// Lists that Load appends to through the Add methods and that the Find methods search.
		/// Load never clears them, so a second Load adds every entry again after the first set.
		/// </summary>
		public ArrayList modalityInfo = new ArrayList();
		public ArrayList repStatus = new ArrayList();
		public ArrayList RepPriority = new ArrayList();
		/// <summary>
		/// annotationDicom and annotationOther split annotationItems by whether an item's type is
		/// exactly "dicom".
		/// </summary>
		public ArrayList annotationDicom = new ArrayList();
		public ArrayList annotationOther = new ArrayList();
		public ArrayList annotationItems = new ArrayList();

		public bool LOG_DEBUG    = true;
		public bool LOG_WARNING  = true;
		public bool LOG_ERROR    = true;

		public bool ProcessCPU_Enable = false;
		public int ProcessCPU_Limit = 60;
		public int ProcessCPU_Sec = 10;
		public int FixPatientIDLength = 0;
		/// <summary>
		/// Only Load's General element can change this; IsProductWS and IsProductER compare it.
		/// </summary>
		private string Product = "EP";

 		public CfgSystem(GlobalInfo globalInfo)
		{
			// Assigned before Load because Load builds its RemoteClient from globalInfo.
			this.globalInfo = globalInfo;
			Load();
		}
		public bool IsProductWS()
		{
			// Reads Product from the instance that globalInfo.cfgSystem refers to, not necessarily
			// this one.
			return globalInfo.cfgSystem.Product.Equals("WS");
		}
		public bool IsProductER()
		{
			return globalInfo.cfgSystem.Product.Equals("XX");
		}
		/// <summary>
		///  SQLConnect とか StringBuilder で初期値設定できる気がするけど
		///  できないみたいだったので、StringBuilderクラスもこっちに持ってきた
		/// </summary>
		public string[] SqlConnect
		{
			get {
				// Element 0 is the numeric enum value as text; element 1 is the connection string.
				// Any type other than the three handled gives null.
				int data_source = (int)DBType;
				string[] sqlConnect = {data_source.ToString(), ""};
				if (DBType == SqlConnectionEx.SQLTYPE.MSSQL2005
				|| DBType == SqlConnectionEx.SQLTYPE.MSSQL2008
				)
				{
					StringBuilder SQLConnect;
					SQLConnect = new StringBuilder();
						// With DBhost "localhost", DBname "Solid" and DBuser "sa" this builds
						// "data source=localhost; initial catalog=Solid; user=sa; password="
						// followed by DBpass and ";".
						SQLConnect.Append("data source=" + DBhost + "; ");
						SQLConnect.Append("initial catalog=" + DBname + "; ");
						SQLConnect.Append("user=" + DBuser + "; ");
						SQLConnect.Append("password=" + DBpass + ";");
					sqlConnect[1] = SQLConnect.ToString();
					return sqlConnect;
				}
				if (DBType == SqlConnectionEx.SQLTYPE.SQLite)
				{
					StringBuilder SQLConnect;
					SQLConnect = new StringBuilder();
						// For SQLite only DBname is used, as the whole data source; host, user and
						// password are ignored.
						SQLConnect.Append("Data Source=" + DBname);
					sqlConnect[1] = SQLConnect.ToString();
					return sqlConnect;
				}
				return null;
			}
		}
		/// <summary>
		///  TmpDir\pidフォルダ内のファイルがなければの確認
		///  ただし、過去に生成されたpidファイルがのこっているとだめ…
		/// </summary>
		/// <param name="AppName"></param>
		/// <returns></returns>
		public bool IsExit(string AppName)
		{
			// Returns true when the marker file is absent, whether it was never written or has
			// since been deleted.
			return File.Exists(globalInfo.cfgSystem.TmpDir + "\\pid\\" + AppName + "." + ProcessId) == false;
		}
		public void DoStart(string AppName)
		{
			// TmpDir and its pid subfolder are created on demand, so DoStart works on a fresh
			// machine.
			if (! Directory.Exists(globalInfo.cfgSystem.TmpDir)) {
				Directory.CreateDirectory(globalInfo.cfgSystem.TmpDir);
			}
			if (! Directory.Exists(globalInfo.cfgSystem.TmpDir + "\\pid\\")) {
				Directory.CreateDirectory(globalInfo.cfgSystem.TmpDir + "\\pid\\");
			}
			Process selfProcess = Process.GetCurrentProcess();
			ProcessId = selfProcess.Id;
			string pid = ProcessId.ToString();
			// With TmpDir c:\tmp, AppName "Viewer" and process id 1234, this writes
			// c:\tmp\pid\Viewer.1234 containing "1234", the exact path IsExit then tests.
			File.WriteAllText(globalInfo.cfgSystem.TmpDir + "\\pid\\" + AppName + "." + ProcessId, pid);
		}
		public ModalityInfo[] GetModalityInfo()
		{
			// Builds a new array from the live list on every call, unlike ModalityItems, which
			// changes only on Load.
			return (ModalityInfo[])modalityInfo.ToArray(typeof(ModalityInfo));
		}
		public ModalityInfo FindModalityInfo(string modality)
		{
			for (int i = 0; i < modalityInfo.Count; i ++)
			{
				// Exact, case-sensitive comparison. The first match is returned, or null if none
				// matches.
				if (((ModalityInfo)modalityInfo[i]).Modality.Equals(modality))
					return (ModalityInfo)modalityInfo[i];
			}
			return null;
		}
		private string GetXmlFileName()
		{
			return @"..\etc\CfgSystem.xml";
		}
		public void Load()
		{
			try
			{
				RemoteClient remote = new RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);
				byte[] data = remote.LoadSystemFile(GetXmlFileName());
				// An empty or absent file leaves every field at its current value. The item arrays
				// then stay empty.
				if (data == null || data.Length == 0)
					return;

				XmlDocument doc		= new XmlDocument();
				// With no resolver, no external DTD or entity is fetched while parsing.
				doc.XmlResolver		= null;
				MemoryStream strm	= new MemoryStream(data);
				doc.Load(strm);

				XmlNode root = doc.DocumentElement;
				foreach (XmlNode node in root.ChildNodes)
				{
					if (node.Name.Equals("database"))
					{
						// The database reads pass fixed fallbacks ("", 0, false) rather than the
						// current field values, unlike the Option and General reads below.
						DBDemo   = GetBool(node, "Demo", false);
						// The integer is cast to the enum without any range check.
						DBType = (SqlConnectionEx.SQLTYPE)GetInt(node, "Type", 0);
						DBhost   = GetString(node, "Host", "");
						DBname   = GetString(node, "Name", "");
						DBuser   = GetString(node, "User", "");
						DBpass   = GetString(node, "Pass", "");
					}
					if (node.Name.Equals("Option"))
					{
						Reporting = GetBool(node, "Reporting", Reporting);
						ExportCD = GetBool(node, "ExportCD", ExportCD);
						DualReport = GetBool(node, "DualReport", DualReport);
						TumorCheck = GetBool(node, "TumorCheck", TumorCheck);
						RemoteRepo = GetBool(node, "RemoteRepo", RemoteRepo);
						DCMCNV   = GetBool(node, "DCMCNV", DCMCNV);
						DCMIMP   = GetBool(node, "DCMIMP", DCMIMP);
						SynapseURL = GetString(node, "SynapseURL", SynapseURL);
						TopPageURL = GetString(node, "TopPageURL", TopPageURL);
					}
					if (node.Name.Equals("General"))
					{
						Product = GetString(node, "Product", Product);
						LOGIN_AUTH = GetBool(node, "LOGIN_AUTH", LOGIN_AUTH);
						CR_WWWL = GetInt(node, "CR_WWWL", CR_WWWL);
						ProcessCPU_Enable = GetBool(node, "ProcessCPU_Enable", ProcessCPU_Enable);
						ProcessCPU_Limit = GetInt(node, "ProcessCPU_Limit", ProcessCPU_Limit);
						ProcessCPU_Sec = GetInt(node, "ProcessCPU_Sec", ProcessCPU_Sec);
						FixPatientIDLength = GetInt(node, "FixPatientIDLength", FixPatientIDLength);
					}
					if (node.Name.Equals("TmpDir"))
					{
						TmpDir = GetString(node, "path", TmpDir);
					}
					if (node.Name.Equals("Modality"))
					{
						// Only children named "item" are taken; any other child element is
						// skipped.
						foreach (XmlNode work in node.ChildNodes)
						{
							if (work.Name.Equals("item"))
							{
								string _Modality = GetString(work, "Modality", "");
								// Colors are read with GetColor and written back by Save with
								// ToRGB.
								Color backColor   = GetColor(work, "backColor", 0);
								Color foreColor   = GetColor(work, "foreColor", 0);
								
								AddModalityInfo(_Modality, backColor, foreColor);
							}
						}
					}
					if (node.Name.Equals("RepStatus"))
					{
						foreach (XmlNode work in node.ChildNodes)
						{
							
							if (work.Name.Equals("item"))
							{
								int status  = GetInt(work, "status", 0);
								string name = GetString(work, "name", "");
								Color backColor   = GetColor(work, "backColor", 0);
								Color foreColor   = GetColor(work, "foreColor", 0);
								
								AddRepStatus(status, name, backColor, foreColor);
							}
						}
					}
					if (node.Name.Equals("RepPriority"))
					{
						foreach (XmlNode work in node.ChildNodes)
						{
							
							if (work.Name.Equals("item"))
							{
								int priority   = GetInt(work, "priority", 0);
								string name = GetString(work, "name", "");
								Color backColor   = GetColor(work, "backColor", 0);
								Color foreColor   = GetColor(work, "foreColor", 0);
								
								AddRepPriority(priority, name, backColor, foreColor);
							}
						}
					}
					if (node.Name.Equals("Annotation"))
					{
						foreach (XmlNode work in node.ChildNodes)
						{
							
							if (work.Name.Equals("item"))
							{
								string type  = GetString(work, "type", "");
								// GetHex's result is cast to uint. Save writes the tag as eight
								// uppercase hex digits, so a tag of 0x00100010 round-trips as
								// "00100010".
								uint tag     = (uint)GetHex(work, "tag", 0);
								string name  = GetString(work, "name", "");

								AnnotationItem item = new AnnotationItem(type, tag, name);
								
								// Every item goes into annotationItems, and also into exactly one
								// of the two typed lists; any type other than "dicom", including
								// "", goes to annotationOther.
								annotationItems.Add(item);
								if (type.Equals("dicom"))
									annotationDicom.Add(item);
								else
									annotationOther.Add(item);
							}
						}
					}
				}
				// Runs only after the whole document is read. An exception part way through leaves
				// the lists partly filled but the arrays unchanged.
				AnnotationItems  = (AnnotationItem[])annotationItems.ToArray(typeof(AnnotationItem));
				ModalityItems    = (ModalityInfo[])modalityInfo.ToArray(typeof(ModalityInfo));
				RepPriorityItems = (RepPriority[])RepPriority.ToArray(typeof(RepPriority));
				RepStatusItems   = (RepStatus[])repStatus.ToArray(typeof(RepStatus));
			}
			catch (Exception ee)
			{
				// Failures show the full exception text in a message box titled with the file
				// path, and are not rethrown.
				MessageBox.Show(ee.ToString(), GetXmlFileName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		public void Save()
		{
			XmlElement elem;
			XmlDocument doc = new XmlDocument();
			// XML宣言
			XmlDeclaration xmldecl;
			xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
			doc.AppendChild(xmldecl);
			//　ルート要素
			XmlElement root = doc.CreateElement("root");
			doc.AppendChild(root);
			// Element order is General, database, Option, TmpDir, then the four item lists. Load
			// matches elements by name, so the order does not affect reading.
			XmlElement nodeGeneral = doc.CreateElement("General");
			nodeGeneral.SetAttribute("Product", Product);
			nodeGeneral.SetAttribute("LOGIN_AUTH", LOGIN_AUTH ? "true" : "false");
			nodeGeneral.SetAttribute("CR_WWWL", CR_WWWL.ToString());
			nodeGeneral.SetAttribute("ProcessCPU_Enable", ProcessCPU_Enable ? "true" : "false");
			nodeGeneral.SetAttribute("ProcessCPU_Limit", ProcessCPU_Limit.ToString());
			nodeGeneral.SetAttribute("ProcessCPU_Sec", ProcessCPU_Sec.ToString());
			nodeGeneral.SetAttribute("FixPatientIDLength", FixPatientIDLength.ToString());
			root.AppendChild(nodeGeneral);
			XmlElement nodeDB = doc.CreateElement("database");
			nodeDB.SetAttribute("Demo", DBDemo ? "true" : "false");
			nodeDB.SetAttribute("Type", ((int)DBType).ToString());
			nodeDB.SetAttribute("Host", DBhost);
			nodeDB.SetAttribute("Name", DBname);
			nodeDB.SetAttribute("User", DBuser);
			nodeDB.SetAttribute("Pass", DBpass);
			root.AppendChild(nodeDB);
			XmlElement nodeOption = doc.CreateElement("Option");
			nodeOption.SetAttribute("Reporting", Reporting ? "true" : "false");
			nodeOption.SetAttribute("ExportCD",   ExportCD ? "true" : "false");
			nodeOption.SetAttribute("DualReport", DualReport ? "true" : "false");
			nodeOption.SetAttribute("TumorCheck", TumorCheck ? "true" : "false");
			nodeOption.SetAttribute("RemoteRepo", RemoteRepo ? "true" : "false");
			nodeOption.SetAttribute("DCMIMP", DCMIMP ? "true" : "false");
			nodeOption.SetAttribute("DCMCNV", DCMCNV ? "true" : "false");
			nodeOption.SetAttribute("SynapseURL", SynapseURL);
			nodeOption.SetAttribute("TopPageURL", TopPageURL);
			root.AppendChild(nodeOption);
			XmlElement nodeTmpDir = doc.CreateElement("TmpDir");
			nodeTmpDir.SetAttribute("path", TmpDir);
			root.AppendChild(nodeTmpDir);
			XmlElement nodeModality = doc.CreateElement("Modality");
			// Save writes from the snapshot arrays, not the lists; they stay empty until a Load
			// fills them.
			for (int i = 0; i < ModalityItems.Length; i ++)
			{
				ModalityInfo item = ModalityItems[i];
				elem = doc.CreateElement("item");
				elem.SetAttribute("Modality",    item.Modality);
				elem.SetAttribute("backColor",   ToRGB(item.backColor));
				elem.SetAttribute("foreColor",   ToRGB(item.foreColor));
				nodeModality.AppendChild(elem);
			}
			root.AppendChild(nodeModality);
			XmlElement nodeRepStatus = doc.CreateElement("RepStatus");
			for (int i = 0; i < RepStatusItems.Length; i ++)
			{
				RepStatus item = RepStatusItems[i];
				elem = doc.CreateElement("item");
				elem.SetAttribute("status",      item.status.ToString());
				elem.SetAttribute("name",        item.text);
				elem.SetAttribute("backColor",   ToRGB(item.backColor));
				elem.SetAttribute("foreColor",   ToRGB(item.foreColor));
				nodeRepStatus.AppendChild(elem);
			}
			root.AppendChild(nodeRepStatus);
			XmlElement nodeRepPriority = doc.CreateElement("RepPriority");
			for (int i = 0; i < RepPriorityItems.Length; i ++)
			{
				RepPriority item = RepPriorityItems[i];
				elem = doc.CreateElement("item");
				elem.SetAttribute("priority",    item.priority.ToString());
				elem.SetAttribute("name",        item.text);
				elem.SetAttribute("backColor",   ToRGB(item.backColor));
				elem.SetAttribute("foreColor",   ToRGB(item.foreColor));
				nodeRepPriority.AppendChild(elem);
			}
			root.AppendChild(nodeRepPriority);
			XmlElement nodeAnnotation = doc.CreateElement("Annotation");
			// Each type string is written as stored, so Load splits the items into the dicom and
			// other lists the same way after a round trip.
			for (int i = 0; i < AnnotationItems.Length; i ++)
			{
				AnnotationItem item = AnnotationItems[i];
				elem = doc.CreateElement("item");
				elem.SetAttribute("type",        item.type);
				elem.SetAttribute("tag",         item.tag.ToString("X8"));
				elem.SetAttribute("name",        item.text);
				nodeAnnotation.AppendChild(elem);
			}
			root.AppendChild(nodeAnnotation);
			MemoryStream strm = new MemoryStream();
			doc.Save(strm);
			byte[] data = strm.ToArray();
			RemoteClient remote = new RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);
			// The file is written to the same fixed path that Load reads.
			remote.SaveSystemFile(GetXmlFileName(), data);
			strm.Dispose();
			strm = null;
		}
		public RepStatus[] GetRepStatus()
		{
			// A fresh copy of the live list, including entries added with AddRepStatus after the
			// last Load.
			return (RepStatus[])repStatus.ToArray(typeof(RepStatus));
		}
		public RepPriority[] GetRepPriority()
		{
			return (RepPriority[])RepPriority.ToArray(typeof(RepPriority));
		}
		public AnnotationItem FindAnnotationDicom(uint tag)
		{
			for (int i = 0; i < annotationDicom.Count; i ++)
			{
				AnnotationItem item = (AnnotationItem)annotationDicom[i];
				// Returns the first item in this list with the same tag; an identical tag in
				// annotationOther is not considered.
				if (item.tag == tag)
					return item;
			}
			return null;
		}
		public AnnotationItem FindAnnotationOther(uint tag)
		{
			for (int i = 0; i < annotationOther.Count; i ++)
			{
				AnnotationItem item = (AnnotationItem)annotationOther[i];
				if (item.tag == tag)
					return item;
			}
			return null;
		}
		public void AddModalityInfo(string Modality, Color backColor, Color foreColor)
		{
			modalityInfo.Add(new ModalityInfo(Modality, backColor, foreColor));
		}
		public void FindRepStatusColor(string text, out Color backColor, out Color foreColor)
		{
			// These colors are the result when no entry matches, including when repStatus is
			// empty.
			backColor = Color.FromArgb(64, 64, 64);		// DarkGray
			foreColor = Color.White;
			for (int i = 0; i < repStatus.Count; i ++)
			{
				RepStatus status = (RepStatus)repStatus[i];
				// This is a substring test, and the loop does not stop at a match, so the last
				// matching entry wins. With entries "Fix" then "Fix2", the text "Fix2 done"
				// matches both and gets Fix2's colors. An entry whose text is "" matches any text.
				if (text.IndexOf(status.text) != -1)
				{
					backColor = status.backColor;
					foreColor = status.foreColor;
				}
			}
		}
		public void FindRepPriorityColor(string text, out Color backColor, out Color foreColor)
		{
			backColor = Color.FromArgb(64, 64, 64);		// DarkGray
			foreColor = Color.White;
			for (int i = 0; i < RepPriority.Count; i ++)
			{
				RepPriority priority = (RepPriority)RepPriority[i];
				// Unlike FindRepStatusColor, this needs an exact match. The loop still runs to the
				// end, so a duplicate text takes the later entry's colors.
				if (priority.text.Equals(text))
				{
					backColor = priority.backColor;
					foreColor = priority.foreColor;
				}
			}
		}
		public void FindModalityColor(string Modality, out Color backColor, out Color foreColor)
		{
			backColor = Color.FromArgb(64, 64, 64);		// DarkGray
			foreColor = Color.White;
			for (int i = 0; i < modalityInfo.Count; i ++)
			{
				ModalityInfo modality = (ModalityInfo)modalityInfo[i];
				// Exact match; a repeated modality takes the colors of its last entry.
				if (modality.Modality.Equals(Modality))
				{
					backColor = modality.backColor;
					foreColor = modality.foreColor;
				}
			}
		}
		public void AddRepStatus(int status, string text, Color backColor, Color foreColor)
		{
			repStatus.Add(new RepStatus(status, text, backColor, foreColor));
		}
		public string FindRepStatus(int status)
		{
			for (int i = 0; i < repStatus.Count; i ++)
			{
				RepStatus rstatus = (RepStatus)repStatus[i];
				// Returns the text of the first entry with this status, or "" when there is none.
				if (status.Equals(rstatus.status))
					return rstatus.text;
			}
			return "";
		}
		public int FindRepStatus(string text)
		{
			for (int i = 0; i < repStatus.Count; i ++)
			{
				RepStatus rstatus = (RepStatus)repStatus[i];
				if (rstatus.text.Equals(text))
					return rstatus.status;
			}
			// 0 is returned both for no match and for an entry whose status really is 0.
			return 0;
		}
		public void AddRepPriority(int priority, string text, Color backColor, Color foreColor)
		{
			RepPriority.Add(new RepPriority(priority, text, backColor, foreColor));
		}
		public string FindRepPriority(int priority)
		{
			for (int i = 0; i < RepPriority.Count; i ++)
			{
				RepPriority rpriority = (RepPriority)RepPriority[i];
				// The first entry with this priority wins; "" means none was found.
				if (priority.Equals(rpriority.priority))
					return rpriority.text;
			}
			return "";
		}
		public int FindRepPriority(string text)
		{
			for (int i = 0; i < RepPriority.Count; i ++)
			{
				RepPriority rpriority = (RepPriority)RepPriority[i];
				if (rpriority.text.Equals(text))
					return rpriority.priority;
			}
			// As with FindRepStatus(string), 0 cannot be told apart from a real priority of 0.
			return 0;
		}
	}
	/// <summary>
	/// One modality code with its display colors. The only constructor overwrites every field
	/// initializer.
	/// </summary>
	public class ModalityInfo : ICloneable
	{
		public string Modality                  = "";
		public Color  backColor   = Color.FromArgb(238, 243, 255);
		public Color  foreColor   = Color.Black;
		public ModalityInfo(string Modality, Color backColor, Color foreColor)
		{
			this.Modality = Modality;
			this.backColor = backColor;
			this.foreColor = foreColor;
		}
		public override string ToString()
		{
			return Modality;
		}
		public object Clone()
		{
			// A shallow copy is enough for independence here, since Color is a value type and
			// strings are immutable.
			return MemberwiseClone();
		}
	}
	public class RepStatus : ICloneable
	{
		/// <summary>
		/// status is the number stored in the XML, and text is the label that FindRepStatus and
		/// FindRepStatusColor match against.
		/// </summary>
		public int    status;
		public string text                      = "";
		public Color  backColor   = Color.FromArgb(238, 243, 255);
		public Color  foreColor   = Color.Black;
		public RepStatus(int status, string text, Color backColor, Color foreColor)
		{
			this.status = status;
			this.text = text;
			this.backColor = backColor;
			this.foreColor = foreColor;
		}
		public override string ToString()
		{
			return text;
		}
		public object Clone()
		{
			return MemberwiseClone();
		}
	}
	public class RepPriority : ICloneable
	{
		/// <summary>
		/// priority is the number stored in the XML, and text is the label used for lookup and as
		/// the ToString result.
		/// </summary>
		public int    priority;
		public string text                      = "";
		public Color  backColor   = Color.FromArgb(238, 243, 255);
		public Color  foreColor   = Color.Black;
		public RepPriority(int priority, string text, Color backColor, Color foreColor)
		{
			this.priority = priority;
			this.text = text;
			this.backColor = backColor;
			this.foreColor = foreColor;
		}
		public override string ToString()
		{
			return text;
		}
		public object Clone()
		{
			return MemberwiseClone();
		}
	}
	public class AnnotationItem : ICloneable
	{
		/// <summary>
		/// The numeric tag that FindAnnotationDicom and FindAnnotationOther compare, written to XML
		/// as eight hex digits.
		/// </summary>
		public uint   tag;
		public string type                      = "";
		public string text                      = "";
		public AnnotationItem(string type, uint tag, string text)
		{
			this.type = type;
			this.tag = tag;
			this.text = text;
		}
		public override string ToString()
		{
			return text;
		}
		public object Clone()
		{
			return MemberwiseClone();
		}
	}
	/// <summary>
	/// A function key paired with a display text. Unlike the other entry types it has no Clone.
	/// </summary>
	public class KeyAssignItem
	{
		public string func                      = "";
		public string text                      = "";
		public KeyAssignItem(string func, string text)
		{
			this.func = func;
			this.text = text;
		}
		public override string ToString()
		{
			return text;
		}
	}
}
