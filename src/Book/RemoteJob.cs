using System;
using System.IO;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Obvivia.Interfaces.OrderProvider;

namespace Obvivia.Reseller.SOLVATEC.Book
{
	#region Main Object
	/// <summary>
	/// This is the main object that provides access to the remote job and controls all
	/// upload functions.
	/// </summary>
	public class RemoteJob
	{
		#region Singleton Management
		private static RemoteJob singleton;

		/// <summary>
		/// Initializes the singleton.
		/// </summary>
		public static void Initialize()
		{
			// An existing job is aborted first, so a running upload thread is stopped (waited on
			// for up to 10 seconds) before the new instance replaces it.
			Shutdown();

			singleton = new RemoteJob();
		}

		/// <summary>
		/// Releases the singleton.
		/// </summary>
		public static void Shutdown()
		{
			// Errors from Abort are logged and swallowed, so Shutdown never throws to its caller;
			// when Abort throws, the old instance stays in place.
			try
			{
				if (singleton == null) return;

				singleton.Abort();

				singleton = null;
			}
			catch (Exception ex)
			{
				ErrorService.Log(ex);
			}
		}

		/// <summary>
		/// Returns the singleton instance to the manager.  If the singleton does not
		/// exist, it is created and initialized.
		/// </summary>
		public static RemoteJob CurrentJob
		{
			get
			{
				// Created on first use, so this property never returns null.
				if (singleton == null) Initialize();
				return singleton;
			}
		}
		#endregion

		#region Events
		// The StateChanged event indicates that the state of the remote job
		// has changed.
		public event EventHandler StateChanged;

		// The JobProgress event provides feedback as to the progress of a current 
		// request on an operation (such as upload) that could take some time.
		public event JobProgressHandler JobProgress;
		#endregion

		#region Internal Attributes
		private string				sErrorMessage	= String.Empty;
		private JobProgressArgs		objProgress		= new JobProgressArgs();
		#endregion

		#region Public Attributes
		private string				sWebLink		= String.Empty;
		private string				sUsername		= String.Empty;
		private string				sPassword		= String.Empty;
		#endregion

		#region Private Attributes
		private RemoteJobState		nState;
		private OrderWrapper		orderData;
		private OrderSection		orderPages;
		private OrderSection		orderCover;
		private CoverOrderInfo		coverInfo;
		private Thread				objThread;
		private bool				bAbort;
		private bool				bNetworkError;
		private PhotobookProviderPC	objProvider;
		private string				sUserIdent		= String.Empty;
		private string				sSessionToken	= String.Empty;
		private int					nBlockSize;
		#endregion

		#region Public Interface
		/// <summary>
		/// Constructor - Initializes the object.
		/// </summary>
		internal RemoteJob()
		{
			objProvider	= new PhotobookProviderPC();

			// Every new job starts in Login, and LoginAvailable is false until a Login call
			// succeeds.
			nState = RemoteJobState.Login;
		}
		#endregion

		#region Public Attributes
		/// <summary>
		/// Returns the state of the service.  This state should be queried at application
		/// startup or restart in order to resume any incomplete uploads.
		/// </summary>
		public RemoteJobState CurrentState
		{
			get { return nState; }
		}

		/// <summary>
		/// Gets the last error message reported.  This value can be displayed in the error
		/// log or used for support communications.
		/// </summary>
		public string ErrorMessage
		{
			get { return sErrorMessage; }
		}

		/// <summary>
		/// Gets a value indicating whether the last exception that occurred was a network
		/// error.  This value may be useful for informing the user and offering to retry.
		/// </summary>
		public bool IsNetworkError
		{
			get { return bNetworkError; }
		}

		/// <summary>
		/// Gets the URL for the website where further information may be obtained.
		/// </summary>
		public string WebSite
		{
			get { return sWebLink; }
		}

		/// <summary>
		/// Gets the current username that has been entered.  This value can be used
		/// to preset the user credentials controls.
		/// </summary>
		public string Username
		{
			get { return sUsername; }
		}

		/// <summary>
		/// Gets the current password for this session.  Do not display or persist
		/// this value since it has not been encrypted.
		/// </summary>
		public string Password
		{
			get { return sPassword; }
		}

