/*
 * Holds the endpoints of a photo print service as one process-wide instance. There are four
 * groups, GetProducts, Login, Upload and View, each with a scheme, host, port and path, plus an
 * upload block size, an uploader code and two page URLs. Initialize builds the instance: the
 * constructor first applies built-in defaults for every group, then LoadFromXml overrides each
 * group whose element is present. Save writes the values back in the element layout that
 * LoadFromXml reads. Current stays null until Initialize runs, and a later call replaces the
 * instance.
 */
using System;
using System.Web;
using System.Xml;
using System.Globalization;

namespace Obvivia.Reseller.SOLVATEC.PagePrint
{
	public class PhotoCenterSettings
	{
		/// <summary>
		/// Assigned only by Initialize and read through Current.
		/// </summary>
		static	PhotoCenterSettings	singleton = null;
		
		private	string				sGetProductsScheme;
		private	int					iGetProductsPort;
		private	string				sGetProductsHost;
		private	string				sGetProductsPath;
		private bool				bGetProductsFromFile;

		private	string				sLoginScheme;
		private	int					iLoginPort;
		private	string				sLoginHost;
		private	string				sLoginPath;

		private	string				sUploadScheme;
		private	int					iUploadPort;
		private	string				sUploadHost;
		private	string				sUploadPath;
		private string				sUploaderCode;

		private string				sViewScheme;
		private int					iViewPort;
		private string				sViewHost;
		private	string				sViewPath;

		/// <summary>
		/// Upload block size, 20480 unless the Upload element gives a blocksize; exposed through
		/// BlockSize.
		/// </summary>
		private int					iBlockSize;

		private	string				sMainURL;
		private	string				sJoinURL;

		private PhotoCenterSettings( XmlDocument SettingsXml )
		{
			// Defaults come first, so a group missing from the XML keeps usable values; each Read
			// call in LoadFromXml passes the same value as the matching default here.
			SetGetProductsDefaults();
			SetLoginDefaults();
			SetUploadDefaults();
			SetViewDefaults();

			sMainURL = "http://www.valvono.com";
			sJoinURL = "http://www.valvono.com";

			// A document with no root element leaves all defaults in place.
			XmlElement		xmlPhotoCenter = SettingsXml.DocumentElement;

			if( xmlPhotoCenter != null )
			{
				LoadFromXml( xmlPhotoCenter );
			}
		}

		/// <summary>
		/// Returns null until Initialize has been called.
		/// </summary>
		public static PhotoCenterSettings Current
		{
			get
			{
				return singleton;
			}
		}

		/// <summary>
		/// Each call builds a fresh instance from SettingsXml and replaces the previous one; code
		/// already holding the old instance keeps using it.
		/// </summary>
		public static void Initialize( XmlDocument SettingsXml )
		{
			singleton = new PhotoCenterSettings( SettingsXml );
		}

		public string GetProductsScheme
		{
			get
			{
				return sGetProductsScheme;
			}
		}

		public int GetProductsPort
		{
			get
			{
				return iGetProductsPort;
			}
		}

		public string GetProductsHost
		{
			get
			{
				return sGetProductsHost;
			}
		}

		public string GetProductsPath
		{
			get
			{
				return sGetProductsPath;
			}
		}

		public bool GetProductsFromFile
		{
			get
			{
				return bGetProductsFromFile;
			}
		}

		public string LoginScheme
		{
			get
			{
				return sLoginScheme;
			}
		}

		public int LoginPort
		{
			get
			{
				return iLoginPort;
			}
		}

		public string LoginHost
		{
			get
			{
				return sLoginHost;
			}
		}

		public string LoginPath
		{
			get
			{
				return sLoginPath;
			}
		}

		public string UploadScheme
		{
			get
			{
				return sUploadScheme;
			}
		}

		public int UploadPort
		{
			get
			{
				return iUploadPort;
			}
		}

		public string UploadHost
		{
			get
			{
				return sUploadHost;
			}
		}

		public string UploadPath
		{
			get
			{
				return sUploadPath;
			}
		}
		
		public string UploaderCode
		{
			get
			{
				return sUploaderCode;
			}
		}

