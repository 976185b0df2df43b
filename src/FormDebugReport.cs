/*
 * A diagnostic window: a multiline text box fills the form, and a menu offers Copy and Exit.
 * ShowError builds a report and shows it modally over the host control. The report holds a
 * timestamp, the error text and stack trace, the loaded assemblies, Application properties and
 * Environment properties. ShowMessage shows the given text as it is. The report helpers all append
 * to one shared StringBuilder. Each catches its own exceptions, so a failure cuts short only its
 * own section and the later sections still run.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.Reflection;

namespace Obvivia.Reseller.SOLVATEC
{
	/// <summary>
	/// Window that displays a diagnostic error report.
	/// </summary>
	public class FormDebugReport : System.Windows.Forms.Form
	{
		#region Form Designer Fields
		/// <summary>
		/// Docked to fill the form in a Courier New font with vertical scrollbars; its Text is what
		/// Copy places on the clipboard.
		/// </summary>
		private System.Windows.Forms.TextBox txtReport;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItemCopy;
		private System.Windows.Forms.MenuItem menuItemExit;
		
		/// <summary>
		/// Owns the main menu, so disposing it in Dispose releases the menu too.
		/// </summary>
		private System.ComponentModel.IContainer components;
		#endregion

		#region Constructors and Destructors
		/// <summary>
		/// Constructor.
		/// </summary>
		public FormDebugReport()
		{
			// InitializeComponent must run first, because it creates the controls that any later
			// setup would touch.
			InitializeComponent();
			LoadControlResources();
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
			// Managed components are released only on an explicit Dispose call, not on the
			// finalizer path.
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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormDebugReport));
			this.txtReport = new System.Windows.Forms.TextBox();
			this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
			this.menuItemCopy = new System.Windows.Forms.MenuItem();
			this.menuItemExit = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// txtReport
			// 
			this.txtReport.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtReport.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtReport.Location = new System.Drawing.Point(0, 0);
			this.txtReport.Multiline = true;
			this.txtReport.Name = "txtReport";
			this.txtReport.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtReport.Size = new System.Drawing.Size(408, 373);
			this.txtReport.TabIndex = 11;
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItemCopy,
																					  this.menuItemExit});
			// 
			// menuItemCopy
			// 
			this.menuItemCopy.Index = 0;
			this.menuItemCopy.Text = "&Copy";
			this.menuItemCopy.Click += new System.EventHandler(this.menuItemCopy_Click);
			// 
			// menuItemExit
			// 
			this.menuItemExit.Index = 1;
			this.menuItemExit.Text = "E&xit";
			this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
			// 
			// FormDebugReport
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(408, 373);
			this.Controls.Add(this.txtReport);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "FormDebugReport";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Error Report";
			this.Load += new System.EventHandler(this.FormDebugReport_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormDebugReport_Closing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		
		#endregion

		#endregion

		#region Controls Processing
		/// <summary>
		/// Exits the dialog and closes the form.
		/// </summary>
		private void menuItemExit_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Closing a form shown with ShowDialog ends its modal loop, so the ShowDialog call
				// in ShowError or ShowMessage returns.
				this.Close();
			}
			catch (Exception ex)
			{
				ErrorService.Log(ex);
			}
		}

		/// <summary>
		/// Copies the text to the Windows Clipboard.
		/// </summary>
		private void menuItemCopy_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Clipboard access can throw when the clipboard cannot be opened; that failure is
				// shown in a message box rather than logged.
				Clipboard.SetDataObject(txtReport.Text);
			}
			catch (Exception ex)
			{
				MessageBox.Show(string.Format("Error showing report.  {0}", ex.Message));
			}
		}

		/// <summary>
		/// Handles the closing of the form.
		/// </summary>
		private void FormDebugReport_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		/// <summary>
		/// Handles the loading of the form.
		/// </summary>
		private void FormDebugReport_Load(object sender, System.EventArgs e)
		{

		}
		#endregion

		#region Display Interface
		/// <summary>
		/// Renders the message to the window
		/// </summary>
		/// <param name="HostForm"></param>
		/// <param name="ErrorText"></param>
		/// <param name="TraceDump"></param>
		public void ShowError(Control HostForm, string ErrorText, string TraceDump)
		{
			try
			{
				// The text must be in place before ShowDialog, which blocks until the window is
				// closed.
				txtReport.Text = BuildReport(ErrorText, TraceDump);
				// Clears any selection so the report does not appear highlighted when the dialog
				// opens.
				txtReport.SelectionLength = 0;

				// Passing HostForm makes that control the owner, so the report stays on top of it
				// while modal.
				this.ShowDialog(HostForm);
			}
			catch (Exception ex)
			{
				MessageBox.Show(string.Format("Error showing report.  {0}", ex.Message));
			}
		}

		/// <summary>
		/// Renders the message to the window.
		/// </summary>
		/// <param name="HostForm"></param>
		/// <param name="Message"></param>
		public void ShowMessage(Control HostForm, string Message)
		{
			try
			{
				// Unlike ShowError, the text is shown as given, with no header, timestamp or
				// system sections.
				txtReport.Text = Message;
				txtReport.SelectionLength = 0;

				this.ShowDialog(HostForm);
			}
			catch (Exception ex)
			{
				MessageBox.Show(string.Format("Error showing report.  {0}", ex.Message));
			}
		}

		/// <summary>
		/// Builds the debug report.
		/// </summary>
		/// <param name="ErrorText"></param>
		/// <param name="TraceDump"></param>
		/// <returns></returns>
		private string BuildReport(string ErrorText, string TraceDump)
		{
			// Each block ends with one newline for the text itself, plus two more that leave two
			// blank lines before the next heading.
			StringBuilder s = new StringBuilder();

			s.Append("*** Memory Manager Error Report ***");
			s.Append(Environment.NewLine);
			s.Append(Environment.NewLine);

			s.Append("Timestamp: ");
			// DateTime.Now is read once, so the date and time parts describe the same moment; both
			// long formats follow the current culture.
			DateTime dtNow = DateTime.Now;
			s.Append(dtNow.ToLongDateString());
			s.Append(" ");
			s.Append(dtNow.ToLongTimeString());
			s.Append(Environment.NewLine);
			s.Append(Environment.NewLine);
			
			s.Append("--- Error Text ---");
			s.Append(Environment.NewLine);
			s.Append(ErrorText);
			s.Append(Environment.NewLine);
			s.Append(Environment.NewLine);
			s.Append(Environment.NewLine);

			s.Append("--- Stack Trace ---");
			s.Append(Environment.NewLine);
			s.Append(TraceDump);
			s.Append(Environment.NewLine);
			s.Append(Environment.NewLine);
			s.Append(Environment.NewLine);

			// These three run in a fixed order; if one throws midway, its own catch keeps the text
			// appended so far and the next helper still runs.
			GetLoadedAssemblies(s);
			GetApplicationInfo(s);
			GetEnvironmentInfo(s);

			return s.ToString();
		}

		/// <summary>
		/// Appends the list of currently loaded assemblies.
		/// </summary>
		private void GetLoadedAssemblies(StringBuilder s)
		{
			try
			{
				s.Append("--- Currently Loaded Assemblies ---");
				s.Append(Environment.NewLine);

				// On a major OS version below 5, a note replaces the list and the method returns
				// early, also skipping the trailing blank lines.
				if (Environment.OSVersion.Version.Major < 5)
				{
					s.Append("Not available in this operating system");
					s.Append(Environment.NewLine);
					return;
				}
				else
				{
					s.Append(Environment.NewLine);
				}

				// Each assembly produces two lines: its full name, then its CodeBase indented by
				// twelve spaces; if a property throws, the catch ends the list at that assembly.
				foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
				{
					s.Append(asm.FullName);
					s.Append(Environment.NewLine);
					s.Append("            ");
					s.Append(asm.CodeBase);
					s.Append(Environment.NewLine);
				}
				
				s.Append(Environment.NewLine);
				s.Append(Environment.NewLine);
				
			}
			catch {}
		}

		/// <summary>
		/// Gets the application specific properties.
		/// </summary>
		/// <param name="s"></param>
		private void GetApplicationInfo(StringBuilder s)
		{
			try
			{
				s.Append("--- Application Information ---");
				s.Append(Environment.NewLine);
				s.Append(Environment.NewLine);
			
				// Every label is padded to 23 characters (for example "CommonAppDataPath:" is 18
				// plus 5 spaces), so values line up in a column in the monospaced text box.
				s.Append("CommonAppDataPath:     ");
				s.Append(Application.CommonAppDataPath);
				s.Append(Environment.NewLine);

				s.Append("CommonAppDataRegistry: ");
				// Appending the key as an object writes its ToString, the key name; the using
				// block disposes the key right after.
				using (Microsoft.Win32.RegistryKey keyCommon = Application.CommonAppDataRegistry)
					s.Append(keyCommon);
				s.Append(Environment.NewLine);

				s.Append("CompanyName:           ");
				s.Append(Application.CompanyName);
				s.Append(Environment.NewLine);

				s.Append("CurrentCulture:        ");
				s.Append(Application.CurrentCulture.ToString());
				s.Append(Environment.NewLine);

				s.Append("CurrentInputLanguage:  ");
				s.Append(Application.CurrentInputLanguage.Culture.ToString());
				s.Append(Environment.NewLine);

				s.Append("ExecutablePath:        ");
				s.Append(Application.ExecutablePath);
				s.Append(Environment.NewLine);

				s.Append("LocalUserAppDataPath:  ");
				s.Append(Application.LocalUserAppDataPath);
				s.Append(Environment.NewLine);

				s.Append("ProductName:           ");
				s.Append(Application.ProductName);
				s.Append(Environment.NewLine);

				s.Append("ProductVersion:        ");
				s.Append(Application.ProductVersion);
				s.Append(Environment.NewLine);

				s.Append("StartupPath:           ");
				s.Append(Application.StartupPath);
				s.Append(Environment.NewLine);

				s.Append("UserAppDataPath:       ");
				s.Append(Application.UserAppDataPath);
				s.Append(Environment.NewLine);

				s.Append("UserAppDataRegistry:   ");
				using (Microsoft.Win32.RegistryKey keyUser = Application.UserAppDataRegistry)
					s.Append(keyUser);
				s.Append(Environment.NewLine);
				s.Append(Environment.NewLine);
				s.Append(Environment.NewLine);
			}
			catch {}
		}

		/// <summary>
		/// Gets settings about the current environment.
		/// </summary>
		/// <param name="s"></param>
		private void GetEnvironmentInfo(StringBuilder s)
		{
			try
			{
				s.Append("--- Environment Information ---");
				s.Append(Environment.NewLine);
				s.Append(Environment.NewLine);

				s.Append("CommandLine:           ");
				s.Append(Environment.CommandLine);
				s.Append(Environment.NewLine);

				s.Append("CurrentDirectory:      ");
				s.Append(Environment.CurrentDirectory);
				s.Append(Environment.NewLine);

				s.Append("MachineName:           ");
				s.Append(Environment.MachineName);
				s.Append(Environment.NewLine);

				s.Append("OSVersion:             ");
				// Appended as an object, so the text is OSVersion's own ToString form.
				s.Append(Environment.OSVersion);
				s.Append(Environment.NewLine);

				s.Append("SystemDirectory:       ");
				s.Append(Environment.SystemDirectory);
				s.Append(Environment.NewLine);

				s.Append("UserDomainName:        ");
				s.Append(Environment.UserDomainName);
				s.Append(Environment.NewLine);

				s.Append("UserName:              ");
				s.Append(Environment.UserName);
				s.Append(Environment.NewLine);

				s.Append("Version:               ");
				// Environment.Version is the common language runtime version, not the
				// application's version, which ProductVersion reports above.
				s.Append(Environment.Version.ToString());
				s.Append(Environment.NewLine);
				s.Append(Environment.NewLine);
				s.Append(Environment.NewLine);
			}
			catch {}
		}
		#endregion
	}
}