		/// <summary>
		/// Gets a value indicating whether a username and password have been entered.
		/// </summary>
		public bool LoginAvailable
		{
			get
			{
				// Both values must be non-empty; only a successful Login sets them, and Reset
				// leaves them in place.
				if (sUsername == String.Empty) return false;
				if (sPassword == String.Empty) return false;

				return true;
			}
		}

		/// <summary>
		/// Gets a value indicating whether an upload is currently in progress.  This value
		/// indicates whether the behavior of the host software should ask the user for confirmation
		/// upon quitting.
		/// </summary>
		public bool Uploading
		{
			get
			{
				switch (nState)
				{
					// WaitingToUpload counts as active because the worker may already be polling
					// the server for its turn.
					case RemoteJobState.WaitingToUpload:
					case RemoteJobState.Uploading:
						return true;

					default:
						return false;
				}
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Resets the current authenticated state.
		/// </summary>
		public void ResetLogin()
		{
			// Only an authenticated, idle job drops back to Login; calls during an order or upload
			// change nothing.
			if (nState != RemoteJobState.OrderOptions) return;

			SetState(RemoteJobState.Login);
		}

		/// <summary>
		/// Changes the username and password.
		/// </summary>
		/// <param name="NewUsername">Entered Username</param>
		/// <param name="NewPassword">Entered Password</param>
		/// <param name="Save">Not used.</param>
		/// <param name="sMessage">Failure message, if applicable.</param>
		/// <returns>Success or Failure</returns>
		public LoginResponse Login(string NewUsername, string NewPassword, bool Save, out string sMessage)
		{
			string					sWebSite;
			ValidateUserResponse	nResponse;
			LoginResponse			bLoggedIn;

			try
			{
				//--- Clear the session ID
				//
				sSessionToken	= String.Empty;
				// Cleared before the connection test, so a failed attempt leaves no identity from
				// an earlier sign-in.
				sUserIdent		= String.Empty;

				//--- Check the network connection first
				//
				objProvider.TestConnection();

				//--- Authenticate the user
				//
				sMessage			= String.Empty;
				bNetworkError		= false;

				sWebSite			= String.Empty;
				nResponse			= objProvider.ValidateUser(NewUsername, NewPassword, out sUserIdent, out sWebSite);

				switch (nResponse)
				{
					case ValidateUserResponse.Failure:
						// On failure the text returned through the web site out value becomes the
						// message for the user.
						sMessage		= sWebSite;
						bLoggedIn		= LoginResponse.Failure;
						break;

					case ValidateUserResponse.Success:
						sMessage		= string.Empty;
						// Credentials are stored only on success, so a failed or update-required
						// attempt keeps the previous ones.
						sUsername		= NewUsername;
						sPassword		= NewPassword;
						SetState(RemoteJobState.OrderOptions);
						bLoggedIn		= LoginResponse.Success;
						break;

					case ValidateUserResponse.UpdateRequired:
						sMessage		= string.Empty;
						// No state change here; the job stays where it was.
						bLoggedIn		= LoginResponse.UpdateRequired;
						
						break;

					default:
						bLoggedIn		= LoginResponse.Failure;
						break;
				}
			}
			catch (Exception ex)
			{
				// A WebException marks the error as a network error so the host can offer a retry;
				// any exception moves the job to Error and still reaches the caller.
				if (ex is System.Net.WebException) bNetworkError = true;

				ErrorService.Log(ex);

				sErrorMessage = ex.Message;
				SetState(RemoteJobState.Error);

				throw ex;
			}

			return bLoggedIn;
		}

		/// <summary>
		/// Prepares for the remote order data processing.
		/// </summary>
		internal void PrepareOrder(OrderWrapper TargetOrder, CoverOrderInfo CoverInfo)
		{
			// StartOrder is one of the two states BeginOrder accepts.
			SetState(RemoteJobState.StartOrder);
		}

		/// <summary>
		/// Creates the remote order in preparation for the upload.  This method
		/// must be called before the upload.
		/// </summary>
		/// <param name="TargetOrder">Data object to create.</param>
		/// <param name="CoverInfo"></param>
		/// <returns>URL for the new photobook to edit.</returns>
		internal string BeginOrder(OrderWrapper TargetOrder, CoverOrderInfo CoverInfo)
		{
			// In any other state, including during an upload, this throws before anything changes.
			if (nState != RemoteJobState.StartOrder &&
				nState != RemoteJobState.OrderOptions)
			{
				throw new Exception("The job must be in the StartOrder or OrderOptions state in order to start.");
			}

			// Clears a cancel left over from an earlier upload so the new one is not stopped at
			// its first check.
			bAbort					= false;

			orderData				= TargetOrder;
			coverInfo				= CoverInfo;
			// Sections are looked up by these exact names, and the worker reads only the first
			// filename of each.
			orderPages				= orderData.FindSectionByName("Pages");
			orderCover				= orderData.FindSectionByName("Cover");
			
			// The provider sets nBlockSize here; every chunk UploadStream reads is at most that
			// many bytes.
			objProvider.BeginOrder(orderData, coverInfo, out nBlockSize);

			// From here on Uploading is true and Abort will stop the worker.
			SetState(RemoteJobState.WaitingToUpload);

			return objProvider.OrderURL;
		}

		/// <summary>
		/// Executes the order transfer.  This method must be called after the BeginOrder.
		/// Once called, it will return immediately and the upload will operate on another thread.
		/// </summary>
		/// <param name="TargetOrder"></param>
		/// <param name="CoverInfo"></param>
		internal void ExecuteOrder(OrderWrapper TargetOrder, CoverOrderInfo CoverInfo)
		{
			// The worker reads orderPages, orderCover and nBlockSize as BeginOrder set them, so
			// BeginOrder must run first.
			bAbort		= false;

			ThreadStart	thfnThread;

			thfnThread		= new ThreadStart(UploadThread);
			// A new Thread is a foreground thread, so it keeps the process alive until the upload
			// ends or Abort stops it.
			objThread		= new Thread(thfnThread);

			objThread.Name	= "Remote Job Upload";
			objThread.Start();
		}

		/// <summary>
		/// Acknowledges the successful completion of the upload.
		/// </summary>
		public void Acknowledge()
		{
			Reset();
		}

		/// <summary>
		/// Halts the current upload.  This gives the worker thread 10 seconds
		/// to abort manually before we terminate it.
		/// </summary>
		public void Abort()
		{
			switch (nState)
			{
				case RemoteJobState.Uploading:
				case RemoteJobState.WaitingToUpload:
					// Copied because the worker sets objThread to null when it finishes.
					Thread t = objThread;
					if (t != null)
					{
						// The worker checks bAbort while it waits and between chunks; if it has not
						// exited after 10,000 ms, the thread is aborted outright.
						bAbort = true;
						if (!t.Join(10000)) t.Abort();
					}
					break;

				case RemoteJobState.UploadComplete:
					break;

				case RemoteJobState.Error:
					break;
			}

			// Runs in every state, so Abort also returns an idle or failed job to Login and clears
			// its error.
			Reset();
		}

		/// <summary>
		/// Resets the state to login.
		/// </summary>
		private void Reset()
		{
			// Username and password are kept, so LoginAvailable stays true after a reset.
			sErrorMessage	= string.Empty;
			sWebLink		= string.Empty;
			bNetworkError	= false;
			SetState(RemoteJobState.Login);
		}		
		#endregion

		#region Upload Execution
		private void UploadThread()
		{
			int				nTransactionID;
			int				nTotalFiles;

			nTransactionID	= 0;
			nTotalFiles		= 0;

			try
			{
				//--- Poll until the server is initialized (if someone else is
				//--- currently uploading)
				//
				UploadReadyResponse	nSyncResponse;

				// Polls every 2 seconds while the server reports NotReady, until Abort sets bAbort;
				// each poll overwrites sErrorMessage.
				while ((nSyncResponse = objProvider.IsReadyForUpload(out sErrorMessage)) == UploadReadyResponse.NotReady)
				{
					if (bAbort)
						ThrowUserCancel();
					Thread.Sleep(2000);
				}

				//--- Check the cancel status
				//
				if (nSyncResponse == UploadReadyResponse.Canceled)
				{
					// A server-side cancel ends in Canceled; a user cancel ends in Error through
					// the catch below.
					SetState(RemoteJobState.Canceled);
					objThread = null;
					return;
				}
			
				//--- Initialize the file counter
				//
				if (orderCover == null)
					nTotalFiles = 1;
				else if (orderCover.Filenames.Length == 0)
					nTotalFiles = 1;
				else
					nTotalFiles = 2;

				//--- Upload the files
				//	
				objProgress.Reset(nTotalFiles);
				// TotalFiles is 1 when the cover section is absent or has no filenames, otherwise
				// 2. Progress is reset before the state change so StateChanged handlers already
				// see that total.
				SetState(RemoteJobState.Uploading);

				// Pages always go first as file 0, the cover second; the transaction ID passed is
				// always 0.
				UploadFile(orderPages.Filenames[0], nTransactionID, Path.GetFileNameWithoutExtension(orderPages.Filenames[0]), "guts");

				if (nTotalFiles == 2)
				{
					string sCoverDisplay = string.Format("{0} (cover)", Path.GetFileNameWithoutExtension(orderCover.Filenames[0]));
					UploadFile(orderCover.Filenames[0],	nTransactionID,	sCoverDisplay, "cover");
				}

				//--- Finalize the transfer
				//
				objProvider.FinalizeUpload(out sWebLink);
				// sWebLink is set before UploadComplete, so a StateChanged handler can read
				// WebSite at once.
				SetState(RemoteJobState.UploadComplete);
			}
			catch (Exception ex)
			{
				// Every failure, including a user cancel, ends here: the provider's transfer is
				// aborted and the job moves to Error with the exception's message.
				if (ex is System.Net.WebException) bNetworkError = true;

				ErrorService.Log(ex);

				sErrorMessage = ex.Message;
				objProvider.AbortTransfer();
				SetState(RemoteJobState.Error);
			}
			finally
			{
				// Clearing this tells Abort there is no worker left to wait on.
				objThread = null;
			}
		}

		/// <summary>
		/// Transfers the specified file on the remote server.
		/// </summary>
		/// <param name="strm">Data Stream</param>
		/// <param name="nTransactionID">Transaction under which to do the transfer.</param>
		/// <param name="sFileType">Type of file being transfered: GUTS or COVER</param>
		/// <param name="sDisplayName"></param>
		/// <returns></returns>
		private void UploadStream(Stream strm, Int32 nTransactionID, string sDisplayName, string sFileType)
		{
			try
			{
				//-----------------------------------
				//--- Retrieve the file information
				//-----------------------------------
				//--- Obtain the file's length
				//
				long				nFileLen;
				nFileLen = strm.Length;

				//--- Create the read buffer
				//
				byte[] byBuffer = new byte[nBlockSize];
				// The start event and bAbort get their chance to cancel before StartTransfer, so a
				// cancel there leaves the server without a started transfer for this file.
				byBuffer.Initialize();

				//--- Signal that the Job is starting the transfer
				//
				if (!SignalFileStart(sDisplayName, nFileLen) || bAbort)
					ThrowUserCancel();

				//----------------------------------
				//--- Transfer the file
				//----------------------------------
				//--- Start the transfer
				//
				objProvider.StartTransfer(sDisplayName, nFileLen, sFileType);

				//--- Prepare the file
				//
				BinaryReader rdrFile	= new BinaryReader(strm);
				
				long				nCounter		= 0;
				long				nChunkLength;

				while (nCounter < nFileLen)
				{
					//--- Calculate the buffer size
					//
					nChunkLength = nFileLen - nCounter;

					// A 2,500,000-byte file with a 1,048,576-byte block goes out as 1,048,576,
					// 1,048,576 and 402,848 bytes.
					if (nChunkLength > nBlockSize)
						nChunkLength = nBlockSize;

					//--- Check for user cancel
					//
					if (bAbort) 
						ThrowUserCancel();

					//--- Read the data
					//
					byBuffer = rdrFile.ReadBytes((int) nChunkLength);
					objProvider.TransferData(byBuffer, nChunkLength);

					//--- Signal the event handler.  If false is returned
					//--- the upload was canceled
					//
					if (!SignalFileProgress(nCounter)) 
						ThrowUserCancel();

					// The count grows after the progress event, so reports lag one chunk: for the
					// file above they read 0, 1,048,576 and 2,097,152, and SignalFileEnd then sets
					// the full size.
					nCounter += nChunkLength;
				}

				// Closing the reader also closes strm; UploadFile closes it again in its finally,
				// which has no further effect.
				rdrFile.Close();

				//----------------------------
				//--- Complete the transfer
				//----------------------------
				//--- Complete the transfer
				//
				long		nBytesTransferred	= 0;

				// The end event and bAbort are checked only after EndTransfer, so a cancel at that
				// point follows a completed file transfer.
				objProvider.EndTransfer(out nBytesTransferred);

				//--- Signal the file end
				//
				if (!SignalFileEnd() || bAbort) 
					ThrowUserCancel();
			}
			catch (Exception ex)
			{
				// Logged here and again by each caller up to UploadThread, so one failure can
				// appear several times in the log.
				ErrorService.Log(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Transfers the specified file on the remote server.
		/// </summary>
		/// <param name="sFile">Filename</param>
		/// <param name="nTransactionID">Transaction under which to do the transfer.</param>
		/// <param name="sFileType">Type of file being transfered: GUTS or COVER</param>
		/// <param name="sDisplayName"></param>
		/// <returns></returns>
		private void UploadFile(string sFile, Int32 nTransactionID, string sDisplayName, string sFileType)
		{
			FileStream				strmSource = null;

			try
			{
				//-----------------------------------
				//--- Retrieve the file information
				//-----------------------------------
				//--- Obtain the file's length
				//
				FileInfo				infoFile;
				string					sFilename;
				long					nFileLen;

				infoFile		= new FileInfo(sFile);
				sFilename		= infoFile.Name;
				// FileInfo.Length throws FileNotFoundException for a missing file before any
				// stream is opened.
				nFileLen		= infoFile.Length;
				
				//--- Create the data stream
				//
				strmSource = new FileStream(sFile, FileMode.Open);
				UploadStream(strmSource, nTransactionID, sDisplayName, sFileType);
			}
			catch (Exception ex)
			{
				ErrorService.Log(ex);
				throw ex;
			}
			finally
			{
				// Closed whether the upload succeeded or threw.
				if (strmSource != null) strmSource.Close();
			}
		}

		/// <summary>
		/// Throws an exception to exit because of a user cancel.
		/// </summary>
		private void ThrowUserCancel()
		{
			// A plain Exception, not a WebException, so a cancel never sets IsNetworkError.
			throw new Exception("User canceled upload");
		}
		#endregion

		#region Progress Functions
		/// <summary>
		/// Signals the progress event at the start of a file upload.
		/// </summary>
		/// <param name="Filename">Filename, including path information.</param>
		/// <param name="FileLength">Length of the file in bytes.</param>
		/// <returns>True to continue, False to cancel/abort.</returns>
		private bool SignalFileStart(string Filename, Int64 FileLength)
		{
			//--- Update the object
			//
			objProgress.FileStart(Filename, FileLength);
			// One objProgress instance is reused for every event, and Cancel is cleared before
			// each raise so an earlier cancel is not read back. During an upload handlers run on
			// the worker thread and must marshal to the UI with Invoke.
			objProgress.Cancel = false;

			//--- Signal the event
			//
			if (JobProgress != null) JobProgress(this, objProgress);

			//--- Return the result
			//
			return !objProgress.Cancel;
		}

		/// <summary>
		/// Signals the progress event at the regular interval while the file is being uploaded.
		/// </summary>
		/// <param name="Current">Amount transferred so far, in bytes.</param>
		/// <returns>True to continue, False to cancel/abort.</returns>
		private bool SignalFileProgress(Int64 Current)
		{
			//--- Update the object
			//
			objProgress.FileProgress(Current);
			objProgress.Cancel = false;

			//--- Signal the event
			//
			if (JobProgress != null) JobProgress(this, objProgress);

			//--- Return the result
			//
			return !objProgress.Cancel;
		}

		/// <summary>
		/// Signals the progress event at the end of the file upload.
		/// </summary>
		/// <returns>True to continue, False to cancel/abort.</returns>
		private bool SignalFileEnd()
		{
			//--- Update the object
			//
			objProgress.FileEnd();
			// AdvanceFile runs after the event, so the handler still sees the index of the file
			// just finished.
			objProgress.Cancel = false;

			//--- Signal the event
			//
			if (JobProgress != null) JobProgress(this, objProgress);

			//--- Advance the file counter
			//
			objProgress.AdvanceFile();

			//--- Return the result
			//
			return !objProgress.Cancel;
		}

		/// <summary>
		/// Changes the current upload state and signals the event.
		/// </summary>
		/// <param name="NewState"></param>
		private void SetState(RemoteJobState NewState)
		{
			//--- Check for an actual change
			//
			if (nState == NewState) return;

			//--- Change the state
			//
			nState = NewState;
			// Raised on the calling thread, which is the upload thread for states the worker sets;
			// no event fires when the state is unchanged.
			if (StateChanged != null) StateChanged(this, EventArgs.Empty);
		}
		#endregion

	}
	#endregion

	#region Event Handler Arguments
	/// <summary>
	/// The JobProgressArgs class is used with the JobProgress event and provides details
	/// about the current operation of the Remote Job.
	/// </summary>
	public class JobProgressArgs : EventArgs, IDisposable
	{
		#region Private Attributes
		private Int32			nTotalFiles;
		private Int32			nCurrentFile;
		private Int64			nFileSize;
		private Int64			nTransferred;

		private string			sCurrentFilename;
		private Image			imgThumbnail;
		#endregion

		#region Public Fields
		/// <summary>
		/// Indicates whether the current operation should be canceled.  Set this property
		/// to true to signal an abort, and false to continue.  The default value is false.
		/// </summary>
		public bool				Cancel;
		#endregion

		#region Public Attributes

		/// <summary>
		/// Gets the number of files that ultimately will be uploaded.
		/// </summary>
		public Int32 TotalFiles
		{
			get { return nTotalFiles; }
		}

		/// <summary>
		/// Gets the number or index of the current file being uploaded.  The value is zero based
		/// in that the first file has index of 0.
		/// </summary>
		public Int32 CurrentFile
		{
			get { return nCurrentFile; }
		}

		/// <summary>
		/// Gets the size in bytes of the current file that is being uploaded.
		/// </summary>
		public Int64 FileSize
		{
			get { return nFileSize; }
		}

		/// <summary>
		/// Gets the number of bytes that have been transferred to the server for the
		/// current file being uploaded.
		/// </summary>
		public Int64 Transferred
		{
			get { return nTransferred; }
		}

		/// <summary>
		/// Gets the filename of the current file being uploaded.
		/// </summary>
		public string Filename
		{
			get { return sCurrentFilename; }
		}

		/// <summary>
		/// Gets the thumbnail of the current file being uploaded.
		/// </summary>
		public Image Thumbnail
		{
			get { return imgThumbnail; }
		}
		#endregion

		#region Instance Management
		/// <summary>
		/// Constructor - Initializes the object.
		/// </summary>
		internal JobProgressArgs()
		{
		}

		/// <summary>
		/// If the object has any unmanaged resources that need to be cleaned
		/// up such as embedded images, they are released here.
		/// </summary>
		public void Dispose()
		{
			ReleaseImage();
		}

		/// <summary>
		/// Releases the thumbnail image (if any, even if null)
		/// </summary>
		private void ReleaseImage()
		{
			if (imgThumbnail != null) 
			{
				imgThumbnail.Dispose();
				imgThumbnail = null;
			}
		}
		#endregion

		#region Operational Functions
		/// <summary>
		/// Resets the progress object for a new upload.
		/// </summary>
		/// <param name="FileCount">Total number of files to be uploaded.</param>
		internal void Reset(int FileCount)
		{
			nTotalFiles		= FileCount;
			nCurrentFile	= 0;
			nFileSize		= 0;
			nTransferred	= 0;
			sCurrentFilename= string.Empty;
			// A thumbnail from a previous upload is disposed on reset.
			ReleaseImage();

			Cancel			= false;
		}

		/// <summary>
		/// Initializes the object for a new upload.
		/// </summary>
		/// <param name="Filename">Name of the file being uploaded.</param>
		/// <param name="Total">Total number of bytes to be transferred.</param>
		internal void FileStart(string Filename, Int64 Total)
		{
			sCurrentFilename	= Filename;

			nFileSize			= Total;
			nTransferred		= 0;
		}

		/// <summary>
		/// Updates the object with the current file progress.
		/// </summary>
		/// <param name="Current">Number of bytes transferred so far.</param>
		internal void FileProgress(Int64 Current)
		{
			// Clamped so Transferred never exceeds FileSize: a report of 5,000 on a 4,096-byte
			// file stores 4,096.
			if (Current > nFileSize) Current = nFileSize;
			nTransferred		= Current;
		}

		/// <summary>
		/// Updates the object with the last transferred bytes.
		/// </summary>
		internal void FileEnd()
		{
			nTransferred		= nFileSize;
		}

		/// <summary>
		/// Advances the internal file counter.
		/// </summary>
		internal void AdvanceFile()
		{
			// After the last file's end event this equals TotalFiles, e.g. 2 for pages plus cover.
			nCurrentFile++;
		}
		#endregion
	}
	#endregion

}
