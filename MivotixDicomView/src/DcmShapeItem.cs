using System;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;

namespace Mivotix.Dicom.View
{
	/// <summary>
	///	 사용자 정의 도형
	/// </summary>
	public abstract class  DcmShapeItem : ICloneable
	{
		/// <summary> 없음.</summary>
		public const int TypeNone   = -1;
		/// <summary> 화살표.</summary>
		public const int TypePointer= 0 ;
		/// <summary> 절단.</summary>
		public const int TypeCut    = 1;
		/// <summary> 길이 측정 </summary>
		public const int TypeMeasureDistance  = 10;
		/// <summary> 면적 측정 </summary>
		public const int TypeMeasureArea      = 20;
		/// <summary> ROI 측정 </summary>
		public const int TypeMeasureRoi       = 25;
		/// <summary> ROI - 원 측정 </summary>
		public const int TypeMeasureRoiCircle = 30;
		/// <summary> ROI - 점 측정 </summary>
		public const int TypeMeasureRoiPoint  = 40;
		/// <summary> ROI - 다각형 측정 </summary>
		public const int TypeMeasureRoiPolygon= 42;
		/// <summary> ROI - 사각형측정 </summary>
		public const int TypeMeasureRoiRect   = 44;
		/// <summary> CTR 측정 </summary>
		public const int TypeMeasureCTR       = 50;
		/// <summary> 길이 비율 측정 </summary>
		public const int TypeMeasureRatioLine = 60;
		/// <summary> 각도 측정 3 지점 </summary>
		public const int TypeMeasureAngle3    = 70;
		/// <summary> 경사 측정 </summary>
		public const int TypeMeasureAngle4    = 80;
		/// <summary> 선</summary>
		public const int TypeDrawingLine      = 110;
		/// <summary> 화살표</summary>
		public const int TypeDrawingArrow     = 120;
		/// <summary> 사각형</summary>
		public const int TypeDrawingSquare    = 130;
		/// <summary>원</summary>
		public const int TypeDrawingCircle    = 140;
		public const int TypeDrawingPolygon   = 150;
		/// <summary>텍스트</summary>
		public const int TypeDrawingText      = 160;

		/// <summary> DcmShape.Function 의 도형 종류 (Type 코드와 같은 값)</summary>
		public static class SHAPE_TYPE
		{
			public const int SHAPE_NONE          = TypeNone;
			public const int SELECT_NONE         = TypePointer;
			public const int SHAPE_CUT           = TypeCut;
			public const int MEASURE_DISTANCE    = TypeMeasureDistance;
			public const int MEASURE_AREA        = TypeMeasureArea;
			public const int MEASURE_ROI_CIRCLE  = TypeMeasureRoiCircle;
			public const int MEASURE_ROI_POINT   = TypeMeasureRoiPoint;
			public const int MEASURE_ROI_POLYGON = TypeMeasureRoiPolygon;
			public const int MEASURE_ROI_RECT    = TypeMeasureRoiRect;
			public const int MEASURE_CTR         = TypeMeasureCTR;
			public const int MEASURE_RATIO_LINE  = TypeMeasureRatioLine;
			public const int MEASURE_ANGLE_3     = TypeMeasureAngle3;
			public const int MEASURE_ANGLE_4     = TypeMeasureAngle4;
			public const int DRAWING_LINE        = TypeDrawingLine;
			public const int DRAWING_ARROW       = TypeDrawingArrow;
			public const int DRAWING_SQUARE      = TypeDrawingSquare;
			public const int DRAWING_CIRCLE      = TypeDrawingCircle;
			public const int DRAWING_POLYGON     = TypeDrawingPolygon;
			public const int DRAWING_TEXT        = TypeDrawingText;
		}

		public delegate void OnShapeCompleteEH();
		/// <summary>도형을 완성 시켰을때 발생 하는 이벤트</summary>
		public event OnShapeCompleteEH OnShapeComplete;

		#region .. 속성 ..
		/// <summary> 구성하는 픽셀 사이즈</summary>
		public float[] PixelSpacing = new float[2];
		/// <summary>이미지 줌</summary>
		public float   Zoom = 1.0f;
		/// <summary>이미지의 뷰 위치</summary>
		public PointF  Location = new PointF(0,0);
		/// <summary>이미지 뷰영역</summary>
		public Rectangle DrawingArea = new Rectangle();
		/// <summary> 기본 입력 텍스트 </summary>
		public string   DefaultText = "";

		/// <summary>도형 종류 값<para> 0 : 화살표, 1: 절단</para></summary>
		public int _TYPE;
		/// <summary>회전 각도</summary>
		public float  _ANGLE;
		/// <summary>선의 굵기</summary>
		public float  _LINE_WIDTH;
		/// <summary>선의 색상</summary>
		public Color  _LINE_COLOR;
		/// <summary>텍스트</summary>
		public string _TEXT;
		/// <summary>텍스트 색상</summary>
		public Color  _TEXT_COLOR;
		/// <summary>텍스트 영역</summary>
		public RectangleF _TEXT_RECT;
		/// <summary>텍스트 폰트</summary>
		public Font   _TEXT_FONT;
		/// <summary>지점 데이타</summary>
		public PointF []_P;

		/// <summary>이 도형을 화면에 그리는 부모컨트롤</summary>
		public System.Windows.Forms.Control parent;

		public DcmViewImage dcmViewImage;
		#endregion

		//==========================================
		//	생성자
		//==========================================
		public DcmShapeItem(System.Windows.Forms.Control parent, DcmViewImage dcmViewImage)
		{
			this.parent  = parent;
			_LINE_WIDTH  = 1.0f;
			_LINE_COLOR  = Color.Orange;
			this.dcmViewImage=dcmViewImage;
		}

