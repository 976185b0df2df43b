// Stand-in for the host program's project specifications (Obvivia.Interfaces.OrderProvider), which
// can't be had here. It defines its own XML format, read by ProjectSpecFactory.CreateFromXml and
// written by ProjectSpec.SaveToXml:
//   <ProjectSpec ID="" Name="" Type="Book|Calendar|Folder|Machine|Print" NewsURI="">
//     <Exclude ID="another product" />
//     <UserSection Name="Pages" MinPages="" MaxPages=""><Page Width="mm" Height="mm" Resolution="px per mm" /></UserSection>
//     <StockCoverSection Name="" WindowOption="NotAvailable|Available|AlwaysWindowed">
//       <Material Code="" Name="" Windowable="true"><Color Name="" RGB="RRGGBB" /></Material>
//     </StockCoverSection>
//     <CoverOptionSection Name="Cover"> a UserSection and/or a StockCoverSection </CoverOptionSection>
//   </ProjectSpec>
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml;

namespace Obvivia.Interfaces.OrderProvider
{
	public static class ProjectSpecFactory
	{
		/// <summary>
		/// Returns null for an element that is not a ProjectSpec.
		/// </summary>
		public static ProjectSpec CreateFromXml( XmlElement xmlThis )
		{
			if( xmlThis == null || xmlThis.Name != "ProjectSpec" )
				return null;
			ProjectSpec spec = new ProjectSpec();
			spec.LoadFromXml( xmlThis );
			return spec;
		}

		internal static float ReadFloat( XmlElement xmlThis, string Name )
		{
			string sValue = xmlThis.GetAttribute( Name );
			return sValue == string.Empty ? 0f : float.Parse( sValue, CultureInfo.InvariantCulture );
		}

		internal static string WriteFloat( float Value )
		{
			return Value.ToString( CultureInfo.InvariantCulture );
		}
	}

	public class ProjectSpec : ICloneable
	{
		#region variables
		string sID = string.Empty;
		string sName = string.Empty;
		string sNewsURI = string.Empty;
		ProjectType typeProject = ProjectType.Book;
		List<string> listExcluded = new List<string>();
		List<SectionSpec> listSections = new List<SectionSpec>();
		#endregion

		#region properties
		public string ID
		{
			get { return sID; }
		}

		public string Name
		{
			get { return sName; }
		}

		public ProjectType ProjectType
		{
			get { return typeProject; }
		}

		public string NewsURI
		{
			get { return sNewsURI; }
		}
		#endregion

		#region methods
		public SectionSpec FindSectionByName( string SectionName )
		{
			foreach( SectionSpec section in listSections )
			{
				if( section.Name == SectionName )
					return section;
			}
			return null;
		}

		public bool IsExcludedOrderOption( string ProductID )
		{
			return listExcluded.Contains( ProductID );
		}

		/// <summary>
		/// A deep copy, made by writing this spec out and reading it back.
		/// </summary>
		public object Clone()
		{
			XmlDocument xmlDocument = new XmlDocument();
			XmlElement xmlThis = xmlDocument.CreateElement( "ProjectSpec" );
			SaveToXml( xmlThis );
			return ProjectSpecFactory.CreateFromXml( xmlThis );
		}

		internal void LoadFromXml( XmlElement xmlThis )
		{
			sID = xmlThis.GetAttribute( "ID" );
			sName = xmlThis.GetAttribute( "Name" );
			sNewsURI = xmlThis.GetAttribute( "NewsURI" );
			typeProject = (ProjectType)Enum.Parse( typeof( ProjectType ), xmlThis.GetAttribute( "Type" ));
			foreach( XmlElement xmlChild in xmlThis.SelectNodes( "*" ))
			{
				if( xmlChild.Name == "Exclude" )
					listExcluded.Add( xmlChild.GetAttribute( "ID" ));
				else
					listSections.Add( SectionSpec.CreateFromXml( xmlChild ));
			}
		}

		public void SaveToXml( XmlElement xmlThis )
		{
			xmlThis.SetAttribute( "ID", sID );
			xmlThis.SetAttribute( "Name", sName );
			xmlThis.SetAttribute( "Type", typeProject.ToString() );
			if( sNewsURI != string.Empty )
				xmlThis.SetAttribute( "NewsURI", sNewsURI );
			foreach( string sExcluded in listExcluded )
			{
				XmlElement xmlExclude = xmlThis.OwnerDocument.CreateElement( "Exclude" );
				xmlExclude.SetAttribute( "ID", sExcluded );
				xmlThis.AppendChild( xmlExclude );
			}
			foreach( SectionSpec section in listSections )
				xmlThis.AppendChild( section.SaveToXml( xmlThis.OwnerDocument ));
		}
		#endregion
	}

