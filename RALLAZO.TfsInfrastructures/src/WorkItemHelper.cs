using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

using RALLAZO.Infrastructures;
using RALLAZO.TfsInterfaces;

namespace RALLAZO.TfsInfrastructures
{
	/// <summary>
	/// A Work Item Helper is used for create and save
	/// a new Work Item or update an existing Work Item
	/// </summary>
	public sealed class WorkItemHelper
	{
		#region Private Constants

		private static string[] coreFieldsToSkip = new string[] { "System.ChangedBy", "Microsoft.VSTS.Common.StateChangeDate", "System.RevisedDate", 
																"System.ChangedDate", "System.AuthorizedAs"
															};

		/// <summary>
		/// Built once from coreFieldsToSkip; these system fields change on every revision and are
		/// left out of the exported history.
		/// </summary>
		static Hashtable skipKeys = GetSkipKeys();

		//Test Result Link related constants
		const string TEST_RESULT_ARTIFACT_TYPE = "TestResult";
		const string TEST_TOOLS_ARTIFACT_TOOL_IDENTIFIER = "TestTools";
		const string TEST_RESULT_REGISTERED_LINK_TYPE = "Test Result";
		#endregion

		#region Private Variables

		// Team Project Name
		private string projectName;
		private TeamFoundationServer server;
		private Project teamProject;
		private WorkItemStore store;

		#endregion

		#region Public Properties

		/// <summary>
		/// The TFS Server Name
		/// </summary>
		public string ServerName
		{
			get { return server.Name; }
		}