		//==========================================
		//	<see cref="ICloneable"/>의 <see cref="ICloneable.Clone()"/> 멤버.
		//==========================================
		public object Clone()
		{
			// MemberwiseClone shares references such as the font, parent, view image and
			// PixelSpacing array with the clone. Only the point array is rebuilt, so that editing
			// the clone's points leaves this shape untouched.
			DcmShapeItem m = (DcmShapeItem) this.MemberwiseClone();
			if(this._P!= null)
			{
				m._P = new PointF[this._P.Length];
				for (int i=0;i<this._P.Length;i++)
				{
					m._P[i] = new PointF(this._P[i].X, this._P[i].Y);
				}
			}
			return m;
		}

		/// <summary>
		/// 위치 변환 
		/// </summary>
		/// <param name="x">뷰 x 위치</param>
		/// <param name="y">뷰 y 위치</param>
		/// <returns>이미지 위치</returns>
		#region .. PointToImage...
		public PointF PointToImage(float x, float y)
		{
			// This is the inverse of PointToView. The drawing-area offset is removed first, then
			// the pan location, then the zoom is divided out. The order must stay the exact
			// reverse of PointToView. A Zoom of zero gives infinities.
			x -= this.DrawingArea.X;
			y -= this.DrawingArea.Y;
			x -= this.Location.X;
			x /= this.Zoom;
			y -= this.Location.Y;
			y /= this.Zoom;
			return new PointF(x,y);
		}
		#endregion

		/// <summary>
		/// 위치 변환 
		/// </summary>
		/// <param name="x">이미지의 x 위치</param>
		/// <param name="y">이미지의 y 위치</param>
		/// <returns>뷰 위치</returns>
		#region .. PointToView...
		public PointF PointToView(float x, float y)
		{
			// Image coordinates are scaled first, then shifted by the pan location and the
			// drawing-area origin. For example, with image x=10, Zoom=2, Location.X=5 and
			// DrawingArea.X=100, the view x is 125.
			x *= this.Zoom;
			x += this.Location.X;
			y *= this.Zoom;
			y += this.Location.Y;
			x += this.DrawingArea.X;
			y += this.DrawingArea.Y;
			return new PointF(x,y);
		}
		#endregion

		/// <summary> <see cref="XmlElement"/>를 얻는다.</summary>
		/// <param name="xmlDoc"><see cref="XmlDocument"/></param>
		#region .. GetXmlElement ..
		public System.Xml.XmlElement GetXmlElement(System.Xml.XmlDocument xmlDoc)
		{
			System.Xml.XmlElement element = xmlDoc.CreateElement("item");

			element.SetAttribute("TYPE",   this._TYPE.ToString());
			element.SetAttribute("ANGLE",  this._ANGLE.ToString());
			element.SetAttribute("LINE_W", this._LINE_WIDTH.ToString());
			element.SetAttribute("LINE_C", this._LINE_COLOR.ToArgb().ToString());
			// Text, its colour, its box and its font are written only when the text is non-empty.
			// DcmPutXML likewise reads them only when TEXT is present.
			if(this._TEXT!=null && this._TEXT !="")
			{
				element.SetAttribute("TEXT",   this._TEXT);
				element.SetAttribute("TEXT_C", this._TEXT_COLOR.ToArgb().ToString());
				
				element.SetAttribute("TEXT_X", this._TEXT_RECT.X.ToString());
				element.SetAttribute("TEXT_Y", this._TEXT_RECT.Y.ToString());
				element.SetAttribute("TEXT_W", this._TEXT_RECT.Width.ToString());
				element.SetAttribute("TEXT_H", this._TEXT_RECT.Height.ToString());
			
				if(this._TEXT_FONT != null)
				{
					element.SetAttribute("FONT_NAME", this._TEXT_FONT.Name);
					element.SetAttribute("FONT_SIZE", this._TEXT_FONT.Size.ToString());
					element.SetAttribute("FONT_STYLE", this._TEXT_FONT.Style.ToString());
					element.SetAttribute("FONT_UNIT", this._TEXT_FONT.Unit.ToString());
					element.SetAttribute("FONT_GDI", this._TEXT_FONT.GdiCharSet.ToString());
					element.SetAttribute("FONT_V", this._TEXT_FONT.GdiVerticalFont ? "true":"false");
				}
			}
			// _P must not be null here. Each point becomes a child P element in array order, and
			// loading restores that order.
			for(int i=0;i< this._P.Length;i++)
			{
				System.Xml.XmlElement p = xmlDoc.CreateElement("P");
				p.SetAttribute("X", this._P[i].X.ToString());
				p.SetAttribute("Y", this._P[i].Y.ToString());
				element.AppendChild(p);
			}
			return element; 
		}
		#endregion

