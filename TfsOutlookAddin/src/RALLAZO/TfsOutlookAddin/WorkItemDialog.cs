using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Controls;
using RALLAZO.Infrastructures;

namespace RALLAZO.TfsOutlookAddin
{
    /// <summary>
    /// Shows a work item's fields for editing and saves it. When the dialog closes, the Outlook
    /// actions learn the id the item was saved under, or "0" when it never was.
    /// </summary>
    public class WorkItemDialog : Form
    {
        private WorkItemFormControl m_Form;
        private Button m_Save;
        private Button m_Close;
        private WorkItem m_WorkItem;
        private string m_Key;
        private IOutlookActions m_OutlookActions;

        private WorkItemDialog(WorkItem workItem, string key, IOutlookActions outlookActions)
        {
            m_WorkItem = workItem;
            m_Key = key;
            m_OutlookActions = outlookActions;

            m_Form = new WorkItemFormControl();
            m_Form.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_Form.Location = new Point(0, 0);
            m_Form.Name = "m_Form";
            m_Form.Size = new Size(600, 485);

            m_Save = new Button();
            m_Save.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_Save.Location = new Point(432, 493);
            m_Save.Name = "m_Save";
            m_Save.Size = new Size(75, 23);
            m_Save.Text = "Save";
            m_Save.Click += new EventHandler(this.m_Save_Click);

            m_Close = new Button();
            m_Close.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_Close.DialogResult = DialogResult.Cancel;
            m_Close.Location = new Point(513, 493);
            m_Close.Name = "m_Close";
            m_Close.Size = new Size(75, 23);
            m_Close.Text = "Close";
            m_Close.Click += new EventHandler(this.m_Close_Click);

            this.CancelButton = m_Close;
            this.ClientSize = new Size(600, 528);
            this.Controls.Add(m_Form);
            this.Controls.Add(m_Save);
            this.Controls.Add(m_Close);
            this.MinimumSize = new Size(400, 300);
            this.Name = "WorkItemDialog";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormClosed += new FormClosedEventHandler(this.WorkItemDialog_FormClosed);

            m_Form.Item = m_WorkItem;
            UpdateCaption();
        }

        /// <summary>
        /// Opens the work item; no mail waits for it.
        /// </summary>
        public static WorkItemDialog Show(WorkItem workItem, IOutlookActions outlookActions)
        {
            return Show(workItem, null, outlookActions);
        }

        /// <summary>
        /// Opens the work item built from the mail kept under key. The dialog stays open beside
        /// Outlook; on close it calls outlookActions.UpdateMailItem(key, id).
        /// </summary>
        public static WorkItemDialog Show(WorkItem workItem, string key, IOutlookActions outlookActions)
        {
            WorkItemDialog dialog = new WorkItemDialog(workItem, key, outlookActions);
            dialog.Show();
            return dialog;
        }

        private void UpdateCaption()
        {
            this.Text = (m_WorkItem.Id == 0)
                ? string.Format(CultureInfo.InvariantCulture, "{0} {1}", Resource.New, m_WorkItem.Type.Name)
                : string.Format(CultureInfo.InvariantCulture, "{0} {1}: {2}", m_WorkItem.Type.Name, m_WorkItem.Id, m_WorkItem.Title);
        }

        /// <summary>
        /// The field's allowed values, one a line, for the invalid value message.
        /// </summary>
        internal static string AllowedValuesText(Field field)
        {
            StringBuilder values = new StringBuilder();
            foreach (string value in field.AllowedValues)
            {
                values.AppendLine(value);
            }
            return values.ToString().TrimEnd();
        }

        /// <summary>
        /// Fields that break the type's rules are listed and nothing is saved; otherwise the item
        /// is saved and the form shows it as stored.
        /// </summary>
        private void m_Save_Click(object sender, EventArgs e)
        {
            ArrayList invalid = m_WorkItem.Validate();
            if (invalid.Count > 0)
            {
                StringBuilder message = new StringBuilder();
                foreach (Field field in invalid)
                {
                    message.AppendLine(string.Format(CultureInfo.InvariantCulture, Resource.InvalidFieldValue, field.Name, AllowedValuesText(field)));
                }
                RtlAwareMessageBox.Show(this, message.ToString(), Resource.ValidationError, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            try
            {
                using (new WaitCursor())
                {
                    m_WorkItem.Save();
                }
                m_Form.Item = m_WorkItem;
                UpdateCaption();
            }
            catch (Exception ex)
            {
                RtlAwareMessageBox.Show(this, ex.Message, Resource.ValidationError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void m_Close_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void WorkItemDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (m_OutlookActions != null)
            {
                m_OutlookActions.UpdateMailItem(m_Key, m_WorkItem.Id.ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}
