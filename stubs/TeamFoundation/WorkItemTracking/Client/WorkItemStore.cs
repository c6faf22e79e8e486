// Stand-in for Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemStore (see README): the
// work item tracking of one server of the stand-in's store (server.xml for the projects and their
// trees, workitems.xml for types, items and queries), read once and again after RefreshCache.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.StandIn;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public class WorkItemStore
    {
        private readonly TeamFoundationServer m_Server;
        private ServerData m_ServerData;
        private WorkItemTrackingData m_Data;
        private ProjectCollection m_Projects;

        public WorkItemStore(TeamFoundationServer server)
        {
            if (server == null) throw new ArgumentNullException("server");
            m_Server = server;
        }

        public TeamFoundationServer TeamFoundationServer { get { return m_Server; } }

        public ProjectCollection Projects
        {
            get
            {
                if (m_Projects == null)
                {
                    List<Project> list = new List<Project>();
                    foreach (ProjectData p in ServerData.Projects)
                        list.Add(new Project(this, p));
                    m_Projects = new ProjectCollection(list);
                }
                return m_Projects;
            }
        }

        public RegisteredLinkTypeCollection RegisteredLinkTypes
        {
            get
            {
                List<RegisteredLinkType> list = new List<RegisteredLinkType>();
                foreach (LinkTypeData t in Data.LinkTypes)
                    list.Add(new RegisteredLinkType(t.Name));
                return new RegisteredLinkTypeCollection(list);
            }
        }

        /// <summary>Drops what was read, so the next use reads the server's files again.</summary>
        public void RefreshCache()
        {
            m_ServerData = null;
            m_Data = null;
            m_Projects = null;
        }

        public WorkItem GetWorkItem(int id)
        {
            return GetWorkItem(id, 0);
        }

        /// <summary>The work item as of the given revision; 0 means the latest.</summary>
        public WorkItem GetWorkItem(int id, int revision)
        {
            WorkItemRecord record = Store.Load<WorkItemTrackingData>(WorkItemTrackingData.FileName).FindWorkItem(id);
            if (record == null)
                throw new DeniedOrNotExistException(string.Format(CultureInfo.InvariantCulture,
                    "TF26198: The work item does not exist, or you do not have permission to access it. Id: {0}", id));
            if (revision < 0 || revision > record.Revisions.Count)
                throw new ArgumentOutOfRangeException("revision", revision, "The work item has no such revision.");
            return WorkItemFor(record, revision == 0 ? record.Revisions.Count : revision);
        }

        public WorkItemCollection Query(string wiql)
        {
            return Query(wiql, null);
        }

        /// <summary>Runs a WIQL query on the latest revisions; the variables fill @name (without the @).</summary>
        public WorkItemCollection Query(string wiql, IDictionary context)
        {
            Wiql query = Wiql.Parse(wiql, this);
            Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            variables["me"] = m_Server.AuthenticatedUserDisplayName;
            variables["today"] = DateTime.Today;
            if (context != null)
                foreach (DictionaryEntry e in context)
                    variables[Convert.ToString(e.Key, CultureInfo.InvariantCulture).TrimStart('@')] = e.Value;

            List<WorkItem> items = new List<WorkItem>();
            foreach (WorkItemRecord record in Store.Load<WorkItemTrackingData>(WorkItemTrackingData.FileName).WorkItems)
            {
                WorkItem item = WorkItemFor(record, record.Revisions.Count);
                if (item != null && query.Matches(item, variables))
                    items.Add(item);
            }
            return new WorkItemCollection(query, items);
        }

        #region Stand-in internals

        internal ServerStore Store { get { return m_Server.Store; } }

        internal ServerData ServerData
        {
            get { return m_ServerData ?? (m_ServerData = Store.LoadServer()); }
        }

        internal WorkItemTrackingData Data
        {
            get { return m_Data ?? (m_Data = Store.Load<WorkItemTrackingData>(WorkItemTrackingData.FileName)); }
        }

        internal FieldData FindFieldData(string nameOrReferenceName)
        {
            return Data.FindField(nameOrReferenceName);
        }

        /// <summary>Builds the work item of a record at a revision, with the type of its project.</summary>
        internal WorkItem WorkItemFor(WorkItemRecord record, int revision)
        {
            Project project = Projects.Find(record.Project);
            if (project == null) return null;
            WorkItemType type = project.WorkItemTypes.Find(record.Type);
            if (type == null) return null;
            return new WorkItem(type, record, revision);
        }

        #endregion
    }

    /// <summary>Stand-in for the exception thrown when a work item can't be read.</summary>
    [Serializable]
    public class DeniedOrNotExistException : Exception
    {
        public DeniedOrNotExistException(string message) : base(message) { }
    }
}