		/// <summary> <see cref="XmlElement"/>로 부터 데이타를 읽어 온다.</summary>
		/// <param name="shape"><see cref="XmlElement"/></param>
		#region .. DcmPutXML ..
		public bool DcmPutXML(System.Xml.XmlElement shape)
		{
			if(shape == null) return false;

			this._TYPE		= GetInt(shape, "TYPE",  DcmShapeItem.TypePointer);
			this._ANGLE		= GetFloat(shape, "ANGLE",0.0f);
			// A missing LINE_W loads as 0 width, not as the constructor default of 1.
			this._LINE_WIDTH= GetFloat(shape, "LINE_W",0.0f);
			// A missing LINE_C loads as ARGB 0, which has zero alpha and so is fully transparent.
			this._LINE_COLOR= Color.FromArgb(GetInt(shape, "LINE_C",0));
			this._TEXT		= GetString(shape,"TEXT","");
			if(this._TEXT != "")
			{
				this._TEXT_COLOR = Color.FromArgb(GetInt(shape, "TEXT_C",0));
				
				this._TEXT_RECT = new RectangleF(0,0,0,0);
				this._TEXT_RECT.X	= GetFloat(shape, "TEXT_X",0.0f);
				this._TEXT_RECT.Y	= GetFloat(shape, "TEXT_Y",0.0f);
				this._TEXT_RECT.Width=GetFloat(shape, "TEXT_W",0.0f);
				this._TEXT_RECT.Height= GetFloat(shape, "TEXT_H",0.0f);
				string name = GetString(shape,"FONT_NAME","");
				if(name != "")
				{
					float size = GetFloat(shape, "FONT_SIZE",12);
					FontStyle style = GetFontStyle(shape, "FONT_STYLE", FontStyle.Regular);
					GraphicsUnit unit = GeGraphicsUnit(shape, "FONT_UNIT", GraphicsUnit.Point);
					// The font character-set byte defaults to 1 when absent. Values outside 0..255
					// are truncated by the byte cast.
					byte GdiCharSet   = (byte)GetInt(shape, "FONT_GDI",1);
					bool GdiVerticalFont = GetBool(shape, "FONT_V", false);
		
					this._TEXT_FONT = new Font(name, size, style, unit, GdiCharSet, GdiVerticalFont);
				}
			}
			System.Collections.ArrayList al = new System.Collections.ArrayList();
			// Only child elements named P are taken as points, in document order. No P children
			// gives an empty array rather than null.
			foreach (XmlNode node in shape)
			{
				if(node.Name.Equals("P"))
				{
					PointF p= new PointF();
					p.X = GetFloat(node, "X", 0);
					p.Y = GetFloat(node, "Y", 0);
					al.Add(p);
				}

			}
			// This replaces the whole point array. Fields not present in the XML keep their
			// previous values only where no default is assigned above, such as the font when there
			// is no FONT_NAME.
			_P = (PointF [])al.ToArray(typeof(PointF));
			return true;
		}
		#endregion

		/// <summary>XmlNode로부터 <see cref="GraphicsUnit"/>을 얻는다.</summary>
		/// <param name="node"><see cref="XmlNode"/></param>
		/// <param name="name">특성 값</param>
		/// <param name="def">기본 값</param>
		#region .. GeGraphicsUnit ..
		public GraphicsUnit GeGraphicsUnit(XmlNode node, string name, GraphicsUnit def)
		{
			string attr = GetString(node, name, "");
			if( attr.Equals("Display")) return GraphicsUnit.Display;
			if( attr.Equals("Document"))return GraphicsUnit.Document;
			if( attr.Equals("Inch"))    return GraphicsUnit.Inch;
			if( attr.Equals("Millimeter"))   return GraphicsUnit.Millimeter;
			if( attr.Equals("Pixel"))   return GraphicsUnit.Pixel;
			if( attr.Equals("Point"))   return GraphicsUnit.Point;
			if( attr.Equals("World"))   return GraphicsUnit.World;
			return def;
		}
		#endregion

		/// <summary>XmlNode로부터 <see cref="FontStyle"/>을 얻는다.</summary>
		/// <param name="node"><see cref="XmlNode"/></param>
		/// <param name="name">특성 값</param>
		/// <param name="def">기본 값</param>
		#region .. GetFontStyle ..
		public FontStyle GetFontStyle(XmlNode node, string name, FontStyle def)
		{
			string attr = GetString(node, name, "");
			// Only a single style name is recognised. A combined value that FontStyle.ToString
			// writes, such as "Bold, Italic", does not match and falls back to def, so mixed
			// styles are lost when saving and loading.
			if( attr.Equals("Bold"))  return FontStyle.Bold;
			if( attr.Equals("Italic"))return FontStyle.Italic;
			if( attr.Equals("Regular"))return FontStyle.Regular;
			if( attr.Equals("Strikeout"))return FontStyle.Strikeout;
			if( attr.Equals("Underline"))return FontStyle.Underline;
			return def;
		}
		#endregion
		/// <summary>XmlNode로부터 <see cref="String"/>을 얻는다.</summary>
		/// <param name="node"><see cref="XmlNode"/></param>
		/// <param name="name">특성 값</param>
		/// <param name="def">기본 값</param>
		#region .. GetString ..
		public string GetString(XmlNode node, string name, string def)
		{
			// The node is cast to XmlElement, so passing any other node kind throws. GetAttribute
			// returns an empty string for a missing attribute, which maps to def.
			string attr = ((XmlElement)node).GetAttribute(name);
			if(attr == null || attr == "" ) return def;
			
			return attr;
		}
		#endregion
		/// <summary>XmlNode로부터 <see cref="int"/>을 얻는다.</summary>
		/// <param name="node"><see cref="XmlNode"/></param>
		/// <param name="name">특성 값</param>
		/// <param name="def">기본 값</param>
		#region .. GetInt ..
		public int GetInt(XmlNode node, string name, int def)
		{
			string attr = ((XmlElement)node).GetAttribute(name);
			if(attr == null || attr == "" ) return def;
			
			int i = 0;
			// An attribute that is present but unparsable yields 0, not def, because the TryParse
			// result is ignored. Parsing uses the current culture, the same as ToString when
			// saving.
			Int32.TryParse(attr, out i);
			return i;
		}
		#endregion
		/// <summary>XmlNode로부터 <see cref="float"/>을 얻는다.</summary>
		/// <param name="node"><see cref="XmlNode"/></param>
		/// <param name="name">특성 값</param>
		/// <param name="def">기본 값</param>
		#region .. GetFloat ..
		public float GetFloat(XmlNode node, string name, float def)
		{
			string attr = ((XmlElement)node).GetAttribute(name);
			
			if(attr == null || attr == "" ) return def;
			
			float f = 0.0f;
			// Unparsable text yields 0, not def. Values are saved and read with the current
			// culture, so a file written under a comma-decimal culture may not read back under
			// another.
			float.TryParse(attr, out f);
			return f;
		}
		#endregion
		/// <summary>XmlNode로부터 <see cref="bool"/>을 얻는다.</summary>
		/// <param name="node"><see cref="XmlNode"/></param>
		/// <param name="name">특성 값</param>
		/// <param name="def">기본 값</param>
		#region .. GetBool ..
		public bool GetBool(XmlNode node, string name, bool def)
		{
			string attr = ((XmlElement)node).GetAttribute(name);
			if(attr == null || attr == "" ) return def;
			
			// Only the exact lower-case "true" counts. "True" and any other value read as false.
			if(	attr.Equals("true")) return true;

			return false;
		}
		#endregion

