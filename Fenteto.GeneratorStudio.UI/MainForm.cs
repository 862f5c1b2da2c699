/*
 * Main window for building, editing, saving and generating code from a project of database tables.
 * The tree on the left has the project as its root node and one child per table, and each node's
 * Tag holds that Project or Table object. The right panel shows a ProjectInfoControl or a
 * TableInfoControl for the selected node. UpdateProject copies panel edits back into those Tag
 * objects before a selection or check change and before generating. Generation runs on a
 * BackgroundWorker that reads _Project, and library status events are marshalled onto the UI
 * thread. The Saved flag marks unsaved changes with a " *" suffix on the window title.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Fenteto.GeneratorStudio.Library;
using Fenteto.GeneratorStudio.Library.Domain;
using Fenteto.GeneratorStudio.Library.Events;
using Fenteto.GeneratorStudio.Library.Generator;
using Fenteto.GeneratorStudio.UI.UserControls;
using Microsoft.Data.ConnectionUI;
using Fenteto.GeneratorStudio.UI.Forms;

namespace Fenteto.GeneratorStudio.UI
{
	public class MainForm : Form
	{
		/// <summary>
		/// Shared logger; failures in creating, generating and saving a project are written here.
		/// </summary>
		private static readonly log4net.ILog _Log = log4net.LogManager.GetLogger(typeof (MainForm));

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TreeView projectTreeView;
		private System.Windows.Forms.ImageList mainImageList;
		private System.Windows.Forms.StatusStrip mainStatusStrip;
		private System.Windows.Forms.ToolStripStatusLabel statusToolStripLabel;
		private System.Windows.Forms.ToolStripProgressBar mainProgressBar;
		private System.Windows.Forms.MenuStrip mainMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
		private System.Windows.Forms.Panel informationPanel;
		private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private System.Windows.Forms.OpenFileDialog projectOpenFileDialog;
		private System.Windows.Forms.SaveFileDialog projectSaveFileDialog;
		private System.Windows.Forms.ToolStripMenuItem generateToolStripMenuItem;
		private System.ComponentModel.BackgroundWorker generateBackgroundWorkerThread;
		private System.Windows.Forms.ToolStripMenuItem refreshToolStripMenuItem;
		private System.Windows.Forms.Splitter mainSplitter;
		private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem mnuHelp;
		private System.Windows.Forms.ToolStripMenuItem mnuHelpAbout;
		private System.Windows.Forms.ToolStripMenuItem mnuHelpLicense;
		private System.Windows.Forms.ToolStripMenuItem mnuHelpDocumentation;

		/// <summary>
		/// Set by the file-name constructor so that the first Activated event loads the file once
		/// the window is up.
		/// </summary>
		private bool _MustLoad;
		/// <summary>
		/// Backing field for Saved; only the Saved setter changes it, so the title suffix stays in
		/// step.
		/// </summary>
		private bool _saved;

		/// <summary>
		/// Path of the current project file; empty means the project has no file yet, so
		/// SaveProject asks for one.
		/// </summary>
		private string _fileName;
		/// <summary>
		/// Null until a project is opened or created; the generation worker thread reads it while
		/// generating.
		/// </summary>
		private Project _Project;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region " Control Layout "

		/// <summary>
		/// Designer layout. Tree BeforeSelect and BeforeCheck save panel edits, AfterSelect and
		/// AfterCheck update the model and panel. PopulateInformation uses image index 1 for the
		/// project root and 2 for views.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Project", 1, 1);
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.projectTreeView = new System.Windows.Forms.TreeView();
			this.mainImageList = new System.Windows.Forms.ImageList(this.components);
			this.mainStatusStrip = new System.Windows.Forms.StatusStrip();
			this.statusToolStripLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.mainProgressBar = new System.Windows.Forms.ToolStripProgressBar();
			this.mainMenuStrip = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.generateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuHelp = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuHelpAbout = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuHelpLicense = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuHelpDocumentation = new System.Windows.Forms.ToolStripMenuItem();
			this.informationPanel = new System.Windows.Forms.Panel();
			this.projectOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.projectSaveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.generateBackgroundWorkerThread = new System.ComponentModel.BackgroundWorker();
			this.mainSplitter = new System.Windows.Forms.Splitter();
			this.mainMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// projectTreeView
			// 
			this.projectTreeView.CheckBoxes = true;
			this.projectTreeView.Dock = System.Windows.Forms.DockStyle.Left;
			this.projectTreeView.HideSelection = false;
			this.projectTreeView.ImageIndex = 0;
			this.projectTreeView.ImageList = this.mainImageList;
			this.projectTreeView.Location = new System.Drawing.Point(0, 24);
			this.projectTreeView.Name = "projectTreeView";
			treeNode1.ImageIndex = 1;
			treeNode1.Name = "nodProject";
			treeNode1.SelectedImageIndex = 1;
			treeNode1.Text = "Project";
			this.projectTreeView.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1});
			this.projectTreeView.SelectedImageIndex = 0;
			this.projectTreeView.Size = new System.Drawing.Size(216, 559);
			this.projectTreeView.TabIndex = 1;
			this.projectTreeView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvwMain_AfterCheck);
			this.projectTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvwMain_AfterSelect);
			this.projectTreeView.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.projectTreeView_BeforeCheck);
			this.projectTreeView.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvwMain_BeforeSelect);
			// 
			// mainImageList
			// 
			this.mainImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("mainImageList.ImageStream")));
			this.mainImageList.TransparentColor = System.Drawing.Color.Transparent;
			this.mainImageList.Images.SetKeyName(0, "class.bmp");
			this.mainImageList.Images.SetKeyName(1, "adfav_16.gif");
			this.mainImageList.Images.SetKeyName(2, "srch_16.gif");
			// 
			// mainStatusStrip
			// 
			this.mainStatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusToolStripLabel,
            this.mainProgressBar});
			this.mainStatusStrip.Location = new System.Drawing.Point(0, 583);
			this.mainStatusStrip.Name = "mainStatusStrip";
			this.mainStatusStrip.Size = new System.Drawing.Size(853, 22);
			this.mainStatusStrip.TabIndex = 2;
			this.mainStatusStrip.Text = "statusStrip1";
			// 
			// statusToolStripLabel
			// 
			this.statusToolStripLabel.Name = "statusToolStripLabel";
			this.statusToolStripLabel.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.statusToolStripLabel.Size = new System.Drawing.Size(838, 17);
			this.statusToolStripLabel.Spring = true;
			this.statusToolStripLabel.Text = "Ready.";
			this.statusToolStripLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// mainProgressBar
			// 
			this.mainProgressBar.Name = "mainProgressBar";
			this.mainProgressBar.Size = new System.Drawing.Size(100, 16);
			this.mainProgressBar.Visible = false;
			// 
			// mainMenuStrip
			// 
			this.mainMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.refreshToolStripMenuItem,
            this.generateToolStripMenuItem,
            this.mnuHelp});
			this.mainMenuStrip.Location = new System.Drawing.Point(0, 0);
			this.mainMenuStrip.Name = "mainMenuStrip";
			this.mainMenuStrip.Size = new System.Drawing.Size(853, 24);
			this.mainMenuStrip.TabIndex = 3;
			this.mainMenuStrip.Text = "menuStrip1";
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripMenuItem,
            this.openToolStripMenuItem,
            this.saveToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.toolStripMenuItem1,
            this.exitToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
			this.fileToolStripMenuItem.Text = "&File";
			// 
			// newToolStripMenuItem
			// 
			this.newToolStripMenuItem.Name = "newToolStripMenuItem";
			this.newToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
			this.newToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
			this.newToolStripMenuItem.Text = "New";
			this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
			// 
			// openToolStripMenuItem
			// 
			this.openToolStripMenuItem.Name = "openToolStripMenuItem";
			this.openToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
			this.openToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
			this.openToolStripMenuItem.Text = "Open";
			this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
			// 
			// saveToolStripMenuItem
			// 
			this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
			this.saveToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
			this.saveToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
			this.saveToolStripMenuItem.Text = "Save";
			this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
			// 
			// saveAsToolStripMenuItem
			// 
			this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
			this.saveAsToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.A)));
			this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
			this.saveAsToolStripMenuItem.Text = "Save &As";
			this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(160, 6);
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
			this.exitToolStripMenuItem.Text = "E&xit";
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
			// 
			// refreshToolStripMenuItem
			// 
			this.refreshToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("refreshToolStripMenuItem.Image")));
			this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
			this.refreshToolStripMenuItem.Size = new System.Drawing.Size(73, 20);
			this.refreshToolStripMenuItem.Text = "Refresh";
			this.refreshToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
			// 
			// generateToolStripMenuItem
			// 
			this.generateToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("generateToolStripMenuItem.Image")));
			this.generateToolStripMenuItem.Name = "generateToolStripMenuItem";
			this.generateToolStripMenuItem.Size = new System.Drawing.Size(80, 20);
			this.generateToolStripMenuItem.Text = "Generate";
			this.generateToolStripMenuItem.Click += new System.EventHandler(this.generateToolStripMenuItem_Click);
			// 
			// mnuHelp
			// 
			this.mnuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuHelpAbout,
            this.mnuHelpLicense,
            this.mnuHelpDocumentation});
			this.mnuHelp.Name = "mnuHelp";
			this.mnuHelp.Size = new System.Drawing.Size(40, 20);
			this.mnuHelp.Text = "&Help";
			// 
			// mnuHelpAbout
			// 
			this.mnuHelpAbout.Name = "mnuHelpAbout";
			this.mnuHelpAbout.Size = new System.Drawing.Size(157, 22);
			this.mnuHelpAbout.Text = "&About";
			this.mnuHelpAbout.Click += new System.EventHandler(this.mnuHelpAbout_Click);
			// 
			// mnuHelpLicense
			// 
			this.mnuHelpLicense.Name = "mnuHelpLicense";
			this.mnuHelpLicense.Size = new System.Drawing.Size(157, 22);
			this.mnuHelpLicense.Text = "&License";
			this.mnuHelpLicense.Click += new System.EventHandler(this.mnuHelpLicense_Click);
			// 
			// mnuHelpDocumentation
			// 
			this.mnuHelpDocumentation.Name = "mnuHelpDocumentation";
			this.mnuHelpDocumentation.Size = new System.Drawing.Size(157, 22);
			this.mnuHelpDocumentation.Text = "&Documentation";
			this.mnuHelpDocumentation.Click += new System.EventHandler(this.mnuHelpDocumentation_Click);
			// 
			// informationPanel
			// 
			this.informationPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.informationPanel.Location = new System.Drawing.Point(219, 24);
			this.informationPanel.Name = "informationPanel";
			this.informationPanel.Size = new System.Drawing.Size(634, 559);
			this.informationPanel.TabIndex = 4;
			// 
			// projectOpenFileDialog
			// 
			this.projectOpenFileDialog.Filter = "Generator Studio Files (*.dgs)|*.dgs";
			this.projectOpenFileDialog.Tag = "Open Project ";
			// 
			// projectSaveFileDialog
			// 
			this.projectSaveFileDialog.Filter = "Generator Studio Files (*.dgs)|*.dgs";
			this.projectSaveFileDialog.Tag = "Open Project ";
			// 
			// generateBackgroundWorkerThread
			// 
			this.generateBackgroundWorkerThread.WorkerReportsProgress = true;
			this.generateBackgroundWorkerThread.DoWork += new System.ComponentModel.DoWorkEventHandler(this.generateBackgroundWorkerThread_DoWork);
			this.generateBackgroundWorkerThread.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.generateBackgroundWorkerThread_RunWorkerCompleted);
			// 
			// mainSplitter
			// 
			this.mainSplitter.Location = new System.Drawing.Point(216, 24);
			this.mainSplitter.Name = "mainSplitter";
			this.mainSplitter.Size = new System.Drawing.Size(3, 559);
			this.mainSplitter.TabIndex = 5;
			this.mainSplitter.TabStop = false;
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(853, 605);
			this.Controls.Add(this.informationPanel);
			this.Controls.Add(this.mainSplitter);
			this.Controls.Add(this.projectTreeView);
			this.Controls.Add(this.mainStatusStrip);
			this.Controls.Add(this.mainMenuStrip);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.mainMenuStrip;
			this.MinimumSize = new System.Drawing.Size(840, 604);
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Fenteto Generator Studio";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.Activated += new System.EventHandler(this.MainForm_Activated);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
			this.mainMenuStrip.ResumeLayout(false);
			this.mainMenuStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		#region " Constructor "

		/// <summary>
		/// The tree stays disabled until PopulateInformation has a project to show; Saved starts
		/// true so an empty window closes without a prompt.
		/// </summary>
		public MainForm()
		{
			InitializeComponent();
			projectTreeView.Enabled = false;
			Saved = true;
			_fileName = string.Empty;
            _MustLoad = false;
		}

        /// <summary>
        /// Only an existing file is remembered; loading waits for MainForm_Activated, and a missing
        /// path leaves an empty window with no error.
        /// </summary>
        public MainForm(string projectFileName) : this()
        {
            if (File.Exists(projectFileName))
            {
                _fileName = projectFileName;
                _MustLoad = true;
            }
        }
		#endregion

		#region " Properties "

		/// <summary>
		/// The setter acts only when the value changes, so repeated false adds one " *". Example:
		/// "Title - a.dgs" becomes "Title - a.dgs *" on false and loses the suffix again on true.
		/// </summary>
		public bool Saved
		{
			get
			{
				return _saved;
			}
			set
			{
				if (_saved != value)
				{
					_saved = value;
					if (!_saved)
					{
						Text += " *";
					}
					else
					{
						Text = this.Text.Replace(" *", "");
					}
				}
			}
		}

		#endregion

		#region " Private Methods "
		
		/// <summary>
		/// Rebuilds the table nodes under the root from _Project, restores each node's check box
		/// from the table settings, then binds the root to the project.
		/// </summary>
		private void PopulateInformation()
		{
			TreeNode node;

			projectTreeView.Nodes[0].Nodes.Clear();
			mainProgressBar.Visible = true;

			if (_Project == null)
			{
				throw new Exception("Project load error");
			}

			projectTreeView.Enabled = true;

			foreach (Table table in _Project.Tables)
			{
				node = new TreeNode(table.Name);
                node.Tag = table;

				// Views get image 2; other tables keep the tree default of 0.
				if (table.IsView)
				{
					node.ImageIndex = 2;
					node.SelectedImageIndex = 2;
				}

				// Checked is set while the node is not yet in the tree, so no check events run for
				// it. A project with All Selected marks every table active, as checking its node does.
				table.Settings.Active |= _Project.AllSelected;
				node.Checked = table.Settings.Active;
				projectTreeView.Nodes[0].Nodes.Add(node);
			}

			// The root shows the solution namespace and holds the Project, which AfterSelect and
			// SaveProject test for.
			projectTreeView.Nodes[0].Text = _Project.SolutionNameSpace;
			projectTreeView.Nodes[0].ImageIndex = 1;
			projectTreeView.Nodes[0].Tag = _Project;

			// A project panel already on show is refreshed so it shows the current project object.
			if (informationPanel.Controls.Count > 0 && informationPanel.Controls[0] is ProjectInfoControl)
			{
				(informationPanel.Controls[0] as ProjectInfoControl).Populate(_Project);
			}

			// Set without AfterCheck, whose handler would copy the root's state over every table's
			// own.
			projectTreeView.AfterCheck -= tvwMain_AfterCheck;
			projectTreeView.Nodes[0].Checked = _Project.AllSelected;
			projectTreeView.AfterCheck += tvwMain_AfterCheck;

			mainProgressBar.Visible = false;
			statusToolStripLabel.Text = "Ready.";
			// Selecting the root brings up the project panel through the selection handlers, if
			// the root was not already selected.
			projectTreeView.SelectedNode = projectTreeView.Nodes[0];
		}


		#endregion

		#region " Event Handlers "

		/// <summary>
		/// Application.Exit raises FormClosing, so the unsaved-changes prompt still applies.
		/// </summary>
		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Application.Exit();
		}

		/// <summary>
		/// Reuses the panel control when it already has the right type and only repopulates it;
		/// otherwise it replaces it. The project branch passes _Project, not the node's Tag.
		/// </summary>
		private void tvwMain_AfterSelect(object sender, TreeViewEventArgs e)
		{
			try
			{
				SetCursorWait();

				if (e.Node.Tag is Table)
				{
					if (informationPanel.Controls.Count == 1 && informationPanel.Controls[0] is TableInfoControl)
					{
						(informationPanel.Controls[0] as TableInfoControl).Populate((Table) e.Node.Tag);
					}
					else
					{
						informationPanel.Controls.Clear();
						TableInfoControl tic = new TableInfoControl(_Project, (Table) e.Node.Tag);
						
						informationPanel.Controls.Add(tic);
						tic.Dock = DockStyle.Fill;
					}
				}
				else if (e.Node.Tag is Project)
				{
					if (informationPanel.Controls.Count == 1 && informationPanel.Controls[0] is ProjectInfoControl)
					{
						(informationPanel.Controls[0] as ProjectInfoControl).Populate(_Project);
					}
					else
					{
						informationPanel.Controls.Clear();

						ProjectInfoControl pic = new ProjectInfoControl(_Project);
						informationPanel.Controls.Add(pic);
						pic.Dock = DockStyle.Fill;
					}
				}
			}
			finally
			{
				SetCursorDefault();
			}
			
			
			
		}

		/// <summary>
		/// Checking the root sets each child's Checked, which runs this handler again for every
		/// table and sets its Settings.Active. Each path marks the project unsaved.
		/// </summary>
		private void tvwMain_AfterCheck(object sender, TreeViewEventArgs e)
		{
			if (e.Node.Tag is Project)
			{
				Saved = false;
				foreach (TreeNode tn in e.Node.Nodes)
				{
					tn.Checked = e.Node.Checked;
				}
				(e.Node.Tag as Project).AllSelected = e.Node.Checked;

				if (informationPanel.Controls.Count > 0 && informationPanel.Controls[0] is ProjectInfoControl)
				{
					(informationPanel.Controls[0] as ProjectInfoControl).Populate(e.Node.Tag as Project);
				}
				
			}
			else if (e.Node.Tag is Table)
			{
				Saved = false;

				Table tbl = e.Node.Tag as Table;
				// The table's Active flag follows its check box; the table panel is refreshed only
				// when it shows this node.
				tbl.Settings.Active = e.Node.Checked;

				if (e.Node == projectTreeView.SelectedNode && informationPanel.Controls.Count > 0 && informationPanel.Controls[0] is TableInfoControl)
				{
					(informationPanel.Controls[0] as TableInfoControl).Populate(e.Node.Tag as Table);
				}
			}
			
		}

		/// <summary>
		/// Asks before discarding unsaved changes; cancelling the file dialog leaves the current
		/// project as it is.
		/// </summary>
		private void openToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (Saved == false)
			{
				if (
					MessageBox.Show(
						"You have not saved the changes you have made. Are you sure you wish to continue?",
						"Fenteto Generator Studio", MessageBoxButtons.YesNo,
						MessageBoxIcon.Question) == DialogResult.No)
				{
					return;
				}
			}

			if (projectOpenFileDialog.ShowDialog() == DialogResult.OK)
			{
				LoadProject(projectOpenFileDialog.FileName);
			}
		}

	    /// <summary>
	    /// Exceptions from Project.LoadProject or PopulateInformation reach the caller, and the
	    /// finally block still restores the cursor. _fileName changes only once both have
	    /// succeeded.
	    /// </summary>
	    private void LoadProject(string fileName)
	    {
		    try
		    {
                Cursor = Cursors.WaitCursor;
				Application.DoEvents();
				_Project = Project.LoadProject(fileName);

				PopulateInformation();

				Text = "Fenteto Generator Studio - " + fileName;
				Saved = true;
				_fileName = fileName;
		    }
		    finally
		    {
                Cursor = Cursors.Default;
		    }
	    }

	    /// <summary>
	    /// Builds a project from a database connection chosen in the SQL connection dialog, with
	    /// default namespace and output path that the user edits in the project panel.
	    /// </summary>
	    private void newToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (Saved == false)
			{
				if (
					MessageBox.Show(
						"You have not saved the changes you have made. Are you sure you wish to continue?",
						"Fenteto Generator Studio", MessageBoxButtons.YesNo,
						MessageBoxIcon.Question) == DialogResult.No)
				{
					return;
				}	
			}
			SQLConnectionDialog dlgLogon = new SQLConnectionDialog();

			// Only load if the user presses Ok
			// Use SQL specific connection dialog box
			if (dlgLogon.ShowDialog() == DialogResult.OK)
			{
				// Cleared first so that a failure below leaves no part-built project behind.
				_Project = null;

				try
				{
					SetStatus("Retrieving database information...");
					Cursor = Cursors.WaitCursor;
					this.Refresh();
					Application.DoEvents();

					// ActiveRecordInitialiser gets the connection string before the project reads
					// the database through Initialise.
					ActiveRecordInitialiser.Initialise(dlgLogon.ConnectionString);

					_Project = new Project();
					_Project.SolutionNameSpace = "Namespace";
					_Project.OutputPath = @"c:\temp";
					_Project.ConnectionString = dlgLogon.ConnectionString;

					_Project.Initialise();

					PopulateInformation();
				}
				catch (Exception ex)
				{
					// The tree is emptied and disabled, as before any project, instead of showing one
					// that is gone.
					_Log.Error(ex.Message, ex);
					_Project = null;
					projectTreeView.Nodes[0].Nodes.Clear();
					projectTreeView.Enabled = false;
					informationPanel.Controls.Clear();
					MessageBox.Show(this, ex.Message, "Fenteto Generator Studio", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				finally
				{
					Cursor = Cursors.Default;
					SetStatus("Ready.");
				}


				// A new project has no file, so the first Save asks for a path; the title is then
				// set outright, with its own " *".
				_fileName = string.Empty;
				Saved = false;
				Text = "Fenteto Generator Studio - New Tempate *";
				
				
			}
			
		}

		/// <summary>
		/// Copies the panel's edits into the selected node's Tag, but only when the panel type
		/// matches that Tag's type. With checkItems true it also sets the node's check box from the
		/// result, which can run AfterCheck. BeforeCheck passes false so that no check state is set
		/// while a check change is under way.
		/// </summary>
		private void UpdateProject(bool checkItems)
		{
			if (informationPanel.Controls.Count > 0)
			{
				if (informationPanel.Controls[0] is ProjectInfoControl)
				{
					if (projectTreeView.SelectedNode != null &&projectTreeView.SelectedNode.Tag is Project)
					{
						// The Tag is replaced by the object UpdateItemObject returns, and the root
						// text follows the edited namespace.
						projectTreeView.SelectedNode.Tag = (informationPanel.Controls[0] as ProjectInfoControl).UpdateItemObject();
						if (checkItems)
						{
							projectTreeView.SelectedNode.Checked = (projectTreeView.SelectedNode.Tag as Project).AllSelected;
						}
						projectTreeView.SelectedNode.Text = (projectTreeView.SelectedNode.Tag as Project).SolutionNameSpace;
					}
				}
				else if (informationPanel.Controls[0] is TableInfoControl)
				{
					if (projectTreeView.SelectedNode != null && projectTreeView.SelectedNode.Tag is Table)
					{
						projectTreeView.SelectedNode.Tag = (informationPanel.Controls[0] as TableInfoControl).UpdateItemObject();
						if (checkItems)
						{
							projectTreeView.SelectedNode.Checked = (projectTreeView.SelectedNode.Tag as Table).Settings.Active;
						}

					}
				}
			}
		}

        /// <summary>
        /// Runs only when a project with at least one table is loaded. The output path is checked
        /// on the UI thread, and generation starts only when that directory exists.
        /// </summary>
        private void Generate(bool generateAll)
        {
            // Do not generate if no db is bound
            if (_Project != null && _Project.Tables.Count > 0)
            {
                // Pending panel edits must reach _Project before the output path is checked and
                // before the worker thread starts reading it.
                UpdateProject(true);

                // Need to ensure the output path is filled in and that it exists
                if (String.IsNullOrEmpty(_Project.OutputPath))
                {
                    MessageBox.Show(this, "Please enter an output path for the generated code.", "Fenteto Generator Studio", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                if (!Directory.Exists(_Project.OutputPath))
                {
                    MessageBox.Show(this, "Please ensure that the output directory exists.", "Fenteto Generator Studio", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // RunWorkerCompleted enables both again.
                generateToolStripMenuItem.Enabled = false;
                openToolStripMenuItem.Enabled = false;
                // With Generate disabled, a second click cannot call RunWorkerAsync while the
                // worker is busy, which would throw.
                generateBackgroundWorkerThread.RunWorkerAsync(generateAll);
            }
        }

	    /// <summary>
	    /// SelectedNode is still the node being left here, so its panel edits are saved before the
	    /// panel changes.
	    /// </summary>
	    private void tvwMain_BeforeSelect(object sender, TreeViewCancelEventArgs e)
		{
			UpdateProject(true);
		}

		/// <summary>
		/// Any answer other than Yes cancels the close.
		/// </summary>
		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (Saved == false)
			{
				if (
					MessageBox.Show(this,
						"You have unsaved changes. Are you sure you want to exit Generator Studio?",
						"Fenteto Generator Studio", MessageBoxButtons.YesNo,
						MessageBoxIcon.Question) != DialogResult.Yes)
				{
					e.Cancel = true;
				}
			}
		}

		private void generateToolStripMenuItem_Click(object sender, EventArgs e)
		{
		    Generate(false);
		}

		/// <summary>
		/// Runs on a thread-pool thread; status events raised while generating reach the form
		/// through GlobalEvents_StatusEvent.
		/// </summary>
		private void generateBackgroundWorkerThread_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			try
			{
				ModelGenerator modelGenerator = new ModelGenerator(_Project);
				modelGenerator.GenerateClasses();

			}
			catch (Exception ex)
			{
				// Rethrown so that RunWorkerCompleted gets it in e.Error.
				_Log.Error(ex.Message, ex);
				throw;
			}
		}

		/// <summary>
		/// Runs on the UI thread once the worker ends, shows success or the worker's error, then
		/// re-enables the menus disabled in Generate.
		/// </summary>
		private void generateBackgroundWorkerThread_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			Application.DoEvents();
			if (e.Error != null)
			{
				MessageBox.Show(this, e.Error.Message, "Fenteto Generator Studio", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else
			{
				MessageBox.Show(this, "Completed generating.", "Fenteto Generator Studio", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			generateToolStripMenuItem.Enabled = true;
			openToolStripMenuItem.Enabled = true;
			mainProgressBar.Visible = false;
			statusToolStripLabel.Text = "Ready.";

		}

		/// <summary>
		/// Reloads the project from the database and rebuilds the tree; only SqlException is caught
		/// here. Saved is not changed.
		/// </summary>
		private void refreshToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				// Do not refresh if no db is bound
				if (_Project != null && _Project.Tables.Count > 0)
				{
					_Project.Refresh();
					PopulateInformation();
				}
			}
			catch (System.Data.SqlClient.SqlException ex)
			{
                MessageBox.Show(this, ex.Message, "Fenteto Generator Studio", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// SaveProject returns true when the user cancels the file dialog, so no error is shown in
		/// that case.
		/// </summary>
		private void saveToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SetCursorWait();
			if (!SaveProject(false))
			{
				MessageBox.Show("Project could not be saved", "Fenteto Generator Studio", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			SetCursorDefault();
		}

		/// <summary>
		/// DoEvents lets the wait cursor appear before the long work below blocks the UI thread.
		/// </summary>
		private void SetCursorWait()
		{
			Cursor = Cursors.WaitCursor;
			Application.DoEvents();
		}

		private void SetCursorDefault()
		{
			Cursor = Cursors.Default;
			Application.DoEvents();
		}

		private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SetCursorWait();
			if (!SaveProject(true))
			{
				MessageBox.Show("Project could not be saved", "Fenteto Generator Studio", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			SetCursorDefault();
		}

		/// <summary>
		/// Asks for a path when there is none or for Save As; cancelling returns true with nothing
		/// written. It writes only when the root holds a Project with at least one table, then
		/// rebuilds the tree and clears the unsaved mark. Any exception is logged and gives false.
		/// </summary>
		private bool SaveProject(bool saveAs)
		{
			try
			{
				if (string.IsNullOrEmpty(_fileName) || saveAs)
				{
					if (projectSaveFileDialog.ShowDialog() == DialogResult.OK)
					{
						_fileName = projectSaveFileDialog.FileName;
					}
					else
					{
						return true;
					}

					
				}

				if (projectTreeView.Nodes[0].Nodes.Count > 0 && projectTreeView.Nodes[0].Tag is Project)
				{
					if (informationPanel.Controls.Count > 0 && informationPanel.Controls[0] is ProjectInfoControl)
					{
						projectTreeView.SelectedNode.Tag = (informationPanel.Controls[0] as ProjectInfoControl).UpdateItemObject();
					}
					Project.SaveProject(projectTreeView.Nodes[0].Tag as Project, _fileName);
				}

				Text = "Fenteto Generator Studio - " + _fileName;
				PopulateInformation();
				Saved = true;

			}
			catch (Exception ex)
			{
				_Log.Error("SaveProject", ex);
				return false;
			}

			return true;
		}

		private void SetStatus(string status)
		{
			statusToolStripLabel.Text = status;
			Application.DoEvents();
		}

	    /// <summary>
	    /// Lets Invoke call the SetStatus(StatusEventArgs) overload on the UI thread.
	    /// </summary>
	    private delegate object SetStatusDelegate(StatusEventArgs e);

		/// <summary>
		/// From here on, library status messages update the status bar and progress bar.
		/// </summary>
		private void MainForm_Load(object sender, EventArgs e)
		{
			GlobalEvents.StatusEvent += GlobalEvents_StatusEvent;
		}

		/// <summary>
		/// May be raised from the generation worker; Invoke runs SetStatus on the UI thread and
		/// blocks the raising thread until it returns.
		/// </summary>
		private void GlobalEvents_StatusEvent(object sender, StatusEventArgs e)
		{
			SetStatusDelegate d = SetStatus;

			this.Invoke(d, new object[] {e});

		}

		/// <summary>
		/// Maximum is set before Value. Example: TotalTasks 10 and CurrentTask 3 show the bar at 3
		/// of 10. With TotalTasks 0 the bar is left as it was, and only the message changes.
		/// </summary>
		private object SetStatus(StatusEventArgs e)
		{
			mainProgressBar.Maximum = e.TotalTasks;

			if (e.TotalTasks > 0)
			{
				mainProgressBar.Visible = true;
				mainProgressBar.Value = e.CurrentTask;
			}

			statusToolStripLabel.Text = e.Message;
			Application.DoEvents();
			return null;
		}

		/// <summary>
		/// Saves the selected node's panel edits before any check box changes.
		/// </summary>
		private void projectTreeView_BeforeCheck(object sender, TreeViewCancelEventArgs e)
		{
			UpdateProject(false);
		}

		private void mnuHelpLicense_Click(object sender, EventArgs e)
		{
			AboutForm.OpenUrl("http://www.codeplex.com/generatorstudio/license");
		}

		private void mnuHelpDocumentation_Click(object sender, EventArgs e)
		{
            AboutForm.OpenUrl("http://www.codeplex.com/generatorstudio/Thread/View.aspx?ThreadId=39270");
		}

		private void mnuHelpAbout_Click(object sender, EventArgs e)
		{
			// The About window is modal, so the main form waits until it closes.
			AboutForm af = new AboutForm();
			af.ShowDialog();
		}


        /// <summary>
        /// Activated fires every time the window gains focus. Clearing the flag first means the
        /// file loads once, even if the window is activated again during DoEvents or LoadProject.
        /// </summary>
        private void MainForm_Activated(object sender, EventArgs e)
        {
            if (_MustLoad)
            {
                _MustLoad = false;
                Application.DoEvents();
                LoadProject(_fileName);
            }
        }

		#endregion
    }
}
