/*
 * Runs the FindSCU and PrintSCU clients against DCMTK servers started through Peer: dcmqrscp for
 * queries and dcmprscp for printing. StartPacs derives a second study from ct.dump by text
 * replacement and indexes both files into the server database before any query; ServerTests calls
 * the same method. Client fixes the host, port and AE titles, varying only the called AE.
 */
using System;
using System.IO;
using System.Linq;
using Mivotix.Dicom.Data;
using Mivotix.Dicom.Scu;
using Xunit;

public class NetworkTests
{
	/// <summary>dcmqrscp with two studies of patient PID001: 2024-01-02 (CT) and 2025-05-05 (MR).</summary>
	public static Peer StartPacs()
	{
		Peer pacs = new Peer("qr.cfg", "dcmqrscp", "", true);
		string dump = File.ReadAllText(Dcmtk.Data("ct.dump"));
		string second = Path.Combine(pacs.Dir, "mr.dump");
		File.WriteAllText(second, dump.Replace("20240102", "20250505").Replace("[1.2.3.4", "[1.2.3.5").Replace("ACC001", "ACC002")
			.Replace("[CT]", "[MR]").Replace("1.2.3.4.5.6.7", "1.2.3.5.5.6.7"));
		string ct = Dcmtk.Make("ct.dump", pacs.Dir, "ct.dcm", "--write-xfer-little");
		string mr = Path.Combine(pacs.Dir, "mr.dcm");
		Dcmtk.Run("dump2dcm", "--write-xfer-little " + second + " " + mr);
		// dcmqridx registers both files in the server's db folder.
		Dcmtk.Run("dcmqridx", Path.Combine(pacs.Dir, "db") + " " + ct + " " + mr);
		return pacs;
	}

	static FindSCU Client(Peer pacs, string called)
	{
		FindSCU f = new FindSCU(1);
		f.Host = "127.0.0.1";
		f.Port = pacs.Port;
		f.CalledAET = called;
		f.CallingAET = "MIVOTIX";
		f.MaxPduLength = 4096;
		return f;
	}

	[Fact]
	public void FindStudiesAndSeries()
	{
		using (Peer pacs = StartPacs())
		{
			FindSCU f = Client(pacs, "QRSCP");
			Assert.True(f.Open());
			Dataset[] all = f.FindStudy("PID001", "", "", new DateTime(2000, 1, 1), new DateTime(2030, 1, 1));
			Assert.Equal(new[] { "1.2.3.4", "1.2.3.5" }, all.Select(d => d.GetString(Tag.StudyInstanceUID, "")).OrderBy(s => s));
			// The wildcard name and the year-long date range leave only the CT study.
			Dataset[] y2024 = f.FindStudy("", "Doe*", "", new DateTime(2024, 1, 1), new DateTime(2024, 12, 31));
			Dataset ct = Assert.Single(y2024);
			Assert.Equal("ACC001", ct.GetString(Tag.AccessionNumber, ""));
			Assert.Equal("20240102", ct.GetString(Tag.StudyDate, ""));
			Assert.Equal("Doe^John", ct.GetString(Tag.PatientName, ""));
			// No match gives null, not an empty array.
			Assert.Null(f.FindStudy("NOBODY", "", "", new DateTime(2000, 1, 1), new DateTime(2030, 1, 1)));

			Dataset series = Assert.Single(f.FindSeries("1.2.3.5"));
			Assert.Equal("1.2.3.5.1", series.GetString(Tag.SeriesInstanceUID, ""));
			Assert.Equal("MR", series.GetString(Tag.Modality, ""));
			f.Close(true);
		}
	}

	[Fact]
	public void RefusedAssociations()
	{
		using (Peer pacs = StartPacs())
		{
			// An unknown called AE is refused, and Open reports false instead of throwing.
			Assert.False(Client(pacs, "WRONGAET").Open());
		}
		FindSCU nobody = new FindSCU(1);
		nobody.Host = "127.0.0.1";
		// A free port has no listener, so the connection fails.
		nobody.Port = Peer.FreePort();
		Assert.False(nobody.Open());
	}

	[Fact]
	public void PrintTwoImageBoxes()
	{
		using (Peer printer = new Peer("prn.cfg", "dcmprscp", "-p PRN", false))
		{
			Dataset image = new Dataset();
			image.ReadFile(CodecTests.MakeImage(printer.Dir, "g8", 8, 8, 1), true);
			PrinterInfo info = new PrinterInfo(true, "PRN");
			info.isColorPrinter = false;
			info.FilmSizeID = "14INX17IN";
			// The display format asks for two image boxes, filled by the two datasets passed
			// below.
			info.ImageDisplayFormat = "STANDARD\\1,2";
			info.MagnificationType = "BILINEAR";
			info.MediumType = "BLUE FILM";
			info.NumberOfCopies = "1";
			PrintSCU scu = new PrintSCU();
			scu.Host = "127.0.0.1";
			scu.Port = printer.Port;
			scu.CalledAET = "PRN";
			scu.CallingAET = "MIVOTIX";
			Assert.Equal(0, scu.Print(info, new[] { image, image }));

			string db = Path.Combine(printer.Dir, "db");
			string sp = Dcmtk.Run("dcmdump", Directory.GetFiles(db, "SP_*.dcm").Single());
			Assert.Contains("(2010,0050) CS [14INX17IN]", sp);
			Assert.Contains("(2010,0010) ST [STANDARD\\1,2]", sp);
			Assert.Contains("(2010,0060) CS [BILINEAR]", sp);
			Assert.Contains("(2100,0070) AE [MIVOTIX]", sp);
			// The printer stores one HG_ file per printed image box.
			Assert.Equal(2, Directory.GetFiles(db, "HG_*.dcm").Length);
		}
	}
}
