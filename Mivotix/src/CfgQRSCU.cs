/*
 * Holds the list of query/retrieve server entries kept in one shared XML file that is read and
 * written through RemoteClient. Load rebuilds serverInfo from each item element under a Server
 * element, then appends one built-in entry whose Protocol is "LOCAL", and publishes the list as
 * the items array. Save writes every items entry except LOCAL ones, so the built-in entry is never
 * stored and Load adds it back. QRSCUInfo is the per-server record, and its field initializers
 * supply the defaults for many missing attributes.
 */
using System;
using System.Xml;

namespace Mivotix
{
    public class CfgQRSCU:CfgBase
    {
		/// <summary>
		/// These are values for QRSCUInfo.PACSTYPE, which Load and Save map to the "SCPTYPE"
		/// attribute.
		/// </summary>
		public static int PACSTYPE_SECTRA		= 0;
		public static int PACSTYPE_EXCELELA	= 1 ;
		public static int PACSTYPE_SYNAPSE	= 2 ;

		private GlobalInfo globalInfo;
		public QRSCUInfo[] items;

		/// <summary>
		/// A working list that Load clears and refills; items is the array built from it at the end
		/// of Load, and Save writes from items rather than from this list.
		/// </summary>
		private System.Collections.ArrayList serverInfo = new System.Collections.ArrayList();

