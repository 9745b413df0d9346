/*
 * Implements an interactive circular region-of-interest measurement drawn over a DICOM view image.
 * A shape either restores itself from XML in the constructor or is built from two clicks: the
 * first MouseDown fixes the centre, MouseMove follows the rim as a live preview, and the second
 * MouseDown turns centre and rim into a bounding square in image coordinates. Once the shape is
 * complete, Select and HitTestAll pick a handle, the circle or the label, and ChangeCursor shows a
 * matching cursor. A left-button MouseMove then drags the chosen part by the change from _CUR.
 * Every geometry change calls CalcMeasure, which refreshes the statistics text that Draw renders
 * with a leader line.
 */
namespace Mivotix.Dicom.View
{
	using System;
	using System.Xml;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;

	using Mivotix.Dicom.Data;
	using Mivotix.Dicom.Dict;

	//--------------------------------------------
	// クラス：丸形ＲＯＩ計測
	//--------------------------------------------
	public class DcmShapeMeasureRoiCircle : DcmShapeItem
	{
		// 線描イベント状態
		public enum EVENT_STATUS
		{
			IDLE		= 0,	// アイドル状態
			START		= 1,	// マウスダウン
			END			= 2,	// マウスアップ
			COMPLETE	= 3,	// 描画完了
		};

		// 選択状態
		public enum SELECT_MODE
		{
			NONE		= 0,	// 非選択
			LT			= 1,	// ハンドル左上
			RT			= 2,	// ハンドル右上
			LB			= 3,	// ハンドル左下
			RB			= 4,	// ハンドル右下
			TC			= 5,	// ハンドル上中
			BC			= 6,	// ハンドル下中
			LC			= 7,	// ハンドル左中
			RC			= 8,	// ハンドル右中
			/// <summary>
			/// ALL is returned only by the drag-rectangle test in HitTestAll, and MouseMove has no
			/// branch for it, so it selects the shape without moving anything.
			/// </summary>
			ALL			= 9,	// 画像全体
			CIRCLE		= 10,	// ラベル円
			TEXT		= 11,	// ラベルテキスト
		};

		/// <summary>
		/// _STAT drives the two-click drawing sequence, and _MODE holds the part chosen by the last
		/// Select call.
		/// </summary>
		private EVENT_STATUS _STAT  = EVENT_STATUS.START;
		private SELECT_MODE  _MODE  = SELECT_MODE.NONE;
		/// <summary>
		/// Last pointer position in image coordinates, recorded on MouseDown and advanced on each
		/// drag so MouseMove can turn pointer motion into deltas.
		/// </summary>
		private PointF       _CUR   = new PointF();

		// コンストラクタ
		public DcmShapeMeasureRoiCircle(Control parent, DcmViewImage dcmViewImage, XmlElement shape) :base(parent, dcmViewImage)
		{
			_TYPE        = TypeMeasureRoiCircle;
			_STAT        = EVENT_STATUS.START;
			_MODE        = SELECT_MODE.NONE;
			// Once complete, _P[0] is the top-left and _P[1] the bottom-right of the circle's
			// bounding box in image coordinates; while drawing, _P[0] is the centre and _P[1] the
			// rim point.
			_P           = new PointF[2];
			_TEXT_FONT   = new Font("Courier New", 20, FontStyle.Regular);
			_TEXT_COLOR  = Color.White;
			_TEXT_RECT   = new RectangleF();
			_ANGLE       = 0.0f;
			_LINE_COLOR  = Color.Orange;

			// ＸＭＬより生成
			if (DcmPutXML(shape))
			{
				// A shape restored from XML skips the click sequence and is drawn and editable as
				// finished; if DcmPutXML returns false, the shape waits in START for its first
				// click.
				_STAT = EVENT_STATUS.COMPLETE;
			}
		}

		// 線描完了
		public override bool IsComplete()
		{
			if (_STAT != EVENT_STATUS.COMPLETE)
			{
				return false;
			}

			return true;
		}

		// 線描選択
		public override bool IsSelect()
		{
			if (_MODE == SELECT_MODE.NONE)
			{
				return false;
			}

			return true;
		}

