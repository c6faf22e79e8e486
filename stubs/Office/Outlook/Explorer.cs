// Stand-in for Outlook's explorer window (Microsoft.Office.Interop.Outlook Explorer, see README):
// the main window with its command bars (tool strips the add-in adds to), the list of mails and
// a preview of the selected one. A double-click opens a mail; File > New Mail composes one.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// A WinForms form standing in for Outlook's explorer window: it lists the sample mails,
    /// previews the body of a single selected mail, and renames a row's subject when that mail
    /// raises Changed. Its File menu and a double-click open mails through MailItem.Display, and
    /// its Selection property hands the add-in the selected mails.
    /// </summary>
    public class Explorer : Form
    {
        private readonly Application m_Application;
        private readonly CommandBars m_CommandBars;
        private readonly ListView m_Mails = new ListView();
        private readonly TextBox m_Preview = new TextBox();

        internal Explorer(Application application, List<MailItem> mails)
        {
            m_Application = application;
            Text = "Inbox - Outlook (stand-in)";
            Size = new Size(900, 600);

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("&New Mail", null, delegate { ((MailItem)m_Application.CreateItem(OlItemType.olMailItem)).Display(false); });
            file.DropDownItems.Add("&Open", null, delegate { OpenSelected(); });
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add("E&xit", null, delegate { Close(); });
            menu.Items.Add(file);

            Panel bars = new Panel();
            bars.Dock = DockStyle.Top;
            bars.AutoSize = true;
            bars.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_CommandBars = new CommandBars(bars);

            m_Mails.View = View.Details;
            m_Mails.FullRowSelect = true;
            m_Mails.HideSelection = false;
            m_Mails.Dock = DockStyle.Fill;
            m_Mails.Columns.Add("From", 140);
            m_Mails.Columns.Add("Subject", 420);
            m_Mails.Columns.Add("Received", 130);
            m_Mails.Columns.Add("Attachments", 160);
            foreach (MailItem mail in mails)
            {
                ListViewItem row = new ListViewItem(new string[] { mail.From, mail.Subject, mail.Received.ToString("g"), mail.AttachmentNames });
                row.Tag = mail;
                m_Mails.Items.Add(row);
                mail.Changed += delegate { row.SubItems[1].Text = mail.Subject; };
            }
            m_Mails.SelectedIndexChanged += delegate { ShowPreview(); };
            m_Mails.DoubleClick += delegate { OpenSelected(); };

            m_Preview.Multiline = true;
            m_Preview.ReadOnly = true;
            m_Preview.ScrollBars = ScrollBars.Vertical;
            m_Preview.Dock = DockStyle.Bottom;
            m_Preview.Height = 200;

            Controls.Add(m_Preview);
            Controls.Add(bars);
            Controls.Add(menu);
            Controls.Add(m_Mails);
            m_Mails.BringToFront();
            MainMenuStrip = menu;
            // The first mail starts selected; Mono keeps a list view's selection only once the
            // list has its window, so until then Selection gives that mail.
            Load += delegate
            {
                if (m_Mails.Items.Count > 0)
                    m_Mails.Items[0].Selected = true;
            };
            ActiveControl = m_Mails;
        }

        public CommandBars CommandBars { get { return m_CommandBars; } }

        /// <summary>The mails selected in the list.</summary>
        public Selection Selection
        {
            get
            {
                List<MailItem> items = new List<MailItem>();
                if (!m_Mails.IsHandleCreated && (m_Mails.Items.Count > 0))
                    items.Add((MailItem)m_Mails.Items[0].Tag);
                foreach (ListViewItem row in m_Mails.SelectedItems)
                    items.Add((MailItem)row.Tag);
                return new Selection(items);
            }
        }

        private void ShowPreview()
        {
            m_Preview.Text = (m_Mails.SelectedItems.Count == 1) ? ((MailItem)m_Mails.SelectedItems[0].Tag).Body.Replace("\r\n", "\n").Replace("\n", "\r\n") : string.Empty;
        }

        private void OpenSelected()
        {
            if (m_Mails.SelectedItems.Count == 1)
                ((MailItem)m_Mails.SelectedItems[0].Tag).Display(false);
        }
    }
}
