/*
 * Shows a fixed-size about dialog with descriptive text, two pictures and four link labels. Each
 * link's click handler passes that label's own text to OpenUrl, which starts the platform's opener
 * for it. The constructor runs InitializeComponent, which assigns the Text values the handlers
 * read.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Fenteto.GeneratorStudio.UI
{
	public class AboutForm : Form
	{
		private GroupBox grpAbout;
		private Label lblAbout2;
		private Label lblAbout;

		private LinkLabel llblProjectLink;
		private Label lblObretra;
		private Label lblTheFenteTor;
		private LinkLabel llblLicense;
		private Label lblLicense;
        private IContainer components;
        private PictureBox pictureBox1;
        private PictureBox pictureBox2;
        private LinkLabel llblObretra;
        private LinkLabel llblFenteto;

		/// <summary>
		/// Disposes the designer container only on an explicit Dispose, not from a finalizer, then
		/// lets the base form release its controls.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && this.components != null )
			{
				this.components.Dispose();
			}
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Layout is suspended while controls are created and added, then resumed once all are
		/// placed.
		/// </summary>
		private void InitializeComponent() {
			this.pictureBox1 = new PictureBox();
			this.pictureBox2 = new PictureBox();
			this.llblObretra = new LinkLabel();
			this.llblFenteto = new LinkLabel();
			this.grpAbout = new GroupBox();
			this.lblAbout = new Label();
			this.lblAbout2 = new Label();
			this.lblTheFenteTor = new Label();
			this.lblObretra = new Label();
			this.llblProjectLink = new LinkLabel();
			this.lblLicense = new Label();
			this.llblLicense = new LinkLabel();
			((ISupportInitialize)(this.pictureBox1)).BeginInit();
			((ISupportInitialize)(this.pictureBox2)).BeginInit();
			this.grpAbout.SuspendLayout();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = global::Fenteto.GeneratorStudio.UI.Properties.Resources.Fentetor;
			this.pictureBox1.Location = new Point(19, 154);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new Size(80, 80);
			this.pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// pictureBox2
			// 
			this.pictureBox2.Image = global::Fenteto.GeneratorStudio.UI.Properties.Resources.ObreTra;
			this.pictureBox2.Location = new Point(19, 240);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new Size(80, 80);
			this.pictureBox2.SizeMode = PictureBoxSizeMode.Zoom;
			this.pictureBox2.TabIndex = 1;
			this.pictureBox2.TabStop = false;
			// 
			// llblObretra
			// 
			this.llblObretra.AutoSize = true;
			this.llblObretra.Location = new Point(105, 273);
			this.llblObretra.Name = "llblObretra";
			this.llblObretra.Size = new Size(126, 13);
			this.llblObretra.TabIndex = 2;
			this.llblObretra.TabStop = true;
			this.llblObretra.Text = "http://www.obretra.example";
			this.llblObretra.LinkClicked += new LinkLabelLinkClickedEventHandler(this.llblObretra_LinkClicked);
			// 
			// llblFenteto
			// 
			this.llblFenteto.AutoSize = true;
			this.llblFenteto.Location = new Point(105, 186);
			this.llblFenteto.Name = "llblFenteto";
			this.llblFenteto.Size = new Size(137, 13);
			this.llblFenteto.TabIndex = 3;
			this.llblFenteto.TabStop = true;
			this.llblFenteto.Text = "http://www.fenteto.example";
			this.llblFenteto.LinkClicked += new LinkLabelLinkClickedEventHandler(this.llblFenteto_LinkClicked);
			// 
			// grpAbout
			// 
            this.grpAbout.Controls.Add(this.llblLicense);
            this.grpAbout.Controls.Add(this.lblLicense);
            this.grpAbout.Controls.Add(this.llblProjectLink);
            this.grpAbout.Controls.Add(this.lblObretra);
            this.grpAbout.Controls.Add(this.lblTheFenteTor);
            this.grpAbout.Controls.Add(this.lblAbout2);
            this.grpAbout.Controls.Add(this.lblAbout);
            this.grpAbout.Controls.Add(this.pictureBox1);
            this.grpAbout.Controls.Add(this.llblFenteto);
            this.grpAbout.Controls.Add(this.pictureBox2);
            this.grpAbout.Controls.Add(this.llblObretra); grpAbout.FlatStyle = FlatStyle.System;
			this.grpAbout.Location = new Point(12, 12);
			this.grpAbout.Name = "grpAbout";
			this.grpAbout.Size = new Size(342, 335);
			this.grpAbout.TabIndex = 4;
			this.grpAbout.TabStop = false;
			this.grpAbout.Text = "About Generator Studio";
			// 
			// lblAbout
			// 
			this.lblAbout.Location = new Point(16, 22);
			this.lblAbout.Name = "lblAbout";
			this.lblAbout.Size = new Size(320, 44);
			this.lblAbout.TabIndex = 4;
			this.lblAbout.Text = "Generator Studio is a tool that allows for the generation of code files from NVelocity template files.";
			// 
			// lblAbout2
			// 
			this.lblAbout2.Location = new Point(16, 54);
			this.lblAbout2.Name = "lblAbout2";
			this.lblAbout2.Size = new Size(320, 32);
			this.lblAbout2.TabIndex = 5;
			this.lblAbout2.Text = "Generator Studio was created and it maintained by ObreTra and The Fentetor and h" +
				"oasted on CodePlex as and open project.";
			// 
			// lblTheFenteTor
			// 
			this.lblTheFenteTor.AutoSize = true;
			this.lblTheFenteTor.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.lblTheFenteTor.Location = new Point(105, 163);
			this.lblTheFenteTor.Name = "lblTheFenteTor";
			this.lblTheFenteTor.Size = new Size(87, 13);
			this.lblTheFenteTor.TabIndex = 6;
			this.lblTheFenteTor.Text = "The Fentetor";
			// 
			// lblObretra
			// 
			this.lblObretra.AutoSize = true;
			this.lblObretra.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.lblObretra.Location = new Point(105, 249);
			this.lblObretra.Name = "lblObretra";
			this.lblObretra.Size = new Size(51, 13);
			this.lblObretra.TabIndex = 7;
			this.lblObretra.Text = "ObreTra";
			// 
			// llblProjectLink
			// 
			this.llblProjectLink.AutoSize = true;
			this.llblProjectLink.Location = new Point(56, 86);
			this.llblProjectLink.Name = "llblProjectLink";
			this.llblProjectLink.Size = new Size(218, 13);
			this.llblProjectLink.TabIndex = 8;
			this.llblProjectLink.TabStop = true;
			this.llblProjectLink.Text = "http://www.codeplex.com/generatorstudio/";
			this.llblProjectLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.llblProjectLink_LinkClicked);
			// 
			// lblLicense
			// 
			this.lblLicense.Location = new Point(16, 106);
			this.lblLicense.Name = "lblLicense";
			this.lblLicense.Size = new Size(320, 14);
			this.lblLicense.TabIndex = 9;
			this.lblLicense.Text = "Generator Studio is released under the following license:";
			// 
			// llblLicense
			// 
			this.llblLicense.AutoSize = true;
			this.llblLicense.Location = new Point(48, 120);
			this.llblLicense.Name = "llblLicense";
			this.llblLicense.Size = new Size(250, 13);
			this.llblLicense.TabIndex = 10;
			this.llblLicense.TabStop = true;
			this.llblLicense.Text = "http://www.codeplex.com/generatorstudio/license";
			this.llblLicense.LinkClicked += new LinkLabelLinkClickedEventHandler(this.llblLicense_LinkClicked);
			// 
			// AboutForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(366, 359);
			this.Controls.Add(this.grpAbout);
			this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "AboutForm";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "About";
			((ISupportInitialize)(this.pictureBox1)).EndInit();
			((ISupportInitialize)(this.pictureBox2)).EndInit();
			this.grpAbout.ResumeLayout(false);
			this.grpAbout.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		public AboutForm()
		{
            this.InitializeComponent();
		}

		/// <summary>
		/// Mono 6 no longer hands a URL given to Process.Start to the desktop, so on Unix it goes
		/// to xdg-open, the desktop's own opener.
		/// </summary>
		internal static void OpenUrl(string url)
		{
			// Unix platforms launch xdg-open with the URL as its argument; all others hand the URL
			// itself to Process.Start.
			if (System.Environment.OSVersion.Platform == System.PlatformID.Unix)
			{
				Process.Start("xdg-open", url);
			}
			else
			{
				Process.Start(url);
			}
		}

		private void llblFenteto_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The displayed text is also the target, so editing it changes where the click leads;
			// OpenUrl hands the URL to the shell's default browser.
			OpenUrl(this.llblFenteto.Text);
		}

		private void llblObretra_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			OpenUrl(this.llblObretra.Text);
		}

		private void llblLicense_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			OpenUrl(this.llblLicense.Text);
		}

		private void llblProjectLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			OpenUrl(this.llblProjectLink.Text);
		}

	}
}