		// マウスダウン
		public override bool MouseDown(MouseEventArgs e)
		{
			switch (_STAT)
			{
				// 開始
				case  EVENT_STATUS.START:
					// First click: the point becomes the centre, and _P[1] is set to (-1,-1),
					// which Draw reads as having no rim point, so no preview appears until
					// MouseMove supplies one.
					_P[0]  = PointToImage(e.X, e.Y);
					_P[1]  = new PointF(-1, -1);
					_STAT = EVENT_STATUS.END;
					break;

				// 完了
				case  EVENT_STATUS.END:
					_P[1] = PointToImage(e.X, e.Y);
					{
						// The radius is the centre-to-click distance, rounded to a whole image
						// unit by adding 0.5 before truncation. Example: centre (100,100) and
						// click (130,140) give sqrt(900+1600)=50, so r=50 and the bounds become
						// (50,50)-(150,150).
						int r = (int)(Math.Sqrt((_P[1].X - _P[0].X) * (_P[1].X - _P[0].X) + (_P[1].Y - _P[0].Y) * (_P[1].Y - _P[0].Y)) + 0.5);
						_P[0].X = _P[0].X - r;
						_P[0].Y = _P[0].Y - r;
						_P[1].X = _P[0].X + r * 2;
						_P[1].Y = _P[0].Y + r * 2;
						// This rect is offset by r once more from the already shifted _P[0]; with
						// the example above it is (0,0,100,100), so the label starts at (-100,200)
						// with a 100x25 size that Draw later replaces with the measured text size.
						RectangleF rect = new RectangleF(_P[0].X - r, _P[0].Y - r, r * 2, r * 2);
						_TEXT_RECT = new RectangleF(rect.Left - 100, rect.Bottom + 100, 100, 25);
					}
					// Measurement runs before the status changes to COMPLETE, so the label text
					// already exists when ShapeComplete is called.
					CalcMeasure();
					_STAT = EVENT_STATUS.COMPLETE;
					ShapeComplete();
					break;

				// アイドル状態
				case  EVENT_STATUS.IDLE:
				// Clicks in any other state, including COMPLETE, only record the pointer in _CUR
				// so the next left-button MouseMove can measure its drag from there.
				default:
					_CUR	= PointToImage(e.X, e.Y);
					break;
			}

			return IsComplete();
		}

		// カーソルを変更
		public override void ChangeCursor(MouseEventArgs e)
		{
			// Cursor feedback is given only while hovering with the left button up over a finished
			// shape; pt is in image coordinates, as HitTestAll expects. NONE and ALL match no case
			// and leave the cursor unchanged.
			if (e.Button != MouseButtons.Left && IsComplete())
			{
				PointF pt = PointToImage(e.X, e.Y);

				switch (HitTestAll(pt, pt))
				{
					case  (int)SELECT_MODE.LT:
						parent.Cursor = Cursors.SizeNWSE;
						break;
					case  (int)SELECT_MODE.RT:
						parent.Cursor = Cursors.SizeNESW;
						break;
					case  (int)SELECT_MODE.LB:
						parent.Cursor = Cursors.SizeNESW;
						break;
					case  (int)SELECT_MODE.RB:
						parent.Cursor = Cursors.SizeNWSE;
						break;
					case  (int)SELECT_MODE.TC:
						parent.Cursor = Cursors.SizeNS;
						break;
					case  (int)SELECT_MODE.BC:
						parent.Cursor = Cursors.SizeNS;
						break;
					case  (int)SELECT_MODE.LC:
						parent.Cursor = Cursors.SizeWE;
						break;
					case  (int)SELECT_MODE.RC:
						parent.Cursor = Cursors.SizeWE;
						break;
					case  (int)SELECT_MODE.CIRCLE:
						parent.Cursor = Cursors.SizeAll;
						break;
					case  (int)SELECT_MODE.TEXT:
						parent.Cursor = Cursors.SizeAll;
						break;
				}
			}
		}

