// Stand-in for Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemCollection, Query,
// DisplayFieldList, SortFieldList and SortType (see README): the work items a WIQL query found,
// with the query's text, its select list as display fields and its ORDER BY as sort fields.
using System;
using System.Collections.Generic;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public enum SortType
    {
        Ascending,
        Descending
    }

    public class WorkItemCollection : ReadOnlyList<WorkItem>
    {
        private readonly DisplayFieldList m_DisplayFields;
        private readonly SortFieldList m_SortFields;
        private readonly Query m_Query;

        internal WorkItemCollection(Wiql query, List<WorkItem> items)
            : base(items)
        {
            m_Query = new Query(query.Text);
            m_DisplayFields = new DisplayFieldList(query.Select);
            m_SortFields = new SortFieldList(query.OrderBy);
            Resort();
        }

        /// <summary>The fields of the query's select list.</summary>
        public DisplayFieldList DisplayFields { get { return m_DisplayFields; } }

        public SortFieldList SortFields { get { return m_SortFields; } }

        /// <summary>The query that found the items.</summary>
        public Query Query { get { return m_Query; } }

        /// <summary>Orders the items by the sort fields, the first one first.</summary>
        public void Resort()
        {
            List<KeyValuePair<string, SortType>> fields = m_SortFields.Fields;
            if (fields.Count == 0) return;
            WorkItem[] items = m_Items.ToArray();
            // A stable sort: items equal in every sort field keep their order.
            int[] order = new int[items.Length];
            for (int i = 0; i < order.Length; i++) order[i] = i;
            Array.Sort(order, (a, b) =>
            {
                foreach (KeyValuePair<string, SortType> f in fields)
                {
                    int c = Wiql.CompareValues(Wiql.ValueOf(items[a], f.Key), Wiql.ValueOf(items[b], f.Key));
                    if (c != 0) return f.Value == SortType.Descending ? -c : c;
                }
                return a.CompareTo(b);
            });
            m_Items.Clear();
            foreach (int i in order) m_Items.Add(items[i]);
        }
    }

    /// <summary>A WIQL query's text.</summary>
    public class Query
    {
        private readonly string m_QueryString;

        internal Query(string queryString)
        {
            m_QueryString = queryString;
        }

        public string QueryString { get { return m_QueryString; } }
    }

    public class DisplayFieldList : ReadOnlyList<FieldDefinition>
    {
        internal DisplayFieldList(List<FieldDefinition> items) : base(items) { }
    }

    public class SortFieldList
    {
        private readonly List<KeyValuePair<string, SortType>> m_Fields;

        internal SortFieldList(List<KeyValuePair<string, SortType>> fields)
        {
            m_Fields = fields;
        }

        /// <summary>Adds a field (name or reference name) to sort by.</summary>
        public void Add(string fieldName, SortType sortType)
        {
            if (string.IsNullOrEmpty(fieldName)) throw new ArgumentException("A sort field needs a name.", "fieldName");
            m_Fields.Add(new KeyValuePair<string, SortType>(fieldName, sortType));
        }

        public void Clear()
        {
            m_Fields.Clear();
        }

        internal List<KeyValuePair<string, SortType>> Fields { get { return m_Fields; } }
    }
}
