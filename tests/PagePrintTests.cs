/*
 * Runs RemoteJob's page-print upload end to end against a PrintService that TestService starts
 * in-process for each test. The constructor gives each test a job named Garden of type 8x8page and
 * two page files. Tests sign in, call SelectItems, and then poll CurrentState with
 * TestService.WaitFor, because SelectItems returns while the job is still Connecting. Results are
 * checked in the service's upload folder and on job.WebSite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

using Obvivia.Reseller.SOLVATEC.PagePrint;

namespace Tests
{
	/// <summary>
	/// A page-print upload through PagePrint.RemoteJob as FormRemotePrint joins it, against the
	/// print-service stand-in.
	/// </summary>
	public class PagePrintTests : IDisposable
	{
		/// <summary>
		/// The service is built in the field initializer, which runs before the constructor body
		/// calls RemoteJob.Initialize.
		/// </summary>
		readonly TestService service = new TestService();
		readonly RemoteJob job;
		readonly List<string> listPages;

		public PagePrintTests()
		{
			RemoteJob.Initialize();
			job = RemoteJob.CurrentJob;
			job.OrderName = "Garden";
			job.TargetUploadType = "8x8page";
			// NewFile seeds Random with the size, so the 45000-byte and 700-byte files get fixed,
			// different contents and names, and the checks below can tell which page went where.
			listPages = new List<string> { service.NewFile( 45000 ), service.NewFile( 700 ) };
		}

		public void Dispose()
		{
			// The job is shut down before the service stops and its folder, which holds the page
			// files, is deleted.
			RemoteJob.Shutdown();
			service.Dispose();
		}

		[Theory]
		[InlineData( "POST" )]
		[InlineData( "PUT" )]
		public void Upload_StoresEveryPageAndLinksTheGallery( string UploadMethod )
		{
			service.Service.UploadMethod = UploadMethod;
			Assert.True( job.Login( TestService.USER, "demo", false ));
			string sAlbum = DateTime.Today.ToString( "MM-dd-yyyy" );

			job.SelectItems( listPages );
			// A second selection while the first upload runs must throw.
			Assert.Throws<Exception>( () => job.SelectItems( listPages ));

			// ErrorMessage is the failure text, so a timeout reports the job's own error.
			Assert.True( TestService.WaitFor( () => job.CurrentState == RemoteJobState.UploadComplete, 30 ), job.ErrorMessage );
			string sFolder = Directory.GetDirectories( service.Service.UploadFolder )[0];
			Assert.Equal( 2, Directory.GetFiles( sFolder ).Length );
			// Pages are stored as the order name plus a three-digit index in selection order, so
			// the 45000-byte file becomes Garden_001.
			Assert.Equal( File.ReadAllBytes( listPages[0] ), File.ReadAllBytes( Path.Combine( sFolder, "Garden_001" )));
			Assert.Equal( File.ReadAllBytes( listPages[1] ), File.ReadAllBytes( Path.Combine( sFolder, "Garden_002" )));
			Assert.StartsWith( service.Service.BaseURL + "/gallery?upid=", job.WebSite );
			// The gallery link ends with the album (today's date as month-day-year) and then the
			// upload type.
			Assert.EndsWith( "&PD=aName=" + sAlbum + ",FileType=8x8page", job.WebSite );
		}

		[Fact]
		public void SignIn_StaysInLoginOnAWrongPasswordAndWaitsInSelectOnARightOne()
		{
			Assert.False( job.Login( TestService.USER, "wrong", false ));
			Assert.Equal( RemoteJobState.Login, job.CurrentState );
			Assert.Throws<Exception>( () => job.SelectItems( listPages ));

			Assert.True( job.Login( TestService.USER, "demo", false ));
			Assert.Equal( RemoteJobState.Select, job.CurrentState );
			Assert.False( job.Uploading );
			job.ResetLogin();
			Assert.Equal( RemoteJobState.Login, job.CurrentState );
		}

		[Fact]
		public void SignedIn_StartUploadsWithTheDialogsTypeAndName()
		{
			Assert.True( job.Login( TestService.USER, "demo", false ));
			FormRemotePrint frmPrint = new FormRemotePrint();
			// Shown fires once the dialog is up, and the waiting thread hands Close back to the
			// form's thread with Invoke, as Windows Forms requires.
			frmPrint.Shown += delegate
			{
				( (Button)frmPrint.Controls.Find( "buttonStart", true )[0] ).PerformClick();
				new Thread( () =>
				{
					TestService.WaitFor( () => job.CurrentState == RemoteJobState.UploadComplete, 30 );
					frmPrint.Invoke( (MethodInvoker)frmPrint.Close );
				}).Start();
			};

			// The type and name given here replace Garden and 8x8page, as the Trip_002 file and
			// the 12x12page link show.
			frmPrint.PrintItems( listPages, "12x12page", "Trip" );

			Assert.Equal( RemoteJobState.UploadComplete, job.CurrentState );
			Assert.True( File.Exists( Path.Combine( Directory.GetDirectories( service.Service.UploadFolder )[0], "Trip_002" )));
			Assert.EndsWith( ",FileType=12x12page", job.WebSite );
		}

		[Fact]
		public void AbortWhileConnecting_StopsTheUpload()
		{
			Assert.True( job.Login( TestService.USER, "demo", false ));
			job.SelectItems( listPages );
			Assert.Equal( RemoteJobState.Connecting, job.CurrentState );

			job.Abort();

			// WaitFor returns false only if the state is Login when the 3 seconds end, so the
			// abort must bring the job back to Login and keep it there.
			Assert.False( TestService.WaitFor( () => job.CurrentState != RemoteJobState.Login, 3 ));
		}

		[Fact]
		public void ServiceError_EndsInErrorWithItsMessage()
		{
			// Two pages against a limit of one makes the service reject the upload.
			service.Service.MaxImages = 1;
			Assert.True( job.Login( TestService.USER, "demo", false ));

			job.SelectItems( listPages );

			Assert.True( TestService.WaitFor( () => job.CurrentState == RemoteJobState.Error, 30 ));
			Assert.Equal( "myStory Project Gallery error [2]. Invalid number of files.", job.ErrorMessage );
			Assert.False( job.IsNetworkError );
		}
	}
}