		// マウスムーブ
		public override bool MouseMove(MouseEventArgs e)
		{
			// =====================================================
			// 最初にクリックしたとき以外はＮＧ
			// =====================================================
			if (_CUR.X == -1 || _CUR.Y == -1)
			{
				return IsComplete();
			}

			// Leftボタンを押して動かした時
			if (e.Button == MouseButtons.Left && _STAT == EVENT_STATUS.COMPLETE)
 			{
				// The delta is taken from the previous pointer position, and _CUR is then
				// advanced, so successive moves add up to the total drag.
				PointF pt = PointToImage(e.X, e.Y);
				float  x = pt.X - _CUR.X;
				float  y = pt.Y - _CUR.Y;
				_CUR = PointToImage(e.X, e.Y);

				switch (_MODE)
				{
					// ＲＯＩ移動
					// ハンドル左上移動
					case  SELECT_MODE.LT:
						// Each handle moves only the box edges it sits on, because _P[0] holds
						// left/top and _P[1] holds right/bottom. Nothing keeps width and height
						// equal, so handle drags can stretch the circle into an ellipse, which
						// Draw renders as is.
						_P[0].X += x;
						_P[0].Y += y;
						CalcMeasure();
						return true;

					// ハンドル右上移動
					case  SELECT_MODE.RT:
						_P[1].X += x;
						_P[0].Y += y;
						CalcMeasure();
						return true;

					// ハンドル左下移動
					case  SELECT_MODE.LB:
						_P[0].X += x;
						_P[1].Y += y;
						CalcMeasure();
						return true;

					// ハンドル右下移動
					case  SELECT_MODE.RB:
						_P[1].X += x;
						_P[1].Y += y;
						CalcMeasure();
						return true;

					// ハンドル上中移動
					case  SELECT_MODE.TC:
						_P[0].Y += y;
						CalcMeasure();
						return true;

					// ハンドル下中移動
					case  SELECT_MODE.BC:
						_P[1].Y += y;
						CalcMeasure();
						return true;

					// ハンドル左中移動
					case  SELECT_MODE.LC:
						_P[0].X += x;
						CalcMeasure();
						return true;

					// ハンドル右中移動
					case  SELECT_MODE.RC:
						_P[1].X += x;
						CalcMeasure();
						return true;

					// 円移動
					case  SELECT_MODE.CIRCLE:
						// Dragging inside the box shifts both corners by the same delta, which
						// keeps the size, moves the ROI and re-measures the pixels under its new
						// position.
						_P[0].X += x;
						_P[0].Y += y;
						_P[1].X += x;
						_P[1].Y += y;
						CalcMeasure();
						return true;

					// 計測値移動
					case  SELECT_MODE.TEXT:
						// Moving the label changes only _TEXT_RECT; the measured region stays the
						// same, but CalcMeasure still runs again.
						_TEXT_RECT.X += x;
						_TEXT_RECT.Y += y;
						CalcMeasure();
						return true;
				}
			}
			else if (_STAT == EVENT_STATUS.END) 
			{
				// 終点決定
				_P[1] = PointToImage(e.X, e.Y);
				// While the shape waits for its second click, every move, with or without a button
				// pressed, puts the rim at the pointer and measures the box from centre to
				// pointer, so the label updates live; this box is not yet the final square.
				CalcMeasure();
				return	true;
			}

			// Reached when no edit was applied: the shape is in START or IDLE, or it is complete
			// but no left-button drag matched a movable mode.
			return false;
		}

		// マウスアップ
		public override bool MouseUp(MouseEventArgs e)
 		{
			// Releasing the button changes nothing, because drawing is finished by a second click
			// rather than by a release.
			return IsComplete();
		}

		// ヒットテスト
		public override int HitTestAll(PointF ps, PointF pe)
 		{
			// ps and pe arrive in image coordinates. Only p0 is converted to view space, for the
			// label test, because _TEXT_RECT keeps an image-space position but a view-space size
			// measured in Draw.
			PointF   p0   = PointToView(ps.X, ps.Y);
			PointF   p1   = PointToView(pe.X, pe.Y);

			RectangleF  tr    = new RectangleF(PointToView(_TEXT_RECT.X, _TEXT_RECT.Y), new SizeF(_TEXT_RECT.Width, _TEXT_RECT.Height));
			RectangleF  rect  = new RectangleF(_P[0].X, _P[0].Y, _P[1].X - _P[0].X, _P[1].Y - _P[0].Y);
			PointF      cli0  = CenterOfLine(new PointF(rect.Left, rect.Top),    new PointF(rect.Right, rect.Top));
			PointF      clib  = CenterOfLine(new PointF(rect.Left, rect.Bottom), new PointF(rect.Right, rect.Bottom));
			PointF      cil0  = CenterOfLine(new PointF(rect.Left, rect.Top),    new PointF(rect.Left, rect.Bottom));
			PointF      cilb  = CenterOfLine(new PointF(rect.Right, rect.Top),   new PointF(rect.Right, rect.Bottom));

			PointF      ld    = new PointF(rect.Left,  rect.Top);
			PointF      rd    = new PointF(rect.Right, rect.Top);
			PointF      ldd   = new PointF(rect.Left,  rect.Bottom);
			PointF      rdd   = new PointF(rect.Right, rect.Bottom);

			// ヒットテスト
			if (Math.Abs(ps.X - pe.X) < 5 && Math.Abs(ps.Y - pe.Y) < 5)
			{
				if (HitTest(ps, ld ))	return 1;
				if (HitTest(ps, rd ))	return 2;
				if (HitTest(ps, ldd))	return 3;
				if (HitTest(ps, rdd))	return 4;
				if (HitTest(ps, cli0)) 	return 5;
				if (HitTest(ps, clib)) 	return 6;
				if (HitTest(ps, cil0)) 	return 7;
				if (HitTest(ps, cilb)) 	return 8;
				if (rect.Contains(ps)) 	return 10;
				if (tr.Contains(p0))	return 11;
			} 
			else 
			{
				// A larger span acts as a rubber-band selection that picks the whole shape if it
				// encloses any corner or edge midpoint of the bounding box; the label is not
				// tested here.
				RectangleF rs = SpanRect(ps, pe);
				if (rs.Contains(new PointF(rect.Left,  rect.Top)))		return (int)SELECT_MODE.ALL;
				if (rs.Contains(new PointF(rect.Right, rect.Top)))		return (int)SELECT_MODE.ALL;
				if (rs.Contains(new PointF(rect.Left,  rect.Bottom)))	return (int)SELECT_MODE.ALL;
				if (rs.Contains(new PointF(rect.Right, rect.Bottom)))	return (int)SELECT_MODE.ALL;
				if (rs.Contains(cli0))									return (int)SELECT_MODE.ALL;
				if (rs.Contains(clib))									return (int)SELECT_MODE.ALL;
				if (rs.Contains(cil0))									return (int)SELECT_MODE.ALL;
				if (rs.Contains(cilb))									return (int)SELECT_MODE.ALL;
			}

			return (int)SELECT_MODE.NONE;
		}

