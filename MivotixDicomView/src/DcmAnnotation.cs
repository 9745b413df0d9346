/*
 * Draws text overlays on a DICOM image view. Draw looks up a layout for the series modality, then
 * fills the four corners and the extra items (orientation letters and a 50 mm scale) inside the
 * given rectangle. Each corner method walks its list of configured items and turns each one into
 * text through GetString. It places the items line by line, flowing sideways until an item with LF
 * ends the line. Draw stores the patient override and annotation type in fields that GetString
 * reads, so those fields hold the values from the latest Draw call.
 */
using System;
using System.Drawing;
using System.Text;

namespace Mivotix.Dicom.View
{
    public class DcmAnnotation
    {
        #region Member
        GlobalInfo _globalInfo;
        /// <summary>
        /// Patient set by Draw. When it is non-null, GetString shows its SafePatientID and
        /// SafePatientName instead of the study's patient and leaves out the kana name.
        /// </summary>
        DcmDataPatient pat;
        /// <summary>
        /// Set by Draw. The value 2 makes GetString leave the patient ID, name and kana name blank
        /// while still writing their label and unit.
        /// </summary>
        int AnnotationType;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// Holds the shared settings. Draw reads cfgFinderOpt from it on every call to find the
        /// layout for the series modality.
        /// </summary>
        public DcmAnnotation(GlobalInfo globalInfo)
        {
            _globalInfo = globalInfo;
        }
        #endregion

        /// <summary>
        /// スケールを表示
        /// </summary>
        private void DrawScale(System.Drawing.Graphics g, Rectangle rect, float zoom, DcmDataImage img)
        {
            // The scale needs both spacing values, so a null or one-element array draws neither
            // bar.
            if (img.PixelSpacing == null)
            {
                return;
            }
            if (img.PixelSpacing.Length < 2)
            {
                return;
            }
            Pen pn = new Pen(Color.White, 1);
            if (img.PixelSpacing[1] > 0)
            {
                // Length in screen pixels of a 50 mm bar, taking the column spacing as mm per pixel:
                // spacing 0.5 at zoom 2 gives (50 / 0.5) * 2 = 200 pixels.
                float linelength = (50F / img.PixelSpacing[1]) * zoom;
                // The bar is centred horizontally and lies 5 px above the bottom edge; with a 400
                // px wide rect and a 200 px bar it runs from X+100 to X+300.
                float sx = rect.X + (rect.Width - linelength) / 2;
                float ey = rect.Y + rect.Height;
                g.DrawLine(pn, sx, ey - 5, sx + linelength, ey - 5);
                // Six ticks at zero to five fifths of the bar mark 10 mm steps, each 5 px tall,
                // rising from the bar.
                for (int ix = 0; ix < 6; ix++)
                {
                    g.DrawLine(pn, sx + (linelength / 5) * ix, ey - 10, sx + (linelength / 5) * ix, ey - 5);
                }
            }
            // The first spacing value (row spacing) gives the vertical bar along the right edge; each
            // axis is checked on its own, so a zero or negative value drops only that bar.
            if (img.PixelSpacing[0] > 0)
            {
                float linelength = (50F / img.PixelSpacing[0]) * zoom;
                float ex = rect.X + rect.Width;
                // The vertical bar is centred on the height and sits 5 px in from the right edge,
                // with its ticks pointing left.
                float sy = rect.Y + (rect.Height - linelength) / 2;
                g.DrawLine(pn, ex - 5, sy, ex - 5, sy + linelength);
                for (int ix = 0; ix < 6; ix++)
                {
                    g.DrawLine(pn, ex - 10, sy + (linelength / 5) * ix, ex - 5, sy + (linelength / 5) * ix);
                }
            }
            // One pen serves both bars and is released after both are drawn.
            pn.Dispose();
            pn = null;
        }

