/*
 * Implements a polygonal region-of-interest measurement drawn over a DICOM image view. Mouse
 * events build a vertex array in image coordinates, either one vertex per click or, in drag mode,
 * by sampling the cursor path; a double-click or a mouse-up finishes the shape. CalcMeasure hands
 * the vertices to DcmShapeMeasureROI.ROI and CalcArea and writes the results into the label text.
 * Once the shape is complete, Select stores the HitTestAll result as the mode. MouseMove then uses
 * that mode to move one vertex, the whole polygon or the label, recalculating the measurement
 * after each move. Draw paints the outline, the selection handles and an outlined label joined to
 * the polygon by a leader line.
 */
namespace Mivotix.Dicom.View{
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Mivotix.Dicom.Data;
using Mivotix.Dicom.Dict;
using Mivotix.Dicom.Util;
using Mivotix.Dicom.Data.Decode;

/**
 * ポリゴン 
 * */
public class DcmShapeMeasureRoiPolygon : DcmShapeItem {
    /// <summary>
    /// Creation stage: START waits for the first vertex, END collects more vertices, and COMPLETE
    /// allows selecting and moving; MouseDown treats IDLE like COMPLETE.
    /// </summary>
    public enum EVENT_STATUS	
	{
		IDLE		= 0x00,
		START		= 0x01,
		END			= 0x02,
		COMPLETE	= 0x03,
	};
	/// <summary>
	/// ALL, AREA, VERTEX and TEXT equal the integers HitTestAll returns (3, 4, 5, 6), which Select
	/// casts straight into this enum.
	/// </summary>
	public enum SELECT_MODE
	{
		NONE		= 0x00,
		START		= 0x01,
		END			= 0x02,
		ALL			= 0x03,
		AREA		= 0x04,
		VERTEX		= 0x05,
        TEXT        = 0x06,
	};
	private EVENT_STATUS _STAT		= EVENT_STATUS.START;
	private SELECT_MODE  _MODE		= SELECT_MODE.NONE;
	/// <summary>
	/// Last cursor position in image coordinates; MouseMove takes drag deltas from it, so MouseDown
	/// must record it before a move.
	/// </summary>
	private PointF		 _CUR         = new PointF();
    /// <summary>
    /// When true, vertices follow the drag path in MouseMove and MouseUp finishes the shape; it
    /// starts false and nothing in this class sets it.
    /// </summary>
    private bool         _DRAG_DRAW   = false;
    /// <summary>
    /// Vertex index recorded by the last vertex hit in HitTestAll, which VERTEX-mode dragging
    /// moves.
    /// </summary>
    private int _SelectedIndex = 0;
    /// <summary>
    /// Squared image-space distance (32 squared) that the cursor must travel before a drag adds a
    /// vertex.
    /// </summary>
    private int _DistancePolygon = 1024;
    /// <summary>
    /// Most recently added vertex; it anchors the drag threshold and the label placement after a
    /// double-click.
    /// </summary>
    private PointF _LastAddPointF = new PointF();

