/*
 * Computes the average, standard deviation, maximum and minimum of rescaled pixel values inside a
 * rectangle, an ellipse or a polygon on one frame. Each ROI overload turns its shape into a
 * bounding rectangle and an inside test, then passes both to Statistics. Statistics clips the
 * rectangle to the image and scans it under the image's lock. If the frame's pixels were released,
 * it reloads them and rotates them again first. The result is a Hashtable keyed Ave, SD, Max and
 * Min, or null when nothing can be measured.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using Mivotix;

namespace Mivotix.Dicom.View
{
	/// <summary>
	/// ROI 計測: 領域内の画素の統計 (Ave, SD, Max, Min)。値は Rescale Slope/Intercept で換算した値で、
	/// 座標は表示中の (回転後の) 画像の画素位置。統計が取れないときは null。
	/// </summary>
	public static class DcmShapeMeasureROI
	{
		/// <summary>矩形 (ellipse のときは内接する楕円) の内側。w, h は負でもよい (左上へのドラッグ)</summary>
		public static Hashtable ROI(GlobalInfo globalInfo, DcmDataImage img, int frame, int x, int y, int w, int h, bool ellipse)
		{
			// A drag toward the left is normalised here, so x=100 with w=-40 becomes x=60 with
			// w=40.
			if (w < 0) { x += w; w = -w; }
			if (h < 0) { y += h; h = -h; }
			// With w=5, the centre is at x+2.5 and the radius rx is 2.5.
			double cx = x + w / 2.0, cy = y + h / 2.0, rx = w / 2.0, ry = h / 2.0;
			return Statistics(globalInfo, img, frame, new Rectangle(x, y, w, h), delegate(int px, int py)
			{
				if (!ellipse) return true;
				// An ellipse with zero width or height has no inside, and this check also avoids
				// dividing by zero.
				if (rx <= 0 || ry <= 0) return false;
				// Tests the pixel's centre (px+0.5). For x=0 and w=4, cx and rx are both 2, so
				// pixel 0 gives dx=-0.75.
				double dx = (px + 0.5 - cx) / rx, dy = (py + 0.5 - cy) / ry;
				return dx * dx + dy * dy <= 1.0;
			});
		}

		/// <summary>多角形の内側</summary>
		public static Hashtable ROI(GlobalInfo globalInfo, DcmDataImage img, int frame, Point[] polygon)
		{
			if (polygon == null || polygon.Length < 3)
				return null;
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddPolygon(polygon);
				// The float bounds are rounded to a whole rectangle. This runs inside the using
				// block, so path is still alive while the delegate is called.
				return Statistics(globalInfo, img, frame, Rectangle.Round(path.GetBounds()), delegate(int px, int py)
				{
					// Tests the integer point px, py, whereas the ellipse test uses the pixel
					// centre.
					return path.IsVisible(px, py);
				});
			}
		}

		private static Hashtable Statistics(GlobalInfo globalInfo, DcmDataImage img, int frame, Rectangle area, Func<int, int, bool> inside)
		{
			if (img == null || img.PixelList == null || frame < 0 || frame >= img.PixelList.Length || img.PixelList[frame] == null)
				return null;
			// Images with more than one sample per pixel are not measured.
			if (img.SamplesPerPixel > 1)
				return null;
			lock (img)
			{
				DcmDataPixel pixel = img.PixelList[frame];
				bool reloaded = false;
				if (pixel.PixelData == null)
				{
					// 描画後に捨てられた画素を読み直し、表示中の回転をかけ直す (GetBitmap1 と同じ)
					if (globalInfo == null) return null;
					img.LoadPixcelData(globalInfo, frame);
					// Rotation is reset to 0 and the size to the original rows and columns, so
					// RotateTurn applies the saved turn from scratch to the freshly loaded pixels.
					int backup = img.rotateTurn;
					img.rotateTurn = 0;
					if (img.dataset != null) { img.Rows = img.RowsOrg; img.Columns = img.ColumnsOrg; img.PixelSpacing = img.dataset.GetFloats((uint)Mivotix.Dicom.Data.DcmTag.PixelSpacing); }
					img.RotateTurn(frame, backup);
					reloaded = true;
				}
				byte[] data = pixel.PixelData;
				int bytes = img.BitsAllocated > 8 ? 2 : 1;
				// A 512×512 image with 16 bits allocated needs at least 524288 bytes.
				if (data == null || data.Length < img.Rows * img.Columns * bytes)
					return null;

				int count = 0;
				double sum = 0, sum2 = 0, max = double.MinValue, min = double.MaxValue;
				// Clipping: an area from -10 to 30 on a 20-column image scans columns 0 to 19.
				int x0 = Math.Max(0, area.Left), x1 = Math.Min(img.Columns, area.Right);
				int y0 = Math.Max(0, area.Top), y1 = Math.Min(img.Rows, area.Bottom);
				for (int py = y0; py < y1; py++)
				{
					for (int px = x0; px < x1; px++)
					{
						if (!inside(px, py)) continue;
						int i = py * img.Columns + px;
						double raw = bytes == 1 ? data[i]
							: img.PixelRepresentation == 1 ? (double)BitConverter.ToInt16(data, i * 2) : BitConverter.ToUInt16(data, i * 2);
						// With raw 1000, slope 1 and intercept -1024, the value is -24.
						double v = raw * img.RescaleSlope + img.RescaleIntercept;
						count++;
						sum += v;
						sum2 += v * v;
						if (v > max) max = v;
						if (v < min) min = v;
					}
				}
				// The reloaded data is released again before the empty check, but only when the
				// image is under 1024 pixels in both directions.
				if (reloaded && img.Rows < 1024 && img.Columns < 1024)
					pixel.PixelData = null;
				if (count == 0)
					return null;

				double ave = sum / count;
				Hashtable ret = new Hashtable();
				ret["Ave"] = ave;
				// Population SD computed as E[v²]−mean². For the values 1 and 3: 5−4=1, so SD is
				// 1. Max(0, …) clamps small negative rounding results.
				ret["SD"] = Math.Sqrt(Math.Max(0, sum2 / count - ave * ave));
				ret["Max"] = max;
				ret["Min"] = min;
				return ret;
			}
		}
	}
}
