/*
 * Drives TeamProjectHelper against the temporary seed store set up by SeedStoreTest, covering
 * classification trees, permissions, groups, members, the account picker and project lookup.
 * Results are checked both through the helper's own getters and by reading the store's XML files
 * with StoreValues. Each test starts from a fresh copy, so the ids and orders asserted hold for
 * the seed's contents.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Server;
using RALLAZO.TfsInfrastructures;
using Xunit;

namespace RALLAZO.Tests.TfsInfrastructures
{
    /// <summary>
    /// TFS_STORE is a process-wide environment variable, so the store test classes share this
    /// collection and xUnit runs them one at a time.
    /// </summary>
    [Collection("TfsStore")]
    public class TeamProjectHelperTests : SeedStoreTest
    {
        [Fact]
        public void ExportedTreesImportIntoAnotherProjectAndMapOldIdsToNewOnes()
        {
            string areas = Path.Combine(m_Root, "areas.xml"), iterations = Path.Combine(m_Root, "iterations.xml");
            TeamProjectHelper.ExportAreaPath(S, "Alpha", areas);
            TeamProjectHelper.ExportIterations(S, "Beta", iterations);
            XmlDocument doc = new XmlDocument();
            doc.Load(areas);
            // Exported paths leave out the Area level (Alpha\Client rather than
            // Alpha\Area\Client), with each parent before its children.
            Assert.Equal(new[] { @"Alpha\Client", @"Alpha\Client\Mail", @"Alpha\Server" },
                doc.SelectNodes("/AreaPath//Node/@Path").Cast<XmlNode>().Select(n => n.Value));

            // The import returns a map from each old id to its new one.
            Dictionary<string, string> areaIds = new TeamProjectHelper(S, "Beta").ImportAreaPath(doc.DocumentElement);
            doc.Load(iterations);
            Dictionary<string, string> iterationIds = TeamProjectHelper.ImportIterations(S, "Alpha", doc.DocumentElement);

            // Key "0" is the tree's root; new nodes take the server's next ids (seed: 20).
            Assert.Equal(new Dictionary<string, string> { { "0", "10" }, { "3", "20" }, { "4", "21" }, { "5", "22" } }, areaIds);
            // The ids come from one counter across trees. The areas took 20 to 22, so Beta's
            // iteration 13 becomes 23, while the root maps to Alpha's existing iteration root, 6.
            Assert.Equal(new Dictionary<string, string> { { "0", "6" }, { "13", "23" } }, iterationIds);
            // The imported nodes follow Beta's existing Web node.
            Assert.Equal(new[] { @"Beta\Web", @"Beta\Client", @"Beta\Client\Mail", @"Beta\Server" },
                TeamProjectHelper.GetAreaPathNodes(S, "Beta"));
            Assert.Equal(new[] { @"Alpha\Iteration 1", @"Alpha\Iteration 2", @"Alpha\Release 1" },
                TeamProjectHelper.GetIterationNodes(S, "Alpha"));

            // A tree that has a single top-level node after the import maps its root too.
            TeamProjectHelper.DeleteNode(S, @"Beta\Iteration\Release 1");
            // A hand-written tree with one node. Its new id, 24, continues the count, and the root
            // maps to Beta's iteration root, 12.
            doc.LoadXml("<Iteration><Node Name=\"Sprint\" Id=\"9\" /></Iteration>");
            Assert.Equal(new Dictionary<string, string> { { "0", "12" }, { "9", "24" } },
                TeamProjectHelper.ImportIterations(S, "Beta", doc.DocumentElement));
        }

        [Fact]
        public void NodesAreCreatedRenamedMovedIndentedAndDeletedWithTheirWorkItemsReclassified()
        {
            // The parent path may start with a backslash; the returned uri identifies the new
            // node.
            string uri = TeamProjectHelper.CreateNode(S, "Docs", @"\Alpha\Area\Client");
            // Names are compared without regard to case, so "docs" clashes with Docs under the
            // same parent.
            Assert.Throws<TfsUtilitiesException>(() => TeamProjectHelper.CreateNode(S, "docs", @"Alpha\Area\Client"));
            Assert.Throws<TfsUtilitiesException>(() => TeamProjectHelper.CreateNode(S, "Docs", @"Alpha\Area\Nowhere"));

            TeamProjectHelper.RenameNode(S, @"Alpha\Area\Client\Docs", "Manual");
            TeamProjectHelper.MoveNodeUp(S, @"Alpha\Area\Client\Manual");
            // After MoveNodeUp the order under Client is Manual, Mail, so indenting Mail makes it
            // a child of Manual. The uri returned is that new parent's, the same as at creation,
            // so renaming kept it.
            Assert.Equal(uri, TeamProjectHelper.IndentNode(S, @"Alpha\Area\Client\Mail"));
            Assert.Equal(new[] { @"Alpha\Client", @"Alpha\Client\Manual", @"Alpha\Client\Manual\Mail", @"Alpha\Server" },
                TeamProjectHelper.GetAreaPathNodes(S, "Alpha"));
            // The work item classified under Client\Mail now carries the new path of its area.
            Assert.Contains(@"Alpha\Client\Manual\Mail", StoreValues("workitems.xml", "//Field[@Ref='System.AreaPath']"));

            // Deleting Manual takes its child Mail with it.
            TeamProjectHelper.DeleteNode(S, @"Alpha\Area\Client\Manual");
            Assert.Equal(new[] { @"Alpha\Client", @"Alpha\Server" }, TeamProjectHelper.GetAreaPathNodes(S, "Alpha"));
            // The deleted branch's work items move to its parent.
            Assert.DoesNotContain(StoreValues("workitems.xml", "//Field[@Ref='System.AreaPath']"), p => p.Contains("Manual"));
        }

        [Fact]
        public void ProjectAreaAndGlobalPermissionsAreSetReadAndRemoved()
        {
            TeamProjectHelper h = new TeamProjectHelper(S, "Alpha");
            Identity anna = h.GetMemberIdentity(@"CONTOSO\asmith");
            h.SetProjectPermission(anna, "GENERIC_WRITE", true);
            // Area permissions take an account name rather than an Identity, and false records a
            // deny.
            h.SetAreaPathPermission(@"\Alpha\Area\Server", "asmith", "WORK_ITEM_READ", false);
            h.SetGlobalPermissions(anna, "CREATE_PROJECTS", false);

            // true on a project permission is an allow, and false on a global one is a deny, as
            // the asserts below show.
            AccessControlEntry project = Assert.Single(h.GetProjectPermissions(anna));
            Assert.Equal("GENERIC_WRITE", project.ActionId);
            Assert.False(project.Deny);
            RALLAZO.TfsInterfaces.Node area = Assert.Single(h.GetAreaPathPermissions(anna));
            Assert.Equal(@"\Alpha\Area\Server", area.Path);
            // Each area node lists its permissions as name and grant, here WORK_ITEM_READ denied.
            Assert.Equal(new[] { "WORK_ITEM_READ:Deny" }, area.Permissions.Select(p => p.Name + ":" + p.Grant));
            AccessControlEntry global = Assert.Single(h.GetGlobalPermissions(anna));
            Assert.Equal("CREATE_PROJECTS", global.ActionId);
            Assert.True(global.Deny);

            h.RemoveProjectPermission(anna, "GENERIC_WRITE");
            // Removal accepts the path without its leading backslash.
            h.RemoveAreaPathPermission(@"Alpha\Area\Server", anna, "WORK_ITEM_READ");
            h.RemoveGlobalPermission(anna, "CREATE_PROJECTS");
            Assert.Empty(h.GetProjectPermissions(anna));
            Assert.Empty(h.GetAreaPathPermissions(anna));
            Assert.Empty(h.GetGlobalPermissions(anna));
            // Other identities' entries stay.
            Assert.Single(h.GetAreaPathPermissions(h.GetMemberIdentity("bwhite")));
        }

        [Fact]
        public void GroupsAreCreatedListedAndDeletedInTheProject()
        {
            TeamProjectHelper h = new TeamProjectHelper(S, "Alpha");
            // A full "[Alpha]\Name" is accepted, and the new group's SID is returned.
            Assert.StartsWith("S-1-9-", h.CreateGroup(@"[Alpha]\Testers", "Testing team"));
            Assert.Throws<TfsUtilitiesException>(() => h.CreateGroup("testers", "same name"));
            // A name that matches a server-level group is also refused.
            Assert.Throws<TfsUtilitiesException>(() => h.CreateGroup("Team Foundation Administrators", "a server group's name"));

            // The project's groups come first, with the new one after the seeded ones, followed by
            // the server groups.
            Assert.Equal(new[] { "Project Administrators", "Contributors", "Readers", "Testers", "Team Foundation Administrators", "Team Foundation Valid Users" },
                Groups("Alpha"));
            Assert.DoesNotContain("Testers", Groups("Beta"));

            TeamProjectHelper.DeleteGroup(S, "Alpha", "Testers");
            Assert.DoesNotContain("Testers", Groups("Alpha"));
            // The instance overload fails once the group is gone.
            Assert.Throws<TfsUtilitiesException>(() => h.DeleteGroup("Testers"));
        }

        string[] Groups(string project)
        {
            // GetGroups returns a DataSet; the names are in the Group column of its first table.
            return TeamProjectHelper.GetGroups(S, project).Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["Group"]).ToArray();
        }

        [Fact]
        public void MembersAreAddedRemovedListedAndExported()
        {
            TeamProjectHelper h = new TeamProjectHelper(S, "Alpha");
            Identity bob = h.GetMemberIdentity("bwhite");
            h.AddMember(@"[Alpha]\Contributors", bob);
            // The second add, by short name, does not duplicate bwhite in the list below.
            h.AddMember("Contributors", bob);
            TeamProjectHelper.AddGroupAsMember(S, "Alpha", "Contributors", "Readers");
            // Members come in the order they were added: the seeded asmith and Developers, then
            // bwhite, then the Readers group.
            Assert.Equal(new[] { "asmith", "Developers", "bwhite", "Readers" }, TeamProjectHelper.GetMembersNames(S, "Alpha", "Contributors"));
            // bwhite's groups are the Contributors group just joined and the Readers group from
            // the seed.
            Assert.Equal(new[] { @"[Alpha]\Contributors", @"[Alpha]\Readers" }, h.GetMemberGroups(bob));

            h.RemoveMember(@"[Alpha]\Contributors", bob);
            string file = Path.Combine(m_Root, "members.xml");
            TeamProjectHelper.ExportMembers(S, "Alpha", "Contributors", file);
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            Assert.Equal("Contributors", doc.DocumentElement.GetAttribute("Name"));
            // Users are listed by account name, and groups by group name.
            Assert.Equal(new[] { "asmith", "Developers", "Readers" }, doc.SelectNodes("/Group/Member/@AccountName").Cast<XmlNode>().Select(n => n.Value));
            Assert.Equal("asmith@contoso.local", doc.SelectSingleNode("/Group/Member[@Domain='CONTOSO']/@MailAddress").Value);
            // The instance variant returns a DataSet whose Member table gives display names, such
            // as Anna Smith for asmith.
            DataTable members = h.ExportMembers("Contributors").Tables["Member"];
            Assert.Equal(new[] { "Anna Smith", "Developers", "Readers" }, members.Rows.Cast<DataRow>().Select(r => (string)r["DisplayName"]));
            // A group that is not found has no members to export.
            Assert.Null(h.ExportMembers("Testers"));
            // The group of the same name in another project is another group.
            Assert.Equal(new[] { "bwhite" }, TeamProjectHelper.GetMembersNames(S, "Beta", "Contributors"));
        }

        [Fact]
        public void IdentitiesComeFromTheAccountsPickedInTheAccountPicker()
        {
            TeamProjectHelper h = new TeamProjectHelper(S, "Alpha");
            // WhenShown must be set up before GetIdentities, which shows the dialog modally and
            // returns only after its timer has clicked OK.
            WhenShown(f =>
            {
                ListBox list = Find<ListBox>(f, "accountList");
                for (int i = 0; i < list.Items.Count; i++)
                    list.SetSelected(i, list.Items[i].ToString().Contains("asmith") || list.Items[i].ToString().Contains("Developers"));
                Click(f, "okButton");
            });
            Identity[] ids = h.GetIdentities(IntPtr.Zero, true);
            // The identities come back in list order, shown as domain and account.
            Assert.Equal(new[] { @"CONTOSO\asmith", @"TFSSERVER\Developers" }, ids.Select(h.FormatIdDisplay));
            Assert.Equal(new[] { "S-1-5-21-1000-1002", "S-1-5-21-1000-2001" }, ids.Select(i => i.Sid));

            WhenShown(f => Click(f, "cancelButton"));
            Assert.Null(h.GetIdentity(IntPtr.Zero, false));
        }

        [Fact]
        public void TeamProjectExistsAndItsUriAreFoundByNameOnTheServer()
        {
            // Project names match without regard to case.
            Assert.True(TeamProjectHelper.TeamProjectExists(S, "alpha"));
            Assert.False(TeamProjectHelper.TeamProjectExists(S, "Gamma"));
            Assert.Equal("vstfs:///Classification/TeamProject/7f1c2a10-0000-4000-8000-000000000009", TeamProjectHelper.GetTeamProjectUri(S, "Beta"));
            Assert.Throws<TfsUtilitiesException>(() => TeamProjectHelper.GetTeamProjectUri(S, "Gamma"));
            // An unknown server throws rather than answering false.
            Assert.Throws<TeamFoundationServerUnauthorizedException>(() => TeamProjectHelper.TeamProjectExists("nosuch", "Alpha"));
        }
    }
}
