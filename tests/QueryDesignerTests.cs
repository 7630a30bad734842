using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EvdeFen.SSRS;
using Microsoft.DataWarehouse.Controls;
using Microsoft.ReportingServices.DataProcessing;
using Xunit;

namespace Tests
{
	// The SSRS query designer, given a data source and a dataset's command as the Report Designer gives them
	// (examples/QueryDesignerHost).
	[Collection( "WinForms" )]
	public class QueryDesignerTests
	{
		private sealed class Connection : IDbConnection
		{
			public string ConnectionString { get; set; }
		}

		private sealed class Command : IDbCommand
		{
			public string CommandText { get; set; }

			public int CommandTimeout { get; set; }

			public CommandType CommandType { get; set; }
		}

		[Fact]
		public void ShowsTheQueryInItsBuilderAndKeepsItsEdits()
		{
			var designer = new GMOMakeShopQueryDesigner();
			Assert.Equal( new[] { CommandType.Text, CommandType.StoredProcedure }, designer.SupportedCommandTypes );

			Assert.False( designer.InitializeQueryDesigner() );

			var command = new Command { CommandText = "SELECT * FROM Members", CommandTimeout = 30, CommandType = CommandType.Text };
			designer.Initialize( new ServiceContainer(), new Connection { ConnectionString = "Shop Id=myshop" }, command );
			Assert.True( designer.InitializeQueryDesigner() );
			var builder = designer.Controls.OfType<QueryBuilderCtlWithToolBar>().Single();
			Assert.Equal( "System.Data.CData.GMOMakeShop", builder.ProviderInvariantName );
			Assert.Equal( "Shop Id=myshop", builder.ConnString );
			Assert.Equal( 30, builder.CommandTimeOut );
			Assert.NotNull( typeof( Microsoft.ReportingServices.QueryDesigners.VDTQueryDesigner )
				.GetField( "m_ToolBar", BindingFlags.Instance | BindingFlags.NonPublic ).GetValue( designer ) );
			var text = builder.Controls.OfType<TextBox>().Single();
			Assert.Equal( "SELECT * FROM Members", text.Text );
			text.Text = "SELECT Email FROM Members";
			Assert.Equal( "SELECT Email FROM Members", builder.InitDml );

			command.CommandType = CommandType.StoredProcedure;
			Assert.True( designer.InitializeQueryDesigner() );
			command.CommandType = CommandType.TableDirect;
			Assert.False( designer.InitializeQueryDesigner() );
		}
	}
}
