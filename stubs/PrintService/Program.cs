// Starts the print-service stand-in (see PrintService.cs) and keeps it running until it is killed.
using System;
using System.Threading;

namespace PrintService
{
	class Program
	{
		const string USAGE = "usage: PrintService.exe [--port N] [--user NAME] [--password PASSWORD] [--min-version VERSION]\n" +
			"                        [--upload-method POST|PUT] [--book-catalogue FILE] [--page-catalogue FILE] [--uploads FOLDER]";

		static int Main( string[] args )
		{
			PrintService service = new PrintService();
			for( int i = 0; i < args.Length; i += 2 )
			{
				string sValue = i + 1 < args.Length ? args[i + 1] : null;
				switch( sValue == null ? null : args[i] )
				{
					case "--port": service.Port = int.Parse( sValue ); break;
					case "--user": service.Username = sValue; break;
					case "--password": service.Password = sValue; break;
					case "--min-version": service.MinimumClientVersion = new Version( sValue ); break;
					case "--upload-method": service.UploadMethod = sValue.ToUpperInvariant(); break;
					case "--book-catalogue": service.BookCatalogueFile = sValue; break;
					case "--page-catalogue": service.PageCatalogueFile = sValue; break;
					case "--uploads": service.UploadFolder = sValue; break;
					default:
						Console.Error.WriteLine( USAGE );
						return 2;
				}
			}

			service.Start();
			Console.WriteLine( "Print service stand-in on {0} for {1}, uploads in {2}", service.BaseURL, service.Username, service.UploadFolder );
			Thread.Sleep( Timeout.Infinite );
			return 0;
		}
	}
}
