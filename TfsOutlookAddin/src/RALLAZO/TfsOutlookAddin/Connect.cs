/*
 * Links Outlook to Team Foundation work item tracking. It builds a command bar in the active
 * explorer and answers the ribbon callbacks for the read and compose mail windows, and both routes
 * lead to the same private helpers. Creating an item from a mail copies the mail's subject, body
 * and attachments into a new work item. A GUID key ties that mail to a folder holding its
 * attachment copies until UpdateMailItem is called back with the same key. The work item type,
 * query and project menus are built lazily into ContextMenuStrip fields, and those strips also
 * produce the ribbon's dynamic menu XML, whose control ids are their item indexes. Manager holds
 * the shared mappings and the current project.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using Extensibility;
using Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using RALLAZO.Infrastructures;
using RALLAZO.Controls;

namespace RALLAZO.TfsOutlookAddin {
    /// <summary>
    ///   The object for implementing an Add-in.
    /// </summary>
    [ComVisible(true), ProgId("TfsOutlookAddin.Connect"), Guid("dcf9062c-1057-4606-87fe-726912660604")]
    public partial class Connect : IOutlookActions, IDisposable, IDTExtensibility2, IRibbonExtensibility {
        /// <summary>
        /// Maps each GUID key made in createNewItem to its source mail. The entry is added before
        /// the work item dialog opens and removed in UpdateMailItem, so the mail stays referenced
        /// while the dialog is open.
        /// </summary>
        private Dictionary<string, Outlook.MailItem> m_MailItems = new Dictionary<string, Outlook.MailItem>();

        /// <summary>
        /// Sets the root for attachment folders. getWIFolderPath appends the key straight onto
        /// m_FilesPath, with no separator added between them.
        /// </summary>
        public Connect() {
            string appPath = Manager.GetApplicationPath();
            m_FilesPath = appPath + Resource.FilesFolder;
        }
        #region Outlook actions

        /// <summary>
        ///      Implements the OnConnection method of the IDTExtensibility2 interface.
        ///      Receives notification that the Add-in is being loaded.
        /// </summary>
        /// <param term='application'>
        ///      Root object of the host application.
        /// </param>
        /// <param term='connectMode'>
        ///      Describes how the Add-in is being loaded.
        /// </param>
        /// <param term='addInInst'>
        ///      Object representing this Add-in.
        /// </param>
        /// <seealso class='IDTExtensibility2' />
        public void OnConnection(object Application, Extensibility.ext_ConnectMode ConnectMode, object AddInInst, ref System.Array custom) {
            // m_Application must be set before InitalizeAddin runs, because InitializeMenu reads
            // ActiveExplorer from it. The cast throws if the host object is not an Outlook
            // Application.
            try {
                m_Application = (Outlook.Application)Application;
                InitalizeAddin();
            } catch (Exception) {
                throw;
            }

        }
        /// <summary>
        ///     Implements the OnDisconnection method of the IDTExtensibility2 interface.
        ///     Receives notification that the Add-in is being unloaded.
        /// </summary>
        /// <param term='disconnectMode'>
        ///      Describes how the Add-in is being unloaded.
        /// </param>
        /// <param term='custom'>
        ///      Array of parameters that are host application specific.
        /// </param>
        /// <seealso class='IDTExtensibility2'/>
        public void OnDisconnection(Extensibility.ext_DisconnectMode RemoveMode, ref System.Array custom) {
            // The shutdown step runs before the application reference is cleared.
            try {
                ShutdownAddin();
                m_Application = null;
            } catch (Exception) {
                throw;
            }
        }
        /// <summary>
        ///      Implements the OnAddInsUpdate method of the IDTExtensibility2 interface.
        ///      Receives notification when the collection of Add-ins has changed.
        /// </summary>
        /// <param term='custom'>
        ///      Array of parameters that are host application specific.
        /// </param>
        /// <seealso class='IDTExtensibility2' />
        public void OnAddInsUpdate(ref System.Array custom) {
        }
        /// <summary>
        ///      Implements the OnStartupComplete method of the IDTExtensibility2 interface.
        ///      Receives notification that the host application has completed loading.
        /// </summary>
        /// <param term='custom'>
        ///      Array of parameters that are host application specific.
        /// </param>
        /// <seealso class='IDTExtensibility2' />
        public void OnStartupComplete(ref System.Array custom) {
        }
        /// <summary>
        ///      Implements the OnBeginShutdown method of the IDTExtensibility2 interface.
        ///      Receives notification that the host application is being unloaded.
        /// </summary>
        /// <param term='custom'>
        ///      Array of parameters that are host application specific.
        /// </param>
        /// <seealso class='IDTExtensibility2' />
        public void OnBeginShutdown(ref System.Array custom) {
        }
        #endregion
        #region start/end Addin
        /// <summary>
        /// Manager is initialized before the menu is built, because InitializeMenu reads
        /// Manager.CurrentItem to set the captions.
        /// </summary>
        private void InitalizeAddin() {
            Manager.Initialize();
            InitializeMenu();
        }
        private static void ShutdownAddin() {
        }
        #endregion

        #region Projects
        /// <summary>
        /// Builds the project menu lazily. When no projects are mapped, the options dialog opens
        /// first. The menu is left null when there is a single project, since there is nothing to
        /// switch to, and callers treat a null menu as "show nothing". Each call rebuilds
        /// m_Projects and disposes the previous strip.
        /// </summary>
        private void createProjectsDropDown() {
            // A null or empty project map opens the options dialog. When the dialog is cancelled,
            // the method returns and leaves m_Projects as it was.
            Dictionary<string, MappedItem> projects = Manager.MappedProjects;
            if (projects == null || projects.Count == 0) {
                if (!changeOptions()) {
                    return;
                }
                // Even after OK, there may still be no mappings, and then there is nothing to
                // list.
                if ((Manager.MappedItems == null) || (Manager.MappedItems.Count == 0)) {
                    return;
                }
                // When the dialog leaves a current item, only the caption is refreshed on this
                // call. The caller then shows whatever strip m_Projects already holds, which is
                // null on first use.
                if (Manager.CurrentItem != null) {
                    m_SelectProject.Caption = Manager.CurrentItem.ToProjectString();
                    return;
                }
                projects = Manager.MappedProjects;
            }
            if (projects.Count <= 1) {
                return;
            }
            // The old strip is disposed before it is replaced. Its items carry MappedItem tags,
            // which Project_Click reads directly and Project_OnAction reaches by index.
            if (m_Projects != null) {
                m_Projects.Dispose();
            }
            m_Projects = new ContextMenuStrip();
            foreach (MappedItem item in projects.Values) {
                ToolStripItem menuItem = m_Projects.Items.Add(item.ToProjectString());
                menuItem.Tag = item;
                menuItem.Click += new System.EventHandler(this.Project_Click);
            }
        }
        #endregion
        #region Work item types
        /// <summary>
        /// Built once and cached in m_WorkItemsTypes until the options dialog, where the mappings
        /// change, closes with OK. ChangeProject does not reset it. Each mapping gets two entries,
        /// a normal one and an empty clone, and separators go between mappings.
        /// The ribbon ids are the item indexes, and those indexes count the separators. For
        /// example, with two mappings the items are 0, 1, separator 2, then 3 and 4.
        /// </summary>
        private void createWorkItemDropDown() {
            if (m_WorkItemsTypes != null) {
                return;
            }
            // When MappedItems is null, the new strip is not stored. m_WorkItemsTypes stays null,
            // so the next call builds it again.
            ContextMenuStrip workItemsTypes = new ContextMenuStrip();
            if (Manager.MappedItems == null) {
                return;
            }
            // The first flag puts separators only between mappings, never before the first one.
            bool first = true;
            foreach (MappedItem item in Manager.MappedItems) {
                if (!first) {
                    workItemsTypes.Items.Add(new ToolStripSeparator());
                }
                first = false;
                ToolStripItem menuItem = workItemsTypes.Items.Add(item.ToDisplayItemString());
                menuItem.ImageTransparentColor = Color.Fuchsia;
                menuItem.Tag = item;
                menuItem.Image = Resource.TfsProject;
                menuItem.Click += new System.EventHandler(this.WI_Click);
                // IsEmpty is set on the clone. createNewWI sends tags with IsEmpty to
                // ShowEmptyTask and all others to createNewItem.
                MappedItem emptyItem = (MappedItem)item.Clone();
                emptyItem.IsEmpty = true;
                menuItem = workItemsTypes.Items.Add(emptyItem.ToDisplayItemString());
                menuItem.ImageTransparentColor = Color.Fuchsia;
                menuItem.Tag = emptyItem;
                menuItem.Image = Resource.TfsProject;
                menuItem.Click += new System.EventHandler(this.WI_Click);
            }
            // The field is assigned only after every item is added, so the early cache check never
            // sees a half-built strip.
            m_WorkItemsTypes = workItemsTypes;
        }
        #endregion
        #region Queries
        /// <summary>
        /// Adds only the queries of one scope. A separator goes in before the first private query,
        /// so a call for public queries adds none, and a private pass with no private queries adds
        /// none either.
        /// </summary>
        private void createQueriesDropDown(StoredQueryCollection queries, ContextMenuStrip menu, QueryScope scope, Image icon) {
            if ((queries == null) || (menu == null)) {
                return;
            }
            bool separatorAdded = false;
            foreach (StoredQuery query in queries) {
                if (query.QueryScope != scope) {
                    continue;
                }
                if ((query.QueryScope == QueryScope.Private) && (!separatorAdded)) {
                    menu.Items.Add(new ToolStripSeparator());
                    separatorAdded = true;
                }
                ToolStripItem menuItem = menu.Items.Add(query.Name);
                menuItem.ImageTransparentColor = Color.Fuchsia;
                menuItem.Tag = query;
                menuItem.Image = icon;
                menuItem.Click += new System.EventHandler(this.StoredQuery_Click);
            }
        }
        /// <summary>
        /// The strip is cached until ChangeProject disposes it. The server fetch runs once, under a
        /// wait cursor, and both scope passes share the result. Public queries come first, then the
        /// private ones after a separator.
        /// </summary>
        private void createQueriesDropDown() {
            if (m_StoredQueries != null) {
                return;
            }
            StoredQueryCollection queries;
            using (WaitCursor cursor = new WaitCursor()) {
                queries = Manager.GetStoredQueries();
                m_StoredQueries = new ContextMenuStrip();
                createQueriesDropDown(queries, m_StoredQueries, QueryScope.Public, Resource.PublicQuery);
                createQueriesDropDown(queries, m_StoredQueries, QueryScope.Private, Resource.PrivateQuery);
            }
        }
        #endregion
        #region Add menu bar

        /// <summary>
        /// Builds the explorer's command bar. A bar of the same name left from an earlier load is
        /// deleted first, and the new bar is temporary, so its controls never pile up. When a valid
        /// mapping is current, the captions follow it as ChangeProject sets them.
        /// </summary>
        private void InitializeMenu() {
            // With no explorer window, no bar is built and every control field stays null.
            Outlook.Explorer explorer = m_Application.ActiveExplorer();
            if (explorer == null) {
                return;
            }
            // A missing bar raises ArgumentException from the CommandBars indexer, and the catch
            // ignores it.
            try {
                explorer.CommandBars[MENUBAR_NAME].Delete();
            } catch (ArgumentException) {
            }
            // The arguments are the bar name, a top position, MenuBar false and Temporary true.
            CommandBar menuBar = explorer.CommandBars.Add(MENUBAR_NAME, MsoBarPosition.msoBarTop, false, true);
            // The integer arguments are FaceId values for the button icons. The project button
            // further down passes 0 with a caption-only style.
            m_CreateNewWI = AddCommandBarButton(menuBar, m_CreateNewWI, Resource.New, Resource.NewDescription, 1757, new _CommandBarButtonEvents_ClickEventHandler(this.NewTfsTask_Click));
            m_CreateEmptyWI = AddCommandBarButton(menuBar, m_CreateEmptyWI, Resource.NewEmpty, Resource.NewEmptyDescription, 18, new _CommandBarButtonEvents_ClickEventHandler(this.NewEmptyTfsTask_Click));
            m_CreateWI = AddCommandBarButton(menuBar, m_CreateWI, Resource.NewWI, Resource.NewWIDescription, 1695, new _CommandBarButtonEvents_ClickEventHandler(this.NewWI_Click));
            // The search box calls locate each time its Change event fires with non-empty text.
            m_Find = AddCommandBarComboBox(menuBar, m_Find, Resource.Search, Resource.Search, new _CommandBarComboBoxEvents_ChangeEventHandler(this.locateWorkItemText_Change));
            m_Locate = AddCommandBarButton(menuBar, m_Locate, Resource.Locate, Resource.Locate, 25, new _CommandBarButtonEvents_ClickEventHandler(this.Locate_Click));
            m_Queries = AddCommandBarButton(menuBar, m_Queries, MsoButtonStyle.msoButtonIconAndCaption, Resource.Queries, Resource.Queries, true, 1759, new _CommandBarButtonEvents_ClickEventHandler(this.Queries_Click));
            // The project button shows Resource.NoProject until ChangeProject replaces its
            // caption.
            m_SelectProject = AddCommandBarButton(menuBar, m_SelectProject, MsoButtonStyle.msoButtonCaption, Resource.NoProject, Resource.SelectProject, true, 0, new _CommandBarButtonEvents_ClickEventHandler(this.SelectProject_Click));
            m_Options = AddCommandBarButton(menuBar, m_Options, MsoButtonStyle.msoButtonIconAndCaption, Resource.Options, Resource.Options, true, 548, new _CommandBarButtonEvents_ClickEventHandler(this.Options_Click));
            m_About = AddCommandBarButton(menuBar, m_About, Resource.About, Resource.About, 984, new _CommandBarButtonEvents_ClickEventHandler(this.About_Click));
            menuBar.Visible = true;
            // null is passed as the previous project, because the bar has just been built.
            if ((Manager.CurrentItem != null) && (Manager.CurrentItem.IsValid())) {
                ChangeProject(null, Manager.CurrentItem);
            }
        }
        /// <summary>Add a command bar button.</summary>
        private static CommandBarButton AddCommandBarButton(CommandBar menuBar, CommandBarButton button, string caption, string description, int faceId, _CommandBarButtonEvents_ClickEventHandler handler) {
            // Defaults to an icon-and-caption style with no group separator.
            return AddCommandBarButton(menuBar, button, MsoButtonStyle.msoButtonIconAndCaption, caption, description, false, faceId, handler);
        }
        /// <summary>
        /// A field that is already non-null is returned unchanged, so no second control is added
        /// for it.
        /// </summary>
        private static CommandBarButton AddCommandBarButton(CommandBar menuBar, CommandBarButton button, MsoButtonStyle controlStyle, string caption, string description, bool beginGroup, int faceId, _CommandBarButtonEvents_ClickEventHandler handler) {
            if (button != null) {
                return button;
            }
            // The optional Id, Parameter and Before arguments are left Missing, and the control is
            // added with Temporary false.
            CommandBarButton newBtn = (CommandBarButton)menuBar.Controls.Add(MsoControlType.msoControlButton, System.Type.Missing, System.Type.Missing, System.Type.Missing, false);
            newBtn.Caption = caption;
            newBtn.DescriptionText = description;
            newBtn.TooltipText = description;
            newBtn.BeginGroup = beginGroup;
            newBtn.FaceId = faceId;
            newBtn.Style = controlStyle;
            // The caller keeps the returned control in a field, so the object whose Click event
            // carries the handler stays referenced for the life of this instance.
            newBtn.Click += handler;
            newBtn.Visible = true;
            return newBtn;
        }
        /// <summary>
        /// The same pattern as the button helper, but it creates an edit control with empty
        /// starting text.
        /// </summary>
        private static CommandBarComboBox AddCommandBarComboBox(CommandBar menuBar, CommandBarComboBox field, string caption, string description, _CommandBarComboBoxEvents_ChangeEventHandler handler) {
            if (field != null) {
                return field;
            }
            CommandBarComboBox newFld;
            newFld = (CommandBarComboBox)menuBar.Controls.Add(MsoControlType.msoControlEdit, System.Type.Missing, System.Type.Missing, System.Type.Missing, false);
            newFld.TooltipText = description;
            newFld.DescriptionText = description;
            newFld.Caption = caption;
            newFld.Text = string.Empty;
            newFld.Style = MsoComboStyle.msoComboNormal;
            newFld.Visible = true;
            newFld.Change += handler;
            return newFld;
        }
        /// <summary>
        /// Passing true makes GetCurrentMailItem use the explorer's single selected item.
        /// </summary>
        private void NewTfsTask_Click(CommandBarButton ctrl, ref bool cancelDefault) {
            createNewItem(true);
        }
        private void NewEmptyTfsTask_Click(CommandBarButton ctrl, ref bool cancelDefault) {
            createNewEmptyItem();
        }
        /// <summary>
        /// The cached strip opens just below the button, at ctrl.Left and ctrl.Top plus
        /// ctrl.Height. Any failure is shown as the full exception text.
        /// </summary>
        private void NewWI_Click(CommandBarButton ctrl, ref bool cancelDefault) {
            try {
                createWorkItemDropDown();
                if (m_WorkItemsTypes == null) {
                    return;
                }
                m_WorkItemsTypes.Show(new Point(ctrl.Left, ctrl.Top + ctrl.Height));
            } catch (Exception ex) {
                RtlAwareMessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// The tag is either a normal mapping or its empty clone, and createNewWI branches on that.
        /// </summary>
        private void WI_Click(object sender, EventArgs e) {
            ToolStripItem item = (ToolStripItem)sender;
            MappedItem mapping = (MappedItem)item.Tag;
            createNewWI(mapping, true);
        }
        /// <summary>
        /// Uses the current text of the command bar search box.
        /// </summary>
        private void Locate_Click(CommandBarButton ctrl, ref bool cancelDefault) {
            locate(this.m_Find.Text, true);
        }
        private void Queries_Click(CommandBarButton ctrl, ref bool cancelDefault) {
            try {
                createQueriesDropDown();
                if (m_StoredQueries == null) {
                    return;
                }
                m_StoredQueries.Show(new Point(ctrl.Left, ctrl.Top + ctrl.Height));
            } catch (Exception ex) {
                RtlAwareMessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// createProjectsDropDown may open the options dialog before any menu exists. The strip is
        /// shown only when it is not null.
        /// </summary>
        private void SelectProject_Click(CommandBarButton ctrl, ref bool cancelDefault) {
            try {
                createProjectsDropDown();
                if (m_Projects == null) {
                    return;
                }
                m_Projects.Show(new Point(ctrl.Left, ctrl.Top + ctrl.Height));
            } catch (System.Exception ex) {
                RtlAwareMessageBox.Show(ex.ToString());
            }
        }
        private void Options_Click(CommandBarButton ctrl, ref bool cancelDefault) {
            changeOptions();
        }
        private void About_Click(CommandBarButton ctrl, ref bool cancelDefault) {
            about();
        }
        /// <summary>
        /// Empty text does not start a search.
        /// </summary>
        private void locateWorkItemText_Change(CommandBarComboBox ctrl) {
            if (!string.IsNullOrEmpty(ctrl.Text)) {
                locate(ctrl.Text, true);
            }
        }
        /// <summary>
        /// The current mail's subject is tried first. The given text is searched only when no work
        /// item id is found that way. For example, with a mail open whose subject carries a known
        /// suffix and id, the id wins over the typed text.
        /// </summary>
        private void locate(string text, bool isExplorerCall) {
            if (find(isExplorerCall, false)) {
                return;
            }
            if (!string.IsNullOrEmpty(text)) {
                locateWI(text);
            }
        }
        private void StoredQuery_Click(object sender, EventArgs e){
            try
            {
                // The sender is the clicked strip item, and its Tag holds the StoredQuery.
                ToolStripItem item = (ToolStripItem)sender;
                executeQuery(item);
            }
            catch (Exception ex)
            {
                RtlAwareMessageBox.Show((Control)sender, ex.ToString());
            }
        }
        private void Project_Click(object sender, EventArgs e){
            ToolStripItem item = (ToolStripItem)sender;
            changeProject(item);
        }
        /// <summary>
        /// Choosing a mapping with the same server and project as the current one, compared without
        /// regard to case, does nothing. WorkItemType is not compared. ChangeProject receives the
        /// old item before Manager.CurrentItem is replaced.
        /// </summary>
        private void changeProject(ToolStripItem item){
            MappedItem mapping = (MappedItem)item.Tag;
            if ((mapping == null)
                || ((Manager.CurrentItem != null)
                    && string.Equals(
                            mapping.TeamServer
                            , Manager.CurrentItem.TeamServer, StringComparison.InvariantCultureIgnoreCase)
                    && string.Equals(
                            mapping.TeamProject
                            , Manager.CurrentItem.TeamProject, StringComparison.InvariantCultureIgnoreCase))) {
                return;
            }
            ChangeProject(Manager.CurrentItem, mapping);
            Manager.CurrentItem = mapping;
        }
        /// <summary>
        /// The query and this instance go to Manager.ExecuteQuery, and failures are shown as the
        /// full exception text.
        /// </summary>
        private void executeQuery(ToolStripItem item) {
            try {
                StoredQuery storedQuery = (StoredQuery)item.Tag;
                Manager.ExecuteQuery(storedQuery, this);
            } catch (Exception ex) {
                RtlAwareMessageBox.Show(ex.ToString());
            }
        }
        #endregion
        #region Ribbons
        /// <summary>
        /// Ribbon ids are a two-character prefix plus the strip index. For example, "q_4" gives
        /// Substring(2) = "4", so Items[4] is returned. A separator id such as "qdiv1" gives "iv1",
        /// which does not parse, so null is returned. The index must still fall inside the strip
        /// that produced the menu content.
        /// </summary>
        private ToolStripItem getMenuItem(IRibbonControl control, ContextMenuStrip menu) {
            if (menu == null) {
                return null;
            }
            int index = 0;
            if (!int.TryParse(control.Id.Substring(2), out index)) {
                return null;
            }
            return menu.Items[index];
        }
        /// <summary>
        /// Turns a strip into ribbon dynamicMenu XML. Each id uses the item's own index, separators
        /// included, so getMenuItem can map it back. Labels are XML-escaped, so quotes, ampersands
        /// and angle brackets in names are safe in the attribute. A null strip gives an empty menu
        /// element. For example, one public query followed by a private one gives q_0, qdiv1 and
        /// q_2.
        /// </summary>
        private string getContentFromMenu(ContextMenuStrip menu, string separatorPrefix, string itemPrefix, string onAction, string image) {
            System.Text.StringBuilder builder = new System.Text.StringBuilder("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\">");
            System.Windows.Forms.ToolStripItemCollection items = (menu == null) ? null : menu.Items;
            if (items != null) {
                for (int count = items.Count, i = 0; i < count; i++) {
                    if (items[i] is ToolStripSeparator) {
                        builder.AppendFormat("<menuSeparator id=\"{0}{1}\"/>", separatorPrefix, i);
                    } else {
                        string label = System.Security.SecurityElement.Escape(items[i].Text);
                        if (string.IsNullOrEmpty(image) ) {
                            builder.AppendFormat("<button id=\"{0}{1}\" label=\"{2}\" onAction=\"{3}\" />", itemPrefix, i, label, onAction);
                        } else {
                            builder.AppendFormat("<button id=\"{0}{1}\" label=\"{2}\" onAction=\"{3}\" imageMso=\"{4}\" />", itemPrefix, i, label, onAction, image);
                        }
                    }
                }
            }
            builder.Append("</menu>");
            return builder.ToString();
        }
        /// <summary>
        /// The ribbon is stored for later InvalidateControl calls. Until this runs, m_Ribbon is
        /// null and every invalidation is skipped.
        /// </summary>
        public void Ribbon_OnLoad(IRibbonUI ribbon) {
            m_Ribbon = ribbon;
        }
        /// <summary>
        /// Ribbon actions pass false, so the mail comes from the active inspector rather than the
        /// explorer selection.
        /// </summary>
        public void New_OnAction(IRibbonControl control) {
            createNewItem(false);
        }
        /// <summary>
        /// The strip is built, or taken from the cache, before it is serialized. Clicks come back
        /// through NewWI_OnAction with ids prefixed "n_".
        /// </summary>
        public string New_GetContent(IRibbonControl control) {
            createWorkItemDropDown();
            return getContentFromMenu(m_WorkItemsTypes, "ndiv", "n_", "NewWI_OnAction", string.Empty);
        }
        /// <summary>
        /// The ribbon reuses the command bar captions, so the text that ChangeProject sets shows up
        /// in both places.
        /// </summary>
        public string New_GetLabel(IRibbonControl control) {
            return m_CreateNewWI.Caption;
        }
        public void NewEmpty_OnAction(IRibbonControl control) {
            createNewEmptyItem();
        }
        public string NewEmpty_GetLabel(IRibbonControl control) {
            return m_CreateEmptyWI.Caption;
        }
        public void NewWI_OnAction(IRibbonControl control) {
            ToolStripItem item = getMenuItem(control, m_WorkItemsTypes);
            if (item == null) {
                return;
            }
            MappedItem mapping = (MappedItem)item.Tag;
            createNewWI(mapping, false);
        }
        /// <summary>
        /// The ribbon keeps its search text in m_SearchString, not in the command bar box.
        /// </summary>
        public void Locate_OnAction(IRibbonControl control) {
            locate(m_SearchString, false);            
        }
        /// <summary>
        /// The search runs on each change, before the text is stored for Locate and GetText, and is
        /// skipped when the text is empty.
        /// </summary>
        public void Find_OnChange(IRibbonControl control, string text) {
            if (!string.IsNullOrEmpty(text)) {
                locateWI(text);
            }
            m_SearchString = text;
        }
        public string Find_GetText(IRibbonControl control) {
            return m_SearchString;
        }

        /// <summary>
        /// The query strip is rebuilt here once ChangeProject has disposed it and set it to null.
        /// </summary>
        public string Queries_GetContent(IRibbonControl control) {
            createQueriesDropDown();
            return getContentFromMenu(m_StoredQueries, "qdiv", "q_", "Query_OnAction", string.Empty);
        }
        public void Query_OnAction(IRibbonControl control) {
            ToolStripItem item = getMenuItem(control, m_StoredQueries);
            if (item == null) {
                return;
            }
            executeQuery(item);
        }
        /// <summary>
        /// May open the options dialog through createProjectsDropDown when no projects are mapped.
        /// </summary>
        public string Projects_GetContent(IRibbonControl control) {
            createProjectsDropDown();
            return getContentFromMenu(m_Projects, "pdiv", "p_", "Project_OnAction", string.Empty);
        }
        public string Projects_GetLabel(IRibbonControl control) {
            return m_SelectProject.Caption;
        }
        /// <summary>
        /// The id resolves by index against m_Projects, so it depends on the strip that existed
        /// when the content was generated.
        /// </summary>
        public void Project_OnAction(IRibbonControl control) {
            ToolStripItem item = getMenuItem(control, m_Projects);
            if (item == null) {
                return;
            }
            changeProject(item);
        }
        public void Options_OnAction(IRibbonControl control) {
            changeOptions();
        }
        public void About_OnAction(IRibbonControl control) {
            about();
        }
        #endregion
        #region IOutlookActions

        #region SendMail
        /// <summary>
        /// Creates a new mail with an HTML body and displays it without a modal wait.
        /// </summary>
        public void SendMail(string subject, string body) {
            Outlook.MailItem mail = (Outlook.MailItem)m_Application.CreateItem(Outlook.OlItemType.olMailItem);
            mail.Subject = subject;
            mail.BodyFormat = Outlook.OlBodyFormat.olFormatHTML;
            mail.HTMLBody = body;
            mail.Display(false);
        }
        #endregion
        #region Outlook.Change project
        /// <summary>
        /// Cached queries belong to one project, so the strip is dropped and Queries_GetContent
        /// fetches again next time. The captions change only when WorkItemType is non-empty. For
        /// example, "Bug" gives Resource.New + " Bug". The invalidations make the ribbon call the
        /// label and content callbacks again.
        /// </summary>
        public void ChangeProject(MappedItem prevProject, MappedItem newProject) {
            if (m_StoredQueries != null) {
                m_StoredQueries.Dispose();
            }
            m_StoredQueries = null;
            if (newProject != null) {
                m_SelectProject.Caption = newProject.ToProjectString();
                if (!string.IsNullOrEmpty(newProject.WorkItemType)) {
                    m_CreateNewWI.Caption = Resource.New + " " + newProject.WorkItemType;
                    m_CreateEmptyWI.Caption = Resource.NewEmpty + " " + newProject.WorkItemType;
                }
                if (m_Ribbon != null) {
                    m_Ribbon.InvalidateControl("New");
                    m_Ribbon.InvalidateControl("NewEmpty");
                    m_Ribbon.InvalidateControl("Projects");
                    m_Ribbon.InvalidateControl("Queries");
                }
            }
        }
        #endregion
        /// <summary>
        /// Called back once a work item dialog finishes. It marks the source mail's subject with
        /// the item id and saves the mail, deletes the temporary attachment folder, and forgets the
        /// mail. Unknown or empty keys are ignored. An id of "0" or an empty id means no number is
        /// appended.
        /// </summary>
        public void UpdateMailItem(string wiKey, string wiId) {
            if (string.IsNullOrEmpty(wiKey)) {
                return;
            }
            if (!m_MailItems.ContainsKey(wiKey)) {
                return;
            }
            Outlook.MailItem mailItem = m_MailItems[wiKey];
            // For example, subject "Printer down" and id "42" become "Printer down " +
            // MAIL_SUBJECT_DEFAULT_SUFFIX + "42", and the mail is saved.
            if ((!string.IsNullOrEmpty(wiId)) && (!string.Equals(wiId, "0", StringComparison.InvariantCultureIgnoreCase))) {
                mailItem.Subject = mailItem.Subject + " " + Manager.MAIL_SUBJECT_DEFAULT_SUFFIX + wiId;
                mailItem.Save();
            }
            // The attachment copies for this key are deleted recursively, whether or not an id was
            // given.
            string wiPath = getWIFolderPath(wiKey);
            if (System.IO.Directory.Exists(wiPath)) {
                System.IO.Directory.Delete(wiPath, true);
            }
            m_MailItems.Remove(wiKey);
        }
        #endregion
        #region Create New WI
        /// <summary>
        /// Finds a work item id in the current mail's subject. Suffixes are tried in list order,
        /// and the first one present wins, matched at its last occurrence and without regard to
        /// case. The id is the text after the suffix, up to the first space. For example, "Crash
        /// &lt;suffix&gt;123 fixed" leaves "123 fixed", and values[0] is "123". When a space
        /// follows the suffix directly, values[0] is empty.
        /// </summary>
        private bool find(bool isExplorerCall, bool showMessage) {            
            Outlook.MailItem mailItem = GetCurrentMailItem(isExplorerCall);
            if (mailItem == null) {
                return false;
            }
            // May open the options dialog. When no valid project follows, the subject is not read.
            if (!insureCurrentProject()) {
                return false;
            }
            string subject = mailItem.Subject;
            if (string.IsNullOrEmpty(subject)) {
                return false;
            }
            int index = -1;
            string suffix = string.Empty;
            foreach (string tempSuffix in Manager.MAIL_SUBJECT_SUFFIXS) {
                index = subject.ToLower().LastIndexOf(tempSuffix.ToLower());
                if (index >= 0) {
                    suffix = tempSuffix;
                    break;
                }
            }
            if (index >= 0) {
                subject = subject.Remove(0, index + suffix.Length);
                string[] values = subject.Split(new char[]{' '});
                if ((values.Length > 0) && (locateWI(values[0]))) {
                    updateSearchField(values[0], isExplorerCall);
                    return true;
                }
            }
            if (showMessage) {
                RtlAwareMessageBox.Show(Resource.CantFindSuffix);
            }
            return false;
        }
        /// <summary>
        /// An explorer call writes the command bar box. A ribbon call stores the text and
        /// invalidates Find, so Find_GetText returns it.
        /// </summary>
        private void updateSearchField(string searchString, bool isExplorerCall) {
            if (isExplorerCall) {
                this.m_Find.Text = searchString;
            } else {
                if (m_Ribbon != null) {
                    m_SearchString = searchString;
                    m_Ribbon.InvalidateControl("Find");
                }
            }
        }
        /// <summary>
        /// Invalid mappings are ignored. Empty-flagged mappings open a blank task, without reading
        /// any mail.
        /// </summary>
        private void createNewWI(MappedItem mapping, bool isExplorerCall) {
            if (mapping == null || !mapping.IsValid()) {
                return;
            }
            if (mapping.IsEmpty) {
                Manager.ShowEmptyTask(this, mapping);
                return;
            }
            createNewItem(mapping, isExplorerCall);
        }
        private void createNewEmptyItem() {
            if (!insureCurrentProject()) {
                return;
            }
            Manager.ShowEmptyTask(this, Manager.CurrentItem);
        }
        /// <summary>
        /// True right away when a valid current item exists. Otherwise the options dialog opens,
        /// and the current item is checked again after OK, since the dialog may have set it.
        /// </summary>
        private bool insureCurrentProject() {
            if ((Manager.CurrentItem != null) && (Manager.CurrentItem.IsValid())) {
                return true;
            }
            if (!changeOptions()) {
                return false;
            }
            return (Manager.CurrentItem != null) && (Manager.CurrentItem.IsValid());
        }
        /// <summary>
        /// Tries an exact Locate first, then falls back to Search. No hits show a message and
        /// return false. Several hits open a results list and count as found. Exactly one hit is
        /// opened like a located item. The second null check catches a null first element.
        /// </summary>
        private bool locateWI(string text) {
            WorkItem wi;
            using (new WaitCursor()) {
                wi = Manager.Locate(text);
            }
            if (wi == null) {
                WorkItemCollection wis;
                using (new WaitCursor()) {
                    wis = Manager.Search(text);
                }
                if ((wis == null) || (wis.Count == 0)) {
                    RtlAwareMessageBox.Show(Resource.CantFindWI + text);
                    return false;
                }
                if (wis.Count > 1) {
                    QueryResults.Show(wis, Manager.CurrentConfiguration.SimpleQueryFormat, this);
                    return true;
                }
                wi = wis[0];
            }
            if (wi == null) {
                RtlAwareMessageBox.Show(Resource.CantFindWI + text);
                return false;
            }
            WorkItemDialog.Show(wi, this);
            return true;
        }
        /// <summary>
        /// Only OK drops the cached work item type strip and invalidates the ribbon's NewWI
        /// control. A cancelled dialog leaves everything as it was.
        /// </summary>
        private bool changeOptions() {
            if (Options.Show(this) != DialogResult.OK) {
                return false;
            }
            if (m_WorkItemsTypes != null) {
                m_WorkItemsTypes.Dispose();
            }
            m_WorkItemsTypes = null;
            if (m_Ribbon != null) {
                m_Ribbon.InvalidateControl("NewWI");
            }
            return true;
        }
        private void about() {
            About.Show(Resource.ApplicationName, 2007);
        }
        /// <summary>
        /// Does nothing for an empty field name or value. The value is assigned before validation,
        /// so an invalid value stays on the item, and a message lists the allowed values.
        /// </summary>
        private static void setField(string fieldName, string value, WorkItem wi) {
            if ((wi == null) || string.IsNullOrEmpty(fieldName) || string.IsNullOrEmpty(value)) {
                return;
            }
            wi.Fields[fieldName].Value = value;
            if (!wi.Fields[fieldName].IsValid) {
                RtlAwareMessageBox.Show(null, string.Format(System.Globalization.CultureInfo.InvariantCulture, Resource.InvalidFieldValue, fieldName, WorkItemDialog.AllowedValuesText(wi.Fields[fieldName])), Resource.ValidationError);
            }
        }
        /// <summary>
        /// Uses the current project, and may ask for one through the options dialog.
        /// </summary>
        private void createNewItem(bool isExplorerCall) {
            if (!insureCurrentProject()) {
                return;
            }
            createNewItem(Manager.CurrentItem, isExplorerCall);
        }
        /// <summary>
        /// With no usable mail, a blank task for the mapping opens instead.
        /// </summary>
        private void createNewItem(MappedItem mapping, bool isExplorerCall) {
            if (mapping == null || !mapping.IsValid()) {
                return;
            }
            try {
                Outlook.MailItem itemMail = GetCurrentMailItem(isExplorerCall);
                if (itemMail == null) {
                    Manager.ShowEmptyTask(this, mapping);
                    return;
                }
                WorkItem wi;
                string key;
                string body;
                using (new WaitCursor()) {
                    wi = Manager.InitializeWorkItem(mapping);
                    // The new GUID names the attachment folder, keys m_MailItems and goes to the
                    // dialog. UpdateMailItem later receives the same key.
                    key = System.Guid.NewGuid().ToString();
                    transferAttachments(itemMail, wi, key);
                    // HTML and rich text mails give their HTML body only when the mapping asks for
                    // it. Every other case uses the plain-text Body.
                    if ((itemMail.BodyFormat == Outlook.OlBodyFormat.olFormatHTML)
                                || (itemMail.BodyFormat == Outlook.OlBodyFormat.olFormatRichText)) {
                        if (mapping.UseHTML) {
                            body = itemMail.HTMLBody;
                        } else {
                            body = itemMail.Body;
                        }
                    } else {
                        body = itemMail.Body;
                    }
                    setField(mapping.SubjectMapping, itemMail.Subject, wi);
                    setField(mapping.BodyMapping, body, wi);
                    // Registered before the dialog opens, so the UpdateMailItem callback can find
                    // the mail. GUID keys do not collide, so Add does not throw here.
                    m_MailItems.Add(key, itemMail);
                }
                WorkItemDialog.Show(wi, key, this);
            } catch (System.Exception ex) {
                RtlAwareMessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// Saves each attachment into a per-work-item folder and attaches the copy. checkFileName
        /// keeps only the final name segment, and a name already saved from this mail gets a number
        /// prefix, as in "1_image.png", so both files are kept. An attachment is skipped when its
        /// resolved directory differs from the folder, which rules out names that would write
        /// elsewhere.
        /// </summary>
        private void transferAttachments(Outlook.MailItem itemMail, WorkItem newItem, string wiKey) {
            if ((itemMail == null) || (newItem == null) || (itemMail.Attachments == null) || (itemMail.Attachments.Count == 0)) {
                return;
            }
            // The folder is created even if every attachment is later skipped.
            string wiPath = getWIFolderPath(wiKey);
            System.IO.Directory.CreateDirectory(wiPath);
            // GetDirectoryName returns no trailing separator, so the trimmed full path is the form
            // used for the comparison below.
            string wiFullPath = System.IO.Path.GetFullPath(wiPath).TrimEnd(System.IO.Path.DirectorySeparatorChar);
            string filePath;
            foreach (Outlook.Attachment attachment in itemMail.Attachments) {
                string fileName = checkFileName(attachment.FileName);
                filePath = wiPath + fileName;
                // For example, if "a.png" exists the name becomes "1_a.png". If that exists too,
                // it becomes "2_a.png", and so on.
                for (int number = 1; System.IO.File.Exists(filePath); number++) {
                    filePath = wiPath + number + "_" + fileName;
                }
                string fileDirectory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(filePath));
                if (!string.Equals(fileDirectory, wiFullPath, StringComparison.OrdinalIgnoreCase)) {
                    continue;
                }
                attachment.SaveAsFile(filePath);
                // The work item attachment points at the saved copy. The folder is removed only in
                // UpdateMailItem, after the dialog reports back.
                newItem.Attachments.Add(new Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment(filePath, Resource.AttachmentComment));
            }
        }
        /// <summary>
        /// For example, root "X" and key "k" give "Xk\".
        /// </summary>
        private string getWIFolderPath(string wiKey) {
            return m_FilesPath + wiKey + "\\";
        }
        /// <summary>
        /// Forward slashes are turned into backslashes so that GetFileName drops either kind of
        /// directory part. For example, "dir/sub/x.txt" gives "x.txt". A null or empty name is
        /// returned unchanged.
        /// </summary>
        private string checkFileName(string fileName) {
            if (string.IsNullOrEmpty(fileName)) {
                return fileName;
            }
            return System.IO.Path.GetFileName(fileName.Replace('/', '\\'));
        }
        /// <summary>
        /// An explorer call needs exactly one selected item, read from Outlook's 1-based Selection.
        /// A selection that cannot be cast to MailItem throws, and the empty catch swallows it. The
        /// inspector branch is taken only for non-explorer calls, so a failed explorer call returns
        /// null.
        /// </summary>
        private Outlook.MailItem GetCurrentMailItem(bool isExplorerCall) {
            Outlook.MailItem result = null;
            try {
                if (isExplorerCall) {
                    if (m_Application.ActiveExplorer().Selection.Count == 1) {
                        result = (Outlook.MailItem)m_Application.ActiveExplorer().Selection[1];
                        return result;
                    }
                }
            } catch {
            }
            Outlook.Inspector inspector = m_Application.ActiveInspector();
            if ((inspector != null) && (inspector.CurrentItem is Outlook.MailItem) && (!isExplorerCall)) {
                result = (Outlook.MailItem)inspector.CurrentItem;
            }
            return result;
        }
        #endregion

        #region IRibbonExtensibility Members

        /// <summary>
        /// The read and compose mail windows get their ribbon XML from resources. Any other ribbon
        /// id gets an empty string.
        /// </summary>
        public string GetCustomUI(string RibbonID) {
            switch (RibbonID) {
                case "Microsoft.Outlook.Mail.Read": 
                    return Resource.CustomUIRead;
                case "Microsoft.Outlook.Mail.Compose":
                    return Resource.CustomUICreate;
                default:
                    break;
            }
            return string.Empty;
        }
        #endregion
        #region IDispose
        /// <summary>
        /// The same name both finds the leftover bar to delete and names the new bar.
        /// </summary>
        private const string MENUBAR_NAME = "RALLAZO TFS";
        private CommandBarButton m_CreateNewWI;
        private CommandBarButton m_CreateEmptyWI;
        private CommandBarButton m_CreateWI;
        private CommandBarButton m_Locate;
        private CommandBarComboBox m_Find;
        private CommandBarButton m_Queries;
        private CommandBarButton m_SelectProject;
        private CommandBarButton m_Options;
        private CommandBarButton m_About;

        /// <summary>
        /// These strips are built lazily and reused as the source of ribbon menu XML, so ribbon ids
        /// index into them.
        /// </summary>
        private ContextMenuStrip m_WorkItemsTypes;
        private ContextMenuStrip m_StoredQueries;
        private ContextMenuStrip m_Projects;
        /// <summary>
        /// Set in Ribbon_OnLoad. It stays null when the host never loads the ribbon.
        /// </summary>
        private IRibbonUI m_Ribbon;
        private string m_FilesPath;
        /// <summary>
        /// Search text shared by Find_OnChange, Find_GetText, Locate_OnAction and
        /// updateSearchField.
        /// </summary>
        private string m_SearchString;



        /// <summary>
        /// Dispose(true) releases the cached query strip when one exists.
        /// </summary>
        public void Dispose() {
            Dispose(true);
        }
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                if (m_StoredQueries != null) {
                    m_StoredQueries.Dispose();
                }
            }
        }
        #endregion
        /// <summary>
        /// Set in OnConnection and cleared in OnDisconnection. Every mail and explorer lookup goes
        /// through it.
        /// </summary>
        private Outlook.Application m_Application;
    }
}
