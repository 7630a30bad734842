using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using Xunit;

namespace Tests
{
	// The SQL gateway's user dialog, worked from a timer while it is shown modally (under xvfb-run).
	[Collection( "WinForms" )]
	public class GatewayDialogTests
	{
		[Fact]
		public void UserDialogKeepsARejectedNameOpenAndSetsThePrivilegesOfTheCheckedServices()
		{
			var user = new SQLBrokerUserInfo { Username = "admin", Password = "x", IsAdmin = false };
			var privileges = new[]
			{
				new SQLBrokerPrivilegeInfo { ServiceName = "A", Privileges = 8 },
				new SQLBrokerPrivilegeInfo { ServiceName = "B", Privileges = 0 },
				new SQLBrokerPrivilegeInfo { ServiceName = "C", Privileges = 4 },
			};
			var form = new UserForm();
			form.LoadUser( user, privileges );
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
					TextBox name = All( form ).OfType<TextBox>().First();
					CheckedListBox services = All( form ).OfType<CheckedListBox>().Single();
					name.Text = "taken";
					( (Button)form.AcceptButton ).PerformClick();
					stayedOpen = form.Visible && form.DialogResult == DialogResult.None;
					name.Text = "bob";
					services.SetItemChecked( 1, true );
					services.SetItemChecked( 2, false );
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
				result = form.ShowAddDialog( new CancelEventHandler( ( sender, e ) => e.Cancel = (string)sender == "taken" ) );
			}
			finally
			{
				timer.Dispose();
			}
			Assert.Null( failure );
			Assert.True( stayedOpen );
			Assert.Equal( DialogResult.OK, result );
			Assert.Equal( "bob", form.GetUserInfo().Username );
			Assert.Equal( new[] { 8, 1, 0 }, form.GetPrivileges().Select( p => p.Privileges ).ToArray() );
			Assert.All( form.GetPrivileges(), p => Assert.Equal( "bob", p.Username ) );
		}

		internal static Control[] All( Control parent )
		{
			return parent.Controls.Cast<Control>().SelectMany( c => new[] { c }.Concat( All( c ) ) ).ToArray();
		}
	}
	// The gateway's settings store, as the start hands it to the window: what Save writes is what
	// the next start reads.
	public class GatewaySettingsTests
	{
		[Fact]
		public void SavedSettingsAreReadBackAfterARestartAndABadNumberIsReported()
		{
			string path = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString(), "SQLBroker.ini" );
			var settings = new SQLBrokerSettings
			{
				Services = new JavaArrayList<SQLBrokerServiceInfo>(),
				Users = new JavaArrayList<SQLBrokerUserInfo>(),
				Advanced = new SQLBrokerAdvancedInfo { RunAsService = false, IdleConnectionTimeout = 7, MaxConnections = 3, Logs = new SQLBrokerLogInfo { Enabled = true, LogFile = "a=b;c.log", LogMode = 2 } },
				SSHGateway = new SQLBrokerSSHGatewayInfo { Host = "127.0.0.1", Port = 2222, AutoReconnect = true, ReconnectCount = 4 },
			};
			foreach ( string name in new[] { "shop-mysql", "shop-tds" } )
			{
				var service = new SQLBrokerServiceInfo { Name = name, ServiceType = name.Substring( 5 ), LocalHost = "127.0.0.1", LocalPort = 3306, Logs = new SQLBrokerLogInfo(),
					Databases = new JavaArrayList<SQLBrokerDatabaseInfo>(), Privileges = new JavaArrayList<SQLBrokerPrivilegeInfo>() };
				service.Databases.Add( new SQLBrokerDatabaseInfo { Name = "shop", Driver = "System.Data.CData.GMOMakeShop", ConnectionString = "Other=\"BaseURL=http://127.0.0.1:1/api/\";" } );
				service.Privileges.Add( new SQLBrokerPrivilegeInfo { Username = "bob", Privileges = 5 } );
				settings.Services.Add( service );
			}
			settings.Users.Add( new SQLBrokerUserInfo { Username = "bob", Password = "p#1", IsAdmin = true } );
			new SQLBrokerSettingsFile( path ).WriteSettings( settings );

			var store = new SQLBrokerSettingsFile( path );
			SQLBrokerSettings read = store.ReadSettings();
			Assert.Equal( 0, store.GetErrors() );
			Assert.Equal( new[] { "shop-mysql", "shop-tds" }, read.Services.Select( s => s.Name ).ToArray() );
			SQLBrokerServiceInfo tds = read.Services.Get( 1 );
			Assert.Equal( "tds", tds.ServiceType );
			Assert.Equal( 3306, tds.LocalPort );
			Assert.Equal( "Other=\"BaseURL=http://127.0.0.1:1/api/\";", tds.Databases.Get( 0 ).ConnectionString );
			Assert.Equal( "shop-tds", tds.Privileges.Get( 0 ).ServiceName );
			Assert.Equal( 5, tds.Privileges.Get( 0 ).Privileges );
			Assert.Equal( "p#1", read.Users.Get( 0 ).Password );
			Assert.True( read.Users.Get( 0 ).IsAdmin );
			Assert.Equal( "a=b;c.log", read.Advanced.Logs.LogFile );
			Assert.Equal( 7, read.Advanced.IdleConnectionTimeout );
			Assert.Equal( 2222, read.SSHGateway.Port );
			Assert.Equal( 4, read.SSHGateway.ReconnectCount );

			File.WriteAllText( path, File.ReadAllText( path ).Replace( "Port=2222", "Port=twenty" ) );
			read = store.ReadSettings();
			Assert.Equal( 1, store.GetErrors() );
			Assert.Equal( "Port", store.GetErrorAttribute( 0 ) );
			Assert.Equal( 22, read.SSHGateway.Port );
		}
	}
}