		/// <summary>
		/// Team Project Name
		/// </summary>
		public string ProjectName
		{
			get { return projectName; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Create a new Instance of Work Item Helper
		/// </summary>
		/// <param name="serverName">The TFS Server Name</param> 
		/// <param name="projectName">Team Project Name</param> 
		public WorkItemHelper(string serverName, string projectName)
			: this(serverName)
		{
			// A null or empty project name is rejected here, although the server connection has
			// already been made by the chained constructor.
			if (String.IsNullOrEmpty(projectName))
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "projectName");

			this.projectName = projectName;
		}

		/// <summary>
		/// Create a new Instance of Work Item Helper
		/// </summary>
		/// <param name="serverName">The TFS Server Name</param> 
		public WorkItemHelper(string serverName)
		{
			server = TfsServerHelper.GetServer(serverName);
			store = new WorkItemStore( server );
		}

		/// <summary>
		/// Create and save a new Work Item in the given Team Project
		/// </summary>
		/// <param name="type">The type of the new Work Item, e.g. Bug, Task, Test Case</param> 
		/// <param name="fieldList">The Work Item fields list</param> 
		/// <returns>The new Work Item ID</returns>
		public int Create(string type, Dictionary<string, string> fieldList)
		{
            WorkItem workItem = createWorkItem(type, fieldList, true);
			return workItem.Id;
		}

		/// <summary>
		/// Create and save a new Work Item in the given Team Project
		/// </summary>
		/// <param name="type">The type of the new Work Item, e.g. Bug, Task, Test Case</param> 
		/// <param name="fieldList">The Work Item fields list</param> 
		/// <param name="links">Specified list of links to be added in the work item, can be null</param> 
		/// <param name="attachments">Specified list of attachments to be added in the work item, can be null</param> 
		/// <returns>The new Work Item ID</returns>
		public int Create(string type, Dictionary<string, string> fieldList,
							ReadOnlyCollection<LinkDescription> links, ReadOnlyCollection<AttachmentDescription> attachments) 
		{
			WorkItem workItem = createWorkItem(type, fieldList, false);

			// Links and attachments are added before the single save so that the item is created
			// together with them.
			addLinks(links, workItem);
			addAttachments(attachments, workItem);

			Save(workItem);

			return workItem.Id;
		}


		/// <summary>
		/// Load the existing work item and Update it in the given Team Project
		/// </summary>
		/// <param name="id">The work Item ID that will be updated</param> 
		/// <param name="fieldList">The Work Item fields list</param> 
		public void Update(int id, Dictionary<string, string> fieldList)
		{
			// Check method arguments
			if (fieldList == null)
				throw new ArgumentNullException("fieldList");

			// Get Existing Work Item
			WorkItem workItem = store.GetWorkItem(id);

			setFields(fieldList, workItem, true);
		}

		/// <summary>
		/// Load the existing work item and Update it in the given Team Project
		/// </summary>
		/// <param name="id">The work Item ID that will be updated</param> 
		/// <param name="fieldList">The Work Item fields list</param> 
		/// <param name="links">Specified list of links to be added in the work item, can be null</param> 
		/// <param name="attachments">Specified list of attachments to be added in the work item, can be null</param> 
		public void Update(int id, Dictionary<string, string> fieldList,
							ReadOnlyCollection<LinkDescription> links, ReadOnlyCollection<AttachmentDescription> attachments)
		{
			// Check method arguments
			if (fieldList == null)
				throw new ArgumentNullException("fieldList");

			// Get Existing Work Item
			WorkItem workItem = store.GetWorkItem(id);

			// Links and attachments are attached before setFields, whose save then commits them
			// along with the field values.
			addLinks(links, workItem);
			addAttachments(attachments, workItem);

			setFields(fieldList, workItem, true);
		}

		/// <summary>
		/// Write every revision of the given work item to the XML writer
		/// </summary>
		/// <param name="writer">XML writer</param> 
		/// <param name="id">Work Item ID</param> 
		/// <param name="lastRevision">Last revision to write</param> 
		/// <param name="attachmentsBaseDirectory">Base directory for downloaded attachments</param> 
		public void GetWorkItemHistory(XmlWriter writer, int id, int lastRevision, string attachmentsBaseDirectory)
		{
			// Revisions are read one by one from 1 up to lastRevision, each compared with the one
			// before it. For lastRevision 3 this makes three calls and writes three WorkItem
			// elements; a lastRevision below 1 still writes revision 1.
			WorkItem prev = null;
			WorkItem current = GetWorkItem(id, 1);
			writeWorkItemRevision(writer, current, prev, lastRevision, attachmentsBaseDirectory);

			for (int revision = 2; revision <= lastRevision; revision++)
			{
				prev = current;
				current = GetWorkItem(id, revision);
				writeWorkItemRevision(writer, current, prev, lastRevision, attachmentsBaseDirectory);
			}

			LogHelper.Log(TfsInfrastructures.MessageProcessedWorkItem + id.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Export the history of the work items matching the filter to an XML file
		/// </summary>
		/// <param name="filter">Work Item Queries Language condition</param> 
		/// <param name="outputFile">Output XML file</param> 
		/// <param name="attachmentsBaseDirectory">Base directory for downloaded attachments</param> 
		public void ExportItems(string filter, string outputFile, string attachmentsBaseDirectory)
		{
			// Rev is selected so that each item's current revision bounds the history export.
			string query = "select [System.ID], [System.Rev] from workitems where " + filter;
			WorkItemCollection items = this.GetWorkItems(query);

			using (StreamWriter stream = new StreamWriter(outputFile))
			{
				// A single Actions root wraps the histories of all matching items; an empty result
				// still produces an empty root element.
				XmlWriter xml = XmlWriter.Create(stream);
				xml.WriteStartElement("Actions");
				foreach (WorkItem wi in items)
				{
					GetWorkItemHistory(xml, wi.Id, wi.Rev, attachmentsBaseDirectory);
				}
				xml.WriteEndElement();
				xml.Flush();
				stream.Flush();
			}
		}

		/// <summary>
		/// Get the names of the fields of the given work item type
		/// </summary>
		/// <param name="workingItemType">Work Item type name</param> 
		public string[] GetAvailableFields(string workingItemType)
		{
			insureProject();
			WorkItemType type = teamProject.WorkItemTypes[workingItemType];

			// The array is sized from the definition count, and the loop fills it in enumeration
			// order.
			string[] result = new string[type.FieldDefinitions.Count];
			int i = 0;
			foreach (FieldDefinition definition in type.FieldDefinitions)
			{
				result[i] = definition.Name;
				i++;
			}

			return result;
		}

		/// <summary>
		/// Get the names of the work item types of the Team Project
		/// </summary>
		public string[] GetAvailableWorkItemTypes()
		{
			insureProject();

			string[] result = new string[teamProject.WorkItemTypes.Count];
			int i = 0;
			foreach (WorkItemType type in teamProject.WorkItemTypes)
			{
				result[i] = type.Name;
				i++;
			}

			return result;
		}
		#endregion

		#region Internal Methods

		internal WorkItemCollection GetWorkItems(string wiql)
		{
			return store.Query(wiql);
		}

		internal WorkItem GetWorkItem(int id)
		{
			return store.GetWorkItem(id);
		}

		internal WorkItem GetWorkItem(int id, int revision)
		{
			return store.GetWorkItem(id, revision);
		}

		internal WorkItem CreateWorkItem(string workingItemType)
		{
			insureProject();
            WorkItemType type = teamProject.WorkItemTypes[workingItemType];

			return type.NewWorkItem();
		}

		internal StoredQueryCollection GetStoredQueries()
		{
			insureProject();
			return teamProject.StoredQueries;
		}

		#endregion

		#region Private Methods


		/// <summary>
		/// The project is loaded lazily on first use. The single-argument constructor leaves
		/// projectName null, so project-dependent calls rely on how TeamProjectHelper treats a null
		/// name.
		/// </summary>
		private void insureProject()
		{
			if (teamProject == null)
			{
				teamProject = TeamProjectHelper.GetTeamProject(store, projectName);
			}
		}

		private WorkItem createWorkItem(string type, Dictionary<string, string> fieldList, bool save)
		{
			// Check method arguments
			if (String.IsNullOrEmpty(type))
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "type");

			if (fieldList == null)
				throw new ArgumentNullException("fieldList");

			// Get an instance of Team Project and insure one is loaded
			insureProject();

			WorkItem workItem = new WorkItem( teamProject.WorkItemTypes[type] );

			setFields(fieldList, workItem, save);
			return workItem;
		}

		#endregion

		#region Public Static Methods

		/// <summary>
		/// Query for Work Items using the provided Work Item Queries Language and return work item data collection
		/// </summary>
		/// <param name="serverName">TFS Server name</param> 
		/// <param name="wiql">Work Item Queries Language</param> 
		public static Collection<WorkItemData> GetWorkItemsData(string serverName, string wiql)
		{
			WorkItemCollection items = GetWorkItems(serverName, wiql);
			
			return convertWorkItems(items);
		}

		/// <summary>
		/// Query for Work Items using the provided Team Project Stored Query and return work item data collection
		/// </summary>
		/// <param name="serverName">TFS Server name</param> 
		/// <param name="teamProjectName">Team Project name</param> 
		/// <param name="storedQueryName">Stored Query Name</param> 
		public static Collection<WorkItemData> GetWorkItemsData(string serverName, string teamProjectName, string storedQueryName)
		{
			WorkItemCollection items = GetWorkItems(serverName, teamProjectName, storedQueryName);
			
			return convertWorkItems(items);
		}

		/// <summary>
		/// Create and save a new Work Item in the given Team Project
		/// </summary>
		/// <param name="teamFoundationServerUri">TFS Server URI</param> 
		/// <param name="teamProjectName">Team Project name</param> 
		/// <param name="type">The type of the new Work Item, e.g. Bug, Task, Test Case</param> 
		/// <param name="fieldList">The Work Item fields list</param> 
		/// <param name="save">If true, save the work item</param> 
		/// <returns>The new Work Item data</returns>
		public static WorkItemData Create(string teamFoundationServerUri, string teamProjectName, string type, Dictionary<string, string> fieldList, bool save)
		{
			WorkItem workItem = CreateWorkItem(teamFoundationServerUri, teamProjectName, type, fieldList, save);
			return convertWorkItem(workItem);
		}

		/// <summary>
		/// Get last modified work item under specified Team Project
		/// </summary>
		/// <param name="teamFoundationServerUri">TFS Server URI</param> 
		/// <param name="teamProjectName">Team Project name</param> 
		/// <returns>Last modified Work Item data, or null when the project has no work items</returns>
        public static WorkItemData GetLastModified(string teamFoundationServerUri, string teamProjectName)
		{
			WorkItem workItem = GetLastModifiedWorkItem(teamFoundationServerUri, teamProjectName);
			if (workItem == null) return null;
			return convertWorkItem(workItem);
		}

		public static void ExportItems(string teamServer, string filter, string outputFile, string attachmentsBaseDirectory)
		{
			WorkItemHelper helper = new WorkItemHelper(teamServer);
			helper.ExportItems(filter, outputFile, attachmentsBaseDirectory);
		}
		#endregion

		#region Internal Static Methods

		/// <summary>
		/// Query for Work Items using the provided Work Item Queries Language
		/// </summary>
		/// <param name="serverName">>TFS Server name</param> 
		/// <param name="wiql">Work Item Queries Language</param> 
		internal static WorkItemCollection GetWorkItems(string serverName, string wiql)
		{
			WorkItemStore store = GetWorkItemStore(serverName);
			return store.Query(wiql);
		}

		/// <summary>
		/// Query for Work Items using the provided Team Project Stored Query
		/// </summary>
		/// <param name="serverName">>TFS Server name</param> 
		/// <param name="teamProjectName">Team Project name</param> 
		/// <param name="storedQueryName">Stored Query Name</param> 
		internal static WorkItemCollection GetWorkItems(string serverName, string teamProjectName, string storedQueryName)
		{
			WorkItemStore store;

			// Get Team Project
			Project project;
			TeamProjectHelper.GetTeamProject(serverName, teamProjectName, out store, out project);

			// Get Query Text
			foreach (StoredQuery storedQuery in project.StoredQueries)
			{
				// The first stored query whose name matches exactly, case-sensitively, is used.
				// The @project variable is bound to the project's name so that queries relying on
				// it run.
				if (String.Compare(storedQueryName, storedQuery.Name) == 0)
				{
					Hashtable variables = new Hashtable();
					variables.Add("project", project.Name);
				
					return store.Query(storedQuery.QueryText, variables);
				}
			}
			
			throw new WorkItemHelperException(String.Format(CultureInfo.InvariantCulture, "Stored Query cannot be found. Project Name: {0}, Query Name: {1}", teamProjectName, storedQueryName));
		}

		/// <summary>
		/// Create and save a new Work Item in the given Team Project
		/// </summary>
		/// <param name="teamFoundationServerUri">TFS Server URI</param> 
		/// <param name="teamProjectName">Team Project name</param> 
		/// <param name="type">The type of the new Work Item, e.g. Bug, Task, Test Case</param> 
		/// <param name="fieldList">The Work Item fields list</param> 
		/// <param name="save">If true, save the work item</param> 
		/// <returns>The new Work Item</returns>
		internal static WorkItem CreateWorkItem(string teamFoundationServerUri, string teamProjectName, string type, Dictionary<string, string> fieldList, bool save)
		{
			// Check method arguments
			if (String.IsNullOrEmpty(type))
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "type");

			if (fieldList == null)
				throw new ArgumentNullException("fieldList");

			// Work Item Store
			WorkItemStore store = GetWorkItemStore(teamFoundationServerUri);

			// Get an instance of Team Project
			Project project = TeamProjectHelper.GetTeamProject(store, teamProjectName);
				
			// Check work item type
			if (!project.WorkItemTypes.Contains(type))
				throw new WorkItemHelperException("Work Item type is invalid. Type: " + type);

			WorkItem workItem = new WorkItem(project.WorkItemTypes[type]);
			setFields(fieldList, workItem, save);

			return workItem;
		}

		/// <summary>
		/// Save work item and throw exception if there is any issue
		/// </summary>
		/// <param name="workItem">Work Item</param> 
		internal static void Save(WorkItem workItem)
		{
			// Check method arguments
			if (workItem == null)
				throw new ArgumentNullException("workItem");

			// Save Changes
			if (validate(workItem))
			{
				workItem.Save();
				LogHelper.Log("WI saved id=", workItem.Id, ", rev=", workItem.Rev);
			}
			else
			{
				ArrayList fields = workItem.Validate();
				StringBuilder strb = new StringBuilder();
				strb.AppendLine();
				strb.AppendLine(" Field Name\t| Field Status\t| Field Value");
				for (int i = 0; i < fields.Count; ++i)
				{
					Field f = (Field)fields[i];
					strb.AppendFormat(" {0}\t| {1}\t| {2}", f.Name, f.Status, f.Value);
					strb.AppendLine();
				}
				throw new WorkItemHelperException(TfsInfrastructures.ErrorWorkItemCannotBeSaved + strb.ToString());
			}
		}

		private static bool validate(WorkItem workItem)
		{
			if (workItem.IsValid()) return true;

			// Load a fresh version of the cache in case the enumeration string constants have changed since 
			// the time that the work item was loaded.
			workItem.Store.RefreshCache();

			// Up to three passes of filling defaults are made, because setting one field can
			// invalidate or reset another, for example through rules tied to state. Fields that
			// still fail after the last pass make the caller throw.
			for (int retries = 0; retries < 3; ++retries)
			{
				// Revalidate 
				if (workItem.IsValid()) return true;

				// Not valid? See if we can set some default values for the invalid fields.
				ArrayList fields = workItem.Validate();
				for (int i = 0; i < fields.Count; ++i)
				{
					Field field = (Field)fields[i];

					// Check for a missing value or a value not in the list. If the field has a list of legal values,
					// just set it to the first one. Depending on the team process, this may or may 
					// not always a valid strategy.
					if (field.Status == FieldStatus.InvalidEmpty || field.Status == FieldStatus.InvalidListValue)
					{
						// Fields with no allowed values are left as they are and stay invalid.
						if (field.AllowedValues.Count > 0)
							field.Value = field.AllowedValues[0];
					}
				}
			}

			return workItem.IsValid();
		}

		/// <summary>
		/// Get last modified work item under specified Team Project
		/// </summary>
		/// <param name="teamFoundationServerUri">TFS Server URI</param> 
		/// <param name="teamProjectName">Team Project name</param> 
		/// <returns>Last modified Work Item</returns>
		internal static WorkItem GetLastModifiedWorkItem(string teamFoundationServerUri, string teamProjectName)
		{
			// Check method arguments
			if (String.IsNullOrEmpty(teamProjectName))
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "teamProjectName");

			// Get Last Modified Item Using Work Item History
			string wiql = "SELECT [System.Id] FROM [WorkItems] WHERE [System.TeamProject]=@project ORDER BY [System.ChangedDate] DESC, [System.Id] DESC";
			Hashtable variables = new Hashtable();
			variables.Add("project", teamProjectName);
			
			// Work Item Store
			WorkItemStore store = GetWorkItemStore(teamFoundationServerUri);

			// Query for Work Items
			WorkItemCollection workItems = store.Query(wiql, variables);
			if (workItems.Count > 0)
				return workItems[0];

			return null;
		}

