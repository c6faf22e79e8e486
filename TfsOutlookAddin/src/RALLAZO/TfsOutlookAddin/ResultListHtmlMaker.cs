/*
 * Renders a work item query result as an HTML table, using resource format strings for the markup.
 * GetHtml builds the document once: a title header, a header row of display fields, one row per
 * work item, and a total row, then caches it for later calls. The title, the column names and the
 * cell values are HTML-encoded.
 */
namespace RALLAZO.TfsOutlookAddin
{
    using Microsoft.TeamFoundation.WorkItemTracking.Client;
    using Microsoft.TeamFoundation.WorkItemTracking.Controls;
    using System;
    using System.Net;
    using System.Text;
    using System.Windows.Forms;

    internal class ResultListHtmlMaker
    {
        #region private fields

        /// <summary>
        /// Column order and widths for both the header row and every data row come from this list.
        /// </summary>
        private DisplayFieldCollection m_fieldList;
        /// <summary>
        /// May be null; then only the header row is written.
        /// </summary>
        private WorkItemCollection m_items;
        /// <summary>
        /// Stays null until the first GetHtml call and doubles as the flag that the HTML has been
        /// built.
        /// </summary>
        private StringBuilder m_builder;
        private string m_Title;

        #endregion

        #region c'tor

        public ResultListHtmlMaker(WorkItemCollection items, DisplayFieldCollection fieldList, string title)
        {
            m_items = items;
            m_fieldList = fieldList;
            m_Title = title;
        }

        #endregion

        #region public methods

        public string GetHtml()
        {
            // Later calls reuse the built text, so changing the inputs afterwards has no effect.
            if (m_builder == null)
            {
                m_builder = new StringBuilder();
                ProcessResultItems();
            }
            return m_builder.ToString();
        }

        #endregion

        #region private methods

        private void ProcessResultItems()
        {
            m_builder.AppendFormat(Resource.ExportOpenHeader, WebUtility.HtmlEncode(m_Title));
            m_builder.AppendLine(Resource.ExportOpen);
            m_builder.AppendLine(Resource.ExportOpenTable);

            PrintHeaderRow();

            // now the real data:
            if (m_items != null)
            {
                foreach (WorkItem workItem in m_items)
                {
                    this.ProcessResultItem(workItem);
                }
                // Written only when there are items, with the column count and the item count as
                // format arguments.
                m_builder.AppendFormat(Resource.ExportTotalRow, m_fieldList.Count, m_items.Count);
            }

            m_builder.AppendLine(Resource.ExportCloseTable);
            m_builder.AppendLine(Resource.ExportClose);
        }

        private void PrintHeaderRow()
        {
            int totalWidth = 0;
            foreach (DisplayField field in m_fieldList)
            {
                totalWidth += field.Width;
            }

            m_builder.AppendLine(Resource.ExportOpenRow);

            // the header:
            foreach (DisplayField field in m_fieldList)
            {
                // Integer percentage of the total width: widths 100, 200 and 100 give 25, 50 and
                // 25, while 1, 1 and 1 give 33 each, totalling 99.
                int iWidth = field.Width * 100 / totalWidth;
                m_builder.AppendFormat(Resource.ExportHeaderCell, iWidth, WebUtility.HtmlEncode(field.FieldName));
            }

            m_builder.AppendLine(Resource.ExportCloseRow);
        }

        private void ProcessResultItem(WorkItem workItem)
        {
            m_builder.AppendLine(Resource.ExportOpenRow);
            string strValue;
            Field field;
            foreach (DisplayField colField in m_fieldList)
            {
                strValue = string.Empty;

                // A column missing from the item, a null field, a null value or one that renders
                // as an empty string all give an empty cell.
                if (workItem.Fields.Contains(colField.FieldName))
                {
                    field = workItem.Fields[colField.FieldName];
                    if (field != null)
                    {
                        if (field.Value != null && field.Value.ToString().Length > 0)
                        {
                            strValue = field.Value.ToString();
                        }
                    }
                }
                m_builder.AppendFormat(Resource.ExportValueCell, WebUtility.HtmlEncode(strValue));
            }
            m_builder.AppendLine(Resource.ExportCloseRow);
        }

        #endregion
    }
}
