using System;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;

using System.Xml;

using Mivotix.Dicom.Dict;
using Mivotix.Dicom.Data;
using Mivotix.Dicom.Util;
using Mivotix.Dicom.Data.Decode;

namespace Mivotix.Dicom.View
{
    // 각도측정
	public class DcmShapeMeasureAngle3 : DcmShapeItem
	{
        /// <summary>
        /// Drawing steps, in click order; START1 → END1 → END2 → COMPLETE. START2 is only a
        /// fallback, because the END1 click jumps straight to END2.
        /// </summary>
        public enum EVENT_STATUS
        {
            IDLE,
            START1,
            END1,
            START2,
            END2,
            COMPLETE
        }

        public enum SELECT_MODE
        {
            NONE,
            START1,
            END1,
            START2,
            END2,
            ALL,
            LINE1,
            LINE2,
            TEXT
        }

        /// <summary>
        /// A new shape starts waiting for its first click; the constructor moves it to COMPLETE
        /// when it is restored from XML.
        /// </summary>
        private EVENT_STATUS _STAT = EVENT_STATUS.START1;
        private SELECT_MODE  _MODE = SELECT_MODE.NONE;

        /// <summary>
        /// Last mouse position in image coordinates; each drag moves the shape by the change since
        /// the previous event.
        /// </summary>
        private PointF       _CUR  = new PointF();


		/// <summary>
		/// When DcmPutXML accepts the element, the shape is drawn complete and skips the click
		/// steps.
		/// </summary>
		public DcmShapeMeasureAngle3(Control parent, DcmViewImage dcmViewImage, XmlElement shape) : base(parent, dcmViewImage)
		{
            _P   = new PointF[4];
            _TEXT = "";
            _TEXT_FONT = new Font("Courier New", 20.0f);
            _TEXT_COLOR = Color.White;
            _TEXT_RECT = new RectangleF();

            _TYPE   = TypeMeasureAngle3;

            // 복원
            if (DcmPutXML(shape))
            {
                _STAT = EVENT_STATUS.COMPLETE;
            }
		}


        public override bool IsComplete()
        {
            if (_STAT != EVENT_STATUS.COMPLETE)
            {
                return false;
            }

            return true;
        }

        public override bool IsSelect()
        {
            if (_MODE == SELECT_MODE.NONE)
            {
                return false;
            }

            return true;
        }

        public override bool MouseDown(MouseEventArgs e)
        {
            switch(_STAT)
            {
                case EVENT_STATUS.START1:
                    // The unset points are marked (-1,-1) so Draw shows no preview line until the
                    // mouse has moved.
                    _P[0] = PointToImage(e.X, e.Y);  // 이미지 좌표
                    _P[1] = new PointF(-1, -1);
                    _P[2] = new PointF(-1, -1);
                    _P[3] = new PointF(-1, -1);
                    _STAT = EVENT_STATUS.END1;
                    break;

                case EVENT_STATUS.END1:
                    // The second line starts where the first ends, so both lines share the vertex
                    // of the angle.
                    _P[1] = PointToImage(e.X, e.Y);
                    _P[2] = PointToImage(e.X, e.Y);
                    _STAT = EVENT_STATUS.END2;
                    break;

                case EVENT_STATUS.START2:
                    _P[2] = PointToImage(e.X, e.Y);
                    _P[3] = new PointF(-1, -1);
                    _STAT = EVENT_STATUS.END2;
                    break;

                case EVENT_STATUS.END2:
                    _P[3] = PointToImage(e.X, e.Y);
                    _STAT = EVENT_STATUS.COMPLETE;

                    // The label goes just below the first point, and the angle text is computed
                    // once all four points exist.
                    _TEXT_RECT = new RectangleF(_P[0].X - 10, _P[0].Y + 20, 100, 25);
                    CalcMeasure();

                    ShapeComplete();

                    break;

                case EVENT_STATUS.IDLE:
                case EVENT_STATUS.COMPLETE:
                    // Remembers where a drag begins so MouseMove can apply relative offsets.
                    _CUR = PointToImage(e.X, e.Y);  // 이미지 좌표
                    break;

            }

            return IsComplete();
        }

        public override void ChangeCursor(MouseEventArgs e)
        {
            // Only a hover without the left button changes the cursor, so the cursor stays the
            // same during a drag.
            if (e.Button != MouseButtons.Left)
            {
                if (IsComplete() == true)
                {
                    PointF ps = PointToImage(e.X, e.Y);
                    // A zero-size hit test counts as a point click.
                    int nHit = HitTestAll(ps, ps);
                    if (nHit == (int)SELECT_MODE.LINE1 || nHit == (int)SELECT_MODE.LINE2 || nHit == (int)SELECT_MODE.TEXT)
                    {
                        parent.Cursor = Cursors.SizeAll;
                    }
                    else if (nHit == (int)SELECT_MODE.START1 || nHit == (int)SELECT_MODE.END1 || nHit == (int)SELECT_MODE.START2 || nHit == (int)SELECT_MODE.END2)
                    {
                        parent.Cursor = Cursors.SizeNWSE;
                    }
                }
            }
        }