		internal static void AddLink(WorkItem item, LinkDescription link)
		{
			switch (link.LinkType)
			{
				// Link types other than these three are ignored without any error.
				case ArtifactType.Hyperlink:
					addHyperLink(item, link.URL, link.Comment);
					break;
				case ArtifactType.RelatedItem:
					addRelatedWorkItemLink(item, link.Id, link.Comment);
					break;
				case ArtifactType.Test:
					// For a test result the URL member carries the test result id, not a web
					// address.
					AddTestResultLink(item, link.URL, link.Comment);
					break;
			}
		}

		internal static void AddTestResultLink(WorkItem workItem, string testResultId, string comment)
		{
			// Check method arguments
			if (workItem == null)
				throw new ArgumentNullException("workItem");

			if (String.IsNullOrEmpty(testResultId))
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "testResultId");

			// Create ArtifactId
			ArtifactId artifactId = new ArtifactId();
			artifactId.ArtifactType = TEST_RESULT_ARTIFACT_TYPE;
			artifactId.Tool = TEST_TOOLS_ARTIFACT_TOOL_IDENTIFIER;
			artifactId.ToolSpecificId = testResultId;

			// Get Test Result Link Type
			RegisteredLinkType linkType = workItem.Store.RegisteredLinkTypes[TEST_RESULT_REGISTERED_LINK_TYPE];

