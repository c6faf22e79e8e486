// Stand-in for Outlook's application object (Microsoft.Office.Interop.Outlook Application,
// OlItemType, Selection, see README): the host program. It reads the sample mails of the
// SampleMails folder beside the program (the build copies it there) into its explorer window,
// opens mail windows (inspectors) and asks the connected add-in for their ribbon.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0
    }

    public class Application
    {
        private readonly Explorer m_Explorer;
        private readonly List<Inspector> m_Inspectors = new List<Inspector>();
        private readonly RibbonUI m_RibbonUI = new RibbonUI();
        private readonly Dictionary<string, XmlElement> m_CustomUI = new Dictionary<string, XmlElement>();

        /// <summary>Starts the stand-in Outlook: its explorer window lists the sample mails.</summary>
        public Application()
        {
            List<MailItem> mails = new List<MailItem>();
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleMails");
            if (Directory.Exists(folder))
            {
                string[] files = Directory.GetFiles(folder, "*.xml");
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files)
                    mails.Add(new MailItem(this, file));
            }
            m_Explorer = new Explorer(this, mails);
        }

        /// <summary>
        /// The connected add-in (the host's side, set by the start program); mail windows ask it for
        /// their ribbon when it implements IRibbonExtensibility.
        /// </summary>
        public object AddIn { get; set; }

        public Explorer ActiveExplorer()
        {
            return m_Explorer;
        }

        /// <summary>The mail window activated last that is still open, else null.</summary>
        public Inspector ActiveInspector()
        {
            return (m_Inspectors.Count == 0) ? null : m_Inspectors[m_Inspectors.Count - 1];
        }

        public object CreateItem(OlItemType ItemType)
        {
            return new MailItem(this);
        }

        internal void Activated(Inspector inspector)
        {
            m_Inspectors.Remove(inspector);
            m_Inspectors.Add(inspector);
        }

        internal void Closed(Inspector inspector, Ribbon ribbon)
        {
            m_Inspectors.Remove(inspector);
            if (ribbon != null)
                m_RibbonUI.Remove(ribbon);
        }

        /// <summary>
        /// The add-in's ribbon for a window of that ribbon id, or null. As in Office, the add-in's
        /// GetCustomUI is asked once per ribbon id, and the XML's onLoad callback is then given the
        /// add-in's IRibbonUI.
        /// </summary>
        internal Ribbon CreateRibbon(string ribbonId)
        {
            IRibbonExtensibility addIn = AddIn as IRibbonExtensibility;
            if (addIn == null)
                return null;
            XmlElement customUI;
            if (!m_CustomUI.TryGetValue(ribbonId, out customUI))
            {
                string xml = addIn.GetCustomUI(ribbonId);
                if (!string.IsNullOrEmpty(xml))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xml);
                    customUI = doc.DocumentElement;
                }
                m_CustomUI.Add(ribbonId, customUI);
                if ((customUI != null) && customUI.HasAttribute("onLoad"))
                    Ribbon.Call(addIn, customUI.GetAttribute("onLoad"), m_RibbonUI);
            }
            if (customUI == null)
                return null;
            Ribbon ribbon = new Ribbon(customUI, addIn);
            m_RibbonUI.Add(ribbon);
            return ribbon;
        }
    }

    /// <summary>The mails selected in the explorer window; the index counts from 1.</summary>
    public class Selection
    {
        private readonly List<MailItem> m_Items;

        internal Selection(List<MailItem> items)
        {
            m_Items = items;
        }

        public int Count { get { return m_Items.Count; } }

        public object this[object Index]
        {
            get { return m_Items[Convert.ToInt32(Index) - 1]; }
        }
    }
}
