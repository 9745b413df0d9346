/*
 * Keeps per-machine choices of which monitor each window role uses, stored as 1-based screen
 * numbers. The constructor first builds the screen array of monitors sorted left to right. It then
 * loads saved numbers from a host-specific XML file through RemoteClient, clamps them to the
 * monitors present, and, if screenAuto is set, replaces them with a layout worked out from monitor
 * sizes. ProjectorMode(true) sends every role to the projector screen, and ProjectorMode(false)
 * restores by repeating the load, clamp and auto steps. Save writes the current values back to the
 * same file.
 */
using System;
using System.Net;
using System.Windows.Forms;
using System.Collections;
using System.Xml;
using Mivotix.Remoting;

namespace Mivotix
{
	public class CfgClientOpt:CfgBase
	{
		public string HostName = "";
		public bool screenAuto = true;
		/// <summary>
		/// Caps how many distinct monitors initScreen keeps; the field initializer runs before the
		/// constructor body, so the cap is already set when initScreen reads it.
		/// </summary>
		public int screenMax = 16;
		/// <summary>
		/// These screen fields hold 1-based positions in the screen array, and correctScreen clamps
		/// each to the range 1..screen.Length.
		/// </summary>
		public int screenReport;
		public int screenSearch;
		public int screenProjector;
		public int screenFinderPrimary;
		public bool screenFinderExtendUse;
		public int screenFinderExtendFm;
		public int screenFinderExtendTo;

		private GlobalInfo globalInfo;
		public Screen[] screen;
		
