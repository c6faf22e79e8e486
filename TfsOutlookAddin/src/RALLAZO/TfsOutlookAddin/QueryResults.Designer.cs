namespace RALLAZO.TfsOutlookAddin
{
    partial class QueryResults
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed;
        /// otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QueryResults));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.mainToolStrip = new System.Windows.Forms.MenuStrip();
            this.mniSearchText = new System.Windows.Forms.ToolStripComboBox();
            this.mniSearchPrivious = new System.Windows.Forms.ToolStripMenuItem();
            this.mniSearchNext = new System.Windows.Forms.ToolStripMenuItem();
            this.mniRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.mniSendByMail = new System.Windows.Forms.ToolStripMenuItem();
            this.mniPrint = new System.Windows.Forms.ToolStripMenuItem();
            this.wiib = new Microsoft.TeamFoundation.Client.InformationBar();
            this.wirg = new Microsoft.TeamFoundation.WorkItemTracking.Controls.WorkItemResultGrid();
            this.mainToolStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.wirg)).BeginInit();
            this.SuspendLayout();
            // 
            // mainToolStrip
            // 
            this.mainToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mniSearchText,
            this.mniSearchPrivious,
            this.mniSearchNext,
            this.mniRefresh,
            this.mniSendByMail,
            this.mniPrint});
            resources.ApplyResources(this.mainToolStrip, "mainToolStrip");
            this.mainToolStrip.Name = "mainToolStrip";
            this.mainToolStrip.ShowItemToolTips = true;
            // 
            // mniSearchText
            // 
            this.mniSearchText.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.mniSearchText.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.mniSearchText.Name = "mniSearchText";
            resources.ApplyResources(this.mniSearchText, "mniSearchText");
            this.mniSearchText.KeyDown += new System.Windows.Forms.KeyEventHandler(this.mniSearchText_KeyDown);
            // 
            // mniSearchPrivious
            // 
            this.mniSearchPrivious.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mniSearchPrivious.Image = global::RALLAZO.TfsOutlookAddin.Resource.SearchPrivious;
            resources.ApplyResources(this.mniSearchPrivious, "mniSearchPrivious");
            this.mniSearchPrivious.Name = "mniSearchPrivious";
            this.mniSearchPrivious.Click += new System.EventHandler(this.mniSearchPrivious_Click);
            // 
            // mniSearchNext
            // 
            this.mniSearchNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mniSearchNext.Image = global::RALLAZO.TfsOutlookAddin.Resource.SearchNext;
            resources.ApplyResources(this.mniSearchNext, "mniSearchNext");
            this.mniSearchNext.Name = "mniSearchNext";
            this.mniSearchNext.Click += new System.EventHandler(this.mniSearchNext_Click);
            // 
            // mniRefresh
            // 
            this.mniRefresh.AutoToolTip = true;
            this.mniRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mniRefresh.Image = global::RALLAZO.TfsOutlookAddin.Resource.Refresh;
            resources.ApplyResources(this.mniRefresh, "mniRefresh");
            this.mniRefresh.Name = "mniRefresh";
            this.mniRefresh.Click += new System.EventHandler(this.mniRefresh_Click);
            // 
            // mniSendByMail
            // 
            this.mniSendByMail.AutoToolTip = true;
            this.mniSendByMail.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mniSendByMail.Image = global::RALLAZO.TfsOutlookAddin.Resource.NewMess;
            resources.ApplyResources(this.mniSendByMail, "mniSendByMail");
            this.mniSendByMail.Name = "mniSendByMail";
            this.mniSendByMail.Click += new System.EventHandler(this.mniSendByMail_Click);
            // 
            // mniPrint
            // 
            this.mniPrint.AutoToolTip = true;
            this.mniPrint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mniPrint.Image = global::RALLAZO.TfsOutlookAddin.Resource.Print;
            resources.ApplyResources(this.mniPrint, "mniPrint");
            this.mniPrint.Name = "mniPrint";
            this.mniPrint.Click += new System.EventHandler(this.mniPrint_Click);
            // 
            // wiib
            // 
            this.wiib.AutoGrowMaxHeight = 0;
            this.wiib.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.wiib.BorderPadding = new System.Windows.Forms.Padding(0);
            this.wiib.BorderSides = Microsoft.TeamFoundation.Client.BorderPanel.Sides.Left | Microsoft.TeamFoundation.Client.BorderPanel.Sides.Top | Microsoft.TeamFoundation.Client.BorderPanel.Sides.Right | Microsoft.TeamFoundation.Client.BorderPanel.Sides.Bottom;
            this.wiib.BorderStyle = System.Windows.Forms.ButtonBorderStyle.Solid;
            resources.ApplyResources(this.wiib, "wiib");
            this.wiib.Icon = Microsoft.TeamFoundation.Client.InformationBar.IconType.None;
            this.wiib.InnerColor = System.Drawing.SystemColors.Info;
            this.wiib.MinimumSize = new System.Drawing.Size(116, 26);
            this.wiib.Name = "wiib";
            this.wiib.ProgressBarValue = 0;
            this.wiib.UseInnerColor = true;
            this.wiib.WrapText = true;
            // 
            // wirg
            // 
            this.wirg.AllowUserToAddRows = false;
            this.wirg.AllowUserToDeleteRows = false;
            this.wirg.AllowUserToResizeRows = false;
            this.wirg.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.DisplayedCells;
            this.wirg.BackgroundColor = System.Drawing.SystemColors.Window;
            this.wirg.BoldDirtyItems = false;
            this.wirg.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            this.wirg.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Custom;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.wirg.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.wirg.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.wirg.DisplayIsDirtyColumn = false;
            resources.ApplyResources(this.wirg, "wirg");
            this.wirg.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.wirg.GridColor = System.Drawing.SystemColors.ButtonFace;
            this.wirg.MultiSelect = false;
            this.wirg.Name = "wirg";
            this.wirg.PauseBeforeFill = 500;
            this.wirg.ReadOnly = true;
            this.wirg.ResultOptions = null;
            this.wirg.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Custom;
            this.wirg.RowHeadersVisible = false;
            this.wirg.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.wirg.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.wirg.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.wirg.SortBackcolor = System.Drawing.Color.White;
            this.wirg.SortForecolor = System.Drawing.Color.Black;
            this.wirg.StretchLastColumn = true;
            this.wirg.ValueProvider = null;
            this.wirg.VirtualMode = true;
            this.wirg.VirtualThumbTracking = false;
            this.wirg.WorkItemCollection = null;
            this.wirg.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.wirg_CellDoubleClick);
            this.wirg.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.wirg_ColumnHeaderMouseClick);
            this.wirg.KeyUp += new System.Windows.Forms.KeyEventHandler(this.wirg_KeyUp);
            // 
            // QueryResults
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.wirg);
            this.Controls.Add(this.wiib);
            this.Controls.Add(this.mainToolStrip);
            this.MainMenuStrip = this.mainToolStrip;
            this.Name = "QueryResults";
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.QueryResults_KeyUp);
            this.mainToolStrip.ResumeLayout(false);
            this.mainToolStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.wirg)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion


        private System.Windows.Forms.MenuStrip mainToolStrip;
        private System.Windows.Forms.ToolStripMenuItem mniSearchPrivious;
        private System.Windows.Forms.ToolStripMenuItem mniSearchNext;
        private System.Windows.Forms.ToolStripMenuItem mniRefresh;
        private System.Windows.Forms.ToolStripComboBox mniSearchText;
        private System.Windows.Forms.ToolStripMenuItem mniSendByMail;
        private System.Windows.Forms.ToolStripMenuItem mniPrint;
        private Microsoft.TeamFoundation.WorkItemTracking.Controls.WorkItemResultGrid wirg;
        private Microsoft.TeamFoundation.Client.InformationBar wiib;
    }
}
