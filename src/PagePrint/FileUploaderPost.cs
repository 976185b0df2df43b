/*
 * Uploads one file as a single multipart/form-data POST in three calls that must come in order.
 * StartTransfer opens the request and writes the form fields and the file part header.
 * TransferData writes chunks of file content straight into the open request stream, and
 * EndTransfer writes the closing boundary and reads the server's reply. The request, its stream
 * and the boundary live in fields between calls. ContentLength is fixed up front, so the chunks
 * must add up to exactly FileLength.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Xml;

namespace Obvivia.Reseller.SOLVATEC.PagePrint
{
	/// <summary>
	/// Summary description for FileUploaderPost.
	/// </summary>
	public class FileUploaderPost : FileUploader, Book.FileUploader
	{
		private string	sUploadUri = string.Empty;
		private string	sUploadID = string.Empty;
		private string	sUserID = string.Empty;
		private string	sTarget = string.Empty;

		private HttpWebRequest	wreqTransfer;
		private Stream			streamTransfer;

		private string	sCrLf = new string( new char[] { '\r', '\n' } );
		private string	sBoundary = string.Empty;
		private string	sServerReply = string.Empty;

		public FileUploaderPost( string UploadUri, string UploadID, string UserID, string Target )
		{
			sUploadUri = UploadUri;
			sUploadID = UploadID;
			sUserID = UserID;
			sTarget = Target;
		}

		public FileUploaderPost( string UploadUri, int TransactionID, string UserIdent, string SessionToken )
			: this( UploadUri, TransactionID.ToString(), UserIdent, SessionToken )
		{
		}

		public bool StartTransfer( string Filename, long FileLength, string FileType )
		{
			string	sLocalFileName = string.Empty;
			string	sServerFileName = string.Empty;
			string	sUserFileName = Filename;

			try
			{
				sBoundary = "--------" + Guid.NewGuid().ToString().Replace( "-", "" );
				wreqTransfer = (HttpWebRequest) WebRequest.Create( sUploadUri );

				wreqTransfer.ContentType = "multipart/form-data; boundary=" + sBoundary;
				// The header announces the bare boundary, eight dashes plus the GUID's 32 hex
				// digits, while body lines need two more dashes, so from here sBoundary holds the
				// 42-character dashed form used by every part and by EndTransfer.
				sBoundary = "--" + sBoundary;

				StringBuilder	sbPostHeader = new StringBuilder();
				sbPostHeader.Append( PostHeaderItem( sBoundary, "User", sUserID ) );
				sbPostHeader.Append( PostHeaderItem( sBoundary, "PD", "aName=" + sTarget + ",FileType=" + FileType ) );
				sbPostHeader.Append( PostHeaderItem( sBoundary, "UploadID", sUploadID ) );
				sbPostHeader.Append( PostHeaderItem( sBoundary, "NumImages", "1" ) );
				sbPostHeader.Append( PostHeaderItem( sBoundary, "Ctl", "1" ) );

				// Path.GetFileName keeps only the last path segment of the caller's name before
				// FixFilename and quoting.
				string	sFilenameHeader = PrintProviderPC.FixFilename( Path.GetFileName( sUserFileName ) );

				// An empty value makes PostHeaderItem stop after the disposition line, so the
				// Content-Type line and blank line below finish the file part's headers and the
				// file bytes follow directly.
				sbPostHeader.Append( PostHeaderItem( sBoundary, "UploadFile\"; filename=\"" + sFilenameHeader + "\"", string.Empty ) );
				sbPostHeader.Append( "Content-Type: application/octet-stream" );
				sbPostHeader.Append( sCrLf );
				sbPostHeader.Append( sCrLf );

				string	sTemp = sbPostHeader.ToString();

				// Calculate the content length of the post
				byte[] aPostData = Encoding.UTF8.GetBytes( sTemp );

				// Calculate closing boundary which goes after contents
				byte[]	aClosing = Encoding.ASCII.GetBytes( sCrLf + sBoundary + "--" + sCrLf );

				// Chunked sending is off, so the exact total is needed before the stream opens: a
				// 500-byte header, a 10000-byte file and the 48-byte closing line give 10548.
				long	lContentLength = aPostData.Length + FileLength + aClosing.Length;

				// Send the post request
				wreqTransfer.Method = "POST";
				wreqTransfer.ContentLength = lContentLength;
				wreqTransfer.SendChunked = false;
				// A value of -1 disables both timeouts, so a long upload is not cut off.
				wreqTransfer.Timeout = -1;
				wreqTransfer.KeepAlive = true;
				wreqTransfer.ReadWriteTimeout = -1;

				// Determine the output stream
				this.streamTransfer = wreqTransfer.GetRequestStream();

				HttpSupport.Post( this.streamTransfer, aPostData );

				return true;
			}
			catch( Exception exError )
			{
				if( streamTransfer != null )
				{
					this.streamTransfer.Close();
					this.streamTransfer = null;
				}

				wreqTransfer = null;

				ErrorService.Log( exError );
				throw exError;
			}
		}

		public bool TransferData( byte[] FileData, long Count )
		{
			string	sServerResponse = string.Empty;

			try
			{
				HttpSupport.Post( this.streamTransfer, FileData, (int) Count );
				GC.Collect();

				return true;
			}
			catch( Exception exError )
			{
				ErrorService.Log( exError );
				throw exError;
			}
		}

		public bool EndTransfer()
		{
			string			sServerResponse = string.Empty;

			StreamReader	streamRead = null;
			Stream			streamReceive = null;
			WebResponse		wresp = null;

			try
			{
				// These are the same bytes as the closing counted in StartTransfer, so the body
				// matches the declared ContentLength only if TransferData wrote exactly FileLength
				// bytes.
				byte[] aClosing = Encoding.ASCII.GetBytes( sCrLf + sBoundary + "--" + sCrLf );
				this.streamTransfer.Write( aClosing, 0, aClosing.Length );
				this.streamTransfer.Close();
				this.streamTransfer = null;
				GC.Collect();

				wresp = wreqTransfer.GetResponse();

				string sUploadResponse = string.Empty;
				streamReceive = wresp.GetResponseStream();
				streamRead = new StreamReader(streamReceive, Encoding.UTF8 );
				Char[] read = new Char[256];
				int count = streamRead.Read( read, 0, 256 );

				while( count > 0 )
				{
					String str = new String( read, 0, count );
					sUploadResponse += str;

					count = streamRead.Read( read, 0, 256 );
				}
				sServerReply = sUploadResponse;

				return true;
			}
			catch( Exception exError )
			{
				ErrorService.Log( exError );
				throw exError;
			}
			finally
			{
				// Cleared whether ending succeeded or failed, so the instance holds no request
				// afterwards.
				this.streamTransfer = null;
				if( streamRead != null )
					streamRead.Close();

				if( wresp != null )
					wresp.Close();

				wreqTransfer = null;
			}
		}

		/// <summary>
		/// The book upload's end, which reads the bytes stored from the reply's Data/BytesStored.
		/// </summary>
		public bool EndTransfer( out long FileBytesStored )
		{
			bool bResult = EndTransfer();

			XmlDocument xmlReply = new XmlDocument();
			// A null resolver keeps LoadXml from fetching external resources named in the reply.
			xmlReply.XmlResolver = null;
			xmlReply.LoadXml( sServerReply );
			FileBytesStored = XmlSupport.ReadText( xmlReply.DocumentElement, "Data/BytesStored", 0 );
			return bResult;
		}

		public void AbortTransfer()
		{
			try
			{
				// Only the request stream is closed and any error doing so is ignored; the request
				// object stays in its field.
				if(	this.streamTransfer != null )
				{
					// Close request stream
					this.streamTransfer.Close();
					this.streamTransfer = null;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Builds one form part header. For name "Ctl" and value "1" it gives the boundary, CRLF,
		/// Content-Disposition: form-data; name="Ctl", CRLF, CRLF, 1, CRLF; an empty value drops
		/// the blank line and the value.
		/// </summary>
		private string PostHeaderItem( string sBoundary, string sName, string sValue )
		{
			StringBuilder	sbPostHeaderItem = new StringBuilder();

			sbPostHeaderItem.Append( sBoundary );
			sbPostHeaderItem.Append( sCrLf );

			sbPostHeaderItem.Append( "Content-Disposition: form-data; name=" );
			sbPostHeaderItem.Append( "\"" );
			sbPostHeaderItem.Append( sName );
			sbPostHeaderItem.Append( "\"" );

			if( sValue != string.Empty )
			{
				sbPostHeaderItem.Append( sCrLf );
				sbPostHeaderItem.Append( sCrLf );

				sbPostHeaderItem.Append( sValue );
			}

			sbPostHeaderItem.Append( sCrLf );

			return sbPostHeaderItem.ToString();
		}
	}
}
