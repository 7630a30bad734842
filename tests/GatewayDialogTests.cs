using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using MelmeTro.core;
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

		private static Control[] All( Control parent )
		{
			return parent.Controls.Cast<Control>().SelectMany( c => new[] { c }.Concat( All( c ) ) ).ToArray();
		}
	}
}
