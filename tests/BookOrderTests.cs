using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

using Obvivia.Interfaces.OrderProvider;
using Obvivia.Reseller.SOLVATEC;
using Obvivia.Reseller.SOLVATEC.Book;

namespace Tests
{
	/// <summary>
	/// A book order through Book.RemoteJob and PhotobookProviderPC as FormRemotePurchase joins them,
	/// against the print-service stand-in, whose payment check only these tests answer.
	/// </summary>
	public class BookOrderTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new class instance for every Fact, so each test gets its own service and
		/// its own section files.
		/// </summary>
		readonly TestService service = new TestService();
		readonly RemoteJob job;
		readonly OrderWrapperEx order;
		/// <summary>
		/// Receives the out message of each Login and provider call; it is only read right after
		/// the call that set it.
		/// </summary>
		string sMessage;

		public BookOrderTests()
		{
			RemoteJob.Initialize();
			job = RemoteJob.CurrentJob;

			order = new OrderWrapperEx( "Book order", ProviderTests.Project( "BOOK-12x12-STOCK", "Book", 304.8f, 304.8f, ProviderTests.Cover( 320f )));
			// Section files of 50000 and 3000 bytes; the paid-order test expects them uploaded as
			// file50000 and file3000 _cover_.
			order.AddSection( Section( "Pages", service.NewFile( 50000 ), 24 ));
			order.AddSection( Section( "Cover", service.NewFile( 3000 ), 1 ));
		}

		public void Dispose()
		{
			// The job is shut down first, while the service it talks to still exists.
			RemoteJob.Shutdown();
			service.Dispose();
		}

		/// <summary>
		/// User and total page counts are set equal, e.g. 24 for the pages section and 1 for the
		/// cover.
		/// </summary>
		static OrderSection Section( string Name, string File, int Pages )
		{
			OrderSection section = new OrderSection( Name, new SectionRenderSpec() );
			section.Filenames = new[] { File };
			section.UserPageCount = Pages;
			section.TotalPageCount = Pages;
			return section;
		}

		PrintService.BookOrder StartOrder()
		{
			Assert.Equal( LoginResponse.Success, job.Login( TestService.USER, "demo", false, out sMessage ));
			string sOrderURL = job.BeginOrder( order, new CoverOrderInfo() );
			job.ExecuteOrder( order, new CoverOrderInfo() );

			PrintService.BookOrder placed = service.Service.Orders.Single();
			Assert.Equal( service.Service.BaseURL + "/order?id=" + placed.ID, sOrderURL );
			Assert.Equal( RemoteJobState.WaitingToUpload, job.CurrentState );
			return placed;
		}

		[Fact]
		public void SignIn_SucceedsFailsOrAsksForAnUpdate()
		{
			// A wrong password gives Failure with the user-facing message and leaves the job on
			// the Login step.
			Assert.Equal( LoginResponse.Failure, job.Login( TestService.USER, "wrong", false, out sMessage ));
			Assert.Equal( "The email address or password is not correct.", sMessage );
			Assert.Equal( RemoteJobState.Login, job.CurrentState );

			// With 99.0 as the minimum, the correct credentials give UpdateRequired and the job
			// still stays on Login.
			service.Service.MinimumClientVersion = new Version( 99, 0 );
			Assert.Equal( LoginResponse.UpdateRequired, job.Login( TestService.USER, "demo", false, out sMessage ));
			Assert.Equal( RemoteJobState.Login, job.CurrentState );

			service.Service.MinimumClientVersion = null;
			// Reserved form characters in the password: unencoded, &, = or + would split or alter
			// the posted field, so success shows the login sends it encoded.
			service.Service.Password = "p&ss w%rd+=";
			Assert.Equal( LoginResponse.Success, job.Login( TestService.USER, "p&ss w%rd+=", false, out sMessage ));
			Assert.Equal( RemoteJobState.OrderOptions, job.CurrentState );
			Assert.True( job.LoginAvailable );
		}

