/*
 * Loads and saves two report-view settings, Impression and ImpressionHeiht, as a per-user XML file
 * fetched through RemoteClient. Load tries the current user's file and, if that yields no data,
 * the default login's file; if neither has data the field initializers stay in effect. Save always
 * writes the current user's file, so a user's first save creates their own copy and leaves the
 * shared default unchanged.
 */
using System;
using System.IO;
using System.Drawing.Printing;
using System.Xml;
using Mivotix.Remoting;
using Mivotix.Data.Table;
using System.Windows.Forms;

namespace Mivotix
{
    public class CfgReportGui : CfgBase
    {
        private GlobalInfo globalInfo;

        public bool Impression = true;
        public float ImpressionHeiht = (float)30.0;

        public CfgReportGui(GlobalInfo globalInfo)
        {
            this.globalInfo = globalInfo;
            Load();
        }

        private string GetXmlFileName()
        {
            return "..\\etc\\users\\report_gui_" + globalInfo.usersData.LoginID + ".xml";
        }

        private string GetXmlFileNameDefault()
        {
            return "..\\etc\\users\\report_gui_" + globalInfo.DefaultLoginID + ".xml";
        }

        // ********************************
        // Load and save options in XML document
        public void Load()
        {
            try
            {
                RemoteClient client = new RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);

                byte[] data = client.LoadSystemFile(GetXmlFileName());
                // Null or empty data means the user has no saved file, so the default login's file
                // is tried next.
                if (data == null || data.Length == 0)
                {
                    data = client.LoadSystemFile(GetXmlFileNameDefault());
                    if (data == null || data.Length == 0)
                        return;

                }

                XmlDocument doc = new XmlDocument();
                MemoryStream fi = new MemoryStream(data);
                doc.Load(fi);
                XmlNode root = doc.DocumentElement;

                // Only elements named Report are read; if several exist, the last one wins.
                foreach (XmlNode node0 in root.ChildNodes)
                {
                    if (node0.Name.Equals("Report"))
                    {
                        Impression = GetBool(node0, "Impression", false);
                        ImpressionHeiht = GetFloat(node0, "ImpressionHeiht", 30.0F);
                    }
                }
            }
            catch (Exception ex)
            {
                // The caption shows the user's file name even when the data came from the default
                // file.
                MessageBox.Show(ex.ToString(), GetXmlFileName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void Save()
        {
            XmlDocument newDoc = new XmlDocument();
            XmlDeclaration xdecl = newDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            newDoc.AppendChild(xdecl);

            XmlElement root = newDoc.CreateElement("root");
            newDoc.AppendChild(root);

            XmlElement search = newDoc.CreateElement("Report");
            search.SetAttribute("Impression", Impression ? "true" : "false");
            search.SetAttribute("ImpressionHeiht",  ImpressionHeiht.ToString());
            root.AppendChild(search);

            MemoryStream buffer = new MemoryStream();
            newDoc.Save(buffer);

            byte[] data = buffer.ToArray();
            RemoteClient client = new RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);
            client.SaveSystemFile(GetXmlFileName(), data);

            buffer.Dispose();
            buffer = null;
        }
    }
}
