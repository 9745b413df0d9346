/*
 * Draws a ratio measurement from four vertical lines placed over an image and shows it as a
 * movable text label. Each click in MouseDown places the next line through the states LINE1 to
 * LINE4, and the fourth click positions the label, computes its text with CalcMeasure and reports
 * completion. Points are kept in image coordinates and converted to view coordinates for drawing
 * and label hit tests. Select stores the HitTestAll code as the selection mode, and MouseMove then
 * shifts the selected line, the label or everything by the mouse delta, recomputing the ratio each
 * time.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;
//----------------------------------------------------------------------
//----------------------------------------------------------------------
namespace Mivotix.Dicom.View {
//----------------------------------------------------------------------
//----------------------------------------------------------------------
public class DcmShapeMeasureCTR : DcmShapeItem {
	/// <summary>
	/// Loads the shape through DcmPutXML; on success it is complete at once, otherwise _STAT keeps
	/// its initial LINE1 and the lines are placed by clicking.
	/// </summary>
	public DcmShapeMeasureCTR(Control parent, DcmViewImage dcmViewImage, XmlElement shape)
	: base(parent, dcmViewImage) {
		_P = new PointF[8];
		_TEXT = "";
		_TEXT_FONT = new Font("Courier New", 20f, FontStyle.Regular);
		_TEXT_COLOR = Color.White;
		_TEXT_RECT = RectangleF.Empty;
		_TYPE = TypeMeasureCTR;
		if ( this.DcmPutXML(shape) ) _STAT = EVENT_STATUS.COMPLETE;
	}
	//------------------------------------------------------------------
	public override bool IsComplete() {
		if (_STAT != EVENT_STATUS.COMPLETE) return false;
		return true;
	}
	//------------------------------------------------------------------
	public override bool IsSelect() {
		if (_MODE == SELECT_MODE.NONE) return false;
		return true;
	}
	//------------------------------------------------------------------
	public override bool MouseDown(MouseEventArgs e) {
		switch (_STAT) {
		case EVENT_STATUS.LINE1: {
			// Only the click X is used: each line is vertical, running from 20 units inside the
			// top of DrawingArea to 20 inside its bottom, converted to image coordinates.
			_P[0] = this.PointToImage(e.X, DrawingArea.Y+20);
			_P[1] = this.PointToImage(e.X, DrawingArea.Y+DrawingArea.Height-20);
			_STAT = EVENT_STATUS.LINE2;
			break;
		}
		case EVENT_STATUS.LINE2: {
			_P[2] = this.PointToImage(e.X, DrawingArea.Y+20);
			_P[3] = this.PointToImage(e.X, DrawingArea.Y+DrawingArea.Height-20);
			_STAT = EVENT_STATUS.LINE3;
			break;
		}
		case EVENT_STATUS.LINE3: {
			_P[4] = this.PointToImage(e.X, DrawingArea.Y+20);
			_P[5] = this.PointToImage(e.X, DrawingArea.Y+DrawingArea.Height-20);
			_STAT = EVENT_STATUS.LINE4;
			break;
		}
		case EVENT_STATUS.LINE4: {
			_P[6] = this.PointToImage(e.X, DrawingArea.Y+20);
			_P[7] = this.PointToImage(e.X, DrawingArea.Y+DrawingArea.Height-20);
			_STAT = EVENT_STATUS.COMPLETE;
			// The label starts centred near the bottom of the drawing area, kept in image
			// coordinates like the lines. Its width and height are replaced on every Draw by the
			// measured text size.
			_TEXT_RECT = new RectangleF(this.PointToImage((DrawingArea.Width-100)/2, DrawingArea.Height-40), new SizeF(100, 25));
			// Computes the label text now that all four X positions are set.
			CalcMeasure();
			ShapeComplete();
			break;
		}
		case EVENT_STATUS.IDLE:
		case EVENT_STATUS.COMPLETE:
			// Records the press point as the origin for the drag deltas taken in MouseMove.
			_CUR = this.PointToImage(e.X, e.Y);
			break;
		}
		return this.IsComplete();
	}
	//------------------------------------------------------------------
	public override void ChangeCursor(MouseEventArgs e) {
		// The cursor changes only while hovering without the left button over a complete shape;
		// codes 0 and 1 leave it as it is.
		if (e.Button != MouseButtons.Left && this.IsComplete()) {
			PointF p = this.PointToImage(e.X, e.Y);
			int result = this.HitTestAll(p, p);
			if (result == 6)
				parent.Cursor = Cursors.SizeAll;
			else if (result == 2 || result == 3 || result == 4 || result == 5)
				parent.Cursor = Cursors.SizeWE;
		}
	}
	//------------------------------------------------------------------
	public override bool MouseMove(MouseEventArgs e) {
		if (e.Button == MouseButtons.Left && _STAT == EVENT_STATUS.COMPLETE) {
			PointF CUR = PointToImage(e.X, e.Y);
			// Deltas are in image units and measured from the previous move event, since _CUR is
			// reset on every call.
			float dx = CUR.X - _CUR.X;
			float dy = CUR.Y - _CUR.Y;
			_CUR = this.PointToImage(e.X, e.Y);
			// With ALL selected, execution falls through every block so all lines and the label
			// move together; a single selection returns after its own block. Lines move only along
			// X, so they stay vertical.
			if (_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.LINE1) {
				_P[0].X += dx;
				_P[1].X += dx;
				CalcMeasure();
				if (_MODE != SELECT_MODE.ALL) return true;
			}
			if (_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.LINE2) {
				_P[2].X += dx;
				_P[3].X += dx;
				CalcMeasure();
				if (_MODE != SELECT_MODE.ALL) return true;
			}
			if (_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.LINE3) {
				_P[4].X += dx;
				_P[5].X += dx;
				CalcMeasure();
				if (_MODE != SELECT_MODE.ALL) return true;
			}
			if (_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.LINE4) {
				_P[6].X += dx;
				_P[7].X += dx;
				CalcMeasure();
				if (_MODE != SELECT_MODE.ALL) return true;
			}
			if (_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.TEXT) {
				_TEXT_RECT.X += dx;
				_TEXT_RECT.Y += dy;
				CalcMeasure();
				return true;
			}
		}
		return false;
	}
	//------------------------------------------------------------------
	public override bool MouseUp(MouseEventArgs e) {
		return this.IsComplete();
	}
	//------------------------------------------------------------------
	public override int HitTestAll(PointF ps, PointF pe) {
		PointF S = this.PointToView(ps.X, ps.Y);
		PointF E = this.PointToView(pe.X, pe.Y);
		RectangleF trect = new RectangleF(
			this.PointToView(_TEXT_RECT.X, _TEXT_RECT.Y),
			new SizeF(_TEXT_RECT.Width, _TEXT_RECT.Height)
		);
		// A span under 5 units on both axes counts as a click: endpoints are tried before line
		// bodies and the label last, so a line endpoint lying inside the label wins over the
		// label.
		if (Math.Abs(ps.X-pe.X) < 5 && Math.Abs(ps.Y-pe.Y) < 5) {
			if (HitTest(ps, _P[0])) return 2;
			if (HitTest(ps, _P[1])) return 2;
			if (HitTest(ps, _P[2])) return 3;
			if (HitTest(ps, _P[3])) return 3;
			if (HitTest(ps, _P[4])) return 4;
			if (HitTest(ps, _P[5])) return 4;
			if (HitTest(ps, _P[6])) return 5;
			if (HitTest(ps, _P[7])) return 5;
			if (HitTest(ps, _P[0], _P[1])) return 2;
			if (HitTest(ps, _P[2], _P[3])) return 3;
			if (HitTest(ps, _P[4], _P[5])) return 4;
			if (HitTest(ps, _P[6], _P[7])) return 5;
			if (trect.Contains(S)) return 6;
		}
		else {
			// A larger span is a rubber-band box that selects the whole shape if it encloses any
			// line endpoint or any label corner.
			RectangleF s = SpanRect(ps, pe);
			RectangleF t = SpanRect(S, E);
			if (s.Contains(_P[0])) return 1;
			if (s.Contains(_P[1])) return 1;
			if (s.Contains(_P[2])) return 1;
			if (s.Contains(_P[3])) return 1;
			if (s.Contains(_P[4])) return 1;
			if (s.Contains(_P[5])) return 1;
			if (s.Contains(_P[6])) return 1;
			if (s.Contains(_P[7])) return 1;
			if (t.Contains(trect.Left, trect.Top)) return 1;
			if (t.Contains(trect.Right, trect.Top)) return 1;
			if (t.Contains(trect.Left, trect.Bottom)) return 1;
			if (t.Contains(trect.Right, trect.Bottom)) return 1;
		}
		return 0;
	}
	//------------------------------------------------------------------
	public override bool IsHit(PointF ps, PointF pe) {
		if (HitTestAll(ps, pe) != 0) return true;
		return false;
	}
	//------------------------------------------------------------------
	public override bool Select(PointF ps, PointF pe) {
		ps = PointToImage(ps.X, ps.Y);
		pe = PointToImage(pe.X, pe.Y);
		// The cast relies on HitTestAll codes lining up with SELECT_MODE values.
		_MODE = (SELECT_MODE) HitTestAll(ps, pe);
		if (_MODE == SELECT_MODE.NONE) return false;
		return true;
	}
	//------------------------------------------------------------------
	public override void UnSelect() {
		_MODE = SELECT_MODE.NONE;
	}
	//------------------------------------------------------------------
	public override void Draw(Graphics g, Rectangle dst, float zoom, PointF location) {
		Pen pen1 = new Pen(System.Drawing.Color.White, 1);
		Pen pen = new Pen(_LINE_COLOR, _LINE_WIDTH);
		Brush brush1 = new SolidBrush(System.Drawing.Color.Black);
		Brush brush = new SolidBrush(_TEXT_COLOR);
		StringFormat format = new StringFormat();
		// The measured size is stored into _TEXT_RECT, truncated to whole pixels, and HitTestAll
		// later uses it for the label.
		SizeF size = g.MeasureString(_TEXT, _TEXT_FONT);
		_TEXT_RECT.Width = (int) size.Width;
		_TEXT_RECT.Height = (int) size.Height;
		RectangleF trect = new RectangleF(
			this.PointToView(_TEXT_RECT.X, _TEXT_RECT.Y),
			size
		);
		//--------------------------------------------------------------
		if (_STAT == EVENT_STATUS.COMPLETE) {
			if (_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.LINE1) {
				this.DrawShapeHandle(g, _P[0].X, _P[0].Y);
				this.DrawShapeHandle(g, _P[1].X, _P[1].Y);
			}
			if (_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.LINE2) {
				this.DrawShapeHandle(g, _P[2].X, _P[2].Y);
				this.DrawShapeHandle(g, _P[3].X, _P[3].Y);
			}
			if (_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.LINE3) {
				this.DrawShapeHandle(g, _P[4].X, _P[4].Y);
				this.DrawShapeHandle(g, _P[5].X, _P[5].Y);
			}
			if (_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.LINE4) {
				this.DrawShapeHandle(g, _P[6].X, _P[6].Y);
				this.DrawShapeHandle(g, _P[7].X, _P[7].Y);
			}
			if (_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.TEXT) {
				pen1.DashStyle = DashStyle.Solid;
				pen1.Color = Color.White;
				// Selected label: white 10-pixel corner squares and outline, then black 8-pixel
				// squares and an inset outline inside them, so the marks show on light or dark
				// images.
				g.DrawRectangle(pen1, trect.Left-5, trect.Top-5, 10, 10);
				g.DrawRectangle(pen1, trect.Right-5, trect.Top-5, 10, 10);
				g.DrawRectangle(pen1, trect.Left-5, trect.Bottom-5, 10, 10);
				g.DrawRectangle(pen1, trect.Right-5, trect.Bottom-5, 10, 10);
				g.DrawRectangle(pen1, trect.X, trect.Y, trect.Width, trect.Height);
				pen1.Color = Color.Black;
				g.DrawRectangle(pen1, trect.Left-4, trect.Top-4, 8, 8);
				g.DrawRectangle(pen1, trect.Right-4, trect.Top-4, 8, 8);
				g.DrawRectangle(pen1, trect.Left-4, trect.Bottom-4, 8, 8);
				g.DrawRectangle(pen1, trect.Right-4, trect.Bottom-4, 8, 8);
				g.DrawRectangle(pen1, trect.X+1, trect.Y+1, trect.Width-2, trect.Height-2);
			}
			pen.DashStyle = DashStyle.Solid;
			DrawLine(g, pen, _P[0], _P[1]);
			DrawLine(g, pen, _P[2], _P[3]);
			DrawLine(g, pen, _P[4], _P[5]);
			DrawLine(g, pen, _P[6], _P[7]);
			//--------------------------------------------------------
			g.DrawString(_TEXT, _TEXT_FONT, brush1, trect.X, trect.Y, format);
			g.DrawString(_TEXT, _TEXT_FONT, brush1, trect.X+2, trect.Y, format);
			g.DrawString(_TEXT, _TEXT_FONT, brush1, trect.X, trect.Y+2 , format);
			g.DrawString(_TEXT, _TEXT_FONT, brush1, trect.X+2, trect.Y+2, format);
			g.DrawString(_TEXT, _TEXT_FONT, brush, trect.X+1, trect.Y+1, format);
		}
		pen.DashStyle = DashStyle.Solid;
		if (_STAT == EVENT_STATUS.LINE2 || _STAT == EVENT_STATUS.LINE3 || _STAT == EVENT_STATUS.LINE4)
			DrawLine(g, pen, _P[0], _P[1]);
		if (_STAT == EVENT_STATUS.LINE3 || _STAT == EVENT_STATUS.LINE4)
			DrawLine(g, pen, _P[2], _P[3]);
		if (_STAT == EVENT_STATUS.LINE4)
			DrawLine(g, pen, _P[4], _P[5]);
		//--------------------------------------------------------------
		format.Dispose();
		brush1.Dispose();
		brush.Dispose();
		pen1.Dispose();
		pen.Dispose();
	}
	//------------------------------------------------------------------
	public void CalcMeasure() {
		// Sorts the four line X positions and gives the inner gap as a percentage of the outer
		// gap. Example: X values 110, 40, 10, 60 sort to 10, 40, 60, 110, so 100*(60-40)/(110-10)
		// gives CTR:20.00%. If the outer lines share one X, the float division yields NaN or
		// infinity rather than throwing.
		float[] tbl = new float[4];
		tbl[0] = _P[0].X;
		tbl[1] = _P[2].X;
		tbl[2] = _P[4].X;
		tbl[3] = _P[6].X;
		Array.Sort(tbl);
		float dx1 = tbl[2] - tbl[1];
		float dx2 = tbl[3] - tbl[0];
		float dx3 = (100*dx1)/dx2;
		_TEXT = string.Format("CTR:{0:F2}%", dx3);
	}
	//------------------------------------------------------------------
	public enum EVENT_STATUS {
		IDLE        = 0,
		LINE1,
		LINE2,
		LINE3,
		LINE4,
		COMPLETE,
	}
	//------------------------------------------------------------------
	public enum SELECT_MODE {
		NONE = 0,
		ALL,
		LINE1,
		LINE2,
		LINE3,
		LINE4,
		TEXT,
	}
	//------------------------------------------------------------------
	private EVENT_STATUS _STAT = EVENT_STATUS.LINE1;
	private SELECT_MODE _MODE = SELECT_MODE.NONE;
	/// <summary>
	/// Last pointer position in image coordinates, used as the origin of each drag delta.
	/// </summary>
	private PointF _CUR;
}
//----------------------------------------------------------------------
//----------------------------------------------------------------------
}
