/*
 * Loads, looks up and saves per-user viewer display options kept as an XML file that RemoteClient
 * reads and writes. The constructor calls Load, which reads the logged-in user's file, or the
 * default login's file if that one is empty. Load fills the public flags and lists from the
 * Finder, ToolBar, SeriesLayout, ImageLayout, DefaultLayout and Annotation elements. The Find
 * methods search those lists by modality, and the series and image searches first honour an
 * override set through SetLayoutStack or SetLayoutTile. Save writes the same structure back, and
 * SaveAllUser copies one group of settings into every other user's file by switching
 * globalInfo.usersData.LoginID for each user and restoring it in finally.
 */
using System;
using System.Data;
using System.Collections;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using Mivotix.Data.Table;
using Mivotix.Remoting;
using Mivotix.Dicom.Data;

namespace Mivotix {
	/// <summary>
	/// ビューア表示オプションの設定です。
	/// </summary>
	public class CfgFinderOpt : CfgBase {
		
		/// <summary>
		/// Supplies the connection, the remoting flag and both login IDs from which the file names
		/// are built; SaveAllUser changes its LoginID for a while.
		/// </summary>
		private GlobalInfo globalInfo;
		/// <summary>
		/// Stack override for FindSeriesLayoutInfo: it applies only while both Col and Row are
		/// nonzero, so a 0 in either disables it.
		/// </summary>
		private int LayoutStackCol = 0;
		private int LayoutStackRow = 0;
		/// <summary>
		/// Tile override for FindImageLayoutInfo, with the same rule that both values must be
		/// nonzero.
		/// </summary>
		private int LayoutTileCol = 0;
		private int LayoutTileRow = 0;
		/// <summary>
		/// Set only by Load's catch block; SaveAllUser reads it so it does not save a file that was
		/// only partly read.
		/// </summary>
		private bool loadFailed = false;
		/// <summary>
		/// These defaults remain only when no file is loaded or no Finder element exists; for
		/// TitleBar and MenuBar, Load passes false rather than the current value as the GetBool
		/// fallback.
		/// </summary>
		public bool TitleBar = true;
		public bool MenuBar = true;
		/// <summary>
		/// Load appends one entry per recognised element in document order, and Save writes the
		/// entries back in list order.
		/// </summary>
		public ArrayList ToolBarInfo = new ArrayList();
		public ArrayList SeriesLayoutInfo = new ArrayList();
		public ArrayList ImageLayoutInfo = new ArrayList();
		public ArrayList DefaultLayoutInfo = new ArrayList();
		/// <summary>
		/// Holds one AnnotationInfo per Annotation element; FindAnnotationInfo returns the first
		/// one whose modality matches.
		/// </summary>
		public ArrayList annotationInfo = new ArrayList();
		/// <summary>
		/// For the three mouse strings, Load passes the current value as the fallback, so these
		/// defaults survive when an attribute is absent.
		/// </summary>
		public string MouseRightFunc = "PAN";
		public string MouseMiddleFunc = "ZOOM";
		public string MouseRightLeftFunc = "WWWL";
		public bool AutoFocus = true;				
		public bool DefaultSync = true;				
		
		/// <summary>
		/// CfgFinderOpt のコンストラクタです。
		/// </summary>
		public CfgFinderOpt(GlobalInfo globalInfo) {
			// globalInfo must be assigned before Load runs, because Load builds both the client
			// and the file names from it.
			this.globalInfo = globalInfo;
			Load();
			return;
		}
		/// <summary>
		/// Passing 0 for either argument turns the stack override off, and FindSeriesLayoutInfo
		/// then searches SeriesLayoutInfo again.
		/// </summary>
		public void SetLayoutStack(int col,int row) {
			this.LayoutStackCol = col;
			this.LayoutStackRow = row;
		}
		public void SetLayoutTile(int col,int row) {
			this.LayoutTileCol = col;
			this.LayoutTileRow = row;
		}
		
