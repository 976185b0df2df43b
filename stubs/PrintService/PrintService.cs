// Stand-in for the print service that the plug-in's Book and PagePrint children talk to, which
// can't be had here. It answers their form posts (Cmd=...) with the XML replies they read, keeps
// one account, its sessions, book orders and uploads in memory, and stores uploaded files in a
// folder of their own under UploadFolder.
// Payment is a billing check: a book order stays unpaid until a test's own in-process call
// (MarkPaid, MarkCanceled) says otherwise; no request, setting or page of the stand-in does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml;

namespace PrintService
{
	public class BookOrder
	{
		public int ID;
		public string Token;
		public string ProductId;
		public string Name;
		public int TotalFiles;
		public bool Paid;
		public bool Canceled;
		public Upload Upload;
	}

	/// <summary>
	/// One upload job, a page-print upload or a paid book order's files, stored in Folder.
	/// </summary>
	public class Upload
	{
		public int ID;
		public string Album;
		public int NumImages;
		public string Folder;
		public List<string> Files = new List<string>();
	}

	public class PrintService
	{
		#region settings
		public int Port = 8642;
		public string Username = "demo@example.com";
		public string Password = "demo";
		public Version MinimumClientVersion = null;
		public string UploadMethod = "POST";
		public int MaxImages = 500;
		public string BookCatalogueFile;
		public string PageCatalogueFile;
		public string UploadFolder = Path.Combine( Path.GetTempPath(), "PrintServiceUploads" );
		#endregion

		#region state
		HttpListener listener;
		int nNextID = 1;
		string sCustomerId;
		List<string> listSessions = new List<string>();
		List<BookOrder> listOrders = new List<BookOrder>();
		Dictionary<int, Upload> listUploads = new Dictionary<int, Upload>();
		Dictionary<string, Upload> listTransfers = new Dictionary<string, Upload>();
		#endregion

		public PrintService()
		{
			string sHere = Path.GetDirectoryName( typeof( PrintService ).Assembly.Location );
			BookCatalogueFile = Path.Combine( sHere, "BookCatalogue.xml" );
			PageCatalogueFile = Path.Combine( sHere, "PageCatalogue.xml" );
		}

		#region public interface
		public string BaseURL
		{
			get { return "http://127.0.0.1:" + Port; }
		}

		public BookOrder[] Orders
		{
			get { lock( this ) return listOrders.ToArray(); }
		}

		/// <summary>
		/// The billing check's answer for one order; only a test calls this.
		/// </summary>
		public void MarkPaid( int OrderID )
		{
			lock( this ) FindOrder( OrderID ).Paid = true;
		}

		public void MarkCanceled( int OrderID )
		{
			lock( this ) FindOrder( OrderID ).Canceled = true;
		}

		public void Start()
		{
			sCustomerId = "C" + nNextID++;
			listener = new HttpListener();
			listener.Prefixes.Add( BaseURL + "/" );
			listener.Start();

			Thread objThread = new Thread( Serve );
			objThread.IsBackground = true;
			objThread.Name = "PrintService";
			objThread.Start();
		}

		public void Stop()
		{
			listener.Close();
		}
		#endregion

		#region requests
		void Serve()
		{
			while( listener.IsListening )
			{
				HttpListenerContext ctx;
				try
				{
					ctx = listener.GetContext();
				}
				catch( Exception )
				{
					return;
				}

				// Each request on a thread of its own, so that an upload the client gave up on
				// holds up no other request
				ThreadPool.QueueUserWorkItem( o => HandleSafely( ctx ));
			}
		}

		void HandleSafely( HttpListenerContext ctx )
		{
			try
			{
				Handle( ctx );
			}
			catch( Exception ex )
			{
				Console.Error.WriteLine( "print service: {0}", ex.Message );
				ctx.Response.Abort();
			}
		}

