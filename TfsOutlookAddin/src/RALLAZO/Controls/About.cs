using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

namespace RALLAZO.Controls {
    /// <summary>
    ///   A small about box: the application's name, the add-in's version and a copyright line
    ///   that starts at the given year.
    /// </summary>
    public class About : Form {
        private Label m_Name;
        private Label m_Version;
        private Label m_Copyright;
        private Button m_Ok;

        private About(string applicationName, int year) {
            Assembly assembly = typeof(About).Assembly;
            string company = string.Empty;
            // Only the first company attribute is read. Without one, company stays empty.
            object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
            if (attributes.Length > 0) {
                company = ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
            int thisYear = DateTime.Now.Year;
            // A start year before the current one gives a "{year}-{thisYear}" range. The current
            // year or a later one is shown alone.
            string years = (year < thisYear) ? string.Format(CultureInfo.InvariantCulture, "{0}-{1}", year, thisYear) : year.ToString(CultureInfo.InvariantCulture);

            m_Name = new Label();
            m_Name.AutoSize = true;
            m_Name.Font = new Font(this.Font, FontStyle.Bold);
            m_Name.Location = new Point(12, 15);
            m_Name.Name = "m_Name";
            m_Name.Text = applicationName;

            m_Version = new Label();
            m_Version.AutoSize = true;
            m_Version.Location = new Point(12, 40);
            m_Version.Name = "m_Version";
            m_Version.Text = "Version " + assembly.GetName().Version.ToString();

            m_Copyright = new Label();
            m_Copyright.AutoSize = true;
            m_Copyright.Location = new Point(12, 62);
            m_Copyright.Name = "m_Copyright";
            // TrimEnd removes the trailing space left behind when company is empty.
            m_Copyright.Text = string.Format(CultureInfo.InvariantCulture, "Copyright \u00a9 {0} {1}", years, company).TrimEnd();

            m_Ok = new Button();
            m_Ok.DialogResult = DialogResult.OK;
            m_Ok.Location = new Point(207, 92);
            m_Ok.Name = "m_Ok";
            m_Ok.Size = new Size(75, 23);
            m_Ok.Text = "OK";

            this.AcceptButton = m_Ok;
            // OK is both the accept and the cancel button, so Enter and Escape each close the box
            // with DialogResult.OK.
            this.CancelButton = m_Ok;
            this.ClientSize = new Size(294, 127);
            this.Controls.Add(m_Name);
            this.Controls.Add(m_Version);
            this.Controls.Add(m_Copyright);
            this.Controls.Add(m_Ok);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "About";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "About " + applicationName;
        }

        /// <summary>Shows the about box modally until the user closes it.</summary>
        /// <param name="applicationName">The name shown as the title and the first line.</param>
        /// <param name="year">The first year of the copyright line.</param>
        public static DialogResult Show(string applicationName, int year) {
            // ShowDialog does not dispose the form when it closes, so the using block does.
            using (About about = new About(applicationName, year)) {
                return about.ShowDialog();
            }
        }
    }
}
