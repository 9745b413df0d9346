/*
 * Measures a straight distance between two points on a DICOM image and shows the length in a text
 * label. The first MouseDown fixes the start point. MouseMove in END then keeps resetting the end
 * point as a live preview, and the second MouseDown fixes the end point and completes the shape.
 * Holding Shift keeps the line horizontal. After completion, Select stores the part found by
 * HitTestAll in _MODE, MouseMove moves an endpoint, the whole line or the label by the pointer
 * delta, and CalcMeasure refreshes the text after every change.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;

namespace Mivotix.Dicom.View
{
	public class DcmShapeMeasureDistance : DcmShapeItem
	{
		public enum EVENT_STATUS { IDLE, START, END, COMPLETE };
		public enum SELECT_MODE { NONE, START, END, ALL, LINE, TEXT };
		
		/// <summary>
		/// Starts at START so that the first press places the start point. A shape loaded from XML
		/// in the constructor begins as COMPLETE instead.
		/// </summary>
		EVENT_STATUS
			_STAT = EVENT_STATUS.START;		
		/// <summary>
		/// Holds the part picked by the last Select, as returned by HitTestAll. NONE means the
		/// shape is not selected.
		/// </summary>
		SELECT_MODE
			_MODE = SELECT_MODE.NONE;		
		/// <summary>
		/// Last pointer position in image coordinates. MouseMove subtracts it to get the drag delta
		/// and then replaces it.
		/// </summary>
		PointF
			_CUR = new PointF();			
		
		/// <summary>
		/// _P always holds exactly two points: index 0 is the start and index 1 is the end.
		/// </summary>
		public DcmShapeMeasureDistance(Control parent, DcmViewImage dcmViewImage, System.Xml.XmlElement shape) : base(parent, dcmViewImage)
		{
			_P = new PointF[2];			
			_TEXT = "";								
			_TEXT_FONT = new Font("Courier New", 20.0f, FontStyle.Regular);
			_TEXT_COLOR = Color.White;
			_TEXT_RECT = new Rectangle();
			_TYPE = TypeMeasureDistance;

			if(DcmPutXML(shape) == true)
			{				
				_STAT = EVENT_STATUS.COMPLETE;
			}
		}

		public override bool IsComplete()
		{
			if(_STAT != EVENT_STATUS.COMPLETE)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		public override bool IsSelect()
		{
			if(_MODE == SELECT_MODE.NONE)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		public override bool MouseDown(MouseEventArgs e)
		{
			switch (_STAT)
			{
				case EVENT_STATUS.START:
					_P[0] = PointToImage(e.X, e.Y);
					// The value (-1,-1) marks an end point that has not been placed yet. Draw
					// skips the preview until MouseMove overwrites it.
					_P[1] = new PointF(-1, -1);
					_STAT = EVENT_STATUS.END;		
					break;
				case EVENT_STATUS.END:
					// GetAsyncKeyState sets the high bit 0x8000 while Shift is held. The end point
					// then copies the start point's Y, which makes the line horizontal.
					if((win32.GetAsyncKeyState(FormConstants.VK_SHIFT) & 0x8000) == 0x8000)
					{
						_P[1] = PointToImage(e.X, e.Y);
						_P[1].Y = _P[0].Y;
					}
					else
					{
						_P[1] = PointToImage(e.X, e.Y);
					}
					_STAT = EVENT_STATUS.COMPLETE;
					// Places the label 10 left of and 20 below the start point. Its width and
					// height are replaced by the measured text size on the next Draw.
					_TEXT_RECT = new RectangleF(_P[0].X - 10, _P[0].Y + 20, 100, 25);
					this.CalcMeasure();
					ShapeComplete();
					break;
				case EVENT_STATUS.IDLE:
				case EVENT_STATUS.COMPLETE:
					_CUR = PointToImage(e.X, e.Y);
					break;
				default:
					break;
			}

			return IsComplete();
		}

		/// <summary>
		/// Only hovering without the left button over a completed shape changes the cursor.
		/// Endpoints get the diagonal resize cursor, and the line or label gets the move cursor.
		/// </summary>
		public override void ChangeCursor(MouseEventArgs e)
		{
			if(e.Button != MouseButtons.Left)
			{
                if (IsComplete())
                {
                    PointF xy = PointToImage(e.X, e.Y);
                    int nType = HitTestAll(xy, xy);
                    if (nType == (int)SELECT_MODE.LINE || nType == (int)SELECT_MODE.TEXT)
                    {
                        parent.Cursor = Cursors.SizeAll;
                    }
                    else if (nType == (int)SELECT_MODE.START || nType == (int)SELECT_MODE.END)
                    {
                        parent.Cursor = Cursors.SizeNWSE;
                    }
                }
			}
		}

		/// <summary>
		/// On a complete shape with the left button held, the branches are tried in the order LINE
		/// or ALL, START, TEXT, END. In END state, every move updates the end point whether or not
		/// a button is down, recomputes the text and returns true.
		/// </summary>
		public override bool MouseMove(MouseEventArgs e)
		{        
			// Mouse 버튼이 눌린 상태에서 Mouse Move 이벤트 발생시
			if(e.Button == MouseButtons.Left && _STAT == EVENT_STATUS.COMPLETE)
			{
				PointF xy = PointToImage(e.X, e.Y);
				float dx = xy.X - _CUR.X;
				float dy = xy.Y - _CUR.Y;

				_CUR = PointToImage(e.X, e.Y);

				// Both endpoints move by the same delta, so the measured length stays the same.
				if(_MODE == SELECT_MODE.LINE || _MODE == SELECT_MODE.ALL)
				{
					_P[0].X = _P[0].X + dx;
					_P[0].Y = _P[0].Y + dy;
					_P[1].X = _P[1].X + dx;
					_P[1].Y = _P[1].Y + dy;
					this.CalcMeasure();				
					return true;
				}
				else if(_MODE == SELECT_MODE.START)
				{
					_P[0].X = _P[0].X + dx;
					_P[0].Y = _P[0].Y + dy;
					this.CalcMeasure();				
					return true;
				}
				else if(_MODE == SELECT_MODE.TEXT || _MODE == SELECT_MODE.ALL)
				{
					_TEXT_RECT.X = _TEXT_RECT.X + dx;
					_TEXT_RECT.Y = _TEXT_RECT.Y + dy;
					this.CalcMeasure();
					return true;
				}
				else if(_MODE == SELECT_MODE.END)
				{
					_P[1].X = _P[1].X + dx;
					_P[1].Y = _P[1].Y + dy;
					this.CalcMeasure();				
					return true;
				}
			}
			else if(_STAT == EVENT_STATUS.END)
			{
				if((win32.GetAsyncKeyState(FormConstants.VK_SHIFT) & 0x8000) == 0x8000)
				{
					_P[1] = PointToImage(e.X, e.Y);
					_P[1].Y = _P[0].Y;
				}
				else
				{
					_P[1] = PointToImage(e.X, e.Y);
				}

				CalcMeasure();
				return true;
			}

			return false;
		}

		/// <summary>
		/// The shape is completed by the second press, so the button release only reports the
		/// state.
		/// </summary>
		public override bool MouseUp(MouseEventArgs e)
		{
			return IsComplete();
		}

		/// <summary>
		/// ps and pe are image coordinates, and a spread under 5 on both axes counts as a click.
		/// Endpoints are tested before the line and the line before the label, so a press near an
		/// endpoint resizes the line instead of moving it.
		/// </summary>
		public override int HitTestAll(PointF ps, PointF pe)
		{
			PointF p0 = PointToView(ps.X, ps.Y);
			PointF p1 = PointToView(pe.X, pe.Y);
			RectangleF _TEXT_RECT2 = new RectangleF(PointToView(_TEXT_RECT.X, _TEXT_RECT.Y), new SizeF(_TEXT_RECT.Width, _TEXT_RECT.Height));

			// Click
			if(Math.Abs(ps.X - pe.X) < 5 && Math.Abs(ps.Y - pe.Y) < 5)
			{
				if(HitTest(ps, _P[0]) == true)
				{
					return (int)SELECT_MODE.START;
				}
				if(HitTest(ps, _P[1]) == true)
				{
					return (int)SELECT_MODE.END;
				}
				if(HitTest(ps, _P[0], _P[1]) == true)
				{
					return (int)SELECT_MODE.LINE;
				}
				if(_TEXT_RECT2.Contains(p0) == true)
				{
					return (int)SELECT_MODE.TEXT;
				}
			}
			// Drag
			else
			{
				// A drag selects everything if either endpoint lies inside the dragged rectangle
				// or any label corner lies inside the view-space rectangle spanned by the same
				// points.
				RectangleF rc = SpanRect(ps, pe);
				RectangleF _TEXT_RECT3 = SpanRect(p0, p1);

				if(rc.Contains(_P[0]) == true) return (int)SELECT_MODE.ALL;
				if(rc.Contains(_P[1]) == true) return (int)SELECT_MODE.ALL;
				if(_TEXT_RECT3.Contains(_TEXT_RECT2.Left, _TEXT_RECT2.Top) == true) return (int)SELECT_MODE.ALL;
				if(_TEXT_RECT3.Contains(_TEXT_RECT2.Right, _TEXT_RECT2.Top) == true) return (int)SELECT_MODE.ALL;
				if(_TEXT_RECT3.Contains(_TEXT_RECT2.Left, _TEXT_RECT2.Bottom) == true) return (int)SELECT_MODE.ALL;
				if(_TEXT_RECT3.Contains(_TEXT_RECT2.Right, _TEXT_RECT2.Bottom) == true) return (int)SELECT_MODE.ALL;
			}

			return (int)SELECT_MODE.NONE;
		}

		public override bool IsHit(PointF ps, PointF pe)
		{
			if(HitTestAll(ps, pe) != (int)SELECT_MODE.NONE)
			{
				return true;
			}
								 
			return false;
		}

		public override bool Select(PointF ps, PointF pe)
		{
			ps = PointToImage(ps.X, ps.Y);
			pe = PointToImage(pe.X, pe.Y);

			_MODE = (SELECT_MODE)HitTestAll(ps, pe);

			if(_MODE != SELECT_MODE.NONE)
			{
				return true;
			}
			else
			{
			    return false;
			}
		}

		public override void UnSelect()
		{
			_MODE = SELECT_MODE.NONE;
		}

		/// <summary>
		/// Updates the stored label size from MeasureString on each paint. Both endpoint handles
		/// appear whenever any part of the line is selected.
		/// </summary>
		public override void Draw(Graphics g, Rectangle dst, float zoom, PointF location)
		{
			Pen TPen = new Pen(Color.White, 1.0f);
			Pen LPen = new Pen(_LINE_COLOR, _LINE_WIDTH);
			Brush TBlackBrush = new SolidBrush(Color.Black);
			Brush TTextBrush = new SolidBrush(_TEXT_COLOR);
			StringFormat drawFormat = new StringFormat();

			SizeF size = g.MeasureString(_TEXT, _TEXT_FONT);
			_TEXT_RECT.Width = (int)size.Width;
			_TEXT_RECT.Height = (int)size.Height;
			RectangleF _TEXT_RECT2 = new RectangleF(PointToView(_TEXT_RECT.X, _TEXT_RECT.Y), size);

			if(_STAT == EVENT_STATUS.COMPLETE)
			{
				if(_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.LINE ||
					_MODE == SELECT_MODE.START || _MODE == SELECT_MODE.END)
				{
					DrawShapeHandle(g, _P[0].X, _P[0].Y);
					DrawShapeHandle(g, _P[1].X, _P[1].Y);
				}

				if(_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.TEXT)
				{
					TPen.DashStyle = DashStyle.Solid;
					TPen.Color = Color.White;		
					g.DrawRectangle(TPen, _TEXT_RECT2.Left - 5, _TEXT_RECT2.Top - 5, 10, 10); 
					g.DrawRectangle(TPen, _TEXT_RECT2.Right - 5, _TEXT_RECT2.Top - 5, 10, 10);
					g.DrawRectangle(TPen, _TEXT_RECT2.Left - 5, _TEXT_RECT2.Bottom - 5, 10, 10);
					g.DrawRectangle(TPen, _TEXT_RECT2.Right - 5, _TEXT_RECT2.Bottom - 5, 10, 10);
					g.DrawRectangle(TPen, _TEXT_RECT2.X, _TEXT_RECT2.Y, _TEXT_RECT2.Width, _TEXT_RECT2.Height);
					TPen.Color = Color.Black;			
					g.DrawRectangle(TPen, _TEXT_RECT2.Left - 4, _TEXT_RECT2.Top - 4, 8, 8);
					g.DrawRectangle(TPen, _TEXT_RECT2.Right - 4, _TEXT_RECT2.Top - 4, 8, 8);			
					g.DrawRectangle(TPen, _TEXT_RECT2.Left - 4, _TEXT_RECT2.Bottom - 4, 8, 8);
					g.DrawRectangle(TPen, _TEXT_RECT2.Right - 4, _TEXT_RECT2.Bottom - 4, 8, 8);
					g.DrawRectangle(TPen, _TEXT_RECT2.X + 1, _TEXT_RECT2.Y + 1, _TEXT_RECT2.Width - 2, _TEXT_RECT2.Height - 2);
				}

				LPen.DashStyle = DashStyle.Solid;
				DrawLine(g, LPen, _P[0], _P[1]);
				// Four black copies of the text at offsets of 0 or 2 pixels, followed by one copy
				// in the text colour at offset 1, give the label a dark outline.
				g.DrawString(_TEXT, _TEXT_FONT, TBlackBrush, _TEXT_RECT2.X - 0, _TEXT_RECT2.Y - 0, drawFormat);
				g.DrawString(_TEXT, _TEXT_FONT, TBlackBrush, _TEXT_RECT2.X + 2, _TEXT_RECT2.Y - 0, drawFormat);
				g.DrawString(_TEXT, _TEXT_FONT, TBlackBrush, _TEXT_RECT2.X - 0, _TEXT_RECT2.Y + 2, drawFormat);
				g.DrawString(_TEXT, _TEXT_FONT, TBlackBrush, _TEXT_RECT2.X + 2, _TEXT_RECT2.Y + 2, drawFormat);
				g.DrawString(_TEXT, _TEXT_FONT, TTextBrush, _TEXT_RECT2.X + 1, _TEXT_RECT2.Y + 1, drawFormat);

				// The leader line starts at the midpoint of the segment and ends at the label
				// point nearest to it.
				PointF center = CenterOfLine(_P[0], _P[1]);
				PointF nearP = NearestPointF(center, _TEXT_RECT);

				TPen.DashStyle = DashStyle.Solid;
				TPen.Color = Color.White;
				DrawLine(g, TPen, center.X, center.Y, nearP.X, nearP.Y);
				TPen.Color = Color.Black;
				DrawLine(g, TPen, center.X + 1, center.Y + 1, nearP.X + 1, nearP.Y + 1);
			}
			else if(_STAT == EVENT_STATUS.END && _P[1].X != -1 && _P[1].Y != -1)
			{
				// P1, P2
				TPen.DashStyle = DashStyle.Dot;
				// Dotted preview of the line while the end point follows the pointer, drawn in
				// white and then in black shifted by one pixel.
				TPen.Color = Color.White;
				DrawLine(g, TPen, _P[0].X, _P[0].Y, _P[1].X, _P[1].Y);
				TPen.Color = Color.Black;
				DrawLine(g, TPen, _P[0].X + 1, _P[0].Y + 1, _P[1].X + 1, _P[1].Y + 1);
			}

			drawFormat.Dispose();

			TBlackBrush.Dispose();
			TTextBrush.Dispose();

			TPen.Dispose();
			LPen.Dispose();
		}

		/// <summary>
		/// Turns the two endpoints into an integer length plus a unit and stores it in _TEXT for
		/// Draw.
		/// </summary>
		public  void CalcMeasure()
		{
			float fXPos;								// Pixel X position
			float fYPos;								// Pixel Y position
			float fXEnd;								// Pixel X end position
			float fYEnd; 		
			int distance;
			string unit;

			fXPos = _P[0].X;
			fYPos = _P[0].Y;

			fXEnd = _P[1].X;
			fYEnd = _P[1].Y;

            // If the spacing on either axis is zero or negative, the plain pixel length is shown
            // with the unit "--".
            if (PixelSpacing[0] <= 0 || PixelSpacing[1] <= 0)
			{
				distance = (int)(Math.Sqrt((double)((fXEnd - fXPos) * (fXEnd - fXPos) + (fYEnd - fYPos) * (fYEnd - fYPos))) + 0.5);
				unit = "--";
			}
			else
			{
				// PixelSpacing[1] scales X and PixelSpacing[0] scales Y, and adding 0.5 before the
				// int cast rounds to the nearest whole number. For example, (0,0) to (30,40) at
				// spacing 0.5 gives 15 and 20, so sqrt(625) = 25 and the label shows "25mm".
				// Without spacing, sqrt(2500) = 50 and the label shows "50--".
				distance = (int)(Math.Sqrt((double)((fXEnd - fXPos) * PixelSpacing[1] * 
					(fXEnd - fXPos) * PixelSpacing[1] + 
					(fYEnd - fYPos) * PixelSpacing[0] * 
					(fYEnd - fYPos) * PixelSpacing[0])) + 0.5);
				unit = "mm";
			}
			
			_TEXT = distance.ToString() + unit;
		}
	}
}
