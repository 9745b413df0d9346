/*
 * Builds the list of printers the application can choose from and persists the DICOM printer
 * settings among them. Load first enumerates the printers installed in Windows as non-DICOM
 * entries. It then fetches an XML file through RemoteClient and appends one DICOM entry per
 * Printer/item element. Save writes only the DICOM entries back to the same file name, so local
 * printers are found again on each Load rather than stored. PrinterItems is the array callers read
 * and Save writes from, while printerInfo is the working list Load fills; the constructor runs
 * Load, so an instance is populated as soon as it exists.
 */
using System;
using System.IO;
using System.Drawing.Printing;
using System.Xml;
using Mivotix.Remoting;
using Mivotix.Dicom.Scu;
using System.Collections;
using System.Windows.Forms;

namespace Mivotix
{
    /// <summary>
    /// Summary description for CfgPrinter.
    /// </summary>
    public class CfgPrinter : CfgBase // CfgPrinter
    {
        /// <summary>
        /// Supplies SqlConnect and UseRemoting, from which a new RemoteClient is built on every
        /// Load and Save.
        /// </summary>
        private GlobalInfo globalInfo;

        /// <summary>
        /// Array copy of printerInfo taken after each fill in Load; Save iterates this array, not
        /// printerInfo, so changes meant to be saved must be made through it.
        /// </summary>
        public PrinterInfo[] PrinterItems;
        /// <summary>
        /// Working list that Load clears and refills: local printers first, then DICOM printers in
        /// file order.
        /// </summary>
        public ArrayList printerInfo = new ArrayList();

        public CfgPrinter(GlobalInfo globalInfo)
        {
            this.globalInfo = globalInfo;
            Load();
        }

        private string GetXmlFileName()
        {
            // The same relative path goes to both LoadSystemFile and SaveSystemFile, so loading
            // and saving refer to one file.
            return "../etc/CfgPrinter.xml";
        }