		/// <summary>파라미터 값을 할단한다.</summary>
		#region .. SetParam ..
		public void SetParam(float[] pixelSpacing, float zoom , PointF location , Rectangle drawingArea)
		{
			PixelSpacing = pixelSpacing;
			// The spacing array is stored by reference. Anything other than exactly two entries is
			// replaced by zeros, which the area methods treat as unknown spacing.
			if(PixelSpacing == null || PixelSpacing.Length != 2)
			{
				this.PixelSpacing = new float[2];
				PixelSpacing[0] = 0.0f; PixelSpacing[1] = 0.0f;
			}	
			this.Zoom        = zoom;
			this.Location    = location;
			this.DrawingArea = drawingArea;
		}
		#endregion
		public void SetParam(DcmViewImage dcmViewImage)
		{
			this.Zoom        = dcmViewImage.Zoom;
			this.Location    = dcmViewImage.Location;
			this.DrawingArea = dcmViewImage.drawingArea;
			DcmDataImage dd = dcmViewImage.GetImageData();
			
			if(dd != null)
			{
				PixelSpacing = dd.PixelSpacing;
				if(PixelSpacing == null || PixelSpacing.Length != 2)
				{
					this.PixelSpacing = new float[2];
					PixelSpacing[0] = 0.0f; PixelSpacing[1] = 0.0f;
				}	
			}
			else
			{
				// With no image data the spacing is forced to zero, so measurements are reported
				// without mm units.
				if(PixelSpacing == null || PixelSpacing.Length != 2)
				{
					this.PixelSpacing = new float[2];
				}	
				PixelSpacing[0] = 0.0f; PixelSpacing[1] = 0.0f;
			}
		}

		public void DoInputText()
		{
			DcmShapeTextInput frm = new DcmShapeTextInput();
			frm.InputText				= this._TEXT;
			frm.InputTextFont			= this._TEXT_FONT;
			frm.InputTextColor			= this._TEXT_COLOR;
			Mivotix.Util.FormLocator(frm, parent.PointToScreen(parent.Location));

			// Text, font and colour change only when the dialog is confirmed. Cancel leaves the
			// shape as it was.
			if(frm.ShowDialog() == DialogResult.OK)
			{
				this._TEXT					= frm.InputText;
				this._TEXT_FONT				= frm.InputTextFont;
				this._TEXT_COLOR			= frm.InputTextColor;
			}
		}
		public void ShapeComplete() 
		{ 
			// Nothing happens if no handler is attached.
			if(OnShapeComplete != null) OnShapeComplete();
		}

		public abstract bool MouseDown(MouseEventArgs e);
		public abstract bool MouseMove(MouseEventArgs e);
		public abstract bool MouseUp(MouseEventArgs e);
		public abstract bool Select(PointF ps, PointF pe);
		public abstract void Draw(Graphics g, Rectangle dst, float zoom, PointF location);
		public abstract bool IsComplete();
		public abstract bool IsSelect();
		public abstract bool IsHit(PointF ps, PointF pe);
		public abstract int  HitTestAll(PointF ps, PointF pe);
		public abstract void UnSelect();

		/// <summary>
		/// _P[0] and _P[1] become the top-left and bottom-right corners of the rectangle they span,
		/// whatever order the two corners were placed in.
		/// </summary>
		protected void SortCorners()
		{
			PointF p0 = _P[0], p1 = _P[1];
			_P[0] = new PointF(Math.Min(p0.X, p1.X), Math.Min(p0.Y, p1.Y));
			_P[1] = new PointF(Math.Max(p0.X, p1.X), Math.Max(p0.Y, p1.Y));
		}

		/// <summary>
		/// The rectangle two points span, with a positive size whatever their order; a selection
		/// box dragged up or left is built this way too.
		/// </summary>
		protected static RectangleF SpanRect(PointF p0, PointF p1)
		{
			return RectangleF.FromLTRB(Math.Min(p0.X, p1.X), Math.Min(p0.Y, p1.Y), Math.Max(p0.X, p1.X), Math.Max(p0.Y, p1.Y));
		}

		protected PointF RotatePoint(PointF pt, float angle, PointF refPt)
		{
			//중심점 기준점으로 하여 점회전
			pt.X -= refPt.X;
			pt.Y -= refPt.Y;

			// This is a standard rotation about refPt by angle degrees. In screen coordinates,
			// where y points down, a positive angle turns clockwise. For example, (1,0) rotated 90
			// degrees about (0,0) becomes (0,1).
			double radian = angle * Math.PI / 180;

			float newX = (float)(pt.X * Math.Cos(radian) - pt.Y * Math.Sin(radian));
			float newY = (float)(pt.X * Math.Sin(radian) + pt.Y * Math.Cos(radian));


			pt.X = newX + refPt.X;
			pt.Y = newY + refPt.Y;

			return pt;
		}

