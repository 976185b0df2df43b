// Stand-in for the host program's order types (Obvivia.Interfaces.OrderProvider), which can't be
// had here. The host renders each section and then fills its file names and page counts.
using System.Collections.Generic;
using System.Drawing;

namespace Obvivia.Interfaces.OrderProvider
{
	public enum RenderFileType
	{
		Jpg,
		Png,
	}

	public enum RenderImageType
	{
		RGB,
	}

	/// <summary>
	/// A logo image and its frame on the page, in millimetres.
	/// </summary>
	public class LogoPage
	{
		Image imgLogo;
		RectangleF rcPosition;

		public LogoPage( Image Logo, RectangleF Position )
		{
			imgLogo = Logo;
			rcPosition = Position;
		}

		public Image Image
		{
			get { return imgLogo; }
		}

		public RectangleF Position
		{
			get { return rcPosition; }
		}
	}

	/// <summary>
	/// How the host renders one section of an order.
	/// </summary>
	public class SectionRenderSpec
	{
		public RenderFileType FileType;
		public RenderImageType ImageType;
		public int ImageQuality;
		public bool RenderGutterData;
		public LogoPage LogoPage;
		public bool FullLogoSheet;
	}

	public class OrderSection
	{
		string sName;
		SectionRenderSpec specRender;

		public string[] Filenames = new string[0];
		public int UserPageCount;
		public int TotalPageCount;

		public OrderSection( string Name, SectionRenderSpec RenderSpec )
		{
			sName = Name;
			specRender = RenderSpec;
		}

		public string Name
		{
			get { return sName; }
		}

		public SectionRenderSpec RenderSpec
		{
			get { return specRender; }
		}
	}

	public abstract class OrderWrapper
	{
		protected string sOrderName;
		protected ProjectSpec specProject;
		protected List<OrderSection> listSections = new List<OrderSection>();

		public string OrderName
		{
			get { return sOrderName; }
		}

		public ProjectSpec ProjectSpec
		{
			get { return specProject; }
		}

		public OrderSection FindSectionByName( string SectionName )
		{
			foreach( OrderSection section in listSections )
			{
				if( section.Name == SectionName )
					return section;
			}
			return null;
		}
	}

	public class OrderWrapperEx : OrderWrapper
	{
		public OrderWrapperEx( string OrderName, ProjectSpec Project )
		{
			sOrderName = OrderName;
			specProject = Project;
		}

		public List<OrderSection> Sections
		{
			get { return listSections; }
		}

		public void AddSection( OrderSection Section )
		{
			listSections.Add( Section );
		}
	}
}
