/*
 * A modal list dialog: SelectProject fills it with product names, shows it and returns the chosen
 * index, and selection changes turn the OK button on or off.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Obvivia.Reseller.SOLVATEC
{
	/// <summary>
	/// Lets the user select a single product from a given list of products.
	/// </summary>
	public class FormSelectProduct : Form
	{
		private System.ComponentModel.IContainer components;
		private Button buttonCancel;
		private Label labelMessage;
		private Button buttonOK;
		private ListBox listProducts;
		public FormSelectProduct()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		#region Protected members
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			CenterToScreen();
		}
		#endregion

		#region Public members
		/// <summary>
		/// Returns the zero-based index of the chosen entry, or -1 on Cancel, on OK with nothing
		/// selected, or on any error. A DefaultIndex outside the list is one such error:
		/// ListBox.SelectedIndex rejects it and the exception is shown. Entries are appended, so a
		/// second call on the same form lists the choices twice.
		/// </summary>
		public int SelectProject(string[] Choices, int DefaultIndex)
		{
			int nResult;
			try
			{
				foreach (string sChoice in Choices)
				{
					listProducts.Items.Add(sChoice);
				}
				listProducts.SelectedIndex = DefaultIndex;
				if (ShowDialog() == DialogResult.OK && listProducts.SelectedItem!=null)
				{
					nResult = listProducts.SelectedIndex;
				}
				else
				{
					nResult=-1;
				}
			}
			catch (Exception exUnhandled)
			{
				ErrorService.Show(exUnhandled);
				nResult=-1;
			}
			return nResult;
		}
		#endregion

		#region Private members
		/// <summary>
		/// Runs only from SelectedIndexChanged, so before any selection change OK keeps its
		/// designer state; the SelectedItem check in SelectProject covers OK with nothing selected.
		/// </summary>
		private void SetEnable()
		{
			if (listProducts.SelectedIndex>-1)
			{
				buttonOK.Enabled=true;
			}
			else
			{
				buttonOK.Enabled=false;
			}
		}
		#endregion

		#region Event handling members
		private void listProducts_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetEnable();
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
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelMessage = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.listProducts = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(284, 118);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(80, 23);
			this.buttonCancel.TabIndex = 6;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// labelMessage
			// 
			this.labelMessage.Location = new System.Drawing.Point(12, 9);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new System.Drawing.Size(352, 42);
			this.labelMessage.TabIndex = 5;
			this.labelMessage.Text = "You may order any of the products shown below using the current project. Please s" +
				"elect a product from the list then click \'OK\' to continue.";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(198, 118);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(80, 23);
			this.buttonOK.TabIndex = 4;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			// 
			// listProducts
			// 
			this.listProducts.FormattingEnabled = true;
			this.listProducts.Location = new System.Drawing.Point(10, 56);
			this.listProducts.Name = "listProducts";
			this.listProducts.Size = new System.Drawing.Size(354, 56);
			this.listProducts.TabIndex = 7;
			this.listProducts.SelectedIndexChanged += new System.EventHandler(this.listProducts_SelectedIndexChanged);
			// 
			// FormSelectProduct
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(372, 149);
			this.Controls.Add(this.listProducts);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.labelMessage);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormSelectProduct";
			this.ShowInTaskbar = false;
			this.Text = "Select Product";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
