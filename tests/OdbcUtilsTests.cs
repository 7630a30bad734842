using System;
using System.IO;
using Xunit;

namespace Tests
{
	public class OdbcUtilsTests
	{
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
	}
}
