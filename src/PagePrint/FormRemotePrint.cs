/*
 * Drives a fixed-size wizard dialog that signs the user in, hands a list of page files to the
 * shared RemoteJob for upload, and shows its progress, completion or error. PrintItems or
 * PrintMonitor subscribes to the job's events, draws the first screen, then blocks in ShowDialog
 * and unsubscribes when the dialog closes. Job events only copy values and set flags. The 250 ms
 * heartbeat timer then calls UpdateDisplay, which picks exactly one panel and button set from the
 * job's CurrentState. Sign-in details can be remembered in UserSettings, with the password passed
 * through Encrypt and Decrypt.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Web;
using System.Net;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;
using System.Drawing.Drawing2D;
namespace Obvivia.Reseller.SOLVATEC.PagePrint
{
	/// <summary>
	/// Summary description for FormRemotePrint.
	/// </summary>
	public class FormRemotePrint : System.Windows.Forms.Form
	{
     /// <summary>
     /// Page files given to PrintItems; the same list is passed to SelectItems by both the Next and
     /// the sign-in button.
     /// </summary>
     private System.Collections.Generic.List<string> lstAllItems;

     private bool bSelectedItems = false;

     private RemoteJob objJob = null;

     /// <summary>
     /// Set by job event handlers and by a failed sign-in; the timer redraws only while this is
     /// true, and UpdateDisplay clears it again.
     /// </summary>
     private bool bUpdateDisplay   = false;
     /// <summary>
     /// Stays false until the first progress event, so the Uploading state leaves the file labels
     /// and bars untouched until real figures exist.
     /// </summary>
     private bool bUpdateProgress  = false;
     private int  nTotalFiles      = 0;
     private int  nCurrentFile     = 0;
     private long nFileSize        = 0;
     private long nTransferred     = 0;
     private string sCurrentFilename = null;

     private Image imgThumb;

     // Progress display
     private int nProgressFileValue    = 0;
     /// <summary>
     /// Total bar figures: the maximum counts 100 units per file, and the value is rescaled to a
     /// 0–100 percentage for progressTotal.
     /// </summary>
     private int nProgressTotalMaximum = 0;
     private int nProgressTotalValue   = 0;

     private string sTargetUploadType = String.Empty;
     private string  sOrderName = String.Empty;

     // Painting
     private SolidBrush brMediumBackground = new SolidBrush( Color.FromArgb( 223, 237, 197 ) );
     private SolidBrush brPinline          = new SolidBrush( Color.FromArgb( 149, 197, 61 ) );
     private Color      clrFade            = Color.SkyBlue;
     private Color      clrEdge            = Color.Blue;


    private System.Windows.Forms.RadioButton rbPrintSelected;
		private System.Windows.Forms.RadioButton rbPrintAll;
		private System.Windows.Forms.Button buttonClose;
    private System.Windows.Forms.Label labelStep;
    private System.Windows.Forms.Panel panelSelect;
    private System.Windows.Forms.Panel panelUpload;
    private System.Windows.Forms.Label labelUpload;
    private System.Windows.Forms.Label labelTotalProgress;
    private System.Windows.Forms.Label labelFileProgress;
    private System.Windows.Forms.Panel panelOrder;
    private System.Windows.Forms.Panel panelError;
    private System.Windows.Forms.Label labelError;
    private System.Windows.Forms.Label labelErrorMessage;
    private System.Windows.Forms.Timer timerHeartbeat;
    private System.Windows.Forms.Button buttonStart;
    private System.Windows.Forms.Button buttonAbort;
    private System.Windows.Forms.Button buttonURL;
    private System.Windows.Forms.Panel picThumb;
    private System.Windows.Forms.Panel panelLogin;
	  private System.Windows.Forms.Label labelLogin;
	  private System.Windows.Forms.Label labelUsername;
	  private System.Windows.Forms.TextBox txtUsername;
	  private System.Windows.Forms.TextBox txtPassword;
	  private System.Windows.Forms.Label labelPassword;
	  private System.Windows.Forms.CheckBox chkSave;
	  private System.Windows.Forms.Button buttonLogin;
	  private System.Windows.Forms.LinkLabel menuLogin;
    private System.Windows.Forms.LinkLabel menuPhotoCenter;
	  private System.Windows.Forms.LinkLabel menuJoin;
	  private System.Windows.Forms.Button buttonErrorDetails;
	  private System.Windows.Forms.Label labelErrorDetails;
	  private System.Windows.Forms.ProgressBar progressFile;
	  private System.Windows.Forms.ProgressBar progressTotal;
	  private System.Windows.Forms.Label labelOrder2;
	  private System.Windows.Forms.Label labelOrder1;
    private System.Windows.Forms.PictureBox picSide;
    private System.Windows.Forms.PictureBox picTitle;
    private System.ComponentModel.IContainer components;

		public FormRemotePrint()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

      //
      // Fill in variable length fields
      //
      labelOrder2.Text = "Go to your myStory Project Gallery to order this project. Click the \"Go to web site\" button below.";

      //
      // Fill in right-aligned buttons
      //
      buttonStart.Left = buttonClose.Left - buttonStart.Width - 8;
      // All four action buttons share one Left, 8 pixels left of Close, and overlap; for example,
      // 412 − 88 − 8 = 324 for Start. Only UpdateDisplay's visibility choices keep one of them
      // showing at a time.
      buttonAbort.Left = buttonClose.Left - buttonAbort.Width - 8;
      buttonURL .Left  = buttonClose.Left - buttonURL .Width - 8;
      buttonLogin.Left = buttonClose.Left - buttonLogin.Width - 8;
    }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// These brushes come from field initializers rather than the designer container,
				// so they are released here by hand.
				brMediumBackground.Dispose();
				brPinline.Dispose();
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
			this.components     = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager b = new System.ComponentModel.ComponentResourceManager( typeof( FormRemotePrint ) );
			this.rbPrintSelected= new System.Windows.Forms.RadioButton();
			this.rbPrintAll     = new System.Windows.Forms.RadioButton();
			this.buttonClose    = new System.Windows.Forms.Button();
			this.buttonStart    = new System.Windows.Forms.Button();
			this.timerHeartbeat = new System.Windows.Forms.Timer( this.components );
			this.labelStep      = new System.Windows.Forms.Label();
			this.panelSelect    = new System.Windows.Forms.Panel();
			this.menuPhotoCenter= new System.Windows.Forms.LinkLabel();
			this.menuLogin      = new System.Windows.Forms.LinkLabel();
			this.panelUpload    = new System.Windows.Forms.Panel();
			this.progressTotal  = new System.Windows.Forms.ProgressBar();
			this.progressFile   = new System.Windows.Forms.ProgressBar();
			this.picThumb       = new System.Windows.Forms.Panel();
			this.labelFileProgress = new System.Windows.Forms.Label();
			this.labelTotalProgress= new System.Windows.Forms.Label();
			this.labelUpload    = new System.Windows.Forms.Label();
			this.panelOrder     = new System.Windows.Forms.Panel();
			this.labelOrder2    = new System.Windows.Forms.Label();
			this.labelOrder1    = new System.Windows.Forms.Label();
			this.panelError     = new System.Windows.Forms.Panel();
			this.labelErrorDetails  = new System.Windows.Forms.Label();
			this.buttonErrorDetails = new System.Windows.Forms.Button();
			this.labelErrorMessage  = new System.Windows.Forms.Label();
			this.labelError     = new System.Windows.Forms.Label();
			this.buttonAbort    = new System.Windows.Forms.Button();
			this.buttonURL      = new System.Windows.Forms.Button();
			this.panelLogin     = new System.Windows.Forms.Panel();
			this.menuJoin       = new System.Windows.Forms.LinkLabel();
			this.chkSave        = new System.Windows.Forms.CheckBox();
			this.txtPassword    = new System.Windows.Forms.TextBox();
			this.labelPassword  = new System.Windows.Forms.Label();
			this.txtUsername    = new System.Windows.Forms.TextBox();
			this.labelUsername  = new System.Windows.Forms.Label();
			this.labelLogin     = new System.Windows.Forms.Label();
			this.buttonLogin    = new System.Windows.Forms.Button();
			this.picSide        = new System.Windows.Forms.PictureBox();
			this.picTitle       = new System.Windows.Forms.PictureBox();
			this.panelSelect.SuspendLayout();
			this.panelUpload.SuspendLayout();
			this.panelOrder.SuspendLayout();
			this.panelError.SuspendLayout();
			this.panelLogin.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picSide)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picTitle)).BeginInit();
			this.SuspendLayout();
			// 
			// rbPrintSelected
			// 
			this.rbPrintSelected.Checked   = true;
			this.rbPrintSelected.Font      = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.rbPrintSelected.Location  = new System.Drawing.Point( 16, 64 );
			this.rbPrintSelected.Name      = "rbPrintSelected";
			this.rbPrintSelected.Size      = new System.Drawing.Size( 184, 20 );
			this.rbPrintSelected.TabIndex  = 7;
			this.rbPrintSelected.TabStop   = true;
			this.rbPrintSelected.Text      = "Selected";
			this.rbPrintSelected.CheckedChanged += new System.EventHandler( this.rbPrintSelected_CheckedChanged );
			// 
			// rbPrintAll
			// 
			this.rbPrintAll.Font      = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.rbPrintAll.Location  = new System.Drawing.Point( 16, 40 );
			this.rbPrintAll.Name      = "rbPrintAll";
			this.rbPrintAll.Size      = new System.Drawing.Size( 176, 20 );
			this.rbPrintAll.TabIndex  = 5;
			this.rbPrintAll.Text      = "All";
			this.rbPrintAll.CheckedChanged += new System.EventHandler( this.rbPrintAll_CheckedChanged );
			// 
			// buttonClose
			// 
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.Location     = new System.Drawing.Point( 412, 336 );
			this.buttonClose.Name         = "buttonClose";
			this.buttonClose.Size         = new System.Drawing.Size( 88, 24 );
			this.buttonClose.TabIndex     = 4;
			this.buttonClose.Text         = "Close";
			this.buttonClose.Click       += new System.EventHandler( this.buttonClose_Click );
			// 
			// buttonStart
			// 
			this.buttonStart.Location = new System.Drawing.Point( 176, 336 );
			this.buttonStart.Name     = "buttonStart";
			this.buttonStart.Size     = new System.Drawing.Size( 88, 24 );
			this.buttonStart.TabIndex = 10;
			this.buttonStart.Text     = "Next";
			this.buttonStart.Click   += new System.EventHandler( this.buttonStart_Click );
			// 
			// timerHeartbeat
			// 
			this.timerHeartbeat.Enabled   = true;
			this.timerHeartbeat.Interval  = 250;
			this.timerHeartbeat.Tick     += new System.EventHandler( this.timerHeartbeat_Tick );
			// 
			// labelStep
			// 
			this.labelStep.BackColor  = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ) );
			this.labelStep.Font       = new System.Drawing.Font( "Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.labelStep.Location   = new System.Drawing.Point( 8, 8 );
			this.labelStep.Name       = "labelStep";
			this.labelStep.Size       = new System.Drawing.Size( 336, 20 );
			this.labelStep.TabIndex   = 55;
			this.labelStep.Text       = "Select the pictures you want to print";
			this.labelStep.TextAlign  = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panelSelect
			// 
			this.panelSelect.Controls.Add( this.menuPhotoCenter );
			this.panelSelect.Controls.Add( this.menuLogin );
			this.panelSelect.Controls.Add( this.rbPrintSelected );
			this.panelSelect.Controls.Add( this.rbPrintAll );
			this.panelSelect.Controls.Add( this.labelStep );
			this.panelSelect.Location = new System.Drawing.Point( 128, 84 );
			this.panelSelect.Name     = "panelSelect";
			this.panelSelect.Size     = new System.Drawing.Size( 372, 228 );
			this.panelSelect.TabIndex = 58;
			this.panelSelect.Visible  = false;
			// 
			// menuPhotoCenter
			// 
			this.menuPhotoCenter.Cursor    = System.Windows.Forms.Cursors.Hand;
			this.menuPhotoCenter.Font      = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.menuPhotoCenter.ForeColor = System.Drawing.Color.Blue;
			this.menuPhotoCenter.Location  = new System.Drawing.Point( 56, 156 );
			this.menuPhotoCenter.Name      = "menuPhotoCenter";
			this.menuPhotoCenter.Size      = new System.Drawing.Size( 308, 16 );
			this.menuPhotoCenter.TabIndex  = 10;
			this.menuPhotoCenter.TabStop   = true;
			this.menuPhotoCenter.Text      = "Go to the myStory Project Gallery";
			this.menuPhotoCenter.Click    += new System.EventHandler( this.menuPhotoCenter_Click );
			// 
			// menuLogin
			// 
			this.menuLogin.Font      = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.menuLogin.ForeColor = System.Drawing.Color.Blue;
			this.menuLogin.Location  = new System.Drawing.Point( 56, 128 );
			this.menuLogin.Name      = "menuLogin";
			this.menuLogin.Size      = new System.Drawing.Size( 308, 16 );
			this.menuLogin.TabIndex  = 9;
			this.menuLogin.TabStop   = true;
			this.menuLogin.Text      = "Show the sign in form";
			this.menuLogin.Click    += new System.EventHandler( this.menuLogin_Click );
			// 
			// panelUpload
			// 
			this.panelUpload.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ) );
			this.panelUpload.Controls.Add( this.progressTotal );
			this.panelUpload.Controls.Add( this.progressFile );
			this.panelUpload.Controls.Add( this.picThumb );
			this.panelUpload.Controls.Add( this.labelFileProgress );
			this.panelUpload.Controls.Add( this.labelTotalProgress );
			this.panelUpload.Controls.Add( this.labelUpload );
			this.panelUpload.Location = new System.Drawing.Point( 128, 84 );
			this.panelUpload.Name     = "panelUpload";
			this.panelUpload.Size     = new System.Drawing.Size( 372, 228 );
			this.panelUpload.TabIndex = 59;
			// 
			// progressTotal
			// 
			this.progressTotal.Location = new System.Drawing.Point( 8, 204 );
			this.progressTotal.Name     = "progressTotal";
			this.progressTotal.Size     = new System.Drawing.Size( 336, 16 );
			this.progressTotal.TabIndex = 66;
			// 
			// progressFile
			// 
			this.progressFile.Location = new System.Drawing.Point( 8, 148 );
			this.progressFile.Name     = "progressFile";
			this.progressFile.Size     = new System.Drawing.Size( 336, 16 );
			this.progressFile.TabIndex = 65;
			// 
			// picThumb
			// 
			this.picThumb.BackColor   = System.Drawing.Color.White;
			this.picThumb.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.picThumb.Location    = new System.Drawing.Point( 8, 32 );
			this.picThumb.Name        = "picThumb";
			this.picThumb.Size        = new System.Drawing.Size( 84, 80 );
			this.picThumb.TabIndex    = 61;
			this.picThumb.Visible     = false;
			this.picThumb.Paint      += new System.Windows.Forms.PaintEventHandler( this.picThumb_Paint );
			// 
			// labelFileProgress
			// 
			this.labelFileProgress.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ) );
			this.labelFileProgress.Font      = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.labelFileProgress.Location  = new System.Drawing.Point( 8, 116 );
			this.labelFileProgress.Name      = "labelFileProgress";
			this.labelFileProgress.Size      = new System.Drawing.Size( 336, 32 );
			this.labelFileProgress.TabIndex  = 59;
			this.labelFileProgress.Text      = "<File progress>";
			this.labelFileProgress.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// labelTotalProgress
			// 
			this.labelTotalProgress.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ) );
			this.labelTotalProgress.Font      = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.labelTotalProgress.Location  = new System.Drawing.Point( 8, 172 );
			this.labelTotalProgress.Name      = "labelTotalProgress";
			this.labelTotalProgress.Size      = new System.Drawing.Size( 336, 32 );
			this.labelTotalProgress.TabIndex  = 57;
			this.labelTotalProgress.Text      = "<total progress>";
			this.labelTotalProgress.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// labelUpload
			// 
			this.labelUpload.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ) );
			this.labelUpload.Font      = new System.Drawing.Font( "Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.labelUpload.Location  = new System.Drawing.Point( 8, 8 );
			this.labelUpload.Name      = "labelUpload";
			this.labelUpload.Size      = new System.Drawing.Size( 336, 20 );
			this.labelUpload.TabIndex  = 56;
			this.labelUpload.Text      = "Uploading your images";
			this.labelUpload.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panelOrder
			// 
			this.panelOrder.Controls.Add( this.labelOrder2 );
			this.panelOrder.Controls.Add( this.labelOrder1 );
			this.panelOrder.Location = new System.Drawing.Point( 128, 84 );
			this.panelOrder.Name     = "panelOrder";
			this.panelOrder.Size     = new System.Drawing.Size( 372, 228 );
			this.panelOrder.TabIndex = 60;
			// 
			// labelOrder2
			// 
			this.labelOrder2.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ) );
			this.labelOrder2.Font      = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.labelOrder2.Location  = new System.Drawing.Point( 8, 36 );
			this.labelOrder2.Name      = "labelOrder2";
			this.labelOrder2.Size      = new System.Drawing.Size( 356, 184 );
			this.labelOrder2.TabIndex  = 58;
			this.labelOrder2.Text      = "<orderprompt>";
			// 
			// labelOrder1
			// 
			this.labelOrder1.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ) );
			this.labelOrder1.Font      = new System.Drawing.Font( "Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.labelOrder1.Location  = new System.Drawing.Point( 8, 8 );
			this.labelOrder1.Name      = "labelOrder1";
			this.labelOrder1.Size      = new System.Drawing.Size( 304, 20 );
			this.labelOrder1.TabIndex  = 57;
			this.labelOrder1.Text      = "Order your prints";
			this.labelOrder1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panelError
			// 
			this.panelError.Controls.Add( this.labelErrorDetails );
			this.panelError.Controls.Add( this.buttonErrorDetails );
			this.panelError.Controls.Add( this.labelErrorMessage );
			this.panelError.Controls.Add( this.labelError );
			this.panelError.Location = new System.Drawing.Point( 128, 84 );
			this.panelError.Name     = "panelError";
			this.panelError.Size     = new System.Drawing.Size( 372, 228 );
			this.panelError.TabIndex = 61;
			// 
			// labelErrorDetails
			// 
			this.labelErrorDetails.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ) );
			this.labelErrorDetails.Font      = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.labelErrorDetails.Location  = new System.Drawing.Point( 8, 132 );
			this.labelErrorDetails.Name      = "labelErrorDetails";
			this.labelErrorDetails.Size      = new System.Drawing.Size( 336, 84 );
			this.labelErrorDetails.TabIndex  = 61;
			this.labelErrorDetails.Text      = "<error details>";
			this.labelErrorDetails.Visible   = false;
			// 
			// buttonErrorDetails
			// 
			this.buttonErrorDetails.Location  = new System.Drawing.Point( 8, 104 );
			this.buttonErrorDetails.Name      = "buttonErrorDetails";
			this.buttonErrorDetails.Size      = new System.Drawing.Size( 108, 24 );
			this.buttonErrorDetails.TabIndex  = 60;
			this.buttonErrorDetails.Text      = "Show details";
			this.buttonErrorDetails.Visible   = false;
			this.buttonErrorDetails.Click    += new System.EventHandler( this.buttonErrorDetails_Click );
			// 
			// labelErrorMessage
			// 
			this.labelErrorMessage.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ) );
			this.labelErrorMessage.Font      = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.labelErrorMessage.Location  = new System.Drawing.Point( 8, 32 );
			this.labelErrorMessage.Name      = "labelErrorMessage";
			this.labelErrorMessage.Size      = new System.Drawing.Size( 336, 68 );
			this.labelErrorMessage.TabIndex  = 59;
			this.labelErrorMessage.Text      = "<error message>";
			// 
			// labelError
			// 
			this.labelError.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ) );
			this.labelError.Font      = new System.Drawing.Font( "Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.labelError.Location  = new System.Drawing.Point( 8, 8 );
			this.labelError.Name      = "labelError";
			this.labelError.Size      = new System.Drawing.Size( 336, 20 );
			this.labelError.TabIndex  = 58;
			this.labelError.Text      = "An error has occurred.";
			this.labelError.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// buttonAbort
			// 
			this.buttonAbort.Location = new System.Drawing.Point( 76, 336 );
			this.buttonAbort.Name     = "buttonAbort";
			this.buttonAbort.Size     = new System.Drawing.Size( 92, 24 );
			this.buttonAbort.TabIndex = 10;
			this.buttonAbort.Text     = "Abort upload";
			this.buttonAbort.Click   += new System.EventHandler( this.buttonAbort_Click );
			// 
			// buttonURL
			// 
			this.buttonURL.Location = new System.Drawing.Point( 272, 336 );
			this.buttonURL.Name     = "buttonURL";
			this.buttonURL.Size     = new System.Drawing.Size( 132, 24 );
			this.buttonURL.TabIndex = 10;
			this.buttonURL.Text     = "Go to web site";
			this.buttonURL.Click   += new System.EventHandler( this.buttonURL_Click );
			// 
			// panelLogin
			// 
			this.panelLogin.Controls.Add( this.menuJoin );
			this.panelLogin.Controls.Add( this.chkSave );
			this.panelLogin.Controls.Add( this.txtPassword );
			this.panelLogin.Controls.Add( this.labelPassword );
			this.panelLogin.Controls.Add( this.txtUsername );
			this.panelLogin.Controls.Add( this.labelUsername );
			this.panelLogin.Controls.Add( this.labelLogin );
			this.panelLogin.Location = new System.Drawing.Point( 128, 84 );
			this.panelLogin.Name     = "panelLogin";
			this.panelLogin.Size     = new System.Drawing.Size( 372, 228 );
			this.panelLogin.TabIndex = 64;
			// 
			// menuJoin
			// 
			this.menuJoin.Cursor    = System.Windows.Forms.Cursors.Hand;
			this.menuJoin.Font      = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.menuJoin.ForeColor = System.Drawing.Color.Blue;
			this.menuJoin.Location  = new System.Drawing.Point( 12, 168 );
			this.menuJoin.Name      = "menuJoin";
			this.menuJoin.Size      = new System.Drawing.Size( 332, 20 );
			this.menuJoin.TabIndex  = 3;
			this.menuJoin.TabStop   = true;
			this.menuJoin.Text      = "Retrieve a Forgotten Password or New Users Register Here";
			this.menuJoin.Click    += new System.EventHandler( this.menuJoin_Click );
			// 
			// chkSave
			// 
			this.chkSave.Location = new System.Drawing.Point( 12, 132 );
			this.chkSave.Name     = "chkSave";
			this.chkSave.Size     = new System.Drawing.Size( 272, 20 );
			this.chkSave.TabIndex = 2;
			this.chkSave.Text     = "Remember me";
			// 
			// txtPassword
			// 
			this.txtPassword.Location     = new System.Drawing.Point( 12, 100 );
			this.txtPassword.Name         = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size         = new System.Drawing.Size( 240, 20 );
			this.txtPassword.TabIndex     = 1;
			this.txtPassword.TextChanged += new System.EventHandler( this.txtPassword_TextChanged );
			// 
			// labelPassword
			// 
			this.labelPassword.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ) );
			this.labelPassword.Font      = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.labelPassword.Location  = new System.Drawing.Point( 12, 80 );
			this.labelPassword.Name      = "labelPassword";
			this.labelPassword.Size      = new System.Drawing.Size( 114, 20 );
			this.labelPassword.TabIndex  = 68;
			this.labelPassword.Text      = "Password";
			this.labelPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtUsername
			// 
			this.txtUsername.Location = new System.Drawing.Point( 12, 52 );
			this.txtUsername.Name     = "txtUsername";
			this.txtUsername.Size     = new System.Drawing.Size( 240, 20 );
			this.txtUsername.TabIndex = 0;
			this.txtUsername.TextChanged += new System.EventHandler( this.txtUsername_TextChanged );
			// 
			// labelUsername
			// 
			this.labelUsername.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ) );
			this.labelUsername.Font      = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.labelUsername.Location  = new System.Drawing.Point( 12, 32 );
			this.labelUsername.Name      = "labelUsername";
			this.labelUsername.Size      = new System.Drawing.Size( 114, 20 );
			this.labelUsername.TabIndex  = 66;
			this.labelUsername.Text      = "Email Address";
			this.labelUsername.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelLogin
			// 
			this.labelLogin.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ) );
			this.labelLogin.Font      = new System.Drawing.Font( "Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.labelLogin.Location  = new System.Drawing.Point( 4, 4 );
			this.labelLogin.Name      = "labelLogin";
			this.labelLogin.Size      = new System.Drawing.Size( 336, 20 );
			this.labelLogin.TabIndex  = 65;
			this.labelLogin.Text      = "Sign In";
			this.labelLogin.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// buttonLogin
			// 
			this.buttonLogin.Location = new System.Drawing.Point( 320, 336 );
			this.buttonLogin.Name     = "buttonLogin";
			this.buttonLogin.Size     = new System.Drawing.Size( 84, 24 );
			this.buttonLogin.TabIndex = 3;
			this.buttonLogin.Text     = "Next";
			this.buttonLogin.Click   += new System.EventHandler( this.buttonLogin_Click );
			// 
			// picSide
			// 
			this.picSide.Location    = new System.Drawing.Point( 0, 85 );
			this.picSide.Name        = "picSide";
			this.picSide.Size        = new System.Drawing.Size( 128, 228 );
			this.picSide.SizeMode    = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.picSide.TabIndex    = 57;
			this.picSide.TabStop     = false;
			this.picSide.Visible     = false;
			// 
			// picTitle
			// 
			this.picTitle.BackColor = System.Drawing.Color.White;
			this.picTitle.Image     = ( (System.Drawing.Image)( b.GetObject( "picTitle.Image" ) ) );
			this.picTitle.Location  = new System.Drawing.Point( 0, 0 );
			this.picTitle.Name      = "picTitle";
			this.picTitle.Size      = new System.Drawing.Size( 510, 78 );
			this.picTitle.TabIndex  = 66;
			this.picTitle.TabStop   = false;
			// 
			// FormRemotePrint
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode       = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor          = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ), ( (int)( ( (byte)( 248 ) ) ) ) );
			this.CancelButton       = this.buttonClose;
			this.ClientSize         = new System.Drawing.Size( 510, 368 );
			this.Controls.Add( this.panelLogin );
			this.Controls.Add( this.panelUpload );
			this.Controls.Add( this.picTitle );
			this.Controls.Add( this.panelOrder );
			this.Controls.Add( this.panelError );
			this.Controls.Add( this.buttonLogin );
			this.Controls.Add( this.buttonURL );
			this.Controls.Add( this.buttonAbort );
			this.Controls.Add( this.picSide );
			this.Controls.Add( this.buttonClose );
			this.Controls.Add( this.buttonStart );
			this.Controls.Add( this.panelSelect );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox     = false;
			this.MinimizeBox     = false;
			this.Name            = "FormRemotePrint";
			this.ShowInTaskbar   = false;
			this.StartPosition   = System.Windows.Forms.FormStartPosition.Manual;
			this.Text            = "Purchase a project online";
			this.panelSelect.ResumeLayout( false );
			this.panelUpload.ResumeLayout( false );
			this.panelOrder.ResumeLayout( false );
			this.panelError.ResumeLayout( false );
			this.panelLogin.ResumeLayout( false );
			this.panelLogin.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.picSide)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picTitle)).EndInit();
			this.ResumeLayout( false );
			this.PerformLayout();
		}
    #endregion

    #region Visual

    protected override void WndProc(ref Message m)
    {
      // For this message and parameter pair the abort handler runs in place of default processing,
      // so the job is aborted and acknowledged before the dialog ends.
      if ( m.Msg == 0x112 ) 
      {
        if ( m.WParam.ToInt32() == 61536 ) 
        {
          this.buttonAbort_Click( this.buttonAbort, EventArgs.Empty );
          return;
        }
      }

      // Default
      base.WndProc(ref m);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      try
      {
        // Solid
        int nSelectPanelBottom = panelSelect.Bottom;

        // Draws a 2-pixel strip under the wizard panels, then fills the rest below it. With
        // panelSelect at Y 84 and height 228, the strip covers rows 312–313 and the fill starts at
        // 314.
        Rectangle r = new Rectangle( 0, nSelectPanelBottom, this.Width, 2 );
        e.Graphics.FillRectangle( brPinline, r );

        r.Height = this.Height - nSelectPanelBottom - 2;
        r.Y += 2;
        e.Graphics.FillRectangle( brMediumBackground, r );
      }
      catch ( Exception ex )
      {
        ErrorService.Log( ex );
      }
      finally
      {
        // Let the parent paint too
        base.OnPaint( e );
      }
    }

    protected override void OnLoad(EventArgs e)
    {
      try
      {
        this.CenterToScreen();
        // LoadSettings may fill the text boxes and fire TextChanged, but SetEnable is still called
        // in case nothing was loaded and no event fired.
        LoadSettings();
        SetEnable();
      }
      finally
      {
        // Let the parent raise its event
        base.OnLoad( e );
      }
    }

    protected override void OnClosing(CancelEventArgs e)
    {
      try
      {
        // Stops the heartbeat so UpdateDisplay can no longer run against a form that is closing.
        timerHeartbeat.Enabled = false;
      }
      finally
      {
        base.OnClosing(e);
      }
    }

    private void rbPrintAll_CheckedChanged(object sender, System.EventArgs e)
    {
      try
      {
        bSelectedItems = !rbPrintAll.Checked;
      }
      catch ( Exception ex )
      {
        ErrorService.Show( ex );
      }
    }

    private void rbPrintSelected_CheckedChanged(object sender, System.EventArgs e)
    {
      try
      {
        bSelectedItems = rbPrintSelected.Checked;
      }
      catch ( Exception ex )
      {
        ErrorService.Show( ex );
      }
    }

    private void buttonClose_Click(object sender, System.EventArgs e)
    {
      try
      {
        // Make sure the user has dismissed any error messages.
        if ( objJob != null ) objJob.Acknowledge();

        // Acknowledge runs before the dialog result is set, so the job is told about any shown
        // error before the modal loop ends.
        DialogResult = DialogResult.OK;
      }
      catch ( Exception ex )
      {
        ErrorService.Show( ex );
      }
    }

    #endregion





    /// <summary>
    /// Reattaches to a job that is already uploading and shows its progress without taking a new
    /// file list.
    /// </summary>
    public void PrintMonitor()
    {
      try
      {
        //
        // Create the RemoteJob
        //
        objJob = RemoteJob.CurrentJob;

        //
        // Bail unless this job is actually uploading
        //
        if ( ! objJob.Uploading )
        {
          ErrorService.Message( "There is no current upload in progress." );
          return;
        }

        // The handlers must be attached before the first UpdateDisplay and ShowDialog so that no
        // event from the running job is missed; DisconnectJob in finally removes them once the
        // modal dialog returns.
        this.ConnectJob();

        this.UpdateDisplay();

        //
        // Show the dialog as a sub-dialog
        //
        ShowDialog( ErrorService.MessageFormOwner );
      }
      catch ( Exception ex )
      {
        ErrorService.Show( ex );
      }
      finally
      {
        this.DisconnectJob();
      }
    }

    /// <summary>
    /// An empty list returns before any job is created or any dialog is shown.
    /// </summary>
    public void PrintItems( System.Collections.Generic.List<string> PageFiles, string TargetUploadType, string OrderName )
    {
      try
      {
        /*
         * Guard
         */
        if ( PageFiles.Count == 0 )
          return;

        if(RemoteJob.CurrentJob == null)
        {
          // The shared job is created on first use and then reused across calls, which is why a
          // still-running upload is detected below.
          RemoteJob.Initialize();
        }

        //
        // Create the RemoteJob if we don't already have one
        //
        objJob = RemoteJob.CurrentJob;


        if ( objJob.Uploading )
        {
          string text = "The last job is still uploading.  Do you want to view its status?";
          // Answering Yes switches to the monitor view of the running upload; either answer drops
          // the new file list.
          if ( MessageBox.Show( text, "Print", MessageBoxButtons.YesNo ) == DialogResult.Yes )
          {
            PrintMonitor();
          }
          return;
        }


        /*
         * Initialize
         */
        this.lstAllItems  = PageFiles;
        this.sTargetUploadType= TargetUploadType;
        this.sOrderName = OrderName;

        this.UpdateListCounts();

        this.ConnectJob();

        this.UpdateDisplay();

        
        //
        // Show the dialog as a sub-dialog
        //
        ShowDialog( ErrorService.MessageFormOwner );
      }
      catch ( Exception ex )
      {
        ErrorService.Show( ex );
      }
      finally
      {
        this.DisconnectJob();
      }
    }

    private void UpdateListCounts()
    {
      // For example, a three-item list gives "All  (3 images)" and a single item gives "All  (1
      // image)".
      rbPrintAll.Text        = String.Format( "All  ({0})", this.FormattedImageCount(lstAllItems) );
    }

    private string FormattedImageCount( System.Collections.Generic.List<string> Target )
    {
      if ( Target.Count == 0 )
        return "no images";
      if ( Target.Count == 1 )
        return "1 image";
      return String.Format( "{0} images", Target.Count );
    }

    private void ConnectJob()
    {
      objJob.StateChanged += this.HandleStateChanged;
      objJob.JobProgress  += this.HandleJobProgress;
    }

    private void DisconnectJob()
    {
      // Safe to reach from finally even when an exception occurred before objJob was assigned.
      if ( objJob == null )
        return;
      
      objJob.StateChanged -= this.HandleStateChanged;
      objJob.JobProgress  -= this.HandleJobProgress;
    }

    private void HandleJobProgress( object sender, JobProgressArgs e )
    {
      try
      {
        bUpdateProgress = true;

        // Only copies the event data and sets flags; controls are refreshed later by the timer
        // tick, except the thumbnail invalidation below.
        nCurrentFile    = e.CurrentFile;
        sCurrentFilename= e.Filename;
        nFileSize       = e.FileSize;
        nTransferred    = e.Transferred;
        nTotalFiles     = e.TotalFiles;
        
        // Compared by reference, so the thumbnail is repainted only when the job hands over a
        // different image object.
        if ( (object)imgThumb != (object)e.Thumbnail )
        {
          imgThumb = e.Thumbnail;
          picThumb.Invalidate();
        }


        // Per-file percent; an empty file counts as done. For example, 512 of 1024 bytes sent gives 50.
        nProgressFileValue    = nFileSize == 0 ? 100 : (int)((float)nTransferred/nFileSize * 100.0f);
        // Worked example: 4 files, current zero-based file 1 at 50 % gives 100 × 1 + 50 = 150 of
        // 400, so the total value is 37.
        nProgressTotalMaximum = nTotalFiles * 100;
        int nProgress = 100 * nCurrentFile + nProgressFileValue;
        nProgressTotalValue   = (int)((float)nProgress / nProgressTotalMaximum * 100.0f);
        
        bUpdateDisplay = true;
      }
      catch ( Exception ex )
      {
        ErrorService.Log( ex );
      }
    }

    private void HandleStateChanged(object sender, System.EventArgs e)
    {
      try
      {
        // Any state change just marks the display stale; the next timer tick redraws it from
        // CurrentState.
        bUpdateDisplay = true;
      }
      catch ( Exception ex )
      {
        ErrorService.Log( ex );
      }
    }





    #region Settings Management

    private void SaveSettings()
    {
      // Called only after a successful sign-in; unticking Remember me clears any stored name and
      // password.
      if ( chkSave.Checked )
      {
        UserSettings.Current.Username       = txtUsername.Text;
        UserSettings.Current.Password       = Encrypt( txtPassword.Text );
        UserSettings.Current.RememberLogin  = true;
      }
      else
      {
        UserSettings.Current.Username       = String.Empty;
        UserSettings.Current.Password       = String.Empty;        
        UserSettings.Current.RememberLogin  = false;
      }
      UserSettings.Save();
    }

    private void LoadSettings()
    {
      if ( UserSettings.Current.RememberLogin )
      {
        txtUsername.Text = UserSettings.Current.Username;
        // Stored values are decrypted only if they carry the braces that Encrypt adds.
        txtPassword.Text = Decrypt( UserSettings.Current.Password );
        chkSave.Checked  = true;
      }
      else
      {
        chkSave.Checked  = false;
      }
    }

    /// <summary>
    /// Obfuscate user password for storage in file
    /// </summary>
    /// <param name="s">Password to obfuscate</param>
    /// <returns>Obfuscated string</returns>
    private string Encrypt( string s )
    {
      try
      {
        // The braces mark the stored value as encrypted so Decrypt can tell it apart from plain
        // text; if encryption throws, the plain text is returned instead.
        return "{" + CryptoSupport.Encrypt(s, CryptoPassword) + "}";
      }
      catch
      {
        return s;
      }
    }

    /// <summary>
    /// Un-obfuscate user password loaded from storage
    /// </summary>
    /// <param name="s">Password to un-obfuscate</param>
    /// <returns>Un-obfuscated string</returns>
    private string Decrypt( string s )
    {
      try
      {
        // Any value shorter than two characters, or not wrapped in braces, is returned unchanged.
        if ( s.Length < 2 )
          return s;
        if ( s[0] != '{' )
          return s;
        if ( s[s.Length-1] != '}' )
          return s;
        
        s = s.Substring(1, s.Length - 2);
        // If decryption throws, the catch returns s, which by now is the inner text without its
        // braces.
        return CryptoSupport.Decrypt(s, CryptoPassword);
      }
      catch
      {
        return s;
      }
    }


    /// <summary>
    /// Retrieve cryptography password
    /// </summary>
    /// <value>String that is used to encode/decode passord/url from storage</value>
    private string CryptoPassword
    {
      get
      {
#pragma warning disable 219
        int[] n;
        // The key string is rebuilt from fixed values on every read; Encrypt and Decrypt both rely
        // on it, so any change here stops earlier saved passwords from decrypting.
        string s = String.Format( "( 5Wh{0}4u g\r{1}4Fj.^t6 5 ..3\t\a L{2}", 123, (int)Math.Sqrt(2435.5), (n = new int[]{2866, -3985})[0] ^ n[1] );
#pragma warning restore 219
        return s;
      }
    }

    #endregion





    #region Ready State

