/*
 * Turns a DICOM overlay plane into a drawable image. Overlay decodes the packed one-bit-per-pixel
 * OverlayData straight into a new opaque black-and-white 32bpp bitmap. UnpackBits decodes the same
 * bits into one byte per pixel (0 or 255), the layout OverWrite reads when it paints white onto an
 * existing bitmap. Bits are taken least significant first and run on across row ends without
 * padding, and pixels beyond the data read as zero.
 */
using System.Drawing;
using System.Drawing.Imaging;
using Mivotix.Dicom.Data;
using Mivotix.Dicom.Data.Decode;
using Mivotix.Dicom.Dict;
//----------------------------------------------------------------------
namespace Mivotix.Dicom.View {
//----------------------------------------------------------------------
public static class DcmOverlay {
	private unsafe static Bitmap OverWrite(DcmDataOverlay DcmDataOverlay, Bitmap bmp, byte[] data) {
		BitmapData bitmapData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
		byte* dest = (byte*)((void*)bitmapData.Scan0);
		// Padding bytes at the end of each scan line; the walk steps 4 bytes per pixel, so the
		// bitmap must be a 32bpp format.
		int dif = bitmapData.Stride - bmp.Width * 4;
		fixed (byte* src = data) {
			byte* pSrc = src;
			byte* pEnd = src + (data == null ? 0 : data.Length);
			int h = bmp.Height;
			int w = bmp.Width;
			for (int y = 0; y < h; y++) {
				for (int x = 0; x < w; x++) {
					// Only blue, green and red become 255 and alpha is left alone; source bytes
					// run one per pixel in row order, and pixels past the end of data stay
					// untouched.
					if (pSrc < pEnd && *pSrc != 0) {
						dest[2] = dest[1] = dest[0] = 255;
					}
					pSrc++;
					dest += 4;
				}
				dest += dif;
			}
		}
		bmp.UnlockBits(bitmapData);
		bitmapData = null;
		return bmp;
	}
	//------------------------------------------------------------------
	private unsafe static byte[] UnpackBits(DcmDataOverlay DcmDataOverlay) {
		byte[] src      = DcmDataOverlay.OverlayData;
		// One output byte per overlay pixel; checked makes a columns-times-rows overflow throw
		// OverflowException instead of wrapping.
		byte[] dst      = new byte[checked(DcmDataOverlay.OverlayColumns * DcmDataOverlay.OverlayRows)];
		fixed (byte* psrc = src) {
		fixed (byte* pdst = dst) {
			byte* s       = psrc;
			byte* se      = psrc + (src == null ? 0 : src.Length);
			byte* d       = pdst;
			int   height  = DcmDataOverlay.OverlayRows;
			int   width   = DcmDataOverlay.OverlayColumns;
			byte  tmp     = 0;
			// Starting at 7 forces a byte load on the first pixel. Example: byte 0x05 yields
			// pixels 255, 0, 255, 0, 0, 0, 0, 0.
			byte  bitpos  = 7;
			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++) {
					if (bitpos >= 7) {
						tmp = (s < se) ? *s++ : (byte)0;
						bitpos = 0;
					}
					else {
						 bitpos++;
					}
					if (((tmp >> bitpos) & 1) == 1)
						*d++ = 255;
					else
						*d++ = 0;
				}
			}
		}}
		return dst;
	}
	//------------------------------------------------------------------
	public unsafe static Bitmap Overlay(DcmDataOverlay DcmDataOverlay) {
		byte[] src      = DcmDataOverlay.OverlayData;
		Bitmap dst      = new Bitmap(DcmDataOverlay.OverlayColumns, DcmDataOverlay.OverlayRows, PixelFormat.Format32bppArgb);
		BitmapData bmpd = dst.LockBits(new Rectangle(0, 0, dst.Width, dst.Height), ImageLockMode.ReadWrite, dst.PixelFormat);
		byte* d         = (byte*)((void*)bmpd.Scan0);
		int   dif       = bmpd.Stride - dst.Width * 4;
		//--------------------------------------------------------------
		fixed (byte* ps = src) {
			byte* s       = ps;
			byte* se      = ps + (src == null ? 0 : src.Length);
			int   height  = DcmDataOverlay.OverlayRows;
			int   width   = DcmDataOverlay.OverlayColumns;
			byte  tmp     = 0;
			byte  bitpos  = 7;
			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++) {
					if (bitpos >= 7) {
						tmp = (s < se) ? *s++ : (byte)0;
						bitpos = 0;
					}
					else {
						 bitpos++;
					}
					if (((tmp >> bitpos) & 1) == 1) {
						d[2] = d[1] = d[0] = 255;
						d[3] = 255;
					}
					else {
						d[2] = d[1] = d[0] = 0;
						d[3] = 255;
					}
					d += 4;
				}
				d += dif;
			}
		}
		//--------------------------------------------------------------
		dst.UnlockBits(bmpd);
		bmpd = null;
		return dst;
	}
}
//----------------------------------------------------------------------
}
