/*
 * Builds small synthetic CT files by writing DICOM dump text and converting it with dcmtk's
 * dump2dcm, loads them through DcmData, and checks the viewer by rendering DcmViewImage into
 * 256x256 bitmaps and reading back pixel colours. Every sample follows a known formula, so tests
 * can predict exact rescaled values, window results, and where the bright disc lands after zoom,
 * turns or slice-line geometry. Ct, Load, View, Render, Lit and Click form the shared path: a file
 * is made, loaded as the first image of its first series, wrapped in a zoom-1 view, drawn with
 * nearest-neighbour sampling, then measured by lit pixels or driven by mouse events. The
 * thread-culture and Console.Out changes are put back in finally blocks.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Mivotix;
using Mivotix.Data.Table;
using Mivotix.Dicom.View;
using Mivotix.Remoting;
using SqlClientEx;
using Xunit;

/// <summary>
/// Every test but the patient encryption one starts with RunFolder.Login, and most write their
/// files into a fresh folder from Dcmtk.TempDir.
/// </summary>
public class ViewTests
{
	/// <summary>
	/// A CT image made with dump2dcm: values 1000 + 30x + 5y + 100 per frame, with a disc of 3000
	/// around (20,20) in frame 0; 0.5 mm pixels unless told otherwise.
	/// </summary>
	public static string Ct(string dir, string name, int rows = 48, int cols = 64, int frames = 1, bool window = true,
		string iop = "1\\0\\0\\0\\1\\0", string ipp = "0\\0\\0", string instance = "1", string series = "1",
		bool overlay = false, string spacing = "0.5\\0.5", string xfer = "--write-xfer-little")
	{
		// Samples are written as one backslash-separated list of four-digit hex words, frame by
		// frame and row by row, which is the order of the pixel data element's OW value.
		StringBuilder px = new StringBuilder();
		for (int f = 0; f < frames; f++)
			for (int y = 0; y < rows; y++)
				for (int x = 0; x < cols; x++)
				{
					// The disc is each pixel whose squared distance from (20,20) is under 64, a
					// radius just below 8, and it exists only in frame 0. Example: (2,40) in frame
					// 0 gives 1000 + 60 + 200 = 1260, and (0,0) in frame 1 gives 1000 + 100 =
					// 1100.
					int v = (f == 0 && (x - 20) * (x - 20) + (y - 20) * (y - 20) < 64) ? 3000 : 1000 + x * 30 + y * 5 + f * 100;
					if (px.Length > 0) px.Append('\\');
					px.Append(v.ToString("x4"));
				}
		// The dump declares 16 bits allocated with 12 stored, unsigned MONOCHROME2, and a rescale
		// of slope 1 and intercept -1024, so a stored 3000 reads as 1976. The window 1000/2000 and
		// the frame count appear only when asked for. The optional overlay is 16x16 at one bit per
		// pixel, and its sixteen all-ones words give 256 set bits, the whole overlay. Series and
		// instance numbers also go into the UIDs, so files made with different values stay
		// distinct.
		string dump = "(0008,0016) UI =CTImageStorage\n(0008,0018) UI [1.2.826.0.1.9." + series + "." + instance + "]\n" +
			"(0008,0020) DA [20240102]\n(0008,0030) TM [101500]\n(0008,0050) SH [VIEW1]\n(0008,0060) CS [CT]\n" +
			"(0010,0010) PN [Doe^Jane]\n(0010,0020) LO [PV1]\n(0020,000d) UI [1.2.826.0.1.9]\n(0020,000e) UI [1.2.826.0.1.9." + series + "]\n" +
			"(0020,0010) SH [S1]\n(0020,0011) IS [" + series + "]\n(0020,0013) IS [" + instance + "]\n" +
			"(0020,0032) DS [" + ipp + "]\n(0020,0037) DS [" + iop + "]\n(0020,0052) UI [1.2.826.0.1.9.9]\n" +
			"(0028,0002) US 1\n(0028,0004) CS [MONOCHROME2]\n" + (frames > 1 ? "(0028,0008) IS [" + frames + "]\n" : "") +
			"(0028,0010) US " + rows + "\n(0028,0011) US " + cols + "\n(0028,0030) DS [" + spacing + "]\n" +
			"(0028,0100) US 16\n(0028,0101) US 12\n(0028,0102) US 11\n(0028,0103) US 0\n" +
			(window ? "(0028,1050) DS [1000]\n(0028,1051) DS [2000]\n" : "") + "(0028,1052) DS [-1024]\n(0028,1053) DS [1]\n" +
			(overlay ? "(6000,0010) US 16\n(6000,0011) US 16\n(6000,0050) SS 1\\1\n(6000,0100) US 1\n(6000,0102) US 0\n(6000,3000) OW " +
				string.Join("\\", Enumerable.Repeat("ffff", 16)) + "\n" : "") +
			"(7fe0,0010) OW " + px + "\n";
		// The dump is kept next to the output with a .dump suffix; WindowLevelAutomaticAndManual
		// edits it and converts it again.
		string dumpFile = Path.Combine(dir, name + ".dump"), file = Path.Combine(dir, name);
		File.WriteAllText(dumpFile, dump);
		// +l raises dump2dcm's line length limit: the pixel data line alone holds about five
		// characters per sample, roughly 15360 for one 48x64 frame. The xfer option picks the
		// transfer syntax, explicit VR little endian by default.
		Dcmtk.Run("dump2dcm", "+l 9999999 " + xfer + " " + dumpFile + " " + file);
		return file;
	}

	public static DcmDataImage Load(GlobalInfo gi, string file)
	{
		// Each call makes a new DcmData, so the image comes from a fresh study, and only the first
		// image of the first series is returned.
		DcmDataStudy std = new DcmData(gi).AddData(file);
		return std.DcmDataSeriesList[0].DcmDataImageList[0];
	}

	/// <summary>A view of img at zoom 1 with the image at the origin, so view and image coordinates match.</summary>
	public static DcmViewImage View(GlobalInfo gi, DcmDataImage img)
	{
		DcmViewImage view = new DcmViewImage(null);
		view.globalInfo = gi;
		view.drawingArea = new Rectangle(0, 0, 256, 256);
		view.SetDcmDataImage(img);
		// The frame count is copied from the image so the view can step through every frame, as
		// the ROI and multi-frame tests do.
		view.NumberOfFrames = img.NumberOfFrames;
		view.SetImageSplitSize(256, 256);
		return view;
	}

	public static Bitmap Render(DcmViewImage view, int annotation = 0)
	{
		// The bitmap matches the 256x256 drawing area set by View; annotation is passed through, 0
		// in most tests and 1 where corner text and scale bars are checked.
		Bitmap bmp = new Bitmap(256, 256);
		using (Graphics g = Graphics.FromImage(bmp))
		{
			g.Clear(Color.Black);
			// Nearest-neighbour sampling keeps each image pixel a sharp block, so exact colours
			// can be read at chosen points; on the black background anything lit came from the
			// image or its marks.
			view.DrawImage(g, view.drawingArea, annotation, InterpolationMode.NearestNeighbor, null);
		}
		return bmp;
	}

	/// <summary>
	/// Counts pixels in area whose red or green channel exceeds 128; blue is not looked at. Used to
	/// compare how much text or line work a render holds.
	/// </summary>
	static int Lit(Bitmap bmp, Rectangle area)
	{
		int n = 0;
		for (int y = area.Top; y < area.Bottom; y++)
			for (int x = area.Left; x < area.Right; x++)
				if (Math.Max(bmp.GetPixel(x, y).R, bmp.GetPixel(x, y).G) > 128) n++;
		return n;
	}

	static MouseEventArgs Click(float x, float y, int clicks = 1)
	{
		// A left-button press; the float coordinates are truncated to int, and clicks of 2 stands
		// for a double click.
		return new MouseEventArgs(MouseButtons.Left, clicks, (int)x, (int)y, 0);
	}

	[Fact]
	public void LoadFilesAndDicomdir()
	{
		GlobalInfo gi = RunFolder.Login();
		string dir = Dcmtk.TempDir();
		DcmData data = new DcmData(gi);
		// A plain file is read in full at once, so its load status is 1 and its size and transfer
		// syntax are known.
		DcmDataStudy std = data.AddData(Ct(dir, "a.dcm"));
		Assert.Equal("Doe^Jane", data.GetPatientData("PV1").PatientName);
		DcmDataImage img = std.DcmDataSeriesList[0].DcmDataImageList[0];
		Assert.Equal(1, img.LoadStatus);
		Assert.Equal(new[] { 48, 64 }, new[] { img.Rows, img.Columns });
		Assert.Equal(Mivotix.Dicom.Data.UIDs.ExplicitVRLittleEndian, img.TransferSyntaxUID);
		File.WriteAllText(Path.Combine(dir, "notes.txt"), "x");
		// A file that is not DICOM gives a null study instead of an exception.
		Assert.Null(data.AddData(Path.Combine(dir, "notes.txt")));

		// A second folder mimics a disc: two images under IMAGES, instance 2 created first, plus a
		// DICOMDIR that dcmmkdir builds with +r to recurse and +id for the input folder.
		string cd = Dcmtk.TempDir();
		Directory.CreateDirectory(Path.Combine(cd, "IMAGES"));
		File.Move(Ct(cd, "b.dcm", instance: "2"), Path.Combine(cd, "IMAGES", "IM2"));
		File.Move(Ct(cd, "c.dcm", instance: "1"), Path.Combine(cd, "IMAGES", "IM1"));
		// The command runs through sh so it can cd first, because the DICOMDIR stores file paths
		// relative to the folder it lies in.
		Dcmtk.Run("sh", "-c \"cd " + cd + " && dcmmkdir +r +id . IMAGES\"");
		DcmData disc = new DcmData(gi);
		DcmDataStudy dstd = disc.AddData(Path.Combine(cd, "DICOMDIR"));
		DcmDataImage[] images = dstd.DcmDataSeriesList[0].DcmDataImageList;
		// Images opened through a DICOMDIR come back in instance order with load status 0, and
		// their pixels arrive only when DcmImageLoader.LoadImage is called.
		Assert.Equal(new[] { "1", "2" }, images.Select(i => i.InstanceNumber));
		Assert.All(images, i => Assert.Equal(0, i.LoadStatus));
		Assert.True(DcmImageLoader.LoadImage(images[1], 0, gi));
		// One 48x64 frame of 16-bit samples is 6144 bytes.
		Assert.Equal(48 * 64 * 2, images[1].PixelList[0].PixelData.Length);
	}

	[Fact]
	public void OpenStoredStudyFromServer()
	{
		GlobalInfo gi = RunFolder.Login();
		RemoteClient rc = new RemoteClient(gi.SqlConnect, gi.UseRemoting);
		// Two copies of the same image go to the server, one labelled evr and one ivr;
		// ServerTests.Study then finds the stored study for V1.
		rc.StoreDicomFile(gi.cfgStorage, ServerTests.Image("V1", "1", "1", "evr"), 0);
		rc.StoreDicomFile(gi.cfgStorage, ServerTests.Image("V1", "1", "2", "ivr"), 0);
		StudyData sd = ServerTests.Study(RunFolder.Open(gi), "V1");

		DcmData data = new DcmData(gi);
		// The view is given a study row and accession number instead of files, so GetImageData
		// must pull the study from the server into the shared DcmData.
		DcmViewImage view = new DcmViewImage(null);
		view.globalInfo = gi;
		view.dcmData = data;
		view.StudyRowId = sd.StudyRowId;
		view.AccessionNumber = "V1";
		// The culture is swapped only while the study loads and is restored in finally, so later
		// tests do not run under the decimal comma.
		System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
		System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");	// decimal comma
		try
		{
			Assert.Null(view.GetImageData());	// no series chosen yet, but the study is now loaded
		}
		finally
		{
			System.Threading.Thread.CurrentThread.CurrentCulture = culture;
		}
		DcmDataImage[] images = data.GetStudyData().DcmDataSeriesList[0].DcmDataImageList;
		Assert.Equal(2, images.Length);
		// The position must come back exact although it was parsed while the decimal-comma culture
		// was set.
		Assert.Equal(new[] { -10.5f, 20f, 30.25f }, images[0].ImagePosition);
		Assert.All(images, i => Assert.Equal(DcmData.DcmMode.SOLID_SERVER, i.dcmMode));
		foreach (DcmDataImage i in images)
			Assert.True(DcmImageLoader.LoadImage(i, 0, gi));
		// Take(24) compares the first twelve 16-bit samples of the two copies.
		Assert.Equal(images[0].PixelList[0].PixelData.Take(24), images[1].PixelList[0].PixelData.Take(24));	// EVR and RLE-stored copies
		Assert.Equal(Mivotix.Dicom.Data.UIDs.RLELossless, images[1].TransferSyntaxUID);
	}

	[Theory]
	[InlineData("native")]
	[InlineData("jpeg")]
	[InlineData("rle")]
	public void DecodeAndReloadPixels(string kind)
	{
		GlobalInfo gi = RunFolder.Login();
		string dir = Dcmtk.TempDir();
		// file starts as the native two-frame file with the overlay and is replaced by a
		// compressed copy for the jpeg and rle cases; +el makes dcmcjpeg encode losslessly, so the
		// decoded bytes can match exactly.
		string native = Ct(dir, "n.dcm", frames: 2, overlay: true), file = native;
		if (kind != "native")
		{
			file = Path.Combine(dir, kind + ".dcm");
			Dcmtk.Run(kind == "jpeg" ? "dcmcjpeg" : "dcmcrle", (kind == "jpeg" ? "+el " : "") + native + " " + file);
		}
		DcmDataImage img = Load(gi, file);
		// The native file is loaded as well and is the reference every decoding must match.
		DcmDataImage reference = Load(gi, native);
		Assert.Equal(2, img.PixelList.Length);
		// Only the first 6144 bytes, one frame of 16-bit samples, are compared; frame 1's first
		// sample at (0,0) is 1000 + 100 = 1100, read little-endian.
		byte[] frame1 = img.PixelList[1].PixelData.Take(48 * 64 * 2).ToArray();
		Assert.Equal(reference.PixelList[1].PixelData, frame1);
		Assert.Equal(1100, BitConverter.ToUInt16(frame1, 0));
		// The overlay survives compression as the single 16-row overlay written by Ct.
		Assert.Equal(16, Assert.Single(img.OverlayList).OverlayRows);

		// pixels are dropped after rendering and fetched again from the file by position
		Render(View(gi, img));
		Assert.Null(img.PixelList[0].PixelData);
		// LoadPixcelData reads frame 1 back from the file, and its bytes must equal the ones taken
		// before the drop.
		img.LoadPixcelData(gi, 1);
		Assert.Equal(frame1, img.PixelList[1].PixelData.Take(48 * 64 * 2).ToArray());
	}

	[Fact]
	public void WindowLevelAutomaticAndManual()
	{
		GlobalInfo gi = RunFolder.Login();
		DcmDataImage img = Load(gi, Ct(Dcmtk.TempDir(), "w.dcm", window: false));
		DcmViewImage view = View(gi, img);
		// Without window tags the image flags that its window must be computed, and the first
		// render fills in center 40 and width 300.
		Assert.True(img.NeedCalcWWWC);
		Render(view);
		Assert.Equal(new[] { 40f, 300f }, new[] { img.WindowCenter, img.WindowWidth });

		// Center comes first, then width: center 1900 and width 10 cover about 1895 to 1905. The
		// disc at 1976 lies above and is white, while (2,40) holds 1260 - 1024 = 236, below, and
		// is black.
		view.SetWindowing(1900, 10);
		Bitmap bmp = Render(view);
		Assert.Equal(255, bmp.GetPixel(20, 20).G);	// the disc (3000 - 1024)
		Assert.Equal(0, bmp.GetPixel(2, 40).G);		// the dark ramp
		// ChangeWindowing does not simply set its arguments: after (10, 0) the width is not 10.
		view.ChangeWindowing(10, 0);
		Assert.NotEqual(10f, img.WindowWidth);

		// signed samples -100 and 100 through a VOI LUT of two entries, 0 and 65535
		string signed = Ct(Dcmtk.TempDir(), "sv.dcm", rows: 1, cols: 2);
		// The Ct dump is reused with signed samples and a zero intercept, so stored values reach
		// the LUT unchanged.
		string dump = File.ReadAllText(signed + ".dump").Replace("(0028,0103) US 0", "(0028,0103) US 1").Replace("[-1024]", "[0]");
		// The VOI LUT sequence goes in just before the pixel data element, keeping the dump's tags
		// ascending. Descriptor 2\0\16 means two 16-bit entries starting at value 0, so -100 falls
		// below the first entry and maps to 0, black, and 100 lies past the last entry and maps to
		// 65535, white.
		File.WriteAllText(signed + ".dump", dump.Substring(0, dump.IndexOf("(7fe0,0010)")) +
			"(0028,3010) SQ (Sequence with explicit length #=1)\n(fffe,e000) na (Item with explicit length #=2)\n(0028,3002) US 2\\0\\16\n" +
			"(0028,3006) US 0\\65535\n(fffe,e00d) na (ItemDelimitationItem)\n(fffe,e0dd) na (SequenceDelimitationItem)\n(7fe0,0010) OW ff9c\\0064\n");
		// The edited dump is converted again over the same file.
		Dcmtk.Run("dump2dcm", "--write-xfer-little " + signed + ".dump " + signed);
		Bitmap lut = Render(View(gi, Load(gi, signed)));
		Assert.Equal(new[] { 0, 255 }, new[] { (int)lut.GetPixel(0, 0).G, lut.GetPixel(1, 0).G });
	}

	[Fact]
	public void RenderZoomPanRotateInvertColorMapUndo()
	{
		GlobalInfo gi = RunFolder.Login();
		// Spacing 0.4\0.6 puts rows 0.4 mm apart and columns 0.6 mm apart; the rotation checks
		// expect the two to swap.
		DcmDataImage img = Load(gi, Ct(Dcmtk.TempDir(), "r.dcm", spacing: "0.4\\0.6"));
		DcmViewImage view = View(gi, img);
		// Fit scales the 64x48 image by its width, 256 / 64 = 4. The image is then 192 pixels tall
		// and sits lower by Location.Y, which the disc check adds in.
		view.Fit();
		Assert.Equal(4f, view.Zoom);
		PointF fitted = view.Location;
		Bitmap fit = Render(view);
		Assert.True(fit.GetPixel(20 * 4 + 2, 20 * 4 + 2 + (int)view.Location.Y).G > 200);	// disc centre
		view.ChangeLocation(10, 0);
		Assert.Equal(10f, view.Location.X);

		// rotations: the disc near (20,20) of a 64x48 image moves with each mode, also after the
		// pixels were dropped and reloaded
		Point[] disc = { new Point(20, 20), new Point(20, 27), new Point(43, 20), new Point(27, 20), new Point(43, 27), new Point(20, 43), new Point(27, 43), new Point(20, 20) };
		string file = img.ImageFilePath;
		// Each mode starts from a freshly loaded image, so turns never stack. Modes 3, 5, 6 and 7
		// swap rows with columns, and the two spacings with them; disc holds where the disc centre
		// lands for each mode at zoom 1.
		for (int mode = 0; mode < 8; mode++)
		{
			DcmDataImage turned = Load(gi, file);
			DcmViewImage tv = View(gi, turned);
			tv.RotateTurn(mode);
			bool swapped = mode == 3 || mode >= 5;
			Assert.True((swapped ? 64 : 48) == turned.Rows, "rows mode " + mode);
			Assert.Equal(swapped ? new[] { 0.6f, 0.4f } : new[] { 0.4f, 0.6f }, turned.PixelSpacing);
			Assert.True(Render(tv).GetPixel(disc[mode].X, disc[mode].Y).G > 200, "mode " + mode);
			// Rebuild sends the next render back to the pixels, and the disc and spacing must
			// still follow the turn afterwards.
			turned.Rebuild = true;
			Assert.True(Render(tv).GetPixel(disc[mode].X, disc[mode].Y).G > 200, "mode " + mode + " after reload");
			Assert.Equal(swapped ? new[] { 0.6f, 0.4f } : new[] { 0.4f, 0.6f }, turned.PixelSpacing);
		}
		// The original view returns to zoom 1 at the origin; the location is set again after the
		// zoom change so it stays at the origin.
		view.SetLocation(new PointF(0, 0));
		view.Zoom = 1;
		view.SetLocation(new PointF(0, 0));
		view.RotateTurn(3);
		Assert.Equal(new[] { 64, 48 }, new[] { img.Rows, img.Columns });	// turned at once, though the draw dropped the pixels
		// Inverted grey turns the bright disc dark.
		view.ReverseBW(true);
		Assert.True(Render(view).GetPixel(disc[3].X, disc[3].Y).G < 50);
		DcmColorMap map = new DcmColorMap();
		// The 768 bytes hold three per grey level: every third byte from 0 holds i / 3 and the
		// rest are 0, so bright levels come out red with no green, as checked below.
		map.SetColorMap(Enumerable.Range(0, 768).Select(i => (byte)(i % 3 == 0 ? i / 3 : 0)).ToArray());
		view.ReverseBW(false);
		Assert.Null(img.ModifyData.PhotometricInterpretation);	// reversal undone: nothing to save
		view.ColorMap(map);
		Color c = Render(view).GetPixel(disc[3].X, disc[3].Y);
		Assert.True(c.R > 200 && c.G == 0);
		view.SetWindowing(0, 1);
		// A single Undo brings back the file's window 1000/2000, no turn and the fitted location,
		// all together.
		view.Undo();
		Assert.Equal(new[] { 1000f, 2000f }, new[] { img.WindowCenter, img.WindowWidth });
		Assert.Equal(new[] { 48, 64, 0 }, new[] { img.Rows, img.Columns, img.rotateTurn });
		Assert.Equal(fitted, view.Location);	// Undo's Fit places the un-turned size
		view.Zoom = 0.1f;
		view.ChangeZoom(120);	// a wheel notch out past zero is not taken
		Assert.Equal(0.1f, view.Zoom);

		// scaling to the same size keeps the last column and row; enlarging fills them
		byte[] ramp = Enumerable.Range(0, 12).SelectMany(i => BitConverter.GetBytes((short)(i * 10))).ToArray();	// 4x3
		// At equal size every output sample lands on an input sample, so both 16-bit variants and
		// the 24-bit one return their input; rgb is 4x3 pixels of three bytes.
		Assert.Equal(ramp, DcmScale.Bilinear16D(ramp, 4, 3, 4, 3));
		Assert.Equal(ramp, DcmScale.Bilinear16F(ramp, 4, 3, 4, 3));
		byte[] rgb = Enumerable.Range(1, 36).Select(i => (byte)i).ToArray();
		Assert.Equal(rgb, DcmScale.Bilinear24(rgb, 4, 3, 4, 3));
		// Enlarging 4x3 to 8x6 gives 96 bytes, and the last two, the bottom-right sample, must
		// equal the input's last sample, 110.
		Assert.Equal(ramp.Skip(22), DcmScale.NearestNeighbor16F(ramp, 4, 3, 8, 6).Skip(94));
	}

	[Fact]
	public void AnnotationCornersOrientationAndSliceLine()
	{
		GlobalInfo gi = RunFolder.Login();
		string dir = Dcmtk.TempDir();
		// Rows run along +x and columns along +y in patient space, so the axial image's right edge
		// reads L, bottom P, left R and top A.
		DcmDataImage axial = Load(gi, Ct(dir, "ax.dcm", ipp: "-16\\-12\\5"));
		Assert.Equal(new[] { "L", "P", "R", "A" }, new[] { axial.Orientation.ImageRightStr(0), axial.Orientation.ImageBottomStr(0),
			axial.Orientation.ImageLeftStr(0), axial.Orientation.ImageTopStr(0) });
		DcmViewImage view = View(gi, axial);
		view.Fit();
		// Lit pixels in the top-left 80x30 are counted with annotations off and then on; more than
		// 20 extra shows the corner text was drawn.
		int plain = Lit(Render(view, 0), new Rectangle(0, 0, 80, 30));
		Assert.True(Lit(Render(view, 1), new Rectangle(0, 0, 80, 30)) > plain + 20, "top left " + plain);	// patient name and ID

		// two items without line feed in the right-hand corner stand side by side inside the cell
		CfgBase.AnnotationInfo info = gi.cfgFinderOpt.FindAnnotationInfo("CT");
		CfgBase.AnnotationSub[] saved = info.TopRigth;
		try
		{
			CfgBase.AnnotationSub date = saved[0];
			date.LF = false;
			info.TopRigth = new[] { date };
			// One item in the top-right 128x16 strip sets the baseline, and a second copy on the
			// same line must light over half again as much.
			int one = Lit(Render(view, 1), new Rectangle(128, 0, 128, 16));
			info.TopRigth = new[] { date, date };
			Assert.True(Lit(Render(view, 1), new Rectangle(128, 0, 128, 16)) > one * 3 / 2, "right " + one);
		}
		finally
		{
			saved[0].LF = true;
			info.TopRigth = saved;
		}

		// The coronal's columns run along -z, so its plane crosses the axial one and a slice line
		// exists; an image against itself, or against one with no position, gives none.
		DcmDataImage coronal = Load(gi, Ct(dir, "co.dcm", iop: "1\\0\\0\\0\\0\\-1", ipp: "-16\\0\\12"));
		Assert.NotEqual(axial.SliceLine(), coronal.SliceLine());
		DcmSliceLine line = new DcmSliceLine();
		Assert.True(line.CalcSliceLine(coronal, axial), "slice");
		Assert.False(new DcmSliceLine().CalcSliceLine(axial, axial));
		Assert.False(new DcmSliceLine().CalcSliceLine(coronal, Load(gi, Ct(dir, "np.dcm", ipp: ""))));	// no position

		// a sagittal slice 16 mm from the axial's left edge, 64 columns (32 mm) long along y: on the
		// axial it runs down column 32 to row 64; on a turned axial of 0.6\0.4 spacing it lies on row 40
		DcmDataImage sagittal = Load(gi, Ct(dir, "sa.dcm", iop: "0\\1\\0\\0\\0\\-1", ipp: "0\\-12\\12"));
		DcmDataImage turned = Load(gi, Ct(dir, "tu.dcm", ipp: "-16\\-12\\5", spacing: "0.6\\0.4"));
		// The turn is made on a throwaway view, yet the data image keeps it for the slice-line
		// check below.
		View(gi, turned).RotateTurn(3);
		// Draws the sagittal's line on a black 128x128 bitmap with a white pen, and leaves it
		// black when CalcSliceLine finds no line.
		Func<DcmDataImage, Bitmap> slice = delegate(DcmDataImage scout)
		{
			Bitmap bmp = new Bitmap(128, 128);
			DcmSliceLine sl = new DcmSliceLine();
			using (Graphics g = Graphics.FromImage(bmp))
				if (sl.CalcSliceLine(scout, sagittal)) sl.DrawSliceLine(g, new Pen(Brushes.White), 1, PointF.Empty);
			return bmp;
		};
		Bitmap onAxial = slice(axial), onTurned = slice(turned);
		// Worked numbers: x 0 is 16 mm from the axial's -16, column 16 / 0.5 = 32; the 32 mm from
		// y -12 end at row 32 / 0.5 = 64, so row 62 is lit and row 68 is not. On the turned copy,
		// 16 mm over the 0.4 mm column spacing gives 40.
		Assert.Equal(new byte[] { 255, 0, 255 }, new[] { onAxial.GetPixel(32, 62).G, onAxial.GetPixel(32, 68).G, onTurned.GetPixel(20, 40).G });

		// scale bars of 50 mm on 0.6\0.4 spacing at zoom 1: 125 px across, 83 px down
		info.TopLeft = info.TopRigth = info.ButtomLeft = info.ButtomRight = new CfgBase.AnnotationSub[0];
		info.Other = info.Other.Where(o => o.tag == 0x00112002).ToArray();
		DcmViewImage bars = View(gi, Load(gi, Ct(dir, "sb.dcm", spacing: "0.6\\0.4")));
		bars.SetWindowing(10000, 1);
		Bitmap scale = Render(bars, 1);
		// The bar along bottom row 251 follows the 0.4 mm column spacing and the one along column
		// 251 the 0.6 mm row spacing; the ranges allow a pixel or so at the bar ends.
		Assert.InRange(Lit(scale, new Rectangle(0, 251, 256, 1)), 124, 127);
		Assert.InRange(Lit(scale, new Rectangle(251, 0, 1, 256)), 82, 86);
	}

	[Fact]
	public void ShapeDispatcherOnAControl()
	{
		GlobalInfo gi = RunFolder.Login();
		DcmViewImage view = View(gi, Load(gi, Ct(Dcmtk.TempDir(), "s.dcm")));
		using (Control control = new Control())
		{
			control.Size = new Size(256, 256);
			// DcmShape forwards mouse events for the chosen function to a new shape item on the
			// view.
			DcmShape shape = new DcmShape();
			int completed = 0;
			shape.OnShapeComplete += delegate { completed++; };
			shape.Function(DcmShapeItem.SHAPE_TYPE.MEASURE_DISTANCE);
			// Press at (10,10), move, press at (50,10): 40 px at 0.5 mm is 20mm, and the
			// completion event fires once.
			shape.MouseDown(control, view, Click(10, 10));
			shape.MouseMove(control, view, new MouseEventArgs(MouseButtons.None, 0, 30, 10, 0));
			shape.MouseDown(control, view, Click(50, 10));
			DcmShapeItem item = (DcmShapeItem)Assert.Single(view.dcmShapeItems.items);
			Assert.Equal("20mm", item._TEXT);
			Assert.Equal(1, completed);

			// select mode: a click on the line selects it and any key deletes it
			shape.MouseDown(control, view, Click(30, 10));
			Assert.True(item.IsSelect());
			// KeyUp takes the views to act on as an array.
			shape.KeyUp(control, new[] { view }, new PreviewKeyDownEventArgs(Keys.Delete));
			Assert.Empty(view.dcmShapeItems.items);
		}
	}

	[Fact]
	public void MeasurementsGiveTheirText()
	{
		GlobalInfo gi = RunFolder.Login();
		DcmDataImage img = Load(gi, Ct(Dcmtk.TempDir(), "m.dcm", frames: 2));
		DcmViewImage view = View(gi, img);
		using (Control control = new Control())
		{
			// Adds the shape to the view and clicks its points in pairs, using lastClicks for the
			// final click so area and polygon shapes can close on a double click, then reads the
			// text. A box dragged up-left from (255,255) to the origin must then hit the shape.
			Func<DcmShapeItem, float[], int, string> place = delegate(DcmShapeItem s, float[] pts, int lastClicks)
			{
				view.dcmShapeItems.Add(s);
				s.SetParam(view);
				for (int i = 0; i < pts.Length; i += 2)
					s.MouseDown(Click(pts[i], pts[i + 1], i + 2 == pts.Length ? lastClicks : 1));
				string text = s._TEXT;
				s.UnSelect();
				Assert.True(s.Select(new PointF(255, 255), PointF.Empty), s.GetType().Name + " box dragged up-left");
				s.UnSelect();
				return text;
			};
			// Selects the shape, drags from (20,20) to (25,20) with the left button, and returns
			// how far the label's X moved.
			Func<DcmShapeItem, float> labelMove = delegate(DcmShapeItem s)
			{
				float x = s._TEXT_RECT.X;
				s.Select(new PointF(255, 255), PointF.Empty);
				s.MouseDown(Click(20, 20));
				s.MouseMove(new MouseEventArgs(MouseButtons.Left, 0, 25, 20, 0));
				s.UnSelect();
				return s._TEXT_RECT.X - x;
			};
			// (10,30) to (30,30) is 20 px at 0.5 mm, so 10mm.
			Assert.Equal("10mm", place(new DcmShapeMeasureDistance(control, view, null), new float[] { 10, 30, 30, 30 }, 1));
			DcmShapeItem angle3 = new DcmShapeMeasureAngle3(control, view, null);
			// The vertex is the middle point (10,20); the arms (20,0) and (-10,17) give a cosine
			// of -200 / (20 x 19.72) ≈ -0.507, about 120.5°, shown as 120°.
			Assert.Equal("120°", place(angle3, new float[] { 30, 20, 10, 20, 0, 37 }, 1));
			Assert.Equal(5, labelMove(angle3));	// the whole shape moves with its label
			Assert.Equal("0°", place(new DcmShapeMeasureAngle4(control, view, null), new float[] { 10, 10, 10, 10, 0, 30, 10, 12 }, 1));	// a zero-length line
			// A horizontal first line and a second rising 18 over 10: atan(1.8) ≈ 60.9°, shown as
			// 60°, so the degrees are cut rather than rounded.
			Assert.Equal("60°", place(new DcmShapeMeasureAngle4(control, view, null), new float[] { 0, 40, 10, 40, 0, 30, 10, 12 }, 1));
			// Drawn forwards, the first line would meet the second at 180 - 63.43 = 116.57°; the
			// text still gives the 63° of atan(20/10).
			Assert.Equal("63°", place(new DcmShapeMeasureAngle4(control, view, null), new float[] { 10, 0, 0, 0, 0, 0, 10, 20 }, 1));	// 63.43° with the first line drawn backwards
			DcmShapeItem area = new DcmShapeMeasureArea(control, view, null);
			// A 10x10 px square at 0.5 mm is 5 x 5 = 25 mm², closed by a double click on the last
			// corner.
			Assert.Contains("25", place(area, new float[] { 30, 30, 40, 30, 40, 40, 30, 40 }, 2));
			Assert.Equal(5, labelMove(area));
			// The lines are 5 and 10 px long, a ratio of 1:2.00.
			Assert.Equal("1:2.00", place(new DcmShapeMeasureRatioLine(control, view, null), new float[] { 10, 40, 15, 40, 10, 44, 20, 44 }, 1));
			DcmShapeItem ctr1 = new DcmShapeMeasureCTR(control, view, null);
			// 55.56% is 50/90: the four points span 90 px, and the first line ends 50 px before
			// the second begins.
			Assert.Equal("CTR:55.56%", place(ctr1, new float[] { 0, 5, 10, 5, 60, 5, 90, 5 }, 1));
			Assert.Equal(5, labelMove(ctr1));
			view._Zoom = 2;	// the CTR label is kept in image coordinates: centred under the lines at any zoom
			DcmShapeItem ctr = new DcmShapeMeasureCTR(control, view, null);
			place(ctr, new float[] { 20, 10, 40, 10, 80, 10, 100, 10 }, 1);
			// Integer division gives (256 - 100) / 2 / 2 = 39.
			Assert.Equal((256 - 100) / 2 / 2, ctr._TEXT_RECT.X);
			view._Zoom = 1;

			// ROI statistics come from the frame shown: frame 1 is frame 0 plus 100 outside the disc
			view.FramesIndex = 1;
			// The box covers (40,30) in frame 1: 1000 + 1200 + 150 + 100 - 1024 = 1426, and one
			// pixel has an SD of 0.
			string rect = place(new DcmShapeMeasureRoiRect(control, view, null), new float[] { 41, 31, 40, 30 }, 1);	// placed from bottom right
			Assert.StartsWith("Ave:" + (1000 + 40 * 30 + 30 * 5 + 100 - 1024) + ".00", rect);
			Assert.Contains("SD:0.00", rect);
			// the bottom-right handle dragged past the top-left corner: the outline is drawn and a
			// click inside hits
			DcmShapeItem roi = new DcmShapeMeasureRoiRect(control, view, null);
			place(roi, new float[] { 30, 30, 40, 40 }, 1);
			roi.Select(new PointF(40, 40), new PointF(40, 40));
			roi.MouseDown(Click(40, 40));
			// The handle moves from (40,40) to (20,20), past the top-left corner at (30,30), so
			// the box now spans 20 to 30.
			roi.MouseMove(new MouseEventArgs(MouseButtons.Left, 0, 20, 20, 0));
			roi.UnSelect();
			view.dcmShapeItems.items.Clear();
			view.dcmShapeItems.Add(roi);
			Bitmap drawn = Render(view);
			// Row 20 must show the red outline, with little blue, somewhere in columns 21 to 28.
			Assert.Contains(Enumerable.Range(21, 8), i => drawn.GetPixel(i, 20).R > 200 && drawn.GetPixel(i, 20).B < 50);
			Assert.True(roi.Select(new PointF(25, 25), new PointF(25, 25)));
			view.FramesIndex = 0;
			// All three ROIs lie inside frame 0's disc, whose rescaled value is 3000 - 1024 =
			// 1976.
			Assert.StartsWith("Ave:1976.00", place(new DcmShapeMeasureRoiCircle(control, view, null), new float[] { 20, 20, 22, 20 }, 1));
			Assert.StartsWith("Ave:1976.00", place(new DcmShapeMeasureRoiPoint(control, view, null), new float[] { 20, 20 }, 1));
			Assert.StartsWith("Ave:1976.00", place(new DcmShapeMeasureRoiPolygon(control, view, null), new float[] { 18, 18, 22, 18, 22, 22 }, 2));
		}
	}

	[Fact]
	public void DrawingShapesDrawAndRestoreFromXml()
	{
		GlobalInfo gi = RunFolder.Login();
		DcmViewImage view = View(gi, Load(gi, Ct(Dcmtk.TempDir(), "d.dcm", window: true)));
		view.SetWindowing(10000, 1);	// black image, so only shapes are lit
		using (Control control = new Control())
		{
			// Each of the seven shapes is drawn alone on the blacked-out image and checked by lit
			// pixels in the top-left quarter.
			DcmShapeItem[] shapes = { new DcmShapeDrawingLine(control, view, null), new DcmShapeDrawingArrow(control, view, null),
				new DcmShapeDrawingSquare(control, view, null), new DcmShapeDrawingCircle(control, view, null),
				new DcmShapeDrawingPolygon(control, view, null), new DcmShapeCut(control, view, null), new DcmShapeDrawingText(control, view, null) };
			int lit = 0;
			foreach (DcmShapeItem s in shapes)
			{
				view.dcmShapeItems.items.Clear();
				view.dcmShapeItems.Add(s);
				s.SetParam(view);
				s.DefaultText = "note";
				s.MouseDown(Click(40, 30));	// placed from bottom right to top left
				s.MouseMove(new MouseEventArgs(MouseButtons.None, 0, 10, 10, 0));
				s.MouseDown(Click(10, 10));
				if (s is DcmShapeDrawingPolygon)
				{
					// the polygon is drawn by dragging, and a double click closes it
					s.MouseMove(new MouseEventArgs(MouseButtons.Left, 0, 40, 10, 0));
					s.MouseMove(new MouseEventArgs(MouseButtons.Left, 0, 10, 30, 0));
					s.MouseDown(Click(10, 30, 2));
				}
				Assert.True(s.IsComplete(), s.GetType().Name);
				s.UnSelect();
				// Each shape lies between (10,10) and (40,30), so a box from (60,50) to the origin
				// encloses it.
				Assert.True(s.Select(new PointF(60, 50), PointF.Empty), s.GetType().Name + " box dragged up-left");
				if (s is DcmShapeDrawingText)
				{
					float x = s._TEXT_RECT.X;
					s.MouseDown(Click(20, 20));
					s.MouseMove(new MouseEventArgs(MouseButtons.Left, 0, 25, 20, 0));
					// The text shape's label follows the 5 px drag.
					Assert.Equal(x + 5, s._TEXT_RECT.X);
				}
				s.UnSelect();
				int now = Lit(Render(view), new Rectangle(0, 0, 128, 128));
				Assert.True(now > 10, s.GetType().Name + " " + now);
				if (s is DcmShapeDrawingCircle) Assert.NotEqual(lit, now);	// an ellipse, not the square's rectangle
				lit = now;
			}

			// the bottom-right handle dragged past the top-left corner: a click inside still hits
			foreach (DcmShapeItem s in new[] { shapes[2], shapes[5] })
			{
				s.Select(new PointF(40, 30), new PointF(40, 30));
				s.MouseDown(Click(40, 30));
				// The square and the cut now span from (-20,-20) to (10,10), so (-5,-5) lies
				// inside them.
				s.MouseMove(new MouseEventArgs(MouseButtons.Left, 0, -20, -20, 0));
				s.UnSelect();
				Assert.True(s.Select(new PointF(-5, -5), new PointF(-5, -5)), s.GetType().Name);
				s.UnSelect();
			}

			view.dcmShapeItems.items.Clear();
			foreach (DcmShapeItem s in shapes) view.dcmShapeItems.Add(s);
			XmlDocument doc = new XmlDocument();
			// All seven shapes go into one XML element and are read back into a fresh
			// DcmShapeItems in the same order and completed; the circle's type reads 140 and the
			// text keeps its default text.
			XmlElement xml = view.dcmShapeItems.GetXmlElement(doc);
			DcmShapeItems back = new DcmShapeItems();
			back.SetXmlElement(xml, control, view);
			Assert.Equal(shapes.Select(s => s.GetType()), back.items.Cast<DcmShapeItem>().Select(s => s.GetType()));
			Assert.All(back.items.Cast<DcmShapeItem>(), s => Assert.True(s.IsComplete(), s.GetType().Name));
			Assert.Equal(140, ((DcmShapeItem)back.items[3])._TYPE);
			Assert.Equal("note", ((DcmShapeItem)back.items[6])._TEXT);

			// the undo snapshot is independent of the view it was taken from
			DcmViewImage copy = (DcmViewImage)view.Clone();
			view.dcmShapeItems.items.Clear();
			Assert.Equal(7, copy.dcmShapeItems.items.Count);
		}
	}

	[Fact]
	public void CaptureThumbnailAndSorting()
	{
		GlobalInfo gi = RunFolder.Login();
		string dir = Dcmtk.TempDir();
		DcmData data = new DcmData(gi);
		// Four files over two series are added in mixed order, and SortSeries puts series 1 first.
		DcmDataStudy std = data.AddData(new[] { Ct(dir, "s2i2.dcm", series: "2", instance: "2"), Ct(dir, "s1i3.dcm", instance: "3"),
			Ct(dir, "s1i1.dcm", instance: "1"), Ct(dir, "s2i1.dcm", series: "2", instance: "1") });
		std.SortSeries();
		Assert.Equal(new[] { "1", "2" }, std.DcmDataSeriesList.Select(s => s.SeriesNumber));
		// ToString joins the modality with the study date and time from the dump and ends in a
		// space.
		Assert.Equal("CT 2024/01/02 10:15:00 ", std.ToString());
		DcmDataSeries s1 = std.DcmDataSeriesList[0];
		s1.SortImage(DcmImageSort.SORT_TYPE.INSTANCE_NUMBER);
		Assert.Equal(new[] { "1", "3" }, s1.DcmDataImageList.Select(i => i.InstanceNumber));
		// Sorting also renumbers index from 1 in the new order.
		Assert.Equal(new[] { 1, 2 }, s1.DcmDataImageList.Select(i => i.index));

		DcmViewImage view = View(gi, s1.DcmDataImageList[0]);
		view.Fit();
		// GetCapture(100, 80) renders at the asked size, while GetBitmap and GetCapture(1.0f, 1,
		// true) give the image's own 64x48; the thumbnail at scale 0.5 is 32x24.
		Assert.Equal(new Size(100, 80), view.GetCapture(100, 80).Size);
		Assert.Equal(new Size(64, 48), view.GetBitmap().Size);
		Assert.Equal(new Size(64, 48), view.GetCapture(1.0f, 1, true).Size);
		Assert.Equal(new Size(32, 24), s1.GetThumbnailImageData().GetThumbnail(gi, 0, 0.5f, InterpolationMode.Bilinear).Size);
	}

	[Fact]
	public void MultiFrameFormPlaysEveryFrame()
	{
		GlobalInfo gi = RunFolder.Login();
		DcmDataImage img = Load(gi, Ct(Dcmtk.TempDir(), "mf.dcm", frames: 3));
		DcmViewImage view = View(gi, img);
		using (DcmMultiFrame form = new DcmMultiFrame())
		{
			// The loop pumps the message queue with DoEvents for up to three seconds, recording
			// FramesIndex at each draw event until all three frames have shown, then playback
			// stops.
			System.Collections.Generic.HashSet<int> shown = new System.Collections.Generic.HashSet<int>();
			form.OnMultiFrameDraw += delegate { shown.Add(view.FramesIndex); };
			form.SetDcmViewImage(view, false);
			form.Play();
			DateTime end = DateTime.Now.AddSeconds(3);
			while (DateTime.Now < end && shown.Count < 3)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
			form.Stop();
			// The frames are sorted before comparing, so playback order and repeats do not matter.
			Assert.Equal(new[] { 0, 1, 2 }, shown.OrderBy(i => i));
		}
	}

	[Fact]
	public void PatientEncryptionRoundTrip()
	{
		DcmDataPatient pat = new DcmDataPatient();
		pat.PatientID = "PV1";
		pat.PatientName = "山田^花子";
		XmlDocument doc = new XmlDocument();
		// The element holds the patient data encrypted with the key: the ID text must not appear
		// in it, a wrong key fails, and the right one returns both fields, including the non-ASCII
		// name.
		XmlElement xml = pat.Encrypt("secret", doc);
		Assert.DoesNotContain("PV1", xml.OuterXml);
		DcmDataPatient back = new DcmDataPatient();
		Assert.False(back.Decrypt("wrong", xml));
		Assert.True(back.Decrypt("secret", xml));
		Assert.Equal(new[] { "PV1", "山田^花子" }, new[] { back.PatientID, back.PatientName });
	}

	[Fact]
	public void ExampleProgramDrawsAndMeasures()
	{
		RunFolder.Login();
		string png = RunFolder.Path2("tmp", "example.png");
		// Console output is captured while the example program renders the test image to a
		// 256-pixel PNG, and Console.Out is put back in finally.
		StringWriter output = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(output);
		try
		{
			Assert.Equal(0, Mivotix.Example.Program.Main(new[] { Ct(Dcmtk.TempDir(), "e.dcm"), png, "256" }));
		}
		finally
		{
			Console.SetOut(console);
		}
		// The example prints its own distance measurement, 16mm, and writes a 256x256 PNG.
		Assert.Contains("distance: 16mm", output.ToString());
		using (Bitmap bmp = new Bitmap(png))
			Assert.Equal(new Size(256, 256), bmp.Size);
	}
}
