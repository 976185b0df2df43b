using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using Obvivia.Reseller.SOLVATEC;

[assembly: Xunit.CollectionBehavior( DisableTestParallelization = true )]

namespace Tests
{
	/// <summary>
	/// The print-service stand-in started in-process on a free port of this machine, with the
	/// plug-in's settings pointed at it, and a temporary folder for the test's files.
	/// </summary>
	sealed class TestService : IDisposable
	{
		public const string USER = "demo@example.com";
		public readonly PrintService.PrintService Service = new PrintService.PrintService();
		public readonly string Folder = Path.Combine( Path.GetTempPath(), "ElviLiaTests", Guid.NewGuid().ToString( "N" ));

		public TestService()
		{
			TcpListener listener = new TcpListener( IPAddress.Loopback, 0 );
			listener.Start();
			Service.Port = ( (IPEndPoint)listener.LocalEndpoint ).Port;
			listener.Stop();

			Service.Username = USER;
			Service.Password = "demo";
			Service.UploadFolder = Path.Combine( Folder, "uploads" );
			Directory.CreateDirectory( Folder );
			Service.Start();
			PointSettings( "8642", Service.Port.ToString() );
		}

		/// <summary>
		/// Loads the plug-in's own BookOrders.xml into the settings with one text replaced.
		/// </summary>
		public static void PointSettings( string Old, string New )
		{
			XmlDocument xmlSettings = new XmlDocument();
			xmlSettings.LoadXml( File.ReadAllText( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "BookOrders.xml" )).Replace( Old, New ));
			Obvivia.Reseller.SOLVATEC.PagePrint.PhotoCenterSettings.Initialize( xmlSettings );
		}

		public string NewFile( int nBytes )
		{
			byte[] aData = new byte[nBytes];
			new Random( nBytes ).NextBytes( aData );
			string sFile = Path.Combine( Folder, "file" + nBytes + ".jpg" );
			File.WriteAllBytes( sFile, aData );
			return sFile;
		}

		public static bool WaitFor( Func<bool> Done, int Seconds )
		{
			DateTime dtEnd = DateTime.Now.AddSeconds( Seconds );
			while( !Done() && DateTime.Now < dtEnd )
				Thread.Sleep( 100 );
			return Done();
		}

		public void Dispose()
		{
			Service.Stop();
			Directory.Delete( Folder, true );
		}
	}

	/// <summary>
	/// Answers every FormMessage that the code under test shows, and keeps their texts.
	/// </summary>
	sealed class MessageCloser : IDisposable
	{
		public readonly List<string> Shown = new List<string>();
		bool bStop;
		Thread objThread;

		public MessageCloser()
		{
			objThread = new Thread( () =>
			{
				while( !bStop )
				{
					foreach( Form frm in CopyOpenForms() )
					{
						if( frm is FormMessage && frm.Visible )
						{
							frm.Invoke( (MethodInvoker)delegate
							{
								lock( Shown ) Shown.Add( frm.Controls[0].Text );
								frm.DialogResult = DialogResult.OK;
							});
						}
					}
					Thread.Sleep( 100 );
				}
			});
			objThread.IsBackground = true;
			objThread.Start();
		}

		static Form[] CopyOpenForms()
		{
			return System.Linq.Enumerable.ToArray( System.Linq.Enumerable.Cast<Form>( Application.OpenForms ));
		}

		public void Dispose()
		{
			bStop = true;
			objThread.Join();
		}
	}
}
