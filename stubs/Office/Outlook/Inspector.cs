// Stand-in for Outlook's mail window (Microsoft.Office.Interop.Outlook Inspector, see README): a
// received mail opens for reading (ribbon id Microsoft.Outlook.Mail.Read), a new one for composing
// (Microsoft.Outlook.Mail.Compose); the ribbon at its top is the add-in's, built from the add-in's
// GetCustomUI XML for that id. The body shows the mail's text, or the HTML of a new HTML mail.
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// A WinForms form standing in for Outlook's mail window: it asks the application for the
    /// add-in's ribbon under the read or compose ribbon id, and writes edits of the subject and
    /// body back to the mail. It follows the mail's Changed event for its title and subject box. It
    /// reports activation and closing to the application, which keeps ActiveInspector and the
    /// ribbon list current.
    /// </summary>
    public class Inspector : Form
    {
        private readonly MailItem m_Mail;

        internal Inspector(Application application, MailItem mail)
        {
            m_Mail = mail;
            Size = new Size(860, 560);
            Ribbon ribbon = application.CreateRibbon(mail.IsReceived ? "Microsoft.Outlook.Mail.Read" : "Microsoft.Outlook.Mail.Compose");

            TableLayoutPanel header = new TableLayoutPanel();
            header.Dock = DockStyle.Top;
            header.ColumnCount = 2;
            header.AutoSize = true;
            header.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80));
            header.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            TextBox subject = AddField(header, "Subject:", mail.Subject, !mail.IsReceived);
            subject.TextChanged += delegate { mail.Subject = subject.Text; };
            if (mail.IsReceived)
            {
                AddField(header, "From:", mail.From, false);
                AddField(header, "To:", mail.To, false);
                if (mail.Attachments.Count > 0)
                    AddField(header, "Attached:", mail.AttachmentNames, false);
            }

            TextBox body = new TextBox();
            body.Multiline = true;
            body.ScrollBars = ScrollBars.Both;
            body.Dock = DockStyle.Fill;
            body.ReadOnly = mail.IsReceived;
            // A received mail shows its text, a new HTML mail the HTML being composed.
            string text = (mail.IsReceived || (mail.BodyFormat == OlBodyFormat.olFormatPlain)) ? mail.Body : mail.HTMLBody;
            body.Text = text.Replace("\r\n", "\n").Replace("\n", "\r\n");
            body.TextChanged += delegate
            {
                if (mail.BodyFormat == OlBodyFormat.olFormatPlain)
                    mail.Body = body.Text;
                else
                    mail.HTMLBody = body.Text;
            };

            Controls.Add(body);
            Controls.Add(header);
            if (ribbon != null)
                Controls.Add(ribbon.Control);
            body.BringToFront();

            EventHandler showSubject = delegate
            {
                Text = (string.IsNullOrEmpty(mail.Subject) ? "Untitled" : mail.Subject) + (mail.IsReceived ? " - Message" : " - Message (compose)");
                if (subject.Text != mail.Subject)
                    subject.Text = mail.Subject;
            };
            showSubject(this, EventArgs.Empty);
            Shown += delegate { body.Select(0, 0); };
            mail.Changed += showSubject;
            application.Activated(this);
            Activated += delegate { application.Activated(this); };
            FormClosed += delegate
            {
                mail.Changed -= showSubject;
                application.Closed(this, ribbon);
            };
        }

        public object CurrentItem { get { return m_Mail; } }

        private static TextBox AddField(TableLayoutPanel header, string label, string value, bool editable)
        {
            Label caption = new Label();
            caption.Text = label;
            caption.AutoSize = true;
            caption.Anchor = AnchorStyles.Left;
            TextBox box = new TextBox();
            box.Text = value;
            box.ReadOnly = !editable;
            box.Dock = DockStyle.Fill;
            header.Controls.Add(caption);
            header.Controls.Add(box);
            return box;
        }
    }
}
