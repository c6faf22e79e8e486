/*
 * Holds the add-in's shared state in static fields: a Mapping configuration read from an XML file
 * under the user's application-data folder, and a cached WorkItemHelper bound to the current
 * mapped project. Initialize must run first, because it sets both configPath and config; Save
 * writes config back to that same path, and CurrentItem reads and writes through config. Lookups
 * by id, text search and stored queries go through checkWIHelper, which rebuilds the cached helper
 * when the current project changes. Type lists, field lists and new work items go through
 * getWIHelper instead, which may use a helper that is not cached.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using Microsoft.TeamFoundation.Proxy;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using RALLAZO.Infrastructures;
using RALLAZO.TfsInfrastructures;

namespace RALLAZO.TfsOutlookAddin
{
    public static class Manager
    {

		#region static consts

		public const string MAIL_SUBJECT_DEFAULT_SUFFIX = "Task ";
		/// <summary>
		/// The default marker is element 0; the other three are variants with a colon or the
		/// shorter word.
		/// </summary>
		public static readonly string[] MAIL_SUBJECT_SUFFIXS = new[] { MAIL_SUBJECT_DEFAULT_SUFFIX, "Task: ", "Tsk ", "Tsk: " };

		#endregion static consts

        private static Mapping config;
		private static WorkItemHelper m_WIHelper;

		#region public statics

		public static Mapping CurrentConfiguration
		{
			get
			{
				return config;
			}
		}

		public static Collection<MappedItem> MappedItems
		{
			get
			{
				// Null until Initialize has loaded a configuration, so callers such as
				// MappedProjects must check for null.
				return config == null ? null : config.MappedItems;
			}
		}

		public static Dictionary<string, MappedItem> MappedProjects
		{
			get
			{
				if (MappedItems == null) return null;

				// Builds a new dictionary on every read, with one entry per project string. The
				// project's first mapping wins, type included, so picking the project makes that
				// mapping current.
				Dictionary<string,MappedItem> dic=new Dictionary<string, MappedItem>();
				foreach (MappedItem item in MappedItems)
				{
					string key=item.ToProjectString();
					if(!dic.ContainsKey(key))
						dic.Add(key, item);
				}

				return dic;
			}
		}

		public static MappedItem CurrentItem
		{
			get
			{
				return config == null ? null : config.CurrentProject;
			}
			set
			{
				// With no configuration loaded, the assigned value is silently dropped.
				if(config!=null)
					config.CurrentProject = value;
			}
		}

		#endregion public statics

        static string configPath;

        public static string GetApplicationPath()
        {
            string UserPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

            if (UserPath.IndexOf(@"file:///") == 0)
                UserPath = UserPath.Substring(8);

            // Plain concatenation inserts no separator, so the resource strings must supply their
            // own. Each level is created in turn, making the whole path exist before it is
            // returned.
            UserPath += Resource.CompanyPath;
            if (!Directory.Exists(UserPath))
                Directory.CreateDirectory(UserPath);

            UserPath += Resource.ApplicationPath;
            if (!Directory.Exists(UserPath))
                Directory.CreateDirectory(UserPath);
            return UserPath;
        }

        public static void Initialize()
        {

            configPath = GetApplicationPath();
            // The file name is appended directly, so it lands inside the folder only if the
            // application path ends with a separator.
            configPath += "TfsOutlookAddin.config";

            // A missing file gives an empty Mapping. The 'as' cast leaves config null if the file
            // holds some other type.
            if (File.Exists(configPath))
            {
                XmlSerializer xser = new XmlSerializer(typeof(Mapping));
                FileInfo fi = new FileInfo(configPath);
                using (StreamReader reader = fi.OpenText())
                    config = xser.Deserialize(reader) as Mapping;
            }
            else config = new Mapping();
        }

        public static void Save()
        {
            XmlSerializer xser = new XmlSerializer(typeof(Mapping));
            // FileMode.Create truncates any existing file. If Initialize has not run, configPath
            // is null and File.Open throws.
            using (Stream fs = File.Open(configPath, FileMode.Create))
                xser.Serialize(fs, config);
        }

        public static WorkItem Locate(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            int id;
            // Only integer text counts: "123" is looked up, while "#123" or "abc" returns null
            // without contacting the server.
            if (!int.TryParse(text, out id)) return null;

            return GetWorkItem(id);

        }

        public static WorkItemCollection Search(string text)
        {
            if (!checkWIHelper()) return null;
            // Both the project name and the search text have single quotes doubled before being
            // placed in the query template, so O'Brien becomes O''Brien and cannot end the literal
            // early.
            return m_WIHelper.GetWorkItems(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resource.SimpleWIQuery, escapeWiqlLiteral(CurrentItem.TeamProject), escapeWiqlLiteral(text)));
        }

        private static string escapeWiqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public static StoredQueryCollection GetStoredQueries()
        {
            if (!checkWIHelper()) return null;
            return m_WIHelper.GetStoredQueries();
        }

        public static void ExecuteQuery(StoredQuery query, IOutlookActions outlookHelper)
        {
            QueryResults.Show(query, outlookHelper);
        }

        public static WorkItem GetWorkItem(int id)
        {
            if (!checkWIHelper()) return null;
            return m_WIHelper.GetWorkItem(id);
        }

        internal static string GetCurrentUserDisplayName(WorkItemStore workItemStore)
        {
            // Returns an empty string rather than null when there is no store or server.
            return workItemStore != null && workItemStore.TeamFoundationServer != null ? workItemStore.TeamFoundationServer.AuthenticatedUserDisplayName : string.Empty;
        }

        internal static WorkItemStore GetWorkItemStore()
        {
            // Only the current mapping's server name picks the store; its project and type play no
            // part.
            return CurrentItem == null ? null : WorkItemHelper.GetWorkItemStore(CurrentItem.TeamServer);
        }

        internal static string[] GetAvailableWorkItemTypes(string serverName, string projName)
        {
			// A temporary mapping with no work item type, built only so getWIHelper can choose a
			// helper for this server and project.
			MappedItem item = new MappedItem(serverName, projName, null);
            WorkItemHelper helper = getWIHelper(item);
            return helper.GetAvailableWorkItemTypes();
        }

        internal static string[] GetAvailableFields(MappedItem item)
        {
            WorkItemHelper helper = getWIHelper(item);
            return helper.GetAvailableFields(item.WorkItemType);
        }

        static WorkItemHelper getWIHelper(MappedItem item)
        {
            // Reuses the cached helper only when the requested server and project match the
            // cached helper's, ignoring case. Otherwise it builds a throwaway helper that is not
            // cached, so asking about another project leaves m_WIHelper alone.
            return m_WIHelper == null || !string.Equals(m_WIHelper.ServerName, item.TeamServer, System.StringComparison.InvariantCultureIgnoreCase) || !string.Equals(m_WIHelper.ProjectName, item.TeamProject, System.StringComparison.InvariantCultureIgnoreCase)
                ? new WorkItemHelper(item.TeamServer, item.TeamProject) : m_WIHelper;
        }
        internal static List<MappedItem> SelectProjects()
        {
            TfsServerHelper tfsHelper = new TfsServerHelper(DomainProjectPickerMode.AllowProjectSelect | DomainProjectPickerMode.AllowMultiSelect);
            string server = tfsHelper.ServerName;
            // Returns null, not an empty list, when the picker yields no projects.
            if (tfsHelper.Projects == null || tfsHelper.Projects.Length == 0) return null;

            List<MappedItem> result = new List<MappedItem>(tfsHelper.Projects.Length);

            foreach (Microsoft.TeamFoundation.Server.ProjectInfo project in tfsHelper.Projects)
            {
				// Every result shares the single picked server and has no work item type set.
				MappedItem item = new MappedItem(server, project.Name, null);
                result.Add(item);
            }

            return result;
        }

        public static WorkItem InitializeWorkItem(MappedItem item)
        {
            WorkItemHelper helper = getWIHelper(item);
            return helper.CreateWorkItem(item.WorkItemType);
        }

        public static void ShowEmptyTask(IOutlookActions outlookHelper, MappedItem item)
        {
            WorkItem work;
            // The wait cursor covers only creating the work item; the dialog opens after it is
            // restored.
            using (new WaitCursor())
            {
                work = InitializeWorkItem(item);
            }
            WorkItemDialog.Show(work, outlookHelper);
        }

        private static bool checkWIHelper()
        {
            // Without a current project, callers get null.
            if (CurrentItem == null) return false;

            // Same server and project, ignoring case: the cached helper is kept.
            if (m_WIHelper != null && string.Equals(m_WIHelper.ServerName, CurrentItem.TeamServer, System.StringComparison.InvariantCultureIgnoreCase) && string.Equals(m_WIHelper.ProjectName, CurrentItem.TeamProject, System.StringComparison.InvariantCultureIgnoreCase))
                return true;
            try
            {
                m_WIHelper = new WorkItemHelper(CurrentItem.TeamServer, CurrentItem.TeamProject);
            }
            catch (System.Exception)
            {
                // Construction failures are swallowed; m_WIHelper keeps its previous value and
                // callers return null instead of throwing.
                return false;
            }
            return true;
        }

    }
}
