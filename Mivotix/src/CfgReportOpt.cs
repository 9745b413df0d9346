/*
 * Loads, holds and saves one user's report-window settings: whether the title bar and menu bar
 * show, plus three external-program launch entries (button text, program file, arguments, login
 * ID, password). The constructor runs Load, which reads a per-login XML file through RemoteClient
 * and falls back to the default login's file, and then LoadReportTemplate, which reads the report
 * template text. Save writes the same element and attribute names that Load reads, always into the
 * current login's file. Every file access goes through a RemoteClient built from globalInfo's
 * connection settings.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Windows.Forms;
using Mivotix;
using Mivotix.Remoting;

namespace Mivotix
{
	/// <summary>
	///   global info
	/// </summary>
	public class CfgReportOpt : CfgBase
	{
		/// <summary>
		/// Supplies the login IDs that choose which settings file is used, and the connection
		/// settings passed to each RemoteClient this class creates.
		/// </summary>
		private GlobalInfo globalInfo;

		public bool TitleBar = true;
		public bool MenuBar  = true;
		public string ReportTemplate;
		/// <summary>
		/// Name of the template file under ..\etc\ that LoadReportTemplate reads; Load and Save
		/// neither read nor write this field.
		/// </summary>
		public string ReportTemplateFile = "report001.htm";

		// App call
		public string AppCall1_BtnTilte = "カルテ";
		public string AppCall1_FileName = "C:\\SSI\\Epr\\srvEPRViewNEx.exe";
		public string AppCall1_Arguments = "-KanCd %PatientID%";
		public string AppCall1_LoginID = "";
		public string AppCall1_Password = "";
		public string AppCall2_BtnTilte = "";
		public string AppCall2_FileName = "";
		public string AppCall2_Arguments = "";
		public string AppCall2_LoginID = "";
		public string AppCall2_Password = "";
		public string AppCall3_BtnTilte = "";
		public string AppCall3_FileName = "";
		public string AppCall3_Arguments = "";
		public string AppCall3_LoginID = "";
		public string AppCall3_Password = "";

 		public CfgReportOpt(GlobalInfo globalInfo)
		{
			// Must be assigned before Load and LoadReportTemplate run, because both build their
			// file paths and RemoteClient from it.
			this.globalInfo = globalInfo;
			Load();
			LoadReportTemplate();
		}
		/// <summary>
		///  ファイル名を生成する
		/// </summary>
		private string GetXmlFileName()
		{
			return @"..\etc\users\report_opt_" + globalInfo.usersData.LoginID + ".xml";
		}
		/// <summary>
		///  ファイル名を生成する
		/// </summary>
		private string GetXmlFileNameDefault()
		{
			// Read only when the current login's file comes back null or empty.
			return @"..\etc\users\report_opt_" + globalInfo.DefaultLoginID + ".xml";
		}
		//
		// テンプレート
		//
		private void LoadReportTemplate()
		{
			try {
				string cfgFileName = @"..\etc\" + ReportTemplateFile;
				RemoteClient remote = new RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);
				byte[] data = remote.LoadSystemFile(cfgFileName);
				// Encoding.Default is the platform's default code page, not the UTF-8 that the
				// settings XML declares. If LoadSystemFile returns null, GetString throws, so a
				// missing template also ends in the catch and leaves ReportTemplate as "".
				Encoding enc = Encoding.Default;
				this.ReportTemplate = enc.GetString(data);	 // データからStringへ変換する
				return;
			}
			catch {
				this.ReportTemplate = "";
			}
		}							
		public void Load()
		{
			try 
			{
				RemoteClient remote = new RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);
				byte[] data = remote.LoadSystemFile(GetXmlFileName());
				// Fallback order: the user's own file first, then the default login's file. If
				// both are null or empty, every field keeps its initializer value and nothing is
				// reported.
				if (data == null || data.Length == 0)
				{
					data = remote.LoadSystemFile(GetXmlFileNameDefault());
					if (data == null || data.Length == 0)
						return;
				}

				XmlDocument doc		= new XmlDocument();
				// With no resolver, no external DTD or entity is fetched while the document is
				// parsed.
				doc.XmlResolver		= null;
				MemoryStream strm	= new MemoryStream(data);
				doc.Load(strm);

				XmlNode root = doc.DocumentElement;
				foreach (XmlNode node in root.ChildNodes)
				{
					if (node.Name.Equals("Report")) {
						// The Report reads pass false as the third argument, while the field
						// initializers are true. AppCall1 passes each field's current value
						// instead, and AppCall2 and AppCall3 pass "".
						TitleBar = GetBool(node, "TitleBar", false);
						MenuBar  = GetBool(node, "MenuBar", false);
					}
					if (node.Name.Equals("AppCall1")) {
						AppCall1_BtnTilte = GetString(node, "BtnTilte", AppCall1_BtnTilte);
						AppCall1_FileName = GetString(node, "FileName", AppCall1_FileName);
						AppCall1_Arguments = GetString(node, "Arguments", AppCall1_Arguments);
						AppCall1_LoginID = GetString(node, "LoginID", AppCall1_LoginID);
						AppCall1_Password = GetString(node, "Password", AppCall1_Password);
					}
					if (node.Name.Equals("AppCall2")) {
						AppCall2_BtnTilte = GetString(node, "BtnTilte", "");
						AppCall2_FileName = GetString(node, "FileName", "");
						AppCall2_Arguments = GetString(node, "Arguments", "");
						AppCall2_LoginID = GetString(node, "LoginID", "");
						AppCall2_Password = GetString(node, "Password", "");
					}
					if (node.Name.Equals("AppCall3")) {
						AppCall3_BtnTilte = GetString(node, "BtnTilte", "");
						AppCall3_FileName = GetString(node, "FileName", "");
						AppCall3_Arguments = GetString(node, "Arguments", "");
						AppCall3_LoginID = GetString(node, "LoginID", "");
						AppCall3_Password = GetString(node, "Password", "");
					}
				}
			}
			catch (Exception ee)
			{
				// The caption shows the user file name even when the failing data came from the
				// default login's file.
				MessageBox.Show(ee.ToString(), GetXmlFileName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		public void Save()
		{
			XmlDocument doc = new XmlDocument();
			// XML宣言
			XmlDeclaration xmldecl;
			xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
			doc.AppendChild(xmldecl);
			//　ルート要素
			XmlElement root = doc.CreateElement("root");
			doc.AppendChild(root);
			XmlElement nodeReport = doc.CreateElement("Report");
			nodeReport.SetAttribute("TitleBar", TitleBar ? "true" : "false");
			nodeReport.SetAttribute("MenuBar", MenuBar ? "true" : "false");
			root.AppendChild(nodeReport);
			// Column order in calls must match names: for example calls[1][2], AppCall2_Arguments,
			// is written as the Arguments attribute of the AppCall2 element, the same pair Load
			// reads back.
			string[] names = {"BtnTilte", "FileName", "Arguments", "LoginID", "Password"};
			string[][] calls = {
				new string[]{AppCall1_BtnTilte, AppCall1_FileName, AppCall1_Arguments, AppCall1_LoginID, AppCall1_Password},
				new string[]{AppCall2_BtnTilte, AppCall2_FileName, AppCall2_Arguments, AppCall2_LoginID, AppCall2_Password},
				new string[]{AppCall3_BtnTilte, AppCall3_FileName, AppCall3_Arguments, AppCall3_LoginID, AppCall3_Password}};
			for (int i = 0; i < calls.Length; i++) {
				XmlElement nodeAppCall = doc.CreateElement("AppCall" + (i + 1));
				for (int j = 0; j < names.Length; j++)
					nodeAppCall.SetAttribute(names[j], calls[i][j]);
				root.AppendChild(nodeAppCall);
			}
			MemoryStream strm = new MemoryStream();
			doc.Save(strm);
			byte[] data = strm.ToArray();
			RemoteClient remote = new RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);
			// Saving always targets the current login's file, so after one Save, Load no longer
			// falls back to the default login's file for this user.
			remote.SaveSystemFile(GetXmlFileName(), data);
			strm.Dispose();
			strm = null;
		}
	}
}
