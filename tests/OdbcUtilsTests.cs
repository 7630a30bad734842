using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
	public class OdbcUtilsTests
	{
		// DSNs made with the program's own ODBCRegistry (run by Mono's csharp in the same environment as
		// the program): "Shop" on "Old Driver", as a system and as a user DSN.
		private const string CreateDsns = @"using Microsoft.Win32;
using OdbcCoreInternal;
foreach( string driver in new[] { ""Old Driver"", ""New Driver"" } )
{
	using( RegistryKey key = Registry.LocalMachine.CreateSubKey( @""SOFTWARE\ODBC\ODBCINST.INI\"" + driver ) )
		key.SetValue( ""Driver"", ""/opt/"" + driver + "".so"" );
}
ODBCRegistry.CreateDSN( ODBCDSNTypes.LocalMachine64 | ODBCDSNTypes.User64, ""Shop"", ""Old Driver"" );
";

		// Per view: the DSNs on the old driver, those on the new one, and Shop's driver path.
		private const string ReadDsns = @"using OdbcCoreInternal;
foreach( ODBCDSNTypes type in new[] { ODBCDSNTypes.LocalMachine64, ODBCDSNTypes.User64 } )
{
	ODBCRegistry reg = new ODBCRegistry( type );
	Console.WriteLine( type + "": "" + string.Join( "","", reg.ListDSNs( ""Old Driver"" ) ) + "" / "" + string.Join( "","", reg.ListDSNs( ""New Driver"" ) ) + "" / "" + reg.GetDSNSetting( ""Shop"", ""Driver"" ) );
}
";

		[Fact]
		public void FewerThanTwoArgumentsPrintsUsage()
		{
			var output = new StringWriter();
			var saved = Console.Out;
			Console.SetOut( output );
			try
			{
				EvdeFen.Program.Main( new[] { "/upgrade" } );
			}
			finally
			{
				Console.SetOut( saved );
			}
			Assert.Contains( "ODBCUtils.exe /upgrade", output.ToString() );
			Assert.Contains( "ODBCUtils.exe /removedsn", output.ToString() );
		}

		[Fact]
		public void UpgradeMovesTheDsnsToTheNewDriver()
		{
			InTempFolder( dir =>
			{
				var registry = RegistryIn( dir );
				Csharp( registry, CreateDsns );

				string output = Run( "ODBCUtils.exe", registry, "/upgrade", "Old Driver", "New Driver" );

				Assert.Contains( "Upgrade successfully.", output );
				Assert.Equal( "LocalMachine64:  / Shop / /opt/New Driver.so\nUser64:  / Shop / /opt/New Driver.so\n", Csharp( registry, ReadDsns ) );
			} );
		}

		[Fact]
		public void RemoveDsnRemovesTheDriversDsnsOfTheType()
		{
			InTempFolder( dir =>
			{
				var registry = RegistryIn( dir );
				Csharp( registry, CreateDsns );

				Run( "ODBCUtils.exe", registry, "/removedsn", "Old Driver", "/type", "system" );

				Assert.Equal( "LocalMachine64:  /  / \nUser64: Shop /  / /opt/Old Driver.so\n", Csharp( registry, ReadDsns ) );
			} );
		}

		[Fact]
		public void GacInstallsAndRemovesAnAssembly()
		{
			InTempFolder( dir =>
			{
				string assembly = Path.Combine( dir, "xunit.abstractions.dll" );
				File.Copy( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "xunit.abstractions.dll" ), assembly );
				var gac = new Dictionary<string, string> { { "MONO_GAC_PREFIX", Path.Combine( dir, "prefix" ) } };
				string installed = Path.Combine( dir, "prefix", "lib", "mono", "gac", "xunit.abstractions" );

				Assert.Contains( "Assembly registered successfully in the GAC.", Run( "ODBCUtils.exe", gac, "/g", assembly ) );
				Assert.True( Directory.Exists( installed ) );

				Assert.Contains( "Assembly removed successfully from the GAC.", Run( "ODBCUtils.exe", gac, "/gu", assembly ) );
				Assert.False( Directory.Exists( installed ) );
			} );
		}

		[Fact]
		public void FailingGacInstallWritesTheLog()
		{
			InTempFolder( dir =>
			{
				string missing = Path.Combine( dir, "missing.dll" );
				Directory.CreateDirectory( Path.Combine( dir, "config" ) );
				var environment = new Dictionary<string, string> { { "MONO_GAC_PREFIX", Path.Combine( dir, "prefix" ) }, { "XDG_CONFIG_HOME", Path.Combine( dir, "config" ) } };

				Run( "ODBCUtils.exe", environment, "/g", missing );

				string log = File.ReadAllText( Path.Combine( dir, "config", "EvdeFen_deploy.log" ) );
				Assert.Contains( "Assembly file was: " + missing, log );
				Assert.Contains( "gacutil -i", log );
			} );
		}

		[Fact]
		public void StopServiceStopsARunningServiceAndLeavesAStoppedOne()
		{
			InTempFolder( dir =>
			{
				var services = new Dictionary<string, string> { { "SERVICE_STATE_DIR", dir } };
				string running = Path.Combine( dir, "Shop Sync" );
				string stopped = Path.Combine( dir, "Shop Report" );
				File.WriteAllText( running, "Running" );
				File.WriteAllText( stopped, "Stopped" );
				var untouched = new DateTime( 2001, 1, 1 );
				File.SetLastWriteTime( stopped, untouched );

				Assert.Equal( "", Run( "ODBCUtils.exe", services, "/stop-service", "Shop Sync" ) );
				Assert.Equal( "", Run( "ODBCUtils.exe", services, "/stop-service", "Shop Report" ) );

				Assert.Equal( "Stopped", File.ReadAllText( running ) );
				Assert.Equal( untouched, File.GetLastWriteTime( stopped ) );
			} );
		}

		// Mono's file-backed registry: LocalMachine under MONO_REGISTRY_PATH, CurrentUser under $HOME/.mono.
		private static Dictionary<string, string> RegistryIn( string dir )
		{
			return new Dictionary<string, string> { { "MONO_REGISTRY_PATH", Path.Combine( dir, "machine" ) }, { "HOME", Path.Combine( dir, "home" ) } };
		}

		private static string Csharp( Dictionary<string, string> environment, string script )
		{
			string file = Path.Combine( environment["HOME"], "..", Guid.NewGuid() + ".cs" );
			File.WriteAllText( file, script );
			return Start( "csharp", environment, "-r:" + Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "ODBCUtils.exe" ), file );
		}

		// Runs a program as built (beside the tests) under mono and returns what it prints.
		internal static string Run( string program, Dictionary<string, string> environment, params string[] args )
		{
			var arguments = new List<string> { Path.Combine( AppDomain.CurrentDomain.BaseDirectory, program ) };
			arguments.AddRange( args );
			return Start( "mono", environment, arguments.ToArray() );
		}

		private static string Start( string command, Dictionary<string, string> environment, params string[] args )
		{
			var info = new ProcessStartInfo( command, "\"" + string.Join( "\" \"", args ) + "\"" );
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			foreach( var variable in environment )
			{
				info.EnvironmentVariables[variable.Key] = variable.Value;
			}
			using( var process = Process.Start( info ) )
			{
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		internal static void InTempFolder( Action<string> test )
		{
			string dir = Path.Combine( Path.GetTempPath(), "programs-" + Guid.NewGuid() );
			Directory.CreateDirectory( dir );
			try
			{
				test( dir );
			}
			finally
			{
				Directory.Delete( dir, true );
			}
		}
	}
}