        /// <summary>
        /// 方向値を表示
        /// </summary>
        private void DrawOrientation(System.Drawing.Graphics g, Rectangle rect, CfgBase.AnnotationSub other, float zoom, DcmDataStudy std, DcmDataSeries ser, DcmDataImage img)
        {
            // Font, colour and size come from the orientation item itself, not from the corner
            // lists.
            Font font = new Font(other.font, other.size);
            SolidBrush brush = new SolidBrush(other.color);
            string StringBuffer = "";

            // rotateTurn picks which stored direction shows at the bottom, so the letters follow
            // the image as it is rotated or flipped; an empty result draws nothing.
            StringBuffer = img.Orientation.ImageBottomStr(img.rotateTurn) ;
            if ( StringBuffer !=null && StringBuffer != "") {
                SizeF szf = g.MeasureString(StringBuffer, font);
                int sx = rect.X;
                int sy = rect.Y;
                // The bottom label is centred horizontally, and its top sits its own height plus
                // 10 px above the bottom edge.
                sx += (int)((rect.Width - szf.Width) / 2);
                sy += rect.Height - ((int)szf.Height + 10);
                g.DrawString(StringBuffer, font, brush, (float)sx, (float)sy);
            }
            StringBuffer = img.Orientation.ImageLeftStr(img.rotateTurn);
            if (StringBuffer != null && StringBuffer != "")
            {
                SizeF szf = g.MeasureString(StringBuffer, font);
                int sx = rect.X;
                int sy = rect.Y;
                sx ++;
                // The left label is 1 px in from the left edge and vertically centred on its
                // measured height.
                sy += (rect.Height/2 ) - (int)szf.Height/2 ;
                g.DrawString(StringBuffer, font, brush, (float)sx, (float)sy);
            }
        }

        /// <summary>
        /// その他注釈を表示
        /// </summary>
        private void DrawOther(System.Drawing.Graphics g, Rectangle rect, CfgBase.AnnotationSub[] other, float zoom, int frameIndex, DcmDataStudy std, DcmDataSeries ser, DcmDataImage img)
        {
            // Entries with any other tag are ignored, and a tag listed twice is drawn twice.
            for (int ix = 0; ix < other.Length; ix++)
            {
                switch (other[ix].tag) {
                    case 0x00112001:
                        DrawOrientation( g, rect, other[ix], zoom, std, ser, img);
                        break;
                    case 0x00112002:
                        DrawScale(g, rect, zoom, img);
                        break;
                }
            }
        }