	public abstract class SectionSpec
	{
		string sName = string.Empty;

		public string Name
		{
			get { return sName; }
		}

		internal static SectionSpec CreateFromXml( XmlElement xmlThis )
		{
			SectionSpec section;
			switch( xmlThis.Name )
			{
				case "UserSection":
					section = new UserSectionSpec();
					break;
				case "StockCoverSection":
					section = new StockCoverSectionSpec();
					break;
				case "CoverOptionSection":
					section = new CoverOptionSectionSpec();
					break;
				default:
					throw new FormatException( string.Format( "Unknown section element {0}", xmlThis.Name ));
			}
			section.sName = xmlThis.GetAttribute( "Name" );
			section.LoadFromXml( xmlThis );
			return section;
		}

		internal XmlElement SaveToXml( XmlDocument xmlDocument )
		{
			XmlElement xmlThis = xmlDocument.CreateElement( ElementName );
			xmlThis.SetAttribute( "Name", sName );
			SaveToXml( xmlThis );
			return xmlThis;
		}

		protected abstract string ElementName { get; }
		protected abstract void LoadFromXml( XmlElement xmlThis );
		protected abstract void SaveToXml( XmlElement xmlThis );
	}

	/// <summary>
	/// A section of pages that the user designs.
	/// </summary>
	public class UserSectionSpec : SectionSpec
	{
		int nMinPages;
		int nMaxPages;
		PageSpec specPage = new PageSpec();

		public int MinPages
		{
			get { return nMinPages; }
		}

		public int MaxPages
		{
			get { return nMaxPages; }
		}

		public PageSpec PageSpec
		{
			get { return specPage; }
		}

		protected override string ElementName
		{
			get { return "UserSection"; }
		}

		protected override void LoadFromXml( XmlElement xmlThis )
		{
			nMinPages = int.Parse( xmlThis.GetAttribute( "MinPages" ));
			nMaxPages = int.Parse( xmlThis.GetAttribute( "MaxPages" ));
			specPage.LoadFromXml( (XmlElement)xmlThis.SelectSingleNode( "Page" ));
		}

		protected override void SaveToXml( XmlElement xmlThis )
		{
			xmlThis.SetAttribute( "MinPages", nMinPages.ToString() );
			xmlThis.SetAttribute( "MaxPages", nMaxPages.ToString() );
			XmlElement xmlPage = xmlThis.OwnerDocument.CreateElement( "Page" );
			specPage.SaveToXml( xmlPage );
			xmlThis.AppendChild( xmlPage );
		}
	}

	/// <summary>
	/// A cover that may be personalised (UserSection), stock (StockSection), or either.
	/// </summary>
	public class CoverOptionSectionSpec : SectionSpec
	{
		UserSectionSpec secUser;
		StockCoverSectionSpec secStock;

		public UserSectionSpec UserSection
		{
			get { return secUser; }
		}

		public StockCoverSectionSpec StockSection
		{
			get { return secStock; }
		}

		public bool HasUserSection
		{
			get { return secUser != null; }
		}

		public bool HasStockSection
		{
			get { return secStock != null; }
		}

		protected override string ElementName
		{
			get { return "CoverOptionSection"; }
		}

		protected override void LoadFromXml( XmlElement xmlThis )
		{
			foreach( XmlElement xmlChild in xmlThis.SelectNodes( "*" ))
			{
				SectionSpec section = SectionSpec.CreateFromXml( xmlChild );
				if( section is UserSectionSpec )
					secUser = (UserSectionSpec)section;
				else if( section is StockCoverSectionSpec )
					secStock = (StockCoverSectionSpec)section;
			}
		}

		protected override void SaveToXml( XmlElement xmlThis )
		{
			if( secUser != null )
				xmlThis.AppendChild( secUser.SaveToXml( xmlThis.OwnerDocument ));
			if( secStock != null )
				xmlThis.AppendChild( secStock.SaveToXml( xmlThis.OwnerDocument ));
		}
	}

	/// <summary>
	/// A printed stock cover in one of several materials and colours.
	/// </summary>
	public class StockCoverSectionSpec : SectionSpec
	{
		WindowOption optWindow = WindowOption.NotAvailable;
		List<ProductCoverMaterial> listMaterials = new List<ProductCoverMaterial>();

		public WindowOption WindowOption
		{
			get { return optWindow; }
		}

		public ProductCoverMaterial[] Materials
		{
			get { return listMaterials.ToArray(); }
		}

