/*
 * Static helpers that turn a server name into a work item store, then look up projects, work item
 * types, field names, stored queries and single work items in it. Each helper resolves a fresh
 * store through GetWorkItemStore. Each TfsProject overload only unpacks the project's Server,
 * Project and WorkItemType values and passes them to the string-based overload. The class also
 * holds a shared list of subject strings whose first entry is the default.
 */
using System.Collections.Generic;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Common;

namespace TfsOutlookAddin
{
    class TFSHelper
    {
        /// <summary>
        /// The list is public and can be changed at run time, but the default below is copied from
        /// index 0 only once, in the static constructor.
        /// </summary>
        public static List<string> MAIL_SUBJECT_SUFFIXS;
        public readonly static string MAIL_SUBJECT_DEFAULT_SUFFIX;
        static TFSHelper()
        {
            MAIL_SUBJECT_SUFFIXS = new List<string>();
            MAIL_SUBJECT_SUFFIXS.Add("Task ");
            MAIL_SUBJECT_SUFFIXS.Add("Task: ");
            MAIL_SUBJECT_SUFFIXS.Add("Tsk ");
            MAIL_SUBJECT_SUFFIXS.Add("Tsk: ");
            MAIL_SUBJECT_DEFAULT_SUFFIX = MAIL_SUBJECT_SUFFIXS[0];            
        }

        public static WorkItem CreateWorkItem(TfsProject proj)
        {
            return CreateWorkItem(proj.Server, proj.Project, proj.WorkItemType);
        }

        public static WorkItem CreateWorkItem(string server, string project, string workingItemType)
        {
            WorkItemStore wiStore = GetWorkItemStore(server);
            // Both the project and the work item type are looked up by name in the store's
            // collections.
            WorkItemType wiType = wiStore.Projects[project].WorkItemTypes[workingItemType];
            return wiType.NewWorkItem();
        }

        public static WorkItem GetWorkItem(TfsProject proj, int id)
        {
            // Only proj.Server is used, so the id is looked up in the whole store and is not
            // limited to proj.Project.
            return GetWorkItem(proj.Server, id);
        }

        public static WorkItem GetWorkItem(string server, int id)
        {
            WorkItemStore wiStore = GetWorkItemStore(server);
            return wiStore.GetWorkItem(id);
        }

        public static string[] GetAvailableWorkItemTypes(string server, string project)
        {
            WorkItemStore wiStore = GetWorkItemStore(server);
            // The array is sized from the collection's Count and then filled in enumeration order,
            // so the names follow the store's ordering.
            string[] names = new string[wiStore.Projects[project].WorkItemTypes.Count];
            int i = 0;
            foreach (WorkItemType type in wiStore.Projects[project].WorkItemTypes)
            {
                names[i] = type.Name;
                i++;
            }
            return names;
        }

        public static string[] GetAvailableFields(TfsProject proj)
        {
            return GetAvailableFields(proj.Server, proj.Project, proj.WorkItemType);
        }

        public static string[] GetAvailableFields(string server, string project, string workingItemType)
        {
            WorkItemStore wiStore = GetWorkItemStore(server);
            WorkItemType wiType = wiStore.Projects[project].WorkItemTypes[workingItemType];
            string[] names = new string[wiType.FieldDefinitions.Count];
            int i = 0;
            foreach (FieldDefinition field in wiType.FieldDefinitions)
            {
                names[i] = field.Name;
                i++;
            }
            return names;
        }

        public static StoredQueryCollection GetStoredQueries(TfsProject proj)
        {
            return GetStoredQueries(proj.Server, proj.Project);
        }
        public static StoredQueryCollection GetStoredQueries(string server, string project)
        {
            WorkItemStore wiStore = GetWorkItemStore(server);
            return wiStore.Projects[project].StoredQueries;
        }

        public static string GetCurrentUserDisplayName(WorkItemStore wiStore)
        {
            // In alias mode the signed-in account name is returned; in any other mode the user's
            // display name is returned. This matches the form the store uses to show users.
            if (wiStore.UserDisplayMode == UserDisplayMode.Alias)
            {
                return wiStore.TeamFoundationServer.AuthenticatedUserName;
            }
            else
            {
                return wiStore.TeamFoundationServer.AuthenticatedUserDisplayName;
            }
        }

        public static WorkItemStore GetWorkItemStore(TfsProject proj)
        {
            return GetWorkItemStore(proj.Server);
        }

        public static WorkItemStore GetWorkItemStore(string server)
        {
            // Every call builds a new WorkItemStore on the server returned by the factory, so each
            // helper above creates its own store.
            TeamFoundationServer tfs = TeamFoundationServerFactory.GetServer(server);
            return new WorkItemStore(tfs);
        }
    }
}
