/*
 * Lets the user draw a rectangle on a DICOM view with two clicks, then resize or move it by
 * dragging handles. The shape is held in two points, _P[0] and _P[1], and a state field _STAT that
 * moves from START through END to COMPLETE as MouseDown is called. Once the shape is complete,
 * Select runs HitTestAll to turn a click or a drag box into a SELECT_MODE. MouseMove then uses
 * that mode to shift the matching coordinates by the mouse delta measured from _CUR, which
 * MouseDown sets. Draw paints a dotted preview while the second corner is pending, and afterwards
 * the solid outline, with handles when the shape is selected.
 */
using System;

using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Xml;

using Mivotix.Dicom.Data.Decode;
using Mivotix.Dicom.Dict;
namespace Mivotix.Dicom.View
{
    /// <summary>
    /// Rectangle annotation whose two points are stored after PointToImage converts them from mouse
    /// positions.
    /// </summary>
    public class DcmShapeDrawingSquare : DcmShapeItem
    {
        /// <summary>
        /// A new shape starts in START; IDLE is handled like COMPLETE in MouseDown and is never
        /// assigned in this class.
        /// </summary>
        public enum EVENT_STATUS { IDLE = 0, START, END, COMPLETE };
        /// <summary>
        /// Values 1 to 10 match the codes HitTestAll returns, so Select can cast the result
        /// directly: four corners, four edge midpoints, ALL (9) for a drag box covering a handle,
        /// and CIRCLE (10) for a click inside the rectangle, which moves the whole shape.
        /// </summary>
        public enum SELECT_MODE { NONE = 0, LT, RT, LB, RB, TC, BC, LC, RC, ALL, CIRCLE };

        /// <summary>
        /// Starts at START so the first click places a corner; the constructor jumps to COMPLETE
        /// when the shape is loaded from XML.
        /// </summary>
        EVENT_STATUS _STAT = EVENT_STATUS.START;
        SELECT_MODE _MODE = SELECT_MODE.NONE;

        /// <summary>
        /// Last mouse position in image coordinates; MouseMove measures each drag step from it and
        /// then overwrites it, so the deltas are incremental.
        /// </summary>
        PointF _CUR;


        public DcmShapeDrawingSquare(Control parent, DcmViewImage dcmViewImage, XmlElement shape)
            : base(parent, dcmViewImage)
        {
            // Holds the first click and the second click, or the live cursor while the second
            // corner is still being placed.
            _P = new PointF[2];
            _TYPE = TypeDrawingSquare;
            // When DcmPutXML accepts the element, the shape is ready for selection and editing
            // without any clicks.
            if (DcmPutXML(shape)) _STAT = EVENT_STATUS.COMPLETE;


        }


        public override bool IsComplete()
        {
            if (_STAT != EVENT_STATUS.COMPLETE) return false;

            return true;
        }
        public override bool IsSelect()
        {
            if (_MODE == SELECT_MODE.NONE) return false;
            else return true;
        }

        public override bool MouseDown(MouseEventArgs e)
        {
            switch (_STAT)
            {
                case EVENT_STATUS.START:
                    _P[0] = PointToImage(e.X, e.Y);
                    // (-1,-1) marks the second corner as unset, so Draw skips the dotted preview
                    // until MouseMove replaces it.
                    _P[1] = new PointF(-1.0f, -1.0f);
                    _STAT = EVENT_STATUS.END;
                    break;

                case EVENT_STATUS.END:
                    _P[1] = PointToImage(e.X, e.Y);
                    // SortCorners runs before COMPLETE is set; the resize cases in MouseMove treat
                    // _P[0] as the left/top corner and _P[1] as the right/bottom one.
                    SortCorners();
                    _STAT = EVENT_STATUS.COMPLETE;
                    ShapeComplete();
                    break;

                case EVENT_STATUS.COMPLETE:
                case EVENT_STATUS.IDLE:
                    // Records the press point as the drag anchor for MouseMove.
                    _CUR = PointToImage(e.X, e.Y);
                    break;
                default:
                    break;
            }

            // True only after the second click, or on any later click on a finished shape.
            return IsComplete();
        }

