/*
 * Runs a modal options dialog that edits the list of mapped work item types and picks the default
 * one. Loading fills a three-level tree (server, project, work item type) and a combo from cloned
 * stored mappings. The general tab adds projects and types, deletes nodes and sets a default,
 * while the mapping tab edits subject, body and HTML settings on the item chosen in the combo. OK
 * rebuilds Manager.MappedItems from the level-2 nodes, updates the default, tells the Outlook
 * helper and saves, while Cancel discards the clones.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Microsoft.TeamFoundation.WorkItemTracking.Controls;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

using RALLAZO.Infrastructures;
using RALLAZO.TfsInfrastructures;

namespace RALLAZO.TfsOutlookAddin
{
    public partial class Options : Form
    {
        /// <summary>
        /// The only way to create the form, since the constructor is private; the using block
        /// disposes it once the modal call returns. OK closes the dialog with DialogResult.OK even
        /// when its handler catches and shows an error, because that result is set on the button
        /// itself.
        /// </summary>
        public static DialogResult Show(IOutlookActions outlookHelper)
        {
            using (Options frm = new Options())
            {
                frm.m_OutlookHelper = outlookHelper;

                return frm.ShowDialog();
            }
        }

        private Options()
        {
            InitializeComponent();
            // Set after InitializeComponent so it takes precedence over anything the resource
            // loading there applied.
            this.Icon = Resource.OptionsIcon;
        }

        /// <summary>
        /// May be null; the OK handler then skips the project-change notification.
        /// </summary>
        private IOutlookActions m_OutlookHelper;

        private void frmSetting_Load(object sender, EventArgs e)
        {
            // The tree is built from copies of the stored mappings, so Cancel keeps those as they
            // were. The combo gets the same MappedItem objects as the level-2 node tags, so edits
            // on the mapping tab reach the objects that OK collects.
            if (Manager.MappedItems != null)
            {
                foreach (MappedItem item in Manager.MappedItems)
                {
                    addMappedItem((MappedItem)item.Clone());
                }
            }

            // Text and Tag are kept as a pair: deletions and the mapping tab match on the Text,
            // and OK makes the Tag object current.
            if (Manager.CurrentItem != null)
            {
                txtDefaultProject.Text = Manager.CurrentItem.ToString();
                txtDefaultProject.Tag = Manager.CurrentItem;
            }
            trvProjects.ExpandAll();
        }

        private void addMappedItem(MappedItem item)
        {
            // Server names are lowercased before they become node text and key, so the tree shows
            // them in lower case and addWorkItemTypes later reads that lowercase name from the
            // parent node.
            string serverName = item.TeamServer.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            TreeNode serverNode = addServer(serverName);
            TreeNode projectNode = addProject(serverNode, item.TeamProject);
            // An item without a work item type only ensures its server and project nodes; with no
            // level-2 node, OK does not collect it. If a node for the type already exists, addNode
            // returns it and its Tag keeps the earlier item.
            if (!string.IsNullOrEmpty(item.WorkItemType))
            {
                addNode(projectNode.Nodes, item.WorkItemType, item, 2);

                // Contains compares with Equals, so an equal item is listed once in the combo.
                if (!cmbProjects.Items.Contains(item))
                {
                    cmbProjects.Items.Add(item);
                }
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                // The list is rebuilt from scratch from level-2 nodes with a Tag, in tree order,
                // so empty project nodes and deleted nodes drop out.
                Manager.MappedItems.Clear();

                foreach (TreeNode serverNode in trvProjects.Nodes)
                {
                    foreach (TreeNode ProjectNode in serverNode.Nodes)
                    {
                        foreach (TreeNode nodeWit in ProjectNode.Nodes)
                        {
                            if (nodeWit.Tag != null)
                            {
                                MappedItem item = nodeWit.Tag as MappedItem;
                                Manager.MappedItems.Add(item);
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(txtDefaultProject.Text))
                {
                    // The Tag may be Manager.CurrentItem itself rather than one of the edited
                    // clones, so updateCurrent first copies the edited mappings onto it from the
                    // matching rebuilt entry.
                    MappedItem currentProject = (MappedItem)txtDefaultProject.Tag;
                    updateCurrent(currentProject);

                    if (currentProject != null)
                    {
                        if (m_OutlookHelper != null)
                        {
                            // Called before Manager.CurrentItem is reassigned, so the helper gets
                            // the old default as its first argument and the new one as its second.
                            m_OutlookHelper.ChangeProject(Manager.CurrentItem, currentProject);
                        }

                        Manager.CurrentItem = (MappedItem)txtDefaultProject.Tag;

                    }
                }
                // Saving happens even when the default text is empty; in that case
                // Manager.CurrentItem keeps its previous value.
                Manager.Save();
            }
            catch (Exception ex)
            {
                RtlAwareMessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Matches on server, project and work item type, all ignoring case; for example a default
        /// of (tfs01, Alpha, Bug) takes the subject, body and HTML settings of a rebuilt entry
        /// (TFS01, alpha, bug). If several entries match, the last one wins; if none match, the
        /// default keeps its own settings.
        /// </summary>
        private static void updateCurrent(MappedItem currentProject)
        {
            foreach (MappedItem item in Manager.MappedItems)
            {
                if (String.Equals(currentProject.TeamServer, item.TeamServer, StringComparison.InvariantCultureIgnoreCase)
                    && String.Equals(currentProject.TeamProject, item.TeamProject, StringComparison.InvariantCultureIgnoreCase)
                    && String.Equals(currentProject.WorkItemType, item.WorkItemType, StringComparison.InvariantCultureIgnoreCase))
                {
                    currentProject.SubjectMapping = item.SubjectMapping;
                    currentProject.BodyMapping = item.BodyMapping;

                    currentProject.UseHTML = item.UseHTML;
                }
            }
        }

        private void tabControl1_Selecting(object sender, TabControlCancelEventArgs e)
        {
            if (e.TabPage != tabMapping)
            {
                return;
            }

            // Something is preselected only when the combo has entries and none is chosen: the
            // entry of the current default's text if one is set, otherwise the first entry.
            if (cmbProjects.SelectedIndex == -1 && cmbProjects.Items.Count > 0)
            {
                if (!string.IsNullOrEmpty(txtDefaultProject.Text))
                {
                    // FindStringExact matches the entries' ToString ignoring case and gives -1
                    // when nothing matches, leaving no selection; a real index raises
                    // cmbProjects_SelectedIndexChanged, which loads the fields.
                    cmbProjects.SelectedIndex = cmbProjects.FindStringExact(txtDefaultProject.Text);
                 }
                else
                {
                    cmbProjects.SelectedIndex = 0;
                }
            }
        }

        private static TreeNode addProject(TreeNode serverNode, string projectName)
        {
            return addNode(serverNode.Nodes, projectName, null, 1);
        }

        private TreeNode addServer(string serverName)
        {
            return addNode(this.trvProjects.Nodes, serverName, null, 0);
        }

        /// <summary>
        /// The node Name doubles as its key, so a second add with the same name returns the
        /// existing node unchanged, with its first Tag and image. The image index equals the tree
        /// level: 0 for a server, 1 for a project, 2 for a work item type.
        /// </summary>
        private static TreeNode addNode(TreeNodeCollection nodes, string nodeName, MappedItem item, int imageIndex)
        {
            if (nodes.ContainsKey(nodeName))
            {
                return nodes[nodeName];
            }

            TreeNode branch = new TreeNode(nodeName);
            branch.Name = nodeName;
            branch.Tag = item;
            branch.ImageIndex = imageIndex;
            branch.SelectedImageIndex = imageIndex;
            nodes.Add(branch);

            return branch;
        }

        private void trvProjects_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Level-2 nodes are work item types and level-1 nodes are projects; the context menu
            // items follow the buttons' enabled state.
            this.btnSetDefault.Enabled = this.trvProjects.SelectedNode.Level == 2;
            this.btnAddWorkItemTypes.Enabled = this.trvProjects.SelectedNode.Level == 1;

            this.setDefaultToolStripMenuItem.Enabled = this.btnSetDefault.Enabled;
            this.addItemTypesToolStripMenuItem.Enabled = this.btnAddWorkItemTypes.Enabled;
        }

        private void trvProjects_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // A right-click does not move the TreeView selection by itself; selecting here makes
            // the context menu act on the clicked node and raises AfterSelect, which updates the
            // enabled menu items.
            if (e.Button != MouseButtons.Right)
            {
                return;
            }

            this.trvProjects.SelectedNode = e.Node;
        }

        private void btnAddWorkItemTypes_Click(object sender, EventArgs e)
        {
            addWorkItemTypes();
        }

        private void addItemTypesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            addWorkItemTypes();
        }

        private void btnAddProject_Click(object sender, EventArgs e)
        {
            try
            {
                // A null result means nothing was chosen; the returned items merge into existing
                // server and project nodes through addNode.
                List<MappedItem> items = Manager.SelectProjects();
                if (items == null)
                {
                    return;
                }

                foreach (MappedItem item in items)
                {
                    addMappedItem(item);
                }

                trvProjects.ExpandAll();
            }
            catch (Exception ex)
            {
                RtlAwareMessageBox.Show(ex.ToString());
            }
        }

        private void btnSetDefault_Click(object sender, EventArgs e)
        {
            SetDefault();
        }

        private void setDefaultToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetDefault();
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode node = trvProjects.SelectedNode;
            if (node == null)
            {
                return;
            }

            // Remove takes the whole subtree, so deleting a server or project node drops all of
            // its work item types as well.
            node.Remove();
            CheckDefault();
        }

        /// <summary>
        /// Keeps the default only if some remaining level-2 item has the same ToString as the
        /// default text. Otherwise the text is cleared, so OK leaves Manager.CurrentItem as it was,
        /// and the Tag goes back to that stored item.
        /// </summary>
        private void CheckDefault()
        {
            foreach (TreeNode serverNode in trvProjects.Nodes)
            {
                foreach (TreeNode ProjectNode in serverNode.Nodes)
                {
                    foreach (TreeNode nodeWit in ProjectNode.Nodes)
                    {
                        if (nodeWit.Tag != null)
                        {
                            MappedItem item = nodeWit.Tag as MappedItem;
                            if (item.ToString() == txtDefaultProject.Text)
                            {
                                return;
                            }
                        }
                    }
                }
            }

            this.txtDefaultProject.Text = string.Empty;
            this.txtDefaultProject.Tag = Manager.CurrentItem;
        }

        private void addWorkItemTypes()
        {
            try
            {
                // The menu item can be reached without a project node, or any node, selected, so
                // this repeats the level check.
                if (this.trvProjects.SelectedNode == null || this.trvProjects.SelectedNode.Level != 1)
                {
                    return;
                }

                string projectName = this.trvProjects.SelectedNode.Text;
                // The parent is the server node, whose text is the lowercased server name set by
                // addMappedItem.
                string serverName = this.trvProjects.SelectedNode.Parent.Text;

                string[] wits = null;
                using (new WaitCursor())
                {
                    wits = Manager.GetAvailableWorkItemTypes(serverName, projectName);
                }

                string[] selectedWits;
                // Cancel or a null selection adds nothing; each chosen type becomes a new item,
                // and a type already under the project keeps its existing node.
                if (ChooseItem.Show(wits, Resource.AddWorkItemType, Resource.WorkItemTypes, out selectedWits) == DialogResult.OK)
                {
                    if (selectedWits == null)
                    {
                        return;
                    }

                    foreach (string wit in selectedWits)
                    {
                        addMappedItem(new MappedItem(serverName, projectName, wit));
                    }
                }
            }
            catch (Exception ex)
            {
                RtlAwareMessageBox.Show(ex.ToString());
            }

        }

        private void SetDefault()
        {
            try
            {
                TreeNode node = this.trvProjects.SelectedNode;

                if (node != null)
                {
                    // Only level-2 nodes carry a Tag, so server and project nodes are ignored; an
                    // item whose IsValid is false leaves the current default unchanged.
                    if (node.Tag != null)
                    {
                        MappedItem item = node.Tag as MappedItem;
                        if (!item.IsValid())
                        {
                            return;
                        }

                        this.txtDefaultProject.Text = item.ToString();
                        this.txtDefaultProject.Tag = item;
                    }
                }
            }
            catch (Exception ex)
            {
                RtlAwareMessageBox.Show(ex.ToString());
            }
        }

        private void cmbProjects_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                MappedItem item = cmbProjects.SelectedItem as MappedItem;
                // The subject, body and HTML controls can be used only while an item is chosen.
                bool enabled = item != null;

                this.cmbSubjectMapping.Enabled = enabled;
                this.cmbBodyMapping.Enabled = enabled;

                this.chkUseHtmlBody.Enabled = enabled;                

                if (item == null)
                {
                    return;
                }

                string[] fields = null;
                using (new WaitCursor())
                {
                    fields = Manager.GetAvailableFields(item);
                }

                this.cmbSubjectMapping.Items.Clear();
                this.cmbBodyMapping.Items.Clear();

                this.cmbSubjectMapping.Items.AddRange(fields);
                this.cmbBodyMapping.Items.AddRange(fields);

                // Setting these raises the three change handlers below; they read
                // cmbProjects.SelectedItem, which is already the new item, so they write its own
                // values back to it and not to the previous item. A stored field name missing from
                // the new list leaves that combo with no selection.
                this.cmbSubjectMapping.SelectedItem = item.SubjectMapping;
                this.cmbBodyMapping.SelectedItem = item.BodyMapping;
                this.chkUseHtmlBody.Checked = item.UseHTML;
            }
            catch (Exception ex)
            {
                RtlAwareMessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Writes straight into the chosen item, so the choice is still there when another item is
        /// picked in the combo and this one is picked again later.
        /// </summary>
        private void cmbSubjectMapping_SelectedIndexChanged(object sender, EventArgs e)
        {
            MappedItem item = cmbProjects.SelectedItem as MappedItem;
            if (item != null)
            {
                item.SubjectMapping = this.cmbSubjectMapping.SelectedItem.ToString();
            }
        }

        private void cmbBodyMapping_SelectedIndexChanged(object sender, EventArgs e)
        {
            MappedItem item = cmbProjects.SelectedItem as MappedItem;
            if (item != null)
            {
                item.BodyMapping = this.cmbBodyMapping.SelectedItem.ToString();
            }
        }

        private void chkUseHtmlBody_CheckedChanged(object sender, EventArgs e)
        {
            MappedItem item = cmbProjects.SelectedItem as MappedItem;
            if (item != null)
            {
                item.UseHTML = chkUseHtmlBody.Checked;
            }
        }

        private void trvProjects_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Only level-2 nodes have a Tag; double-clicking one selects its item in the combo,
            // which loads its fields, and opens the mapping tab, the second page. The combo then
            // already has a selection, so the Selecting handler leaves it as it is.
            if (e.Node.Tag != null)
            {
                this.cmbProjects.SelectedItem = e.Node.Tag;
                this.tabControl1.SelectTab(1);
            }
        }
    }
}
