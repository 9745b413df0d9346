/*
 * Picks a display window, a center and a width, for one frame of a monochrome image. CT series get
 * a fixed window, while other 16-bit frames get a window spanning the full range of their rescaled
 * sample values, found by scanning the frame's pixel buffer. Each path writes the same values to
 * both the current and the Org window fields.
 */
namespace Mivotix.Dicom.View {
	public static class DcmCalcLUT {
		/// <summary>
		/// Returns early when FrameIndex exceeds NumberOfFrames. Colour images and bit depths other
		/// than 16 are left unchanged. Any exception below is swallowed, so a failed scan leaves
		/// the previous window in place.
		/// </summary>
		public static void CalcLUT(DcmDataImage dcmDataImage, int FrameIndex) {
			if (dcmDataImage.NumberOfFrames < FrameIndex) return;

			try {
				if (dcmDataImage.PhotometricInterpretation == "MONOCHROME1" || dcmDataImage.PhotometricInterpretation == "MONOCHROME2") {
					if (dcmDataImage.dcmDataSeries.Modality.Equals("CT")) {
                        dcmDataImage.WindowCenter = 40;
                        dcmDataImage.WindowWidth = 300;
						dcmDataImage.WindowCenterOrg = dcmDataImage.WindowCenter;
						dcmDataImage.WindowWidthOrg = dcmDataImage.WindowWidth;
					} else if (dcmDataImage.BitsAllocated == 16) {
						// PixelRepresentation 1 selects signed samples; any other value reads the
						// buffer as unsigned.
						if (dcmDataImage.PixelRepresentation == 1) {
							CalcLUT_s16(dcmDataImage, FrameIndex);
						} else {
							CalcLUT_u16(dcmDataImage, FrameIndex);
						}
					}

				}
			} catch {
			}
		}

		unsafe static void CalcLUT_s16(DcmDataImage dcmDataImage, int FrameIndex) {
			DcmDataPixel dcmDataPixel = dcmDataImage.PixelList[FrameIndex];
			byte[] pixelData = dcmDataPixel.PixelData;
			if (pixelData == null)
				return;

			int width = dcmDataImage.Columns;
			int height = dcmDataImage.Rows;
			if (!HasPixels(pixelData, width, height))
				return;

			fixed (byte* ptr = &pixelData[0]) {
				short* sptr = (short*)ptr;

				int i, j;
				int iMax = int.MinValue;
				int iMin = int.MaxValue;
				double slope = dcmDataImage.RescaleSlope;
				double intercept = dcmDataImage.RescaleIntercept;
				int val;

				// The bounds only fix a count of width times height samples; the pointer walks the
				// buffer in storage order.
				for (j = 0; j < width; j++) {
					for (i = 0; i < height; i++) {
						val = *sptr++;
						if (slope != 1.0f || intercept != 0.0f) {
							val = (int)(val * slope + intercept);
						}
						if (val < iMin) iMin = val;
						if (val > iMax) iMax = val;
					}
				}

				// Example: rescaled values from -1000 to 3000 give width 4000 and center 4000 / 2
				// - 1000 = 1000; for an odd range the division drops the half.
				dcmDataImage.WindowCenter = (iMax - iMin) / 2 + iMin;
				dcmDataImage.WindowWidth = (iMax - iMin);

				dcmDataImage.WindowCenterOrg = dcmDataImage.WindowCenter;
				dcmDataImage.WindowWidthOrg = dcmDataImage.WindowWidth;
			}
		}

		/// <summary>
		/// Same scan as CalcLUT_s16, except samples are unsigned, so raw values run from 0 to 65535
		/// before rescaling.
		/// </summary>
		unsafe static void CalcLUT_u16(DcmDataImage dcmDataImage, int FrameIndex) {
			DcmDataPixel dcmDataPixel = dcmDataImage.PixelList[FrameIndex];
			byte[] pixelData = dcmDataPixel.PixelData;
			if (pixelData == null)
				return;

			int width = dcmDataImage.Columns;
			int height = dcmDataImage.Rows;
			if (!HasPixels(pixelData, width, height))
				return;

			fixed (byte* ptr = &pixelData[0]) {
				ushort* usptr = (ushort*)ptr;

				int i, j;
				int iMax = int.MinValue;
				int iMin = int.MaxValue;
				double slope = dcmDataImage.RescaleSlope;
				double intercept = dcmDataImage.RescaleIntercept;
				int val;

				for (j = 0; j < width; j++) {
					for (i = 0; i < height; i++) {
						val = *usptr++;
						if (slope != 1.0f || intercept != 0.0f) {
							val = (int)(val * slope + intercept);
						}
						if (val < iMin) iMin = val;
						if (val > iMax) iMax = val;
					}
				}

				dcmDataImage.WindowWidth = (iMax - iMin);
				dcmDataImage.WindowCenter = (iMax - iMin) / 2 + iMin;

				dcmDataImage.WindowWidthOrg = dcmDataImage.WindowWidth;
				dcmDataImage.WindowCenterOrg = dcmDataImage.WindowCenter;
			}
		}

		/// <summary>
		/// False for an empty buffer, which also keeps &amp;pixelData[0] valid for the callers, or
		/// for a negative size. Otherwise the buffer needs 2 bytes per pixel, multiplied in long so
		/// the product cannot overflow int; 512 by 512 needs 524288 bytes.
		/// </summary>
		static bool HasPixels(byte[] pixelData, int width, int height) {
			if (pixelData.Length == 0 || width < 0 || height < 0)
				return false;
			return (long)width * height * 2 <= pixelData.Length;
		}
	}
}
