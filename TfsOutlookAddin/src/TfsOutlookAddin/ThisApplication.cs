/*
 * Outlook add-in host class that adds a named command bar to the explorer and to each newly opened
 * inspector, with buttons to create work items from mail, open a work item by id, run stored
 * queries, pick the current project and edit options. The runtime drives it through Initialize,
 * FinishInitialization and InitializeDataBindings, which register the instance in Globals and
 * attach the startup and shutdown handlers. The create commands read the selected or open mail,
 * copy it into the configured subject and body fields of a new work item and open an editing form.
 * The current project, kept in the shared options manager, sets the button captions and the
 * project and query menus, which are cached until the project changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Security.Permissions;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Exception = System.Exception;

namespace TfsOutlookAddin
{
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute(0)]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class ThisApplication : Microsoft.Office.Tools.Outlook.Application, Microsoft.VisualStudio.Tools.Applications.Runtime.IStartup
    {
        /// <summary>
        /// Name used to look up or create the bar in the explorer and in each inspector, so both
        /// places find the same bar by name.
        /// </summary>
        private const string MenuBarName = "RALLAZO TFS";

        /// <summary>
        /// Lazily built popup menus that are reused between clicks; ChangeCurrentProject sets both
        /// to null so the next click rebuilds them.
        /// </summary>
        private ContextMenuStrip ctxStoredQueries;
        private ContextMenuStrip ctxProjectItems;

        private Explorer m_Explorer;
        private Inspectors m_Inspectors;

        /// <summary>
        /// Buttons are kept per window kind; the inspector fields are overwritten by each new
        /// inspector, so they refer to the most recently opened one.
        /// </summary>
        private CommandBarButton m_AboutInExplorer;
        private CommandBarButton m_AboutInInspector;
        private CommandBarButton m_CreateWorkItemInExplorer;
        private CommandBarButton m_CreateWorkItemInInspector;
        private CommandBarButton m_CreateEmptyWorkItemInExplorer;
        private CommandBarButton m_CreateEmptyWorkItemInInspector;
        private CommandBarButton m_LocateWorkItemInExplorer;
        private CommandBarButton m_LocateWorkItemInInspector;
        private CommandBarButton m_ProjectItemsInExplorer;
        private CommandBarButton m_ProjectItemsInInspector;
        private CommandBarComboBox m_LocateWorkItemTextInExplorer;
        private CommandBarButton m_OptionsInExplorer;
        private CommandBarButton m_CurrentProjectInExplorer;
        private CommandBarButton m_StoredQueriesInExplorer;

        /// <summary>
        /// Shared options holding the project list and the current project; commands read
        /// CurrProject from here, and ChangeCurrentProject writes it and flushes the options.
        /// </summary>
        private OptionsManager m_OptionManager;

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private Microsoft.VisualStudio.Tools.Applications.Runtime.IRuntimeServiceProvider RuntimeCallback;

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider HostItemHost;

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private Microsoft.VisualStudio.Tools.Applications.Runtime.ICachedDataProvider DataHost;

        /// <summary>
        /// Passes the host item provider taken from the runtime callback to the base class and
        /// keeps the callback for the service lookups in Initialize.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public ThisApplication(Microsoft.VisualStudio.Tools.Applications.Runtime.IRuntimeServiceProvider RuntimeCallback)
            : base(((Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider)(RuntimeCallback.GetService(typeof(Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider)))), RuntimeCallback, "Application", null, "ThisApplication")
        {

            this.RuntimeCallback = RuntimeCallback;
        }

        /// <summary>
        /// Fetches the host and cache services, registers this instance in Globals (a second
        /// registration throws there), then runs the setup steps and opens the BeginInit bracket
        /// that InitializeDataBindings closes through EndInitialization.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public void Initialize()
        {
            this.HostItemHost = ((Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider)(this.RuntimeCallback.GetService(typeof(Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider))));
            this.DataHost = ((Microsoft.VisualStudio.Tools.Applications.Runtime.ICachedDataProvider)(this.RuntimeCallback.GetService(typeof(Microsoft.VisualStudio.Tools.Applications.Runtime.ICachedDataProvider))));
            Globals.ThisApplication = this;
            System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeCachedData();
            this.InitializeControls();
            this.InitializeComponents();
            this.InitializeData();
            this.BeginInitialization();
        }

        /// <summary>
        /// InternalStartup runs before OnStartup, so the Startup and Shutdown handlers are attached
        /// before startup is signalled.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public void InitializeDataBindings()
        {
            this.BindToData();
            this.EndInitialization();
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public override void OnShutdown()
        {
            base.OnShutdown();
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeCachedData()
        {
            // With no cache service there is nothing to fill; with one, cached members are filled
            // only after the cache reports that it is initialized.
            if (this.DataHost == null)
            {
                return;
            }
            if (this.DataHost.IsCacheInitialized)
            {
                this.DataHost.FillCachedData(this);
            }
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeData()
        {
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void BindToData()
        {
        }

        /// <summary>
        /// These caching helpers require DataHost, which Initialize sets; each passes this instance
        /// and the member name straight to the cache service.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StartCaching(string MemberName)
        {
            this.DataHost.StartCaching(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StopCaching(string MemberName)
        {
            this.DataHost.StopCaching(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool IsCached(string MemberName)
        {
            return this.DataHost.IsCached(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void BeginInitialization()
        {
            this.BeginInit();
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void EndInitialization()
        {
            this.EndInit();
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeControls()
        {
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeComponents()
        {
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute(), System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private bool NeedsFill(string MemberName)
        {
            return this.DataHost.NeedsFill(this, MemberName);
        }

        /// <summary>
        /// Shows the settings dialog modally and compares the current project reference before and
        /// after; only a change is applied, through ChangeCurrentProject, which updates captions,
        /// drops the cached menus and saves the options.
        /// </summary>
        private void ShowOptionForm()
        {
            TfsProject oldProject = m_OptionManager.CurrProject;
            frmSetting option = new frmSetting(m_OptionManager);
            option.ShowDialog();
            if (oldProject != m_OptionManager.CurrProject)
            {
                if (m_OptionManager.CurrProject != null)
                {
                    ChangeCurrentProject(m_OptionManager.CurrProject.ToDisplayString());
                }
                else
                {
                    ChangeCurrentProject(string.Empty);
                }
            }
        }

        /// <summary>
        /// Entry point for the create buttons: when no project is set, the options dialog is shown
        /// first, and the command stops if there is still none.
        /// </summary>
        private void NewTfsTask(CommandBarButton Ctrl, bool isEmpty)
        {
            if (m_OptionManager.CurrProject == null)
            {
                ShowOptionForm();
                if (m_OptionManager.CurrProject == null)
                {
                    return; //no project was created
                }
            }
            // The origin is found by comparing the clicked control's InstanceId with the two
            // explorer create buttons; any other button, such as the inspector ones, counts as an
            // inspector call.
            bool isExplorerCall = Ctrl.InstanceId == m_CreateWorkItemInExplorer.InstanceId
                || Ctrl.InstanceId == m_CreateEmptyWorkItemInExplorer.InstanceId;
            NewTfsTask(isExplorerCall, isEmpty, m_OptionManager.CurrProject);
        }

        /// <summary>
        /// Creates a work item in the given project; when isEmpty is false it fills subject and
        /// body from the current mail, otherwise it opens a blank item.
        /// </summary>
        private void NewTfsTask(bool isExplorerCall, bool isEmpty, TfsProject prj)
        {
            try
            {
                MailItem mail = null;
                if (!isEmpty)
                {
                    // This can still be null, for instance when more than one item is selected,
                    // and then the blank-item branch below is taken.
                    mail = GetCurrentMailItem(isExplorerCall);
                }
                Cursor.Current = Cursors.WaitCursor;
                // The wait cursor covers the server call; if creation throws, the finally block
                // restores the cursor.
                WorkItem wItm = TFSHelper.CreateWorkItem(prj);
                Cursor.Current = Cursors.Default;
                if (mail != null)
                {
                    string body;
                    // HTML and rich-text mail use the HTML body only when the project asks for it;
                    // plain-text mail always uses the text body.
                    if (mail.BodyFormat == OlBodyFormat.olFormatHTML || mail.BodyFormat == OlBodyFormat.olFormatRichText)
                    {
                        if (prj.UseHtmlBody)
                        {
                            body = mail.HTMLBody;
                        }
                        else
                        {
                            body = mail.Body;
                        }
                    }
                    else //PlainText
                    {
                        body = mail.Body;
                    }
                    // Field names come from the project settings rather than fixed names, so they
                    // must match fields of the created item's type.
                    wItm.Fields[prj.Subject].Value = mail.Subject;
                    wItm.Fields[prj.Body].Value = body;

                    // Only the first invalid field is reported, and the editing form opens anyway
                    // so the user can correct the value there.
                    if (!wItm.Fields[prj.Subject].IsValid)
                    {
                        MessageBox.Show("Value in field \"" + prj.Subject + "\" is invalid", "Validation error");

                    }
                    //check if body value is valid
                    else if (!wItm.Fields[prj.Body].IsValid)
                    {
                        MessageBox.Show("Value in field \"" + prj.Body + "\" is invalid", "Validation error");
                    }
                    // The form is modal here so that, once it closes, the code can check whether
                    // the item was saved.
                    var nfrm = new  frmWorkItemNew(wItm, m_OptionManager, this);
                    nfrm.ShowDialog();

                    // A non-zero Id marks a saved item; the mail subject is then extended, e.g.
                    // subject "Crash" and id 42 become "Crash " followed by the suffix and "42".
                    if (wItm.Id != 0)
                    {
                        mail.Subject += " " + TFSHelper.MAIL_SUBJECT_DEFAULT_SUFFIX + wItm.Id.ToString();
                    }

                }
                else
                {
                    // With no mail there is nothing to update afterwards, so the form is shown
                    // modeless.
                    var nfrm = new frmWorkItemNew(wItm, m_OptionManager, this);
                    nfrm.Show();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Both create buttons go through the same path; only the isEmpty flag differs, and it
        /// decides whether the current mail fills in the item.
        /// </summary>
        private void NewTfsTask_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            NewTfsTask(Ctrl, isEmpty: false);
        }
        
        private void NewEmptyTfsTask_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            NewTfsTask(Ctrl, isEmpty: true);
        }

        /// <summary>
        /// Runs when the locate box text changes: empty text does nothing, non-numeric text gets a
        /// warning, and a number such as "42" is looked up in the current project and opened in the
        /// work item form.
        /// </summary>
        void locateWorkItemText_Change(CommandBarComboBox Ctrl)
        {
            string id = Ctrl.Text;
            try
            {
                // The cursor is set before the early returns; the finally block restores it on
                // every path.
                Cursor.Current = Cursors.WaitCursor;
                if (string.IsNullOrEmpty(id))
                {
                    return;
                }
                int wid;
                // Text such as "4.2" or "12a" fails TryParse and gets the not-a-number warning.
                if (Int32.TryParse(id, out wid))
                {
                    if (m_OptionManager.CurrProject == null)
                    {
                        ShowOptionForm();
                        if (m_OptionManager.CurrProject == null)
                        {
                            return; //no project was created
                        }
                    }

                    // A null result and a DeniedOrNotExistException both end in the same not-found
                    // warning.
                    WorkItem wItm = TFSHelper.GetWorkItem(m_OptionManager.CurrProject,wid);
                    if (wItm != null)
                    {
                        var nfrm = new frmWorkItemNew(wItm, m_OptionManager, this);
                        Cursor.Current = Cursors.Default;
                        nfrm.Show();
                    }
                    else
                    {
                        MessageBox.Show("Can't find work item with id " + wid,
                                        String.Empty, MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning);
                    }
                }
                else
                {
                    MessageBox.Show("\"" + id + "\" is Not a valid number",
                                    String.Empty, MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
                }
            }
            catch (DeniedOrNotExistException)
            {
                MessageBox.Show("Can't find work item with id " + id,
                                String.Empty, MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), String.Empty, MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Lists each distinct project string once, preselects the current-project button's
        /// caption, and applies the chosen string through ChangeCurrentProject.
        /// </summary>
        void CurrentProject_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            if (m_OptionManager.Projects.Count == 0)
            {
                MessageBox.Show(
                    "There are no projects, use the options button to add projects");
            }
            else
            {
                List<string> projects = new List<string>();
                foreach (TfsProject prj in m_OptionManager.Projects.Values)
                {
                    // Several configured entries can share a project string; this check keeps only
                    // the first of each.
                    if (!projects.Contains(prj.ToProjectString()))
                    {
                        projects.Add(prj.ToProjectString());
                    }
                }
                string selectedProject = m_CurrentProjectInExplorer.Caption;
                // selectedProject is passed by ref and is used only when the dialog returns OK.
                if (frmChooseItem.ShowDialog(projects.ToArray(), "Change current projects", "Available projects :", ref selectedProject) == DialogResult.OK)
                {
                    ChangeCurrentProject(selectedProject);
                }
            }
        }

        /// <summary>
        /// Picks the first project, in the options' enumeration order, whose display string
        /// contains the given text, so matching is by substring; when none matches, the current
        /// project becomes null.
        /// </summary>
        void ChangeCurrentProject(string projectString)
        {

            TfsProject selectedProject = null;
            foreach (TfsProject prj in m_OptionManager.Projects.Values)
            {
                if (prj.ToDisplayString().Contains(projectString))
                {
                    selectedProject = prj;
                    break;
                }
            }
            m_OptionManager.CurrProject = selectedProject;
            //need to reload queries and projects
            ctxProjectItems = null;
            ctxStoredQueries = null;
            //change caption
            SetButtonsCaption();
            // Persists the options after the current project and captions are updated.
            m_OptionManager.Flush();
        }


        /// <summary>
        /// Explorer captions follow the current project: each create button reads its resource
        /// text, a space and the project's item string. With no project, only the current-project
        /// caption changes, and the create buttons keep their previous text.
        /// </summary>
        void SetButtonsCaption()
        {
            if (m_OptionManager.CurrProject != null)
            {
                m_CurrentProjectInExplorer.Caption = m_OptionManager.CurrProject.ToProjectString();
                m_CreateWorkItemInExplorer.Caption = Resource.ButtonCaptionNew
                                                     + " " +
                                                     m_OptionManager.CurrProject.ToItemString();
                m_CreateEmptyWorkItemInExplorer.Caption = Resource.ButtonCaptionNewEmpty
                                                          + " " +
                                                          m_OptionManager.
                                                              CurrProject.
                                                              ToItemString();
            }
            else
            {
                m_CurrentProjectInExplorer.Caption = "No project ...";
            }
            //also set caption on inspectors
            if (m_CreateWorkItemInInspector != null)
            {
                // Inspector create buttons copy the explorer captions, so the explorer buttons
                // must already exist when an inspector is set up.
                m_CreateEmptyWorkItemInInspector.Caption =
                                                       m_CreateEmptyWorkItemInExplorer.Caption;
                m_CreateWorkItemInInspector.Caption = m_CreateWorkItemInExplorer.Caption;
            }
        }

        private void Options_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            ShowOptionForm();
        }

        private void About_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            RALLAZO.Controls.About.Show("Team system outlook addin", 2007);
        }

        /// <summary>
        /// Builds the bar in a newly opened inspector the same way InitializeMenu does for the
        /// explorer, but with fewer buttons and no null checks, so each call adds new buttons and
        /// stores them in the inspector fields.
        /// </summary>
        private void Inspectors_NewInspector(Inspector Inspector)
        {
            CommandBar bar = null;
            try
            {
                // The CommandBars indexer throws ArgumentException for an unknown name; in that
                // case the bar is created at the top, as neither a menu bar nor a temporary bar.
                bar = Inspector.CommandBars[MenuBarName];
            }
            catch (ArgumentException)
            {
                bar = Inspector.CommandBars.Add(MenuBarName, MsoBarPosition.msoBarTop, false,
                                                 false);
            }

            bar.Visible = true;


            // The bar is emptied only when it already holds a button, so a bar kept from an
            // earlier session gets rebuilt controls rather than duplicates.
            if (bar.FindControl(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing,
                                 Type.Missing) != null)
            {
                // Deleted from the last one back, so the deletions do not shift the controls
                // still to delete (the collection counts from 1).
                for (int index = bar.Controls.Count; index >= 1; index--)
                {
                    bar.Controls[index].Delete(false);
                }
            }

            // SetButtonsCaption below then copies the explorer captions onto these new buttons.
            m_CreateWorkItemInInspector = AddCreateNewWorkItemButton(bar);
            m_CreateEmptyWorkItemInInspector = AddCreateNewEmptyWorkItemButton(bar);
            m_ProjectItemsInInspector = AddProjectItemsCommandBar(bar);
            m_LocateWorkItemInInspector = AddLocateWorkItemButton(bar);
            m_AboutInInspector = AddAboutButton(bar);

            //set the caption
            SetButtonsCaption();
        }

        /// <summary>
        /// On shutdown the bars are hidden, not deleted.
        /// </summary>
        private void ThisApplication_Shutdown(object sender, EventArgs e)
        {
            HideMenus();
        }

        /// <summary>
        /// Explorer calls take the selection only when exactly one item is selected, and a non-mail
        /// item makes the cast fail and yields null. Inspector calls take the open item only if it
        /// is a MailItem. Any other case, such as two selected mails, returns null.
        /// </summary>
        MailItem GetCurrentMailItem(bool isExplorerCall)
        {
            Inspector inspector = ActiveInspector();
            MailItem mail = null;
            if (ActiveExplorer().Selection.Count == 1 && isExplorerCall != false)
            {
                //explorer
                try
                {
                    // Outlook's Selection collection is indexed from 1.
                    mail = (MailItem)ActiveExplorer().Selection[1];

                }
                catch (InvalidCastException)
                {
                }
            }
            else if (inspector != null
                && inspector.CurrentItem is MailItem && !isExplorerCall)
            {
                mail = (MailItem)inspector.CurrentItem;
            }
            return mail;
        }

        #region VSTO generated code

        object missing = Type.Missing;
        /// <summary>
        /// Called from FinishInitialization; it attaches the Startup and Shutdown handlers.
        /// </summary>
        void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisApplication_Startup);
            this.Shutdown += new System.EventHandler(ThisApplication_Shutdown);
        }

        #endregion

        /// <summary>
        /// Finds or creates the explorer bar and clears old buttons, then adds controls in this
        /// order: create, create empty, project items, locate, locate box, stored queries, current
        /// project, options and about.
        /// </summary>
        private void InitializeMenu()
        {
            CommandBar bar = null;
            try
            {
                bar = ActiveExplorer().CommandBars[MenuBarName];
            }
            catch (ArgumentException)
            {
                bar = ActiveExplorer().CommandBars.Add(MenuBarName, MsoBarPosition.msoBarTop, false,
                                                 false);
            }

            bar.Visible = true;


            if (bar.FindControl(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing,
                                 Type.Missing) != null)
            {
                // Deleted from the last one back, so the deletions do not shift the controls
                // still to delete (the collection counts from 1).
                for (int index = bar.Controls.Count; index >= 1; index--)
                {
                    bar.Controls[index].Delete(false);
                }
            }


            // Each control is added only while its field is null; a field that is already set is
            // not replaced here.
            if (m_CreateWorkItemInExplorer == null)
            {
                m_CreateWorkItemInExplorer = AddCreateNewWorkItemButton(bar);
                m_CreateEmptyWorkItemInExplorer = AddCreateNewEmptyWorkItemButton(bar);
            }
            if (m_ProjectItemsInExplorer == null)
            {
                m_ProjectItemsInExplorer = AddProjectItemsCommandBar(bar);
            }
            if (m_LocateWorkItemInExplorer == null)
            {
                m_LocateWorkItemInExplorer = AddLocateWorkItemButton(bar);
            }
            if (m_LocateWorkItemTextInExplorer == null)
            {
                m_LocateWorkItemTextInExplorer = AddLocateWorkItemTextBox(bar);
            }
            if (m_StoredQueriesInExplorer == null)
            {
                m_StoredQueriesInExplorer = AddStoredQueriesCommandBar(bar);
            }
            if (m_CurrentProjectInExplorer == null)
            {
                m_CurrentProjectInExplorer = AddCurrentProjectCommandBar(bar);
            }
            if (m_OptionsInExplorer == null)
            {
                m_OptionsInExplorer = AddOptionsButton(bar);
            }
            if (m_AboutInExplorer == null)
            {
                m_AboutInExplorer = AddAboutButton(bar);

            }
            //set the caption
            SetButtonsCaption();
        }

        private void HideMenus()
        {
            CommandBar menu = null;
            try
            {
                // A missing bar throws here; the catch ignores it so shutdown continues with
                // nothing to hide.
                menu = ActiveExplorer().CommandBars[MenuBarName];
            }
            catch (ArgumentException)
            {

            }
            if (menu != null)
            {
                menu.Visible = false;
            }
            //if inspector closes do not remove parent
            if (m_CreateWorkItemInInspector != null)
            {
                // When an inspector bar has been built, the parent bar of the explorer create
                // button is hidden as well.
                m_CreateWorkItemInExplorer.Parent.Visible = false;
            }
        }

        /// <summary>
        /// On first use, builds a menu with two entries per configured project, the normal one and
        /// a clone flagged IsEmpty, with a separator after each pair except the last; three
        /// projects, for example, give six entries and two separators.
        /// </summary>
        void ProjectItems_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                if (ctxProjectItems == null)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    ContextMenuStrip prjs = new ContextMenuStrip();
                    int itemCtr = 0;
                    ToolStripItem itm;
                    foreach (TfsProject prj in m_OptionManager.Projects.Values)
                    {
                        itemCtr++;
                        itm = prjs.Items.Add(prj.ToDisplayItemString());
                        itm.ImageTransparentColor = Color.Fuchsia;
                        itm.Tag = prj;
                        itm.Image = Resource.TfsProject;
                        itm.Click += Project_Click;

                        // The flag is set on the clone, and the clone reaches Project_Click
                        // through the menu item's Tag.
                        TfsProject prjEmpty = (TfsProject)prj.Clone();
                        prjEmpty.IsEmpty = true;

                        itm = prjs.Items.Add(prjEmpty.ToDisplayItemString());
                        itm.ImageTransparentColor = Color.Fuchsia;
                        itm.Tag = prjEmpty;
                        itm.Image = Resource.TfsProject;
                        itm.Click += Project_Click;

                        // itemCtr counts pairs, so the last project, where it equals the project
                        // count, gets no trailing separator.
                        if (itemCtr != m_OptionManager.Projects.Count)
                        {
                            prjs.Items.Insert(prjs.Items.IndexOf(itm) + 1,
                                              new ToolStripSeparator());
                        }

                    }
                    ctxProjectItems = prjs;
                    Cursor.Current = Cursors.Default;
                }
                // The cached menu serves both explorer and inspector buttons, so its Tag records
                // which one opened it this time; Project_Click reads the flag from the item's
                // owner.
                ctxProjectItems.Tag = Ctrl.InstanceId == m_ProjectItemsInExplorer.InstanceId;

                // Shown at the button's left edge, just below it.
                ctxProjectItems.Show(new Point(Ctrl.Left, Ctrl.Top + Ctrl.Height));
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Passes the clicked project, its IsEmpty flag and the origin flag stored on the menu to
        /// NewTfsTask, so each entry chooses between a mail-filled item and a blank one.
        /// </summary>
        private void Project_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                ToolStripItem itm = (ToolStripItem)sender;
                TfsProject prj = (TfsProject)itm.Tag;
                bool isExplorerCall = Convert.ToBoolean(((ToolStripDropDownItem)sender).Owner.Tag);

                NewTfsTask(isExplorerCall, prj.IsEmpty, prj);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// On first use, builds the query menu from the current project's stored queries; public
        /// queries get the public icon and others the private icon, with one separator inserted
        /// before the first non-public query.
        /// </summary>
        void StoredQueries_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                if (ctxStoredQueries == null)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    // The project is checked only while the menu is unbuilt; a cached menu is
                    // shown straight away.
                    if (m_OptionManager.CurrProject == null)
                    {
                        ShowOptionForm();
                        if (m_OptionManager.CurrProject == null)
                        {
                            return; //no project was created
                        }
                    }

                    StoredQueryCollection queries = TFSHelper.GetStoredQueries
                                                                        (
                                                                        m_OptionManager.CurrProject);
                    ContextMenuStrip qrs = new ContextMenuStrip();
                    bool firstPrivate = false;
                    ToolStripItem itm;
                    foreach (StoredQuery qry in queries)
                    {
                        itm = qrs.Items.Add(qry.Name);
                        itm.ImageTransparentColor = Color.Fuchsia;

                        itm.Tag = qry;
                        if (qry.QueryScope == QueryScope.Public)
                        {
                            itm.Image = Resource.PublicQuery;
                        }
                        else
                        {
                            if (!firstPrivate)
                            {
                                // Inserting at the item's own index puts the separator just above
                                // it; e.g. public A, public B, then private C give A, B,
                                // separator, C.
                                qrs.Items.Insert(qrs.Items.IndexOf(itm),
                                               new ToolStripSeparator());
                                firstPrivate = true;
                            }
                            itm.Image = Resource.PrivateQuery;
                        }
                        itm.Click += StoredQuery_Click;
                    }
                    ctxStoredQueries = qrs;
                    Cursor.Current = Cursors.Default;
                }
                // Unlike the project menu, this menu stores no origin flag; the results form gets
                // only the query and the options.
                ctxStoredQueries.Show(new Point(Ctrl.Left, Ctrl.Top + Ctrl.Height));
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

        }

        /// <summary>
        /// Opens a modeless results form for the query stored in the clicked item's Tag.
        /// </summary>
        private void StoredQuery_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                ToolStripItem itm = (ToolStripItem)sender;
                StoredQuery qry = (StoredQuery)itm.Tag;

                var resultsForm = new frmWorkItemResults
                                      (qry, m_OptionManager, this);

                Cursor.Current = Cursors.Default;
                resultsForm.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
    }
}
