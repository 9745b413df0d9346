/*
 * Prints one film through Basic Print Management, opening a new association for each Print call.
 * Print negotiates the grayscale or color meta SOP class, N-CREATEs a film session from
 * PrinterInfo values, then N-CREATEs a film box that refers to that session. It N-SETs each image
 * box listed in the film box response with pixel attributes copied from the caller's datasets,
 * sends N-ACTION to print the film box, and N-DELETEs the session. Each step needs a UID returned
 * by the step before it. Request turns any failure status into an exception, and Print's catch
 * turns every exception into an abort and a return of -1.
 */
using System;
using Mivotix.Dicom.Data;

namespace Mivotix.Dicom.Scu
{
    /// <summary>
    /// Basic Print Management SCU：胶片会话、胶片盒、图像盒、打印、删除
    /// </summary>
    public class PrintSCU
    {
        /// <summary>
        /// Meta SOP class UIDs serve as the negotiated abstract syntax; the chosen one is also
        /// passed to every Send on the association.
        /// </summary>
        private const string GrayscalePrintMeta = "1.2.840.10008.5.1.1.9";
        private const string ColorPrintMeta = "1.2.840.10008.5.1.1.18";
        private const string FilmSession = "1.2.840.10008.5.1.1.1";
        private const string FilmBox = "1.2.840.10008.5.1.1.2";
        private const string GrayscaleImageBox = "1.2.840.10008.5.1.1.4";
        private const string ColorImageBox = "1.2.840.10008.5.1.1.4.1";

        /// <summary>图像盒复制的像素模块标签</summary>
        private static readonly uint[] PixelModule =
        {
            0x00280002, 0x00280004, 0x00280006, 0x00280010, 0x00280011, 0x00280034,
            0x00280100, 0x00280101, 0x00280102, 0x00280103, 0x7FE00010
        };

        public string Host = "localhost";
        public int Port = 104;
        public string CalledAET = "";
        public string CallingAET = "";

        public PrintSCU()
        {
        }

        /// <summary>
        /// 打印一张胶片。imageBoxes[i]为第i+1个图像盒的像素（null时该图像盒为空）。正常返回0
        /// </summary>
        public int Print(PrinterInfo printer, Dataset[] imageBoxes)
        {
            // The color flag picks the color meta class here, and later the color image sequence
            // and the default image box class.
            string meta = printer.isColorPrinter ? ColorPrintMeta : GrayscalePrintMeta;
            Association association = new Association();
            // Uses a fixed maximum PDU of 16384; an association that cannot be opened returns -1
            // without throwing.
            if (!association.Open(Host, Port, CalledAET, CallingAET, 16384, meta))
                return -1;
            try
            {
                Dataset session = new Dataset();
                // PutString leaves out every PrinterInfo value that is empty, so unset settings
                // send no attribute at all.
                PutString(session, 0x20000010, "IS", printer.NumberOfCopies);
                PutString(session, 0x20000020, "CS", printer.PrintPriority);
                PutString(session, 0x20000030, "CS", printer.MediumType);
                PutString(session, 0x20000040, "CS", printer.FilmDestination);
                PutString(session, 0x20000050, "LO", printer.FilmSessionLabel);
                PutString(session, 0x20000060, "IS", printer.MemoryAllocation);
                PutString(session, 0x21000160, "SH", printer.OwnerID);
                Dataset sessionRsp;
                // The session UID assigned by the SCP is used twice: in the film box's reference
                // to its session and in the final N-DELETE.
                string sessionUid = Create(association, meta, FilmSession, session, out sessionRsp);

                Dataset box = new Dataset();
                PutString(box, 0x20100010, "ST", printer.ImageDisplayFormat);
                PutString(box, 0x20100030, "CS", printer.AnnotationDisplayFormatID);
                PutString(box, 0x20100040, "CS", printer.FilmOrientation);
                PutString(box, 0x20100050, "CS", printer.FilmSizeID);
                PutString(box, 0x20100060, "CS", printer.MagnificationType);
                PutString(box, 0x20100080, "CS", printer.SmoothingType);
                PutString(box, 0x20100100, "CS", printer.BorderDensity);
                PutString(box, 0x20100110, "CS", printer.EmptyImageDensity);
                // Densities, illumination and reflected ambient light are parsed as integers and
                // sent as US; values that do not parse are left out.
                PutNumber(box, 0x20100120, printer.MinDensity);
                PutNumber(box, 0x20100130, printer.MaxDensity);
                PutString(box, 0x20100140, "CS", printer.Trim);
                PutString(box, 0x20100150, "ST", printer.ConfigurationInformation);
                PutNumber(box, 0x2010015E, printer.Illumination);
                PutNumber(box, 0x20100160, printer.ReflectedAmbientLight);
                PutString(box, 0x20200050, "CS", printer.RequestedResolutionID);
                Dataset refSession = new Dataset();
                refSession.PutUI(0x00081150, FilmSession);
                refSession.PutUI(0x00081155, sessionUid);
                // The film box is tied to its session through one sequence item holding the
                // session's SOP class and instance UID.
                box.PutSQ(0x20100500).AddItem(refSession);
                Dataset boxRsp;
                string boxUid = Create(association, meta, FilmBox, box, out boxRsp);

                // The SCP's film box response lists the image boxes it created; their number
                // limits how many of the caller's images are used.
                DcmElement refImageBoxes = boxRsp != null ? boxRsp.Get(0x20100510) : null;
                int count = refImageBoxes == null || refImageBoxes.items == null ? 0 : refImageBoxes.items.Count;
                // Caller entry i maps to referenced item i. For example, with 4 referenced boxes,
                // 6 datasets send only the first 4, and 2 datasets leave boxes 3 and 4 unset.
                for (int i = 0; imageBoxes != null && i < imageBoxes.Length && i < count; i++)
                {
                    // A null entry leaves that image box unset without shifting later entries to
                    // other positions.
                    if (imageBoxes[i] == null)
                        continue;
                    Dataset refImageBox = (Dataset)refImageBoxes.items[i];
                    Dataset pixels = new Dataset();
                    // Only the tags listed in PixelModule are copied, and any of them missing from
                    // the source dataset is left out.
                    foreach (uint tag in PixelModule)
                    {
                        DcmElement e = imageBoxes[i].Get(tag);
                        if (e != null)
                            pixels.Put(e);
                    }
                    Dataset imageBox = new Dataset();
                    // 0x20200010 is Image Box Position, which is 1-based, so index 0 becomes
                    // position 1.
                    imageBox.PutUS(0x20200010, i + 1);
                    // Pixels go into the basic grayscale (0x20200110) or color (0x20200111) image
                    // sequence as a single item.
                    imageBox.PutSQ(printer.isColorPrinter ? 0x20200111u : 0x20200110u).AddItem(pixels);
                    Dataset set = new Dataset();
                    // N-SET-RQ (0x0120) addresses the image box by the class and instance UID in
                    // its reference item; the class falls back to the standard image box class
                    // when the item has none.
                    set.PutUI(0x00000003, refImageBox.GetString(0x00081150, printer.isColorPrinter ? ColorImageBox : GrayscaleImageBox));
                    set.PutUS(0x00000100, 0x0120);
                    set.PutUI(0x00001001, refImageBox.GetString(0x00081155, ""));
                    Request(association, meta, set, imageBox);
                }

                Dataset action = new Dataset();
                action.PutUI(0x00000003, FilmBox);
                // N-ACTION-RQ (0x0130) with action type 1 asks the SCP to print the film box
                // created above.
                action.PutUS(0x00000100, 0x0130);
                action.PutUI(0x00001001, boxUid);
                action.PutUS(0x00001008, 1);
                Request(association, meta, action, null);

                Dataset delete = new Dataset();
                delete.PutUI(0x00000003, FilmSession);
                // N-DELETE-RQ (0x0150) removes the film session once the film has been printed.
                delete.PutUS(0x00000100, 0x0150);
                delete.PutUI(0x00001001, sessionUid);
                Request(association, meta, delete, null);

                // Release is reached only after every request has returned a success or warning
                // status.
                association.Release();
                return 0;
            }
            catch
            {
                // Any thrown exception, including a failure status from Request, aborts without
                // sending the N-DELETE and returns -1.
                association.Abort();
                return -1;
            }
        }

