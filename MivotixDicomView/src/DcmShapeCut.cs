/*
 * Holds a rectangular cut region on an image view and lets the user create, resize and move it
 * with the mouse. Two image-space points in _P bound the region. _STAT steps from START through
 * END to COMPLETE: the first click fixes one corner, mouse moves drag the other, and a second
 * click fixes it; an XML element accepted by DcmPutXML starts the shape already COMPLETE. Once
 * complete, Select runs HitTestAll to store a handle or the interior in _MODE, MouseDown records
 * _CUR, and MouseMove adds each move's delta to the coordinates that handle controls. Draw renders
 * either the rubber band or the finished dotted outline with handles.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Mivotix.Dicom.View
{

	//-------------------------------------------------------------------------------------
	/// <remarks>
	/// Title		: DcmShapeCut
	/// Content		: 切り抜きのクラス
	/// </remarks>
	//-------------------------------------------------------------------------------------
	public class DcmShapeCut : DcmShapeItem
	{
		/// <summary>
		/// Creation state of the region. START waits for the first corner, END tracks the second
		/// corner until the next click, and COMPLETE allows selection and editing; MouseDown treats
		/// IDLE the same as COMPLETE.
		/// </summary>
		public enum EVENT_STATUS
		{
			IDLE		= 0,
			START		= 1,
			END			= 2,
			COMPLETE	= 3
		}

		/// <summary>
		/// Result of a hit test. The corners are LT, RT, LB and RB, and the edge midpoints are TC,
		/// BC, LC and RC. ALL means a drag box touched any handle, and CIRCLE means a click inside
		/// the region, which MouseMove turns into moving the whole region.
		/// </summary>
		public enum SELECT_MODE
		{
			NONE		= 0,
			LT,
			RT,
			LB,
			RB,
			TC,
			BC,
			LC,
			RC,
			ALL,
			CIRCLE
		}

		//---------------------------------------------
		// メンバ変数
		//---------------------------------------------
		private EVENT_STATUS _STAT		= EVENT_STATUS.START;
		/// <summary>
		/// Part chosen by the last Select; NONE means unselected. MouseMove only edits the region
		/// while this names a handle or CIRCLE.
		/// </summary>
		private SELECT_MODE _MODE		= SELECT_MODE.NONE;
		/// <summary>
		/// Last pointer position in image coordinates. MouseMove measures each drag step from it,
		/// so MouseDown must set it before a drag starts; otherwise the first step jumps by the
		/// distance from a stale position.
		/// </summary>
		private PointF _CUR;


		/// <summary>
		/// _P starts as a fresh two-point array. If DcmPutXML returns true, the region counts as
		/// already drawn and starts COMPLETE; otherwise it waits in START for the first click.
		/// </summary>
		public DcmShapeCut(Control parent, DcmViewImage dcmViewImage, XmlElement shape) : base(parent, dcmViewImage)
		{
			_P = new PointF[2];
			_TYPE = SHAPE_TYPE.SHAPE_CUT;
			if (DcmPutXML(shape)) _STAT = EVENT_STATUS.COMPLETE;
		}


		//-------------------------------------------------------------------------------------
		/// <remarks>
		/// サブルーチン
		/// </remarks>
		//-------------------------------------------------------------------------------------
		public override bool IsComplete()
		{
			if(_STAT != EVENT_STATUS.COMPLETE) return false;
			return true;
		}


		//-------------------------------------------------------------------------------------
		/// <remarks>
		/// シェイプ編集状態のチェック
		///   true : シェイプ選択済み状態
		///   false: 未選択状態
		/// </remarks>
		//-------------------------------------------------------------------------------------
		public override bool IsSelect()
		{
			if(_MODE == SELECT_MODE.NONE)	return false;
			return true;
		}

		//-------------------------------------------------------------------------------------
		/// <remarks>
		/// マウスダウンイベント
		/// </remarks>
		//-------------------------------------------------------------------------------------
		public override bool MouseDown(MouseEventArgs e)
		{
			switch(_STAT)
			{
				// First click fixes the start corner and stores (-1,-1) in _P[1] as a marker. Draw
				// checks that marker so no rubber band appears until a move supplies a real end
				// point.
				case EVENT_STATUS.START:
					// 開始点
					this._P[0] = PointToImage(e.X, e.Y);
					this._P[1] = new PointF(-1, -1);
					_STAT = EVENT_STATUS.END;
					break;

				// Second click fixes the end corner and runs SortCorners, then switches to
				// COMPLETE before ShapeComplete, so the IsComplete() returned from this click on
				// is true.
				case EVENT_STATUS.END:
					// 終了点
					this._P[1] = PointToImage(e.X, e.Y);
					SortCorners();
					_STAT = EVENT_STATUS.COMPLETE;
					ShapeComplete();
					break;

				// Once the region is drawn, a click only records the pointer as the origin for the
				// next MouseMove delta.
				case EVENT_STATUS.IDLE:
				case EVENT_STATUS.COMPLETE:
					_CUR = PointToImage(e.X, e.Y);
					break;
			}
			return IsComplete();
		}


		//-------------------------------------------------------------------------------------
		/// <remarks>
		/// カーソル形状を変える
		/// </remarks>
		//-------------------------------------------------------------------------------------
		public override void ChangeCursor(MouseEventArgs e)
		{
			// This runs only while the left button is up and the region is complete. Passing the
			// same point twice makes HitTestAll take its single-point branch, which never yields
			// ALL; NONE and ALL leave the cursor as it is.
			if (e.Button != MouseButtons.Left && IsComplete())
			{
				PointF p = PointToImage(e.X, e.Y);

				switch (HitTestAll(p, p))
				{
					case (int)SELECT_MODE.NONE:
						return;
					case (int)SELECT_MODE.LT:
						parent.Cursor = Cursors.SizeNWSE;
						return;

					case (int)SELECT_MODE.RT:
						parent.Cursor = Cursors.SizeNESW;
						return;

					case (int)SELECT_MODE.LB:
						parent.Cursor = Cursors.SizeNESW;
						return;

					case (int)SELECT_MODE.RB:
						parent.Cursor = Cursors.SizeNWSE;
						return;

					case (int)SELECT_MODE.TC:
						parent.Cursor = Cursors.SizeNS;
						return;

					case (int)SELECT_MODE.BC:
						parent.Cursor = Cursors.SizeNS;
						return;

					case (int)SELECT_MODE.LC:
						parent.Cursor = Cursors.SizeWE;
						return;

					case (int)SELECT_MODE.RC:
						parent.Cursor = Cursors.SizeWE;
						return;

					case (int)SELECT_MODE.ALL:
						return;

					case (int)SELECT_MODE.CIRCLE:
						parent.Cursor = Cursors.SizeAll;
						return;
				}
			}
			return;
		}


		//-------------------------------------------------------------------------------------
		/// <remarks>
		/// マウス移動
		/// </remarks>
		//-------------------------------------------------------------------------------------
		public override bool MouseMove(MouseEventArgs e)
		{
			// dx and dy are the image-space step since _CUR, and _CUR then moves to the pointer,
			// so each event applies only its own increment. Example: _CUR (10,10) and pointer
			// (13,8) give dx 3 and dy -2; in RT mode _P[1].X grows by 3 and _P[0].Y drops by 2.
			if(e.Button == MouseButtons.Left && _STAT == EVENT_STATUS.COMPLETE)
			{
				PointF p	= PointToImage(e.X, e.Y);
				float dx	= p.X - _CUR.X;
				float dy	= p.Y - _CUR.Y;
				_CUR		= PointToImage(e.X, e.Y);

				// 切断サイズ変更
				switch (_MODE)
				{
					// 切断サイズ変更左上
					case SELECT_MODE.LT:
						// Each handle edits only the coordinates HitTestAll built it from. LT is
						// (_P[0].X, _P[0].Y), RT is (_P[1].X, _P[0].Y), and so on, so the grabbed
						// handle follows the pointer.
						_P[0].X += dx;
						_P[0].Y += dy;
						return true;

					// 切断サイズ変更右上
					case SELECT_MODE.RT:
						_P[1].X += dx;
						_P[0].Y += dy;
						return true;

					// 切断サイズ変更左下
					case SELECT_MODE.LB:
						_P[0].X += dx;
						_P[1].Y += dy;
						return true;

					// 切断サイズ変更右下
					case SELECT_MODE.RB:
						_P[1].X += dx;
						_P[1].Y += dy;
						return true;

					// 切断サイズ変更上
					case SELECT_MODE.TC:
						_P[0].Y += dy;
						return true;

					// 切断サイズ変更下
					case SELECT_MODE.BC:
						_P[1].Y += dy;
						return true;

					// 切断サイズ変更左
					case SELECT_MODE.LC:
						_P[0].X += dx;
						return true;

					// 切断サイズ変更右
					case SELECT_MODE.RC:
						_P[1].X += dx;
						return true;

					// 切断範囲全体の移動
					case SELECT_MODE.CIRCLE:
						// CIRCLE shifts both points by the same step, moving the region without
						// resizing it. ALL and NONE match no case and fall through to return
						// IsComplete() with the points unchanged.
						_P[0].X += dx;
						_P[0].Y += dy;
						_P[1].X += dx;
						_P[1].Y += dy;
						return true;

				}
			}

			// シェイプ作成中の終了点移動
			else if(_STAT == EVENT_STATUS.END)
			{
				// While the shape is being drawn, the end point follows the pointer whatever
				// button is held. This replaces the (-1,-1) marker, so Draw starts showing the
				// rubber band.
				this._P[1] = PointToImage(e.X, e.Y);

				return true;
			}
			return IsComplete();
		}


		//-------------------------------------------------------------------------------------
		/// <remarks>
		/// マウスアップ
		/// </remarks>
		//-------------------------------------------------------------------------------------
		public override bool MouseUp(MouseEventArgs e)
		{
			return IsComplete();
		}


		//-------------------------------------------------------------------------------------
		/// <remarks>
		/// 全体ヒットテスト
		/// </remarks>
		//-------------------------------------------------------------------------------------
		public override int HitTestAll(PointF ps, PointF pe)
		{
			// Width and height are negative when the second point lies above or to the left of the
			// first, so the handles stay on _P[0] and _P[1]; the interior test uses the spanned
			// rectangle.
			RectangleF rc	= new RectangleF(this._P[0].X, this._P[0].Y, this._P[1].X - this._P[0].X, this._P[1].Y - this._P[0].Y);

			PointF lt	= new PointF(rc.Left, rc.Top);
			PointF rt	= new PointF(rc.Right, rc.Top);
			PointF lb	= new PointF(rc.Left, rc.Bottom);
			PointF rb	= new PointF(rc.Right, rc.Bottom);

			PointF tc	= CenterOfLine(new PointF(rc.Left, rc.Top), new PointF(rc.Right, rc.Top));
			PointF bc	= CenterOfLine(new PointF(rc.Left, rc.Bottom), new PointF(rc.Right, rc.Bottom));
			PointF lc	= CenterOfLine(new PointF(rc.Left, rc.Top), new PointF(rc.Left, rc.Bottom));
			PointF rc_	= CenterOfLine(new PointF(rc.Right, rc.Top), new PointF(rc.Right, rc.Bottom));


			// ヒット位置が点に等しい距離の場合
			if(Math.Abs(ps.X - pe.X)<5 && Math.Abs(ps.Y - pe.Y)<5)
			{
				// When ps and pe are closer than 5 units on both axes, the input counts as a
				// click. The first handle within HitTest's reach wins in this order, so on a tiny
				// region corners take precedence over edge midpoints. A click that hits no handle
				// but falls inside the spanned rectangle gives CIRCLE.
				if(HitTest(ps, lt))		return (int)SELECT_MODE.LT;
				else if(HitTest(ps, rt))	return (int)SELECT_MODE.RT;
				else if(HitTest(ps, lb))	return (int)SELECT_MODE.LB;
				else if(HitTest(ps, rb))	return (int)SELECT_MODE.RB;
				else if(HitTest(ps, tc))	return (int)SELECT_MODE.TC;
				else if(HitTest(ps, bc))	return (int)SELECT_MODE.BC;
				else if(HitTest(ps, lc))	return (int)SELECT_MODE.LC;
				else if(HitTest(ps, rc_))	return (int)SELECT_MODE.RC;
				else if(SpanRect(this._P[0], this._P[1]).Contains(ps))	return (int)SELECT_MODE.CIRCLE;
			}
			else
			{
				// Any handle inside the drag box selects the whole shape, in whichever direction the
				// box was dragged.
				RectangleF rc2	= SpanRect(ps, pe);
				// A drag box lying wholly inside the region touches no handle and returns NONE.
				if(rc2.Contains(lt))		return (int)SELECT_MODE.ALL;
				else if(rc2.Contains(rt))	return (int)SELECT_MODE.ALL;
				else if(rc2.Contains(lb))	return (int)SELECT_MODE.ALL;
				else if(rc2.Contains(rb))	return (int)SELECT_MODE.ALL;
				else if(rc2.Contains(tc))	return (int)SELECT_MODE.ALL;
				else if(rc2.Contains(bc))	return (int)SELECT_MODE.ALL;
				else if(rc2.Contains(lc))	return (int)SELECT_MODE.ALL;
				else if(rc2.Contains(rc_))	return (int)SELECT_MODE.ALL;
			}
			return (int)SELECT_MODE.NONE;
		}

		//-------------------------------------------------------------------------------------
		/// <remarks>
		/// ヒットテスト
		/// </remarks>
		//-------------------------------------------------------------------------------------
		public override bool IsHit(PointF ps, PointF pe)
		{
			if(HitTestAll(ps, pe)!=(int)SELECT_MODE.NONE) return true;

			return false;
		}

		//-------------------------------------------------------------------------------------
		/// <remarks>
		/// 選択
		/// </remarks>
		//-------------------------------------------------------------------------------------
		public override bool Select(PointF ps, PointF pe)
		{
			// Select receives control coordinates and converts both ends, because HitTestAll and
			// _P work in image space. The 5-unit click threshold is therefore measured in image
			// units.
			ps				= PointToImage(ps.X, ps.Y);
			pe				= PointToImage(pe.X, pe.Y);
			this._MODE	= (SELECT_MODE)HitTestAll(ps, pe);

			if(this._MODE != SELECT_MODE.NONE) return true;
			return false;
		}

		//-------------------------------------------------------------------------------------
		/// <remarks>
		/// 非選択
		/// </remarks>
		//-------------------------------------------------------------------------------------
		public override void UnSelect()
		{
			_MODE = SELECT_MODE.NONE;
		}


		//-------------------------------------------------------------------------------------
		/// <remarks>
		/// シェイプ描画処理
		/// </remarks>
		//-------------------------------------------------------------------------------------
		public override void Draw(Graphics g, Rectangle dst, float zoom, PointF location)
		{
			// 選択範囲処理
			Pen pen = new Pen(Color.White, 1.0f);

			// 切断範囲処理
			Pen pen2 = new Pen(Color.White, 2.0f);
			Font font = new Font("Courier New", 20, FontStyle.Regular);
			Brush brush0 = new SolidBrush(Color.Black);
			Brush brush1 = new SolidBrush(Color.White);
			StringFormat format = new StringFormat();

			RectangleF rc		= new RectangleF(this._P[0].X, this._P[0].Y, this._P[1].X - this._P[0].X, this._P[1].Y - this._P[0].Y);

			if(_STAT == EVENT_STATUS.COMPLETE)
			{
				// Handles at the corners and edge midpoints are drawn only while the region is
				// selected; the outline itself is always drawn with the 2-width dotted pen.
				if (_MODE != SELECT_MODE.NONE)
				{
					// ハンドルを表示位置
					PointF tc	= CenterOfLine(new PointF(rc.Left, rc.Top), new PointF(rc.Right, rc.Top));
					PointF bc	= CenterOfLine(new PointF(rc.Left, rc.Bottom), new PointF(rc.Right, rc.Bottom));
					PointF lc	= CenterOfLine(new PointF(rc.Left, rc.Top), new PointF(rc.Left, rc.Bottom));
					PointF rc_	= CenterOfLine(new PointF(rc.Right, rc.Top), new PointF(rc.Right, rc.Bottom));

					// ハンドル表示
					DrawShapeHandle(g, rc.Left, rc.Top);
					DrawShapeHandle(g, rc.Right, rc.Top);
					DrawShapeHandle(g, rc.Left, rc.Bottom);
					DrawShapeHandle(g, rc.Right, rc.Bottom);
					DrawShapeHandle(g, tc.X, tc.Y);
					DrawShapeHandle(g, bc.X, bc.Y);
					DrawShapeHandle(g, lc.X, lc.Y);
					DrawShapeHandle(g, rc_.X, rc_.Y);
				}
				pen2.DashStyle = DashStyle.Dot;

				DrawRectangle(g, pen2, rc.X, rc.Y, rc.Width, rc.Height);
			}

			else
			{
				if(_STAT == EVENT_STATUS.END)
				{
					// The (-1,-1) marker from the first click means there is no end point yet, so
					// nothing is drawn. Otherwise a white outline and a black one inset by 1 unit
					// keep the edge visible on both light and dark pixels.
					if(_P[1].X != -1.0f && _P[1].Y != -1.0f)
					{
						pen.DashStyle = DashStyle.Dot;

						pen.Color = Color.White;
						DrawRectangle(g, pen, rc.X, rc.Y, rc.Width, rc.Height);
						pen.Color = Color.Black;
						DrawRectangle(g, pen, rc.X + 1, rc.Y + 1, rc.Width - 2, rc.Height - 2);
					}
				}
			}

			format.Dispose();
			brush0.Dispose();
			brush1.Dispose();
			font.Dispose();
			pen.Dispose();
			pen2.Dispose();
		}

	}
}
