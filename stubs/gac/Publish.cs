// Stand-in for System.EnterpriseServices.Internal.Publish, whose GacInstall and GacRemove throw
// NotImplementedException under Mono: those two members only, compiled into ODBCUtils. They run Mono's
// gacutil (GacInstall: "gacutil -i <file>", GacRemove: "gacutil -us <file>", which removes the assembly
// named by the file) and throw with gacutil's output when it fails. When MONO_GAC_PREFIX is set, gacutil
// works on the GAC under its first prefix ("-gacdir <prefix>/lib"), the one Mono then loads from.
using System;
using System.Diagnostics;
using System.IO;

namespace System.EnterpriseServices.Internal
{
	internal class Publish
	{
		public void GacInstall( string AssemblyPath )
		{
			Gacutil( "-i", AssemblyPath );
		}

		public void GacRemove( string AssemblyPath )
		{
			Gacutil( "-us", AssemblyPath );
		}

		private static void Gacutil( string command, string assemblyPath )
		{
			string arguments = command + " \"" + assemblyPath + "\"";
			string prefix = Environment.GetEnvironmentVariable( "MONO_GAC_PREFIX" );
			if( !String.IsNullOrEmpty( prefix ) )
			{
				arguments += " -gacdir \"" + Path.Combine( prefix.Split( Path.PathSeparator )[0], "lib" ) + "\"";
			}

			ProcessStartInfo info = new ProcessStartInfo( "gacutil", arguments );
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			using( Process gacutil = Process.Start( info ) )
			{
				string output = gacutil.StandardOutput.ReadToEnd();
				gacutil.WaitForExit();
				if( gacutil.ExitCode != 0 )
				{
					throw new InvalidOperationException( "gacutil " + arguments + " failed: " + output.Trim() );
				}
			}
		}
	}
}