		public float ComputeAngle(float cx, float cy, float x, float y)
		{
			float dx = x-cx;
			float dy = y-cy;

			// Math.Atan of dy/dx gives -90..90 degrees, with dx of zero giving ±90 through
			// infinity. The quadrant branches below map the result onto 0..360 measured clockwise
			// in screen space, where y grows downward. For example, dx=-1 and dy=-1 gives atan=45,
			// which the dx<0/dy<0 branch turns into 225.
			float tangent = (float)Math.Atan(dy/dx);
			float angle = (float)((tangent/(Math.PI/2))*90); 

			if( dx >= 0 && dy < 0 )
			{
				angle = 360-(-angle);
			}
			else if( dx < 0 &&dy <  0 )
			{
				angle = 180+angle;
			}
			else if( dx <  0 && dy >= 0 )
			{
				angle = 180-(-angle);
			}

			return angle;
		}

		/// <summary>
		/// Calculate Startangle, SweepAngle, Rect about Arc.
		/// </summary>
		/// <param name="pt1">Arc Start Point</param>
		/// <param name="pt2">Arc End Point</param>
		/// <param name="thickness">0 or Large 0</param>
		/// <param name="rect">Arc PathEllipse Rectangle</param>
		/// <param name="startAngle">Arc StartAngle</param>
		/// <param name="sweepAngle">Arc sweepAngle</param>
		private void ComputeArc(PointF pt1, PointF pt2, int thickness, ref Rectangle rect, ref float startAngle, ref float sweepAngle)
		{
			float dx = (float)(pt2.X  - pt1.X );
			float dy = (float)(pt2.Y  - pt1.Y );
			float distance = (float)Math.Sqrt(dx*dx + dy*dy);

			float radius = distance / 2;

			float offset = thickness;
			// This is the distance from the chord midpoint to the circle centre plus the sagitta,
			// found from the intersecting chords relation h = (s² + r²) / (2s), where s is the
			// thickness and r is half the chord. For example, a chord of 10 with thickness 5 gives
			// h=5, a semicircle. A thickness of zero divides by zero here, so h becomes infinite
			// or NaN.
			float h = (offset * offset + radius * radius) / (2 * offset);

			float pMediumX = (float)( pt1.X + pt2.X ) / 2;
			float pMediumY = (float)( pt1.Y + pt2.Y ) / 2;

			float circleX = (float)pMediumX;
			// The centre is first placed below the midpoint as if the chord were horizontal. It is
			// then rotated about the midpoint by the chord's own angle, so the same formula works
			// for any chord direction.
			float circleY = (float)pMediumY - offset + h;

			float dtangent = 0;
			if(dx != 0 || dy != 0) 
			{
				dtangent = (float)Math.Atan(dy / dx);
			}
			float dangle = (float)((dtangent / Math.PI) * 180);

			// Atan cannot tell a leftward chord from a rightward one. The extra 180 degrees turn
			// the arc so it bulges to the same side relative to the direction from pt1 to pt2.
			if(dx < 0)
			{
				dangle = -90 - (90 - dangle);
			}

			PointF rotateCenterPt = RotatePoint(new PointF(circleX, circleY), dangle, new PointF(pMediumX, pMediumY));
            			
			//rect-------------------------------------
			float abs1 = Math.Abs(h);
			float rectPosX = rotateCenterPt.X - abs1;
			float rectPosY = rotateCenterPt.Y - abs1;

			// The bounding square is truncated to whole pixels, so the arc that HitTest samples
			// can be off by up to a pixel from the exact circle.
			float rectWidth = (int)(abs1*2);
			float rectHeight= (int)(abs1*2);
			rect.X = (int)rectPosX;
			rect.Y = (int)rectPosY;
			rect.Width = (int)rectWidth;
			rect.Height = (int)rectHeight;
			//rect-------------------------------------
			if(thickness > 0)
			{
				startAngle = this.ComputeAngle(rotateCenterPt.X, rotateCenterPt.Y,pt1.X,pt1.Y);
				float endAngle = this.ComputeAngle(rotateCenterPt.X, rotateCenterPt.Y,pt2.X,pt2.Y);
				sweepAngle = endAngle-startAngle;
			}
			else
			{
				startAngle = this.ComputeAngle(rotateCenterPt.X, rotateCenterPt.Y,pt2.X,pt2.Y);
				float endAngle = this.ComputeAngle(rotateCenterPt.X, rotateCenterPt.Y,pt1.X,pt1.Y);
				sweepAngle = endAngle-startAngle;
			}
			// The sweep is kept in the range 0 (exclusive) to 360 (inclusive). For example, start
			// 300 and end 30 gives -270, which becomes 90. Equal angles give a full 360.
			if(sweepAngle <= 0) sweepAngle = 360-(-sweepAngle);
		}




		#region .. Hit Test
		/// <summary> Line arc를 얻는다.</summary>
		/// <param name="pt"> 포인트</param>
		/// <param name="pt1"> 포인트1</param>
		/// <param name="pt2"> 포인트2</param>
		/// <param name="thickness"> thickness</param>
		/// <returns>
		/// true or false.
		/// </returns>
		public bool HitTest(PointF pt, PointF pt1, PointF pt2, int thickness)
		{
			// The hit tolerance is 8 screen pixels converted to image units, so it stays the same
			// on screen at any zoom. At Zoom 2 it is 4, and at Zoom above 8 it truncates to 0. A
			// zero tolerance means this arc test and the line test below can then never, or only
			// exactly, succeed.
			int fuzzyness = (int)(8.0f / Zoom);

			/////////////////////////////////
			Rectangle rect = new Rectangle(0,0,0,0);
			float startAngle = 0;
			float sweepAngle = 0;
			
			ComputeArc(pt1, pt2, thickness, ref rect, ref startAngle, ref sweepAngle);

			int x = rect.X + rect.Width  / 2;
			int y = rect.Y + rect.Height / 2;
			int radius = rect.Width / 2;
            
			// The arc is sampled once per degree. Each sample is tested against the tolerance, and
			// the first one close enough returns true.
			for (float cnt= 0; cnt <= sweepAngle; cnt++)
            {
                float nowAngle = startAngle + cnt;

                double dPI = ((nowAngle/360)*Math.PI*2);
                int pointX = (int)(x + radius * Math.Cos(dPI));
                int pointY = (int)(y + radius * Math.Sin(dPI));

				float minusX = pt.X - pointX;
				float minusY = pt.Y - pointY;

				double radian = Math.Sqrt((minusX*minusX) + (minusY*minusY));

				if(radian < fuzzyness)
				{
					return true;
				}
			}



			/////////////////////////////
			return false;
		}

