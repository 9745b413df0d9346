/*
 * A line annotation drawn over an image view, built with two clicks and editable afterwards. The
 * constructor first tries to load the endpoints from the XML element; if DcmPutXML returns true
 * the shape is complete at once, otherwise it waits in START. The first MouseDown fixes the start
 * point, MouseMove previews the end point while in END, and the second MouseDown fixes it and
 * calls ShapeComplete. Once complete, Select records in _MODE which part was grabbed, and a
 * left-button MouseMove shifts that part by the pointer delta measured from _CUR, which MouseDown
 * seeds.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

//----------------------------------------------------------------------------
namespace Mivotix.Dicom.View
{
	//----------------------------------------------------------------------------
	/// <summary>
	///  クラスDcmShapeDrawingLine
	/// </summary>
	//----------------------------------------------------------------------------
	public class DcmShapeDrawingLine:DcmShapeItem
	{
		//-------------------------------------
		public enum SELECT_MODE {NONE,START,END,ALL,LINE};
		public enum EVENT_STATUS {IDLE,START,END,COMPLETE};
		/// <summary>
		/// Which part of the line is being edited, as chosen by Select; NONE means not selected.
		/// </summary>
		private SELECT_MODE _MODE;
		/// <summary>
		/// Creation state: START waits for the first click, END for the second, COMPLETE allows
		/// editing.
		/// </summary>
		private EVENT_STATUS _STAT;
		/// <summary>
		/// Last pointer position in image coordinates; each drag step moves the selected part by
		/// the difference from it.
		/// </summary>
		private PointF _CUR;
		//-------------------------------------
		public DcmShapeDrawingLine(System.Windows.Forms.Control parent,DcmViewImage dcmViewImage,XmlElement shape):base(parent,dcmViewImage)
		{
			this.parent = parent;
			_STAT = EVENT_STATUS.START;
			_MODE = SELECT_MODE.NONE;
			// _P[0] is the start and _P[1] the end point, both in image coordinates from
			// PointToImage.
			_P = new PointF[2];
			_TYPE = TypeDrawingLine;
			if (DcmPutXML(shape)) {
				_STAT = EVENT_STATUS.COMPLETE;
			}
		}
		//-------------------------------------
		/// <summary>形状が完成しているかどうか判定する</summary>
		public override bool IsComplete() 
		{
			if (_STAT != EVENT_STATUS.COMPLETE)
				return false;
			return true;
		}
		//-------------------------------------
		/// <summary>形状が選択中かどうか判定する</summary>
		public override bool IsSelect() 
		{
			if (_MODE == SELECT_MODE.NONE)
				return false;
			return true;
		}
		//-------------------------------------
		/// <summary>MouseDown</summary>
		public override bool MouseDown(MouseEventArgs e) 
		{
			switch (_STAT)
			{
				case EVENT_STATUS.START:
					_P[0] = PointToImage(e.X,e.Y);
					// (-1,-1) marks the end point as not placed yet, so Draw skips the preview
					// until MouseMove sets it.
					_P[1] = new PointF(-1,-1);
					_STAT = EVENT_STATUS.END;
					break;
				case EVENT_STATUS.END:
					//終点をシフトキーを押しながら決めると、x軸の水平線になる
					if ((win32.GetAsyncKeyState(win32.VK_SHIFT) & 0x8000) == 0x8000)
					{
						_P[1] = PointToImage(e.X,e.Y);
						// Example: start (10,20) and a shift-click at (50,35) give an end point of
						// (50,20).
						_P[1].Y = _P[0].Y;
					}
					else
					{
						_P[1] = PointToImage(e.X,e.Y);
					}
					_STAT = EVENT_STATUS.COMPLETE;
					ShapeComplete();
					break;
				case EVENT_STATUS.COMPLETE:
				case EVENT_STATUS.IDLE:
					// Stores the press position so the first drag step in MouseMove is measured
					// from where the button went down.
					_CUR = PointToImage(e.X,e.Y);
					break;
			}
			// Returns false after the first click and true after the second, and true for every
			// later press.
			return IsComplete();
		}
		//-------------------------------------
		/// <summary>マウスカーソル移動に伴いカーソル図形を変更する</summary>
		public override void ChangeCursor(MouseEventArgs e) 
		{
			// The same point is passed twice so HitTestAll takes its click branch; ALL and NONE
			// leave the cursor unchanged.
			if (e.Button != MouseButtons.Left && IsComplete())
			{
				PointF p = PointToImage(e.X,e.Y);
				int mode = HitTestAll(p,p);
				if (mode == (int)SELECT_MODE.LINE)
					parent.Cursor = Cursors.SizeAll;
				else if (mode == (int)SELECT_MODE.START || mode == (int)SELECT_MODE.END)
					parent.Cursor = Cursors.SizeNWSE;
			}
		}
		//-------------------------------------
		/// <summary>MouseMove</summary>
		public override bool MouseMove(MouseEventArgs e) 
		{
			if (e.Button == MouseButtons.Left && _STAT == EVENT_STATUS.COMPLETE)
			{
				PointF p = PointToImage(e.X,e.Y);
				// Example: _CUR (100,100) and the pointer now at (103,98) give mx=3, my=-2; _CUR
				// is then updated so the next step adds only its own movement.
				float mx = p.X - _CUR.X;
				float my = p.Y - _CUR.Y;
				_CUR = PointToImage(e.X,e.Y);
				// ALL comes from a rectangle selection and moves both endpoints, the same as
				// grabbing the line.
				if (_MODE == SELECT_MODE.LINE || _MODE == SELECT_MODE.ALL)
				{
					_P[0].X += mx;
					_P[0].Y += my;
					_P[1].X += mx;
					_P[1].Y += my;
					return true;
				}
				else if (_MODE == SELECT_MODE.START)
				{
					_P[0].X += mx;
					_P[0].Y += my;
					return true;
				}
				else if (_MODE == SELECT_MODE.END)
				{
					_P[1].X += mx;
					_P[1].Y += my;
					return true;
				}
			}
			else if (_STAT == EVENT_STATUS.END)
			{
				//終点をシフトキーを押しながら決めると、x軸の水平線になる
				if ((win32.GetAsyncKeyState(win32.VK_SHIFT) & 0x8000) == 0x8000)
				{
					_P[1] = PointToImage(e.X,e.Y);
					_P[1].Y = _P[0].Y;
					return true;
				}
				else
				{
					_P[1] = PointToImage(e.X,e.Y);
					return true;
				}
			}
			// False when nothing changed, for example a drag on a complete line with nothing
			// selected.
			return false;
		}
		//-------------------------------------
		/// <summary>MouseUp</summary>
		public override bool MouseUp(MouseEventArgs e) 
		{
			return IsComplete();
		}
		//-------------------------------------
		/// <summary>形状のハンドルをヒットしているかテストする</summary>
		public override int HitTestAll(PointF ps,PointF pe)
		{
			// Points closer than 5 units on both axes count as a click; endpoints are tested
			// before the line so a click near an end grabs that end instead of moving the whole
			// line.
			if (Math.Abs(ps.X - pe.X) < 5 && Math.Abs(ps.Y - pe.Y) < 5)
			{
				if (HitTest(ps,_P[0]))
					return (int)SELECT_MODE.START;
				if (HitTest(ps,_P[1]))
					return (int)SELECT_MODE.END;
				if (HitTest(ps,_P[0],_P[1]) == true)
					return (int)SELECT_MODE.LINE;
			}
			else
			{
				// Otherwise ps and pe span a rectangle, and either endpoint inside it selects the
				// whole line.
				RectangleF r = SpanRect(ps, pe);
				if (r.Contains(_P[0]))
					return (int)SELECT_MODE.ALL;
				if (r.Contains(_P[1]))
					return (int)SELECT_MODE.ALL;
			}
			return (int)SELECT_MODE.NONE;
		}
		//-------------------------------------
		/// <summary>形状をヒットしているかテストする</summary>
		public override bool IsHit(PointF ps,PointF pe)
		{
			if (HitTestAll(ps,pe) != (int)SELECT_MODE.NONE)
				return true;
			return false;
		}
		//-------------------------------------
		/// <summary>形状を選択する</summary>
		public override bool Select(PointF ps,PointF pe)
		{
			// Callers pass control coordinates; they are converted here because HitTestAll
			// compares against image-space points.
			ps = PointToImage(ps.X,ps.Y);
			pe = PointToImage(pe.X,pe.Y);
			//	SELECT_MODEを求める
			_MODE = (SELECT_MODE)HitTestAll(ps,pe);
			if (_MODE != SELECT_MODE.NONE)
				return true;
			//	returnで呼び出し元に返す
			return false;
		}
		//-------------------------------------
		/// <summary>形状の選択を解除する</summary>
		public override void UnSelect()
		{
			_MODE = SELECT_MODE.NONE;
		}
		//-------------------------------------
		/// <summary>形状を表示する</summary>
		public override void Draw(Graphics g,Rectangle dst,float zoom,PointF location) 
		{
			Pen sp = new Pen(Color.White,1);
			Pen _pen = new Pen(_LINE_COLOR,_LINE_WIDTH);
			Font drawFont = new Font("Courier New", 20, FontStyle.Regular);
			Brush drawBrush = new SolidBrush(Color.Black);
			Brush sdrawBrush = new SolidBrush(Color.White);
			StringFormat drawFormat = new StringFormat();
			if (_STAT == EVENT_STATUS.COMPLETE)
			{
				// Handles are drawn only while a part is selected.
				if (_MODE != SELECT_MODE.NONE)
				{
					DrawShapeHandle(g,_P[0]);
					DrawShapeHandle(g,_P[1]);
				}
				_pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
				DrawLine(g,_pen,_P[0],_P[1]);
			}
			else if (_STAT == EVENT_STATUS.END)
			{
				if (_P[1].X != -1 && _P[1].Y != -1)
				{
					// The preview is a dotted white line with a black copy shifted by one pixel,
					// so it stays visible over both light and dark pixels.
					sp.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
					sp.Color = Color.White;
					DrawLine(g,sp,_P[0].X,_P[0].Y,_P[1].X,_P[1].Y);
					sp.Color = Color.Black;
					DrawLine(g,sp,_P[0].X + 1 ,_P[0].Y + 1,_P[1].X + 1,_P[1].Y + 1);
				}
			}
			// Every GDI object created above is disposed on each call.
			drawFormat.Dispose();
			drawBrush.Dispose();
			sdrawBrush.Dispose();
			drawFont.Dispose();
			sp.Dispose();
			_pen.Dispose();
		}
	}
	//----------------------------------------------------------------------------
}
//----------------------------------------------------------------------------
