using System;
using System.IO;
using System.Xml;

namespace Obvivia.Reseller.SOLVATEC
{
	/// <summary>
	/// The user's own settings, kept in a small XML file in the user's application data folder.
	/// Current is read from that file on first use, and Save writes Current back to it.
	/// </summary>
	public class UserSettings
	{
		#region static behavior
		private static UserSettings singleton = null;
		public static UserSettings Current
		{
			get
			{
				if( singleton == null )
					singleton = new UserSettings();
				return singleton;
			}
		}

		public static void Save()
		{
			try
			{
				XmlDocument xmlDocument = new XmlDocument();
				XmlElement xmlRoot = xmlDocument.CreateElement( "UserSettings" );
				XmlSupport.WriteText( xmlRoot, "Username", Current.Username );
				XmlSupport.WriteText( xmlRoot, "Password", Current.Password );
				XmlSupport.WriteText( xmlRoot, "RememberLogin", Current.RememberLogin.ToString() );
				xmlDocument.AppendChild( xmlRoot );

				Directory.CreateDirectory( Path.GetDirectoryName( SettingsFileName ));
				xmlDocument.Save( SettingsFileName );
			}
			catch( Exception ex )
			{
				ErrorService.Log( ex );
			}
		}

		private static string SettingsFileName
		{
			get
			{
				string sFolder = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), "ElviLia" );
				return Path.Combine( sFolder, "UserSettings.xml" );
			}
		}
		#endregion

		#region non-static behavior
		private string sUsername = string.Empty;
		private string sPassword = string.Empty;
		private bool bRememberLogin = false;

		internal UserSettings()
		{
			try
			{
				if( File.Exists( SettingsFileName ))
				{
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.Load( SettingsFileName );
					XmlElement xmlRoot = xmlDocument.DocumentElement;
					sUsername = XmlSupport.ReadText( xmlRoot, "Username" );
					sPassword = XmlSupport.ReadText( xmlRoot, "Password" );
					bRememberLogin = XmlSupport.ReadText( xmlRoot, "RememberLogin", false );
				}
			}
			catch( Exception ex )
			{
				ErrorService.Log( ex );
			}
		}

		public string Username
		{
			get { return sUsername; }
			set { sUsername = value; }
		}

		/// <summary>
		/// Stored as the caller gives it; the order forms encrypt it first.
		/// </summary>
		public string Password
		{
			get { return sPassword; }
			set { sPassword = value; }
		}

		public bool RememberLogin
		{
			get { return bRememberLogin; }
			set { bRememberLogin = value; }
		}
		#endregion
	}
}
