/*
 * Loads and saves the book's page layout as XML, keyed by language. getPagesFromXml reads a text
 * asset under Resources/pages into a dictionary that maps each child element of the root <pages>
 * element to a list of PageDescr. Each page holds textures, a voice, flags and optional left,
 * right and text-highlight blocks built from ContentsDescr, ContentItem and TextHightLightDescr.
 * The locale helpers parse the file again on every call, pick the list for the current language
 * and can filter it by the full or free flag. savePages walks the same structures the other way
 * and writes an XML file under Assets/Resources/pages in the layout the loader reads.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

/// <summary>
/// One positioned entry inside a contents block. The loader overwrites a field only when the
/// matching child element is present, so the initializers below are what a missing element leaves
/// behind.
/// </summary>
public class ContentItem
{
	public int left;
	public int targetPage;
    public int readMode;
    /// <summary>
    /// Stays -1 when the item has no &lt;top&gt; element; height works the same way, and width
    /// falls back to 768.
    /// </summary>
    public int top=-1;
    public int width=768;
    public int height=-1;
    public string url= string.Empty;
    public string inappID = string.Empty;
}

/// <summary>
/// Contents block for one side of a page: a texture, its size and its items. The loader creates
/// items as an empty list before reading children, so a block with no &lt;item&gt; elements yields
/// zero items rather than null.
/// </summary>
public class ContentsDescr
{
	public string texture;
    public int width = 768;
    public int height = 1152;
	public List<ContentItem> items;
	public bool isOpen;
}

/// <summary>
/// Text-highlight block of a page. The loader fills the textures, xmlFile, width and height, and
/// width and height keep 768 and 1152 when their elements are absent.
/// </summary>
public class TextHightLightDescr
{
	public string leftTexture;
	public string rightTexture;
	public string xmlFile;
    public int width = 768;
    public int height = 1152;
	public List<ContentItem> items;
	public bool isOpen;
}

/// <summary>
/// One page within a language. The with* flags and the contents objects are read from separate
/// elements, so either can exist without the other, while savePages reads the contents or highlight
/// object whenever its flag is set.
/// </summary>
public class PageDescr
{
    public string name = string.Empty;
	public string resourcesPath;
	public string leftTexture;
	public string rightTexture;
	public string readVoice;
	public bool scene;

	public bool withContents=false;
	public bool withLeftContents=false;
	public bool withRightContents=false;
	public bool withTextHighlight=false;

	public ContentsDescr leftContents;
	public ContentsDescr rightContents;
	public TextHightLightDescr textHighlight;

	public bool isFull;
	public bool isFree;
	public bool isAd;

	public string adName = string.Empty;
}

/// <summary>
/// Every member that touches page data is static, so the shared instance holds no page state of its
/// own.
/// </summary>
public class PagesManager {

	private static PagesManager sharedObj = null;
	/// <summary>
	/// Creates the instance on the first call and returns that same instance on later calls.
	/// </summary>
	public static PagesManager sharedObject()
	{
		if(sharedObj==null)
		{
			sharedObj = new PagesManager();
		}
		return sharedObj;
	}

	/// <summary>
	/// Parses the whole file, then indexes it by LanguagesManager's current language. A language
	/// with no matching element under &lt;pages&gt; makes the indexer throw KeyNotFoundException.
	/// The list is built fresh on each call, so callers may change it.
	/// </summary>
	public static List<PageDescr> getCurrentLocalePages( string fileName)
	{
		Dictionary<string, List<PageDescr>> pages = getPagesFromXml(fileName);
		string language = LanguagesManager.sharedObject().currentLanguage;
		List<PageDescr> currentLocalePages = pages[language] ;
		return currentLocalePages;
	}

	public static List<PageDescr> getCurrentLocaleFullPages( string fileName)
	{
		List<PageDescr> currentLocaleFullPages= getCurrentLocalePages(fileName);
		// Walks backwards so that RemoveAt never shifts an element still waiting to be checked.
		// Example: for [A full, B not full, C full] the loop keeps C, removes B at index 1 and
		// keeps A, leaving [A, C]. The list comes from a fresh parse, so filtering leaves the
		// file's data untouched.
		for(int i =currentLocaleFullPages.Count-1; i>=0; i--)
		{
			if(!currentLocaleFullPages [i].isFull)
			{
				currentLocaleFullPages.RemoveAt(i);
			}
		}
		return currentLocaleFullPages;
	}

	public static List<PageDescr> getCurrentLocaleFreePages( string fileName)
	{
		List<PageDescr> currentLocaleFreePages= getCurrentLocalePages(fileName);
		// Same backward filter as the full-pages helper, keeping only pages whose isFree flag was
		// set by an <isFree> element.
		for(int i =currentLocaleFreePages.Count-1; i>=0; i--)
		{
			if(!currentLocaleFreePages [i].isFree)
			{
				currentLocaleFreePages.RemoveAt(i);
			}
		}
		return currentLocaleFreePages;
	}

	/// <summary>
	/// Returns language element name -&gt; pages in document order. In the editor with no
	/// XML file under Assets/Resources/pages the document stays empty, so the "pages" lookup yields
	/// null and ChildNodes throws.
	/// </summary>
	public static Dictionary<string, List<PageDescr>> getPagesFromXml(string fileName)
	{
		Dictionary<string, List<PageDescr>> pages = new Dictionary<string, List<PageDescr>>();

		XmlDocument doc = new XmlDocument();
		
		// Mobile players always load from Resources, so the text asset must exist under
		// Resources/pages.
		if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
		{
			TextAsset ta = Resources.Load("pages/" + fileName,typeof(TextAsset)) as TextAsset;
			doc.LoadXml(ta.text);
		}
		else if( !Application.isEditor || System.IO.File.Exists( CustomFunctions.CombinePath(Application.dataPath,"Resources","pages",fileName + ".xml") ) )
		{
			// Other players load from Resources as well. In the editor this load runs only when
			// the .xml file exists on disk, at the same path savePages writes to.
			TextAsset ta = Resources.Load("pages/" + fileName,typeof(TextAsset)) as TextAsset;
			doc.LoadXml(ta.text);
		}
		// Only the first <pages> element is used, and its children are the language elements.
		XmlNode pagedataNode = doc.GetElementsByTagName("pages").Item(0);
		
		XmlNodeList childs = pagedataNode.ChildNodes;
		
		// Each direct child of <pages> is one language, and every child of a language element
		// becomes a page, whatever its element name.
		foreach(XmlNode node in childs)
		{
			List<PageDescr> localPages = new List<PageDescr>();
			//read pages
			foreach(XmlNode pageNode in node.ChildNodes)
			{
				// A fresh PageDescr is made for each page node. Child elements whose names match
				// nothing below are ignored, and a repeated element overwrites the earlier value.
				PageDescr page = new PageDescr();

				foreach(XmlNode desNode in pageNode.ChildNodes)
				{
					if(desNode.Name=="parentFolder")
                    {
                        page.resourcesPath = desNode.InnerText;
					}
                    // parentFolder is tested in its own if, so its node also runs through this
                    // chain, where no branch matches it.
                    if (desNode.Name == "name")
                    {
                        page.name = desNode.InnerText;
                    }
					else if(desNode.Name=="leftTexture")
					{
						page.leftTexture = desNode.InnerText;
					}
					else if(desNode.Name=="rightTexture")
					{
						page.rightTexture = desNode.InnerText;
					}
					else if(desNode.Name=="readVoice")
					{
						page.readVoice = desNode.InnerText;
					}
					else if(desNode.Name=="scene")
					{
						// These flags are set by the element's presence alone and its text is
						// ignored, so <isFull>false</isFull> still sets isFull to true. savePages
						// writes them only when they are true.
						page.scene = true;
					}
					else if(desNode.Name=="isFull")
					{
						page.isFull = true;
					}
					else if(desNode.Name=="isFree")
					{
						page.isFree = true;
					}
					else if(desNode.Name=="withLeftContents")
					{
						page.withLeftContents = true;
					}

					else if(desNode.Name=="LeftContents")
					{
						// A new block is created each time LeftContents appears, so a second
						// LeftContents element replaces the first. withLeftContents is read
						// separately and must also be present for savePages to write this block
						// back.
						page.leftContents = new ContentsDescr();
						page.leftContents.items = new List<ContentItem>();

						foreach(XmlNode conttentNode in desNode.ChildNodes)
						{
							if(conttentNode.Name=="texture")
							{
								page.leftContents.texture = conttentNode.InnerText;
							}
                            else if (conttentNode.Name == "height")
                            {
                                // int.Parse throws FormatException on non-numeric text, and that
                                // aborts the whole load.
                                page.leftContents.height = int.Parse(conttentNode.InnerText);
                            }
                            else if (conttentNode.Name == "width")
                            {
                                page.leftContents.width = int.Parse(conttentNode.InnerText);
                            }
							else if(conttentNode.Name=="item")
							{
								// Each <item> gets its own ContentItem, appended in document
								// order. Any field without an element keeps its ContentItem
								// default, for example top stays -1.
								ContentItem item =new ContentItem();
								foreach(XmlNode itemProp in conttentNode.ChildNodes)
								{
                                    if (itemProp.Name == "height")
                                    {
                                        item.height = int.Parse(itemProp.InnerText);
                                    }
                                    else if (itemProp.Name == "width")
                                    {
                                        item.width = int.Parse(itemProp.InnerText);
                                    }
									else if(itemProp.Name == "top")
									{
										item.top = int.Parse( itemProp.InnerText);
									}
									else if(itemProp.Name == "left")
									{
										item.left = int.Parse( itemProp.InnerText);
									}
									else if(itemProp.Name == "targetPage")
									{
										item.targetPage = int.Parse( itemProp.InnerText);
									} 
                                    else if(itemProp.Name == "url")
                                    {
                                        item.url = itemProp.InnerText;
                                    }
                                    else if(itemProp.Name == "inappID")
                                    {
                                        item.inappID = itemProp.InnerText;
                                    }
									else if(itemProp.Name == "readMode")
									{
										item.readMode = int.Parse( itemProp.InnerText);
									}

								}

								page.leftContents.items.Add(item);

							}
						}
					}
					else if(desNode.Name=="withRightContents")
					{
						page.withRightContents = true;
					}
					else if(desNode.Name=="RightContents")
					{
						// Mirrors the LeftContents branch field for field, but fills
						// rightContents.
						page.rightContents = new ContentsDescr();
						page.rightContents.items = new List<ContentItem>();
						
						foreach(XmlNode conttentNode in desNode.ChildNodes)
						{
							if(conttentNode.Name=="texture")
							{
								page.rightContents.texture = conttentNode.InnerText;
							}
							else if(conttentNode.Name=="height")
							{
								page.rightContents.height = int.Parse(conttentNode.InnerText);
							}
							else if(conttentNode.Name=="width")
							{
								page.rightContents.width = int.Parse(conttentNode.InnerText);
							}
							else if(conttentNode.Name=="item")
							{
								ContentItem item =new ContentItem();
								foreach(XmlNode itemProp in conttentNode.ChildNodes)
								{
									if(itemProp.Name == "height")
									{
										item.height =int.Parse( itemProp.InnerText);
									}
                                    else if (itemProp.Name == "width")
                                    {
                                        item.width = int.Parse(itemProp.InnerText);
                                    }
                                    else if (itemProp.Name == "top")
                                    {
                                        item.top = int.Parse(itemProp.InnerText);
                                    }
                                    else if (itemProp.Name == "left")
                                    {
                                        item.left = int.Parse(itemProp.InnerText);
                                    }
									else if(itemProp.Name == "targetPage")
									{
										item.targetPage = int.Parse( itemProp.InnerText);
									}
                                    else if (itemProp.Name == "url")
                                    {
                                        item.url = itemProp.InnerText;
                                    }
                                    else if (itemProp.Name == "inappID")
                                    {
                                        item.inappID = itemProp.InnerText;
                                    }
									else if(itemProp.Name == "readMode")
									{
										item.readMode = int.Parse( itemProp.InnerText);
									}


								}
								page.rightContents.items.Add(item);
							}
						}
					}
					else if(desNode.Name=="withTextHighlight")
					{
						page.withTextHighlight = true;
                    }
                    else if (desNode.Name == "TextHighlight")
						{
						

						// Reads leftTexture, rightTexture, xmlFile, width and height and ignores
						// any other child.
						page.textHighlight = new TextHightLightDescr();
						
						foreach(XmlNode hiObj in desNode.ChildNodes)
						{
							if(hiObj.Name=="leftTexture")
							{
								
								page.textHighlight.leftTexture = hiObj.InnerText;
							}
							if(hiObj.Name=="rightTexture")
							{
								page.textHighlight.rightTexture = hiObj.InnerText;
							}
							if(hiObj.Name=="xmlFile")
							{
								page.textHighlight.xmlFile = hiObj.InnerText;
							}
							else if(hiObj.Name == "height")
							{
								page.textHighlight.height=int.Parse( hiObj.InnerText);
							}
							else if(hiObj.Name == "width")
							{
								page.textHighlight.width=int.Parse( hiObj.InnerText);
							}
						}
					}
				}

				// Pages keep document order, which is the order the locale helpers return them in.
				localPages.Add(page);
			}

			// The element name becomes the key, so <en> gives key "en". A repeated language name
			// makes Dictionary.Add throw ArgumentException.
			pages.Add(node.Name, localPages);
		}

		return pages;
	}

	/// <summary>
	/// Writes the dictionary back as XML. language supplies the element names and their order:
	/// entry i names the i-th language written and must be a key of pages. language needs at least
	/// pages.Count entries, because the loop counts pages but indexes language, and languages
	/// outside the first pages.Count names are not written.
	/// </summary>
	public static void savePages(List<string> language, Dictionary<string, List<PageDescr>> pages, string fileName)
	{
        

        // This is the path the editor branch of getPagesFromXml checks, so the file saved here is
        // the one the editor loads next.
        string filePath = CustomFunctions.CombinePath(Application.dataPath, "Resources", "pages", fileName + ".xml");
        Singleton<iOSBinding>.instance.Log(filePath);
        XmlDocument doc = new XmlDocument();
		XmlElement root = doc.CreateElement("pages");
		doc.AppendChild(root);

		for(int i=0;i<pages.Count;i++)
		{
			XmlElement lang = doc.CreateElement(language[i]); 
			root.AppendChild(lang);

			List<PageDescr> localPages = pages[language[i]];

			for(int j=0;j<localPages.Count;j++)
			{
                // Pages with an empty name are skipped. The loader leaves name empty when a page
                // has no <name> element, so such pages are lost in a load-save cycle.
                if(localPages[j].name == string.Empty)
                {
                    continue;
                }

				XmlElement page = doc.CreateElement("page");
				lang.AppendChild(page);

				// The loader matches child elements by name in any order, so the order of elements
				// here affects only the file layout.
				XmlElement parentFolder = doc.CreateElement("parentFolder");
				parentFolder.InnerText = localPages[j].resourcesPath;
				page.AppendChild(parentFolder);

                XmlElement name = doc.CreateElement("name");
                name.InnerText = localPages[j].name;
                page.AppendChild(name);

				// isFull and isFree are written only when true, which matches the loader treating
				// presence as true.
				if(localPages[j].isFull)
				{
					XmlElement isFull = doc.CreateElement("isFull");
					isFull.InnerText = "true";
					page.AppendChild(isFull);
				}

				if(localPages[j].isFree)
				{
					XmlElement isFree = doc.CreateElement("isFree");
					isFree.InnerText = "true";
					page.AppendChild(isFree);
				}

				XmlElement leftTexture = doc.CreateElement("leftTexture");
				leftTexture.InnerText = localPages[j].leftTexture;
				page.AppendChild(leftTexture);
				
				XmlElement rightTexture = doc.CreateElement("rightTexture");
				rightTexture.InnerText = localPages[j].rightTexture;
				page.AppendChild(rightTexture);
				
				// A scene page writes only its scene flag. readVoice, contents and highlight are
				// skipped, so after a reload those stay unset even if they were set in memory.
				if(localPages[j].scene)
				{
					XmlElement scene = doc.CreateElement("scene");
					scene.InnerText = "true";
					page.AppendChild(scene);
				}
				else
				{
					XmlElement readVoice = doc.CreateElement("readVoice");
					readVoice.InnerText = localPages[j].readVoice;
					page.AppendChild(readVoice);

					// The flag is written before the block, so a reload sets both withLeftContents
					// and leftContents. leftContents must be non-null whenever the flag is set.
					if(localPages[j].withLeftContents)
					{
						XmlElement withContents = doc.CreateElement("withLeftContents");
						withContents.InnerText = "true";
						page.AppendChild(withContents);

						XmlElement content = doc.CreateElement("LeftContents");
						page.AppendChild(content);

						XmlElement contentTexture = doc.CreateElement("texture");

                        if(localPages[j].name == "Page0-buttons")
                        {
                            Singleton<iOSBinding>.instance.Log(localPages[j].withLeftContents + "\t" + localPages[j].withRightContents);
                        }

						contentTexture.InnerText = localPages[j].leftContents.texture;
						content.AppendChild(contentTexture);

                        XmlElement contvHeight = doc.CreateElement("height");
                        contvHeight.InnerText = localPages[j].leftContents.height.ToString();
                        content.AppendChild(contvHeight);

                        XmlElement contWidth = doc.CreateElement("width");
                        contWidth.InnerText = localPages[j].leftContents.width.ToString();
                        content.AppendChild(contWidth);
						
						// Every item field is written, defaults included (top -1, an empty url),
						// so a reload reproduces the same values.
						foreach(ContentItem itemDesc in localPages[j].leftContents.items)
						{
							XmlElement item = doc.CreateElement("item");
							content.AppendChild(item);
							
							XmlElement height = doc.CreateElement("height");
							height.InnerText = itemDesc.height.ToString();
							item.AppendChild(height);

                            XmlElement width = doc.CreateElement("width");
                            width.InnerText = itemDesc.width.ToString();
                            item.AppendChild(width);

                            XmlElement top = doc.CreateElement("top");
                            top.InnerText = itemDesc.top.ToString();
                            item.AppendChild(top);

                            XmlElement left = doc.CreateElement("left");
                            left.InnerText = itemDesc.left.ToString();
                            item.AppendChild(left);

							XmlElement targetPage = doc.CreateElement("targetPage");
							targetPage.InnerText = itemDesc.targetPage.ToString();
							item.AppendChild(targetPage);
                         
                            XmlElement url = doc.CreateElement("url");
                            url.InnerText = itemDesc.url;
                            item.AppendChild(url);

                            XmlElement inappID = doc.CreateElement("inappID");
                            inappID.InnerText = itemDesc.inappID;
                            item.AppendChild(inappID);

							XmlElement readMode = doc.CreateElement("readMode");
							readMode.InnerText = itemDesc.readMode.ToString();
							item.AppendChild(readMode);
							
						}
					}
					
					// Same layout as the left block, written from rightContents.
					if(localPages[j].withRightContents)
					{
						XmlElement withContents = doc.CreateElement("withRightContents");
						withContents.InnerText = "true";
						page.AppendChild(withContents);
						
						XmlElement content = doc.CreateElement("RightContents");
						page.AppendChild(content);
						
						XmlElement contentTexture = doc.CreateElement("texture");
						contentTexture.InnerText = localPages[j].rightContents.texture;
						content.AppendChild(contentTexture);
						
						XmlElement height = doc.CreateElement("height");
						height.InnerText = localPages[j].rightContents.height.ToString();
						content.AppendChild(height);
						
						XmlElement width = doc.CreateElement("width");
						width.InnerText = localPages[j].rightContents.width.ToString();
						content.AppendChild(width);
						
						foreach(ContentItem itemDesc in localPages[j].rightContents.items)
						{
							XmlElement item = doc.CreateElement("item");
							content.AppendChild(item);
							
							XmlElement itemheight = doc.CreateElement("height");
							itemheight.InnerText = itemDesc.height.ToString();
							item.AppendChild(itemheight);

                            XmlElement itemwidth = doc.CreateElement("width");
                            itemwidth.InnerText = itemDesc.width.ToString();
                            item.AppendChild(itemwidth);

                            XmlElement itemtop = doc.CreateElement("top");
                            itemtop.InnerText = itemDesc.top.ToString();
                            item.AppendChild(itemtop);

                            XmlElement itemleft = doc.CreateElement("left");
                            itemleft.InnerText = itemDesc.left.ToString();
                            item.AppendChild(itemleft);
							
							XmlElement itemTargetPage = doc.CreateElement("targetPage");
							itemTargetPage.InnerText = itemDesc.targetPage.ToString();
							item.AppendChild(itemTargetPage);

                            XmlElement itemUrl = doc.CreateElement("url");
                            itemUrl.InnerText = itemDesc.url;
                            item.AppendChild(itemUrl);

                            XmlElement itemInappID = doc.CreateElement("inappID");
                            itemInappID.InnerText = itemDesc.inappID;
                            item.AppendChild(itemInappID);

							XmlElement readMode = doc.CreateElement("readMode");
							readMode.InnerText = itemDesc.readMode.ToString();
							item.AppendChild(readMode);
							
						}
					}
					
					//add highlight
					if(localPages[j].withTextHighlight)
					{
						// Written as a flag plus a TextHighlight block holding the textures, size
						// and xmlFile. textHighlight must be non-null whenever the flag is set.
						XmlElement withTextHighlight = doc.CreateElement("withTextHighlight");
						withTextHighlight.InnerText = "true";
						page.AppendChild(withTextHighlight);

						XmlElement textHighlight = doc.CreateElement("TextHighlight");
						page.AppendChild(textHighlight);

						XmlElement contentLeftTexture = doc.CreateElement("leftTexture");
						contentLeftTexture.InnerText = localPages[j].textHighlight.leftTexture;
						textHighlight.AppendChild(contentLeftTexture);
						
						XmlElement contentRightTexture = doc.CreateElement("rightTexture");
						contentRightTexture.InnerText = localPages[j].textHighlight.rightTexture;
						textHighlight.AppendChild(contentRightTexture);

						XmlElement height = doc.CreateElement("height");
						height.InnerText = localPages[j].textHighlight.height.ToString();
						textHighlight.AppendChild(height);
						
						XmlElement width = doc.CreateElement("width");
						width.InnerText = localPages[j].textHighlight.width.ToString();
						textHighlight.AppendChild(width);

						XmlElement xmlFile = doc.CreateElement("xmlFile");
						xmlFile.InnerText = localPages[j].textHighlight.xmlFile;
						textHighlight.AppendChild(xmlFile);
					}
				}
    
            }
        }
		// XmlDocument.Save overwrites any file already at filePath.
		doc.Save(filePath);
	}
}
