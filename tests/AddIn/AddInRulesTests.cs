/*
 * Each test gets its own instance, so the constructor loads a fresh Connect on its own store and
 * mapping file, and Dispose removes them. The class also stands in for the ribbon control and for
 * the Outlook actions: Connect's ribbon callbacks read the control's Id from m_Id, and
 * QueryResults hands the mail it would send to SendMail, which keeps the body in m_Html for the
 * export test. Tests that change m_Id set it before each callback.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Controls;
using RALLAZO.TfsOutlookAddin;
using Xunit;
using static RALLAZO.Tests.AddIn.AddInHarness;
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
        readonly AddInHarness m_AddIn;
        string m_Html;

        public AddInRulesTests()
        {
            // Mapped makes the first item current. The next line replaces it with a new instance
            // that equals none of the listed items by reference.
            Mapping mapping = Mapped(new MappedItem("tfsserver", "Alpha", "Task"), new MappedItem("tfsserver", "Alpha", "Bug"), new MappedItem("tfsserver", "Beta", "Bug"));
            mapping.CurrentProject = new MappedItem("TFSServer", "ALPHA", "Task");
            m_AddIn = new AddInHarness(mapping).Start();
        }

        public void Dispose()
        {
            m_AddIn.Dispose();
        }

        [Fact]
        public void LocateOpensTheItemAfterTheLastKnownSuffixOfTheMailSubjectIgnoringCase()
        {
            Outlook.MailItem mail = (Outlook.MailItem)m_AddIn.Outlook.ActiveExplorer().Selection[1];
            // Each pair is a mail subject and the start of the dialog caption expected for it. The
            // first subject names two items, and the later one, "TASK 4", is the one opened.
            foreach (string[] test in new[] { new[] { "Task 1 reopened as TASK 4", "Task 4:" }, new[] { "Fwd: tsk: 2", "Bug 2:" } })
            {
                mail.Subject = test[0];
                m_AddIn.Bar("Locate").PerformClick();
                Assert.StartsWith(test[1], Open<WorkItemDialog>().Text);
                // Open uses Single, so the dialog must be disposed before the next round opens
                // another.
                Open<WorkItemDialog>().Dispose();
            }
        }

        [Fact]
        public void ProjectMenuListsEachMappedProjectOnceAndSwitchesOnlyToAnotherProjectWhoseFirstMappingMakesNewItems()
        {
            Manager.Search("mail");
            string menu = m_AddIn.Connect.Projects_GetContent(this);
            // The pattern captures each label attribute. Alpha is mapped twice but listed once,
            // and both labels are spelled as in the mappings, not as the current project is.
            Assert.Equal(new[] { @"tfsserver\Alpha", @"tfsserver\Beta" }, Regex.Matches(menu, "label=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value));
            MappedItem current = Manager.CurrentItem;
            // Entry p_0 is Alpha, which is already current. Choosing it must leave the same
            // MappedItem instance in place.
            m_Id = "p_0";
            m_AddIn.Connect.Project_OnAction(this);
            Assert.Same(current, Manager.CurrentItem);
            m_Id = "p_1";
            m_AddIn.Connect.Project_OnAction(this);
            Assert.Equal(@"tfsserver\Beta", m_AddIn.Connect.Projects_GetLabel(this));

            // The new bug must land in Beta with type Bug, showing that the switch took Beta's
            // first mapping.
            m_AddIn.Bar("New, Empty Bug").PerformClick();
            WorkItem item = Find<WorkItemFormControl>(Open<WorkItemDialog>(), "m_Form").Item;
            item.Title = "Made after the switch";
            item.Save();
            Assert.Equal(new object[] { "Beta", "Bug" }, new[] { item.Fields["Team Project"].Value, item.Type.Name });
        }

        [Fact]
        public void SearchKeepsAQuoteInsideTheWiqlLiteral()
        {
            // Both apostrophes sit inside the quoted search literal, and the only match is item 3.
            Assert.Equal(new[] { 3 }, Manager.Search("O'Brien's").Cast<WorkItem>().Select(w => w.Id));
        }

        [Fact]
        public void SendByMailExportsTheResultsAsAnEncodedTableWithWidthsInPercentAndATotal()
        {
            // The widths 1, 2 and 1 sum to 4, which gives 25%, 50% and 25%. The field the items
            // lack gives an empty cell.
            DisplayFieldCollection fields = new DisplayFieldCollection();
            fields.Add(new DisplayField("ID", 1));
            fields.Add(new DisplayField("Title", 2));
            fields.Add(new DisplayField("No Such Field", 1));
            QueryResults.Show(Manager.Search("Mail"), new ResultOptions(fields, new SortFieldCollection()), this);
            Item(Open<QueryResults>(), "mniSendByMail").PerformClick();

            Assert.Equal(new[] { "25", "50", "25" }, Regex.Matches(m_Html, "<th width=\"(\\d+)%").Cast<Match>().Select(m => m.Groups[1].Value));
            // The apostrophes in the title come out as &#39; in the HTML.
            Assert.Contains("<td>3</td><td>Mail rules for O&#39;Brien&#39;s team</td><td></td>", m_Html);
            // Five rows: the header, the three found items and the total row.
            Assert.Equal(5, Regex.Matches(m_Html, "<tr>").Count);
            Assert.Contains("<td colspan=\"3\"><b>Total: 3</b>", m_Html);
        }

        [Fact]
        public void FindNextPastTheLastRowAsksAndWrapsToTheFirstRowOnlyOnYes()
        {
            QueryResults.Show(Manager.Search("Mail"), Manager.CurrentConfiguration.SimpleQueryFormat, this);
            QueryResults results = Open<QueryResults>();
            DataGridView grid = results.Controls.OfType<DataGridView>().Single();
            Item(results, "mniSearchText").Text = "Brien";
            foreach (DialogResult answer in new[] { DialogResult.No, DialogResult.Yes })
            {
                // Row 2 is the last of the three rows, so the next find must run past the end and
                // raise the question.
                grid.CurrentCell = grid.Rows[2].Cells[0];
                // Drive answers the question window. No keeps the current row on 2, and Yes moves
                // it back to row 0.
                Drive<Form>(Item(results, "mniSearchNext").PerformClick, question => question.DialogResult = answer);
                Assert.Equal(answer == DialogResult.Yes ? 0 : 2, grid.CurrentCell.RowIndex);
            }
        }

        string m_Id;

        string IRibbonControl.Id { get { return m_Id; } }

        /// <summary>
        /// Keeps the body for the export test to read.
        /// </summary>
        void IOutlookActions.SendMail(string subject, string body) { m_Html = body; }

        void IOutlookActions.ChangeProject(MappedItem prevProject, MappedItem newProject) { }

        void IOutlookActions.UpdateMailItem(string wiKey, string wiId) { }
    }
}
