using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RALLAZO.TfsOutlookAddin
{
    /// <summary>
    /// Lets the user check several of the given items.
    /// </summary>
    public class ChooseItem : Form
    {
        private Label m_Label;
        private CheckedListBox m_Items;
        private Button m_Ok;
        private Button m_Cancel;

        private ChooseItem(string[] items, string caption, string label)
        {
            m_Label = new Label();
            m_Label.AutoSize = true;
            m_Label.Location = new Point(12, 9);
            m_Label.Name = "m_Label";
            m_Label.Text = label;

            m_Items = new CheckedListBox();
            // The list stretches with the form while the buttons stay in the bottom-right corner.
            // MinimumSize keeps room for both.
            m_Items.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // One click toggles the check box. Without this, the first click only selects the row.
            m_Items.CheckOnClick = true;
            m_Items.IntegralHeight = false;
            m_Items.Location = new Point(12, 28);
            m_Items.Name = "m_Items";
            m_Items.Size = new Size(270, 190);
            // A null array gives an empty list, and OK then yields an empty array, not null.
            if (items != null)
            {
                // Only strings go into the list, which the cast in CheckedItems relies on.
                m_Items.Items.AddRange(items);
            }

            m_Ok = new Button();
            m_Ok.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_Ok.DialogResult = DialogResult.OK;
            m_Ok.Location = new Point(126, 228);
            m_Ok.Name = "m_Ok";
            m_Ok.Size = new Size(75, 23);
            m_Ok.Text = "OK";

            m_Cancel = new Button();
            m_Cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_Cancel.DialogResult = DialogResult.Cancel;
            m_Cancel.Location = new Point(207, 228);
            m_Cancel.Name = "m_Cancel";
            m_Cancel.Size = new Size(75, 23);
            m_Cancel.Text = "Cancel";

            this.AcceptButton = m_Ok;
            this.CancelButton = m_Cancel;
            this.ClientSize = new Size(294, 263);
            this.Controls.Add(m_Label);
            this.Controls.Add(m_Items);
            this.Controls.Add(m_Ok);
            this.Controls.Add(m_Cancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(220, 200);
            this.Name = "ChooseItem";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = caption;
        }

        /// <summary>
        /// The checked items, in list order.
        /// </summary>
        private string[] CheckedItems
        {
            get
            {
                List<string> result = new List<string>();
                foreach (object item in m_Items.CheckedItems)
                {
                    result.Add((string)item);
                }
                return result.ToArray();
            }
        }

        /// <summary>
        /// Shows the items to check. On OK, selected holds the checked items (possibly none);
        /// otherwise it is null.
        /// </summary>
        public static DialogResult Show(string[] items, string caption, string label, out string[] selected)
        {
            using (ChooseItem frm = new ChooseItem(items, caption, label))
            {
                DialogResult result = frm.ShowDialog();
                // CheckedItems is read while the form still exists, before the using block
                // disposes it.
                selected = (result == DialogResult.OK) ? frm.CheckedItems : null;
                return result;
            }
        }
    }
}