		void Handle( HttpListenerContext ctx )
		{
			HttpListenerRequest req = ctx.Request;
			MemoryStream streamBody = new MemoryStream();
			req.InputStream.CopyTo( streamBody );
			byte[] aBody = streamBody.ToArray();

			string sReply;
			string sType = "text/xml";
			lock( this )
			{
				if( req.HttpMethod == "GET" )
				{
					sReply = Page( req.Url.AbsolutePath, req.QueryString );
					sType = "text/html";
				}
				else if( req.HttpMethod == "PUT" )
				{
					sReply = StoreTransfer( Path.GetFileName( req.Url.AbsolutePath ), aBody );
				}
				else if( ( req.ContentType ?? string.Empty ).StartsWith( "multipart/form-data" ))
				{
					sReply = StorePostedFile( req.ContentType, aBody );
				}
				else
				{
					Dictionary<string, string> form = ParseForm( Encoding.UTF8.GetString( aBody ));
					Console.WriteLine( "POST {0} {1} {2}", req.Url.AbsolutePath, Value( form, "Cmd" ), Value( form, "PD" ));
					sReply = Command( form );
				}
			}

			byte[] aReply = Encoding.UTF8.GetBytes( sReply );
			ctx.Response.ContentType = sType + "; charset=utf-8";
			ctx.Response.ContentLength64 = aReply.Length;
			ctx.Response.OutputStream.Write( aReply, 0, aReply.Length );
			ctx.Response.Close();
		}

		string Command( Dictionary<string, string> form )
		{
			// The page-print sign-in is the one request without a command
			if( !form.ContainsKey( "Cmd" ))
				return PrintLogin( form );

			switch( form["Cmd"] )
			{
				case "Auth": return BookLogin( form );
				case "UpdateBookv4": return Catalogue( BookCatalogueFile );
				case "UpdatePagev4": return Catalogue( PageCatalogueFile );
				case "BeginOrder": return BeginOrder( form );
				case "GetOrderStatus": return GetOrderStatus( form );
				case "FinalizeUpload": return FinalizeUpload( form );
				case "StartUpload": return StartUpload( form );
				case "StartTransfer": return StartTransfer( form );
				case "EndTransfer": return EndTransfer( form );
				case "EndUpload": return EndUpload( form );
			}
			return Reply( 6, "Unknown command " + form["Cmd"] ).OuterXml;
		}
		#endregion

		#region sign-in and catalogue
		string BookLogin( Dictionary<string, string> form )
		{
			Version verClient;
			if( MinimumClientVersion != null && ( !Version.TryParse( Value( form, "Sbcv" ), out verClient ) || verClient < MinimumClientVersion ))
				return Reply( 20, "This version of the software must be updated." ).OuterXml;

			// The book client encodes the password once more than the form does
			if( Value( form, "CustomerUserId" ) != Username || HttpUtility.UrlDecode( Value( form, "CustomerPassword" )) != Password )
				return Reply( 1, "The email address or password is not correct." ).OuterXml;

			string sToken = Guid.NewGuid().ToString( "N" );
			listSessions.Add( sToken );
			return Data( "UserIdent", sCustomerId, "SessionToken", sToken );
		}

		string PrintLogin( Dictionary<string, string> form )
		{
			bool bValid = Value( form, "CustomerUserId" ) == Username && Value( form, "CustomerPassword" ) == Password;

			XmlDocument xmlReply = new XmlDocument();
			XmlElement xmlRoot = xmlReply.CreateElement( "Login" );
			xmlReply.AppendChild( xmlRoot );
			Add( xmlRoot, "authenticated", bValid ? "1" : "0" );
			// The customer's gallery is named after the customer
			Add( xmlRoot, "customerId", bValid ? sCustomerId : string.Empty );
			Add( xmlRoot, "uploadId", bValid ? sCustomerId : string.Empty );
			Add( xmlRoot, "error_msg", bValid ? string.Empty : "Invalid username or password." );
			return xmlReply.OuterXml;
		}

		string Catalogue( string sFile )
		{
			if( !File.Exists( sFile ))
				return Reply( 4, "The catalogue is not available." ).OuterXml;

			XmlDocument xmlCatalogue = new XmlDocument();
			xmlCatalogue.Load( sFile );
			XmlDocument xmlReply = Reply( 0, string.Empty );
			XmlElement xmlData = Add( xmlReply.DocumentElement, "Data", null );
			xmlData.AppendChild( xmlReply.ImportNode( xmlCatalogue.DocumentElement, true ));
			return xmlReply.OuterXml;
		}
		#endregion

		#region book orders
		string BeginOrder( Dictionary<string, string> form )
		{
			if( !listSessions.Contains( Value( form, "Token" )) || Value( form, "UserIdent" ) != sCustomerId )
				return Reply( 1, "Please sign in again." ).OuterXml;

			BookOrder order = new BookOrder();
			order.ID = nNextID++;
			order.Token = Value( form, "Token" );
			order.ProductId = Value( form, "ProductId" );
			order.Name = Value( form, "Name" );
			order.TotalFiles = int.Parse( Value( form, "TotalFiles" ));
			listOrders.Add( order );
			return Data( "OrderURL", BaseURL + "/order?id=" + order.ID );
		}

