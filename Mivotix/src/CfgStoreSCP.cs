/*
 * Holds the store-server entries as an array of CfgStoreSCPItem and moves it to and from one fixed
 * XML path through RemoteClient. Load gathers every item element under each Server element into
 * serverArray, then replaces items in one step. Save writes items back as a single Server element.
 * The constructor calls Load, and unlike the GUI settings the path does not depend on the host or
 * on CD viewer mode.
 */
namespace Mivotix
{
public class CfgStoreSCP: CfgBase {

	//==========================================================
	// XMLにデータ出力する。
	// クライアントの対応するデータはローカルファイルから取得する。
	// 二重取得は無視する。
	//==========================================================
	
	private GlobalInfo globalInfo;
	/// <summary>
	/// items stays empty when the file is missing, empty or unreadable, so Save then writes an
	/// empty Server list.
	/// </summary>
	public CfgStoreSCPItem[]	items = new CfgStoreSCPItem[0];
	/// <summary>
	/// serverArray is cleared at the start of each Load.
	/// </summary>
	System.Collections.ArrayList serverArray = new System.Collections.ArrayList();
	public CfgStoreSCP(GlobalInfo globalInfo){
		this.globalInfo =  globalInfo;
		Load();
	}
	private string GetXmlFileName(){
		return "../etc/CfgStoreSCP.xml";
	}
	public void Load()
	{
		// Clearing first keeps entries from an earlier Load out of this one.
		serverArray.Clear();
		try{
			Mivotix.Remoting.RemoteClient client= new Mivotix.Remoting.RemoteClient(globalInfo.SqlConnect ,globalInfo.UseRemoting);
			byte[] b = client.LoadSystemFile(GetXmlFileName());

			// Returning here leaves items as it was, which is an empty array on the first call.
			if(b == null || b.Length == 0){
				return ;
			}
     		System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
     		System.IO.MemoryStream ms = new System.IO.MemoryStream(b);
			doc.Load(ms);

			System.Xml.XmlNode root = doc.DocumentElement;
			foreach(System.Xml.XmlNode child in root.ChildNodes)
			{
				if(child.Name.Equals("Server")){
					// Items from several Server elements are all collected, and child nodes not
					// named item are skipped.
					foreach(System.Xml.XmlNode server in child.ChildNodes){
						if(server.Name.Equals("item")){
							CfgStoreSCPItem i = new CfgStoreSCPItem();
							// Missing attributes fall back to an empty string or 0 here, not to
							// the CfgStoreSCPItem initializers such as port 104.
							i.ID          = GetString(server ,"name"          ,"");
							i.CalledAET   = GetString(server ,"CalledAET"     ,"");
							i.CallingAET  = GetString(server ,"CallingAET"    ,"");
							i.Host        = GetString(server ,"Host"          ,"");
							i.Port        = GetInt(   server ,"Port"          , 0);
							i.MaxPduLength= GetInt(   server ,"MaxPduLength"  , 0);
							serverArray.Add(i);
						}
					}
				}
			}
			// items is replaced only after the whole loop completes, so a parse failure leaves the
			// previous array in place.
			items = (CfgStoreSCPItem[])serverArray.ToArray(typeof(CfgStoreSCPItem));
		}
		catch(System.Exception e){
			System.Windows.Forms.MessageBox.Show(e.ToString() ,GetXmlFileName() ,
			  System.Windows.Forms.MessageBoxButtons.OK ,System.Windows.Forms.MessageBoxIcon.Error);
		}
	}
	public void Save()
	{
		// XMLデータの作成
		System.Xml.XmlDocument doc= new System.Xml.XmlDocument();
		System.Xml.XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
		doc.AppendChild(dec);
		System.Xml.XmlElement root = doc.CreateElement("root");
		doc.AppendChild(root);

		System.Xml.XmlElement child  = doc.CreateElement("Server");

		// Each entry becomes one item element in array order, with Port and MaxPduLength written
		// as decimal text.
		for(int i=0; i < items.Length; i++){
			CfgStoreSCPItem itm = items[i];
			System.Xml.XmlElement elm  = doc.CreateElement("item");
			elm.SetAttribute("name"        ,itm.ID);
			elm.SetAttribute("CalledAET"   ,itm.CalledAET);
			elm.SetAttribute("CallingAET"  ,itm.CallingAET);
			elm.SetAttribute("Host"        ,itm.Host);
			elm.SetAttribute("Port"        ,itm.Port.ToString());
			elm.SetAttribute("MaxPduLength",itm.MaxPduLength.ToString());
			child.AppendChild(elm);
		}
		root.AppendChild(child);

		// XML文書をメモリー上に出力する。
		System.IO.MemoryStream ms = new System.IO.MemoryStream();
       	doc.Save(ms);

		byte[] b = ms.ToArray();

		Mivotix.Remoting.RemoteClient client= new Mivotix.Remoting.RemoteClient(globalInfo.SqlConnect ,globalInfo.UseRemoting);
		client.SaveSystemFile(GetXmlFileName(), b);

		ms.Dispose();
		ms = null;
	}
}

#region サーバー情報
// サーバー情報
public class CfgStoreSCPItem: System.ICloneable {
	public string ID = "新規";
	public string Host = "0.0.0.0";
	public int Port = 104;
	public string CalledAET = "<any>";
	public string CallingAET = "<any>";
	public int MaxPduLength = 16352;

	public override string ToString()
	{
		return ID;
	}

	/// <summary>
	/// MemberwiseClone copies every field, and since they are strings and ints, editing the clone's
	/// fields leaves the original unchanged.
	/// </summary>
	public object Clone()
	{
		return this.MemberwiseClone();
	}

}
#endregion

}
