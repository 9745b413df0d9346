/*
 * Checks the DICOM dataset layer against files that the Dcmtk helper builds from the ct.dump text.
 * It covers reading each uncompressed transfer syntax, encapsulated RLE fragments, a stop tag,
 * truncated input, writing a Part 10 file and tag modification. Each test works in its own
 * temporary folder, and Pixels holds the expected pixel value bytes. Written files are checked by
 * offsets derived from the library's own length methods and by the text that dcmdump prints.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Mivotix.Dicom.Data;
using Mivotix.Dicom.Data.Decode;
using Mivotix.Dicom.Dict;
using Mivotix.Dicom.Util;
using Xunit;

public class DicomDataTests
{
	/// <summary>
	/// Twelve 16-bit samples valued 1 to 12 in little-endian order, 24 bytes in all: each i gives
	/// {i, 0}, so 3 becomes 03 00.
	/// </summary>
	static readonly byte[] Pixels = Enumerable.Range(1, 12).SelectMany(i => new byte[] { (byte)i, 0 }).ToArray();

	static Dataset Load(string path)
	{
		Dataset ds = new Dataset();
		using (FileStream fs = File.OpenRead(path)) ds.ReadFile(fs, false);
		return ds;
	}

	[Theory]
	[InlineData("--write-xfer-little", UIDs.ExplicitVRLittleEndian)]
	[InlineData("--write-xfer-implicit", UIDs.ImplicitVRLittleEndian)]
	[InlineData("--write-xfer-big", UIDs.ExplicitVRBigEndian)]
	public void ReadsEachTransferSyntax(string xfer, string uid)
	{
		string file = Dcmtk.Make("ct.dump", Dcmtk.TempDir(), "ct.dcm", xfer);
		Dataset ds = Load(file);

		Assert.Equal(uid, ds.GetString(Tags.TransferSyntaxUID, ""));
		Assert.Equal("Doe^John", ds.GetString((uint)DcmTag.PatientName, ""));
		Assert.Equal("CT\\MR", ds.GetString(Tag.ModalitiesInStudy, ""));
		Assert.Equal("1.2.3.4", ds.GetString(DCM.StudyInstanceUID));
		Assert.Null(ds.GetString(DCM.StudyComments));
		Assert.Equal("x", ds.GetString(DCM.StudyComments, "x"));
		Assert.Equal(4, ds.GetInt(HexTags.Rows, 0));
		Assert.Equal(7, ds.GetInt((uint)DcmTag.InstanceNumber, 0));
		// PatientName holds text, so GetInt returns the default instead of throwing.
		Assert.Equal(-1, ds.GetInt((uint)DcmTag.PatientName, -1));
		Assert.Equal(new[] { 0, 64, 64, 0 }, ds.GetInts((uint)DcmTag.AcquisitionMatrix));
		Assert.Equal(new[] { -10.5f, 20f, 30.25f }, ds.GetFloats((uint)DcmTag.ImagePosition));
		Assert.Null(ds.GetFloats((uint)DcmTag.ImageOrientation));
		Assert.Equal(0.5f, ds.GetFloat((uint)DcmTag.PixelSpacing, 0));
		Assert.Equal(0.5, ds.GetDoubles((uint)DcmTag.RevolutionTime)[0]);
		// A raw group-element number also works as a key: 0x60000050 is (6000,0050), the overlay
		// origin.
		Assert.Equal(new[] { 1, 1 }, ds.GetInts(0x60000050));

		ushort[] voi = ds.GetVOILUT(Tag.VOILUT);
		Assert.Equal(new ushort[] { 10, 20, 30, 40, 40 }, voi.Take(5).ToArray());

		ByteBuffer overlay = ds.GetByteBuffer(0x60003000);
		byte[] ov = new byte[overlay.length()];
		overlay.Read(ov, 0, ov.Length);
		Assert.Equal(new byte[] { 5, 0, 0, 0 }, ov);

		ByteBuffer pixel = ds.GetByteBuffer(Tag.PixelData);
		Assert.Equal(Pixels, pixel.GetData());
		// Reads the value straight from the file at the buffer's recorded position plus a 12-byte
		// skip, to test that FileSeekPos locates it on disk.
		byte[] raw = File.ReadAllBytes(file).Skip((int)pixel.FileSeekPos() + 12).Take(pixel.length()).ToArray();
		// A big-endian file stores each sample byte-swapped, so raw cannot equal Pixels there and
		// only the buffer's reported order is checked; GetData above already gave the
		// little-endian bytes.
		if (uid == UIDs.ExplicitVRBigEndian)
			Assert.Equal(ByteOrder.BIG_ENDIAN, pixel.GetOrder());
		else
			Assert.Equal(Pixels, raw);
	}

	[Fact]
	public void ReadsEncapsulatedFragmentsWithFilePositions()
	{
		string dir = Dcmtk.TempDir();
		string evr = Dcmtk.Make("ct.dump", dir, "ct.dcm", "--write-xfer-little");
		string rle = Path.Combine(dir, "rle.dcm");
		Dcmtk.Run("dcmcrle", evr + " " + rle);
		Dataset ds = new Dataset();
		ds.ReadFile(rle, true);

		Assert.Equal(UIDs.RLELossless, ds.GetFileMetaInfo().GetString(Tags.TransferSyntaxUID, ""));
		FragmentElement fe = Assert.IsType<FragmentElement>(ds.Get(Tag.PixelData));
		// Encapsulated data holds the basic offset table item and then one fragment for the single
		// frame, hence index 1.
		Assert.Equal(2, fe.vm());
		ByteBuffer frag = fe.GetDataFragment(1);
		byte[] file = File.ReadAllBytes(rle);
		// The 8 skipped bytes are the item tag and item length that precede each fragment, so
		// FileSeekPos points at the item header.
		Assert.Equal(frag.GetData(), file.Skip((int)frag.FileSeekPos() + 8).Take(frag.length()).ToArray());
		Assert.Equal(2, BitConverter.ToInt32(frag.GetData(), 0));	// RLE header: two segments
	}

	[Fact]
	public void StopTagLeavesPixelDataUnread()
	{
		string file = Dcmtk.Make("ct.dump", Dcmtk.TempDir(), "ct.dcm", "--write-xfer-little");
		Dataset ds = new Dataset();
		// Reading stops before PixelData; the overlay data (6000,3000) comes earlier in tag order,
		// so it is still read.
		using (FileStream fs = File.OpenRead(file)) ds.ReadFile(fs, null, (uint)Tags.PixelData);
		Assert.False(ds.Contains(Tag.PixelData));
		Assert.True(ds.Contains(0x60003000));
		Dataset whole = Load(file);
		// The gap is exactly the missing pixel element: 24 value bytes plus its 12-byte explicit
		// VR header.
		Assert.Equal(whole.length() - 12 - 24, ds.length());
	}

	[Fact]
	public void TruncatedFileIsRefused()
	{
		string file = Dcmtk.Make("ct.dump", Dcmtk.TempDir(), "ct.dcm", "--write-xfer-little");
		byte[] data = File.ReadAllBytes(file);
		Dataset ds = new Dataset();
		Assert.Throws<EndOfStreamException>(() => ds.ReadFile(new MemoryStream(data, 0, data.Length - 5), false));
	}

	[Fact]
	public void WritesPart10FileThatDcmtkReads()
	{
		string dir = Dcmtk.TempDir();
		Dataset ds = new Dataset();
		FileMetaInfo fmi = new FileMetaInfo();
		fmi.PutOB(Tags.FileMetaInformationVersion, new byte[] { 0, 1 });
		fmi.PutUI(Tags.MediaStorageSOPClassUID, "1.2.840.10008.1.3.10");
		fmi.PutUI(Tags.MediaStorageSOPInstanceUID, "1.2.3");
		fmi.PutUI(Tags.TransferSyntaxUID, UIDs.ExplicitVRLittleEndian);
		ds.SetFileMetaInfo(fmi);
		ds.PutCS(Tags.FileSetID, "SOLIDCD");
		ds.PutUL(Tags.OffsetOfFirstRootDirectoryRecord, 0);
		DcmElement root = ds.PutSQ(Tags.DirectoryRecordSequence);
		// Taken while the directory record sequence is still empty, with 128 for the preamble; the
		// check after writing expects the item added next to start at this offset.
		int first = 128 + ds.CalcLength(DcmDecodeParam.ValueOf(UIDs.ExplicitVRLittleEndian)) + fmi.length() - 4;
		Dataset rec = new Dataset();
		root.AddItem(rec);
		rec.PutCS(Tags.DirectoryRecordType, "PATIENT");
		rec.PutUS(Tags.RecordInUseFlag, 0xffff);
		ds.PutIS(Tags.SeriesNumber, null);
		string path = Path.Combine(dir, "DICOMDIR");
		using (FileStream fs = new FileStream(path, FileMode.Create))
			ds.WriteFile(fs, DcmDecodeParam.ValueOf(UIDs.ExplicitVRLittleEndian));

		byte[] file = File.ReadAllBytes(path);
		// FE FF 00 E0 is the item tag (FFFE,E000) in little-endian byte order.
		Assert.Equal(new byte[] { 0xFE, 0xFF, 0x00, 0xE0 }, file.Skip(first).Take(4).ToArray());
		// 132 is the 128-byte preamble plus the 4-byte DICM prefix.
		Assert.Equal(file.Length, 132 + fmi.length() + ds.CalcLength(null));
		string dump = Dcmtk.Run("dcmdump", "\"" + path + "\"");
		Assert.Contains("(0004,1130) CS [SOLIDCD]", dump);
		Assert.Contains("(0004,1430) CS [PATIENT]", dump);
		Assert.Contains("(0004,1410) US 65535", dump);

		// The null IS value is still written, and it reads back as "" rather than as the default.
		Assert.Equal("", Load(path).GetString(Tags.SeriesNumber, "x"));

		Dataset pn = new Dataset();
		pn.PutCS(Tags.SpecificCharacterSet, "ISO 2022 IR 13\\ISO 2022 IR 87");
		pn.PutPN(Tags.PatientName, "山田^太郎");
		byte[] bytes = pn.ToByteArray();
		// ISO 2022 IR 87 needs the ESC $ B escape before kanji, and the name must decode back
		// through the same character set.
		Assert.Contains("\u001b$B", Encoding.ASCII.GetString(bytes));
		Assert.Equal("山田^太郎", new Dataset(bytes).GetString(Tags.PatientName, ""));
	}

	[Fact]
	public void WriteWithNullKeepsMetaTransferSyntaxAndModifyRewrites()
	{
		string dir = Dcmtk.TempDir();
		string ivr = Dcmtk.Make("ct.dump", dir, "ct.dcm", "--write-xfer-implicit");
		Dataset ds = Load(ivr);
		ds.Remove(Tag.PixelData);
		string outPath = Path.Combine(dir, "out.dcm");
		// With null the file keeps the transfer syntax named in its meta information, implicit VR
		// here.
		using (FileStream fs = new FileStream(outPath, FileMode.Create)) ds.WriteFile(fs, null);
		string dump = Dcmtk.Run("dcmdump", outPath);
		Assert.Contains("Used TransferSyntax: Little Endian Implicit", dump);
		Assert.Contains("(0028,0010) US 4", dump);
		Assert.DoesNotContain("(7fe0,0010)", dump);

		DcmModifyTags tags = new DcmModifyTags();
		tags.Add(Tags.PatientName, "Roe^Jane");
		tags.Add(HexTags.Rows, "2");
		tags.Add(Tags.AccessionNumber, null);
		// ModifyToFile reads the untouched ivr file, so its output has pixel data again, and a
		// null value removes the element; 0 means success, and 1 a missing source.
		Assert.Equal(0, new DcmModify(tags).ModifyToFile(ivr, outPath));
		dump = Dcmtk.Run("dcmdump", outPath);
		Assert.Contains("Little Endian Implicit", dump);
		Assert.Contains("(0010,0010) PN [Roe^Jane]", dump);
		Assert.Contains("(0028,0010) US 2", dump);
		Assert.DoesNotContain("(0008,0050)", dump);
		Assert.Contains("(7fe0,0010) OW 0001\\0002", dump);
		Assert.Equal(1, new DcmModify(new DcmModifyTags()).ModifyToFile(Path.Combine(dir, "none.dcm"), outPath));
	}
}
