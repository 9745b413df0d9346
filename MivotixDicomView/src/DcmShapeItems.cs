/*
 * Keeps a list of shape annotations, copies it, and converts it to and from XML. Cloning calls
 * each item's own Clone, and writing wraps each item's XML in a "Shape" element. Reading walks the
 * "item" children, picks a concrete shape class from the integer TYPE attribute and constructs it
 * with the parent control and view image. DcmColorMap turns 768 R,G,B bytes into the NormalColor
 * and ReverseColor arrays that DcmImaging's plain 16-bit monochrome converters use instead of a
 * grey ramp.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;

namespace Mivotix.Dicom.View
{
    public class DcmShapeItems
    {
        /// <summary>
        /// Untyped list in which every entry must be a DcmShapeItem. Cloning and XML writing cast
        /// each element and throw InvalidCastException otherwise.
        /// </summary>
        public ArrayList items = new ArrayList();
        /// <summary>
        /// Last element produced by GetXmlElement or accepted by SetXmlElement. Clone does not copy
        /// it.
        /// </summary>
        public XmlElement xml = null;

        /// <summary>
        /// Returns a new list with one clone per item, in the same order. The current list is left
        /// as it is.
        /// </summary>
        public ArrayList GetCloneShapeList()
        {
            ArrayList newItems = new ArrayList();

            for (int i = 0; i < items.Count; i++)
            {
                DcmShapeItem dcmShapeItem = (DcmShapeItem)items[i];
                DcmShapeItem dcmShapeItemClone = (DcmShapeItem)dcmShapeItem.Clone();
                newItems.Add(dcmShapeItemClone);
            }
            return newItems;
        }
        /// <summary>
        /// 추가
        /// </summary>
        /// <param name="item"></param>
        public void Add(DcmShapeItem item)
        {
            items.Add(item);
        }
        /// <summary>
        /// The copy gets cloned items, but its xml stays null.
        /// </summary>
        public DcmShapeItems Clone()
        {
            DcmShapeItems dcmShapes = new DcmShapeItems();
            dcmShapes.items = GetCloneShapeList();
            return dcmShapes;
        }
        public XmlElement GetXmlElement(XmlDocument xmlDocument)
        {
            // Children are appended in list order, so reading back with SetXmlElement restores the
            // same order.
            XmlElement xmlElm = xmlDocument.CreateElement("Shape");

            for (int i = 0; i < items.Count; i++)
            {
                DcmShapeItem dcmShapeItem = (DcmShapeItem)items[i];
                xmlElm.AppendChild(dcmShapeItem.GetXmlElement(xmlDocument));
            }
            xml = xmlElm;
            return xmlElm;
        }
        /// <summary>
        /// Appends shapes to the current list rather than replacing it, so reading the same element
        /// twice duplicates every shape. A null element changes nothing, not even xml.
        /// </summary>
        public void SetXmlElement(XmlElement xmlElm, Control parent, DcmViewImage dcmViewImage)
        {
            if (xmlElm == null) return;

            xml = xmlElm;
            int nType;
            // foreach casts every child to XmlElement, so a text or comment child throws
            // InvalidCastException.
            foreach (XmlElement node in xmlElm)
            {
                // Children with any other name are ignored.
                if (node.Name.Equals("item"))
                {
                    // A missing TYPE gives 0, and a value that matches no case below adds no
                    // shape.
                    nType = GetInt(node, "TYPE", 0);
                    switch (nType)
                    {
                        case DcmShapeItem.TypeCut: items.Add(new DcmShapeCut(parent, dcmViewImage, node)); break;//크롭(박스선택)
                        case DcmShapeItem.TypeMeasureDistance: items.Add(new DcmShapeMeasureDistance(parent, dcmViewImage, node)); break;
                        case DcmShapeItem.TypeMeasureArea: items.Add(new DcmShapeMeasureArea(parent, dcmViewImage, node)); break;
                        case DcmShapeItem.TypeMeasureRoiCircle: items.Add(new DcmShapeMeasureRoiCircle(parent, dcmViewImage, node)); break;
                        case DcmShapeItem.TypeMeasureRoiPolygon: items.Add(new DcmShapeMeasureRoiPolygon(parent, dcmViewImage, node)); break;
                        case DcmShapeItem.TypeMeasureRoiRect: items.Add(new DcmShapeMeasureRoiRect(parent, dcmViewImage, node)); break;
                        case DcmShapeItem.TypeMeasureRoiPoint: items.Add(new DcmShapeMeasureRoiPoint(parent, dcmViewImage, node)); break;
                        case DcmShapeItem.TypeMeasureCTR: items.Add(new DcmShapeMeasureCTR(parent, dcmViewImage, node)); break;
                        case DcmShapeItem.TypeMeasureRatioLine: items.Add(new DcmShapeMeasureRatioLine(parent, dcmViewImage, node)); break;
                        case DcmShapeItem.TypeMeasureAngle3: items.Add(new DcmShapeMeasureAngle3(parent, dcmViewImage, node)); break;
                        case DcmShapeItem.TypeMeasureAngle4: items.Add(new DcmShapeMeasureAngle4(parent, dcmViewImage, node)); break;
                        case DcmShapeItem.TypeDrawingLine: items.Add(new DcmShapeDrawingLine(parent, dcmViewImage, node)); break;
                        case DcmShapeItem.TypeDrawingArrow: items.Add(new DcmShapeDrawingArrow(parent, dcmViewImage, node)); break;
                        case DcmShapeItem.TypeDrawingSquare: items.Add(new DcmShapeDrawingSquare(parent, dcmViewImage, node)); break;
                        case DcmShapeItem.TypeDrawingCircle: items.Add(new DcmShapeDrawingCircle(parent, dcmViewImage, node)); break;
                        case DcmShapeItem.TypeDrawingPolygon: items.Add(new DcmShapeDrawingPolygon(parent, dcmViewImage, node)); break;
                        case DcmShapeItem.TypeDrawingText: items.Add(new DcmShapeDrawingText(parent, dcmViewImage, node)); break;
                    }
                }
            }
        }
        /// <summary>
        /// Reads an integer attribute. A missing or empty attribute returns def, because
        /// GetAttribute gives an empty string when absent. Text that does not parse returns 0, not
        /// def, since TryParse leaves ret at 0. Example: "12" gives 12, "" gives def, "x1" gives 0.
        /// </summary>
        public int GetInt(XmlNode node, string name, int def)
        {
            string value = ((XmlElement)node).GetAttribute(name);
            if (value == null || value == "") return def;

            int ret = 0;
            int.TryParse(value, out ret);

            return ret;
        }
    }

    /// <summary>
    /// WindowPreset에 채색될 색을 보여주는 모듈
    /// </summary>
    public class DcmColorMap
    {
        public int itemIndex = 0;
        public String ColorMapName = "";
        public String ColorMapFile = "";
        /// <summary>
        /// Both tables stay null until SetColorMap receives enough bytes. Until then the 16-bit
        /// converters fall back to a grey ramp.
        /// </summary>
        public int[] NormalColor=null;
        public int[] ReverseColor=null;
        /// <summary>
        /// Reads 256 R,G,B triples from the first 768 bytes and ignores any bytes after that. Null
        /// or shorter input leaves both tables unchanged.
        /// </summary>
        public void SetColorMap(byte[] rgb)
        {
            if (rgb == null) return;
            if (rgb.Length < 768) return;

            NormalColor = new int[256];
            ReverseColor = new int[256];

            // n and nr advance together over the same triples, so ReverseColor is NormalColor in
            // reverse order. Example: a first triple of 10,20,30 gives NormalColor[0] =
            // ReverseColor[255] = 0xFF0A141E.
            int n = 0;
            int nr = 0;
            for (int i = 0; i < 256; i++)
            {
                NormalColor[i] = 0;
                NormalColor[i] |= unchecked((int)0xFF000000);
                NormalColor[i] |= rgb[n++] << 16;
                NormalColor[i] |= rgb[n++] << 8;
                NormalColor[i] |= rgb[n++];

                ReverseColor[255 - i] = 0;
                ReverseColor[255 - i] |= unchecked((int)0xFF000000);
                ReverseColor[255 - i] |= rgb[nr++] << 16;
                ReverseColor[255 - i] |= rgb[nr++] << 8;
                ReverseColor[255 - i] |= rgb[nr++];
            }
        }
    }
}
