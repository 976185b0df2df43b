/*
 * Runs a modal wizard that signs the user in, collects cover choices, starts a web order and then
 * shows upload progress, completion, cancellation or an error for the shared RemoteJob.
 * PurchaseBook starts a new purchase and PurchaseMonitor reattaches to an upload already running.
 * Both take RemoteJob.CurrentJob, hook its StateChanged and JobProgress events, show the dialog
 * and unhook in a finally block. The event handlers only record values and raise a flag. A 250 ms
 * heartbeat timer then calls UpdateDisplay, which picks one stacked panel and its buttons from the
 * job's CurrentState. Button handlers call job methods such as Login, PrepareOrder,
 * BeginOrder/ExecuteOrder, Abort and Acknowledge, and the resulting state changes drive the next
 * redraw.
 */
#region using statements

using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Web;
using Microsoft.Win32;
using System.Runtime.InteropServices;

using Obvivia.Interfaces.OrderProvider;

#endregion

namespace Obvivia.Reseller.SOLVATEC.Book
{
	using PhotoCenterSettings = Obvivia.Reseller.SOLVATEC.PagePrint.PhotoCenterSettings;

	/// <summary>
	/// The seven step panels all sit at (128,84) with size 372×228, stacked on top of one another.
	/// Each UpdateDisplay* method calls HidePanels and then makes one of them visible; the Canceled
	/// state reuses panelError.
	/// </summary>
	public class FormRemotePurchase : System.Windows.Forms.Form
	{
		#region private variables
		/// <summary>
		/// The job whose CurrentState decides what is shown. It stays null until PurchaseBook or
		/// PurchaseMonitor assigns it, which is why the close and abort handlers test for null.
		/// </summary>
		private RemoteJob objJob = null;
		/// <summary>
		/// Set by the job event handlers and by a WebException during login, and cleared at the
		/// start of UpdateDisplay. timerHeartbeat_Tick redraws only while it is true.
		/// </summary>
		private bool bUpdateDisplay = false;
		/// <summary>
		/// Makes OnActivated focus the username box on the first activation only, so switching back
		/// to the dialog later does not steal focus.
		/// </summary>
		private bool bActivated = false;

		/// <summary>
		/// Order data and project spec captured by PurchaseBook. orderCover may be null, but
		/// orderPages is required.
		/// </summary>
		private OrderWrapper orderData = null;
		private OrderSection orderCover = null;
		private OrderSection orderPages = null;
		/// <summary>
		/// Built when Next is pressed in the OrderOptions state and reused by the later StartOrder
		/// step, so it must survive between the two clicks.
		/// </summary>
		private CoverOrderInfo coverInfo = null;
		private ProjectSpec objProject = null;

		/// <summary>
		/// True only when the project has a stock cover section. When false, a successful login
		/// skips the cover choice and calls StartOrder with an empty CoverOrderInfo.
		/// </summary>
		private bool bShowCoverOptions = false;
		/// <summary>
		/// Filled from the project's "Cover" section: either field, or both when the section is a
		/// CoverOptionSectionSpec.
		/// </summary>
		private UserSectionSpec objUserCover = null;
		private StockCoverSectionSpec objStockCover = null;

		/// <summary>
		/// Stays false until the first JobProgress event. Until then UpdateDisplayUploading leaves
		/// the designer placeholder texts and bar values untouched.
		/// </summary>
		private bool bUpdateProgress = false;

		/// <summary>
		/// Latest progress snapshot, written by HandleJobProgress and read by
		/// UpdateDisplayUploading on the timer tick.
		/// </summary>
		private int nTotalFiles;
		private int nCurrentFile;
		private long nFileSize;
		private long nTransferred;
		private string sCurrentFilename;

		/// <summary>
		/// Both percentages are in the 0–100 range used by the progress bars. nProgressTotalMaximum
		/// only serves as the divisor for the total percentage.
		/// </summary>
		private int nProgressFileValue;
		private int nProgressTotalMaximum;
		private int nProgressTotalValue;

		#endregion

		/// <summary>
		/// Brushes used by OnPaint for the two bands drawn below the step panels.
		/// </summary>
		private SolidBrush brMediumBackground = new SolidBrush(Color.FromArgb(223, 237, 197));
		private SolidBrush brPinline = new SolidBrush(Color.FromArgb(149, 197, 61));
		private Color clrFade = Color.SkyBlue;
		private Color clrEdge = Color.Blue;

