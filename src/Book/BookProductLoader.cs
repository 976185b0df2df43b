/*
 * Keeps one process-wide catalogue of book products read from an XML file in a local data folder,
 * and can replace it with a newly fetched copy. Initialize must run first. It sets the folder,
 * seeds the cached file from a default shipped beside the assembly when none exists, and publishes
 * a loader built from that file. DownloadProductUpdates fetches into a side file and parses it
 * into a new loader, and only then swaps the static instance and overwrites the cached file.
 * Instance methods answer lookups from two structures filled by the parse: specs in file order,
 * and category names mapped to lists of project IDs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Net;
using System.Reflection;

using Obvivia.Interfaces.OrderProvider;
using Obvivia.Interfaces.ErrorLog;

namespace Obvivia.Reseller.SOLVATEC.Book
{
	using PhotoCenterSettings = Obvivia.Reseller.SOLVATEC.PagePrint.PhotoCenterSettings;

	public class BookProductLoader
	{
		#region static behavior
		// static object for singleton
		private static BookProductLoader singleton = null;
		/// <summary>
		/// Null until Initialize or a successful DownloadProductUpdates has run; callers get
		/// whichever loader was assigned last.
		/// </summary>
		public static BookProductLoader Current
		{
			get{ return singleton; }
		}

		/// <summary>
		/// Set by Initialize and read by StyleFileName, so the cached file and the side file both
		/// live under the folder given there; it is empty before Initialize.
		/// </summary>
		private static string sFolder = string.Empty;
		/// <summary>
		/// The result of LoadBookProducts is not checked here. If the cached file fails to parse,
		/// Current still holds a loader whose spec list is the empty one the constructor made and
		/// whose category dictionary is null.
		/// </summary>
		public static void Initialize( string LocalDataFolder )
		{
			sFolder = LocalDataFolder;
			
			// Ensure we have correct or default data
			string sProductFile = GetCachedProductFile();

			// Load project specifications from product file
			Console.WriteLine( "Loading book product information" );
			singleton = new BookProductLoader();
			singleton.LoadBookProducts( sProductFile );
		}

		/// <summary>
		/// Requires Initialize first, since the side-file path is derived from StyleFileName. Any
		/// stale side file is removed before the download so that the existence check below
		/// reflects only this attempt; a server reply with a non-zero status writes nothing and
		/// ends in that exception.
		/// </summary>
		public static void DownloadProductUpdates()
		{
			string sExistingStyleFile = StyleFileName;
			string sFolder = System.IO.Path.GetDirectoryName( sExistingStyleFile );
			string sNewStyleFile = Path.Combine( sFolder, "BookProducts_new.xml" );
			FileSupport.SafeKill( sNewStyleFile );
			DownloadBookProducts( sNewStyleFile );
			if( !File.Exists( sNewStyleFile ) )
				throw new Exception( string.Format( "Cannot find new style file {0}", sNewStyleFile ));

			// Load project specifications from product file
			Console.WriteLine( "Loading book products" );
			// A file that fails to load throws here, before it is published or overwrites the cache.
			BookProductLoader loaderNew = new BookProductLoader();
			if( !loaderNew.LoadBookProducts( sNewStyleFile ))
				throw new Exception( string.Format( "Cannot load new style file {0}", sNewStyleFile ));
			singleton = loaderNew;

			// Copy the new product styles
			FileSupport.SafeKill( StyleFileName );
			// The cached file is deleted and copied again rather than overwritten in place, and
			// the side file stays on disk until the next update deletes it.
			File.Copy( sNewStyleFile, StyleFileName );
			FileSupport.GrantFullControlToUsers( StyleFileName );
		}
		#endregion

		#region internals
		/// <summary>
		/// Runs on first use of a data folder: the shipped DefaultBookProducts.xml next to the
		/// executing assembly is copied in, and later runs and downloads work on that cached copy.
		/// An existing cached file is never replaced here.
		/// </summary>
		private static string GetCachedProductFile()
		{
			string sCachedProductFile = StyleFileName;
			if( !File.Exists( sCachedProductFile ))
			{
				Assembly assm = Assembly.GetExecutingAssembly();
				string sExecFolder = System.IO.Path.GetDirectoryName( assm.Location );
				string sOriginalFile = Path.Combine( sExecFolder, "DefaultBookProducts.xml" );
				File.Copy( sOriginalFile, sCachedProductFile );
				FileSupport.GrantFullControlToUsers( sCachedProductFile );
			}
			return sCachedProductFile;
		}

		private static string StyleFileName
		{
			get { return Path.Combine( sFolder, "BookProducts.xml" ); }
		}
		
		/// <summary>
		/// The settings object picks one of two sources. In file mode the document is read and then
		/// saved again, so only well-formed XML reaches sLocalFile. In API mode a form post carries
		/// the command and a fixed LastUpdated value. The reply's root must have a Status child
		/// and, on code 0, a Data child.
		/// </summary>
		private static void DownloadBookProducts( string sLocalFile )
		{
			Console.WriteLine( "Preparing to download book products" );
			string sResponse = string.Empty;
			
			string sScheme = PhotoCenterSettings.Current.GetProductsScheme;
			string sHost = PhotoCenterSettings.Current.GetProductsHost;
			int nPort = PhotoCenterSettings.Current.GetProductsPort;
			string sPath = PhotoCenterSettings.Current.GetProductsPath;
			
			if( PhotoCenterSettings.Current.GetProductsFromFile )
			{
				// Grab from file
				Stream xmlFile = null;
				// ToLower makes the scheme check case-insensitive; for a file scheme the path
				// setting is opened directly, and host and port are not used.
				if( sScheme.ToLower() == "file" )
				{
					xmlFile = new FileStream( sPath, FileMode.Open );
				}
				else
				{
					UriBuilder bldr = new UriBuilder( sScheme, sHost, nPort, sPath );
					WebClient web = new WebClient();
					xmlFile = web.OpenRead( bldr.Uri.ToString() );
				}
				XmlDocument xmlProducts = new XmlDocument();
				// With no resolver, external DTDs and entities are not fetched while parsing.
				xmlProducts.XmlResolver = null;
				xmlProducts.Load( xmlFile );
				xmlFile.Close();
				xmlProducts.Save( sLocalFile );
				FileSupport.GrantFullControlToUsers( sLocalFile );
			}
			else
			{
				// Grab from API
				UriBuilder bldr = new UriBuilder( sScheme, sHost, nPort, sPath );
				
				List<KeyValuePair> pairs = new List<KeyValuePair>();
				pairs.Add( new KeyValuePair( "Cmd", "UpdateBookv4" ));
				pairs.Add( new KeyValuePair( "LastUpdated", "1970-01-01 00:00:01" ));
				HttpSupport.Post( bldr.Uri.ToString(), pairs, out sResponse );
	
				// Write out the product data
				Console.WriteLine( "Response data received" );
				XmlDocument xmlResponse = new XmlDocument();
				xmlResponse.XmlResolver = null;
				xmlResponse.LoadXml( sResponse );
				XmlElement xmlRoot = xmlResponse.DocumentElement;
	
				// Read the status
				XmlElement xmlStatus = (XmlElement)xmlRoot.SelectSingleNode( "Status" );
				if( xmlStatus == null )
					throw new Exception( "Status information not received from PhotoCenter" );
				StatusResponse status = new StatusResponse( xmlStatus );
				
				if( status.Code == 0 )
				{
					// Get the data
					XmlElement xmlData = (XmlElement)xmlRoot.SelectSingleNode( "Data" );
					if( xmlData == null )
						throw new Exception( "Product data not received from PhotoCenter" );
	
					// Should be perfect - copy the data over the existing file
					File.WriteAllText( sLocalFile, xmlData.InnerXml, Encoding.UTF8 );
					FileSupport.GrantFullControlToUsers( sLocalFile );
				}
				else
				{
					// A non-zero status is only reported as a message. No file is written, so
					// DownloadProductUpdates then throws its missing-file exception.
					ErrorService.Message( status.Message );
				}
			}
		}

		#endregion

		#region non-static behavior

		public BookProductLoader( )
		{
			// Starting with an empty spec list lets GetBookProducts work on a loader whose file
			// had no Projects element; the category dictionary stays null until LoadCategories
			// runs.
			listProjectSpecs = new List<ProjectSpec>();
		}

		List<ProjectSpec> listProjectSpecs = null;
		Dictionary<string,List<string>> listCategoryLists = null;

		// Get the ordered list of category names
		public string[] GetCategoryNames()
		{
			try
			{
				List<string> listCategories = new List<string>();
				// If no Categories element was loaded, the dictionary is null; the exception that
				// follows is logged and an empty array is returned.
				foreach( string sCategoryName in listCategoryLists.Keys )
					listCategories.Add( sCategoryName );
				return listCategories.ToArray();
			}
			catch( Exception ex )
			{
				ErrorService.Log( ex );
				return new string[0];
			}
		}

		// Get the list of project IDs that are part of the specified category, in display order
		public string[] GetCategoryProjectIDs( string CategoryName )
		{
			try
			{
				List<string> listProductIDs = new List<string>();
				// An unknown name yields an empty array. IDs come back as listed, including IDs
				// that have no matching spec.
				if( listCategoryLists.ContainsKey( CategoryName ))
				{
					List<string> listIDs = listCategoryLists[CategoryName];
					foreach( string sID in listIDs )
						listProductIDs.Add( sID );
				}
				return listProductIDs.ToArray();
			}
			catch( Exception ex )
			{
				ErrorService.Log( ex );
				return new string[0];
			}
		}

		// Get the list of projects that are part of the specified category, in display order
		public ProjectSpec[] GetCategoryProjects( string CategoryName )
		{
			try
			{
				List<ProjectSpec> listProducts = new List<ProjectSpec>();
				if( listCategoryLists.ContainsKey( CategoryName ))
				{
					List<string> listIDs = listCategoryLists[CategoryName];
					foreach( string sID in listIDs )
					{
						// IDs with no spec of that ID are skipped, so this array can be shorter
						// than the one from GetCategoryProjectIDs.
						ProjectSpec prod = FindProjectSpec( sID );
						if( prod != null )
							listProducts.Add( prod );
					}
				}
				return listProducts.ToArray();
			}
			catch( Exception ex )
			{
				ErrorService.Log( ex );
				return new ProjectSpec[0];
			}
		}

		/// <summary>
		/// Linear scan in file order; when two specs share an ID, the first one loaded wins.
		/// </summary>
		ProjectSpec FindProjectSpec( string sID )
		{
			if( listProjectSpecs == null )
				return null;
			foreach( ProjectSpec spec in listProjectSpecs )
			{
				if( spec.ID == sID )
					return spec;
			}
			return null;
		}

		public ProjectSpec[] GetBookProducts( )
		{
			return listProjectSpecs.ToArray();
		}

		/// <summary>
		/// Returns true also when the root has no Projects element, which leaves the lists
		/// untouched; Categories is read only when Projects is present. Any parse or build error is
		/// shown to the user and gives false, which DownloadProductUpdates turns into an exception.
		/// A failure inside LoadCategories happens after LoadProjects has already replaced the spec
		/// list.
		/// </summary>
		bool LoadBookProducts( string sProductFile )
		{
			try
			{
				// Read data and create lists
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.XmlResolver = null;
				xmlDocument.Load( sProductFile );
				XmlElement xmlRoot = xmlDocument.DocumentElement;
				XmlNode xmlNodeProjects = xmlRoot.SelectSingleNode( "Projects" );
				if( xmlNodeProjects is XmlElement )
				{
					LoadProjects( (XmlElement)xmlNodeProjects );
					XmlNode xmlNodeCategories = xmlRoot.SelectSingleNode( "Categories" );
					if( xmlNodeCategories is XmlElement )
						LoadCategories( (XmlElement)xmlNodeCategories );
				}
				return true;
			}
			catch( Exception ex )
			{
				ErrorService.Show( ex );
				return false;
			}
		}

		void LoadProjects( XmlElement xmlRoot )
		{
			listProjectSpecs = new List<ProjectSpec>();
			foreach( XmlElement xmlSpec in xmlRoot.SelectNodes( "ProjectSpec" ))
			{
				// Elements for which the factory returns null are dropped without a message.
				ProjectSpec spec = ProjectSpecFactory.CreateFromXml( xmlSpec );
				if( spec != null )
					listProjectSpecs.Add( spec );
			}
		}
		
		void LoadCategories( XmlElement xmlRoot )
		{
			listCategoryLists = new Dictionary<string, List<string>>();
			foreach( XmlElement xmlCategory in xmlRoot.SelectNodes( "Category" ))
			{
				string sCategoryName = xmlCategory.GetAttribute( "Name" );
				List<string> listIDs = new List<string>();
				foreach( XmlElement xmlID in xmlCategory.SelectNodes( "ProjectID" ))
				{
					string sID = XmlSupport.ReadText( xmlID );
					listIDs.Add( sID );
				}
				// Dictionary.Add throws on a repeated Name, which makes the whole load return
				// false; a missing Name attribute gives an empty-string key.
				listCategoryLists.Add( sCategoryName, listIDs );
			}
		}
		#endregion
	}
}
