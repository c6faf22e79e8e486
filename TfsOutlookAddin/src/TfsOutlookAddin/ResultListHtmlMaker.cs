/*
 * Builds an HTML report of a work item query result as a single string. It takes a work item
 * collection, the display fields that pick and order the columns, and an optional title. GetHtml
 * builds the text once into a StringBuilder and returns that cached text on later calls. The
 * output follows a fixed order: opening markup with the title, a header row of column names with
 * percentage widths, one row per work item, a total row, then the closing markup. Every title,
 * name and value is HTML-encoded before it is written.
 */
using System;
using System.Net;
using System.Text;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Controls;

namespace TfsOutlookAddin
{
    class ResultListHtmlMaker
    {
        private DisplayFieldCollection m_fieldList;
        private WorkItemCollection m_items;
        private StringBuilder m_builder;
        private string m_Title;

        public ResultListHtmlMaker(WorkItemCollection items, DisplayFieldCollection fieldList)
            : this(items, fieldList, string.Empty)
        { }

        public ResultListHtmlMaker(WorkItemCollection items, DisplayFieldCollection fieldList, string title)
        {
            m_items = items;
            m_fieldList = fieldList;
            m_Title = title;
        }

        public string GetHtml()
        {
            // m_builder doubles as the "already built" flag, so the result list is walked at most
            // once per instance.
            if (m_builder == null)
            {
                m_builder = new StringBuilder();
                ProcessResultItems();
            }
            return m_builder.ToString();
        }

        private void ProcessResultItems()
        {
            m_builder.AppendFormat(Resource.ExportOpenHeader, WebUtility.HtmlEncode(m_Title));
            m_builder.AppendLine(Resource.ExportOpen);
            m_builder.AppendLine(Resource.ExportOpenTable);
            PrintHeaderRow();

            // A null item collection still yields a valid table with only the header row, and no
            // total row is written.
            if (m_items != null)
            {
                foreach (WorkItem workItem in m_items)
                {
                    ProcessResultItem(workItem);
                }
                // The format string receives the column count as {0} and the item count as {1}.
                m_builder.AppendFormat(Resource.ExportTotalRow, m_fieldList.Count, m_items.Count);
            }
            m_builder.AppendLine(Resource.ExportCloseTable);
            m_builder.AppendLine(Resource.ExportClose);
        }

        private void PrintHeaderRow()
        {
            // Widths are summed first so each column gets its share of the total. For example,
            // widths 100, 200 and 100 give 25, 50 and 25; integer division truncates, so widths 1,
            // 1 and 1 give 33 each.
            int totalWidth = 0;
            foreach (DisplayField field in m_fieldList)
            {
                totalWidth += field.Width;
            }

            m_builder.AppendLine(Resource.ExportOpenRow);
            int columnWidth;
            foreach (DisplayField displayField in m_fieldList)
            {
                columnWidth = displayField.Width * 100 / totalWidth;
                m_builder.AppendFormat(Resource.ExportHeaderCell, columnWidth, WebUtility.HtmlEncode(displayField.FieldName));
            }
            m_builder.AppendLine(Resource.ExportCloseRow);
        }

        private void ProcessResultItem(WorkItem workItem)
        {
            m_builder.AppendLine(Resource.ExportOpenRow);
            string value;
            Field field;
            foreach (DisplayField displayField in m_fieldList)
            {
                // Resetting the value for every column writes an empty cell when a field is
                // missing, which keeps each row aligned with the header.
                value = string.Empty;
                //Retrieve the field using the display name.
                if (workItem.Fields.Contains(displayField.FieldName))
                {
                    // Pull the value from the work item field matching our display field
                    field = workItem.Fields[displayField.FieldName];
                    // A value whose text is empty is treated the same as a null value.
                    if (field != null && field.Value != null && field.Value.ToString().Length > 0)
                    {
                        value = field.Value.ToString();
                    }
                }
                m_builder.AppendFormat(Resource.ExportValueCell, WebUtility.HtmlEncode(value));
            }
            m_builder.AppendLine(Resource.ExportCloseRow);
        }
    }
}
