/*
 * Uploads one file in three calls that must come in order, with a raw PUT between two posts to a
 * manager path on the configured upload host. StartTransfer posts a StartTransfer command, takes
 * the server file name from the XML reply, appends "_1" and opens a PUT request to that name under
 * the upload URI. TransferData writes chunks into that request's stream. EndTransfer closes the
 * stream, reads the PUT reply, then posts an EndTransfer command carrying an XML description of
 * the file. Shared state lives in fields, including the UriBuilder whose scheme, host and port
 * StartTransfer takes from PhotoCenterSettings.Current.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Xml;

namespace Obvivia.Reseller.SOLVATEC.PagePrint
{
	public class FileUploaderPut : FileUploader
	{
		private string	sUploadUri = string.Empty;
		private string	sUploadID = string.Empty;
		private string	sUserID = string.Empty;
		private string	sTarget = string.Empty;

		/// <summary>
		/// Kept for the EndTransfer report, since EndTransfer takes no arguments.
		/// </summary>
		private	string	sCurrentLocalFile;
		private	long	lCurrentLocalFileLength;
		private	string	sCurrentServerFile;

		private HttpWebRequest	wreqTransfer;
		private Stream			streamTransfer;
		private UriBuilder		ub;

		public FileUploaderPut( string UploadUri, string UploadID, string UserID, string Target )
		{
			sUploadUri = UploadUri;
			sUploadID = UploadID;
			sUserID = UserID;
			sTarget = Target;
		}

		public bool StartTransfer( string Filename, long FileLength, string FileType )
		{
			int		iResult = 0;
			string	sResult = string.Empty;
			string	sXmlResult = string.Empty;

			sCurrentLocalFile = Filename;
			lCurrentLocalFileLength = FileLength;

			try
			{
				ub = new UriBuilder();

				QueryString	myQuery = new QueryString();
				myQuery.AddArgument( "Cmd", "StartTransfer" );
				myQuery.AddArgument( "NumImages", "1" );
				myQuery.AddArgument( "U", sUserID );
				myQuery.AddArgument( "ID", sUploadID );
				myQuery.AddArgument( "PD", "aName=" + sTarget );

				// PhotoCenterSettings.Initialize must have run first; Current is null otherwise.
				ub.Scheme = PhotoCenterSettings.Current.UploadScheme;
				ub.Host = PhotoCenterSettings.Current.UploadHost;
				ub.Port = PhotoCenterSettings.Current.UploadPort;
				ub.Path = "/is/UploadManager.psp";
				ub.Query = string.Empty;

				HttpSupport.Post( ub.Uri.ToString(), myQuery.Query, out sXmlResult );

				XmlDocument	xmlResult = new XmlDocument();
				xmlResult.LoadXml( sXmlResult );

				XmlElement	xmlItem = xmlResult.DocumentElement;
				// A status of 0 means success; any other status is passed with its message to
				// ThrowPhotoCenterError, and false is returned if that call comes back.
				PrintProviderPC.GetReturnStatus( xmlItem, out iResult, out sResult );
				if( iResult == 0 )
				{
					XmlElement	xmlFileNames = (XmlElement) xmlItem.SelectSingleNode( "FileNames" );
					XmlNode		xmlFile = xmlFileNames.SelectSingleNode( "File" );

					// For a returned name "abc" the PUT goes to the upload URI followed by
					// "/abc_1", and that same name is reported again in EndTransfer.
					sCurrentServerFile = xmlFile.InnerText + "_1";

					string	sServerName = sUploadUri + "/" + sCurrentServerFile;

					wreqTransfer = (HttpWebRequest) WebRequest.Create( sServerName );
					wreqTransfer.Method = "PUT";
					wreqTransfer.ContentType = "multipart/form-data";
					wreqTransfer.SendChunked = true;
					wreqTransfer.Timeout = -1;
					wreqTransfer.ContentLength = FileLength;
					wreqTransfer.KeepAlive = true;

					streamTransfer = wreqTransfer.GetRequestStream();
	
					return true;
				}

				PrintProviderPC.ThrowPhotoCenterError( iResult, sResult );
				return false;
			}
			catch( Exception exError )
			{
				wreqTransfer = null;
				streamTransfer = null;

				ErrorService.Log( exError );
				throw exError;
			}
		}

		public bool TransferData( byte[] FileData, long Count )
		{
			try
			{
				// Write the local file to the request stream 
				streamTransfer.Write( FileData, 0, (int) Count );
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
			int		iResult = 0;
			string	sResult = string.Empty;

			try
			{
				// close the request stream to free up memory
				streamTransfer.Close();
				streamTransfer = null;
				GC.Collect();

				WebResponse wresp = wreqTransfer.GetResponse();

				string	sServerResponse = string.Empty;
				Stream streamReceive = wresp.GetResponseStream();
				StreamReader streamRead = new StreamReader(streamReceive, Encoding.UTF8 );
				Char[] read = new Char[256];
				// The PUT reply is read to its end in 256-character blocks before the response is
				// closed.
				int count = streamRead.Read( read, 0, 256 );
		 
				while( count > 0 )
				{
					String str = new String( read, 0, count );
					sServerResponse += str;

					count = streamRead.Read( read, 0, 256 );
				}

				streamRead.Close();
				wresp.Close();
				wreqTransfer = null;

				string		sXmlResult = string.Empty;

				XmlDocument	xmlRequest = new XmlDocument();

				// issue uploadcomplete service call
				XmlElement	xmlEndTransfer = xmlRequest.CreateElement( "EndTransfer" );
				xmlRequest.AppendChild( xmlEndTransfer );

				XmlElement	xmlVersion = xmlRequest.CreateElement( "Version" );
				xmlVersion.AppendChild( xmlRequest.CreateTextNode( "1.0.0" ) );
				xmlEndTransfer.AppendChild( xmlVersion );
				
				XmlElement	xmlUser = xmlRequest.CreateElement( "User" );
				xmlUser.AppendChild( xmlRequest.CreateTextNode( sUserID ) );
				xmlEndTransfer.AppendChild( xmlUser );

				XmlElement	xmlUploadID = xmlRequest.CreateElement( "UploadID" );
				xmlUploadID.AppendChild( xmlRequest.CreateTextNode( sUploadID ) );
				xmlEndTransfer.AppendChild( xmlUploadID );

				XmlElement	xmlNumFiles = xmlRequest.CreateElement( "NumFiles" );
				xmlNumFiles.AppendChild( xmlRequest.CreateTextNode( "1" ) );
				xmlEndTransfer.AppendChild( xmlNumFiles );

				XmlElement	xmlUploadFile = xmlRequest.CreateElement( "UploadFile" );

				XmlElement	xmlUploadName = xmlRequest.CreateElement( "UploadName" );
				xmlUploadName.AppendChild( xmlRequest.CreateTextNode( sCurrentServerFile ) );
				xmlUploadFile.AppendChild( xmlUploadName );

				XmlElement	xmlUserFileName = xmlRequest.CreateElement( "UserFileName" );
				string	sUserFileName = PrintProviderPC.FixFilename( Path.GetFileName( sCurrentLocalFile ) );
				xmlUserFileName.AppendChild( xmlRequest.CreateTextNode( sUserFileName ) );
				xmlUploadFile.AppendChild( xmlUserFileName );

				XmlElement	xmlFileSize = xmlRequest.CreateElement( "FileSize" );
				xmlFileSize.AppendChild( xmlRequest.CreateTextNode( lCurrentLocalFileLength.ToString() ) );
				xmlUploadFile.AppendChild( xmlFileSize );

				xmlEndTransfer.AppendChild( xmlUploadFile );

				XmlDeclaration xmldecl = xmlRequest.CreateXmlDeclaration( "1.0", null, null );
				// With the declaration inserted before the root, OuterXml begins with <?xml
				// version="1.0"?>.
				xmlRequest.InsertBefore( xmldecl, xmlEndTransfer );

				QueryString	myQuery = new QueryString();
				myQuery.AddArgument( "Cmd", "EndTransfer" );
				myQuery.AddArgument( "U", sUserID );
				myQuery.AddArgument( "ID", sUploadID );
				myQuery.AddArgument( "PD", "aName=" + sTarget );
				myQuery.AddArgument( "TransferInfo", xmlRequest.OuterXml );

				// Reuses the UriBuilder from StartTransfer, so this post goes to the same scheme,
				// host and port.
				ub.Path = "/is/UploadManager.psp";
				ub.Query = string.Empty;

				HttpSupport.Post( ub.Uri.ToString(), myQuery.Query, out sXmlResult );

				XmlDocument	xmlResult = new XmlDocument();
				xmlResult.LoadXml( sXmlResult );

				XmlElement	xmlItem = xmlResult.DocumentElement;
				PrintProviderPC.GetReturnStatus( xmlItem, out iResult, out sResult );
				if( iResult == 0 )
				{
					return true;
				}

				PrintProviderPC.ThrowPhotoCenterError( iResult, sResult );
				return false;
			}
			catch( Exception exError )
			{
				ErrorService.Log( exError );
				throw exError;
			}
		}

		public void AbortTransfer()
		{
		}
	}
}
