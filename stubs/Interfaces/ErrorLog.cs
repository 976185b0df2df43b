// Stand-in for the host program's error log (Obvivia.Interfaces.ErrorLog), which can't be had here.
// It writes every entry to standard error.
using System;

namespace Obvivia.Interfaces.ErrorLog
{
	public static class ErrorLog
	{
		public static void Show( Exception ex )
		{
			Console.Error.WriteLine( "error: {0}", ex.Message );
		}

		public static void ShowTrace( Exception ex )
		{
			Console.Error.WriteLine( "error: {0}", ex );
		}

		public static void Log( Exception ex )
		{
			Console.Error.WriteLine( "log: {0}", ex.Message );
		}

		public static void Log( string Message )
		{
			Console.Error.WriteLine( "log: {0}", Message );
		}

		public static void Log( string Message, params object[] Data )
		{
			Log( string.Format( Message, Data ));
		}

		public static void TraceWrite( string Location, string Message, params object[] Data )
		{
			Console.Error.WriteLine( "trace: {0}: {1}", Location, string.Format( Message, Data ));
		}

		public static void TraceWrite( string Location, string Message )
		{
			Console.Error.WriteLine( "trace: {0}: {1}", Location, Message );
		}
	}
}