		string GetOrderStatus( Dictionary<string, string> form )
		{
			BookOrder order = LastOrder( Value( form, "SessionToken" ));
			if( order == null )
				return Reply( 3, "There is no order for this session." ).OuterXml;
			if( order.Canceled )
				return Reply( 2, "The order was canceled." ).OuterXml;
			if( !order.Paid )
				return Reply( 1, "The order has not been paid yet." ).OuterXml;

			if( order.Upload == null )
				order.Upload = NewUpload( order.Name, order.TotalFiles );
			return Data( "UploadURL", BaseURL + "/is/upload", "TransactionID", order.Upload.ID.ToString() );
		}

		string FinalizeUpload( Dictionary<string, string> form )
		{
			BookOrder order = LastOrder( Value( form, "Token" ));
			if( order == null || order.Upload == null || Value( form, "UserIdent" ) != sCustomerId )
				return Reply( 3, "There is no paid order for this session." ).OuterXml;
			if( order.Upload.Files.Count < order.TotalFiles )
				return Reply( 2, string.Format( "{0} of {1} files have arrived.", order.Upload.Files.Count, order.TotalFiles )).OuterXml;

			return Data( "RedirectUrl", BaseURL + "/order?id=" + order.ID );
		}

		BookOrder LastOrder( string sToken )
		{
			for( int i = listOrders.Count - 1; i >= 0; i-- )
			{
				if( listOrders[i].Token == sToken )
					return listOrders[i];
			}
			return null;
		}

		BookOrder FindOrder( int nID )
		{
			foreach( BookOrder order in listOrders )
			{
				if( order.ID == nID )
					return order;
			}
			throw new ArgumentException( "No order " + nID );
		}
		#endregion

		#region uploads
		string StartUpload( Dictionary<string, string> form )
		{
			int nImages;
			if( Value( form, "U" ) != sCustomerId )
				return Reply( 1, "Unknown user." ).OuterXml;
			if( !int.TryParse( Value( form, "NumImages" ), out nImages ) || nImages < 1 || nImages > MaxImages )
				return Reply( 2, "Invalid number of files." ).OuterXml;

			Upload upload = NewUpload( Album( Value( form, "PD" )), nImages );
			XmlDocument xmlReply = Reply( 0, string.Empty );
			Add( xmlReply.DocumentElement, "UploadID", upload.ID.ToString() );
			XmlElement xmlInfo = Add( xmlReply.DocumentElement, "ProtocolInfo", null );
			Add( xmlInfo, "UploadURL", BaseURL + "/is/upload" );
			Add( xmlInfo, "User", sCustomerId );
			Add( xmlInfo, "Password", Guid.NewGuid().ToString( "N" ));
			Add( xmlInfo, "UploadMethod", UploadMethod );
			return xmlReply.OuterXml;
		}

		/// <summary>
		/// A multipart POST of one file: User, PD, UploadID, NumImages, Ctl and UploadFile.
		/// </summary>
		string StorePostedFile( string sContentType, byte[] aBody )
		{
			// One character a byte, so that positions in the text are positions in the body
			Encoding encBytes = Encoding.GetEncoding( 28591 );
			string sBoundary = "--" + sContentType.Substring( sContentType.IndexOf( "boundary=" ) + 9 );
			Dictionary<string, string> fields = new Dictionary<string, string>();
			string sFilename = null;
			byte[] aFile = null;
			foreach( string sPart in encBytes.GetString( aBody ).Split( new string[] { sBoundary }, StringSplitOptions.None ))
			{
				int nHeaderEnd = sPart.IndexOf( "\r\n\r\n" );
				Match matchName = Regex.Match( sPart, "; name=\"([^\"]*)\"" );
				if( nHeaderEnd < 0 || !matchName.Success )
					continue;

				// The content ends with the line break before the next boundary
				string sContent = sPart.Substring( nHeaderEnd + 4, sPart.Length - nHeaderEnd - 6 );
				Match matchFile = Regex.Match( sPart.Substring( 0, nHeaderEnd ), "filename=\"([^\"]*)\"" );
				if( matchFile.Success )
				{
					sFilename = matchFile.Groups[1].Value;
					aFile = encBytes.GetBytes( sContent );
				}
				else
				{
					fields[matchName.Groups[1].Value] = Encoding.UTF8.GetString( encBytes.GetBytes( sContent ));
				}
			}
			Console.WriteLine( "POST upload {0} {1}: {2} bytes", Value( fields, "UploadID" ), sFilename, aFile == null ? 0 : aFile.Length );

			Upload upload = FindUpload( Value( fields, "UploadID" ), Value( fields, "User" ));
			if( upload == null || aFile == null )
				return Reply( 2, "Unknown upload." ).OuterXml;

			string sName = Path.GetFileName( sFilename );
			File.WriteAllBytes( Path.Combine( upload.Folder, sName ), aFile );
			upload.Files.Add( sName );
			return Data( "BytesStored", aFile.Length.ToString() );
		}