			// Create External Link
			ExternalLink link = new ExternalLink(linkType, LinkingUtilities.EncodeUri(artifactId));
			link.Comment = comment;

			// Add Link To Work Item
			workItem.Links.Add(link);
		}

		/// <summary>
		/// Get an instance of Work Item Store
		/// </summary>
		/// <param name="serverName">Team Foundation Server name</param> 
		internal static WorkItemStore GetWorkItemStore(string serverName)
		{
            // Get Team Foundation Server
			TeamFoundationServer server = TfsServerHelper.GetServer(serverName);

			return new WorkItemStore( server );
		}

		/// <summary>
		/// Create new work item store object using the given server
		/// </summary>
		/// <param name="server">Team Foundation server object</param> 
		internal static WorkItemStore GetWorkItemStore(TeamFoundationServer server)
		{
			return new WorkItemStore(server);
		}
		#endregion

		#region Private Static Methods

		private static Hashtable GetSkipKeys()
		{
			// The Hashtable is used as a set; only its keys matter, and a duplicate name in
			// coreFieldsToSkip would throw here.
			Hashtable hh = new Hashtable( coreFieldsToSkip.Length );
			foreach (string s in coreFieldsToSkip )
				hh.Add(s, null);
			
			return hh;
		}

		static void writeWorkItemRevision(XmlWriter xml, WorkItem wi, WorkItem prev, int lastRevision, string attachmentsBaseDirectory)
		{
			xml.WriteStartElement("WorkItem");
			XmlDocumentHelper.WriteAttribute(xml, "Type", wi.Type.Name);
			XmlDocumentHelper.WriteAttribute(xml, "Id", wi.Id);
			// Revision 1 is recorded as the creation action and every later revision as an edit.
			string action = (wi.Rev == 1) ? "Create" : "Edit";
			XmlDocumentHelper.WriteAttribute(xml, "Action", action);
			XmlDocumentHelper.WriteAttribute(xml, "User", wi.ChangedBy);
			XmlDocumentHelper.WriteAttribute(xml, "Time", wi.ChangedDate);
			
			// Links and attachments are written only once, on the last requested revision, because
			// the store returns them as of that revision rather than per change.
			if (wi.Rev == lastRevision)
			{
				writeLinks(xml, wi);
				extractAttachments(xml, wi, attachmentsBaseDirectory);
			}

			xml.WriteStartElement("ChangedFields");
			foreach (Field fld in wi.Fields)
			{
				// Skip core fields. 
				if (skipKeys.Contains(fld.ReferenceName))
					continue;

				// Populate fields from previous revision. Work items do have cached/uncached fields (partial loading), and 
				// apparently, in this context, the cached fields are not copied from previous revision.
				Field prevFld = null;
				// The first revision has no predecessor, so every non-skipped field of revision 1
				// is written.
				if (prev != null)
					prevFld = prev.Fields[fld.Name];

				// A field is skipped as unchanged only when a previous revision has it and the
				// current value equals the previous one; a value cleared to null since the
				// previous revision is still written, as an empty Field element.
				if (prevFld != null && !(fld.Value == null && prevFld.Value != null) && (fld.Value == null || fld.Value.Equals(prevFld.Value)))
					continue;

				xml.WriteStartElement("Field");
				XmlDocumentHelper.WriteAttribute(xml, "ReferenceName", fld.ReferenceName);
				// Write value
				if (fld.Value != null)
					xml.WriteString(fld.Value.ToString());
				xml.WriteEndElement();
			}
			xml.WriteEndElement();
			xml.WriteEndElement();
		}

