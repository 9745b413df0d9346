/*
 * Converts one frame of a DcmDataImage into a GDI+ Bitmap for display. dcm2bmp is the only public
 * entry. It picks a private converter from PhotometricInterpretation, BitsAllocated,
 * PixelRepresentation, PlanarConfiguration and whether a VOI LUT is present, and it turns any
 * exception or unsupported combination into null. Each converter takes the frame's PixelData from
 * PixelList, checks its length with HasPixelData, locks the new bitmap's bits and fills them
 * through unsafe pointers. The 16-bit monochrome converters rescale, optionally pass the value
 * through VOILUT, window it and look it up in a 256-entry colour table. The 16-bit monochrome and
 * interleaved RGB paths shrink the frame first when zoom is below 1.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace Mivotix.Dicom.View
{
    /// <summary>
    /// View까지 참조 가능한 모듈
    /// </summary>
    public static class DcmImaging
    {
        /// <summary>
        /// View에서 Dicom을 Image로 변환
        /// </summary>
        /// <param name="dcmDataImage"></param>
        /// <param name="FrameIndex"></param>
        /// <param name="zoom"></param>
        /// <returns></returns>
        public static Bitmap dcm2bmp(DcmDataImage dcmDataImage, int FrameIndex, float zoom)
        {
            // A FrameIndex larger than NumberOfFrames returns null before the try. Any other index
            // that PixelList cannot serve throws inside the converters, and the catch below also
            // turns that into null.
            if (dcmDataImage.NumberOfFrames < FrameIndex) return null;

            // Every exception raised while converting, such as a bad frame index or a Bitmap
            // constructor rejecting a zero size, is swallowed and reported as null. That is the
            // same result as an unsupported format.
            try
            {
                // Both monochrome kinds share the converters, and MONOCHROME1 only flips the grey
                // ramp inside them. A BitsAllocated other than 8 or 16 falls out of this branch
                // and returns null.
                if (dcmDataImage.PhotometricInterpretation == "MONOCHROME1" || dcmDataImage.PhotometricInterpretation == "MONOCHROME2")
                {
                    // 8-bit monochrome ignores zoom, window and rescale: each byte indexes a plain
                    // grey ramp.
                    if (dcmDataImage.BitsAllocated == 8) { return dcm2bmpMonochrome8_Format8bppIndexed(dcmDataImage, FrameIndex); }
                    else if (dcmDataImage.BitsAllocated == 16)
                    {
                        // The LUT step runs only while NeedCalcWWWC is set. The flag is cleared
                        // after this first 16-bit monochrome render, even when the frame had no
                        // pixel data and CalcLUT was skipped.
                        if (dcmDataImage.NeedCalcWWWC)
                        {
                            DcmDataPixel dcmPixel = dcmDataImage.PixelList[FrameIndex];
                            byte[] pixel = dcmPixel.PixelData;
                            // CalcLUT receives the whole image plus the frame index, and it is not
                            // called for a frame whose PixelData is null.
                            if (pixel != null) { DcmCalcLUT.CalcLUT(dcmDataImage, FrameIndex); }
                            dcmDataImage.NeedCalcWWWC = false;
                        }

                        // PixelRepresentation 1 means signed samples.
                        if (dcmDataImage.PixelRepresentation == 1)
                        {
                            // A null VOILUT picks the plain windowing path. Otherwise the rescaled
                            // value is passed through the lookup table before windowing.
                            if (dcmDataImage.VOILUT == null) { return dcm2bmp_s16(dcmDataImage, FrameIndex, zoom); }
                            else { return dcm2bmp_s16_LUT(dcmDataImage, FrameIndex, zoom); }
                        }
                        else
                        {
                            // Any PixelRepresentation other than 1, including 0, reads samples as
                            // unsigned 16-bit. The VOILUT choice mirrors the branch above.
                            if (dcmDataImage.VOILUT == null) { return dcm2bmp_u16(dcmDataImage, FrameIndex, zoom); }
                            else { return dcm2bmp_u16_LUT(dcmDataImage, FrameIndex, zoom); }
                        }
                    }
                }
                else if (dcmDataImage.PhotometricInterpretation == "RGB")
                {
                    // PlanarConfiguration 0 means interleaved R,G,B bytes per pixel, and only that
                    // layout honours zoom. Any other value is read as three separate colour planes
                    // at full size.
                    if (dcmDataImage.PlanarConfiguration == 0)
                        return dcm2bmpRGB24_0(dcmDataImage, FrameIndex, zoom);
                    else return dcm2bmpRGB24_1(dcmDataImage, FrameIndex);
                }
                else if (dcmDataImage.PhotometricInterpretation == "PALETTE COLOR")
                {
                    // Palette colour at 8 or 16 bits indexes the image's LutR, LutG and LutB
                    // tables directly, with no window or zoom. Other bit depths return null.
                    if (dcmDataImage.BitsAllocated == 8) { return dcm2bmpPalette8(dcmDataImage, FrameIndex); }
                    else if (dcmDataImage.BitsAllocated == 16) { return dcm2bmpPalette16(dcmDataImage, FrameIndex); }
                }
            }
            catch { return null; }

            // Reached for photometric interpretations other than the four handled above, for
            // example YBR_FULL, and for unhandled bit depths.
            return null;
        }
        /// <summary>
        /// True when the buffer holds at least width × height × bytesPerPixel bytes. The product is
        /// computed in long, so it does not wrap at int's limit. Example: 512 × 512 at 2 bytes
        /// needs 524288 bytes. Negative sizes fail and extra trailing bytes are allowed. Callers
        /// rule out a null buffer first, because pixel.Length is read unconditionally.
        /// </summary>
        private static bool HasPixelData(byte[] pixel, int width, int height, int bytesPerPixel)
        {
            return width >= 0 && height >= 0 && pixel.Length >= (long)width * height * bytesPerPixel;
        }
        /// <summary>
        /// Renders an 8-bit greyscale frame at native size into a 24bpp bitmap, one source byte per
        /// pixel. The three channel tables are identical, so the B,G,R memory order of
        /// Format24bppRgb makes no difference here.
        /// </summary>
        unsafe static Bitmap dcm2bmpMonochrome8_Format8bppIndexed(DcmDataImage DcmDataImage, int FrameIndex)
        {
            DcmDataPixel dcmPixel = DcmDataImage.PixelList[FrameIndex];
            byte[] pixel = dcmPixel.PixelData;
            if (pixel == null) return null;
            if (!HasPixelData(pixel, DcmDataImage.Columns, DcmDataImage.Rows, 1)) return null;

            // MONOCHROME1 starts with an inverted ramp, and IsColorReverse toggles it again.
            // Example: MONOCHROME1 with IsColorReverse set ends with ReverseColor false and a
            // normal ramp.
            bool ReverseColor = DcmDataImage.PhotometricInterpretation == "MONOCHROME1";
            if (DcmDataImage.IsColorReverse) ReverseColor = !ReverseColor;

            byte[] rColor = new byte[0x100];
            byte[] gColor = new byte[0x100];
            byte[] bColor = new byte[0x100];

            int i;
            // Inverted ramp: sample 0 maps to 255 (white) and sample 255 maps to 0 (black).
            if (ReverseColor)
            {
                for (i = 0; i < 0x100; i++)
                {
                    rColor[i] = (byte)(0xFF - i);
                    gColor[i] = (byte)(0xFF - i);
                    bColor[i] = (byte)(0xFF - i);
                }
            }
            else
            {
                // Identity ramp: sample i is written as grey level i.
                for (i = 0; i < 0x100; i++)
                {
                    rColor[i] = (byte)i;
                    gColor[i] = (byte)i;
                    bColor[i] = (byte)i;
                }
            }

            // Output size equals the frame size. The source pointer walks the buffer linearly, so
            // source rows are read back to back with no padding.
            Bitmap bmpImages = new Bitmap(DcmDataImage.Columns, DcmDataImage.Rows, PixelFormat.Format24bppRgb);

            BitmapData bmpImageData = bmpImages.LockBits(new Rectangle(0, 0, bmpImages.Width, bmpImages.Height),
                ImageLockMode.ReadWrite, bmpImages.PixelFormat);
            byte* pBitmap = (byte*)(void*)(bmpImageData.Scan0);
            // Bytes of padding GDI+ adds to each 24bpp row to reach a 4-byte stride. Example:
            // width 5 writes 15 bytes, Stride is 16, so 1 byte is skipped after each row.
            int myWidthStep = bmpImageData.Stride - bmpImages.Width * 3;

            int x, y;
            int nRows = DcmDataImage.Rows; int nCols = DcmDataImage.Columns;
            // Pinning keeps the managed buffer from moving while pImage points into it.
            fixed (byte* byteBitmap = pixel)
            {
                byte* pImage = byteBitmap;
                for (y = 0; y < nRows; y++)
                {
                    for (x = 0; x < nCols; x++)
                    {
                        *(pBitmap++) = rColor[*pImage];
                        *(pBitmap++) = gColor[*pImage];
                        *(pBitmap++) = bColor[*pImage];
                        pImage++;
                    }
                    // Skips the padding so the next row starts at its Stride boundary.
                    pBitmap += myWidthStep;
                }
            }
            // UnlockBits must follow LockBits before the bitmap is returned and drawn.
            bmpImages.UnlockBits(bmpImageData);
            bmpImageData = null;

            return bmpImages;
        }
        /// <summary>
        /// Renders a signed 16-bit monochrome frame into a 32bpp bitmap. Each sample is rescaled,
        /// windowed to a 0–255 level and looked up in a colour table that may come from
        /// dcmColorMap.
        /// </summary>
        unsafe static Bitmap dcm2bmp_s16(DcmDataImage dcmDataImage, int FrameIndex, float zoom)
        {
            // PixelList[FrameIndex] throws for an index the list lacks, and dcm2bmp turns that
            // into null.
            DcmDataPixel dcmPixel = dcmDataImage.PixelList[FrameIndex];
            byte[] pixel = dcmPixel.PixelData;
            if (pixel == null) return null;
            if (!HasPixelData(pixel, dcmDataImage.Columns, dcmDataImage.Rows, 2)) return null;

            // Zoom below 1 shrinks the frame before rendering, and zoom of 1 or more renders at
            // native size. Example: 512 × 512 at zoom 0.5 gives 256 × 256. The float product is
            // truncated, so 0.3 × 513 gives 153.
            int dstWidth = dcmDataImage.Columns;
            int dstHeight = dcmDataImage.Rows;
            if (zoom < 1.0f)
            {
                dstWidth = (int)(dcmDataImage.Columns * zoom);
                dstHeight = (int)(dcmDataImage.Rows * zoom);
                // The resampled buffer replaces the source and is checked against the new size. A
                // zoom that truncates a side to 0 ends in null, either from this check or from an
                // exception caught in dcm2bmp.
                pixel = DcmScale.Bilinear16D(pixel, dcmDataImage.Columns, dcmDataImage.Rows, dstWidth, dstHeight);
                if (pixel == null || !HasPixelData(pixel, dstWidth, dstHeight, 2)) return null;
            }

            // The bitmap is sized to the possibly reduced frame, not to Columns × Rows.
            Bitmap bmpImage = new Bitmap(dstWidth, dstHeight, PixelFormat.Format32bppRgb);

            // Same inversion rule as the 8-bit path: MONOCHROME1 flips the ramp and IsColorReverse
            // flips it again.
            bool ReverseColor = (dcmDataImage.PhotometricInterpretation == "MONOCHROME1");
            if (dcmDataImage.IsColorReverse) ReverseColor = !ReverseColor;

            // Holds 256 opaque ARGB colours indexed by the windowed level. A colour map's own
            // table is used when present, otherwise a grey ramp is built. Assigning the colour
            // map's table shares that array rather than copying it.
            int[] pColor = new int[0x100];
            int i = 0;
            if (ReverseColor)
            {
                // A colour map without a ReverseColor table falls back to the inverted grey ramp,
                // the same as having no colour map.
                if (dcmDataImage.dcmColorMap != null)
                {
                    if (dcmDataImage.dcmColorMap.ReverseColor != null)
                        pColor = dcmDataImage.dcmColorMap.ReverseColor;
                    else
                    {
                        for (i = 0; i < 0x100; i++)
                        {
                            // Entry 0xFF - i gets grey level i with alpha 0xFF. So entry 0 is
                            // white 0xFFFFFFFF and entry 255 is black 0xFF000000.
                            pColor[0xFF - i] = 0;
                            pColor[0xFF - i] |= unchecked((int)0xFF000000);
                            pColor[0xFF - i] |= i << 16;
                            pColor[0xFF - i] |= i << 8;
                            pColor[0xFF - i] |= i;
                        }
                    }
                }
                else
                {
                    for (i = 0; i < 0x100; i++)
                    {
                        pColor[0xFF - i] = 0;
                        pColor[0xFF - i] |= unchecked((int)0xFF000000);
                        pColor[0xFF - i] |= i << 16;
                        pColor[0xFF - i] |= i << 8;
                        pColor[0xFF - i] |= i;
                    }
                }
            }
            else
            {
                // A colour map without a NormalColor table falls back to the plain grey ramp.
                if (dcmDataImage.dcmColorMap != null)
                {
                    if (dcmDataImage.dcmColorMap.NormalColor != null)
                        pColor = dcmDataImage.dcmColorMap.NormalColor;
                    else
                    {
                        for (i = 0; i < 0x100; i++)
                        {
                            // Entry i is 0xFF000000 with i in each of R, G and B. For i = 0x80
                            // that is 0xFF808080.
                            pColor[i] = 0;
                            pColor[i] |= unchecked((int)0xFF000000);
                            pColor[i] |= i << 16;
                            pColor[i] |= i << 8;
                            pColor[i] |= i;
                        }
                    }
                }
                else
                {
                    for (i = 0; i < 0x100; i++)
                    {
                        pColor[i] = 0;
                        pColor[i] |= unchecked((int)0xFF000000);
                        pColor[i] |= i << 16;
                        pColor[i] |= i << 8;
                        pColor[i] |= i;
                    }
                }
            }
            // Colour for samples below the window's lower edge, the first table entry. With a
            // reversed grey ramp this is white.
            int Transparent = pColor[0];
            // Colour for samples above the window's upper edge, the last table entry.
            int Opaque = pColor[0xFF];

            BitmapData bmpImageData = bmpImage.LockBits(new Rectangle(0, 0, bmpImage.Width, bmpImage.Height),
                ImageLockMode.ReadWrite, bmpImage.PixelFormat);
            // Writes go through an int pointer, one 32-bit colour per pixel.
            int* pBitmap = (int*)(void*)(bmpImageData.Scan0);
            // For 32bpp rows Stride equals Width × 4, so this step is 0.
            int myWidthStep = bmpImageData.Stride - bmpImage.Width * 4;

            fixed (byte* byteBitmap = pixel)
            {
                // The pinned bytes are read as signed 16-bit values in machine byte order. On
                // little-endian hardware, bytes 0xFF,0xFF give -1 here, while the unsigned
                // converters read 65535.
                short* pImage = (short*)byteBitmap;
                int x, y;

                int pixelValue = 0;

                // Window edges are centre ± width/2, truncated to int. Example: WindowCenter 40
                // and WindowWidth 400 give wl -160 and wh 240.
                int wl = (int)(dcmDataImage.WindowCenter - (dcmDataImage.WindowWidth / 2.0f));
                int wh = (int)(dcmDataImage.WindowCenter + (dcmDataImage.WindowWidth / 2.0f));
                double ww = dcmDataImage.WindowWidth;
                double s = dcmDataImage.RescaleSlope;
                double b = dcmDataImage.RescaleIntercept;

                long pixelIndex = 0;

                for (y = 0; y < dstWidth; y++)
                {
                    for (x = 0; x < dstHeight; x++)
                    {
                        pixelValue = (*(pImage++));
                        // Rescale is skipped when slope 1 and intercept 0 would leave the value
                        // unchanged. Otherwise slope × value + intercept is truncated toward zero.
                        // Example: raw 1064 with slope 1 and intercept -1024 becomes 40.
                        if (s != 1 || b != 0)
                            pixelValue = (int)(pixelValue * s + b);
                        // Values outside [wl, wh] get the end colours. The edges themselves go
                        // through the scaling below.
                        if (pixelValue < wl) pBitmap[pixelIndex++] = Transparent;
                        else if (pixelValue > wh) pBitmap[pixelIndex++] = Opaque;
                        else
                        {
                            // Scales the position inside the window to 0–255. Continuing the
                            // example, (40 - (-160)) / 400 × 255 = 127.5, which truncates to entry
                            // 127. A value equal to wh gives 255.
                            pBitmap[pixelIndex++] = pColor[(byte)((double)(pixelValue - wl) / ww * 255.0)];
                        }
                    }
                    pixelIndex += myWidthStep;
                }
            }

            bmpImage.UnlockBits(bmpImageData);
            bmpImageData = null;

            return bmpImage;
        }
        /// <summary>
        /// Same as the signed path, but with a VOI lookup applied after rescale and before
        /// windowing. The custom colour map is not used.
        /// </summary>
        unsafe static Bitmap dcm2bmp_s16_LUT(DcmDataImage dcmDataImage, int FrameIndex, float zoom)
        {
            // Frame lookup, length check and zoom follow the plain signed converter. An index
            // missing from PixelList throws, and dcm2bmp returns null for it.
            DcmDataPixel dcmPixel = dcmDataImage.PixelList[FrameIndex];
            byte[] pixel = dcmPixel.PixelData;
            if (pixel == null) return null;
            if (!HasPixelData(pixel, dcmDataImage.Columns, dcmDataImage.Rows, 2)) return null;

            int dstWidth = dcmDataImage.Columns;
            int dstHeight = dcmDataImage.Rows;
            if (zoom < 1.0f)
            {
                dstWidth = (int)(dcmDataImage.Columns * zoom);
                dstHeight = (int)(dcmDataImage.Rows * zoom);
                pixel = DcmScale.Bilinear16D(pixel, dcmDataImage.Columns, dcmDataImage.Rows, dstWidth, dstHeight);
                if (pixel == null || !HasPixelData(pixel, dstWidth, dstHeight, 2)) return null;
            }

            Bitmap bmpImage = new Bitmap(dstWidth, dstHeight, PixelFormat.Format32bppRgb);

            bool ReverseColor = (dcmDataImage.PhotometricInterpretation == "MONOCHROME1");
            if (dcmDataImage.IsColorReverse) ReverseColor = !ReverseColor;

            // Only a grey ramp is built here, inverted when ReverseColor is true, so entry 0 is
            // then white.
            int[] rColor = new int[0x100];
            int i;
            if (ReverseColor)
            {
                for (i = 0; i < 0x100; i++)
                {
                    rColor[0xFF - i] = 0;
                    rColor[0xFF - i] |= unchecked((int)0xFF000000);
                    rColor[0xFF - i] |= i << 16;
                    rColor[0xFF - i] |= i << 8;
                    rColor[0xFF - i] |= i;
                }
            }
            else
            {
                for (i = 0; i < 0x100; i++)
                {
                    rColor[i] = 0;
                    rColor[i] |= unchecked((int)0xFF000000);
                    rColor[i] |= i << 16;
                    rColor[i] |= i << 8;
                    rColor[i] |= i;
                }
            }
            int Transparent = rColor[0];
            int Opaque = rColor[0xFF];

            BitmapData bmpImageData = bmpImage.LockBits(new Rectangle(0, 0, bmpImage.Width, bmpImage.Height),
                ImageLockMode.ReadWrite, bmpImage.PixelFormat);
            int* pBitmap = (int*)(void*)(bmpImageData.Scan0);
            int myWidthStep = bmpImageData.Stride - bmpImage.Width * 4;

            fixed (byte* byteBitmap = pixel)
            {
                short* pImage = (short*)byteBitmap;
                int x, y;

                int pixelValue = 0;

                // Here the window is compared with the VOILUT output, not with the rescaled
                // sample. Example: centre 40 and width 400 give wl -160 and wh 240.
                int wl = (int)(dcmDataImage.WindowCenter - (dcmDataImage.WindowWidth / 2.0f));
                int wh = (int)(dcmDataImage.WindowCenter + (dcmDataImage.WindowWidth / 2.0f));
                double ww = dcmDataImage.WindowWidth;
                double s = dcmDataImage.RescaleSlope;
                double b = dcmDataImage.RescaleIntercept;

                long pixelIndex = 0;

                for (y = 0; y < dstWidth; y++)
                {
                    for (x = 0; x < dstHeight; x++)
                    {
                        pixelValue = (*(pImage++));
                        if (s != 1 || b != 0)
                            pixelValue = (int)(pixelValue * s + b);
                        // The rescaled value is the lookup index, held inside the table: values
                        // below it take the first entry and values above it the last.
                        pixelValue = dcmDataImage.VOILUT[System.Math.Max(0, System.Math.Min(pixelValue, dcmDataImage.VOILUT.Length - 1))];
                        // Example with a 4096-entry VOILUT: a rescaled -50 reads entry 0 and a
                        // rescaled 5000 reads entry 4095. The entry read, not the sample, is then
                        // compared with wl and wh.
                        if (pixelValue < wl) pBitmap[pixelIndex++] = Transparent;
                        else if (pixelValue > wh) pBitmap[pixelIndex++] = Opaque;
                        else
                        {
                            pBitmap[pixelIndex++] = rColor[(byte)((double)(pixelValue - wl) / ww * 255.0)];
                        }
                    }
                    pixelIndex += myWidthStep;
                }
            }

            bmpImage.UnlockBits(bmpImageData);
            bmpImageData = null;

            return bmpImage;
        }
        /// <summary>
        /// Unsigned counterpart of dcm2bmp_s16, with the same colour-table choice, window and
        /// rescale. Samples are read as ushort, so raw values 32768–65535 stay positive instead of
        /// becoming negative.
        /// </summary>
        unsafe static Bitmap dcm2bmp_u16(DcmDataImage dcmDataImage, int FrameIndex, float zoom)
        {
            DcmDataPixel dcmPixel = dcmDataImage.PixelList[FrameIndex];
            byte[] pixel = dcmPixel.PixelData;
            if (pixel == null) return null;
            if (!HasPixelData(pixel, dcmDataImage.Columns, dcmDataImage.Rows, 2)) return null;

            int dstWidth = dcmDataImage.Columns;
            int dstHeight = dcmDataImage.Rows;
            // Same shrink rule as the signed path: only zoom below 1 resamples, using Bilinear16D
            // on the 2-byte samples.
            if (zoom < 1.0f)
            {
                dstWidth = (int)(dcmDataImage.Columns * zoom);
                dstHeight = (int)(dcmDataImage.Rows * zoom);
                pixel = DcmScale.Bilinear16D(pixel, dcmDataImage.Columns, dcmDataImage.Rows, dstWidth, dstHeight);
                if (pixel == null || !HasPixelData(pixel, dstWidth, dstHeight, 2)) return null;
            }

            Bitmap bmpImage = new Bitmap(dstWidth, dstHeight, PixelFormat.Format32bppRgb);

            bool ReverseColor = (dcmDataImage.PhotometricInterpretation == "MONOCHROME1");
            if (dcmDataImage.IsColorReverse) ReverseColor = !ReverseColor;

            int[] pColor = new int[0x100];
            int i = 0;
            if (ReverseColor)
            {
                if (dcmDataImage.dcmColorMap != null)
                {
                    if (dcmDataImage.dcmColorMap.ReverseColor != null)
                        pColor = dcmDataImage.dcmColorMap.ReverseColor;
                    else
                    {
                        for (i = 0; i < 0x100; i++)
                        {
                            pColor[0xFF - i] = 0;
                            pColor[0xFF - i] |= unchecked((int)0xFF000000);
                            pColor[0xFF - i] |= i << 16;
                            pColor[0xFF - i] |= i << 8;
                            pColor[0xFF - i] |= i;
                        }
                    }
                }
                else
                {
                    for (i = 0; i < 0x100; i++)
                    {
                        pColor[0xFF - i] = 0;
                        pColor[0xFF - i] |= unchecked((int)0xFF000000);
                        pColor[0xFF - i] |= i << 16;
                        pColor[0xFF - i] |= i << 8;
                        pColor[0xFF - i] |= i;
                    }
                }
            }
            else
            {
                if (dcmDataImage.dcmColorMap != null)
                {
                    if (dcmDataImage.dcmColorMap.NormalColor != null)
                        pColor = dcmDataImage.dcmColorMap.NormalColor;
                    else
                    {
                        for (i = 0; i < 0x100; i++)
                        {
                            pColor[i] = 0;
                            pColor[i] |= unchecked((int)0xFF000000);
                            pColor[i] |= i << 16;
                            pColor[i] |= i << 8;
                            pColor[i] |= i;
                        }
                    }
                }
                else
                {
                    for (i = 0; i < 0x100; i++)
                    {
                        pColor[i] = 0;
                        pColor[i] |= unchecked((int)0xFF000000);
                        pColor[i] |= i << 16;
                        pColor[i] |= i << 8;
                        pColor[i] |= i;
                    }
                }
            }
            int Transparent = pColor[0];
            int Opaque = pColor[0xFF];

            BitmapData bmpImageData = bmpImage.LockBits(new Rectangle(0, 0, bmpImage.Width, bmpImage.Height),
                ImageLockMode.ReadWrite, bmpImage.PixelFormat);
            int* pBitmap = (int*)(void*)(bmpImageData.Scan0);
            int myWidthStep = bmpImageData.Stride - bmpImage.Width * 4;

            fixed (byte* byteBitmap = pixel)
            {
                // Unsigned read: bytes 0x00,0x80 in little-endian order give 32768 here, but
                // -32768 in the signed converter.
                ushort* pImage = (ushort*)byteBitmap;
                int x, y;

                int pixelValue = 0;

                int wl = (int)(dcmDataImage.WindowCenter - (dcmDataImage.WindowWidth / 2.0f));
                int wh = (int)(dcmDataImage.WindowCenter + (dcmDataImage.WindowWidth / 2.0f));
                double ww = dcmDataImage.WindowWidth;
                double s = dcmDataImage.RescaleSlope;
                double b = dcmDataImage.RescaleIntercept;

                long pixelIndex = 0;

                for (y = 0; y < dstWidth; y++)
                {
                    for (x = 0; x < dstHeight; x++)
                    {
                        pixelValue = (*(pImage++));
                        // Example: raw 3000 with slope 0.5 and intercept -100 gives 1400, which is
                        // then compared with wl and wh.
                        if (s != 1 || b != 0)
                            pixelValue = (int)(pixelValue * s + b);
                        if (pixelValue < wl) pBitmap[pixelIndex++] = Transparent;
                        else if (pixelValue > wh) pBitmap[pixelIndex++] = Opaque;
                        else
                        {
                            pBitmap[pixelIndex++] = pColor[(byte)((double)(pixelValue - wl) / ww * 255.0)];
                        }
                    }
                    pixelIndex += myWidthStep;
                }
            }

            bmpImage.UnlockBits(bmpImageData);
            bmpImageData = null;

            return bmpImage;
        }
        /// <summary>
        /// Unsigned counterpart of dcm2bmp_s16_LUT. The rescaled ushort sample indexes VOILUT, and
        /// the grey ramp is always built locally, ignoring dcmColorMap.
        /// </summary>
        unsafe static Bitmap dcm2bmp_u16_LUT(DcmDataImage dcmDataImage, int FrameIndex, float zoom)
        {
            DcmDataPixel dcmPixel = dcmDataImage.PixelList[FrameIndex];
            byte[] pixel = dcmPixel.PixelData;
            if (pixel == null) return null;
            if (!HasPixelData(pixel, dcmDataImage.Columns, dcmDataImage.Rows, 2)) return null;

            int dstWidth = dcmDataImage.Columns;
            int dstHeight = dcmDataImage.Rows;
            if (zoom < 1.0f)
            {
                dstWidth = (int)(dcmDataImage.Columns * zoom);
                dstHeight = (int)(dcmDataImage.Rows * zoom);
                pixel = DcmScale.Bilinear16D(pixel, dcmDataImage.Columns, dcmDataImage.Rows, dstWidth, dstHeight);
                if (pixel == null || !HasPixelData(pixel, dstWidth, dstHeight, 2)) return null;
            }

            Bitmap bmpImage = new Bitmap(dstWidth, dstHeight, PixelFormat.Format32bppRgb);

            bool ReverseColor = (dcmDataImage.PhotometricInterpretation == "MONOCHROME1");
            if (dcmDataImage.IsColorReverse) ReverseColor = !ReverseColor;

            int[] rColor = new int[0x100];
            int i;
            if (ReverseColor)
            {
                for (i = 0; i < 0x100; i++)
                {
                    rColor[0xFF - i] = 0;
                    rColor[0xFF - i] |= unchecked((int)0xFF000000);
                    rColor[0xFF - i] |= i << 16;
                    rColor[0xFF - i] |= i << 8;
                    rColor[0xFF - i] |= i;
                }
            }
            else
            {
                for (i = 0; i < 0x100; i++)
                {
                    rColor[i] = 0;
                    rColor[i] |= unchecked((int)0xFF000000);
                    rColor[i] |= i << 16;
                    rColor[i] |= i << 8;
                    rColor[i] |= i;
                }
            }
            int Transparent = rColor[0];
            int Opaque = rColor[0xFF];

            BitmapData bmpImageData = bmpImage.LockBits(new Rectangle(0, 0, bmpImage.Width, bmpImage.Height),
                ImageLockMode.ReadWrite, bmpImage.PixelFormat);
            int* pBitmap = (int*)(void*)(bmpImageData.Scan0);
            int myWidthStep = bmpImageData.Stride - bmpImage.Width * 4;

            fixed (byte* byteBitmap = pixel)
            {
                ushort* pImage = (ushort*)byteBitmap;
                int x, y;

                int pixelValue = 0;

                int wl = (int)(dcmDataImage.WindowCenter - (dcmDataImage.WindowWidth / 2.0f));
                int wh = (int)(dcmDataImage.WindowCenter + (dcmDataImage.WindowWidth / 2.0f));
                double ww = dcmDataImage.WindowWidth;
                double s = dcmDataImage.RescaleSlope;
                double b = dcmDataImage.RescaleIntercept;

                long pixelIndex = 0;

                for (y = 0; y < dstWidth; y++)
                {
                    for (x = 0; x < dstHeight; x++)
                    {
                        pixelValue = (*(pImage++));
                        if (s != 1 || b != 0)
                            pixelValue = (int)(pixelValue * s + b);
                        // Same clamped lookup as the signed variant. With an identity rescale the
                        // raw sample indexes the table directly, so raw 1200 reads VOILUT[1200]
                        // when the table has more than 1200 entries.
                        pixelValue = dcmDataImage.VOILUT[System.Math.Max(0, System.Math.Min(pixelValue, dcmDataImage.VOILUT.Length - 1))];
                        if (pixelValue < wl) pBitmap[pixelIndex++] = Transparent;
                        else if (pixelValue > wh) pBitmap[pixelIndex++] = Opaque;
                        else
                        {
                            pBitmap[pixelIndex++] = rColor[(byte)((double)(pixelValue - wl) / ww * 255.0)];
                        }
                    }
                    pixelIndex += myWidthStep;
                }
            }

            bmpImage.UnlockBits(bmpImageData);
            bmpImageData = null;

            return bmpImage;
        }

        /// <summary>
        /// Maps each 8-bit index through the image's three palette tables into a 24bpp bitmap at
        /// native size, without zoom or windowing. Each table entry is cast to byte before being
        /// stored.
        /// </summary>
        unsafe static Bitmap dcm2bmpPalette8(DcmDataImage DcmDataImage, int FrameIndex)
        {
            DcmDataPixel dcmPixel = DcmDataImage.PixelList[FrameIndex];
            byte[] pixel = dcmPixel.PixelData;
            if (pixel == null) return null;
            if (!HasPixelData(pixel, DcmDataImage.Columns, DcmDataImage.Rows, 1)) return null;

            Bitmap bmpImage = new Bitmap(DcmDataImage.Columns, DcmDataImage.Rows, PixelFormat.Format24bppRgb);

            BitmapData bmpImageData = bmpImage.LockBits(new Rectangle(0, 0, bmpImage.Width, bmpImage.Height),
                ImageLockMode.ReadWrite, bmpImage.PixelFormat);
            byte* pBitmap = (byte*)(void*)(bmpImageData.Scan0);
            // Row padding for 24bpp, as in the monochrome 8-bit path.
            int myWidthStep = bmpImageData.Stride - bmpImage.Width * 3;

            int x, y;
            int nRows = DcmDataImage.Rows;
            int nCols = DcmDataImage.Columns;
            fixed (byte* byteBitmap = pixel)
            {
                byte* pImage = byteBitmap;
                for (y = 0; y < nRows; y++)
                {
                    // Format24bppRgb stores blue, green, red in memory order, which is why LutB is
                    // written first.
                    for (x = 0; x < nCols; x++)
                    {
                        *(pBitmap++) = (byte)DcmDataImage.LutB[*pImage];
                        *(pBitmap++) = (byte)DcmDataImage.LutG[*pImage];
                        *(pBitmap++) = (byte)DcmDataImage.LutR[*pImage];
                        pImage++;
                    }
                    pBitmap += myWidthStep;
                }
            }
            bmpImage.UnlockBits(bmpImageData);
            bmpImageData = null;

            return bmpImage;
        }
        /// <summary>
        /// Same as the 8-bit palette path, but each pixel is a 16-bit index read unsigned. The
        /// palette tables are therefore indexed by values up to 65535.
        /// </summary>
        unsafe static Bitmap dcm2bmpPalette16(DcmDataImage DcmDataImage, int FrameIndex)
        {
            DcmDataPixel dcmPixel = DcmDataImage.PixelList[FrameIndex];
            byte[] pixel = dcmPixel.PixelData;
            if (pixel == null) return null;
            if (!HasPixelData(pixel, DcmDataImage.Columns, DcmDataImage.Rows, 2)) return null;

            Bitmap bmpImage = new Bitmap(DcmDataImage.Columns, DcmDataImage.Rows, PixelFormat.Format24bppRgb);

            BitmapData bmpImageData = bmpImage.LockBits(new Rectangle(0, 0, bmpImage.Width, bmpImage.Height),
                ImageLockMode.ReadWrite, bmpImage.PixelFormat);
            byte* pBitmap = (byte*)(void*)(bmpImageData.Scan0);
            int myWidthStep = bmpImageData.Stride - bmpImage.Width * 3;

            fixed (byte* byteBitmap = pixel)
            {
                ushort* pImage = (ushort*)byteBitmap;
                ushort image;
                int x, y;
                int nRows = DcmDataImage.Rows;
                int nCols = DcmDataImage.Columns;
                for (y = 0; y < nRows; y++)
                {
                    for (x = 0; x < nCols; x++)
                    {
                        // Each ushort sample is taken whole as the palette index. Example: bytes
                        // 0x2C,0x01 in little-endian order give index 300.
                        image = (ushort)(*(pImage++) & 0xFFFF);
                        *(pBitmap++) = (byte)DcmDataImage.LutB[image];
                        *(pBitmap++) = (byte)DcmDataImage.LutG[image];
                        *(pBitmap++) = (byte)DcmDataImage.LutR[image];
                    }
                    pBitmap += myWidthStep;
                }
            }
            bmpImage.UnlockBits(bmpImageData);
            bmpImageData = null;

            return bmpImage;
        }

        /// <summary>
        /// Renders interleaved 8-bit RGB into a 32bpp bitmap. When zoom is below 1, the frame is
        /// first resampled with Bilinear24.
        /// </summary>
        unsafe static Bitmap dcm2bmpRGB24_0(DcmDataImage DcmDataImage, int FrameIndex, float zoom)
        {
            DcmDataPixel dcmPixel = DcmDataImage.PixelList[FrameIndex];
            byte[] pixel = dcmPixel.PixelData;
            if (pixel == null) return null;
            if (!HasPixelData(pixel, DcmDataImage.Columns, DcmDataImage.Rows, 3)) return null;

            int dstWidth = DcmDataImage.Columns;
            int dstHeight = DcmDataImage.Rows;
            if (zoom < 1.0f)
            {
                dstWidth = (int)(DcmDataImage.Columns * zoom);
                dstHeight = (int)(DcmDataImage.Rows * zoom);
                pixel = DcmScale.Bilinear24(pixel, DcmDataImage.Columns, DcmDataImage.Rows, dstWidth, dstHeight);
                if (pixel == null || !HasPixelData(pixel, dstWidth, dstHeight, 3)) return null;
            }

            // Output is 32bpp although the source has 3 bytes per pixel, so each pixel is written
            // as one int.
            Bitmap bmpImage = new Bitmap(dstWidth, dstHeight, PixelFormat.Format32bppRgb);

            BitmapData bmpImageData = bmpImage.LockBits(new Rectangle(0, 0, bmpImage.Width, bmpImage.Height),
                ImageLockMode.ReadWrite, bmpImage.PixelFormat);
            int* pBitmap = (int*)(void*)(bmpImageData.Scan0);
            // 0 for 32bpp, since each row is exactly Width × 4 bytes.
            int myWidthStep = bmpImageData.Stride - bmpImage.Width * 4;

            //원본픽셀 읽기 -> 1 픽셀당 3바이트씩 readpos가 증가하면 writepos는 1씩 증가
            //윈도우의 픽셀은 32비트 1픽셀당 4바이트 writepos가 증가하면 writepos는 1씩 증가
            fixed (byte* byteBitmap = pixel)
            {
                int x=0, y=0;

                byte* pImage = byteBitmap;

                for (y = 0; y < dstHeight; y++)
                {
                    // Packs R<<16 | G<<8 | B into one int. Stored little-endian, this lands as
                    // B,G,R and an unused byte, matching Format32bppRgb. Example: R 0x10, G 0x20,
                    // B 0x30 gives 0x00102030.
                    for (x = 0; x < dstWidth; x++)
                    {
                        *(pBitmap++) = (*pImage << 16) | (*(pImage + 1) << 8) | *(pImage + 2);
                        pImage += 3;
                    }
                    pBitmap += myWidthStep;
                }
            }
            bmpImage.UnlockBits(bmpImageData);
            bmpImageData = null;
            // Only the local reference is cleared; the frame's PixelData array is untouched.
            pixel = null;

            return bmpImage;
        }
        /// <summary>
        /// Converts planar RGB into a 24bpp bitmap at native size without zoom. In planar layout
        /// all red bytes come first, then all green, then all blue.
        /// </summary>
        unsafe static Bitmap dcm2bmpRGB24_1(DcmDataImage DcmDataImage, int FrameIndex)
        {
            DcmDataPixel dcmPixel = DcmDataImage.PixelList[FrameIndex];
            byte[] pixel = dcmPixel.PixelData;
            if (pixel == null) return null;
            if (!HasPixelData(pixel, DcmDataImage.Columns, DcmDataImage.Rows, 3)) return null;

            Bitmap bmpImage = new Bitmap(DcmDataImage.Columns, DcmDataImage.Rows, PixelFormat.Format24bppRgb);

            BitmapData bmpImageData = bmpImage.LockBits(new Rectangle(0, 0, bmpImage.Width, bmpImage.Height),
                ImageLockMode.ReadWrite, bmpImage.PixelFormat);
            byte* pBitmap = (byte*)(void*)(bmpImageData.Scan0);
            int myWidthStep = bmpImageData.Stride - bmpImage.Width * 3;

            fixed (byte* byteBitmap = pixel)
            {
                int nRows = DcmDataImage.Rows;
                int nCols = DcmDataImage.Columns;

                // Plane length in bytes. Example: a 4 × 2 frame has size 8, so green starts at
                // byte 8 and blue at byte 16. The buffer needs 24 bytes, as checked above.
                int size = nRows * nCols;//offset
                byte* pImageR = byteBitmap + 0;
                byte* pImageG = byteBitmap + size;
                byte* pImageB = byteBitmap + size + size;

                for (int y = 0; y < nRows; y++)
                {
                    // Offsets +2, +1 and +0 place red, green and blue into the B,G,R memory order
                    // of Format24bppRgb.
                    for (int x = 0; x < nCols; x++)
                    {
                        (*(pBitmap + 2)) = *pImageR++;
                        (*(pBitmap + 1)) = *pImageG++;
                        (*(pBitmap + 0)) = *pImageB++;
                        pBitmap += 3;
                    }
                    pBitmap += myWidthStep;
                }
            }
            bmpImage.UnlockBits(bmpImageData);
            bmpImageData = null;

            return bmpImage;
        }
    }
}