        /// <summary>空字符串不发送</summary>
        private static void PutString(Dataset ds, uint tag, string vr, string value)
        {
            // Both null and empty strings are skipped.
            if (!string.IsNullOrEmpty(value))
                ds.PutText(tag, vr, value);
        }

        private static void PutNumber(Dataset ds, uint tag, string value)
        {
            int v;
            // "12" is sent as 12, while an empty string, "1.5" or text is not sent.
            if (int.TryParse(value, out v))
                ds.PutUS(tag, v);
        }

        /// <summary>N-CREATE，返回SCP生成的SOP实例UID</summary>
        private static string Create(Association association, string meta, string sopClass, Dataset attributes, out Dataset rspData)
        {
            Dataset rq = new Dataset();
            rq.PutUI(0x00000002, sopClass);
            // N-CREATE-RQ (0x0140) carries no instance UID, so the UID assigned by the SCP is read
            // back from 0x1000; it is an empty string if the response has none.
            rq.PutUS(0x00000100, 0x0140);
            Dataset rsp = Request(association, meta, rq, attributes, out rspData);
            return rsp.GetString(0x00001000, "");
        }

        private static Dataset Request(Association association, string meta, Dataset command, Dataset data)
        {
            Dataset rspData;
            // Overload for callers that do not need the response's data set.
            return Request(association, meta, command, data, out rspData);
        }

        /// <summary>发送请求并等待应答；失败状态时抛出异常（警告状态Bxxx视为成功）</summary>
        private static Dataset Request(Association association, string meta, Dataset command, Dataset data, out Dataset rspData)
        {
            association.Send(meta, command, data);
            Dataset rsp = association.Receive(out rspData);
            // A missing status reads as -1, and -1 & 0xF000 is 0xF000, so it throws. 0xB600 passes
            // as a warning; 0xC000 throws.
            int status = rsp.GetInt(0x00000900, -1);
            if (status != 0 && (status & 0xF000) != 0xB000)
                throw new Exception("DIMSE status " + status.ToString("X4"));
            return rsp;
        }
    }
}
