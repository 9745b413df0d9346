/*
 * Implements a two-line ratio measurement drawn over a DICOM view. Four clicks place the start and
 * end of a first and a second segment, and the label shows the second length divided by the first
 * as "1:x.xx". MouseDown steps the EVENT_STATUS state machine through those clicks, while
 * MouseMove rubber-bands the pending end point. Once the shape is complete, Select and HitTestAll
 * pick a SELECT_MODE, and MouseMove drags the chosen points, line or label by the offset since the
 * last mouse position kept in _CUR. Every drag step calls CalcMeasure to refresh _TEXT, and Draw
 * paints according to both the state and the selection mode.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace Mivotix.Dicom.View
{
    /// <summary>
    /// Points in _P and the position of _TEXT_RECT are kept in image coordinates, converted from
    /// mouse positions with PointToImage, while the label's width and height come from the text
    /// measured in Draw.
    /// </summary>
    public class DcmShapeMeasureRatioLine : DcmShapeItem
    {
        /// <summary>
        /// Creation steps in click order; each click moves to the next value, and only COMPLETE
        /// enables dragging and the cursor changes.
        /// </summary>
        public enum EVENT_STATUS
        {
            IDLE        = 0,
            START1      = 1,
            END1        = 2,
            START2      = 3,
            END2        = 4,
            COMPLETE    = 5
        }
        /// <summary>
        /// Values START1 to END2 equal the index into _P plus one; HitTestAll returns these values
        /// as int and Select casts them back, so the numbers must stay in step with that method.
        /// </summary>
        public enum SELECT_MODE
        {
            NONE = 0,
            START1 = 1,
            END1 = 2,
            START2 = 3,
            END2 = 4,
            ALL = 5,
            LINE1 = 6,
            LINE2 = 7,
            TEXT = 8
        }

        /// <summary>
        /// Starts at START1 so the first click places the first point; the constructor switches it
        /// to COMPLETE when XML loading succeeds.
        /// </summary>
        private EVENT_STATUS _STAT = EVENT_STATUS.START1;
        private SELECT_MODE _MODE = SELECT_MODE.NONE;
        /// <summary>
        /// Drag origin in image coordinates, set by a click in IDLE or COMPLETE and advanced on
        /// every drag step.
        /// </summary>
        private PointF _CUR;

        public DcmShapeMeasureRatioLine(System.Windows.Forms.Control parent, DcmViewImage dcmViewImage, XmlElement shape) : base(parent, dcmViewImage)
        {
            // _P[0]-_P[1] is the first line, whose length is the divisor, and _P[2]-_P[3] is the
            // second line.
            _P = new PointF[4];
            _TEXT = "";
            _TEXT_FONT = new Font("Courier New", 20, FontStyle.Regular);
            _TEXT_COLOR = Color.White;
            _TEXT_RECT = new Rectangle();
            _TYPE = TypeMeasureRatioLine;

            // If DcmPutXML returns false the shape stays in START1 and waits for four clicks.
            if (DcmPutXML(shape) == true) _STAT = EVENT_STATUS.COMPLETE;
        }

        public override bool IsComplete()
        {
            if (_STAT != EVENT_STATUS.COMPLETE) return false;
            return true;
        }

        public override bool IsSelect()
        {
            if (_MODE == SELECT_MODE.NONE) return false;
            return true;
        }

        /// <summary>
        /// Each click stores one point, converted to image coordinates, and advances the state; the
        /// result is true from the fourth click on, once the shape is complete.
        /// </summary>
        public override bool MouseDown(MouseEventArgs e)
        {
            switch (_STAT)
            {
                case EVENT_STATUS.START1:
                    _P[0] = PointToImage(e.X, e.Y);
                    // (-1,-1) marks the end point as not yet placed, so Draw skips the dotted
                    // preview until MouseMove gives it a real position.
                    _P[1] = new PointF(-1, -1);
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

                    // Initial label box sits 10 units left of and 20 below the first point; the
                    // 100 by 25 size is replaced by the measured text size on the next Draw.
                    _TEXT_RECT = new RectangleF(_P[0].X - 10, _P[0].Y + 20, 100, 25);

                    CalcMeasure();
                    ShapeComplete();
                    break;

                case EVENT_STATUS.IDLE:
                case EVENT_STATUS.COMPLETE:
                    // A click on a finished shape only records the drag origin; what gets dragged
                    // is decided separately through Select.
                    _CUR = PointToImage(e.X, e.Y);
                    break;
            }
            return IsComplete();
        }

        /// <summary>
        /// Acts only when no left-button drag is in progress: a move cursor over a line or the
        /// label, a diagonal resize cursor over an endpoint, and any other hit leaves the cursor
        /// unchanged.
        /// </summary>
        public override void ChangeCursor(MouseEventArgs e)
        {
            if ((e.Button != MouseButtons.Left) && (IsComplete() == true))
            {
                PointF p = PointToImage(e.X, e.Y);
                // The same point is passed as both corners so HitTestAll takes its single-point
                // branch.
                int hitTest = HitTestAll(p, p);

                if ((hitTest == (int)SELECT_MODE.LINE1) ||
                    (hitTest == (int)SELECT_MODE.LINE2) ||
                    (hitTest == (int)SELECT_MODE.TEXT))
                {
                    parent.Cursor = Cursors.SizeAll;
                }
                else if ((hitTest == (int)SELECT_MODE.START1) ||
                    (hitTest == (int)SELECT_MODE.END1) ||
                    (hitTest == (int)SELECT_MODE.START2) ||
                    (hitTest == (int)SELECT_MODE.END2))
                {
                    parent.Cursor = Cursors.SizeNWSE;
                }
            }
        }

        /// <summary>
        /// A left-button drag on a completed shape moves whatever Select chose; before completion,
        /// movement in END1 or END2 drags the pending end point. Returns true only when a completed
        /// shape was moved.
        /// </summary>
        public override bool MouseMove(MouseEventArgs e)
        {
            if ((e.Button == MouseButtons.Left) && (_STAT == EVENT_STATUS.COMPLETE))
            {
                PointF p = PointToImage(e.X, e.Y);
                // Incremental delta: with _CUR at (10,10) and the mouse at (13,8), moveW is 3 and
                // moveH is -2, and _CUR then becomes (13,8) so the next step starts from there.
                float moveW = p.X - _CUR.X;
                float moveH = p.Y - _CUR.Y;
                _CUR = PointToImage(e.X, e.Y);

                // ALL shifts all four points and the label together, so the ratio and the label's
                // place relative to the lines stay the same.
                if (_MODE == SELECT_MODE.ALL)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        _P[i].X += moveW;
                        _P[i].Y += moveH;
                    }
                    _TEXT_RECT.X += moveW;
                    _TEXT_RECT.Y += moveH;
                    CalcMeasure();
                    return true;
                }
                else if ((_MODE == SELECT_MODE.ALL) || (_MODE == SELECT_MODE.LINE1))
                {
                    // Moving both ends of the first line by the same amount keeps its length, so
                    // the ratio does not change.
                    _P[0].X += moveW;
                    _P[0].Y += moveH;
                    _P[1].X += moveW;
                    _P[1].Y += moveH;
                    CalcMeasure();
                    return true;
                }
                else if (_MODE == SELECT_MODE.START1)
                {
                    // Moving a single endpoint changes that line's length and therefore the ratio.
                    _P[0].X += moveW;
                    _P[0].Y += moveH;
                    CalcMeasure();
                    return true;
                }
                else if (_MODE == SELECT_MODE.END1)
                {
                    _P[1].X += moveW;
                    _P[1].Y += moveH;
                    CalcMeasure();
                    return true;
                }
                else if ((_MODE == SELECT_MODE.ALL) || (_MODE == SELECT_MODE.LINE2))
                {
                    _P[2].X += moveW;
                    _P[2].Y += moveH;
                    _P[3].X += moveW;
                    _P[3].Y += moveH;
                    CalcMeasure();
                    return true;
                }
                else if (_MODE == SELECT_MODE.START2)
                {
                    _P[2].X += moveW;
                    _P[2].Y += moveH;            
                    CalcMeasure();
                    return true;
                }
                else if (_MODE == SELECT_MODE.END2)
                {
                    _P[3].X += moveW;
                    _P[3].Y += moveH;
                    CalcMeasure();
                    return true;
                }
                else if ((_MODE == SELECT_MODE.TEXT) || (_MODE == SELECT_MODE.ALL))
                {
                    // Only the label moves here; the ratio stays the same.
                    _TEXT_RECT.X += moveW;
                    _TEXT_RECT.Y += moveH;
                    CalcMeasure();

                    return true;
                }
            }
            else if (_STAT == EVENT_STATUS.END1)
        		{
            		// Rubber-band preview: the pending end point follows the cursor, which also
            		// replaces the (-1,-1) marker set by MouseDown.
            		_P[1] = PointToImage(e.X, e.Y);
        		}
        		else if(_STAT == EVENT_STATUS.END2)
        		{
            		_P[3] = PointToImage(e.X, e.Y);
        		}
            return false;
        }

        /// <summary>
        /// Release changes no state; it only reports whether the shape is complete.
        /// </summary>
        public override bool MouseUp(MouseEventArgs e)
        {
            return IsComplete();
        }

        /// <summary>
        /// ps and pe are in image coordinates. Within 5 units of each other on both axes, the call
        /// counts as a click and returns the part under ps; otherwise it is a drag rectangle and
        /// returns ALL if it encloses any point or any label corner, else NONE.
        /// </summary>
        public override int HitTestAll(PointF ps, PointF pe)
        {
            PointF LT = PointToView(ps.X, ps.Y);
            PointF RB = PointToView(pe.X, pe.Y);
            // The label box position is converted to view coordinates, so the single-point test
            // against it uses LT, the view position of ps.
            RectangleF textRect = new RectangleF(PointToView(_TEXT_RECT.X, _TEXT_RECT.Y), new SizeF(_TEXT_RECT.Width, _TEXT_RECT.Height));

            if ((Math.Abs(ps.X - pe.X) < 5) && (Math.Abs(ps.Y - pe.Y) < 5))
            {
                // Endpoints are checked before lines and lines before the label, so a click on an
                // endpoint selects just that endpoint even though it also lies on its line.
                if (HitTest(ps, _P[0]))
                    return (int)SELECT_MODE.START1;
                else if (HitTest(ps, _P[1]))
                    return (int)SELECT_MODE.END1;
                else if (HitTest(ps, _P[2]))
                    return (int)SELECT_MODE.START2;
                else if (HitTest(ps, _P[3]))
                    return (int)SELECT_MODE.END2;
                else if (HitTest(ps, _P[0], _P[1]))
                    return (int)SELECT_MODE.LINE1;
                else if (HitTest(ps, _P[2], _P[3]))
                    return (int)SELECT_MODE.LINE2;
                else if (textRect.Contains(LT))
                    return (int)SELECT_MODE.TEXT;
            }
            else
            {
                // Points are tested against the image-space span rectangle, while the label
                // corners are tested against the same corners converted to view coordinates.
                RectangleF rect = SpanRect(ps, pe);
                RectangleF view = new RectangleF(LT.X, LT.Y, RB.X - LT.X, RB.Y - LT.Y);

                if (rect.Contains(_P[0]) == true) return (int)SELECT_MODE.ALL;
                if (rect.Contains(_P[1]) == true) return (int)SELECT_MODE.ALL;
                if (rect.Contains(_P[2]) == true) return (int)SELECT_MODE.ALL;
                if (rect.Contains(_P[3]) == true) return (int)SELECT_MODE.ALL;
                if (view.Contains(textRect.Left, textRect.Top) == true) return (int)SELECT_MODE.ALL;
                if (view.Contains(textRect.Right, textRect.Top) == true) return (int)SELECT_MODE.ALL;
                if (view.Contains(textRect.Left, textRect.Bottom) == true) return (int)SELECT_MODE.ALL;
                if (view.Contains(textRect.Right, textRect.Bottom) == true) return (int)SELECT_MODE.ALL;
            }
            return (int)SELECT_MODE.NONE;
        }

        /// <summary>
        /// True when HitTestAll finds any part, in either click or rectangle mode.
        /// </summary>
        public override bool IsHit(PointF ps, PointF pe)
        {
            if (HitTestAll(ps, pe) != (int)SELECT_MODE.NONE) return true;
            return false;
        }

        /// <summary>
        /// ps and pe are converted to image space before hit testing; the result stays in _MODE and
        /// decides what MouseMove drags and which handles Draw shows.
        /// </summary>
        public override bool Select(PointF ps, PointF pe)
        {
            ps = PointToImage(ps.X, ps.Y);
            pe = PointToImage(pe.X, pe.Y);

            _MODE = (SELECT_MODE)HitTestAll(ps, pe);
            if (_MODE != SELECT_MODE.NONE) return true;
            return false;
        }


        /// <summary>
        /// Clears the selection so IsSelect returns false and Draw shows no handles.
        /// </summary>
        public override void UnSelect()
        {
            _MODE = SELECT_MODE.NONE;
        }

        /// <summary>
        /// The label is measured on every paint, so the size HitTestAll uses follows the latest
        /// text and font. Completed shapes get lines, label and connector, while unfinished ones
        /// get the red first line and the dotted preview.
        /// </summary>
        public override void Draw(Graphics g, Rectangle dst, float zoom, PointF location)
        {
            Pen penYellow = new Pen(Color.White, 1);
            Pen penLine = new Pen(_LINE_COLOR, _LINE_WIDTH);
            Brush foreBrush = new SolidBrush(Color.Black);
            Brush textBrush = new SolidBrush(_TEXT_COLOR);
            StringFormat sf = new StringFormat();
            SizeF rt;


            rt = g.MeasureString(_TEXT, _TEXT_FONT);
            _TEXT_RECT.Width = (int)rt.Width;
            _TEXT_RECT.Height = (int)rt.Height;

            RectangleF rect = new RectangleF(PointToView(_TEXT_RECT.X, _TEXT_RECT.Y), rt);


            if (_STAT == EVENT_STATUS.COMPLETE)
            {

                // 선택할 수 있는 영역 그리기
                if ((_MODE == SELECT_MODE.ALL) || (_MODE == SELECT_MODE.LINE1) || (_MODE == SELECT_MODE.START1) || (_MODE == SELECT_MODE.END1))
                {
                    // A line's endpoint handles appear when that line, either of its endpoints, or
                    // the whole shape is selected.
                    DrawShapeHandle(g, _P[0].X, _P[0].Y);
                    DrawShapeHandle(g, _P[1].X, _P[1].Y);
                }
                if ((_MODE == SELECT_MODE.ALL) || (_MODE == SELECT_MODE.LINE2) || (_MODE == SELECT_MODE.START2) || (_MODE == SELECT_MODE.END2))
                {
                    DrawShapeHandle(g, _P[2].X, _P[2].Y);
                    DrawShapeHandle(g, _P[3].X, _P[3].Y);
                }

                // text 영역 표시하기
                if ((_MODE == SELECT_MODE.ALL) || (_MODE == SELECT_MODE.TEXT))
                {
                    // Label selection frame: white corner squares and outline, then black ones
                    // inset by one pixel, so the frame shows against both light and dark image
                    // areas.
                    penYellow.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                    penYellow.Color = Color.White;
                    g.DrawRectangle(penYellow, rect.Left - 5, rect.Top - 5, 10, 10);
                    g.DrawRectangle(penYellow, rect.Right - 5, rect.Top - 5, 10, 10);
                    g.DrawRectangle(penYellow, rect.Left - 5, rect.Bottom - 5, 10, 10);
                    g.DrawRectangle(penYellow, rect.Right - 5, rect.Bottom - 5, 10, 10);
                    g.DrawRectangle(penYellow, rect.X, rect.Y, rect.Width, rect.Height);

                    penYellow.Color = Color.Black;
                    g.DrawRectangle(penYellow, rect.Left - 4, rect.Top - 4, 8, 8);
                    g.DrawRectangle(penYellow, rect.Right - 4, rect.Top - 4, 8, 8);
                    g.DrawRectangle(penYellow, rect.Left - 4, rect.Bottom - 4, 8, 8);
                    g.DrawRectangle(penYellow, rect.Right - 4, rect.Bottom - 4, 8, 8);
                    g.DrawRectangle(penYellow, rect.X + 1, rect.Y + 1, rect.Width - 2, rect.Height - 2);
                }

                penLine.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

                // 선 그리기
                DrawLine(g, penLine, _P[0], _P[1]);
                DrawLine(g, penLine, _P[2], _P[3]);

                // text 그리기
                g.DrawString(_TEXT, _TEXT_FONT, foreBrush, rect.X, rect.Y, sf);
                g.DrawString(_TEXT, _TEXT_FONT, foreBrush, rect.X + 2, rect.Y, sf);
                g.DrawString(_TEXT, _TEXT_FONT, foreBrush, rect.X, rect.Y + 2, sf);
                g.DrawString(_TEXT, _TEXT_FONT, foreBrush, rect.X + 2, rect.Y + 2, sf);
                g.DrawString(_TEXT, _TEXT_FONT, textBrush, rect.X + 1, rect.Y + 1, sf);

                penYellow.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                // prepare measure ·
                PointF fulcrum1 = CenterOfLine(_P[0], _P[1]);
                PointF fulcrum2 = CenterOfLine(_P[2], _P[3]);
                penYellow.Color = Color.White;
                DrawLine(g, penYellow, fulcrum1.X, fulcrum1.Y, fulcrum2.X, fulcrum2.Y);
                penYellow.Color = Color.Black;
                DrawLine(g, penYellow, fulcrum1.X + 1, fulcrum1.Y + 1, fulcrum2.X + 1, fulcrum2.Y + 1);

                PointF fulcrum = CenterOfLine(fulcrum1, fulcrum2);
                PointF nearest = NearestPointF(fulcrum, _TEXT_RECT);
                penYellow.Color = Color.White;
                DrawLine(g, penYellow, fulcrum.X, fulcrum.Y, nearest.X, nearest.Y);

                penYellow.Color = Color.Black;
                DrawLine(g, penYellow, fulcrum.X + 1, fulcrum.Y + 1, nearest.X + 1, nearest.Y + 1);
            }
            // While the second line is being placed, the finished first line is shown in red.
            if (_STAT == EVENT_STATUS.START2 || _STAT == EVENT_STATUS.END2)
            {
                penYellow.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                penYellow.Color = Color.Red;
                DrawLine(g, penYellow, _P[0], _P[1]);
            }

            if (_STAT == EVENT_STATUS.END1)
            {
                // Skips the preview while the end point still holds the (-1,-1) marker from
                // MouseDown.
                if (_P[1].X != -1 && _P[1].Y != -1)
                {
                    penYellow.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    penYellow.Color = Color.White;
                    DrawLine(g, penYellow, _P[0].X, _P[0].Y, _P[1].X, _P[1].Y);
                    penYellow.Color = Color.Black;
                    DrawLine(g, penYellow, _P[0].X + 1, _P[0].Y + 1, _P[1].X + 1, _P[1].Y + 1);
                }
            }

            if (_STAT == EVENT_STATUS.END2)
            {
                if (_P[3].X != -1 && _P[3].Y != -1)
                {
                    penYellow.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    penYellow.Color = Color.White;
                    DrawLine(g, penYellow, _P[2].X, _P[2].Y, _P[3].X, _P[3].Y);
                    penYellow.Color = Color.Black;
                    DrawLine(g, penYellow, _P[2].X + 1, _P[2].Y + 1, _P[3].X + 1, _P[3].Y + 1);
                }
            }
            // The pens, brushes and format are created on every paint and released here.
            sf.Dispose();
            foreBrush.Dispose();
            textBrush.Dispose();
            penYellow.Dispose();
            penLine.Dispose();
        }

        /// <summary>
        /// Label text is the second line's length divided by the first, with two decimals after a
        /// fixed "1:" prefix.
        /// </summary>
        public void CalcMeasure()
        {
            float l1x1 = this._P[0].X;
            float l1y1 = this._P[0].Y;
            float l1x2 = this._P[1].X;
            float l1y2 = this._P[1].Y;
            float l2x1 = this._P[2].X;
            float l2y1 = this._P[2].Y;
            float l2x2 = this._P[3].X;
            float l2y2 = this._P[3].Y;
            // Both lengths are rounded to whole pixels before dividing; e.g. lengths 5 and 10 are
            // shown as 1:2.00.
            float l1 = (int)(Math.Sqrt((l1x2 - l1x1) * (l1x2 - l1x1) + (l1y2 - l1y1) * (l1y2 - l1y1)) + 0.5);
            // Another example: lengths 2.6 and 7.5 round to 3 and 8, giving 1:2.67. If the first
            // length rounds to 0, float division gives infinity, or NaN when both are 0, rather
            // than throwing.
            float l2 = (int)(Math.Sqrt((l2x2 - l2x1) * (l2x2 - l2x1) + (l2y2 - l2y1) * (l2y2 - l2y1)) + 0.5);

            this._TEXT = string.Format("1:{0:F2}",l2/l1);
        }
    }
}