		// マウス位置ヒット
		public override bool IsHit(PointF ps, PointF pe)
 		{
			if (HitTestAll(ps, pe) != (int)SELECT_MODE.NONE)
			{
				return	true;
			}

			return false;
		}

		// 選択ハンドルを作成
		public override bool Select(PointF ps, PointF pe)
		{
			// Select receives view coordinates and converts them because HitTestAll works in image
			// space. The stored mode tells later MouseMove calls what to drag and tells Draw
			// whether to show handles.
			ps   = PointToImage(ps.X, ps.Y);
			pe   = PointToImage(pe.X, pe.Y);
			_MODE = (SELECT_MODE)HitTestAll(ps, pe);

			if (_MODE != SELECT_MODE.NONE)
			{
				return	true;
			}

			return	false;
		}

		// 選択解除
		public override void UnSelect()
		{
			_MODE = SELECT_MODE.NONE;
		}

		// 描画
		public override void Draw(Graphics g, Rectangle dst, float zoom, PointF location)
		{
			// Pens, brushes and the format are created on each call and disposed at the end. gray
			// is switched between white and black so that outlines stay visible over both light
			// and dark pixels.
			Pen		 gray = new Pen(Color.White, 1);
			Pen      orange = new Pen(_LINE_COLOR, _LINE_WIDTH);
			Brush	 bkBrush = new SolidBrush(Color.Black);
			Brush	 textBrush = new SolidBrush(Color.White);
			Brush	 orBrush   = new SolidBrush(Color.Orange);
			StringFormat format = new StringFormat();

			RectangleF 	imgRect;

			PointF ld = PointToView(_P[0].X, _P[0].Y);
			PointF rd = PointToView(_P[1].X, _P[1].Y);
			SizeF  fsz = g.MeasureString(_TEXT, _TEXT_FONT);
			// The label size is taken from the current text on every paint and stored back into
			// _TEXT_RECT, which is the size HitTestAll uses for its label test.
			_TEXT_RECT.Width  = (int)fsz.Width;
			_TEXT_RECT.Height = (int)fsz.Height;

			RectangleF txt = new RectangleF(PointToView(_TEXT_RECT.X, _TEXT_RECT.Y), fsz);

			if (_STAT == EVENT_STATUS.COMPLETE)
			{
				// =====================================================
				// 描画完了後
				// =====================================================
				// ＲＯＩ矩形
				imgRect = new RectangleF(ld.X, ld.Y, rd.X - ld.X, rd.Y - ld.Y);

				// ピッタリ丸を描く
				orange.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
				System.Drawing.Drawing2D.SmoothingMode oldmode = g.SmoothingMode;
				System.Drawing.Drawing2D.PixelOffsetMode oldofs = g.PixelOffsetMode;
				// High-quality smoothing and pixel offset are applied only for the ellipse and
				// then restored, so other drawing on the same Graphics keeps its settings.
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
				g.DrawEllipse(orange, imgRect);
				g.SmoothingMode = oldmode;
				g.PixelOffsetMode = oldofs;

				// リサイズ用ハンドル
				if (_MODE != SELECT_MODE.NONE)
				{
					PointF cli0 = CenterOfLine(new PointF(imgRect.Left,  imgRect.Top),    new PointF(imgRect.Right, imgRect.Top));
					PointF clib = CenterOfLine(new PointF(imgRect.Left,  imgRect.Bottom), new PointF(imgRect.Right, imgRect.Bottom));
					PointF cil0 = CenterOfLine(new PointF(imgRect.Left,  imgRect.Top),    new PointF(imgRect.Left,  imgRect.Bottom));
					PointF cilb = CenterOfLine(new PointF(imgRect.Right, imgRect.Top),    new PointF(imgRect.Right, imgRect.Bottom));

					gray.Color = Color.White;
					// Eight 10x10 white squares, each with an 8x8 black square inset one pixel,
					// mark the corner and edge-midpoint handles at the points HitTestAll tests.
					g.DrawRectangle(gray, imgRect.Left  - 5, imgRect.Top    - 5, 10, 10);
					g.DrawRectangle(gray, imgRect.Right - 5, imgRect.Top    - 5, 10, 10);
					g.DrawRectangle(gray, imgRect.Left  - 5, imgRect.Bottom - 5, 10, 10);
					g.DrawRectangle(gray, imgRect.Right - 5, imgRect.Bottom - 5, 10, 10);
					g.DrawRectangle(gray, cli0.X        - 5, cli0.Y         - 5, 10, 10);
					g.DrawRectangle(gray, clib.X        - 5, clib.Y         - 5, 10, 10);
					g.DrawRectangle(gray, cil0.X        - 5, cil0.Y         - 5, 10, 10);
					g.DrawRectangle(gray, cilb.X        - 5, cilb.Y         - 5, 10, 10);

					gray.Color = Color.Black;
					g.DrawRectangle(gray, imgRect.Left  - 4, imgRect.Top    - 4, 8, 8);
					g.DrawRectangle(gray, imgRect.Right - 4, imgRect.Top    - 4, 8, 8);
					g.DrawRectangle(gray, imgRect.Left  - 4, imgRect.Bottom - 4, 8, 8);
					g.DrawRectangle(gray, imgRect.Right - 4, imgRect.Bottom - 4, 8, 8);
					g.DrawRectangle(gray, cli0.X        - 4, cli0.Y         - 4, 8, 8);
					g.DrawRectangle(gray, clib.X        - 4, clib.Y         - 4, 8, 8);
					g.DrawRectangle(gray, cil0.X        - 4, cil0.Y         - 4, 8, 8);
					g.DrawRectangle(gray, cilb.X        - 4, cilb.Y         - 4, 8, 8);
				
					// The label frame and its corner marks appear only when the whole shape or the
					// label itself is selected.
					if (_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.TEXT)
					{
						gray.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
						gray.Color = Color.White;
						g.DrawRectangle(gray, txt.Left  - 5, txt.Top    - 5, 10, 10);
						g.DrawRectangle(gray, txt.Right - 5, txt.Top    - 5, 10, 10);
						g.DrawRectangle(gray, txt.Left  - 5, txt.Bottom - 5, 10, 10);
						g.DrawRectangle(gray, txt.Right - 5, txt.Bottom - 5, 10, 10);
						g.DrawRectangle(gray, txt.X, txt.Y, txt.Width, txt.Height);

						gray.Color = Color.Black;
						g.DrawRectangle(gray, txt.Left  - 4, txt.Top    - 4, 8, 8);
						g.DrawRectangle(gray, txt.Right - 4, txt.Top    - 4, 8, 8);
						g.DrawRectangle(gray, txt.Left  - 4, txt.Bottom - 4, 8, 8);
						g.DrawRectangle(gray, txt.Right - 4, txt.Bottom - 4, 8, 8);
						g.DrawRectangle(gray, txt.X + 1, txt.Y + 1, txt.Width - 2, txt.Height - 2);
					}
				}

				// ＲＯＩ内容出力
				g.DrawString(_TEXT, _TEXT_FONT, bkBrush  , txt.X    , txt.Y    , format);
				// The text is drawn in black at four diagonal offsets and then in white at the
				// middle offset, which gives a dark halo that keeps it readable over any image.
				g.DrawString(_TEXT, _TEXT_FONT, bkBrush  , txt.X + 2, txt.Y    , format);
				g.DrawString(_TEXT, _TEXT_FONT, bkBrush  , txt.X    , txt.Y + 2, format);
				g.DrawString(_TEXT, _TEXT_FONT, bkBrush  , txt.X + 2, txt.Y + 2, format);
				g.DrawString(_TEXT, _TEXT_FONT, textBrush, txt.X + 1, txt.Y + 1, format);

				// ＲＯＩ矩形から出力先までのライン
				gray.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
				PointF inp = NearestPointF(new PointF(_TEXT_RECT.X, _TEXT_RECT.Y), imgRect);
				PointF out1 = NearestPointF(inp, _TEXT_RECT);
				// The leader line runs from the centre of the bounding box, taken from _P, to the
				// nearest point of _TEXT_RECT, and is drawn white and then black one unit
				// down-right.
				imgRect = new RectangleF(_P[0].X, _P[0].Y, _P[1].X - _P[0].X, _P[1].Y - _P[0].Y);
				inp = new PointF(imgRect.X + imgRect.Width / 2, imgRect.Y + imgRect.Height / 2);
				out1 = NearestPointF(inp, _TEXT_RECT);
				gray.Color = Color.White;
				DrawLine(g, gray, inp.X, inp.Y, out1.X, out1.Y);
				gray.Color = Color.Black;
				DrawLine(g, gray, inp.X + 1, inp.Y + 1, out1.X + 1, out1.Y + 1);
			}
			else if (_STAT == EVENT_STATUS.END && _P[1].X != -1 && _P[1].Y != -1 )
			{
				// =====================================================
				// 入力中
				// =====================================================
				int r = (int)(Math.Sqrt((rd.X - ld.X) * (rd.X - ld.X) + (rd.Y - ld.Y) * (rd.Y - ld.Y)) + 0.5);
				// During input, ld is the centre and rd the pointer in view coordinates. The
				// radius is derived in view pixels the same way MouseDown derives it in image
				// units, and a dotted circle with its square is drawn as a preview.
				ld.X = ld.X - r;
				ld.Y = ld.Y - r;
				rd.X = ld.X + r * 2;
				rd.Y = ld.Y + r * 2;
				imgRect = new RectangleF(ld.X, ld.Y, rd.X - ld.X, rd.Y - ld.Y);
				gray.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
				gray.Color = Color.White;
				g.DrawEllipse(gray, imgRect);
				g.DrawRectangle(gray, imgRect.X, imgRect.Y, imgRect.Width, imgRect.Height);
				gray.Color = Color.Black;
				g.DrawEllipse(gray,  new RectangleF(imgRect.X + 1, imgRect.Y + 1, imgRect.Width - 2, imgRect.Height - 2));
				g.DrawRectangle(gray, imgRect.X + 1, imgRect.Y + 1, imgRect.Width - 2, imgRect.Height - 2);
			}

			format.Dispose();
			bkBrush.Dispose();
			textBrush.Dispose();
			orBrush.Dispose();
			gray.Dispose();
			orange.Dispose();
		}

