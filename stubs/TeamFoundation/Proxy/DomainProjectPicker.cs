// Stand-in for Microsoft.TeamFoundation.Proxy.DomainProjectPicker and DomainProjectPickerMode (see
// README): a plain dialog over the stand-in's store: pick one of its servers, tick its projects
// (one, or several when the mode allows), OK or Cancel.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.StandIn;

namespace Microsoft.TeamFoundation.Proxy
{
    [Flags]
    public enum DomainProjectPickerMode
    {
        AllowProjectSelect = 1,
        AllowMultiSelect = 2
    }

    public class DomainProjectPicker : Form
    {
        private readonly bool m_MultiSelect;
        private readonly ComboBox m_Servers = new ComboBox();
        private readonly CheckedListBox m_Projects = new CheckedListBox();
        private readonly Button m_Ok = new Button();

        public DomainProjectPicker(DomainProjectPickerMode mode)
        {
            // This stub reads only AllowMultiSelect, so it always shows the project list, while
            // the real picker offers projects only when the mode includes AllowProjectSelect.
            m_MultiSelect = (mode & DomainProjectPickerMode.AllowMultiSelect) != 0;
            Text = "Connect to Team Foundation Server";
            ClientSize = new Size(360, 300);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;

            Label serverLabel = new Label { Text = "Team Foundation Server:", Location = new Point(12, 12), AutoSize = true };
            m_Servers.Name = "serverList";
            m_Servers.DropDownStyle = ComboBoxStyle.DropDownList;
            m_Servers.SetBounds(12, 32, 336, 21);
            m_Servers.Items.AddRange(ServerStore.ServerNames());
            m_Servers.SelectedIndexChanged += delegate { LoadProjects(); };

            Label projectLabel = new Label { Text = "Team Projects:", Location = new Point(12, 64), AutoSize = true };
            m_Projects.Name = "projectList";
            m_Projects.CheckOnClick = true;
            m_Projects.SetBounds(12, 84, 336, 170);
            m_Projects.ItemCheck += OnItemCheck;

            m_Ok.Name = "okButton";
            m_Ok.Text = "OK";
            m_Ok.SetBounds(192, 264, 75, 23);
            m_Ok.DialogResult = DialogResult.OK;
            Button cancel = new Button { Name = "cancelButton", Text = "Cancel", DialogResult = DialogResult.Cancel };
            cancel.SetBounds(273, 264, 75, 23);

            Controls.AddRange(new Control[] { serverLabel, m_Servers, projectLabel, m_Projects, m_Ok, cancel });
            AcceptButton = m_Ok;
            CancelButton = cancel;
            if (m_Servers.Items.Count > 0) m_Servers.SelectedIndex = 0;
            m_Ok.Enabled = m_Servers.SelectedItem != null;
        }

        /// <summary>The server picked in the dialog, however it was closed.</summary>
        public TeamFoundationServer SelectedServer
        {
            get { return m_Servers.SelectedItem == null ? null : TeamFoundationServerFactory.GetServer((string)m_Servers.SelectedItem); }
        }

        /// <summary>The projects ticked in the dialog, however it was closed.</summary>
        public ProjectInfo[] SelectedProjects
        {
            get
            {
                List<ProjectInfo> projects = new List<ProjectInfo>();
                foreach (ProjectItem item in m_Projects.CheckedItems) projects.Add(item.Project);
                return projects.ToArray();
            }
        }

        /// <summary>Lists the projects of the picked server that are not being deleted.</summary>
        private void LoadProjects()
        {
            m_Projects.Items.Clear();
            TeamFoundationServer server = TeamFoundationServerFactory.GetServer((string)m_Servers.SelectedItem);
            foreach (ProjectInfo project in ((ICommonStructureService)server.GetService(typeof(ICommonStructureService))).ListAllProjects())
            {
                if (project.Status != ProjectState.Deleting) m_Projects.Items.Add(new ProjectItem(project));
            }
        }

        /// <summary>Without multi-select, ticking a project unticks the others.</summary>
        private void OnItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (m_MultiSelect || e.NewValue != CheckState.Checked) return;
            foreach (int index in new List<int>(EnumerateChecked()))
                if (index != e.Index) m_Projects.SetItemChecked(index, false);
        }

        private IEnumerable<int> EnumerateChecked()
        {
            foreach (int index in m_Projects.CheckedIndices) yield return index;
        }

        private sealed class ProjectItem
        {
            public readonly ProjectInfo Project;

            public ProjectItem(ProjectInfo project) { Project = project; }

            public override string ToString() { return Project.Name; }
        }
    }
}