		public CfgQRSCU(GlobalInfo globalInfo)
		{
			this.globalInfo = globalInfo;
			Load();
		}
		///------------------------------------
		/// xml íIÖîÉAÉNÉZÉXä÷êî
		///------------------------------------
		private string GetXmlFileName()
		{
			// A fixed path, so every client shares this file, unlike the per-host client option
			// files.
			return "../etc/CfgQRSCU.xml";
		}
		///------------------------------------
		/// xml 上書きする
		///------------------------------------
		public void Load()
		{
			QRSCUInfo q;
			serverInfo.Clear();
			try
			{
				Remoting.RemoteClient rc = new Remoting.RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);
				byte[] xmldat = rc.LoadSystemFile(GetXmlFileName());
				// A missing or empty file yields a list holding only the built-in LOCAL entry.
				if (xmldat == null || xmldat.Length == 0)
				{
					q = new QRSCUInfo();
					q.Protocol = "LOCAL";
					q.name = "PRISM PACS";
					serverInfo.Add(q);

					items = (QRSCUInfo[])serverInfo.ToArray(typeof(QRSCUInfo));
				
					return;
				}
				XmlDocument xmldoc=new XmlDocument();
				xmldoc.XmlResolver = null;
				System.IO.MemoryStream stm = new System.IO.MemoryStream(xmldat);
				xmldoc.Load(stm);
				XmlNode xmlRoot=xmldoc.DocumentElement;

				// Only item elements nested under a Server element become entries; items under
				// several Server elements are all read, in document order.
				foreach(XmlNode mxml in xmlRoot.ChildNodes)
				{
					if (mxml.Name.Equals("Server"))
					{
						foreach(XmlNode xml in mxml.ChildNodes)
						{
							if (xml.Name.Equals("item"))
							{

								q = new QRSCUInfo();
								// Many fallbacks come from a fresh QRSCUInfo's initializers, but
								// the Fetch, Past and MoveDest strings and ints, and the
								// intervals, use fixed fallbacks instead; for example, a missing
								// IntervalQuery gives 10, not the initializer's 30.
								q.name					= GetString(xml,"name"					,q.name);

								q.PACSTYPE				= GetInt   (xml,"SCPTYPE"				,q.PACSTYPE);
								q.Host					= GetString(xml,"Host"					,q.Host);
								q.Port					= GetInt   (xml,"Port"					,q.Port);
								q.CalledAET				= GetString(xml,"CalledAET"				,q.CalledAET);
								q.CallingAET			= GetString(xml,"CallingAET"			,q.CallingAET);
								q.MaxPduLength			= GetInt   (xml,"MaxPduLength"			,q.MaxPduLength);

								q.MoveDestAE			= GetString(xml,"MoveDestAE"			,"");
								q.MoveDestHost			= GetString(xml,"MoveDestHost"			,"");
								q.MoveDestPort			= GetInt   (xml,"MoveDestPort"			,q.MoveDestPort);

								q.FetchMode				= GetInt   (xml,"FetchMode"				,0);
								q.FetchDivide			= GetInt   (xml,"FetchDivide"			,0);
								q.FetchTime				= GetInt   (xml,"FetchTime"				,0);
								q.FetchFrom				= GetString(xml,"FetchFrom"				,"");
								q.FetchTo				= GetString(xml,"FetchTo"				,"");
								// Schedules are stored comma-joined, and Split restores the array;
								// a missing attribute gives an array holding one empty string
								// rather than the default schedule.
								q.FetchSchdule			= GetString(xml,"FetchSchdule"			,"").Split(',');
								q.FetchData				= GetInt   (xml,"FetchData"				,0);

								q.PastMode				= GetInt   (xml,"PastMode"				,0);
								q.PastDivide			= GetInt   (xml,"PastDivide"			,0);
								q.PastTime				= GetInt   (xml,"PastTime"				,0);
								q.PastFrom				= GetString(xml,"PastFrom"				,"");
								q.PastTo				= GetString(xml,"PastTo"				,"");
								q.PastSchdule			= GetString(xml,"PastSchdule"			,"").Split(',');
								q.PastData				= GetInt   (xml,"PastData"				,0);

								q.IntervalQuery			= GetInt   (xml,"IntervalQuery"			,10);
								q.IntervalRetrieve		= GetInt   (xml,"IntervalRetrieve"		,10);

								serverInfo.Add(q);
							}
						}
					}
				}
			}
			catch(Exception ee)
			{
				// Errors are shown and then swallowed; entries parsed before the failure stay in
				// the list, followed by the LOCAL entry.
				System.Windows.Forms.MessageBox.Show(ee.ToString(), GetXmlFileName(),
					System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
			}

			q = new QRSCUInfo();
			q.Protocol = "LOCAL";
			q.name = "PRISM PACS";
			serverInfo.Add(q);

			items = (QRSCUInfo[])serverInfo.ToArray(typeof(QRSCUInfo));
		}
		///------------------------------------
		/// xml 上書きする。
		///------------------------------------
		public void Save()
		{
			XmlElement xmlServer;
			XmlElement xmlServerItem;

			XmlDocument xmldoc=new XmlDocument();
			xmldoc.PreserveWhitespace=false;
			XmlDeclaration xmldecl;
			xmldecl=xmldoc.CreateXmlDeclaration("1.0","UTF-8",null);
			xmldoc.AppendChild(xmldecl);

			XmlElement root=xmldoc.CreateElement("root");
			xmldoc.AppendChild(root);

			xmlServer = xmldoc.CreateElement("Server");
			for (int no = 0; no<items.Length; no++)
			{
				// Skipping LOCAL entries keeps the built-in entry out of the file, since Load
				// always adds it back.
				if( !items[no].Protocol.Equals("LOCAL") )
				{
					xmlServerItem = xmldoc.CreateElement("item");
					xmlServerItem.SetAttribute("name"				,items[no].name);

					xmlServerItem.SetAttribute("SCPTYPE"			,items[no].PACSTYPE.ToString());
					xmlServerItem.SetAttribute("Host"				,items[no].Host);
					xmlServerItem.SetAttribute("Port"				,items[no].Port.ToString());
					xmlServerItem.SetAttribute("CalledAET"			,items[no].CalledAET);
					xmlServerItem.SetAttribute("CallingAET"			,items[no].CallingAET);
					xmlServerItem.SetAttribute("MaxPduLength"		,items[no].MaxPduLength.ToString());

					xmlServerItem.SetAttribute("MoveDestAE"			,items[no].MoveDestAE);
					xmlServerItem.SetAttribute("MoveDestHost"		,items[no].MoveDestHost);
					xmlServerItem.SetAttribute("MoveDestPort"		,items[no].MoveDestPort.ToString());

					xmlServerItem.SetAttribute("FetchMode"			,items[no].FetchMode.ToString());
					xmlServerItem.SetAttribute("FetchDivide"		,items[no].FetchDivide.ToString());
					xmlServerItem.SetAttribute("FetchTime"			,items[no].FetchTime.ToString());
					xmlServerItem.SetAttribute("FetchFrom"			,items[no].FetchFrom);
					xmlServerItem.SetAttribute("FetchTo"			,items[no].FetchTo);
					// Entries are joined with commas and Load splits on commas, so a schedule
					// entry must not contain a comma.
					xmlServerItem.SetAttribute("FetchSchdule"		,string.Join(",", items[no].FetchSchdule));
					xmlServerItem.SetAttribute("FetchData"			,items[no].FetchData.ToString());

					xmlServerItem.SetAttribute("PastMode"			,items[no].PastMode.ToString());
					xmlServerItem.SetAttribute("PastDivide"			,items[no].PastDivide.ToString());
					xmlServerItem.SetAttribute("PastTime"			,items[no].PastTime.ToString());
					xmlServerItem.SetAttribute("PastFrom"			,items[no].PastFrom);
					xmlServerItem.SetAttribute("PastTo"				,items[no].PastTo);
					xmlServerItem.SetAttribute("PastSchdule"		,string.Join(",", items[no].PastSchdule));
					xmlServerItem.SetAttribute("PastData"			,items[no].PastData.ToString());

					xmlServerItem.SetAttribute("IntervalQuery"		,items[no].IntervalQuery.ToString());
					xmlServerItem.SetAttribute("IntervalRetrieve"	,items[no].IntervalRetrieve.ToString());

					xmlServer.AppendChild(xmlServerItem);
				}
			}
			root.AppendChild(xmlServer);

			System.IO.MemoryStream stm = new System.IO.MemoryStream();
			xmldoc.Save(stm);
			byte[] xmldat = stm.ToArray();

			Remoting.RemoteClient rc = new Remoting.RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);
			rc.SaveSystemFile(GetXmlFileName(), xmldat);
			stm.Dispose(); stm = null;
		}
    }
	//--------------------------------------------------------------
	/// <summary>
	/// PASC àÍóÁÉNÉâÉX
	/// </summary>
	//--------------------------------------------------------------
	public class QRSCUInfo : System.ICloneable
	{
		public int PACSTYPE;		//SECTRA EXCELELAS SYNAPSE

		public int FetchMode;		//è„éË
		public int PastMode;		//è„éË

		public QRSCUInfo()
		{
		}
		//----------------------------------------------------------
		/// <summary>
		/// PACSラベル
		/// </summary>
		//----------------------------------------------------------
		public override string ToString()
		{
			// The entry's display text is its name.
			return name;
		}
		//----------------------------------------------------------
		/// <summary>
		/// PACSクローン
		/// </summary>
		//----------------------------------------------------------
		public object Clone() 
		{
			// The copy is shallow: FetchSchdule and PastSchdule arrays are shared with the
			// original, so changing an element shows in both copies, while assigning a new array
			// does not.
			return MemberwiseClone();
		}
		/// <summary>
		/// Only the value "LOCAL" is treated specially in this code: it marks the built-in entry
		/// that Save skips.
		/// </summary>
		public string Protocol		= "DICOM";

		//Client
		public string name			= "新規";					//Ç±ÇÃserveräOïîÇ©ÇÁÇÃå©Ç¶é°Çƒ
		public string Host			= "192.168.40.48";
		public int Port				= 7840;
		public string CalledAET		= "DICOM_QR_SCP";
		public string CallingAET	= "QRSCP";
		public int MaxPduLength		= 16352;

		public string MoveDestAE	= "PRISM_QR_SCU";
		public string MoveDestHost	= "0.0.0.0";
		public int MoveDestPort		= 104;

		//fetch mode
		public int FetchDivide		= 1;
		public int FetchTime		= 3;
		public string FetchFrom		= "1999/01/01 01:01:01";
		public string FetchTo		= "2008/12/31 23:59:59";
		public string[] FetchSchdule= new string[]{"00:00-23:59"};
		public int FetchData		= 1;

		//past mode
		public int PastDivide		= 1;
		public int PastTime			= 3;
		public string PastFrom		= "1999/01/01 01:01:01";
		public string PastTo		= "2008/12/31 23:59:59";
		public string[] PastSchdule	= new string[]{"01:00-03:30","01:00-03:30"};
		public int PastData			= 1;

		//Polling
		public int IntervalQuery	= 30;
		public int IntervalRetrieve	= 30;
	}
}