		public int BlockSize
		{
			get
			{
				return iBlockSize;
			}
		}

		public string ViewScheme
		{
			get
			{
				return sViewScheme;
			}
		}

		public int ViewPort
		{
			get
			{
				return iViewPort;
			}
		}

		public string ViewHost
		{
			get
			{
				return sViewHost;
			}
		}

		public string ViewPath
		{
			get
			{
				return sViewPath;
			}
		}

		public string MainURL
		{
			get
			{
				return sMainURL;
			}
		}

		public string JoinURL
		{
			get
			{
				return sJoinURL;
			}
		}

		#region Xml Load and Save

		/// <summary>
		/// Each group is looked up as a child element by name, and Main and Join take the element's
		/// text. Any exception is passed to ErrorService.Log and swallowed, so a group that fails
		/// part way keeps the values read before the failure and whatever its remaining fields
		/// already held.
		/// </summary>
		internal void LoadFromXml( XmlElement xmlPhotoCenter )
		{
			try
			{
				if( xmlPhotoCenter != null )
				{
					XmlElement		xmlGetProducts = (XmlElement) xmlPhotoCenter.SelectSingleNode( "GetProducts" );

					if( xmlGetProducts != null )
					{
						sGetProductsScheme = XmlSupport.Read( xmlGetProducts, "urlscheme", "http" );
						iGetProductsPort = XmlSupport.Read( xmlGetProducts, "port", 80 );
						sGetProductsHost = XmlSupport.Read( xmlGetProducts, "host", "www.obvivia.com" );
						sGetProductsPath = XmlSupport.Read( xmlGetProducts, "path", "storybookapi/" );
						bGetProductsFromFile = XmlSupport.Read( xmlGetProducts, "downloadfile", false );
					}

					XmlElement		xmlLogin = (XmlElement) xmlPhotoCenter.SelectSingleNode( "Login" );

					if( xmlLogin != null )
					{
						sLoginScheme = XmlSupport.Read( xmlLogin, "urlscheme", "https" );
						iLoginPort = XmlSupport.Read( xmlLogin, "port", 443 );
						sLoginHost = XmlSupport.Read( xmlLogin, "host", "www.obvivia.com" );
						sLoginPath = XmlSupport.Read( xmlLogin, "path", "/upload/login.php" );
					}

					XmlElement		xmlUpload = (XmlElement) xmlPhotoCenter.SelectSingleNode( "Upload" );

					if( xmlUpload != null )
					{
						sUploadScheme = XmlSupport.Read( xmlUpload, "urlscheme", "http" );
						iUploadPort = XmlSupport.Read( xmlUpload, "port", 80 );
						sUploadHost = XmlSupport.Read( xmlUpload, "host", "www.obvivia.com" );
						sUploadPath = XmlSupport.Read( xmlUpload, "path", "/is/UploadManager.psp" );
						sUploaderCode = XmlSupport.Read( xmlUpload, "uploader", "arc" );
						iBlockSize = XmlSupport.Read( xmlUpload, "blocksize", 20480 );
					}

					XmlElement		xmlView = (XmlElement) xmlPhotoCenter.SelectSingleNode( "View" );

					if( xmlView != null )
					{
						sViewScheme = XmlSupport.Read( xmlView, "urlscheme", "https" );
						iViewPort = XmlSupport.Read( xmlView, "port", 443 );
						sViewHost = XmlSupport.Read( xmlView, "host", "www.obvivia.com" );
						sViewPath = XmlSupport.Read( xmlView, "path", "/upload/login.php" );
					}

					// Common

					XmlElement		xmlMain = (XmlElement) xmlPhotoCenter.SelectSingleNode( "Main" );

					if( xmlMain != null )
					{
						sMainURL = XmlSupport.ReadText( xmlMain );
					}

					XmlElement		xmlJoin = (XmlElement) xmlPhotoCenter.SelectSingleNode( "Join" );

					if( xmlJoin != null )
					{
						sJoinURL = XmlSupport.ReadText( xmlJoin );
					}
				}
			}
			catch( Exception exError )
			{
				ErrorService.Log( exError );
			}
		}

