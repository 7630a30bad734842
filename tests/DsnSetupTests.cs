using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tests
{
	public class DsnSetupTests
	{
		[Fact]
		public void AddsTheSystemDsn()
		{
			OdbcUtilsTests.InTempFolder( dir =>
			{
				// unixODBC's files: the driver named in the code, whose setup library is the stand-in beside
				// the program, an empty system odbc.ini and a user odbc.ini that must stay untouched.
				string setup = Path.Combine( System.AppDomain.CurrentDomain.BaseDirectory, "libodbcsetup.so" );
				File.WriteAllText( Path.Combine( dir, "odbcinst.ini" ), "[CData ODBC Driver for SharePoint]\nSetup=" + setup + "\n" );
				File.WriteAllText( Path.Combine( dir, "odbc.ini" ), "" );
				var odbc = new Dictionary<string, string> { { "ODBCSYSINI", dir }, { "ODBCINSTINI", "odbcinst.ini" }, { "ODBCINI", Path.Combine( dir, "user.ini" ) } };

				OdbcUtilsTests.Run( "DsnSetup.exe", odbc );

				Assert.Equal( "[CData SharePoint Source]\nDriver=CData ODBC Driver for SharePoint\nPLAT=AUTO", File.ReadAllText( Path.Combine( dir, "odbc.ini" ) ).Trim() );
				Assert.False( File.Exists( Path.Combine( dir, "user.ini" ) ) );
			} );
		}
	}
}