		private System.Windows.Forms.Button buttonClose;
		private System.Windows.Forms.Label labelStep;
		private System.Windows.Forms.PictureBox picSide;
		private System.Windows.Forms.Panel panelOrderOptions;
		private System.Windows.Forms.Panel panelUploading;
		private System.Windows.Forms.Label labelUpload;
		private System.Windows.Forms.Label labelTotalProgress;
		private System.Windows.Forms.Label labelFileProgress;
		private System.Windows.Forms.Panel panelStartOrder;
		private System.Windows.Forms.Panel panelError;
		private System.Windows.Forms.Label labelError;
		private System.Windows.Forms.Label labelErrorMessage;
		private System.Windows.Forms.Timer timerHeartbeat;
		private System.Windows.Forms.Button buttonStart;
		private System.Windows.Forms.Button buttonAbort;
		private System.Windows.Forms.Button buttonURL;
		private System.Windows.Forms.Panel panelLogin;
		private System.Windows.Forms.Label labelLogin;
		private System.Windows.Forms.Label labelUsername;
		private System.Windows.Forms.TextBox txtUsername;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.CheckBox chkSave;
		private System.Windows.Forms.Button buttonLogin;
		private System.Windows.Forms.LinkLabel menuPhotoCenter;
		private System.Windows.Forms.LinkLabel menuJoin;
		private System.Windows.Forms.Button buttonErrorDetails;
		private System.Windows.Forms.Label labelErrorDetails;
		private System.Windows.Forms.ProgressBar progressFile;
		private System.Windows.Forms.ProgressBar progressTotal;
		private System.Windows.Forms.Label labelOrder2;
		private System.Windows.Forms.Label labelOrder1;
		private System.Windows.Forms.Label labelBookInfo;
		private System.Windows.Forms.Label labelOrderInstruct;
		private System.Windows.Forms.Label labelCoverColor;
		private System.Windows.Forms.ComboBox cboCoverColor;
		private System.Windows.Forms.CheckBox chkWindowed;
		private System.Windows.Forms.Label labelCover;
		private System.Windows.Forms.ComboBox cboCoverType;
        private System.Windows.Forms.PictureBox picTitle;
        private System.Windows.Forms.Panel panelUploadComplete;
        private System.Windows.Forms.Label labelComplete;
        private System.Windows.Forms.Label labelCompleteHeader;
        private System.Windows.Forms.Panel panelWaitToUpload;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelUploadError;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Designer layout runs first; afterwards the prompt texts replace the
		/// "&lt;orderprompt&gt;" placeholders and the buttons are repositioned.
		/// </summary>
		public FormRemotePurchase()
		{
			InitializeComponent();
			LoadControlResources();

            labelComplete.Text = "Go to your myStory Project Gallery to order this project. Click the \"Go to web site\" button below.";

            labelOrder2.Text = "Before the software uploads your project to the server, you must complete the ordering process on the ordering web site.  Please click the 'Next' button below to continue.  Once payment is complete, the software will automatically upload your file to complete the order process.";
			
			// Each action button ends 8 px left of Close. For example, Close.Left 412 minus Start
			// width 88 minus 8 gives 316, and URL width 132 gives 272. They overlap, but
			// HideButtons leaves only the relevant one visible.
			buttonStart.Left = buttonClose.Left - buttonStart.Width - 8;
			buttonAbort.Left = buttonClose.Left - buttonAbort.Width - 8;
			buttonURL.Left = buttonClose.Left - buttonURL.Width - 8;
			buttonLogin.Left = buttonClose.Left - buttonLogin.Width - 8;
		}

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
                if (components != null)
                {
                    components.Dispose();
                }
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormRemotePurchase));
            this.buttonClose = new System.Windows.Forms.Button();
            this.buttonStart = new System.Windows.Forms.Button();
            this.timerHeartbeat = new System.Windows.Forms.Timer(this.components);
            this.labelStep = new System.Windows.Forms.Label();
            this.picSide = new System.Windows.Forms.PictureBox();
            this.panelOrderOptions = new System.Windows.Forms.Panel();
            this.labelOrderInstruct = new System.Windows.Forms.Label();
            this.chkWindowed = new System.Windows.Forms.CheckBox();
            this.labelCover = new System.Windows.Forms.Label();
            this.cboCoverType = new System.Windows.Forms.ComboBox();
            this.labelCoverColor = new System.Windows.Forms.Label();
            this.cboCoverColor = new System.Windows.Forms.ComboBox();
            this.labelBookInfo = new System.Windows.Forms.Label();
            this.menuPhotoCenter = new System.Windows.Forms.LinkLabel();
            this.panelUploading = new System.Windows.Forms.Panel();
            this.progressTotal = new System.Windows.Forms.ProgressBar();
            this.progressFile = new System.Windows.Forms.ProgressBar();
            this.labelFileProgress = new System.Windows.Forms.Label();
            this.labelTotalProgress = new System.Windows.Forms.Label();
            this.labelUpload = new System.Windows.Forms.Label();
            this.panelStartOrder = new System.Windows.Forms.Panel();
            this.labelOrder2 = new System.Windows.Forms.Label();
            this.labelOrder1 = new System.Windows.Forms.Label();
            this.panelError = new System.Windows.Forms.Panel();
            this.labelUploadError = new System.Windows.Forms.Label();
            this.labelErrorDetails = new System.Windows.Forms.Label();
            this.buttonErrorDetails = new System.Windows.Forms.Button();
            this.labelErrorMessage = new System.Windows.Forms.Label();
            this.labelError = new System.Windows.Forms.Label();
            this.buttonAbort = new System.Windows.Forms.Button();
            this.buttonURL = new System.Windows.Forms.Button();
            this.panelLogin = new System.Windows.Forms.Panel();
            this.menuJoin = new System.Windows.Forms.LinkLabel();
            this.chkSave = new System.Windows.Forms.CheckBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.labelUsername = new System.Windows.Forms.Label();
            this.labelLogin = new System.Windows.Forms.Label();
            this.buttonLogin = new System.Windows.Forms.Button();
            this.picTitle = new System.Windows.Forms.PictureBox();
            this.panelUploadComplete = new System.Windows.Forms.Panel();
            this.labelComplete = new System.Windows.Forms.Label();
            this.labelCompleteHeader = new System.Windows.Forms.Label();
            this.panelWaitToUpload = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picSide)).BeginInit();
            this.panelOrderOptions.SuspendLayout();
            this.panelUploading.SuspendLayout();
            this.panelStartOrder.SuspendLayout();
            this.panelError.SuspendLayout();
            this.panelLogin.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picTitle)).BeginInit();
            this.panelUploadComplete.SuspendLayout();
            this.panelWaitToUpload.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(412, 336);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(88, 24);
            this.buttonClose.TabIndex = 4;
            this.buttonClose.Text = "Close";
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // buttonStart
            // 
            this.buttonStart.Location = new System.Drawing.Point(176, 336);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new System.Drawing.Size(88, 24);
            this.buttonStart.TabIndex = 10;
            this.buttonStart.Text = "Next";
            this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
            // 
            // timerHeartbeat
            // 
            this.timerHeartbeat.Enabled = true;
            this.timerHeartbeat.Interval = 250;
            this.timerHeartbeat.Tick += new System.EventHandler(this.timerHeartbeat_Tick);
            // 
            // labelStep
            // 
            this.labelStep.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.labelStep.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelStep.Location = new System.Drawing.Point(8, 8);
            this.labelStep.Name = "labelStep";
            this.labelStep.Size = new System.Drawing.Size(336, 20);
            this.labelStep.TabIndex = 55;
            this.labelStep.Text = "Purchase this project";
            this.labelStep.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // picSide
            // 
            this.picSide.BackColor = System.Drawing.Color.Transparent;
            this.picSide.Location = new System.Drawing.Point(0, 85);
            this.picSide.Name = "picSide";
            this.picSide.Size = new System.Drawing.Size(128, 228);
            this.picSide.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picSide.TabIndex = 57;
            this.picSide.TabStop = false;
            this.picSide.Visible = false;
            // 
            // panelOrderOptions
            // 
            this.panelOrderOptions.Controls.Add(this.labelOrderInstruct);
            this.panelOrderOptions.Controls.Add(this.chkWindowed);
            this.panelOrderOptions.Controls.Add(this.labelCover);
            this.panelOrderOptions.Controls.Add(this.cboCoverType);
            this.panelOrderOptions.Controls.Add(this.labelCoverColor);
            this.panelOrderOptions.Controls.Add(this.cboCoverColor);
            this.panelOrderOptions.Controls.Add(this.labelBookInfo);
            this.panelOrderOptions.Controls.Add(this.menuPhotoCenter);
            this.panelOrderOptions.Controls.Add(this.labelStep);
            this.panelOrderOptions.Location = new System.Drawing.Point(128, 84);
            this.panelOrderOptions.Name = "panelOrderOptions";
            this.panelOrderOptions.Size = new System.Drawing.Size(372, 228);
            this.panelOrderOptions.TabIndex = 58;
            this.panelOrderOptions.Visible = false;
            // 
            // labelOrderInstruct
            // 
            this.labelOrderInstruct.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.labelOrderInstruct.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelOrderInstruct.Location = new System.Drawing.Point(8, 168);
            this.labelOrderInstruct.Name = "labelOrderInstruct";
            this.labelOrderInstruct.Size = new System.Drawing.Size(352, 54);
            this.labelOrderInstruct.TabIndex = 61;
            this.labelOrderInstruct.Text = "When you are ready, click the Start Upload button to begin the upload process.  Y" +
                "ou will be able to select a quantity from the web site after the project has bee" +
                "n uploaded.";
            this.labelOrderInstruct.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelOrderInstruct.Visible = false;
            // 
            // chkWindowed
            // 
            this.chkWindowed.AutoSize = true;
            this.chkWindowed.Location = new System.Drawing.Point(15, 129);
            this.chkWindowed.Name = "chkWindowed";
            this.chkWindowed.Size = new System.Drawing.Size(107, 17);
            this.chkWindowed.TabIndex = 67;
            this.chkWindowed.Text = "Windowed cover";
            this.chkWindowed.UseVisualStyleBackColor = true;
            // 
            // labelCover
            // 
            this.labelCover.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.labelCover.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelCover.Location = new System.Drawing.Point(12, 69);
            this.labelCover.Name = "labelCover";
            this.labelCover.Size = new System.Drawing.Size(76, 20);
            this.labelCover.TabIndex = 66;
            this.labelCover.Text = "Cover:";
            this.labelCover.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cboCoverType
            // 
            this.cboCoverType.DropDownHeight = 120;
            this.cboCoverType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboCoverType.FormattingEnabled = true;
            this.cboCoverType.IntegralHeight = false;
            this.cboCoverType.ItemHeight = 13;
            this.cboCoverType.Location = new System.Drawing.Point(122, 69);
            this.cboCoverType.Name = "cboCoverType";
            this.cboCoverType.Size = new System.Drawing.Size(184, 21);
            this.cboCoverType.TabIndex = 65;
            this.cboCoverType.SelectionChangeCommitted += new System.EventHandler(this.cboCoverType_SelectionChangeCommitted);
            this.cboCoverType.SelectedIndexChanged += new System.EventHandler(this.cboCoverType_SelectedIndexChanged);
            // 
            // labelCoverColor
            // 
            this.labelCoverColor.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.labelCoverColor.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelCoverColor.Location = new System.Drawing.Point(12, 96);
            this.labelCoverColor.Name = "labelCoverColor";
            this.labelCoverColor.Size = new System.Drawing.Size(76, 20);
            this.labelCoverColor.TabIndex = 64;
            this.labelCoverColor.Text = "Cover colour:";
            this.labelCoverColor.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cboCoverColor
            // 
            this.cboCoverColor.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cboCoverColor.DropDownHeight = 120;
            this.cboCoverColor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboCoverColor.FormattingEnabled = true;
            this.cboCoverColor.IntegralHeight = false;
            this.cboCoverColor.ItemHeight = 16;
            this.cboCoverColor.Location = new System.Drawing.Point(122, 96);
            this.cboCoverColor.Name = "cboCoverColor";
            this.cboCoverColor.Size = new System.Drawing.Size(184, 22);
            this.cboCoverColor.TabIndex = 63;
            this.cboCoverColor.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cboCoverColor_DrawItem);
            this.cboCoverColor.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.cboCoverColor_MeasureItem);
            this.cboCoverColor.SelectionChangeCommitted += new System.EventHandler(this.cboCoverColor_SelectionChangeCommitted);
            this.cboCoverColor.SelectedIndexChanged += new System.EventHandler(this.cboCoverColor_SelectedIndexChanged);
            // 
            // labelBookInfo
            // 
            this.labelBookInfo.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.labelBookInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelBookInfo.Location = new System.Drawing.Point(12, 32);
            this.labelBookInfo.Name = "labelBookInfo";
            this.labelBookInfo.Size = new System.Drawing.Size(336, 20);
            this.labelBookInfo.TabIndex = 56;
            this.labelBookInfo.Text = "11 x 8.5, 20 pages";
            this.labelBookInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // menuPhotoCenter
            // 
            this.menuPhotoCenter.Cursor = System.Windows.Forms.Cursors.Hand;
            this.menuPhotoCenter.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.menuPhotoCenter.ForeColor = System.Drawing.Color.Blue;
            this.menuPhotoCenter.Location = new System.Drawing.Point(8, 204);
            this.menuPhotoCenter.Name = "menuPhotoCenter";
            this.menuPhotoCenter.Size = new System.Drawing.Size(308, 16);
            this.menuPhotoCenter.TabIndex = 10;
            this.menuPhotoCenter.TabStop = true;
            this.menuPhotoCenter.Text = "Go to the web site";
            this.menuPhotoCenter.Visible = false;
            this.menuPhotoCenter.Click += new System.EventHandler(this.menuPhotoCenter_Click);
            // 
            // panelUploading
            // 
            this.panelUploading.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.panelUploading.Controls.Add(this.progressTotal);
            this.panelUploading.Controls.Add(this.progressFile);
            this.panelUploading.Controls.Add(this.labelFileProgress);
            this.panelUploading.Controls.Add(this.labelTotalProgress);
            this.panelUploading.Controls.Add(this.labelUpload);
            this.panelUploading.Location = new System.Drawing.Point(128, 84);
            this.panelUploading.Name = "panelUploading";
            this.panelUploading.Size = new System.Drawing.Size(372, 228);
            this.panelUploading.TabIndex = 59;
            // 
            // progressTotal
            // 
            this.progressTotal.Location = new System.Drawing.Point(8, 204);
            this.progressTotal.Name = "progressTotal";
            this.progressTotal.Size = new System.Drawing.Size(336, 16);
            this.progressTotal.TabIndex = 66;
            // 
            // progressFile
            // 
            this.progressFile.Location = new System.Drawing.Point(8, 148);
            this.progressFile.Name = "progressFile";
            this.progressFile.Size = new System.Drawing.Size(336, 16);
            this.progressFile.TabIndex = 65;
            // 
            // labelFileProgress
            // 
            this.labelFileProgress.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.labelFileProgress.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelFileProgress.Location = new System.Drawing.Point(8, 116);
            this.labelFileProgress.Name = "labelFileProgress";
            this.labelFileProgress.Size = new System.Drawing.Size(336, 32);
            this.labelFileProgress.TabIndex = 59;
            this.labelFileProgress.Text = "<File progress>";
            this.labelFileProgress.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // labelTotalProgress
            // 
            this.labelTotalProgress.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.labelTotalProgress.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelTotalProgress.Location = new System.Drawing.Point(8, 172);
            this.labelTotalProgress.Name = "labelTotalProgress";
            this.labelTotalProgress.Size = new System.Drawing.Size(336, 32);
            this.labelTotalProgress.TabIndex = 57;
            this.labelTotalProgress.Text = "<total progress>";
            this.labelTotalProgress.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // labelUpload
            // 
            this.labelUpload.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.labelUpload.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelUpload.Location = new System.Drawing.Point(8, 8);
            this.labelUpload.Name = "labelUpload";
            this.labelUpload.Size = new System.Drawing.Size(336, 20);
            this.labelUpload.TabIndex = 56;
            this.labelUpload.Text = "Uploading your Project";
            this.labelUpload.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panelStartOrder
            // 
            this.panelStartOrder.Controls.Add(this.labelOrder2);
            this.panelStartOrder.Controls.Add(this.labelOrder1);
            this.panelStartOrder.Location = new System.Drawing.Point(128, 84);
            this.panelStartOrder.Name = "panelStartOrder";
            this.panelStartOrder.Size = new System.Drawing.Size(372, 228);
            this.panelStartOrder.TabIndex = 60;
            // 
            // labelOrder2
            // 
            this.labelOrder2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.labelOrder2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelOrder2.Location = new System.Drawing.Point(8, 36);
            this.labelOrder2.Name = "labelOrder2";
            this.labelOrder2.Size = new System.Drawing.Size(356, 184);
            this.labelOrder2.TabIndex = 58;
            this.labelOrder2.Text = "<orderprompt>";
            // 
            // labelOrder1
            // 
            this.labelOrder1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.labelOrder1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelOrder1.Location = new System.Drawing.Point(8, 8);
            this.labelOrder1.Name = "labelOrder1";
            this.labelOrder1.Size = new System.Drawing.Size(304, 20);
            this.labelOrder1.TabIndex = 57;
            this.labelOrder1.Text = "Order your project";
            this.labelOrder1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panelError
            // 
            this.panelError.Controls.Add(this.labelUploadError);
            this.panelError.Controls.Add(this.labelErrorDetails);
            this.panelError.Controls.Add(this.buttonErrorDetails);
            this.panelError.Controls.Add(this.labelErrorMessage);
            this.panelError.Controls.Add(this.labelError);
            this.panelError.Location = new System.Drawing.Point(128, 84);
            this.panelError.Name = "panelError";
            this.panelError.Size = new System.Drawing.Size(372, 228);
            this.panelError.TabIndex = 61;
            // 
            // labelUploadError
            // 
            this.labelUploadError.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.labelUploadError.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelUploadError.ForeColor = System.Drawing.Color.Firebrick;
            this.labelUploadError.Location = new System.Drawing.Point(10, 88);
            this.labelUploadError.Name = "labelUploadError";
            this.labelUploadError.Size = new System.Drawing.Size(352, 52);
            this.labelUploadError.TabIndex = 63;
            this.labelUploadError.Text = "If this error occurred during the upload process, please restart the software and" +
                " reorder the same project to complete the upload.";
            // 
            // labelErrorDetails
            // 
            this.labelErrorDetails.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.labelErrorDetails.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelErrorDetails.Location = new System.Drawing.Point(8, 171);
            this.labelErrorDetails.Name = "labelErrorDetails";
            this.labelErrorDetails.Size = new System.Drawing.Size(336, 49);
            this.labelErrorDetails.TabIndex = 61;
            this.labelErrorDetails.Text = "<error details>";
            this.labelErrorDetails.Visible = false;
            // 
            // buttonErrorDetails
            // 
            this.buttonErrorDetails.Location = new System.Drawing.Point(8, 143);
            this.buttonErrorDetails.Name = "buttonErrorDetails";
            this.buttonErrorDetails.Size = new System.Drawing.Size(108, 24);
            this.buttonErrorDetails.TabIndex = 60;
            this.buttonErrorDetails.Text = "Show details";
            this.buttonErrorDetails.Visible = false;
            this.buttonErrorDetails.Click += new System.EventHandler(this.buttonErrorDetails_Click);
            // 
            // labelErrorMessage
            // 
            this.labelErrorMessage.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.labelErrorMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelErrorMessage.Location = new System.Drawing.Point(8, 32);
            this.labelErrorMessage.Name = "labelErrorMessage";
            this.labelErrorMessage.Size = new System.Drawing.Size(336, 48);
            this.labelErrorMessage.TabIndex = 59;
            this.labelErrorMessage.Text = "<error message>";
            // 
            // labelError
            // 
            this.labelError.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.labelError.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelError.Location = new System.Drawing.Point(8, 8);
            this.labelError.Name = "labelError";
            this.labelError.Size = new System.Drawing.Size(336, 20);
            this.labelError.TabIndex = 58;
            this.labelError.Text = "An error has occurred.";
            this.labelError.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonAbort
            // 
            this.buttonAbort.Location = new System.Drawing.Point(76, 336);
            this.buttonAbort.Name = "buttonAbort";
            this.buttonAbort.Size = new System.Drawing.Size(92, 24);
            this.buttonAbort.TabIndex = 10;
            this.buttonAbort.Text = "Abort upload";
            this.buttonAbort.Click += new System.EventHandler(this.buttonAbort_Click);
            // 
            // buttonURL
            // 
            this.buttonURL.Location = new System.Drawing.Point(277, 336);
            this.buttonURL.Name = "buttonURL";
            this.buttonURL.Size = new System.Drawing.Size(132, 24);
            this.buttonURL.TabIndex = 10;
            this.buttonURL.Text = "Go to web site";
            this.buttonURL.Click += new System.EventHandler(this.buttonURL_Click);
            // 
            // panelLogin
            // 
            this.panelLogin.Controls.Add(this.menuJoin);
            this.panelLogin.Controls.Add(this.chkSave);
            this.panelLogin.Controls.Add(this.txtPassword);
            this.panelLogin.Controls.Add(this.labelPassword);
            this.panelLogin.Controls.Add(this.txtUsername);
            this.panelLogin.Controls.Add(this.labelUsername);
            this.panelLogin.Controls.Add(this.labelLogin);
            this.panelLogin.Location = new System.Drawing.Point(128, 84);
            this.panelLogin.Name = "panelLogin";
            this.panelLogin.Size = new System.Drawing.Size(372, 228);
            this.panelLogin.TabIndex = 64;
            // 
            // menuJoin
            // 
            this.menuJoin.Cursor = System.Windows.Forms.Cursors.Hand;
            this.menuJoin.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.menuJoin.ForeColor = System.Drawing.Color.Blue;
            this.menuJoin.Location = new System.Drawing.Point(12, 168);
            this.menuJoin.Name = "menuJoin";
            this.menuJoin.Size = new System.Drawing.Size(332, 20);
            this.menuJoin.TabIndex = 3;
            this.menuJoin.TabStop = true;
            this.menuJoin.Text = "Retrieve a Forgotten Password or New Users Register Here";
            this.menuJoin.Click += new System.EventHandler(this.menuJoin_Click);
            // 
            // chkSave
            // 
            this.chkSave.Location = new System.Drawing.Point(12, 132);
            this.chkSave.Name = "chkSave";
            this.chkSave.Size = new System.Drawing.Size(272, 20);
            this.chkSave.TabIndex = 2;
            this.chkSave.Text = "Remember me";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(12, 100);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(240, 20);
            this.txtPassword.TabIndex = 1;
            this.txtPassword.TextChanged += new System.EventHandler(this.txtPassword_TextChanged);
            // 
            // labelPassword
            // 
            this.labelPassword.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.labelPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelPassword.Location = new System.Drawing.Point(12, 80);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(114, 20);
            this.labelPassword.TabIndex = 68;
            this.labelPassword.Text = "Password";
            this.labelPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new System.Drawing.Point(12, 52);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new System.Drawing.Size(240, 20);
            this.txtUsername.TabIndex = 0;
            this.txtUsername.TextChanged += new System.EventHandler(this.txtUsername_TextChanged);
            // 
            // labelUsername
            // 
            this.labelUsername.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.labelUsername.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelUsername.Location = new System.Drawing.Point(12, 32);
            this.labelUsername.Name = "labelUsername";
            this.labelUsername.Size = new System.Drawing.Size(114, 20);
            this.labelUsername.TabIndex = 66;
            this.labelUsername.Text = "Email Address";
            this.labelUsername.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelLogin
            // 
            this.labelLogin.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.labelLogin.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelLogin.Location = new System.Drawing.Point(4, 4);
            this.labelLogin.Name = "labelLogin";
            this.labelLogin.Size = new System.Drawing.Size(336, 20);
            this.labelLogin.TabIndex = 65;
            this.labelLogin.Text = "Sign In";
            this.labelLogin.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonLogin
            // 
            this.buttonLogin.Location = new System.Drawing.Point(320, 336);
            this.buttonLogin.Name = "buttonLogin";
            this.buttonLogin.Size = new System.Drawing.Size(88, 24);
            this.buttonLogin.TabIndex = 3;
            this.buttonLogin.Text = "Next";
            this.buttonLogin.Click += new System.EventHandler(this.buttonLogin_Click);
            // 
            // picTitle
            // 
            this.picTitle.BackColor = System.Drawing.Color.White;
            this.picTitle.Image = ((System.Drawing.Image)(resources.GetObject("picTitle.Image")));
            this.picTitle.Location = new System.Drawing.Point(0, 0);
            this.picTitle.Name = "picTitle";
            this.picTitle.Size = new System.Drawing.Size(510, 78);
            this.picTitle.TabIndex = 65;
            this.picTitle.TabStop = false;
            // 
            // panelUploadComplete
            // 
            this.panelUploadComplete.Controls.Add(this.labelComplete);
            this.panelUploadComplete.Controls.Add(this.labelCompleteHeader);
            this.panelUploadComplete.Location = new System.Drawing.Point(128, 84);
            this.panelUploadComplete.Name = "panelUploadComplete";
            this.panelUploadComplete.Size = new System.Drawing.Size(372, 228);
            this.panelUploadComplete.TabIndex = 66;
            // 
            // labelComplete
            // 
            this.labelComplete.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.labelComplete.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelComplete.Location = new System.Drawing.Point(8, 36);
            this.labelComplete.Name = "labelComplete";
            this.labelComplete.Size = new System.Drawing.Size(356, 184);
            this.labelComplete.TabIndex = 58;
            this.labelComplete.Text = "<orderprompt>";
            // 
            // labelCompleteHeader
            // 
            this.labelCompleteHeader.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.labelCompleteHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelCompleteHeader.Location = new System.Drawing.Point(8, 8);
            this.labelCompleteHeader.Name = "labelCompleteHeader";
            this.labelCompleteHeader.Size = new System.Drawing.Size(304, 20);
            this.labelCompleteHeader.TabIndex = 57;
            this.labelCompleteHeader.Text = "Your project has been uploaded successfully.";
            this.labelCompleteHeader.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panelWaitToUpload
            // 
            this.panelWaitToUpload.Controls.Add(this.label1);
            this.panelWaitToUpload.Controls.Add(this.label2);
            this.panelWaitToUpload.Location = new System.Drawing.Point(128, 84);
            this.panelWaitToUpload.Name = "panelWaitToUpload";
            this.panelWaitToUpload.Size = new System.Drawing.Size(372, 228);
            this.panelWaitToUpload.TabIndex = 67;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label1.Location = new System.Drawing.Point(8, 36);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(356, 184);
            this.label1.TabIndex = 58;
            this.label1.Text = "Waiting for order to complete and file upload to begin...";
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label2.Location = new System.Drawing.Point(8, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(304, 20);
            this.label2.TabIndex = 57;
            this.label2.Text = "Waiting for order complete";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // FormRemotePurchase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(248)), ((System.Byte)(248)));
            this.ClientSize = new System.Drawing.Size(510, 368);
            this.Controls.Add(this.panelLogin);
            this.Controls.Add(this.panelUploadComplete);
            this.Controls.Add(this.panelStartOrder);
            this.Controls.Add(this.panelOrderOptions);
            this.Controls.Add(this.panelError);
            this.Controls.Add(this.panelWaitToUpload);
            this.Controls.Add(this.panelUploading);
            this.Controls.Add(this.picTitle);
            this.Controls.Add(this.buttonLogin);
            this.Controls.Add(this.buttonURL);
            this.Controls.Add(this.buttonAbort);
            this.Controls.Add(this.picSide);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonStart);
            this.CancelButton = this.buttonClose;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormRemotePurchase";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Purchase a project online";
            this.Load += new System.EventHandler(this.FormRemotePurchase_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picSide)).EndInit();
            this.panelOrderOptions.ResumeLayout(false);
            this.panelOrderOptions.PerformLayout();
            this.panelUploading.ResumeLayout(false);
            this.panelStartOrder.ResumeLayout(false);
            this.panelError.ResumeLayout(false);
            this.panelLogin.ResumeLayout(false);
            this.panelLogin.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picTitle)).EndInit();
            this.panelUploadComplete.ResumeLayout(false);
            this.panelWaitToUpload.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
        #endregion

		/// <summary>
		/// Routes the system-menu close (and the title-bar close box, which sends the same command)
		/// through the abort path, so an in-progress job is aborted and acknowledged instead of the
		/// window simply closing.
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message m) 
		{
			// If user closes the form from system menu, treat it as a press 
			// of the x-box (close form) button. 
			if ( m.Msg == 0x112 // WM_SYSCOMMAND
				&& m.WParam.ToInt32() == 0xF060) // SC_CLOSE 
			{ 
				buttonAbort_Click(buttonAbort, EventArgs.Empty);

				// Returning without calling base swallows the message; the form then closes only
				// because buttonAbort_Click sets DialogResult.
				return; 
			} 
			base.WndProc(ref m); 
		}

		/// <summary>
		/// Paints two bands beneath the shared panel area. Panel Bottom is 84+228 = 312, so the
		/// pinline fills rows 312–313 and the medium band runs from row 314 to the form's height.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				int nBottom = panelOrderOptions.Bottom;

				// First band
				Rectangle rc = new Rectangle(0, nBottom, this.Width, 2);
				e.Graphics.FillRectangle(brPinline, rc);

				// Second band
				rc.Height = this.Height - nBottom - 2;
				rc.Y += 2;
				e.Graphics.FillRectangle(brMediumBackground, rc);
			}
			catch(Exception ex)
			{
				// Paint errors are logged rather than raised, and base.OnPaint still runs in
				// finally so child painting continues.
				System.Console.WriteLine(ex.Message);
                ErrorService.Log(ex);
	}
			finally
			{
				base.OnPaint (e);
			}
		}

		/// <summary>
		/// When this runs, PurchaseBook has already filled and selected the cover combo, so
		/// UpdateCoverOptions and SetEnable act on that selection. LoadSettings fills the
		/// credential boxes first so that Login can be enabled on open.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			try
			{
				CenterToScreen();
				LoadSettings();

				UpdateCoverOptions();
				SetEnable();
			}
			finally
			{
				base.OnLoad (e);
			}
		}

		protected override void OnActivated(EventArgs e)
		{
			try
			{
				if(bActivated == false)
				{
					txtUsername.Focus();
					bActivated = true;
				}
			}
			finally
			{
				base.OnActivated (e);
			}
		}

		/// <summary>
		/// Stopping the heartbeat prevents UpdateDisplay from touching controls after closing
		/// begins.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				timerHeartbeat.Enabled = false;
			}
			finally
			{
				base.OnClosing (e);
			}
		}

		/// <summary>
		/// Reattaches to the current job only while it is uploading; otherwise it shows a message
		/// and returns. DisconnectJob still runs in finally, and removing a handler that was never
		/// added is a no-op for C# events.
		/// </summary>
		internal	void PurchaseMonitor()
		{
			try
			{
				objJob = RemoteJob.CurrentJob;
				if( objJob.Uploading == false)
				{
                    ErrorService.Message("There is no current upload in progress.");
					return;
				}

				ConnectJob();

				UpdateDisplay();
				// Blocks until the dialog closes; the job events are unhooked only after that.
				ShowDialog(ErrorService.MessageFormOwner);
			}
			catch(Exception ex)
			{
                ErrorService.Show(ex);
			}
			finally
			{
				DisconnectJob();
			}
		}

		/// <summary>
		/// Reports success with an empty Message for every input.
		/// </summary>
		internal	bool PrepareOrder(OrderWrapper TargetOrderData, out string Message)
		{
			Message = string.Empty;
			return true;
		}

		/// <summary>
		/// Returns false without showing the dialog when the previous job is still uploading, when
		/// the product has no project spec, or when the personalised cover check fails. Returns
		/// true once the dialog has been shown and closed, whatever the user did in it.
		/// </summary>
		internal	bool PurchaseBook(OrderWrapper TargetOrderData, InternalProvider TargetProvider)
		{
			try
			{
				// Creates the shared job on first use, so objJob below is non-null on this path.
				if( RemoteJob.CurrentJob == null)
				{
					RemoteJob.Initialize();
				}

				objJob = RemoteJob.CurrentJob;
				// Only one job can run at a time. Answering Yes opens the monitor for the running
				// job, but false is returned either way.
				if( objJob.Uploading)
				{
					string Message = "The last job is still uploading.  Do you want to view its status?";

					if( MessageBox.Show(Message, "Print", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						PurchaseMonitor();
					}

					return false;
				}


				orderData = TargetOrderData;
				orderCover = orderData.FindSectionByName("Cover");
				orderPages = orderData.FindSectionByName("Pages");
				if( orderPages == null)
				{
					throw new Exception("The order data does not contain information for the project pages.");
				}

				// Replaces the designer's sample text with the pages section's user page count,
				// for example "24 pages".
				labelBookInfo.Text = string.Format("{0} pages", orderPages.UserPageCount);

				objProject = orderData.ProjectSpec;
				if( objProject == null)
				{
                    ErrorService.Message(string.Format("The specified product ({0}) is not supported by the current version of the order provider.", orderData.OrderName));
					return false;
				}

				// The cover section can be a user cover, a stock cover, or an option section that
				// carries both kinds; any other type leaves both fields null.
				SectionSpec objSection = objProject.FindSectionByName("Cover");
				if(objSection is UserSectionSpec)
				{
					objUserCover = (UserSectionSpec) objSection;
				}
				else if (objSection is StockCoverSectionSpec)
				{
					objStockCover = (StockCoverSectionSpec) objSection;
				}
				else if (objSection is CoverOptionSectionSpec)
				{
					CoverOptionSectionSpec objCoverOption = (CoverOptionSectionSpec) objSection;

					objUserCover = objCoverOption.UserSection;
					objStockCover = objCoverOption.StockSection;
				}

				// The user-cover page check is enforced only when no stock cover is offered,
				// because a stock cover is an alternative to the personalised one.
				if( objStockCover == null && CheckUserCover(objUserCover) == false)
				{
					return false;
				}

				// The string item "Personalised" is added before any fabrics, so it becomes index
				// 0 and the default. SetEnable and UpdateCoverOptions recognise this choice by its
				// type being string.
				if( objUserCover != null && objUserCover.MaxPages > 0 &&  orderCover != null && orderCover.Filenames.Length > 0)
				{
					// Add personalised masterfile to cover options.
					cboCoverType.Items.Add("Personalised");
				}

				if( objStockCover != null)
				{
					// Sets the initial checkbox state from the section. SetWindowOption refines it
					// later per selected material.
					switch( objStockCover.WindowOption)
					{
						case WindowOption.NotAvailable:
						{
							chkWindowed.Checked = false;
							chkWindowed.Enabled = false;
							break;
						}

						case WindowOption.Available:
						{
							chkWindowed.Checked = false;
							chkWindowed.Enabled = true;
							break;
						}

						case WindowOption.AlwaysWindowed:
						{
							chkWindowed.Checked = true;
							chkWindowed.Enabled = false;
							break;
						}
					}

					LoadFabricChoices(objStockCover);
					bShowCoverOptions = true;
				}
				else
				{
					bShowCoverOptions = false;
				}

				// Programmatic selection does not raise SelectionChangeCommitted, so
				// UpdateCoverOptions is called explicitly right after.
				if( cboCoverType.Items.Count > 0)
				{
					cboCoverType.SelectedIndex = 0;
				}

				UpdateCoverOptions();

				ConnectJob();

				UpdateDisplay();
				ShowDialog(ErrorService.MessageFormOwner);

				return true;
			}
			catch(Exception ex)
			{
                ErrorService.Show(ex);
				return false;
			}
			finally
			{
				DisconnectJob();
			}
		}

		 /// <summary>
		 /// A missing user cover section passes. With MinPages above zero the order must include a
		 /// cover section with enough pages: for example, MinPages 2 with a one-page cover shows
		 /// the message and returns false.
		 /// </summary>
		 private	bool CheckUserCover(UserSectionSpec UserCoverSection)
		{
			if( UserCoverSection == null)
			{
				return true;
			}

			if( UserCoverSection.MinPages > 0)
			{
				if( orderCover == null)
				{
					ErrorService.Message("The specified product requires a personalized cover, but none was provided.");
					return false;
				}

				if( orderCover.UserPageCount < UserCoverSection.MinPages)
				{
					ErrorService.Message(string.Format("The specified product requires {0} page(s) for the personalized cover but project contains only {1} page(s).", UserCoverSection.MinPages, orderCover.UserPageCount));
					return false;
				}
				return true;
			}
	        
			return true;
		}

		/// <summary>
		/// Acts only when a fabric material is selected; for the "Personalised" string item
		/// UpdateCoverOptions disables the checkbox instead. With WindowOption.Available the box is
		/// unticked and enabled only if that material is windowable.
		/// </summary>
		private void SetWindowOption(StockCoverSectionSpec StockCover)
		{
			if(this.cboCoverType.SelectedItem is ProductCoverMaterial)
			{ 
				// Master cover not selected.
				if(StockCover != null)
				{
					switch(StockCover.WindowOption)
					{
						case WindowOption.NotAvailable:
						{
							this.chkWindowed.Checked = false;
							this.chkWindowed.Enabled = false;
							break;
						}
                        
						case WindowOption.Available:
						{
							// Get material selected
							ProductCoverMaterial objMaterial = (ProductCoverMaterial) this.cboCoverType.SelectedItem;

							this.chkWindowed.Checked = false;
							this.chkWindowed.Enabled = objMaterial.Windowable;
							break;
						}

						case WindowOption.AlwaysWindowed:
						{
							this.chkWindowed.Checked = true;
							this.chkWindowed.Enabled = false;
							break;
						}
					}
				}
				else
				{
					this.chkWindowed.Checked = false;
					this.chkWindowed.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Adds each material code once, keeping the first occurrence. For example, materials with
		/// codes A, B, A add two items, A and B.
		/// </summary>
		private void LoadFabricChoices(StockCoverSectionSpec TargetCover)
		{
			if(TargetCover != null)
			{
				Hashtable ht = new Hashtable();
				foreach(ProductCoverMaterial myMat in TargetCover.Materials)
				{
					if( ht.ContainsKey(myMat.Code) == false)
					{
						this.cboCoverType.Items.Add(myMat);
						ht.Add(myMat.Code, myMat);
					}
				}
			}
		}

		/// <summary>
		/// Called only after a successful login. Without "Remember me" it blanks the stored
		/// username and password, so earlier saved credentials are cleared.
		/// </summary>
		private void SaveSettings()
		{
			if (chkSave.Checked)
			{
				UserSettings.Current.Username = txtUsername.Text;
				UserSettings.Current.Password = Encrypt(txtPassword.Text);
                UserSettings.Current.RememberLogin = true;
			}
			else
			{
				UserSettings.Current.Username = string.Empty;
				UserSettings.Current.Password = string.Empty;
                UserSettings.Current.RememberLogin = false;
			}
            UserSettings.Save();
		}

		/// <summary>
		/// Only the RememberLogin flag decides whether stored credentials are restored. Setting the
		/// text boxes raises TextChanged, which re-runs SetEnable.
		/// </summary>
		private void LoadSettings()
		{
            if (UserSettings.Current.RememberLogin)
			{
				txtUsername.Text = UserSettings.Current.Username;
				txtPassword.Text = Decrypt(UserSettings.Current.Password);
				chkSave.Checked = true;
			}
			else
			{
				chkSave.Checked = false;
			}
		}

		/// <summary>
		/// Protects a string using a crypto routine from the CryptoSupport class.
		/// Note that this is not really secure since the source code is not hidden.
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		private string Encrypt(string s)
		{
			try
			{
				// Braces mark the stored value as encrypted. If encryption throws, the plain text
				// is returned, and Decrypt passes through any value not wrapped in braces.
				return "{" + CryptoSupport.Encrypt(s, CryptoPassword) + "}";
			}
			catch
			{
				return s;
			}
		}

		/// <summary>
		/// Decrypts a string using a crypto routine from the CryptoSupport class.
		/// Note that this is not really secure since the source code is not hidden.
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		private string Decrypt(string s)
		{
			try
			{
				// Values shorter than two characters, or not wrapped in braces, come back
				// unchanged; "{xyz}" is stripped to "xyz" before decrypting. A null input throws
				// inside the try and is returned as null by the catch.
				if(s.Length < 2)
					return s;

				if(s[0] != '{')
					return s;

				if(s[s.Length-1] != '}')
					return s;

				s = s.Substring(1, s.Length-2);
				return CryptoSupport.Decrypt(s, CryptoPassword);
			}
			catch
			{
				return s;
			}
		}

		/// <summary>
		/// Encrypt and Decrypt both take this value, so they must receive the same one for a saved
		/// password to read back correctly.
		/// </summary>
		private string CryptoPassword
		{
		    get
		    {
		        int[] key = {
				                0,
				                0
			                };
		        string sKey = string.Format("CRYPTO_PASSWORD_PLACEHOLDER{0}", key[0] ^ key[1]);
		        return sKey;
		    }
		}

		/// <summary>
		/// Close carries DialogResult.Cancel in the designer, and it is also the CancelButton for
		/// Escape. The button sets that result before raising Click, and this handler then replaces
		/// it with OK after acknowledging the job.
		/// </summary>
		private void buttonClose_Click(object sender, EventArgs e)
		{
			try
			{
				if(objJob != null)
				{
					objJob.Acknowledge();
				}
				DialogResult = DialogResult.OK;
			}
			catch(Exception ex)
			{
                ErrorService.Show(ex);
			}
		}

		/// <summary>
		/// Each ShowDialog path pairs this with DisconnectJob in a finally block, so the form stops
		/// receiving job events once the dialog ends.
		/// </summary>
		private void ConnectJob()
		{
			objJob.StateChanged += new EventHandler(HandleStateChanged);
			objJob.JobProgress += new JobProgressHandler(HandleJobProgress);
		}

		private void DisconnectJob()
		{
			objJob.StateChanged -= new EventHandler(HandleStateChanged);	
			objJob.JobProgress -= new JobProgressHandler(HandleJobProgress);
		}

		/// <summary>
		/// Stores the progress values and raises the redraw flag only; controls are updated later
		/// on the timer tick. Example: file 0 of 2, 512 of 2048 bytes gives a file value of 25, a
		/// total maximum of 200, a raw total of 0*100+25 = 25 and a total value of 12.
		/// </summary>
		private void HandleJobProgress(object sender, JobProgressArgs e)
		{
			try
			{
				bUpdateProgress = true;

				// Current file being processed.
				nCurrentFile = e.CurrentFile;
				sCurrentFilename = e.Filename;
				nFileSize = e.FileSize;
				nTransferred = e.Transferred;
				nTotalFiles = e.TotalFiles;

				// A zero-byte file counts as 100 percent done instead of dividing by zero.
				nProgressFileValue = nFileSize == 0 ? 100 : (int) ((float) nTransferred / (float) nFileSize * 100.0F);
				nProgressTotalMaximum = nTotalFiles * 100;

				// Completed files count 100 each; the current file's percentage is added on top.
				int nTotalProgress = 100 * nCurrentFile + nProgressFileValue;
				nProgressTotalValue = (int) ( (float) nTotalProgress / (float) nProgressTotalMaximum * 100.0F);

				bUpdateDisplay = true;
			}
			catch(Exception ex)
			{
				ErrorService.Log(ex);
			}
		}
		private void HandleStateChanged(object sender, EventArgs e)
		{
			try
			{
				bUpdateDisplay = true;
			}
			catch (Exception ex)
			{
				ErrorService.Log(ex);
			}
		}

		/// <summary>
		/// Forms timer ticks run on the UI thread, so all control updates for job events happen
		/// here rather than in the event handlers.
		/// </summary>
		private void timerHeartbeat_Tick(object sender, EventArgs e)
		{
			try
			{
				if(bUpdateDisplay == true)
				{
					UpdateDisplay();
				}
			}
			catch (Exception ex)
			{
				ErrorService.Log(ex);
			}
		}

		private void UpdateDisplay()
		{
			try
			{
				// The flag is cleared before the state is read, so an event that arrives during
				// the redraw schedules another one on the next tick.
				bUpdateDisplay = false;

				// A state not listed here leaves the current panel and buttons unchanged.
				switch( objJob.CurrentState)
				{
					case RemoteJobState.Login:
					{
						UpdateDisplayLogin();
						break;
					}
					case RemoteJobState.OrderOptions:
					{
						UpdateDisplayOrderOptions();
						break;
					}
					case RemoteJobState.StartOrder:
					{
						UpdateDisplayStartOrder();
						break;
					}
					case RemoteJobState.WaitingToUpload:
					{
						UpdateDisplayWaitingToUpload();
						break;
					}
					case RemoteJobState.Uploading:
					{
						UpdateDisplayUploading();
						break;
					}
					case RemoteJobState.UploadComplete:
					{
						UpdateDisplayUploadComplete();
						break;
					}
					case RemoteJobState.Error:
					{
						UpdateDisplayError();
						break;
					}
					case RemoteJobState.Canceled:
					{
						UpdateDisplayCanceled();
						break;
					}
				}
			}
			catch (Exception ex)
			{
				ErrorService.Log(ex);
			}
		}

		/// <summary>
		/// Login step: the only visible action is Login. Close is labelled "Close" because no order
		/// exists yet.
		/// </summary>
		private void UpdateDisplayLogin()
		{
			HidePanels();
			panelLogin.Visible = true;

			HideButtons();
			buttonLogin.Visible = true;
			
			this.AcceptButton = buttonLogin;
			this.buttonClose.Text = "Close";
			this.buttonClose.Enabled = true;

			txtUsername.Focus();
		}

		/// <summary>
		/// Cover choice step: Next submits the options, and Close becomes "Cancel".
		/// </summary>
		private void UpdateDisplayOrderOptions()
		{
			HidePanels();
			panelOrderOptions.Visible = true;

			HideButtons();
			buttonStart.Visible = true;
            buttonStart.Text = "Next";
			
			this.AcceptButton = buttonStart;
			this.buttonClose.Text = "Cancel";
			this.buttonClose.Enabled = true;
		}

		private void UpdateDisplayStartOrder()
		{
			HidePanels();
			panelStartOrder.Visible = true;

			HideButtons();
			buttonStart.Visible = true;
			buttonStart.Text = "Next";
		
			this.AcceptButton = buttonStart;
			this.buttonClose.Text = "Cancel";
			this.buttonClose.Enabled = true;
		}

        /// <summary>
        /// While waiting for web payment, only Abort is visible and Close is disabled, so leaving
        /// the dialog goes through Abort.
        /// </summary>
        private void UpdateDisplayWaitingToUpload()
        {
            HidePanels();
            panelWaitToUpload.Visible = true;

            HideButtons();
            buttonAbort.Visible = true;
            this.AcceptButton = buttonStart;
            this.buttonClose.Text = "Close";
            this.buttonClose.Enabled = false;
        }

		/// <summary>
		/// Close stays disabled and there is no accept button, so Enter cannot end the dialog
		/// mid-upload; Abort is the only way out.
		/// </summary>
		private void UpdateDisplayUploading()
		{
			HidePanels();
			panelUploading.Visible = true;

			HideButtons();
			buttonAbort.Visible = true;

			if(bUpdateProgress)
			{
				string sFileType = string.Empty;
				// File index 0 is labelled as the book file and any later index as the cover file.
				if(nCurrentFile == 0)
				{
					sFileType = "Book file";
				}
				else
				{
					sFileType = "Cover file";
				}

				// The index is shown 1-based: CurrentFile 0 of TotalFiles 2 displays "File 1 of
				// 2".
				labelTotalProgress.Text = string.Format("File {0} of {1}", nCurrentFile + 1, nTotalFiles);
				labelFileProgress.Text = string.Format("{0}: ({1} of {2} KBytes)", 
                    sFileType, (int) nTransferred / 1024, (int) nFileSize / 1024);

				labelFileProgress.Visible = true;
				progressFile.Visible = true;
				progressFile.Value = nProgressFileValue;
				progressTotal.Value = nProgressTotalValue;
			}

			this.buttonClose.Text = "Close";
			this.buttonClose.Enabled = false;
            
			this.AcceptButton = null;
		}

        /// <summary>
        /// After upload the URL button lets the user open the job's web site; Close is enabled
        /// again.
        /// </summary>
        private void UpdateDisplayUploadComplete()
        {
            HidePanels();
            panelUploadComplete.Visible = true;

            HideButtons();
            buttonURL.Visible = true;
            this.AcceptButton = this.buttonClose;
            this.buttonClose.Text = "Close";
            this.buttonClose.Enabled = true;
        }

		/// <summary>
		/// Network errors show a fixed explanation and keep the job's own message behind the "Show
		/// details" button; other errors show the job message directly.
		/// </summary>
		private void UpdateDisplayError()
		{
			HidePanels();
			panelError.Visible = true;

			HideButtons();

            if (objJob.IsNetworkError)
            {
                labelError.Text = "A network error has occurred.";
                labelErrorMessage.Text = "An error has occurred connecting to the upload server over the internet.  Please make sure your computer is connected to the internet, then try again.";
                labelErrorDetails.Text = objJob.ErrorMessage;
                
                buttonErrorDetails.Visible = true;
            }
            else
            {
                labelError.Text = "An error has occurred.";
                labelErrorMessage.Text = objJob.ErrorMessage;
                labelErrorDetails.Visible = false;
                buttonErrorDetails.Visible = false;
            }

            labelUploadError.Text = "If this error occurred while uploading your project, please restart the software and start your order again for the same project, using the same email address, to complete the upload.";

            this.AcceptButton = this.buttonClose;
            this.buttonClose.Text = "Close";
            this.buttonClose.Enabled = true;
        }

        /// <summary>
        /// Cancellation reuses the error panel with the job's message and different restart advice,
        /// without a details button.
        /// </summary>
        private void UpdateDisplayCanceled()
        {
            HidePanels();
            panelError.Visible = true;

            HideButtons();

            labelError.Text = "An error has occurred.";
            labelErrorMessage.Text = objJob.ErrorMessage;
            labelUploadError.Text = "If you would like to order your project, please restart the software and start your order again for the same project, using the same email address, to complete the upload.";

            labelErrorDetails.Visible = false;
            buttonErrorDetails.Visible = false;

            this.AcceptButton = this.buttonClose;
            this.buttonClose.Text = "Close";
            this.buttonClose.Enabled = true;
        }
		private void HidePanels()
		{
			panelLogin.Visible = false;
			panelOrderOptions.Visible = false;
			panelStartOrder.Visible = false;
			panelWaitToUpload.Visible = false;

			panelUploading.Visible = false;
			panelUploadComplete.Visible = false;
			panelError.Visible = false;
		}
		private void HideButtons()
		{
			buttonAbort.Visible = false;
			buttonErrorDetails.Visible = false;
			buttonLogin.Visible = false;
			buttonStart.Visible = false;
			buttonURL.Visible = false;
		}

		/// <summary>
		/// BeginOrder returns the web address to open before ExecuteOrder runs; an empty address
		/// skips the browser. Any exception is shown and swallowed, so callers continue normally.
		/// </summary>
		private void StartOrder(CoverOrderInfo CoverInfo)
		{
			try
			{
				// Execute BeginOrder to initialize and get web address.
				string sWeb = objJob.BeginOrder(orderData, CoverInfo);
				if(!string.IsNullOrEmpty(sWeb))
				{ 
					ShowWebPage(sWeb);
				}

				objJob.ExecuteOrder(orderData, CoverInfo);
			}
			catch(Exception ex)
			{
                ErrorService.Show(ex);
			}
		}

		/// <summary>
		/// Aborts and acknowledges the job before closing with OK. WndProc also calls this for the
		/// system close command.
		/// </summary>
		private void buttonAbort_Click(object sender, EventArgs e)
		{
			try
			{
				if(objJob != null)
				{
					objJob.Abort();
					objJob.Acknowledge();
				}
				DialogResult = DialogResult.OK;
			}
			catch(Exception ex)
			{
                ErrorService.Show(ex);
			}
		}


		/// <summary>
		/// The same Next button serves two states. In OrderOptions it builds coverInfo and calls
		/// PrepareOrder; in StartOrder it passes that saved coverInfo to StartOrder. In any other
		/// state it throws, and the exception is shown.
		/// </summary>
		private void buttonStart_Click(object sender, EventArgs e)
		{
			try
			{
				if(objJob.CurrentState == RemoteJobState.OrderOptions)
				{
					coverInfo = new CoverOrderInfo();
					
					// Check if stock cover option chosen.
					if(this.cboCoverType.SelectedItem is ProductCoverMaterial)
					{
						// Check if master file exists
						if(orderCover != null && orderCover.Filenames.Length > 0)
						{
							// Answering No leaves the state unchanged, so the user can pick
							// another cover.
							if( MessageBox.Show("You have selected a fabric cover for a book that has a personalised cover.  Do you want to order this book without the personalised cover?", "Confirm cover choice", MessageBoxButtons.YesNo) == DialogResult.No)
							{
								return;
							}
						}

						ProductCoverMaterial objMaterial = (ProductCoverMaterial) this.cboCoverType.SelectedItem;
						coverInfo.FabricCode = objMaterial.Code;
						// SetEnable keeps Next disabled until a colour is chosen whenever a fabric
						// is selected.
						ProductCoverColor objColor = (ProductCoverColor) this.cboCoverColor.SelectedItem;
						coverInfo.FabricColor = objColor;
						coverInfo.Windowed = this.chkWindowed.Checked;
					}

					objJob.PrepareOrder(orderData, coverInfo);
				}
				else if(objJob.CurrentState == RemoteJobState.StartOrder)
				{
					StartOrder(coverInfo);
				}
				else
				{
					throw new Exception("Invalid state for buttonStart");
				}
			}
			catch(Exception ex)
			{
                ErrorService.Show(ex);
			}
		}

		/// <summary>
		/// Opens the job's web site when one is set, then acknowledges the job and closes with OK.
		/// </summary>
		private void buttonURL_Click(object sender, EventArgs e)
		{
			try
			{
				string sWeb = objJob.WebSite;

				if(!string.IsNullOrEmpty(sWeb))
				{
					SafeProcessStart(sWeb);
				}

				objJob.Acknowledge();
				DialogResult = DialogResult.OK;
			}
			catch(Exception ex)
			{
                ErrorService.Show(ex);
			}
		}

		/// <summary>
		/// The wait cursor is restored in finally whatever the login result. A successful login
		/// changes the displayed step only through the job's state events.
		/// </summary>
		private void buttonLogin_Click(object sender, EventArgs e)
		{
			Cursor oldCursor = Cursors.Default;
			
			try
			{
				string sMessage = string.Empty;

				oldCursor = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;
				
				LoginResponse response = objJob.Login(txtUsername.Text, txtPassword.Text, chkSave.Checked, out sMessage);

				switch( response)
				{
					case LoginResponse.Success:
						SaveSettings();
						// Without cover options there is nothing to choose, so the order starts
						// immediately after login.
						if( bShowCoverOptions == false)
						{
							StartOrder(new CoverOrderInfo());
						}
                        break;

					case LoginResponse.Failure:
						if(sMessage != string.Empty)
						{
                            ErrorService.Message(sMessage);
						}
						break;

					// When an update is required, the update form is shown and the purchase dialog
					// then closes.
					case LoginResponse.UpdateRequired:
						Obvivia.Reseller.SOLVATEC.Book.FormUpdateRequired objUpdateForm = new FormUpdateRequired();
						objUpdateForm.ShowDialog(this);
						DialogResult = DialogResult.OK;
						break;
				}
			}
			catch(Exception ex)
			{
				// A WebException only schedules a redraw, so whatever state the job now reports is
				// shown instead of a message box.
				if (ex is System.Net.WebException)
				{
					bUpdateDisplay = true;
				}
				else
				{
					ErrorService.Show(ex);
				}
			}
			finally
			{
				Cursor.Current = oldCursor;
			}
		}

		private void menuLogin_Click(object sender, EventArgs e)
		{
			try
			{
				objJob.ResetLogin();
			}
			catch(Exception ex)
			{
				ErrorService.Show(ex);
			}
		}

		/// <summary>
		/// Opens the configured main site when it is set; a blank setting does nothing.
		/// </summary>
		private void menuPhotoCenter_Click(object sender, EventArgs e)
		{
			try
			{
			    string webSite = PhotoCenterSettings.Current.MainURL;

                if (!string.IsNullOrEmpty(webSite))
				{
                    SafeProcessStart(webSite);
				}
			}
			catch(Exception ex)
			{
                ErrorService.Show(ex);
			}
		}

		/// <summary>
		/// Opens the configured join / password-retrieval page when it is set.
		/// </summary>
		private void menuJoin_Click(object sender, EventArgs e)
		{
			try
			{
                string webSite = PhotoCenterSettings.Current.JoinURL;

				if(!string.IsNullOrEmpty(webSite))
				{ 
					SafeProcessStart(webSite);
				}
			}
			catch(Exception ex)
			{
				ErrorService.Show(ex);
			}
		}


		private void buttonErrorDetails_Click(object sender, EventArgs e)
		{
			try
			{
				labelErrorDetails.Visible = true;
			}
			catch(Exception ex)
			{
				ErrorService.Log(ex);
			}
		}

		/// <summary>
		/// Owner-draws each colour item as a square swatch plus its name. With a 24 px item, the
		/// swatch is 20×20 at a 2 px offset, and a text height of 13.6 rounds up to 14, giving a
		/// top padding of (24-14)/2 = 5.
		/// </summary>
		private void cboCoverColor_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
		{
			try
			{
				// Draw the values.
				if (e.Index < 0)
					return;
				Rectangle rc = e.Bounds;
				ProductCoverColor objColor = (ProductCoverColor) cboCoverColor.Items[e.Index];

				if ((e.State & DrawItemState.Selected) != 0)
				{
					e.Graphics.FillRectangle(Brushes.Gainsboro , rc);
				}
				else
				{
					e.Graphics.FillRectangle(Brushes.White , rc);
				}

				Rectangle rcColor = new Rectangle(rc.Location, rc.Size);
				rcColor.X += 2;
				rcColor.Y = rc.Y + 2;
				rcColor.Height = rc.Height - 4;
				// A square swatch takes its width from its height.
				rcColor.Width = rcColor.Height;
			
				using(SolidBrush brFill = new SolidBrush(objColor.Color))
				{
					e.Graphics.FillRectangle(brFill , rcColor);
					e.Graphics.DrawRectangle(Pens.Black, rcColor);
				}
				rc.X = rcColor.Right + 4;
				// The text area starts 4 px right of the swatch and keeps the original right edge.
				rc.Width = rc.Right - rc.X;

				StringFormat f = new StringFormat(StringFormatFlags.NoWrap);
				SizeF size = e.Graphics.MeasureString(objColor.Name, this.Font);

				// 	Center vertically
				int nCenter = (rc.Height - (int) System.Math.Ceiling(size.Height)) / 2;
				rc.Y += nCenter;
				e.Graphics.DrawString(objColor.Name, this.Font, Brushes.Black, rc, f);
				f.Dispose();
			}
			catch(Exception ex)
			{
				ErrorService.Log(ex);
			}
		}

		/// <summary>
		/// With OwnerDrawVariable each item is 8 px taller than ItemHeight: 16 + 8 = 24.
		/// </summary>
		private void cboCoverColor_MeasureItem(object sender, System.Windows.Forms.MeasureItemEventArgs e)
		{
			e.ItemHeight = cboCoverColor.ItemHeight + 8;
		}

		/// <summary>
		/// Login needs non-blank username and password after trimming. Next is enabled for the
		/// "Personalised" string item, or for a fabric once a colour is chosen, and stays disabled
		/// when nothing is selected.
		/// </summary>
		private void SetEnable()
		{
			buttonLogin.Enabled = true;

			// If any have no text, disble
			if(txtUsername.Text.Trim() == "")
			{ 
				buttonLogin.Enabled = false;
			}
			
			if(txtPassword.Text.Trim() == "")
			{ 
				buttonLogin.Enabled = false;
			}


			// Check cover options.
			if(cboCoverType.SelectedItem is string)
			{
				buttonStart.Enabled = true;
			}
			else 
			{
				if(cboCoverType.SelectedItem is ProductCoverMaterial)
				{
					// Require colour selection
					if(cboCoverColor.SelectedItem == null)
					{
						buttonStart.Enabled = false;
					}
					else
					{
						buttonStart.Enabled = true;
					}
				}
				else
				{
					buttonStart.Enabled = false;
				}
			}
		}
		/// <summary>
		/// Brings the colour list and window checkbox in line with the cover type selection;
		/// SetEnable is called separately afterwards.
		/// </summary>
		private void UpdateCoverOptions()
		{
			if(cboCoverType.SelectedItem is string)
			{
				// The personalised choice carries no colour, so any previous colour selection is
				// dropped.
				cboCoverColor.SelectedItem = null;
 				cboCoverColor.Enabled = false;
				chkWindowed.Enabled = false;
				labelCoverColor.Enabled = false;
			}
			else if(cboCoverType.SelectedItem is ProductCoverMaterial)
			{
				ProductCoverMaterial objMaterial = (ProductCoverMaterial) cboCoverType.SelectedItem;

                SetWindowOption(objStockCover);
				
				// Fill with cover colors
				cboCoverColor.Items.Clear();
				foreach(ProductCoverColor myColor in objMaterial.CoverColors)
				{
					cboCoverColor.Items.Add(myColor);
				}
				
				if(cboCoverColor.Items.Count > 0)
				{
					cboCoverColor.Enabled = true;
					labelCoverColor.Enabled = true;
				}
				else
				{
					cboCoverColor.Enabled = false;
					labelCoverColor.Enabled = false;
				}
			}
			else
			{
				cboCoverColor.Enabled = false;
				chkWindowed.Enabled = false;
				labelCoverColor.Enabled = false;
			}
		}

		private void txtPassword_TextChanged(object sender, EventArgs e)
		{
			SetEnable();
		}

		private void txtUsername_TextChanged(object sender, EventArgs e)
		{
			SetEnable();
		}

		/// <summary>
		/// Tries the shell open first. If that throws, it retries with IEXPLORE.EXE and the address
		/// as its argument; an exception from the retry reaches the caller's catch.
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

		/// <summary>
		/// Same behaviour as SafeProcessStart; used when StartOrder opens the order page.
		/// </summary>
		private void ShowWebPage(string sWeb)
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

		/// <summary>
		/// SelectionChangeCommitted fires only for user picks, so the cover options are refreshed
		/// here. The programmatic selection in PurchaseBook is followed by its own
		/// UpdateCoverOptions call.
		/// </summary>
		private void cboCoverType_SelectionChangeCommitted(object sender, EventArgs e)
		{
			try
			{
				UpdateCoverOptions();
				SetEnable();
			}
			catch(Exception ex)
			{
                ErrorService.Show(ex);
			}
		}

		private void cboCoverColor_SelectionChangeCommitted(object sender, EventArgs e)
		{
			SetEnable();
		}

		/// <summary>
		/// SelectedIndexChanged also fires for programmatic changes, such as clearing the colour
		/// selection, so the button state is re-checked on every change.
		/// </summary>
		private void cboCoverColor_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetEnable();
		}

		private void cboCoverType_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetEnable();
		}

        private void FormRemotePurchase_Load(object sender, EventArgs e)
        {

        }
	}
}
