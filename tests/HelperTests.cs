/*
 * Pins down the small helpers the jobs rest on: XML reads that fall back to the caller's default,
 * XML writes that skip empty text, culture-independent product XML, temp-file naming and cleanup,
 * filename cleaning, password encryption, the error form, PhotoCenter settings and form-encoded
 * posts. Each test stands alone. Tests that change process-wide state (thread culture,
 * PhotoCenterSettings.Current) put it back in a finally block. Files go to a fresh folder under
 * the temp path, and the HTTP test listens on a free loopback port.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Xunit;

using Obvivia.Reseller.SOLVATEC;
using Obvivia.Reseller.SOLVATEC.Book;
using Obvivia.Reseller.SOLVATEC.PagePrint;

namespace Tests
{
	using PhotoCenterSettings = Obvivia.Reseller.SOLVATEC.PagePrint.PhotoCenterSettings;

	/// <summary>
	/// The helper rules that the jobs rest on.
	/// </summary>
	public class HelperTests
	{
		/// <summary>
		/// Returns the root still attached to its XmlDocument, which the writes below and the
		/// OwnerDocument calls need.
		/// </summary>
		static XmlElement Element( string Xml )
		{
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.LoadXml( Xml );
			return xmlDocument.DocumentElement;
		}

		[Fact]
		public void XmlSupport_ReadsFallBackToTheCallersDefault()
		{
			// Covers each fallback: missing, empty, the wrong type ('1.5' as an int, 'yes' as a
			// float) and a self-closed child with no text.
			XmlElement xml = Element( "<e Empty='' Half='1.5' Word='yes' Seven='7'><N>12</N><Blank/><Bad>x</Bad></e>" );

			Assert.Equal( 7, XmlSupport.Read( xml, "Seven", 3 ));
			Assert.Equal( 3, XmlSupport.Read( xml, "Missing", 3 ));
			Assert.Equal( 3, XmlSupport.Read( xml, "Empty", 3 ));
			// '1.5' does not parse as an int, so the default 3 comes back rather than a truncated
			// 1.
			Assert.Equal( 3, XmlSupport.Read( xml, "Half", 3 ));
			Assert.Equal( 1.5f, XmlSupport.Read( xml, "Half", 0f ));
			Assert.Equal( 0.5f, XmlSupport.Read( xml, "Word", 0.5f ));
			Assert.True( XmlSupport.Read( xml, "Word", true ));
			// An empty attribute counts as absent for strings too.
			Assert.Equal( "d", XmlSupport.Read( xml, "Empty", "d" ));

			Assert.Equal( 12, XmlSupport.ReadText( xml, "N", 3 ));
			Assert.Equal( 3, XmlSupport.ReadText( xml, "Missing", 3 ));
			Assert.Equal( 3, XmlSupport.ReadText( xml, "Blank", 3 ));
			Assert.Equal( 3, XmlSupport.ReadText( xml, "Bad", 3 ));
			Assert.Equal( 0.5f, XmlSupport.ReadText( xml, "Bad", 0.5f ));
			Assert.False( XmlSupport.ReadText( xml, "Bad", false ));
		}

		[Fact]
		public void XmlSupport_WriteTextSkipsEmptyTextAndNodesRoundTrip()
		{
			XmlElement xml = Element( "<e/>" );
			// Empty and null text write no element at all, so only Text appears.
			XmlSupport.WriteText( xml, "Empty", string.Empty );
			XmlSupport.WriteText( xml, "Null", null );
			XmlSupport.WriteText( xml, "Text", "t" );
			Assert.Equal( "<e><Text>t</Text></e>", xml.OuterXml );

			// Fractional parts such as 2.25 and 4.5 survive the write and read back equal.
			XmlSupport.WriteNode( xml, "P", new PointF( 1.5f, -2f ));
			XmlSupport.WriteNode( xml, "R", new RectangleF( 1f, 2.25f, 3f, 4.5f ));
			Assert.Equal( new PointF( 1.5f, -2f ), XmlSupport.ReadNode( xml, "P", PointF.Empty ));
			Assert.Equal( new RectangleF( 1f, 2.25f, 3f, 4.5f ), XmlSupport.ReadNode( xml, "R", RectangleF.Empty ));
		}

		[Fact]
		public void LegacyPagePrintProduct_RoundTripsWhereACommaIsTheDecimalSeparator()
		{
			CultureInfo cultureSaved = Thread.CurrentThread.CurrentCulture;
			try
			{
				// '.' groups thousands here
				Thread.CurrentThread.CurrentCulture = new CultureInfo( "de-DE" );
				LegacyPagePrintProduct product = new LegacyPagePrintProduct();
				// Web XML uses '.' as the decimal point; a de-DE parse would read 203.2 as 2032 or
				// fail, so this round trip shows load and save ignore the current culture.
				product.LoadFromWebXml( Element( "<P ID='P8' Name='8x8 prints' FileType='jpg'><Page><Width>203.2</Width><Height>152.4</Height></Page></P>" ));
				XmlElement xmlSaved = Element( "<P/>" );
				product.SaveToXml( xmlSaved );

				LegacyPagePrintProduct loaded = new LegacyPagePrintProduct();
				loaded.LoadFromXml( xmlSaved );

				Assert.Equal( "P8", loaded.ProductId );
				Assert.Equal( "8x8 prints", loaded.Name );
				Assert.Equal( "jpg", loaded.FileType );
				Assert.Equal( new SizeF( 203.2f, 152.4f ), loaded.PageSize );
			}
			finally
			{
				// The culture belongs to the thread, and the runner may reuse it for other tests.
				Thread.CurrentThread.CurrentCulture = cultureSaved;
			}
		}

		[Fact]
		public void FileSupport_NamesPurgesAndDeletes()
		{
			// Every dot but the last becomes an underscore: 'a.b.c' drops '.c' and gives 'a_b'; a
			// name without a dot is unchanged.
			Assert.Equal( "a_b", FileSupport.GetFileNameWithoutExtension( "a.b.c" ));
			Assert.Equal( "name", FileSupport.GetFileNameWithoutExtension( "name" ));

			string sFolder = Path.Combine( Path.GetTempPath(), "ElviLiaTests", Guid.NewGuid().ToString( "N" ));
			Directory.CreateDirectory( sFolder );
			try
			{
				string sOld = Path.Combine( sFolder, "old.tmp" );
				string sNew = Path.Combine( sFolder, "new.tmp" );
				string sOther = Path.Combine( sFolder, "old.txt" );
				foreach( string sFile in new[] { sOld, sNew, sOther } )
					File.WriteAllText( sFile, sFile );
				// Eight days old against a seven-day limit: only old.tmp matches both extension
				// and age, so old.txt survives despite its age and new.tmp despite its extension.
				File.SetLastWriteTime( sOld, DateTime.Today.AddDays( -8 ));
				File.SetLastWriteTime( sOther, DateTime.Today.AddDays( -8 ));

				FileSupport.SafePurgeDirectory( sFolder, ".tmp", 7 );
				Assert.False( File.Exists( sOld ));
				Assert.True( File.Exists( sNew ));
				Assert.True( File.Exists( sOther ));

				// A read-only file must still go, and calling it on the already deleted old.tmp
				// must not throw; only old.txt may remain, so a renamed copy in the folder would
				// also fail.
				File.SetAttributes( sNew, FileAttributes.ReadOnly );
				FileSupport.KillOrRename( sNew );
				FileSupport.KillOrRename( sOld );
				Assert.Equal( new[] { sOther }, Directory.GetFiles( sFolder ));
			}
			finally
			{
				// Recursive delete removes whatever the test left, even after a failed assert.
				Directory.Delete( sFolder, true );
			}
		}

		[Fact]
		public void FixFilename_KeepsLettersDigitsUnderscoresAndSpaces()
		{
			// The folder is dropped and every character other than a letter, digit, underscore or
			// space becomes '_': '(1)' gives '_1_', the dot before v2 gives '_', and the
			// extension's dot stays.
			Assert.Equal( "my photo_1__v2.jpg", PrintProviderPC.FixFilename( "/in/my photo(1).v2.jpg" ));
			// Non-ASCII letters such as ö are kept, and '-' becomes '_'.
			Assert.Equal( "my_phöto_1_.jpg", PhotobookProviderPC.FixFilename( "my-phöto(1).jpg" ));
		}

		[Fact]
		public void CryptoSupport_DecryptsWithTheSamePasswordOnly()
		{
			string sEncrypted = CryptoSupport.Encrypt( "s3cret pässword", "one" );

			// Decrypting with another password may throw or yield different text; either is
			// accepted.
			Assert.DoesNotContain( "s3cret", sEncrypted );
			Assert.Equal( "s3cret pässword", CryptoSupport.Decrypt( sEncrypted, "one" ));
			string sOther = null;
			Exception ex = Record.Exception( () => sOther = CryptoSupport.Decrypt( sEncrypted, "two" ));
			Assert.True( ex != null || sOther != "s3cret pässword" );

			// A failed encryption throws, so the caller keeps no partial cipher
			Assert.Throws<ArgumentNullException>( () => CryptoSupport.Encrypt( null, "one" ));
		}

		[Fact]
		public void FormError_ShowsDetailsWithATraceDump()
		{
			// The Shown handler reads cmdDetails and closes the form itself, so no user has to
			// dismiss it.
			FormError frmError = new FormError();
			bool bDetails = false;
			frmError.Shown += delegate
			{
				bDetails = frmError.Controls["cmdDetails"].Visible;
				frmError.Close();
			};

			// No owner, with a trace as the third argument; the details button must then be
			// visible.
			frmError.ShowError( null, "It failed.", "at Main()" );

			Assert.True( bDetails );
		}

		[Fact]
		public void PhotoCenterSettings_DefaultsAndSavesWhereTheProductsComeFrom()
		{
			try
			{
				// With only a Login entry, the products source falls back to http, port 80 and the
				// built-in host and path.
				PhotoCenterSettings.Initialize( Element( "<PhotoCenter><Login host='login.example'/></PhotoCenter>" ).OwnerDocument );
				Assert.Equal( "http", PhotoCenterSettings.Current.GetProductsScheme );
				Assert.Equal( 80, PhotoCenterSettings.Current.GetProductsPort );
				Assert.Equal( "www.obvivia.com", PhotoCenterSettings.Current.GetProductsHost );
				Assert.Equal( "storybookapi/", PhotoCenterSettings.Current.GetProductsPath );

				// Every GetProducts attribute goes through save and a second load;
				// downloadfile='true' maps to GetProductsFromFile.
				PhotoCenterSettings.Initialize( Element( "<PhotoCenter><GetProducts urlscheme='https' host='cat.example' port='8443' path='/c.xml' downloadfile='true'/></PhotoCenter>" ).OwnerDocument );
				XmlElement xmlSaved = Element( "<PhotoCenter/>" );
				PhotoCenterSettings.Current.Save( xmlSaved );
				PhotoCenterSettings.Initialize( xmlSaved.OwnerDocument );

				Assert.Equal( "https", PhotoCenterSettings.Current.GetProductsScheme );
				Assert.Equal( 8443, PhotoCenterSettings.Current.GetProductsPort );
				Assert.Equal( "cat.example", PhotoCenterSettings.Current.GetProductsHost );
				Assert.Equal( "/c.xml", PhotoCenterSettings.Current.GetProductsPath );
				Assert.True( PhotoCenterSettings.Current.GetProductsFromFile );
			}
			finally
			{
				// Current is process-wide, so it is pointed back at the test service for the other
				// tests.
				TestService.PointSettings( "8642", "8642" );
			}
		}

		[Fact]
		public void HttpSupportPost_EncodesEveryValue()
		{
			// Port 0 lets the system pick a free port; only its number is kept, since an
			// HttpListener prefix needs a concrete port.
			TcpListener listenerPort = new TcpListener( IPAddress.Loopback, 0 );
			listenerPort.Start();
			string sURL = string.Format( "http://127.0.0.1:{0}/", ( (IPEndPoint)listenerPort.LocalEndpoint ).Port );
			listenerPort.Stop();

			// Echoes the body it was sent
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add( sURL );
			listener.Start();
			// Answers one request only, echoing its body, so the reply is exactly what Post sent.
			listener.BeginGetContext( ar =>
			{
				HttpListenerContext ctx = listener.EndGetContext( ar );
				ctx.Request.InputStream.CopyTo( ctx.Response.OutputStream );
				ctx.Response.Close();
			}, null );

			string sReply;
			HttpSupport.Post( sURL, new List<KeyValuePair> { new KeyValuePair( "Cmd", "Auth" ), new KeyValuePair( "P", "a&b=c d+é" ) }, out sReply );
			listener.Close();

			// Values are URL-encoded: & to %26, = to %3d, space to +, + to %2b, é to its UTF-8
			// bytes %c3%a9, with pairs joined by = and &.
			Assert.Equal( "Cmd=Auth&P=a%26b%3dc+d%2b%c3%a9", sReply );
		}
	}
}
