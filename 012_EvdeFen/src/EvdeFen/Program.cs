/*
 * Command-line tool that runs one action chosen by the first argument: add or remove an assembly
 * in the GAC, stop a Windows service, point DSNs from one ODBC driver to another, or delete the
 * DSNs that use a driver. Main only turns the arguments into flags and strings. A single try block
 * then calls exactly one helper, and any exception it throws is printed to the console. The DSN
 * helpers use one ODBCRegistry per registry view.
 */
using System;
using System.Linq;
using System.EnterpriseServices.Internal;
using System.ServiceProcess;
using System.IO;
using OdbcCoreInternal;

namespace EvdeFen
{
	public class Program
	{
		public static void PrintUsage()
		{
			Console.WriteLine("       ODBCUtils.exe /upgrade \"<old driver>\" \"<new driver>\" [/type all|user|system]");
			Console.WriteLine("       ODBCUtils.exe /removedsn \"<driver name>\" [/type all|user|system]");
		}

		public static void Main( string[] args )
		{
			// Every mode needs a switch plus one value, so with fewer than two arguments only the
			// usage text is printed.
			if( args.Length < 2 )
			{
				PrintUsage();
				return;
			}

			bool install = false;
			bool stopService = false;
			bool upgrade = false;
			bool removeDSN = false;
			string assemblyFile = null;
			string oldDriver = null;
			string newDriver = null;
			string driver = null;
			string dsnType = "all";
			string serviceName = null;
			if( args[0] == "/g" )
			{
				assemblyFile = args[1];
			}
			else if( args[0] == "/gu" )
			{
				// Setting install sends /gu to RemoveFromGac in the dispatch below.
				install = true;
				assemblyFile = args[1];
			}
			else if ( args[0] == "/stop-service" )
			{
				stopService = true;
				serviceName = args[1];
			}
			else if( args[0] == "/upgrade" )
			{
				upgrade = true;
				oldDriver = args[1];
				newDriver = args.Length > 2 ? args[2] : null;
				// The /type pair is read only when both the switch and its value are present, as
				// in five arguments: /upgrade old new /type user.
				if( args.Length > 4 && "/type".Equals( args[3].ToLower() ) )
				{
					dsnType = args[4];
				}
			}
			else if ( args[0] == "/removedsn" )
			{
				removeDSN = true;
				driver = args[1];
				// This is the same check shifted by one, because /removedsn takes a single driver
				// name, as in /removedsn drv /type system.
				if ( args.Length > 3 && "/type".Equals( args[2].ToLower() ) )
				{
					dsnType = args[3];
				}
			}

			try
			{
				if( upgrade )
				{
					Upgrade( oldDriver, newDriver, dsnType );
				}
				else if( removeDSN )
				{
					RemoveDSN( driver, dsnType );
				}
				else if( !install && !stopService )
				{
					InstallToGac( assemblyFile );
				}
				else if ( install && !stopService )
				{
					RemoveFromGac( assemblyFile );
				}
				else
				{
					StopService( serviceName );
				}
			}
			catch( Exception e )
			{
				Console.WriteLine( e ); 
				// Only /g and /gu set assemblyFile, so only GAC failures reach the log file.
				if( assemblyFile != null )
				{
					WriteToFile( e, assemblyFile );
				}
			}
		}

		private static void StopService( string serviceName )
		{
			ServiceController serviceController = new ServiceController( serviceName );
			// A service in any other state is left alone. If the service has not stopped after the
			// wait, WaitForStatus throws, and Main's catch reports it.
			if( serviceController.Status == ServiceControllerStatus.Running )
			{
				serviceController.Stop();
				// wait up to 5 seconds for the service to stop
				serviceController.WaitForStatus( ServiceControllerStatus.Stopped, TimeSpan.FromSeconds( 5d ) );
			}
		}

		private static void InstallToGac( string assemblyFile )
		{
			Publish pub = new Publish();
			pub.GacInstall( assemblyFile );
			Console.WriteLine( "Assembly registered successfully in the GAC." );
		}

