/*
 * Keeps one workstation's window and panel layout settings in public fields and moves them to and
 * from an XML file named after the host, through RemoteClient's LoadSystemFile and SaveSystemFile.
 * The constructor fixes HostName first, because GetXmlFileName builds the path from it, and then
 * calls Load. Load walks the root's child elements and copies the attributes of Finder,
 * DcmFilmEdit, SaveAs, ExportCD and Search into the matching fields. Save rebuilds the same five
 * elements from the fields and sends the bytes back. In CD viewer mode Save returns at once, so
 * field changes are not stored.
 */
namespace Mivotix
{
public class CfgClientGui: CfgBase {

	//==========================================================
	// XMLにデータ出力する。
	// クライアントの対応するデータはローカルファイルから取得する。
	// 二重取得は無視する。
	//==========================================================
	private GlobalInfo globalInfo;
	/// <summary>
	/// Each initializer is the value a field keeps when the file is missing or empty, or when the
	/// file has no element for that field.
	/// </summary>
	public bool IsProjector				= false;
	public bool Infomation				= false;
	public int InfomationWidth			= 260;
	public int InfoMonitorHeight		= 100;
	public int InfoPatientHeight		= 100;
	public int InfoStudyListHeight		= 100;
	public int InfoSeriesListHeight		= 100;
	public int InfoFilmListHeight		= 100;
	public bool InfoMonitorHide			= false;
	public bool InfoPatientHide			= false;
	public bool InfoStudyListHide		= false;
	public bool InfoSeriesListHide		= false;
	public bool InfoFilmListHide		= false;
	public int  ViewMode				= 0;
	/// <summary>
	/// Neither Load nor Save reads or writes IsSliceLine, so it keeps this initializer unless other
	/// code sets it.
	/// </summary>
	public bool IsSliceLine				= true;
	public bool IsScout					= false;
	public int ToolButtonSize 			= 32;

	public int DcmFilmEditX				= 0;
	public int DcmFilmEditY				= 0;
	public int DcmFilmEditW				= 500;
	public int DcmFilmEditH				= 500;
	public bool DcmFilmEditMax			= false;
	public string DcmFilmEditSplit      = "3x4";
	public int SaveAsKind				= 0;
	public string SaveAsPath			= "";
	public int  SaveAsQuality			= 75;
	public bool SaveAsAnnotation		= false;
	public bool SaveAsShape				= false;
	public float SaveAsZoom				= 1;

	public string ExportCDPath			= "";
	public string HostName				= "";
	public bool BtnLaunch_1				= false;
	public bool BtnLaunch_2				= true;
	public bool BtnLaunch_3				= false;
	public bool BtnLaunch_4				= false;
	public bool BtnLaunch_5				= false;
	public float WorkListWidth			= 25;
	public int SeriesListHeight			= 260;
	public bool SeriesList				= false;
	public int DefaultTab 				= 0;


