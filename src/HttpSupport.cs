/*
 * Sends HTTP GET and POST requests and returns the whole response body as a string decoded as
 * UTF-8. The Post overloads form a chain. A parameter list becomes a URL-encoded form string, that
 * string becomes a form-typed POST request, the body is turned into UTF-8 bytes with ContentLength
 * set, and the byte overload writes the body and then reads the reply. Failures are passed to
 * ErrorService.Log and thrown again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Web;

namespace Obvivia.Reseller.SOLVATEC
{
	/// <summary>
	/// Summary description for HttpSupport.
	/// </summary>
	public class HttpSupport
	{
		public HttpSupport()
		{
		}

		public static void Get( string sUri, string sQuery, out string sResponseData )
		{
			WebResponse wresp = null;
			Stream	streamResult = null;
			StreamReader	readerStream = null;
			sResponseData = string.Empty;

			try
			{
				string	sResult = string.Empty;
				string	sMyQuery = sUri;

				// Only an exactly empty query skips the "?"; a null query still appends "?" with
				// nothing after it.
				if( sQuery != string.Empty )
				{
					sMyQuery += "?" + sQuery;
				}

				WebRequest	wreq = WebRequest.Create( sMyQuery );

				wresp = wreq.GetResponse();
				streamResult = wresp.GetResponseStream();
				readerStream = new StreamReader( streamResult, Encoding.UTF8 );

				char[]	achBuffer = new char[256];
				// Reads in blocks of up to 256 characters until Read returns 0 at the end of the
				// body, appending each block to the result.
				int		iCount = readerStream.Read( achBuffer, 0, 256 );

				while( iCount > 0 )
				{
					String	sBuffer = new String( achBuffer, 0, iCount );
					sResult += sBuffer;

					iCount = readerStream.Read( achBuffer, 0, 256 );
				}

				sResponseData = sResult;
			}
			catch( Exception exError )
			{
				ErrorService.Log( exError );
				throw exError;
			}
			finally
			{
				// Both are closed here so they are released even when the request or the read
				// throws.
				if( readerStream != null )
					readerStream.Close();

				if( wresp != null )
					wresp.Close();
			}
		}

		public static void Post( string sUri, List<KeyValuePair> listParameters, out string sResponseData )
		{
			QueryString	myQuery = new QueryString();

			// Only values are URL-encoded; keys go in as given, and pairs keep the list's order.
			foreach( KeyValuePair kp in listParameters )
			{
				myQuery.AddArgument( kp.Key, HttpUtility.UrlEncode( kp.Value ) );
			}

			Post( sUri, myQuery.Query, out sResponseData );
		}

		public static void Post( string sUri, string sPostData, out string sResponseData )
		{
			sResponseData = string.Empty;

			try
			{
				WebRequest wreq = WebRequest.Create( sUri );

				wreq.Method = "POST";
				wreq.ContentType = "application/x-www-form-urlencoded";

				Post( wreq, sPostData, out sResponseData );
			}
			catch( Exception exError )
			{
				ErrorService.Log( exError );
				throw exError;
			}
		}

		public static void Post( WebRequest wreq, string sPostData, out string sResponseData )
		{
			byte[]	aPostData = Encoding.UTF8.GetBytes( sPostData );
			// ContentLength counts UTF-8 bytes, not characters: for "a=é" it is 4, not 3.
			wreq.ContentLength = aPostData.Length;

			Post( wreq, aPostData, out sResponseData );
		}

		public static void Post( WebRequest wreq, byte[] bPostData, out string sResponseData )
		{
			WebResponse wresp = null;
			Stream		streamResult = null;
			StreamReader	readerStream = null;
			sResponseData = string.Empty;

			try
			{
				string	sResult = string.Empty;

					// Post data
				Post( wreq, bPostData );

				wresp = wreq.GetResponse();
				streamResult = wresp.GetResponseStream();
				readerStream = new StreamReader( streamResult, Encoding.UTF8 );

				char[]	achBuffer = new char[256];
				int		iCount = readerStream.Read( achBuffer, 0, 256 );

				while( iCount > 0 )
				{
					String	sBuffer = new String( achBuffer, 0, iCount );
					sResult += sBuffer;

					iCount = readerStream.Read( achBuffer, 0, 256 );
				}

				sResponseData = sResult;
			}
			catch( Exception exError )
			{
				ErrorService.Log( exError );
				throw exError;
			}
			finally
			{
				if( readerStream != null )
					readerStream.Close();

				if( wresp != null )
					wresp.Close();
			}
		}

		public static void Post( WebRequest wreq, byte[] bPostData )
		{
			Stream streamPost = null;

			try
			{
				streamPost = wreq.GetRequestStream();

				// An empty body still opens and closes the request stream, so the request goes out
				// with no content.
				if( bPostData.Length > 0 )
				{
					streamPost.Write( bPostData, 0, bPostData.Length );
				}

				streamPost.Close();
			}
			catch( Exception exError )
			{
				ErrorService.Log( exError );
				throw exError;
			}
			finally
			{
				if( streamPost != null )
					streamPost.Close();
			}
		}

		public static void Post( Stream postStream, byte[] bPostData )
		{
			Post( postStream, bPostData, bPostData.Length );
		}

		/// <summary>
		/// Writes the first nCount bytes of bPostData to a stream that the caller owns and that
		/// stays open; an empty array writes nothing.
		/// </summary>
		public static void Post( Stream postStream, byte[] bPostData, int nCount )
		{
			try
			{
				if( bPostData.Length > 0 )
				{
					postStream.Write( bPostData, 0, nCount );
				}
			}
			catch( Exception exError )
			{
				ErrorService.Log( exError );
				throw exError;
			}
		}

	}
}
