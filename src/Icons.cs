using System.Drawing;

namespace Obvivia.Reseller.SOLVATEC
{
	/// <summary>
	/// The plug-in's images, read from its resources.
	/// </summary>
	public class Icons
	{
		#region properties
		public Image MenuIcon
		{
			get { return (Image)ElviLia.Properties.Resources.ResourceManager.GetObject( "MenuIcon" ); }
		}

		public Image LogoPageLogo
		{
			get { return (Image)ElviLia.Properties.Resources.ResourceManager.GetObject( "LogoPageLogo" ); }
		}
		#endregion
	}
}
