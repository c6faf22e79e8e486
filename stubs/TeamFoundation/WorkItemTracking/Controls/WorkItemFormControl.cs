// Stand-in for Microsoft.TeamFoundation.WorkItemTracking.Controls.WorkItemFormControl (see README):
// a plain scrolling form over a work item: one row per field (a text box, a multi-line box for
// long text, or a list of the allowed values), edits written straight into the item's fields,
// fields that break the type's rules tinted, and the item's attachments listed below.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.WorkItemTracking.Controls
{
    public class WorkItemFormControl : UserControl
    {
        /// <summary>Fields the server sets on save; they are shown read-only.</summary>
        private static readonly string[] s_ServerFields = new string[] {
            "System.Id", "System.Rev", "System.WorkItemType", "System.TeamProject", "System.ChangedDate",
            "System.ChangedBy", "System.CreatedDate", "System.CreatedBy", "System.AuthorizedAs", "System.RevisedDate" };

        private const int LabelWidth = 130;
        private const int RowGap = 4;

        private readonly Panel m_Panel;
        private readonly Dictionary<Control, Field> m_Editors = new Dictionary<Control, Field>();
        private WorkItem m_Item;
        private bool m_Filling;

        public WorkItemFormControl()
        {
            m_Panel = new Panel();
            m_Panel.AutoScroll = true;
            m_Panel.Dock = DockStyle.Fill;
            Controls.Add(m_Panel);
        }

        /// <summary>The work item shown; setting it rebuilds the form from its current values.</summary>
        public WorkItem Item
        {
            get { return m_Item; }
            set
            {
                m_Item = value;
                Build();
            }
        }

        private void Build()
        {
            m_Filling = true;
            m_Panel.SuspendLayout();
            m_Panel.Controls.Clear();
            m_Editors.Clear();
            if (m_Item != null)
            {
                int width = Math.Max(m_Panel.ClientSize.Width, LabelWidth + 120);
                int y = RowGap;
                // Unlike the library control, which lays fields out as the work item type's form
                // definition says, this stub gives every field in Fields one row, in the
                // collection's order.
                foreach (Field field in m_Item.Fields)
                {
                    Label label = new Label();
                    label.Text = field.Name + ":";
                    label.Location = new Point(3, y + 3);
                    label.Size = new Size(LabelWidth - 6, 15);
                    label.AutoEllipsis = true;
                    m_Panel.Controls.Add(label);

                    Control editor = CreateEditor(field);
                    editor.Name = field.ReferenceName;
                    editor.Location = new Point(LabelWidth, y);
                    editor.Width = width - LabelWidth - 6;
                    editor.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                    m_Panel.Controls.Add(editor);
                    m_Editors.Add(editor, field);
                    editor.TextChanged += new EventHandler(Editor_TextChanged);
                    y += editor.Height + RowGap;
                }

                Label attachmentsLabel = new Label();
                attachmentsLabel.Text = "Attachments:";
                attachmentsLabel.Location = new Point(3, y + 3);
                attachmentsLabel.Size = new Size(LabelWidth - 6, 15);
                m_Panel.Controls.Add(attachmentsLabel);
                ListBox attachments = new ListBox();
                attachments.Name = "Attachments";
                attachments.IntegralHeight = false;
                attachments.Location = new Point(LabelWidth, y);
                attachments.Size = new Size(width - LabelWidth - 6, 60);
                attachments.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                foreach (Attachment attachment in m_Item.Attachments)
                    attachments.Items.Add(attachment.Name);
                m_Panel.Controls.Add(attachments);
            }
            m_Panel.ResumeLayout();
            m_Filling = false;
            ShowValidity();
        }

        private static Control CreateEditor(Field field)
        {
            string text = Convert.ToString(field.Value, CultureInfo.InvariantCulture);
            bool serverField = Array.Exists(s_ServerFields, f => string.Equals(f, field.ReferenceName, StringComparison.OrdinalIgnoreCase));
            if (!serverField && field.AllowedValues.Count > 0)
            {
                ComboBox combo = new ComboBox();
                combo.DropDownStyle = ComboBoxStyle.DropDown;
                foreach (string value in field.AllowedValues)
                    combo.Items.Add(value);
                combo.Text = text;
                return combo;
            }
            TextBox box = new TextBox();
            FieldType type = field.FieldDefinition.FieldType;
            if (type == FieldType.Html || type == FieldType.PlainText || type == FieldType.History)
            {
                box.Multiline = true;
                box.ScrollBars = ScrollBars.Vertical;
                box.Height = 80;
            }
            box.Text = text;
            box.ReadOnly = serverField;
            return box;
        }

        private void Editor_TextChanged(object sender, EventArgs e)
        {
            if (m_Filling) return;
            Control editor = (Control)sender;
            m_Editors[editor].Value = editor.Text;
            ShowValidity();
        }

        /// <summary>Tints the editors of fields that break the type's rules.</summary>
        private void ShowValidity()
        {
            foreach (KeyValuePair<Control, Field> pair in m_Editors)
            {
                TextBox box = pair.Key as TextBox;
                if (box != null && box.ReadOnly)
                {
                    box.BackColor = SystemColors.Control;
                    continue;
                }
                pair.Key.BackColor = pair.Value.IsValid ? SystemColors.Window : Color.MistyRose;
            }
        }
    }
}
