// Stand-in for Microsoft.TeamFoundation.WorkItemTracking.Controls.ResultOptions, DisplayField,
// DisplayFieldCollection, SortField and SortFieldCollection (see README): the columns (field name
// and width in pixels) and the sort order a result grid shows a work item list with.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.TeamFoundation.WorkItemTracking.Controls
{
    public class ResultOptions
    {
        private readonly DisplayFieldCollection m_DisplayFields;
        private readonly SortFieldCollection m_SortFields;

        public ResultOptions(DisplayFieldCollection displayFields, SortFieldCollection sortFields)
        {
            m_DisplayFields = displayFields ?? new DisplayFieldCollection();
            m_SortFields = sortFields ?? new SortFieldCollection();
        }

        public DisplayFieldCollection DisplayFields { get { return m_DisplayFields; } }

        public SortFieldCollection SortFields { get { return m_SortFields; } }
    }

    public class DisplayField
    {
        private readonly string m_FieldName;
        private readonly int m_Width;

        public DisplayField(string fieldName, int width)
        {
            m_FieldName = fieldName;
            m_Width = width;
        }

        /// <summary>The field's name or reference name.</summary>
        public string FieldName { get { return m_FieldName; } }

        /// <summary>The column width in pixels.</summary>
        public int Width { get { return m_Width; } }
    }

    public class DisplayFieldCollection : IEnumerable
    {
        private readonly List<DisplayField> m_Items = new List<DisplayField>();

        public int Count { get { return m_Items.Count; } }

        public void Add(DisplayField field)
        {
            if (field == null) throw new ArgumentNullException("field");
            m_Items.Add(field);
        }

        public IEnumerator GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }
    }

    public class SortField
    {
        private readonly string m_FieldName;
        private readonly bool m_Ascending;

        public SortField(string fieldName, bool ascending)
        {
            m_FieldName = fieldName;
            m_Ascending = ascending;
        }

        public string FieldName { get { return m_FieldName; } }

        public bool Ascending { get { return m_Ascending; } }
    }

    /// <summary>Sort fields in order of precedence, found by field name ignoring case.</summary>
    public class SortFieldCollection : IEnumerable
    {
        private readonly List<SortField> m_Items = new List<SortField>();

        public SortField this[string fieldName]
        {
            get { return m_Items.Find(f => string.Equals(f.FieldName, fieldName, StringComparison.OrdinalIgnoreCase)); }
        }

        public void Add(SortField field)
        {
            if (field == null) throw new ArgumentNullException("field");
            m_Items.Add(field);
        }

        public void Clear()
        {
            m_Items.Clear();
        }

        public bool Contains(string fieldName)
        {
            return this[fieldName] != null;
        }

        public IEnumerator GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }
    }
}
