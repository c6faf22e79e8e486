/*
 * Tests TfsServerHelper's project picker and server lookup, and TfsEventHelper's mail
 * subscriptions. These run on the seed store plus a second server built in the constructor. The
 * picker is modal, so each call is preceded by WhenShown with a Pick action that chooses a server,
 * ticks projects and clicks a button once the form is up.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Proxy;
using RALLAZO.Infrastructures;
using RALLAZO.TfsInfrastructures;
using Xunit;

namespace RALLAZO.Tests.TfsInfrastructures
{
    /// <summary>
    /// TfsServerHelper through the project picker dialog, driven by finding the open form and
    /// clicking; the store holds the seed server and a copy of it named "second" without Alpha.
    /// </summary>
    [Collection("TfsStore")]
    public class TfsServerHelperTests : SeedStoreTest
    {
        public TfsServerHelperTests()
        {
            // "second" is a copy of the seed server folder in which Alpha is renamed Gamma by
            // plain text replacement in server.xml, so the other projects keep their uris.
            string second = Path.Combine(m_Root, "second");
            FileSystemHelper.CopyFolderContent(Path.Combine(m_Root, S), second);
            File.WriteAllText(Path.Combine(second, "server.xml"),
                File.ReadAllText(Path.Combine(second, "server.xml")).Replace("Name=\"Alpha\"", "Name=\"Gamma\""));
        }

        static Action<Form> Pick(string button, string server, params string[] projects)
        {
            return f =>
            {
                Find<ComboBox>(f, "serverList").SelectedItem = server;
                CheckedListBox list = Find<CheckedListBox>(f, "projectList");
                foreach (string project in projects)
                    list.SetItemChecked(list.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf(project), true);
                Click(f, button);
            };
        }

        [Fact]
        public void PickerGivesTheServerAndTheProjectsPicked()
        {
            WhenShown(Pick("okButton", "second", "Gamma", "Beta"));
            // The constructor shows the picker, and these modes allow choosing several projects.
            TfsServerHelper helper = new TfsServerHelper(DomainProjectPickerMode.AllowProjectSelect | DomainProjectPickerMode.AllowMultiSelect);
            Assert.Equal("second", helper.ServerName);
            Assert.Equal("second", helper.Server.Name);
            // The names are sorted because the order of Projects is not asserted.
            Assert.Equal(new[] { "Beta", "Gamma" }, helper.Projects.Select(p => p.Name).OrderBy(n => n));
            // Beta on the copied server keeps the uri it has on the seed server.
            Assert.Equal("vstfs:///Classification/TeamProject/7f1c2a10-0000-4000-8000-000000000009", helper.Projects.Single(p => p.Name == "Beta").Uri);

            // Single project mode keeps the last ticked project only.
            WhenShown(Pick("okButton", S, "Alpha", "Beta"));
            // Beta is ticked after Alpha, so Beta is the one kept.
            Assert.Equal("Beta", TfsServerHelper.SelectProjectName());
            WhenShown(Pick("okButton", S, "Alpha", "Beta"));
            Assert.Equal(new[] { "Beta" }, TfsServerHelper.SelectProjectsNames(false));
            WhenShown(Pick("okButton", S, "Alpha", "Beta"));
            // With true, both ticked projects come back.
            Assert.Equal(new[] { "Alpha", "Beta" }, TfsServerHelper.SelectProjectsNames(true));
        }

        [Fact]
        public void CancelledPickerGivesNothingWhateverWasTicked()
        {
            WhenShown(Pick("cancelButton", "second", "Beta"));
            TfsServerHelper helper = new TfsServerHelper();
            Assert.Null(helper.Server);
            // A cancelled picker leaves ServerName empty rather than null, while Server and the
            // selected project are null.
            Assert.Equal(string.Empty, helper.ServerName);
            Assert.Null(helper.SelectedProjectName);
            WhenShown(Pick("cancelButton", S, "Alpha"));
            // The result is null, not an empty array.
            Assert.Null(TfsServerHelper.SelectProjectsNames(true));
        }

        [Fact]
        public void GetServerFailsForAnEmptyOrUnknownName()
        {
            // An empty name is refused, with the parameter named serverName.
            Assert.Equal("serverName", Assert.Throws<ArgumentException>(() => TfsServerHelper.GetServer("")).ParamName);
            Assert.Throws<ArgumentException>(() => TfsServerHelper.GetServer(null));
            Assert.Throws<TeamFoundationServerUnauthorizedException>(() => TfsServerHelper.GetServer("nosuch"));
            // Server names match without regard to case, and the server's own name comes back.
            Assert.Equal(S, TfsServerHelper.GetServer("TFSSERVER").Name);
        }

        [Fact]
        public void EventHelperSubscribesAndUnsubscribesHtmlMail()
        {
            TfsEventHelper events = new TfsEventHelper(S, "Alpha");
            int id = events.Subscribe4HtmlMail("", "WorkItemChangedEvent", "\"PortfolioProject\" = 'Alpha'", "team@contoso.local");
            int other = TfsEventHelper.Subscribe4HtmlMail(S, "Beta", @"CONTOSO\asmith", "CheckinEvent", "", "asmith@contoso.local");
            // The seed already holds subscription 1, so the new subscriptions take 2 and 3.
            Assert.Equal(new[] { 2, 3 }, new[] { id, other });
            string sub = "//Subscription[@Id='" + id + "']/@";
            // An empty subscriber is stored as CONTOSO\jdoe in this store, and the classification
            // joins the project and the event type.
            Assert.Equal(new[] { @"CONTOSO\jdoe", "Alpha:WorkItemChangedEvent", "team@contoso.local", "EmailHtml", "Immediate" },
                new[] { "Subscriber", "Classification", "Address", "Type", "Schedule" }.Select(a => StoreValues("security.xml", sub + a).Single()));

            events.Unsubscribe(id);
            // Only the unsubscribed id is removed; 1 and 3 stay.
            Assert.Equal(new[] { "1", "3" }, StoreValues("security.xml", "//Subscription/@Id"));
            // Unsubscribing the same id a second time fails.
            Assert.ThrowsAny<Exception>(() => TfsEventHelper.Unsubscribe(S, id));
            Assert.Throws<ArgumentException>(() => new TfsEventHelper(S, ""));
        }
    }
}