        /// <summary>
        /// 指定された注釈文字列取得
        /// </summary>
        private string GetString(CfgBase.AnnotationSub sub, float zoom, int frameIndex, DcmDataStudy std, DcmDataSeries ser, DcmDataImage img)
        {
            // Text is built as label, then the value for the tag, then unit. The label and unit
            // are always written, so a skipped or empty value still leaves them on screen.
            StringBuilder sb = new StringBuilder(sub.label);
            string buffer;
            int value;
            // Cases key on the configured tag; a tag with no case adds no value, only label and
            // unit.
            switch (sub.tag)
            {
                case 0x00080020: sb.Append(ToDateFormat(std.StudyDate)); break;//検査日
                case 0x00080022: sb.Append(ToDateFormat(img.AcquisitionDate)); break;//画像集録日
                case 0x00080023: sb.Append(ToDateFormat(img.ContentDate)); break;//画像固有日
                case 0x00080030: sb.Append(ToTimeFormat(std.StudyTime)); break;//検査時刻
                case 0x00080032: sb.Append(ToTimeFormat(img.AcquisitionTime)); break;//画像集録時刻
                case 0x00080033: sb.Append(ToTimeFormat(img.ContentTime)); break;//画像固有時刻
                case 0x00080050: sb.Append(img.AccessionNumber); break;//受付番号
                case 0x00080060: sb.Append(ser.Modality); break;//モダリティ
                case 0x00081030: sb.Append(std.StudyDescription); break;//検査記述
                case 0x0008103E: sb.Append(ser.SeriesDescription); break;//シリーズ記述
                case 0x00082111: sb.Append(img.DerivationDescription); break;//派生画像説明
                // Type 2 hides the patient ID; otherwise a supplied pat takes priority over the
                // study's patient.
                case 0x00100020:
                    if (AnnotationType == 2)
                    {
                        break;
                    }
                    if (pat == null)
                    {
                        sb.Append(std.dcmDataPatient.PatientID);//患者ID
                    }
                    else
                    {
                        sb.Append(pat.SafePatientID);//患者ID
                    }
                    break;
                case 0x00100030: sb.Append(ToDateFormat(std.dcmDataPatient.PatientBirthday)); break;//患者生年月日
                case 0x00100040: sb.Append(std.dcmDataPatient.PatientSex); break;//患者性別
                case 0x00101010: sb.Append(std.dcmDataPatient.PatientAge); break;//患者年齢

                // F1 keeps one decimal and F0 rounds to a whole number, so 2.54 prints as 2.5 with
                // F1 and 3 with F0.
                case 0x00181100: sb.AppendFormat("{0:F1}", img.ReconstructionDiameter); break;//ReconstructionDiameter
                case 0x00180050: sb.AppendFormat("{0:F1}", img.SliceThickness); break;//スライス厚
                case 0x00180060: sb.AppendFormat("{0:F1}", img.KVP); break;//管電圧
                case 0x00181150: sb.AppendFormat("{0:F0}", img.ExposureTime); break;//露光時間
                case 0x00181151: sb.AppendFormat("{0:F0}", img.XRayTubeCurrent); break;
                case 0x00181152: sb.AppendFormat("{0:F0}", img.Exposure); break;

                case 0x00180080: sb.Append(img.RepetitionTime); break;
                case 0x00180081: sb.Append(img.EchoTime); break;
                case 0x00180088: sb.AppendFormat("{0:F1}", img.SpacingBetweenSlices); break;//スライス間隔
                case 0x00181314: sb.AppendFormat("{0:F1}", img.FlipAngle); break;
                case 0x00181250: sb.Append(img.ReceiveCoilName); break;
                case 0x00181310:
                    // The matrix is shown only when it has exactly four entries, and only the
                    // second and third are printed; {0,256,256,0} gives 256,256.
                    if (img.AcquisitionMatrix == null || img.AcquisitionMatrix.Length != 4)
                    {
                        break;
                    }
                    sb.AppendFormat("{0:F0},{1:F0}", img.AcquisitionMatrix[1], img.AcquisitionMatrix[2]);
                    break;
                case 0x00189305: sb.AppendFormat("{0:F1}", img.RevolutionTime); break;
                case 0x00200011: sb.Append(ser.SeriesNumber); break;
                case 0x00200013: sb.Append(img.InstanceNumber); break;
                case 0x00201041: sb.AppendFormat("{0:F2}", img.SliceLocation); break;//スライス位置
                case 0x00281050: sb.AppendFormat("{0:F0}", img.WindowCenter); break;//WindowCenter
                case 0x00281051: sb.AppendFormat("{0:F0}", img.WindowWidth); break;//WindowWidth
                case 0x00280010: sb.Append(img.Rows); break;
                case 0x00280011: sb.Append(img.Columns); break;

                case 0x00100010:
                    if (AnnotationType == 2)
                    {
                        break;
                    }
                    if (pat == null)
                    {
                        buffer = std.dcmDataPatient.PatientName;
                        // Caret separators in person names become spaces, so A^B becomes A B.
                        buffer = buffer.Replace("^", " ");
                        sb.Append(buffer);
                    }
                    else
                    {
                        buffer = pat.SafePatientName;
                        buffer = buffer.Replace("^", " ");
                        sb.Append(buffer);
                    }
                    break;
                case 0x00081070:
                    buffer = img.OperatorName;
                    buffer = buffer.Replace("^", " ");
                    // If the name is empty after replacement, nothing is appended beyond label and
                    // unit.
                    if (buffer != "")
                    {
                        sb.Append(buffer);
                    }
                    break;
                case 0x00080090:
                    buffer = img.ReferringPhysicianName;
                    buffer = buffer.Replace("^", " ");
                    if (buffer != "")
                    {
                        sb.Append(buffer);
                    }
                    break;
                // Tags in this group take their values from the view and the image object rather
                // than standard fields: zoom, kana name, frame position and GAP.
                case 0x00111001:
                    // Zoom prints with two decimals, so 1.5 becomes 1.50.
                    sb.AppendFormat("{0:F2}", zoom);
                    break;
                case 0x00111002:
                    if (AnnotationType == 2)
                    {
                        break;
                    }
                    // When a pat is supplied, the kana name is left out.
                    if (pat != null)
                    {
                        break;
                    }
                    buffer = std.dcmDataPatient.NameKana;
                    buffer = buffer.Replace("^", " ");
                    sb.Append(buffer);
                    break;
                case 0x00111003://１像面に含まれるフレーム数
                    // Multi-frame images show the 1-based frame, so frameIndex 0 of 10 frames
                    // gives 1 of 10. Single-frame images show img.index, as stored, against the
                    // number of images in the series.
                    if (img.NumberOfFrames >= 2)
                    {
                        value = frameIndex+1;
                        sb.Append(value.ToString());
                        sb.Append(" of ");
                        sb.Append(img.NumberOfFrames.ToString());
                    }
                    else
                    {
                        sb.Append(img.index.ToString());
                        sb.Append(" of ");
                        sb.Append(ser.ImageList.Count.ToString());
                    }
                    break;
                case 0x00111004: sb.AppendFormat("{0:F1}", img.GAP); break;
            }
            sb.Append(sub.unit);
            return sb.ToString();
        }
        