        public void Load()
        {
            // Clearing first lets Load run again without duplicating entries.
            printerInfo.Clear();
            PrinterInfo info;
            foreach (string PrinterName in PrinterSettings.InstalledPrinters)
            {
                // false marks a local Windows printer; Save skips such entries.
                info = new PrinterInfo(false, PrinterName);
                printerInfo.Add(info);
            }
            // Taken before the file is read, so after the early return or an exception below,
            // PrinterItems still lists the local printers.
            PrinterItems = (PrinterInfo[])printerInfo.ToArray(typeof(PrinterInfo));

            //**********************************************************
            // Load the configuration file in XML format
            //**********************************************************
            try
            {
                RemoteClient client = new RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);
               
                byte[] data = client.LoadSystemFile(GetXmlFileName());
                // Having no stored configuration is not an error; Load ends with only local
                // printers.
                if (data == null || data.Length == 0)
                    return;

                XmlDocument doc = new XmlDocument();
                MemoryStream fi = new MemoryStream(data);
                doc.Load(fi);
                XmlNode root = doc.DocumentElement;

                // Expected layout is root/Printer/item with settings as attributes; the root
                // element's name is not checked and other elements are ignored.
                foreach (XmlNode node0 in root.ChildNodes)
                    if (node0.Name.Equals("Printer"))
                        foreach (XmlNode node in node0.ChildNodes)
                            if (node.Name.Equals("item"))
                            {
                                info = new PrinterInfo();
                                // Every entry read from the file is a DICOM printer, which is what
                                // lets Save write it back.
                                info.isDicomPrinter = true;
                                info.isColorPrinter = GetBool(node, "isColorPrinter", true);
                                // These settings stay strings exactly as stored, with "" passed as
                                // the default, so values such as NumberOfCopies are not validated
                                // here.
                                info.PrinterName = GetString(node, "PrinterName", "");
                                info.IP = GetString(node, "IP", "");
                                info.PORT = GetString(node, "PORT", "");
                                info.CalledAET = GetString(node, "CalledAET", "");
                                info.CallingAET = GetString(node, "CallingAET", "");
                                info.DriverName = GetString(node, "DriverName", "");
                                info.Location = GetString(node, "Location", "");
                                info.Comment = GetString(node, "Comment", "");
                                info.NumberOfCopies = GetString(node, "NumberOfCopies", "");
                                info.PrintPriority = GetString(node, "PrintPriority", "");
                                info.MediumType = GetString(node, "MediumType", "");
                                info.FilmDestination = GetString(node, "FilmDestination", "");
                                info.FilmSessionLabel = GetString(node, "FilmSessionLabel", "");
                                info.MemoryAllocation = GetString(node, "MemoryAllocation", "");

                                info.OwnerID = GetString(node, "OwnerID", "");
                                info.ImageDisplayFormat = GetString(node, "ImageDisplayFormat", "");
                                info.FilmOrientation = GetString(node, "FilmOrientation", "");
                                info.FilmSizeID = GetString(node, "FilmSizeID", "");
                                info.RequestedResolutionID = GetString(node, "RequestedResolutionID", "");
                                info.AnnotationDisplayFormatID = GetString(node, "AnnotationDisplayFormatID", "");
                                info.MagnificationType = GetString(node, "MagnificationType", "");
                                info.SmoothingType = GetString(node, "SmoothingType", "");
                                info.BorderDensity = GetString(node, "BorderDensity", "");
                                info.EmptyImageDensity = GetString(node, "EmptyImageDensity", "");
                                info.MinDensity = GetString(node, "MinDensity", "");
                                info.MaxDensity = GetString(node, "MaxDensity", "");
                                info.Trim = GetString(node, "Trim", "");
                                info.ConfigurationInformation = GetString(node, "ConfigurationInformation", "");
                                info.Illumination = GetString(node, "Illumination", "");
                                info.ReflectedAmbientLight = GetString(node, "ReflectedAmbientLight", "");

                                printerInfo.Add(info);
                            }
                // Rebuilt so the array holds the local printers followed by the DICOM printers.
                PrinterItems = (PrinterInfo[])printerInfo.ToArray(typeof(PrinterInfo));
            }
            catch (Exception ex)
            {
                // Errors here are shown to the user with the file name as caption instead of being
                // thrown.
                MessageBox.Show(ex.ToString(), GetXmlFileName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Unlike Load, Save has no try/catch, so a failure building the document or in
        /// SaveSystemFile reaches the caller.
        /// </summary>
        public void Save()
        {
            XmlDocument newDoc = new XmlDocument();
            XmlDeclaration xdecl = newDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            newDoc.AppendChild(xdecl);

            XmlElement root = newDoc.CreateElement("root");
            newDoc.AppendChild(root);

            XmlElement printer, node;
            printer = newDoc.CreateElement("Printer");
            // Load assigns PrinterItems before its try block, so the array is set on any instance
            // whose constructor completed.
            for (int i=0; i<PrinterItems.Length; i++)
            {
                PrinterInfo info = PrinterItems[i];
                // Local printers are skipped because each Load lists them again from Windows.
                if (info.isDicomPrinter == true)
                {
                    node = newDoc.CreateElement("item");
                    // Attribute names must match those read in Load; a renamed one would not be
                    // read back.
                    node.SetAttribute("isColorPrinter", (info.isColorPrinter ? "true" : "false"));
                    node.SetAttribute("PrinterName", info.PrinterName);
                    node.SetAttribute("IP", info.IP);
                    node.SetAttribute("PORT", info.PORT);
                    node.SetAttribute("CalledAET", info.CalledAET);
                    node.SetAttribute("CallingAET", info.CallingAET);
                    node.SetAttribute("DriverName", info.DriverName);
                    node.SetAttribute("Location", info.Location);
                    node.SetAttribute("Comment", info.Comment);
                    node.SetAttribute("NumberOfCopies", info.NumberOfCopies);
                    node.SetAttribute("PrintPriority", info.PrintPriority);
                    node.SetAttribute("MediumType", info.MediumType);
                    node.SetAttribute("FilmDestination", info.FilmDestination);
                    node.SetAttribute("FilmSessionLabel", info.FilmSessionLabel);
                    node.SetAttribute("MemoryAllocation", info.MemoryAllocation);

                    node.SetAttribute("OwnerID", info.OwnerID);
                    node.SetAttribute("ImageDisplayFormat", info.ImageDisplayFormat);
                    node.SetAttribute("FilmOrientation", info.FilmOrientation);
                    node.SetAttribute("FilmSizeID", info.FilmSizeID);
                    node.SetAttribute("RequestedResolutionID", info.RequestedResolutionID);
                    node.SetAttribute("AnnotationDisplayFormatID", info.AnnotationDisplayFormatID);
                    node.SetAttribute("MagnificationType", info.MagnificationType);
                    node.SetAttribute("SmoothingType", info.SmoothingType);
                    node.SetAttribute("BorderDensity", info.BorderDensity);
                    node.SetAttribute("EmptyImageDensity", info.EmptyImageDensity);
                    node.SetAttribute("MinDensity", info.MinDensity);
                    node.SetAttribute("MaxDensity", info.MaxDensity);
                    node.SetAttribute("Trim", info.Trim);
                    node.SetAttribute("ConfigurationInformation", info.ConfigurationInformation);
                    node.SetAttribute("Illumination", info.Illumination);
                    node.SetAttribute("ReflectedAmbientLight", info.ReflectedAmbientLight);

                    // Each DICOM printer becomes one item under the single Printer element, giving
                    // the root/Printer/item layout Load expects; with no DICOM printers an empty
                    // Printer element is still written.
                    printer.AppendChild(node);
                }
            }

            root.AppendChild(printer);

            MemoryStream buffer = new MemoryStream();
            // The document, with its UTF-8 declaration, is written into memory and its bytes are
            // sent as the whole file.
            newDoc.Save(buffer);

            byte[] data = buffer.ToArray();
            RemoteClient client = new RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);
            // Overwrites the file Load reads.
            client.SaveSystemFile(GetXmlFileName(), data);

            buffer.Dispose();
            buffer = null;
        }
    }
}
