/*
 * Tests GlobalInfo and the configuration classes against the test run folder. Every test logs in
 * through RunFolder.Login. Most tests change settings, call Save, and check that a new instance
 * reads them back. Tests that rewrite shared files under etc keep the old text and write it back,
 * so later tests see the same configuration.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using Mivotix;
using Mivotix.Data.Table;
using Mivotix.Dicom.Scu;
using Mivotix.Remoting;
using SqlClientEx;
using Xunit;

public class ClientTests
{
	[Fact]
	public void GlobalInfoLoadsEveryCfg()
	{
		GlobalInfo gi = RunFolder.Login();
		Assert.Null(gi.UseRemoting);
		Assert.Equal(new[] { "2", "Data Source=../mivotix.db" }, gi.SqlConnect);
		Assert.NotNull(gi.mivotixCursor.HandCursor);
		Assert.Equal("IMAGES", gi.cfgStorage.GetActiveStorage("IMAGES"));
		Assert.Equal("../storage", gi.cfgStorage.FindStorage("IMAGES"));
		Assert.Equal("CT", gi.cfgSystem.ModalityItems[0].Modality);
		Assert.Equal(Color.FromArgb(255, 0xEE, 0xF3, 0xFF), gi.cfgSystem.ModalityItems[0].backColor);
		Assert.Equal("未読影", gi.cfgSystem.FindRepStatus(40));
		Assert.Equal("LOCAL", gi.cfgQRSCU.items.Last().Protocol);
		// Only the host part is returned from a full application URL.
		Assert.Equal("srv1", gi.GetHostFromURL("https://srv1/viewer/Viewer.application"));
	}

	[Fact]
	public void CfgSystemSaveLoadsBackAndBuildsEachConnection()
	{
		GlobalInfo gi = RunFolder.Login();
		// The text is kept because Save overwrites the shared file, and the finally block writes
		// it back even when an assert fails.
		string saved = File.ReadAllText(RunFolder.Path2("etc", "CfgSystem.xml"));
		try
		{
			gi.cfgSystem.AnnotationItems = new[] { new AnnotationItem("dicom", 0x00100010, "Name") };
			gi.cfgSystem.Save();
			CfgSystem back = new CfgSystem(gi);
			Assert.Equal(0x00100010u, back.AnnotationItems[0].tag);
			// Colours are saved as six hex digits; the first report status reads back white.
			Assert.Equal("FFFFFF", new CfgBase().ToRGB(back.RepStatusItems[0].backColor));
			Assert.Equal("../tmp", back.TmpDir);

			// with no file there is nothing to keep, and Save still writes one
			File.Delete(RunFolder.Path2("etc", "CfgSystem.xml"));
			// An instance built from defaults when no file exists still writes a file containing
			// Modality entries.
			new CfgSystem(gi).Save();
			Assert.Contains("<Modality", File.ReadAllText(RunFolder.Path2("etc", "CfgSystem.xml")));

			back.DBType = SqlConnectionEx.SQLTYPE.MSSQL2005;
			back.DBhost = "srv1";
			// For MSSQL2005 the string is built from DBhost and the existing database path, with
			// empty user and password.
			Assert.Equal("data source=srv1; initial catalog=../mivotix.db; user=; password=;", back.SqlConnect[1]);
			back.DBType = SqlConnectionEx.SQLTYPE.MSSQL2008;
			Assert.Equal("1", back.SqlConnect[0]);
			// An enum value outside the known types makes SqlConnect null.
			back.DBType = (SqlConnectionEx.SQLTYPE)9;
			Assert.Null(back.SqlConnect);
		}
		finally
		{
			File.WriteAllText(RunFolder.Path2("etc", "CfgSystem.xml"), saved);
		}
	}

	/// <summary>Each Cfg class: change values, Save(), and a new instance loads them back.</summary>
	[Theory]
	[InlineData("CfgStorage")]
	[InlineData("CfgQRSCU")]
	[InlineData("CfgStoreSCP")]
	[InlineData("CfgMonitor")]
	[InlineData("CfgPrinter")]
	[InlineData("CfgClientGui")]
	[InlineData("CfgClientOpt")]
	[InlineData("CfgFinderGui")]
	[InlineData("CfgFinderOpt")]
	[InlineData("CfgSearchOpt")]
	[InlineData("CfgReportGui")]
	[InlineData("CfgReportOpt")]
	public void CfgSaveLoadsBack(string name)
	{
		GlobalInfo gi = RunFolder.Login();
		// Each InlineData runs exactly one case of this switch.
		switch (name)
		{
			case "CfgStorage":
				string saved = File.ReadAllText(RunFolder.Path2("etc", "CfgStorage.xml"));
				gi.cfgStorage.items[0].limit = 90.5f;
				// The window is HH:mm-HH:mm; the end 03:30 reads back as checkTimeTo with Minute
				// 30.
				gi.cfgStorage.checkTime = "01:00-03:30";
				gi.cfgStorage.Save();
				CfgStorage storage = new CfgStorage(gi);
				// The original file is restored after reading back but before asserting, so a
				// failing assert does not leave the edit in place.
				File.WriteAllText(RunFolder.Path2("etc", "CfgStorage.xml"), saved);
				Assert.Equal(90.5f, storage.items[0].limit);
				Assert.Equal(30, storage.checkTimeTo.Minute);
				break;
			case "CfgQRSCU":
				QRSCUInfo q = new QRSCUInfo();
				q.Host = "127.0.0.1";
				q.FetchSchdule = new[] { "01:00-02:00", "13:00-17:00" };
				// The first, LOCAL item is kept and one remote item is added, so Single below
				// finds exactly the new one.
				gi.cfgQRSCU.items = new[] { gi.cfgQRSCU.items[0], q };
				gi.cfgQRSCU.Save();
				QRSCUInfo back = new CfgQRSCU(gi).items.Single(i => i.Protocol != "LOCAL");
				Assert.Equal("127.0.0.1", back.Host);
				Assert.Equal(q.FetchSchdule, back.FetchSchdule);
				CfgQRSCU reload = new CfgQRSCU(gi);
				reload.Load();
				// Calling Load again on an instance that has already read the file still yields
				// two items, not four.
				Assert.Equal(2, reload.items.Length);
				break;
			case "CfgStoreSCP":
				File.Delete(RunFolder.Path2("etc", "CfgStoreSCP.xml"));
				new CfgStoreSCP(gi).Save();
				// After saving with no file, a new instance has an empty item list rather than
				// defaults.
				Assert.Empty(new CfgStoreSCP(gi).items);
				CfgStoreSCPItem scp = new CfgStoreSCPItem();
				scp.Port = 11112;
				gi.cfgStoreSCP.items = new[] { scp };
				gi.cfgStoreSCP.Save();
				CfgStoreSCP scpBack = new CfgStoreSCP(gi);
				scpBack.Load();
				Assert.Equal(11112, scpBack.items.Single().Port);
				break;
			case "CfgMonitor":
				gi.cfgMonitor.ProcessAutoRestart = true;
				gi.cfgMonitor.StoragInterval = 12;
				gi.cfgMonitor.Save();
				CfgMonitor monitor = new CfgMonitor(gi);
				Assert.True(monitor.ProcessAutoRestart);
				Assert.Equal(12, monitor.StoragInterval);
				break;
			case "CfgPrinter":
				PrinterInfo p = new PrinterInfo(true, "PRN");
				p.isColorPrinter = false;
				p.FilmSizeID = "14INX17IN";
				gi.cfgPrinter.PrinterItems = new[] { p };
				gi.cfgPrinter.Save();
				PrinterInfo pb = new CfgPrinter(gi).PrinterItems.Single(i => i.isDicomPrinter);
				Assert.False(pb.isColorPrinter);
				Assert.Equal("14INX17IN", pb.FilmSizeID);
				break;
			case "CfgClientGui":
				gi.cfgClientGui.BtnLaunch_3 = true;
				gi.cfgClientGui.DefaultTab = 2;
				gi.cfgClientGui.SaveAsZoom = 1.5f;
				gi.cfgClientGui.Save();
				CfgClientGui gui = new CfgClientGui(gi);
				// Client GUI settings go to a per-host file named after the machine name under
				// etc/client.
				Assert.True(File.Exists(RunFolder.Path2("etc", "client", Dns.GetHostName() + "_gui.xml")));
				Assert.True(gui.BtnLaunch_3);
				Assert.Equal(2, gui.DefaultTab);
				Assert.Equal(1.5f, gui.SaveAsZoom);
				break;
			case "CfgClientOpt":
				gi.cfgClientOpt.screenAuto = false;
				gi.cfgClientOpt.screenFinderExtendUse = true;
				gi.cfgClientOpt.Save();
				CfgClientOpt opt = new CfgClientOpt(gi);
				Assert.False(opt.screenAuto);
				// screenReport was not changed and reads back as 1.
				Assert.Equal(1, opt.screenReport);
				break;
			case "CfgFinderGui":
				gi.cfgFinderGui.functinWWWC[3].Title = "Lung";
				gi.cfgFinderGui.functinWWWC[3].ww = 1500;
				gi.cfgFinderGui.IsModify = true;
				gi.cfgFinderGui.Save();
				CfgFinderGui fg = new CfgFinderGui(gi);
				Assert.Equal("Lung", fg.functinWWWC[3].Title);
				Assert.Equal(1500f, fg.functinWWWC[3].ww);
				break;
			case "CfgFinderOpt":
				CfgBase.AnnotationInfo ann = new CfgBase.AnnotationInfo("MR");
				CfgBase.AnnotationSub sub = new CfgBase.AnnotationSub();
				sub.tag = 0x00100010;
				sub.color = Color.FromArgb(255, 1, 2, 3);
				ann.TopLeft = new[] { sub };
				gi.cfgFinderOpt.annotationInfo.Add(ann);
				CfgBase.LayoutInfo layout = new CfgBase.LayoutInfo();
				layout.Modality = "CT";
				layout.Row = 2;
				layout.Col = 3;
				gi.cfgFinderOpt.SeriesLayoutInfo.Add(layout);
				gi.cfgFinderOpt.ToolBarInfo.Add(new CfgBase.ButtonInfo("BtnFit", true));
				gi.cfgFinderOpt.Save();
				CfgFinderOpt fo = new CfgFinderOpt(gi);
				CfgBase.AnnotationSub sb = fo.FindAnnotationInfo("MR").TopLeft.Single();
				Assert.Equal(0x00100010u, sb.tag);
				Assert.Equal(Color.FromArgb(255, 1, 2, 3), sb.color);
				// Only TopLeft was filled, and the other positions read back empty rather than
				// null.
				Assert.Empty(fo.FindAnnotationInfo("MR").Other);
				// Looking up screen size 1280×1024 with modality CT finds the added layout with 3
				// columns.
				Assert.Equal(3, fo.FindSeriesLayoutInfo(1280, 1024, "CT", 1).Col);
				Assert.True(((CfgBase.ButtonInfo)fo.ToolBarInfo[0]).Enable);

				// SaveAllUser copies a group to every other user's file
				UsersData other = new UsersData();
				other.LoginID = "other";
				new SqlUsers(RunFolder.Open(gi)).Insert(other);
				// Copies only the Annotation group into the other user's file; the current login
				// stays pacs.
				fo.SaveAllUser("Annotation");
				Assert.Equal("pacs", gi.usersData.LoginID);
				// 1048592 is 0x00100010 written in decimal, as the tag appears in the saved XML.
				Assert.Contains("1048592", File.ReadAllText(RunFolder.Path2("etc", "users", "finder_opt_other.xml")));
				fo.DefaultSync = false;
				fo.SaveAllUser("Finder");
				// The Finder group carries DefaultSync, which is written as the text false.
				Assert.Contains("DefaultSync=\"false\"", File.ReadAllText(RunFolder.Path2("etc", "users", "finder_opt_other.xml")));
				break;
			case "CfgSearchOpt":
				CfgBase.SearchInfo si = new CfgBase.SearchInfo();
				si.name = "PatientID";
				si.width = 80;
				gi.cfgSearchOpt.SearchInfoList.Add(si);
				gi.cfgSearchOpt.Save();
				CfgBase.SearchInfo sback = (CfgBase.SearchInfo)new CfgSearchOpt(gi).SearchInfoList[0];
				Assert.Equal(80, sback.width);
				break;
			case "CfgReportGui":
				gi.cfgReportGui.ImpressionHeiht = 42.5f;
				gi.cfgReportGui.Save();
				Assert.Equal(42.5f, new CfgReportGui(gi).ImpressionHeiht);
				break;
			case "CfgReportOpt":
				gi.cfgReportOpt.MenuBar = false;
				gi.cfgReportOpt.AppCall1_FileName = "viewer";
				gi.cfgReportOpt.AppCall3_Arguments = "-id %PatientID%";
				gi.cfgReportOpt.Save();
				CfgReportOpt report = new CfgReportOpt(gi);
				Assert.False(report.MenuBar);
				Assert.Equal(new[] { "viewer", "-id %PatientID%" }, new[] { report.AppCall1_FileName, report.AppCall3_Arguments });
				break;
		}
	}

	[Fact]
	public void MissingFileKeepsDefaultsAndBrokenAttributeReadsZero()
	{
		GlobalInfo gi = RunFolder.Login();
		string file = RunFolder.Path2("etc", "CfgMonitor.xml");
		File.Delete(file);
		CfgMonitor monitor = new CfgMonitor(gi);
		// With no file, the constructor keeps its built-in default values.
		Assert.Equal("ftpuser", monitor.FujitsuFtpUser);
		File.WriteAllText(file, "<root><StorageMonitor Enable=\"yes\" Interval=\"ten\" Schedule=\"01:00\"/></root>");
		monitor = new CfgMonitor(gi);
		// "yes" is not read as true, and "ten" reads as 0, while a valid text attribute is still
		// kept.
		Assert.False(monitor.StorageEnable);
		Assert.Equal(0, monitor.StoragInterval);
		Assert.Equal("01:00", monitor.StorageSchedule);
		// Deleted again so that later tests see defaults.
		File.Delete(file);
	}

	[Fact]
	public void PidFilesAndSystemFileDownload()
	{
		GlobalInfo gi = RunFolder.Login();
		// Before DoStart there is no pid file for Viewer, so IsExit is true.
		Assert.True(gi.cfgSystem.IsExit("Viewer"));
		gi.cfgSystem.DoStart("Viewer");
		Assert.False(gi.cfgSystem.IsExit("Viewer"));
		// The pid file is named with the program name and the current process id.
		Assert.True(File.Exists(RunFolder.Path2("tmp", "pid", "Viewer." + System.Diagnostics.Process.GetCurrentProcess().Id)));

		// in process the server folder is the working folder: the file is fetched onto itself
		File.WriteAllBytes(RunFolder.Path2("bin", "plugin.dll"), new byte[] { 1, 2, 3 });
		DllLoader.Load(gi, "plugin.dll");
		// Identical bytes show that fetching the file onto itself does not empty it.
		Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(RunFolder.Path2("bin", "plugin.dll")));
	}

	[Fact]
	public void ActiveStorageMovesPastFullDisk()
	{
		GlobalInfo gi = RunFolder.Login();
		string saved = File.ReadAllText(RunFolder.Path2("etc", "CfgStorage.xml"));
		try
		{
			// Both items are ACTIVE for IMAGES. FULL has limit 0 and full action NEXT STORAGE, so
			// it must give way to NEXT.
			File.WriteAllText(RunFolder.Path2("etc", "CfgStorage.xml"), "<root><Storage>" +
				"<item name=\"FULL\" instance=\"IMAGES\" disk=\"../storage\" status=\"ACTIVE\" full=\"NEXT STORAGE\" limit=\"0\"/>" +
				"<item name=\"NEXT\" instance=\"IMAGES\" disk=\"../storage\" status=\"ACTIVE\" full=\"ERROR\" limit=\"100\"/>" +
				"</Storage><Check time=\"01:00-03:00\"/></root>");
			CfgStorage storage = new CfgStorage(gi);
			Assert.Equal("NEXT", storage.GetActiveStorage("IMAGES"));
			// A fresh instance reads FULL as INACTIVE, which shows that the switch was saved to
			// the file.
			Assert.Equal("INACTIVE", new CfgStorage(gi).items[0].status);
			Assert.Equal("../storage", storage.GetStorage("IMAGES"));

			File.Delete(RunFolder.Path2("etc", "CfgStorage.xml"));
			CfgStorage none = new CfgStorage(gi);
			// With no storage file, both lookups return null.
			Assert.Null(none.GetActiveStorage("IMAGES"));
			Assert.Null(none.FindStorage("IMAGES"));
		}
		finally
		{
			File.WriteAllText(RunFolder.Path2("etc", "CfgStorage.xml"), saved);
		}
	}
}
