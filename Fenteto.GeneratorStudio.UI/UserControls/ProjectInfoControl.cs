/*
 * Lets a user view and edit a Project's settings and choose which template files it uses. The
 * public constructor passes the project to Populate. Populate copies the project's fields into the
 * controls. It then rebuilds the template list from .dgt files in a Templates folder beside the
 * assembly, adds the project's own templates, and ticks the ones the project already holds.
 * UpdateItemObject goes the other way: it writes the controls back into the same Project and
 * replaces its template list with the checked items. The Browse and Add Templates buttons change
 * only the controls until UpdateItemObject runs.
 */
namespace Fenteto.GeneratorStudio.UI.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using Fenteto.GeneratorStudio.Library.Domain;

    public class ProjectInfoControl : UserControl
    {
        /// <summary>
        /// The Project being edited; UpdateItemObject changes this same object in place and returns
        /// it.
        /// </summary>
        private Project _ItemObject;

        private IContainer components;
        private GroupBox grpProjectInfo;
        private TextBox solutionNamespaceTextBox;
        private Label lblSolutionNamespace;
        private TextBox connectionStringTextBox;
        private Label lblConnectionString;
        private NumericUpDown projectGenerateVersionUpDown;
        private Label lblProjectGenerateVersion;
        private Button browseButton;
        private TextBox outputPathTextBox;
        private Label lblOutputPath;
        private FolderBrowserDialog fbdOutputPath;
        private CheckBox allSelectedCheckBox;
        private Label lblAllSelected;
        private Label lblTemplatePath;
        private CheckedListBox templateListBox;
        private TextBox projectNamespaceTextBox;
        private Label lblProjectNamespace;
        private Button btnAddTemplate;
        private OpenFileDialog openFileDialog1;

        /// <summary>
        /// Titles already in the template list, so GetTemplatesFromProject can skip a project
        /// template whose title matches exactly (case-sensitive).
        /// </summary>
        private IList<string> _displayedTemplates = new List<string>();

        /// <summary>
        /// Only builds the controls; the public constructor must follow it with Populate, or every
        /// other method meets a null project.
        /// </summary>
        private ProjectInfoControl()
        {
            this.InitializeComponent();
        }

        public ProjectInfoControl(Project project)
            : this()
        {
		    _ItemObject = project;
		    this.Populate(_ItemObject);
        }

        public void Populate(Project project)
        {
            // Tag gets the value the field held before this call. The constructor sets the field
            // first, so on that path both are the same project.
            this.Tag = _ItemObject;
            _ItemObject = project;
            this.solutionNamespaceTextBox.Text = _ItemObject.SolutionNameSpace; 
            this.projectNamespaceTextBox.Text = _ItemObject.ProjectNameSpace; 
            // A value outside the control's Minimum and Maximum throws
            // ArgumentOutOfRangeException. The designer sets them to the whole range of an int.
            this.projectGenerateVersionUpDown.Value = _ItemObject.ProjectGenerateVersion;
            this.allSelectedCheckBox.Checked = _ItemObject.AllSelected;
            this.connectionStringTextBox.Text = _ItemObject.ConnectionString;
            this.outputPathTextBox.Text = _ItemObject.OutputPath;

            // The titles are cleared so that ones from an earlier Populate cannot hide templates.
            // The three steps must run in this order: SetSelectedTemplates can tick only items the
            // first two have already added.
            _displayedTemplates.Clear();
            this.GetTemplatesFromDisk();
            this.GetTemplatesFromProject();
            this.SetSelectedTemplates();
        }

        public Project UpdateItemObject()
        {
             _ItemObject.SolutionNameSpace = this.solutionNamespaceTextBox.Text; 
             _ItemObject.ProjectNameSpace = this.projectNamespaceTextBox.Text; 
             // The designer keeps the value within int range and sets no decimal places, so the
             // conversion cannot overflow.
             _ItemObject.ProjectGenerateVersion = Convert.ToInt32(this.projectGenerateVersionUpDown.Value);
             _ItemObject.AllSelected = this.allSelectedCheckBox.Checked;
             _ItemObject.ConnectionString = this.connectionStringTextBox.Text;
             _ItemObject.OutputPath = this.outputPathTextBox.Text;
             this.UpdateSelectedTemplates();
             return _ItemObject;
        }

        private void btnBrowse_Click(object sender, System.EventArgs e)
        {
            if (this.fbdOutputPath.ShowDialog() == DialogResult.OK)
            {
                this.outputPathTextBox.Text = this.fbdOutputPath.SelectedPath;
            }
        }
        
        private void GetTemplatesFromDisk()
        {
            this.templateListBox.Items.Clear();
            // The folder is found from the location of the assembly holding this code, not from
            // the current directory.
            String startupPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            String rootPath = Path.Combine(startupPath, "Templates");

            // If the folder is missing, the list stays empty (it was cleared above), and only
            // project templates appear.
            if (Directory.Exists(rootPath))
            {
                foreach (String filePath in Directory.GetFiles(rootPath, 
                    "*.dgt", SearchOption.TopDirectoryOnly))
                {
                    TemplateFile templateFile = new TemplateFile();
                    // The text up to the first ".dgt" (any case) is kept, then the folder prefix
                    // is removed. For example, rootPath\Entity.dgt becomes "Entity".
                    templateFile.Title = filePath.Substring(0, filePath.IndexOf(".dgt", StringComparison.InvariantCultureIgnoreCase)).Replace(rootPath + Path.DirectorySeparatorChar, "");
                    templateFile.Path = filePath;
                    this.templateListBox.Items.Add(templateFile);
                    _displayedTemplates.Add(templateFile.Title);
                }
            }
        }

        private void GetTemplatesFromProject()
        {
            // When a project template shares a title with a disk template, the disk item is shown
            // instead. Once it is ticked and saved, the project holds the disk TemplateFile with
            // its disk path.
            foreach (TemplateFile templateFile in _ItemObject.TemplateFiles)
            {
                if (!_displayedTemplates.Contains(templateFile.Title))
                {
                    this.templateListBox.Items.Add(templateFile);
                    _displayedTemplates.Add(templateFile.Title);
                }
            }
        }

        private void SetSelectedTemplates()
        {
            foreach (TemplateFile templateFile in _ItemObject.TemplateFiles)
            {
                for (int index = 0; index < this.templateListBox.Items.Count; index++)
                {
                    // Each item's ToString text is compared with the title, ignoring case. Every
                    // match is ticked, not just the first.
                    if (templateFile.Title.ToUpper().CompareTo(this.templateListBox.Items[index].ToString().ToUpper()) == 0)
                    {
                        this.templateListBox.SetItemChecked(index, true);
                    }
                }
            }
        }

        private void UpdateSelectedTemplates()
        {
            // The whole list is replaced, in display order, by the checked items. The cast holds
            // because every item is added as a TemplateFile.
            _ItemObject.TemplateFiles.Clear();
            for (int index = 0; index < this.templateListBox.CheckedItems.Count; index++)
            {
                _ItemObject.TemplateFiles.Add((TemplateFile)this.templateListBox.CheckedItems[index]);
            }
        }

        private void btnAddTemplate_Click(object sender, EventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "Generator Template Files (*.dgt)|*.dgt";
            fileDialog.Multiselect = true; 
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                foreach (string fileName in fileDialog.FileNames)
                {
                    FileInfo fileInfo = new FileInfo(fileName);
                    TemplateFile templateFile = new TemplateFile();
                    // Replace removes every occurrence of the extension text, so "Entity.dgt"
                    // gives "Entity". Titles added here are not recorded in _displayedTemplates,
                    // and a later Populate drops them unless UpdateItemObject saved them first.
                    templateFile.Title = fileInfo.Name.Replace(fileInfo.Extension ,"");
                    templateFile.Path = fileInfo.FullName;
                    this.templateListBox.Items.Add(templateFile);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.grpProjectInfo = new System.Windows.Forms.GroupBox();
            this.btnAddTemplate = new System.Windows.Forms.Button();
            this.projectNamespaceTextBox = new System.Windows.Forms.TextBox();
            this.lblProjectNamespace = new System.Windows.Forms.Label();
            this.templateListBox = new System.Windows.Forms.CheckedListBox();
            this.lblTemplatePath = new System.Windows.Forms.Label();
            this.allSelectedCheckBox = new System.Windows.Forms.CheckBox();
            this.lblAllSelected = new System.Windows.Forms.Label();
            this.browseButton = new System.Windows.Forms.Button();
            this.outputPathTextBox = new System.Windows.Forms.TextBox();
            this.lblOutputPath = new System.Windows.Forms.Label();
            this.connectionStringTextBox = new System.Windows.Forms.TextBox();
            this.lblConnectionString = new System.Windows.Forms.Label();
            this.projectGenerateVersionUpDown = new System.Windows.Forms.NumericUpDown();
            this.lblProjectGenerateVersion = new System.Windows.Forms.Label();
            this.solutionNamespaceTextBox = new System.Windows.Forms.TextBox();
            this.lblSolutionNamespace = new System.Windows.Forms.Label();
            this.fbdOutputPath = new System.Windows.Forms.FolderBrowserDialog();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.grpProjectInfo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.projectGenerateVersionUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // grpProjectInfo
            // 
            this.grpProjectInfo.Controls.Add(this.btnAddTemplate);
            this.grpProjectInfo.Controls.Add(this.projectNamespaceTextBox);
            this.grpProjectInfo.Controls.Add(this.lblProjectNamespace);
            this.grpProjectInfo.Controls.Add(this.templateListBox);
            this.grpProjectInfo.Controls.Add(this.lblTemplatePath);
            this.grpProjectInfo.Controls.Add(this.allSelectedCheckBox);
            this.grpProjectInfo.Controls.Add(this.lblAllSelected);
            this.grpProjectInfo.Controls.Add(this.browseButton);
            this.grpProjectInfo.Controls.Add(this.outputPathTextBox);
            this.grpProjectInfo.Controls.Add(this.lblOutputPath);
            this.grpProjectInfo.Controls.Add(this.connectionStringTextBox);
            this.grpProjectInfo.Controls.Add(this.lblConnectionString);
            this.grpProjectInfo.Controls.Add(this.projectGenerateVersionUpDown);
            this.grpProjectInfo.Controls.Add(this.lblProjectGenerateVersion);
            this.grpProjectInfo.Controls.Add(this.solutionNamespaceTextBox);
            this.grpProjectInfo.Controls.Add(this.lblSolutionNamespace);
            this.grpProjectInfo.Location = new System.Drawing.Point(8, 8);
            this.grpProjectInfo.Name = "grpProjectInfo";
            this.grpProjectInfo.Size = new System.Drawing.Size(589, 325);
            this.grpProjectInfo.TabIndex = 1;
            this.grpProjectInfo.TabStop = false;
            this.grpProjectInfo.Text = "Project Information";
            // 
            // btnAddTemplate
            // 
            this.btnAddTemplate.Location = new System.Drawing.Point(489, 289);
            this.btnAddTemplate.Name = "btnAddTemplate";
            this.btnAddTemplate.Size = new System.Drawing.Size(94, 23);
            this.btnAddTemplate.TabIndex = 25;
            this.btnAddTemplate.Text = "Add Templates";
            this.btnAddTemplate.UseVisualStyleBackColor = true;
            this.btnAddTemplate.Click += new System.EventHandler(this.btnAddTemplate_Click);
            // 
            // projectNamespaceTextBox
            // 
            this.projectNamespaceTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.projectNamespaceTextBox.Location = new System.Drawing.Point(158, 47);
            this.projectNamespaceTextBox.Name = "projectNamespaceTextBox";
            this.projectNamespaceTextBox.Size = new System.Drawing.Size(256, 21);
            this.projectNamespaceTextBox.TabIndex = 1;
            // 
            // lblProjectNamespace
            // 
            this.lblProjectNamespace.Location = new System.Drawing.Point(8, 50);
            this.lblProjectNamespace.Name = "lblProjectNamespace";
            this.lblProjectNamespace.Size = new System.Drawing.Size(144, 16);
            this.lblProjectNamespace.TabIndex = 24;
            this.lblProjectNamespace.Text = "Project Namespace";
            // 
            // templateListBox
            // 
            this.templateListBox.FormattingEnabled = true;
            this.templateListBox.Location = new System.Drawing.Point(158, 183);
            this.templateListBox.Name = "templateListBox";
            this.templateListBox.Size = new System.Drawing.Size(425, 100);
            this.templateListBox.TabIndex = 7;
            // 
            // lblTemplatePath
            // 
            this.lblTemplatePath.Location = new System.Drawing.Point(8, 183);
            this.lblTemplatePath.Name = "lblTemplatePath";
            this.lblTemplatePath.Size = new System.Drawing.Size(144, 16);
            this.lblTemplatePath.TabIndex = 22;
            this.lblTemplatePath.Text = "Templates";
            // 
            // allSelectedCheckBox
            // 
            this.allSelectedCheckBox.AutoSize = true;
            this.allSelectedCheckBox.Location = new System.Drawing.Point(158, 103);
            this.allSelectedCheckBox.Name = "allSelectedCheckBox";
            this.allSelectedCheckBox.Size = new System.Drawing.Size(15, 14);
            this.allSelectedCheckBox.TabIndex = 3;
            this.allSelectedCheckBox.UseVisualStyleBackColor = true;
            // 
            // lblAllSelected
            // 
            this.lblAllSelected.AutoSize = true;
            this.lblAllSelected.Location = new System.Drawing.Point(8, 103);
            this.lblAllSelected.Name = "lblAllSelected";
            this.lblAllSelected.Size = new System.Drawing.Size(62, 13);
            this.lblAllSelected.TabIndex = 20;
            this.lblAllSelected.Text = "All Selected";
            // 
            // browseButton
            // 
            this.browseButton.Location = new System.Drawing.Point(553, 152);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(30, 21);
            this.browseButton.TabIndex = 6;
            this.browseButton.Text = "...";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // outputPathTextBox
            // 
            this.outputPathTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.outputPathTextBox.Location = new System.Drawing.Point(158, 152);
            this.outputPathTextBox.Name = "outputPathTextBox";
            this.outputPathTextBox.ReadOnly = true;
            this.outputPathTextBox.Size = new System.Drawing.Size(389, 21);
            this.outputPathTextBox.TabIndex = 5;
            // 
            // lblOutputPath
            // 
            this.lblOutputPath.Location = new System.Drawing.Point(8, 155);
            this.lblOutputPath.Name = "lblOutputPath";
            this.lblOutputPath.Size = new System.Drawing.Size(144, 16);
            this.lblOutputPath.TabIndex = 17;
            this.lblOutputPath.Text = "Output path";
            // 
            // connectionStringTextBox
            // 
            this.connectionStringTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.connectionStringTextBox.Location = new System.Drawing.Point(158, 125);
            this.connectionStringTextBox.Name = "connectionStringTextBox";
            this.connectionStringTextBox.Size = new System.Drawing.Size(425, 21);
            this.connectionStringTextBox.TabIndex = 4;
            // 
            // lblConnectionString
            // 
            this.lblConnectionString.Location = new System.Drawing.Point(8, 128);
            this.lblConnectionString.Name = "lblConnectionString";
            this.lblConnectionString.Size = new System.Drawing.Size(144, 16);
            this.lblConnectionString.TabIndex = 15;
            this.lblConnectionString.Text = "Connection string";
            // 
            // projectGenerateVersionUpDown
            // 
            this.projectGenerateVersionUpDown.Location = new System.Drawing.Point(158, 74);
            this.projectGenerateVersionUpDown.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.projectGenerateVersionUpDown.Minimum = new decimal(new int[] {
            -2147483648,
            0,
            0,
            -2147483648});
            this.projectGenerateVersionUpDown.Name = "projectGenerateVersionUpDown";
            this.projectGenerateVersionUpDown.Size = new System.Drawing.Size(120, 21);
            this.projectGenerateVersionUpDown.TabIndex = 2;
            // 
            // lblProjectGenerateVersion
            // 
            this.lblProjectGenerateVersion.Location = new System.Drawing.Point(8, 76);
            this.lblProjectGenerateVersion.Name = "lblProjectGenerateVersion";
            this.lblProjectGenerateVersion.Size = new System.Drawing.Size(144, 16);
            this.lblProjectGenerateVersion.TabIndex = 13;
            this.lblProjectGenerateVersion.Text = "Project Generate Version";
            // 
            // solutionNamespaceTextBox
            // 
            this.solutionNamespaceTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.solutionNamespaceTextBox.Location = new System.Drawing.Point(158, 20);
            this.solutionNamespaceTextBox.Name = "solutionNamespaceTextBox";
            this.solutionNamespaceTextBox.Size = new System.Drawing.Size(256, 21);
            this.solutionNamespaceTextBox.TabIndex = 0;
            // 
            // lblSolutionNamespace
            // 
            this.lblSolutionNamespace.Location = new System.Drawing.Point(8, 23);
            this.lblSolutionNamespace.Name = "lblSolutionNamespace";
            this.lblSolutionNamespace.Size = new System.Drawing.Size(144, 16);
            this.lblSolutionNamespace.TabIndex = 7;
            this.lblSolutionNamespace.Text = "Solution Namespace";
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // ProjectInfoControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grpProjectInfo);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.MinimumSize = new System.Drawing.Size(622, 382);
            this.Name = "ProjectInfoControl";
            this.Size = new System.Drawing.Size(622, 382);
            this.grpProjectInfo.ResumeLayout(false);
            this.grpProjectInfo.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.projectGenerateVersionUpDown)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