		string StartTransfer( Dictionary<string, string> form )
		{
			Upload upload = FindUpload( Value( form, "ID" ), Value( form, "U" ));
			if( upload == null )
				return Reply( 2, "Unknown upload." ).OuterXml;

			// The client puts the file to this name with "_1" added
			string sFile = string.Format( "T{0}-{1}", upload.ID, nNextID++ );
			listTransfers.Add( sFile + "_1", upload );
			XmlDocument xmlReply = Reply( 0, string.Empty );
			Add( Add( xmlReply.DocumentElement, "FileNames", null ), "File", sFile );
			return xmlReply.OuterXml;
		}

		string StoreTransfer( string sServerFile, byte[] aBody )
		{
			Console.WriteLine( "PUT {0}: {1} bytes", sServerFile, aBody.Length );
			if( !listTransfers.ContainsKey( sServerFile ))
				return Reply( 4, "Unknown transfer." ).OuterXml;

			File.WriteAllBytes( Path.Combine( listTransfers[sServerFile].Folder, sServerFile ), aBody );
			return Reply( 0, string.Empty ).OuterXml;
		}

		/// <summary>
		/// Ends a PUT transfer: the size in TransferInfo must be the size stored, and the file takes
		/// the user's file name.
		/// </summary>
		string EndTransfer( Dictionary<string, string> form )
		{
			Upload upload = FindUpload( Value( form, "ID" ), Value( form, "U" ));
			if( upload == null )
				return Reply( 2, "Unknown upload." ).OuterXml;

			XmlElement xmlFile;
			try
			{
				XmlDocument xmlInfo = new XmlDocument();
				xmlInfo.LoadXml( Value( form, "TransferInfo" ));
				xmlFile = (XmlElement)xmlInfo.SelectSingleNode( "EndTransfer/UploadFile" );
			}
			catch( XmlException ex )
			{
				return Reply( 3, ex.Message ).OuterXml;
			}

			string sServerFile = xmlFile["UploadName"].InnerText;
			string sPath = Path.Combine( upload.Folder, sServerFile );
			if( !listTransfers.ContainsKey( sServerFile ) || !File.Exists( sPath ))
				return Reply( 4, "The file was not found." ).OuterXml;
			if( new FileInfo( sPath ).Length != long.Parse( xmlFile["FileSize"].InnerText ))
				return Reply( 5, "Bad file size." ).OuterXml;

			string sName = Path.GetFileName( xmlFile["UserFileName"].InnerText );
			File.Delete( Path.Combine( upload.Folder, sName ));
			File.Move( sPath, Path.Combine( upload.Folder, sName ));
			listTransfers.Remove( sServerFile );
			upload.Files.Add( sName );
			return Reply( 0, string.Empty ).OuterXml;
		}

		string EndUpload( Dictionary<string, string> form )
		{
			Upload upload = FindUpload( Value( form, "ID" ), Value( form, "U" ));
			if( upload == null )
				return Reply( 2, "Unknown upload." ).OuterXml;
			if( upload.Files.Count < upload.NumImages )
				return Reply( 2, string.Format( "{0} of {1} files have arrived.", upload.Files.Count, upload.NumImages )).OuterXml;

			return Reply( 0, string.Empty ).OuterXml;
		}

		Upload NewUpload( string sAlbum, int nFiles )
		{
			Upload upload = new Upload();
			upload.ID = nNextID++;
			upload.Album = sAlbum;
			upload.NumImages = nFiles;
			upload.Folder = Path.Combine( UploadFolder, upload.ID.ToString() );
			if( Directory.Exists( upload.Folder ))
				Directory.Delete( upload.Folder, true );
			Directory.CreateDirectory( upload.Folder );
			listUploads.Add( upload.ID, upload );
			return upload;
		}