		#region .. Two-Point Test ..
		/// <summary> Line을 얻는다.</summary>
		/// <param name="point"> 포인트</param>
		/// <param name="ptLine1"> 포인트1</param>
		/// <param name="ptLine2"> 포인트2</param>
		/// <returns>
		/// true or false.
		/// </returns>
		///		
		public bool HitTest(PointF point, PointF ptLine1, PointF ptLine2)
		{
			PointF ptTop;
			PointF ptBottom;
			
			int fuzzyness = (int)(8.0f / Zoom);
			// 2^-52 is double machine epsilon. It nudges the interpolated value up before
			// truncating to int, so a value such as 2.9999999 that should be 3 is not cut down to
			// 2.
			double epsilon = Math.Pow(2, (-52));
			
			// The interpolation runs along the longer axis, so the slope division is never by a
			// zero-length span. Steep lines take the Y branch, and a zero-length line takes the Y
			// branch and divides by zero.
			if(Math.Abs(ptLine2.X - ptLine1.X) > Math.Abs(ptLine2.Y - ptLine1.Y)) 
			{
				if(ptLine1.X < ptLine2.X) 
				{
					ptTop =     ptLine1;
					ptBottom =  ptLine2;
				}
				else 
				{
					ptTop =    ptLine2;
					ptBottom = ptLine1;
				}
				
				if( (ptTop.X - fuzzyness <= point.X) && (point.X <= ptBottom.X + fuzzyness))
				{
					double y0 = (double)(ptBottom.Y - ptTop.Y) / (double)(ptBottom.X - ptTop.X) * (point.X - ptTop.X) + ptTop.Y;
					
					if(Math.Abs((int)(y0 + epsilon) - point.Y) <= fuzzyness) 
					{
						return true;
					}
				}
			}
			else 
			{
				if(ptLine1.Y < ptLine2.Y) 
				{
					ptTop =     ptLine1;
					ptBottom =  ptLine2;
				}
				else 
				{
					ptTop =    ptLine2;
					ptBottom = ptLine1;
				}
				
				if( (ptTop.Y - fuzzyness <= point.Y) && (point.Y <= ptBottom.Y + fuzzyness)) 
				{
					double x0 = (double)(ptBottom.X - ptTop.X) / (double)(ptBottom.Y - ptTop.Y) * (point.Y - ptTop.Y) + ptTop.X;
					
					if(Math.Abs((int)(x0 + epsilon) - point.X) <= fuzzyness) 
					{
						return true;
					}
				}
			}
			
			return false;
		}
		#endregion

		/// <summary>점이 다각형 안에 있는지 검사한다.</summary>
		/// <param name="p"> 포인트</param>
		/// <param name="pp"> 포인트[]</param>
		/// <returns>
		/// true or false.
		/// </returns>
		public bool HitTest(PointF p, PointF[] pp)
		{
			// pp must not be null and must have at least one point. pa[0] is read after the copy,
			// so an empty array throws.
			int n = pp.Length;

			// Points specifying a closed polygon.
			PointF[] pa = new PointF[n + 1];

			Array.Copy(pp, 0, pa, 0, n);
			// Close the polygon with the first point.
			pa[n] = pa[0];
			n++;

			float x = p.X;
			float y = p.Y;

			// This will hold information about whether the point is left or right
			// of the edges of the polygon.
			float vector = 0;

			// For each edge of the polygon, work out whether (x,y) is to the left or
			// right of it.
			for (int i = 0; i < n - 1; i++)
			{
				// Calculate some factors for the following calcs.
				float vectorX = x - pa[i].X;
				float turnX   = x - pa[i + 1].X;

				// Only edges that span the (x,y) position horizontally are counted.
				if( ( (vectorX <  0) && (turnX >= 0) ) || ( (vectorX >= 0) && (turnX <  0) ) )
				{
					float vertY = y - pa[i].Y;

					float n0 = (float)pa[i + 1].X - pa[i].X;
					float n1 = (float)pa[i + 1].Y - pa[i].Y;

					// If the (x,y) position is to the left of the edge add 1 to its "to the
					// left" rating. If it's to the right subtract 1 from its "to the left"
					// rating.
					if( (vectorX * n1) < (vertY * n0) )
						vector = vector + 1;
					else 
						vector = vector - 1;
				}
			}
		

			// The point is within the polygon, so return a hit.
			if(vector != 0) return true;

			return false;
		}
		/// <summary>점이 기준점 근처에 있는지 검사한다.</summary>
		/// <param name="p1"> 포인트</param>
		/// <param name="pt">포인트</param>
		/// <returns>
		/// true or false.
		/// </returns>
		public bool HitTest(PointF p1, PointF pt)
		{
			// 조건은 10으로 하고 가운데 지점에서 검색이 되도록 한다
			if(p1.X-5 < pt.X && pt.X < p1.X+5 && p1.Y-5 < pt.Y && pt.Y < p1.Y+5) 
			{
				return true;
			}
			return false;
		}

		public PointF CenterOfLine(PointF p1, PointF p2)
		{
			// This is the midpoint, written as half the span added to the smaller coordinate, so
			// it does not depend on point order.
			float x = Math.Abs(p1.X - p2.X) / 2 + (p1.X > p2.X ? p2.X : p1.X);
			float y = Math.Abs(p1.Y - p2.Y) / 2 + (p1.Y > p2.Y ? p2.Y : p1.Y);
			return new PointF(x, y);
		}