		public CfgClientOpt(GlobalInfo globalInfo)
		{
			this.globalInfo = globalInfo;
			HostName = Dns.GetHostName();

			// Order matters: correctScreen, autoScreen and ScreenCheck all read the screen array,
			// so initScreen must fill it before the loaded values are clamped or recomputed.
			initScreen();
			Load(globalInfo);
			correctScreen();
			if (screenAuto)
				autoScreen();
			if (globalInfo.cfgClientGui.IsProjector)		//È¡â^ÇÃŸ÷Æ®Æ°ÊÞÈ)
				ProjectorMode(true);
		}
		public void ProjectorMode(bool mode)
		{
			if (mode)
			{
				screenReport		= screenProjector;
				screenSearch		= screenProjector;
				screenFinderPrimary = screenProjector;
				// With the extension off and its range set to 1..1, projector mode confines the
				// finder to a single screen.
				screenFinderExtendUse = false;
				screenFinderExtendFm = 1;
				screenFinderExtendTo = 1;
			}
			else
			{
				// No copy of the earlier values is kept, so leaving projector mode re-reads the
				// file and reapplies clamping and the auto layout; any unsaved changes are
				// discarded.
				Load(globalInfo);
				correctScreen();
				if (screenAuto)
					autoScreen();
			}
		}
		private string GetXmlFileName()
		{
			// The host name is part of the file name, so each client machine reads and writes its
			// own settings file.
			return @"..\etc\client\" + HostName +"_opt.xml";
		}
		public void Load(GlobalInfo globalInfo)
		{
			try
			{
				RemoteClient rc = new RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);
				byte[] xmldat = rc.LoadSystemFile(GetXmlFileName());
				// A missing or empty file leaves every field at its current value, and the
				// constructor still clamps those values afterwards.
				if (xmldat == null || xmldat.Length == 0)
					return;

				XmlDocument xmldoc=new XmlDocument();
				// With no resolver, the parser does not fetch external resources that the document
				// refers to.
				xmldoc.XmlResolver = null;
				System.IO.MemoryStream stm = new System.IO.MemoryStream(xmldat);
				xmldoc.Load(stm);
				XmlNode xmlRoot=xmldoc.DocumentElement;

				foreach(XmlNode mxml in xmlRoot.ChildNodes)
				{
					if (mxml.Name.Equals("screen"))
					{
						screenProjector			= GetInt(mxml, "Projector"	 , 1);
						screenReport			= GetInt(mxml, "Report"	 , 1);
						screenSearch			= GetInt(mxml, "Search"	 , 1);
						screenFinderPrimary		= GetInt(mxml, "FinderPrimary"	 , 1);
						screenFinderExtendUse	= GetBool(mxml, "FinderExtendUse", false);
						screenFinderExtendFm	= GetInt(mxml, "FinderExtendFm"	 , 2);
						// The attribute is spelled "FinderExtendTO" here and in Save, and the two
						// spellings must stay identical.
						screenFinderExtendTo	= GetInt(mxml, "FinderExtendTO"	 , 2);
						// The fallback is the current screenAuto value, so a file without this
						// attribute keeps auto layout switched on.
						screenAuto				= GetBool(mxml, "screenAuto", screenAuto);
					}
				}
			}
			catch(Exception ee)
			{
				// Read or parse errors are shown with the file name as the title and are then
				// swallowed, so fields assigned before the failure keep their new values.
				MessageBox.Show(ee.ToString(), GetXmlFileName(),
					MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}
		//-------------------------------------
		/// àÍî‘í[Ç∆Éåèë¨îªí
		//-------------------------------------
		public bool ScreenCheck(int x, int y)
		{
			// Returns true when the point lies inside any kept monitor; monitors that initScreen
			// dropped (same X as the one before, or past screenMax) never match.
			for (int i=0; i<screen.Length; i++)
				if (screen[i].Bounds.Contains(x, y))
					return true;

			return false;
		}
		//-------------------------------------
		/// ElementÉeÅ[ÉuÉãÇরÇÊÇ§
		//-------------------------------------
		private void initScreen()
		{
			ArrayList tmpS = new ArrayList();		//screen
			ArrayList tmpT = new ArrayList();		//using

			tmpS.AddRange(Screen.AllScreens);
			// Sorting by left edge makes screen number 1 the leftmost monitor.
			tmpS.Sort(new MonitorComp());

			//右から作る
			int prev = -1;
			for (int i=0; i<tmpS.Count; i++)
			{
				Screen s = (Screen)tmpS[i];
				
				// Monitors that share a left edge with the previous one are skipped; for example,
				// X values 0, 0 and 1920 produce two entries.
				if (s.Bounds.X != prev)
				{
					tmpT.Add(s);
					if (tmpT.Count >= screenMax)
						break;
				}
				prev = s.Bounds.X;
			}
			screen = (Screen[])tmpT.ToArray(typeof(Screen));
		}
		//-------------------------------------
		/// ñ⁄Ç≈å©Ç¶ÇÈílÇÇ†ÇÁÇ©ÇﬁÇﬂcorrectÇ∑ÇÈÅB
		//-------------------------------------
		public void correctScreen()
		{
			if (screenProjector < 1)				screenProjector = 1;
			if (screenProjector > screen.Length)	screenProjector = screen.Length;
			if (screenReport < 1)					screenReport = 1;
			if (screenReport > screen.Length)		screenReport = screen.Length;
			if (screenSearch < 1)					screenSearch = 1;
			if (screenSearch > screen.Length)		screenSearch = screen.Length;
			if (screenFinderPrimary < 1)			screenFinderPrimary = 1;
			if (screenFinderPrimary > screen.Length) screenFinderPrimary = screen.Length;
			if (screenFinderExtendFm < 1)			screenFinderExtendFm = 1;
			if (screenFinderExtendFm > screen.Length) screenFinderExtendFm = screen.Length;
			if (screenFinderExtendTo < 1)			screenFinderExtendTo = 1;
			if (screenFinderExtendTo > screen.Length) screenFinderExtendTo = screen.Length;

			// An extension range that covers the primary finder screen is switched off. With
			// primary 2, Fm 1 and To 3 it turns off, but with primary 1, Fm 2 and To 3 it stays
			// on.
			if (screenFinderExtendUse)
				if (screenFinderExtendFm <= screenFinderPrimary && screenFinderExtendTo >= screenFinderPrimary)
					screenFinderExtendUse = false;
		}
		//-------------------------------------
		/// ãêÇ…Ç≥Ç‹Ç¡ÇƒÇ¢ÇÈÉtÉåÅ[ÉÄÇÃãÊï™ÇØÇåüç∏Ç∑ÇÈÅB
		//-------------------------------------
		private int GetDifferentSizeScreen()
		{
			// Counts the distinct pixel areas; for example, 1920x1080, 1920x1080 and 1280x1024
			// give 2.
			ArrayList tmp = new ArrayList();
			for (int no=0; no<screen.Length; no++)
			{
				int size = screen[no].Bounds.Width * screen[no].Bounds.Height;
				bool find = false;

				for (int i=0; i<tmp.Count; i++)
					if ((int)tmp[i] == size)
					{
						find = true;
						break;
					}
				
				if(!find)
					tmp.Add(size);
			}
			return tmp.Count;

		}
		//-------------------------------------
		/// îƒå¿ÇÆÇÁÇ∑ÇÀ
		//-------------------------------------
		private int GetSameSizeScreen(int no)
		{
			int cnt = 0;

			// Converts the 1-based number to an index, then counts how many monitors from there
			// rightward have the same area, stopping at the first that differs. For areas A,B,B,C
			// and no=2 the result is 2.
			no--;
			int size = screen[no].Bounds.Width * screen[no].Bounds.Height;

			for (int i=no; i<screen.Length; i++)
			{
				int now = screen[i].Bounds.Width * screen[i].Bounds.Height;
				if (now != size)
					break;

				cnt++;
			}
			return cnt;
		}
		//-------------------------------------
		/// 最小
		//-------------------------------------
		private int GetSmallSizeScreen()
		{
			int now = int.MaxValue;
			int pos = 0;

			for (int i=0; i<screen.Length; i++)
			{
				int size = screen[i].Bounds.Width * screen[i].Bounds.Height;
				// Because the test is strict, the leftmost of several equally small monitors wins;
				// the result is 1-based.
				if (now > size)
				{
					now = size;
					pos = i;
				}
			}
			return pos+1;
		}
		//-------------------------------------
		/// 最大
		//-------------------------------------
		private int GetLargeSizeScreen()
		{
			int now = int.MinValue;
			int pos = 0;

			for (int i=0; i<screen.Length; i++)
			{
				int size = screen[i].Bounds.Width * screen[i].Bounds.Height;
				// Because the test is strict, the leftmost of several equally large monitors wins;
				// the result is 1-based.
				if (now < size)
				{
					now = size;
					pos = i;
				}
			}
			return pos+1;
		}
		//-------------------------------------
		/// Auto
		//-------------------------------------
		public void autoScreen()
		{
			if (screen.Length == 1)
			{
				screenProjector			= 1;
				screenReport			= 1;
				screenSearch			= 1;
				screenFinderPrimary		= 1;
				screenFinderExtendUse	= false;
				screenFinderExtendFm		= 1;
				screenFinderExtendTo		= 1;
				return;
			}

			int sizeCount = GetDifferentSizeScreen();

			//éùÇƒÇÈÇ‡ÇÃÇ™âœÇÁÇ»ÇÊÇ§ÇæÇÕ
			if (sizeCount == 1)
			{
				screenProjector			= 1;
				screenReport			= 1;
				screenSearch			= 1;
				screenFinderPrimary		= 1;
				// When every monitor has the same area and there are three or more, the finder
				// spreads over screens 2 to last; with two monitors the extension is off.
				if (screen.Length > 2)
				{
					screenFinderExtendUse	= true;			//Aクラス以上有効
					screenFinderExtendFm	= 2;				//第二
					screenFinderExtendTo	= screen.Length;		//次書きまで
				}
				else
				{
					screenFinderExtendUse	= false;
				}
			}
			//íÜç¨í[Ç™ë∂ç›Ç∑ÇÈ
			else
			{
				int sml = GetSmallSizeScreen();
				int lrg = GetLargeSizeScreen();
				// With mixed sizes, report and projector go to the smallest monitor and search and
				// finder to the largest. Equal-area neighbours to the right of the largest become
				// the extension: for areas small, large, large, large this gives sml 1, lrg 2, cnt
				// 3 and an extension of 3..4.
				int cnt = GetSameSizeScreen(lrg);

				screenReport		= sml;
				screenSearch		= lrg;
				screenFinderPrimary = lrg;
				screenProjector		= sml;
				if (cnt > 1)
				{
					screenFinderExtendUse	= true;
					screenFinderExtendFm	= lrg+1;				//第二
					screenFinderExtendTo	= lrg + (cnt-1);		//次書きまで
				}
				else
				{
					screenFinderExtendUse	= false;
				}
			}
		}
		/// <summary>
		/// Writes the fields exactly as they are, without clamping, using the attribute names that
		/// Load reads.
		/// </summary>
		public void Save()
		{
			XmlDocument xmldoc=new XmlDocument();
			XmlDeclaration xmldecl;
			xmldecl=xmldoc.CreateXmlDeclaration("1.0","UTF-8",null);
			xmldoc.AppendChild(xmldecl);

			XmlElement root=xmldoc.CreateElement("root");
			xmldoc.AppendChild(root);

			XmlElement Element = xmldoc.CreateElement("screen");
			Element.SetAttribute("Projector", screenProjector.ToString());
			Element.SetAttribute("Report", screenReport.ToString());
			Element.SetAttribute("Search", screenSearch.ToString());
			Element.SetAttribute("FinderPrimary", screenFinderPrimary.ToString());
			Element.SetAttribute("FinderExtendUse", screenFinderExtendUse ? "true":"false");
			Element.SetAttribute("FinderExtendFm", screenFinderExtendFm.ToString());
			Element.SetAttribute("FinderExtendTO", screenFinderExtendTo.ToString());
			Element.SetAttribute("screenAuto", screenAuto ? "true":"false");
			root.AppendChild(Element);

			System.IO.MemoryStream stm = new System.IO.MemoryStream();
			xmldoc.Save(stm);
			byte[] xmldat = stm.ToArray();

			RemoteClient rc = new RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);
			rc.SaveSystemFile(GetXmlFileName(), xmldat);
			stm.Dispose(); stm = null;
		}
		//-------------------------------------
		/// 順番 Monitor
		//-------------------------------------
		public class MonitorComp:IComparer
		{
			public int Compare(Object x, Object y)
			{
				Screen xx = (Screen)x;
				Screen yy = (Screen)y;

				// The result is negative when x lies left of y, which gives an ascending order by
				// left edge.
				return xx.Bounds.X - yy.Bounds.X;
			}
		}
	}
}
