/*
 * Holds the view state of one image pane: the identifiers that locate the image, zoom, display
 * location, pane size and the shape annotations. GetImageData resolves the image either from a
 * directly set DcmDataImage or by looking up study, series and image in DcmData. Zoom, Location
 * and _OrgPoint are tied together: setting Location recomputes _OrgPoint as the image point at the
 * pane centre, and setting Zoom recomputes Location so that point stays centred. Fit, Centering,
 * panning and the resize methods all work through these setters. Windowing, colour and reversal
 * changes set Rebuild on the image, and DrawImage renders bitmap, annotations, shapes and slice
 * line into a Graphics; the GetCapture overloads render into a new Bitmap.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

//----------------------------------------------------------------------------
using Mivotix.Dicom.Dict;
using Mivotix.Dicom.Data;
using Mivotix.Dicom.Util;
//----------------------------------------------------------------------------

//----------------------------------------------------------------------------
namespace Mivotix.Dicom.View
{
	/// <summary>
	///  クラスDcmViewImage
	/// </summary>
	public class DcmViewImage : System.ICloneable
	{
		/// <summary>Study RowId</summary>
		public long StudyRowId = 0;
		/// <summary>Series RowId</summary>
		public long SeriesRowId = 0;
		/// <summary>Image RowId</summary>
		public long ImageRowId = 0;
		/// <summary>Accession Number</summary>
		public string AccessionNumber = "";
		/// <summary>
		/// These UIDs are passed with the row ids when GetImageData and GetSeriesData look the
		/// image up in DcmData.
		/// </summary>
		public string StudyInstanceUID = "";
		public string SeriesInstanceUID = "";
		public string SOPInstanceUID = "";
		/// <summary>フレーム数</summary>
		public int NumberOfFrames = 1;
		/// <summary>フレームインデックス</summary>
		public int FramesIndex = 0;
		/// <summary>拡大率</summary>
		public float _Zoom = 1.0f;
		/// <summary>写真の表示時の座標位置</summary>
		public PointF _Location = new PointF(0,0);
		/// <summary>写真の表示時の中心座標</summary>
		public PointF _OrgPoint = new PointF(0,0);
		/// <summary>写真の表示時の幅</summary>
		public int _ImageSplitWidth = 256;
		/// <summary>写真の表示時の高さ</summary>
		public int _ImageSplitHeight = 256;
		public int ImageSplitWidth
		{
			get { return _ImageSplitWidth; }
		}
		/// <summary>
		/// For multi-frame images 64 pixels are taken off the usable height, for example a 512-high
		/// pane gives 448; layout code reads this property while SetImageSplitSize writes the raw
		/// field.
		/// </summary>
		public int ImageSplitHeight
		{
			get {
				if (NumberOfFrames > 1)
					return (_ImageSplitHeight - 64);
				return _ImageSplitHeight;
			}
		}
		/// <summary>MainceViewへロードされた直後はtrue</summary>
		public bool IsFirstView = true;
		/// <summary>DcmShapeItemList</summary>
		public DcmShapeItems dcmShapeItems = new DcmShapeItems();
		/// <summary>描画領域(グラフィックス表示領域)</summary>
		public Rectangle drawingArea = new Rectangle();
		/// <summary>DcmData</summary>
		public DcmData _dcmData = null;
		/// <summary>GlobalInfo</summary>
		public GlobalInfo _globalInfo = null;
		/// <summary>DcmDataImage</summary>
		public DcmDataImage dcmDataImage = null;
		public float SliceLocation;
		public int SliceLine;
		public float SyncLocation;
		public System.Windows.Forms.Control parent = null;
		public DcmViewImage(System.Windows.Forms.Control parent)
		{
			this.parent = parent;
		}

		public  Object Clone()   //System.ICloneableインターフェイスの唯一のメソッド 
		{   
			// MemberwiseClone copies references, so _dcmData, dcmDataImage, _globalInfo and parent
			// stay shared with the original.
			DcmViewImage viewImage = (DcmViewImage)this.MemberwiseClone();
			viewImage._Location = new PointF(_Location.X,_Location.Y);      //ディープコピー 
			viewImage._OrgPoint = new PointF(_OrgPoint.X,_OrgPoint.Y);      //ディープコピー 
			// The copy gets its own DcmShapeItems holding copies of the shape items.
			viewImage.dcmShapeItems = dcmShapeItems.Clone();            //ディープコピー 
			return viewImage;   //作成したコピーを返す 
		}
		/// <summary>形状リストを取得する</summary>
		public ArrayList GetCloneShapeList()
		{
			ArrayList shapeList = new ArrayList();
			for (int i=0; i<dcmShapeItems.items.Count; i++) {
				DcmShapeItem dsi = (DcmShapeItem)dcmShapeItems.items[i];
				// Each entry is the result of the item's Clone(), not the item held by this view.
				DcmShapeItem dsiNew = (DcmShapeItem)dsi.Clone();
				shapeList.Add(dsiNew);
			}
			return shapeList;
		}
		/// <summary>形状リストをセットする</summary>
		public void SetShapeList(ArrayList spaheList)
		{
			//form_mwが新規であればshapeListはnull
			//onepixherder_mwからundoshapをする可能性がある。
			if (spaheList == null) {
				// A null list replaces the container object with a new, empty one.
				dcmShapeItems = new DcmShapeItems();
				return;
			}
			// The given list itself is stored, not a copy, so later changes to it show in this
			// view.
			dcmShapeItems.items = spaheList;
		}
		//-------------------------------------
		/// <summary>GlobalInfo(Get/Set)</summary>
		public GlobalInfo globalInfo
		{
			get { return _globalInfo; }
			set { _globalInfo = value; }
		}
		/// <summary>DcmData(Get/Set)</summary>
		public DcmData dcmData
		{
			get
			{
				return _dcmData; 
			}
			set
			{
				_dcmData = value;
			}
		}
		/// <summary>dcmDataImageをセットする</summary>
		public void SetDcmDataImage(DcmDataImage dcmDataImage)
		{
			// Clearing _dcmData makes GetImageData return this image directly instead of doing the
			// lookup.
			_dcmData = null;
			this.dcmDataImage = dcmDataImage; 
		}
		//-------------------------------------
		/// <summary>表示枠をセットする</summary>
		public void SetImageSplitSize(int w,int h)
		{
			_ImageSplitWidth = w;
			_ImageSplitHeight = h;
		}
		//-------------------------------------
		/// <summary>DcmDataImageを取得する</summary>
		public DcmDataImage GetImageData() 
		{
			if (_dcmData == null)
			{
				if (dcmDataImage != null)
					return dcmDataImage; 
				return null; 
			}
			// With DcmData set, a StudyRowId of 0 means no image can be found.
			if (StudyRowId == 0)
				return null; 
			DcmDataStudy dataStudy = _dcmData.GetStudyData(StudyRowId,AccessionNumber,StudyInstanceUID);
			if (dataStudy == null) {
				// A study not found in memory gets one more try through LoadDicomdir by its row
				// id.
				dataStudy = _dcmData.LoadDicomdir(StudyRowId);
				if (dataStudy == null)
					return null; 
			}
			DcmDataSeries dataSeries = _dcmData.GetSeriesData(dataStudy,SeriesRowId,SeriesInstanceUID);
			if (dataSeries == null)
				return null; 
			DcmDataImage dataImage = _dcmData.GetImageData(dataSeries,ImageRowId,SOPInstanceUID);
			if (dataImage == null)
				return null; 
			return dataImage;
		}
		//-------------------------------------
		/// <summary>DcmDataSeriesを取得する</summary>
		public DcmDataSeries GetSeriesData() 
		{
			// Without DcmData there is no series, even when an image was set directly; unlike
			// GetImageData there is no LoadDicomdir fallback.
			if (_dcmData == null)
			{
				if (dcmDataImage != null)
					return null; 
				return null; 
			}
			DcmDataStudy dataStudy = _dcmData.GetStudyData(StudyRowId,AccessionNumber,StudyInstanceUID);
			if (dataStudy == null)
				return null; 
			DcmDataSeries dataSeries = _dcmData.GetSeriesData(dataStudy,SeriesRowId,SeriesInstanceUID);
			if (dataSeries == null)
				return null; 
			return dataSeries;
		}
		//-------------------------------------
		/// <summary>写真の表示時の座標位置(Get/Set)</summary>
		public PointF Location
		{
			get { return _Location; }
			set
			{
				_Location = value;
				// _OrgPoint is the image coordinate shown at the pane centre; example: width 512,
				// Location.X -256, zoom 2 give (256+256)/2 = 256.
				_OrgPoint.X = (ImageSplitWidth/2 - _Location.X)/_Zoom;
				_OrgPoint.Y = (ImageSplitHeight/2 - _Location.Y)/_Zoom;
			}
		}
		//-------------------------------------
		/// <summary>拡大率(Get/Set)</summary>
		public float Zoom
		{
			get { return _Zoom; }
			set
			{
				// The zoom is stored before the image check, so it is kept even when no image is
				// available.
				_Zoom = value;
				DcmDataImage dataImage = GetImageData();
				if (dataImage == null)
					return;
				
				dataImage.Rebuild = true;
				float w = _Zoom * dataImage.Columns;
				float h = _Zoom * dataImage.Rows;
				// x is the left edge that would centre the scaled image, negative when it is wider
				// than the pane.
				float x = w > ImageSplitWidth ? (w - ImageSplitWidth) / 2 * -1 : (ImageSplitWidth - w) / 2;
				float y = h > ImageSplitHeight ? (h - ImageSplitHeight) / 2 * -1 : (ImageSplitHeight - h) / 2;
				// _Location is written directly, bypassing the Location setter, so _OrgPoint stays
				// fixed. Example: 512 columns, pane 512, zoom 2, _OrgPoint.X 300: x=-256,
				// Location.X = -256 - 2*(300-256) = -344, and (256+344)/2 maps the pane centre
				// back to 300.
				_Location.X = x - (_Zoom * (_OrgPoint.X - (dataImage.Columns / 2)));
				_Location.Y = y - (_Zoom * (_OrgPoint.Y - (dataImage.Rows / 2)));
			}
		}
		//-------------------------------------
		/// <summary>拡大率を変更する</summary>
		public void ChangeZoom(int y)
		{
			// One wheel unit changes zoom by 0.001, so a standard 120-unit notch changes it by
			// 0.12; a step that would reach zero or below is not taken.
			if (Zoom - y * 0.001f > 0) Zoom -= y * 0.001f;
		}
		//-------------------------------------
		/// <summary>写真の表示時の座標位置を変更する</summary>
		public void ChangeLocation(int x,int y)
		{
			// Panning goes through the Location setter so the centre point follows the move.
			Location = new PointF(Location.X+x,Location.Y+y);
		}
		/// <summary>写真の表示時の座標位置をセットする</summary>
		public void SetLocation(PointF location)
		{
			Location = new PointF(location.X,location.Y);
		}
		//-------------------------------------
		/// <summary>階調変更</summary>
		public void ChangeWindowing(int x,int y)
		{
			DcmDataImage dataImage = GetImageData();
			if (dataImage == null)
				return;
			// For images whose original window width exceeds 4096 each unit is scaled by the
			// original value over 1024, so with WindowWidthOrg 8192 one unit changes the width by
			// 8; otherwise by 1.
			if (dataImage.WindowWidthOrg > 4096) {
				SetWindowing(dataImage.WindowCenter - (y * (dataImage.WindowCenterOrg/1024)),
					dataImage.WindowWidth + (x * (dataImage.WindowWidthOrg/1024)));
			}
			else {
				SetWindowing(dataImage.WindowCenter - y,dataImage.WindowWidth + x);
			}
		}
		//-------------------------------------
		/// <summary>階調セット</summary>
		public void SetWindowing(float center,float width)
		{
			DcmDataImage dataImage = GetImageData();
			if (dataImage == null)
				return;
			dataImage.WindowCenter = center;
			dataImage.WindowWidth = width;
			// Rebuild tells the image to regenerate its bitmap with the new window.
			dataImage.Rebuild = true;
		}
		//-------------------------------------
		/// <summary>表示枠に合うように写真を拡大し、中央にセットする</summary>
		public void Fit()
		{
			DcmDataImage dataImage = GetImageData();
			if (dataImage == null)
				return;
			float zoomw = (float)ImageSplitWidth / (float)dataImage.Columns;
			float zoomh = (float)ImageSplitHeight / (float)dataImage.Rows;
			// The smaller ratio keeps the whole image inside the pane; a 512x512 image in a
			// 512x448 area gives 1.0 and 0.875, so 0.875.
			Zoom = zoomw < zoomh ? zoomw : zoomh;
			Centering();
		}
		//-------------------------------------
		/// <summary>写真を中央にセットする</summary>
		public void Centering()
		{
			DcmDataImage dataImage = GetImageData();
			if (dataImage == null)
				return;
			float w = _Zoom * dataImage.Columns;
			float h = _Zoom * dataImage.Rows;
			// Example: zoom 0.875 on 512 columns gives w=448, so in a 512-wide pane
			// x=(512-448)/2=32.
			float x = w > ImageSplitWidth ? (w - ImageSplitWidth) / 2 * -1 : (ImageSplitWidth - w) / 2;
			float y = h > ImageSplitHeight ? (h - ImageSplitHeight) / 2 * -1 : (ImageSplitHeight - h) / 2;
			// Going through the Location setter after zooming makes _OrgPoint the image centre
			// again; the int casts drop fractions.
			Location = new Point((int)x,(int)y);
		}
		//-------------------------------------
		/// <summary>四捨五入処理</summary>
		public float ToHalfAdjust(float dValue,int iDigits)
		{
			double iCoef = System.Math.Pow(10, iDigits);
			double dRetval;
			// Rounds half away from zero: (1.25,1) gives Floor(13.0)/10 = 1.3 and (-1.25,1) gives
			// Ceiling(-13.0)/10 = -1.3.
			dRetval = dValue>0.0f ? System.Math.Floor(dValue * iCoef +0.5 )/iCoef : System.Math.Ceiling(dValue * iCoef -0.5 )/iCoef ;
			return (float)dRetval;
		}
		//-------------------------------------
		/// <summary>描画領域(グラフィックス表示領域)サイズを変更する</summary>
		public void ChangeDrawingAreaSize()
		{
			ChangeDrawingAreaSize(_ImageSplitWidth,_ImageSplitHeight);
		}
		//-------------------------------------
		/// <summary>描画領域(グラフィックス表示領域)サイズを変更する</summary>
		public void ChangeDrawingAreaSize(int width,int height)
		{
			DcmDataImage dataImage = GetImageData();
			if (dataImage == null)
				return;
			// A location at zero on one axis and non-negative on the other is treated as a fitted
			// view, and the new size is fitted again.
			if ((Location.X == 0 || Location.Y == 0) &&
				Location.X >= 0 && Location.Y >= 0) {
				_ImageSplitWidth = width;
				_ImageSplitHeight = height;
				Fit();
			}
			else {
				//ImageSplitサイズが変わる時、ズーム率も変わる
				float zoomw = (float)width / (float)ImageSplitWidth;
				float zoomh = (float)height / (float)ImageSplitHeight;
				float zoomrate = zoomw > zoomh ? zoomw : zoomh;
				_ImageSplitWidth = width;
				_ImageSplitHeight = height;
				// Zoom is scaled through its setter, so the same image point stays at the pane
				// centre.
				Zoom *= zoomrate;
			}
		}

		//-------------------------------------
		public void ChangeImageSplit(int width,int height)
		{
			DcmDataImage dataImage = GetImageData();
			if (dataImage == null)
				return;
			// Both aspect ratios are rounded to one decimal and taken from the old size before the
			// fields change; 512x512 and 600x580 both round to 1.0.
			float oldHW = ToHalfAdjust((float)ImageSplitWidth/(float)ImageSplitHeight,1);
			float newHW = ToHalfAdjust((float)width/(float)height,1);
			float zoomw = (float)width / (float)ImageSplitWidth;
			float zoomh = (float)height / (float)ImageSplitHeight;

			_ImageSplitWidth = width;
			_ImageSplitHeight = height;

			//アスペクト比が近い場合はそのまま拡大する
			if (System.Math.Abs(oldHW - newHW) <= 0.1f) {
				Zoom *= zoomw;
				return;
			}
			//画像が表示領域に収まるときはFIT表示
			if (_Zoom * (float)dataImage.Columns < width && _Zoom * (float)dataImage.Rows < height) {
				Fit();
				return;
			}
			//アスペクト比を優先し
			if (ImageSplitWidth > ImageSplitHeight) {
				Zoom *= zoomh;
			}
			else {
				Zoom *= zoomw;
			}
			//画像が表示領域に収まるときはFIT表示
			if (_Zoom * (float)dataImage.Columns < width && _Zoom * (float)dataImage.Rows < height) {
				Fit();
			}
		}
	//-------------------------------------
	/// <summary>静止画作成</summary>
	public Bitmap GetCapture(int width,int height)
	{
		DcmDataImage dataImage = GetImageData();
		if (dataImage == null)
			return null;
	
		float oldHW = ToHalfAdjust((float)ImageSplitWidth/(float)ImageSplitHeight,1);
		float newHW = ToHalfAdjust((float)width/(float)height,1);
		float zoomw = (float)width / (float)ImageSplitWidth;
		float zoomh = (float)height / (float)ImageSplitHeight;
		// The capture zoom is the current zoom times the smaller size ratio, so the visible part
		// of the pane scales into the bitmap without changing this view's state.
		float zoomrate = zoomw < zoomh ? Zoom*zoomw : Zoom*zoomh;
		
		dataImage.Rebuild = true;
		float w = zoomrate * dataImage.Columns;
		float h = zoomrate * dataImage.Rows;
		float x = w > width ? (w - width) / 2 * -1 : (width - w) / 2;
		float y = h > height ? (h - height) / 2 * -1 : (height - h) / 2;
		PointF location = new PointF(0,0);
		// Same centring as the Zoom setter, but on local values so _Location is untouched.
		location.X = x - (zoomrate * (_OrgPoint.X - (dataImage.Columns / 2)));
		location.Y = y - (zoomrate * (_OrgPoint.Y - (dataImage.Rows / 2)));
		
		Bitmap bmp = new Bitmap(width,height);
		System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp);
		System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0,0,width,height);
		int drawMode = 0;
		bool isShape = false;
		// Annotation type 0 and isShape false give the image only.
		DrawImage(g,dataImage,rect,drawMode,location,zoomrate,false,isShape,dataImage.IsColorReverse,InterpolationMode.Default,null);
		return bmp;
	}
	//-------------------------------------
	/// <summary>静止画作成</summary>
	public Bitmap GetCapture(float zoom,int annotation_type,bool isShape)
	{
		DcmDataImage dataImage = GetImageData();
		DcmImageLoader.LoadImage(dataImage,FramesIndex,globalInfo);

		if (dataImage == null)
			return null;

		// The bitmap is the image scaled by zoom, truncated; 512 columns at 0.5 give 256 pixels,
		// and the origin location puts the image at its top-left corner.
		int _iw = (int)(dataImage.Columns * zoom);
		int _ih = (int)(dataImage.Rows * zoom);
		Bitmap bmp = new Bitmap(_iw,_ih);
		System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp);
		System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0,0,bmp.Width,bmp.Height);
		PointF location = new PointF(0,0);
		DrawImage(g,dataImage,rect,annotation_type,location,zoom,false,isShape,dataImage.IsColorReverse,InterpolationMode.Default,null);
		return bmp;
	}
	//-------------------------------------
	/// <summary>静止画作成</summary>
	public Bitmap GetCapture()
	{
		DcmDataImage dataImage = GetImageData();
		if (dataImage == null)
			return null;
		// Requests a capture at the image's own pixel size through the width/height overload.
		Bitmap bmp = GetCapture(dataImage.Columns,dataImage.Rows);
		return bmp;
	}
	//-------------------------------------
	/// <summary>Bitmapデータを取得する</summary>
	public Bitmap GetBitmap()
	{
		DcmDataImage dataImage = GetImageData();
		if (dataImage == null)
			return null;
		// Returns the current frame at scale 1.0, independent of the view's zoom.
		Bitmap bmp = dataImage.GetBitmap(_globalInfo,FramesIndex,1.0f);
		return bmp;
	}
	//-------------------------------------
	/// <summary>グレースケール反転</summary>
	public void ReverseBW(bool IsColorReverse)
	{
		DcmDataImage dataImage = GetImageData();
		if (dataImage == null)
			return;
		dataImage.IsColorReverse = IsColorReverse;
		dataImage.Rebuild = true;
	}
	//-------------------------------------
	/// <summary>カラーマップ</summary>
	public void ColorMap(DcmColorMap dcmColorMap)
	{
		DcmDataImage dataImage = GetImageData();
		if (dataImage == null)
			return;
		dataImage.dcmColorMap = dcmColorMap;
		dataImage.Rebuild = true;
	}
	//-------------------------------------
	/// <summary>画像処理をキャンセルする</summary>
	public void Undo()
	{
		DcmDataImage dataImage = GetImageData();
		if (dataImage == null)
			return;
		// Restores the original window, clears colour map and reversal, reloads pixel data,
		// applies RotateTurn, marks a rebuild and refits the pane.
		dataImage.WindowCenter = dataImage.WindowCenterOrg;
		dataImage.WindowWidth = dataImage.WindowWidthOrg;
		dataImage.dcmColorMap = null;
		dataImage.IsColorReverse = false;
		dataImage.ReloadPixelData(_globalInfo,0);
		DcmRotateTurn rotate = new DcmRotateTurn();
		rotate.RotateTurn(dataImage,0,0);
		dataImage.Rebuild = true;
		Fit();
	}
	//-------------------------------------
	/// <summary>画像左右反転や回転</summary>
	public void RotateTurn(int rotateTurn)
	{
		DcmDataImage dataImage = GetImageData();
		if (dataImage == null)
			return;
		// The pixel data is reloaded before the rotation or flip is applied.
		dataImage.ReloadPixelData(_globalInfo,0);
		dataImage.RotateTurn(0,rotateTurn);

	}

	/// <summary>
	/// 画像・注釈・形状・ローカライザを引数指定された倍率で描画
	/// </summary>
	/// <param name="g">描画先</param>
	/// <param name="img">描画対象画像</param>
	/// <param name="dst">描画先の矩形</param>
	/// <param name="annotationType">注釈の種類</param>
	/// <param name="location">画像の描画位置</param>
	/// <param name="zoom">ズーム倍率</param>
	/// <param name="isFit">ズームボタン使用可フラグ</param>
	/// <param name="isShape">形状フラグ</param>
	/// <param name="isColorReverse">白黒反転フラグ</param>
	/// <param name="mode">ズーム描画補完モード</param>
	/// <param name="srcLocalizer">描画基準画像</param>
	/// <returns>画像が取得できない場合は1、それ以外は0</returns>
	public int DrawImage(System.Drawing.Graphics g,DcmDataImage img,Rectangle dst,int AnnotationType,
		PointF location,float zoom,bool isFit,bool isShape,bool isColorReverse,InterpolationMode mode,DcmDataImage srcLocalizer)

	{
		// Returns 1 only when no bitmap is available; a null Graphics or an exception inside still
		// returns 0.
		System.Drawing.Bitmap bmp = img.GetBitmap(_globalInfo,FramesIndex,zoom);
		if (bmp == null)
			return 1;
		if (g == null)
			return 0;
		// Locking on g serialises callers that draw into the same Graphics object through this
		// method.
		lock (g)
		{
			try
			{
				//	描画先の表示開始座標（左上）を実際の描画開始座標に移動
				int x = (int)( dst.X + location.X );
				int y = (int)( dst.Y + location.Y );
				//	拡大・縮小後の幅・高さを画像から引っ張ってくる
				int w = bmp.Width;
				int h = bmp.Height;
				//	拡大・縮小後の幅・高さとズーム率から拡大・縮小後の矩形および実際の画像を縮小するか
				//	実際の画像のサイズと照らし合わせて
				if (w != img.Columns * zoom || h != img.Rows * zoom)
				{
					//	拡大・縮小後の矩形領域を更新し縮小前の画像から拡大・縮小する
					w = (int)(img.Columns * zoom);
					h = (int)(img.Rows * zoom);
					g.InterpolationMode = mode;
				}
				//	先に設定した描画開始座標位置（x,y）に拡大・縮小後の矩形（w,h）を合わせた描画領域（rect)作成
				Rectangle rect = new Rectangle(x,y,w,h);
				//	作成した描画領域（rect)を直接描画対象領域に設定(クリッピング)
				g.SetClip(dst);
				//	描画領域に画像を描画
				g.DrawImage(bmp,rect,0,0,bmp.Width,bmp.Height,GraphicsUnit.Pixel);
				bmp = null;
				//	注釈表示指定の場合
				if (AnnotationType != 0)
				{
					//	注釈依頼
					DcmAnnotation annotation = new DcmAnnotation(_globalInfo);
					annotation.Draw(g,dst,zoom,FramesIndex,img.dcmDataStudy,img.dcmDataSeries,img,null,AnnotationType);
				}
				//	形状表示指定の場合
				if (isShape)
				{
					foreach (DcmShapeItem item in dcmShapeItems.items)
					{
						//	パスバウンドの更新
						//	コントロール（DcmControlFwRightView）でズームなどでpath更新が必要なのでここでしておく
						item.SetParam(img.PixelSpacing,zoom,location,dst);
						item.Draw(g,dst,zoom,location);
					}
				}
				//	ローカライザ情報とスライスライン情報が渡された場合
				if (srcLocalizer != null && _globalInfo.cfgClientGui.IsSliceLine)
				{
					Localizer(g,srcLocalizer);
				}
			}
			catch (Exception ex)
			{
				// Exceptions are only written to debug output, so a failed draw leaves whatever
				// was already drawn.
				System.Diagnostics.Debug.WriteLine("{0}",ex.ToString());
			}
		}
		return 0;
	}
	//-------------------------------------
	/// <summary>Localizer</summary>
	private void Localizer(System.Drawing.Graphics g,
		DcmDataImage dst)
	{
		// No line is drawn for the same image or when both images report the same SliceLine value.
		if (dst.SOPInstanceUID == this.SOPInstanceUID)
			return;
		DcmDataImage _img = GetImageData();
		if (_img.SliceLine() == dst.SliceLine())
			return;
		DcmSliceLine dcmSliceLine = new DcmSliceLine();
		if (dcmSliceLine.CalcSliceLine(_img,dst))
		{
			// The line uses this view's Zoom and Location so it lines up with the drawn image.
			dcmSliceLine.DrawSliceLine(g,new Pen(Brushes.White),this.Zoom,this.Location);
		}
	}
	//-------------------------------------
	/// <summary>描画</summary>
	public int DrawImage(System.Drawing.Graphics g,Rectangle dst,int AnnotationType,InterpolationMode mode,DcmDataImage srcLocalizer)
	{
		DcmDataImage dataImage = GetImageData();
		if (dataImage == null)
			return -1;
		// Returns -1 when no image is found, otherwise 0 whatever the inner call returns; shapes
		// are always drawn at the view's own location and zoom.
		DrawImage(g,dataImage,dst,AnnotationType,_Location,Zoom,false,true,dataImage.IsColorReverse,mode,srcLocalizer);
		return 0;
	}
	//-------------------------------------
	/// <summary>描画</summary>
	public int DrawImage(System.Drawing.Graphics g,DcmDataImage img,Rectangle dst,int AnnotationType,bool isFit,bool isShape,InterpolationMode mode,DcmDataImage srcLocalizer)
	{
		// Uses the view's stored location and zoom with the caller's image, always returning 0.
		DrawImage(g,img,dst,AnnotationType,_Location,Zoom,isFit,isShape,img.IsColorReverse,mode,srcLocalizer);
		return 0;
	}
	//-------------------------------------
	}
}
//----------------------------------------------------------------------------
