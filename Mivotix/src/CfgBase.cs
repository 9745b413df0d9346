/*
 * Reads typed values from XML element attributes and writes bool and int attributes back, as the
 * base of the Cfg* settings classes; the nested plain classes hold parsed setting records. Every
 * Get* method goes through GetString, so a missing or empty attribute yields the given default. A
 * value that is present but does not parse yields 0, or opaque black for a color, not the default.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Xml;

namespace Mivotix
{
	/// <summary>
	/// Cfg*クラスの基底。XMLの属性を読み書きする。
	/// 属性がないか空のときはdef、解析できない値は0。boolは"true"のときだけtrue。
	/// </summary>
	public class CfgBase
	{
		public string GetString(XmlNode node, string name, string def)
		{
			// The cast throws InvalidCastException when node is not an element, such as a text or
			// comment node. GetAttribute returns an empty string for a missing attribute, so both
			// cases return def.
			string str = ((XmlElement)node).GetAttribute(name);
			if(str==null || str=="") return def;
			return str;
		}

		public int GetInt(XmlNode node, string name, int def)
		{
			string str = GetString(node, name, null);
			if(str==null) return def;
			int ret = 0;
			// TryParse leaves ret at 0 on failure, so an attribute "abc" returns 0 even when def
			// is 5.
			int.TryParse(str, out ret);
			return ret;
		}

		public bool GetBool(XmlNode node, string name, bool def)
		{
			string str = GetString(node, name, null);
			if(str==null) return def;
			// This is an exact, case-sensitive comparison, so "True", "TRUE" or "1" all read as
			// false.
			return str.Equals("true");
		}

		/// <summary>Saveと同じく現在のカルチャで解析する</summary>
		public float GetFloat(XmlNode node, string name, float def)
		{
			string str = GetString(node, name, null);
			if(str==null) return def;
			float ret = 0;
			float.TryParse(str, out ret);
			return ret;
		}

		/// <summary>16進数（Saveは"X8"で書く）</summary>
		public long GetHex(XmlNode node, string name, int def)
		{
			string str = GetString(node, name, null);
			if(str==null) return def;
			long ret = 0;
			// NumberStyles.HexNumber rejects a "0x" prefix. Reading into a long keeps an X8 value
			// positive: an int -16711936 written as "FF00FF00" reads back as 4278255360.
			long.TryParse(str, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ret);
			return ret;
		}

		/// <summary>10進数（Saveは ToString() で書く）</summary>
		public uint GetUint(XmlNode node, string name, uint def)
		{
			string str = GetString(node, name, null);
			if(str==null) return def;
			uint ret = 0;
			uint.TryParse(str, out ret);
			return ret;
		}

		/// <summary>RRGGBB。属性がないときは不透明のdefRGB</summary>
		public Color GetColor(XmlNode node, string name, int defRGB)
		{
			string str = GetString(node, name, null);
			// FromArgb(int) takes alpha from the top byte, and the outer FromArgb(255, ...)
			// replaces it. So defRGB 0x336699 gives an opaque color, not a transparent one.
			if(str==null) return Color.FromArgb(255, Color.FromArgb(defRGB));
			return ToColor(str);
		}

		public Color ToColor(string rgb)
		{
			int ret = 0;
			// "FF8000" parses to 0xFF8000 and gives opaque orange. An unparsable string leaves 0
			// and gives opaque black. Any alpha byte in an 8-digit value is overwritten with 255.
			int.TryParse(rgb, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ret);
			return Color.FromArgb(255, Color.FromArgb(ret));
		}

		public string ToRGB(Color color)
		{
			// Alpha is dropped and each channel becomes two uppercase hex digits, e.g. "FF8000",
			// which is the form ToColor reads back.
			return color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
		}

		public void PutBool(XmlElement elem, string name, bool value)
		{
			elem.SetAttribute(name, value ? "true" : "false");
		}

		public void PutInt(XmlElement elem, string name, int value)
		{
			elem.SetAttribute(name, value.ToString());
		}

		/// <summary>ファンクションキーのWW/WC</summary>
		public class FunctinWWWC
		{
			public int fkey;
			public string Title = "";
			public float ww;
			public float wc;
		}

		/// <summary>モダリティごとの四隅の注釈</summary>
		public class AnnotationInfo
		{
			public string Modality;
			/// <summary>
			/// Each corner list starts as an empty array, not null.
			/// </summary>
			public AnnotationSub[] TopLeft = new AnnotationSub[0];
			public AnnotationSub[] TopRigth = new AnnotationSub[0];
			public AnnotationSub[] ButtomLeft = new AnnotationSub[0];
			public AnnotationSub[] ButtomRight = new AnnotationSub[0];
			public AnnotationSub[] Other = new AnnotationSub[0];

			public AnnotationInfo(string modality)
			{
				Modality = modality;
			}
		}

		/// <summary>注釈の1項目</summary>
		public class AnnotationSub
		{
			public string label = "";
			public string unit = "";
			public string font = "";
			public uint tag;
			/// <summary>
			/// Items default to size 10, black, and LF true.
			/// </summary>
			public float size = 10;
			public Color color = Color.Black;
			public bool LF = true;
		}

		/// <summary>モダリティと枚数範囲ごとの分割</summary>
		public class LayoutInfo
		{
			public string Modality = "";
			public int NumFm;
			public int NumTo;
			public int Row;
			public int Col;
		}

		public class LayoutDefaultInfo
		{
			public string Modality = "";
			public int def;
		}

		public class ButtonInfo
		{
			public string BtnName;
			public bool Enable;

			public ButtonInfo(string name, bool enable)
			{
				BtnName = name;
				Enable = enable;
			}
		}

		public class SearchInfo
		{
			public string name = "";
			public string text = "";
			public bool enable;
			public int width;
		}
	}
}
