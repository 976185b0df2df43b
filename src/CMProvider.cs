/*
 * Presents two child providers, one for books and one for page prints, to the host as a single
 * order provider. Initialize reads optional settings from ProviderSettings.xml beside the
 * assembly, creates both children, and hands each a subfolder of the host's data folder named
 * after this provider. Catalogue queries ask both children and place book results before page
 * results. Ordering takes two steps: PrepareOrder picks the child that owns the requested build ID
 * and remembers it in objCurrentProvider, and Order then forwards to that child. Order must
 * therefore follow a PrepareOrder that found a child.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

using Obvivia.Interfaces.OrderProvider;
using Obvivia.Interfaces.ErrorLog;
using Obvivia.Reseller.SOLVATEC.Book;

namespace Obvivia.Reseller.SOLVATEC
{
	/// <summary>
	/// The attribute gives the host the menu icon defined by OrderProviderImage below.
	/// </summary>
	[OrderProviderImage]
	[System.ComponentModel.Description( "selvoLia | Send your project to selvoLia for printing and have it mailed back to you." )]
	public class CMProvider : ProductProvider
	{
		string sLocalDataFolder = string.Empty;

		/// <summary>
		/// Stored only for the host's settings get and set; no other member here reads it.
		/// </summary>
		XmlElement xmlSettings = null;
		/// <summary>
		/// Becomes true once Initialize has run both child initializations, even if one of them
		/// failed; after that, Initialize throws if it is called again.
		/// </summary>
		bool bInitialized = false;
		
		/// <summary>
		/// Rebuilt from the children on each GetProjectSpecs or GetProject call, keyed by project
		/// ID.
		/// </summary>
		Dictionary<string,ProjectSpec> listBookProducts = null;
		Dictionary<string,ProjectSpec> listPageProducts = null;
		Exception exLast = null;

		Obvivia.Reseller.SOLVATEC.Book.BookProductProvider objBookProvider = null;
		Obvivia.Reseller.SOLVATEC.PagePrint.PageProductProvider objPageProvider = null;
		
		/// <summary>
		/// The child chosen by the last PrepareOrder; null before any call, and null after a call
		/// whose build ID neither child holds.
		/// </summary>
		InternalProvider objCurrentProvider = null;
		
		#region implement ProductProvider
		public override string ID
		{
			get { return "SELVOLIA_001"; } 
		}

		public override string Name
		{
			get { return "selvoLia"; }
		}

		public override string GroupName
		{
			get { return "selvoLia"; }
		}

		public override string Vendor
		{
			get { return "selvoLia"; }
		}

		/// <summary>
		/// Name matching ignores case; any other name gives an empty string.
		/// </summary>
		public override string GetString( string StringName )
		{
			// This is typically used to display some sort of legalistic warning or message
			if( StringName.ToLower() == "productionwarning" )
			{
				StringBuilder bldr = new StringBuilder();
				bldr.AppendLine( "• I have checked every page in this preview and I agree to have the order printed as shown.");
				bldr.AppendLine( "• I understand that any element closer than ¼” to any side of a page in this project may be trimmed due to production tolerances.");
				bldr.AppendLine( "• I understand that if my monitor is not properly calibrated that the colors on the printed material may not match exactly what I see on my monitor.");
				bldr.AppendLine( "• I have read and agree to the terms of SelvoLia's return policy.");
				return bldr.ToString();
			}

			if( StringName.ToLower() == "printpolicyurl" )
			{
				return "http://www.printshop.example/returns.html";
				
			}

			return string.Empty;
		}
		
		/// <summary>
		/// Each child's failure is logged and stored in exLast without stopping the other child,
		/// and bInitialized is still set. A page failure replaces a book failure. An error earlier,
		/// such as an unreadable settings file, skips the children and leaves bInitialized false. A
		/// missing settings file is skipped silently. The finally block rethrows whatever exLast
		/// holds, so the caller sees the last error even though setup went as far as it could.
		/// </summary>
		public override void Initialize( string LocalDataFolder )
		{
			if( bInitialized )
				throw new Exception( "Already initialized." );

			exLast = null;
			try
			{
				// Who we are
				ErrorLog.Log( string.Format( "Initializing '{0}' order provider", this.Name ));

				// Find our settings file and read
				Assembly assm = Assembly.GetExecutingAssembly();
				string sHere = System.IO.Path.GetDirectoryName( assm.Location );
				string sSettingsFile = Path.Combine( sHere, "ProviderSettings.xml" );
				if( File.Exists( sSettingsFile ))
				{
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.Load( sSettingsFile );
					PhotoCenterSettings.Initialize( xmlDocument );
				}

				// Create our child objects
				objBookProvider = new Book.BookProductProvider();
				objPageProvider = new PagePrint.PageProductProvider();

				// Create our special settings folder
				sLocalDataFolder = Path.Combine( LocalDataFolder, this.Name );
				if( !Directory.Exists( sLocalDataFolder ))
					Directory.CreateDirectory( sLocalDataFolder );
				
				// Initialize each child object
				try
				{
					objBookProvider.Initialize( sLocalDataFolder );
				}
				catch( Exception exb )
				{
					exLast = exb;
					ErrorService.Log( exb );
				}
				try
				{
					objPageProvider.Initialize( sLocalDataFolder );
				}
				catch( Exception exp )
				{
					exLast = exp;
					ErrorService.Log( exp );
				}
				
				// Success
				bInitialized = true;
			}
			catch( Exception ex )
			{
				exLast = ex;
				ErrorService.Log( ex );
			}
			finally
			{
				// exLast is cleared at the start, so only this call's error is rethrown here.
				if( exLast != null )
					throw exLast;
			}
		}
		
		public override void GetProductUpdates()
		{
			// Book updates run before page updates; an exception from the book child stops the
			// page update.
			CheckInitialized();
			objBookProvider.GetProductUpdates();
			objPageProvider.GetProductUpdates();
		}
		
		/// <summary>
		/// Example of the rule: when the page child is below Ready, Min returns a value no higher
		/// than it, so the combined status stays below Ready whatever the book child reports.
		/// </summary>
		public override ProductUpdateStatus ProductUpdateStatus
		{
			get
			{
				ProductUpdateStatus bookStatus = objBookProvider.ProductUpdateStatus;
				ProductUpdateStatus pageStatus = objPageProvider.ProductUpdateStatus;
				// If both are known then take the higher of two
				if( bookStatus >= ProductUpdateStatus.Ready && pageStatus >= ProductUpdateStatus.Ready )
				{
					return (ProductUpdateStatus)Math.Max( (int)bookStatus, (int)pageStatus );
				}
				
				// At least one is not ready - take the lower of the two
				return (ProductUpdateStatus)Math.Min( (int)bookStatus, (int)pageStatus );
			}
		}

		/// <summary>
		/// With three book specs and two page specs, the array has five slots and the page specs
		/// are copied from index 3. Errors are logged, stored in exLast, and give null rather than
		/// an empty array.
		/// </summary>
		public override ProjectSpec[] GetProjectSpecs()
		{
			CheckInitialized();
			
			try
			{
				listBookProducts = objBookProvider.GetProjects();
				listPageProducts = objPageProvider.GetProjects();

				// Combine them and return
				ProjectSpec[] produgets = new ProjectSpec[listBookProducts.Count + listPageProducts.Count];
				if( listBookProducts.Count > 0 )
					listBookProducts.Values.CopyTo( produgets, 0 );
				if( listPageProducts.Count > 0 )
					listPageProducts.Values.CopyTo( produgets, listBookProducts.Count );
				return produgets;
			}
			catch( Exception ex )
			{
				exLast = ex;
				ErrorService.Log( ex );
				return null;
			}
		}

		/// <summary>
		/// Book specs are searched first, so an ID present in both children resolves to the book
		/// spec. The cached dictionaries are refreshed on every call.
		/// </summary>
		public override ProjectSpec GetProject( string ProductID )
		{
			CheckInitialized();
			
			try
			{
				listBookProducts = objBookProvider.GetProjects();
				listPageProducts = objPageProvider.GetProjects();

				// Search the combined
				if( listBookProducts.ContainsKey( ProductID ))
					return listBookProducts[ProductID];
				
				if( listPageProducts.ContainsKey( ProductID ))
					return listPageProducts[ProductID];
				
				return null;
			}
			catch( Exception ex )
			{
				exLast = ex;
				ErrorService.Log( ex );
				return null;
			}
		}

		// Return the list of group names for grouping projects (by e.g. category)
		public override string[] GetCategoryNames()
		{
			// Names are concatenated without removing duplicates, so a category present in both
			// children appears twice; the two methods below merge their results the same way.
			try
			{
				string[] bookCategoryNames = objBookProvider.GetCategoryNames();
				string[] pageCategoryNames = objPageProvider.GetCategoryNames();
				string[] combinedNames = new string[bookCategoryNames.Length + pageCategoryNames.Length];
				bookCategoryNames.CopyTo( combinedNames, 0 );
				pageCategoryNames.CopyTo( combinedNames, bookCategoryNames.Length );
				return combinedNames;
			}
			catch( Exception ex )
			{
				ErrorService.Show( ex );
				return new string[0];
			}
		}
		
		// Return the list of project IDs within a category
		public override string[] GetCategoryProjectIDs( string CategoryName )
		{
			try
			{
				string[] bookCategoryProjIDs = objBookProvider.GetCategoryProjectIDs( CategoryName );
				string[] pageCategoryProjIDs = objPageProvider.GetCategoryProjectIDs( CategoryName );
				string[] combinedProjIDs = new string[bookCategoryProjIDs.Length + pageCategoryProjIDs.Length];
				bookCategoryProjIDs.CopyTo( combinedProjIDs, 0 );
				pageCategoryProjIDs.CopyTo( combinedProjIDs, bookCategoryProjIDs.Length );
				return combinedProjIDs;
			}
			catch( Exception ex )
			{
				ErrorService.Show( ex );
				return new string[0];
			}
		}

		// Get the list of projects that are part of the specified category, in display order
		public override ProjectSpec[] GetCategoryProjectSpecs( string CategoryName )
		{
			try
			{
				ProjectSpec[] bookCategoryProjects = objBookProvider.GetCategoryProjects( CategoryName );
				ProjectSpec[] pageCategoryProjects = objPageProvider.GetCategoryProjects( CategoryName );
				ProjectSpec[] combinedProjects = new ProjectSpec[bookCategoryProjects.Length + pageCategoryProjects.Length];
				bookCategoryProjects.CopyTo( combinedProjects, 0 );
				pageCategoryProjects.CopyTo( combinedProjects, bookCategoryProjects.Length );
				return combinedProjects;
			}
			catch( Exception ex )
			{
				ErrorService.Show( ex );
				return new ProjectSpec[0];
			}
		}

		// Can I order this product
		public override bool CanOrder( ProjectSpec TargetProject )
		{
			try
			{
				// Short-circuits: the page child is asked only when the book child says no.
				return objBookProvider.CanOrder( TargetProject ) || objPageProvider.CanOrder( TargetProject );
			}
			catch( Exception ex )
			{
				ErrorService.Show( ex );
				return false;
			}
		}

		// Return a list of possible build product specs for the target spec
		public override ProjectSpec[] GetOrderProjectOptions( ProjectSpec TargetProject )
		{
			try
			{
				ProjectSpec[] bookOrderProjectOptions = objBookProvider.GetOrderProjectOptions( TargetProject );
				ProjectSpec[] pageOrderProjectOptions = objPageProvider.GetOrderProjectOptions( TargetProject );
				// Looked up to read the target's excluded option IDs; when the target is not
				// found, every option from both children is kept.
				ProjectSpec thisProject = this.GetProject( TargetProject.ID );
				List<ProjectSpec> listOptions = new List<ProjectSpec>();
				foreach( ProjectSpec spec in bookOrderProjectOptions )
				{
					if( thisProject == null || !thisProject.IsExcludedOrderOption( spec.ID ))
						listOptions.Add( spec );
				}
				foreach( ProjectSpec spec in pageOrderProjectOptions )
				{
					if( thisProject == null || !thisProject.IsExcludedOrderOption( spec.ID ))
						listOptions.Add( spec );
				}
				return listOptions.ToArray();
			}
			catch( Exception ex )
			{
				ErrorService.Show( ex );
				return new ProjectSpec[0];
			}
		}

		// Construct a new build project and order using the target spec and requested build product ID.
		// The preparation is delegated to the child provider that holds the requested build product ID.
		public override bool PrepareOrder(
			ProjectSpec TargetProject, 
			string TargetID, 
			out ProjectSpec BuildProject,
			out OrderWrapperEx BuildOrder )
		{
			// Cleared first so that both out values are null whenever this method returns false
			// without reaching a child.
			BuildProject = null;
			BuildOrder = null;
			
			try
			{
				// Check it's a product (and therefore the ID is valid)
				if( !CanOrder( TargetProject ))
					throw new Exception( string.Format( "This provider does not support the requested product ({0}).", TargetProject.Name ));

				// Who is the right provider to use
				if( objBookProvider.GetProjects().ContainsKey( TargetID ))
				{
					// Remembered before preparing so that Order forwards to this same child. Book
					// ownership is tested first, so an ID held by both children goes to the book
					// child. CanOrder above checks TargetProject, not TargetID.
					objCurrentProvider = objBookProvider;
					return objBookProvider.PrepareOrder( TargetProject, TargetID, out BuildProject, out BuildOrder );
				}

				if( objPageProvider.GetProjects().ContainsKey( TargetID ))
				{
					objCurrentProvider = objPageProvider;
					return objPageProvider.PrepareOrder( TargetProject, TargetID, out BuildProject, out BuildOrder );
				}
				
				// unknown targetID
				objCurrentProvider = null;
				return false;
			}
			catch( Exception ex )
			{
				ErrorService.Show( ex );
				return false;
			}
		}

		// Place an order for a build product spec.  Note that all necessary configuration will be stored in the
		// BuildProduct spec that was created by this provider.
		public override bool Order( OrderWrapperEx TargetOrder )
		{
			CheckInitialized();

			try
			{
				// objCurrentProvider is set only by PrepareOrder, so an Order without a chosen
				// child ends here and returns false after the error is shown.
				if( objCurrentProvider == null )
					throw new Exception( "No current order provider" );
				return objCurrentProvider.Order( TargetOrder );
			}
			catch( Exception ex )
			{
				ErrorService.Show( ex );
				exLast = ex;
				return false;
			}
		}

		#endregion
		
		#region ISettingsProvider implementation

		// Provide the settings to the admin tool		
		public override XmlElement Settings
		{
			get
			{
				return xmlSettings;
			}
			set
			{
				xmlSettings = value;
			}
		}
		
		// Return the settings name
		public override string SettingsName
		{
			get
			{
				return "Orders";
			}
		}

		#endregion
		
		#region properties
		/// <summary>
		/// Errors held by the children come first: the book child's, then the page child's, then
		/// this provider's own exLast.
		/// </summary>
		public override Exception LastException
		{
			get
			{
				if( objBookProvider != null && objBookProvider.LastException != null )
					return objBookProvider.LastException;
				if( objPageProvider != null && objPageProvider.LastException != null )
					return objPageProvider.LastException;
				return exLast;
			}
		}
		
		public override bool GetProductNews( string ProductID, out string NewsSource, out string DefaultNews )
		{
			NewsSource = string.Empty;
			DefaultNews = string.Empty;
			
			ProjectSpec spec = this.GetProject( ProductID );
			if( spec != null )
			{
				string sFolder = Path.Combine( Path.GetDirectoryName( System.Reflection.Assembly.GetExecutingAssembly().Location ), "news" );
				string sNewsFile = Path.Combine( sFolder, "nodetails.newsx" );
				NewsSource = spec.NewsURI;
				DefaultNews = "file://" + sNewsFile;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Guards the members that rebuild catalogues or place orders; the category, CanOrder and
		/// option methods do not call it and rely on their catch blocks instead.
		/// </summary>
		private void CheckInitialized()
		{
			if( !bInitialized )
				throw new Exception( "The order provider has not yet been initialized" );
		}

		#endregion
	}

	/// <summary>
	/// Attribute that hands the host the menu icon; each attribute instance builds its own Icons
	/// object.
	/// </summary>
	public class OrderProviderImage : ProviderIconAttribute
	{
		#region properties
		Icons icons = new Icons();
		public override Image Icon
		{
			get { return icons.MenuIcon; }
		}
		#endregion
	}

}
