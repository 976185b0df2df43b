/*
 * Checks CMProvider as a host would use it, on a GUID-named temporary data folder that Initialize
 * seeds with the default book and page catalogues and Dispose deletes. The static Project and
 * Cover helpers build ProjectSpecs from XML with a Pages section and an optional square Cover
 * section, so matching and order preparation can be tried on chosen page sizes. The tests cover
 * the category listing, which products a project may be ordered as, the render sections of a book
 * order, and the provider's texts and news addresses.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

using Obvivia.Interfaces.OrderProvider;
using Obvivia.Reseller.SOLVATEC;

namespace Tests
{
	/// <summary>
	/// CMProvider as the host calls it, on a new data folder seeded from the default catalogues.
	/// </summary>
	public class ProviderTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so the GUID gives every test its own folder.
		/// </summary>
		readonly string sFolder = Path.Combine( Path.GetTempPath(), "ElviLiaTests", Guid.NewGuid().ToString( "N" ));
		readonly CMProvider provider = new CMProvider();

		public ProviderTests()
		{
			Directory.CreateDirectory( sFolder );
			provider.Initialize( sFolder );
		}

		public void Dispose()
		{
			Directory.Delete( sFolder, true );
		}

		/// <summary>
		/// FormattableString.Invariant keeps a '.' decimal point in the float sizes in any culture.
		/// A Resolution of 11.811 pixels a millimetre is 300 dots an inch, and 203.2 mm is 8
		/// inches.
		/// </summary>
		internal static ProjectSpec Project( string ID, string Type, float Width, float Height, string Cover = "" )
		{
			XmlDocument xmlProject = new XmlDocument();
			xmlProject.LoadXml( FormattableString.Invariant( $"<ProjectSpec ID='{ID}' Name='My {Type}' Type='{Type}'><UserSection Name='Pages' MinPages='1' MaxPages='99'><Page Width='{Width}' Height='{Height}' Resolution='11.811'/></UserSection>{Cover}</ProjectSpec>" ));
			return ProjectSpecFactory.CreateFromXml( xmlProject.DocumentElement );
		}

		internal static string Cover( float Size )
		{
			return FormattableString.Invariant( $"<UserSection Name='Cover' MinPages='1' MaxPages='1'><Page Width='{Size}' Height='{Size}' Resolution='11.811'/></UserSection>" );
		}

		/// <summary>
		/// The provider's order is kept, so Assert.Equal also checks the listing order.
		/// </summary>
		static string[] IDs( ProjectSpec[] Specs )
		{
			return Specs.Select( s => s.ID ).ToArray();
		}

		[Fact]
		public void Initialize_SeedsTheCatalogueOfBothChildren()
		{
			Assert.Equal( new[] { "Books", "Calendars", "Page Prints" }, provider.GetCategoryNames() );
			Assert.Equal( new[] { "BOOK-12x12-STOCK", "BOOK-8x8-PHOTO" }, IDs( provider.GetCategoryProjectSpecs( "Books" )));
			Assert.Equal( new[] { "PRINT-12x12", "PRINT-8x8", "PRINT-A4" }, provider.GetCategoryProjectIDs( "Page Prints" ));
			Assert.Equal( 6, provider.GetProjectSpecs().Length );
			Assert.Equal( "11x8.5 Wall Calendar", provider.GetProject( "CAL-11x8.5" ).Name );
			// An unknown ID gives null rather than an exception.
			Assert.Null( provider.GetProject( "NONE" ));
			Assert.True( File.Exists( Path.Combine( sFolder, "selvoLia", "BookProducts.xml" )));
			Assert.True( File.Exists( Path.Combine( sFolder, "selvoLia", "PageProducts.xml" )));
		}

		[Fact]
		public void Matching_ByProductPageSizeAndExclusions()
		{
			// A book made from the 8x8 book, which excludes the 8x8 prints
			ProjectSpec specBook = Project( "BOOK-8x8-PHOTO", "Book", 203.2f, 203.2f, Cover( 215f ));
			// PRINT-8x8 has the same page size, but a project carrying a product's ID matches only
			// that product.
			Assert.True( provider.CanOrder( specBook ));
			Assert.Equal( new[] { "BOOK-8x8-PHOTO" }, IDs( provider.GetOrderProjectOptions( specBook )));

			// Any other project fits a product whose page size is within 4%
			ProjectSpec specInside = Project( "MINE", "Print", 203.2f * 1.035f, 203.2f );
			Assert.True( provider.CanOrder( specInside ));
			Assert.Equal( new[] { "PRINT-8x8" }, IDs( provider.GetOrderProjectOptions( specInside )));

			ProjectSpec specOutside = Project( "MINE", "Print", 203.2f * 1.045f, 203.2f );
			Assert.False( provider.CanOrder( specOutside ));
			Assert.Empty( provider.GetOrderProjectOptions( specOutside ));

			// A book's cover must fit a product whose cover the user designs; its pages still print
			Assert.Equal( new[] { "PRINT-8x8" }, IDs( provider.GetOrderProjectOptions( Project( "MINE", "Book", 203.2f, 203.2f, Cover( 300f )))));
			// Page size alone is not enough, because the same 8x8 page with type Machine matches
			// no product.
			Assert.False( provider.CanOrder( Project( "MINE", "Machine", 203.2f, 203.2f )));
		}

		[Fact]
		public void PrepareOrder_BuildsTheBookSectionsWithTheLogoPage()
		{
			ProjectSpec specBuild;
			OrderWrapperEx order;
			Assert.True( provider.PrepareOrder( Project( "BOOK-12x12-STOCK", "Book", 304.8f, 304.8f, Cover( 320f )), "BOOK-12x12-STOCK", out specBuild, out order ));

			Assert.Equal( "BOOK-12x12-STOCK", specBuild.ID );
			// PrepareOrder returns a new spec rather than the catalogue's own instance, and the
			// order refers to that new spec.
			Assert.NotSame( provider.GetProject( "BOOK-12x12-STOCK" ), specBuild );
			Assert.Same( specBuild, order.ProjectSpec );
			Assert.Equal( new[] { "Pages", "Cover" }, order.Sections.Select( s => s.Name ));

			// On the 304.8 mm page the logo is 236 / 11.811 = 19.98 mm by 59 / 11.811 = 5.00 mm. X
			// = (304.8 − 19.98) / 2 = 142.41 and Y = 304.8 − 25.4 − 5.00 = 274.40, which puts its
			// bottom edge at 279.4.
			SectionRenderSpec specPages = order.Sections[0].RenderSpec;
			Assert.Equal( RenderFileType.Jpg, specPages.FileType );
			Assert.True( specPages.RenderGutterData );
			// The 236 x 59 pixel logo at 11.811 pixels a millimetre, centred an inch above the bottom
			RectangleFAssert( 142.41f, 274.40f, 19.98f, 5.00f, specPages.LogoPage.Position );

			// Only the Pages section gets a logo and gutter data, and the cover renders to PNG.
			SectionRenderSpec specCover = order.Sections[1].RenderSpec;
			Assert.Equal( RenderFileType.Png, specCover.FileType );
			Assert.Null( specCover.LogoPage );
			Assert.False( specCover.RenderGutterData );

			// Page prints leave the order to the host
			Assert.True( provider.PrepareOrder( Project( "MINE", "Print", 304.8f, 304.8f ), "PRINT-12x12", out specBuild, out order ));
			// For a print the call succeeds but gives no order, and a 100 mm page does not fit
			// PRINT-12x12, so the next call fails.
			Assert.Null( order );
			Assert.False( provider.PrepareOrder( Project( "MINE", "Print", 100f, 100f ), "PRINT-12x12", out specBuild, out order ));
		}

		/// <summary>
		/// Each edge is compared after rounding to one decimal place, so results of float
		/// arithmetic match the millimetre figures above.
		/// </summary>
		static void RectangleFAssert( float X, float Y, float Width, float Height, System.Drawing.RectangleF rc )
		{
			Assert.Equal( X, rc.X, 1 );
			Assert.Equal( Y, rc.Y, 1 );
			Assert.Equal( Width, rc.Width, 1 );
			Assert.Equal( Height, rc.Height, 1 );
		}

		[Fact]
		public void TextsAndNews()
		{
			Assert.Contains( "trimmed due to production tolerances", provider.GetString( "ProductionWarning" ));
			Assert.Equal( "http://www.printshop.example/returns.html", provider.GetString( "PrintPolicyURL" ));
			// An unknown key gives an empty string, not null.
			Assert.Equal( string.Empty, provider.GetString( "Unknown" ));

			string sNews, sDefault;
			Assert.True( provider.GetProductNews( "BOOK-12x12-STOCK", out sNews, out sDefault ));
			Assert.Equal( "http://127.0.0.1:8642/news/BOOK-12x12-STOCK", sNews );
			// The fallback is a file address to news/nodetails.newsx in the test's base folder,
			// and an unknown product returns false.
			Assert.Equal( "file://" + Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "news", "nodetails.newsx" ), sDefault );
			Assert.False( provider.GetProductNews( "NONE", out sNews, out sDefault ));
		}
	}
}
