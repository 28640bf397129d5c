/*
 * Keeps the viewer's display and file settings in an XML document that is stored as a .cfg file
 * under the shared application-data folder. The constructor calls LoadConfig, which loads the
 * document or creates it. ReadXmlValues then copies each setting into a field and adds any missing
 * element with its default value. Most public setters store a changed value, write it into the
 * matching child element through SetCfgValue or SetCfgColor, and save the whole file at once.
 * Fonts and brushes are built lazily from the stored name, size and colour, and are rebuilt
 * whenever one of those changes. The most recently constructed instance is published through the
 * static Instance property.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;

namespace VelriRen
{
    /// <summary>
    /// Many members are protected or virtual, so a derived class can use another config file,
    /// change the header or type font style, or read extra values in an overridden ReadXmlValues.
    /// </summary>
    public class SchemaOptions
    {
        #region initialization
        /// <summary>
        /// Holds file names with the most recent first, at most 20 after AddRecentFile runs. It
        /// stays null until ReadXmlValues fills it.
        /// </summary>
        protected List<string> m_recentFiles;
        /// <summary>
        /// Assigned at the end of the constructor, so it refers to the last SchemaOptions built and
        /// is null before any exists.
        /// </summary>
        private static SchemaOptions m_instance;

        /// <summary>
        /// Builds the path by joining strings with backslashes under the common application-data
        /// folder. It creates the folder if needed, but not the file. For example, folderName "X"
        /// and fileName "a.txt" give &lt;CommonAppData&gt;\...\X\a.txt.
        /// </summary>
        public static String GetPrivitecCommonFileName(string folderName, string fileName)
        {
            string comFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) 
                                + @"\Privitec\"+folderName;
            if (!Directory.Exists(comFile))
            {
                Directory.CreateDirectory(comFile);
            }
            // The file name is appended only after the directory check, so the folder that gets
            // created is the subfolder and never a path ending in the file name.
            comFile += @"\" + fileName;
            return comFile;
        }

        /// <summary>
        /// Works like GetPrivitecCommonFileName, but uses Path.Combine and a fixed subfolder, and
        /// appends the extension itself.
        /// </summary>
        public static String GetConfigFileName(string fileName)
        {
            string comFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Privitec", "VelriRen");
            if (!Directory.Exists(comFile))
            {
                Directory.CreateDirectory(comFile);
            }
            // ".cfg" is appended to the given name, so "VelriRen" becomes VelriRen.cfg in the
            // shared folder.
            comFile = Path.Combine(comFile, fileName + ".cfg");
            return comFile;
        }

        /// <summary>
        /// Returns the live list rather than a copy. Edits made through it reach the file only when
        /// AddRecentFile next rewrites the list.
        /// </summary>
        public virtual List<string> RecentFiles
        {
            get { return m_recentFiles; }
        }

        /// <summary>
        /// Moves an existing entry to the front, or inserts a new one there. For example, adding b
        /// to [a,b,c] gives [b,a,c]. Names are compared with exact, case-sensitive string equality.
        /// </summary>
        public virtual void AddRecentFile(string fileName)
        {
            // The break after Remove is required, because changing the list while foreach is still
            // enumerating it would throw on the next step.
            foreach (string name in m_recentFiles)
                if (name == fileName)
                {
                    m_recentFiles.Remove(name);
                    break;
                }
            m_recentFiles.Insert(0, fileName);
            // After the insert the list can hold 21 entries. Removing index 20 drops the oldest
            // one, which keeps the cap at 20.
            if (m_recentFiles.Count > 20)
                m_recentFiles.RemoveAt(20);
            // The whole list is rewritten as Item children and the file is saved on every call.
            SetCfgListValue("RecentFiles", m_recentFiles);
        }

        public static SchemaOptions Instance
        {
            get { return m_instance; }
        }

        public bool dirty = false;
        /// <summary>
        /// Set by ReadXmlValues to the document's root. GetXmlFloat, GetXmlInt, GetXmlColor and
        /// GetXmlList all read from it, so they only work after that assignment.
        /// </summary>
        protected XmlElement rootElem = null;

        /// <summary>
        /// Returns the inner text of the first node that the XPath in Element selects. It returns
        /// "" when nothing matches, because the resulting null dereference is caught, and also on
        /// any other exception.
        /// </summary>
        static public string getElementValue(XmlNode doc, string Element)
        {
            try
            {
                return doc.SelectSingleNode(Element).InnerText;
            }
            catch (Exception)
            {
            }
            return "";
        }
        /// <summary>
        /// Unlike the two-argument overload, this one changes the document. A missing element is
        /// appended with defaultValue as its text, but it is not saved here.
        /// </summary>
        static public string getElementValue(XmlElement parentElement, string name, string defaultValue)
        {
            XmlElement ele = (XmlElement)parentElement.SelectSingleNode(name);
            if (ele == null)
            {
                ele = parentElement.OwnerDocument.CreateElement(name);
                ele.InnerText = defaultValue;
                parentElement.AppendChild(ele);
            }
            // An empty element such as <X/> counts as absent and yields the default value.
            if (string.IsNullOrEmpty(ele.InnerText))
                return defaultValue;
            return ele.InnerText;
        }

        /// <summary>
        /// Returns "" when the attribute is missing, or when the node has no attribute collection,
        /// since the null access throws and is caught.
        /// </summary>
        static public string getAttribute(XmlNode node, string Attribute)
        {
            try
            {
                XmlNode colorAttribute = node.Attributes[Attribute];
                if (colorAttribute == null)
                    return "";
                return colorAttribute.Value;
            }
            catch (Exception)
            {
            }
            return "";
        }

        // file locaton
        protected string m_fileOpenFolder;
        /// <summary>
        /// The setter writes to the file and saves only when the value actually changes.
        /// </summary>
        public string FileOpenFolder
        {
            get { return m_fileOpenFolder; }
            set
            {
                if (m_fileOpenFolder != value)
                {
                    m_fileOpenFolder = value;
                    SetCfgValue("FileOpenFolder", value);
                }
            }
        }

        /** font and brush for the detail color*/
        protected SolidBrush m_stateBrush = null;
        /// <summary>
        /// This font and m_stateBrush are created together by CreateStateFont from the name, size
        /// and colour fields below, and stay null until first requested.
        /// </summary>
        protected Font m_stateFontLive = null;
        protected string m_stateFont;
        protected float m_stateFontSize;
        protected Color m_stateFontColor;

        /// <summary>
        /// Checking only the brush is enough, because CreateStateFont always replaces both objects
        /// at once.
        /// </summary>
        public SolidBrush StateBrush
        {
            get
            {
                if (m_stateBrush == null)
                    CreateStateFont();
                return m_stateBrush;
            }
        }

        /// <summary>
        /// Disposes the previous font and brush before building new ones. Any Font or SolidBrush
        /// handed out earlier is therefore disposed after a change, and callers have to fetch it
        /// again rather than keep it.
        /// </summary>
        protected virtual void CreateStateFont()
        {
            if (m_stateFontLive != null)
                m_stateFontLive.Dispose();
            if (m_stateBrush != null)
                m_stateBrush.Dispose();

            // The size is in points. The Font constructor throws when the size is zero or
            // negative.
            m_stateFontLive = new Font(m_stateFont, m_stateFontSize);
            m_stateBrush = new SolidBrush(m_stateFontColor);
        }

        public Font StateFont
        {
            get
            {
                if (m_stateFontLive == null)
                    CreateStateFont();
                return m_stateFontLive;
            }
        }

        /// <summary>
        /// Setting a different family name saves it and rebuilds the font and brush at once, not
        /// lazily.
        /// </summary>
        public string StateFontString
        {
            get { return m_stateFont; }
            set
            {
                if (m_stateFont != value)
                {
                    m_stateFont = value;
                    SetCfgValue("StateFont", value);
                    CreateStateFont();
                }
            }
        }
        /// <summary>
        /// The float comparison is exact, so any different size, however small the difference,
        /// triggers a save and a rebuild.
        /// </summary>
        public float StateFontSize
        {
            get { return m_stateFontSize; }
            set
            {
                if (m_stateFontSize != value)
                {
                    m_stateFontSize = value;
                    SetCfgValue("StateFontSize", value);
                    CreateStateFont();
                }
            }
        }
        /// <summary>
        /// Color equality compares the named-colour state as well as the ARGB value. Setting a
        /// named colour over the same ARGB value read from the file therefore still counts as a
        /// change and saves.
        /// </summary>
        public Color StateFontColor
        {
            get { return m_stateFontColor; }
            set
            {
                if (m_stateFontColor != value)
                {
                    m_stateFontColor = value;
                    // The colour is stored as its signed ARGB integer, the form that GetXmlColor
                    // parses back.
                    SetCfgColor("StateFontColor", value);
                    CreateStateFont();
                }
            }
        }

        /// <summary>
        /// Used only by CreateHeaderFont. The base class always returns Regular, and an override
        /// changes the header style without touching the stored settings.
        /// </summary>
        protected virtual FontStyle headerStyle
        {
            get { return FontStyle.Regular; }

        }
        /// <summary>
        /// Same dispose-then-rebuild scheme as CreateStateFont, but passes headerStyle so that a
        /// derived class can change the style.
        /// </summary>
        protected virtual void CreateHeaderFont()
        {
            if (m_headerFontLive != null)
                m_headerFontLive.Dispose();
            if (m_headerBrush != null)
                m_headerBrush.Dispose();

            m_headerFontLive = new Font(m_headerFont, m_headerFontSize, headerStyle);
            m_headerBrush = new SolidBrush(m_headerFontColor);
        }

        /** font and brush for the Header color*/
        protected SolidBrush m_headerBrush = null;
        /// <summary>
        /// Built together with m_headerBrush from m_headerFont, m_headerFontSize and
        /// m_headerFontColor, and null until first used.
        /// </summary>
        protected Font m_headerFontLive = null;
        protected string m_headerFont;
        /// <summary>
        /// Virtual, so a derived class can supply its own header brush. In this class it is built
        /// lazily along with the header font.
        /// </summary>
        public virtual SolidBrush HeaderBrush
        {
            get
            {
                if (m_headerBrush == null)
                    CreateHeaderFont();
                return m_headerBrush;
            }
        }

        public Font HeaderFont
        {
            get
            {
                if (m_headerFontLive == null)
                    CreateHeaderFont();
                return m_headerFontLive;
            }
        }

        /// <summary>
        /// A changed header family is saved and the header font and brush are rebuilt immediately.
        /// </summary>
        public string HeaderFontString
        {
            get { return m_headerFont; }
            set
            {
                if (m_headerFont != value)
                {
                    m_headerFont = value;
                    SetCfgValue("HeaderFont", value);
                    CreateHeaderFont();
                }
            }
        }

        // Export page size of cfg file
        protected int m_exportPageHeight;
        /// <summary>
        /// Read from the file with defaults of 800 wide by 1200 high. No range is checked on read
        /// or on set.
        /// </summary>
        protected int m_exportPageWidth;
        /// <summary>
        /// Saves only on change and accepts any integer, unlike the margin setters.
        /// </summary>
        public int ExportPageHeight
        {
            get { return m_exportPageHeight; }
            set
            {
                if (m_exportPageHeight != value)
                {
                    m_exportPageHeight = value;
                    SetCfgValue("ExportPageHeight", value);
                }
            }
        }
        public int ExportPageWidth
        {
            get { return m_exportPageWidth; }
            set
            {
                if (m_exportPageWidth != value)
                {
                    m_exportPageWidth = value;
                    SetCfgValue("ExportPageWidth", value);
                }
            }
        }

        // preferred jpeg export folder
        protected string m_JPGExportFolder;
        /// <summary>
        /// Defaults to the user's Personal folder when the file has no entry, and saves on change.
        /// </summary>
        public string JPGExportFolder
        {
            get { return m_JPGExportFolder; }
            set
            {
                if (m_JPGExportFolder != value)
                {
                    m_JPGExportFolder = value;
                    SetCfgValue("JPGExportFolder", value);
                }
            }
        }

        /// <summary>
        /// Declared after CreateHeaderFont uses them, which is fine because C# field order inside a
        /// class does not affect use.
        /// </summary>
        protected float m_headerFontSize;
        protected Color m_headerFontColor;
        public float HeaderFontSize
        {
            get { return m_headerFontSize; }
            set
            {
                if (m_headerFontSize != value)
                {
                    m_headerFontSize = value;
                    SetCfgValue("HeaderFontSize", value);
                    CreateHeaderFont();
                }
            }
        }
        public Color HeaderFontColor
        {
            get { return m_headerFontColor; }
            set
            {
                if (m_headerFontColor != value)
                {
                    m_headerFontColor = value;
                    SetCfgColor("HeaderFontColor", value);
                    CreateHeaderFont();
                }
            }
        }

        /** font and brush for the Type color*/
        protected SolidBrush m_typeBrush = null;
        /// <summary>
        /// Built together with m_typeBrush from the type name, size and colour, and null until
        /// first used.
        /// </summary>
        protected Font m_typeFontLive = null;
        protected string m_typeFont;
        /// <summary>
        /// Used only by CreateTypeFont. The base class returns Regular, and an override changes the
        /// style of the type font.
        /// </summary>
        protected virtual FontStyle TypeStyle
        {
            get { return FontStyle.Regular; }

        }
        /// <summary>
        /// Disposes and rebuilds the type font and brush, passing TypeStyle to the Font
        /// constructor.
        /// </summary>
        protected virtual void CreateTypeFont()
        {
            if (m_typeFontLive != null)
                m_typeFontLive.Dispose();
            if (m_typeBrush != null)
                m_typeBrush.Dispose();

            m_typeFontLive = new Font(m_typeFont, m_typeFontSize, TypeStyle);
            m_typeBrush = new SolidBrush(m_typeFontColor);
        }

        /// <summary>
        /// Lazily builds the type font and brush on first access.
        /// </summary>
        public virtual SolidBrush TypeBrush
        {
            get
            {
                if (m_typeBrush == null)
                    CreateTypeFont();
                return m_typeBrush;
            }
        }
        public Font TypeFont
        {
            get
            {
                if (m_typeFontLive == null)
                    CreateTypeFont();
                return m_typeFontLive;
            }
        }

        /// <summary>
        /// A changed type family is saved and the type font and brush are rebuilt immediately.
        /// </summary>
        public string TypeFontString
        {
            get { return m_typeFont; }
            set
            {
                if (m_typeFont != value)
                {
                    m_typeFont = value;
                    SetCfgValue("TypeFont", value);
                    CreateTypeFont();
                }
            }
        }

        protected float m_typeFontSize;
        protected Color m_typeFontColor;
        public float TypeFontSize
        {
            get { return m_typeFontSize; }
            set
            {
                if (m_typeFontSize != value)
                {
                    m_typeFontSize = value;
                    SetCfgValue("TypeFontSize", value);
                    CreateTypeFont();
                }
            }
        }
        public Color TypeFontColor
        {
            get { return m_typeFontColor; }
            set
            {
                if (m_typeFontColor != value)
                {
                    m_typeFontColor = value;
                    SetCfgColor("TypeFontColor", value);
                    CreateTypeFont();
                }
            }
        }

        /** font and brush for the Body color*/
        protected SolidBrush m_bodyBrush = null;
        /// <summary>
        /// Built together with m_bodyBrush from the body name, size and colour, always in the
        /// default regular style.
        /// </summary>
        protected Font m_bodyFontLive = null;
        protected string m_bodyFont;
        /// <summary>
        /// Disposes the brush before the font, the reverse of the other Create methods. The two
        /// objects are independent, so the order has no effect.
        /// </summary>
        protected virtual void CreateBodyFont()
        {
            if (m_bodyBrush != null)
                m_bodyBrush.Dispose();
            if (m_bodyFontLive != null)
                m_bodyFontLive.Dispose();

            m_bodyFontLive = new Font(m_bodyFont, m_bodyFontSize);
            m_bodyBrush = new SolidBrush(m_bodyFontColor);
        }

        public SolidBrush BodyBrush
        {
            get
            {
                if (m_bodyBrush == null)
                    CreateBodyFont();
                return m_bodyBrush;
            }
        }

        public Font BodyFont
        {
            get
            {
                if (m_bodyFontLive == null)
                    CreateBodyFont();
                return m_bodyFontLive;
            }
        }
        /// <summary>
        /// A changed body family is saved and the body font and brush are rebuilt immediately.
        /// </summary>
        public string BodyFontString
        {
            get { return m_bodyFont; }
            set
            {
                if (m_bodyFont != value)
                {
                    m_bodyFont = value;
                    SetCfgValue("BodyFont", value);
                    CreateBodyFont();
                }
            }
        }

        protected float m_bodyFontSize;
        protected Color m_bodyFontColor;
        public float BodyFontSize
        {
            get { return m_bodyFontSize; }
            set
            {
                if (m_bodyFontSize != value)
                {
                    m_bodyFontSize = value;
                    SetCfgValue("BodyFontSize", value);
                    CreateBodyFont();
                }
            }
        }
        public Color BodyFontColor
        {
            get { return m_bodyFontColor; }
            set
            {
                if (m_bodyFontColor != value)
                {
                    m_bodyFontColor = value;
                    SetCfgColor("BodyFontColor", value);
                    CreateBodyFont();
                }
            }
        }
        
        // left and right margins for the blocks
        protected float m_blocksLeftMargin;
        /// <summary>
        /// The margins are fractions of the drawing width. The setter silently ignores values below
        /// 0.05 and values that leave less than 0.10 before the right margin. For example, with a
        /// right margin of 0.75, a value of 0.70 is rejected and 0.60 is accepted.
        /// </summary>
        public float BlocksLeftMargin
        {
            get { return m_blocksLeftMargin; }
            set
            {
                if (m_blocksLeftMargin != value)
                {
                    if (value < 0.05f)
                        return;
                    if (m_blocksRightMargin - value < 0.10f)
                        return;
                    m_blocksLeftMargin = value;
                    SetCfgValue("BlocksLeftMargin", value);
                }
            }
        }

        protected float m_blocksRightMargin;
        /// <summary>
        /// The setter silently ignores values above 0.95 and values that leave less than 0.10 after
        /// the left margin. For example, with a left margin of 0.25, a value of 0.30 is rejected
        /// and 0.60 is accepted.
        /// </summary>
        public float BlocksRightMargin
        {
            get { return m_blocksRightMargin; }
            set
            {
                if (m_blocksRightMargin != value)
                {
                    if (value > 0.95f)
                        return;
                    if (value - m_blocksLeftMargin < 0.10f)
                        return;
                    m_blocksRightMargin = value;
                    SetCfgValue("BlocksRightMargin", value);
                }
            }
        }

        // connector width and box border width
        protected int m_connectorWidth;
        /// <summary>
        /// Saves only on change. Any integer is accepted.
        /// </summary>
        public int ConnectorWidth
        {
            get { return m_connectorWidth; }
            set
            {
                if (m_connectorWidth != value)
                {
                    m_connectorWidth = value;
                    SetCfgValue("ConnectorWidth", value);
                }
            }
        }

        /// <summary>
        /// Saves only on change. Any integer is accepted.
        /// </summary>
        protected int m_boxBorderWidth;
        public int BoxBorderWidth
        {
            get { return m_boxBorderWidth; }
            set
            {
                if (m_boxBorderWidth != value)
                {
                    m_boxBorderWidth = value;
                    SetCfgValue("BoxBorderWidth", value);
                }
            }
        }

        /// <summary>
        /// This setter differs from the others: it runs even when the value is unchanged and never
        /// writes to the file, so only the stored value loaded by ReadXmlValues persists.
        /// </summary>
        private Color m_bar0Color;
        private SolidBrush m_bar0Brush = null;
        public virtual Color Bar0Color
        {
            get { return m_bar0Color; }
            set
            {
                m_bar0Color = value;
                if (m_bar0Brush != null)
                    m_bar0Brush.Dispose();
                m_bar0Brush = new SolidBrush(m_bar0Color);
            }
        }

        /// <summary>
        /// There is no lazy creation here. The brush stays null until Bar0Color is set, which
        /// ReadXmlValues does during construction.
        /// </summary>
        public virtual SolidBrush Bar0Brush
        {
            get { return m_bar0Brush; }
        }

        private Color m_bar1Color;
        private SolidBrush m_bar1Brush = null;
        public virtual Color Bar1Color
        {
            get { return m_bar1Color; }
            set
            {
                m_bar1Color = value;
                if (m_bar1Brush != null)
                    m_bar1Brush.Dispose();
                m_bar1Brush = new SolidBrush(m_bar1Color);
            }
        }

        public virtual SolidBrush Bar1Brush
        {
            get { return m_bar1Brush; }
        }


        
        /// <summary>
        /// LoadConfig calls virtual methods, so overrides run before a derived constructor's body
        /// has run.
        /// </summary>
        public SchemaOptions()
        {
            LoadConfig();
            m_instance = this;
        }

        /// <summary>
        /// Null until LoadConfig runs. While it is null, SetCfgValue and SetCfgListValue do
        /// nothing.
        /// </summary>
        protected XmlDocument cfgDoc;
        /// <summary>
        /// Virtual, so a derived class can point LoadConfig and SaveConfig at another file.
        /// </summary>
        protected virtual string GetConfigFileName()
        {
            return GetConfigFileName("VelriRen");
        }
        public virtual void LoadConfig()
        {
            try
            {
                string configFileName = this.GetConfigFileName();
                XmlElement root;
                bool save = false;

                // try to get the root element of the config file
                cfgDoc = new XmlDocument();
                // With a null resolver, loading does not fetch external DTDs or entities named in
                // the file.
                cfgDoc.XmlResolver = null;
                // When the file is missing, a new ViewConfig root is created and saved after the
                // defaults are read, so the new file holds every default element. Defaults added
                // to an existing file are not saved here and reach disk only with the next
                // setter's save.
                if (File.Exists(configFileName))
                {
                    cfgDoc.Load(configFileName);
                    root = cfgDoc.DocumentElement;
                }
                else
                {
                    root = cfgDoc.CreateElement("ViewConfig");
                    cfgDoc.AppendChild(root);
                    save = true;
                }
                // ReadXmlValues takes the root from cfgDoc itself and does not use the local root.
                ReadXmlValues();
                if (save)
                    SaveConfig();
            }
            catch (Exception ex)
            {
                // Any failure in loading or parsing ends up here. The settings then start again
                // from their defaults in a new document, as for a missing file.
                MessageBox.Show("GetConfig Exception: " + ex.ToString(), "Exception Loading Configuration");
                cfgDoc = new XmlDocument();
                cfgDoc.AppendChild(cfgDoc.CreateElement("ViewConfig"));
                // Nothing is saved in this path. The next setter that saves writes this
                // defaults-only document over the file that failed to load.
                ReadXmlValues();
            }
        }

        /// <summary>
        /// A missing element is created holding the default's text, and that default is returned.
        /// Text that does not parse, such as "abc", also yields the default, and the element is
        /// left as it is. Formatting and parsing both use the current culture, so 0.25 is written
        /// as "0,25" under a comma-decimal culture.
        /// </summary>
        protected float GetXmlFloat(string elemName, float defaultValue)
        {
            float value;
            if (Single.TryParse(getElementValue(rootElem, elemName,
                defaultValue.ToString()), out value))
                return value;
            return defaultValue;
        }

        /// <summary>
        /// Behaves like GetXmlFloat: a missing element is created holding the default, and
        /// unparsable text yields the default.
        /// </summary>
        protected int GetXmlInt(string elemName, int defaultValue)
        {
            int value;
            if (Int32.TryParse(getElementValue(rootElem, elemName,
                defaultValue.ToString()), out value))
                return value;
            return defaultValue;
        }
        /// <summary>
        /// The colour is read as a signed ARGB integer. For example, opaque black, stored as
        /// -16777216, comes back as black. FormatException and OverflowException from Int32.Parse
        /// are SystemExceptions, so bad text returns the default.
        /// </summary>
        protected Color GetXmlColor(string elemName, Color defaultValue)
        {
            try
            {
                string s = getElementValue(rootElem, elemName, null);
                if (string.IsNullOrEmpty(s))
                    return defaultValue;
                return Color.FromArgb(Int32.Parse(s));
            }
            catch (SystemException)
            { }
            return defaultValue;
        }

        /// <summary>
        /// Returns the text of each Item child, in document order. A missing list element gives an
        /// empty list and, unlike the scalar getters, is not created.
        /// </summary>
        protected List<string> GetXmlList(string elemName)
        {
            try
            {
                List<string> list = new List<string>();
                XmlElement list_elt = (XmlElement)rootElem.SelectSingleNode(elemName);
                if (list_elt == null)
                    return list;
                XmlNodeList items = list_elt.SelectNodes("Item");
                foreach (XmlElement elt in items)
                {
                    list.Add(elt.InnerText);
                }
                return list;
            }
            catch (SystemException)
            { }

            return new List<string>();
        }

        /// <summary>
        /// rootElem must be set before any of the GetXml helpers run. Colours for the bars go
        /// through their property setters so that their brushes exist. Fonts are only stored here
        /// and built lazily later.
        /// </summary>
        protected virtual void ReadXmlValues()
        {
            // pickup the recent files list
            rootElem = cfgDoc.DocumentElement;
            // Each missing element is appended with its default value through the three-argument
            // getElementValue.
            m_fileOpenFolder = getElementValue(rootElem, "FileOpenFolder", 
                                                         @"c:\program files\privitec\viewer\schemas");
            m_JPGExportFolder = getElementValue(rootElem, "JPGExportFolder", 
                                          Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            m_recentFiles = GetXmlList("RecentFiles");

            Bar0Color = GetXmlColor("Bar0Color", Color.FromArgb(215, 218, 235));
            Bar1Color = GetXmlColor("Bar1Color", Color.FromArgb(235, 229, 215));

            // the detail font and color
            m_stateFont = getElementValue(rootElem, "StateFont", "Arial");
            // A missing colour element is created, but it does not receive the default's ARGB
            // text, so it stays empty until a setter writes it.
            m_stateFontColor = GetXmlColor("StateFontColor", Color.FromArgb(10, 9, 144));
            m_stateFontSize = GetXmlFloat("StateFontSize", 13);

            //* the header font and color
            m_headerFont = getElementValue(rootElem, "HeaderFont", "Arial");
            m_headerFontSize = GetXmlFloat("HeaderFontSize", 12);
            m_headerFontColor = GetXmlColor("HeaderFontColor", Color.DarkGreen);

            //* the type font and color
            m_typeFont = getElementValue(rootElem, "TypeFont", "Arial");
            m_typeFontSize = GetXmlFloat("TypeFontSize", 12);
            m_typeFontColor = GetXmlColor("TypeFontColor", Color.DarkGreen);

            //* the body font and color
            m_bodyFont = getElementValue(rootElem, "BodyFont", "Arial");
            m_bodyFontSize = GetXmlFloat("BodyFontSize", 8);
            m_bodyFontColor = GetXmlColor("BodyFontColor", Color.Black);

            // left and right margins for the blocks
            m_blocksLeftMargin = GetXmlFloat("BlocksLeftMargin", 0.25F);
            m_blocksRightMargin = GetXmlFloat("BlocksRightMargin", 0.75F);
            m_connectorWidth = GetXmlInt("ConnectorWidth", 2);
            m_boxBorderWidth = GetXmlInt("BoxBorderWidth", 2);
            // bombproof the margins that was to narrow to see anything
            if (m_blocksLeftMargin > 0.4f)
                m_blocksLeftMargin = 0.25f;
            // These checks are stricter than the setters: the left margin must stay within 0.05 to
            // 0.4 and the right within 0.6 to 0.95. A left margin of 0.5 set earlier, which the
            // setter accepted against a right margin of 0.75, comes back as 0.25 here. The
            // correction is made only in memory.
            if (m_blocksLeftMargin < 0.05f)
                m_blocksLeftMargin = 0.25f;
            if (m_blocksRightMargin < 0.6f)
                m_blocksRightMargin = 0.75f;
            if (m_blocksRightMargin > 0.95f)
                m_blocksRightMargin = 0.75f;

            // export page size
            m_exportPageWidth = GetXmlInt("ExportPageWidth", 800);
            m_exportPageHeight = GetXmlInt("ExportPageHeight", 1200);
        }
        /// <summary>
        /// These hold absolute positions computed by SetMargins, not fractions. They keep their old
        /// values until SetMargins is called again after a width or margin change.
        /// </summary>
        public float BlockLeftMargin;
        public float BlockRightMargin;
        /// <summary>
        /// Converts the fractional margins to positions for the given width. For example, width 800
        /// with margins 0.25 and 0.75 gives 200 and 600.
        /// </summary>
        public void SetMargins(int width)
        {
            float fWidth = width;
            BlockLeftMargin = (BlocksLeftMargin * fWidth);
            BlockRightMargin = (BlocksRightMargin * fWidth);
        }

        /// <summary>
        /// Writes the whole document. It runs on every SetCfgValue and SetCfgListValue call, so
        /// each changed setting rewrites the file. Exceptions from Save reach the caller.
        /// </summary>
        public virtual void SaveConfig()
        {
            string configFileName = this.GetConfigFileName();
            cfgDoc.Save(configFileName);
        }

        /// <summary>
        /// Storing ToArgb as an integer makes the value round-trip through GetXmlColor's
        /// Int32.Parse and Color.FromArgb.
        /// </summary>
        protected virtual void SetCfgColor(string name, Color value)
        {
            SetCfgValue(name, value.ToArgb());
        }
        /// <summary>
        /// The name is used as an XPath, so it must be a plain element name. The value must not be
        /// null, because GetType is called on it. Only the first matching child is updated, and it
        /// is created if missing.
        /// </summary>
        protected virtual void SetCfgValue(string name, object value)
        {
            if (cfgDoc == null)
                return;
            string stringVal = (value.GetType() == typeof(string)) ? (string)value : value.ToString();
            XmlElement existing = (XmlElement)cfgDoc.DocumentElement.SelectSingleNode(name);
            if (existing == null)
            {
                existing = cfgDoc.CreateElement(name);
                cfgDoc.DocumentElement.AppendChild(existing);
            }
            existing.InnerText = stringVal;
            SaveConfig();
        }

        /// <summary>
        /// RemoveAll clears the element's existing children and attributes, and then one Item child
        /// is written for each string. This is the shape that GetXmlList reads back.
        /// </summary>
        protected virtual void SetCfgListValue(string name, List<string> list)
        {
            if (cfgDoc == null)
                return;
            XmlElement existing = (XmlElement)cfgDoc.DocumentElement.SelectSingleNode(name);
            if (existing == null)
            {
                existing = cfgDoc.CreateElement(name);
                cfgDoc.DocumentElement.AppendChild(existing);
            }
            existing.RemoveAll();
            foreach (String str in list)
            {
                XmlElement elt = cfgDoc.CreateElement("Item");
                elt.InnerText = str;
                existing.AppendChild(elt);
            }
            SaveConfig();
        }
        # endregion
    }
}