		/// <summary>
		/// Returns the series grid for a modality and series count; for example, an entry with
		/// Col=2, Row=3 and a wider-than-tall area w=1920, h=1080 comes back as Col=3, Row=2;
		/// returns null when no entry matches.
		/// </summary>
		public LayoutInfo FindSeriesLayoutInfo(int w, int h,string modality,int SeNum) {
			int i;
			LayoutInfo info;
			// The override is checked first and returns a new LayoutInfo with only Col and Row
			// set, so callers cannot rely on its Modality or range fields.
			if(this.LayoutStackCol != 0 && this.LayoutStackRow != 0) {
				info = new LayoutInfo();
				info.Col = this.LayoutStackCol;
				info.Row = this.LayoutStackRow;
				return info;
			}
			// The first match wins, so narrower NumFm–NumTo ranges must appear earlier in the file
			// than broad ones for the same modality.
			for (i=0; i<SeriesLayoutInfo.Count; ++i) {
				info = (LayoutInfo)SeriesLayoutInfo[i];
				if (info.Modality.Equals(modality)) {
					// A bound of 0 is open: for NumFm=5 and NumTo=0, any SeNum of 5 or more
					// matches.
					if (info.NumFm == 0 ||info.NumFm <= SeNum) {
						if (info.NumTo == 0 ||info.NumTo >= SeNum) {
							// Orientation: a wide area gets Col >= Row, a tall area gets Col <=
							// Row, and a square area (w == h) keeps the grid as stored.
							if (w > h) {
								if (info.Col < info.Row) {
									int tmp = info.Col;
									info.Col = info.Row;
									info.Row = tmp;
								}
							} else if (w < h) {
								if (info.Col > info.Row) {
									int tmp = info.Col;
									info.Col = info.Row;
									info.Row = tmp;
								}
							}
							return info;
						}
					}
				}
			}
			return null;
		}
		
