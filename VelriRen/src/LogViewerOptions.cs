/*
 * Holds the log viewer's settings. ReadXmlValues loads them once from the config document, with a
 * default for each missing value, and changes are written back through the SchemaOptions helpers.
 * The delay properties are saved only when their value actually changes, and the recent search
 * list is kept most recent first and capped in size. Fonts and colors for headers, bodies and the
 * state text are read here, and CreateStateFont rebuilds the live state font and brush from them.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace VelriRen
{
    /// <summary>
    /// manages configuration information for Log Viewer control, handling persistence also.
    /// </summary>
    public class LogViewerOptions : SchemaOptions
    {
        #region member data

        // Recent Searches:
        protected List<string> m_recentSearches;
        public float activeColumnGap = 4.0f;
        public float activeSpanWidth;
        public float activeTypeWidth;

        // delays:
        protected int m_delayFlagMilliseconds;     // milliseconds at which to change color to show very long delay between software lines log lines
        protected int m_delayWarnMilliseconds;     // milliseconds at which to change color to warning of long response time.
        protected int m_delayInfoMilliseconds;     // milliseconds at which to change color to warning of a noticeable delay 

        #endregion

        #region constructor

        public LogViewerOptions()
        {
        }
        #endregion

        #region recent searches: saved in main config file
        public virtual List<string> RecentSearches
        {
            get { return m_recentSearches; }
        }
        /// <summary>
        /// Moves an existing entry to the front instead of adding a duplicate, and the loop stops
        /// right after Remove so the list is not enumerated after it changes. With 20 entries,
        /// adding a new name makes 21, and the oldest, now at index 20, is dropped. The whole list
        /// is then written under "RecentSearches".
        /// </summary>
        public virtual void AddRecentSearch(string folderName)
        {
            // make sure it isn't already in the list, and make sure it is the most recent entry
            foreach (string s in m_recentSearches)
            {
                if (s == folderName)
                {
                    m_recentSearches.Remove(s);
                    break;
                }
            }
            m_recentSearches.Insert(0, folderName);
            if (m_recentSearches.Count > 20)
            {
                m_recentSearches.RemoveAt(20);  // keep it from growing indefinitely
            }
            SetCfgListValue("RecentSearches", m_recentSearches);
        }
        #endregion

        #region log timing properties
        // delay to mark, in milliseconds
        public int DelayFlagMilliseconds
        {
            get { return m_delayFlagMilliseconds; }
            set
            {
                // The equality check skips the config write when the value is unchanged, and the
                // other two delay setters work the same way.
                if (m_delayFlagMilliseconds != value)
                {
                    m_delayFlagMilliseconds = value;
                    SetCfgValue("DelayFlagMilliseconds", value);
                }
            }
        }
        // delay to warn, in milliseconds
        public int DelayWarnMilliseconds
        {
            get { return m_delayWarnMilliseconds; }
            set
            {
                if (m_delayWarnMilliseconds != value)
                {
                    m_delayWarnMilliseconds = value;
                    SetCfgValue("DelayWarnMilliseconds", value);
                }
            }
        }
        // delay to inform, in milliseconds
        public int DelayInfoMilliseconds
        {
            get { return m_delayInfoMilliseconds; }
            set
            {
                if (m_delayInfoMilliseconds != value)
                {
                    m_delayInfoMilliseconds = value;
                    SetCfgValue("DelayInfoMilliseconds", value);
                }
            }
        }
        #endregion

        #region misc properties
        protected override FontStyle headerStyle
        {
            get { return FontStyle.Bold; }
        }
        protected override string GetConfigFileName()
        {
            return GetConfigFileName("LogViewer");
        }
        protected override void CreateStateFont()
        {
            // The old font and brush are disposed before they are replaced, so repeated calls
            // release the earlier GDI objects.
            if (m_stateFontLive != null) { m_stateFontLive.Dispose(); }
            if (m_stateBrush != null) { m_stateBrush.Dispose(); }
            m_stateFontLive = new Font(m_stateFont, m_stateFontSize, FontStyle.Bold);
            m_stateBrush = new SolidBrush(m_stateFontColor);
        }

        #endregion

        /// <summary>
        /// Read persisted values. Called once, when initialized.
        /// </summary>
        protected override void ReadXmlValues()
        {
            // rootElem must be set first because the getElementValue calls below read from it.
            rootElem = cfgDoc.DocumentElement;

            m_recentFiles = GetXmlList("RecentFiles");
            Bar0Color = GetXmlColor("Bar0Color", Color.FromArgb(226, 226, 214));
            Bar1Color = GetXmlColor("Bar1Color", Color.FromArgb(236, 236, 224));

            // The defaults are 10,000 ms to flag, 1,000 ms to warn and 100 ms to inform, so the
            // thresholds rise from inform to warn to flag.
            m_delayFlagMilliseconds = GetXmlInt("DelayFlagMilliseconds", 10 * 1000);
            m_delayWarnMilliseconds = GetXmlInt("DelayWarnMilliseconds", 1 * 1000);
            m_delayInfoMilliseconds = GetXmlInt("DelayInfoMilliseconds", 100);

            m_fileOpenFolder = getElementValue(rootElem, "FileOpenFolder", @"c:\program files\privitec\viewer\data");  // last used
            m_recentSearches = GetXmlList("RecentSearches");

            m_stateFont = getElementValue(rootElem, "StateFont", "Arial");
            m_stateFontSize = GetXmlFloat("StateFontSize", 10.5f);
            m_stateFontColor = GetXmlColor("StateFontColor", Color.DarkBlue);

            m_headerFont = getElementValue(rootElem, "HeaderFont", "Arial");
            m_headerFontSize = GetXmlFloat("HeaderFontSize", 11f);
            m_headerFontColor = GetXmlColor("HeaderFontColor", Color.DarkGreen);

            m_bodyFont = getElementValue(rootElem, "BodyFont", "Arial");
            m_bodyFontSize = GetXmlFloat("BodyFontSize", 8.5f);
            m_bodyFontColor = GetXmlColor("BodyFontColor", Color.Black);

            m_blocksLeftMargin = GetXmlFloat("BlocksLeftMargin", 0.25f);
            m_blocksRightMargin = GetXmlFloat("BlocksRightMargin", 0.45f);
            m_connectorWidth = GetXmlInt("ConnectorWidth", 2);
            m_boxBorderWidth = GetXmlInt("BoxBorderWidth", 2);

            // validate the margins:
            if (m_blocksLeftMargin > 0.6f) m_blocksLeftMargin = 0.25f;
            if (m_blocksLeftMargin < 0.05f) m_blocksLeftMargin = 0.25f;
            if (m_blocksRightMargin < 0.05f) m_blocksRightMargin = 0.45f;
            if (m_blocksRightMargin > 0.95f) m_blocksRightMargin = 0.45f;
        }

    }
}
