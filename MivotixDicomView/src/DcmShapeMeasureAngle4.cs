/*
 * Measures the angle between two separate line segments drawn on an image view. Four clicks,
 * tracked by _STAT, place the start and end of line one and then of line two in _P. MouseMove
 * stretches a preview of the line being placed, and the fourth click builds the label through
 * CalcMeasure. Once the shape is complete, Select stores in _MODE which endpoint, line or label
 * HitTestAll found, and MouseMove drags that part by the offset from _CUR, which the preceding
 * MouseDown sets. Draw paints the lines, the degree label, connectors from the lines' midpoints to
 * the label, and handles for the selected part.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;

using Mivotix;
using Mivotix.Data;
using Mivotix.Data.Table;
using Mivotix.Dicom.Data;
using Mivotix.Dicom.Data.Decode;
using Mivotix.Dicom.Dict;
using Mivotix.Dicom.Util;

namespace Mivotix.Dicom.View
{
    public class DcmShapeMeasureAngle4 : DcmShapeItem
    {
        /// <summary>
        /// Drawing progress: each value names the point the next click will place, and COMPLETE
        /// means all four points are set.
        /// </summary>
        public enum EVENT_STATUS : int
        {
            IDLE = 0,
            START1 = 1,
            END1 = 2,
            START2 = 3,
            END2 = 4,
            COMPLETE = 5,
        }

        /// <summary>
        /// The part that a hit or selection refers to. HitTestAll returns these values as ints, and
        /// ChangeCursor compares against their raw numbers, so any renumbering must be repeated
        /// there; NONE (0) means nothing was hit.
        /// </summary>
        public enum SELECT_MODE : int
        {
            NONE = 0,
            START1 = 1,
            END1 = 2,
            START2 = 3,
            END2 = 4,
            ALL = 5,
            LINE1 = 6,
            LINE2 = 7,
            TEXT = 8,
        }

        /// <summary>
        /// Starts at START1, so a new shape takes its first point on the first click.
        /// </summary>
        EVENT_STATUS _STAT = EVENT_STATUS.START1;
        SELECT_MODE  _MODE = SELECT_MODE.NONE;
        /// <summary>
        /// Last mouse position in image coordinates, used as the anchor from which each drag step's
        /// offset is measured.
        /// </summary>
        PointF _CUR;

        public DcmShapeMeasureAngle4(Control parent, DcmViewImage dcmViewImage, XmlElement shape) : base(parent, dcmViewImage)
        {
            // _P[0]-_P[1] is line one and _P[2]-_P[3] is line two, in image coordinates; (-1,-1)
            // marks a point that has not been placed yet.
            _P = new PointF[4];

            _TEXT = "";
            _TEXT_FONT = new Font("Courier New", 20, FontStyle.Regular);
            _TEXT_COLOR = Color.White;
            _TEXT_RECT = new Rectangle();

            _TYPE = TypeMeasureAngle4;
            // When DcmPutXML returns true, a saved shape is restored directly as COMPLETE;
            // otherwise the shape waits for four clicks.
            if (DcmPutXML(shape)) {_STAT = EVENT_STATUS.COMPLETE;}
        }

        public override bool IsComplete()
        {
            if (_STAT != EVENT_STATUS.COMPLETE) {return false;}

            return true;
        }

        public override bool IsSelect()
        {
            if (_MODE == SELECT_MODE.NONE) {return false;}

            return true;
        }

        public override bool MouseDown(MouseEventArgs e)
        {
            switch (_STAT) {
            case EVENT_STATUS.START1:
                _P[0] = PointToImage(e.X, e.Y);
                // The later points are reset to the (-1,-1) marker, so Draw shows no preview line
                // until the mouse moves.
                _P[1] = new PointF(-1, -1);
                _P[2] = new PointF(-1, -1);
                _P[3] = new PointF(-1, -1);
                _STAT = EVENT_STATUS.END1;
                break;
            case EVENT_STATUS.END1:
                _P[1] = PointToImage(e.X, e.Y);
                _STAT = EVENT_STATUS.START2;
                break;
            case EVENT_STATUS.START2:
                _P[2] = PointToImage(e.X, e.Y);
                _P[3] = new PointF(-1, -1);
                _STAT = EVENT_STATUS.END2;
                break;
            case EVENT_STATUS.END2:
                _P[3] = PointToImage(e.X, e.Y);
                _STAT = EVENT_STATUS.COMPLETE;
                // The label is placed 10 units left of and 20 below the first point; its 100x25
                // size is replaced by the measured text size on the next Draw.
                _TEXT_RECT = new RectangleF(_P[0].X - 10, _P[0].Y + 20, 100, 25);
                CalcMeasure();
                ShapeComplete();
                break;
            case EVENT_STATUS.IDLE:
            case EVENT_STATUS.COMPLETE:
                // A finished shape only records the press position here, and that becomes the
                // starting anchor for a drag in MouseMove.
                _CUR = PointToImage(e.X, e.Y);
                break;
            }

            return IsComplete();
        }

        public override void ChangeCursor(MouseEventArgs e)
        {
            // Cursor feedback is given only when the left button is not held and the shape is
            // finished. A line or label hit (6, 7, 8) shows the move cursor, an endpoint hit (1 to
            // 4) shows the resize cursor, and any other result leaves the cursor unchanged.
            if ((e.Button != System.Windows.Forms.MouseButtons.Left) && IsComplete()) {
                PointF cur = PointToImage(e.X, e.Y);
                int type = HitTestAll(cur, cur);
                if (type == 6 || type == 7 || type == 8) {
                    this.parent.Cursor = Cursors.SizeAll;
                }
                else if (type == 1 || type == 2 || type == 3 || type == 4) {
                    this.parent.Cursor = Cursors.SizeNWSE;
                }
            }
        }
        public override bool MouseMove(MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left && _STAT == EVENT_STATUS.COMPLETE) {
                PointF cur = PointToImage(e.X, e.Y);
                // The offset is the change since the previous event, and _CUR is then advanced.
                // For example, _CUR (100,100) and cursor (103,98) shift the selected part by
                // (3,-2).
                float zure_X = (float)(cur.X - _CUR.X);
                float zure_Y = (float)(cur.Y - _CUR.Y);
                _CUR = PointToImage(e.X, e.Y);

                // ALL moves all four points and the label together, so the angle itself does not
                // change.
                if (_MODE == SELECT_MODE.ALL) {
                    for (int i = 0; i < _P.Length; i++) {
                        _P[i].X = (float)(_P[i].X + zure_X);
                        _P[i].Y = (float)(_P[i].Y + zure_Y);
                    }
                    _TEXT_RECT.X += zure_X;
                    _TEXT_RECT.Y += zure_Y;
                    CalcMeasure();
                    return true;
                }
                else if (_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.LINE1) {
                    _P[0].X = (float)(_P[0].X + zure_X);
                    _P[0].Y = (float)(_P[0].Y + zure_Y);
                    _P[1].X = (float)(_P[1].X + zure_X);
                    _P[1].Y = (float)(_P[1].Y + zure_Y);
                    CalcMeasure();
                    return true;
                }
                else if (_MODE == SELECT_MODE.START1) {
                    _P[0].X = (float)(_P[0].X + zure_X);
                    _P[0].Y = (float)(_P[0].Y + zure_Y);
                    CalcMeasure();
                    return true;
                }
                else if (_MODE == SELECT_MODE.END1) {
                    _P[1].X = (float)(_P[1].X + zure_X);
                    _P[1].Y = (float)(_P[1].Y + zure_Y);
                    CalcMeasure();
                    return true;
                }
                else if (_MODE == SELECT_MODE.ALL || _MODE == SELECT_MODE.LINE2) {
                    _P[2].X = (float)(_P[2].X + zure_X);
                    _P[2].Y = (float)(_P[2].Y + zure_Y);
                    _P[3].X = (float)(_P[3].X + zure_X);
                    _P[3].Y = (float)(_P[3].Y + zure_Y);
                    CalcMeasure();
                    return true;
                }
                else if (_MODE == SELECT_MODE.START2) {
                    _P[2].X = (float)(_P[2].X + zure_X);
                    _P[2].Y = (float)(_P[2].Y + zure_Y);
                    CalcMeasure();
                    return true;
                }
                else if (_MODE == SELECT_MODE.END2) {
                    _P[3].X = (float)(_P[3].X + zure_X);
                    _P[3].Y = (float)(_P[3].Y + zure_Y);
                    CalcMeasure();
                    return true;
                }
                else if (_MODE == SELECT_MODE.TEXT || _MODE == SELECT_MODE.ALL) {
                    _TEXT_RECT.X += zure_X;
                    _TEXT_RECT.Y += zure_Y;
                    CalcMeasure();
                    return true;
                }
                else {
                    return false;
                }
            }
            else if (_STAT == EVENT_STATUS.END1) {
                _P[1] = PointToImage(e.X, e.Y);
            }
            else if (_STAT == EVENT_STATUS.END2) {
                _P[3] = PointToImage(e.X, e.Y);
            }

            return false;
        }

        /// <summary>
        /// Releasing the button changes nothing; it only reports whether all four points are
        /// placed.
        /// </summary>
        public override bool MouseUp(MouseEventArgs e)
        {
            return IsComplete();
        }

        public override int HitTestAll(PointF ps, PointF pe)
        {
            var ps_v = PointToView(ps.X, ps.Y);
            var pe_v = PointToView(pe.X, pe.Y);

            // The label rectangle is built from its view-space corner and the size that Draw last
            // measured, so the label's hit area depends on the last paint.
            var rect_v = new RectangleF(PointToView(_TEXT_RECT.X, _TEXT_RECT.Y), new SizeF(_TEXT_RECT.Width, _TEXT_RECT.Height));

            // If both axes differ by less than 5, the call is treated as a click. Endpoints are
            // tested before lines, and lines before the label, so a click on a shared spot picks
            // the endpoint.
            if (Math.Abs(ps.X - pe.X) < 5 && Math.Abs(ps.Y - pe.Y) < 5) {
                if (HitTest(ps, _P[0])) {return (int)SELECT_MODE.START1;}
                if (HitTest(ps, _P[1])) {return (int)SELECT_MODE.END1;}
                if (HitTest(ps, _P[2])) {return (int)SELECT_MODE.START2;}
                if (HitTest(ps, _P[3])) {return (int)SELECT_MODE.END2;}
                if (HitTest(ps, _P[0], _P[1])) {return (int)SELECT_MODE.LINE1;}
                if (HitTest(ps, _P[2], _P[3])) {return (int)SELECT_MODE.LINE2;}
                if (rect_v.Contains(ps_v)) {return (int)SELECT_MODE.TEXT;}
            }
            else {
                // Otherwise it is a drag box, and the box selects the whole shape if it contains
                // any endpoint or any label corner.
                var rect = SpanRect(ps, pe);
                var rect_s = SpanRect(ps_v, pe_v);

                if (rect.Contains(_P[0])) {return (int)SELECT_MODE.ALL;}
                if (rect.Contains(_P[1])) {return (int)SELECT_MODE.ALL;}
                if (rect.Contains(_P[2])) {return (int)SELECT_MODE.ALL;}
                if (rect.Contains(_P[3])) {return (int)SELECT_MODE.ALL;}
                if (rect_s.Contains(rect_v.Left,  rect_v.Top)) {return (int)SELECT_MODE.ALL;}
                if (rect_s.Contains(rect_v.Right, rect_v.Top)) {return (int)SELECT_MODE.ALL;}
                if (rect_s.Contains(rect_v.Left,  rect_v.Bottom)) {return (int)SELECT_MODE.ALL;}
                if (rect_s.Contains(rect_v.Right, rect_v.Bottom)) {return (int)SELECT_MODE.ALL;}
            }

            return 0;
        }

        public override bool IsHit(PointF ps, PointF pe)
        {
            if (HitTestAll(ps, pe) != 0) {return true;}

            return false;
        }

        public override bool Select(PointF ps, PointF pe)
        {
            // The incoming points are converted to image coordinates before the hit test, matching
            // how ChangeCursor passes image points.
            ps = PointToImage(ps.X, ps.Y);
            pe = PointToImage(pe.X, pe.Y);

            // The hit result is cast straight to SELECT_MODE, and 0 means NONE, which also clears
            // any earlier selection.
            _MODE = (SELECT_MODE)HitTestAll(ps, pe);
            if (_MODE != SELECT_MODE.NONE) {return true;}

            return false;
        }
        public override void UnSelect()
        {
            _MODE = SELECT_MODE.NONE;
        }

        public override void Draw(Graphics g, Rectangle dst, float zoom, PointF location)
        {
            Pen pen = new Pen(Color.White, 1);
            Pen linePen = new Pen(_LINE_COLOR, _LINE_WIDTH);
            Brush bg = new SolidBrush(Color.Black);
            Brush fg = new SolidBrush(_TEXT_COLOR);
            StringFormat format = new StringFormat();

            var size = g.MeasureString(_TEXT, _TEXT_FONT);

            // The measured text size is written back into _TEXT_RECT, and HitTestAll relies on it
            // to test clicks on the label.
            _TEXT_RECT.Width  = (int)size.Width;
            _TEXT_RECT.Height = (int)size.Height;

            var rect = new RectangleF(PointToView(_TEXT_RECT.X, _TEXT_RECT.Y), size);

            if (_STAT == EVENT_STATUS.COMPLETE) {
                if (_MODE == DcmShapeMeasureAngle4.SELECT_MODE.ALL || _MODE == DcmShapeMeasureAngle4.SELECT_MODE.LINE1 || _MODE == DcmShapeMeasureAngle4.SELECT_MODE.START1 || _MODE == DcmShapeMeasureAngle4.SELECT_MODE.END1) {
                    DrawShapeHandle(g, _P[0].X, _P[0].Y);
                    DrawShapeHandle(g, _P[1].X, _P[1].Y);
                }

                if (_MODE == DcmShapeMeasureAngle4.SELECT_MODE.ALL || _MODE == DcmShapeMeasureAngle4.SELECT_MODE.LINE2 || _MODE == DcmShapeMeasureAngle4.SELECT_MODE.START2 || _MODE == DcmShapeMeasureAngle4.SELECT_MODE.END2) {
                    DrawShapeHandle(g, _P[2].X, _P[2].Y);
                    DrawShapeHandle(g, _P[3].X, _P[3].Y);
                }

                if (_MODE == DcmShapeMeasureAngle4.SELECT_MODE.ALL || _MODE == DcmShapeMeasureAngle4.SELECT_MODE.TEXT) {
                    // Each label handle is stroked first in white and then, 1 pixel inside, in
                    // black, so it stays visible on both light and dark pixels.
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                    pen.Color = Color.White;
                    g.DrawRectangle(pen, rect.Left - 5, rect.Top - 5, 10, 10);
                    g.DrawRectangle(pen, rect.Right - 5, rect.Top - 5, 10, 10);
                    g.DrawRectangle(pen, rect.Left - 5, rect.Bottom - 5, 10, 10);
                    g.DrawRectangle(pen, rect.Right - 5, rect.Bottom - 5, 10, 10);
                    g.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
                    pen.Color = Color.Black;
                    g.DrawRectangle(pen, rect.Left - 4, rect.Top - 4, 8, 8);
                    g.DrawRectangle(pen, rect.Right - 4, rect.Top - 4, 8, 8);
                    g.DrawRectangle(pen, rect.Left - 4, rect.Bottom - 4, 8, 8);
                    g.DrawRectangle(pen, rect.Right - 4, rect.Bottom - 4, 8, 8);
                    g.DrawRectangle(pen, rect.X + 1, rect.Y + 1, rect.Width - 2, rect.Height - 2);
                }

                linePen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                DrawLine(g, linePen, _P[0], _P[1]);
                DrawLine(g, linePen, _P[2], _P[3]);

                // The text is drawn four times in black at offsets 0 and 2, then once in the text
                // color at offset 1, which gives a dark outline around the label.
                g.DrawString(_TEXT, _TEXT_FONT, bg, rect.X,     rect.Y,     format);
                g.DrawString(_TEXT, _TEXT_FONT, bg, rect.X + 2, rect.Y,     format);
                g.DrawString(_TEXT, _TEXT_FONT, bg, rect.X,     rect.Y + 2, format);
                g.DrawString(_TEXT, _TEXT_FONT, bg, rect.X + 2, rect.Y + 2, format);
                g.DrawString(_TEXT, _TEXT_FONT, fg, rect.X + 1, rect.Y + 1, format);


                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

                // A connector joins the midpoints of the two lines, and a second connector runs
                // from the center of that connector to the point that NearestPointF returns for
                // the label rectangle.
                var fulcrum1 = CenterOfLine(_P[0], _P[1]);
                var fulcrum2 = CenterOfLine(_P[2], _P[3]);

                pen.Color = Color.White;
                // Each connector is drawn white and then black, shifted by (1,1), as a shadow for
                // contrast.
                DrawLine(g, pen, fulcrum1.X, fulcrum1.Y, fulcrum2.X, fulcrum2.Y);
                pen.Color = Color.Black;
                DrawLine(g, pen, fulcrum1.X + 1, fulcrum1.Y + 1, fulcrum2.X + 1, fulcrum2.Y + 1);

                var fulcrum = CenterOfLine(fulcrum1, fulcrum2);
                var nearest = NearestPointF(fulcrum, _TEXT_RECT);

                pen.Color = Color.White;
                DrawLine(g, pen, fulcrum.X, fulcrum.Y, nearest.X, nearest.Y);
                pen.Color = Color.Black;
                DrawLine(g, pen, fulcrum.X + 1, fulcrum.Y + 1, nearest.X + 1, nearest.Y + 1);
            }
            // After line one is placed, it is drawn in red while line two is still being placed.
            if (_STAT == EVENT_STATUS.START2 || _STAT == EVENT_STATUS.END2) {
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                pen.Color = Color.Red;
                DrawLine(g, pen, _P[0], _P[1]);
            }

            // The dotted preview is skipped while the end point still holds the (-1,-1) marker.
            if (_STAT == EVENT_STATUS.END1 && _P[1].X != -1 && _P[1].Y != -1) {
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                pen.Color = Color.White;
                DrawLine(g, pen, _P[0].X, _P[0].Y, _P[1].X, _P[1].Y);
                pen.Color = Color.Black;
                DrawLine(g, pen, _P[0].X + 1, _P[0].Y + 1, _P[1].X + 1, _P[1].Y + 1);
            }

            if (_STAT == EVENT_STATUS.END2 && _P[3].X != -1 && _P[3].Y != -1) {
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                pen.Color = Color.White;
                DrawLine(g, pen, _P[2].X, _P[2].Y, _P[3].X, _P[3].Y);
                pen.Color = Color.Black;
                DrawLine(g, pen, _P[2].X + 1, _P[2].Y + 1, _P[3].X + 1, _P[3].Y + 1);
            }

            // The pens, brushes and format are created on every paint and disposed here at the
            // end.
            format.  Dispose();
            bg.      Dispose();
            fg.      Dispose();
            pen.     Dispose();
            linePen. Dispose();
        }

        /// <summary>
        /// Builds _TEXT from the four points in _P. It is called after the fourth click and after
        /// each drag step.
        /// </summary>
        public void CalcMeasure()
        {
            double dx1;
            double dy1 ;
            double dx2 ;
            double dy2 = 0;
            double dot = 0;
            double length1 = 0;
            string text = "";
            string unit;
            int ans = 0;
            int ans1;
            int ans2;

            unit = "°";

            // The direction vectors run from start to end of each line, so the angle depends on
            // the order in which each line's points were clicked.
            dx1 = _P[1].X - _P[0].X;
            dy1 = _P[1].Y - _P[0].Y;
            dx2 = _P[3].X - _P[2].X;
            dy2 = _P[3].Y - _P[2].Y;
            dot = dx1 * dx2 + dy1 * dy2;
            length1 = Math.Sqrt(dx1 * dx1 + dy1 * dy1);
            var length2 = Math.Sqrt(dx2 * dx2 + dy2 * dy2);
            // The angle is the arccosine of the dot product over the product of lengths, truncated
            // to whole degrees. Lines (0,0)-(10,0) and (0,0)-(0,10) give a dot product of 0 and
            // 90°. An angle of 120° gives ans1 = 60, so 60° is shown: the result is always the
            // smaller of the two angles, from 0 to 90.
            // A cosine rounded past one is held at one; a zero-length line (NaN) counts as 0°.
            var cos = dot / (length1 * length2);
            var angle = Math.Acos(double.IsNaN(cos) ? 1 : Math.Max(-1, Math.Min(1, cos)));
            ans = (int)((angle * 180) / Math.PI);
            // ans1 is the supplementary angle; the truncation to int drops fractions, so 30.7°
            // becomes 30.
            ans1 = (int)(180 - (angle * 180) / Math.PI);
            // The smaller value is chosen here and again into ans2 below; only the text assigned
            // from ans2, with the degree sign, becomes the label.
            if (ans < ans1)
            {
                text = ans.ToString();
            }
            else
            {
                text = ans1.ToString();
            }
            if(ans<ans1)
            {
                ans2 = ans;
            }
            else
            {
                ans2 = ans1;
            }

            text = ans2.ToString() + unit;
            _TEXT = text;
        }
    }
}
