/*
 * Holds one process-wide catalogue of page-print products parsed from PageProducts.xml in a local
 * data folder. Initialize sets the folder, seeds the cache from DefaultPageProducts.xml beside the
 * assembly when needed, and publishes a loader. DownloadProductUpdates writes a fresh copy to a
 * side file and parses it into a new loader, then swaps the static instance and replaces the
 * cached file. Instance lookups read the parsed spec list and the lists of IDs stored under each
 * category name.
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

namespace Obvivia.Reseller.SOLVATEC.PagePrint
{
	public class PagePrintProductLoader
	{
		#region static behavior
		// static object for singleton
		private static PagePrintProductLoader singleton = null;
		public static PagePrintProductLoader Current
		{
			get{ return singleton; }
		}

		/// <summary>
		/// Set only by Initialize; ProductOptionsFileName combines it with the fixed file name, so
		/// it must be set before any download.
		/// </summary>
		private static string sProductOptionsFolder = string.Empty;
		/// <summary>
		/// The load result is ignored, so a file that fails to parse leaves Current as a loader
		/// with an empty spec list and a null category dictionary.
		/// </summary>
		public static void Initialize( string LocalDataFolder )
		{
			sProductOptionsFolder = LocalDataFolder;
			
			// Ensure we have correct or default data
			string sProductOptionsFile = GetCachedProductFile();

			// Load project specifications from product file
			Console.WriteLine( "Loading print product options" );
			singleton = new PagePrintProductLoader();
			singleton.LoadPrintProducts( sProductOptionsFile );
		}

		/// <summary>
		/// The side file is deleted first so that the existence check below sees only this attempt.
		/// When the settings hold no scheme, host or path, or the server returns a non-zero status,
		/// nothing is written and the missing-file exception is thrown.
		/// </summary>
		public static void DownloadProductUpdates()
		{
			string sExistingStyleFile = ProductOptionsFileName;
			string sFolder = System.IO.Path.GetDirectoryName( sExistingStyleFile );
			string sNewStyleFile = Path.Combine( sFolder, "PageProducts_new.xml" );
			FileSupport.SafeKill( sNewStyleFile );
			DownloadPrintProductOptions( sNewStyleFile );
			if( !File.Exists( sNewStyleFile ) )
				throw new Exception( string.Format( "Cannot find new style file {0}", sNewStyleFile ));

			// Load project specifications from product file
			Console.WriteLine( "Loading project styles" );
			// The new file is loaded before it is published or overwrites the cache; a file that
			// fails to load throws here and leaves both as they were.
			PagePrintProductLoader loaderNew = new PagePrintProductLoader();
			if( !loaderNew.LoadPrintProducts( sNewStyleFile ))
				throw new Exception( string.Format( "Cannot load new style file {0}", sNewStyleFile ));
			singleton = loaderNew;

			// Copy the new product styles
			FileSupport.SafeKill( ProductOptionsFileName );
			// The cached file is replaced by deleting and copying; the side file stays until the
			// next update removes it.
			File.Copy( sNewStyleFile, ProductOptionsFileName );
			FileSupport.GrantFullControlToUsers( ProductOptionsFileName );
		}
		#endregion

		#region internals
		/// <summary>
		/// Seeds the data folder on first use from the shipped default; an existing cached file is
		/// left alone.
		/// </summary>
		private static string GetCachedProductFile()
		{
			string sCachedProductFile = PagePrintProductLoader.ProductOptionsFileName;
			if( !File.Exists( sCachedProductFile ))
			{
				Assembly assm = Assembly.GetExecutingAssembly();
				string sExecFolder = System.IO.Path.GetDirectoryName( assm.Location );
				string sOriginalFile = Path.Combine( sExecFolder, "DefaultPageProducts.xml" );
				File.Copy( sOriginalFile, sCachedProductFile );
				FileSupport.GrantFullControlToUsers( sCachedProductFile );
			}
			return sCachedProductFile;
		}

		private static string ProductOptionsFileName
		{
			get { return Path.Combine( sProductOptionsFolder, "PageProducts.xml" ); }
		}
		
		/// <summary>
		/// Unlike the book download, this method can return early without writing anything. In file
		/// mode the document is always opened through WebClient from the URI built from the
		/// settings, so a file scheme is read that way too. The document is parsed and saved again,
		/// so only well-formed XML reaches sLocalFile.
		/// </summary>
		private static void DownloadPrintProductOptions( string sLocalFile )
		{
			string sResponse = string.Empty;
			
			string sScheme = PhotoCenterSettings.Current.GetProductsScheme;
			string sHost = PhotoCenterSettings.Current.GetProductsHost;
			int nPort = PhotoCenterSettings.Current.GetProductsPort;
			string sPath = PhotoCenterSettings.Current.GetProductsPath;
			
			// Ensure we have some valid settings
			if( string.IsNullOrEmpty(sScheme ) && string.IsNullOrEmpty( sHost ) && string.IsNullOrEmpty( sPath ))
				return;
			
			if( PhotoCenterSettings.Current.GetProductsFromFile )
			{
				UriBuilder bldr = new UriBuilder( sScheme, sHost, nPort, sPath );
				WebClient web = new WebClient();
				Stream xmlFile = web.OpenRead( bldr.Uri.ToString() );
				XmlDocument xmlProducts = new XmlDocument();
				// Without a resolver, no external DTD or entity is fetched during parsing.
				xmlProducts.XmlResolver = null;
				xmlProducts.Load( xmlFile );
				xmlFile.Close();
				xmlProducts.Save( sLocalFile );
				FileSupport.GrantFullControlToUsers( sLocalFile );
			}
			else
			{
				UriBuilder bldr = new UriBuilder( sScheme, sHost, nPort, sPath );
				List<KeyValuePair> pairs = new List<KeyValuePair>();
				pairs.Add( new KeyValuePair( "Cmd", "UpdatePagev4" ));
				// Same request shape as the book download; only the command value differs.
				pairs.Add( new KeyValuePair( "LastUpdated", "1970-01-01 00:00:01" ));
				HttpSupport.Post( bldr.Uri.ToString(), pairs, out sResponse );

				// Write out the product options data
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
					// Get the orders contained within
					XmlElement xmlData = (XmlElement)xmlRoot.SelectSingleNode( "Data" );
					// Only Data's inner markup is written, so its child element becomes the
					// document root that LoadPrintProducts reads later.
					if( xmlData == null )
						throw new Exception( "Product data not received from PhotoCenter" );
	
					// Should be perfect - copy the product options over the existing file
					File.WriteAllText( sLocalFile, xmlData.InnerXml, Encoding.UTF8 );
					FileSupport.GrantFullControlToUsers( sLocalFile );
				}
				else
				{
					// A non-zero status is only shown as a message; with no file written,
					// DownloadProductUpdates then throws.
					ErrorService.Message( status.Message );
				}
			}

		}
		#endregion

		#region non-static behavior

		public PagePrintProductLoader( )
		{
			// An empty list lets GetPagePrintProducts answer before any Projects element is
			// loaded; categories stay null until LoadCategories runs.
			listProjectSpecs = new List<ProjectSpec>();
		}

		List<ProjectSpec> listProjectSpecs = null;
		Dictionary<string,List<string>> listCategoryLists = null;

		// Get the complete list of the products
		public ProjectSpec[] GetPagePrintProducts( )
		{
			// Returns a new array on each call, so callers cannot change the loader's list through
			// it.
			return listProjectSpecs.ToArray();
		}

		// Get the ordered list of category names
		public string[] GetCategoryNames()
		{
			try
			{
				List<string> listCategories = new List<string>();
				// With no Categories element loaded, the dictionary is null; the exception is
				// logged and an empty array is returned.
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
				// Unknown names give an empty array; listed IDs come back even when no spec
				// carries them.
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
						// IDs without a matching spec are dropped, so this can return fewer
						// entries than GetCategoryProjectIDs.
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
		/// When IDs repeat, the first match in file order wins.
		/// </summary>
		ProjectSpec FindProjectSpec( string sID )
		{
			if( listProjectSpecs == null )
				return null;
			foreach( ProjectSpec prod in listProjectSpecs )
			{
				if( prod.ID == sID )
					return prod;
			}
			return null;
		}

		/// <summary>
		/// Returns true even without a Projects element, leaving the lists as they were; Categories
		/// is read only when Projects exists. Errors are shown to the user and return false, which
		/// makes DownloadProductUpdates throw.
		/// </summary>
		bool LoadPrintProducts( string sProductFile )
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
				// Specs the factory cannot build come back null and are skipped.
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
				// A repeated category Name makes Add throw and the load fail, after the spec list
				// has already been replaced.
				listCategoryLists.Add( sCategoryName, listIDs );
			}
		}
		#endregion
	}

}
