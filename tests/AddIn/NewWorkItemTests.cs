/*
 * Tests how the add-in turns a mail into a work item and how it finds a work item from a mail.
 * Each test starts a harness with three mappings, triggers a bar button or a ribbon item, then
 * inspects the open work item dialog's item, the mail, the store and the attachment folder. Every
 * trigger goes through Click or Message because the add-in answers with modal windows: Click fails
 * the test if a message box appears, while Message expects one and returns its text. SaveAndClose
 * and CloseDialog end each dialog so that the next test step finds a single one.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Controls;
using RALLAZO.TfsOutlookAddin;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace RALLAZO.Tests.AddIn
{
    /// <summary>
    /// New work items from mails (New, New Empty, New WI) and Locate, from the TFS bar and from a
    /// mail window's ribbon, on the seed store and the sample mails: the first mail (selected) is
    /// HTML with two attachments, the second plain without any and its subject ends in "Task 1".
    /// Mapped: Alpha Task (Title, Description, HTML body), Alpha Bug, Beta Bug.
    /// </summary>
    [Collection("TfsStore")]
    public class NewWorkItemTests : IDisposable
    {
        readonly AddInHarness m_AddIn;

        public NewWorkItemTests()
        {
            // UseHTML makes this mapping take the mail's HTMLBody; one test switches it off on the
            // current item to get the plain Body.
            MappedItem task = new MappedItem("tfsserver", "Alpha", "Task") { SubjectMapping = "Title", BodyMapping = "Description", UseHTML = true };
            // Alpha Task, listed first, is the current mapping that the New caption shows; the New
            // WI menus list all three mappings.
            m_AddIn = new AddInHarness(AddInHarness.Mapped(task, new MappedItem("tfsserver", "Alpha", "Bug"), new MappedItem("tfsserver", "Beta", "Bug"))).Start();
        }

        public void Dispose()
        {
            m_AddIn.Dispose();
        }

        Outlook.MailItem Mail(int index)
        {
            // Reads the MailItem that the explorer's only list view keeps in a row's Tag; index 0
            // is the selected HTML mail and index 1 is the plain one.
            return (Outlook.MailItem)AddInHarness.Controls<ListView>(m_AddIn.Outlook.ActiveExplorer()).Single().Items[index].Tag;
        }

        /// <summary>The work item of the one open work item dialog.</summary>
        static WorkItem Dialog()
        {
            // Goes through the dialog's m_Form control to reach the WorkItem being edited.
            return AddInHarness.Find<WorkItemFormControl>(AddInHarness.Open<WorkItemDialog>(), "m_Form").Item;
        }

        static string[] Attached(WorkItem item)
        {
            // Only names are compared, in attachment order.
            return item.Attachments.Cast<Attachment>().Select(a => a.Name).ToArray();
        }

        /// <summary>Saves the open work item dialog, closes it and gives the saved item's id.</summary>
        static int SaveAndClose()
        {
            WorkItemDialog dialog = AddInHarness.Open<WorkItemDialog>();
            // Save goes through Click so that an error box fails the test. The id is read after
            // saving, when the store has assigned it, and before Close, while the dialog can still
            // be found.
            Click(AddInHarness.Find<Button>(dialog, "m_Save").PerformClick);
            int id = Dialog().Id;
            dialog.Close();
            return id;
        }

        static void CloseDialog()
        {
            AddInHarness.Open<WorkItemDialog>().Close();
        }

        static string AttachmentFolder
        {
            // Folder where the add-in copies a mail's attachments; the tests expect one subfolder
            // while a filled dialog is open and none after it closes.
            get { return Manager.GetApplicationPath() + "Tfs_Attachments"; }
        }

        /// <summary>Opens the mail in a mail window and gives the window.</summary>
        Form Display(Outlook.MailItem mail)
        {
            // Display(false) opens the window without blocking, so the test can go on and read
            // ActiveInspector.
            mail.Display(false);
            return m_AddIn.Outlook.ActiveInspector();
        }

        /// <summary>Runs the click; a message box it shows is closed and fails the test.</summary>
        static void Click(Action click)
        {
            string text = null;
            // A modal box would block click until it is closed, so a 200 ms timer polls meanwhile;
            // its Tick runs inside the modal window's message loop.
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += delegate
                {
                    // The first visible modal form is taken to be the message box.
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                    if (box != null)
                    {
                        text = MessageText(box);
                        // Setting DialogResult closes the box and lets click return.
                        box.DialogResult = DialogResult.OK;
                    }
                };
                timer.Start();
                click();
            }
            // Any text caught fails the test here, and the failure shows that text.
            Assert.Null(text);
        }

        static string MessageText(Form box)
        {
            // Reads the message from the private msgbox_text field when the box's type has one, as
            // under Mono, and falls back to the window title otherwise.
            FieldInfo message = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return message == null ? box.Text : (string)message.GetValue(box);
        }

        /// <summary>Runs the action and gives the text of the message box it shows.</summary>
        static string Message(Action action)
        {
            // Unlike Click, this expects a box, answers it with OK and returns its text; the
            // result is null if no box was shown.
            string text = null;
            AddInHarness.Drive<Form>(action, box =>
            {
                text = MessageText(box);
                box.DialogResult = DialogResult.OK;
            });
            return text;
        }

        [Fact]
        public void NewFromTheBarFillsTheMappedFieldsWithTheHtmlBodyAttachesTheFilesAndSavingMarksTheMail()
        {
            Outlook.MailItem mail = Mail(0);
            string subject = mail.Subject;
            // The bar's New takes the explorer's selected mail, which is the first mail.
            Click(m_AddIn.Bar("New Task").PerformClick);

            WorkItem item = Dialog();
            Assert.Equal("Task", item.Type.Name);
            Assert.Equal(subject, item.Title);
            Assert.Equal(mail.HTMLBody, item.Description);
            Assert.Equal(new[] { "error.log", "steps.txt" }, Attached(item));
            int id = SaveAndClose();

            // Saving appends " Task " and the new id to the mail subject and saves the mail:
            // subject S with id 7 becomes "S Task 7".
            Assert.Equal(subject + " Task " + id, mail.Subject);
            Assert.True(mail.Saved);
            // The copied attachments' subfolder is gone once the dialog closes.
            Assert.Empty(Directory.GetDirectories(AttachmentFolder));
            // The item is read back from the store to show that the title and both attachments
            // were saved, not only shown.
            WorkItem stored = Manager.GetWorkItem(id);
            Assert.Equal(subject, stored.Title);
            Assert.Equal(new[] { "error.log", "steps.txt" }, Attached(stored));
        }

        [Fact]
        public void ASubjectTheMappedFieldDoesNotAllowIsReportedWithTheFieldsValidOptions()
        {
            // State accepts only Active and Closed here, so mapping the mail subject to it makes
            // New report an error instead of opening a dialog.
            Manager.CurrentItem.SubjectMapping = "State";
            string text = Message(m_AddIn.Bar("New Task").PerformClick);
            // The header lines are joined with \n while the options are joined with
            // Environment.NewLine.
            Assert.Equal("Field State contains an invalid value.\n\nValid options are:\nActive" + Environment.NewLine + "Closed", text);
        }

        [Fact]
        public void WithoutTheHtmlMappingTheTextBodyIsTakenAndClosingUnsavedLeavesTheSubjectAndRemovesTheFiles()
        {
            // With UseHTML off on the current mapping, Description gets the plain Body.
            Manager.CurrentItem.UseHTML = false;
            Outlook.MailItem mail = Mail(0);
            string subject = mail.Subject;
            Click(m_AddIn.Bar("New Task").PerformClick);

            Assert.Equal(mail.Body, Dialog().Description);
            // While the dialog is open, the two attachments sit in a single subfolder of the
            // attachment folder.
            Assert.Equal(2, Directory.GetFiles(Directory.GetDirectories(AttachmentFolder).Single()).Length);
            // Closing without saving leaves the subject unchanged and removes that subfolder.
            CloseDialog();
            Assert.Equal(subject, mail.Subject);
            Assert.Empty(Directory.GetDirectories(AttachmentFolder));
        }

        [Fact]
        public void NewInAMailWindowTakesThatMailNotTheExplorersSelectionAndATextMailGivesItsText()
        {
            Outlook.MailItem mail = Mail(1);
            // The ribbon's New in this window uses the window's second mail, not the explorer's
            // selected first mail, which is why no attachments come with it.
            Click(AddInHarness.Item(Display(mail), "New").PerformClick);

            Assert.Equal(mail.Subject, Dialog().Title);
            Assert.Equal(mail.Body, Dialog().Description);
            Assert.Empty(Attached(Dialog()));
            int id = SaveAndClose();
            // The second mail's subject already ends in "Task 1", so after saving it ends in "Task
            // 1 Task " followed by the new id.
            Assert.EndsWith("Task 1 Task " + id, mail.Subject);
        }

        [Fact]
        public void NewEmptyOpensAnEmptyItemOfTheCurrentMappingThatCanBeSaved()
        {
            string subject = Mail(0).Subject;
            Click(m_AddIn.Bar("New, Empty Task").PerformClick);

            WorkItem item = Dialog();
            Assert.Equal("Task", item.Type.Name);
            // An empty item takes nothing from the mail: no title and no attachments.
            Assert.True(string.IsNullOrEmpty(item.Title));
            Assert.Empty(Attached(item));
            // The title is written on the WorkItem itself, not through the form.
            item.Title = "Quarterly report template";
            int id = SaveAndClose();
            Assert.Equal("Quarterly report template", Manager.GetWorkItem(id).Title);
            // No mail is tied to an empty item, so saving leaves the selected mail's subject
            // unchanged.
            Assert.Equal(subject, Mail(0).Subject);
        }

        [Fact]
        public void NewWIListsEachMappingFilledThenEmptyAndEachEntryOpensItsTypeFromTheBarAndAMailWindow()
        {
            string[] texts;
            ToolStripItem[] bar = m_AddIn.DropDown("New WI").ToArray();
            // Each mapping gives a filled entry and an "(Empty)" entry, with a separator between
            // mappings, so index 3 is the filled Alpha Bug and index 7 is the empty Beta Bug.
            Assert.Equal(new[] { @"tfsserver\Alpha\Task", @"tfsserver\Alpha\Task (Empty)", "-", @"tfsserver\Alpha\Bug", @"tfsserver\Alpha\Bug (Empty)", "-", @"tfsserver\Beta\Bug", @"tfsserver\Beta\Bug (Empty)" },
                bar.Select(i => i is ToolStripSeparator ? "-" : i.Text));

            // The filled Alpha Bug from the bar takes the selected mail with its two attachments.
            Click(bar[3].PerformClick);
            Assert.Equal("Bug", Dialog().Type.Name);
            Assert.Equal(2, Attached(Dialog()).Length);
            CloseDialog();

            // The empty Beta Bug has no attachments, and once saved it belongs to the Beta
            // project.
            Click(bar[7].PerformClick);
            Dialog().Title = "Export button missing";
            Assert.Empty(Attached(Dialog()));
            WorkItem stored = Manager.GetWorkItem(SaveAndClose());
            Assert.Equal("Bug", stored.Type.Name);
            Assert.Equal("Beta", stored.Fields["Team Project"].Value);

            // In a mail window the entries take the window's mail (no attachments), not the explorer's selection.
            Outlook.MailItem mail = Mail(1);
            // The mail window's menu lists the same entries as the bar; its first entry, filled
            // Alpha Task, takes that window's mail.
            ToolStripItem[] ribbon = AddInHarness.MenuItems(AddInHarness.Item(Display(mail), "NewWI"), out texts);
            Assert.Equal(bar.Select(i => i is ToolStripSeparator ? "-" : i.Text), texts);
            Click(ribbon[0].PerformClick);
            Assert.Equal("Task", Dialog().Type.Name);
            Assert.Equal(mail.Subject, Dialog().Title);
            Assert.Empty(Attached(Dialog()));
        }

        [Fact]
        public void NewWIListsTheMappingsAsTheOptionsDialogLeavesThem()
        {
            // Both menus are opened once before the mappings change, so the later reads show that
            // they follow the edited mappings rather than keep their first lists.
            m_AddIn.DropDown("New WI");
            Form window = Display(Mail(1));
            AddInHarness.MenuItems(AddInHarness.Item(window, "NewWI"), out string[] texts);
            AddInHarness.Drive<Options>(AddInHarness.Item(window, "Options").PerformClick, options =>
            {
                TreeView tree = AddInHarness.Find<TreeView>(options, "trvProjects");
                // Deleting the Beta node removes the Beta Bug mapping, so both lists lose the last
                // separator and its two entries.
                tree.SelectedNode = tree.Nodes[0].Nodes["Beta"];
                tree.ContextMenuStrip.Items["deleteToolStripMenuItem"].PerformClick();
                AddInHarness.Find<Button>(options, "btnOk").PerformClick();
            });

            string[] mapped = { @"tfsserver\Alpha\Task", @"tfsserver\Alpha\Task (Empty)", "-", @"tfsserver\Alpha\Bug", @"tfsserver\Alpha\Bug (Empty)" };
            Assert.Equal(mapped, m_AddIn.DropDown("New WI").Select(i => i is ToolStripSeparator ? "-" : i.Text));
            AddInHarness.MenuItems(AddInHarness.Item(window, "NewWI"), out texts);
            Assert.Equal(mapped, texts);
        }

        [Fact]
        public void LocateOpensAnIdOrTheOneTitleMatchListsSeveralAndTellsWhenNothingMatches()
        {
            // The search box is the only combo box on the bar named "RALLAZO TFS".
            ToolStripItem find = AddInHarness.Controls<ToolStrip>(m_AddIn.Outlook.ActiveExplorer()).Single(s => s.Name == "RALLAZO TFS").Items.OfType<ToolStripComboBox>().Single();
            // An id and a word that only one title contains both open that same item, Task 4.
            foreach (string[] test in new[] { new[] { "4", "Task 4: Server setup for the test lab" }, new[] { "server", "Task 4: Server setup for the test lab" } })
            {
                find.Text = test[0];
                Click(m_AddIn.Bar("Locate").PerformClick);
                Assert.Equal(test[1], AddInHarness.Open<WorkItemDialog>().Text);
                CloseDialog();
            }

            // "Mail" matches three titles, so a results window with three rows opens instead of a
            // dialog.
            find.Text = "Mail";
            Click(m_AddIn.Bar("Locate").PerformClick);
            Assert.Equal(3, AddInHarness.Controls<DataGridView>(AddInHarness.Open<QueryResults>()).Single().Rows.Count);

            find.Text = "zebra";
            // Nothing matches: the message puts the search text right after its own text with no
            // space, and no dialog opens.
            Assert.Equal("Can't determine work item ID.zebra", Message(() => m_AddIn.Bar("Locate").PerformClick()));
            Assert.Empty(Application.OpenForms.OfType<WorkItemDialog>());
        }

        [Fact]
        public void LocateInAMailWindowOpensTheItemItsSubjectNamesAndShowsItsIdInTheSearchBox()
        {
            Form window = Display(Mail(1));
            // The second mail's subject ends in "Task 1", so Locate opens item 1 and writes 1 into
            // this window's Find box.
            Click(AddInHarness.Item(window, "Locate").PerformClick);
            Assert.Equal("Task 1: Mail import fails on large attachments", AddInHarness.Open<WorkItemDialog>().Text);
            Assert.Equal("1", AddInHarness.Item(window, "Find").Text);
        }

        [Fact]
        public void TheFirstListedSuffixWinsAndAWordAfterItIsLookedForInTheTitles()
        {
            Outlook.MailItem mail = Mail(0);
            // In the first subject the first "Task n", Task 3, wins over "Tsk 4". The second
            // subject has "Task" with no number, so the word after it is looked for in the titles,
            // which leads to Bug 2.
            foreach (string[] test in new[] { new[] { "Task 3 moved to Tsk 4", "Task 3:" }, new[] { "Re: Mail subject loses the Task suffix", "Bug 2:" } })
            {
                mail.Subject = test[0];
                Click(m_AddIn.Bar("Locate").PerformClick);
                Assert.StartsWith(test[1], AddInHarness.Open<WorkItemDialog>().Text);
                CloseDialog();
            }
        }
    }
}
