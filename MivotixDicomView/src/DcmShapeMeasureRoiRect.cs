/*
 * Implements an interactive rectangular region-of-interest measurement drawn over a DICOM image,
 * with a label of pixel statistics and area. Two mouse clicks define the rectangle through a START
 * to END to COMPLETE status, and between clicks the second corner follows the pointer. Once
 * complete, HitTestAll picks a handle, interior or label under the pointer; Select stores that
 * choice, and MouseMove drags the matching coordinates by incremental offsets from _CUR. Every
 * geometry change calls CalcMeasure to rebuild _TEXT, which Draw renders beside the rectangle with
 * a leader line.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

using System.Xml;




namespace Mivotix.Dicom.View
{
	/// <summary>
	/// DcmShapeMeasureRoiRect의 요약 설명입니다.
	/// </summary>
	public class DcmShapeMeasureRoiRect : DcmShapeItem
	{

		/// <summary>
		/// Part of the shape that a hit test found under the pointer. HitTestAll returns these
		/// values as ints, and Select casts them back, so the numbers must stay valid members.
		/// NONE=0 means not selected. CIRCLE is the rectangle interior, which moves the whole
		/// shape. ALL comes only from band selection.
		/// </summary>
		public enum SELECT_MODE
		{
			NONE=0,
			LT,
			RT,
			LB,
			RB,
			TC,
			BC,
			LC,
			RC,
			ALL,
			CIRCLE,
			TEXT
		};

		/// <summary>
		/// Creation progress. START waits for the first corner click, END waits for the second, and
		/// COMPLETE allows editing. MouseDown handles IDLE the same way as COMPLETE.
		/// </summary>
		public enum EVENT_STATUS
		{
			IDLE=0,
			START,
			END,
			COMPLETE
		};
		
		/// <summary>
		/// Starts at START so a new shape waits for two clicks, unless the constructor restores it
		/// from XML as COMPLETE.
		/// </summary>
		private EVENT_STATUS _STAT = EVENT_STATUS.START;
		SELECT_MODE _MODE = SELECT_MODE.NONE;

		/// <summary>
		/// Last pointer position in image coordinates, used as the drag anchor. MouseDown sets it
		/// and each drag step in MouseMove refreshes it.
		/// </summary>
		PointF _CUR = new PointF();
	
		
		/// <summary>
		/// Sets up two corner slots, label font and colours, and an empty label box before trying
		/// to restore saved geometry from the XML element.
		/// </summary>
		public DcmShapeMeasureRoiRect(Control parent,DcmViewImage dcmViewImage,XmlElement shape) : base(parent,dcmViewImage)
		{
			_TYPE = TypeMeasureRoiRect;
			_P = new PointF[2];

			_TEXT_FONT = new Font("Courier New", 20, FontStyle.Regular);
			_TEXT_COLOR = Color.White;
			_TEXT_RECT = new RectangleF(0, 0, 0, 0);
			_ANGLE = 0;
			_LINE_COLOR = System.Drawing.Color.Orange;


			// A successful restore skips the two-click creation, so the shape can be selected and
			// edited at once.
			if(DcmPutXML(shape))
			{
				_STAT=EVENT_STATUS.COMPLETE;
			}
		}

		public override bool IsComplete()
		{
			if(_STAT != EVENT_STATUS.COMPLETE)
			{
				return false;
			}
			return true;
		}

		public override bool IsSelect()
		{
			if(_MODE == SELECT_MODE.NONE)
			{
                return false;
			}
			return true;
		}

		/// <summary>
		/// Advances creation on each click. In COMPLETE or IDLE it only records the anchor for a
		/// following drag. The returned value tells the caller whether the shape is finished.
		/// </summary>
		public override bool MouseDown(MouseEventArgs e)
		{
			switch(_STAT)
			{
				case EVENT_STATUS.START:
				_P[0] = PointToImage(e.X,e.Y);
				// A placeholder of (-1,-1) marks the second corner as not placed yet, so Draw
				// shows no preview until the first MouseMove fills it.
				_P[1] = new PointF(-1,-1);
				_STAT = EVENT_STATUS.END;
				break;
				case EVENT_STATUS.END:
					_P[1] = PointToImage(e.X,e.Y);	
					SortCorners();
					RectangleF rect = new RectangleF(_P[0].X, _P[0].Y, _P[1].X-_P[0].X, _P[1].Y-_P[0].Y);
					// Places the label left of and below the rectangle in image units. For
					// example, Left 200 and Bottom 300 give a box at (100,400) sized 100x25, until
					// Draw replaces the size with the measured text size.
					_TEXT_RECT = new RectangleF(rect.Left-100,rect.Bottom+100, 100,25);
					CalcMeasure();
					_STAT = EVENT_STATUS.COMPLETE;
					ShapeComplete();	
					break;

				case EVENT_STATUS.COMPLETE:
				case EVENT_STATUS.IDLE:
					// Only stores the press point. The actual move happens in MouseMove, based on
					// the mode chosen earlier by Select.
					_CUR = PointToImage(e.X,e.Y);
					break;
			}
			return IsComplete();
		}
		/// <summary>
		/// Hover feedback only, when the left button is up and the shape is complete. Corners use
		/// diagonal arrows, edge midpoints use vertical or horizontal arrows, and the interior or
		/// label uses a move cursor.
		/// </summary>
		public override void ChangeCursor(MouseEventArgs e)
		{
			if(e.Button != MouseButtons.Left)
			{
				if(IsComplete())
				{
					PointF p = PointToImage(e.X,e.Y);
					// Passes the same image point twice, so HitTestAll takes its single-click
					// branch.
					switch(HitTestAll(p,p))
					{
						case (int)SELECT_MODE.LT :
							parent.Cursor = Cursors.SizeNWSE;	//-60
							break;
					
						case (int)SELECT_MODE.RT :
							parent.Cursor = Cursors.SizeNESW;//  /
							break;

						case (int)SELECT_MODE.LB :
							parent.Cursor = Cursors.SizeNESW;//  /
							break;

						case (int)SELECT_MODE.RB :
							parent.Cursor = Cursors.SizeNWSE;	//-60	
							break;

						case (int)SELECT_MODE.TC :
							parent.Cursor = Cursors.SizeNS;		//::
							break;

						case (int)SELECT_MODE.BC :
							parent.Cursor = Cursors.SizeNS;		//::
							break;

						case (int)SELECT_MODE.LC :
							parent.Cursor = Cursors.SizeWE;		//--
							break;

						case (int)SELECT_MODE.RC :
							parent.Cursor = Cursors.SizeWE;		//--
							break;

						case (int)SELECT_MODE.CIRCLE :
							parent.Cursor = Cursors.SizeAll;		//OK
							break;
						case (int)SELECT_MODE.TEXT:
							parent.Cursor = Cursors.SizeAll;		//OK
							break;
					}
				}
			}
		}

		/// <summary>
		/// Handles two cases. A left-button drag of a complete, selected shape moves the
		/// coordinates the mode names. In END status, the second corner tracks the pointer as a
		/// live preview with updated statistics. It returns true when something changed and the
		/// view should repaint.
		/// </summary>
		public override bool MouseMove(MouseEventArgs e)
		{
			// A pointer anchor of -1 on either axis is treated as no anchor, and nothing moves.
			if(_CUR.X == -1 || _CUR.Y == -1)
			{
				return IsComplete();
			}

			if (e.Button == MouseButtons.Left && _STAT == EVENT_STATUS.COMPLETE)
			{
				PointF p = PointToImage(e.X,e.Y);
                // The offset is relative to the previous event, not to the press. With _CUR
                // (10,10) and pointer (13,8), the offset is (3,-2), and _CUR then becomes (13,8)
                // for the next step.
                float offsetX = p.X  - _CUR.X;
				float offsetY= p.Y - _CUR.Y;
	            _CUR = PointToImage(e.X,e.Y);	
				
				switch(_MODE)
				{
					case SELECT_MODE.LT:
						_P[0].X += offsetX;
						_P[0].Y += offsetY;
                        CalcMeasure();
						return true;
					// The rectangle's Left and Top come from _P[0], and its Right and Bottom come
					// from _P[1]. So a right-top drag changes _P[1].X and _P[0].Y, and the other
					// corners follow the same pattern.
					case SELECT_MODE.RT:
						_P[1].X += offsetX;
						_P[0].Y += offsetY;
                        CalcMeasure();
						return true;
					case SELECT_MODE.LB:
						_P[0].X += offsetX;
						_P[1].Y += offsetY;
                        CalcMeasure();
						return true;
					case SELECT_MODE.RB:
						_P[1].X += offsetX;
						_P[1].Y += offsetY;
                        CalcMeasure();
						return true;
					case SELECT_MODE.TC:
						_P[0].Y += offsetY;
                        CalcMeasure();
						return true;	
					case SELECT_MODE.BC:
						_P[1].Y += offsetY;
                        CalcMeasure();
						return true;
					case SELECT_MODE.LC:
						_P[0].X += offsetX;
						CalcMeasure();
						return true;
					case SELECT_MODE.RC:
						_P[1].X += offsetX;
						CalcMeasure();
                        return true;
                    // The interior hit moves both stored corners by the same offset, translating
                    // the rectangle without resizing it.
                    case SELECT_MODE.CIRCLE:
						_P[0].X += offsetX;
						_P[0].Y += offsetY;
						_P[1].X += offsetX;
						_P[1].Y += offsetY;
						CalcMeasure();
						return true;	

					// Moving the label only shifts _TEXT_RECT. The statistics are recomputed
					// although the rectangle is unchanged.
					case SELECT_MODE.TEXT:
						_TEXT_RECT.X += offsetX;
						_TEXT_RECT.Y += offsetY;
                        CalcMeasure();
						return true;
				}
			}
			else if (_STAT == EVENT_STATUS.END)
			{					
				// The second corner follows the pointer before the click that completes the shape.
				// CalcMeasure runs on this unsorted rectangle on every move.
				_P[1] = PointToImage(e.X,e.Y);		 
				CalcMeasure();
				return true;
			}
			// Reached for modes with no drag case, such as ALL or NONE, and for moves outside a
			// left-button drag of a complete shape.
			return false;
		}

		
		/// <summary>
		/// A release changes nothing, because creation is click-driven and drags act on each move.
		/// </summary>
		public override bool MouseUp(MouseEventArgs e)
		{
		
			return IsComplete();
		}

		
		/// <summary>
		/// Classifies what lies under a point or inside a band, with ps and pe in image
		/// coordinates. The eight handle points are computed in image space, while the label box is
		/// placed in view space and compared with the converted org point.
		/// </summary>
		public override int HitTestAll(PointF ps,PointF pe)
		{	
			PointF org = PointToView(ps.X,ps.Y);
			PointF dst = PointToView(pe.X,pe.Y);
							
			//texrect
			RectangleF textrect = new RectangleF(PointToView(_TEXT_RECT.X,_TEXT_RECT.Y),new SizeF(_TEXT_RECT.Width,_TEXT_RECT.Height));
			
			// RectangleF.Left and Top equal _P[0], and Right and Bottom equal _P[1] whatever the
			// sign of the width, so the handles sit exactly on the stored coordinates.
			RectangleF rect = new RectangleF(_P[0].X, _P[0].Y, _P[1].X-_P[0].X, _P[1].Y-_P[0].Y);
			
			
			PointF POINT_TOP	= CenterOfLine(new PointF(rect.Left,rect.Top),new PointF(rect.Right,rect.Top));
            PointF POINT_BOTTOM = CenterOfLine(new PointF(rect.Left,rect.Bottom),new PointF(rect.Right,rect.Bottom));
			PointF POINT_LEFT = CenterOfLine(new PointF(rect.Left,rect.Top),new PointF(rect.Left,rect.Bottom));
			PointF POINT_RIGHT = CenterOfLine(new PointF(rect.Right,rect.Top),new PointF(rect.Right,rect.Bottom));		
			PointF POINT_LT = new PointF(rect.Left,rect.Top);
			PointF POINT_RT =  new PointF(rect.Right,rect.Top);
			PointF POINT_LB=  new PointF(rect.Left,rect.Bottom);
			PointF POINT_RB=  new PointF(rect.Right,rect.Bottom);


			// Endpoints closer than 5 image units on both axes count as a click. Order sets
			// priority: corners first, then edge midpoints, then the interior, then the label. On
			// a tiny rectangle, a corner therefore wins over a midpoint that is also within reach.
			if(Math.Abs(ps.X - pe.X)<5 && Math.Abs(ps.Y - pe.Y)<5 )
			{
				if(HitTest(ps,POINT_LT))
				{
                    return (int)SELECT_MODE.LT;
				}
				if(HitTest(ps,POINT_RT))
				{
					return (int)SELECT_MODE.RT;
				}
				if(HitTest(ps,POINT_LB))
				{
					return (int)SELECT_MODE.LB;
				}
				if(HitTest(ps,POINT_RB))
				{
					return (int)SELECT_MODE.RB;
				}

				if(HitTest(ps,POINT_TOP))
				{
					return (int)SELECT_MODE.TC;
				}

				if(HitTest(ps,POINT_BOTTOM))
				{
					return (int)SELECT_MODE.BC;
				}

				if(HitTest(ps,POINT_LEFT))
				{
					return (int)SELECT_MODE.LC;
				}
				if(HitTest(ps,POINT_RIGHT))
				{
					return (int)SELECT_MODE.RC;
				}
				// Checked after every handle, so a click near a handle resizes rather than moves.
				if(SpanRect(_P[0], _P[1]).Contains(ps))
				{
					return (int)SELECT_MODE.CIRCLE;
				}
				// Last, so a label lying over the rectangle is only picked outside the rectangle
				// area.
				if(textrect.Contains(org))
				{
					return (int)SELECT_MODE.TEXT;
				}
			}
			else
			{
				// For a band selection, the whole shape is selected if the band contains any of
				// the eight handle points, in whichever direction the band was dragged.
				RectangleF rect2 = SpanRect(ps, pe);

				if(rect2.Contains(new PointF(rect.Left,rect.Top)))
				{
					return (int)SELECT_MODE.ALL;
				}
				if(rect2.Contains(new PointF(rect.Right,rect.Top)))
				{
					return (int)SELECT_MODE.ALL;
				}
				if(rect2.Contains(new PointF(rect.Left,rect.Bottom)))
				{
					return (int)SELECT_MODE.ALL;
				}
				if(rect2.Contains(new PointF(rect.Right,rect.Bottom)))
				{
					return (int)SELECT_MODE.ALL;
				}

				if(rect2.Contains(POINT_TOP))
				{
					return (int)SELECT_MODE.ALL;
				}

				if(rect2.Contains(POINT_BOTTOM))
				{
					return (int)SELECT_MODE.ALL;
				}

				if(rect2.Contains(POINT_LEFT))
				{
					return (int)SELECT_MODE.ALL;
				}
				if(rect2.Contains(POINT_RIGHT))
				{
					return (int)SELECT_MODE.ALL;
				}
			}
			return (int)SELECT_MODE.NONE;
		}
		/// <summary>
		/// Passes points straight through, so callers must give image coordinates, unlike Select,
		/// which converts from view coordinates first.
		/// </summary>
		public override bool IsHit(PointF ps,PointF pe)
		{
			if(HitTestAll(ps,pe) != (int)SELECT_MODE.NONE)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Converts the view points to image space and stores the hit as the mode that MouseMove
		/// and Draw use afterwards. A miss sets NONE, which clears any earlier selection.
		/// </summary>
		public override bool Select(PointF ps,PointF pe)
		{
			ps = PointToImage(ps.X,ps.Y);
			pe= PointToImage(pe.X,pe.Y);
			_MODE = (SELECT_MODE)HitTestAll(ps,pe);

			if(_MODE != SELECT_MODE.NONE)
			{
				return true;
			}
			return false;
		}

		public override void UnSelect()
		{
			_MODE = SELECT_MODE.NONE;
		}
		/// <summary>
		/// Paints the finished rectangle, its handles when selected, the outlined label and a
		/// leader line. During creation it paints only a dotted preview. GDI objects are created on
		/// each call.
		/// </summary>
		public override void Draw(Graphics g, Rectangle dst,float zoom, PointF location)
		{
			Pen p = new Pen(Color.White, 1);	//	rect line
			Pen bp = new Pen(_LINE_COLOR, _LINE_WIDTH);	//	rect line
			Font myFont = new Font("Courier New", 20, FontStyle.Regular);
			Brush backbrush = new SolidBrush(Color.Black);
			Brush textbrush = new SolidBrush(Color.White);
			Brush brush = new SolidBrush(Color.Orange);
			StringFormat strFormat = new StringFormat();
			RectangleF rect;
			PointF topLeft		= PointToView(_P[0].X,_P[0].Y);
			PointF bottomRight	= PointToView(_P[1].X,_P[1].Y);
			// Stores the measured text size, truncated to whole pixels, into _TEXT_RECT so hit
			// testing uses the size of the last drawn label.
			SizeF s = g.MeasureString(_TEXT, _TEXT_FONT);
			_TEXT_RECT.Width = (int)s.Width;
			_TEXT_RECT.Height = (int)s.Height;
			RectangleF textRect = new RectangleF(PointToView(_TEXT_RECT.X,_TEXT_RECT.Y),s);

			
			if(_STAT == EVENT_STATUS.COMPLETE)
			{
				rect = SpanRect(topLeft, bottomRight);
				bp.DashStyle = DashStyle.Solid;

				// Anti-aliasing applies only to the main outline, and the previous modes are
				// restored so handles and text keep crisp one-pixel edges.
				SmoothingMode oldSmoothingMode = g.SmoothingMode;				
				PixelOffsetMode oldPixelOffsetMode = g.PixelOffsetMode;
				g.SmoothingMode = SmoothingMode.HighQuality;
				g.PixelOffsetMode = PixelOffsetMode.HighQuality;

				g.DrawRectangle(bp, rect.X, rect.Y, rect.Width,rect.Height);

				
				g.SmoothingMode = oldSmoothingMode;
				g.PixelOffsetMode = oldPixelOffsetMode;
				
				PointF POINT_TOP;
				PointF POINT_BOTTOM;
				PointF POINT_LEFT;
				PointF POINT_RIGHT;


				// Each of the eight handles is a white 10x10 square with a black 8x8 square
				// inside, centred on the point so it shows against any image.
				if(_MODE != SELECT_MODE.NONE)
				{	//	cnt Point
					POINT_TOP = CenterOfLine(new PointF(rect.Left,rect.Top),new PointF(rect.Right,rect.Top));
					POINT_BOTTOM = CenterOfLine(new PointF(rect.Left,rect.Bottom),new PointF(rect.Right,rect.Bottom));
					POINT_LEFT = CenterOfLine(new PointF(rect.Left,rect.Top),new PointF(rect.Left,rect.Bottom));
					POINT_RIGHT = CenterOfLine(new PointF(rect.Right,rect.Top),new PointF(rect.Right,rect.Bottom));

					p.Color = Color.White;
					g.DrawRectangle(p,rect.Left-5,rect.Top -5, 10, 10);
					g.DrawRectangle(p,rect.Right-5,rect.Top -5, 10, 10);
					g.DrawRectangle(p,rect.Left-5,rect.Bottom -5, 10, 10);
					g.DrawRectangle(p,rect.Right-5,rect.Bottom -5, 10, 10);

					g.DrawRectangle(p,POINT_TOP.X -5,POINT_TOP.Y -5, 10, 10);
					g.DrawRectangle(p,POINT_BOTTOM.X -5,POINT_BOTTOM.Y -5, 10, 10);
					g.DrawRectangle(p,POINT_LEFT.X -5,POINT_LEFT.Y -5, 10, 10);
					g.DrawRectangle(p,POINT_RIGHT.X -5,POINT_RIGHT.Y -5, 10, 10);


					p.Color = Color.Black;
					g.DrawRectangle(p,rect.Left-4,rect.Top -4, 8, 8);
					g.DrawRectangle(p,rect.Right-4,rect.Top -4, 8, 8);
					g.DrawRectangle(p,rect.Left-4,rect.Bottom -4, 8, 8);
					g.DrawRectangle(p,rect.Right-4,rect.Bottom -4, 8, 8);

					g.DrawRectangle(p,POINT_TOP.X-4,POINT_TOP.Y -4, 8, 8);
					g.DrawRectangle(p,POINT_BOTTOM.X-4,POINT_BOTTOM.Y -4, 8, 8);
					g.DrawRectangle(p,POINT_LEFT.X-4,POINT_LEFT.Y -4, 8, 8);
					g.DrawRectangle(p,POINT_RIGHT.X-4,POINT_RIGHT.Y -4, 8, 8);

					
					// Label handles and the label box appear only when the label itself is
					// selected or the whole shape was band-selected.
					if(_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.TEXT )
					{ //	txt cnt 	
						p.DashStyle = DashStyle.Solid;
						p.Color = Color.White;
						g.DrawRectangle(p,textRect.Left-5,textRect.Top -5, 10, 10);
						g.DrawRectangle(p,textRect.Right-5,textRect.Top -5, 10, 10);
						g.DrawRectangle(p,textRect.Left-5,textRect.Bottom -5, 10, 10);
						g.DrawRectangle(p,textRect.Right-5,textRect.Bottom -5, 10, 10);
						g.DrawRectangle(p,textRect.X,textRect.Y,textRect.Width,textRect.Height);

						p.Color = Color.Black;
						g.DrawRectangle(p,textRect.Left-4,textRect.Top -4, 8, 8);
						g.DrawRectangle(p,textRect.Right-4,textRect.Top -4, 8, 8);
						g.DrawRectangle(p,textRect.Left-4,textRect.Bottom -4, 8, 8);
						g.DrawRectangle(p,textRect.Right-4,textRect.Bottom -4, 8, 8);
						g.DrawRectangle(p,textRect.X+1,textRect.Y+1,textRect.Width -2 ,textRect.Height -2);
					}
				}
				// Black copies offset by 0 or 2 pixels on each axis, under a white copy at +1,
				// give the text a dark outline.
				g.DrawString(_TEXT, _TEXT_FONT, backbrush, textRect.X, textRect.Y, strFormat);
				g.DrawString(_TEXT, _TEXT_FONT, backbrush, textRect.X+2, textRect.Y, strFormat);
				g.DrawString(_TEXT, _TEXT_FONT, backbrush, textRect.X, textRect.Y+2, strFormat);
				g.DrawString(_TEXT, _TEXT_FONT, backbrush, textRect.X+2, textRect.Y+2, strFormat);
				g.DrawString(_TEXT, _TEXT_FONT, textbrush, textRect.X+1, textRect.Y+1, strFormat);


				p.DashStyle = DashStyle.Solid;
				 PointF ps = NearestPointF(new PointF(_TEXT_RECT.X,_TEXT_RECT.Y), rect);
				 PointF pe = NearestPointF(ps, _TEXT_RECT);

				rect = new RectangleF(_P[0].X , _P[0].Y , _P[1].X - _P[0].X , _P[1].Y - _P[0].Y );
				 // The leader starts at the rectangle centre. For example, _P[0] (10,20) and _P[1]
				 // (50,60) give (30,40), and the line runs to the nearest point of the label box.
				 ps =  new PointF(rect.X +rect.Width /2 ,rect.Y +rect.Height /2);
				 pe = NearestPointF(ps, _TEXT_RECT);
		
				p.Color = Color.White;
				// A white line with a black copy shifted one pixel keeps the leader visible on
				// light and dark areas.
				DrawLine(g,p,ps.X , ps.Y ,pe.X,pe.Y);
				p.Color = Color.Black;
				DrawLine(g,p,(ps.X +1) , (ps.Y +1) ,(pe.X + 1) ,(pe.Y + 1) );
			}
			else if (_STAT == EVENT_STATUS.END && _P[1].X != -1 && _P[1].Y != -1)
			{
				// Shows a dotted white outline with a black one inset by a pixel while the second
				// corner is still being placed.
				rect = SpanRect(topLeft, bottomRight);
				p.DashStyle = DashStyle.Dot;
				p.Color = Color.White;
				g.DrawRectangle(p,rect.X,rect.Y,rect.Width,rect.Height);
				p.Color = Color.Black;
				g.DrawRectangle(p,rect.X+1,rect.Y+1,rect.Width -2 ,rect.Height -2);
			}
	
			strFormat.Dispose();
			backbrush.Dispose();
			textbrush.Dispose();
			myFont.Dispose();
			p.Dispose();
			bp.Dispose();
		}

		/// <summary>
		/// Turns the rectangle into a label of ROI statistics. The corners are truncated to whole
		/// pixels, for example (10.7, 20.2, 30.9, 40.5) becomes (10, 20, 30, 40). The method reads
		/// the current frame's image data.
		/// </summary>
		public void CalcMeasure()
		{			
			RectangleF rect = new RectangleF(_P[0].X, _P[0].Y, _P[1].X-_P[0].X, _P[1].Y-_P[0].Y);

			DcmDataImage di = dcmViewImage.GetImageData();
			Hashtable ht = DcmShapeMeasureROI.ROI(dcmViewImage.globalInfo, di, dcmViewImage.FramesIndex, (int)rect.Left, (int)rect.Top, (int)rect.Width, (int)rect.Height, false );
			// With no result the previous label text stays as it was.
			if(ht==null)return;
			// Ave and SD are formatted to two decimals, while Max and Min are printed as returned.
			// The area comes from CalcArea with PixelSpacing[1] passed before PixelSpacing[0].
			_TEXT = 
					"Ave:"+ String.Format("{0:F2}", ht["Ave"] )+
					"\r\nMax:" + ht["Max"] + 
					" Min:" +ht["Min"] +
					" SD:" + String.Format("{0:F2}",ht["SD"]) +
					"\r\nAreas:"+CalcArea(rect,PixelSpacing[1],PixelSpacing[0]);
		}
	}
}
