/*
 * Draws an ellipse shape that reuses its base class's two-point placement and editing and changes
 * only how the shape is drawn. Draw builds the bounding rectangle from _P[0] and _P[1]. A complete
 * shape is drawn with the configured line color and width, plus eight handles when it is selected.
 * An incomplete shape whose second point is already set, meaning not -1, is drawn as a dotted
 * preview in two tones.
 */
using System;

using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Xml;

namespace Mivotix.Dicom.View
{
    /// <summary>
    /// 원: DcmShapeDrawingSquare 와 같이 두 점(외접 사각형)으로 놓고 편집하며, 타원으로 그린다.
    /// </summary>
    public class DcmShapeDrawingCircle : DcmShapeDrawingSquare
    {
        public DcmShapeDrawingCircle(Control parent, DcmViewImage dcmViewImage, XmlElement shape)
            : base(parent, dcmViewImage, shape)
        {
            // Runs after the base constructor, so the recorded type is the circle type rather than
            // the base square type.
            _TYPE = TypeDrawingCircle;
        }

        public override void Draw(Graphics g, Rectangle dst, float zoom, PointF location)
        {
            // Width and height can be negative when the second point lies above or left of the
            // first. For example, P0 (50,50) and P1 (10,20) give width -40 and height -30, and
            // Left and Right are still 50 and 10, so the handles land on the two placed corners.
            RectangleF rt = new RectangleF(_P[0].X, _P[0].Y, _P[1].X - _P[0].X, _P[1].Y - _P[0].Y);

            if (IsComplete())
            {
                if (IsSelect())
                {
                    // Four corner handles, followed by the four edge midpoints below, give eight
                    // handles in total.
                    DrawShapeHandle(g, rt.Left, rt.Top);
                    DrawShapeHandle(g, rt.Right, rt.Top);
                    DrawShapeHandle(g, rt.Left, rt.Bottom);
                    DrawShapeHandle(g, rt.Right, rt.Bottom);
                    PointF[] centers = {
                        CenterOfLine(new PointF(rt.Left, rt.Top), new PointF(rt.Right, rt.Top)),
                        CenterOfLine(new PointF(rt.Left, rt.Bottom), new PointF(rt.Right, rt.Bottom)),
                        CenterOfLine(new PointF(rt.Left, rt.Top), new PointF(rt.Left, rt.Bottom)),
                        CenterOfLine(new PointF(rt.Right, rt.Top), new PointF(rt.Right, rt.Bottom)) };
                    foreach (PointF c in centers)
                        DrawShapeHandle(g, c.X, c.Y);
                }
                using (Pen lpen = new Pen(_LINE_COLOR, _LINE_WIDTH))
                    DrawEllipse(g, lpen, rt);
            }
            else if (_P[1].X != -1 && _P[1].Y != -1)
            {
                // Dotted preview while the second point follows the mouse.
                using (Pen p = new Pen(Color.White, 1))
                {
                    // The white dotted ellipse and the black one inset by 1 pixel on each side
                    // keep the preview visible on both light and dark images.
                    p.DashStyle = DashStyle.Dot;
                    DrawEllipse(g, p, rt);
                    p.Color = Color.Black;
                    DrawEllipse(g, p, new RectangleF(rt.X + 1, rt.Y + 1, rt.Width - 2, rt.Height - 2));
                }
            }
        }
    }
}
