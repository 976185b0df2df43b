/*
 * Runs one remote upload of print files at a time through a single shared job obtained from
 * CurrentJob. A caller logs in, which moves the job from Login to Select, then passes files to
 * SelectItems, which starts a background thread that connects, opens an upload, sends each file in
 * blocks and closes the upload. State changes are reported through StateChanged and per-file
 * progress through JobProgress, whose handlers can cancel by setting Cancel. Abort, Acknowledge
 * and Reset return the job to Login, and JobProgressArgs is one reused object carrying the counts,
 * sizes and thumbnail for the progress events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using CaddyShoack;
using System.Drawing;

namespace Obvivia.Reseller.SOLVATEC.PagePrint
{
	public class RemoteJob
	{
		#region Private Data
		/// <summary>
		/// The credentials, upload type and order name are static, so they outlive a job replaced
		/// by Initialize and are shared with the new instance.
		/// </summary>
		private static RemoteJob singleton = null;
		private static string sUsername = string.Empty;
		private static string sPassword = string.Empty;
        private static string sTargetUploadType = string.Empty;
        private static string sOrderName = string.Empty;

        private EventHandler	StateChangedEvent;
		private JobProgressHandler	JobProgressEvent;

		private RemoteJobState nState;
		private string sErrorMessage = string.Empty;
		private JobProgressArgs objProgress = new JobProgressArgs();
		private Thread objThread;
		private bool bAbort;
		private bool bNetworkError;
		private string sWebLink = string.Empty;

		private List<string> lstItems;
		private PrintProvider objProvider;
		private int nBlockSize;
		#endregion
		#region Initialization
		public static void Initialize()
		{
			// The existing job is aborted, which may wait for its upload thread, before the
			// replacement is created.
			Shutdown();

			singleton = new RemoteJob();
		}

		public static void Shutdown()
		{
			try
			{
				if(singleton == null)
					return;

				singleton.Abort();
				singleton = null;
			}
			catch(Exception ex)
			{
				ErrorService.Log(ex);
			}
		}

		public static RemoteJob CurrentJob
		{
			get
			{
				// Created on first use, so CurrentJob never returns null.
				if(singleton == null)
					Initialize();

				return singleton;
			}
		}
		#endregion

		#region Interface
		internal RemoteJob()
		{
			// Every job starts in Login and makes all server calls through a PrintProviderPC.
			objProvider = new PrintProviderPC();

			nState = RemoteJobState.Login;
		}

		public event EventHandler StateChanged
		{
			// The Synchronized attribute locks the instance during add and remove, so
			// subscriptions can change from several threads.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { this.StateChangedEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { this.StateChangedEvent -= value; }
		}

		public event JobProgressHandler JobProgress
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { this.JobProgressEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { this.JobProgressEvent -= value; }
		}

		//---------------------------------------------------------------------
		public RemoteJobState CurrentState
		{
			get { return nState; }
		}

		public string ErrorMessage
		{
			get { return sErrorMessage; }
		}

		public bool IsNetworkError
		{
			get { return bNetworkError; }
		}

		public string WebSite
		{
			get { return sWebLink; }
		}

		public string Username
		{
			get { return sUsername; }
		}

		public string Password
		{
			get { return sPassword; }
		}

        public string TargetUploadType
        {
            get { return sTargetUploadType; }
            set { sTargetUploadType = value; }
        }

        public string OrderName
        {
            get { return sOrderName; }
            set { sOrderName = value; }
        }

		public bool LoginAvailable
		{
			get
			{
				if(sUsername == string.Empty)
					return false;
				if(sPassword == string.Empty)
					return false;

				return true;
			}
		}

		public bool Uploading
		{
			get
			{
				// Any state not listed, including Connecting and Uploading, counts as uploading;
				// the page provider's Order uses this to refuse a new job.
				switch (nState)
				{
					case RemoteJobState.Login:
					case RemoteJobState.Select:
					case RemoteJobState.UploadComplete:
					case RemoteJobState.Error:
					{
						return false;
					}
					case RemoteJobState.Connecting:
					case RemoteJobState.Uploading:
					default:
					{
						return true;
					}
				}
			}
		}

		public void ResetLogin()
		{
			// Only a logged-in, idle job returns to Login, and the stored credentials are kept; in
			// any other state the call does nothing.
			if(nState == RemoteJobState.Select)
				SetState(RemoteJobState.Login);
		}

		/// <summary>
		/// Login initiates a login to the server.  Throws exception on error.
		/// </summary>
		public bool Login(string NewUsername, string NewPassword, bool Save)
		{
			string sMessage = string.Empty;

			try
			{
				// Connectivity is tested before the credentials, so a network failure surfaces as
				// an exception with IsNetworkError set rather than as a false return.
				objProvider.TestConnection();
				bNetworkError = false;

				// Rejected credentials return false and leave the state and stored credentials
				// unchanged; the server's message is discarded.
				if(objProvider.ValidateUser(NewUsername, NewPassword, out sMessage) == false)
					return false;

				sUsername = NewUsername;
				sPassword = NewPassword;

				SetState(RemoteJobState.Select);
				return true;
			}
			catch(Exception ex)
			{
				if(ex is System.Net.WebException)
					bNetworkError = true;
				ErrorService.Log(ex);
				sErrorMessage = ex.Message;
				SetState(RemoteJobState.Error);
				throw ex;
			}
		}

		/// <summary>
		/// SelectItems starts the upload thread
		/// </summary>
		public void SelectItems(List<string> TargetFiles)
		{
			// Login must have succeeded first, since only Login moves the job to Select.
			if(nState != RemoteJobState.Select)
				throw new Exception("The job must be in the initial state in order to start.");

			// An empty list throws here instead of starting a thread, and the list is copied so
			// later changes by the caller do not affect the upload.
			if(TargetFiles.Count == 0)
				throw new Exception("There are no items to upload.");

			this.lstItems = new List<string>(TargetFiles);

			// The abort flag is cleared before the thread starts so a stale flag from an earlier
			// Abort cannot cancel the new run. The job leaves Select at once, so a second call
			// cannot start another thread.
			bAbort = false;
			SetState(RemoteJobState.Connecting);
			ThreadStart objStart = new ThreadStart(UploadThread);
			objThread = new Thread(objStart);
			objThread.Name = "Remote Job Upload";
			objThread.Start();
		}


		public void Connect(System.Collections.ArrayList TargetItems)
		{
			if(nState != RemoteJobState.UploadComplete)
				throw new Exception("This job is not currently ready to connect.");
		}

		public void Acknowledge()
		{
			// While a transfer is in progress the call is ignored; from Select, UploadComplete or
			// Error it resets the job to Login and clears its items.
			switch(nState)
			{
				case RemoteJobState.Uploading:
				case RemoteJobState.Connecting:
				{
					// We're waiting for the user to agree to move on.
					break;
				}
				case RemoteJobState.Select:
				{
					Reset();
					break;
				}
				case RemoteJobState.UploadComplete:
				case RemoteJobState.Error:
				{
					// We're at a steady state, waiting to die.
					Reset();
					break;
				}
			}
		}

		public void Abort()
		{
			// Make sure we're done with the upload thread.
			switch(nState)
			{
				case RemoteJobState.Connecting:
				case RemoteJobState.Uploading:
				{
					// Abort the upload thread.
					Thread thThread = objThread;
					// UploadFile polls the flag between blocks; if the thread has not ended within
					// ten seconds, it is stopped with Thread.Abort.
					if(thThread != null)
					{
						bAbort = true;

						// Give the thread a chance to fail; kill it if worse comes to worse
						if(thThread.Join(10000) == false)
						{
							thThread.Abort();
						}
					}
					break;
				}
				case RemoteJobState.UploadComplete:
				{
					// Nothing to worry about here
					break;
				}
				case RemoteJobState.Error:
				{
					// The thread itself will handle cleaning itself up.
					break;
				}
			}
			// Reset runs in every state, so after Abort the job is always in Login with no items,
			// error or web link.
			Reset();
		}
		#endregion
		#region Internals
		private void Reset()
		{
			// Credentials are not cleared here, so LoginAvailable can still be true after a reset.
			if(lstItems != null)
				lstItems.Clear();

			sErrorMessage = string.Empty;
			sWebLink = string.Empty;
			bNetworkError = false;

			SetState(RemoteJobState.Login);
		}

		private void UploadThread()
		{
			try
			{
				// First, report the job size.
				objProgress.Reset(lstItems.Count);

				SetState(RemoteJobState.Connecting);
				objProvider.TestConnection();

				// Build the name
				System.Text.StringBuilder sbName = new System.Text.StringBuilder();
				// The upload name is today's date as a two-digit month, a two-digit day and a
				// four-digit year joined by hyphens.
				sbName.Append(string.Format("{0:00}-", System.DateTime.Today.Month));
				sbName.Append(string.Format("{0:00}-", System.DateTime.Today.Day));
				sbName.Append(string.Format("{0:0000}", System.DateTime.Today.Year));

				// The server supplies nBlockSize here, and UploadFile uses it for its buffer and
				// read size.
				objProvider.StartUpload(sUsername, sPassword, lstItems.Count, sbName.ToString(), sTargetUploadType, out nBlockSize);
				SetState(RemoteJobState.Uploading);

                int fileNumber = 1;
                string itemName = string.Empty;
				foreach(string sFile in lstItems)
				{
                    // Items are named from the order name and a three-digit counter starting at 1,
                    // such as Order_001 then Order_002 for an order name of Order.
                    itemName = string.Format("{0}_{1:000}", sOrderName, fileNumber++);
                    UploadFile(itemName, sFile, null, true, sTargetUploadType);
				}

				// The web link returned on completion is exposed through WebSite until the next
				// reset.
				objProvider.EndUpload(out sWebLink);
				SetState(RemoteJobState.UploadComplete);
			}
			catch(Exception ex)
			{
				if(ex is System.Net.WebException)
					bNetworkError = true;
				ErrorService.Log(ex);
				sErrorMessage = ex.Message;
				// Any failure, including a user cancel, makes the provider abandon the transfer in
				// progress.
				objProvider.AbortTransfer();

				// If we were asked to reset, don't pop up the error, just delete what we were doing
				if(nState != RemoteJobState.Select)
					SetState(RemoteJobState.Error);
			}
			finally
			{
				// Cleared in every outcome, so Abort finds no thread to join once this method has
				// ended.
				objThread = null;
			}
		}

		private void UploadFile(string sItemName, string sFile, Image Thumbnail, bool Transient, string UploadFileType)
		{
			FileStream objInput = null;
			try
			{
				FileInfo objInfo = new System.IO.FileInfo(sFile);
				long nTotal = objInfo.Length;
				bool bSetup;

				// Allocate a buffer of the appropriate size
				byte[] aryBuffer = new byte[nBlockSize];
				aryBuffer.Initialize();

				// A handler cancels by setting Cancel in the start event, and Abort's flag is also
				// checked here, before any data is sent.
				if( (SignalFileStart(sItemName, Thumbnail, nTotal) == false) ||
					(bAbort == true) )
				{
					// User asked to cancel...abandon work
					ThrowUserCancel();
				}

				objProvider.StartTransfer(sItemName, nTotal, Transient, UploadFileType, out bSetup);
				// When the provider declines the transfer, the file is skipped silently and
				// SignalFileEnd is not raised, so CurrentFile does not advance for it.
				if(bSetup == false)
					return;

				// Go through the file.
				objInput = File.OpenRead(sFile);
				BinaryReader binInput = new BinaryReader(objInput);
				long nCurrent = 0;
				// Reads in blocks of at most nBlockSize: a 2500-byte file with a block size of
				// 1024 is sent as 1024, 1024 and 452 bytes.
				while(nCurrent < nTotal)
				{
					long nRead = nTotal - nCurrent;
					if(nRead > nBlockSize)
						nRead = nBlockSize;

					if(bAbort == true)
					{
						objInput.Close();
						ThrowUserCancel();
					}

					aryBuffer = binInput.ReadBytes((int)nRead);
					// Progress is signaled after each block with the offset before it, so for the
					// 2500-byte file the events report 0, 1024 and 2048, and SignalFileEnd then
					// reports the full size.
					objProvider.TransferData(aryBuffer, nRead);

					// Set progress marker.
					if(SignalFileProgress(nCurrent) == false)
					{
						ThrowUserCancel();
					}

					nCurrent += nRead;
				}

				binInput.Close();
				objProvider.EndTransfer();

				if( SignalFileEnd() == false ||
					bAbort == true)
				{
					// User asked to cancel...abandon work
					objInput.Close();
					ThrowUserCancel();
				}
			}
			catch(Exception ex)
			{
				ErrorService.Log(ex);
				throw ex;
			}
			finally
			{
				if(objInput != null)
					objInput.Close();
			}
		}

		private void ThrowUserCancel()
		{
			throw new Exception("User canceled upload");
		}

		/// <summary>
		/// SignalFileStart returns true if the user wants to let us continue
		/// </summary>
		private bool SignalFileStart(string Filename, Image Thumb, long FileLength)
		{
			objProgress.FileStart(Filename, Thumb, FileLength);

			// Cancel is cleared before each event, so only a handler in this event can stop the
			// upload; the same holds in SignalFileProgress and SignalFileEnd.
			objProgress.Cancel = false;
			if(JobProgressEvent != null)
				JobProgressEvent(this, objProgress);

			return (!objProgress.Cancel);
		}

		/// <summary>
		/// SignalFileProgress returns true if the user wants to let us continue
		/// </summary>
		private bool SignalFileProgress(long Current)
		{
			objProgress.FileProgress(Current);

			objProgress.Cancel = false;
			if(JobProgressEvent != null)
				JobProgressEvent(this, objProgress);

			return (!objProgress.Cancel);
		}

		/// <summary>
		/// SignalFileEnd returns true if the user wants to let us continue
		/// </summary>
		private bool SignalFileEnd()
		{
			objProgress.FileEnd();

			objProgress.Cancel = false;
			if(JobProgressEvent != null)
				JobProgressEvent(this, objProgress);

			// The file counter advances even when a handler cancels in this event.
			objProgress.AdvanceFile();
			return (!objProgress.Cancel);
		}

		/// <summary>
		/// SetState ensures we change the state and report the change
		/// </summary>
		private void SetState(RemoteJobState NewState)
		{
			// Repeating the current state raises no event. The event runs on the calling thread,
			// which is the upload thread for changes made during an upload.
			if(nState == NewState)
				return;

			nState = NewState;
			// Fire state changed event
			if(StateChangedEvent != null)
				StateChangedEvent(this, System.EventArgs.Empty);
		}
		#endregion
	}

	//=============================================================================
	// Progress Args
	//=============================================================================
	#region Job Progress Args
	public class JobProgressArgs : System.EventArgs, IDisposable
	{
		private int nTotalFiles;
		private int nCurrentFile;
		private long nFileSize;
		private long nTransferred;
		private string sCurrentFilename;
		private Image imgThumbnail;
		/// <summary>
		/// Handlers set this to true to ask the upload to stop; it is reset before each event.
		/// </summary>
		public bool Cancel;

		public int TotalFiles
		{
			get { return nTotalFiles; }
		}

		public int CurrentFile
		{
			get { return nCurrentFile; }
		}

		public long FileSize
		{
			get { return nFileSize; }
		}

		public long Transferred
		{
			get { return nTransferred; }
		}

		public string Filename
		{
			get { return sCurrentFilename; }
		}

		public Image Thumbnail
		{
			get { return imgThumbnail; }
		}

		#region Constructors
		internal JobProgressArgs()
		{
		}

		~JobProgressArgs()
		{
			Dispose(false);
		}
		#endregion

		#region Cleanup
		public void Dispose()
		{
			Dispose(true);
		}
		protected virtual void Dispose(bool Disposing)
		{
			ReleaseImage();
		}

		private void ReleaseImage()
		{
			// The args own the thumbnail and dispose it on each release, so a caller must not keep
			// using an image after passing it to FileStart.
			if(imgThumbnail != null)
			{
				imgThumbnail.Dispose();
				imgThumbnail = null;
			}
		}
		#endregion

		#region Working Methods
		internal void Reset(int FileCount)
		{
			nTotalFiles = FileCount;
			nCurrentFile = 0;
			nFileSize = 0;
			nTransferred = 0;
			sCurrentFilename = string.Empty;
			ReleaseImage();
			Cancel = false;
		}

		internal void FileStart(string Filename, Image Thumb, long Total)
		{
			ReleaseImage();
			imgThumbnail = Thumb;

			sCurrentFilename = Filename;
			nFileSize = Total;
			nTransferred = 0;
		}

		internal void FileProgress(long Current)
		{
			// Clamps the reported count to the file size, so Transferred never exceeds FileSize.
			if(Current > nFileSize)
				Current = nFileSize;
			nTransferred = Current;
		}

		internal void FileEnd()
		{
			nTransferred = nFileSize;
		}

		internal void AdvanceFile()
		{
			// CurrentFile counts finished files, starting at 0 after Reset.
			++nCurrentFile;
		}
		#endregion
	}
	#endregion
}
