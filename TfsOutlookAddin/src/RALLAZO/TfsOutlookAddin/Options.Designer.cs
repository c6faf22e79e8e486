namespace RALLAZO.TfsOutlookAddin
{
    partial class Options
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Options));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabGeneral = new System.Windows.Forms.TabPage();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.txtDefaultProject = new System.Windows.Forms.TextBox();
            this.lblProject = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnSetDefault = new System.Windows.Forms.Button();
            this.btnAddWorkItemTypes = new System.Windows.Forms.Button();
            this.btnAddProject = new System.Windows.Forms.Button();
            this.trvProjects = new System.Windows.Forms.TreeView();
            this.ctxTree = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addItemTypesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.setDefaultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.imlTree = new System.Windows.Forms.ImageList(this.components);
            this.tabMapping = new System.Windows.Forms.TabPage();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.chkUseHtmlBody = new System.Windows.Forms.CheckBox();
            this.cmbBodyMapping = new System.Windows.Forms.ComboBox();
            this.lblBody = new System.Windows.Forms.Label();
            this.cmbSubjectMapping = new System.Windows.Forms.ComboBox();
            this.lblSubject = new System.Windows.Forms.Label();
            this.lblSetting = new System.Windows.Forms.Label();
            this.cmbProjects = new System.Windows.Forms.ComboBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.tabControl1.SuspendLayout();
            this.tabGeneral.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.ctxTree.SuspendLayout();
            this.tabMapping.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.tabGeneral);
            this.tabControl1.Controls.Add(this.tabMapping);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.tabControl1_Selecting);
            // 
            // tabGeneral
            // 
            this.tabGeneral.Controls.Add(this.groupBox2);
            this.tabGeneral.Controls.Add(this.groupBox1);
            resources.ApplyResources(this.tabGeneral, "tabGeneral");
            this.tabGeneral.Name = "tabGeneral";
            this.tabGeneral.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.txtDefaultProject);
            this.groupBox2.Controls.Add(this.lblProject);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // txtDefaultProject
            // 
            resources.ApplyResources(this.txtDefaultProject, "txtDefaultProject");
            this.txtDefaultProject.BackColor = System.Drawing.Color.White;
            this.txtDefaultProject.Name = "txtDefaultProject";
            this.txtDefaultProject.ReadOnly = true;
            // 
            // lblProject
            // 
            resources.ApplyResources(this.lblProject, "lblProject");
            this.lblProject.Name = "lblProject";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.btnSetDefault);
            this.groupBox1.Controls.Add(this.btnAddWorkItemTypes);
            this.groupBox1.Controls.Add(this.btnAddProject);
            this.groupBox1.Controls.Add(this.trvProjects);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // btnSetDefault
            // 
            resources.ApplyResources(this.btnSetDefault, "btnSetDefault");
            this.btnSetDefault.Name = "btnSetDefault";
            this.btnSetDefault.UseVisualStyleBackColor = true;
            this.btnSetDefault.Click += new System.EventHandler(this.btnSetDefault_Click);
            // 
            // btnAddWorkItemTypes
            // 
            resources.ApplyResources(this.btnAddWorkItemTypes, "btnAddWorkItemTypes");
            this.btnAddWorkItemTypes.Name = "btnAddWorkItemTypes";
            this.btnAddWorkItemTypes.UseVisualStyleBackColor = true;
            this.btnAddWorkItemTypes.Click += new System.EventHandler(this.btnAddWorkItemTypes_Click);
            // 
            // btnAddProject
            // 
            resources.ApplyResources(this.btnAddProject, "btnAddProject");
            this.btnAddProject.Name = "btnAddProject";
            this.btnAddProject.UseVisualStyleBackColor = true;
            this.btnAddProject.Click += new System.EventHandler(this.btnAddProject_Click);
            // 
            // trvProjects
            // 
            resources.ApplyResources(this.trvProjects, "trvProjects");
            this.trvProjects.ContextMenuStrip = this.ctxTree;
            this.trvProjects.ImageList = this.imlTree;
            this.trvProjects.Name = "trvProjects";
            this.trvProjects.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.trvProjects_NodeMouseDoubleClick);
            this.trvProjects.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.trvProjects_AfterSelect);
            this.trvProjects.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.trvProjects_NodeMouseClick);
            // 
            // ctxTree
            // 
            this.ctxTree.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addItemTypesToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.toolStripSeparator1,
            this.setDefaultToolStripMenuItem});
            this.ctxTree.Name = "ctxTree";
            this.ctxTree.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.ctxTree.ShowImageMargin = false;
            resources.ApplyResources(this.ctxTree, "ctxTree");
            // 
            // addItemTypesToolStripMenuItem
            // 
            this.addItemTypesToolStripMenuItem.Name = "addItemTypesToolStripMenuItem";
            resources.ApplyResources(this.addItemTypesToolStripMenuItem, "addItemTypesToolStripMenuItem");
            this.addItemTypesToolStripMenuItem.Click += new System.EventHandler(this.addItemTypesToolStripMenuItem_Click);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            resources.ApplyResources(this.deleteToolStripMenuItem, "deleteToolStripMenuItem");
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // setDefaultToolStripMenuItem
            // 
            this.setDefaultToolStripMenuItem.Name = "setDefaultToolStripMenuItem";
            resources.ApplyResources(this.setDefaultToolStripMenuItem, "setDefaultToolStripMenuItem");
            this.setDefaultToolStripMenuItem.Click += new System.EventHandler(this.setDefaultToolStripMenuItem_Click);
            // 
            // imlTree
            // 
            this.imlTree.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlTree.ImageStream")));
            this.imlTree.TransparentColor = System.Drawing.Color.Transparent;
            this.imlTree.Images.SetKeyName(0, "servers.ico");
            this.imlTree.Images.SetKeyName(1, "Computer.ico");
            this.imlTree.Images.SetKeyName(2, "project.ico");
            // 
            // tabMapping
            // 
            this.tabMapping.Controls.Add(this.groupBox3);
            this.tabMapping.Controls.Add(this.lblSetting);
            this.tabMapping.Controls.Add(this.cmbProjects);
            resources.ApplyResources(this.tabMapping, "tabMapping");
            this.tabMapping.Name = "tabMapping";
            this.tabMapping.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.chkUseHtmlBody);
            this.groupBox3.Controls.Add(this.cmbBodyMapping);
            this.groupBox3.Controls.Add(this.lblBody);
            this.groupBox3.Controls.Add(this.cmbSubjectMapping);
            this.groupBox3.Controls.Add(this.lblSubject);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // chkUseHtmlBody
            // 
            resources.ApplyResources(this.chkUseHtmlBody, "chkUseHtmlBody");
            this.chkUseHtmlBody.Name = "chkUseHtmlBody";
            this.chkUseHtmlBody.UseVisualStyleBackColor = true;
            this.chkUseHtmlBody.CheckedChanged += new System.EventHandler(this.chkUseHtmlBody_CheckedChanged);
            // 
            // cmbBodyMapping
            // 
            resources.ApplyResources(this.cmbBodyMapping, "cmbBodyMapping");
            this.cmbBodyMapping.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBodyMapping.FormattingEnabled = true;
            this.cmbBodyMapping.Name = "cmbBodyMapping";
            this.cmbBodyMapping.Sorted = true;
            this.cmbBodyMapping.SelectedIndexChanged += new System.EventHandler(this.cmbBodyMapping_SelectedIndexChanged);
            // 
            // lblBody
            // 
            resources.ApplyResources(this.lblBody, "lblBody");
            this.lblBody.Name = "lblBody";
            // 
            // cmbSubjectMapping
            // 
            resources.ApplyResources(this.cmbSubjectMapping, "cmbSubjectMapping");
            this.cmbSubjectMapping.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSubjectMapping.FormattingEnabled = true;
            this.cmbSubjectMapping.Name = "cmbSubjectMapping";
            this.cmbSubjectMapping.Sorted = true;
            this.cmbSubjectMapping.SelectedIndexChanged += new System.EventHandler(this.cmbSubjectMapping_SelectedIndexChanged);
            // 
            // lblSubject
            // 
            resources.ApplyResources(this.lblSubject, "lblSubject");
            this.lblSubject.Name = "lblSubject";
            // 
            // lblSetting
            // 
            resources.ApplyResources(this.lblSetting, "lblSetting");
            this.lblSetting.Name = "lblSetting";
            // 
            // cmbProjects
            // 
            resources.ApplyResources(this.cmbProjects, "cmbProjects");
            this.cmbProjects.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbProjects.FormattingEnabled = true;
            this.cmbProjects.Name = "cmbProjects";
            this.cmbProjects.Sorted = true;
            this.cmbProjects.SelectedIndexChanged += new System.EventHandler(this.cmbProjects_SelectedIndexChanged);
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // Options
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Options";
            this.Load += new System.EventHandler(this.frmSetting_Load);
            this.tabControl1.ResumeLayout(false);
            this.tabGeneral.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.ctxTree.ResumeLayout(false);
            this.tabMapping.ResumeLayout(false);
            this.tabMapping.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabGeneral;
        private System.Windows.Forms.TabPage tabMapping;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnSetDefault;
        private System.Windows.Forms.Button btnAddProject;
        private System.Windows.Forms.TreeView trvProjects;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox txtDefaultProject;
        private System.Windows.Forms.Label lblProject;
        private System.Windows.Forms.Label lblSetting;
        private System.Windows.Forms.ComboBox cmbProjects;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.ComboBox cmbBodyMapping;
        private System.Windows.Forms.Label lblBody;
        private System.Windows.Forms.ComboBox cmbSubjectMapping;
        private System.Windows.Forms.Label lblSubject;
        private System.Windows.Forms.Button btnAddWorkItemTypes;
        private System.Windows.Forms.ContextMenuStrip ctxTree;
        private System.Windows.Forms.ToolStripMenuItem addItemTypesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem setDefaultToolStripMenuItem;
        private System.Windows.Forms.CheckBox chkUseHtmlBody;
        private System.Windows.Forms.ImageList imlTree;
    }
}
