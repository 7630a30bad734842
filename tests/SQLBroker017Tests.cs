using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DataAccess;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using Xunit;

namespace Tests
{
	// The SQL gateway as its start (programs/SQLBroker) runs it: the service dialog's add path over the settings
	// store the start hands in, and the data source a service's database gets from its driver, each as far as it
	// runs without 017's hidden strings (the window itself stops at the first one, DaemonManager.Configure: README).
	[Collection( "WinForms" )]
	public class SQLBroker017Tests
	{
		// The provider of this project as a gateway database's Driver: "type, assembly", which 015's
		// ProviderBase loads by reflection (the library's assembly is Library, not the invariant name).
		internal const string ShopDriver = "System.Data.CData.DrabeDex.GMOMakeShopProviderFactory, Library";

		private static string NewStore( params string[] names )
		{
			string path = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString(), "SQLBroker.ini" );
			var settings = new SQLBrokerSettings
			{
				Services = new JavaArrayList<SQLBrokerServiceInfo>(),
				Users = new JavaArrayList<SQLBrokerUserInfo>(),
				Advanced = new SQLBrokerAdvancedInfo { IdleConnectionTimeout = 20, MaxConnections = 5, Logs = new SQLBrokerLogInfo() },
				SSHGateway = new SQLBrokerSSHGatewayInfo { Port = 22, ReconnectCount = 1 },
			};
			foreach ( string name in names )
			{
				var service = new SQLBrokerServiceInfo { Name = name, ServiceType = name.Substring( 5 ), LocalHost = "127.0.0.1", LocalPort = 14330 + settings.Services.Size(),
					Logs = new SQLBrokerLogInfo(), Databases = new JavaArrayList<SQLBrokerDatabaseInfo>(), Privileges = new JavaArrayList<SQLBrokerPrivilegeInfo>() };
				service.Databases.Add( new SQLBrokerDatabaseInfo { Name = "shop", Driver = ShopDriver, ConnectionString = "Other=\"BaseURL=http://127.0.0.1:1/api/\";" } );
				settings.Services.Add( service );
			}
			new SQLBrokerSettingsFile( path ).WriteSettings( settings );
			return path;
		}

		// Add Service: a name another service has (case ignored, as the window's check) keeps the dialog open;
		// a free one closes it with OK, and the service Save writes is read back by the next start.
		[Fact]
		public void AServiceAddedThroughTheDialogIsStoredAndReadBackAndATakenNameKeepsItOpen()
		{
			string path = NewStore( "shop-mysql", "shop-tds" );
			SQLBrokerSettings settings = new SQLBrokerSettingsFile( path ).ReadSettings();
			var form = new ServiceForm();
			form.LoadService( new SQLBrokerServiceInfo { LocalHost = "127.0.0.1", LocalPort = 1433, Logs = new SQLBrokerLogInfo(),
				Databases = new JavaArrayList<SQLBrokerDatabaseInfo>(), Privileges = new JavaArrayList<SQLBrokerPrivilegeInfo>() } );
			bool stayedOpen = false;
			Exception failure = null;
			var timer = new Timer { Interval = 50 };
			timer.Tick += ( sender, e ) =>
			{
				if ( !form.Visible )
				{
					return;
				}
				timer.Stop();
				try
				{
					TextBox[] boxes = GatewayDialogTests.All( form ).OfType<TextBox>().Where( box => !( box.Parent is NumericUpDown ) ).ToArray();
					boxes[0].Text = "SHOP-TDS";
					boxes[1].Text = "tds";
					( (Button)form.AcceptButton ).PerformClick();
					stayedOpen = form.Visible && form.DialogResult == DialogResult.None;
					boxes[0].Text = "shop-tds2";
					GatewayDialogTests.All( form ).OfType<NumericUpDown>().First().Value = 14339;
					( (Button)form.AcceptButton ).PerformClick();
				}
				catch ( Exception ex )
				{
					failure = ex;
					form.DialogResult = DialogResult.Abort;
				}
			};
			timer.Start();
			DialogResult result;
			try
			{
				result = form.ShowAddDialog( new CancelEventHandler( ( sender, e ) =>
					e.Cancel = settings.Services.Any( s => string.Equals( (string)sender, s.Name, StringComparison.CurrentCultureIgnoreCase ) ) ) );
			}
			finally
			{
				timer.Dispose();
			}
			Assert.Null( failure );
			Assert.True( stayedOpen );
			Assert.Equal( DialogResult.OK, result );
			settings.Services.Add( form.GetServiceInfo() );
			new SQLBrokerSettingsFile( path ).WriteSettings( settings );

			SQLBrokerServiceInfo added = new SQLBrokerSettingsFile( path ).ReadSettings().Services.Get( 2 );
			Assert.Equal( "shop-tds2", added.Name );
			Assert.Equal( "tds", added.ServiceType );
			Assert.Equal( 14339, added.LocalPort );
		}
	}

	// A started service's databases: DaemonManager registers an ADODaemonDSFactory for each database's Driver
	// (its CreateDaemon stops before, at the service type's hidden name); the factory's source is a
	// ConnectionDataSource over the data access 015 picks for that driver, here this project's provider.
	public class DaemonDataSource017Tests
	{
		[Fact]
		public void ADatabaseGetsTheDataSourceOfTheProviderItsDriverNames()
		{
			using ( var shop = new Shop() )
			{
				Assert.IsType<ConnectionDataSource>( new ADODaemonDSFactory().CreateDataSource( "shop", SQLBroker017Tests.ShopDriver, shop.ConnectionString, null ) );
				EvdeFen.Sql.IDataAccess chain = new ADODataConnection( SQLBroker017Tests.ShopDriver, shop.ConnectionString ).GetDataContextChain();
				Assert.IsType<App.Messaging.CDataSqlProvider>( chain );
				chain.Connect();
				Assert.Contains( "MemberId", chain.GetColumns( null, null, "Members" ).Select( c => c.GetColumnName() ) );
				chain.Disconnect();
			}
		}
	}
}
