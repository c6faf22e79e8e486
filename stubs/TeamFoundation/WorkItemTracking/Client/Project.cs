// Stand-in for Microsoft.TeamFoundation.WorkItemTracking.Client.Project, ProjectCollection, Node
// and NodeCollection (see README): a team project of server.xml with its work item types and
// stored queries from workitems.xml, and its area and iteration trees from server.xml.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.TeamFoundation.StandIn;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    /// <summary>Read-only list that the stand-in's collections share.</summary>
    public abstract class ReadOnlyList<T> : IEnumerable
    {
        internal readonly List<T> m_Items;

        internal ReadOnlyList(List<T> items)
        {
            m_Items = items;
        }

        public int Count { get { return m_Items.Count; } }

        public T this[int index] { get { return m_Items[index]; } }

        public IEnumerator GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }
    }

    public class Project
    {
        private readonly WorkItemStore m_Store;
        private readonly ProjectData m_Data;
        private WorkItemTypeCollection m_Types;

        internal Project(WorkItemStore store, ProjectData data)
        {
            m_Store = store;
            m_Data = data;
        }

        public string Name { get { return m_Data.Name; } }

        public Uri Uri { get { return new Uri(m_Data.Uri); } }

        public WorkItemStore Store { get { return m_Store; } }

        public WorkItemTypeCollection WorkItemTypes
        {
            get
            {
                if (m_Types == null)
                {
                    List<WorkItemType> list = new List<WorkItemType>();
                    ProjectTypesData types = m_Store.Data.Projects.Find(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase));
                    if (types != null)
                        foreach (TypeData t in types.Types)
                            list.Add(new WorkItemType(this, t));
                    m_Types = new WorkItemTypeCollection(list);
                }
                return m_Types;
            }
        }

        /// <summary>The project's public queries and the private queries of the authenticated user.</summary>
        public StoredQueryCollection StoredQueries
        {
            get
            {
                string user = m_Store.TeamFoundationServer.AuthenticatedUserName;
                List<StoredQuery> list = new List<StoredQuery>();
                foreach (QueryData q in m_Store.Store.Load<WorkItemTrackingData>(WorkItemTrackingData.FileName).Queries)
                {
                    if (!string.Equals(q.Project, Name, StringComparison.OrdinalIgnoreCase)) continue;
                    StoredQuery query = new StoredQuery(this, q);
                    if (query.QueryScope == QueryScope.Private && !OwnedBy(q.Owner, user)) continue;
                    list.Add(query);
                }
                return new StoredQueryCollection(list);
            }
        }

        /// <summary>The top areas below the project's area root.</summary>
        public NodeCollection AreaRootNodes
        {
            get { return new Node(m_Data.Areas, null, Node.TreeType.Area).ChildNodes; }
        }

        /// <summary>The top iterations below the project's iteration root.</summary>
        public NodeCollection IterationRootNodes
        {
            get { return new Node(m_Data.Iterations, null, Node.TreeType.Iteration).ChildNodes; }
        }

        internal ProjectData Data { get { return m_Data; } }

        private static bool OwnedBy(string owner, string user)
        {
            if (string.IsNullOrEmpty(owner)) return false;
            return string.Equals(owner, user, StringComparison.OrdinalIgnoreCase)
                || string.Equals(owner, user.Substring(user.IndexOf('\\') + 1), StringComparison.OrdinalIgnoreCase);
        }
    }

    public class ProjectCollection : ReadOnlyList<Project>
    {
        internal ProjectCollection(List<Project> items) : base(items) { }

        public Project this[string projectName]
        {
            get
            {
                Project p = Find(projectName);
                if (p == null) throw new ArgumentException("No team project of that name: " + projectName, "projectName");
                return p;
            }
        }

        public bool Contains(string projectName)
        {
            return Find(projectName) != null;
        }

        internal Project Find(string name)
        {
            return m_Items.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>A node of an area or iteration tree.</summary>
    public class Node
    {
        public enum TreeType
        {
            Area,
            Iteration
        }

        private readonly NodeData m_Data;
        private readonly Node m_Parent;
        private readonly TreeType m_Tree;

        internal Node(NodeData data, Node parent, TreeType tree)
        {
            m_Data = data;
            m_Parent = parent;
            m_Tree = tree;
        }

        public int Id { get { return m_Data.Id; } }

        public string Name { get { return m_Data.Name; } }

        public Uri Uri { get { return new Uri(m_Data.Uri); } }

        /// <summary>Path from the project, e.g. Alpha\Client\Mail.</summary>
        public string Path { get { return m_Parent == null ? Name : m_Parent.Path + "\\" + Name; } }

        public Node ParentNode { get { return m_Parent; } }

        public bool HasChildNodes { get { return m_Data.Children.Count > 0; } }

        public NodeCollection ChildNodes
        {
            get
            {
                List<Node> list = new List<Node>();
                foreach (NodeData c in m_Data.Children)
                    list.Add(new Node(c, this, m_Tree));
                return new NodeCollection(list);
            }
        }
    }

    public class NodeCollection : ReadOnlyList<Node>
    {
        internal NodeCollection(List<Node> items) : base(items) { }
    }
}
