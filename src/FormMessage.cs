/*
 * Shows a modal message with OK and an optional Cancel button, owned by
 * ErrorService.MessageFormOwner. ShowMessage only sets the text and the buttons on the
 * designer-built layout.
 */
using System;
using System.Windows.Forms;

namespace Obvivia.Reseller.SOLVATEC
{
	/// <summary>
	/// Modal message dialog with an OK button, and a Cancel button when asked for.
	/// </summary>
	public class FormMessage : Form
	{
		private System.ComponentModel.IContainer components = null;
		private Label labelMessage;
		private Button buttonOK;
		private Button buttonCancel;

		public FormMessage()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		#region Public members
		public DialogResult ShowMessage( string Prompt )
		{
			return ShowMessage( Prompt, false );
		}

		/// <summary>
		/// Shows the prompt modally and returns OK, or Cancel when ShowCancel is set and the user
		/// cancels.
		/// </summary>
		public DialogResult ShowMessage( string Prompt, bool ShowCancel )
		{
			labelMessage.Text = Prompt;
			buttonCancel.Visible = ShowCancel;
			if( !ShowCancel )
				buttonOK.Left = buttonCancel.Left;
			// Closing the window with its close box also returns Cancel, even when no Cancel
			// button is shown.
			return ShowDialog( ErrorService.MessageFormOwner );
		}
		#endregion

		#region Public default members
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.labelMessage = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelMessage
			// 
			this.labelMessage.Location = new System.Drawing.Point(12, 9);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new System.Drawing.Size(352, 70);
			this.labelMessage.TabIndex = 0;
			this.labelMessage.Text = "<message>";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(198, 86);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(80, 23);
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(284, 86);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(80, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// FormMessage
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(372, 117);
			this.Controls.Add(this.labelMessage);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormMessage";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Message";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
