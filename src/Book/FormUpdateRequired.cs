/*
 * A dialog telling the user to install a software update before uploading and buying a project,
 * with a link that opens the download page and a Close button that acts as Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Obvivia.Reseller.SOLVATEC.Book
{
	/// <summary>
	/// Tells the user that a software update is needed before the project can be uploaded and purchased.
	/// </summary>
	public class FormUpdateRequired : Form
	{
		private System.ComponentModel.IContainer components;
		private Label labelMain;
		private Label labelNote;
		private LinkLabel linkDownload;
		private Button buttonClose;

		public FormUpdateRequired()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Opens the address through the shell's default handler. If that throws, it retries by
		/// starting IEXPLORE.EXE with the address, and an exception from the retry is not caught
		/// here.
		/// </summary>
		private void SafeProcessStart(string sWeb)
		{
			try
			{
				System.Diagnostics.Process.Start(sWeb);
			}
			catch
			{
				System.Diagnostics.Process.Start("IEXPLORE.EXE", sWeb);
			}
		}

		private void linkDownload_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			SafeProcessStart(@"http://updates.example/channels/mystory/ms4/AUS_software_updates.htm");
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
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelMain = new System.Windows.Forms.Label();
			this.labelNote = new System.Windows.Forms.Label();
			this.linkDownload = new System.Windows.Forms.LinkLabel();
			this.buttonClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelMain
			// 
			this.labelMain.Location = new System.Drawing.Point(12, 12);
			this.labelMain.Name = "labelMain";
			this.labelMain.Size = new System.Drawing.Size(421, 52);
			this.labelMain.TabIndex = 0;
			this.labelMain.Text = "You must download and install the latest update to the software before you can up" +
				"load and purchase this project.  You will not have to recreate your project.";
			// 
			// labelNote
			// 
			this.labelNote.Location = new System.Drawing.Point(13, 61);
			this.labelNote.Name = "labelNote";
			this.labelNote.Size = new System.Drawing.Size(421, 37);
			this.labelNote.TabIndex = 1;
			this.labelNote.Text = "NOTE: You will have to exit the application in order to install the update.";
			// 
			// linkDownload
			// 
			this.linkDownload.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.linkDownload.ForeColor = System.Drawing.Color.MediumBlue;
			this.linkDownload.Location = new System.Drawing.Point(12, 108);
			this.linkDownload.Name = "linkDownload";
			this.linkDownload.Size = new System.Drawing.Size(182, 28);
			this.linkDownload.TabIndex = 2;
			this.linkDownload.TabStop = true;
			this.linkDownload.Text = "Download the update";
			this.linkDownload.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkDownload_LinkClicked);
			// 
			// buttonClose
			// 
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.Location = new System.Drawing.Point(345, 108);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(88, 24);
			this.buttonClose.TabIndex = 5;
			this.buttonClose.Text = "Close";
			// 
			// FormUpdateRequired
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(442, 141);
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.linkDownload);
			this.Controls.Add(this.labelNote);
			this.Controls.Add(this.labelMain);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormUpdateRequired";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Software update required";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
