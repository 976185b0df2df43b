/*
 * Tests catalogue updates fetched through CMProvider.GetProductUpdates from the PrintService that
 * TestService runs. Each test initializes the provider on a new temporary folder before starting
 * TestService, whose constructor points the settings at the service's port. After Update, the
 * tests compare the in-memory products with BookProducts.xml and PageProducts.xml for a good
 * update, a missing book catalogue, and catalogues that fail to load; a last test reads a book
 * catalogue straight from a file.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

using Obvivia.Interfaces.OrderProvider;
using Obvivia.Reseller.SOLVATEC;
using Obvivia.Reseller.SOLVATEC.Book;

namespace Tests
{
	/// <summary>
	/// Catalogue updates from the print-service stand-in through CMProvider.GetProductUpdates.
	/// </summary>
	public class UpdateTests : IDisposable
	{
		readonly CMProvider provider = new CMProvider();
		readonly string sFolder = Path.Combine( Path.GetTempPath(), "ElviLiaTests", Guid.NewGuid().ToString( "N" ));
		readonly string sDataFolder;
		TestService service;

		public UpdateTests()
		{
			provider.Initialize( sFolder );
			sDataFolder = Path.Combine( sFolder, "selvoLia" );
			// Initialize read BookOrders.xml, so the stand-in's port is set afterwards
			service = new TestService();
		}

		public void Dispose()
		{
			service.Dispose();
			Directory.Delete( sFolder, true );
		}

		string[] ProductIDs()
		{
			return provider.GetProjectSpecs().Select( s => s.ID ).ToArray();
		}

		void Update()
		{
			// GetProductUpdates returns before the work is done. Waiting for Ready or later covers
			// UpToDate, OutOfDate and Failed, which the tests expect, so these values sort at or
			// after Ready.
			provider.GetProductUpdates();
			Assert.True( TestService.WaitFor( () => provider.ProductUpdateStatus >= ProductUpdateStatus.Ready, 30 ));
		}

		[Fact]
		public void Update_FromTheService_ReplacesTheCatalogue()
		{
			Update();

			Assert.Equal( ProductUpdateStatus.UpToDate, provider.ProductUpdateStatus );
			// The update leaves eight products against six in the default catalogue, and the new
			// ones must reach both memory and the files.
			Assert.Equal( 8, ProductIDs().Length );
			Assert.Contains( "BOOK-10x10-PHOTO", ProductIDs() );
			Assert.Contains( "PRINT-10x10", provider.GetCategoryProjectIDs( "Page Prints" ));
			Assert.Contains( "BOOK-10x10-PHOTO", File.ReadAllText( Path.Combine( sDataFolder, "BookProducts.xml" )));
			Assert.Contains( "PRINT-10x10", File.ReadAllText( Path.Combine( sDataFolder, "PageProducts.xml" )));
		}

		[Fact]
		public void Update_WithANonZeroStatus_KeepsTheOldCatalogue()
		{
			service.Service.BookCatalogueFile = Path.Combine( service.Folder, "missing.xml" );
			// Exactly one message is shown, which MessageCloser answers and records.
			using( MessageCloser messages = new MessageCloser() )
			{
				Update();
				Assert.Equal( new[] { "The catalogue is not available." }, messages.Shown );
			}

			// The page child is up to date and the book child out of date; the worse one shows
			Assert.Equal( ProductUpdateStatus.OutOfDate, provider.ProductUpdateStatus );
			// The book catalogue and its file stay as they were, while the page catalogue takes
			// the update.
			Assert.DoesNotContain( "BOOK-10x10-PHOTO", ProductIDs() );
			Assert.Contains( "PRINT-10x10", ProductIDs() );
			Assert.DoesNotContain( "BOOK-10x10-PHOTO", File.ReadAllText( Path.Combine( sDataFolder, "BookProducts.xml" )));
		}

		[Fact]
		public void Update_WithACatalogueThatFailsToLoad_KeepsTheOldCatalogue()
		{
			// Two categories of one name, which the loaders refuse
			service.Service.BookCatalogueFile = TwiceNamedCategory( service.Service.BookCatalogueFile );
			service.Service.PageCatalogueFile = TwiceNamedCategory( service.Service.PageCatalogueFile );

			Update();

			Assert.Equal( ProductUpdateStatus.Failed, provider.ProductUpdateStatus );
			// Both loads fail, so the six default products, three categories and both files
			// remain.
			Assert.Equal( 6, ProductIDs().Length );
			Assert.Equal( new[] { "Books", "Calendars", "Page Prints" }, provider.GetCategoryNames() );
			Assert.DoesNotContain( "BOOK-10x10-PHOTO", File.ReadAllText( Path.Combine( sDataFolder, "BookProducts.xml" )));
			Assert.DoesNotContain( "PRINT-10x10", File.ReadAllText( Path.Combine( sDataFolder, "PageProducts.xml" )));
		}

		/// <summary>
		/// Writes a copy into the service's folder under the same file name, with two Category
		/// elements named Twice inserted after every opening Categories tag, and returns the copy's
		/// path.
		/// </summary>
		string TwiceNamedCategory( string File )
		{
			string sBad = Path.Combine( service.Folder, Path.GetFileName( File ));
			System.IO.File.WriteAllText( sBad, System.IO.File.ReadAllText( File ).Replace( "<Categories>", "<Categories><Category Name='Twice'/><Category Name='Twice'/>" ));
			return sBad;
		}

		[Fact]
		public void BookLoader_ReadsACatalogueFile()
		{
			string sCatalogue = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "BookCatalogue.xml" );
			// PointSettings reads BookOrders.xml from disk again, so this text is matched against
			// the original port 8642 rather than the port TestService set. The book source becomes
			// BookCatalogue.xml as a file with downloadfile true.
			TestService.PointSettings( "urlscheme=\"http\" host=\"127.0.0.1\" port=\"8642\" path=\"/api/products\" downloadfile=\"false\"",
				"urlscheme=\"file\" host=\"\" port=\"0\" path=\"" + sCatalogue + "\" downloadfile=\"true\"" );

			BookProductLoader.DownloadProductUpdates();

			// The check follows the call with no wait.
			Assert.Contains( "BOOK-10x10-PHOTO", BookProductLoader.Current.GetBookProducts().Select( s => s.ID ));
		}
	}
}
