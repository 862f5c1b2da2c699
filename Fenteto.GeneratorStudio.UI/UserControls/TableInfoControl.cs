/*
 * Shows read-only details of a Table: its name, whether it is a view, and its last generation date
 * and version. It also lets the user toggle the table's Active setting and the active flag of each
 * parent and child table. Populate clears the two lists, stores the table and calls LoadForm to
 * fill the controls. UpdateItemObject later copies the checkbox states back into the same Table,
 * matching them by list position.
 */
namespace Fenteto.GeneratorStudio.UI.UserControls
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Fenteto.GeneratorStudio.Library.Domain;

    public class TableInfoControl : UserControl
    {
        private Table _ItemObject;

        private IContainer components;
        private GroupBox groupBox1;
        private Label lblInfo1;
        private TextBox lblTableName;
        private TextBox txtGenVersion;
        private TextBox txtGenDate;
        private Label label4;
        private Label label5;
        private GroupBox groupBox2;
        private CheckedListBox lstChildTables;
        private CheckedListBox lstParentTables;
        private Label label2;
        private Label label1;
        private TextBox txtIsView;
        private Label lblIsView;
        private CheckBox chkActive;
        private Label label7;
        private CheckBox chkCheckAll;

        /// <summary>
        /// Only builds the controls; a table must be supplied through Populate before any other
        /// method is used.
        /// </summary>
        private TableInfoControl()
        {
            this.InitializeComponent();
        }

        public TableInfoControl(Project project, Table table)
            : this()
        {
            this.Populate(project, table);
        }

        /// <summary>
        /// Returns the same Table it was given, now changed, not a copy.
        /// </summary>
        public Table UpdateItemObject()
        {
            _ItemObject.Settings.Active = this.chkActive.Checked;

            for (int i = 0; i < lstParentTables.Items.Count; i++)
            {
                // List position i maps to ParentTables[i] because LoadForm adds them in that order
                // and the list is not sorted. If the table's collections change after Populate,
                // the positions no longer line up.
                _ItemObject.ParentTables[i].IsActive = this.lstParentTables.GetItemChecked(i);
            }

            for (int i = 0; i < lstChildTables.Items.Count; i++)
            {
                _ItemObject.ChildTables[i].IsActive = this.lstChildTables.GetItemChecked(i);
            }
          
            return _ItemObject;
        }

        private void LoadForm()
        {
            this.Tag = _ItemObject;
            // Resetting it means ticking it again raises CheckedChanged. Unticking does nothing,
            // because the handler acts only when it is checked.
            this.chkCheckAll.Checked = false;
            this.txtIsView.Text = _ItemObject.IsView ? "True" : "False";
            this.groupBox1.Text = _ItemObject.IsView ? "View Information" : "Table Information";

            // DateTime.MinValue, the default for an unset date, is shown as "Never".
            if (_ItemObject.Settings.LastGenerateDate == DateTime.MinValue)
            {
                this.txtGenDate.Text = "Never";
            }
            else
            {
                // HH is a 24-hour hour.
                this.txtGenDate.Text = _ItemObject.Settings.LastGenerateDate.ToString("dd MMM yyyy HH:mm:ss"); 
            }
            // The custom format "0" prints a whole number with no group separators.
            this.txtGenVersion.Text = _ItemObject.Settings.LastGenerateVersion.ToString("0");
            
            this.chkActive.Checked = _ItemObject.Settings.Active;

            for (int i = 0; i < _ItemObject.ParentTables.Count; i++)
            {
                // Each relation appears ticked if it is active; its text comes from the object's
                // ToString.
                this.lstParentTables.Items.Add(_ItemObject.ParentTables[i], _ItemObject.ParentTables[i].IsActive);    
            }

            for (int i = 0; i < _ItemObject.ChildTables.Count; i++)
            {
                this.lstChildTables.Items.Add(_ItemObject.ChildTables[i], _ItemObject.ChildTables[i].IsActive);
            }
        }

        /// <summary>
        /// The lists must be cleared before LoadForm, because LoadForm only appends. Without the
        /// clear, a second call would double every entry.
        /// </summary>
        public void Populate(Project project, Table table)
        {
            lblTableName.Text = table.Name;
            lstParentTables.Items.Clear();
            lstChildTables.Items.Clear();    
            
            _ItemObject = table;

            LoadForm();
        }

        /// <summary>
        /// Does the same as the other overload without the project argument.
        /// </summary>
        public void Populate(Table popTable)
        {
            lblTableName.Text = popTable.Name;
            lstParentTables.Items.Clear();
            lstChildTables.Items.Clear();

            _ItemObject = popTable;
        
            LoadForm();
        }

        /// <summary>
        /// Only ticks every parent and child entry; unticking leaves them as they are, and the
        /// table's Active box is not touched.
        /// </summary>
        private void chkCheckAll_CheckedChanged(object sender, EventArgs e)
        {
            if (this.chkCheckAll.Checked)
            {
                for (int i = 0; i < lstParentTables.Items.Count; i++)
                {
                    this.lstParentTables.SetItemChecked(i, true);
                }

                for (int i = 0; i < lstChildTables.Items.Count; i++)
                {
                    this.lstChildTables.SetItemChecked(i, true);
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
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chkActive = new System.Windows.Forms.CheckBox();
            this.label7 = new System.Windows.Forms.Label();
            this.txtIsView = new System.Windows.Forms.TextBox();
            this.lblIsView = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.txtGenVersion = new System.Windows.Forms.TextBox();
            this.txtGenDate = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.lblTableName = new System.Windows.Forms.TextBox();
            this.lblInfo1 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.chkCheckAll = new System.Windows.Forms.CheckBox();
            this.lstChildTables = new System.Windows.Forms.CheckedListBox();
            this.lstParentTables = new System.Windows.Forms.CheckedListBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.chkActive);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.txtIsView);
            this.groupBox1.Controls.Add(this.lblIsView);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.txtGenVersion);
            this.groupBox1.Controls.Add(this.txtGenDate);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.lblTableName);
            this.groupBox1.Controls.Add(this.lblInfo1);
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(600, 157);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Table Information";
            // 
            // chkActive
            // 
            this.chkActive.AutoSize = true;
            this.chkActive.Location = new System.Drawing.Point(160, 132);
            this.chkActive.Name = "chkActive";
            this.chkActive.Size = new System.Drawing.Size(15, 14);
            this.chkActive.TabIndex = 18;
            this.chkActive.UseVisualStyleBackColor = true;
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(8, 132);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(144, 16);
            this.label7.TabIndex = 17;
            this.label7.Text = "Active";
            // 
            // txtIsView
            // 
            this.txtIsView.BackColor = System.Drawing.SystemColors.Window;
            this.txtIsView.Location = new System.Drawing.Point(160, 51);
            this.txtIsView.Name = "txtIsView";
            this.txtIsView.ReadOnly = true;
            this.txtIsView.Size = new System.Drawing.Size(139, 21);
            this.txtIsView.TabIndex = 16;
            // 
            // lblIsView
            // 
            this.lblIsView.Location = new System.Drawing.Point(8, 53);
            this.lblIsView.Name = "lblIsView";
            this.lblIsView.Size = new System.Drawing.Size(144, 16);
            this.lblIsView.TabIndex = 15;
            this.lblIsView.Text = "Is View";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(10, 107);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(144, 16);
            this.label5.TabIndex = 12;
            this.label5.Text = "Last Generate Version";
            // 
            // txtGenVersion
            // 
            this.txtGenVersion.BackColor = System.Drawing.SystemColors.Window;
            this.txtGenVersion.Location = new System.Drawing.Point(160, 105);
            this.txtGenVersion.Name = "txtGenVersion";
            this.txtGenVersion.ReadOnly = true;
            this.txtGenVersion.Size = new System.Drawing.Size(139, 21);
            this.txtGenVersion.TabIndex = 11;
            // 
            // txtGenDate
            // 
            this.txtGenDate.BackColor = System.Drawing.SystemColors.Window;
            this.txtGenDate.Location = new System.Drawing.Point(160, 78);
            this.txtGenDate.Name = "txtGenDate";
            this.txtGenDate.ReadOnly = true;
            this.txtGenDate.Size = new System.Drawing.Size(139, 21);
            this.txtGenDate.TabIndex = 10;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(10, 80);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(144, 16);
            this.label4.TabIndex = 9;
            this.label4.Text = "Last Generate Date";
            // 
            // lblTableName
            // 
            this.lblTableName.BackColor = System.Drawing.SystemColors.Window;
            this.lblTableName.Location = new System.Drawing.Point(160, 24);
            this.lblTableName.Name = "lblTableName";
            this.lblTableName.ReadOnly = true;
            this.lblTableName.Size = new System.Drawing.Size(430, 21);
            this.lblTableName.TabIndex = 6;
            // 
            // lblInfo1
            // 
            this.lblInfo1.Location = new System.Drawing.Point(8, 27);
            this.lblInfo1.Name = "lblInfo1";
            this.lblInfo1.Size = new System.Drawing.Size(144, 16);
            this.lblInfo1.TabIndex = 1;
            this.lblInfo1.Text = "Table Name";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.chkCheckAll);
            this.groupBox2.Controls.Add(this.lstChildTables);
            this.groupBox2.Controls.Add(this.lstParentTables);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Location = new System.Drawing.Point(8, 171);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(600, 329);
            this.groupBox2.TabIndex = 13;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Additional Class Information";
            // 
            // chkCheckAll
            // 
            this.chkCheckAll.AutoSize = true;
            this.chkCheckAll.Location = new System.Drawing.Point(158, 0);
            this.chkCheckAll.Name = "chkCheckAll";
            this.chkCheckAll.Size = new System.Drawing.Size(68, 17);
            this.chkCheckAll.TabIndex = 17;
            this.chkCheckAll.Text = "Select all";
            this.chkCheckAll.UseVisualStyleBackColor = true;
            this.chkCheckAll.CheckedChanged += new System.EventHandler(this.chkCheckAll_CheckedChanged);
            // 
            // lstChildTables
            // 
            this.lstChildTables.CheckOnClick = true;
            this.lstChildTables.FormattingEnabled = true;
            this.lstChildTables.Location = new System.Drawing.Point(158, 173);
            this.lstChildTables.Name = "lstChildTables";
            this.lstChildTables.Size = new System.Drawing.Size(432, 148);
            this.lstChildTables.TabIndex = 16;
            // 
            // lstParentTables
            // 
            this.lstParentTables.CheckOnClick = true;
            this.lstParentTables.FormattingEnabled = true;
            this.lstParentTables.Location = new System.Drawing.Point(158, 22);
            this.lstParentTables.Name = "lstParentTables";
            this.lstParentTables.Size = new System.Drawing.Size(432, 148);
            this.lstParentTables.TabIndex = 15;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(6, 173);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(144, 16);
            this.label2.TabIndex = 14;
            this.label2.Text = "Child Tables";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(6, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(144, 16);
            this.label1.TabIndex = 13;
            this.label1.Text = "Parent Tables";
            // 
            // TableInfoControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.MinimumSize = new System.Drawing.Size(622, 382);
            this.Name = "TableInfoControl";
            this.Size = new System.Drawing.Size(622, 510);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
