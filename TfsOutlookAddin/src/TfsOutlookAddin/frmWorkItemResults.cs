/*
 * Runs a stored work item query and shows the results in a grid below an information bar and a
 * menu strip. The constructor replaces @me and @project in the query text once, and every later
 * refresh reruns that rewritten text against the current project's store. Clicking a column header
 * re-sorts the loaded collection on that one column. A case-insensitive text search walks the grid
 * cell by cell, can wrap at either end after asking, and remembers its last match so repeated
 * searches move past it. The current results can also be turned into HTML for a new Outlook mail
 * or for printing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Controls;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation;
using Application = Microsoft.Office.Tools.Outlook.Application;
using DataGridViewAutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode;
using DataGridViewAutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode;
using DataGridViewCellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle;
using DataGridViewCellEventHandler = System.Windows.Forms.DataGridViewCellEventHandler;
using DataGridViewCellStyle = System.Windows.Forms.DataGridViewCellStyle;
using DataGridViewColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode;
using DataGridViewContentAlignment = System.Windows.Forms.DataGridViewContentAlignment;
using DataGridViewEditMode = System.Windows.Forms.DataGridViewEditMode;
using DataGridViewHeaderBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle;
using DataGridViewRowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode;
using DataGridViewSelectionMode = System.Windows.Forms.DataGridViewSelectionMode;
using DataGridViewTriState = System.Windows.Forms.DataGridViewTriState;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using WebBrowser = System.Windows.Forms.WebBrowser;

namespace TfsOutlookAddin
{
	public class frmWorkItemResults : Form
	{
		/// <summary>
		/// Filled with the grid's row count after each load.
		/// </summary>
		const string INFO_FORMAT = "Query Results: {0} results found.";

		#region Component Designer generated code

		private WorkItemResultGrid m_wirg;
		private WorkItemInformationBar m_wiib;

		#endregion

		#region Constructor

		/// <summary>
		/// Search state kept between calls: the last term in lowercase and the cell it last
		/// highlighted.
		/// </summary>
		private string m_lastSearchedString;
		private DataGridViewCell m_lastMatchedCell;

		/// <summary>
		/// The options manager is stored before anything else because RefreshQuery reads its
		/// CurrProject. The query text must be rewritten before RefreshQuery runs.
		/// </summary>
		public frmWorkItemResults(StoredQuery query, OptionsManager optManager, Application application)
		{
			m_optionManager = optManager;
			m_Application = application;
			
			this.InitializeComponent();

			m_QueryString = ConvertQueryStringParameters(query);

			this.SuspendLayout();

			// The grid and bar added to the form are created here, overwriting the fields
			// InitializeComponent assigned.
			m_wirg = new WorkItemResultGrid();
			m_wirg.SuspendLayout();
			m_wirg.Size = new Size(700, 400);
			m_wirg.Dock = DockStyle.Fill;
			m_wirg.Name = "m_wirg";
			m_wirg.StretchLastColumn = true;
			m_wirg.MultiSelect = false;
			m_wirg.ColumnHeaderMouseClick += m_wirg_ColumnHeaderMouseClick;
			m_wirg.CellDoubleClick += new DataGridViewCellEventHandler(m_wirg_CellDoubleClick);
		
			m_wirg.KeyUp += m_wirg_KeyUp;
		
			m_wiib = new WorkItemInformationBar();
			m_wiib.Dock = DockStyle.Top;
			m_wiib.Name = "m_wiib";

			// 700 + 100 = 800 wide and 400 + 60 + 25 + 100 = 585 high; the same size becomes the
			// minimum, so the form cannot shrink below its opening size.
			this.Width = m_wirg.Width + 100;
			this.Height = m_wirg.Height + 60 + 25 + 100;
			this.MinimumSize = new Size(Width, Height);

			this.Controls.Add(m_wiib);
			this.Controls.Add(m_wirg);
			// Docking is laid out from the back of the z-order, so the Fill grid must be in front
			// to take only the space left by the top-docked bar and menu.
			m_wirg.BringToFront(); // necessary to make docking work correctly.

			m_wirg.ResumeLayout();
			this.ResumeLayout(false);

			RefreshQuery();
			m_wiib.Text = string.Format(INFO_FORMAT, m_wirg.RowCount);
			this.Text = "TeamSystem Query - \"" + query.Name + "\"";
		}

		private void m_wirg_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
		{
		}
		

		/// <summary>
		/// Header double-clicks arrive with row index -1 and are ignored. A work item form opens
		/// only when exactly one id is selected, and any failure is shown as a message rather than
		/// thrown.
		/// </summary>
		private void m_wirg_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
			try
			{
				if (e.RowIndex == -1)
					return;

				Cursor.Current = Cursors.WaitCursor;
				int[] selectedIds = m_wirg.GetSelectedIds();
				if (selectedIds.Length == 1)
				{
					WorkItem workItem = TFSHelper.GetWorkItem(m_optionManager.CurrProject, selectedIds[0]);
					if (workItem != null)
					{
						frmWorkItemNew wiDetails = new frmWorkItemNew(workItem, m_optionManager, m_Application);

						Cursor.Current = Cursors.Default;

						wiDetails.Show();
					}
				}
			}
			catch(System.Exception exc)
			{
				MessageBox.Show(exc.ToString());
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}
		#endregion

		/// <summary>
		/// Rewrites the stored query's macros into quoted literals, for example a project named
		/// Bob's becomes 'Bob''s'.
		/// </summary>
		private string ConvertQueryStringParameters(StoredQuery query)
		{
			string result = query.QueryText;
			// A single quote in a name is doubled, the WIQL escape inside a quoted literal.
			string projectName = string.Format("'{0}'", query.Project.Name.Replace("'", "''"));
			string currentUser = string.Format("'{0}'", TFSHelper.GetCurrentUserDisplayName(query.Project.Store).Replace("'", "''"));

			// Lowercasing before each Replace lets @Me or @ME match too. Because the next line
			// lowercases again, the returned text keeps the project name's case but has the user
			// name in lowercase.
			result = result.ToLower().Replace("@me", currentUser);
			result = result.ToLower().Replace("@project", projectName);

			return result;
		}

		/// <summary>
		/// Sorts by the clicked column only. A column already in the sort list flips direction, and
		/// any other column starts ascending. Example: a first click on Title sorts ascending, and
		/// a second click sorts descending.
		/// </summary>
		private void m_wirg_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
				{
			string columnName = m_wirg.Columns[e.ColumnIndex].Name;
			SortFieldCollection sorting = m_wirg.ResultOptions.SortFields;
			WorkItemCollection workItemCollection = m_wirg.WorkItemCollection;
			SortType startSort = SortType.Ascending;

			// first, check the ResultOptions.SortOrder and invert it, if already set.
			if (sorting.Contains(columnName))
						{
				startSort = sorting[columnName].Ascending ? SortType.Descending : SortType.Ascending;
				}

			// Both sort lists are cleared so that exactly one field remains. The grid's options
			// and the collection are kept in agreement.
			sorting.Clear();
			workItemCollection.SortFields.Clear();

			// now set the new sort fields
			sorting.Add(new Microsoft.TeamFoundation.WorkItemTracking.Controls.SortField(columnName, startSort == SortType.Ascending));
			workItemCollection.SortFields.Add(columnName, startSort);

			// A new ResultOptions is built and assigned instead of only changing the existing one.
			ResultOptions newResultOptions = new ResultOptions(m_wirg.ResultOptions.DisplayFields, sorting);
			m_wirg.ResultOptions = newResultOptions;

			workItemCollection.Resort();

			// update the grid.
			m_wirg.WorkItemCollection = workItemCollection;
			m_wirg.RefreshGrid(true, true, true);
			}

		
		/// <summary>
		/// The grid and the form both send key releases here, so the shortcuts work whichever has
		/// focus.
		/// </summary>
		private void m_wirg_KeyUp(object sender, KeyEventArgs e)
			{
			HandleKeyUp(e);
			}

		private void frmWorkItemResults_KeyUp(object sender, KeyEventArgs e)
			{
			HandleKeyUp(e);
		}

		/// <summary>
		/// F5 reloads, F3 finds the next match, Shift+F3 finds the previous one, and Escape closes
		/// the form.
		/// </summary>
		private void HandleKeyUp(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.F5)
			{
				RefreshQuery();
				e.Handled = true;
				return;
			}
			if (e.KeyCode == Keys.F3)
			{
				if (e.Shift)
				{
					FindString(mniSearchText.Text, false);
				}
				else
				{
					FindString(mniSearchText.Text, true);
				}
				e.Handled = true;
				return;
			}
			if (e.KeyCode == Keys.Escape)
			{
				Close();
			}
		}

		
		/// <summary>
		/// Reruns the rewritten query and updates the row count in the bar. Errors are not caught
		/// here, but the cursor is restored in every case.
		/// </summary>
		private void RefreshQuery()
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				m_wirg.LoadFromWiql(TFSHelper.GetWorkItemStore(m_optionManager.CurrProject), m_QueryString);
				
				m_wirg.Refresh();
				m_wiib.Text = string.Format(INFO_FORMAT, m_wirg.RowCount);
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

		#region Search

		private void mniSearchNext_Click(object sender, EventArgs e)
		{
			FindString(mniSearchText.Text, true);
		}

		private void mniSearchPrivious_Click(object sender, EventArgs e)
		{
			FindString(mniSearchText.Text, false);
		}

		/// <summary>
		/// Enter in the search box acts as Find next; the null arguments are never read.
		/// </summary>
		private void mniSearchText_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				mniSearchNext_Click(null, null);
			}
		}

		/// <summary>
		/// Searches cell values as lowercase text. It starts at the current cell and moves column
		/// by column, then on to the next or previous row.
		/// </summary>
		private void FindString(string text, bool searchingForward)
		{
			// Does nothing when there are no rows or no text.
			if (m_wirg == null || m_wirg.Rows.Count == 0 || string.IsNullOrEmpty(text))
				return;

			string searchingString = text.ToLowerInvariant();
			int rowsCount = m_wirg.Rows.Count;
			int columnsCount = m_wirg.Columns.Count;

			DataGridViewCell currentCell = m_wirg.CurrentCell;
			int step = searchingForward ? 1 : -1;

			bool searchIsPositive = false;
			// For a new term, the whole grid is scanned first so that a term with no match is
			// reported without moving anything. The inner break only leaves the column loop; the
			// row condition then ends the outer loop.
			if (string.IsNullOrEmpty(m_lastSearchedString) || !m_lastSearchedString.Equals(searchingString, StringComparison.OrdinalIgnoreCase))
			{
				for (int rowIndex = 0; rowIndex < rowsCount & !searchIsPositive; rowIndex++)
				{
					for(int columnIndex =0;columnIndex < columnsCount;columnIndex++)
				{
						DataGridViewCell cell = m_wirg.Rows[rowIndex].Cells[columnIndex];
						string cellValue = Convert.ToString(cell.Value).ToLowerInvariant();
						if (cellValue.Contains(searchingString))
						{
						searchIsPositive = true;
							break;
						}
					}
				}

				if (!searchIsPositive)
				{
					ClearLastMatchedCell ();
					MessageBox.Show("Find in work items\n\rA match is not found.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					return;
				}
			}

			// When the term is unchanged and the current cell is still the last match, the search
			// starts one step past it. Example: a last match at row 3, column 2, searched forward,
			// starts at column 3.
			int startRowIndex = currentCell.RowIndex;
			int startColumnIndex = currentCell.ColumnIndex;
			if (
				m_lastSearchedString != null &&
				m_lastSearchedString.Equals(searchingString, StringComparison.OrdinalIgnoreCase) &&
				m_lastMatchedCell != null &&
				currentCell.ColumnIndex == m_lastMatchedCell.ColumnIndex &&
				currentCell.RowIndex == m_lastMatchedCell.RowIndex
				)
				startColumnIndex +=step;

			m_lastSearchedString = searchingString;

			//Clear highlighting for last cell 
			ClearLastMatchedCell();

			int indexRow = startRowIndex;
			int indexColumn = startColumnIndex;
			// Lets the starting cell itself be checked once before reaching it again counts as a
			// full circle.
			bool isBeginOfSearch = true;

			while (true)
			{
				searchIsPositive = false;

				while (indexColumn >= 0 && indexColumn < columnsCount)
				{
					//If search reach the begin of search then stop search
					if(!isBeginOfSearch && indexRow ==startRowIndex && indexColumn == startColumnIndex)
					{
						MessageBox.Show("Find in work items\n\rA match is not found.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						return;
					}
					else
						isBeginOfSearch = false;

					DataGridViewCell cell = m_wirg.Rows[indexRow].Cells[indexColumn];
					string cellValue = Convert.ToString(cell.Value).ToLowerInvariant();
					if (cellValue.Contains(searchingString))
					{
						searchIsPositive = true;
						break;
					}
					indexColumn += step;
				}

				if (searchIsPositive)
					break;
				else
				{
					// After a row is exhausted, the search moves to the next row in the search
					// direction and starts at its first column (forward) or last column
					// (backward).
					indexRow += step;
					indexColumn = searchingForward ? 0 : columnsCount -1;

					// Leaving the grid asks whether to wrap. Forward, the message reads "reached
					// the bottom", restart from the "first"; backward, it reads "top" and "last".
					// The search continues only on Yes.
					if (indexRow < 0 || indexRow >= rowsCount)
					{
						string message = string.Format("Find in Work Items\n\rThe search has reached the {0} of the list.\n\rRestart search from the {1} work item",
						                               searchingForward ? new string[] {"bottom", "first"} : new string[] {"top", "last"});

						DialogResult restartSearch = MessageBox.Show(message,
						                                             this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

						if(restartSearch != DialogResult.Yes)
							return;

						indexRow = (searchingForward) ? 0 : rowsCount - 1;
						indexColumn = searchingForward ? 0 : columnsCount - 1;
					}
					
				}
			}

			HighlightMatchedCell(m_wirg.Rows[indexRow].Cells[indexColumn]);
			this.m_wirg.Focus();
		}

		/// <summary>
		/// Restores the four colours to the grid defaults and forgets the cell, so only one cell is
		/// highlighted at a time.
		/// </summary>
		private void ClearLastMatchedCell()
		{
			if(m_lastMatchedCell != null)
			{
			m_lastMatchedCell.Style.BackColor = m_wirg.DefaultCellStyle.BackColor;
				m_lastMatchedCell.Style.ForeColor = m_wirg.DefaultCellStyle.ForeColor;
				m_lastMatchedCell.Style.SelectionBackColor = m_wirg.DefaultCellStyle.SelectionBackColor;
				m_lastMatchedCell.Style.SelectionForeColor = m_wirg.DefaultCellStyle.SelectionForeColor;
				m_lastMatchedCell = null;
			}
			}

		/// <summary>
		/// The selection colours are overridden too, so the highlight stays visible inside the
		/// selected row. The match becomes the current cell, and only its row is selected.
		/// </summary>
		private void HighlightMatchedCell(DataGridViewCell cell)
		{
			if(cell != null)
			{
			m_lastMatchedCell = cell;
				cell.Style.BackColor = SystemColors.Control;
				cell.Style.ForeColor = SystemColors.ControlText;
				cell.Style.SelectionBackColor = SystemColors.Control;
				cell.Style.SelectionForeColor = SystemColors.ControlText;	

				//For change focus into work item grid
				int currentRow = m_lastMatchedCell.RowIndex;
				m_wirg.CurrentCell = m_lastMatchedCell;
				m_wirg.ClearSelection();
				m_wirg.Rows[currentRow].Selected = true;

		}
		}
		#endregion

		/// <summary>
		/// Builds HTML from the loaded items and shown columns, with the window title as both
		/// heading and subject. Display(false) opens the mail without blocking.
		/// </summary>
		private void mniSendByMail_Click(object sender, EventArgs e)
		{
			ResultListHtmlMaker maker = new ResultListHtmlMaker(m_wirg.WorkItemCollection , m_wirg.ResultOptions.DisplayFields, this.Text);
			string documentText = maker.GetHtml();

			Microsoft.Office.Interop.Outlook.MailItem mailItem =( Microsoft.Office.Interop.Outlook.MailItem)m_Application.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
			mailItem.Subject = this.Text;
			mailItem.BodyFormat = OlBodyFormat.olFormatHTML;
			mailItem.HTMLBody = documentText;

			mailItem.Display(false);
		}

		/// <summary>
		/// The browser is never added to the form. It only loads the HTML, and printing waits for
		/// DocumentCompleted.
		/// </summary>
		private void mniPrint_Click(object sender, EventArgs e)
		{
			ResultListHtmlMaker maker = new ResultListHtmlMaker(m_wirg.WorkItemCollection, m_wirg.ResultOptions.DisplayFields, this.Text);
			string documentText = maker.GetHtml();

			// The browser is released with the window.
			WebBrowser webBrowser = new WebBrowser();
			this.Disposed += delegate { webBrowser.Dispose(); };
			webBrowser.DocumentCompleted += webBrowser_DocumentCompleted;
			webBrowser.DocumentText = documentText;
		}

		void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			// The print dialog is shown only when the loaded document has text.
			if(((WebBrowser)sender).DocumentText.Length >0)
			{
				((WebBrowser)sender).ShowPrintDialog();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
			this.m_wirg = new WorkItemResultGrid();
			this.m_wiib = new WorkItemInformationBar();
			this.mainToolStrip = new MenuStrip();
			this.mniSearchText = new ToolStripComboBox();
			this.mniSearchPrivious = new ToolStripMenuItem();
			this.mniSearchNext = new ToolStripMenuItem();
			this.mniRefresh = new ToolStripMenuItem();
			this.mniSendByMail = new ToolStripMenuItem();
			this.mniPrint = new ToolStripMenuItem();
			((ISupportInitialize)(this.m_wirg)).BeginInit();
			this.mainToolStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_wirg
			// 
			this.m_wirg.AllowUserToAddRows = false;
			this.m_wirg.AllowUserToDeleteRows = false;
			this.m_wirg.AllowUserToResizeRows = false;
			this.m_wirg.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) |
			                                       AnchorStyles.Left) |
			                                      AnchorStyles.Right)));
			this.m_wirg.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			this.m_wirg.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.DisplayedCells;
			this.m_wirg.BackgroundColor = SystemColors.Window;
			this.m_wirg.BoldDirtyItems = false;
			this.m_wirg.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
			this.m_wirg.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Custom;
			dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle1.BackColor = SystemColors.Control;
			dataGridViewCellStyle1.ForeColor = SystemColors.WindowText;
			dataGridViewCellStyle1.SelectionBackColor = SystemColors.Highlight;
			dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
			dataGridViewCellStyle1.WrapMode = DataGridViewTriState.False;
			this.m_wirg.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
			this.m_wirg.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.m_wirg.DisplayIsDirtyColumn = false;
			this.m_wirg.EditMode = DataGridViewEditMode.EditProgrammatically;
			this.m_wirg.GridColor = SystemColors.ButtonFace;
			this.m_wirg.Location = new Point(0, 0);
			this.m_wirg.MultiSelect = false;
			this.m_wirg.Name = "m_wirg";
			this.m_wirg.PauseBeforeFill = 500;
			this.m_wirg.ReadOnly = true;
			this.m_wirg.ResultOptions = null;
			this.m_wirg.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Custom;
			this.m_wirg.RowHeadersVisible = false;
			this.m_wirg.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this.m_wirg.RowTemplate.Resizable = DataGridViewTriState.False;
			this.m_wirg.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.m_wirg.Size = new Size(700, 400);
			this.m_wirg.SortBackcolor = Color.White;
			this.m_wirg.SortForecolor = Color.Black;
			this.m_wirg.StretchLastColumn = false;
			this.m_wirg.TabIndex = 0;
			this.m_wirg.ValueProvider = null;
			this.m_wirg.VirtualMode = true;
			this.m_wirg.VirtualThumbTracking = false;
			this.m_wirg.WorkItemCollection = null;
			this.m_wirg.CellDoubleClick += this.m_wirg_CellDoubleClick;
			// 
			// m_wiib
			// 
			this.m_wiib.AutoGrowMaxHeight = 0;
			this.m_wiib.BorderColor = SystemColors.ControlDark;
			this.m_wiib.BorderPadding = new Padding(0);
			this.m_wiib.BorderSides = Microsoft.TeamFoundation.Client.BorderPanel.Sides.All;
			this.m_wiib.BorderStyle = ButtonBorderStyle.Solid;
			this.m_wiib.Dock = DockStyle.Top;
			this.m_wiib.Icon = InformationBar.IconType.Info;
			this.m_wiib.InnerColor = SystemColors.Info;
			this.m_wiib.Location = new Point(0, 0);
			this.m_wiib.MinimumSize = new Size(100, 23);
			this.m_wiib.Name = "m_wiib";
			this.m_wiib.Padding = new Padding(1);
			this.m_wiib.ProgressBarValue = 0;
			this.m_wiib.Size = new Size(700, 23);
			this.m_wiib.TabIndex = 0;
			this.m_wiib.UseInnerColor = true;
			this.m_wiib.WrapText = true;
			// 
			// mainToolStrip
			// 
			this.mainToolStrip.Items.AddRange(new ToolStripItem[] {
			                                                      	this.mniSearchText,
			                                                      	this.mniSearchPrivious,
			                                                      	this.mniSearchNext,
			                                                      	this.mniRefresh,
			                                                      	this.mniSendByMail,
			                                                      	this.mniPrint
			                                                      });
			this.mainToolStrip.Location = new Point(0, 0);
			this.mainToolStrip.Name = "mainToolStrip";
			this.mainToolStrip.Size = new Size(692, 25);
			this.mainToolStrip.TabIndex = 0;
			this.mainToolStrip.Text = "menuStrip1";
			// 
			// mniSearchText
			// 
			this.mniSearchText.AutoCompleteMode = AutoCompleteMode.Append;
			this.mniSearchText.AutoCompleteSource = AutoCompleteSource.ListItems;
			this.mniSearchText.Name = "mniSearchText";
			this.mniSearchText.Size = new Size(100, 21);
			this.mniSearchText.Text = "<Search>";
			this.mniSearchText.ToolTipText = "Find in work items";
			this.mniSearchText.KeyDown += this.mniSearchText_KeyDown;
			// 
			// mniSearchPrivious
			// 
			this.mniSearchPrivious.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.mniSearchPrivious.Image = Resource.SearchPrivious;
			this.mniSearchPrivious.ImageTransparentColor = Color.Fuchsia;
			this.mniSearchPrivious.Name = "mniSearchPrivious";
			this.mniSearchPrivious.Size = new Size(28, 21);
			this.mniSearchPrivious.ToolTipText = "Find privious";
			this.mniSearchPrivious.Click += this.mniSearchPrivious_Click;
			// 
			// mniSearchNext
			// 
			this.mniSearchNext.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.mniSearchNext.Image = Resource.SearchNext;
			this.mniSearchNext.ImageTransparentColor = Color.Fuchsia;
			this.mniSearchNext.Name = "mniSearchNext";
			this.mniSearchNext.Size = new Size(28, 21);
			this.mniSearchNext.ToolTipText = "Find next";
			this.mniSearchNext.Click += this.mniSearchNext_Click;
			// 
			// mniRefresh
			// 
			this.mniRefresh.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.mniRefresh.Image = Resource.Refresh;
			this.mniRefresh.ImageTransparentColor = Color.Fuchsia;
			this.mniRefresh.Name = "mniRefresh";
			this.mniRefresh.Size = new Size(28, 21);
			this.mniRefresh.Click += this.mniRefresh_Click;
			// 
			// mniSendByMail
			// 
			this.mniSendByMail.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.mniSendByMail.Image = Resource.NewMess;
			this.mniSendByMail.ImageTransparentColor = Color.Fuchsia;
			this.mniSendByMail.Name = "mniSendByMail";
			this.mniSendByMail.Size = new Size(28, 21);
			this.mniSendByMail.Text = "Send by mail";
			this.mniSendByMail.Click += this.mniSendByMail_Click;
			// 
			// mniPrint
			// 
			this.mniPrint.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.mniPrint.Image = Resource.Print;
			this.mniPrint.ImageTransparentColor = Color.Fuchsia;
			this.mniPrint.Name = "mniPrint";
			this.mniPrint.Size = new Size(28, 21);
			this.mniPrint.Text = "Print";
			this.mniPrint.Click += this.mniPrint_Click;
			// 
			// frmWorkItemResults
			// 
			this.AutoScaleDimensions = new SizeF(6F, 14F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(692, 402);
			this.Controls.Add(this.mainToolStrip);
			this.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(177)));
			this.MainMenuStrip = this.mainToolStrip;
			this.Name = "frmWorkItemResults";
			this.Text = "frmWorkItemResults";
			this.KeyUp += this.frmWorkItemResults_KeyUp;
			((ISupportInitialize)(this.m_wirg)).EndInit();
			this.mainToolStrip.ResumeLayout(false);
			this.mainToolStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
		private System.ComponentModel.IContainer components;
		private MenuStrip mainToolStrip;
		private ToolStripMenuItem mniSearchPrivious;
		private ToolStripMenuItem mniSearchNext;
		private ToolStripMenuItem mniRefresh;
		private ToolStripComboBox mniSearchText;

		/// <summary>
		/// The rewritten query text, reused by every refresh.
		/// </summary>
		private string m_QueryString;
		/// <summary>
		/// Its CurrProject selects the store for loading results and opening work items.
		/// </summary>
		private OptionsManager m_optionManager;
		private Application m_Application;
		private ToolStripMenuItem mniSendByMail;
		private ToolStripMenuItem mniPrint;
	}
}
