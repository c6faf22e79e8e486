/*
 * Drives the options dialog and the project menu through the bar as a user does. It checks what
 * the dialog shows while mappings are edited and what the manager keeps after OK or Cancel. Each
 * test builds its own harness in a using block because one test needs no mapping file and renames
 * a store folder before Start. MapBody and Delete are the shared editing steps: picking a body
 * field on the Mapping tab, and deleting a node of the projects tree through its context menu.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.TeamFoundation.Proxy;
using RALLAZO.TfsOutlookAddin;
using Xunit;
using static RALLAZO.Tests.AddIn.AddInHarness;

namespace RALLAZO.Tests.AddIn
{
    /// <summary>
    /// The options dialog and the project menu, driven from the explorer's TFS bar as a user does,
    /// on a temporary seed store and mapping file.
    /// </summary>
    [Collection("TfsStore")]
    public class OptionsTests
    {
        static MappedItem Map(string project, string type)
        {
            return new MappedItem("tfsserver", project, type);
        }

        /// <summary>Chooses the Task mapping on the Mapping tab and maps the body to this field.</summary>
        static void MapBody(Options options, string field)
        {
            ComboBox type = Find<ComboBox>(options, "cmbProjects");
            // Single fails the test unless exactly one Task mapping is listed.
            type.SelectedItem = type.Items.Cast<MappedItem>().Single(i => i.WorkItemType == "Task");
            Find<ComboBox>(options, "cmbBodyMapping").SelectedItem = field;
        }

        static void Delete(TreeView tree, params string[] path)
        {
            // Walks from the server node down the named children by their keys: "Alpha", "Task"
            // reaches that type's node.
            tree.SelectedNode = path.Aggregate(tree.Nodes[0], (node, name) => node.Nodes[name]);
            tree.ContextMenuStrip.Items["deleteToolStripMenuItem"].PerformClick();
        }

        [Fact]
        public void WithoutAMappingNewOpensOptionsWhereAPickedTypeIsMappedAndOkSavesItForTheNextStart()
        {
            // With no mapping, the bar's New opens Options instead of a work item dialog.
            using (AddInHarness addIn = new AddInHarness(null))
            {
                // The picked server is spelled in capitals; the tree lower-cases it.
                Directory.Move(Path.Combine(addIn.Store, "tfsserver"), Path.Combine(addIn.Store, "TFSServer"));
                addIn.Start();
                string[] types = null;
                Drive<Options>(addIn.Bar("New").PerformClick, options =>
                {
                    TreeView tree = Find<TreeView>(options, "trvProjects");
                    Drive<DomainProjectPicker>(Find<Button>(options, "btnAddProject").PerformClick, picker =>
                    {
                        CheckedListBox projects = Find<CheckedListBox>(picker, "projectList");
                        // Checks the first two projects in the picker's list, which become Alpha
                        // and Beta.
                        projects.SetItemChecked(0, true);
                        projects.SetItemChecked(1, true);
                        Find<Button>(picker, "okButton").PerformClick();
                    });
                    // The tree shows the lower-cased server name although the folder is spelled in
                    // capitals.
                    Assert.Equal(new[] { @"tfsserver\Alpha", @"tfsserver\Beta" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.FullPath));
                    tree.SelectedNode = tree.Nodes[0].Nodes["Alpha"];
                    Drive<ChooseItem>(Find<Button>(options, "btnAddWorkItemTypes").PerformClick, choose =>
                    {
                        CheckedListBox list = Find<CheckedListBox>(choose, "m_Items");
                        types = list.Items.Cast<string>().ToArray();
                        // Only Task, the first of the two listed types, is mapped.
                        list.SetItemChecked(0, true);
                        Find<Button>(choose, "m_Ok").PerformClick();
                    });
                    tree.SelectedNode = tree.Nodes[0].Nodes["Alpha"].Nodes["Task"];
                    // Makes Alpha Task the default mapping.
                    Find<Button>(options, "btnSetDefault").PerformClick();
                    // Deleting Beta leaves Alpha as the only project.
                    Delete(tree, "Beta");
                    Assert.Equal(1, tree.Nodes[0].Nodes.Count);

                    MapBody(options, "History");
                    Assert.Contains("Title", Find<ComboBox>(options, "cmbSubjectMapping").Items.Cast<string>());
                    // The body field list for Task leaves out Repro Steps, while the subject list
                    // offers Title.
                    Assert.DoesNotContain("Repro Steps", Find<ComboBox>(options, "cmbBodyMapping").Items.Cast<string>());
                    Find<CheckBox>(options, "chkUseHtmlBody").Checked = true;
                    Find<Button>(options, "btnOk").PerformClick();
                });
                Assert.Equal(new[] { "Task", "Bug" }, types);
                // After OK, the New that opened Options goes on to open a New Task dialog.
                Assert.Equal("New Task", Open<WorkItemDialog>().Text);

                // The restart reads the saved file, which must hold the single mapping with
                // History as the body field and HTML on.
                addIn.Start();
                Assert.Subset(new HashSet<string>(addIn.BarItems().Select(i => i.Text)), new HashSet<string> { "New Task", @"tfsserver\Alpha" });
                MappedItem task = Manager.MappedItems.Single();
                Assert.Equal(@"tfsserver\Alpha\Task History True", task.ToDisplayItemString() + " " + task.BodyMapping + " " + task.UseHTML);
            }
        }

        [Fact]
        public void ProjectMenuMakesAnotherMappedProjectCurrentWithItsCaptionAndQueriesAndTheCurrentOneChangesNothing()
        {
            using (AddInHarness addIn = new AddInHarness(Mapped(Map("Alpha", "Task"), Map("Beta", "Bug"))))
            {
                addIn.Start();
                // Opened once under Alpha, so the run after the switch shows that the menu is read
                // again.
                addIn.DropDown("Queries");
                List<ToolStripItem> projects = addIn.DropDown(@"tfsserver\Alpha");
                Assert.Equal(new[] { @"tfsserver\Alpha", @"tfsserver\Beta" }, projects.Select(i => i.Text));
                projects[1].PerformClick();

                addIn.DropDown("Queries").First(i => i.Text == "All Work Items").PerformClick();
                DataGridView grid = Controls<DataGridView>(Open<QueryResults>()).Single();
                // Beta's items, 5 and 6, are in the first column.
                Assert.Equal(new[] { "5", "6" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value.ToString()));

                MappedItem beta = Manager.CurrentItem;
                // Clicking Beta while it is already current keeps the same CurrentItem instance.
                addIn.DropDown(@"tfsserver\Beta")[1].PerformClick();
                Assert.Same(beta, Manager.CurrentItem);
            }
        }

        [Fact]
        public void CancelKeepsEditedAndDeletedMappingsAndTheMappingTabOpensOnTheDefaultWhoseEditedFieldsOkKeeps()
        {
            // The mapping file is read back into a current mapping of its own that equals Alpha Task.
            using (AddInHarness addIn = new AddInHarness(Mapped(Map("Alpha", "Task"), Map("Alpha", "Bug"), Map("Beta", "Bug"))))
            {
                addIn.Start();
                List<string> defaults = new List<string>();
                Drive<Options>(addIn.Bar("Configuration").PerformClick, options =>
                {
                    MapBody(options, "History");
                    // Deletes Beta, then Alpha Task, recording the default text after each step;
                    // deleting the default mapping clears it.
                    foreach (string[] path in new[] { new[] { "Beta" }, new[] { "Alpha", "Task" } })
                    {
                        Delete(Find<TreeView>(options, "trvProjects"), path);
                        defaults.Add(Find<TextBox>(options, "txtDefaultProject").Text);
                    }
                    Find<Button>(options, "btnCancel").PerformClick();
                });
                Assert.Equal(new[] { "tfsserver-Alpha-Task", "" }, defaults);
                // After Cancel, none of the three mappings took History; all of them keep
                // Description.
                Assert.Equal(new[] { "Description", "Description", "Description" }, Manager.MappedItems.Select(i => i.BodyMapping));

                Drive<Options>(addIn.Bar("Configuration").PerformClick, options =>
                {
                    // The Mapping tab opens on the current default.
                    Find<TabControl>(options, "tabControl1").SelectedIndex = 1;
                    // The combo box shows mappings as server-project-type.
                    Assert.Equal("tfsserver-Alpha-Task", Find<ComboBox>(options, "cmbProjects").Text);
                    Find<ComboBox>(options, "cmbBodyMapping").SelectedItem = "History";
                    Find<Button>(options, "btnOk").PerformClick();
                });
                // OK writes History into the current mapping, which equals the default that was
                // edited.
                Assert.Equal("History", Manager.CurrentItem.BodyMapping);
            }
        }
    }
}