        public override void ChangeCursor(MouseEventArgs e)
        {
            // The cursor changes only while hovering with the left button up over a finished
            // shape; codes 0 and 9 leave the current cursor in place.
            if (e.Button != MouseButtons.Left && IsComplete())
            {
                PointF pt = PointToImage(e.X, e.Y);
                // Passing the same point twice makes HitTestAll treat it as a click.
                switch (HitTestAll(pt, pt))
                {
                    case 1:
                        parent.Cursor = System.Windows.Forms.Cursors.SizeNWSE;
                        break;
                    case 2:
                        parent.Cursor = System.Windows.Forms.Cursors.SizeNESW;
                        break;
                    case 3:
                        parent.Cursor = System.Windows.Forms.Cursors.SizeNESW;
                        break;
                    case 4:
                        parent.Cursor = System.Windows.Forms.Cursors.SizeNWSE;
                        break;
                    case 5:
                        parent.Cursor = System.Windows.Forms.Cursors.SizeNS;
                        break;
                    case 6:
                        parent.Cursor = System.Windows.Forms.Cursors.SizeNS;
                        break;
                    case 7:
                        parent.Cursor = System.Windows.Forms.Cursors.SizeWE;
                        break;
                    case 8:
                        parent.Cursor = System.Windows.Forms.Cursors.SizeWE;
                        break;
                    case 10:
                        parent.Cursor = System.Windows.Forms.Cursors.SizeAll;
                        break;
                }
            }
        }

        public override bool MouseMove(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && _STAT == EVENT_STATUS.COMPLETE)
            {
                PointF pt = PointToImage(e.X, e.Y);

                // Example: with _CUR at (10,10) and the mouse now at (13,8), dx = 3 and dy = -2,
                // so in LT mode _P[0] moves by (3,-2).
                float dx = pt.X - _CUR.X;
                float dy = pt.Y - _CUR.Y;

                _CUR = PointToImage(e.X, e.Y);

                switch (_MODE)
                {
                    case SELECT_MODE.LT:
                        _P[0].X += dx;
                        _P[0].Y += dy;
                        return true;
                    case SELECT_MODE.RT:
                        _P[1].X += dx;
                        // Top-right handle: the right edge is _P[1].X, but the top edge is
                        // _P[0].Y.
                        _P[0].Y += dy;
                        return true;
                    case SELECT_MODE.LB:
                        _P[0].X += dx;
                        _P[1].Y += dy;
                        return true;
                    case SELECT_MODE.RB:
                        _P[1].X += dx;
                        _P[1].Y += dy;
                        return true;
                    case SELECT_MODE.TC:
                        _P[0].Y += dy;
                        return true;
                    case SELECT_MODE.BC:
                        _P[1].Y += dy;
                        return true;
                    case SELECT_MODE.LC:
                        _P[0].X += dx;
                        return true;
                    case SELECT_MODE.RC:
                        _P[1].X += dx;
                        return true;
                    // CIRCLE shifts both points by the same amount, moving the rectangle without
                    // resizing it.
                    case SELECT_MODE.CIRCLE:
                        _P[0].X += dx;
                        _P[0].Y += dy;
                        _P[1].X += dx;
                        _P[1].Y += dy;
                        return true;
                    // NONE and ALL change nothing and fall through to return false.
                    default:
                        break;
                }
            }
            else if (_STAT == EVENT_STATUS.END)
            {
                // While the second click is pending, the free corner follows the cursor so Draw
                // can show the rubber band.
                _P[1] = PointToImage(e.X, e.Y);
                return true;
            }

            return false;
        }

        public override bool MouseUp(MouseEventArgs e)
        {
            return IsComplete();
        }

        public override int HitTestAll(PointF ps, PointF pe)
        {
            // Built from _P[0] as origin and _P[1] - _P[0] as size, so the width or height goes
            // negative once a handle is dragged past the opposite edge; the handles stay on _P[0]
            // and _P[1], and the interior test uses the spanned rectangle.
            RectangleF rt = new RectangleF(_P[0].X, _P[0].Y, _P[1].X - _P[0].X, _P[1].Y - _P[0].Y);
            PointF p01 = CenterOfLine(new PointF(rt.Left, rt.Top), new PointF(rt.Right, rt.Top));
            PointF p02 = CenterOfLine(new PointF(rt.Left, rt.Bottom), new PointF(rt.Right, rt.Bottom));
            PointF p03 = CenterOfLine(new PointF(rt.Left, rt.Top), new PointF(rt.Left, rt.Bottom));
            PointF p04 = CenterOfLine(new PointF(rt.Right, rt.Top), new PointF(rt.Right, rt.Bottom));

            // Start and end points within 5 units of each other on both axes count as a single
            // click; otherwise the pair spans a selection box.
            if (Math.Abs(ps.X - pe.X) < 5 && Math.Abs(ps.Y - pe.Y) < 5)
            {
                // Corners are tested before edge midpoints and the interior, so a corner wins
                // where handles overlap on a very small rectangle.
                if (HitTest(ps, new PointF(rt.Left, rt.Top)))        return 1;
                else if (HitTest(ps, new PointF(rt.Right, rt.Top)))  return 2;
                else if (HitTest(ps, new PointF(rt.Left, rt.Bottom)))      return 3;
                else if (HitTest(ps, new PointF(rt.Right, rt.Bottom)))      return 4;
                else if (HitTest(ps, p01))      return 5;
                else if (HitTest(ps, p02))      return 6;
                else if (HitTest(ps, p03))      return 7;
                else if (HitTest(ps, p04))      return 8;
                else if (SpanRect(_P[0], _P[1]).Contains(ps))        return 10;
            }
            else
            {
                // A drag box selects the shape (code 9) only if it contains at least one of the
                // eight handle points; a box lying wholly inside the rectangle returns 0.
                RectangleF sel = SpanRect(ps, pe);
                if (sel.Contains(new PointF(rt.Left, rt.Top)))         return 9;
                else if (sel.Contains(new PointF(rt.Right, rt.Top)))    return 9;
                else if (sel.Contains(new PointF(rt.Left, rt.Bottom)))       return 9;
                else if (sel.Contains(new PointF(rt.Right, rt.Bottom)))       return 9;
                else if (sel.Contains(p01))       return 9;
                else if (sel.Contains(p02))       return 9;
                else if (sel.Contains(p03))       return 9;
                else if (sel.Contains(p04))       return 9;
            }

            return 0;
        }