		public PointF NearestPointF(PointF p, RectangleF r)
		{
			PointF lt = new PointF(r.X,            r.Y);
			PointF rt = new PointF(r.X + r.Width,  r.Y);
			PointF rb = new PointF(r.X + r.Width,  r.Y + r.Height);
			PointF lb = new PointF(r.X,            r.Y + r.Height);

			PointF p1 = CenterOfLine(lt, rt);
			PointF p2 = CenterOfLine(rt, rb);
			PointF p3 = CenterOfLine(rb, lb);
			PointF p4 = CenterOfLine(lb, lt);

			// Distances are rounded to the nearest integer before comparison. Ties are lost
			// because every test is strict, so any tie falls through to p4.
			int dis1 = (int)(Math.Sqrt((double)((p1.X - p.X)*(p1.X - p.X) + (p1.Y - p.Y)*(p1.Y - p.Y))) + 0.5);
			int dis2 = (int)(Math.Sqrt((double)((p2.X - p.X)*(p2.X - p.X) + (p2.Y - p.Y)*(p2.Y - p.Y))) + 0.5);
			int dis3 = (int)(Math.Sqrt((double)((p3.X - p.X)*(p3.X - p.X) + (p3.Y - p.Y)*(p3.Y - p.Y))) + 0.5);
			int dis4 = (int)(Math.Sqrt((double)((p4.X - p.X)*(p4.X - p.X) + (p4.Y - p.Y)*(p4.Y - p.Y))) + 0.5);

			if(dis1 < dis2 && dis1 < dis3 && dis1 < dis4) return p1;
			if(dis2 < dis1 && dis2 < dis3 && dis2 < dis4) return p2;
			if(dis3 < dis1 && dis3 < dis2 && dis3 < dis4) return p3;
			return p4;
		}

		public PointF NearestPointF(PointF p, PointF[] pt)
		{
			// With fewer than two points there is no edge, so the query point itself is returned
			// unchanged.
			if(pt.Length < 2) return p;
			
			int min = -1;
			PointF res = new PointF(0,0);
			PointF cl  = new PointF(0,0);
            for(int i=0; i < pt.Length; i ++)
			{
				// The last point is paired with the first, so the closing edge of the polygon is
				// also a candidate. Min starts at -1 to mark that nothing has been found yet, and
				// on equal distances the earlier edge wins.
				if(i+1 == pt.Length) cl = CenterOfLine(pt[i], pt[0]);
				else                 cl = CenterOfLine(pt[i], pt[i+1]);

				int dis = (int)(Math.Sqrt((double)((cl.X - p.X) * (cl.X - p.X) + (cl.Y - p.Y) * (cl.Y - p.Y)))+0.5);
				if(dis < min || min == -1)
				{
					res = cl;
					min = dis;
				}
            }
			return res;
		}


		#endregion
		
		
		#region .. draw function ..
		/// <summary>화면에 그리기 위하여 실 크기를 변환 시킨다.</summary>
		/// <param name="w">넓이</param>
		/// <param name="h">높이</param>
		#region .. SizeToView ..
		public SizeF SizeToView(float w, float h)
		{
			w *= Zoom;
			h *= Zoom;
			return new SizeF(w, h);
		}
		#endregion

		#region .. DrawRectangle ..
		/// <summary>화면에 사각형을 그린다.</summary>
		/// <param name="g">대상 그래픽</param>
		/// <param name="pen">펜</param>
		/// <param name="x">x 위치</param>
		/// <param name="y">y 위치</param>
		/// <param name="w">넓이</param>
		/// <param name="h">높이</param>
		public void DrawRectangle(Graphics g, Pen pen, float x, float y, float w, float h)
		{
			PointF v  = PointToView(x, y);
			SizeF size= SizeToView(w, h);
			g.DrawRectangle(pen, v.X, v.Y, size.Width, size.Height);
		}
		#endregion

		#region .. DrawShapeHandle ..
		/// <summary>화면에 도형 핸들을 그린다.</summary>
		/// <param name="g">대상 그래픽</param>
		/// <param name="p">위치</param>
		public void DrawShapeHandle(Graphics g, PointF p)
		{
			Pen pen = new Pen(Color.White, 1.0f);
			p = PointToView(p.X, p.Y);
			pen.Color = Color.White;
			g.DrawRectangle(pen, p.X-5, p.Y-5, 10, 10);
			pen.Color = Color.Black;
			g.DrawRectangle(pen, p.X-4, p.Y-4, 8, 8);
			pen.Dispose();
		}
		#endregion

		#region .. DrawShapeHandle ..
		/// <summary>화면에 도형 핸들을 그린다.</summary>
		/// <param name="g">대상 그래픽</param>
		/// <param name="x">x 위치</param>
		/// <param name="y">y 위치</param>
		public void DrawShapeHandle(Graphics g, float x, float y)
		{
			this.DrawShapeHandle(g, new PointF(x, y));
		}
		#endregion

		#region .. DrawLine ..
		/// <summary>화면에 Line을 그린다.</summary>
		/// <param name="g">대상 그래픽</param>
		/// <param name="pen">펜</param>
		/// <param name="p1">시작 위치</param>
		/// <param name="p2">끝 위치</param>
		public void DrawLine(Graphics g, Pen pen, PointF p1, PointF p2)
		{
			p1 = PointToView(p1.X, p1.Y);
			p2 = PointToView(p2.X, p2.Y);
			g.DrawLine(pen, p1, p2);
		}
		#endregion

