/*
 * Asks whether to order the current project as a bound book or as page prints. Each order button
 * stores the choice and closes the form with OK, while Cancel closes it with Cancel. Callers
 * should read ProductType only after ShowDialog returns OK.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Obvivia.Reseller.SOLVATEC
{
    public class FormSelectProvider : Form
    {
        private IContainer components;
        private Button buttonPagePrints;
        private Button buttonBook;
        private Label labelMessage;
        private Button buttonCancel;

        /// <summary>
        /// Keeps the enum's default value until a button is clicked, so it means nothing after
        /// Cancel.
        /// </summary>
        private OrderProductType typeOrder;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.buttonPagePrints = new Button();
            this.buttonBook = new Button();
            this.labelMessage = new Label();
            this.buttonCancel = new Button();
            SuspendLayout();
            // 
            // buttonPagePrints
            // 
            this.buttonPagePrints.Location = new System.Drawing.Point(143, 65);
            this.buttonPagePrints.Name = "buttonPagePrints";
            this.buttonPagePrints.Size = new System.Drawing.Size(125, 23);
            this.buttonPagePrints.TabIndex = 0;
            this.buttonPagePrints.Text = "Order Page Prints";
            this.buttonPagePrints.UseVisualStyleBackColor = true;
            this.buttonPagePrints.Click += new EventHandler(this.buttonPagePrints_Click);
            // 
            // buttonBook
            // 
            this.buttonBook.Location = new System.Drawing.Point(12, 65);
            this.buttonBook.Name = "buttonBook";
            this.buttonBook.Size = new System.Drawing.Size(125, 23);
            this.buttonBook.TabIndex = 1;
            this.buttonBook.Text = "Order Book";
            this.buttonBook.UseVisualStyleBackColor = true;
            this.buttonBook.Click += new EventHandler(this.buttonBook_Click);
            // 
            // labelMessage
            // 
            this.labelMessage.Location = new System.Drawing.Point(9, 9);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(390, 53);
            this.labelMessage.TabIndex = 2;
            this.labelMessage.Text = "You may order the current project as either a bound book or as a set of individu" +
                "al page prints.  Please indicate what you would like to do by clicking the appro" +
                "priate button below.";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(274, 65);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(125, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // FormSelectProvider
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(406, 95);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.buttonBook);
            this.Controls.Add(this.buttonPagePrints);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSelectProvider";
            this.Text = "Select Product";
            this.ResumeLayout(false);
        }

        public FormSelectProvider()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.CenterToScreen();
        }

        public OrderProductType ProductType
        {
            get { return this.typeOrder; }
        }

        private void buttonBook_Click(object sender, EventArgs e)
        {
            this.typeOrder = OrderProductType.Storybook;
            // On a modal form, setting DialogResult closes it and makes ShowDialog return OK.
            this.DialogResult = DialogResult.OK;
        }

        private void buttonPagePrints_Click(object sender, EventArgs e)
        {
            this.typeOrder = OrderProductType.PagePrints;
            this.DialogResult = DialogResult.OK;
        }
    }
}
