/*
 * A fixed-size modal dialog shows an error prompt with an OK button, and can add a Details button.
 * Details opens a FormDebugReport built from the prompt and a stored trace dump. The warning icon
 * is painted onto the form directly, while its PictureBox stays hidden and only supplies the
 * image.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obvivia.Reseller.SOLVATEC

{
	/// <summary>
	/// Dialog that displays an error message.
	/// </summary>
	public class FormError : System.Windows.Forms.Form
	{
		#region Private Attributes
		/// <summary>
		/// Set by each ShowError call and read only by the Details handler; the two-argument
		/// overload sets it to an empty string.
		/// </summary>
		private string sTraceDump;
		#endregion

		#region Form Designer Fields
		private System.Windows.Forms.Label labelPrompt;
		private System.Windows.Forms.Button cmdDetails;
		private System.Windows.Forms.Button cmdClose;
		private System.Windows.Forms.PictureBox picWarning;

		private System.ComponentModel.Container components = null;
		#endregion

		#region Constructors and Destructors
		/// <summary>
		/// Constructor.
		/// </summary>
		public FormError()
		{
			InitializeComponent();

			LoadControlResources();

			// Details starts hidden; the two-argument ShowError hides it again and the
			// three-argument one shows it.
			cmdDetails.Visible = false;
		}

		/// <summary>
		/// Loads the control appearance.
		/// </summary>
		private void LoadControlResources()
		{
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormError));
			this.labelPrompt = new System.Windows.Forms.Label();
			this.cmdDetails = new System.Windows.Forms.Button();
			this.cmdClose = new System.Windows.Forms.Button();
			this.picWarning = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.picWarning)).BeginInit();
			this.SuspendLayout();
			// 
			// labelPrompt
			// 
			this.labelPrompt.Location = new System.Drawing.Point(88, 16);
			this.labelPrompt.Name = "labelPrompt";
			this.labelPrompt.Size = new System.Drawing.Size(344, 64);
			this.labelPrompt.TabIndex = 9;
			this.labelPrompt.Text = "<prompt>";
			this.labelPrompt.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cmdDetails
			// 
			this.cmdDetails.Location = new System.Drawing.Point(232, 96);
			this.cmdDetails.Name = "cmdDetails";
			this.cmdDetails.Size = new System.Drawing.Size(96, 24);
			this.cmdDetails.TabIndex = 7;
			this.cmdDetails.Text = "Details";
			this.cmdDetails.Click += new System.EventHandler(this.cmdDetails_Click);
			// 
			// cmdClose
			// 
			this.cmdClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdClose.Location = new System.Drawing.Point(336, 96);
			this.cmdClose.Name = "cmdClose";
			this.cmdClose.Size = new System.Drawing.Size(96, 24);
			this.cmdClose.TabIndex = 8;
			this.cmdClose.Text = "OK";
			// 
			// picWarning
			// 
			this.picWarning.Image = ((System.Drawing.Image)(resources.GetObject("picWarning.Image")));
			this.picWarning.Location = new System.Drawing.Point(8, 8);
			this.picWarning.Name = "picWarning";
			this.picWarning.Size = new System.Drawing.Size(64, 64);
			this.picWarning.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.picWarning.TabIndex = 10;
			this.picWarning.TabStop = false;
			this.picWarning.Visible = false;
			// 
			// FormError
			// 
			this.AcceptButton = this.cmdClose;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cmdClose;
			this.ClientSize = new System.Drawing.Size(440, 127);
			this.ControlBox = false;
			this.Controls.Add(this.picWarning);
			this.Controls.Add(this.labelPrompt);
			this.Controls.Add(this.cmdDetails);
			this.Controls.Add(this.cmdClose);
			this.Cursor = System.Windows.Forms.Cursors.No;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormError";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Error Notification";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.FormError_Paint);
			((System.ComponentModel.ISupportInitialize)(this.picWarning)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		
		/// <summary>
		/// Draws the warning image on the dialog.
		/// </summary>
		private void FormError_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				// picWarning is invisible, so its image is drawn at (16, 8) on every repaint
				// instead.
				e.Graphics.DrawImageUnscaled(picWarning.Image, 16, 8);

				return;
			}
			catch (Exception ex)
			{
				ErrorService.Log(ex);
			}
		}

		#endregion

		#endregion

		#region Control Processing
		/// <summary>
		/// Shows the dump window
		/// </summary>
		private void cmdDetails_Click(object sender, System.EventArgs e)
		{
			try
			{
				// A new report form is built on each click and shown modally with this dialog as
				// its owner.
				FormDebugReport dlgRpt = new FormDebugReport();
				dlgRpt.ShowError(this, labelPrompt.Text, sTraceDump);
			}
			catch (Exception ex)
			{
				MessageBox.Show(string.Format("Error showing details.  {0}", ex.Message));
			}
		}
		#endregion

		#region Display Interface
		/// <summary>
		/// Shows the dialog with the specified error message.
		/// </summary>
		public void ShowError(Control HostForm, string Prompt)
		{
			// The designer sets the form cursor to No, so both overloads reset it to Default
			// before showing the dialog.
			this.Cursor				= System.Windows.Forms.Cursors.Default;
			sTraceDump				= "";
			cmdDetails.Visible		= false;
			labelPrompt.Text		= Prompt;
			this.ShowDialog(HostForm);
		}

		/// <summary>
		/// Shows the dialog with the specified error message and trace dump.
		/// </summary>
		public void ShowError(Control HostForm, string Prompt, string TraceDump)
		{
			this.Cursor				= System.Windows.Forms.Cursors.Default;
			sTraceDump				= TraceDump;
			cmdDetails.Visible		= true;
			labelPrompt.Text		= Prompt;
			this.ShowDialog(HostForm);
		}
		#endregion
	}

}
