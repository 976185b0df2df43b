// Stand-in for the host program's order provider interface (Obvivia.Interfaces.OrderProvider),
// which can't be had here. It holds only the members that the plug-in and the example host call.
using System;
using System.Drawing;
using System.Xml;

namespace Obvivia.Interfaces.OrderProvider
{
	/// <summary>
	/// The base of every order provider that the host loads from a plug-in assembly.
	/// </summary>
	public abstract class ProductProvider
	{
		#region identity
		public abstract string ID { get; }
		public abstract string Name { get; }
		public abstract string GroupName { get; }
		public abstract string Vendor { get; }
		public abstract string GetString( string StringName );
		#endregion

		#region catalogue
		public abstract void Initialize( string LocalDataFolder );
		public abstract void GetProductUpdates();
		public abstract ProductUpdateStatus ProductUpdateStatus { get; }
		public abstract ProjectSpec[] GetProjectSpecs();
		public abstract ProjectSpec GetProject( string ProductID );
		public abstract string[] GetCategoryNames();
		public abstract string[] GetCategoryProjectIDs( string CategoryName );
		public abstract ProjectSpec[] GetCategoryProjectSpecs( string CategoryName );
		public abstract bool GetProductNews( string ProductID, out string NewsSource, out string DefaultNews );
		#endregion

		#region ordering
		public abstract bool CanOrder( ProjectSpec TargetProject );
		public abstract ProjectSpec[] GetOrderProjectOptions( ProjectSpec TargetProject );
		public abstract bool PrepareOrder( ProjectSpec TargetProject, string TargetID, out ProjectSpec BuildProject, out OrderWrapperEx BuildOrder );
		public abstract bool Order( OrderWrapperEx TargetOrder );
		public abstract Exception LastException { get; }
		#endregion

		#region settings
		public abstract XmlElement Settings { get; set; }
		public abstract string SettingsName { get; }
		#endregion
	}

	/// <summary>
	/// Marks a provider class with the icon that the host shows in its order menu.
	/// </summary>
	[AttributeUsage( AttributeTargets.Class )]
	public abstract class ProviderIconAttribute : Attribute
	{
		public abstract Image Icon { get; }
	}

	/// <summary>
	/// State of a catalogue update. States not yet known lie below Ready, known ones from Ready up,
	/// and a worse outcome is higher. The default value is ClientIdle.
	/// </summary>
	public enum ProductUpdateStatus
	{
		ClientIdle = 0,
		Pending = 1,
		Updating = 2,
		Ready = 3,
		UpToDate = 4,
		OutOfDate = 5,
		Failed = 6,
	}

	public enum ProductInformationStatus
	{
		Failed,
		OutOfDate,
		UpToDate,
		Ready,
	}

	public enum ProjectType
	{
		Book,
		Calendar,
		Folder,
		Machine,
		Print,
	}

	public enum WindowOption
	{
		NotAvailable,
		Available,
		AlwaysWindowed,
	}

	public static class MathSupport
	{
		public static float ToMillimeters( float Inches )
		{
			return Inches * 25.4f;
		}
	}
}

namespace CaddyShoack
{
	public static class FloatExtensions
	{
		/// <summary>
		/// Millimetres to inches.
		/// </summary>
		public static float ToInches( this float Millimeters )
		{
			return Millimeters / 25.4f;
		}
	}
}