		/// <summary>
		/// The customer's upload with that ID, or null.
		/// </summary>
		Upload FindUpload( string sID, string sUser )
		{
			int nID;
			if( sUser != sCustomerId || !int.TryParse( sID, out nID ) || !listUploads.ContainsKey( nID ))
				return null;
			return listUploads[nID];
		}

		static string Album( string sProductData )
		{
			// "aName=05-01-2026,FileType=8x8page" names the album 05-01-2026
			foreach( string sItem in sProductData.Split( ',' ))
			{
				if( sItem.StartsWith( "aName=" ))
					return sItem.Substring( 6 );
			}
			return string.Empty;
		}
		#endregion

		#region web pages
		/// <summary>
		/// The ordering web site's order page, the gallery, and a plain page for any other link.
		/// </summary>
		string Page( string sPath, System.Collections.Specialized.NameValueCollection query )
		{
			StringBuilder sb = new StringBuilder( "<html><body><h1>Print service stand-in</h1>" );
			int nID;
			if( sPath == "/order" && int.TryParse( query["id"], out nID ) && listOrders.Exists( o => o.ID == nID ))
			{
				BookOrder order = FindOrder( nID );
				string sState = order.Canceled ? "canceled" : order.Paid ? "paid" : "waiting for payment";
				sb.AppendFormat( "<p>Order {0}: {1} ({2}), {3}.</p>", order.ID, HttpUtility.HtmlEncode( order.Name ), HttpUtility.HtmlEncode( order.ProductId ), sState );
			}
			else if( sPath == "/gallery" && query["upid"] == sCustomerId )
			{
				string sAlbum = Album( query["PD"] ?? string.Empty );
				sb.AppendFormat( "<h2>Album {0}</h2><ul>", HttpUtility.HtmlEncode( sAlbum ));
				foreach( Upload upload in listUploads.Values )
				{
					if( upload.Album == sAlbum )
						upload.Files.ForEach( s => sb.AppendFormat( "<li>{0}</li>", HttpUtility.HtmlEncode( s )));
				}
				sb.Append( "</ul>" );
			}
			else
			{
				sb.AppendFormat( "<p>{0}</p>", HttpUtility.HtmlEncode( sPath ));
			}
			return sb.Append( "</body></html>" ).ToString();
		}
		#endregion

		#region helpers
		/// <summary>
		/// Splits a form post on '&' and each pair on its first '=', since the clients send some
		/// values (PD, TransferInfo) unencoded.
		/// </summary>
		static Dictionary<string, string> ParseForm( string sBody )
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach( string sPair in sBody.Split( '&' ))
			{
				int nEquals = sPair.IndexOf( '=' );
				if( nEquals > 0 )
					form[HttpUtility.UrlDecode( sPair.Substring( 0, nEquals ))] = HttpUtility.UrlDecode( sPair.Substring( nEquals + 1 ));
			}
			return form;
		}

		static string Value( Dictionary<string, string> form, string sName )
		{
			string sValue;
			return form.TryGetValue( sName, out sValue ) ? sValue : string.Empty;
		}

		static XmlDocument Reply( int nCode, string sMessage )
		{
			XmlDocument xmlReply = new XmlDocument();
			xmlReply.AppendChild( xmlReply.CreateElement( "Response" ));
			XmlElement xmlStatus = Add( xmlReply.DocumentElement, "Status", null );
			Add( xmlStatus, "Code", nCode.ToString() );
			Add( xmlStatus, "Message", sMessage );
			return xmlReply;
		}

		/// <summary>
		/// A success reply with the given names and values under Data.
		/// </summary>
		static string Data( params string[] aNamesAndValues )
		{
			XmlDocument xmlReply = Reply( 0, string.Empty );
			XmlElement xmlData = Add( xmlReply.DocumentElement, "Data", null );
			for( int i = 0; i < aNamesAndValues.Length; i += 2 )
				Add( xmlData, aNamesAndValues[i], aNamesAndValues[i + 1] );
			return xmlReply.OuterXml;
		}

		static XmlElement Add( XmlElement xmlParent, string sName, string sText )
		{
			XmlElement xmlChild = xmlParent.OwnerDocument.CreateElement( sName );
			if( sText != null )
				xmlChild.InnerText = sText;
			xmlParent.AppendChild( xmlChild );
			return xmlChild;
		}
		#endregion
	}
}
