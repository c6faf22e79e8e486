/*
 * Exercises WorkItemHelper against a file-based seed store: creating items with fields, links and
 * attachments, rejecting bad input, updating with revision history, WIQL and stored queries,
 * last-modified lookup, XML export, bulk state promotion, and type and field discovery. Each test
 * builds its helper or calls the static members with the store name S from SeedStoreTest. Results
 * are read back through GetWorkItem or GetWorkItemsData, so each test checks what was persisted
 * rather than only what a call returned.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using RALLAZO.TfsInfrastructures;
using RALLAZO.TfsInterfaces;
using Xunit;

namespace RALLAZO.Tests.TfsInfrastructures
{
    /// <summary>
    /// WorkItemHelper on a temporary copy of the seed store (server "tfsserver", projects Alpha and
    /// Beta, work items 1-6, current user John Doe). TFS_STORE is process-wide, so every test class
    /// that sets it shares the collection "TfsStore" and none runs in parallel with another.
    /// </summary>
    [Collection("TfsStore")]
    public class WorkItemHelperTests : SeedStoreTest
    {
        static Dictionary<string, string> Fields(params string[] nameValues)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            // Takes alternating name and value arguments, so Fields("Title", "x") gives one entry;
            // an odd count throws IndexOutOfRangeException on the missing value, and a repeated
            // name throws from Dictionary.Add.
            for (int i = 0; i < nameValues.Length; i += 2) d.Add(nameValues[i], nameValues[i + 1]);
            return d;
        }

        static int[] Ids(IEnumerable<WorkItemData> items)
        {
            // Keeps the order of the input, so tests can assert query ordering; an Id that is not
            // an integer throws FormatException.
            return items.Select(d => int.Parse(d.Id)).ToArray();
        }

        [Fact]
        public void CreateSavesFieldsLinksAndAttachmentsAsTheNextItem()
        {
            string file = Path.Combine(m_Root, "mail.txt");
            // The attachment source is written under the test root and deleted right after Create.
            File.WriteAllText(file, "body of the mail");
            WorkItemHelper helper = new WorkItemHelper(S, "Alpha");

            // Mixes a display name ("Title") with a reference name ("System.AssignedTo"). The link
            // with id "42" and type Test is expected to come back as an external link with a
            // TestResult artifact URI.
            int id = helper.Create("Task", Fields("Title", "New from mail", "System.AssignedTo", "Anna Smith"),
                new ReadOnlyCollection<LinkDescription>(new[] { new LinkDescription("http://wiki/x", "spec", "Workitem Hyperlink"), new LinkDescription(2, "same"), new LinkDescription("42", "run", null) { LinkType = ArtifactType.Test } }),
                new ReadOnlyCollection<AttachmentDescription>(new[] { new AttachmentDescription(file, "the mail") }));
            // Deleting the source before the asserts means the read on the attachment's LocalPath
            // can only pass if Create stored its own copy of the content.
            File.Delete(file);

            WorkItem wi = helper.GetWorkItem(id);
            // The seed holds items 1-6, so the first new item gets 7.
            Assert.Equal(7, id);
            Assert.Equal(1, wi.Rev);
            Assert.Equal("New from mail", wi.Title);
            Assert.Equal("Anna Smith", wi.Fields["Assigned To"].Value);
            // State was not given, so Active is the default the type supplies; Created By is the
            // store's current user.
            Assert.Equal("Active", wi.State);
            Assert.Equal("John Doe", wi.Fields["Created By"].Value);
            Assert.Equal("http://wiki/x", wi.Links.OfType<Hyperlink>().Single().Location);
            Assert.Single(wi.Links.OfType<RelatedLink>());
            Assert.Equal("vstfs:///TestTools/TestResult/42", wi.Links.OfType<ExternalLink>().Single().LinkedArtifactUri);
            Attachment att = wi.Attachments.Cast<Attachment>().Single();
            Assert.Equal("mail.txt", att.Name);
            Assert.Equal("body of the mail", File.ReadAllText(att.Uri.LocalPath));
            // A create in project Beta still gets 8, so ids are numbered across the whole store,
            // not per project.
            Assert.Equal(8, new WorkItemHelper(S, "Beta").Create("Bug", Fields("Title", "second")));
        }

        [Fact]
        public void CreateRejectsAnUnknownFieldOrTypeAndAnItemThatCannotBeValid()
        {
            WorkItemHelper helper = new WorkItemHelper(S, "Alpha");

            Assert.Throws<WorkItemHelperException>(() => helper.Create("Task", Fields("Title", "x", "Colour", "red")));
            // The static overload is given a type, Epic, that the project does not offer.
            Assert.Throws<WorkItemHelperException>(() => WorkItemHelper.Create(S, "Alpha", "Epic", Fields(), true));
            // Title is required and has no allowed value to fall back on.
            WorkItemHelperException ex = Assert.Throws<WorkItemHelperException>(() => helper.Create("Task", Fields("Title", "")));
            Assert.Contains("Title", ex.Message);
            // None of the rejected creates may leave a saved item behind, so no id above 6 exists
            // afterwards.
            Assert.Empty(WorkItemHelper.GetWorkItemsData(S, "SELECT [System.Id] FROM WorkItems WHERE [System.Id] > 6"));
        }

        [Fact]
        public void SaveFillsAnInvalidListValueWithTheFirstAllowedOne()
        {
            // "Frozen" is not an allowed State and "9" is not an allowed Priority. Each is
            // replaced by the first allowed value: Active and 1.
            WorkItemData data = WorkItemHelper.Create(S, "Beta", "Bug", Fields("Title", "t", "State", "Frozen", "Priority", "9"), true);

            Assert.Equal("Active", data.Fields.Single(f => f.Id == "System.State").Value);
            // Compared as a boxed int, so the stored Priority is the integer 1, not the string
            // "1".
            Assert.Equal(1, data.Fields.Single(f => f.Id == "Microsoft.VSTS.Common.Priority").Value);
            Assert.Equal("Integer", data.Fields.Single(f => f.Id == "Microsoft.VSTS.Common.Priority").FieldType);
        }

        [Fact]
        public void UpdateWritesANewRevisionAndKeepsTheOldOne()
        {
            WorkItemHelper helper = new WorkItemHelper(S, "Alpha");

            // The field is set by its display name but read back by its reference name below; a
            // null attachment collection is accepted.
            helper.Update(4, Fields("Assigned To", "Anna Smith", "History", "moved"),
                new ReadOnlyCollection<LinkDescription>(new[] { new LinkDescription(1, "blocks") }), null);

            WorkItem now = helper.GetWorkItem(4);
            Assert.Equal(2, now.Rev);
            Assert.Equal("Anna Smith", now.Fields["System.AssignedTo"].Value);
            Assert.Equal("moved", now.History);
            Assert.Single(now.Links.OfType<RelatedLink>());
            // Asking for revision 1 returns the item as it was before the update: the old assignee
            // and no related link.
            WorkItem first = helper.GetWorkItem(4, 1);
            Assert.Equal("Bob White", first.Fields["System.AssignedTo"].Value);
            Assert.Empty(first.Links.OfType<RelatedLink>());
        }

        [Fact]
        public void GetWorkItemsDataRunsLowerCasedWiql()
        {
            // Keywords, field names and the project literal are all lower case, yet 'alpha'
            // matches project Alpha and the short name [title] resolves to System.Title.
            Collection<WorkItemData> hits = WorkItemHelper.GetWorkItemsData(S,
                "select [system.id], [system.title] from [workitems] where [system.teamproject] = 'alpha' and [title] contains 'mail' order by [system.id] desc");

            // Only Alpha items 1-3 have "mail" in the title; desc ordering gives 3, 2, 1.
            Assert.Equal(new[] { 3, 2, 1 }, Ids(hits));
            Assert.Equal("Mail rules for O'Brien's team", hits[0].Title);
            Assert.Equal("Task", hits[0].WIType);
            Assert.Equal("Alpha\\Client\\Mail", hits[0].Fields.Single(f => f.Id == "System.AreaPath").Value);
        }

        [Fact]
        public void GetWorkItemsDataRunsAStoredQueryOfTheProject()
        {
            // Stored queries are looked up by project and name.
            Assert.Equal(new[] { 2 }, Ids(WorkItemHelper.GetWorkItemsData(S, "Alpha", "Active Bugs")));
            // A private query of the current user, with @me.
            Assert.Equal(new[] { 2 }, Ids(WorkItemHelper.GetWorkItemsData(S, "Alpha", "My Work Items")));
            // Names match exactly.
            Assert.Throws<WorkItemHelperException>(() => WorkItemHelper.GetWorkItemsData(S, "Alpha", "active bugs"));
        }

        [Fact]
        public void GetLastModifiedFollowsTheLatestChange()
        {
            // Before any change, item 4 is Alpha's most recently changed item and 6 is Beta's.
            Assert.Equal("4", WorkItemHelper.GetLastModified(S, "Alpha").Id);
            Assert.Equal("6", WorkItemHelper.GetLastModified(S, "Beta").Id);

            new WorkItemHelper(S, "Alpha").Update(2, Fields("Priority", "3"));

            Assert.Equal("2", WorkItemHelper.GetLastModified(S, "Alpha").Id);

            // A project with no work items has none to give.
            string server = Path.Combine(m_Root, S, "server.xml");
            // Renames project Beta to Gamma in the store's server.xml. Gamma then exists but owns
            // no items, since the items still belong to Beta.
            File.WriteAllText(server, File.ReadAllText(server).Replace("Project Name=\"Beta\"", "Project Name=\"Gamma\""));
            Assert.Null(WorkItemHelper.GetLastModified(S, "Gamma"));
        }

        [Fact]
        public void ExportItemsWritesEachRevisionsChangesLinksAndDownloadedAttachments()
        {
            string output = Path.Combine(m_Root, "export.xml");
            string files = Path.Combine(m_Root, "files");

            // The condition selects items 1 and 4; attachments are downloaded under the files
            // folder.
            WorkItemHelper.ExportItems(S, "[System.Id] = 1 or [System.Id] = 4", output, files);

            XmlDocument doc = new XmlDocument();
            doc.Load(output);
            XmlNodeList items = doc.SelectNodes("/Actions/WorkItem[@Id='1']");
            // Item 1 has two revisions and gives one WorkItem element per revision, in order; item
            // 4 has one.
            Assert.Equal(2, items.Count);
            Assert.Single(doc.SelectNodes("/Actions/WorkItem[@Id='4']"));
            Assert.Equal("Create", items[0].Attributes["Action"].Value);
            Assert.Equal("Edit", items[1].Attributes["Action"].Value);
            Assert.Equal("Anna Smith", items[1].Attributes["User"].Value);
            Assert.NotNull(items[0].SelectSingleNode("ChangedFields/Field[@ReferenceName='System.Title']"));
            // Each element lists only the fields that revision changed, so Title appears at
            // creation and not in the later edit.
            Assert.Null(items[1].SelectSingleNode("ChangedFields/Field[@ReferenceName='System.Title']"));
            Assert.Equal("Anna Smith", items[1].SelectSingleNode("ChangedFields/Field[@ReferenceName='System.AssignedTo']").InnerText);
            // Links and attachments likewise appear only on the revision that added them.
            Assert.Null(items[0].SelectSingleNode("Links"));
            XmlNode link = items[1].SelectSingleNode("Links/Link");
            Assert.Equal("http://wiki.contoso.local/MailImport", link.Attributes["URL"].Value);
            Assert.Single(items[1].SelectNodes("Links/Link"));
            string path = items[1].SelectSingleNode("Attachments/Attachment/@Path").Value;
            // A downloaded attachment lands in a folder named after the item id, under its own
            // file name.
            Assert.Equal(Path.Combine(files, "1", "import.log"), path);
            Assert.Equal("Import of 12 MB mail stopped at 10 MB.\n", File.ReadAllText(path));
        }

        [Fact]
        public void Promote2StateMovesTheMatchingItemsToTheState()
        {
            WorkItemData[] done = WorkItemHelper.Promote2State(S,
                "[System.TeamProject] = 'Alpha' AND [System.WorkItemType] = 'Task' AND [System.State] = 'Active'", "Closed", "Completed", "done");

            // Of Alpha's active Tasks, items 1 and 4 match and are returned.
            Assert.Equal(new[] { 1, 4 }, Ids(done));
            WorkItem wi = new WorkItemHelper(S, "Alpha").GetWorkItem(4);
            Assert.Equal("Closed", wi.State);
            Assert.Equal("Completed", wi.Reason);
            Assert.Equal("done", wi.History);
            // The state, reason and history change is saved as a single new revision.
            Assert.Equal(2, wi.Rev);
        }

        [Fact]
        public void AvailableTypesAndFieldsComeFromTheProject()
        {
            WorkItemHelper helper = new WorkItemHelper(S, "Beta");

            // Types come back in the project's own order.
            Assert.Equal(new[] { "Task", "Bug" }, helper.GetAvailableWorkItemTypes());
            string[] bug = helper.GetAvailableFields("Bug");
            Assert.Contains("Priority", bug);
            Assert.Contains("Assigned To", bug);
            // Fields are listed by display name and per type, so Priority belongs to Bug only.
            Assert.DoesNotContain("Priority", helper.GetAvailableFields("Task"));
        }
    }
}
