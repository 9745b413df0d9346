/*
 * Resizes row-major image buffers to new dimensions: 16-bit grayscale by bicubic filtering
 * (unsigned or signed), by bilinear filtering with double or float positions, or by nearest
 * neighbour, and 24-bit three-byte pixels by bilinear filtering. The methods share no state; each
 * allocates a fresh output of dstWidth times dstHeight samples. Each maps destination pixel (x, y)
 * back to source position (x * srcWidth / dstWidth, y * srcHeight / dstHeight), so pixel 0 lines
 * up with source pixel 0. 16-bit samples are read through pointer casts in the machine's byte
 * order, and ibuff must be non-empty for &ibuff[0].
 */
namespace Mivotix.Dicom.View {
	public static class DcmScale {
		/// <summary>
		/// Works in two passes. The four horizontal weights and the leftmost tap for each
		/// destination column depend only on x, so they are computed once into hv1..hv4 and wor.
		/// Each destination row then computes its four vertical weights and sums a 4 by 4 block of
		/// source samples per column.
		/// </summary>
		public static unsafe byte[] BiCubicUINT16(byte[] ibuff, int srcWidth, int srcHeight, int dstWidth, int dstHeight) {
			double u0, v0;
			double xscale = (double)dstWidth / (double)srcWidth;
			double yscale = (double)dstHeight / (double)srcHeight;
			byte[] ret = new byte[dstWidth * dstHeight * 2];

			int x, y, x0, y0;
			int dstOffset = dstWidth;
			fixed (byte* ptr1 = &ibuff[0])
			fixed (byte* ptr2 = &ret[0]) {
				ushort* srcPtr = (ushort*)ptr1;
				ushort* dstPtr = (ushort*)ptr2;
				ushort* tmpPtrS = (ushort*)ptr1;
				ushort* tmpPtrD = (ushort*)ptr2;

				double[] hv1, hv2, hv3, hv4;
				hv1 = new double[dstWidth];
				hv2 = new double[dstWidth];
				hv3 = new double[dstWidth];
				hv4 = new double[dstWidth];
				int[] wor = new int[dstWidth];
				for (x = 0; x < dstWidth; x++) {
					// Example: scaling 100 columns to 250 gives xscale 2.5, so column 10 maps to
					// u0 = 4.0 and x0 = 4.
					u0 = x / xscale;
					x0 = (int)u0;
					// The four taps are x0-1 to x0+2. Near the left edge x0 becomes 1 so they
					// cover 0 to 3, and near the right edge x0 becomes srcWidth-3 so they end at
					// srcWidth-1.
					if (x0 - 1 < 0) {
						x0 = 1;
					} else if (x0 - 1 >= srcWidth) {
						x0 = srcWidth - 2;
					} else if (x0 + 2 < 0) {
						x0 = -2;
					} else if (x0 + 2 >= srcWidth) {
						x0 = srcWidth - 3;
					}
					wor[x] = x0;

					double c0, c1, c2, c3;
					// These are signed distances from u0 to each tap. They use the adjusted x0, so
					// at an edge a tap can lie 2 or more away and then gets weight 0.
					c0 = x0 - 1 - u0;
					c1 = x0 - u0;
					c2 = x0 + 1 - u0;
					c3 = x0 + 2 - u0;

					// Each distance d becomes a weight by the cubic convolution kernel with a =
					// -1: 1 - 2d^2 + d^3 below 1, 4 - 8d + 5d^2 - d^3 from 1 to 2, else 0. For u0
					// = 5.25 and x0 = 5, the distances 1.25, 0.25, 0.75 and 1.75 give -0.140625,
					// 0.890625, 0.296875 and -0.046875, which sum to 1.
					if (c0 < 0) { c0 = -c0; }
					if (0 <= c0 && c0 < 1) {
						c0 = 1 - 2 * c0 * c0 + c0 * c0 * c0;
					} else if (1 <= c0 && c0 < 2) {
						c0 = 4 - 8 * c0 + 5 * c0 * c0 - c0 * c0 * c0;
					} else {
						c0 = 0;
					}

					if (c1 < 0) { c1 = -c1; }
					if (0 <= c1 && c1 < 1) {
						c1 = 1 - 2 * c1 * c1 + c1 * c1 * c1;
					} else if (1 <= c1 && c1 < 2) {
						c1 = 4 - 8 * c1 + 5 * c1 * c1 - c1 * c1 * c1;
					} else {
						c1 = 0;
					}

					if (c2 < 0) { c2 = -c2; }
					if (0 <= c2 && c2 < 1) {
						c2 = 1 - 2 * c2 * c2 + c2 * c2 * c2;
					} else if (1 <= c2 && c2 < 2) {
						c2 = 4 - 8 * c2 + 5 * c2 * c2 - c2 * c2 * c2;
					} else {
						c2 = 0;
					}

					if (c3 < 0) { c3 = -c3; }
					if (0 <= c3 && c3 < 1) {
						c3 = 1 - 2 * c3 * c3 + c3 * c3 * c3;
					} else if (1 <= c3 && c3 < 2) {
						c3 = 4 - 8 * c3 + 5 * c3 * c3 - c3 * c3 * c3;
					} else {
						c3 = 0;
					}
					hv1[x] = c0;
					hv2[x] = c1;
					hv3[x] = c2;
					hv4[x] = c3;
				}

				double c0_, c1_, c2_, c3_, val;
				for (y = 0; y < dstHeight; y++) {
					// Each row starts writing y * dstWidth samples into the output; the inner loop
					// then advances dstPtr one sample per column.
					dstPtr = &tmpPtrD[y * dstOffset];
					v0 = y / yscale;
					y0 = (int)v0;
					if (y0 - 1 < 0) {
						y0 = 1;
					} else if (y0 - 1 >= srcHeight) {
						y0 = srcHeight - 2;
					} else if (y0 + 2 < 0) {
						y0 = -2;
					} else if (y0 + 2 >= srcHeight) {
						y0 = srcHeight - 3;
					}

					// The vertical weights use the same kernel and edge rule on v0. They are
					// computed once per row and shared by every column in it.
					c0_ = y0 - 1 - v0;
					c1_ = y0 - v0;
					c2_ = y0 + 1 - v0;
					c3_ = y0 + 2 - v0;

					if (c0_ < 0) { c0_ = -c0_; }
					if (0 <= c0_ && c0_ < 1) {
						c0_ = 1 - 2 * c0_ * c0_ + c0_ * c0_ * c0_;
					} else if (1 <= c0_ && c0_ < 2) {
						c0_ = 4 - 8 * c0_ + 5 * c0_ * c0_ - c0_ * c0_ * c0_;
					} else {
						c0_ = 0;
					}

					if (c1_ < 0) { c1_ = -c1_; }
					if (0 <= c1_ && c1_ < 1) {
						c1_ = 1 - 2 * c1_ * c1_ + c1_ * c1_ * c1_;
					} else if (1 <= c1_ && c1_ < 2) {
						c1_ = 4 - 8 * c1_ + 5 * c1_ * c1_ - c1_ * c1_ * c1_;
					} else {
						c1_ = 0;
					}

					if (c2_ < 0) { c2_ = -c2_; }
					if (0 <= c2_ && c2_ < 1) {
						c2_ = 1 - 2 * c2_ * c2_ + c2_ * c2_ * c2_;
					} else if (1 <= c2_ && c2_ < 2) {
						c2_ = 4 - 8 * c2_ + 5 * c2_ * c2_ - c2_ * c2_ * c2_;
					} else {
						c2_ = 0;
					}

					if (c3_ < 0) { c3_ = -c3_; }
					if (0 <= c3_ && c3_ < 1) {
						c3_ = 1 - 2 * c3_ * c3_ + c3_ * c3_ * c3_;
					} else if (1 <= c3_ && c3_ < 2) {
						c3_ = 4 - 8 * c3_ + 5 * c3_ * c3_ - c3_ * c3_ * c3_;
					} else {
						c3_ = 0;
					}

					for (x = 0; x < dstWidth; x++) {
						x0 = wor[x];
						double c0 = hv1[x];
						double c1 = hv2[x];
						double c2 = hv3[x];
						double c3 = hv4[x];

						// srcPtr starts at the top-left tap (y0-1, x0-1), and each srcWidth step
						// below moves it down one source row. Each of the 16 samples is weighted
						// by its column weight times its row weight.
						srcPtr = &tmpPtrS[(y0 - 1) * srcWidth + (x0 - 1)];

						// The finished sum is stored after the fourth row. A negative result,
						// which the negative kernel lobes can produce next to sharp edges, is set
						// to 0, and the fraction is dropped by the ushort cast.
						val = 0;
						val = c0 * c0_ * srcPtr[0];
						val += c1 * c0_ * srcPtr[1];
						val += c2 * c0_ * srcPtr[2];
						val += c3 * c0_ * srcPtr[3];

						srcPtr += srcWidth;
						val += c0 * c1_ * srcPtr[0];
						val += c1 * c1_ * srcPtr[1];
						val += c2 * c1_ * srcPtr[2];
						val += c3 * c1_ * srcPtr[3];

						srcPtr += srcWidth;
						val += c0 * c2_ * srcPtr[0];
						val += c1 * c2_ * srcPtr[1];
						val += c2 * c2_ * srcPtr[2];
						val += c3 * c2_ * srcPtr[3];

						srcPtr += srcWidth;
						val += c0 * c3_ * srcPtr[0];
						val += c1 * c3_ * srcPtr[1];
						val += c2 * c3_ * srcPtr[2];
						val += c3 * c3_ * srcPtr[3];

						*dstPtr++ = (ushort)(val < 0 ? 0 : val);
					}
				}
				hv1 = null; hv2 = null; hv3 = null; hv4 = null;
				wor = null;
			}
			return ret;
		}
		/// <summary>
		/// Same two-pass bicubic resampling as BiCubicUINT16, but samples are read and written as
		/// signed shorts and negative results are kept.
		/// </summary>
		public static unsafe byte[] BiCubicINT16(byte[] ibuff, int srcWidth, int srcHeight, int dstWidth, int dstHeight) {
			double u0, v0;
			double xscale = (double)dstWidth / (double)srcWidth;
			double yscale = (double)dstHeight / (double)srcHeight;
			byte[] ret = new byte[dstWidth * dstHeight * 2];

			int x, y, x0, y0;
			int dstOffset = dstWidth;
			fixed (byte* ptr1 = &ibuff[0])
			fixed (byte* ptr2 = &ret[0]) {
				short* srcPtr = (short*)ptr1;
				short* dstPtr = (short*)ptr2;
				short* tmpPtrS = (short*)ptr1;
				short* tmpPtrD = (short*)ptr2;

				double[] hv1, hv2, hv3, hv4;
				hv1 = new double[dstWidth];
				hv2 = new double[dstWidth];
				hv3 = new double[dstWidth];
				hv4 = new double[dstWidth];
				int[] wor = new int[dstWidth];
				for (x = 0; x < dstWidth; x++) {
					u0 = x / xscale;
					x0 = (int)u0;
					if (x0 - 1 < 0) {
						x0 = 1;
					} else if (x0 - 1 >= srcWidth) {
						x0 = srcWidth - 2;
					} else if (x0 + 2 < 0) {
						x0 = -2;
					} else if (x0 + 2 >= srcWidth) {
						x0 = srcWidth - 3;
					}
					wor[x] = x0;

					double c0, c1, c2, c3;
					c0 = x0 - 1 - u0;
					c1 = x0 - u0;
					c2 = x0 + 1 - u0;
					c3 = x0 + 2 - u0;

					if (c0 < 0) { c0 = -c0; }
					if (0 <= c0 && c0 < 1) {
						c0 = 1 - 2 * c0 * c0 + c0 * c0 * c0;
					} else if (1 <= c0 && c0 < 2) {
						c0 = 4 - 8 * c0 + 5 * c0 * c0 - c0 * c0 * c0;
					} else {
						c0 = 0;
					}

					if (c1 < 0) { c1 = -c1; }
					if (0 <= c1 && c1 < 1) {
						c1 = 1 - 2 * c1 * c1 + c1 * c1 * c1;
					} else if (1 <= c1 && c1 < 2) {
						c1 = 4 - 8 * c1 + 5 * c1 * c1 - c1 * c1 * c1;
					} else {
						c1 = 0;
					}

					if (c2 < 0) { c2 = -c2; }
					if (0 <= c2 && c2 < 1) {
						c2 = 1 - 2 * c2 * c2 + c2 * c2 * c2;
					} else if (1 <= c2 && c2 < 2) {
						c2 = 4 - 8 * c2 + 5 * c2 * c2 - c2 * c2 * c2;
					} else {
						c2 = 0;
					}

					if (c3 < 0) { c3 = -c3; }
					if (0 <= c3 && c3 < 1) {
						c3 = 1 - 2 * c3 * c3 + c3 * c3 * c3;
					} else if (1 <= c3 && c3 < 2) {
						c3 = 4 - 8 * c3 + 5 * c3 * c3 - c3 * c3 * c3;
					} else {
						c3 = 0;
					}
					hv1[x] = c0;
					hv2[x] = c1;
					hv3[x] = c2;
					hv4[x] = c3;
				}

				double c0_, c1_, c2_, c3_, val;
				for (y = 0; y < dstHeight; y++) {
					dstPtr = &tmpPtrD[y * dstOffset];
					v0 = y / yscale;
					y0 = (int)v0;
					if (y0 - 1 < 0) {
						y0 = 1;
					} else if (y0 - 1 >= srcHeight) {
						y0 = srcHeight - 2;
					} else if (y0 + 2 < 0) {
						y0 = -2;
					} else if (y0 + 2 >= srcHeight) {
						y0 = srcHeight - 3;
					}

					c0_ = y0 - 1 - v0;
					c1_ = y0 - v0;
					c2_ = y0 + 1 - v0;
					c3_ = y0 + 2 - v0;

					if (c0_ < 0) { c0_ = -c0_; }
					if (0 <= c0_ && c0_ < 1) {
						c0_ = 1 - 2 * c0_ * c0_ + c0_ * c0_ * c0_;
					} else if (1 <= c0_ && c0_ < 2) {
						c0_ = 4 - 8 * c0_ + 5 * c0_ * c0_ - c0_ * c0_ * c0_;
					} else {
						c0_ = 0;
					}

					if (c1_ < 0) { c1_ = -c1_; }
					if (0 <= c1_ && c1_ < 1) {
						c1_ = 1 - 2 * c1_ * c1_ + c1_ * c1_ * c1_;
					} else if (1 <= c1_ && c1_ < 2) {
						c1_ = 4 - 8 * c1_ + 5 * c1_ * c1_ - c1_ * c1_ * c1_;
					} else {
						c1_ = 0;
					}

					if (c2_ < 0) { c2_ = -c2_; }
					if (0 <= c2_ && c2_ < 1) {
						c2_ = 1 - 2 * c2_ * c2_ + c2_ * c2_ * c2_;
					} else if (1 <= c2_ && c2_ < 2) {
						c2_ = 4 - 8 * c2_ + 5 * c2_ * c2_ - c2_ * c2_ * c2_;
					} else {
						c2_ = 0;
					}

					if (c3_ < 0) { c3_ = -c3_; }
					if (0 <= c3_ && c3_ < 1) {
						c3_ = 1 - 2 * c3_ * c3_ + c3_ * c3_ * c3_;
					} else if (1 <= c3_ && c3_ < 2) {
						c3_ = 4 - 8 * c3_ + 5 * c3_ * c3_ - c3_ * c3_ * c3_;
					} else {
						c3_ = 0;
					}

					for (x = 0; x < dstWidth; x++) {
						x0 = wor[x];
						double c0 = hv1[x];
						double c1 = hv2[x];
						double c2 = hv3[x];
						double c3 = hv4[x];

						srcPtr = &tmpPtrS[(y0 - 1) * srcWidth + (x0 - 1)];

						// Rounding adds 0.5 before the short cast, which truncates toward zero, so
						// 3.6 becomes 4 and -3.6 becomes -3.
						val = 0;
						val = c0 * c0_ * srcPtr[0];
						val += c1 * c0_ * srcPtr[1];
						val += c2 * c0_ * srcPtr[2];
						val += c3 * c0_ * srcPtr[3];

						srcPtr += srcWidth;
						val += c0 * c1_ * srcPtr[0];
						val += c1 * c1_ * srcPtr[1];
						val += c2 * c1_ * srcPtr[2];
						val += c3 * c1_ * srcPtr[3];

						srcPtr += srcWidth;
						val += c0 * c2_ * srcPtr[0];
						val += c1 * c2_ * srcPtr[1];
						val += c2 * c2_ * srcPtr[2];
						val += c3 * c2_ * srcPtr[3];

						srcPtr += srcWidth;
						val += c0 * c3_ * srcPtr[0];
						val += c1 * c3_ * srcPtr[1];
						val += c2 * c3_ * srcPtr[2];
						val += c3 * c3_ * srcPtr[3];

						*dstPtr++ = (short)(val + 0.5);
					}
				}
				hv1 = null; hv2 = null; hv3 = null; hv4 = null;
				wor = null;
			}
			return ret;
		}
		/// <summary>
		/// Blends the four source samples around each mapped position, weighted by the fractional
		/// offsets, with positions in double precision; samples are signed shorts.
		/// </summary>
		public static unsafe byte[] Bilinear16D(byte[] ibuff, int srcWidth, int srcHeight, int dstWidth, int dstHeight) {
			double xscale = (double)dstWidth / (double)srcWidth;
			double yscale = (double)dstHeight / (double)srcHeight;
			int x, y, x0, y0;
			double u0, v0, dxpos, dypos;
			byte[] ret = new byte[dstWidth * dstHeight * 2];

			fixed (byte* ptr1 = &ibuff[0])
			fixed (byte* ptr2 = &ret[0]) {
				short* srcPtr = (short*)ptr1;
				short* dstPtr = (short*)ptr2;

				// bg, the first source sample, fills any destination pixel whose four neighbours
				// cannot be taken.
				short bg = srcPtr[0];
				for (y = 0; y < dstHeight; y++) {
					v0 = y / yscale;
					y0 = (int)v0;
					// dypos is the fraction of the way from row y0 to row y0+1, for example 0.6
					// when v0 is 3.6.
					dypos = (v0 - y0);
					// The last source row or column has no neighbour past it: the pair before it
					// is used, with all the weight on the edge.
					if (y0 + 1 >= srcHeight && y0 > 0) { y0 = srcHeight - 2; dypos = 1; }
					for (x = 0; x < dstWidth; x++) {
						u0 = (float)x / xscale;
						x0 = (int)u0;
						dxpos = (u0 - x0);
						if (x0 + 1 >= srcWidth && x0 > 0) { x0 = srcWidth - 2; dxpos = 1; }

						// After the edge adjustment, this test fails when the source is one pixel
						// wide or tall, since no pair of neighbours exists there.
						if (u0 >= 0 && x0 + 1 < srcWidth && v0 >= 0 && y0 + 1 < srcHeight) {
							// Example: dxpos 0.25 and dypos 0 give 0.75 of the left sample plus
							// 0.25 of the right, so 100 and 200 blend to 125. The added 0.5 rounds
							// positive results before the cast truncates.
							dstPtr[y * dstWidth + x] = (short)((srcPtr[y0 * srcWidth + x0] * (1 - dxpos) * (1 - dypos)) +
									(srcPtr[y0 * srcWidth + (x0 + 1)] * dxpos * (1 - dypos)) +
									(srcPtr[(y0 + 1) * srcWidth + x0] * (1 - dxpos) * dypos) +
									(srcPtr[(y0 + 1) * srcWidth + (x0 + 1)] * dxpos * dypos) + 0.5F);
						} else {
							dstPtr[y * dstWidth + x] = bg;
						}
					}
				}
			}
			return ret;
		}
		/// <summary>
		/// Same bilinear blend as Bilinear16D for three interleaved bytes per pixel, each channel
		/// handled on its own. Pixels without four neighbours become 0, 0, 0 rather than a copy of
		/// the first pixel.
		/// </summary>
		public static unsafe byte[] Bilinear24(byte[] ibuff, int srcWidth, int srcHeight, int dstWidth, int dstHeight) {
			double xscale = (double)dstWidth / (double)srcWidth;
			double yscale = (double)dstHeight / (double)srcHeight;
			int x, y, x0, y0, pos;
			double u0, v0, dxpos, dypos;
			byte[] ret = new byte[dstWidth * dstHeight * 3];

			fixed (byte* ptr1 = &ibuff[0])
			fixed (byte* ptr2 = &ret[0]) {
				byte* srcPtr = ptr1;
				byte* dstPtr = ptr2;

				int pos0, pos1, pos2, pos3;
				for (y = 0; y < dstHeight; y++) {
					v0 = y / yscale;
					y0 = (int)v0;
					dypos = (v0 - y0);
					// The last source row or column has no neighbour past it: the pair before it
					// is used, with all the weight on the edge.
					if (y0 + 1 >= srcHeight && y0 > 0) { y0 = srcHeight - 2; dypos = 1; }
					for (x = 0; x < dstWidth; x++) {
						u0 = (float)x / xscale;
						x0 = (int)u0;
						dxpos = (u0 - x0);
						if (x0 + 1 >= srcWidth && x0 > 0) { x0 = srcWidth - 2; dxpos = 1; }

						// These are byte offsets of the destination pixel and its four source
						// neighbours, each pixel index times 3; they are read only inside the test
						// below.
						pos = (y * dstWidth + x) * 3;
						pos0 = (y0 * srcWidth + x0) * 3;
						pos1 = (y0 * srcWidth + (x0 + 1)) * 3;
						pos2 = ((y0 + 1) * srcWidth + x0) * 3;
						pos3 = ((y0 + 1) * srcWidth + (x0 + 1)) * 3;
						if (u0 >= 0 && x0 + 1 < srcWidth && v0 >= 0 && y0 + 1 < srcHeight) {
							// The added 0.5 rounds to nearest; the largest blend, 255 + 0.5, still
							// casts to 255.
							dstPtr[pos] = (byte)((srcPtr[pos0] * (1 - dxpos) * (1 - dypos)) +
									(srcPtr[pos1] * dxpos * (1 - dypos)) +
									(srcPtr[pos2] * (1 - dxpos) * dypos) +
									(srcPtr[pos3] * dxpos * dypos) + 0.5);
							dstPtr[pos + 1] = (byte)((srcPtr[pos0 + 1] * (1 - dxpos) * (1 - dypos)) +
									(srcPtr[pos1 + 1] * dxpos * (1 - dypos)) +
									(srcPtr[pos2 + 1] * (1 - dxpos) * dypos) +
									(srcPtr[pos3 + 1] * dxpos * dypos) + 0.5);
							dstPtr[pos + 2] = (byte)((srcPtr[pos0 + 2] * (1 - dxpos) * (1 - dypos)) +
									(srcPtr[pos1 + 2] * dxpos * (1 - dypos)) +
									(srcPtr[pos2 + 2] * (1 - dxpos) * dypos) +
									(srcPtr[pos3 + 2] * dxpos * dypos) + 0.5);
						} else {
							dstPtr[pos] = 0;
							dstPtr[pos + 1] = 0;
							dstPtr[pos + 2] = 0;
						}
					}
				}
			}
			return ret;
		}
		/// <summary>
		/// Same as Bilinear16D, but scales, positions and fractions are kept in float, so they
		/// carry float rather than double precision.
		/// </summary>
		public static unsafe byte[] Bilinear16F(byte[] ibuff, int srcWidth, int srcHeight, int dstWidth, int dstHeight) {
			float xscale = (float)dstWidth / (float)srcWidth;
			float yscale = (float)dstHeight / (float)srcHeight;
			int x, y, x0, y0;
			float u0, v0, dxpos, dypos;
			byte[] ret = new byte[dstWidth * dstHeight * 2];

			fixed (byte* ptr1 = &ibuff[0])
			fixed (byte* ptr2 = &ret[0]) {
				short* srcPtr = (short*)ptr1;
				short* dstPtr = (short*)ptr2;

				short bg = srcPtr[0];
				for (y = 0; y < dstHeight; y++) {
					v0 = y / yscale;
					y0 = (int)v0;
					dypos = (v0 - y0);
					// The last source row or column has no neighbour past it: the pair before it
					// is used, with all the weight on the edge.
					if (y0 + 1 >= srcHeight && y0 > 0) { y0 = srcHeight - 2; dypos = 1; }
					for (x = 0; x < dstWidth; x++) {
						u0 = (float)(x / xscale);
						x0 = (int)u0;
						dxpos = (u0 - x0);
						if (x0 + 1 >= srcWidth && x0 > 0) { x0 = srcWidth - 2; dxpos = 1; }

						if (u0 >= 0 && x0 + 1 < srcWidth && v0 >= 0 && y0 + 1 < srcHeight) {
							dstPtr[y * dstWidth + x] = (short)((srcPtr[y0 * srcWidth + x0] * (1.0 - dxpos) * (1.0 - dypos)) +
									(srcPtr[y0 * srcWidth + (x0 + 1)] * dxpos * (1.0 - dypos)) +
									(srcPtr[(y0 + 1) * srcWidth + x0] * (1.0 - dxpos) * dypos) +
									(srcPtr[(y0 + 1) * srcWidth + (x0 + 1)] * dxpos * dypos) + 0.5);
						} else {
							dstPtr[y * dstWidth + x] = bg;
						}
					}
				}
			}
			return ret;
		}
		/// <summary>
		/// For each destination pixel, copies the source sample nearest its mapped position, with
		/// no blending.
		/// </summary>
		public static unsafe byte[] NearestNeighbor16F(byte[] ibuff, int srcWidth, int srcHeight, int dstWidth, int dstHeight) {
			float xscale = (float)dstWidth / (float)srcWidth;
			float yscale = (float)dstHeight / (float)srcHeight;
			int x, y, x0, y0;
			float u0, v0;
			byte[] ret = new byte[dstWidth * dstHeight * 2];

			fixed (byte* ptr1 = &ibuff[0])
			fixed (byte* ptr2 = &ret[0]) {
				short* srcPtr = (short*)ptr1;
				short* dstPtr = (short*)ptr2;

				for (y = 0; y < dstHeight; y++) {
					v0 = y / yscale;
					y0 = (int)(v0 + 0.5);
					// Rounding can reach the source size past the last row or column: that one is used.
					if (y0 >= srcHeight) y0 = srcHeight - 1;
					for (x = 0; x < dstWidth; x++) {
						u0 = (float)(x / xscale);
						// Example: 100 columns scaled to 250 map column 249 to u0 = 99.6, which
						// rounds to 100 and is then clamped to 99.
						x0 = (int)(u0 + 0.5);
						if (x0 >= srcWidth) x0 = srcWidth - 1;

						// Pixels that fail this bounds test are written as 0 rather than a source
						// sample.
						if (x0 >= 0 && x0 < srcWidth && y0 >= 0 && y0 < srcHeight) {
							dstPtr[y * dstWidth + x] = srcPtr[y0 * srcWidth + x0];
						} else {
							dstPtr[y * dstWidth + x] = 0;
						}
					}
				}
			}
			return ret;
		}
	}
}