        public override bool MouseMove(MouseEventArgs e)
        {
            PointF pe;

            if (e.Button == MouseButtons.Left)
            {
                if (_STAT == EVENT_STATUS.COMPLETE)  // 완성 상태에서만 가능
                {
                    pe = PointToImage(e.X, e.Y);

                    float dx = pe.X - _CUR.X;
                    float dy = pe.Y - _CUR.Y;

                    _CUR = PointToImage(e.X, e.Y);

                    if (_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.LINE1)
                    {
                        // Point 2 moves with point 1 so the shared vertex stays joined to the
                        // first line.
                        _P[0].X += dx; _P[0].Y += dy;
                        _P[1].X += dx; _P[1].Y += dy;
                        _P[2].X += dx; _P[2].Y += dy;
                        // The whole shape takes the end of line 2 and the label along.
                        if (_MODE == SELECT_MODE.ALL) { _P[3].X += dx; _P[3].Y += dy; _TEXT_RECT.X += dx; _TEXT_RECT.Y += dy; }
                        CalcMeasure();
                        return true;
                    }

                    if (_MODE == SELECT_MODE.START1)
                    {
                        _P[0].X += dx; _P[0].Y += dy;
                        CalcMeasure();
                        return true;
                    }

                    if (_MODE == SELECT_MODE.END1)
                    {
                        // Points 1 and 2 are the shared vertex, so dragging the end of line 1 also
                        // moves the start of line 2.
                        _P[1].X += dx; _P[1].Y += dy;
                        _P[2].X += dx; _P[2].Y += dy;
                        CalcMeasure();
                        return true;
                    }

                    if (_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.LINE2)
                    {
                        _P[2].X += dx; _P[2].Y += dy;
                        _P[3].X += dx; _P[3].Y += dy;
                        _P[1].X += dx; _P[1].Y += dy;
                        CalcMeasure();
                        return true;
                    }

                    if (_MODE == SELECT_MODE.START2)
                    {
                        // Same shared vertex as END1: the start of line 2 and the end of line 1
                        // move together.
                        _P[1].X += dx; _P[1].Y += dy;
                        _P[2].X += dx; _P[2].Y += dy;
                        CalcMeasure();
                        return true;
                    }

                    if (_MODE == SELECT_MODE.END2)
                    {
                        _P[3].X += dx; _P[3].Y += dy;
                        CalcMeasure();
                        return true;
                    }

                    if (_MODE == SELECT_MODE.TEXT || _MODE == SELECT_MODE.ALL)
                    {
                        _TEXT_RECT.X += dx;
                        _TEXT_RECT.Y += dy;
                        CalcMeasure();
                        return true;
                    }
                }
            }
            else
            {
                // Without the button held, the loose end follows the mouse for the dotted preview.
                if (_STAT == EVENT_STATUS.END1)
                {
                    _P[1] = PointToImage(e.X, e.Y);
                }
                else if (_STAT == EVENT_STATUS.END2)
                {
                    _P[3] = PointToImage(e.X, e.Y);
                }
            }

            return false;
        }

        public override bool MouseUp(MouseEventArgs e)
        {
            return IsComplete();
        }

