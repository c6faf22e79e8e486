// Stand-in for Microsoft.TeamFoundation.WorkItemTracking.Client.StoredQuery, StoredQueryCollection
// and QueryScope (see README): the queries that workitems.xml stores for a team project, public
// ones and private ones of their owner.
using System;
using System.Collections.Generic;
using Microsoft.TeamFoundation.StandIn;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public enum QueryScope
    {
        Public,
        Private
    }

    public class StoredQuery
    {
        private readonly Project m_Project;
        private readonly QueryData m_Data;

        internal StoredQuery(Project project, QueryData data)
        {
            m_Project = project;
            m_Data = data;
        }

        public string Name { get { return m_Data.Name; } }

        /// <summary>The WIQL text, with its @project and @me variables as stored.</summary>
        public string QueryText { get { return m_Data.Text == null ? string.Empty : m_Data.Text.Trim(); } }

        public QueryScope QueryScope
        {
            get { return (QueryScope)Enum.Parse(typeof(QueryScope), m_Data.Scope, true); }
        }

        public Project Project { get { return m_Project; } }
    }

    public class StoredQueryCollection : ReadOnlyList<StoredQuery>
    {
        internal StoredQueryCollection(List<StoredQuery> items) : base(items) { }
    }
}