		#region .. DrawLine ..
		/// <summary>화면에 Line을 그린다.</summary>
		/// <param name="g">대상 그래픽</param>
		/// <param name="pen">펜</param>
		/// <param name="x1">시작 x 위치</param>
		/// <param name="y1">시작 y 위치</param>
		/// <param name="x2">끝 x 위치</param>
		/// <param name="y2">끝 y 위치</param>
		public void DrawLine(Graphics g, Pen pen, float x1, float y1, float x2, float y2)
		{
			PointF p1 = PointToView(x1,y1); 
			PointF p2 = PointToView(x2, y2);
			g.DrawLine(pen, p1.X, p1.Y, p2.X, p2.Y);
		}
		#endregion

		#region .. DrawPolygon ..
		/// <summary>화면에 Polygon을 그린다.</summary>
		/// <param name="g">대상 그래픽</param>
		/// <param name="pen">펜</param>
		/// <param name="p">위치 배열</param>
		public void DrawPolygon(Graphics g, Pen pen, PointF[] p)
		{
			PointF [] ps = new PointF[p.Length];
			for (int i=0; i < ps.Length;i++)
				ps[i] = PointToView(p[i].X, p[i].Y);

			g.DrawPolygon(pen, ps);
		}
		#endregion

		#region .. DrawEllipse ..
		/// <summary>화면에 Ellipse를 그린다.</summary>
		/// <param name="g">대상 그래픽</param>
		/// <param name="pen">펜</param>
		/// <param name="r">대상영역</param>
		public void DrawEllipse(Graphics g, Pen pen, RectangleF r)
		{
			PointF p  = PointToView(r.X, r.Y);
			SizeF  s  = SizeToView(r.Width, r.Height);
			g.DrawEllipse(pen, new RectangleF(p, s));
		}
		#endregion

		#region .. DrawString ..
		/// <summary>화면에 String를 그린다.</summary>
		/// <param name="g">대상 그래픽</param>
		/// <param name="text">Text</param>
		/// <param name="font">Font</param>
		/// <param name="brush">Brush</param>
		/// <param name="x">x 시작 위치</param>
		/// <param name="y">y 시작 위치</param>
		/// <param name="sf">StringFormat</param>
		public void DrawString(Graphics g, string text, Font font, Brush brush, float x, float y, StringFormat sf)
		{
			PointF p  = PointToView(x, y);
			g.DrawString(text, font, brush, p.X, p.Y, sf);
		}
		#endregion
		#endregion

		#region .. Shape Computing ..

		#region .. CalcArea ..
		/// <summary>넓이를 계산한다.</summary>
		/// <param name="pp">위치</param>
		/// <param name="PixelSpacingX">위치 변환 값</param>
		/// <param name="PixelSpacingY">위치 변환 값</param>
		/// <returns>넓이</returns>
		public string CalcArea(PointF[] pp, float PixelSpacingX, float PixelSpacingY)
		{
			string unit = "mm2";
			// If either spacing is zero or negative, the result is still computed, but in squared
			// pixels, and is labelled "--" instead of mm2.
			if(0 >= PixelSpacingY || 0 >= PixelSpacingX) 
			{
				unit = "--";
			}
			int i;
			int len = pp.Length;
			
			PointF[] p = new PointF[len];
			for(i=0; i < len; i++) 
			{
				p[i].X = pp[i].X;
				p[i].Y = pp[i].Y;
			}

			float area  = (float)0.0;
			if(0 < PixelSpacingY && 0 < PixelSpacingX) 
			{
				for(i=0; i < len; i++) 
				{
					p[i].X = (float)(p[i].X * PixelSpacingX);
					p[i].Y = (float)(p[i].Y * PixelSpacingY);
				}		
			}
			
			// This is the shoelace area as a fan of triangles from p[0]. It is signed by winding
			// direction, so Abs is taken at the end. Fewer than three points gives 0. For example,
			// (0,0),(2,0),(2,2) with spacing 0.5 becomes (0,0),(1,0),(1,1), which gives 0.5mm2.
			for(i=2; i < len; i++)
				area +=  (float)(((p[i-1].X - p[0].X)*(p[i].Y - p[0].Y))
					- ((p[i-1].Y - p[0].Y)*(p[i].X - p[0].X))) / 2;
			
			return Math.Abs(area).ToString() + unit;
		}
		#endregion

		#region .. CalcArea ..
		/// <summary>넓이를 계산한다.</summary>
		/// <param name="pp">위치</param>
		/// <param name="PixelSpacingX">위치 변환 값</param>
		/// <param name="PixelSpacingY">위치 변환 값</param>
		/// <returns>넓이</returns>
		public string CalcArea(RectangleF pp, float PixelSpacingX, float PixelSpacingY)
		{
			float nW = pp.Width;
			float nH = pp.Height;
			string unit = "mm2";
			if(0 >= PixelSpacingY || 0 >= PixelSpacingX) 
			{
				unit = "--";
			} 
			else
			{
				nW *= PixelSpacingX;
				nH *= PixelSpacingY;
			}
			// Width and height are not made absolute, so a rectangle with a negative size yields a
			// negative area.
			return (nW * nH).ToString() + unit;
		}
		
		public string CalcAreaCircle(RectangleF pp, float PixelSpacingX, float PixelSpacingY)
		{
			float nW = pp.Width;
			float nH = pp.Height;
			string unit = "mm2";
			if(0 >= PixelSpacingY || 0 >= PixelSpacingX) 
			{
				unit = "--";
			} 
			else
			{
				nW *= PixelSpacingX;
				nH *= PixelSpacingY;
			}
			// This is the ellipse area π·a·b from the half axes. For example, a 10×10 pixel box at
			// 0.5 spacing gives 2.5·2.5·π, about 19.63mm2.
			return ((nW / 2) * (nH / 2) * 3.1415926535897932384626433832795f).ToString() + unit;
		}
		#endregion
		#endregion

		public virtual void ChangeCursor(MouseEventArgs e)
		{

		}
	}
}
