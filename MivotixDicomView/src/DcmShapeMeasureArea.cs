/*
 * Measures an area on a DICOM image: the user draws a closed polygon, and a text label shows the
 * result. Mouse events drive a small state machine: the first press in START places one vertex,
 * and each later press in END appends another. In drag mode, MouseMove adds points along the
 * pointer path and MouseUp finishes the shape; in click mode, a double click finishes it. A shape
 * that the constructor loads from XML starts out complete. Once the shape is complete, Select
 * stores the part found by HitTestAll in _MODE, and MouseMove then shifts a vertex, the polygon or
 * the label by the pointer delta, calling CalcMeasure so that Draw shows the current text.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;

namespace Mivotix.Dicom.View
{
	public class DcmShapeMeasureArea : DcmShapeItem
	{
		public enum EVENT_STATUS { IDLE, START, END, COMPLETE };
		public enum SELECT_MODE { NONE, START, END, ALL, AREA, VERTEX, TEXT };		
		
		/// <summary>
		/// Drawing progress of the shape. It starts at START so that the first press places a
		/// vertex, and only COMPLETE allows editing and the full rendering with label and leader
		/// line.
		/// </summary>
		EVENT_STATUS
			_STAT = EVENT_STATUS.START;		
		/// <summary>
		/// Holds the part picked by the last Select, as returned by HitTestAll. NONE means the
		/// shape is not selected, and MouseMove uses this value to decide what to move.
		/// </summary>
		SELECT_MODE
			_MODE = SELECT_MODE.NONE;		
		/// <summary>
		/// Last pointer position in image coordinates, recorded by MouseDown on a finished shape.
		/// MouseMove subtracts it from the new position to get the drag delta and then replaces it.
		/// </summary>
		PointF
			_CUR = new PointF();			

		// Drag Draw
		bool
			_DRAG_DRAW;
		/// <summary>
		/// _DistancePolygon is compared with a squared distance, so in drag drawing a point is
		/// added only once the pointer is at least 32 image units (the square root of 1024) from
		/// the last added one. _SelectedIndex holds the vertex found by the last VERTEX hit.
		/// </summary>
		int
			_DistancePolygon = 1024,
			_SelectedIndex;
		/// <summary>
		/// The most recently appended vertex. Drag spacing is measured from it, and the label is
		/// placed relative to it when a double click completes the shape.
		/// </summary>
		PointF
			_LastAddPointF;

		/// <summary>
		/// _P starts with two points, but the first MouseDown replaces it. If DcmPutXML accepts the
		/// element, the shape counts as finished and interactive drawing is skipped.
		/// </summary>
		public  DcmShapeMeasureArea(Control parent, DcmViewImage dcmViewImage, System.Xml.XmlElement shape) : base(parent, dcmViewImage)
		{
			_P = new PointF[2];			
			_TEXT = "";								
			_TEXT_FONT = new Font("Courier New", 20.0f, FontStyle.Regular);
			_TEXT_COLOR = Color.White;
			_TEXT_RECT = new Rectangle();
			_TYPE = TypeMeasureArea;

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

		/// <summary>
		/// Returns IsComplete so the caller can tell whether this press finished the shape. A press
		/// on a shape that is already complete or idle only records the pointer for a later drag.
		/// </summary>
		public override bool MouseDown(MouseEventArgs e)
		{
			switch (_STAT)
			{
				case EVENT_STATUS.START:
					_LastAddPointF = PointToImage(e.X, e.Y);
					_P = new PointF[1];													// Drag 아니면 항상 1개의 배열을 유지한다.
					_P[0] = PointToImage(e.X, e.Y);
					_STAT = EVENT_STATUS.END;
					break;
				case EVENT_STATUS.END:
					if(!_DRAG_DRAW)
					{
						_LastAddPointF = PointToImage(e.X, e.Y);
						// Grows the array by one and copies the old points, so _P always holds
						// exactly the vertices placed so far.
						PointF[] temp = new PointF[_P.Length + 1];
						Array.Copy(_P, temp, _P.Length);
						_P = temp;
						_P[_P.Length - 1] = PointToImage(e.X, e.Y);
					}
						
					// By the time of a double click, this press's point has already been appended
					// unless drag drawing is on. The label is then placed 10 left of and 20 below
					// the last added vertex, the text is computed, and the whole shape is selected
					// so that its handles show.
					if (e.Clicks == 2)
					{
						_TEXT_RECT = new RectangleF(_LastAddPointF.X - 10, _LastAddPointF.Y + 20, 100, 25);
						this.CalcMeasure();										
						_STAT = EVENT_STATUS.COMPLETE;
						ShapeComplete();
						_MODE = SELECT_MODE.ALL;
					}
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
		/// Only hovering without the left button over a completed shape changes the cursor. When
		/// HitTestAll finds nothing, the current cursor is left unchanged.
		/// </summary>
		public override void ChangeCursor(MouseEventArgs e)
		{
			if(e.Button != MouseButtons.Left)
			{
                if (IsComplete())
                {
                    PointF xy = PointToImage(e.X, e.Y);
                    int nType = HitTestAll(xy, xy);
                    if (nType == (int)SELECT_MODE.AREA || nType == (int)SELECT_MODE.TEXT)
                    {
                        parent.Cursor = Cursors.SizeAll;
                    }
                    else if (nType == (int)SELECT_MODE.VERTEX)
                    {
                        parent.Cursor = Cursors.SizeNWSE;
                    }
                }
			}
		}

		/// <summary>
		/// Has two roles. On a finished shape it applies the delta since _CUR and returns true
		/// after a change. During drag drawing it appends points spaced by _DistancePolygon, and in
		/// that case it returns false.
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

				if(_MODE == SELECT_MODE.VERTEX)
				{
					// Only the vertex recorded by the last VERTEX hit moves, and the area is
					// recomputed because the polygon changed.
					_P[_SelectedIndex].X = _P[_SelectedIndex].X + dx;
					_P[_SelectedIndex].Y = _P[_SelectedIndex].Y + dy;
					this.CalcMeasure();							
					return true;
				}
				else if(_MODE == SELECT_MODE.AREA || _MODE == SELECT_MODE.ALL)
				{
					for(int i = 0; i < _P.Length; i++)
					{
						_P[i].X = _P[i].X + dx;
						_P[i].Y = _P[i].Y + dy;
					}
					// The whole shape takes its label along.
					if(_MODE == SELECT_MODE.ALL)
					{
						_TEXT_RECT.X = _TEXT_RECT.X + dx;
						_TEXT_RECT.Y = _TEXT_RECT.Y + dy;
					}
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
			}
			else if(e.Button == MouseButtons.Left && _STAT == EVENT_STATUS.END && _DRAG_DRAW)
			{
				// Both points are in image coordinates, as in DcmShapeDrawingPolygon.
				PointF point = PointToImage(e.X, e.Y);
				// Uses the squared distance, so no square root is taken. For example, a move of 20
				// in X and 30 in Y gives 400 + 900 = 1300, which passes 1024 and adds a point.
				float Distance = (_LastAddPointF.X - point.X)*(_LastAddPointF.X - point.X) + (_LastAddPointF.Y - point.Y)*(_LastAddPointF.Y - point.Y);
				if(Distance >= _DistancePolygon)
				{
					_LastAddPointF = PointToImage(e.X, e.Y);
					PointF[] temp = new PointF[_P.Length + 1];
					Array.Copy(_P, temp, _P.Length);
					_P = temp;
					_P[_P.Length - 1] = PointToImage(e.X, e.Y);
				}
			}

			return false;
		}

		public override bool MouseUp(MouseEventArgs e)
		{
			// In drag drawing, releasing the left button appends the release point and completes
			// the shape. Click drawing instead waits for a double click in MouseDown.
			if(_DRAG_DRAW && e.Button == MouseButtons.Left && _STAT == EVENT_STATUS.END )
			{
				_LastAddPointF = PointToImage(e.X, e.Y);
				PointF[] temp = new PointF[_P.Length + 1];
				Array.Copy(_P, temp, _P.Length);
				_P = temp;
				_P[_P.Length - 1] = PointToImage(e.X, e.Y);
				_STAT = EVENT_STATUS.COMPLETE;
				this.CalcMeasure();
			}

			return IsComplete();
		}

		/// <summary>
		/// ps and pe are image coordinates. If they are closer than 5 on both axes the input counts
		/// as a click; otherwise it counts as a rubber-band drag. A click tests vertices first,
		/// then every edge, then the label, then the polygon interior, so pressing on a vertex
		/// resolves to VERTEX rather than moving the whole area.
		/// </summary>
		public override int HitTestAll(PointF ps, PointF pe)
		{
			PointF pTep0 = PointToView(ps.X, ps.Y);
			PointF pTep1 = PointToView(pe.X, pe.Y);
			RectangleF _TEXT_RECT_TMP = new RectangleF(PointToView(_TEXT_RECT.X, _TEXT_RECT.Y), new SizeF(_TEXT_RECT.Width, _TEXT_RECT.Height));

			// Click
			if(Math.Abs(ps.X - pe.X) < 5 && Math.Abs(ps.Y - pe.Y) < 5)
			{
				// Vertex
				for (int i = 0; i < _P.Length; i++)
				{
					if (HitTest(ps, _P[i]) == true)
					{
						_SelectedIndex = i;
						return (int)SELECT_MODE.VERTEX;
					}
				}

				// Total Line
				for (int i = 0; i < _P.Length; i++)
				{
					// Wraps the index to 0 so that the closing edge, from the last vertex back to
					// the first, is also tested.
					int _NEXT_INDEX = ((i + 1) < _P.Length) ? (i + 1) : 0;
					if (HitTest(ps, _P[i], _P[_NEXT_INDEX]) == true)
					{
						return (int)SELECT_MODE.AREA;
					}
				}

				// Text
				if(_TEXT_RECT_TMP.Contains(pTep0) == true)
				{
					return (int)SELECT_MODE.TEXT;
				}

				// Inner
				if (HitTest(ps, _P) == true)
				{
					return (int)SELECT_MODE.AREA;
				}
			}
			// Drag
			else
			{
				// A drag selects the whole shape if any vertex lies inside the dragged rectangle
				// or any label corner lies inside the view-space rectangle spanned by the same two
				// points.
				RectangleF tempRC = SpanRect(ps, pe);
				RectangleF _TEXT_RECT_MG = SpanRect(pTep0, pTep1);

				for (int i = 0; i < _P.Length; i++)
				{
					if (tempRC.Contains(_P[i]) == true) return (int)SELECT_MODE.ALL;
				}

				if(_TEXT_RECT_MG.Contains(_TEXT_RECT_TMP.Left, _TEXT_RECT_TMP.Top) == true) return (int)SELECT_MODE.ALL;
				if(_TEXT_RECT_MG.Contains(_TEXT_RECT_TMP.Right, _TEXT_RECT_TMP.Top) == true) return (int)SELECT_MODE.ALL;
				if(_TEXT_RECT_MG.Contains(_TEXT_RECT_TMP.Left, _TEXT_RECT_TMP.Bottom) == true) return (int)SELECT_MODE.ALL;
				if(_TEXT_RECT_MG.Contains(_TEXT_RECT_TMP.Right, _TEXT_RECT_TMP.Bottom) == true) return (int)SELECT_MODE.ALL;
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

		/// <summary>
		/// Converts both points to image coordinates before hit testing and keeps the result in
		/// _MODE, which MouseMove and Draw read.
		/// </summary>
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
		/// Replaces the size of _TEXT_RECT with the measured text size on every paint, so label hit
		/// tests use the size from the last Draw.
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
				if(_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.AREA || _MODE == SELECT_MODE.VERTEX)
				{
					for (int i = 0; i < _P.Length; i++)
					{
						DrawShapeHandle(g, _P[i].X, _P[i].Y);
					}
				}

				if(_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.TEXT)
				{
					TPen.DashStyle = DashStyle.Solid;
					TPen.Color = Color.White;		
					// A selected label gets a white frame with white 10-pixel corner squares,
					// followed by a black frame and 8-pixel squares drawn one pixel inside them.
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

				// The text is drawn four times in black at offsets of 0 or 2 pixels, then once in
				// the text colour at offset 1, which gives it a dark outline.
				g.DrawString(_TEXT, _TEXT_FONT, TBlackBrush, _TEXT_RECT2.X, _TEXT_RECT2.Y, drawFormat);
				g.DrawString(_TEXT, _TEXT_FONT, TBlackBrush, _TEXT_RECT2.X + 2, _TEXT_RECT2.Y, drawFormat);
				g.DrawString(_TEXT, _TEXT_FONT, TBlackBrush, _TEXT_RECT2.X, _TEXT_RECT2.Y + 2, drawFormat);
				g.DrawString(_TEXT, _TEXT_FONT, TBlackBrush, _TEXT_RECT2.X + 2, _TEXT_RECT2.Y + 2, drawFormat);
				g.DrawString(_TEXT, _TEXT_FONT, TTextBrush, _TEXT_RECT2.X + 1, _TEXT_RECT2.Y + 1, drawFormat);
				TPen.DashStyle = DashStyle.Solid;				
				// The leader line runs from the vertex nearest the label's corner to the point of
				// the label nearest that vertex, in white with a black copy shifted one pixel.
				PointF nearP = NearestPointF(new PointF(_TEXT_RECT.X, _TEXT_RECT.Y), _P);
				PointF nearP2 = NearestPointF(nearP, _TEXT_RECT);

				TPen.Color = Color.White;
				DrawLine(g, TPen, nearP.X, nearP.Y, nearP2.X, nearP2.Y);
				TPen.Color = Color.Black;
				DrawLine(g, TPen, nearP.X + 1, nearP.Y + 1, nearP2.X + 1, nearP2.Y + 1);

				// P1, P2
				LPen.DashStyle = DashStyle.Solid;
				// Two vertices are drawn as a single line, and one vertex draws no outline.
				if (_P.Length == 2)
				{
					DrawLine(g, LPen, _P[0], _P[1]);
				}
				else if (_P.Length > 2)
				{
					DrawPolygon(g, LPen, _P);
				}
			}
			else if(_STAT == EVENT_STATUS.END)
			{
				// While drawing is in progress, a dotted preview is drawn in white and again in
				// black. The line copy is shifted by +1 pixel and the polygon copy by -1.
				TPen.DashStyle = DashStyle.Dot;
				if (_P.Length == 2)
				{
					TPen.Color = Color.White;
					DrawLine(g, TPen, _P[0].X, _P[0].Y, _P[1].X, _P[1].Y);
					TPen.Color = Color.Black;
					DrawLine(g, TPen, _P[0].X + 1, _P[0].Y + 1, _P[1].X + 1, _P[1].Y + 1);
				}
				else if (_P.Length > 2)
				{
					PointF[] TP = new PointF[_P.Length];

					for (int i = 0; i < _P.Length; i++)
					{
						TP[i].X = _P[i].X - 1;
						TP[i].Y = _P[i].Y - 1;
					}
					TPen.Color = Color.White;
					DrawPolygon(g, TPen, _P);
					TPen.Color = Color.Black;
					DrawPolygon(g, TPen, TP);
				}
			}

			drawFormat.Dispose();

			TBlackBrush.Dispose();
			TTextBrush.Dispose();

			TPen.Dispose();
			LPen.Dispose();
		}

        public void CalcMeasure()
        {
            // Passes PixelSpacing index 1 and then index 0, the order in which the distance tool
            // applies them to X and Y. CalcArea turns the vertices into the label text.
            _TEXT = CalcArea(_P, PixelSpacing[1], PixelSpacing[0]);
        }
	}
}
