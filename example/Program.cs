// The example host: it does the host program's part, and no more, to start the plug-in and run
// its jobs: find and create the provider, initialize it, show the catalogue, optionally update it,
// match a project to products, prepare an order, render it (the given image files stand for the
// rendered files) and order it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;

using Obvivia.Interfaces.OrderProvider;
using Obvivia.Reseller.SOLVATEC;

namespace ExampleHost
{
	/// <summary>
	/// Runs the whole example in one pass: it loads the plug-in, finds its provider, and drives it
	/// in order from initialization to order placement, printing each result to the console.
	/// </summary>
	class Program
	{
		const string USAGE = "usage: ExampleHost.exe DATA_FOLDER PROJECT.xml [--update] [--cover IMAGE] PAGE_IMAGE...";

		/// <summary>
		/// Windows Forms dialogs, such as the product selection form below, expect to run on a
		/// single-threaded apartment thread.
		/// </summary>
		[STAThread]
		static int Main( string[] args )
		{
			#region arguments
			// The data folder and the project file are required. Every argument after them is
			// optional.
			if( args.Length < 2 )
			{
				Console.Error.WriteLine( USAGE );
				return 2;
			}
			string sDataFolder = args[0];
			string sProjectFile = args[1];
			bool bUpdate = false;
			string sCover = null;
			List<string> listPages = new List<string>();
			// Options may come anywhere after the first two arguments. Any argument that is not an
			// option counts as a page image. A trailing --cover with no file after it fails the i
			// + 1 check, so it is added as a page path.
			for( int i = 2; i < args.Length; i++ )
			{
				if( args[i] == "--update" )
					bUpdate = true;
				else if( args[i] == "--cover" && i + 1 < args.Length )
					sCover = Path.GetFullPath( args[++i] );
				else
					listPages.Add( Path.GetFullPath( args[i] ));
			}
			#endregion

			#region 1. find the provider the way a host does
			// The assembly is looked up next to the executable, not in the current directory.
			Assembly assm = Assembly.LoadFrom( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "ElviLia.dll" ));
			Type typeProvider = null;
			// If the assembly exports several concrete ProductProvider subclasses, the last one
			// found wins.
			foreach( Type t in assm.GetExportedTypes() )
			{
				if( !t.IsAbstract && t.IsSubclassOf( typeof( ProductProvider )))
					typeProvider = t;
			}
			// The host needs a public parameterless constructor to create the provider this way.
			ProductProvider provider = (ProductProvider)Activator.CreateInstance( typeProvider );
			DescriptionAttribute attrDescription = (DescriptionAttribute)Attribute.GetCustomAttribute( typeProvider, typeof( DescriptionAttribute ));
			ProviderIconAttribute attrIcon = (ProviderIconAttribute)Attribute.GetCustomAttribute( typeProvider, typeof( ProviderIconAttribute ));
			Console.WriteLine( "Provider {0}: {1}, group {2}, vendor {3}", provider.ID, provider.Name, provider.GroupName, provider.Vendor );
			Console.WriteLine( "Description: {0}", attrDescription.Description );
			Console.WriteLine( "Icon: {0}x{1}", attrIcon.Icon.Width, attrIcon.Icon.Height );
			#endregion

			#region 2. initialize and show the catalogue
			// Initialize must run before GetString and the catalogue calls, because it gives the
			// provider its local data folder.
			provider.Initialize( sDataFolder );
			Console.WriteLine( "ProductionWarning:\n{0}", provider.GetString( "ProductionWarning" ));
			Console.WriteLine( "PrintPolicyURL: {0}", provider.GetString( "PrintPolicyURL" ));
			PrintCatalogue( provider );
			#endregion

			#region 3. update the catalogue
			if( bUpdate )
			{
				provider.GetProductUpdates();
				// GetProductUpdates is followed by polling every 100 ms. The loop ends once the
				// status reaches Ready or any value above it (UpToDate, OutOfDate or Failed),
				// because every unfinished state sorts below Ready.
				while( provider.ProductUpdateStatus < ProductUpdateStatus.Ready )
					Thread.Sleep( 100 );
				Console.WriteLine( "Update: {0}", provider.ProductUpdateStatus );
				PrintCatalogue( provider );
			}
			#endregion