        /// <summary>
        /// 左上の注釈文字列を描画
        /// </summary>
        private void DrawTopLeft(System.Drawing.Graphics g, Rectangle rect, CfgBase.AnnotationSub[] StringList, float zoom, int frameIndex, DcmDataStudy std, DcmDataSeries ser, DcmDataImage img)
        {
            int sx;
            int sy;
            string StringBuffer;
            Font font = null;
            SolidBrush brush = null;
            CfgBase.AnnotationSub sub;
            SizeF szf;

            /*ここからが表示部分*/
            sx = rect.X + 1;
            sy = rect.Y + 2;
            // Items flow right from X+1, Y+2. An item with LF moves down by its own measured
            // height and returns to the left margin, so each line's height comes from its last
            // item.
            for (int ix = 0; ix < StringList.Length; ix++)
            {
                sub = StringList[ix];
                StringBuffer = GetString(sub, zoom, frameIndex, std, ser, img);
                font = new Font(sub.font, sub.size);
                brush = new SolidBrush(sub.color);
                g.DrawString(StringBuffer, font, brush, (float)sx, (float)sy);
                szf = g.MeasureString(StringBuffer, font);
                if (sub.LF)
                {
                    sy += (int)szf.Height;
                    sx = rect.X + 1;
                }
                else
                {
                    sx += (int)szf.Width;
                }
            }
            if (font != null)
            {
                font.Dispose();
            }
            if (brush != null)
            {
                brush.Dispose();
            }
        }

        /// <summary>
        /// 右上の注釈文字列を描画
        /// </summary>
        private void DrawTopRigth(System.Drawing.Graphics g, Rectangle rect, CfgBase.AnnotationSub[] StringList, float zoom, int frameIndex, DcmDataStudy std, DcmDataSeries ser, DcmDataImage img)
        {
            int sx;
            int sy;
            string StringBuffer;
            Font font = null;
            SolidBrush brush = null;
            CfgBase.AnnotationSub sub;
            SizeF szf;

            /*ここからが表示部分*/
            sx = rect.X + rect.Width;
            sy = rect.Y + 2;
            for (int ix = 0; ix < StringList.Length; ix++)
            {
                sub = StringList[ix];
                StringBuffer = GetString(sub, zoom, frameIndex, std, ser, img);
                font = new Font(sub.font, sub.size);
                brush = new SolidBrush(sub.color);
                szf = g.MeasureString(StringBuffer, font);
                // Adding 5 px before drawing keeps a gap from the right edge and also widens the
                // step to the next item on the same line.
                szf.Width += 5;
                g.DrawString(StringBuffer, font, brush, sx - szf.Width, (float)sy);
                if (sub.LF)
                {
                    sy += (int)szf.Height;
                    sx = rect.X + rect.Width;
                }
                else
                {
                    // Without LF, sx moves left by the item width, so the next item on the same
                    // line lands to the left of the last one.
                    sx -= (int)szf.Width;
                }
            }
            if (font != null)
            {
                font.Dispose();
            }
            if (brush != null)
            {
                brush.Dispose();
            }
        }

        /// <summary>
        /// 左下の注釈文字列を描画
        /// </summary>
        private void DrawButtomLeft(System.Drawing.Graphics g, Rectangle rect, CfgBase.AnnotationSub[] StringList, float zoom, int frameIndex, DcmDataStudy std, DcmDataSeries ser, DcmDataImage img)
        {
            int sx;
            int sy;
            string StringBuffer;
            Font font = null;
            SolidBrush brush = null;
            CfgBase.AnnotationSub sub;
            int PasteSize = 0;
            SizeF szf;

            /*下方向の余白を計算*/
            for (int ix = 0; ix < StringList.Length; ix++)
            {
                // The first pass measures every item but adds height only for LF items. The block
                // height therefore counts one line per line break, and text after the last LF is
                // not included.
                sub = StringList[ix];
                StringBuffer = GetString(sub, zoom, frameIndex, std, ser, img);
                font = new Font(sub.font, sub.size);
                szf = g.MeasureString(StringBuffer, font);
                if (sub.LF)
                {
                    PasteSize += (int)szf.Height;
                }
            }

            /*ここからが表示部分*/
            sx = rect.X + 1;
            sy = rect.Y + rect.Height - (PasteSize + 1);
            // The second pass lays items out like the top-left corner, going down from the
            // computed start.
            for (int ix = 0; ix < StringList.Length; ix++)
            {
                sub = StringList[ix];
                StringBuffer = GetString(sub, zoom, frameIndex, std, ser, img);
                font = new Font(sub.font, sub.size);
                brush = new SolidBrush(sub.color);
                g.DrawString(StringBuffer, font, brush, (float)sx, (float)sy);
                szf = g.MeasureString(StringBuffer, font);
                if (sub.LF)
                {
                    sy += (int)szf.Height;
                    sx = rect.X + 1;
                }
                else
                {
                    sx += (int)szf.Width;
                }
            }
            if (font != null)
            {
                font.Dispose();
            }
            if (brush != null)
            {
                brush.Dispose();
            }
        }

