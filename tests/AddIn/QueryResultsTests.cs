/*
 * Runs stored queries and the locate search from the bar, then checks the results window: columns,
 * order, sorting, refresh, opening by double-click, mailing the table and text search. Grid input
 * is simulated by calling DataGridView's protected On... methods through reflection. Key either
 * presses with no box expected, or answers the box the press shows and returns that box's button
 * texts.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using RALLAZO.TfsOutlookAddin;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace RALLAZO.Tests.AddIn
{
    /// <summary>
    /// The stored queries menu and the results window, through the TFS bar of the stand-in Outlook
    /// on a temporary seed store; mapped: Alpha Task (current) and Beta Bug.
    /// </summary>
    [Collection("TfsStore")]
    public class QueryResultsTests : IDisposable
    {
        readonly AddInHarness m_AddIn = new AddInHarness(AddInHarness.Mapped(new MappedItem("tfsserver", "Alpha", "Task"), new MappedItem("tfsserver", "Beta", "Bug"))).Start();

        public void Dispose()
        {
            m_AddIn.Dispose();
        }

        /// <summary>Clicks the query of the Queries menu and gives the results window it opens.</summary>
        QueryResults RunQuery(string name)
        {
            m_AddIn.DropDown("Queries").Single(i => i.Text == name).PerformClick();
            // Last picks the window that this click opened even when earlier ones are still open.
            return Application.OpenForms.OfType<QueryResults>().Last();
        }

        static DataGridView Grid(QueryResults results)
        {
            return AddInHarness.Controls<DataGridView>(results).Single();
        }

        static ToolStripItem Tool(QueryResults results, string name)
        {
            return AddInHarness.Find<MenuStrip>(results, "mainToolStrip").Items[name];
        }

        static string[] Ids(DataGridView grid)
        {
            // Cells are read by the ID column's name; Convert.ToString turns a null value into "".
            return grid.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells["ID"].Value)).ToArray();
        }

        /// <summary>Raises a grid event as the user's mouse or keyboard does.</summary>
        static void Raise(DataGridView grid, string method, EventArgs e)
        {
            // The overload is chosen by the exact runtime type of e, so each event args type
            // selects its own On... method.
            typeof(DataGridView).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(grid, new object[] { e });
        }

        static void ClickHeader(DataGridView grid, string column)
        {
            // Row index -1 marks the header; this is a single left click at 5,5 inside it.
            Raise(grid, "OnColumnHeaderMouseClick", new DataGridViewCellMouseEventArgs(grid.Columns[column].Index, -1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)));
        }

        /// <summary>Presses the key on the grid and gives the buttons of the message it shows, if any.</summary>
        static string[] Key(DataGridView grid, Keys key, DialogResult answer)
        {
            string[] buttons = new string[0];
            Action press = () => Raise(grid, "OnKeyUp", new KeyEventArgs(key));
            // None means no box is expected; any other answer is given to the box that appears.
            if (answer == DialogResult.None)
                press();
            else
                AddInHarness.Drive<Form>(press, box =>
                {
                    buttons = AddInHarness.Controls<Button>(box).Select(b => b.Text).ToArray();
                    box.DialogResult = answer;
                });
            return buttons;
        }

        [Fact]
        public void QueriesMenuRunsAPublicOrPrivateQueryForTheCurrentProjectAndUserAndIsReadAgainAfterAProjectSwitch()
        {
            Assert.Equal(new[] { "All Work Items", "Active Bugs", "-", "My Work Items" }, m_AddIn.DropDown("Queries").Select(i => i is ToolStripSeparator ? "-" : i.Text));
            QueryResults mine = RunQuery("My Work Items");
            Assert.Equal("Team Query - My Work Items", mine.Text);
            // My Work Items is the private query, and only item 2 is assigned to the current user.
            Assert.Equal(new[] { "2" }, Ids(Grid(mine)));

            m_AddIn.DropDown(@"tfsserver\Alpha").Single(i => i.Text == @"tfsserver\Beta").PerformClick();
            // After the switch, the same query returns Beta's item 5.
            Assert.Equal(new[] { "5" }, Ids(Grid(RunQuery("My Work Items"))));
        }

        [Fact]
        public void ResultsWindowSortsByAClickedColumnRefreshesOnF5OpensADoubleClickedItemAndMailsTheTable()
        {
            QueryResults results = RunQuery("All Work Items");
            DataGridView grid = Grid(results);
            Assert.Equal(new[] { "ID", "Work Item Type", "Title", "State", "Assigned To" }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
            Assert.Equal(new[] { "1", "2", "3", "4" }, Ids(grid));
            // The first click sorts by Title ascending and the second reverses it.
            ClickHeader(grid, "Title");
            Assert.Equal(new[] { "1", "3", "2", "4" }, Ids(grid));
            ClickHeader(grid, "Title");
            Assert.Equal(new[] { "4", "2", "3", "1" }, Ids(grid));

            // A new Alpha Task saved straight to the store gets id 7; F5 reruns the query and
            // keeps the descending Title order.
            WorkItem added = Manager.InitializeWorkItem(Manager.CurrentItem);
            added.Title = "New mail digest";
            added.Save();
            Key(grid, Keys.F5, DialogResult.None);
            Assert.Equal(new[] { "4", "7", "2", "3", "1" }, Ids(grid));
            // The status text counts the refreshed rows.
            Assert.Equal("Query Results: 5 results found.", AddInHarness.Find<Control>(results, "wiib").Text);

            grid.ClearSelection();
            // In the order 4, 7, 2, 3, 1, row 3 holds item 3.
            grid.Rows[3].Selected = true;
            Raise(grid, "OnCellDoubleClick", new DataGridViewCellEventArgs(0, 3));
            Assert.StartsWith("Task 3: Mail rules", AddInHarness.Open<WorkItemDialog>().Text);

            Tool(results, "mniSendByMail").PerformClick();
            Outlook.MailItem mail = (Outlook.MailItem)m_AddIn.Outlook.ActiveInspector().CurrentItem;
            Assert.Equal("Team Query - All Work Items", mail.Subject);
            Assert.Equal(Outlook.OlBodyFormat.olFormatHTML, mail.BodyFormat);
            // The mail's HTML table rows carry the ids in the grid's current order.
            Assert.Equal(Ids(grid), Regex.Matches(mail.HTMLBody, @"<tr>\s*<td>(\d+)</td>").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void ShiftF3FindsBackwardAndPastTheFirstRowAsksToWrapToTheLastRowWhileAnAbsentTextIsOnlyReported()
        {
            QueryResults results = RunQuery("All Work Items");
            DataGridView grid = Grid(results);
            Tool(results, "mniSearchText").Text = "bob";
            // The search starts at the last row. Shift+F3 goes backward and finds "bob" in row 2,
            // column 4 (Assigned To).
            grid.CurrentCell = grid.Rows[3].Cells[0];
            Key(grid, Keys.F3 | Keys.Shift, DialogResult.None);
            Assert.Equal(new[] { 2, 4 }, new[] { grid.CurrentCell.RowIndex, grid.CurrentCell.ColumnIndex });
            // The next match backward lies past the first row, so a Yes/No box asks to wrap; Yes
            // continues from the last row and finds row 3.
            Assert.Equal(new[] { "Yes", "No" }, Key(grid, Keys.F3 | Keys.Shift, DialogResult.Yes));
            Assert.Equal(new[] { 3, 4 }, new[] { grid.CurrentCell.RowIndex, grid.CurrentCell.ColumnIndex });

            Tool(results, "mniSearchText").Text = "nowhere";
            // A text found nowhere only gets an OK box, and the current row stays where it was.
            Assert.Equal(new[] { "OK" }, Key(grid, Keys.F3, DialogResult.OK));
            Assert.Equal(3, grid.CurrentCell.RowIndex);
        }

        [Fact]
        public void TheWindowOfSeveralLocateHitsIsSortedByItsOptionsAndF5RunsTheirSearchAgain()
        {
            // The uncaptioned bar item is the search box.
            m_AddIn.Bar("").Text = "mail";
            m_AddIn.Bar("Locate").PerformClick();
            DataGridView grid = Grid(AddInHarness.Open<QueryResults>());
            // Sorted as the window's options say: ID descending.
            Assert.Equal(new[] { "3", "2", "1" }, Ids(grid));
            WorkItem added = Manager.InitializeWorkItem(Manager.CurrentItem);
            added.Title = "New mail digest";
            added.Save();
            // F5 reruns the "mail" search, so the new item 7 appears, still ordered by ID
            // descending.
            Key(grid, Keys.F5, DialogResult.None);
            Assert.Equal(new[] { "7", "3", "2", "1" }, Ids(grid));
        }
    }
}
