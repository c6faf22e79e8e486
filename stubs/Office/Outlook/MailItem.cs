// Stand-in for Outlook's mail item (Microsoft.Office.Interop.Outlook MailItem, Attachments,
// Attachment, OlBodyFormat, see README): a sample mail read from stubs/Office/SampleMails, or a new
// mail made by Application.CreateItem; Display opens it in a mail window (inspector).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlBodyFormat
    {
        olFormatPlain = 1,
        olFormatHTML = 2,
        olFormatRichText = 3
    }

    public class MailItem
    {
        private readonly Application m_Application;
        private readonly Attachments m_Attachments = new Attachments();
        private readonly bool m_Received;
        private string m_Subject = string.Empty;
        private string m_Body = string.Empty;
        private string m_HTMLBody = string.Empty;
        private OlBodyFormat m_BodyFormat = OlBodyFormat.olFormatHTML;
        private bool m_Saved = true;

        /// <summary>A new mail to compose.</summary>
        internal MailItem(Application application)
        {
            m_Application = application;
            From = string.Empty;
            To = string.Empty;
        }

        /// <summary>
        /// A received mail from a sample file: &lt;mail from to received&gt; with &lt;subject&gt;,
        /// &lt;body format="html|plain"&gt; and &lt;attachment&gt; elements naming files beside it.
        /// </summary>
        internal MailItem(Application application, string file)
        {
            m_Application = application;
            m_Received = true;
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlElement mail = doc.DocumentElement;
            From = mail.GetAttribute("from");
            To = mail.GetAttribute("to");
            Received = DateTime.Parse(mail.GetAttribute("received"), System.Globalization.CultureInfo.InvariantCulture);
            m_Subject = mail.SelectSingleNode("subject").InnerText;
            XmlElement body = (XmlElement)mail.SelectSingleNode("body");
            if (body.GetAttribute("format") == "html")
                HTMLBody = body.InnerText;
            else
            {
                m_BodyFormat = OlBodyFormat.olFormatPlain;
                m_Body = body.InnerText;
            }
            foreach (XmlNode attachment in mail.SelectNodes("attachment"))
                m_Attachments.Add(new Attachment(Path.Combine(Path.GetDirectoryName(file), attachment.InnerText)));
        }

        /// <summary>Raised when the subject changes, so that the windows showing the mail update.</summary>
        internal event EventHandler Changed;

        internal string From { get; private set; }

        internal string To { get; private set; }

        internal DateTime Received { get; private set; }

        internal string AttachmentNames
        {
            get
            {
                List<string> names = new List<string>();
                foreach (Attachment attachment in m_Attachments)
                    names.Add(attachment.FileName);
                return string.Join(", ", names.ToArray());
            }
        }

        /// <summary>True for a received mail (opens for reading), false for a new one (opens for composing).</summary>
        internal bool IsReceived { get { return m_Received; } }

        public string Subject
        {
            get { return m_Subject; }
            set
            {
                m_Subject = value ?? string.Empty;
                m_Saved = false;
                EventHandler changed = Changed;
                if (changed != null)
                    changed(this, EventArgs.Empty);
            }
        }

        /// <summary>The plain text; of an HTML mail, its HTML without the markup.</summary>
        public string Body
        {
            get { return m_Body; }
            internal set { m_Body = value; }
        }

        /// <summary>Setting it makes the mail an HTML mail and its Body the text of the HTML.</summary>
        public string HTMLBody
        {
            get { return m_HTMLBody; }
            set
            {
                m_HTMLBody = value ?? string.Empty;
                m_BodyFormat = OlBodyFormat.olFormatHTML;
                string text = Regex.Replace(m_HTMLBody, @"<(br|/p|/li|/tr|/div|/h\d)\b[^>]*>", "\r\n", RegexOptions.IgnoreCase);
                text = Regex.Replace(text, @"<(head|style|script)\b.*?</\1>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                m_Body = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty)).Trim();
            }
        }

        public OlBodyFormat BodyFormat
        {
            get { return m_BodyFormat; }
            set { m_BodyFormat = value; }
        }

        public Attachments Attachments { get { return m_Attachments; } }

        /// <summary>False from a change of the subject until Save.</summary>
        public bool Saved { get { return m_Saved; } }

        /// <summary>Keeps the mail's changes; the stand-in holds its mails in memory, so this marks them saved.</summary>
        public void Save()
        {
            m_Saved = true;
        }

        /// <summary>Opens the mail in a mail window; modal when Modal is true.</summary>
        public void Display(object Modal)
        {
            Inspector inspector = new Inspector(m_Application, this);
            if ((Modal is bool) && (bool)Modal)
                inspector.ShowDialog();
            else
                inspector.Show();
        }
    }

    public class Attachments : IEnumerable
    {
        private readonly List<Attachment> m_Attachments = new List<Attachment>();

        internal Attachments()
        {
        }

        public int Count { get { return m_Attachments.Count; } }

        internal void Add(Attachment attachment)
        {
            m_Attachments.Add(attachment);
        }

        public IEnumerator GetEnumerator()
        {
            return m_Attachments.GetEnumerator();
        }
    }

    /// <summary>An attachment of a mail: a file of the sample mails' folder.</summary>
    public class Attachment
    {
        private readonly string m_Source;

        internal Attachment(string source)
        {
            m_Source = source;
        }

        public string FileName { get { return Path.GetFileName(m_Source); } }

        /// <summary>Copies the attachment to the given file, overwriting it.</summary>
        public void SaveAsFile(string Path)
        {
            File.Copy(m_Source, Path, true);
        }
    }
}
