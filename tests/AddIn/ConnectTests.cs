/*
 * Checks how the add-in appears in Outlook: the TFS bar in the explorer, the ribbon labels and
 * menus of a read and a compose mail window, and the About box opened from either. xUnit builds a
 * new instance for each test, so the field initializer gives each test its own started harness
 * with the single Alpha Task mapping, and Dispose releases it. The TfsStore collection keeps these
 * tests from running in parallel with the other classes that copy the same store.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using RALLAZO.TfsOutlookAddin;
using Xunit;
using static RALLAZO.Tests.AddIn.AddInHarness;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace RALLAZO.Tests.AddIn
{
    /// <summary>
    /// Connect as the start program joins it: the stand-in Outlook with its sample mails, Connect
    /// loaded through OnConnection, a mapping file (tfsserver\Alpha, Task) in a temporary
    /// application data folder (XDG_CONFIG_HOME under Mono) and a temporary copy of the seed store.
    /// </summary>
    [Collection("TfsStore")]
    public class ConnectTests : IDisposable
    {
        /// <summary>
        /// Expected bar captions in order, nine entries. The empty caption is the one item without
        /// text between New WI and Locate; QueryResultsTests reaches it as Bar("") to type a
        /// search.
        /// </summary>
        static readonly string[] BarCaptions = { "New Task", "New, Empty Task", "New WI", "", "Locate", "Queries", @"tfsserver\Alpha", "Configuration", "About" };
        readonly AddInHarness m_AddIn = new AddInHarness(Mapped(new MappedItem("tfsserver", "Alpha", "Task") { SubjectMapping = "Title", BodyMapping = "Description" })).Start();

        public void Dispose()
        {
            m_AddIn.Dispose();
        }

        /// <summary>Runs the action and closes the modal window it opens; gives that window's title.</summary>
        static string CloseDialog(Action action)
        {
            // The title is captured in the closure because the callback runs inside Drive; it
            // stays null if Drive never calls back.
            string title = null;
            Drive<Form>(action, dialog =>
            {
                title = dialog.Text;
                dialog.Close();
            });
            return title;
        }

        [Fact]
        public void LoadBuildsTheTfsBarWithTheMappingsCaptionsAndAReloadReplacesIt()
        {
            Assert.Equal(BarCaptions, m_AddIn.BarItems().Select(i => i.Text));

            // A second Start is the reload. The same nine captions afterwards show that the bar is
            // replaced rather than appended to, since a doubled bar would fail the sequence
            // equality.
            m_AddIn.Start();
            Assert.Equal(BarCaptions, m_AddIn.BarItems().Select(i => i.Text));
        }

        [Fact]
        public void AboutOnTheBarOpensTheAboutBox()
        {
            Assert.Equal("About Team Foundation Server", CloseDialog(m_AddIn.Bar("About").PerformClick));
        }

        [Fact]
        public void MailWindowsRibbonShowsTheCallbacksLabelsAndMenusAndFollowsAProjectChange()
        {
            ((Outlook.MailItem)m_AddIn.Outlook.ActiveExplorer().Selection[1]).Display(false);
            Form read = m_AddIn.Outlook.ActiveInspector();
            ((Outlook.MailItem)m_AddIn.Outlook.CreateItem(Outlook.OlItemType.olMailItem)).Display(false);
            Form compose = m_AddIn.Outlook.ActiveInspector();
            // Both windows must show the same labels taken from the current mapping: New plus the
            // type name, and the server\project path for Projects.
            foreach (Form window in new[] { read, compose })
            {
                Assert.Equal("New Task", Item(window, "New").Text);
                Assert.Equal("New, Empty Task", Item(window, "NewEmpty").Text);
                Assert.Equal(@"tfsserver\Alpha", Item(window, "Projects").Text);
            }
            // The read window's Queries menu lists the public queries, a separator, then the
            // private one.
            MenuItems(Item(read, "Queries"), out string[] queries);
            Assert.Equal(new[] { "All Work Items", "Active Bugs", "-", "My Work Items" }, queries);
            MenuItems(Item(compose, "NewWI"), out string[] types);
            Assert.Equal(new[] { @"tfsserver\Alpha\Task", @"tfsserver\Alpha\Task (Empty)" }, types);
            Assert.Equal("About Team Foundation Server", CloseDialog(Item(compose, "About").PerformClick));

            // The project is switched through Connect with no reload, so the windows that are
            // already open must relabel themselves: New follows the new type and Projects follows
            // the new project.
            m_AddIn.Connect.ChangeProject(Manager.CurrentItem, new MappedItem("tfsserver", "Beta", "Bug"));
            Assert.Equal("New Bug", Item(read, "New").Text);
            Assert.Equal(@"tfsserver\Beta", Item(compose, "Projects").Text);
        }
    }
}