        public override int HitTestAll(PointF ps, PointF pe)
        {
            // Shape points are in image coordinates, but the label size comes from MeasureString
            // in screen pixels, so the label test works in view coordinates.
            PointF ts  = PointToView(ps.X, ps.Y);
            PointF te  = PointToView(pe.X, pe.Y);
            RectangleF tr = new RectangleF(PointToView(_TEXT_RECT.X, _TEXT_RECT.Y), new SizeF(_TEXT_RECT.Width, _TEXT_RECT.Height));

            // 포인트 체크
            if (Math.Abs(ps.X - pe.X) < 5 && Math.Abs(ps.Y - pe.Y) < 5)
            {
                // Endpoints are tested before lines, so a click on an end resizes instead of
                // moving the whole shape.
                if (HitTest(ps, _P[0]))
                {
                    return (int)SELECT_MODE.START1;
                }

                if (HitTest(ps, _P[1]))
                {
                    return (int)SELECT_MODE.END1;
                }

                if (HitTest(ps, _P[2]))
                {
                    return (int)SELECT_MODE.START2;
                }

                if (HitTest(ps, _P[3]))
                {
                    return (int)SELECT_MODE.END2;
                }

                if (HitTest(ps, _P[0], _P[1]))
                {
                    return (int)SELECT_MODE.LINE1;
                }

                if (HitTest(ps, _P[2], _P[3]))
                {
                    return (int)SELECT_MODE.LINE2;
                }

                if (tr.Contains(ts))
                {
                    return (int)SELECT_MODE.TEXT;
                }
            }
            // 범위 체크
            else
            {
                // A drag covering any point or any label corner selects the whole shape. r1 is in
                // image space and r2 is in view space.
                RectangleF r1 = SpanRect(ps, pe);
                RectangleF r2 = SpanRect(ts, te);

                if (r1.Contains(_P[0])) { return (int)SELECT_MODE.ALL; }
                if (r1.Contains(_P[1])) { return (int)SELECT_MODE.ALL; }
                if (r1.Contains(_P[2])) { return (int)SELECT_MODE.ALL; }
                if (r1.Contains(_P[3])) { return (int)SELECT_MODE.ALL; }

                if (r2.Contains(tr.Left, tr.Top)) { return (int)SELECT_MODE.ALL; }
                if (r2.Contains(tr.Right, tr.Top)) { return (int)SELECT_MODE.ALL; }
                if (r2.Contains(tr.Left, tr.Bottom)) { return (int)SELECT_MODE.ALL; }
                if (r2.Contains(tr.Right, tr.Bottom)) { return (int)SELECT_MODE.ALL; }
            }

            return (int)SELECT_MODE.NONE;
        }

        public override bool IsHit(PointF ps, PointF pe)
        {
            if (HitTestAll(ps, pe) != (int)SELECT_MODE.NONE)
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

            if (_MODE != SELECT_MODE.NONE)
            {
                return true;
            }

            return false;
        }

        public override void UnSelect()
        {
            _MODE = SELECT_MODE.NONE; 
        }

