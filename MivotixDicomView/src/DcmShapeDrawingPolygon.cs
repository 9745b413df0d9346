/*
 * Polygon annotation that the user draws on an image and can later select, move or reshape. Its
 * state moves from START to END on the first press and to COMPLETE when drawing ends. With drag
 * drawing on, points are sampled while the left button is held and the release finishes the shape;
 * otherwise each click adds a vertex and a double-click finishes it. Once complete, HitTestAll
 * classifies a press as vertex, edge or interior, or a rubber-band box, and MouseMove then moves
 * one vertex or the whole shape. Vertices are kept in image coordinates in _P.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;

namespace Mivotix.Dicom.View
{
	public class DcmShapeDrawingPolygon : DcmShapeItem
	{
		/// <summary>
		/// Vertex index from the last vertex hit in HitTestAll; MouseMove drags this vertex.
		/// </summary>
		int _SelectedIndex;
		EVENT_STATUS _STAT;
		SELECT_MODE _MODE;
		PointF _CUR;
		PointF _LastAddPointF;
		bool _DRAG_DRAW = true;
		/// <summary>
		/// Squared minimum spacing between sampled points, so 64 means 8 image units. Example: last
		/// point (10,10) and pointer (15,16) give 25+36=61, so no point is added; pointer (16,16)
		/// gives 72, so a point is added.
		/// </summary>
		int _DistancePolygon = 64;

		public DcmShapeDrawingPolygon(Control parent, DcmViewImage dcmViewImage, XmlElement shape) : base(parent, dcmViewImage)
		{
			_STAT = EVENT_STATUS.START;
			_MODE = SELECT_MODE.NONE;
			_TYPE = DcmShapeItem.SHAPE_TYPE.DRAWING_POLYGON;
			// A shape loaded successfully from XML starts completed and skips drawing.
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
			return true;
		}

		/// <summary>
		/// Grows the array by one and copies every point, so each addition costs time proportional
		/// to the vertex count.
		/// </summary>
		void AddPoint(PointF point)
		{
			PointF[] points = new PointF[_P.Length + 1];
			Array.Copy(_P, points, _P.Length);
			_P = points;
			_P[_P.Length - 1] = point;
		}

		public override bool MouseDown(MouseEventArgs e)
		{
			Console.WriteLine(e.Clicks.ToString());
			switch (_STAT)
			{
				case EVENT_STATUS.START:
					_P = new PointF[1];
					_P[0] = PointToImage(e.X, e.Y);
					_STAT = EVENT_STATUS.END;
					_LastAddPointF = _P[0];
					break;
				case EVENT_STATUS.END:
					if (e.Clicks == 2)
					{
						_STAT = EVENT_STATUS.COMPLETE;
						ShapeComplete();
					}
					else if (!_DRAG_DRAW)
					{
						AddPoint(PointToImage(e.X, e.Y));
						_LastAddPointF = _P[_P.Length - 1];
					}
					break;
				case EVENT_STATUS.IDLE:
				case EVENT_STATUS.COMPLETE:
					// A press on a finished shape stores the anchor that MouseMove measures its
					// deltas from.
					_CUR = PointToImage(e.X, e.Y);
					break;
			}
			return IsComplete();
		}

		public override void ChangeCursor(MouseEventArgs e)
		{
			// Skipped while the left button is down, so the HitTestAll call here cannot change
			// _SelectedIndex in the middle of a vertex drag.
			if (e.Button == MouseButtons.Left) return;
			PointF point = PointToImage(e.X, e.Y);
			int hit = HitTestAll(point, point);
			if (hit == (int)SELECT_MODE.AREA)
			{
				parent.Cursor = Cursors.SizeAll;
				return;
			}
			if (hit == (int)SELECT_MODE.VERTEX) parent.Cursor = Cursors.SizeNWSE;
		}

		public override bool MouseMove(MouseEventArgs e)
		{
			PointF point = PointToImage(e.X, e.Y);
			if (e.Button == MouseButtons.Left && _STAT == EVENT_STATUS.COMPLETE)
			{
				float dx = point.X - _CUR.X;
				float dy = point.Y - _CUR.Y;
				// The anchor advances on each move, so every delta is incremental rather than
				// measured from the original press.
				_CUR = PointToImage(e.X, e.Y);
				if (_MODE == SELECT_MODE.VERTEX)
				{
					_P[_SelectedIndex].X += dx;
					_P[_SelectedIndex].Y += dy;
					return true;
				}
				if (_MODE == SELECT_MODE.AREA || _MODE == SELECT_MODE.ALL)
				{
					for (int i = 0; i < _P.Length; i++)
					{
						_P[i].X += dx;
						_P[i].Y += dy;
					}
					return true;
				}
			}
			else if (e.Button == MouseButtons.Left && _STAT == EVENT_STATUS.END && _DRAG_DRAW)
			{
				float distance = (_LastAddPointF.X - point.X) * (_LastAddPointF.X - point.X) + (_LastAddPointF.Y - point.Y) * (_LastAddPointF.Y - point.Y);
				if (distance >= _DistancePolygon)
				{
					_LastAddPointF = point;
					AddPoint(point);
					return true;
				}
			}
			return false;
		}

		public override bool MouseUp(MouseEventArgs e)
		{
			if (_DRAG_DRAW && e.Button == MouseButtons.Left && _STAT == EVENT_STATUS.END)
			{
				_LastAddPointF = PointToImage(e.X, e.Y);
				AddPoint(PointToImage(e.X, e.Y));
				_STAT = EVENT_STATUS.COMPLETE;
				ShapeComplete();
			}
			return IsComplete();
		}

		public override int HitTestAll(PointF ps, PointF pe)
		{
			// A box under 5 units on both axes counts as a point. Vertices are tested before edges
			// and edges before the interior, so a press near a vertex always grabs the vertex.
			if (Math.Abs(ps.X - pe.X) < 5f && Math.Abs(ps.Y - pe.Y) < 5f)
			{
				for (int i = 0; i < _P.Length; i++)
				{
					if (HitTest(ps, _P[i]))
					{
						_SelectedIndex = i;
						return (int)SELECT_MODE.VERTEX;
					}
				}
				for (int i = 0; i < _P.Length; i++)
				{
					// Wraps to 0 so the closing edge from the last vertex back to the first is
					// tested too.
					int next = i + 1 < _P.Length ? i + 1 : 0;
					if (HitTest(ps, _P[i], _P[next])) return (int)SELECT_MODE.AREA;
				}
				if (HitTest(ps, _P)) return (int)SELECT_MODE.AREA;
			}
			else
			{
				// A larger box selects the whole shape if it contains any vertex.
				RectangleF rect = SpanRect(ps, pe);
				for (int i = 0; i < _P.Length; i++)
				{
					if (rect.Contains(_P[i])) return (int)SELECT_MODE.ALL;
				}
			}
			return (int)SELECT_MODE.NONE;
		}

		public override bool IsHit(PointF ps, PointF pe)
		{
			if (HitTestAll(ps, pe) != (int)SELECT_MODE.NONE) return true;
			return false;
		}

		public override bool Select(PointF ps, PointF pe)
		{
			// Callers pass screen points, while HitTestAll works in image coordinates.
			ps = PointToImage(ps.X, ps.Y);
			pe = PointToImage(pe.X, pe.Y);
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
			Pen guidePen = new Pen(Color.White, 1f);
			Pen linePen = new Pen(_LINE_COLOR, _LINE_WIDTH);
			if (_STAT == EVENT_STATUS.COMPLETE)
			{
				if (_MODE != SELECT_MODE.NONE)
				{
					for (int i = 0; i < _P.Length; i++) DrawShapeHandle(g, _P[i]);
				}
				linePen.DashStyle = DashStyle.Solid;
				// A finished shape with a single point draws nothing but its handle.
				if (_P.Length == 2) DrawLine(g, linePen, _P[0], _P[1]);
				else if (_P.Length > 2) DrawPolygon(g, linePen, _P);
			}
			else if (_STAT == EVENT_STATUS.END)
			{
				// The in-progress outline is drawn dotted in white and again in black, shifted by
				// one unit, so it shows on both light and dark pixels.
				guidePen.DashStyle = DashStyle.Dot;
				if (_P.Length == 2)
				{
					guidePen.Color = Color.White;
					DrawLine(g, guidePen, _P[0].X, _P[0].Y, _P[1].X, _P[1].Y);
					guidePen.Color = Color.Black;
					DrawLine(g, guidePen, _P[0].X + 1f, _P[0].Y + 1f, _P[1].X + 1f, _P[1].Y + 1f);
				}
				else if (_P.Length > 2)
				{
					PointF[] shadow = new PointF[_P.Length];
					for (int i = 0; i < _P.Length; i++)
					{
						shadow[i].X = _P[i].X - 1f;
						shadow[i].Y = _P[i].Y - 1f;
					}
					guidePen.Color = Color.White;
					DrawPolygon(g, guidePen, _P);
					guidePen.Color = Color.Black;
					DrawPolygon(g, guidePen, shadow);
				}
			}
			guidePen.Dispose();
			linePen.Dispose();
		}

		public enum EVENT_STATUS : int
		{
			IDLE = 0,
			START = 1,
			END = 2,
			COMPLETE = 3,
		}

		/// <summary>
		/// HitTestAll returns these values as int; START and END are not produced by this class's
		/// hit test.
		/// </summary>
		public enum SELECT_MODE : int
		{
			NONE = 0,
			START = 1,
			END = 2,
			ALL = 3,
			AREA = 4,
			VERTEX = 5,
		}
	}
}
