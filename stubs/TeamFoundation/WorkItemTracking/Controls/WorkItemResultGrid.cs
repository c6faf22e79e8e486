// Stand-in for Microsoft.TeamFoundation.WorkItemTracking.Controls.WorkItemResultGrid (see README):
// a plain DataGridView that shows a work item list, one row per item and one column per display
// field of its ResultOptions. LoadFromWiql runs a query on the stand-in's WorkItemStore and takes
// the query's select list and ORDER BY as the grid's options. All rows are filled at once, so the
// virtual mode and fill pause settings are kept but change nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.WorkItemTracking.Controls
{
    public class WorkItemResultGrid : DataGridView
    {
        private ResultOptions m_ResultOptions;
        private WorkItemCollection m_WorkItems;
        private bool m_BoldDirtyItems;
        private bool m_DisplayIsDirtyColumn;
        private int m_PauseBeforeFill;
        private Color m_SortBackcolor = Color.Empty;
        private Color m_SortForecolor = Color.Empty;
        private bool m_StretchLastColumn;
        private object m_ValueProvider;
        private bool m_VirtualMode;
        private bool m_VirtualThumbTracking;

        #region Properties

        /// <summary>The columns and sort order; setting it rebuilds the columns.</summary>
        public ResultOptions ResultOptions
        {
            get { return m_ResultOptions; }
            set
            {
                m_ResultOptions = value;
                FillColumns();
            }
        }

        /// <summary>The work items shown; setting it orders them by the options' sort and refills the rows.</summary>
        public WorkItemCollection WorkItemCollection
        {
            get { return m_WorkItems; }
            set
            {
                m_WorkItems = value;
                if (value != null) SortItems(value);
                FillRows();
            }
        }

        /// <summary>Shows items with unsaved changes in bold.</summary>
        public bool BoldDirtyItems
        {
            get { return m_BoldDirtyItems; }
            set { m_BoldDirtyItems = value; }
        }

        /// <summary>Kept for the designer; the stand-in shows no dirty column.</summary>
        public bool DisplayIsDirtyColumn
        {
            get { return m_DisplayIsDirtyColumn; }
            set { m_DisplayIsDirtyColumn = value; }
        }

        /// <summary>Kept for the designer; the stand-in fills at once.</summary>
        public int PauseBeforeFill
        {
            get { return m_PauseBeforeFill; }
            set { m_PauseBeforeFill = value; }
        }

        /// <summary>Back colour of the sorted column's cells.</summary>
        public Color SortBackcolor
        {
            get { return m_SortBackcolor; }
            set { m_SortBackcolor = value; }
        }

        /// <summary>Fore colour of the sorted column's cells.</summary>
        public Color SortForecolor
        {
            get { return m_SortForecolor; }
            set { m_SortForecolor = value; }
        }

        /// <summary>Lets the last column fill the rest of the grid's width.</summary>
        public bool StretchLastColumn
        {
            get { return m_StretchLastColumn; }
            set { m_StretchLastColumn = value; }
        }

        /// <summary>Kept for the designer; values come from the work items' fields.</summary>
        public object ValueProvider
        {
            get { return m_ValueProvider; }
            set { m_ValueProvider = value; }
        }

        /// <summary>Kept for the designer; the rows are real rows.</summary>
        public new bool VirtualMode
        {
            get { return m_VirtualMode; }
            set { m_VirtualMode = value; }
        }

        /// <summary>Kept for the designer.</summary>
        public bool VirtualThumbTracking
        {
            get { return m_VirtualThumbTracking; }
            set { m_VirtualThumbTracking = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs the query on the store and shows its items. The columns are the query's select list
        /// (widths of columns already shown are kept). A sort the grid already has is applied to the
        /// new items; otherwise the query's ORDER BY is the sort.
        /// </summary>
        public void LoadFromWiql(WorkItemStore store, string wiql)
        {
            if (store == null) throw new ArgumentNullException("store");
            WorkItemCollection items = store.Query(wiql);

            Dictionary<string, int> widths = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (DataGridViewColumn column in Columns)
                widths[column.Name] = column.Width;
            DisplayFieldCollection displayFields = new DisplayFieldCollection();
            foreach (FieldDefinition field in items.DisplayFields)
            {
                int width;
                if (!widths.TryGetValue(field.Name, out width)) width = DefaultWidth(field);
                displayFields.Add(new DisplayField(field.Name, width));
            }

            SortFieldCollection sortFields = new SortFieldCollection();
            if (SortItems(items))
            {
                foreach (SortField sort in m_ResultOptions.SortFields)
                    sortFields.Add(sort);
            }
            else
            {
                foreach (KeyValuePair<string, SortType> sort in items.SortFields.Fields)
                    sortFields.Add(new SortField(DisplayName(items, sort.Key), sort.Value == SortType.Ascending));
            }

            m_ResultOptions = new ResultOptions(displayFields, sortFields);
            // The items are sorted already; FillColumns fills their rows.
            m_WorkItems = items;
            FillColumns();
        }

        /// <summary>The ids of the items of the selected rows.</summary>
        public int[] GetSelectedIds()
        {
            List<int> ids = new List<int>();
            foreach (DataGridViewRow row in Rows)
            {
                WorkItem item = row.Tag as WorkItem;
                if (row.Selected && item != null) ids.Add(item.Id);
            }
            return ids.ToArray();
        }

        /// <summary>Rebuilds the columns and refills the rows as asked; the sort marks always follow the options.</summary>
        public void RefreshGrid(bool columns, bool rows, bool sortMarks)
        {
            if (columns) FillColumns();
            if (rows) FillRows();
            if (sortMarks || columns) ShowSort();
            Invalidate();
        }

        #endregion

        #region Stand-in internals

        private static int DefaultWidth(FieldDefinition field)
        {
            if (string.Equals(field.ReferenceName, "System.Title", StringComparison.OrdinalIgnoreCase)) return 350;
            switch (field.FieldType)
            {
                case FieldType.Integer: return 50;
                case FieldType.DateTime: return 120;
                default: return 100;
            }
        }

        /// <summary>Orders the items by the options' sort fields; false when the options have none.</summary>
        private bool SortItems(WorkItemCollection items)
        {
            if (m_ResultOptions == null || !m_ResultOptions.SortFields.GetEnumerator().MoveNext()) return false;
            items.SortFields.Clear();
            foreach (SortField sort in m_ResultOptions.SortFields)
                items.SortFields.Add(sort.FieldName, sort.Ascending ? SortType.Ascending : SortType.Descending);
            items.Resort();
            return true;
        }

        /// <summary>The name of the select list's field a sort field names, else the name as given.</summary>
        private static string DisplayName(WorkItemCollection items, string field)
        {
            foreach (FieldDefinition definition in items.DisplayFields)
            {
                if (string.Equals(definition.ReferenceName, field, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(definition.Name, field, StringComparison.OrdinalIgnoreCase))
                    return definition.Name;
            }
            return field;
        }

        private void FillColumns()
        {
            Rows.Clear();
            Columns.Clear();
            if (m_ResultOptions == null) return;
            DataGridViewColumn last = null;
            foreach (DisplayField field in m_ResultOptions.DisplayFields)
            {
                DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
                column.Name = field.FieldName;
                column.HeaderText = field.FieldName;
                column.Width = Math.Max(field.Width, 5);
                column.SortMode = DataGridViewColumnSortMode.Programmatic;
                Columns.Add(column);
                last = column;
            }
            if (m_StretchLastColumn && last != null) last.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            ShowSort();
            if (m_WorkItems != null) FillRows();
        }

        private void FillRows()
        {
            Rows.Clear();
            if (m_WorkItems == null || Columns.Count == 0) return;
            foreach (WorkItem item in m_WorkItems)
            {
                object[] values = new object[Columns.Count];
                for (int i = 0; i < Columns.Count; i++)
                {
                    string name = Columns[i].Name;
                    values[i] = item.Fields.Contains(name) ? item.Fields[name].Value : null;
                }
                int index = Rows.Add(values);
                Rows[index].Tag = item;
                if (m_BoldDirtyItems && item.IsDirty)
                    Rows[index].DefaultCellStyle.Font = new Font(Font, FontStyle.Bold);
            }
        }

        private void ShowSort()
        {
            foreach (DataGridViewColumn column in Columns)
            {
                SortField sort = m_ResultOptions == null ? null : m_ResultOptions.SortFields[column.Name];
                column.HeaderCell.SortGlyphDirection = sort == null ? SortOrder.None : (sort.Ascending ? SortOrder.Ascending : SortOrder.Descending);
                column.DefaultCellStyle.BackColor = sort == null ? Color.Empty : m_SortBackcolor;
                column.DefaultCellStyle.ForeColor = sort == null ? Color.Empty : m_SortForecolor;
            }
        }

        #endregion
    }
}