	/// <summary>
	/// _P starts with two default points and status START; if DcmPutXML(shape) returns true, the
	/// shape starts out COMPLETE and skips the creation mouse flow.
	/// </summary>
	public DcmShapeMeasureRoiPolygon(Control parent, DcmViewImage dcmViewImage, System.Xml.XmlElement shape) : base(parent, dcmViewImage) {
		_P							= new PointF[2];
		_TEXT						= "";
		_TEXT_FONT					= new Font("Courier New", 20, FontStyle.Regular);
		_TEXT_COLOR					= Color.White;
		_TEXT_RECT					= new RectangleF();
		_TYPE                        = TypeMeasureRoiPolygon;
        if (DcmPutXML(shape))
        {
            _STAT = EVENT_STATUS.COMPLETE;
        }
	}
	/**
	 * 図形を完成してるかどうかを得る
	 * */
    public override bool IsComplete() {
		if(this._STAT != EVENT_STATUS.COMPLETE) return false;
		return true;
	}
	/**
	 * 図形を選択中かどうかを取得
	 * */
    public override bool IsSelect() {
		if(this._MODE == SELECT_MODE.NONE) return false;
		return true;
	}
	/**
	 * 図形作成のマウスダウン処理
	 * */
    public override bool MouseDown(System.Windows.Forms.MouseEventArgs e) {
		switch(this._STAT) {
            // The first press replaces the placeholder array with a single vertex at the press
            // point.
            case EVENT_STATUS.START:
                _LastAddPointF = PointToImage(e.X, e.Y);
                this._P = new PointF[1];
                this._P[0] = this.PointToImage(e.X, e.Y);
                this._STAT = EVENT_STATUS.END;
                break;
            case EVENT_STATUS.END:
                // In click mode each press appends a vertex by copying the array into one that is
                // one element longer.
                if (!this._DRAG_DRAW)
                {
                    _LastAddPointF = PointToImage(e.X, e.Y);
                    PointF[] P = new PointF[this._P.Length + 1];
                    System.Array.Copy(this._P, P, this._P.Length);
                    this._P = P;
                    this._P[this._P.Length - 1] = this.PointToImage(e.X, e.Y);
                }
                // A double-click finishes the shape after its vertex is added: the label box goes
                // 10 left of and 20 below the last vertex, the measurement is computed, and the
                // whole shape is selected.
                if (e.Clicks == 2)
                {
                    this._TEXT_RECT = new RectangleF(_LastAddPointF.X - 10, _LastAddPointF.Y + 20, 100, 25);
                    CalcMeasure();
                    this._STAT = EVENT_STATUS.COMPLETE;
                    ShapeComplete();
                    _MODE = DcmShapeMeasureRoiPolygon.SELECT_MODE.ALL;
                }
                break;
            case EVENT_STATUS.IDLE:
            case EVENT_STATUS.COMPLETE:
                // Records the press point so that the next MouseMove measures its drag delta from
                // here.
                this._CUR = this.PointToImage(e.X, e.Y);
                break;
		}
		return IsComplete();
	}
	/**
	 * カーソル変更
	 * */
    public override void ChangeCursor(System.Windows.Forms.MouseEventArgs e)
    {
        // Only for a completed shape while the left button is up: a vertex hit (5) shows a resize
        // cursor, an edge, interior or label hit shows a move cursor, and a miss leaves the cursor
        // unchanged.
        if (e.Button != MouseButtons.Left && IsComplete())
        {
            PointF ps = this.PointToImage(e.X, e.Y);
            int hit = HitTestAll(ps, ps);
            if (hit == 4 || hit == 6)
            {
                this.parent.Cursor = Cursors.SizeAll;
            }
            else if (hit == 5)
            {
                this.parent.Cursor = Cursors.SizeNWSE;
            }
        }
    }
	/**
	 * 図形作成のマウスムーブ処理
	 * */
    public override bool MouseMove(System.Windows.Forms.MouseEventArgs e) {
		if(e.Button == MouseButtons.Left && this._STAT == EVENT_STATUS.COMPLETE) {
            PointF ps = this.PointToImage(e.X, e.Y);
            // The delta is taken before _CUR is updated, so successive events add up to the full
            // drag distance.
            float dx = ps.X - this._CUR.X;
            float dy = ps.Y - this._CUR.Y;
            this._CUR = this.PointToImage(e.X, e.Y);
			// VERTEX mode moves only the point that HitTestAll recorded in _SelectedIndex.
			if(this._MODE == SELECT_MODE.VERTEX) {
				this._P[_SelectedIndex].X += dx;
				this._P[_SelectedIndex].Y += dy;
                CalcMeasure();
				return true;
			}
			// ALL and AREA shift every vertex and return here, so in ALL mode the TEXT branch
			// below is not reached and the label box does not move with the polygon.
			if(this._MODE == SELECT_MODE.AREA || this._MODE == SELECT_MODE.ALL) {
				for(int i=0; i<this._P.Length; i++) {
					this._P[i].X += dx;
					this._P[i].Y += dy;
				}
                CalcMeasure();
                return true;
			}
            // Reached in TEXT mode, where the label box moves by the same delta.
            if (this._MODE == SELECT_MODE.TEXT || this._MODE == SELECT_MODE.ALL)
            {
                this._TEXT_RECT.X += dx;
                this._TEXT_RECT.Y += dy;
                CalcMeasure();
                return true;
            }
        }
        else if (e.Button == MouseButtons.Left && this._STAT == EVENT_STATUS.END && this._DRAG_DRAW)
        {
            // Squared distance in image coordinates, as in DcmShapeDrawingPolygon, avoiding a square
            // root; e.g. a move of 20 by 30 gives 1300, which is at least 1024, so a vertex is added.
            PointF point = PointToImage(e.X, e.Y);
            float distance = (_LastAddPointF.X-point.X)*(_LastAddPointF.X - point.X) + (_LastAddPointF.Y - point.Y) * (_LastAddPointF.Y - point.Y);
            if (distance >= _DistancePolygon)
            {
                _LastAddPointF = PointToImage(e.X, e.Y);
                PointF[] P = new PointF[this._P.Length + 1];
                System.Array.Copy(this._P, P, this._P.Length);
                this._P = P;
                this._P[this._P.Length - 1] = this.PointToImage(e.X, e.Y);
            }
        }
		// True only when a completed shape was changed; creation steps and moves that match no
		// mode return false.
		return false;
	}
	/**
	 * 図形作成のマウスアップ処理
	 * */
    public override bool MouseUp(System.Windows.Forms.MouseEventArgs e)
    {
        // In drag mode, releasing the button appends the release point as the last vertex, marks
        // the shape COMPLETE and measures it.
        if (_DRAG_DRAW && e.Button == MouseButtons.Left && this._STAT == EVENT_STATUS.END)
        {
            _LastAddPointF = PointToImage(e.X, e.Y);
            PointF[] P = new PointF[this._P.Length + 1];
            System.Array.Copy(this._P, P, this._P.Length);
            this._P = P;
            this._P[this._P.Length - 1] = PointToImage(e.X, e.Y);
            this._STAT = EVENT_STATUS.COMPLETE;
            CalcMeasure();
        }
        return IsComplete();
    }
	/**
	 * 図形のヒットを行う
	 * ドラック範囲の場合に
	 * 以下の値を返す。
	 * 　　SELECT_MODE.ALL		頂点またはテキスト
	 * ドラック範囲でない場合に
	 * 以下の値を返す。
	 * 　　SELECT_MODE.VERTEX	頂点
	 * 　　SELECT_MODE.AREA　　辺・領域
	 * 　　SELECT_MODE.TEXT	テキスト
	 * UnHit　は０を返す。
	 * @param PointF ps   ドラック始点
	 * @param PointF pe   ドラック終点(ヒットは始点と同じ)
	 * @return int mode or 0 = unhit
	 * */
    public override int HitTestAll(System.Drawing.PointF ps, System.Drawing.PointF pe)
    {
        // ps and pe arrive in image space; cur and pnt are their view-space versions. The label's
        // origin is converted to view space, while its width and height keep the values Draw
        // measured.
        PointF cur = PointToView(ps.X, ps.Y);
        PointF pnt = PointToView(pe.X, pe.Y);
        RectangleF rect = new RectangleF(PointToView(this._TEXT_RECT.X, this._TEXT_RECT.Y), new SizeF(this._TEXT_RECT.Width, this._TEXT_RECT.Height));
        // A movement under 5 on both axes counts as a click. Tests run in priority order: vertex
        // (5), then an edge including the closing edge (4), then the label (6), then the polygon
        // interior (4).
        if (Math.Abs(ps.X - pe.X) < 5 && Math.Abs(ps.Y - pe.Y) < 5)
        {
            for (int i = 0; i < this._P.Length; i++)
            {
                if (HitTest(ps, this._P[i]))
                {
                    _SelectedIndex = i;
                    return 5;
                }
            }
            for (int i = 0; i < this._P.Length; i++)
            {
                // Wraps to 0 so that the last vertex pairs with the first; with 3 points, i=2
                // tests the edge from P[2] to P[0].
                int index = ((i + 1) < this._P.Length) ? (i + 1) : (0);
                if (HitTest(ps, this._P[i], this._P[index]))
                {
                    return 4;
                }
            }
            if (rect.Contains(cur))
            {
                return 6;
            }
            if (HitTest(ps, _P))
            {
                return 4;
            }
        }
        else
        {
            // Otherwise this is a rubber-band selection: a vertex inside the image-space span, or
            // a label corner inside the view-space span, selects everything (3).
            RectangleF rc = SpanRect(ps, pe);
            RectangleF rt = SpanRect(cur, pnt);

            for (int i = 0; i < this._P.Length; i++)
            {
                if (rc.Contains(_P[i]))
                {
                    return 3;
                }
            }
            if (rt.Contains(rect.Left, rect.Top))
            {
                return 3;
            }
            if (rt.Contains(rect.Right, rect.Top))
            {
                return 3;
            }
            if (rt.Contains(rect.Left, rect.Bottom))
            {
                return 3;
            }
            if (rt.Contains(rect.Right, rect.Bottom))
            {
                return 3;
            }
        }
        // 0 equals SELECT_MODE.NONE.
        return 0;
    }
	/**
	 * 図形のヒットを行う
	 * @param PointF pc		ドラッグ開始点
	 * @param PointF pe		ドラッグ終点
	 * @return bool hit		有効かどうか
	 * */
    public override bool IsHit(System.Drawing.PointF ps, System.Drawing.PointF pe) {
		if(HitTestAll(ps, pe) != (int)SELECT_MODE.NONE) return true;
		return false;
	}
	/**
	 * 図形の選択を行う
	 * @param PointF pc		ドラッグ開始点
	 * @param PointF pe		ドラッグ終点
	 * @return bool hit		選択状態
	 * */
    public override bool Select(PointF ps, PointF pe) {
        // Both drag points are converted to image coordinates before the hit test, and the result
        // becomes the mode, so a miss also clears an earlier selection.
        ps = PointToImage(ps.X, ps.Y);
        pe = PointToImage(pe.X, pe.Y);
        this._MODE = (SELECT_MODE)HitTestAll(ps, pe);
		if(this._MODE != SELECT_MODE.NONE) return true;
		return false;
	}
	/**
	 * 図形の選択解除を行う
	 * */
    public override void UnSelect() {
       	this._MODE = SELECT_MODE.NONE;
	}
	/**
	 * 図形オブジェクトを描画する
	 * @param Graphics		グラフィックハンドル
     * @param dst           destination
     * @param zoom          拡大率
     * @param location      スクロール位置
	 * */
    public override void Draw(Graphics g, Rectangle dst, float zoom, PointF location) {
		Pen Gray_Pen		= new Pen(Color.White, 1);
        Pen P = new Pen(this._LINE_COLOR, this._LINE_WIDTH);
		Brush brushBlack	= new SolidBrush(Color.Black);
		Brush brushOrange	= new SolidBrush(this._TEXT_COLOR);
		StringFormat sf		= new StringFormat();
		// The label size is measured again on every paint and stored in _TEXT_RECT for HitTestAll;
		// the int cast truncates, so a width of 123.7 becomes 123.
		SizeF rect			= g.MeasureString(this._TEXT, this._TEXT_FONT);
		_TEXT_RECT.Width	= (int) rect.Width;
		_TEXT_RECT.Height	= (int) rect.Height;
        RectangleF r = new RectangleF(PointToView(this._TEXT_RECT.X, this._TEXT_RECT.Y), rect);
		if(this._STAT == EVENT_STATUS.COMPLETE) {
            // Vertex handles appear in ALL, AREA and VERTEX modes; the label frame with its corner
            // handles appears in ALL and TEXT modes.
            if (this._MODE == SELECT_MODE.ALL || this._MODE == SELECT_MODE.AREA || this._MODE == SELECT_MODE.VERTEX)
            {
                for(int i=0; i<this._P.Length; i++) DrawShapeHandle(g, this._P[i].X, this._P[i].Y);
            }
            if (this._MODE == SELECT_MODE.ALL || this._MODE == SELECT_MODE.TEXT)
            {
                Gray_Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                Gray_Pen.Color = Color.White;
                g.DrawRectangle(Gray_Pen, r.Left - 5, r.Top - 5, 10, 10);
                g.DrawRectangle(Gray_Pen, r.Right - 5, r.Top - 5, 10, 10);
                g.DrawRectangle(Gray_Pen, r.Left - 5, r.Bottom - 5, 10, 10);
                g.DrawRectangle(Gray_Pen, r.Right - 5, r.Bottom - 5, 10, 10);
                g.DrawRectangle(Gray_Pen, r.X, r.Y, r.Width, r.Height);
                Gray_Pen.Color = Color.Black;
                g.DrawRectangle(Gray_Pen, r.Left - 4, r.Top - 4, 8, 8);
                g.DrawRectangle(Gray_Pen, r.Right - 4, r.Top - 4, 8, 8);
                g.DrawRectangle(Gray_Pen, r.Left - 4, r.Bottom - 4, 8, 8);
                g.DrawRectangle(Gray_Pen, r.Right - 4, r.Bottom - 4, 8, 8);
                g.DrawRectangle(Gray_Pen, r.X + 1, r.Y + 1, r.Width - 2, r.Height - 2);
            }
			// The four black copies at offsets 0 and 2 surround the colored copy at offset 1,
			// which gives the text a dark outline.
			g.DrawString(this._TEXT, this._TEXT_FONT, brushBlack, r.X, r.Y, sf);
			g.DrawString(this._TEXT, this._TEXT_FONT, brushBlack, r.X + 2, r.Y, sf);
			g.DrawString(this._TEXT, this._TEXT_FONT, brushBlack, r.X, r.Y + 2, sf);
			g.DrawString(this._TEXT, this._TEXT_FONT, brushBlack, r.X + 2, r.Y + 2, sf);
			g.DrawString(this._TEXT, this._TEXT_FONT, brushOrange, r.X + 1, r.Y + 1, sf);
            Gray_Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            // A white leader line with a black copy offset by one joins the point that
            // NearestPointF picks among the vertices to the point it picks on the label box.
            PointF end = NearestPointF(new PointF(_TEXT_RECT.X, _TEXT_RECT.Y), _P);
            PointF start = NearestPointF(end, _TEXT_RECT);
            Gray_Pen.Color = Color.White;
            DrawLine(g, Gray_Pen, end.X, end.Y, start.X, start.Y);
            Gray_Pen.Color = Color.Black;
            DrawLine(g, Gray_Pen, end.X + 1, end.Y + 1, start.X + 1, start.Y + 1);
            P.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            // Two points draw as a single line and more draw as a closed polygon; a single vertex
            // draws no outline.
            if (this._P.Length == 2)
            {
                DrawLine(g, P, this._P[0], this._P[1]);
            }
            else if (this._P.Length > 2)
            {
                DrawPolygon(g, P, this._P);
            }
		} else if(this._STAT == EVENT_STATUS.END) {
            // While the shape is being built, the outline is dotted white with a black copy drawn
            // from PA, whose vertices are shifted by -1 on both axes.
            Gray_Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            if (this._P.Length == 2)
            {
                Gray_Pen.Color = Color.White;
                DrawLine(g, Gray_Pen, this._P[0].X, this._P[0].Y, this._P[1].X, this._P[1].Y);
                Gray_Pen.Color = Color.Black;
                DrawLine(g, Gray_Pen, this._P[0].X + 1, this._P[0].Y + 1, this._P[1].X + 1, this._P[1].Y + 1);
            }
            else if (this._P.Length > 2)
            {
                PointF[] PA = new PointF[this._P.Length];
                for (int i = 0; i < this._P.Length; i++)
                {
                    PA[i].X = this._P[i].X - 1;
                    PA[i].Y = this._P[i].Y - 1;
                }
                Gray_Pen.Color = Color.White;
                DrawPolygon(g, Gray_Pen, this._P);
                Gray_Pen.Color = Color.Black;
                DrawPolygon(g, Gray_Pen, PA);
            }
		}
		// The pens, brushes and format are created on every call and disposed here.
		sf.Dispose();
		brushBlack.Dispose();
		brushOrange.Dispose();
		Gray_Pen.Dispose();
		P.Dispose();
	}
    public void CalcMeasure()
    {
        DcmDataImage _ImageBuffer = dcmViewImage.GetImageData();
        // Vertices are truncated to integer Points for DcmShapeMeasureROI.ROI, which also receives
        // the current frame index; a null result leaves the previous text unchanged.
        Point[] _P = new Point[this._P.Length];
        for (int i = 0; i < this._P.Length; i++)
        {
            _P[i] = new Point((int)this._P[i].X, (int)this._P[i].Y);
        }
        Hashtable param = DcmShapeMeasureROI.ROI(dcmViewImage.globalInfo, _ImageBuffer, dcmViewImage.FramesIndex, _P);
        if(param == null) return;
        // The label has three lines: the average and SD to two decimals, Max and Min as returned,
        // and the area that CalcArea computes from the float vertices with PixelSpacing[1] and
        // PixelSpacing[0].
        this._TEXT = "Ave:" + String.Format("{0:F2}",param["Ave"]) + "\r\nMax:"     + param["Max"]      + " Min:"     + param["Min"]      + " SD:"      + String.Format("{0:F2}", param["SD"]) + "\r\nAreas:" + CalcArea(this._P, PixelSpacing[1], PixelSpacing[0]);
    }
};
}
