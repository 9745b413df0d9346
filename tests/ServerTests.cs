/*
 * Drives the server jobs through RemoteClient, Storage and the Sql table classes in the run folder
 * from RunFolder. There each test logs in as "pacs" and shares one SQLite database and storage
 * tree. Image makes test images with their own accession, series and SOP instance UIDs, so tests
 * stay apart by using distinct accessions. Stored maps a database path written with backslashes to
 * a file under storage. Network and print cases reuse NetworkTests.StartPacs and dcmprscp through
 * Peer, and the last test runs the same jobs over the HTTP remoting server.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mivotix;
using Mivotix.Data.Table;
using Mivotix.Dicom.Data;
using Mivotix.Dicom.Scu;
using Mivotix.Remoting;
using Mivotix.Trace;
using SqlClientEx;
using Xunit;

public class ServerTests
{
	/// <summary>
	/// A CT image from tests/data/ct.dump with its own study (accession), series and instance, in the
	/// transfer syntax "evr", "ivr", "jpeg" or "rle".
	/// </summary>
	public static byte[] Image(string accession, string series, string sop, string xfer)
	{
		string dir = Dcmtk.TempDir();
		// The replacements make the study UID 1.2.3.4.<accession>, the series UID
		// 1.2.3.4.<accession>.<series> and the SOP instance UID
		// 1.2.3.4.<accession>.<series>.<sop>, and a Series Number line is appended; for S1, series
		// 2, sop 3 the SOP UID is 1.2.3.4.S1.2.3.
		string dump = File.ReadAllText(Dcmtk.Data("ct.dump")).Replace("ACC001", accession)
			.Replace("[1.2.3.4]", "[1.2.3.4." + accession + "]").Replace("[1.2.3.4.1]", "[1.2.3.4." + accession + "." + series + "]")
			.Replace("1.2.3.4.5.6.7", "1.2.3.4." + accession + "." + series + "." + sop) + "(0020,0011) IS [" + series + "]\n";
		File.WriteAllText(Path.Combine(dir, "x.dump"), dump);
		string evr = Path.Combine(dir, "evr.dcm"), outFile = Path.Combine(dir, xfer + ".dcm");
		// Only "ivr" is written implicit straight to the output; every other kind first becomes
		// evr.dcm, which the jpeg and rle cases then compress with dcmcjpeg or dcmcrle.
		Dcmtk.Run("dump2dcm", (xfer == "ivr" ? "--write-xfer-implicit " : "--write-xfer-little ") + Path.Combine(dir, "x.dump") + " " + (xfer == "ivr" ? outFile : evr));
		if (xfer == "jpeg") Dcmtk.Run("dcmcjpeg", "+el " + evr + " " + outFile);
		if (xfer == "rle") Dcmtk.Run("dcmcrle", evr + " " + outFile);
		return File.ReadAllBytes(xfer == "evr" ? evr : outFile);
	}

	public static StudyData Study(SqlConnectionEx conn, string accession)
	{
		StudyData key = new StudyData();
		key.AccessionNumber = accession;
		// Single throws unless exactly one study carries the accession.
		return new SqlStudy(conn).Select(key, "").Single();
	}

	public static string Stored(string relative)
	{
		// The database keeps relative paths with backslashes; they become forward slashes here.
		return RunFolder.Path2("storage", relative.Replace('\\', '/'));
	}

	static string Xfer(string file)
	{
		Dataset ds = new Dataset();
		ds.ReadFile(file, true);
		return ds.GetString(Tags.TransferSyntaxUID, "");
	}

	[Fact]
	public void StoreRegistersRowsAndPlacesFiles()
	{
		GlobalInfo gi = RunFolder.Login();
		SqlConnectionEx conn = RunFolder.Open(gi);
		RemoteClient rc = new RemoteClient(gi.SqlConnect, gi.UseRemoting);
		Assert.True(rc.StoreDicomFile(gi.cfgStorage, Image("S1", "1", "1", "evr"), 0));
		StudyData study = Study(conn, "S1");
		Assert.Equal(1, study.NumberOfImage);
		// The study path is the year, month and day of the study date, then the row id, each
		// followed by a backslash.
		Assert.Equal("2024\\01\\02\\" + study.StudyRowId + "\\", study.StudyPath);
		string cache = Stored(study.StudyPath + "dicomdir");
		// A stale dicomdir cache is planted so the later stores can be seen to delete it.
		File.WriteAllText(cache, "old");

		Assert.True(rc.StoreDicomFile(gi.cfgStorage, Image("S1", "1", "2", "ivr"), 0));
		Assert.True(rc.StoreDicomFile(gi.cfgStorage, Image("S1", "2", "3", "jpeg"), 0));
		Assert.True(rc.StoreDicomFile(gi.cfgStorage, Image("S1", "2", "4", "rle"), 0));
		Assert.True(rc.StoreDicomFile(gi.cfgStorage, Image("S1", "1", "1", "evr"), 0));	// the same image again
		Assert.False(File.Exists(cache));

		study = Study(conn, "S1");
		// Five stores give four images, because the repeat of 1.1.1 counts once.
		Assert.Equal(4, study.NumberOfImage);
		Assert.Equal(2, study.NumberOfSeries);
		ImageData key = new ImageData();
		key.StudyRowId = study.StudyRowId;
		// Ordering by SOP instance UID gives 1.1.1 (evr), 1.1.2 (ivr), 1.2.3 (jpeg) and 1.2.4
		// (rle), the order the transfer syntax list below relies on.
		ImageData[] images = new SqlImage(conn).Select(key).OrderBy(i => i.SOPInstanceUID).ToArray();
		Assert.Equal(4, images.Length);
		Assert.All(images, i => Assert.StartsWith(study.StudyPath, i.ImagePath));
		// Only the explicit VR file keeps its syntax; the implicit, JPEG and RLE inputs are all
		// stored as RLE lossless.
		Assert.Equal(new[] { UIDs.ExplicitVRLittleEndian, UIDs.RLELossless, UIDs.RLELossless, UIDs.RLELossless },
			images.Select(i => Xfer(Stored(i.ImagePath))));
		Assert.Equal("MONOCHROME2", images[0].PhotometricInterpretation);
		// FileSize records the size of the stored file, not of the input.
		Assert.Equal(new FileInfo(Stored(images[0].ImagePath)).Length, images[0].FileSize);
		SeriesData skey = new SeriesData();
		skey.StudyRowId = study.StudyRowId;
		// Each of the two series holds two images.
		Assert.All(new SqlSeries(conn).Select(skey, 0), s => Assert.Equal(2, s.NumberOfImage));
	}

	[Fact]
	public void ImportStoresAndLeavesTheSource()
	{
		GlobalInfo gi = RunFolder.Login();
		SqlConnectionEx conn = RunFolder.Open(gi);
		string source = Path.Combine(Dcmtk.TempDir(), "import.dcm");
		File.WriteAllBytes(source, Image("I1", "1", "1", "evr"));
		// DoImport returns non-null on success, copies the file byte for byte and leaves the
		// source in place.
		Assert.NotNull(new Storage(conn, gi.cfgStorage).DoImport(source, 0));
		Assert.True(File.Exists(source));
		ImageData key = new ImageData();
		key.StudyRowId = Study(conn, "I1").StudyRowId;
		Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(Stored(new SqlImage(conn).Select(key).Single().ImagePath)));

		// a data set with no transfer syntax is not stored: the source stays and no row is left
		string bare = Path.Combine(Dcmtk.TempDir(), "bare.dcm");
		File.WriteAllBytes(bare, Image("I2", "1", "1", "evr"));
		// dcmconv -F rewrites the file in place as a bare dataset without file meta information,
		// so it has no transfer syntax.
		Dcmtk.Run("dcmconv", "-F " + bare + " " + bare);
		Assert.ThrowsAny<Exception>(() => new Storage(conn, gi.cfgStorage).DoStore(bare, false, 0));
		Assert.True(File.Exists(bare));
		StudyData q = new StudyData();
		q.AccessionNumber = "I2";
		// Select gives null rather than an empty array when no row matches.
		Assert.Null(new SqlStudy(conn).Select(q, ""));
	}

	[Fact]
	public void DicomdirStorageAndFileJobsOnAStoredStudy()
	{
		GlobalInfo gi = RunFolder.Login();
		SqlConnectionEx conn = RunFolder.Open(gi);
		RemoteClient rc = new RemoteClient(gi.SqlConnect, gi.UseRemoting);
		rc.StoreDicomFile(gi.cfgStorage, Image("D1", "1", "1", "evr"), 0);
		rc.StoreDicomFile(gi.cfgStorage, Image("D1", "1", "2", "ivr"), 0);
		// a last series with no image (no photometric interpretation) gets no record
		string noImage = Path.Combine(Dcmtk.TempDir(), "noimage.dcm");
		File.WriteAllBytes(noImage, Image("D1", "2", "3", "evr"));
		// dcmodify -ea erases Photometric Interpretation, and -nb keeps no backup file beside it.
		Dcmtk.Run("dcmodify", "-nb -ea (0028,0004) " + noImage);
		rc.StoreDicomFile(gi.cfgStorage, File.ReadAllBytes(noImage), 0);
		StudyData study = Study(conn, "D1");
		string disk = gi.cfgStorage.FindStorage(study.Storage);
		// The storage root is joined with a backslash, the path form the server jobs take.
		string dirPath = disk + "\\" + study.StudyPath;

		// LoadDicomdir returns the built DICOMDIR and also writes it into the study folder, which
		// the next assertion compares.
		byte[] dicomdir = rc.LoadDicomdir(null, study.StudyRowId, study.StudyPath, dirPath + "dicomdir", disk);
		Assert.Equal(dicomdir, File.ReadAllBytes(Stored(study.StudyPath + "dicomdir")));
		string dump = Dcmtk.Run("dcmdump", Stored(study.StudyPath + "dicomdir"));
		foreach (string record in new[] { "PATIENT", "STUDY", "SERIES", "IMAGE" })
			Assert.Contains("(0004,1430) CS [" + record, dump);
		// A private element (0009,1001) carries the study row id.
		Assert.Contains("(0009,1001) CS [" + study.StudyRowId + "]", dump);
		Assert.Contains("(0008,103e) LO", dump);
		// one patient: the last root record is the first; neither IMAGE record links to a lower level
		Assert.Equal(Regex.Match(dump, @"\(0004,1200\) up (\d+)").Groups[1].Value, Regex.Match(dump, @"\(0004,1202\) up (\d+)").Groups[1].Value);
		// The two zero lower-level offsets match the two IMAGE records of series 1.
		Assert.Equal(2, Regex.Matches(dump, @"\(0004,1420\) up 0 ").Count);
		// the only SERIES record written is the last of its study
		Assert.Contains("(0004,1400) up 0 ", dump.Split(new[] { "(fffe,e000)" }, StringSplitOptions.None).Single(r => r.Contains("[SERIES")));

		ImageData key = new ImageData();
		key.StudyRowId = study.StudyRowId;
		ImageData[] images = new SqlImage(conn).Select(key).OrderBy(i => i.SOPInstanceUID).ToArray();
		// After the ordering, images[0] is the explicit VR file and images[1] the implicit input,
		// which was stored as RLE.
		string evr = disk + "\\" + images[0].ImagePath, rle = disk + "\\" + images[1].ImagePath;
		// "SVR" and "RLE" return the stored bytes unchanged, while "RAW" and "JPG" convert to
		// explicit VR little endian and JPEG lossless; a missing file gives null.
		Assert.Equal(File.ReadAllBytes(Stored(images[0].ImagePath)), rc.LoadStorage(null, evr, "SVR"));
		Assert.Equal(File.ReadAllBytes(Stored(images[1].ImagePath)), rc.LoadStorage(null, rle, "RLE"));
		string tmp = Path.GetTempFileName();
		File.WriteAllBytes(tmp, rc.LoadStorage(null, rle, "RAW"));
		Assert.Equal(UIDs.ExplicitVRLittleEndian, Xfer(tmp));
		File.WriteAllBytes(tmp, rc.LoadStorage(null, rle, "JPG"));
		Assert.Equal(UIDs.JPEGLossless, Xfer(tmp));
		Assert.Null(rc.LoadStorage(null, rle + ".missing", "SVR"));

		// Entry 0 holds the header data without pixel data, and entry 1 the file position and
		// length of the frame, which the ranged LoadStorage then reads.
		Hashtable[] info = rc.LoadMultiFrameInfo(null, rle);
		Assert.Equal(2, info.Length);
		byte[] frame = rc.LoadStorage(null, rle, (long)info[1]["pos"], (int)info[1]["len"]);
		Assert.Equal(2, BitConverter.ToInt32(frame, 0));	// RLE header: two segments
		Dataset head = new Dataset((byte[])info[0]["data"]);
		Assert.False(head.Contains(Tag.PixelData));
		Assert.Equal(4, head.GetInt(HexTags.Rows, 0));

		// A planted cache again shows that modifying an image deletes the study's dicomdir.
		File.WriteAllText(Stored(study.StudyPath + "dicomdir"), "old");
		DcmModifyTags tags = new DcmModifyTags();
		tags.Add(Tags.PatientName, "Roe^Jane");
		Assert.Equal(0, rc.DcmModifyFile(null, evr, tags));
		Assert.Contains("(0010,0010) PN [Roe^Jane]", Dcmtk.Run("dcmdump", Stored(images[0].ImagePath)));
		Assert.False(File.Exists(Stored(study.StudyPath + "dicomdir")));
		Assert.Equal(0, rc.DcmDeleteFile(null, evr));
		Assert.False(File.Exists(Stored(images[0].ImagePath)));
	}

	[Fact]
	public void DeleteStudyCompleteOrKeepingTheRow()
	{
		GlobalInfo gi = RunFolder.Login();
		SqlConnectionEx conn = RunFolder.Open(gi);
		RemoteClient rc = new RemoteClient(gi.SqlConnect, gi.UseRemoting);
		rc.StoreDicomFile(gi.cfgStorage, Image("X1", "1", "1", "evr"), 0);
		rc.StoreDicomFile(gi.cfgStorage, Image("X2", "1", "1", "evr"), 0);
		StudyData keep = Study(conn, "X1"), drop = Study(conn, "X2");
		string disk = gi.cfgStorage.FindStorage("IMAGES");

		// With false the folder and image rows go but the study row stays, its path emptied and
		// its image count zeroed.
		Assert.Equal(0, rc.DeleteStudy(null, disk, keep.StudyRowId, false));
		Assert.False(Directory.Exists(Stored(keep.StudyPath)));
		StudyData kept = Study(conn, "X1");
		Assert.Equal("", kept.StudyPath);
		Assert.Equal(0, kept.NumberOfImage);
		ImageData key = new ImageData();
		key.StudyRowId = keep.StudyRowId;
		Assert.Null(new SqlImage(conn).Select(key));

		// With true the row goes too, and deleting it again returns -1.
		Assert.Equal(0, rc.DeleteStudy(null, disk, drop.StudyRowId, true));
		StudyData q = new StudyData();
		q.AccessionNumber = "X2";
		Assert.Null(new SqlStudy(conn).Select(q, ""));
		Assert.Equal(-1, rc.DeleteStudy(null, disk, drop.StudyRowId, true));
	}

	[Fact]
	public void FindMarksLocalStudiesAndPrintReachesPrinter()
	{
		GlobalInfo gi = RunFolder.Login();
		RemoteClient rc = new RemoteClient(gi.SqlConnect, gi.UseRemoting);
		rc.StoreDicomFile(gi.cfgStorage, File.ReadAllBytes(Dcmtk.Make("ct.dump", Dcmtk.TempDir(), "ct.dcm", "--write-xfer-little")), 0);
		using (Peer pacs = NetworkTests.StartPacs())
		{
			StudyData[] found = rc.FindStudy(1, "127.0.0.1", pacs.Port, "QRSCP", "MIVOTIX", 16384, "PID001", "", "",
				new DateTime(2000, 1, 1), new DateTime(2030, 1, 1)).OrderBy(s => s.StudyInstanceUID).ToArray();
			Assert.Equal(new[] { true, false }, found.Select(s => s.IsLocalData));
			Assert.NotEqual(0, found[0].StudyRowId);
			Assert.Equal("MR", rc.FindSeries(1, "127.0.0.1", pacs.Port, "QRSCP", "MIVOTIX", 16384, "1.2.3.5").Single().Modality);
			// A refused association gives null.
			Assert.Null(rc.FindStudy(1, "127.0.0.1", pacs.Port, "WRONG", "MIVOTIX", 16384, "PID001", "", "",
				new DateTime(2000, 1, 1), new DateTime(2030, 1, 1)));
		}
		using (Peer printer = new Peer("prn.cfg", "dcmprscp", "-p PRN", false))
		{
			Dataset image = new Dataset();
			image.ReadFile(CodecTests.MakeImage(printer.Dir, "g8", 8, 8, 1), true);
			PrinterInfo info = new PrinterInfo(true, "PRN");
			info.IP = "127.0.0.1";
			info.PORT = printer.Port.ToString();
			info.CalledAET = "PRN";
			info.CallingAET = "MIVOTIX";
			info.FilmSizeID = "8INX10IN";
			info.ImageDisplayFormat = "STANDARD\\1,1";
			Assert.Equal(0, rc.DicomPrint(info, new[] { image }));
			info.FilmSizeID = "NOSUCHSIZE";
			// An unknown film size makes the print fail with -1.
			Assert.Equal(-1, rc.DicomPrint(info, new[] { image }));
			// Single shows that the failed attempt left no second film session file.
			string sp = Dcmtk.Run("dcmdump", Directory.GetFiles(Path.Combine(printer.Dir, "db"), "SP_*.dcm").Single());
			Assert.Contains("(2010,0050) CS [8INX10IN]", sp);
		}
	}

	[Fact]
	public void FileAndLogJobs()
	{
		GlobalInfo gi = RunFolder.Login();
		RemoteClient rc = new RemoteClient(gi.SqlConnect, gi.UseRemoting);

		// The take-out record is appended to a monthly CSV in log/, named TAKEOUT_ plus year and
		// month and written in shift_jis, so the kanji read back.
		Assert.Equal(0, rc.DataTakeOutLog("pacs", "山田", "PID001", "ACC", "CD"));
		string csv = RunFolder.Path2("log", "TAKEOUT_" + DateTime.Now.ToString("yyyyMM") + ".csv");
		Assert.Contains("\"pacs\",\"山田\",\"PID001\"", File.ReadAllText(csv, Encoding.GetEncoding("shift_jis")));

		string counter = RunFolder.Path2("tmp", "acc.txt");
		// The counter is capped at 3, so after 3 it wraps back to 1.
		Assert.Equal(new[] { 1, 2, 3, 1 }, Enumerable.Range(0, 4).Select(i => rc.GetAccessionNumber(counter, 3)));

		for (int i = 0; i < 3; i++) MivotixTrace.LogError("line" + i);
		// Two lines come back with the newest last; with a first argument of 3 the result is null.
		ArrayList last = rc.LoadLogData(0, 2);
		Assert.Equal(2, last.Count);
		Assert.EndsWith("line2", (string)last[1]);
		Assert.Null(rc.LoadLogData(3, 2));

		// Paths are relative to the working folder bin/, so ../tmp reaches tmp/ in the run folder.
		Assert.Equal(0, rc.SaveSystemFile("../tmp/files/a.txt", Encoding.ASCII.GetBytes("abcdef")));
		Assert.Equal("abcdef", Encoding.ASCII.GetString(rc.LoadSystemFile("../tmp/files/a.txt")));
		// A ranged read at offset 2 with length 3 of "abcdef" gives "cde".
		Assert.Equal("cde", Encoding.ASCII.GetString(rc.LoadStorage(null, "../tmp/files/a.txt", 2, 3)));
		Assert.Equal(0, rc.CopyReportFile("../tmp/files/a.txt", "../tmp/files/b.txt"));
		Assert.Equal(2, rc.GetFiles("../tmp/files", "*.txt").Length);
		Assert.Null(rc.LoadReportFile("../tmp/files/none.txt"));

		File.WriteAllBytes(RunFolder.Path2("rgb", "HOT.RGB"), new byte[768]);
		Assert.EndsWith("HOT.RGB", rc.GetColorMapList().Single());
		// The color map is found by a relative path with backslashes, and all 768 bytes come back.
		Assert.Equal(768, rc.GetColorMap("..\\rgb\\HOT.RGB").Length);
	}

	[Fact]
	public void SqlPassThroughAndTableClasses()
	{
		GlobalInfo gi = RunFolder.Login();
		RemoteClient rc = new RemoteClient(gi.SqlConnect, gi.UseRemoting);
		// The insert returns the new row id, which the next statements use.
		long id = rc.ExecuteScalarEx("INSERT INTO Patient (PatientID, PatientName) VALUES ('P9', 'Nine')");
		Assert.Equal(1, rc.ExecuteNonQuery("UPDATE Patient SET PatientSex='F' WHERE PatientRowId=" + id));
		// Reader values come back as strings in a row-by-column array.
		Assert.Equal("F", rc.ExecuteReaderEx("select PatientSex from Patient where PatientRowId=" + id, 0).Values[0][0]);

		SqlConnectionEx conn = RunFolder.Open(gi);
		// The table classes run here through RemoteClient, and later checks reread the same rows
		// through a direct connection.
		SqlPatient patients = new SqlPatient(rc);
		PatientData pq = new PatientData();
		pq.PatientID = "P9";
		PatientData nine = patients.Select(pq, null).Single();
		Assert.Equal("Nine", nine.PatientName);
		PatientData ten = new PatientData();
		ten.PatientID = "P10";
		ten.PatientName = "Ten";
		ten.PatientComments = "Comment";
		Assert.Equal(1, patients.Insert(ten));
		pq.PatientID = "P10";
		Assert.Equal("Comment", patients.Select(pq, null).Single().PatientComments);
		pq.PatientID = "P9";
		nine.PatientName = "Nine^Updated";
		Assert.Equal(1, patients.Update(nine));
		Assert.Equal("Nine^Updated", patients.Select(pq, null).Single().PatientName);
		Assert.Equal(1, patients.Delete(nine));
		Assert.Null(patients.Select(pq, null));

		rc.StoreDicomFile(gi.cfgStorage, Image("T1", "1", "1", "evr"), 0);
		StudyData study = Study(conn, "T1");
		SqlStudy sqlStudy = new SqlStudy(rc);
		// Owner 5 takes the lock, and owner 6 can neither take nor release it while 5 holds it.
		Assert.True(sqlStudy.Lock(study.StudyRowId, 5, false));
		Assert.False(sqlStudy.Lock(study.StudyRowId, 6, false));
		Assert.False(sqlStudy.Unlock(study.StudyRowId, 6, false));
		Assert.True(sqlStudy.Unlock(study.StudyRowId, 5, false));
		Assert.Equal(study.StudyPath, sqlStudy.GetKeyImagePath("PID001", study.StudyPath));
		// Any path passed in is expected to yield the stored study's path for the patient.
		Assert.Equal(study.StudyPath, sqlStudy.GetKeyImagePath("PID001", "other"));
		SeriesData skey = new SeriesData();
		skey.StudyRowId = study.StudyRowId;
		SeriesData series = new SqlSeries(rc).Select(skey, 0).Single();
		series.SeriesDescription = "AXIAL";
		Assert.Equal(1, new SqlSeries(rc).Update(series));
		Assert.Equal("AXIAL", new SqlSeries(conn).Select(skey, 0).Single().SeriesDescription);
		ImageData ikey = new ImageData();
		ikey.StudyRowId = study.StudyRowId;
		ImageData image = new SqlImage(rc).Select(ikey).Single();
		ImageData change = new ImageData();
		// Only the row id and ImageType are set, and the update changes just that field.
		change.ImageRowId = image.ImageRowId;
		change.ImageType = "DERIVED";
		Assert.Equal(1, new SqlImage(rc).Update(change));
		Assert.Equal("DERIVED", new SqlImage(conn).Select(ikey).Single().ImageType);
		// no row id: nothing is deleted or updated
		Assert.Equal(0, new SqlImage(conn).Delete(new ImageData()));
		Assert.Single(new SqlImage(conn).Select(ikey));
		StudyData noRow = new StudyData();
		noRow.StudyDescription = "ALL";
		Assert.Equal(0, new SqlStudy(conn).Update(noRow));
		Assert.NotEqual("ALL", Study(conn, "T1").StudyDescription);

		SqlUsers users = new SqlUsers(conn);
		UsersData user = new UsersData();
		user.LoginID = "doctor";
		users.Insert(user);
		// a failed update does not show the password
		user.Password = "secret1";
		// The new connection is never opened, so Update fails, and the exception message must omit
		// the password.
		Exception failed = Assert.ThrowsAny<Exception>(() => new SqlUsers(new SqlConnectionEx(gi.SqlConnect)).Update(user));
		Assert.DoesNotContain("secret1", failed.Message);
		// A new user's role is 128 '0' characters.
		Assert.Equal(new string('0', 128), new string(users.Select(user.UserRowId, null, null, null, 0).Single().UserRole));
		GroupsData group = new GroupsData();
		group.GroupName = "CT";
		new SqlGroups(conn).Insert(group);
		// Membership lists are "#" plus the row id, and removing the only group leaves "".
		Assert.Equal("#" + group.GroupRowId, users.AddGroup(user.UserRowId, group.GroupRowId).GroupList);
		Assert.Equal("", users.DelGroup(user.UserRowId, group.GroupRowId).GroupList);
		Assert.Equal("#" + user.UserRowId, new SqlGroups(conn).AddUser(group.GroupRowId, user.UserRowId).UserList);

		SqlFetchJob jobs = new SqlFetchJob(conn);
		FetchJobData job = new FetchJobData();
		job.Command = 1;
		job._00100020 = "PID001";
		jobs.Insert(job);
		job.Status = 2;
		jobs.Update(job);
		FetchJobData jq = new FetchJobData();
		jq.FetchJobRowId = job.FetchJobRowId;
		Assert.Equal(2, jobs.Select(jq, 0).Single().Status);

		SqlFetchSch schedules = new SqlFetchSch(conn);
		FetchSchData sch = new FetchSchData();
		sch.sw = 1;
		sch.ScheduleFm = "01:00";
		schedules.Insert(sch);
		sch.ScheduleTo = "02:00";
		Assert.Equal(1, schedules.Update(sch));
		FetchSchData sq = new FetchSchData();
		sq.FetchSchRowId = sch.FetchSchRowId;
		FetchSchData back = schedules.Select(sq, 0).Single();
		Assert.Equal(new[] { "01:00", "02:00" }, new[] { back.ScheduleFm, back.ScheduleTo });
		Assert.Equal(1, schedules.Delete(sch.FetchSchRowId));
	}

	[Fact]
	public void JobsOverHttpRemoting()
	{
		GlobalInfo gi = RunFolder.Login();
		RemoteServer server = new RemoteServer();
		server.Start();
		try
		{
			// Gives the server time to start listening before the first call.
			System.Threading.Thread.Sleep(1000);
			RemoteClient rc = new RemoteClient(gi.SqlConnect, "http://localhost:8085/RemoteObject");
			Assert.True(rc.StoreDicomFile(gi.cfgStorage, Image("H1", "1", "1", "ivr"), 0));
			StudyData study = new SqlStudy(rc).Select("select * from Study where AccessionNumber='H1'", 0).Single();
			string disk = gi.cfgStorage.FindStorage(study.Storage);
			byte[] dicomdir = rc.LoadDicomdir(null, study.StudyRowId, study.StudyPath, disk + "\\" + study.StudyPath + "dicomdir", disk);
			// A Part 10 file has the 'D' of its DICM prefix at byte 128, right after the preamble.
			Assert.Equal((byte)'D', dicomdir[128]);
			// A new counter file starts at 1.
			Assert.Equal(1, rc.GetAccessionNumber(RunFolder.Path2("tmp", "http.txt"), 9));
		}
		finally
		{
			server.Stop();
		}
	}
}