		/// <summary>
		/// Same search as FindSeriesLayoutInfo, but it uses the tile override, the ImageLayoutInfo
		/// list and the image count ImNum.
		/// </summary>
		public LayoutInfo FindImageLayoutInfo(int w, int h, string modality,int ImNum) {
			int i;
			LayoutInfo info;
			if(this.LayoutTileCol != 0 && this.LayoutTileRow != 0) {
				info = new LayoutInfo();
				info.Col = this.LayoutTileCol;
				info.Row = this.LayoutTileRow;
				return info;
			}
			for (i=0; i<ImageLayoutInfo.Count; ++i) {
				info = (LayoutInfo)ImageLayoutInfo[i];
				if (info.Modality.Equals(modality)) {
					if (info.NumFm == 0 ||info.NumFm <= ImNum) {
						if (info.NumTo == 0 ||info.NumTo >= ImNum) {
							if (w > h) {
								if (info.Col < info.Row) {
									int tmp = info.Col;
									info.Col = info.Row;
									info.Row = tmp;
								}
							} else if (w < h) {
								if (info.Col > info.Row) {
									int tmp = info.Col;
									info.Col = info.Row;
									info.Row = tmp;
								}
							}
							return info;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first DefaultLayoutInfo entry whose modality matches, with no range or
		/// orientation check, or null when none matches.
		/// </summary>
		public LayoutDefaultInfo FindDefaultLayoutInfo(string modality) {
			int i;
			LayoutDefaultInfo info;
			for (i=0; i<DefaultLayoutInfo.Count; ++i) {
				info = (LayoutDefaultInfo)DefaultLayoutInfo[i];
				if (info.Modality.Equals(modality)) {
					return info;
				}
			}
			return null;
		}

		/// <summary>
		/// Exact-match search over annotationInfo; the null check guards the public field, which
		/// callers such as SaveAllUser may replace.
		/// </summary>
		public AnnotationInfo FindAnnotationInfo(string modality) {
			int i;
			AnnotationInfo info;
			if(this.annotationInfo == null)
				return null;
			for (i=0; i<annotationInfo.Count; ++i) {
				info = (AnnotationInfo)annotationInfo[i];
				if (info.Modality.Equals(modality)) {
					return info;
				}
			}
			return null;
		}
		
		private string GetXmlFileName() {
			return "..\\etc\\users\\finder_opt_" + globalInfo.usersData.LoginID + ".xml";
		}
		private string GetXmlFileNameDefault() {
			// The default login's file serves as the fallback template when the user's own file is
			// missing or empty.
			return "..\\etc\\users\\finder_opt_" + globalInfo.DefaultLoginID + ".xml";
		}
		
		public void Load() {
			string modality = "";
			try {
				RemoteClient client = new RemoteClient(globalInfo.SqlConnect,globalInfo.UseRemoting);
				// A null or empty result counts as "no file"; if the default file is also empty,
				// Load returns with the field defaults and loadFailed still false.
				byte[] array = client.LoadSystemFile(GetXmlFileName());
				if(array==null||array.Length==0) {
					array = client.LoadSystemFile(GetXmlFileNameDefault());
					if(array==null||array.Length==0) {
						return;
					}
				}
				XmlDocument doc = new XmlDocument();
				//変換用のMemoryStreamオブジェクトを作成
				MemoryStream MS = new MemoryStream( array );
				//指定したストリームからロード
				doc.Load(MS);
				XmlNode root = doc.DocumentElement;
				// Each top-level child is matched against the section names on its own, names that
				// match no section are ignored, and a repeated section appends its entries again.
				foreach (XmlNode node in root.ChildNodes) {
					if (node.Name.Equals("Finder")) {
						TitleBar = GetBool(node, "TitleBar", false);
						MenuBar = GetBool(node, "MenuBar", false);
						MouseRightFunc = GetString(node, "MouseRightFunc", MouseRightFunc);
						MouseMiddleFunc = GetString(node, "MouseMiddleFunc", MouseMiddleFunc);
						MouseRightLeftFunc = GetString(node, "MouseRightLeftFunc", MouseRightLeftFunc);
						AutoFocus = GetBool(node,"AutoFocus",AutoFocus);
						DefaultSync = GetBool(node,"DefaultSync",DefaultSync);
					}
					if (node.Name.Equals("ToolBar")) {
						// Only the button names listed below become ButtonInfo entries; an
						// unlisted element is dropped, so it also disappears from the file on the
						// next Save.
						foreach (XmlNode child in node.ChildNodes) {
							if (child.Name.Equals("BtnClose")) {
								ToolBarInfo.Add(new ButtonInfo("BtnClose", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnInfomation")) {
								ToolBarInfo.Add(new ButtonInfo("BtnInfomation", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnPrint")) {
								ToolBarInfo.Add(new ButtonInfo("BtnPrint", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnReport")) {
								ToolBarInfo.Add(new ButtonInfo("BtnReport", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnCut")) {
								ToolBarInfo.Add(new ButtonInfo("BtnCut", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnDrawing")) {
								ToolBarInfo.Add(new ButtonInfo("BtnDrawing", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnDrawingArrow")) {
								ToolBarInfo.Add(new ButtonInfo("BtnDrawingArrow", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnDrawingText")) {
								ToolBarInfo.Add(new ButtonInfo("BtnDrawingText", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnDrawingCircle")) {
								ToolBarInfo.Add(new ButtonInfo("BtnDrawingCircle", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnDrawingLine")) {
								ToolBarInfo.Add(new ButtonInfo("BtnDrawingLine", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnDrawingSquare")) {
								ToolBarInfo.Add(new ButtonInfo("BtnDrawingSquare", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnDrawingPolygon")) {
								ToolBarInfo.Add(new ButtonInfo("BtnDrawingPolygon", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnMeasureCTR")) {
								ToolBarInfo.Add(new ButtonInfo("BtnMeasureCTR", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnMeasureArea")) {
								ToolBarInfo.Add(new ButtonInfo("BtnMeasureArea", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnMeasureDistance")) {
								ToolBarInfo.Add(new ButtonInfo("BtnMeasureDistance", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnMeasureAngle3")) {
								ToolBarInfo.Add(new ButtonInfo("BtnMeasureAngle3", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnMeasureAngle4")) {
								ToolBarInfo.Add(new ButtonInfo("BtnMeasureAngle4", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnMeasure")) {
								ToolBarInfo.Add(new ButtonInfo("BtnMeasure", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnMeasureRoiPoint")) {
								ToolBarInfo.Add(new ButtonInfo("BtnMeasureRoiPoint", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnMeasureRoiCircle")) {
								ToolBarInfo.Add(new ButtonInfo("BtnMeasureRoiCircle", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnMeasureRoiPolygon")) {
								ToolBarInfo.Add(new ButtonInfo("BtnMeasureRoiPolygon", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnMeasureRoiRect")) {
								ToolBarInfo.Add(new ButtonInfo("BtnMeasureRoiRect", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnPointer")) {
								ToolBarInfo.Add(new ButtonInfo("BtnPointer", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnHand")) {
								ToolBarInfo.Add(new ButtonInfo("BtnHand", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnWindowing")) {
								ToolBarInfo.Add(new ButtonInfo("BtnWindowing", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnScroll")) {
								ToolBarInfo.Add(new ButtonInfo("BtnScroll", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnDinamicZoom")) {
								ToolBarInfo.Add(new ButtonInfo("BtnDinamicZoom", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnSplit")) {
								ToolBarInfo.Add(new ButtonInfo("BtnSplit", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnSeriesMode")) {
								ToolBarInfo.Add(new ButtonInfo("BtnSeriesMode", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnFilmMode")) {
								ToolBarInfo.Add(new ButtonInfo("BtnFilmMode", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnSePrev")) {
								ToolBarInfo.Add(new ButtonInfo("BtnSePrev", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnSeNext")) {
								ToolBarInfo.Add(new ButtonInfo("BtnSeNext", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnSePrevAll")) {
								ToolBarInfo.Add(new ButtonInfo("BtnSePrevAll", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnSeNextAll")) {
								ToolBarInfo.Add(new ButtonInfo("BtnSeNextAll", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnUndo")) {
								ToolBarInfo.Add(new ButtonInfo("BtnUndo", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnFit")) {
								ToolBarInfo.Add(new ButtonInfo("BtnFit", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnHelp")) {
								ToolBarInfo.Add(new ButtonInfo("BtnHelp", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnSync")) {
								ToolBarInfo.Add(new ButtonInfo("BtnSync", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnLogout")) {
								ToolBarInfo.Add(new ButtonInfo("BtnLogout", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnReset")) {
								ToolBarInfo.Add(new ButtonInfo("BtnReset", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnScout")) {
								ToolBarInfo.Add(new ButtonInfo("BtnScout", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnMulti")) {
								ToolBarInfo.Add(new ButtonInfo("BtnMulti", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnSynapse")) {
								ToolBarInfo.Add(new ButtonInfo("BtnSynapse", GetBool(child,"enable",false)));
							}
							if (child.Name.Equals("BtnProjector")) {
								ToolBarInfo.Add(new ButtonInfo("BtnProjector", GetBool(child,"enable",false)));
							}
						}
					}
					// Missing NumFm and NumTo attributes default to 0, which the Find methods
					// treat as an unbounded range.
					if (node.Name.Equals("SeriesLayout")) {
						foreach (XmlNode child in node.ChildNodes) {
							if (child.Name.Equals("item")) {
								LayoutInfo info = new LayoutInfo();
								info.Modality = GetString(child,"Modality","");
								info.NumFm = GetInt(child,"NumFm",0);
								info.NumTo = GetInt(child,"NumTo",0);
								info.Row = GetInt(child,"Row",0);
								info.Col = GetInt(child,"Col",0);
								SeriesLayoutInfo.Add(info);
							}
						}
					}
					if (node.Name.Equals("ImageLayout")) {
						foreach (XmlNode child in node.ChildNodes) {
							if (child.Name.Equals("item")) {
								LayoutInfo info = new LayoutInfo();
								info.Modality = GetString(child,"Modality","");
								info.NumFm = GetInt(child,"NumFm",0);
								info.NumTo = GetInt(child,"NumTo",0);
								info.Row = GetInt(child,"Row",0);
								info.Col = GetInt(child,"Col",0);
								ImageLayoutInfo.Add(info);
							}
						}
					}
					// Each item maps a modality to the integer def; FindDefaultLayoutInfo returns
					// it unchanged.
					if (node.Name.Equals("DefaultLayout")) {
						foreach (XmlNode child in node.ChildNodes) {
							if (child.Name.Equals("item")) {
								LayoutDefaultInfo info = new LayoutDefaultInfo();
								info.Modality = GetString(child,"Modality","");
								info.def = GetInt(child,"def",0);
								DefaultLayoutInfo.Add(info);
							}
						}
					}
					if (node.Name.Equals("Annotation")) {
						// The modality is an attribute of the Annotation element itself; the
						// AnnotationInfo is added to the list before its regions are parsed.
						modality = GetString(node,"Modality","");
						AnnotationInfo inf = new AnnotationInfo(modality);
						annotationInfo.Add(inf);
						foreach (XmlNode child in node.ChildNodes) {
							// The region names must match these spellings exactly, because Save
							// writes the same strings back.
							if (child.Name.Equals("TopLeft") || child.Name.Equals("TopRigth") || child.Name.Equals("ButtomLeft")
								|| child.Name.Equals("ButtomRight") || child.Name.Equals("Other")) {
								ArrayList list = new ArrayList();
								// Every child of a region becomes an entry whatever its element
								// name, and color is read from a hex string through ToColor, with
								// 000000 as the fallback.
								foreach (XmlNode node2 in child.ChildNodes) {
									AnnotationSub subInf = new AnnotationSub();
									subInf.label = GetString(node2,"label","");
									subInf.unit = GetString(node2,"unit","");
									subInf.tag = GetUint(node2,"tag",0);
									subInf.font = GetString(node2,"font","");
									subInf.size = GetFloat(node2,"size",10);
									subInf.color = ToColor(GetString(node2,"color","000000"));
									subInf.LF = GetBool(node2,"LF",true);

									list.Add(subInf);
								}
								// The region's name decides which AnnotationInfo array receives
								// the list; a region missing from the file leaves that array as
								// the AnnotationInfo constructor set it.
								if (child.Name.Equals("TopLeft")) {
									inf.TopLeft = (AnnotationSub[])list.ToArray(typeof(AnnotationSub));
								} else if (child.Name.Equals("TopRigth")) {
									inf.TopRigth = (AnnotationSub[])list.ToArray(typeof(AnnotationSub));
								} else if (child.Name.Equals("ButtomLeft")) {
									inf.ButtomLeft = (AnnotationSub[])list.ToArray(typeof(AnnotationSub));
								} else if (child.Name.Equals("ButtomRight")) {
									inf.ButtomRight = (AnnotationSub[])list.ToArray(typeof(AnnotationSub));
								} else if (child.Name.Equals("Other")) {
									inf.Other = (AnnotationSub[])list.ToArray(typeof(AnnotationSub));
								}
							}
						}
					}
				}
			}
			catch (Exception e) {
				// Any exception, including malformed XML, ends up here; fields parsed before the
				// error keep their values, and the dialog caption shows the current user's file
				// name.
				loadFailed = true;
				MessageBox.Show(e.ToString(),this.GetXmlFileName(),MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}
		
		/// <summary>
		/// Writes the structure that Load reads, so values survive a round trip; boolean values are
		/// written as the literal strings true and false.
		/// </summary>
		public void Save() {
			XmlDocument doc = new XmlDocument();
			XmlDeclaration decl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
			doc.AppendChild(decl);
			XmlElement root = doc.CreateElement("root");
			doc.AppendChild(root);
			
			XmlElement children = doc.CreateElement("Finder");
			children.SetAttribute("TitleBar", TitleBar?"true":"false");
			children.SetAttribute("MenuBar", MenuBar?"true":"false");
			children.SetAttribute("MouseRightFunc", MouseRightFunc);
			children.SetAttribute("MouseMiddleFunc", MouseMiddleFunc);
			children.SetAttribute("MouseRightLeftFunc", MouseRightLeftFunc);
			children.SetAttribute("AutoFocus", AutoFocus?"true":"false");
			children.SetAttribute("DefaultSync",DefaultSync?"true":"false");
			root.AppendChild(children);
									
			children = doc.CreateElement("ToolBar");
			XmlElement child;
			for (int i=0; i<ToolBarInfo.Count; ++i) {
				ButtonInfo info = (ButtonInfo)ToolBarInfo[i];
				// Each ToolBar element is named after its BtnName, which matches the element names
				// that Load recognises.
				child = doc.CreateElement(info.BtnName);
				child.SetAttribute("enable", info.Enable?"true":"false");
				children.AppendChild(child); 
			}
			root.AppendChild(children); 
			
			children = doc.CreateElement("SeriesLayout");
			for (int i=0; i<SeriesLayoutInfo.Count; ++i) {
				LayoutInfo info = (LayoutInfo)SeriesLayoutInfo[i];
				child = doc.CreateElement("item");
				child.SetAttribute("Modality", info.Modality);
				child.SetAttribute("NumFm", info.NumFm.ToString());
				child.SetAttribute("NumTo", info.NumTo.ToString());
				child.SetAttribute("Row", info.Row.ToString());
				child.SetAttribute("Col", info.Col.ToString());
				children.AppendChild(child); 
			}
			root.AppendChild(children); 
			
			children = doc.CreateElement("ImageLayout");
			for (int i=0; i<ImageLayoutInfo.Count; ++i) {
				LayoutInfo info = (LayoutInfo)ImageLayoutInfo[i];
				child = doc.CreateElement("item");
				child.SetAttribute("Modality", info.Modality);
				child.SetAttribute("NumFm", info.NumFm.ToString());
				child.SetAttribute("NumTo", info.NumTo.ToString());
				child.SetAttribute("Row", info.Row.ToString());
				child.SetAttribute("Col", info.Col.ToString());
				children.AppendChild(child); 
			}
			root.AppendChild(children); 

			children = doc.CreateElement("DefaultLayout");
			for (int i=0; i<DefaultLayoutInfo.Count; ++i) {
				LayoutDefaultInfo info = (LayoutDefaultInfo)DefaultLayoutInfo[i];
				child = doc.CreateElement("item");
				child.SetAttribute("Modality", info.Modality);
				child.SetAttribute("def", info.def.ToString());
				children.AppendChild(child); 
			}
			root.AppendChild(children); 

			// Each AnnotationInfo gets its own Annotation element, with the five regions always
			// written in the order TopLeft, TopRigth, ButtomLeft, ButtomRight, Other.
			for (int i=0; i<annotationInfo.Count; ++i) {
				AnnotationInfo info = (AnnotationInfo)annotationInfo[i];
				children = doc.CreateElement("Annotation");
				children.SetAttribute("Modality", info.Modality);
				
				AnnotationSub[] subInfo = null;
				child = null;
				for (int j=0; j<5; ++j) {
					if (j == 0) {
						child = doc.CreateElement("TopLeft");
						subInfo = info.TopLeft;
					} else if (j == 1) {
						child = doc.CreateElement("TopRigth");
						subInfo = info.TopRigth;
					} else if (j == 2) {
						child = doc.CreateElement("ButtomLeft");
						subInfo = info.ButtomLeft;
					} else if (j == 3) {
						child = doc.CreateElement("ButtomRight");
						subInfo = info.ButtomRight;
					} else if (j == 4) {
						child = doc.CreateElement("Other");
						subInfo = info.Other;
					}
					// Each entry is written as an item element; Load accepts children of any name,
					// so this round trip keeps every entry.
					for (int subInd=0; subInd<(subInfo.Length); subInd++) {
						AnnotationSub subInf = subInfo[subInd];
						XmlElement subChild = doc.CreateElement("item");
						subChild.SetAttribute("label", subInf.label);
						subChild.SetAttribute("unit", subInf.unit);
						subChild.SetAttribute("tag", subInf.tag.ToString());
						subChild.SetAttribute("font", subInf.font);
						subChild.SetAttribute("size", subInf.size.ToString());
						subChild.SetAttribute("color", ToRGB(subInf.color));
						subChild.SetAttribute("LF", subInf.LF?"true":"false");
						child.AppendChild(subChild);
					}
					
					children.AppendChild(child); 
				}
				root.AppendChild(children); 
			}

			// The document is serialised in memory and stored under the current LoginID, even when
			// Load used the default login's file.
			MemoryStream ms = new MemoryStream();
			doc.Save(ms);
			byte[] array = ms.ToArray();
			RemoteClient client = new RemoteClient(globalInfo.SqlConnect,globalInfo.UseRemoting);
			client.SaveSystemFile(GetXmlFileName(),array);
			ms.Dispose();
			ms = null;
			
		}

		/// <summary>
		/// element chooses the group to copy: "Finder", "ToolBar", "Layout" or "Annotation"; any
		/// other value copies nothing, but each other user's loaded settings are still saved again.
		/// </summary>
		public void SaveAllUser(string element) {
			// The caller's login ID is kept so that the finally block can restore it after the
			// loop has switched it once per user.
			string defaultLoginID = globalInfo.usersData.LoginID;
			try {
				RemoteClient client = new RemoteClient(globalInfo.SqlConnect,globalInfo.UseRemoting);
				SqlUsers users = new SqlUsers(client);
				UsersData[] usersData = users.Select(0,null,null,null,0);
				for (int i=0; i<usersData.Length; ++i) {
					// The current user is skipped, because only the other users' files receive
					// this instance's settings.
					if (!usersData[i].LoginID.Equals(defaultLoginID)) {
						// The LoginID must change before the new CfgFinderOpt is built, because
						// its Load and Save take the file name from this same shared globalInfo.
						globalInfo.usersData.LoginID = usersData[i].LoginID;
						CfgFinderOpt cfg = new CfgFinderOpt(globalInfo);
						if (element.Equals("Finder")) {
							cfg.TitleBar = this.TitleBar;
							cfg.MenuBar = this.MenuBar;
							cfg.MouseRightFunc = this.MouseRightFunc;
							cfg.MouseMiddleFunc = this.MouseMiddleFunc;
							cfg.MouseRightLeftFunc = this.MouseRightLeftFunc;
							cfg.AutoFocus = this.AutoFocus;
							cfg.DefaultSync = this.DefaultSync;
						} else if (element.Equals("ToolBar")) {
							// The same ArrayList instance is assigned, so the other user's
							// configuration and this one share the list until it is saved.
							cfg.ToolBarInfo = this.ToolBarInfo;
						} else if (element.Equals("Layout")) {
							cfg.SeriesLayoutInfo = this.SeriesLayoutInfo;
							cfg.ImageLayoutInfo = this.ImageLayoutInfo;
							cfg.DefaultLayoutInfo = this.DefaultLayoutInfo;
						} else if (element.Equals("Annotation")) {
							cfg.annotationInfo = this.annotationInfo;
						}
						// A file that failed to load is not overwritten with half-loaded values.
						if (!cfg.loadFailed) cfg.Save();
					}
				}
			} finally {
				// The original LoginID is restored even if the user query, a Load or a Save
				// throws, so later file names point back to the logged-in user.
				globalInfo.usersData.LoginID = defaultLoginID;
			}
			
		}
	}
}
