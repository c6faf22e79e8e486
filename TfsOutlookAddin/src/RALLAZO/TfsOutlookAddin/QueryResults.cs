/*
 * Shows work-item query results in a window built on a read-only result grid, and supports text
 * search, column sorting, refresh, mailing and printing. A window is opened only through the
 * static Show overloads. It is filled either by running a WIQL string through RefreshQuery or by
 * binding a WorkItemCollection that was already run. Search keeps two fields between calls, the
 * last text and the last matched cell, so that repeated F3 or Next presses step past the previous
 * hit. Mail and print both turn the bound collection and display fields into HTML through
 * ResultListHtmlMaker.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Controls;
using RALLAZO.Infrastructures;

namespace RALLAZO.TfsOutlookAddin
{
    public partial class QueryResults : Form
    {
        /// <summary>
        /// {0} is the grid's RowCount, so 12 rows give "Query Results: 12 results found." Every
        /// path that loads rows rewrites the info bar with this text.
        /// </summary>
        private const string INFO_FORMAT = "Query Results: {0} results found.";
        /// <summary>
        /// Compared case-insensitively with the next search text to tell a new search from a
        /// repeated one.
        /// </summary>
        private string m_lastSearchedString;
        /// <summary>
        /// The cell painted by HighlightMatchedCell, kept so ClearLastMatchedCell can restore its
        /// style and so a repeated search can step past it.
        /// </summary>
        private DataGridViewCell m_lastMatchedCell;
        /// <summary>
        /// The WIQL that RefreshQuery reruns. The collection path fills it too, so F5 works for
        /// both kinds of window.
        /// </summary>
        private string m_QueryString;
        private IOutlookActions m_OutlookHelper;

        private QueryResults(IOutlookActions outlookHelper)
        {
            InitializeComponent();
            // Kept for opening work items and for sending mail.
            m_OutlookHelper = outlookHelper;
        }

        private QueryResults(string wiql, IOutlookActions outlookHelper)
            : this(outlookHelper)
        {
            m_QueryString = wiql;
            // Runs the query at once, so building the window blocks until the rows are loaded.
            RefreshQuery();
            wiib.Text = string.Format(CultureInfo.InvariantCulture, INFO_FORMAT, wirg.RowCount);
        }

        private QueryResults(WorkItemCollection col, ResultOptions resultOptions, IOutlookActions outlookHelper)
            : this(outlookHelper)
        {
            // Taken from the collection so that a later refresh can rerun the same query.
            m_QueryString = col.Query.QueryString;
            if (resultOptions.DisplayFields == null || resultOptions.DisplayFields.Count == 0)
            {
                // With no display fields the grid stays unbound and the info bar keeps its
                // designer text.
                return;
            }

            wirg.ResultOptions = resultOptions;
            // Turned off so the grid builds columns only from ResultOptions before the collection
            // is assigned.
            wirg.AutoGenerateColumns = false;
            wirg.WorkItemCollection = col;
            wiib.Text = string.Format(CultureInfo.InvariantCulture, INFO_FORMAT, wirg.RowCount);
        }

        private static void Show(string wiql, IOutlookActions outlookHelper, string name)
        {
            QueryResults qr = new QueryResults(wiql, outlookHelper);

            if (!String.IsNullOrEmpty(name))
            {
                // A null or empty name leaves the title from the resources; otherwise the name is
                // formatted into Resource.TeamSystemQuery.
                qr.Text = string.Format(CultureInfo.InvariantCulture,
                    Resource.TeamSystemQuery, name);
            }
            qr.Show();
        }

        public static void Show(StoredQuery query, IOutlookActions outlookHelper)
        {
            // The @me and @project placeholders are replaced before the text reaches the store,
            // because the WIQL is run as plain text.
            string wiql = ConvertQueryStringParameters(query);
            Show(wiql, outlookHelper, query.Name);
        }

        public static void Show(WorkItemCollection col, ResultOptions resultOptions, IOutlookActions outlookHelper)
        {
            // No query is run here; the grid is bound directly to the collection the caller
            // already holds.
            QueryResults qr = new QueryResults(col, resultOptions, outlookHelper);
            qr.Show();
        }

        private void wirg_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // Index -1 is the column header row, so a double-click on a header opens nothing.
                if (e.RowIndex == -1)
                {
                    return;
                }

                int[] ids = wirg.GetSelectedIds();

                // A work item opens only when exactly one row is selected. The designer turns
                // MultiSelect off, so that is the normal case.
                if (ids.Length == 1)
                {
                    WorkItem workItem = null;
                    using (new WaitCursor())
                    {
                        workItem = Manager.GetWorkItem(ids[0]);
                    }

                    if (workItem != null)
                    {
                        WorkItemDialog.Show(workItem, m_OutlookHelper);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure from loading or opening the item is shown as the full exception text
                // rather than passed on.
                RtlAwareMessageBox.Show(ex.ToString());
            }
        }

        private static string ConvertQueryStringParameters(StoredQuery query)
        {
            string queryText = query.QueryText;
            // Replace @project and @me with their value
            string prq = string.Format(CultureInfo.InvariantCulture, "'{0}'", EscapeWiqlString(query.Project.Name));
            // Each value is wrapped in single quotes after escaping, so a project named Dev's
            // becomes 'Dev''s'.
            string me = string.Format(CultureInfo.InvariantCulture, "'{0}'", EscapeWiqlString(Manager.GetCurrentUserDisplayName(query.Project.Store)));
            // The whole query text is lowercased before each replacement, so placeholders match in
            // any case, such as @Me or @PROJECT.
            queryText = queryText.ToLower(CultureInfo.InvariantCulture).Replace("@me", me);
            queryText = queryText.ToLower(CultureInfo.InvariantCulture).Replace("@project", prq);

            return queryText;
        }

        private static string EscapeWiqlString(string value)
        {
            // Doubles single quotes, the WIQL escape inside string literals. A null value is
            // returned unchanged.
            return (value == null) ? value : value.Replace("'", "''");
        }

        private void wirg_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            string fieldName = wirg.Columns[e.ColumnIndex].Name;
            SortFieldCollection sortFieldCollection = wirg.ResultOptions.SortFields;
            WorkItemCollection workItemCollection = wirg.WorkItemCollection;
            SortType sortType = SortType.Ascending;

            // Clicking the column that already sorts ascending switches it to descending. Any
            // other click sorts the clicked column ascending.
            if (sortFieldCollection.Contains(fieldName))
            {
                sortType = (sortFieldCollection[fieldName].Ascending) ? SortType.Descending : SortType.Ascending;
            }

            // Both sort lists are emptied, so only the clicked column stays as a sort key.
            sortFieldCollection.Clear();
            workItemCollection.SortFields.Clear();
            sortFieldCollection.Add(new SortField(fieldName, (sortType == SortType.Ascending)));
            workItemCollection.SortFields.Add(fieldName, sortType);

            // A new ResultOptions is assigned and the collection is re-set so the grid takes up
            // the changed order before it is redrawn.
            wirg.ResultOptions = new ResultOptions(wirg.ResultOptions.DisplayFields, sortFieldCollection);
            workItemCollection.Resort();
            wirg.WorkItemCollection = workItemCollection;
            wirg.RefreshGrid(true, true, true);
        }

        private void wirg_KeyUp(object sender, KeyEventArgs e)
        {
            HandleKeyUp(e);
        }

        private void QueryResults_KeyUp(object sender, KeyEventArgs e)
        {
            HandleKeyUp(e);
        }

        /// <summary>
        /// Shared by the grid and the form, so the keys act the same wherever focus is. F5
        /// refreshes, F3 finds next, Shift+F3 finds previous, and Escape closes the window.
        /// </summary>
        private void HandleKeyUp(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F5)
            {
                RefreshQuery();
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.F3)
            {
                bool forward = (!e.Shift);
                FindString(mniSearchText.Text, forward);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }

        private void RefreshQuery()
        {
            try
            {
                // The finally block puts the default cursor back even if loading the WIQL throws.
                Cursor.Current = Cursors.WaitCursor;
                wirg.LoadFromWiql(Manager.GetWorkItemStore(), m_QueryString);
                wirg.Refresh();
                wiib.Text = string.Format(CultureInfo.InvariantCulture, INFO_FORMAT, wirg.RowCount);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void mniRefresh_Click(object sender, EventArgs e)
        {
            RefreshQuery();
        }

        private void mniSearchNext_Click(object sender, EventArgs e)
        {
            FindString(mniSearchText.Text, true);
        }

        private void mniSearchPrivious_Click(object sender, EventArgs e)
        {
            FindString(mniSearchText.Text, false);
        }

        private void mniSearchText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // The click handler ignores its arguments, so nulls are passed.
                mniSearchNext_Click(null, null);
            }
        }

        /// <summary>
        /// A new text is first checked across all cells, and a missing match is reported before
        /// anything moves. The scan then starts at the current cell, walks cells along each row and
        /// then rows in the chosen direction, and at either end asks whether to wrap around.
        /// Matching is a case-insensitive substring test on each cell value turned into a string.
        /// </summary>
        private void FindString(string text, bool searchingForward)
        {
            // Validate
            if (wirg == null || wirg.Rows.Count == 0 || String.IsNullOrEmpty(text))
                return;

            string stringToFind = text;
            int countRow = wirg.Rows.Count;
            int countCol = wirg.Columns.Count;
            DataGridViewCell cell = wirg.CurrentCell;
            int incrementValue = (searchingForward) ? 1 : -1;

            // The string may not exist at all; check if it exists
            bool foundMatch = false;
            // The full existence scan runs only when the text differs from the last search. A
            // repeated search skips it.
            if (String.IsNullOrEmpty(m_lastSearchedString) || !String.Equals(m_lastSearchedString, stringToFind, StringComparison.OrdinalIgnoreCase))
            {
                for (int rowItem = 0; rowItem < countRow && !foundMatch; rowItem++)
                {
                    DataGridViewRow row = wirg.Rows[rowItem];
                    for (int colItem = 0; colItem < countCol; colItem++)
                    {
                        DataGridViewCell cellItem = row.Cells[colItem];
                        string cellValue = Convert.ToString(cellItem.Value, CultureInfo.InvariantCulture);
                        if (cellValue.IndexOf(stringToFind, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            foundMatch = true;
                            break;
                        }
                    }
                }

                if (!foundMatch)
                {
                    ClearLastMatchedCell();
                    RtlAwareMessageBox.Show(this, Resource.MatchNotFound, this.Text,
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }

            // Set starting location to start search
            int startingRowIndex = cell.RowIndex;
            int startingColIndex = cell.ColumnIndex;

            // If this is not the first search for this text and if the last match position 
            // is same as starting position, then add increment value
            if (String.Equals(m_lastSearchedString, stringToFind, StringComparison.OrdinalIgnoreCase)
                && m_lastMatchedCell != null
                && cell.ColumnIndex == m_lastMatchedCell.ColumnIndex
                && cell.RowIndex == m_lastMatchedCell.RowIndex)
            {
                // When the current cell is the previous hit for the same text, the start moves one
                // column. For example, a hit at row 2, column 1 searched forward starts at column
                // 2, so F3 does not find the same cell again.
                startingColIndex += incrementValue;
            }

            // Remember last search text
            m_lastSearchedString = stringToFind;

            // Clear last match position
            ClearLastMatchedCell();

            // Loop from starting position
            bool isFirstTry = true;
            // isFirstTry lets the start cell be checked once. Reaching it again means every cell
            // was visited without a hit.
            int searchingRowIndex = startingRowIndex;
            int searchingColIndex = startingColIndex;
            foundMatch = false;
            while (true)
            {
                foundMatch = false;

                // Find in current row
                DataGridViewRow row = wirg.Rows[searchingRowIndex];
                while (searchingColIndex >= 0 && searchingColIndex < countCol)
                {
                    if (!isFirstTry && searchingRowIndex == startingRowIndex && searchingColIndex == startingColIndex)
                    {
                        // Iterate all cells
                        RtlAwareMessageBox.Show(this, Resource.MatchNotFound, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }

                    isFirstTry = false;
                    DataGridViewCell cellItem = row.Cells[searchingColIndex];
                    string cellValue = Convert.ToString(cellItem.Value, CultureInfo.InvariantCulture);
                    if (cellValue.IndexOf(stringToFind, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        foundMatch = true;
                        break;
                    }

                    searchingColIndex += incrementValue;
                }

                if (foundMatch)
                {
                    break;
                }
                else
                {
                    // Move to next row
                    searchingRowIndex += incrementValue;
                    // A new row starts at its first column going forward or its last column going
                    // back.
                    searchingColIndex = (searchingForward) ? 0 : countCol - 1;

                    if (!(searchingRowIndex >= 0 && searchingRowIndex < countRow))
                    {
                        // The two words fill the placeholders of Resource.FindWorkItems: "bottom"
                        // and "first" going forward, "top" and "last" going back.
                        string q = string.Format(CultureInfo.InvariantCulture, Resource.FindWorkItems,
                            (searchingForward) ? new string[] { "bottom", "first" }
                                                : new string[] { "top", "last" });
                        DialogResult result = RtlAwareMessageBox.Show(this, q, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (result != DialogResult.Yes)
                        {
                            return;
                        }

                        // After the user says Yes, the search wraps to the other end. Forward with
                        // 5 rows, passing row 4 restarts at row 0, column 0.
                        searchingRowIndex = (searchingForward) ? 0 : countRow - 1;
                        searchingColIndex = (searchingForward) ? 0 : countCol - 1;
                    }
                }
            }

            // Found a match cell
            HighlightMatchedCell(wirg.Rows[searchingRowIndex].Cells[searchingColIndex]);
            // Focus moves to the grid so the next F3 reaches HandleKeyUp through the grid's KeyUp.
            wirg.Focus();
        }

        private void ClearLastMatchedCell()
        {
            if (m_lastMatchedCell != null)
            {
                // Restores the grid's default colours, both normal and selected, so the old hit
                // looks like any other cell.
                m_lastMatchedCell.Style.BackColor = wirg.DefaultCellStyle.BackColor;
                m_lastMatchedCell.Style.ForeColor = wirg.DefaultCellStyle.ForeColor;
                m_lastMatchedCell.Style.SelectionBackColor = wirg.DefaultCellStyle.SelectionBackColor;
                m_lastMatchedCell.Style.SelectionForeColor = wirg.DefaultCellStyle.SelectionForeColor;
                m_lastMatchedCell = null;
            }
        }

        private void HighlightMatchedCell(DataGridViewCell cell)
        {
            if (cell != null)
            {
                m_lastMatchedCell = cell;
                // The selection colours are set to the same values as the normal ones, so the hit
                // stays marked inside the selected row.
                cell.Style.BackColor = System.Drawing.SystemColors.Control;
                cell.Style.ForeColor = System.Drawing.SystemColors.ControlText;
                cell.Style.SelectionBackColor = System.Drawing.SystemColors.Control;
                cell.Style.SelectionForeColor = System.Drawing.SystemColors.ControlText;

                int rowIndex = m_lastMatchedCell.RowIndex;
                wirg.CurrentCell = m_lastMatchedCell;
                wirg.ClearSelection();
                // The grid uses full-row selection, so the whole row is selected while the cell's
                // own colours mark the hit.
                wirg.Rows[rowIndex].Selected = true;
            }
        }

        private void mniSendByMail_Click(object sender, EventArgs e)
        {
            // The window title is used as the HTML heading and as the mail subject.
            ResultListHtmlMaker rlHtmlMaker = new ResultListHtmlMaker(wirg.WorkItemCollection, wirg.ResultOptions.DisplayFields, this.Text);
            string html = rlHtmlMaker.GetHtml();

            m_OutlookHelper.SendMail(this.Text, html);
        }

        private void mniPrint_Click(object sender, EventArgs e)
        {
            ResultListHtmlMaker rlHtmlMaker = new ResultListHtmlMaker(wirg.WorkItemCollection, wirg.ResultOptions.DisplayFields, this.Text);
            string html = rlHtmlMaker.GetHtml();

            // The browser is never shown on screen; it only loads the HTML so it can be printed.
            // It is released with the window.
            WebBrowser w = new WebBrowser();
            this.Disposed += delegate { w.Dispose(); };
            w.DocumentCompleted += webBrowser_DocumentCompleted;
            w.DocumentText = html;
        }

        /// <summary>
        /// Runs when the hidden browser finishes loading the HTML, and opens the print dialog only
        /// when the loaded document has content.
        /// </summary>
        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            WebBrowser w = sender as WebBrowser;
            if (w.DocumentText.Length > 0)
            {
                w.ShowPrintDialog();
            }
        }
    }
}
