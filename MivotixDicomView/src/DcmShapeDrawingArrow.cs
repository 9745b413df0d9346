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
    // 화살표
	public class DcmShapeDrawingArrow : DcmShapeItem
	{
        /// <summary>
        /// Arrow steps: the first click sets the tail and the second click sets the head.
        /// </summary>
        public enum EVENT_STATUS
        {
            IDLE,
            START,
            END,
            COMPLETE
        }

        public enum SELECT_MODE
        {
            NONE,
            START,
            END,
            ALL,
            LINE,
        }

        /// <summary>
        /// A new arrow waits for its tail click; the constructor sets COMPLETE when the arrow is
        /// restored from XML.
        /// </summary>
        private EVENT_STATUS _STAT = EVENT_STATUS.START;
        private SELECT_MODE _MODE = SELECT_MODE.NONE;

        private PointF _CUR = new PointF();


		public DcmShapeDrawingArrow(Control parent, DcmViewImage dcmViewImage, XmlElement shape) : base(parent, dcmViewImage)
		{
            this.parent = parent;
            _P = new PointF[2];

            _TYPE = TypeDrawingArrow; // 화살표

            // The default width is thicker than the angle lines, so the arrowhead cap can be seen.
            _LINE_WIDTH = 3.0f;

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
            switch (_STAT)
            {
                case EVENT_STATUS.START:
                    _P[0] = PointToImage(e.X, e.Y);  // 이미지 좌표
                    // (-1,-1) means no head yet, so Draw shows no preview until the mouse moves.
                    _P[1] = new PointF(-1, -1);
                    _STAT = EVENT_STATUS.END;
                    break;

                case EVENT_STATUS.END:
                    // The high bit 0x8000 of GetAsyncKeyState is set while Shift is held down; the
                    // head's Y is then pinned to the tail's Y, which makes the arrow horizontal.
                    if ((win32.GetAsyncKeyState((int)Keys.ShiftKey) & 0x8000) == 0x8000)
                    {
                        _P[1] = PointToImage(e.X, e.Y);
                        _P[1].Y = _P[0].Y;
                    }
                    else
                    {
                        _P[1] = PointToImage(e.X, e.Y);
                    }
                    _STAT = EVENT_STATUS.COMPLETE;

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
            // The cursor changes only on hover, not during a left-button drag.
            if (e.Button != MouseButtons.Left)
            {
                if (IsComplete() == true)
                {
                    PointF ps = PointToImage(e.X, e.Y);
                    int nHit = HitTestAll(ps, ps);
                    if (nHit == (int)SELECT_MODE.LINE)
                    {
                        parent.Cursor = Cursors.SizeAll;
                    }
                    else if (nHit == (int)SELECT_MODE.START || nHit == (int)SELECT_MODE.END)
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

                    // A line hit or a box selection moves both ends by the same offset, which
                    // keeps the arrow's length and direction.
                    if (_MODE == SELECT_MODE.LINE || _MODE == SELECT_MODE.ALL)
                    {
                        _P[0].X += dx; _P[0].Y += dy;
                        _P[1].X += dx; _P[1].Y += dy;
                        return true;
                    }

                    if (_MODE == SELECT_MODE.START)
                    {
                        _P[0].X += dx; _P[0].Y += dy;
                        return true;
                    }

                    if (_MODE == SELECT_MODE.END)
                    {
                        _P[1].X += dx; _P[1].Y += dy;
                        return true;
                    }
                }
            }
            else
            {
                if (_STAT == EVENT_STATUS.END)
                {
                    // The preview uses the same Shift rule as the final click, so the placed head
                    // matches what was shown.
                    if ((win32.GetAsyncKeyState((int)Keys.ShiftKey) & 0x8000) == 0x8000)
                    {
                        _P[1] = PointToImage(e.X, e.Y);
                        _P[1].Y = _P[0].Y;
                        return true;
                    }
                    else
                    {
                        _P[1] = PointToImage(e.X, e.Y);
                        return true;
                    }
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
            // 포인트 체크
            if (Math.Abs(ps.X - pe.X) < 5 && Math.Abs(ps.Y - pe.Y) < 5)
            {
                if (HitTest(ps, _P[0]))
                {
                    return (int)SELECT_MODE.START;
                }

                if (HitTest(ps, _P[1]))
                {
                    return (int)SELECT_MODE.END;
                }

                if (HitTest(ps, _P[0], _P[1]))
                {
                    return (int)SELECT_MODE.LINE;
                }
            }
            // 범위 체크
            else
            {
                // A box selection selects the whole arrow when it contains either end.
                RectangleF r1 = SpanRect(ps, pe);

                if (r1.Contains(_P[0])) { return (int)SELECT_MODE.ALL; }
                if (r1.Contains(_P[1])) { return (int)SELECT_MODE.ALL; }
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
            Pen   p  = new Pen(Color.White, 1);
            Pen   p1 = new Pen(_LINE_COLOR, _LINE_WIDTH);
            Font  f  = new Font("Courier New", 20.0f);
            Brush bB = new SolidBrush(Color.Black);
            Brush bW = new SolidBrush(Color.White);
            StringFormat sf = new StringFormat();

            // 완성됨
            if (_STAT == EVENT_STATUS.COMPLETE)
            {
                // 화살표 그림
                if (_MODE != SELECT_MODE.NONE)
                {
                    DrawShapeHandle(g, _P[0]);
                    DrawShapeHandle(g, _P[1]);
                }

                // The cap size never drops below 4 for thin lines and scales with thick ones; for
                // example, width 3 gives 4 and width 12 gives 6.
                float lw = (_LINE_WIDTH <= 8.0f) ? 4.0f : (_LINE_WIDTH / 2.0f);

                p1.CustomEndCap = new System.Drawing.Drawing2D.AdjustableArrowCap(lw, lw, true);
                p1.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

                // Smoothing and pixel offset are saved and put back, so the high-quality settings
                // apply only to the arrow and not to anything drawn after it.
                System.Drawing.Drawing2D.SmoothingMode SmoothingMode1 = g.SmoothingMode;
                System.Drawing.Drawing2D.PixelOffsetMode tempPixelOffsetMode = g.PixelOffsetMode;

                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                DrawLine(g, p1, _P[0], _P[1]);

                g.SmoothingMode = SmoothingMode1;
                g.PixelOffsetMode = tempPixelOffsetMode;
            }

            // 측정 중
            if (_STAT == EVENT_STATUS.END && (_P[1].X != -1 && _P[1].Y != -1))
            {
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                p.Color = Color.White;
                DrawLine(g, p, _P[0].X, _P[0].Y, _P[1].X, _P[1].Y);
                p.Color = Color.Black;
                DrawLine(g, p, _P[0].X + 1, _P[0].Y + 1, _P[1].X + 1, _P[1].Y + 1);
            }

            sf.Dispose();
            bB.Dispose();
            bW.Dispose();

            f.Dispose();
            p.Dispose();
            p1.Dispose();
        }

    }
}
