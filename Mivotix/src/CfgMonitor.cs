/*
 * Holds monitor settings for three groups (storage, process, and user-master with its FTP fields)
 * and round-trips them through a remote XML system file. The constructor stores the shared
 * GlobalInfo and loads at once. Load fetches the file's bytes through a RemoteClient built from
 * GlobalInfo and copies matching attributes into the public fields. Save rebuilds the whole
 * document from the fields and sends it back under the same path.
 */
using System;
using System.IO;
using System.Xml;

namespace Mivotix
{
    public class CfgMonitor:CfgBase
    {
        /// <summary>
        /// Supplies SqlConnect and UseRemoting for every RemoteClient created in Load and Save, so
        /// it must be set before Load runs, as the constructor does.
        /// </summary>
        private GlobalInfo globalInfo;

        /// <summary>
        /// Initializers are the values kept when the file is missing or empty: schedules stay "",
        /// intervals 0 and flags false.
        /// </summary>
        public bool    StorageEnable;
        public String  StorageSchedule="";
        public int     StoragInterval;

        public bool    ProcessEnable;
        public String  ProcessSchedule="";
        public int     ProcessInterval;
        public bool    ProcessAutoRestart;

        public bool    FujitsuUserMasterEnable;
        public String  FujitsuUserMasterSchedule="";
        public int     FujitsuUserMasterInterval;

        public String   FujitsuFtpServer = "ftpuser";
        public String   FujitsuFtpUser = "ftpuser";
        public String   FujitsuFtpPass = "<ftp-password>";
        public String   FujitsuFtpFile = "EYBNWGCP.txt";

        public CfgMonitor(GlobalInfo globalInfo)
        {
            this.globalInfo = globalInfo;
            // Loading here means a new instance already reflects the stored file. A failure is
            // only reported in a message box, so construction still succeeds.
            this.Load();
        }

        private String GetXmlFileName()
        {
            // The same relative path is used for loading, for saving and as the error box title.
            return "../etc/CfgMonitor.xml";
        }


        public void Load()
        {
            try
            {
                var client = new Mivotix.Remoting.RemoteClient(this.globalInfo.SqlConnect, this.globalInfo.UseRemoting);
                var data = client.LoadSystemFile(this.GetXmlFileName());
                // A null or empty result leaves every field at its initializer value and raises no
                // error.
                if (data == null || data.Length == 0)
                {
                    return;
                }

                var xml = new XmlDocument();
                var stream = new System.IO.MemoryStream(data);
                xml.Load(stream);
                XmlNode root = xml.DocumentElement;
            
                // Only direct children of the root whose names match exactly are read, and all
                // others are ignored. A repeated name is simply processed again in document order.
                foreach ( XmlNode node in root.ChildNodes )
                {
                    if ( node.Name.Equals("StorageMonitor") )
                    {
                        // Each getter receives the node, the attribute name that Save writes, and
                        // the field's current value.
                        this.StorageEnable  = this.GetBool(node, "Enable", this.StorageEnable);
                        this.StoragInterval = this.GetInt(node, "Interval", this.StoragInterval);
                        this.StorageSchedule = this.GetString(node, "Schedule", this.StorageSchedule);
                    }

                    if ( node.Name.Equals("ProcessMonitor") )
                    {
                        this.ProcessEnable  = this.GetBool(node, "Enable", this.ProcessEnable);
                        this.ProcessInterval= this.GetInt(node, "Interval", this.ProcessInterval);
                        this.ProcessSchedule = this.GetString(node, "Schedule", this.ProcessSchedule);
                        this.ProcessAutoRestart = this.GetBool(node, "AutoRestart", this.ProcessAutoRestart);
                    }

                    if (node.Name.Equals("FujitsuUserMaster"))
                    {
                        this.FujitsuUserMasterEnable  = this.GetBool(node, "Enable", FujitsuUserMasterEnable);
                        this.FujitsuUserMasterInterval= this.GetInt(node, "Interval", FujitsuUserMasterInterval);
                        this.FujitsuUserMasterSchedule = this.GetString(node, "Schedule", FujitsuUserMasterSchedule);

                        this.FujitsuFtpServer = this.GetString(node, "FujitsuFtpServer", this.FujitsuFtpServer);
                        this.FujitsuFtpUser = this.GetString(node, "FujitsuFtpUser", this.FujitsuFtpUser);
                        this.FujitsuFtpPass = this.GetString(node, "FujitsuFtpPass", this.FujitsuFtpPass);
                        this.FujitsuFtpFile = this.GetString(node, "FujitsuFtpFile", this.FujitsuFtpFile);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, from the remote call or from malformed XML, is shown instead of
                // thrown. Fields assigned before the failure keep their new values.
                System.Windows.Forms.MessageBox.Show(e.ToString(), this.GetXmlFileName(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }        

        }

        public void Save()
        {
            // 构建文档
            var xml = new XmlDocument();
            xml.PreserveWhitespace = false;

            // 构建文档声明：XML声明、显示样式表声明
            XmlDeclaration xmldecl   = xml.CreateXmlDeclaration("1.0", "UTF-8", null);   
            xml.AppendChild(xmldecl); // 添加到文档

            // 创建根节点，并添加到文档
            var root = xml.CreateElement("root");
            xml.AppendChild(root);

            XmlElement element;
            element = xml.CreateElement("StorageMonitor");
            // Booleans are written as "true" or "false" and intervals via ToString, with attribute
            // names mirroring those Load reads back.
            element.SetAttribute("Enable",this.StorageEnable?"true":"false");
            element.SetAttribute("Interval", this.StoragInterval.ToString());
            element.SetAttribute("Schedule", this.StorageSchedule);
            root.AppendChild(element);

            element = xml.CreateElement("ProcessMonitor");
            element.SetAttribute("Enable",this.ProcessEnable?"true":"false");
            element.SetAttribute("Interval", this.ProcessInterval.ToString());
            element.SetAttribute("Schedule", this.ProcessSchedule);
            element.SetAttribute("AutoRestart", this.ProcessAutoRestart ? "true" : "false");
            root.AppendChild(element);

            element = xml.CreateElement("FujitsuUserMaster");
            element.SetAttribute("Enable",this.FujitsuUserMasterEnable?"true":"false");
            element.SetAttribute("Interval", this.FujitsuUserMasterInterval.ToString());
            element.SetAttribute("Schedule", this.FujitsuUserMasterSchedule);
            element.SetAttribute("FujitsuFtpServer", this.FujitsuFtpServer);
            element.SetAttribute("FujitsuFtpUser",   this.FujitsuFtpUser);
            element.SetAttribute("FujitsuFtpPass",   this.FujitsuFtpPass);
            element.SetAttribute("FujitsuFtpFile",   this.FujitsuFtpFile);
            root.AppendChild(element);

            // The document is serialized into memory because the remote client takes a byte array.
            // Unlike Load, Save catches nothing, so errors reach the caller.
            var stream = new System.IO.MemoryStream();
            xml.Save(stream);
            var data = stream.ToArray();
            var client = new Mivotix.Remoting.RemoteClient(this.globalInfo.SqlConnect, this.globalInfo.UseRemoting);
            client.SaveSystemFile(this.GetXmlFileName(), data);
            stream.Dispose();
            stream = null;
        }
    }
}
