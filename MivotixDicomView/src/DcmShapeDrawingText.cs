/*
 * Places a single text label at the first click, then lets it be selected, dragged and edited by
 * double-click. The state starts at START, or at COMPLETE when the constructor restores the shape
 * from XML. The first MouseDown in START fixes the position in image coordinates and completes the
 * shape. MouseDown records the anchor that MouseMove shifts from, and HitTestAll sets the
 * selection mode that decides what moves. Draw measures the text and stores its size in
 * _TEXT_RECT, which hit testing relies on.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;


namespace Mivotix.Dicom.View
{
	/// <summary>
	/// DcmShapeDrawingText クリックした位置にテキストを配置するオブジェクトです。
	///  ダブルクリックで文字列を入力し、ドラッグで移動できます。
	///  座標は表示画像のピクセルに対しての座標系となる。
	/// </summary>
	public class DcmShapeDrawingText : DcmShapeItem
	{
		public enum EVENT_STATUS 
		{
			IDLE,
			START,
			END,
			COMPLETE
		}
		public enum SELECT_MODE 
		{
			NONE,
			START,
			END,
			ALL,
			LINE,
			TEXT
		}

		/// <summary>
		/// Starting at START makes the first click place the text; only COMPLETE enables dragging
		/// and drawing.
		/// </summary>
		EVENT_STATUS _STAT = EVENT_STATUS.START;
		SELECT_MODE _MODE = SELECT_MODE.NONE;

		/// <summary>
		/// Set on a single click, in image coordinates, and used by MouseMove as the drag anchor.
		/// </summary>
		PointF _CUR;		//　矢印キーを操作している間も記録しておく

		public DcmShapeDrawingText(Control parent, DcmViewImage dcmViewImage, XmlElement shape) : base(parent, dcmViewImage)
		{
			_P = new PointF[2];
			_TEXT = "";
			_TEXT_FONT = new Font("ＭＳ ゴシック", 14, FontStyle.Regular);
			_TEXT_COLOR = Color.Orange;
			_TEXT_RECT = new RectangleF();
			_TYPE = TypeDrawingText;

			// XMLデータから復元
			if (DcmPutXML(shape))
			{
				// A successful restore marks the shape complete, so the next click does not place
				// the label again.
				_STAT = EVENT_STATUS.COMPLETE;
			}
		}

		public override bool IsComplete()
		{
			if (_STAT != EVENT_STATUS.COMPLETE)
				return false;

			return true;
		}

		public override bool IsSelect()
		{
			if (_MODE == SELECT_MODE.NONE)
				return false;

			return true;
		}


		public override bool MouseDown(MouseEventArgs e)
		{
			switch (_STAT)
			{
				case EVENT_STATUS.START:
					// Both points and the text box start at the click. The box keeps zero size
					// until Draw measures the text, so it cannot be hit before the first paint.
					_P[0] = _P[1] = PointToImage(e.X, e.Y);
					_STAT = EVENT_STATUS.COMPLETE;
					_TEXT = DefaultText;
					_TEXT_RECT = new RectangleF(_P[0].X, _P[0].Y, 0, 0);
					ShapeComplete();
					break;
				case EVENT_STATUS.IDLE:
				case EVENT_STATUS.COMPLETE:
					// A double click opens text input only while the label is selected; any other
					// click records the anchor for a possible drag.
					if (e.Clicks == 2 && IsSelect())
					{
						DoInputText();
					}
					else
					{
						_CUR = PointToImage(e.X, e.Y);
					}
					break;
			}
			return IsComplete();
		}

		// マウスカーソルの変更
		public override void ChangeCursor(MouseEventArgs e)
		{
			// 通常のカーソル
			if (e.Button != MouseButtons.Left && IsComplete())
			{
				PointF pt = PointToImage(e.X, e.Y);
				// The same point is passed as start and end, so HitTestAll treats it as a click
				// and returns only TEXT or NONE. The cursor therefore changes only over the text
				// box, and it is not reset here.
				int mode = HitTestAll(pt, pt);
				if (mode == (int)SELECT_MODE.LINE
					|| mode == (int)SELECT_MODE.TEXT
					)
				{
					parent.Cursor = Cursors.SizeAll;
				}
			}
		}

		public override bool MouseMove(MouseEventArgs e)
		{
			// Movement is the delta from the last recorded point, and the point is updated on
			// every move. LINE and ALL shift the points; ALL then moves the text rectangle too.
			if (e.Button == MouseButtons.Left && _STAT == EVENT_STATUS.COMPLETE)
			{
				PointF ptTo = PointToImage(e.X, e.Y);

				float x = ptTo.X - _CUR.X;
				float y = ptTo.Y - _CUR.Y;
				_CUR = PointToImage(e.X, e.Y);	// 矢印キーで移動させた時のタメに更新
				if (_MODE == SELECT_MODE.LINE || _MODE == SELECT_MODE.ALL)
				{
					_P[0].X += x;
					_P[0].Y += y;
					_P[1].X += x;
					_P[1].Y += y;
					if (_MODE == SELECT_MODE.LINE) return true;
				}
				if (_MODE == SELECT_MODE.TEXT || _MODE == SELECT_MODE.ALL)
				{
					_TEXT_RECT.X += x;
					_TEXT_RECT.Y += y;
					return true;
				}
			}
			else if (_STAT == EVENT_STATUS.END)
			{
				_P[1] = PointToImage(e.X, e.Y);
				return true;
			}

			return false;
		}

		public override bool MouseUp(MouseEventArgs e)
		{

			return IsComplete();
		}

		/// <summary>
		/// Arguments are in image coordinates and are converted to view coordinates. A drag of
		/// under 5 view pixels in both axes counts as a click and can only hit TEXT. A larger drag
		/// selects ALL when any corner of the text box falls inside it.
		/// </summary>
		public override int HitTestAll(PointF ps, PointF pe)
		{
			ps = PointToView(ps.X, ps.Y);
			pe = PointToView(pe.X, pe.Y);

			// The box position is converted to view coordinates, but its size, measured by Draw on
			// the screen, is used as it is.
			RectangleF r1 = new RectangleF(PointToView(_TEXT_RECT.X, _TEXT_RECT.Y), new SizeF(_TEXT_RECT.Width, _TEXT_RECT.Height));

			// 点か?
			if (Math.Abs(ps.X - pe.X) < 5 && Math.Abs(ps.Y - pe.Y) < 5)
			{
				if (r1.Contains(ps))
				{
					return (int)SELECT_MODE.TEXT;
				}
			}
			else
			{
				RectangleF r0 = SpanRect(ps, pe);

				if (r0.Contains(r1.Left, r1.Top))
				{
					return (int)SELECT_MODE.ALL;	// MODE_ALL
				}
				if (r0.Contains(r1.Right, r1.Top))
				{
					return (int)SELECT_MODE.ALL;	// MODE_ALL
				}
				if (r0.Contains(r1.Left, r1.Bottom))
				{
					return (int)SELECT_MODE.ALL;	// MODE_ALL
				}
				if (r0.Contains(r1.Right, r1.Bottom))
				{
					return (int)SELECT_MODE.ALL;	// MODE_ALL
				}

			}
			return (int)SELECT_MODE.NONE;	// MODE_NONE
		}


		public override bool IsHit(PointF ps, PointF pe)
		{
			// NONE is the first enum member, so any nonzero mode counts as a hit.
			if (HitTestAll(ps, pe) != 0)
			{
				return true;
			}
			return false;
		}

		public override bool Select(PointF ps, PointF pe)
		{
			// Select takes view coordinates; they are turned into image coordinates here because
			// HitTestAll converts back to view. The resulting mode, TEXT or ALL, decides what
			// MouseMove shifts.
			ps = PointToImage(ps.X, ps.Y);
			pe = PointToImage(pe.X, pe.Y);

			_MODE = (SELECT_MODE)HitTestAll(ps, pe);

			if (_MODE != SELECT_MODE.NONE)
			{
				return true;
			}
			return false;
		}

		public override void UnSelect()
		{
			_MODE = SELECT_MODE.NONE; // MODE_NONE;
		}

		public override void Draw(Graphics g, Rectangle dst, float zoom, PointF location)
		{
			Pen myPen = new Pen(Color.White, 1);            // 描画用のペンをつくる(白色で幅1である)
			Pen myPenLine = new Pen(Color.White, _LINE_WIDTH);            // 描画用のペンをつくる(白色)

			Brush brushBk = new SolidBrush(Color.Black);          // 文字列を描画するのに使うブラシをつくる(黒色)
			Brush brushFore = new SolidBrush(_TEXT_COLOR);          // 文字列を描画するのに使うブラシをつくる(文字色)

			StringFormat sf = new StringFormat();				// 文字列の描画に使うフォーマットを設定するため

			if (_STAT == EVENT_STATUS.COMPLETE)
			{
				// The measured size is truncated to whole units and written back to _TEXT_RECT,
				// which HitTestAll uses.
				SizeF sizeText = g.MeasureString(_TEXT, _TEXT_FONT);

				// サイズ変更
				_TEXT_RECT.Width = (int)sizeText.Width;
				_TEXT_RECT.Height = (int)sizeText.Height;

				RectangleF dstText = new RectangleF(PointToView(_TEXT_RECT.X, _TEXT_RECT.Y), sizeText);

				// Selection shows a white 10-by-10 square centred on each corner with a black
				// 8-by-8 square inside it, plus a white frame with a black frame just inside it
				// around the text.
				if (_MODE != SELECT_MODE.NONE)
				{
					myPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
					myPen.Color = Color.White;
					g.DrawRectangle(myPen, dstText.Left - 5, dstText.Top - 5, 10, 10);
					g.DrawRectangle(myPen, dstText.Right - 5, dstText.Top - 5, 10, 10);
					g.DrawRectangle(myPen, dstText.Left - 5, dstText.Bottom - 5, 10, 10);
					g.DrawRectangle(myPen, dstText.Right - 5, dstText.Bottom - 5, 10, 10);

					// 白枠に黒で外枠を追加
					g.DrawRectangle(myPen, dstText.X, dstText.Y, dstText.Width, dstText.Height);
					myPen.Color = Color.Black;
					g.DrawRectangle(myPen, dstText.Left - 4, dstText.Top - 4, 8, 8);
					g.DrawRectangle(myPen, dstText.Right - 4, dstText.Top - 4, 8, 8);
					g.DrawRectangle(myPen, dstText.Left - 4, dstText.Bottom - 4, 8, 8);
					g.DrawRectangle(myPen, dstText.Right - 4, dstText.Bottom - 4, 8, 8);
					g.DrawRectangle(myPen, dstText.X + 1, dstText.Y + 1, dstText.Width - 2, dstText.Height - 2);
				}
				// Four black copies offset by 0 or 2 on each axis, under the coloured text drawn
				// at 1,1, give the text a one-pixel dark outline.
				g.DrawString(_TEXT, _TEXT_FONT, brushBk, dstText.X, dstText.Y, sf);
				g.DrawString(_TEXT, _TEXT_FONT, brushBk, dstText.X + 2, dstText.Y, sf);
				g.DrawString(_TEXT, _TEXT_FONT, brushBk, dstText.X, dstText.Y + 2, sf);
				g.DrawString(_TEXT, _TEXT_FONT, brushBk, dstText.X + 2, dstText.Y + 2, sf);
				g.DrawString(_TEXT, _TEXT_FONT, brushFore, dstText.X + 1, dstText.Y + 1, sf);
			}
			sf.Dispose();
			brushBk.Dispose();
			brushFore.Dispose();
			myPen.Dispose();
			myPenLine.Dispose();
		}
	}
}