		private static void extractAttachments(XmlWriter xml, WorkItem wi, string baseDirectory)
		{
			if (wi.AttachedFileCount <= 0) return;

			xml.WriteStartElement("Attachments");
			foreach (Attachment attachment in wi.Attachments)
			{
				xml.WriteStartElement("Attachment");
				XmlDocumentHelper.WriteAttribute(xml, "Name", attachment.Name);

				XmlDocumentHelper.WriteAttribute(xml, "Comment", attachment.Comment);
				// Each work item gets its own subdirectory named after its id, so attachments with
				// the same name on different items do not collide.
				string path = FileSystemHelper.MakePath(true, baseDirectory, wi.Id.ToString(CultureInfo.InvariantCulture));
				path = combineWithinDirectory(path, attachment.Name);
				XmlDocumentHelper.WriteAttribute(xml, "Path", path);

				// The download happens while the Attachment element is open, so a failed download
				// leaves the XML unfinished and the exception propagates to the caller.
				NetHelper.DownloadFile(attachment.Uri.AbsoluteUri, path);
				xml.WriteEndElement();
			}
			xml.WriteEndElement();
		}

		private static string combineWithinDirectory(string directory, string fileName)
		{
			string path = Path.Combine(directory, fileName);
			// An empty directory resolves against the current directory. The root is given a
			// trailing separator so that a sibling such as "C:\out\12x" does not pass as being
			// inside "C:\out\12".
			string root = Path.GetFullPath(String.IsNullOrEmpty(directory) ? "." : directory);
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
				root += Path.DirectorySeparatorChar;

			string fullPath = Path.GetFullPath(path);
			// Rejects names that resolve outside the directory, such as "..\x", and names that
			// resolve to the directory itself, such as ".", before anything is downloaded to the
			// path.
			if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase) || fullPath.Length == root.Length)
				throw new InvalidDataException("Attachment name is invalid. Name: " + fileName);

			return path;
		}

		private static void writeLinks(XmlWriter xml, WorkItem wi)
		{
			// The Links element is written only when at least one exportable link exists, so items
			// that have only related links produce no empty element.
			if (!hasLinks(wi)) return;
			xml.WriteStartElement("Links");
			foreach (Link link in wi.Links)
			{
				string url;
				// Only external links and hyperlinks are written; related work item links are left
				// out, and any other link type stops the export.
				if (link is ExternalLink)
				{
					url = ((ExternalLink)link).LinkedArtifactUri;
					writeLink(xml, link, url);
				}
				else if (link is Hyperlink)
				{
					url = ((Hyperlink)link).Location;
					writeLink(xml, link, url);
				}
				else if (link is RelatedLink)
				{
					// Related work item links are not exported
				}
				else
				{
					throw new InvalidDataException(TfsInfrastructures.ErrorUnknownLinkType);
				}
			}
			xml.WriteEndElement();
		}

		private static bool hasLinks(WorkItem wi)
		{
			foreach (Link link in wi.Links)
			{
				if (link is ExternalLink || link is Hyperlink)
					return true;
			}
			return false;
		}

		private static void writeLink(XmlWriter xml, Link lnk, string url)
		{
			xml.WriteStartElement("Link");
			XmlDocumentHelper.WriteAttribute(xml, "LinkType", lnk.ArtifactLinkType.Name);
			XmlDocumentHelper.WriteAttribute(xml, "Comment", lnk.Comment);
			XmlDocumentHelper.WriteAttribute(xml, "URL", url);
			xml.WriteEndElement();
		}


		private static void addAttachments(ReadOnlyCollection<AttachmentDescription> attachments, WorkItem workItem)
		{
			if (attachments == null || attachments.Count == 0)
				return;

			foreach (AttachmentDescription desc in attachments)
			{
				addAttachment(workItem, desc.Path, desc.Comment);
			}
		}

		private static void addLinks(ReadOnlyCollection<LinkDescription> links, WorkItem workItem)
		{
			if (links == null || links.Count == 0)
				return;

			foreach (LinkDescription desc in links)
			{
				AddLink(workItem, desc);
			}
		}

		private static Collection<WorkItemData> convertWorkItems(WorkItemCollection items)
		{
			Collection<WorkItemData> result = new Collection<WorkItemData>();
			foreach (WorkItem workItem in items)
			{
				WorkItemData data = convertWorkItem(workItem);
				result.Add(data);
			}

			return result;
		}

		private static WorkItemData convertWorkItem(WorkItem wi)
		{
			WorkItemData result = new WorkItemData();
			result.Id = wi.Id.ToString( CultureInfo.InvariantCulture );
			result.WIType = wi.Type.Name;
			result.Title = wi.History;
			result.Title = wi.Description;
			result.Title = wi.Title;

			// Copy Fields
			result.Fields = convertFields(wi.Fields);

			return result;
		}

		private static WorkItemField[] convertFields(FieldCollection fieldCollection)
		{
			ArrayList array = new ArrayList();
			for(int i = 0; i < fieldCollection.Count; ++i)
			{
				
				Field field = fieldCollection[i];
				// Fields without a value are left out of the returned field array.
				if (field.Value !=null)
				{

					WorkItemField rfield = new WorkItemField();
					rfield.Id = field.ReferenceName;
					rfield.FieldType = field.FieldDefinition.FieldType.ToString();
				
					rfield.Value = field.Value;


					array.Add(rfield);
				}
			}

			return (WorkItemField[])array.ToArray(typeof(WorkItemField));
			
		}

		private static void setFields(Dictionary<string, string> fieldList, WorkItem workItem, bool save)
		{
			foreach (string field in fieldList.Keys)
			{
				// Every key must be a field of the work item, otherwise the method throws. Fields
				// set before the failing key stay set on the unsaved item.
				if (!workItem.Fields.Contains(field))
				{
					throw new WorkItemHelperException("Field is invalid. Field: " + field);
				}

				// Values are assigned as strings; the store converts and checks them when the item
				// is validated.
				workItem.Fields[field].Value = fieldList[field];
			}

			if (save)
			{
				Save(workItem);
			}
		}

		private static void addAttachment(WorkItem workItem, string attachmentPath, string comment)
		{
			if (workItem == null)
				throw new ArgumentNullException("workItem");
		
			Attachment attachment = new Attachment(attachmentPath, comment);
			workItem.Attachments.Add(attachment);
		}

		private static void addRelatedWorkItemLink(WorkItem workItem, int relatedWorkItemId, string comment)
		{
			if (workItem == null)
				throw new ArgumentNullException("workItem");

			RelatedLink link = new Microsoft.TeamFoundation.WorkItemTracking.Client.RelatedLink(relatedWorkItemId);
			link.Comment = comment;

			workItem.Links.Add(link);
		}

		private static void addHyperLink(WorkItem workItem, string url, string comment)
		{
			if (workItem == null)
				throw new ArgumentNullException("workItem");

			Hyperlink link = new Microsoft.TeamFoundation.WorkItemTracking.Client.Hyperlink(url);
			link.Comment = comment;

			workItem.Links.Add(link);
		}
		#endregion

		#region Miscellaneous stuf
		
		public static WorkItemData[] Promote2State(string teamServer,
					  string filter, string state, string reason, string history)
		{
			// The filter is appended as raw query text, so it must be a complete condition in the
			// query language.
			string query = "select [System.ID] from workitems where " + filter;
			WorkItemCollection items = GetWorkItems(teamServer, query);

			// return object
			int cnt = 0;

			foreach (WorkItem wi in items)
			{
				wi.State = state;
				wi.Reason = reason;
				if (!String.IsNullOrEmpty(history)) wi.History = history;
				// A failed save is logged and does not stop the remaining items from being
				// promoted.
				try
				{
					Save(wi);
				}
				catch (WorkItemHelperException ex)
				{
					LogHelper.Log(ex);
				}
				cnt++;
			}

			// The array is sized by the number of items attempted, but only items whose save left
			// them clean are filled in. Slots for failed saves stay null at the end of the array,
			// for example 5 items with 2 failures gives 3 entries followed by 2 nulls.
			WorkItemData[] ret = new WorkItemData[cnt];
			cnt = 0;
			foreach (WorkItem wi in items)
			{
				if (!wi.IsDirty)
					ret[cnt++] = convertWorkItem(wi);
			}

			return ret;
		}
		#endregion
	}
}