	/// <summary>
	/// Load reports its failures in a message box instead of throwing, so construction completes
	/// even when the file can't be read.
	/// </summary>
	public CfgClientGui(GlobalInfo globalInfo){
		this.globalInfo =  globalInfo;
		if(this.globalInfo.IsCDViewer){
			this.HostName = "CDViewer";
		}
		else{
			// The local machine name is used, so each workstation reads and writes its own file.
			this.HostName = System.Net.Dns.GetHostName();
		}
		Load();
	}
	private string GetXmlFileName(){
		// The path is relative and uses backslashes. For a host named PC1 it is
		// ..\etc\client\PC1_gui.xml, and in CD viewer mode it is ..\etc\client\CDViewer_gui.xml.
		return "..\\etc\\client\\" + this.HostName + "_gui.xml";
	}
	public void Load()
	{
		try{
			// A new RemoteClient is built on every call from globalInfo.SqlConnect and
			// UseRemoting, and the file's bytes come from its LoadSystemFile.
			Mivotix.Remoting.RemoteClient client= new Mivotix.Remoting.RemoteClient(globalInfo.SqlConnect ,globalInfo.UseRemoting);
			byte[] b = client.LoadSystemFile(GetXmlFileName());

			// With no data the fields keep their current values, which are the initializers when
			// Load is called from the constructor.
			if(b == null || b.Length == 0){
				return ;
			}
     		System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
     		System.IO.MemoryStream ms = new System.IO.MemoryStream(b);
			doc.Load(ms);

			System.Xml.XmlNode root = doc.DocumentElement;
			// Each child is tested against every element name. An unknown element is skipped, and
			// if a name appears twice, the values read from the later element are the ones kept.
			foreach(System.Xml.XmlNode child in root.ChildNodes)
			{
				if(child.Name.Equals("Finder")){
					// Each read passes the field's current value as the default argument to the
					// base class getter.
					this.IsProjector           = GetBool(child ,"IsProjector"          ,this.IsProjector);
					this.Infomation            = GetBool(child ,"Infomation"           ,this.Infomation);
					this.InfomationWidth       = GetInt( child ,"InfomationWidth"      ,this.InfomationWidth);
					this.InfoMonitorHeight     = GetInt( child ,"InfoMonitorHeight"    ,this.InfoMonitorHeight);
					this.InfoPatientHeight     = GetInt( child ,"InfoPatientHeight"    ,this.InfoPatientHeight);
					this.InfoStudyListHeight   = GetInt( child ,"InfoStudyListHeight"  ,this.InfoStudyListHeight);
					this.InfoSeriesListHeight  = GetInt( child ,"InfoSeriesListHeight" ,this.InfoSeriesListHeight);
					this.InfoFilmListHeight    = GetInt( child ,"InfoFilmListHeight"   ,this.InfoFilmListHeight);
					this.InfoMonitorHide       = GetBool(child ,"InfoMonitorHide"      ,this.InfoMonitorHide);
					this.InfoPatientHide       = GetBool(child ,"InfoPatientHide"      ,this.InfoPatientHide);
					this.InfoStudyListHide     = GetBool(child ,"InfoStudyListHide"    ,this.InfoStudyListHide);
					this.InfoSeriesListHide    = GetBool(child ,"InfoSeriesListHide"   ,this.InfoSeriesListHide);
					this.InfoFilmListHide      = GetBool(child ,"InfoFilmListHide"     ,this.InfoFilmListHide);
					this.ViewMode              = GetInt( child ,"ViewMode"             ,this.ViewMode);
					this.IsScout               = GetBool(child ,"IsScout"              ,this.IsScout);
					this.ToolButtonSize        = GetInt( child ,"ToolButtonSize"       ,this.ToolButtonSize);

				}
				if(child.Name.Equals("DcmFilmEdit")){
					this.DcmFilmEditX          = GetInt( child ,"x"                    ,this.DcmFilmEditX);
					this.DcmFilmEditY          = GetInt( child ,"y"                    ,this.DcmFilmEditY);
					this.DcmFilmEditW          = GetInt( child ,"w"                    ,this.DcmFilmEditW);
					this.DcmFilmEditH          = GetInt( child ,"h"                    ,this.DcmFilmEditH);
					this.DcmFilmEditMax        = GetBool(child ,"Max"                  ,this.DcmFilmEditMax);
					this.DcmFilmEditSplit      = GetString(child ,"Split"              ,this.DcmFilmEditSplit);
				}
				if(child.Name.Equals("SaveAs")){
					this.SaveAsPath            = GetString(child,"path"                ,this.SaveAsPath);
					this.SaveAsKind            = GetInt(child,"kind"                   ,this.SaveAsKind);
					this.SaveAsQuality         = GetInt(child,"quality"                ,this.SaveAsQuality);
					this.SaveAsAnnotation      = GetBool(child,"annotation"            ,this.SaveAsAnnotation);
					this.SaveAsShape           = GetBool(child,"shape"                 ,this.SaveAsShape);
					this.SaveAsZoom            = GetFloat(child,"zoom"                 ,this.SaveAsZoom);
				}
				if(child.Name.Equals("ExportCD")){
					this.ExportCDPath          = GetString(child,"path"                ,this.ExportCDPath);
				}
				if(child.Name.Equals("Search")){
					this.SeriesList            = GetBool(child,"SeriesList"            ,this.SeriesList);
					this.SeriesListHeight      = GetInt(child,"SeriesListHeight"       ,this.SeriesListHeight);
					this.WorkListWidth         = GetFloat(child,"WorkListWidth"        ,this.WorkListWidth);
					// An out-of-range width is replaced by 22, not by the initializer 25. A stored
					// 0 or 2000 becomes 22, while 300 stays.
					if(this.WorkListWidth <= 0 || this.WorkListWidth >1024){
						this.WorkListWidth = 22;
					}
					this.BtnLaunch_1           = GetBool(child,"BtnLaunch_1"           ,this.BtnLaunch_1);
					this.BtnLaunch_2           = GetBool(child,"BtnLaunch_2"           ,this.BtnLaunch_2);
					this.BtnLaunch_3           = GetBool(child,"BtnLaunch_3"           ,this.BtnLaunch_3);
					this.BtnLaunch_4           = GetBool(child,"BtnLaunch_4"           ,this.BtnLaunch_4);
					this.BtnLaunch_5           = GetBool(child,"BtnLaunch_5"           ,this.BtnLaunch_5);
					this.DefaultTab            = GetInt(child,"DefaultTab"             ,this.DefaultTab);
				}
			}
			
		}
		catch(System.Exception e){
			// Any failure, including malformed XML, ends here. The exception text is shown with
			// the file path as caption and Load returns normally. Fields assigned before the
			// failure keep their new values.
			System.Windows.Forms.MessageBox.Show(e.ToString() ,GetXmlFileName() ,
			  System.Windows.Forms.MessageBoxButtons.OK ,System.Windows.Forms.MessageBoxIcon.Error);
		}
	}
	public void Save()
	{
		// CDViewerは設定を保存しない。
		if(this.globalInfo.IsCDViewer){
			return;
		}
		// XMLデータの作成
		System.Xml.XmlDocument doc= new System.Xml.XmlDocument();
		// The declaration is appended before the root element, since XmlDocument requires it to be
		// the document's first node.
		System.Xml.XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
		doc.AppendChild(dec);
		System.Xml.XmlElement root = doc.CreateElement("root");
		doc.AppendChild(root);

		// These attribute names must match the ones Load asks for, or a saved value won't be read
		// back. Booleans are written as lowercase true and false.
		System.Xml.XmlElement child  = doc.CreateElement("Finder");
		child.SetAttribute("IsProjector"        , this.IsProjector			? "true" : "false");
		child.SetAttribute("Infomation"         , this.Infomation			? "true" : "false");
		child.SetAttribute("InfomationWidth"    , this.InfomationWidth		.ToString());
		child.SetAttribute("InfoMonitorHeight"  , this.InfoMonitorHeight	.ToString());
		child.SetAttribute("InfoPatientHeight"  , this.InfoPatientHeight	.ToString());
		child.SetAttribute("InfoStudyListHeight",this.InfoStudyListHeight	.ToString());
		child.SetAttribute("InfoSeriesListHeight",this.InfoSeriesListHeight	.ToString());
		child.SetAttribute("InfoFilmListHeight" , this.InfoFilmListHeight	.ToString());
		child.SetAttribute("InfoMonitorHide"    , this.InfoMonitorHide		? "true" : "false");
		child.SetAttribute("InfoPatientHide"    , this.InfoPatientHide		? "true" : "false");
		child.SetAttribute("InfoStudyListHide"  , this.InfoStudyListHide	? "true" : "false");
		child.SetAttribute("InfoSeriesListHide" , this.InfoSeriesListHide	? "true" : "false");
		child.SetAttribute("InfoFilmListHide"   , this.InfoFilmListHide		? "true" : "false");
		child.SetAttribute("ViewMode"           , this.ViewMode.ToString());
		child.SetAttribute("IsScout"            , this.IsScout				? "true" : "false");
		child.SetAttribute("ToolButtonSize"     , this.ToolButtonSize		.ToString());

		root.AppendChild(child);

		child  = doc.CreateElement("DcmFilmEdit");
		child.SetAttribute("x"                  , this.DcmFilmEditX			.ToString());
		child.SetAttribute("y"                  , this.DcmFilmEditY			.ToString());
		child.SetAttribute("w"                  , this.DcmFilmEditW			.ToString());
		child.SetAttribute("h"                  , this.DcmFilmEditH			.ToString());
		child.SetAttribute("Max"                , this.DcmFilmEditMax		? "true" : "false");
		child.SetAttribute("Split"              , this.DcmFilmEditSplit);

		root.AppendChild(child);


		child  = doc.CreateElement("SaveAs");
		child.SetAttribute("path"               , this.SaveAsPath);
		child.SetAttribute("kind"               , this.SaveAsKind			.ToString());
		child.SetAttribute("quality"            , this.SaveAsQuality		.ToString());
		child.SetAttribute("annotation"         , this.SaveAsAnnotation		? "true" : "false");
		child.SetAttribute("shape"              , this.SaveAsShape			? "true" : "false");
		// float.ToString uses the current culture, so the decimal separator written for zoom and
		// WorkListWidth follows the machine's number settings.
		child.SetAttribute("zoom"               , this.SaveAsZoom			.ToString());

		root.AppendChild(child);


		child  = doc.CreateElement("ExportCD");
		child.SetAttribute("path"               , this.ExportCDPath);

		root.AppendChild(child);

		child  = doc.CreateElement("Search");
		child.SetAttribute("SeriesList"         , this.SeriesList			? "true" : "false");
		child.SetAttribute("SeriesListHeight"   , this.SeriesListHeight		.ToString());
		child.SetAttribute("WorkListWidth"      , this.WorkListWidth		.ToString());
		// The Search element writes its launch buttons and default tab through the base class
		// PutBool and PutInt helpers, while the other elements here call SetAttribute directly.
		PutBool(child , "BtnLaunch_1"           , this.BtnLaunch_1);
		PutBool(child , "BtnLaunch_2"           , this.BtnLaunch_2);
		PutBool(child , "BtnLaunch_3"           , this.BtnLaunch_3);
		PutBool(child , "BtnLaunch_4"           , this.BtnLaunch_4);
		PutBool(child , "BtnLaunch_5"           , this.BtnLaunch_5);
		PutInt( child , "DefaultTab"            , this.DefaultTab);

		root.AppendChild(child);
	
		// XML文書をメモリー上に出力する。
		System.IO.MemoryStream ms = new System.IO.MemoryStream();
       	doc.Save(ms);

		byte[] b = ms.ToArray();

		// Save has no catch, unlike Load, so an exception from building or sending the file
		// reaches the caller, and Dispose below is then skipped.
		Mivotix.Remoting.RemoteClient client= new Mivotix.Remoting.RemoteClient(globalInfo.SqlConnect ,globalInfo.UseRemoting);
		client.SaveSystemFile(GetXmlFileName(), b);
		ms.Dispose();
		ms = null;
	}
}
}
