/*
 * Checks DcmDecoder, DcmEncoder and the native JPEG and RLE entry points against dcmtk tools.
 * MakeImage writes a gradient image through dump2dcm. The dcmtk tools then compress or decompress
 * it, and the library's output is compared byte for byte with theirs. Truncated, garbage or
 * missing inputs must give null, -1 or a nonzero exit code.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Mivotix.Dicom.Data;
using Xunit;

public class CodecTests
{
	/// <summary>
	/// jpegLength goes in as the output buffer's capacity and comes back as the number of bytes
	/// written.
	/// </summary>
	[DllImport("Mivotix.Jpeg.dll", CallingConvention = CallingConvention.Cdecl)]
	static extern int cjpeg(byte[] image, int width, int height, byte[] jpeg, ref uint jpegLength, int quality,
		byte[] photometric, int bitsAllocated, int bitsStored, int samplesPerPixel);

	const int Rows = 37, Cols = 61;

	/// <summary>A gradient image made with dump2dcm (Explicit VR little endian).</summary>
	public static string MakeImage(string dir, string name, int bitsAllocated, int bitsStored, int samples)
	{
		StringBuilder px = new StringBuilder();
		int count = Rows * Cols * samples;
		for (int i = 0; i < count; i++)
		{
			// i counts samples, not pixels. With 3 samples, i=190 is pixel 63, so x=2, y=1 and
			// s=1.
			int x = i / samples % Cols, y = i / samples / Cols, s = i % samples;
			// The modulus keeps each value within bitsStored bits. For 8 bits, x=1 and y=0 give
			// 1031 % 256 = 7.
			int v = (x * 1031 + y * 2053 + s * 4099) % (1 << bitsStored);
			if (i > 0) px.Append('\\');
			// Two hex digits per value for 8-bit OB data, four for OW data.
			px.Append(bitsAllocated == 8 ? v.ToString("x2") : v.ToString("x4"));
		}
		string dump = Path.Combine(dir, name + ".dump");
		// The extra US 0 element is written only for three-sample images.
		File.WriteAllText(dump,
			"(0008,0016) UI =SecondaryCaptureImageStorage\n(0008,0018) UI [1.2.3." + bitsAllocated + "." + samples + "]\n" +
			"(0008,0060) CS [OT]\n(0010,0020) LO [CODEC]\n(0020,000d) UI [1.2.3]\n(0020,000e) UI [1.2.3.1]\n" +
			"(0028,0002) US " + samples + "\n(0028,0004) CS [" + (samples == 3 ? "RGB" : "MONOCHROME2") + "]\n" +
			(samples == 3 ? "(0028,0006) US 0\n" : "") +
			"(0028,0010) US " + Rows + "\n(0028,0011) US " + Cols + "\n(0028,0100) US " + bitsAllocated + "\n" +
			"(0028,0101) US " + bitsStored + "\n(0028,0102) US " + (bitsStored - 1) + "\n(0028,0103) US 0\n" +
			"(7fe0,0010) " + (bitsAllocated == 8 ? "OB " : "OW ") + px + "\n");
		string path = Path.Combine(dir, name + ".dcm");
		// +l lifts dump2dcm's line length limit so the single long pixel line is accepted.
		// --write-xfer-little writes Explicit VR little endian.
		Dcmtk.Run("dump2dcm", "+l 9999999 --write-xfer-little " + dump + " " + path);
		return path;
	}

	static Dataset Read(string path)
	{
		Dataset ds = new Dataset();
		ds.ReadFile(path, true);
		return ds;
	}

	static byte[] Pixels(string path)
	{
		return Read(path).GetByteBuffer(HexTags.PixelData).GetData();
	}

	[Theory]
	[InlineData(8, 8, 1, "+eb")]	// baseline
	[InlineData(16, 12, 1, "+ee")]	// 12-bit extended (lossy)
	[InlineData(8, 8, 1, "+el")]	// lossless
	[InlineData(16, 16, 1, "+el")]
	[InlineData(8, 8, 3, "+el")]	// RGB lossless
	[InlineData(8, 8, 3, "+eb")]	// RGB baseline, YBR_FULL_422
	public void DecompressJpgMatchesDcmtk(int bitsAllocated, int bitsStored, int samples, string mode)
	{
		string dir = Dcmtk.TempDir();
		string src = MakeImage(dir, "img", bitsAllocated, bitsStored, samples);
		string jpg = Path.Combine(dir, "jpg.dcm"), reference = Path.Combine(dir, "ref.dcm");
		Dcmtk.Run("dcmcjpeg", mode + " " + src + " " + jpg);
		Dcmtk.Run("dcmdjpeg", jpg + " " + reference);
		Dataset ds = Read(jpg);
		ArrayList frames = new DcmDecoder().GetFragmentData(ds);
		// A single-frame image has exactly one fragment entry.
		Assert.Single(frames);

		byte[] raw = new DcmDecoder().DecompressJpg(ds, (byte[])frames[0]);
		byte[] expected = Pixels(reference);
		// Only the reference's length is compared, because the decoder's buffer may be longer.
		Assert.Equal(expected, raw.Take(expected.Length).ToArray());
		if (mode == "+el")
			Assert.Equal(Pixels(src), expected);
		// The first 20 bytes of the stream are not enough to decode, so the result must be null.
		Assert.Null(new DcmDecoder().DecompressJpg(ds, ((byte[])frames[0]).Take(20).ToArray()));
	}

	[Theory]
	[InlineData(8, 8, 1)]
	[InlineData(16, 16, 1)]
	[InlineData(8, 8, 3)]
	public void DecompressRleMatchesSource(int bitsAllocated, int bitsStored, int samples)
	{
		string dir = Dcmtk.TempDir();
		string src = MakeImage(dir, "img", bitsAllocated, bitsStored, samples);
		string rle = Path.Combine(dir, "rle.dcm");
		Dcmtk.Run("dcmcrle", src + " " + rle);
		Dataset ds = Read(rle);
		byte[] raw = new DcmDecoder().DecompressRle(ds, (byte[])new DcmDecoder().GetFragmentData(ds)[0]);
		byte[] expected = Pixels(src);
		Assert.Equal(expected, raw.Take(expected.Length).ToArray());
		// This header claims 9 segments with an offset of 64 in an 8-byte buffer, which must give
		// null.
		Assert.Null(new DcmDecoder().DecompressRle(ds, new byte[] { 9, 0, 0, 0, 64, 0, 0, 0 }));
	}

	[Fact]
	public void FileConversionsThroughDcmtk()
	{
		string dir = Dcmtk.TempDir();
		string src = MakeImage(dir, "img", 16, 12, 1);
		byte[] pixels = Pixels(src);
		DcmDecoder dec = new DcmDecoder();
		DcmEncoder enc = new DcmEncoder();

		// JPEG lossless and JPEG-LS files decode to Explicit VR little endian
		string jpg = Path.Combine(dir, "jpg.dcm"), jls = Path.Combine(dir, "jls.dcm");
		Dcmtk.Run("dcmcjpeg", "+el " + src + " " + jpg);
		Dcmtk.Run("dcmcjpls", src + " " + jls);
		foreach (string f in new[] { jpg, jls })
		{
			string outFile = f + ".raw";
			Assert.Equal(0, dec._dcmdjpeg(f, outFile));
			Assert.Equal(UIDs.ExplicitVRLittleEndian, Read(outFile).GetString(Tags.TransferSyntaxUID, ""));
			// Both lossless files must decode back to the exact source pixels.
			Assert.Equal(pixels, Pixels(outFile));
		}

		// crle, then back through dcmdrle.dll and dcmdrle.exe
		string rle = Path.Combine(dir, "rle.dcm");
		Assert.Equal(0, enc.crle(src, rle));
		Assert.Equal(UIDs.RLELossless, Read(rle).GetString(Tags.TransferSyntaxUID, ""));
		foreach (bool exe in new[] { true, false })
		{
			string outFile = Path.Combine(dir, "raw" + exe + ".dcm");
			Assert.Equal(0, dec._dcmdrle(exe, rle, outFile));
			Assert.Equal(pixels, Pixels(outFile));
		}

		// cjpeg with the same input and output file, as RemoteObject.LoadStorage calls it
		string same = Path.Combine(dir, "same.dcm");
		File.Copy(src, same);
		// Input and output are the same path here, and the file is rewritten in place as JPEG
		// Lossless.
		Assert.Equal(0, enc.cjpeg(true, same, same, 0, 0, 0));
		Assert.Equal(UIDs.JPEGLossless, Read(same).GetString(Tags.TransferSyntaxUID, ""));

		// A missing input gives a nonzero result from each wrapper rather than an exception.
		Assert.NotEqual(0, enc.crle(Path.Combine(dir, "missing.dcm"), Path.Combine(dir, "x.dcm")));
		Assert.NotEqual(0, dec._dcmdjpeg(Path.Combine(dir, "missing.dcm"), Path.Combine(dir, "y.dcm")));
		Assert.NotEqual(0, dec._dcmdrle(true, Path.Combine(dir, "missing.dcm"), Path.Combine(dir, "z.dcm")));
	}

	[Fact]
	public void NativeEncodeDecodeRoundTripAndDamagedStreams()
	{
		// A 16-bit ramp (i×21 mod 65536). At quality 0 the round trip must be exact.
		ushort[] image = Enumerable.Range(0, 64 * 48).Select(i => (ushort)(i * 21 % 65536)).ToArray();
		byte[] input = new byte[image.Length * 2];
		Buffer.BlockCopy(image, 0, input, 0, input.Length);
		byte[] jpeg = new byte[input.Length * 2];
		uint length = (uint)jpeg.Length;
		byte[] mono = Encoding.ASCII.GetBytes("MONOCHROME2");
		Assert.Equal(0, cjpeg(input, 64, 48, jpeg, ref length, 0, mono, 16, 16, 1));
		// The output buffer has 16 spare bytes beyond the image.
		byte[] output = new byte[input.Length + 16];
		Assert.Equal(0, DcmDecoder.djpeg(jpeg, (int)length, output, mono, 16, 16, 1));
		Assert.Equal(input, output.Take(input.Length).ToArray());

		byte[] gray8 = Enumerable.Range(0, 64 * 48).Select(i => (byte)(i % 64 * 4)).ToArray();
		length = (uint)jpeg.Length;
		Assert.Equal(0, cjpeg(gray8, 64, 48, jpeg, ref length, 95, mono, 8, 8, 1));
		byte[] out8 = new byte[gray8.Length + 16];
		Assert.Equal(0, DcmDecoder.djpeg(jpeg, (int)length, out8, mono, 8, 8, 1));
		// The 8-bit image at quality 95 is lossy, so each value may differ, but by less than 16.
		Assert.True(gray8.Select((v, i) => Math.Abs(v - out8[i])).Max() < 16);

		byte[] truncated = jpeg.Take((int)length / 2).ToArray();
		// Half a stream or arbitrary bytes must give -1 rather than partial output.
		Assert.Equal(-1, DcmDecoder.djpeg(truncated, truncated.Length, out8, mono, 8, 8, 1));
		byte[] garbage = Enumerable.Range(0, 200).Select(i => (byte)(i * 37)).ToArray();
		Assert.Equal(-1, DcmDecoder.djpeg(garbage, garbage.Length, out8, mono, 8, 8, 1));
		Assert.Equal(-1, DcmDecoder.drle(garbage, garbage.Length, 1, out8, 100, 0));
	}

	[Fact]
	public void DrleUnswapsBytesAndPlanes()
	{
		byte[] deep = { 0x12, 0x34, 0xAB, 0xCD };	// high bytes, then low bytes
		DcmDrle.UnswapDeepBit(deep, deep.Length);
		// The high-byte plane and the low-byte plane are merged into little-endian pairs, so 12 34
		// | AB CD becomes AB 12 CD 34.
		Assert.Equal(new byte[] { 0xAB, 0x12, 0xCD, 0x34 }, deep);
		byte[] rgb = { 10, 11, 20, 21, 30, 31 };
		DcmDrle.UnswapRgb(rgb, rgb.Length);
		// R, G and B planes of two pixels each are interleaved into 10 20 30 and 11 21 31.
		Assert.Equal(new byte[] { 10, 20, 30, 11, 21, 31 }, rgb);
	}
}