			#region 4. match the user's project to products
			XmlDocument xmlProject = new XmlDocument();
			xmlProject.Load( sProjectFile );
			// The project file's root element must be a ProjectSpec.
			ProjectSpec specProject = ProjectSpecFactory.CreateFromXml( xmlProject.DocumentElement );
			// CanOrder is only printed here. It does not stop the run.
			Console.WriteLine( "Project {0} ({1}): CanOrder {2}", specProject.Name, specProject.ID, provider.CanOrder( specProject ));
			ProjectSpec[] aOptions = provider.GetOrderProjectOptions( specProject );
			string[] aNames = new string[aOptions.Length];
			// aNames stays parallel to aOptions, so the index the form returns picks the same
			// product in both arrays.
			for( int i = 0; i < aOptions.Length; i++ )
			{
				aNames[i] = string.Format( "{0} ({1})", aOptions[i].Name, aOptions[i].ID );
				Console.WriteLine( "Option: {0}", aNames[i] );
			}
			// The first option is preselected when there is one, and -1 when there are none. A
			// negative result means no product was chosen.
			int nChoice = new FormSelectProduct().SelectProject( aNames, aOptions.Length > 0 ? 0 : -1 );
			if( nChoice < 0 )
			{
				Console.WriteLine( "No product chosen" );
				return 1;
			}
			ProjectSpec specTarget = aOptions[nChoice];
			string sNewsSource, sDefaultNews;
			bool bNews = provider.GetProductNews( specTarget.ID, out sNewsSource, out sDefaultNews );
			Console.WriteLine( "Chosen: {0}; news {1}: '{2}', default '{3}'", specTarget.ID, bNews, sNewsSource, sDefaultNews );
			#endregion

			#region 5. prepare the order and render it
			ProjectSpec specBuild;
			OrderWrapperEx order;
			bool bPrepared = provider.PrepareOrder( specProject, specTarget.ID, out specBuild, out order );
			// A null order means the provider built none. The host then makes one "Pages" section
			// with a default render spec.
			if( order == null )
			{
				// The provider leaves the order to the host
				order = new OrderWrapperEx( specProject.Name, specProject );
				order.AddSection( new OrderSection( "Pages", new SectionRenderSpec() ));
			}
			foreach( OrderSection section in order.Sections )
			{
				// A section named "Cover" gets the --cover image, or no file at all. Every other
				// section gets all the page images. For example, --cover c.jpg p1.jpg p2.jpg gives
				// Cover 1 file and Pages 2.
				section.Filenames = section.Name == "Cover" ? ( sCover == null ? new string[0] : new string[] { sCover } ) : listPages.ToArray();
				// Both page counts simply equal the number of files given, because the images
				// stand for already rendered pages.
				section.UserPageCount = section.Filenames.Length;
				section.TotalPageCount = section.Filenames.Length;
				Console.WriteLine( "Section {0}: {1} as {2}, logo page {3}, files {4}", section.Name, section.TotalPageCount, section.RenderSpec.FileType,
					section.RenderSpec.LogoPage == null ? "none" : section.RenderSpec.LogoPage.Position.ToString(), string.Join( ", ", section.Filenames ));
			}
			// The order goes ahead whether or not PrepareOrder returned true.
			Console.WriteLine( "PrepareOrder {0}: order '{1}' for {2}", bPrepared, order.OrderName, order.ProjectSpec.ID );
			#endregion

			#region 6. order
			bool bOrdered = provider.Order( order );
			// LastException is read only for display. The run continues whatever Order returned.
			Console.WriteLine( "Order: {0}; last exception: {1}", bOrdered, provider.LastException == null ? "none" : provider.LastException.Message );
			#endregion
			// The exit code is 2 for bad arguments, 1 when no product is chosen, and 0 for any run
			// that reaches this point.
			return 0;
		}

		/// <summary>
		/// Lists each category with its products, then prints the total from GetProjectSpecs.
		/// </summary>
		static void PrintCatalogue( ProductProvider provider )
		{
			foreach( string sCategory in provider.GetCategoryNames() )
			{
				Console.WriteLine( "Category {0}:", sCategory );
				foreach( ProjectSpec spec in provider.GetCategoryProjectSpecs( sCategory ))
					Console.WriteLine( "  {0}: {1}", spec.ID, spec.Name );
			}
			Console.WriteLine( "Products: {0}", provider.GetProjectSpecs().Length );
		}
	}
}