#pragma warning disable 168
    private void timerHeartbeat_Tick(object sender, System.EventArgs e)
#pragma warning restore 168
    {
      try
      {
        if ( bUpdateDisplay )
          UpdateDisplay();
      }
      catch ( Exception ex )
      {
        ErrorService.Log( ex );
      }
    }

    private void UpdateDisplay()
    {
      try
      {
        // Cleared first, so a job event that arrives while the controls are being updated sets it
        // again and causes another redraw on the next tick.
        bUpdateDisplay      = false;

        // Visibility states
        bool bLogin         = false;
        bool bError         = false;
        bool bCompleted     = false;
        bool bStart         = false;
        bool bInProgress    = false;

        // Each state turns on at most one panel flag; a state not listed here leaves every flag
        // false, and all panels and action buttons are hidden.
        switch ( objJob.CurrentState )
        {
          case RemoteJobState.Login:
            //
            // Prompt for login
            //
            bLogin = true;

            // Button states
            buttonClose.Text= "Close";
            this.AcceptButton = buttonLogin;
            break;

          case RemoteJobState.Select:
            //
            // Get the images to be uploaded
            //
            bStart = true;
            
            // Button states
            buttonClose.Text= "Close";
            this.AcceptButton = buttonStart;
            break;

          case RemoteJobState.Connecting:
            bInProgress = true;
            // File-level widgets are hidden while connecting, because no per-file figures exist
            // yet.
            labelTotalProgress.Text   = "Connecting to myStory Project Gallery...";
            labelFileProgress.Visible = false;
            progressFile     .Visible = false;
            picThumb.Visible = false;

            // Button states
            buttonClose.Text= "Hide";
            this.AcceptButton = null;
            break;

          case RemoteJobState.Uploading:
            bInProgress = true;

            if ( bUpdateProgress )
            {
              string sFilename        = System.IO.Path.GetFileName(sCurrentFilename);
              labelTotalProgress.Text = String.Format( "File {0} of {1}", nCurrentFile + 1, nTotalFiles );
              // Sizes are shown in whole KBytes using integer division; for example, 1536 bytes
              // shows as 1.
              labelFileProgress .Text = String.Format( "{0}: ({1} of {2} KBytes)", sFilename, (int)nTransferred/1024, (int)nFileSize/1024 );
              labelFileProgress .Visible = true;
              progressFile.Visible    = true;
              progressFile.Value      = nProgressFileValue;
              progressTotal.Value     = nProgressTotalValue;
            }

            // Button states
            buttonClose.Text= "Hide";
            this.AcceptButton = null;
            break;

          case RemoteJobState.UploadComplete:
            // Button states
            buttonClose.Text= "Close";

            //
            // It's gone to the photo center
            //
            bCompleted = true;
            this.AcceptButton = buttonURL;
            break;

          case RemoteJobState.Error:
            // Button states
            buttonClose.Text= "Close";

            //
            // Ah nuts!
            //
            if ( objJob.IsNetworkError )
            {
              labelError       .Text    = "A network error has occurred.";
              labelErrorMessage.Text    = "An error has occurred connecting to the myStory Project Gallery over the Internet.  Please make sure your computer is connected to the internet, then try again.";
              labelErrorDetails.Text    = objJob.ErrorMessage;
              buttonErrorDetails.Visible= true;
              bError = true;
            }
            else
            {
              labelError.Text          = "An error has occurred.";
              labelErrorMessage.Text   = objJob.ErrorMessage;
              labelErrorDetails.Visible= false;
              buttonErrorDetails.Visible = false;
              bError = true;
            }
            break;
        }//switch


        //
        // Set visibility states
        //
        SetVisible( panelLogin , bLogin );
        SetVisible( panelError , bError );
        SetVisible( panelOrder , bCompleted );
        SetVisible( panelSelect, bStart);
        SetVisible( panelUpload, bInProgress);
        SetVisible( buttonStart, bStart );
        SetVisible( buttonAbort, bInProgress );
        SetVisible( buttonURL  , bCompleted );
        SetVisible( buttonLogin, bLogin );
      }
      catch ( Exception ex )
      {
        ErrorService.Log( ex );
      }
    }

    private void SetVisible( Control c, bool b )
    {
      c.Visible = b;
    }

    #endregion





    #region Commands

    /// <summary>
    /// Handle the abort button push
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonAbort_Click(object sender, EventArgs e)
    {
      try
      {
        if ( objJob != null )
        {
          // Abort is followed by Acknowledge before the dialog closes, matching the Close button's
          // handling.
          objJob.Abort();
          objJob.Acknowledge();
        }
        DialogResult = DialogResult.OK;
      }
      catch ( Exception ex )
      {
        ErrorService.Show( ex );
      }
    }

    /// <summary>
    /// Handle the start button push
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonStart_Click(object sender, EventArgs e)
    {
      try
      {
        // The upload type and order name must be on the job before SelectItems receives the list,
        // just as in the sign-in path.
        objJob.TargetUploadType = this.sTargetUploadType;
        objJob.OrderName = this.sOrderName;
        objJob.SelectItems( this.lstAllItems );
      }
      catch ( Exception ex )
      {
        ErrorService.Show( ex );
      }
    }

    /// <summary>
    /// Handle the URL button push
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonURL_Click(object sender, EventArgs e)
    {
      try
      {
        string sWeb = objJob.WebSite;
        // The job's web site is opened before Acknowledge and before the dialog result closes the
        // form.
        SafeProcessStart( sWeb );
        objJob.Acknowledge();
        DialogResult = DialogResult.OK;
      }
      catch ( Exception ex )
      {
        ErrorService.Show( ex );
      }
    }

    #endregion





    private void picThumb_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
    {
      try
      {
        if ( imgThumb == null )
          return;

        // Fits the thumbnail into the panel while keeping its aspect ratio. A 200×100 image halves
        // the destination height and centres it vertically; a tall image narrows the width and
        // centres it horizontally.
        Rectangle rcDest   = picThumb.ClientRectangle;
        Rectangle rcSource = new Rectangle(0,0, imgThumb.Width, imgThumb.Height);
        if ( rcSource.Width > rcSource.Height )
        {
          rcDest.Height = rcDest.Height * rcSource.Height / rcSource.Width;
          rcDest.Y      = (picThumb.Height - rcDest.Height)/2;
        }
        else
        {
          rcDest.Width  = rcDest.Width * rcSource.Width / rcSource.Height;
          rcDest.X      = (picThumb.Width - rcDest.Width)/2;
        }

        e.Graphics.DrawImage( imgThumb, rcDest, rcSource, GraphicsUnit.Pixel );
      }
      catch ( Exception ex )
      {
        ErrorService.Log( ex );
      }
    }




    #region Login Command

    private void buttonLogin_Click(object sender, System.EventArgs e)
    {
      // The previous cursor is kept so that finally can restore it even when Login throws.
      System.Windows.Forms.Cursor crs  = this.Cursor;
      try
      {
        this.Cursor = Cursors.WaitCursor;

        if ( objJob.Login( txtUsername.Text, txtPassword.Text, chkSave.Checked ) )
        {
          // Credentials are saved, or cleared, only after the job accepts them.
          SaveSettings();
          // The upload type and order name are assigned before SelectItems.
          objJob.TargetUploadType = this.sTargetUploadType;
		      objJob.OrderName = this.sOrderName;
          objJob.SelectItems( this.lstAllItems );
        }
        else
        {
          ErrorService.Message( "Invalid username or password." );
        }
      }
      catch ( Exception ex )
      {
        if ( ex is System.Net.WebException )
        {
          // A web failure raises no message box here; the next tick redraws from whatever state
          // the job is now in.
          bUpdateDisplay = true;
        }
        else
        {
          ErrorService.Show( ex );
        }
      }
      finally
      {
        this.Cursor = crs;
      }
    }

    private void menuLogin_Click(object sender, System.EventArgs e)
    {
      try
      {
        // Sends the job back to sign-in; the new state reaches the screen through StateChanged and
        // the timer.
        objJob.ResetLogin();
      }
      catch ( Exception ex )
      {
        ErrorService.Show( ex );
      }
    }

    private void menuPhotoCenter_Click(object sender, System.EventArgs e)
    {
      try
      {
        string sWeb = PhotoCenterSettings.Current.MainURL;
        SafeProcessStart( sWeb );
      }
      catch ( Exception ex )
      {
        ErrorService.Show( ex );
      }
    }

    private void menuJoin_Click(object sender, System.EventArgs e)
    {
      try
      {
        string sWeb = PhotoCenterSettings.Current.JoinURL;
        SafeProcessStart( sWeb );
      }
      catch ( Exception ex )
      {
        ErrorService.Show( ex );
      }
    }

    private void buttonErrorDetails_Click(object sender, System.EventArgs e)
    {
      try
      {
        labelErrorDetails.Visible = true;
      }
      catch ( Exception ex )
      {
        ErrorService.Log( ex );
      }
    }
    #endregion

    private void SetEnable()
    {
      buttonLogin.Enabled = true;

      // Text that is empty or only whitespace counts as missing, so both fields need real
      // characters to enable Next.
      if ( txtUsername.Text.Trim() == "" )
        buttonLogin.Enabled = false;

      if ( txtPassword.Text.Trim() == "" )
        buttonLogin.Enabled = false;
    }

    private void txtPassword_TextChanged(object sender, System.EventArgs e)
    {
      SetEnable();
    }

    private void txtUsername_TextChanged(object sender, System.EventArgs e)
    {
      SetEnable();
    }

    private void SafeProcessStart( string sWeb )
    {
      try
      {
        // If starting the address directly throws, the catch tries again with an explicit program
        // name and the same address as its argument.
        System.Diagnostics.Process.Start( sWeb );
      }
      catch
      {
        System.Diagnostics.Process.Start( "IEXPLORE.EXE", sWeb );
      }
    }
  }
}