        public override void Draw(Graphics g, Rectangle dst, float zoom, PointF location)
        {
            Pen       p   = new Pen(Color.White, 1);
            Pen       p1  = new Pen(_LINE_COLOR, _LINE_WIDTH);
            Brush     bB = new SolidBrush(Color.Black);
            Brush     bW = new SolidBrush(_TEXT_COLOR);
            StringFormat sf = new StringFormat();

            SizeF s = g.MeasureString(_TEXT, _TEXT_FONT);
            // The label size is refreshed on every draw, so hit tests use the size from the last
            // paint.
            _TEXT_RECT.Width  = (int)s.Width;
            _TEXT_RECT.Height = (int)s.Height;

            RectangleF tr = new RectangleF(PointToView(_TEXT_RECT.X, _TEXT_RECT.Y), s);
            
            // 완성됨
            if (_STAT == EVENT_STATUS.COMPLETE)
            {
                // 선택상태면....
                if (_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.LINE1 || _MODE == SELECT_MODE.START1 || _MODE == SELECT_MODE.END1)
                {
                    DrawShapeHandle(g, _P[0].X, _P[0].Y);
                    DrawShapeHandle(g, _P[1].X, _P[1].Y);
                }

                if (_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.LINE2 || _MODE == SELECT_MODE.START2 || _MODE == SELECT_MODE.END2)
                {
                    DrawShapeHandle(g, _P[2].X, _P[2].Y);
                    DrawShapeHandle(g, _P[3].X, _P[3].Y);
                }

                if (_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.TEXT)
                {
                    p.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                    p.Color = Color.White;
                    g.DrawRectangle(p, tr.Left - 5, tr.Top - 5, 10, 10);
                    g.DrawRectangle(p, tr.Right - 5, tr.Top - 5, 10, 10);
                    g.DrawRectangle(p, tr.Left - 5, tr.Bottom - 5, 10, 10);
                    g.DrawRectangle(p, tr.Right - 5, tr.Bottom - 5, 10, 10);
                    g.DrawRectangle(p, tr.X, tr.Y, tr.Width, tr.Height);

                    p.Color = Color.Black;
                    g.DrawRectangle(p, tr.Left - 4, tr.Top - 4, 8, 8);
                    g.DrawRectangle(p, tr.Right - 4, tr.Top - 4, 8, 8);
                    g.DrawRectangle(p, tr.Left - 4, tr.Bottom - 4, 8, 8);
                    g.DrawRectangle(p, tr.Right - 4, tr.Bottom - 4, 8, 8);
                    g.DrawRectangle(p, tr.X + 1, tr.Y + 1, tr.Width - 2, tr.Height - 2);
                }

                p1.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

                DrawLine(g, p1, _P[0], _P[1]);
                DrawLine(g, p1, _P[2], _P[3]);

                // Black copies are offset on four sides and white text goes in the middle, to give
                // an outline that stays readable on any image.
                g.DrawString(_TEXT, _TEXT_FONT, bB, tr.X, tr.Y, sf);
                g.DrawString(_TEXT, _TEXT_FONT, bB, tr.X+2, tr.Y, sf);
                g.DrawString(_TEXT, _TEXT_FONT, bB, tr.X, tr.Y+2, sf);
                g.DrawString(_TEXT, _TEXT_FONT, bB, tr.X + 2, tr.Y+2, sf);
                g.DrawString(_TEXT, _TEXT_FONT, bW, tr.X+1, tr.Y+1, sf);

                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                // A connector joins the middles of both lines and then runs from its midpoint to
                // the nearest edge of the label.
                PointF pc1 = this.CenterOfLine(_P[0], _P[1]);
                PointF pc2 = this.CenterOfLine(_P[2], _P[3]);

                p.Color = Color.White;
                DrawLine(g, p, pc1.X, pc1.Y, pc2.X, pc2.Y);
                p.Color = Color.Black;
                // Each thin line has a black copy one pixel off so it shows on both light and dark
                // pixels.
                DrawLine(g, p, pc1.X + 1, pc1.Y + 1, pc2.X + 1, pc2.Y + 1);

                PointF pc3 = this.CenterOfLine(pc1, pc2);
                PointF pc4 = NearestPointF(pc3, _TEXT_RECT);
                p.Color = Color.White;
                DrawLine(g, p, pc3.X, pc3.Y, pc4.X, pc4.Y);
                p.Color = Color.Black;
                DrawLine(g, p, pc3.X + 1, pc3.Y + 1, pc4.X + 1, pc4.Y + 1);
            }

            // 측정 중
            if (_STAT == EVENT_STATUS.START2 || _STAT == EVENT_STATUS.END2)
            {
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                p.Color = Color.Red;
                DrawLine(g, p, _P[0], _P[1]);
            }

            // (-1,-1) means the mouse has not moved since the click, so there is nothing to
            // preview yet.
            if (_STAT == EVENT_STATUS.END1 && (_P[1].X != -1 && _P[1].Y != -1))
            {
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                p.Color = Color.White;
                DrawLine(g, p, _P[0].X, _P[0].Y, _P[1].X, _P[1].Y);
                p.Color = Color.Black;
                DrawLine(g, p, _P[0].X + 1, _P[0].Y + 1, _P[1].X + 1, _P[1].Y + 1);
            }

            if (_STAT == EVENT_STATUS.END2 && (_P[3].X != -1 && _P[3].Y != -1))
            {
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                p.Color = Color.White;
                DrawLine(g, p, _P[2].X, _P[2].Y, _P[3].X, _P[3].Y);
                p.Color = Color.Black;
                DrawLine(g, p, _P[2].X + 1, _P[2].Y + 1, _P[3].X + 1, _P[3].Y + 1);
            }

            sf.Dispose();
            bB.Dispose();
            bW.Dispose();
            p.Dispose();
            p1.Dispose();
        }

        /// <summary>
        /// The label shows the angle at the vertex between the vectors to the first and the last
        /// point, from 0 to 180. Example: (10,0) and (10,10) give cos 0.707, which is 45 degrees.
        /// </summary>
        public void CalcMeasure()
        {
            int alpha, angle;

            string range = "";
            string unit = "°";

            double ax = (this._P[0].X - this._P[1].X);
            double ay = (this._P[0].Y - this._P[1].Y);

            double bx = (this._P[3].X - this._P[2].X);
            double by = (this._P[3].Y - this._P[2].Y);

            double ab = ax * bx + ay * by;
            double a = Math.Sqrt(ax * ax + ay * ay);
            double b = Math.Sqrt(bx * bx + by * by);

            // The dot product over the product of the lengths gives the cosine. Example:
            // (10,0)·(0,10)=0, so acos gives π/2.
            // A cosine rounded past one is held at one; a zero-length line (NaN) counts as 0°.
            double cos = ab / (a * b);
            double rad = Math.Acos(double.IsNaN(cos) ? 1 : Math.Max(-1, Math.Min(1, cos)));

            // The cast truncates, so 44.9 degrees shows as 44.
            alpha = (int)(rad * 180 / Math.PI);

            // The angle at the vertex, from 0 to 180.
            angle = alpha;
            range = angle.ToString() + unit;

            _TEXT = range.ToString();
        }
	}
}
