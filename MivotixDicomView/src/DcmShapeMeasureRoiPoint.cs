/*
 * Implements a circular region-of-interest measurement placed on a DICOM image. A single MouseDown
 * in the START state drops a small circle around the pointer, computes pixel statistics inside its
 * bounding square and attaches a movable text label. Geometry lives in _P, where _P[0] is the
 * centre and _P[1] a point on the rim, both in image coordinates. The label's position is also in
 * image coordinates, but its width and height are view sizes refreshed by Draw. Select and
 * ChangeCursor run HitTestAll, and Select stores its result in _MODE; MouseMove then drags the
 * circle or the label by deltas from _CUR and re-runs CalcMeasure after each move so the label
 * text follows.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections;
using System.Xml;
using Mivotix.Dicom.Data;

namespace Mivotix.Dicom.View
{
    public class DcmShapeMeasureRoiPoint : DcmShapeItem
    {
        /// <summary>
        /// Lifecycle of the shape: START waits for the placing click, COMPLETE allows selection and
        /// dragging, END draws a dotted preview with _P[1] following the pointer, and MouseDown
        /// treats IDLE like COMPLETE.
        /// </summary>
        public enum EVENT_STATUS
        {
            IDLE = 0,
            START,
            END,
            COMPLETE
        };

        /// <summary>
        /// Hit-test results, cast to and from int by HitTestAll and Select. HitTestAll in this
        /// class yields only NONE, CIRCLE (point inside the circle's bounding square), TEXT (point
        /// on the label) or ALL (drag rectangle touching a corner).
        /// </summary>
        public enum SELECT_MODE
        {
            NONE = 0,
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
        /// Starts at START so a new shape is placed by the first MouseDown; the constructor jumps
        /// to COMPLETE when the XML restore succeeds.
        /// </summary>
        private EVENT_STATUS _STAT = EVENT_STATUS.START;
        private SELECT_MODE _MODE = SELECT_MODE.NONE;
        /// <summary>
        /// Last pointer position in image coordinates, set on MouseDown and on each left-drag move;
        /// MouseMove uses it as the anchor for the per-event delta.
        /// </summary>
        private PointF _CUR;

        public DcmShapeMeasureRoiPoint(Control parent, DcmViewImage dcmViewImage, XmlElement shape) : base(parent, dcmViewImage)
        {
            // _P[0] is the circle centre and _P[1] lies on its rim, so their distance, rounded, is
            // the radius everywhere it is recomputed.
            this._P = new PointF[2];
            this._TEXT_FONT = new Font("Courier New", 20, FontStyle.Regular);
            this._TEXT_COLOR = Color.White;
            this._TEXT_RECT = new Rectangle();
            this._TYPE = TypeMeasureRoiPoint;

            // Only a successful restore marks the shape complete; otherwise it stays in START
            // awaiting placement by mouse.
            if (this.DcmPutXML(shape))
            {
                this._STAT = EVENT_STATUS.COMPLETE;
            }
        }

        public override bool IsComplete()
        {
            if (this._STAT != EVENT_STATUS.COMPLETE)
            {
                return false;
            }

            return true;
        }

        public override bool IsSelect()
        {
            if (this._MODE == SELECT_MODE.NONE)
            {
                return false;
            }

            return true;
        }

        public override bool MouseDown(MouseEventArgs e)
        {
            switch (this._STAT)
            {
                case EVENT_STATUS.START:
                    {
                        this._P[0] = this.PointToImage(e.X, e.Y);
                        // The rim point is offset by 5 view pixels diagonally and then converted,
                        // so the radius depends on the view-to-image mapping. If PointToImage were
                        // a plain identity, the distance would be sqrt(50) ≈ 7.07, and adding 0.5
                        // before truncating gives a radius of 7.
                        this._P[1] = this.PointToImage(e.X + 5, e.Y + 5);

                        int t0 = (int)(Math.Sqrt((double)((this._P[1].X - this._P[0].X) * (this._P[1].X - this._P[0].X) + (this._P[1].Y - this._P[0].Y) * (this._P[1].Y - this._P[0].Y))) + 0.5);
                        RectangleF r0 = new RectangleF(this._P[0].X - t0, this._P[0].Y - t0, t0 * 2, t0 * 2);

                        // Rebuilds both points from the integer-radius square: the centre stays
                        // put and _P[1] moves to the square's right-middle, exactly t0 to the
                        // right, so later radius calculations give t0 again.
                        this._P[0].X = r0.Left + r0.Width / 2;
                        this._P[0].Y = r0.Top + r0.Height / 2;
                        this._P[1].X = r0.Left + r0.Width;
                        this._P[1].Y = r0.Top + r0.Height / 2;

                        // Places the label left of and below the circle, with its right edge at
                        // the square's left edge and 10 units under its bottom. The 100 by 25 size
                        // is provisional; Draw replaces it with the measured text size.
                        this._TEXT_RECT = new RectangleF(r0.Left - 100, r0.Bottom + 10, 100, 25);

                        this.CalcMeasure();

                        // Placement finishes in this one click, so ShapeComplete is called once
                        // and the returned IsComplete value becomes true.
                        this._STAT = EVENT_STATUS.COMPLETE;
                        this.ShapeComplete();
                    }
                    break;
                case EVENT_STATUS.IDLE:
                case EVENT_STATUS.COMPLETE:
                    // Records the drag anchor; MouseMove measures movement relative to this point.
                    this._CUR = this.PointToImage(e.X, e.Y);
                    break;
            }

            return this.IsComplete();
        }

        public override void ChangeCursor(MouseEventArgs e)
        {
            // Acts only while the left button is not held, so the cursor is left alone during a
            // drag. The same point is passed as both corners so HitTestAll takes its click branch.
            if (e.Button != MouseButtons.Left && this.IsComplete())
            {
                PointF p = this.PointToImage(e.X, e.Y);
                int m = this.HitTestAll(p, p);

                // Over the circle or the label the cursor becomes SizeAll; otherwise it is not
                // changed here.
                if (m == (int)SELECT_MODE.CIRCLE || m == (int)SELECT_MODE.TEXT)
                {
                    this.parent.Cursor = Cursors.SizeAll;
                }
            }
        }
        
        public override bool MouseMove(MouseEventArgs e)
        {
            // Drags apply only to a complete shape; the delta is taken in image coordinates so it
            // matches the units of _P and of the label position.
            if (e.Button == MouseButtons.Left && this._STAT == EVENT_STATUS.COMPLETE)
            {
                PointF p = this.PointToImage(e.X, e.Y);
                float i = p.X - this._CUR.X;
                float j = p.Y - this._CUR.Y;

                // Updating the anchor on each event makes every move add only its own increment.
                // For example, moving from (10,10) to (12,13) and then to (15,13) shifts the shape
                // by (2,3) and then by (3,0).
                this._CUR = this.PointToImage(e.X, e.Y);

                // Only CIRCLE and TEXT move anything; with ALL or any other mode the method falls
                // through and returns false.
                switch (this._MODE)
                {
                    case SELECT_MODE.CIRCLE:
                        // Both points move together, so the radius is unchanged; CalcMeasure
                        // re-reads the pixels under the new position.
                        this._P[0].X += i;
                        this._P[0].Y += j;
                        this._P[1].X += i;
                        this._P[1].Y += j;
                        this.CalcMeasure();
                        return true;
                    case SELECT_MODE.TEXT:
                        this._TEXT_RECT.X += i;
                        this._TEXT_RECT.Y += j;
                        // Moving the label leaves the region unchanged, but CalcMeasure still
                        // rebuilds the text.
                        this.CalcMeasure();
                        return true;
                }
            }
            else if (this._STAT == EVENT_STATUS.END)
            {
                // In END the rim point tracks the pointer for the dotted preview in Draw, and
                // false is returned.
                this._P[1] = this.PointToImage(e.X, e.Y);
            }

            return false;
        }

        public override bool MouseUp(MouseEventArgs e)
        {
            return this.IsComplete();
        }

        /// <summary>
        /// Both arguments are in image coordinates. The circle is tested in image space against its
        /// bounding square, and the label in view space after converting its position. The label's
        /// width and height are already view sizes and are refreshed only by Draw.
        /// </summary>
        public override int HitTestAll(PointF ps, PointF pe)
        {
            PointF tps = this.PointToView(ps.X, ps.Y);
            PointF tpe = this.PointToView(pe.X, pe.Y);
            RectangleF rt = new RectangleF(this.PointToView(this._TEXT_RECT.X, this._TEXT_RECT.Y), new SizeF(this._TEXT_RECT.Width, this._TEXT_RECT.Height));
            int r0 = (int)(Math.Sqrt((double)((this._P[1].X - this._P[0].X) * (this._P[1].X - this._P[0].X) + (this._P[1].Y - this._P[0].Y) * (this._P[1].Y - this._P[0].Y))) + 0.5);
            RectangleF r1 = new RectangleF(this._P[0].X - r0, this._P[0].Y - r0, r0 * 2, r0 * 2);

            // Points closer than 5 image units on both axes count as a click. The circle is
            // checked first, so CIRCLE wins where the square and the label overlap. A point in a
            // corner of the square but outside the circle still hits CIRCLE.
            if (Math.Abs((ps.X - pe.X)) < 5 && Math.Abs((ps.Y - pe.Y)) < 5)
            {
                if (r1.Contains(ps))
                {
                    return (int) SELECT_MODE.CIRCLE;
                }
                else if (rt.Contains(tps))
                {
                    return (int)SELECT_MODE.TEXT;
                }
            }
            else
            {
                // A larger drag selects the whole shape if any corner of the circle's bounding
                // square, or of the label, lies inside the dragged rectangle, in whichever
                // direction it was dragged.
                RectangleF r2 = SpanRect(ps, pe);
                // Label corners are compared with the drag rectangle in view coordinates, and
                // circle corners with the one in image coordinates.
                RectangleF r3 = SpanRect(tps, tpe);

                if (r2.Contains(new PointF(r1.Left, r1.Top)))
                {
                    return (int) SELECT_MODE.ALL;
                }
                else if (r2.Contains(new PointF(r1.Right, r1.Top)))
                {
                    return (int)SELECT_MODE.ALL;
                }
                else if (r2.Contains(new PointF(r1.Left, r1.Bottom)))
                {
                    return (int)SELECT_MODE.ALL;
                }
                else if (r2.Contains(new PointF(r1.Right, r1.Bottom)))
                {
                    return (int)SELECT_MODE.ALL;
                }
                else if (r3.Contains(rt.Left, rt.Top))
                {
                    return (int)SELECT_MODE.ALL;
                }
                else if (r3.Contains(rt.Right, rt.Top))
                {
                    return (int)SELECT_MODE.ALL;
                }
                else if (r3.Contains(rt.Left, rt.Bottom))
                {
                    return (int)SELECT_MODE.ALL;
                }
                else if (r3.Contains(rt.Right, rt.Bottom))
                {
                    return (int)SELECT_MODE.ALL;
                }
            }

            // Also reached for a click that misses both the square and the label.
            return (int)SELECT_MODE.NONE;
        }

        public override bool IsHit(PointF ps, PointF pe)
        {
            if (this.HitTestAll(ps, pe) != (int)SELECT_MODE.NONE)
            {
                return true;
            }

            return false;
        }

        public override bool Select(PointF ps, PointF pe)
        {
            // Select receives view coordinates, unlike HitTestAll. It stores the result so Draw
            // and MouseMove act on it until UnSelect or the next Select.
            ps = this.PointToImage(ps.X, ps.Y);
            pe = this.PointToImage(pe.X, pe.Y);
            this._MODE = (SELECT_MODE)this.HitTestAll(ps, pe);

            if (this._MODE != SELECT_MODE.NONE)
            {
                return true;
            }

            return false;
        }

        public override void UnSelect()
        {
            this._MODE = SELECT_MODE.NONE;
        }

        /// <summary>
        /// Draw also writes the measured text size into _TEXT_RECT, which HitTestAll relies on. The
        /// circle's square stays in image coordinates and goes to the base helpers, while the label
        /// box t0 is converted to view coordinates and drawn directly on g.
        /// </summary>
        public override void Draw(Graphics g, Rectangle dst, float zoom, PointF location)
        {
            Pen p0 = new Pen(Color.White, 1.0F);
            Pen p1 = new Pen(this._LINE_COLOR, 2.0F);
            Brush b0 = new SolidBrush(Color.Black);
            Brush b1 = new SolidBrush(this._TEXT_COLOR);
            StringFormat f0 = new StringFormat();

            SizeF sz = g.MeasureString(this._TEXT, this._TEXT_FONT);

            // Width and height are truncated to whole pixels.
            this._TEXT_RECT.Width = (int)sz.Width;
            this._TEXT_RECT.Height = (int)sz.Height;

            RectangleF t0 = new RectangleF(this.PointToView(this._TEXT_RECT.X, this._TEXT_RECT.Y), new SizeF(sz.Width, sz.Height));

            int t1 = (int)(Math.Sqrt((double)((this._P[1].X - this._P[0].X) * (this._P[1].X - this._P[0].X) + (this._P[1].Y - this._P[0].Y) * (this._P[1].Y - this._P[0].Y))) + 0.5);
            RectangleF r0 = new RectangleF(this._P[0].X - t1, this._P[0].Y - t1, t1 * 2, t1 * 2);

            if (this._STAT == EVENT_STATUS.COMPLETE)
            {
                if (this._MODE != SELECT_MODE.NONE)
                {
                #region [ - 고정된 모서리 선 그리기 - ]

                    this.CenterOfLine(new PointF(r0.Left, r0.Top), new PointF(r0.Right, r0.Top));
                    this.CenterOfLine(new PointF(r0.Left, r0.Bottom), new PointF(r0.Right, r0.Bottom));
                    this.CenterOfLine(new PointF(r0.Left, r0.Top), new PointF(r0.Left, r0.Bottom));
                    this.CenterOfLine(new PointF(r0.Right, r0.Top), new PointF(r0.Right, r0.Bottom));

                    // Corner handles on the circle show unless only the label is selected.
                    if (this._MODE == SELECT_MODE.ALL || this._MODE != SELECT_MODE.TEXT)
                    {
                        this.DrawShapeHandle(g, r0.Left, r0.Top);
                        this.DrawShapeHandle(g, r0.Right, r0.Top);
                        this.DrawShapeHandle(g, r0.Left, r0.Bottom);
                        this.DrawShapeHandle(g, r0.Right, r0.Bottom);
                    }

                    // Label handles are a white 10-pixel square at each corner plus a white
                    // outline, then a black 8-pixel square and outline inset by 1, so the marks
                    // stay visible on light or dark pixels.
                    if (this._MODE == SELECT_MODE.ALL || this._MODE == SELECT_MODE.TEXT)
                    {
                        p0.DashStyle = DashStyle.Solid;
                        p0.Color = Color.White;
                        g.DrawRectangle(p0, t0.Left - 5, t0.Top - 5, 10.0F, 10.0F);
                        g.DrawRectangle(p0, t0.Right - 5, t0.Top - 5, 10.0F, 10.0F);
                        g.DrawRectangle(p0, t0.Left - 5, t0.Bottom - 5, 10.0F, 10.0F);
                        g.DrawRectangle(p0, t0.Right - 5, t0.Bottom - 5, 10.0F, 10.0F);
                        g.DrawRectangle(p0, t0.X, t0.Y, t0.Width, t0.Height);

                        p0.Color = Color.Black;
                        g.DrawRectangle(p0, t0.Left - 4, t0.Top - 4, 8.0F, 8.0F);
                        g.DrawRectangle(p0, t0.Right - 4, t0.Top - 4, 8.0F, 8.0F);
                        g.DrawRectangle(p0, t0.Left - 4, t0.Bottom - 4, 8.0F, 8.0F);
                        g.DrawRectangle(p0, t0.Right - 4, t0.Bottom - 4, 8.0F, 8.0F);
                        g.DrawRectangle(p0, t0.X + 1, t0.Y + 1, t0.Width - 2, t0.Height - 2);
                    }

                #endregion
                }

                p1.DashStyle = DashStyle.Solid;

                #region [ - 원 그리기 - ]

                this.DrawEllipse(g, p1, r0);

                #endregion

                #region [ - 내용 그림자 그리기 - ]

                // Four black copies offset by 0 or 2 pixels on each axis, with the coloured text
                // then drawn at (1,1), give the label a one-pixel dark outline.
                g.DrawString(this._TEXT, this._TEXT_FONT, b0, t0.X, t0.Y, f0);
                g.DrawString(this._TEXT, this._TEXT_FONT, b0, t0.X + 2, t0.Y, f0);
                g.DrawString(this._TEXT, this._TEXT_FONT, b0, t0.X, t0.Y + 2, f0);
                g.DrawString(this._TEXT, this._TEXT_FONT, b0, t0.X + 2, t0.Y + 2, f0);

                #endregion

                #region [ - 내용 그리기 - ]

                g.DrawString(this._TEXT, this._TEXT_FONT, b1, t0.X + 1, t0.Y + 1, f0);

                #endregion

                #region [ - 라인 그리기 - ]

                p0.DashStyle = DashStyle.Solid;

                // The leader line ends come from alternating NearestPointF between the circle's
                // square and the label rectangle, starting from the label's top-left and seeding
                // each call with the previous result. _TEXT_RECT is passed as stored, with an
                // image position and a view size.
                PointF n0 = this.NearestPointF(new PointF(this._TEXT_RECT.X, this._TEXT_RECT.Y), r0);
                PointF n1 = this.NearestPointF(n0, this._TEXT_RECT);
                n0 = this.NearestPointF(n1, r0);
                n1 = this.NearestPointF(n0, this._TEXT_RECT);

                p0.Color = Color.White;
                // A white line plus a black copy offset by one pixel, matching the shadowed text.
                this.DrawLine(g, p0, n0.X, n0.Y, n1.X, n1.Y);

                p0.Color = Color.Black;
                this.DrawLine(g, p0, n0.X + 1, n0.Y + 1, n1.X + 1, n1.Y + 1);

                #endregion
            }
            else if (this._STAT == EVENT_STATUS.END)
            {
                // A -1 in either coordinate of _P[1] suppresses the dotted preview.
                if (this._P[1].X != -1 && this._P[1].Y != -1)
                {
                    p0.DashStyle = DashStyle.Dot;
                    p0.Color = Color.White;
                    this.DrawEllipse(g, p0, r0);
                    this.DrawRectangle(g, p0, r0.X, r0.Y, r0.Width, r0.Height);

                    p0.Color = Color.Black;
                    this.DrawEllipse(g, p0, new RectangleF(r0.X + 1, r0.Y + 1, r0.Width - 2, r0.Height - 2));
                    this.DrawRectangle(g, p0, r0.X + 1, r0.Y + 1, r0.Width - 2, r0.Height - 2);
                }
            }

            // Pens, brushes and the string format are created on each call and disposed here.
            f0.Dispose();
            b0.Dispose();
            b1.Dispose();
            p0.Dispose();
            p1.Dispose();
        }

        /// <summary>
        /// 현재 ROI에 포함된 픽셀 정보 구하기
        /// </summary>
        public void CalcMeasure()
        {
            // Recomputes the integer radius the same way as MouseDown, Draw and HitTestAll, so the
            // statistics are taken for the same square Draw uses, with its bounds truncated to
            // ints.
            float x0 = this._P[0].X, y0 = this._P[0].Y;
            float x1 = this._P[1].X, y1 = this._P[1].Y;

            int r0 = (int)(Math.Sqrt((double)((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0))) + 0.5);
            RectangleF r1 = new RectangleF(x0 - r0, y0 - r0, r0 * 2, r0 * 2);

            DcmDataImage cur = this.dcmViewImage.GetImageData();
            Hashtable info = Mivotix.Dicom.View.DcmShapeMeasureROI.ROI(this.dcmViewImage.globalInfo, cur, this.dcmViewImage.FramesIndex, (int)r1.Left, (int)r1.Top, (int)r1.Width, (int)r1.Height, true);

            // When ROI returns null the previous _TEXT is kept, so the label can still show values
            // from an earlier position.
            if (info == null)
            {
                return;
            }

            // Builds three lines: average and standard deviation to two decimals, max and min as
            // returned, and the area from CalcAreaCircle using the square and PixelSpacing
            // elements 1 and 0. For a radius of 7 the square passed is 14 by 14.
            this._TEXT = "Ave:" + string.Format("{0:F2}", info["Ave"]) + "\r\nMax:" + info["Max"] + " Min:" + info["Min"] + " SD:" + string.Format("{0:F2}", info["SD"]) + "\r\nAreas:" + this.CalcAreaCircle(r1, this.PixelSpacing[1], this.PixelSpacing[0]);    
        }
    }
}
