/*
 * Keeps a list of storage locations and when disk checks may run, read from and written back to a
 * shared XML system file through RemoteClient. Load parses the Storage, Check and SpoolPath
 * elements into fields. Save writes those same fields back as attributes under the same element
 * names. The lookup methods search the items array that Load fills. GetActiveStorage can mark a
 * full location INACTIVE and call Save, so it needs the remote connection that Load also uses.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

using static Mivotix.Util;
using Mivotix.Remoting;

namespace Mivotix
{
    public class CfgStorage : CfgBase
	{
        /// <summary>
        /// Supplies SqlConnect and UseRemoting to every RemoteClient built here. The array
        /// constructor leaves it null.
        /// </summary>
        private GlobalInfo globalInfo;

        /// <summary>
        /// Snapshot that every lookup and Save read. It stays null until Load finishes the whole
        /// file.
        /// </summary>
        public StorageInfo[] items;

        /// <summary>
        /// Load appends parsed entries here and then copies them into items. Nothing in this class
        /// clears it.
        /// </summary>
        public ArrayList storageInfo = new ArrayList();

        /// <summary>
        /// Raw "HH:MM-HH:MM" range, kept so Save can write it back unchanged.
        /// </summary>
        public string checkTime = "";

        /// <summary>
        /// Load sets both ends to the date it ran on, so they do not move to a new day until Load
        /// runs again.
        /// </summary>
        public DateTime checkTimeFm = new DateTime();
        public DateTime checkTimeTo = new DateTime();

        public string SpoolPath = "";
        /// <summary>
        /// Defaults to "*.dcm" when the SpoolPath element leaves ext out.
        /// </summary>
        public string dcmExt = "*.dcm";

        public CfgStorage(GlobalInfo globalInfo)
		{
            this.globalInfo = globalInfo;
            Load();
        }

        /// <summary>
        /// Takes an existing array as is, with no Load and no remote access.
        /// </summary>
        public CfgStorage(StorageInfo[] items)
        {
            this.globalInfo = null;
            this.items = items;
        }

        private string GetXmlFileName()
        {
            return "../etc/CfgStorage.xml";
        }

        /// <summary>
        /// Fetches the file bytes remotely, parses them as XML, and walks only the direct children
        /// of the root element.
        /// </summary>
        public void Load()
        {
            try
            {
                RemoteClient remote = new RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);
                byte[] buffer = remote.LoadSystemFile(GetXmlFileName());
                // A missing or empty file returns early, so every field keeps its initializer
                // value and items stays null.
                if (buffer == null || buffer.Length == 0)
                {
                    return;
                }
                XmlDocument doc = new XmlDocument();
                MemoryStream ms = new MemoryStream(buffer);
                doc.Load(ms);

                XmlNode root = doc.DocumentElement;
                foreach (XmlNode child in root.ChildNodes)
                {
                    if (child.Name.Equals("Storage"))
                    {
                        foreach (XmlNode item in child.ChildNodes)
                        {
                            if (item.Name.Equals("item"))
                            {
                                StorageInfo storage = new StorageInfo();
                                storage.name = GetString(item, "name", "");
                                storage.server = GetString(item, "server", "");
                                storage.instance = GetString(item, "instance", "");
                                storage.disk = GetString(item, "disk", "");
                                storage.status = GetString(item, "status", "");
                                storage.full = GetString(item, "full", "");
                                storage.limit = GetFloat(item, "limit", 0);
                                storage.delete = GetFloat(item, "delete", 0);
                                storageInfo.Add(storage);
                            }
                        }
                    }

                    if(child.Name.Equals("Check"))
                    {
                        checkTime = GetString(child, "time", "");
                        // Any Check time without '-' or ':' makes an indexing or Int32.Parse call
                        // throw, which the catch below handles.
                        string[] checkTimes = checkTime.Split('-');

                        string[] p1 = checkTimes[0].Split(':'); 
                        int f_hour = Int32.Parse(p1[0]);
                        int f_minute = Int32.Parse(p1[1]);

                        string[] p2 = checkTimes[1].Split(':'); 
                        int t_hour = Int32.Parse(p2[0]);
                        int t_minute = Int32.Parse(p2[1]);

                        DateTime now = DateTime.Now;

                        // For example "01:00-03:30" gives today at 01:00:00 to today at 03:30:59.
                        // The seconds of 59 let the whole final minute count.
                        checkTimeFm  =  new DateTime(now.Year, now.Month, now.Day, f_hour, f_minute, 0);
                        checkTimeTo = new DateTime(now.Year, now.Month, now.Day, t_hour, t_minute, 59);
                    }

                    if (child.Name.Equals("SpoolPath"))
                    {
                        SpoolPath = GetString(child, "path", "");
                        dcmExt = GetString(child, "ext", "*.dcm");
                    }
                }

                // If any exception happens earlier, this line is skipped, so items keeps its
                // previous value.
                items = (StorageInfo[])storageInfo.ToArray(typeof(StorageInfo));
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and not rethrown, so the caller cannot tell that
                // the load failed.
                MessageBox.Show(ex.ToString(), GetXmlFileName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Rebuilds the whole document from the fields and replaces the remote file. It needs items
        /// to be non-null.
        /// </summary>
        public void Save()
        {

            XmlElement childElement;
            XmlDocument doc = new XmlDocument();

            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(xmldecl);

            XmlElement root = doc.CreateElement("root");
            doc.AppendChild(root);

            XmlElement child;

            child = doc.CreateElement("Storage");

            for (int i = 0; i < items.Length; i++)
            {
                StorageInfo storage = items[i];

                childElement = doc.CreateElement("item");
                childElement.SetAttribute("name", storage.name);
                childElement.SetAttribute("server", storage.server);
                childElement.SetAttribute("instance", storage.instance);
                childElement.SetAttribute("disk", storage.disk);
                childElement.SetAttribute("status", storage.status);
                childElement.SetAttribute("full", storage.full);
                // Numbers are written with the default ToString, for GetFloat to read back when
                // the file is next loaded.
                childElement.SetAttribute("limit", storage.limit.ToString());
                childElement.SetAttribute("delete", storage.delete.ToString());

                child.AppendChild(childElement);
            }

            root.AppendChild(child);

            child = doc.CreateElement("Check");
            child.SetAttribute("time", checkTime);

            root.AppendChild(child);

            child = doc.CreateElement("SpoolPath");
            child.SetAttribute("path", SpoolPath);
            child.SetAttribute("ext", dcmExt);

            root.AppendChild(child);

            MemoryStream ms = new MemoryStream();
            doc.Save(ms);

            byte[] buffer = ms.ToArray();

            RemoteClient remote = new RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);
            remote.SaveSystemFile(GetXmlFileName(), buffer);

            // The stream is disposed only after the remote save returns. An exception thrown
            // earlier skips this line.
            ms.Dispose();
            ms = null;
        }


        /// <summary>
        /// Needs an exact instance match and a status of exactly "ACTIVE". Any other status,
        /// including empty, is skipped.
        /// </summary>
        private StorageInfo FindStorageInstance(string Instance)
        {
            if (items == null)
            {
                return null;
            }
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].instance.Equals(Instance) && items[i].status.Equals("ACTIVE"))
                {
                    return items[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Tries the requested instance first, then the first ACTIVE entry with a blank instance.
        /// It returns the disk of the entry found, or null.
        /// </summary>
        public string GetStorage(string Instance)
        {
            StorageInfo storage = FindStorageInstance(Instance);
            if(storage != null)
            {
                return storage.disk;
            }
            storage = FindStorageInstance("");
            if (storage != null)
            {
                return storage.disk;
            }
            return null;
        }

        /// <summary>
        /// Returns the name of the first entry for this instance whose status is not "INACTIVE" and
        /// whose disk use is below its limit. Unlike GetStorage, it treats an empty status as
        /// usable.
        /// </summary>
        public string GetActiveStorage(string Instance)
        {
            if (items == null)
                return null;
            for (int i = 0; i < items.Length; i++)
            {
                StorageInfo storage = items[i];

                if(!storage.status.Equals("INACTIVE"))
                {
                    if(storage.instance.Equals(Instance))
                    { 
                        DiskInfo di = new DiskInfo(storage.disk);

                        // With limit 95 and the disk at 96 percent, this entry counts as full. The
                        // loop then goes on, so a later entry can still be returned.
                        if (di.UsedPercentage >= storage.limit)
                        {
                            // For ERROR and for NEXT STORAGE alike, the entry is marked INACTIVE
                            // and the whole file is saved at once. Later calls then skip it.
                            if (storage.full.Equals("ERROR"))
                            {
                                storage.status = "INACTIVE";
                                Save();
                            }
                            else if (storage.full.Equals("NEXT STORAGE"))
                            {
                                storage.status = "INACTIVE";
                                Save();
                            }
                            else if (storage.full.Equals("DELETE"))
                            {
                            }
                        }
                        else
                        {
                            return storage.name;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up by exact name, with no check of status, and returns the disk path of the first
        /// match.
        /// </summary>
        public string FindStorage(string name)
        {
            if (items == null)
                return null;
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].name.Equals(name))
                {
                    return items[i].disk;
                }
            }
            return null;
        }

    }

    /// <summary>
    /// Serializable settings for one storage location. Each one maps to one item element in the
    /// file.
    /// </summary>
    [Serializable]
    public class StorageInfo : ICloneable
    {
        public string name = "";
        public string server = "";
        public string instance = "";
        public string disk = "";
        public string status = "";

        // 상태 : "ERROR", "NEXT STORAGE", "DELETE"
        public string full = "";
        /// <summary>
        /// Disk-use percentage that GetActiveStorage compares against DiskInfo.UsedPercentage.
        /// </summary>
        public float limit = 95.0f;
        public float delete = 5.0f;

        public override string ToString()
        {
            return this.name;
        }

        #region ICloneable 멤버

        /// <summary>
        /// Every field is a string or a float, so changing a field on the shallow copy leaves the
        /// original unchanged.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
  }
}
