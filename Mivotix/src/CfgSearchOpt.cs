/*
 * Holds the search list's view options and persists part of them as a per-user XML file through
 * RemoteClient. Load reads the current user's file, falling back to the default login's file. From
 * it, Load takes the TitleBar and MenuBar flags from a Search element and one SearchInfo per item
 * under SearchInfoList. Save writes those same two parts to the current user's file, never to the
 * default. The Col* indexes, ColMode and DefaultSortColumn are neither read nor written here.
 */
using System;
using System.IO;
using System.Drawing.Printing;
using System.Xml;
using System.Collections;
using Mivotix.Remoting;
using System.Windows.Forms;

namespace Mivotix
{
    /// <summary>
    /// Search view options
    /// </summary>
    public class CfgSearchOpt : CfgBase // CfgSearchOpt
    {
        private GlobalInfo globalInfo;

        public int ColMode = 0;

        /// <summary>
        /// Column entries in file order; each SearchInfo carries a name, display text, enabled flag
        /// and width.
        /// </summary>
        public ArrayList SearchInfoList = new ArrayList();

        public bool TitleBar                    = true;
        public bool MenuBar                     = true;

        public int ColStatus = 1;
        public int ColPriority = 2;
        public int ColInBed = 3;
        public int ColReqSecAndDr = 4;
        public int ColRepReqInfo = 5;
        public int ColStudyDateTime = 6;
        public int ColModality = 7;
        public int ColAccessionNumber = 8;
        public int ColPatientID = 9;
        public int ColPatientName = 10;
        public int ColPatientSex = 11;
        public int ColPatientBirthday = 12;
        public int ColStudyDescription = 13;
        public int ColNumberOfSeries = 14;
        public int ColNumberOfImage = 15;

        public int DefaultSortColumn = 1;

        public CfgSearchOpt(GlobalInfo globalInfo)
        {
            this.globalInfo = globalInfo;
            Load();
        }

        private string GetXmlFileName()
        {
            return "..\\etc\\users\\search_opt_" + globalInfo.usersData.LoginID + ".xml";
        }

        private string GetXmlFileNameDefault()
        {
            return "..\\etc\\users\\search_opt_" + globalInfo.DefaultLoginID + ".xml";
        }

        // ********************************
        // Load and save options in XML document
        public void Load()
        {
            try
            {
                RemoteClient client = new RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);

                byte[] data = client.LoadSystemFile(GetXmlFileName());
                // With no data for the user the default login's file is tried; with neither, every
                // field keeps its initializer.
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

                foreach (XmlNode node0 in root.ChildNodes)
                {
                    if (node0.Name.Equals("Search"))
                    {
                        // The field's current value is passed as the fallback, so an absent
                        // attribute keeps the initializer.
                        TitleBar                        = GetBool(node0, "TitleBar", TitleBar);
                        MenuBar                         = GetBool(node0, "MenuBar", MenuBar);
                    }
                    if (node0.Name.Equals("SearchInfoList"))
                        foreach (XmlNode node in node0.ChildNodes)
                            if (node.Name.Equals("item"))
                            {
                                SearchInfo info = new SearchInfo();
                                info.name = GetString(node, "name", "");
                                info.text = GetString(node, "text", "");
                                info.enable = GetBool(node, "enable", true);
                                info.width = GetInt(node, "width", 0);
                                // Items are appended and SearchInfoList is not cleared first, so
                                // the list mirrors the file only when Load runs once on a fresh
                                // instance, as from the constructor.
                                SearchInfoList.Add(info);

                            }
                }
            }
            catch(Exception ex)
            {
                // Errors are shown to the user instead of thrown; anything read before the
                // failure, including items already added, is kept.
                MessageBox.Show(ex.ToString(), GetXmlFileName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void Save()
        {
            XmlElement node;

            XmlDocument newDoc = new XmlDocument();
            XmlDeclaration xdecl = newDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            newDoc.AppendChild(xdecl);

            XmlElement root = newDoc.CreateElement("root");
            newDoc.AppendChild(root);

            XmlElement search       = newDoc.CreateElement("Search");
            search.SetAttribute("TitleBar",             TitleBar ? "true" : "false");
            search.SetAttribute("MenuBar",              MenuBar ? "true" : "false");
            root.AppendChild(search);

            search = newDoc.CreateElement("SearchInfoList");
            // Entries are written in list order, so a reload restores the same column order;
            // enable is stored as true or false text.
            for (int i = 0; i < SearchInfoList.Count; i++)
            {
                SearchInfo info = (SearchInfo)SearchInfoList[i];
                node = newDoc.CreateElement("item");
                node.SetAttribute("name", info.name);
                node.SetAttribute("text", info.text);
                node.SetAttribute("enable", (info.enable ? "true" : "false"));
                node.SetAttribute("width", info.width.ToString());
                search.AppendChild(node);
            }
            root.AppendChild(search);

            MemoryStream buffer = new MemoryStream();
            newDoc.Save(buffer);

            byte[] data = buffer.ToArray();
            RemoteClient client = new RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);
            // Always the user's own file, even if Load got its data from the default file.
            client.SaveSystemFile(GetXmlFileName(), data);

            buffer.Dispose();
            buffer = null;
        }
    }
}