		private static void RemoveFromGac( string assemblyFile )
		{
			Publish pub = new Publish();
			pub.GacRemove( assemblyFile );
			Console.WriteLine( "Assembly removed successfully from the GAC." );
		}

		private static void WriteToFile( Exception ex, string assemblyFile )
		{
			// Errors while logging are swallowed so that they don't replace the exception Main has
			// already printed.
			try
			{
				string content = "Exception while deploying to the GAC:\r\n";
				content += "Assembly file was: " + assemblyFile + "\r\n";
				content += "Exception was:\r\n";
				content += ex.ToString();
				// The same file is overwritten each time, so only the latest failure is kept.
				var folder = Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData );
				var file = Path.Combine( folder, "EvdeFen_deploy.log" );
				File.WriteAllText( file, content );
			}
			catch { }
		}

		private static void Upgrade( string oldDriver, string newDriver, string dsnType )
		{
			if( !String.IsNullOrEmpty( oldDriver ) && !String.IsNullOrEmpty( newDriver ) )
			{
				// The value is lowered so that matching ignores case. An unrecognised value leaves
				// types empty, so no view is touched but the success line still prints.
				dsnType = dsnType.ToLower();
				ODBCDSNTypes[] types = new ODBCDSNTypes[0];
				if( "all".Equals( dsnType ) )
				{
					types = new ODBCDSNTypes[]{ ODBCDSNTypes.LocalMachine32, ODBCDSNTypes.LocalMachine64, ODBCDSNTypes.User32, ODBCDSNTypes.User64 };
				}
				else if( "system".Equals( dsnType ) )
				{
					types = new ODBCDSNTypes[]{ ODBCDSNTypes.LocalMachine32, ODBCDSNTypes.LocalMachine64 };
				}
				else if( "user".Equals( dsnType) )
				{
					types = new ODBCDSNTypes[]{ ODBCDSNTypes.User32, ODBCDSNTypes.User64 };
				}

				foreach( ODBCDSNTypes type in types )
				{
					// Each instance is bound to one registry view when it is built, so every view
					// needs its own.
					ODBCRegistry reg = new ODBCRegistry( type );
					string[] dsns = reg.UpgradeDSN( oldDriver, newDriver );
					foreach( string dsn in dsns )
					{
						Console.WriteLine( "The Driver of DSN '" + dsn + "' is upgrated to '" + newDriver + "'." );
					}
				}

				Console.WriteLine( "Upgrade successfully." );
			}
			else
			{
				Console.WriteLine( "Please specify the driver names." );
			}
		}

		private static void RemoveDSN( string driver, string dsnType )
		{
			if( !String.IsNullOrEmpty( driver ) )
			{
				// The list starts with all four views, and only "system" or "user" in any case
				// narrows it.
				ODBCDSNTypes[] types = new ODBCDSNTypes[]{ ODBCDSNTypes.User32, ODBCDSNTypes.User64, ODBCDSNTypes.LocalMachine32, ODBCDSNTypes.LocalMachine64 };
				if( "system".Equals( dsnType, StringComparison.InvariantCultureIgnoreCase ) )
				{
					types = new ODBCDSNTypes[]{ ODBCDSNTypes.LocalMachine32, ODBCDSNTypes.LocalMachine64 };
				}
				else if( "user".Equals( dsnType, StringComparison.InvariantCultureIgnoreCase ) )
				{
					types = new ODBCDSNTypes[]{ ODBCDSNTypes.User32, ODBCDSNTypes.User64 };
				}

				foreach( ODBCDSNTypes type in types )
				{
					ODBCRegistry reg = new ODBCRegistry( type );
					// ListDSNs swallows registry errors and returns an empty array, so a view that
					// can't be opened is skipped.
					string[] dsns = reg.ListDSNs( driver );
					if( dsns != null )
					{
						foreach( string dsn in dsns )
						{
							// This removes both the data-sources entry and the DSN's own settings
							// key.
							reg.DeleteDSN( dsn );
						}
					}
				}
			}
		}
	}
}
