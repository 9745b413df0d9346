/*
 * Holds one printer's settings as plain public fields, for a local printer or a DICOM printer, and
 * is Serializable so it can be passed by value. PrintSCU reads isColorPrinter and the film session
 * and film box fields. It sends each field only when it is non-empty, and the numeric ones only
 * when they parse as integers. The connection fields here are not read by PrintSCU, which takes
 * host, port and AE titles from its own fields.
 */
using System;

namespace Mivotix.Dicom.Scu
{
    /// <summary>
    /// 打印机设定（本地打印机或DICOM打印机）。作为远程参数传送
    /// </summary>
    [Serializable]
    public class PrinterInfo
    {
        public bool isDicomPrinter = false;
        public bool isColorPrinter = false;

        public string PrinterName = "";
        public string IP = "";
        /// <summary>
        /// Kept as a string like every other setting; any conversion to a port number happens
        /// wherever it is read.
        /// </summary>
        public string PORT = "";
        public string CalledAET = "";
        public string CallingAET = "";
        public string DriverName = "";
        public string Location = "";
        public string Comment = "";

        // Film Session (2000,xxxx / 2100,0160)
        public string NumberOfCopies = "";
        public string PrintPriority = "";
        public string MediumType = "";
        public string FilmDestination = "";
        public string FilmSessionLabel = "";
        public string MemoryAllocation = "";
        public string OwnerID = "";

        // Film Box (2010,xxxx / 2020,0050)
        public string ImageDisplayFormat = "";
        public string FilmOrientation = "";
        public string FilmSizeID = "";
        public string RequestedResolutionID = "";
        public string AnnotationDisplayFormatID = "";
        public string MagnificationType = "";
        public string SmoothingType = "";
        public string BorderDensity = "";
        public string EmptyImageDensity = "";
        /// <summary>
        /// PrintSCU sends this and MaxDensity as unsigned shorts only when they parse as whole
        /// numbers.
        /// </summary>
        public string MinDensity = "";
        public string MaxDensity = "";
        public string Trim = "";
        public string ConfigurationInformation = "";
        public string Illumination = "";
        public string ReflectedAmbientLight = "";

        public PrinterInfo()
        {
        }

        /// <summary>
        /// Every other setting keeps its empty default until it is assigned.
        /// </summary>
        public PrinterInfo(bool isDicomPrinter, string name)
        {
            this.isDicomPrinter = isDicomPrinter;
            this.PrinterName = name;
        }
    }
}
