using System;

namespace Obvivia.Reseller.SOLVATEC
{
	/// <summary>
	/// Win32 message, style, flag and index values for platform interop calls.
	/// </summary>
	public class Win32Constants
	{
		/// <summary>
		/// Index for GetWindowLong/SetWindowLong that selects the extended window style.
		/// </summary>
		public const int GWL_EXSTYLE=(-20);
		public const int WM_SYSCOMMAND=0x112;
		public const int SC_CLOSE=0xF060;
		public const int WM_DESTROY = 0x02;
		public const int WM_SETREDRAW = 0x0B;
		public const int WM_NCHITTEST = 0x0084;
		public const int WM_NCACTIVATE = 0x0086;
		public const int WM_COMMAND = 0x111;
		public const int WM_CHAR = 0x0102;
		/// <summary>
		/// Returned from WM_NCHITTEST so the mouse message passes to the window underneath.
		/// </summary>
		public const int HTTRANSPARENT = (-1);

		// ULW_COLORKEY's value is 0x00000001.
		public const int ULW_COLORKEY = 1;
   
		// ULW_ALPHA's value is 0x00000002. 
		public const int ULW_ALPHA = 2;
   
		// ULW_OPAQUE's value is 0x00000004. 
		public const int ULW_OPAQUE = 4;

		/// <summary>
		/// These are GetDeviceCaps indexes, not pixel counts.
		/// </summary>
		public const int LOGPIXELSX = 88; // Logical pixels/inch in X
		public const int LOGPIXELSY = 90; // Logical pixels/inch in Y

		// LWA_ALPHA's value is 0x00000002. 
		public static int LWA_ALPHA = 2;
    
		// AC_SRC_OVER's value is 0x00. 
		public const byte AC_SRC_OVER = 0x00;

		// AC_SRC_ALPHA's value is 0x01. 
		public const byte AC_SRC_ALPHA = 0x01;

		public const Int32 WS_VISIBLE = 0x10000000;
		public const Int32 WS_EX_LAYERED = 0x80000;
		public const Int32 WS_EX_TOPMOST = 0x00000008;
		public const Int32 WS_DLGFRAME = 0x00400000;
		/// <summary>
		/// unchecked is needed because 0x80000000 is outside the Int32 range, so the stored value
		/// is negative.
		/// </summary>
		public const Int32 WS_POPUP = unchecked((Int32)0x80000000);
		public const Int32 WS_EX_TOOLWINDOW = 0x00000080;

		public const int SW_HIDE = 0;
		public const int SW_SHOW = 5;
		public const int SW_SHOWNOACTIVATE = 4;

		public const int BN_CLICKED = 0;
		public const int BI_RGB = 0;
		public const int DIB_RGB_COLORS = 0;
		public const int SRCCOPY = 0x00CC0020;

		public Win32Constants()
		{
		}
	}
}