        public override bool IsHit(PointF ps, PointF pe)
        {
            if (HitTestAll(ps, pe) != 0) return true;
            return false;
        }

        public override bool Select(PointF ps, PointF pe)
        {
            // Both points are converted to image coordinates, matching _P, before testing.
            ps = PointToImage(ps.X, ps.Y);
            pe = PointToImage(pe.X, pe.Y);

            // The hit code is stored directly as the selection mode; 0 clears any previous
            // selection.
            _MODE = (SELECT_MODE)HitTestAll(ps, pe);
            if (_MODE != SELECT_MODE.NONE) return true;
            return false;
        }
        public override void UnSelect()
        {
            _MODE = SELECT_MODE.NONE;
        }

        public override void Draw(Graphics g, Rectangle dst, float zoom, PointF location)
        {
            Pen p;
            // Each pen, font, brush and format created here is disposed at the end of the method.
            p = new Pen(System.Drawing.Color.White, 1);
            Pen lpen = new Pen(_LINE_COLOR, _LINE_WIDTH);
            Font font = new Font("Courier New", 20);
            Brush backBrush = new SolidBrush(Color.Black);
            Brush foreBrush = new SolidBrush(Color.White);
            StringFormat drawFormat = new StringFormat();

            RectangleF rt = new RectangleF(_P[0].X, _P[0].Y, _P[1].X - _P[0].X, _P[1].Y - _P[0].Y);

            if (_STAT == EVENT_STATUS.COMPLETE)
            {
                // Handles are drawn only while the shape is selected.
                if (_MODE != SELECT_MODE.NONE)
                {
                    PointF p01 = CenterOfLine(new PointF(rt.Left, rt.Top), new PointF(rt.Right, rt.Top));
                    PointF p02 = CenterOfLine(new PointF(rt.Left, rt.Bottom), new PointF(rt.Right, rt.Bottom));
                    PointF p03 = CenterOfLine(new PointF(rt.Left, rt.Top), new PointF(rt.Left, rt.Bottom));
                    PointF p04 = CenterOfLine(new PointF(rt.Right, rt.Top), new PointF(rt.Right, rt.Bottom));
                    DrawShapeHandle(g, rt.Left, rt.Top);
                    DrawShapeHandle(g, rt.Right, rt.Top);
                    DrawShapeHandle(g, rt.Left, rt.Bottom);
                    DrawShapeHandle(g, rt.Right, rt.Bottom);
                    DrawShapeHandle(g, p01.X, p01.Y);
                    DrawShapeHandle(g, p02.X, p02.Y);
                    DrawShapeHandle(g, p03.X, p03.Y);
                    DrawShapeHandle(g, p04.X, p04.Y);
                }
                lpen.DashStyle = DashStyle.Solid;
                DrawRectangle(g, lpen, rt.X, rt.Y, rt.Width, rt.Height);
            }
            else if (_STAT == EVENT_STATUS.END && (_P[1].X != -1 && _P[1].Y != -1))
            {
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                p.Color = System.Drawing.Color.White;
                DrawRectangle(g, p, rt.X, rt.Y, rt.Width, rt.Height);
                p.Color = System.Drawing.Color.Black;
                DrawRectangle(g, p, rt.X + 1, rt.Y + 1, rt.Width - 2, rt.Height - 2);
            }

            drawFormat.Dispose();
            backBrush.Dispose();
            foreBrush.Dispose();
            font.Dispose();
            p.Dispose();
            lpen.Dispose();
        }
    }
}