		// ＲＯＩ計測
		public void CalcMeasure()
		{
			// The bounds are truncated to integers before ROI statistics are requested for the
			// current frame; a null result leaves the previous _TEXT in place.
			RectangleF  rect      = new RectangleF(_P[0].X, _P[0].Y, _P[1].X - _P[0].X, _P[1].Y - _P[0].Y);
			DcmDataImage inputImage = dcmViewImage.GetImageData();
			Hashtable   items     = DcmShapeMeasureROI.ROI(dcmViewImage.globalInfo, inputImage, dcmViewImage.FramesIndex, (int)rect.Left, (int)rect.Top, (int)rect.Width, (int)rect.Height, true);

			if (items == null)
			{
				return;
			}

			_TEXT = "Ave:" + string.Format("{0:F2}", items["Ave"]) + "\r\n" ;
			// The text has three lines: the average with two decimals; max, min and SD, with SD to
			// two decimals; and the area from CalcAreaCircle, which receives pixel spacing index 1
			// before index 0.
			_TEXT +=  "Max:" + items["Max"] + 
								" Min:" + items["Min"] + 
								" SD:" + string.Format("{0:F2}", items["SD"])
								 + "\r\n"
								 + "Areas:" + CalcAreaCircle(rect, PixelSpacing[1], PixelSpacing[0]);
		}
	}
}