		/// <summary>
		/// Appends GetProducts, Login, Upload and View elements with their values as attributes,
		/// then Main and Join with text; existing children of xmlThis stay, so each call adds
		/// another set.
		/// </summary>
		public void Save( System.Xml.XmlElement xmlThis )
		{
			XmlElement		xmlGetProducts = xmlThis.OwnerDocument.CreateElement( "GetProducts" );
			xmlGetProducts.SetAttribute( "urlscheme", sGetProductsScheme );
			xmlGetProducts.SetAttribute( "port", iGetProductsPort.ToString() );
			xmlGetProducts.SetAttribute( "host", sGetProductsHost );
			xmlGetProducts.SetAttribute( "path", sGetProductsPath );
			// bool.ToString writes "True" or "False".
			xmlGetProducts.SetAttribute( "downloadfile", bGetProductsFromFile.ToString() );

			xmlThis.AppendChild( xmlGetProducts );

			XmlElement		xmlLogin = xmlThis.OwnerDocument.CreateElement( "Login" );
			xmlLogin.SetAttribute( "urlscheme", sLoginScheme );
			xmlLogin.SetAttribute( "port", iLoginPort.ToString() );
			xmlLogin.SetAttribute( "host", sLoginHost );
			xmlLogin.SetAttribute( "path", sLoginPath );

			xmlThis.AppendChild( xmlLogin );

			XmlElement		xmlUpload = xmlThis.OwnerDocument.CreateElement( "Upload" );
			xmlUpload.SetAttribute( "urlscheme", sUploadScheme );
			xmlUpload.SetAttribute( "port", iUploadPort.ToString() );
			xmlUpload.SetAttribute( "host", sUploadHost );
			xmlUpload.SetAttribute( "path", sUploadPath );
			xmlUpload.SetAttribute( "uploader", sUploaderCode );
			xmlUpload.SetAttribute( "blocksize", iBlockSize.ToString() );

			xmlThis.AppendChild( xmlUpload );

			XmlElement		xmlView = xmlThis.OwnerDocument.CreateElement( "View" );
			xmlView.SetAttribute( "urlscheme", sViewScheme );
			xmlView.SetAttribute( "port", iViewPort.ToString() );
			xmlView.SetAttribute( "host", sViewHost );
			xmlView.SetAttribute( "path", sViewPath );

			xmlThis.AppendChild( xmlView );

			// Common

			XmlElement		xmlMain = xmlThis.OwnerDocument.CreateElement( "Main" );
			XmlSupport.WriteText( xmlMain, sMainURL );

			xmlThis.AppendChild( xmlMain );

			XmlElement		xmlJoin = xmlThis.OwnerDocument.CreateElement( "Join" );
			XmlSupport.WriteText( xmlJoin, sJoinURL );

			xmlThis.AppendChild( xmlJoin );
		}

		#endregion

		private void SetGetProductsDefaults()
		{
			sGetProductsScheme = "http";
			iGetProductsPort = 80;
			sGetProductsHost = "www.obvivia.com";
			sGetProductsPath = "storybookapi/";
			bGetProductsFromFile = false;
		}

		private void SetLoginDefaults()
		{
			sLoginScheme = "https";
			iLoginPort = 443;
			sLoginHost = "www.obvivia.com";
			sLoginPath = "/upload/login.php";
		}

		private void SetUploadDefaults()
		{
			sUploadScheme = "http";
			iUploadPort = 80;
			sUploadHost = "www.obvivia.com";
			sUploadPath = "/is/UploadManager.psp";
			sUploaderCode = "arc";
			iBlockSize = 20480;
		}

		private void SetViewDefaults()
		{
			sViewScheme = "https";
			iViewPort = 443;
			sViewHost = "www.obvivia.com";
			sViewPath = "/upload/login.php";
		}

		/// <summary>
		/// True only when the current region's three-letter ISO code is "USA"; it depends on the
		/// process's regional settings, not on the loaded XML.
		/// </summary>
		public static bool AllowPhotoCenter
		{
			get
			{
				return System.Globalization.RegionInfo.CurrentRegion.ThreeLetterISORegionName == "USA";
			}
		}
	}
}
