/*
 * Holds two product list URLs as one process-wide instance built by Initialize from a settings
 * document. Each URL stays empty unless its element is present under the root. Current is null
 * until Initialize runs, and each call replaces the instance.
 */
using System;
using System.Xml;

namespace Obvivia.Reseller.SOLVATEC
{
	public class PhotoCenterSettings
	{
		static	PhotoCenterSettings	singleton = null;
		private	string				sBookProductsURL = string.Empty;
		private	string				sPageProductsURL = string.Empty;

		private PhotoCenterSettings( XmlDocument SettingsXml )
		{
			XmlElement		xmlPhotosPrinting = SettingsXml.DocumentElement;

			if( xmlPhotosPrinting != null )
			{
				LoadFromXml( xmlPhotosPrinting );
			}
		}

		public static PhotoCenterSettings Current
		{
			get
			{
				return singleton;
			}
		}

		public static void Initialize( XmlDocument SettingsXml )
		{
			singleton = new PhotoCenterSettings( SettingsXml );
		}

		public string BookProductsURL
		{
			get
			{
				return sBookProductsURL;
			}
		}

		public string PageProductsURL
		{
			get
			{
				return sPageProductsURL;
			}
		}

		#region Xml Load and Save

		internal void LoadFromXml( XmlElement xmlPhotoCenter )
		{
			try
			{
				if( xmlPhotoCenter != null )
				{
					XmlNode		xmlBookProductsURL = xmlPhotoCenter.SelectSingleNode( "BookProductsURL" );
					XmlNode		xmlPageProductsURL = xmlPhotoCenter.SelectSingleNode( "PageProductsURL" );

					// A missing node is null, which is not an XmlElement, so the URL stays empty.
					if( xmlBookProductsURL is XmlElement )
						sBookProductsURL = XmlSupport.ReadText( (XmlElement)xmlBookProductsURL );

					if( xmlPageProductsURL is XmlElement )
						sPageProductsURL = XmlSupport.ReadText( (XmlElement)xmlPageProductsURL );
				}
			}
			catch( Exception exError )
			{
				// Errors are logged and swallowed, leaving any URL not yet read empty.
				ErrorService.Log( exError );
			}
		}

		#endregion
	}
}
