/*
 * Hosts a SqlConnectionUIControl bound to a private SqlConnectionProperties, which the control
 * updates as its boxes change; ConnectionString builds its string from that object each time it is
 * read, so it gives whatever is typed at that moment.
 */
using System.Windows.Forms;
using Microsoft.Data.ConnectionUI;

namespace Fenteto.GeneratorStudio.UI.Forms
{
	/// <summary>
	/// Asks for a SQL Server connection: server, SQL Server login and database. ConnectionString
	/// gives what was entered once the dialog closes with OK.
	/// </summary>
	public class SQLConnectionDialog : Form
	{
		private readonly SqlConnectionProperties _ConnectionProperties = new SqlConnectionProperties();

		private System.ComponentModel.IContainer components;
		private SqlConnectionUIControl sqlConnectionUIControl;
		private Button okButton;
		private Button cancelButton;

		public SQLConnectionDialog()
		{
			InitializeComponent();
			// Initialize has to come first, because LoadProperties fills the boxes from the object
			// that Initialize handed over.
			sqlConnectionUIControl.Initialize(_ConnectionProperties);
			sqlConnectionUIControl.LoadProperties();
		}

		public string ConnectionString
		{
			get { return _ConnectionProperties.ToFullString(); }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.sqlConnectionUIControl = new Microsoft.Data.ConnectionUI.SqlConnectionUIControl();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// sqlConnectionUIControl
			// 
			this.sqlConnectionUIControl.Location = new System.Drawing.Point(12, 12);
			this.sqlConnectionUIControl.Name = "sqlConnectionUIControl";
			this.sqlConnectionUIControl.Size = new System.Drawing.Size(340, 120);
			this.sqlConnectionUIControl.TabIndex = 0;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(196, 142);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(277, 142);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			// 
			// SQLConnectionDialog
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(364, 177);
			this.Controls.Add(this.sqlConnectionUIControl);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SQLConnectionDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Connect to SQL Server";
			this.ResumeLayout(false);

		}

		#endregion
	}
}