        /// <summary>
        /// 右下の注釈文字列を描画
        /// </summary>
        private void DrawButtomRight(System.Drawing.Graphics g, Rectangle rect, CfgBase.AnnotationSub[] StringList, float zoom, int frameIndex, DcmDataStudy std, DcmDataSeries ser, DcmDataImage img)
        {
            int sx;
            int sy;
            string StringBuffer;
            Font font = null;
            SolidBrush brush = null;
            CfgBase.AnnotationSub sub;
            int PasteSize = 0;
            SizeF szf;

            /*下方向の余白を計算*/
            for (int ix = 0; ix < StringList.Length; ix++)
            {
                sub = StringList[ix];
                StringBuffer = GetString(sub, zoom, frameIndex, std, ser, img);
                font = new Font(sub.font, sub.size);
                szf = g.MeasureString(StringBuffer, font);
                if (sub.LF)
                {
                    PasteSize += (int)szf.Height;
                }
            }

            /*ここからが表示部分*/
            sx = rect.X + rect.Width;
            // The height pass matches the left corner. Items are right-aligned to the edge with no
            // extra margin, and each next item on a line is placed to the left of the previous
            // one.
            sy = rect.Y + rect.Height - (PasteSize + 1);
            for (int ix = 0; ix < StringList.Length; ix++)
            {
                sub = StringList[ix];
                StringBuffer = GetString(sub, zoom, frameIndex, std, ser, img);
                font = new Font(sub.font, sub.size);
                brush = new SolidBrush(sub.color);
                szf = g.MeasureString(StringBuffer, font);
                g.DrawString(StringBuffer, font, brush, sx - szf.Width, (float)sy);
                if (sub.LF)
                {
                    sy += (int)szf.Height;
                    sx = rect.X + rect.Width;
                }
                else
                {
                    sx -= (int)szf.Width;
                }
            }
            if (font != null)
            {
                font.Dispose();
            }
            if (brush != null)
            {
                brush.Dispose();
            }
        }

        /// <summary>
        /// 日付形式をYYYY/MM/DDに形式を整える
        /// </summary>
        private string ToDateFormat(string date)
        {
            // Only an eight-character YYYYMMDD value is split into YYYY/MM/DD; any other length is
            // returned as is.
            if (date.Length != 8)
            {
                return date;
            }
            return date.Substring(0, 4) + "/" + date.Substring(4, 2) + "/" + date.Substring(6, 2);
        }
        /// <summary>
        /// 時刻形式をhh:mm:ssに形式を整える
        /// </summary>
        private string ToTimeFormat(string time)
        {
            // Values of six or more characters become hh:mm:ss plus everything after, so
            // hhmmss.ffffff keeps its fraction as hh:mm:ss.ffffff. Shorter values are returned
            // unchanged.
            if (time.Length < 6)
            {
                return time;
            }
            return time.Substring(0, 2) + ":" + time.Substring(2, 2) + ":" + time.Substring(4);
        }
        /// <summary>
        /// rectの領域を指定されたモードに基づいて注釈文字を表示する。
        /// </summary>
        public void Draw(System.Drawing.Graphics g, Rectangle rect, float zoom, int frameIndex, DcmDataStudy std, DcmDataSeries ser, DcmDataImage img, DcmDataPatient pat, int AnnotationType)
        {
            // These are stored before drawing because GetString reads them from fields rather than
            // parameters.
            this.pat = pat;
            this.AnnotationType = AnnotationType;
            // The layout is picked by the series modality; if no layout exists for it, nothing is
            // drawn.
            CfgBase.AnnotationInfo info = _globalInfo.cfgFinderOpt.FindAnnotationInfo(ser.Modality);
            if (info == null)
            {
                return;
            }
            // Corners are drawn before the extra items, so the scale and orientation letters
            // overlay the corner text. An exception in any step stops the remaining steps and is
            // not passed to the caller.
            try
            {
                DrawTopLeft(g, rect, info.TopLeft, zoom, frameIndex, std, ser, img);
                DrawTopRigth(g, rect, info.TopRigth, zoom, frameIndex, std, ser, img);
                DrawButtomLeft(g, rect, info.ButtomLeft, zoom, frameIndex, std, ser, img);
                DrawButtomRight(g, rect, info.ButtomRight, zoom, frameIndex, std, ser, img);
                DrawOther(g, rect, info.Other, zoom, frameIndex, std, ser, img);
            }
            catch(Exception)
            {
            }
        }

    }
}