		[Fact]
		public void PaidOrder_UploadsBothFilesAndFinalizes()
		{
			PrintService.BookOrder placed = StartOrder();
			// One file per section, so two here.
			Assert.Equal( 2, placed.TotalFiles );
			Assert.Equal( "BOOK-12x12-STOCK", placed.ProductId );

			// Only a paid order lets the job's polling move on from WaitingToUpload to the upload.
			service.Service.MarkPaid( placed.ID );

			// The job's ErrorMessage is the assert message, so a stuck upload shows why.
			Assert.True( TestService.WaitFor( () => job.CurrentState == RemoteJobState.UploadComplete, 30 ), job.ErrorMessage );
			// The cover file carries a space and _cover_ after its name, while the pages file
			// keeps its plain name; the next lines compare their bytes.
			Assert.Equal( new[] { "file50000", "file3000 _cover_" }, placed.Upload.Files );
			Assert.Equal( File.ReadAllBytes( order.FindSectionByName( "Pages" ).Filenames[0] ), File.ReadAllBytes( Path.Combine( placed.Upload.Folder, "file50000" )));
			Assert.Equal( File.ReadAllBytes( order.FindSectionByName( "Cover" ).Filenames[0] ), File.ReadAllBytes( Path.Combine( placed.Upload.Folder, "file3000 _cover_" )));
			Assert.Equal( service.Service.BaseURL + "/order?id=" + placed.ID, job.WebSite );
		}

		[Fact]
		public void CanceledOrder_EndsCanceled()
		{
			PrintService.BookOrder placed = StartOrder();

			service.Service.MarkCanceled( placed.ID );

			// A canceled order ends with no upload record on the service.
			Assert.True( TestService.WaitFor( () => job.CurrentState == RemoteJobState.Canceled, 30 ));
			Assert.Null( placed.Upload );
		}

		[Fact]
		public void UnpaidOrder_KeepsPollingUntilAbort()
		{
			PrintService.BookOrder placed = StartOrder();

			// Unpaid after five seconds, the job still waits and carries the not-paid text in
			// ErrorMessage instead of moving to an error state.
			Thread.Sleep( 5000 );
			Assert.Equal( RemoteJobState.WaitingToUpload, job.CurrentState );
			Assert.Equal( "The order has not been paid yet.", job.ErrorMessage );

			// Abort takes effect before it returns: the asserts run straight after it, without
			// waiting.
			job.Abort();
			Assert.Equal( RemoteJobState.Login, job.CurrentState );
			Assert.False( job.Uploading );
		}

		[Fact]
		public void Provider_ReportsTheBytesStoredForAFile()
		{
			// The provider is driven directly, without RemoteJob: validate, begin, poll readiness,
			// then one transfer.
			PhotobookProviderPC provider = new PhotobookProviderPC();
			string sUserIdent;
			int nBlock;
			Assert.Equal( ValidateUserResponse.Success, provider.ValidateUser( TestService.USER, "demo", out sUserIdent, out sMessage ));
			Assert.True( provider.BeginOrder( order, new CoverOrderInfo(), out nBlock ));
			// NotReady until the order is marked paid, Ready right after.
			Assert.Equal( UploadReadyResponse.NotReady, provider.IsReadyForUpload( out sMessage ));
			service.Service.MarkPaid( service.Service.Orders.Single().ID );
			Assert.Equal( UploadReadyResponse.Ready, provider.IsReadyForUpload( out sMessage ));

			byte[] aData = File.ReadAllBytes( order.FindSectionByName( "Cover" ).Filenames[0] );
			long nStored;
			// Start, data and end calls run in this order; EndTransfer reports the bytes the
			// service stored, which must equal the bytes sent.
			provider.StartTransfer( "cover", aData.Length, "cover" );
			provider.TransferData( aData, aData.Length );
			Assert.True( provider.EndTransfer( out nStored ));
			Assert.Equal( aData.Length, nStored );
		}

		[Fact]
		public void RememberedSignIn_ComesBackEncryptedInANewLoad()
		{
			// Writes the shared UserSettings.Current and saves it; a new UserSettings then loads
			// what was saved.
			UserSettings.Current.Username = TestService.USER;
			UserSettings.Current.Password = CryptoSupport.Encrypt( "s3cret", "key" );
			UserSettings.Current.RememberLogin = true;
			UserSettings.Save();

			UserSettings settings = new UserSettings();
			Assert.Equal( TestService.USER, settings.Username );
			// The password is kept as given, already encrypted under "key", so only Decrypt with
			// that key gives back the plain text.
			Assert.NotEqual( "s3cret", settings.Password );
			Assert.Equal( "s3cret", CryptoSupport.Decrypt( settings.Password, "key" ));
			Assert.True( settings.RememberLogin );

			// Clears the saved sign-in again so later tests don't start with remembered
			// credentials.
			UserSettings.Current.Username = string.Empty;
			UserSettings.Current.Password = string.Empty;
			UserSettings.Current.RememberLogin = false;
			UserSettings.Save();
			settings = new UserSettings();
			Assert.Equal( string.Empty, settings.Password );
			Assert.False( settings.RememberLogin );
		}
	}
}