		protected override string ElementName
		{
			get { return "StockCoverSection"; }
		}

		protected override void LoadFromXml( XmlElement xmlThis )
		{
			optWindow = (WindowOption)Enum.Parse( typeof( WindowOption ), xmlThis.GetAttribute( "WindowOption" ));
			foreach( XmlElement xmlMaterial in xmlThis.SelectNodes( "Material" ))
			{
				ProductCoverMaterial material = new ProductCoverMaterial( xmlMaterial.GetAttribute( "Code" ), xmlMaterial.GetAttribute( "Name" ), xmlMaterial.GetAttribute( "Windowable" ) == "true" );
				foreach( XmlElement xmlColor in xmlMaterial.SelectNodes( "Color" ))
				{
					int nRGB = int.Parse( xmlColor.GetAttribute( "RGB" ), NumberStyles.HexNumber );
					material.CoverColors.Add( new ProductCoverColor( xmlColor.GetAttribute( "Name" ), Color.FromArgb( 255, Color.FromArgb( nRGB ))));
				}
				listMaterials.Add( material );
			}
		}

		protected override void SaveToXml( XmlElement xmlThis )
		{
			xmlThis.SetAttribute( "WindowOption", optWindow.ToString() );
			foreach( ProductCoverMaterial material in listMaterials )
			{
				XmlElement xmlMaterial = xmlThis.OwnerDocument.CreateElement( "Material" );
				xmlMaterial.SetAttribute( "Code", material.Code );
				xmlMaterial.SetAttribute( "Name", material.ToString() );
				xmlMaterial.SetAttribute( "Windowable", material.Windowable ? "true" : "false" );
				foreach( ProductCoverColor color in material.CoverColors )
				{
					XmlElement xmlColor = xmlThis.OwnerDocument.CreateElement( "Color" );
					xmlColor.SetAttribute( "Name", color.Name );
					xmlColor.SetAttribute( "RGB", color.ToRGBString() );
					xmlMaterial.AppendChild( xmlColor );
				}
				xmlThis.AppendChild( xmlMaterial );
			}
		}
	}

	/// <summary>
	/// Page size in millimetres and the default render resolution in pixels per millimetre.
	/// </summary>
	public class PageSpec
	{
		SizeF szPage;
		float fResolution;

		public SizeF Size
		{
			get { return szPage; }
		}

		public float Width
		{
			get { return szPage.Width; }
		}

		public float Height
		{
			get { return szPage.Height; }
		}

		public float DefaultResolution
		{
			get { return fResolution; }
		}

		internal void LoadFromXml( XmlElement xmlThis )
		{
			szPage = new SizeF( ProjectSpecFactory.ReadFloat( xmlThis, "Width" ), ProjectSpecFactory.ReadFloat( xmlThis, "Height" ));
			fResolution = ProjectSpecFactory.ReadFloat( xmlThis, "Resolution" );
		}

		internal void SaveToXml( XmlElement xmlThis )
		{
			xmlThis.SetAttribute( "Width", ProjectSpecFactory.WriteFloat( szPage.Width ));
			xmlThis.SetAttribute( "Height", ProjectSpecFactory.WriteFloat( szPage.Height ));
			xmlThis.SetAttribute( "Resolution", ProjectSpecFactory.WriteFloat( fResolution ));
		}
	}

	public class ProductCoverMaterial
	{
		string sCode;
		string sName;
		bool bWindowable;
		List<ProductCoverColor> listColors = new List<ProductCoverColor>();

		public ProductCoverMaterial( string Code, string Name, bool Windowable )
		{
			sCode = Code;
			sName = Name;
			bWindowable = Windowable;
		}

		public string Code
		{
			get { return sCode; }
		}

		public bool Windowable
		{
			get { return bWindowable; }
		}

		public List<ProductCoverColor> CoverColors
		{
			get { return listColors; }
		}

		/// <summary>
		/// The name that a list or combo box shows.
		/// </summary>
		public override string ToString()
		{
			return sName;
		}
	}

	public class ProductCoverColor
	{
		string sName;
		Color clrCover;

		public ProductCoverColor( string Name, Color CoverColor )
		{
			sName = Name;
			clrCover = CoverColor;
		}

		public string Name
		{
			get { return sName; }
		}

		public Color Color
		{
			get { return clrCover; }
		}

		/// <summary>
		/// Six hex digits, red, green and blue: "FF8000".
		/// </summary>
		public string ToRGBString()
		{
			return string.Format( "{0:X2}{1:X2}{2:X2}", clrCover.R, clrCover.G, clrCover.B );
		}
	}
}
