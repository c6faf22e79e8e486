using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Controls;
using RALLAZO.TfsOutlookAddin;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace RALLAZO.Tests.AddIn
{
    /// <summary>
    /// The rules the add-in's jobs rest on: the mail subject suffix, the project list and switch,
    /// quotes in a WIQL search, the HTML export of results and the find wrap-around. Connect is
    /// loaded in the stand-in Outlook on a temporary seed store and mapping file (Alpha Task,
    /// Alpha Bug, Beta Bug; the current one spelled in other case).
    /// </summary>
    [Collection("TfsStore")]
    public class AddInRulesTests : IDisposable, IOutlookActions, IRibbonControl
    {
        readonly string m_Root = Path.Combine(Path.GetTempPath(), "addin-rules-" + Guid.NewGuid().ToString("N"));
        readonly string m_ConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        readonly Outlook.Application m_Outlook = new Outlook.Application();
        readonly Connect m_Connect;
        string m_Html;

        public AddInRulesTests()
        {
            Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Seed"), Path.Combine(m_Root, "store"));
            Environment.SetEnvironmentVariable("TFS_STORE", Path.Combine(m_Root, "store"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(m_Root, "appdata"));
            // Manager keeps its work item helper for the same server and project; drop one made on another test's store.
            typeof(Manager).GetField("m_WIHelper", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Mapping mapping = new Mapping();
            mapping.MappedItems.Add(new MappedItem("tfsserver", "Alpha", "Task"));
            mapping.MappedItems.Add(new MappedItem("tfsserver", "Alpha", "Bug"));
            mapping.MappedItems.Add(new MappedItem("tfsserver", "Beta", "Bug"));
            mapping.CurrentProject = new MappedItem("TFSServer", "ALPHA", "Task");
            using (Stream file = File.Create(Manager.GetApplicationPath() + "TfsOutlookAddin.config"))
                new XmlSerializer(typeof(Mapping)).Serialize(file, mapping);
            m_Connect = new Connect();
            m_Outlook.AddIn = m_Connect;
            Array custom = new object[0];
            m_Connect.OnConnection(m_Outlook, ext_ConnectMode.ext_cm_Startup, null, ref custom);
        }

        public void Dispose()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
            m_Outlook.ActiveExplorer().Dispose();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_ConfigHome);
            Directory.Delete(m_Root, true);
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        static IEnumerable<ToolStripItem> Items(Control window)
        {
            foreach (Control control in window.Controls)
            {
                if (control is ToolStrip)
                    foreach (ToolStripItem item in ((ToolStrip)control).Items)
                        yield return item;
                foreach (ToolStripItem item in Items(control))
                    yield return item;
            }
        }

        static T Open<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().Single();
        }

        /// <summary>Runs the action and gives the answer to the modal question it asks; tells whether one was asked.</summary>
        static bool Answer(DialogResult answer, Action action)
        {
            bool asked = false;
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += delegate
                {
                    Form question = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                    if (question != null)
                    {
                        asked = true;
                        question.DialogResult = answer;
                    }
                };
                timer.Start();
                action();
            }
            return asked;
        }

        [Fact]
        public void LocateOpensTheItemAfterTheLastKnownSuffixOfTheMailSubjectIgnoringCase()
        {
            Outlook.MailItem mail = (Outlook.MailItem)m_Outlook.ActiveExplorer().Selection[1];
            foreach (string[] test in new[] { new[] { "Task 1 reopened as TASK 4", "Task 4:" }, new[] { "Fwd: tsk: 2", "Bug 2:" } })
            {
                mail.Subject = test[0];
                Items(m_Outlook.ActiveExplorer()).Single(i => i.Text == "Locate").PerformClick();
                Assert.StartsWith(test[1], Open<WorkItemDialog>().Text);
                Open<WorkItemDialog>().Dispose();
            }
        }

        [Fact]
        public void ProjectMenuListsEachMappedProjectOnceAndSwitchesOnlyToAnotherProject()
        {
            string menu = m_Connect.Projects_GetContent(this);
            Assert.Equal(new[] { @"tfsserver\Alpha", @"tfsserver\Beta" }, Regex.Matches(menu, "label=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value));
            MappedItem current = Manager.CurrentItem;
            m_Id = "p_0";
            m_Connect.Project_OnAction(this);
            Assert.Same(current, Manager.CurrentItem);
            m_Id = "p_1";
            m_Connect.Project_OnAction(this);
            Assert.Equal(@"tfsserver\Beta", Manager.CurrentItem.ToProjectString());
            Assert.Equal(@"tfsserver\Beta", m_Connect.Projects_GetLabel(this));
        }

        [Fact]
        public void AfterTheCurrentProjectChangesANewItemIsMadeInTheNewProject()
        {
            Manager.Search("mail");
            Manager.CurrentItem = new MappedItem("tfsserver", "Beta", "Bug");
            WorkItem item = Manager.InitializeWorkItem(Manager.CurrentItem);
            item.Fields["Title"].Value = "Made after the switch";
            item.Save();
            Assert.Equal("Beta", item.Fields["Team Project"].Value);
        }

        [Fact]
        public void SearchKeepsAQuoteInsideTheWiqlLiteral()
        {
            Assert.Equal(new[] { 3 }, Manager.Search("O'Brien's").Cast<WorkItem>().Select(w => w.Id));
        }

        [Fact]
        public void SendByMailExportsTheResultsAsAnEncodedTableWithWidthsInPercentAndATotal()
        {
            DisplayFieldCollection fields = new DisplayFieldCollection();
            fields.Add(new DisplayField("ID", 1));
            fields.Add(new DisplayField("Title", 2));
            fields.Add(new DisplayField("No Such Field", 1));
            QueryResults.Show(Manager.Search("Mail"), new ResultOptions(fields, new SortFieldCollection()), this);
            Items(Open<QueryResults>()).Single(i => i.Name == "mniSendByMail").PerformClick();

            Assert.Equal(new[] { "25", "50", "25" }, Regex.Matches(m_Html, "<th width=\"(\\d+)%").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Contains("<td>3</td><td>Mail rules for O&#39;Brien&#39;s team</td><td></td>", m_Html);
            Assert.Equal(5, Regex.Matches(m_Html, "<tr>").Count);
            Assert.Contains("<td colspan=\"3\"><b>Total: 3</b>", m_Html);
        }

        [Fact]
        public void FindNextPastTheLastRowAsksAndWrapsToTheFirstRowOnlyOnYes()
        {
            QueryResults.Show(Manager.Search("Mail"), Manager.CurrentConfiguration.SimpleQueryFormat, this);
            QueryResults results = Open<QueryResults>();
            DataGridView grid = results.Controls.OfType<DataGridView>().Single();
            Items(results).Single(i => i.Name == "mniSearchText").Text = "import";
            foreach (DialogResult answer in new[] { DialogResult.No, DialogResult.Yes })
            {
                grid.CurrentCell = grid.Rows[2].Cells[0];
                Assert.True(Answer(answer, Items(results).Single(i => i.Name == "mniSearchNext").PerformClick));
                Assert.Equal(answer == DialogResult.Yes ? 0 : 2, grid.CurrentCell.RowIndex);
            }
        }

        string m_Id;

        string IRibbonControl.Id { get { return m_Id; } }

        void IOutlookActions.SendMail(string subject, string body) { m_Html = body; }

        void IOutlookActions.ChangeProject(MappedItem prevProject, MappedItem newProject) { }

        void IOutlookActions.UpdateMailItem(string wiKey, string wiId) { }
    }
}
