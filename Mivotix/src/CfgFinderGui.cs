/*
 * Keeps twelve function-key presets, each a title with ww and wc numbers, and moves them to and
 * from an XML file fetched through RemoteClient. The constructor loads at once, first from the
 * logged-in user's file and otherwise from the default login's file. Save writes the per-user file
 * only after outside code has set IsModify to true, because a successful Load clears it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using Mivotix.Remoting;

namespace Mivotix
{
	public class CfgFinderGui : CfgBase
	{
		public GlobalInfo globalInfo;

		public CfgBase.FunctinWWWC[] functinWWWC;

		public bool IsModify;

		public CfgFinderGui(GlobalInfo globalInfo)
		{
			this.globalInfo = globalInfo;

			// Load reads globalInfo.usersData.LoginID, so usersData must be set before this object
			// is constructed.
			Load();
		}

		private string GetXmlFileName()
		{
			return "..\\etc\\users\\finder_gui_" + globalInfo.usersData.LoginID + ".xml";
		}

		private string GetXmlFileNameDefault()
		{
			return "..\\etc\\users\\finder_gui_" + globalInfo.DefaultLoginID + ".xml";
		}

		public void Load()
		{
			try
			{
				// The slots are rebuilt with fkey equal to their index before any read, so an
				// absent, empty or unreadable file still leaves twelve blank entries.
				functinWWWC = new FunctinWWWC[12];
				for (int i = 0; i < 12; i++)
				{
					functinWWWC[i] = new FunctinWWWC();
					functinWWWC[i].fkey = i;
				}

				RemoteClient client = new RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);
				byte[] bytes = client.LoadSystemFile(GetXmlFileName());

				//파일 없으면... 기본 파일로 하기
				if (bytes == null || bytes.Length == 0)
				{
					bytes = client.LoadSystemFile(GetXmlFileNameDefault());
					if (bytes == null || bytes.Length == 0)
					{
						return;
					}
				}

				XmlDocument dom = new XmlDocument();
				MemoryStream stream = new MemoryStream(bytes);
				dom.Load(stream);

				XmlNode root = dom.DocumentElement;

				foreach (XmlNode child in root.ChildNodes)
				{
					if (child.Name.Equals("functionWWWL"))
					{
						foreach (XmlNode child2 in child.ChildNodes)
						{
							if (child2.Name.Equals("item"))
							{
								int fkey = GetInt(child2, "fkey", -1);
								// Items with fkey outside 0 to 11 are skipped, and a repeated fkey
								// overwrites the earlier item.
								if (fkey >= 0 && fkey < 12)
								{
									functinWWWC[fkey].Title = GetString(child2, "Title", "");
									functinWWWC[fkey].ww = GetFloat(child2, "ww", 0.0F);
									functinWWWC[fkey].wc = GetFloat(child2, "wc", 0.0F);
								}
							}
						} //end child2
					} //end if("functionWWWL")
				} //end child
				IsModify = false;

			}
			catch (Exception e)
			{
				// On failure the entries read so far stay set and IsModify is left unchanged; the
				// caption shows the per-user file name even when the default file was the one
				// being read.
				MessageBox.Show(e.ToString(), GetXmlFileName(),
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		public void Save()
		{
			if (!IsModify)
				return;

			XmlDocument dom = new XmlDocument();
			XmlDeclaration xmldecl = dom.CreateXmlDeclaration("1.0", "UTF-8", null);
			dom.AppendChild(xmldecl);

			XmlElement root = dom.CreateElement("root");
			dom.AppendChild(root);


			XmlElement functionWWWL = dom.CreateElement("functionWWWL");
			// Every slot is written, blank ones included, with its index as fkey, so a reload
			// restores all twelve positions.
			for (int i = 0; i < functinWWWC.Length; i++)
			{
				XmlElement item = dom.CreateElement("item");
				item.SetAttribute("fkey", functinWWWC[i].fkey.ToString());
				item.SetAttribute("Title", functinWWWC[i].Title);
				item.SetAttribute("ww", functinWWWC[i].ww.ToString());
				item.SetAttribute("wc", functinWWWC[i].wc.ToString());
				functionWWWL.AppendChild(item);
			}
			root.AppendChild(functionWWWL);

			MemoryStream mem = new MemoryStream();
			dom.Save(mem);
			byte[] xmlvalue = mem.ToArray();
			RemoteClient client = new RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);
			client.SaveSystemFile(GetXmlFileName(), xmlvalue);
			mem.Dispose();
			mem = null;
		}
	}
}
