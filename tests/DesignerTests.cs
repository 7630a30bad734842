using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Configuration;
using System.Data.CData.DrabeDex;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MelmeTro.core;
using ShopStub;
using Xunit;

namespace Tests
{
	// The connection-string editor, the connection's designer and toolbox item, and the adapter designer's preview,
	// as Visual Studio runs them. Under Mono with a display (xvfb-run). Each dialog is worked from a timer while it
	// is shown modally.
	[Collection( "WinForms" )]
	public class DesignerTests
	{
		static DesignerTests()
		{
			// The host's part: Visual Studio makes its designer assembly (Microsoft.VSDesigner) loadable, which the
			// editor reaches by reflection for Server Explorer's connections; here that name leads to the stand-in.
			AppDomain.CurrentDomain.AssemblyResolve += ( sender, e ) =>
				new AssemblyName( e.Name ).Name == "Microsoft.VSDesigner" ? typeof( Microsoft.VSDesigner.Data.VS.VsConnectionManager ).Assembly : null;
		}

		[Fact]
		public void EditorShowsFiltersAndMasksTheSettingsAndOkReturnsTheEditedString()
		{
			var editor = new GMOMakeShopConnectionStringEditor( Services() );
			editor.ConnectionStringBuilder = new GMOMakeShopConnectionStringBuilder( "Shop Id=myshop;Members Access Code=mcode;Password=secret" );
			List<string> all = null, required = null, allAgain = null;
			GridItem opened = null, password = null;

			DialogResult result = ShowDialog( editor, () =>
			{
				MyPropertyGrid grid = editor.Controls.OfType<MyPropertyGrid>().Single();
				opened = grid.SelectedGridItem;
				all = Labels( grid );
				Assert.Equal( "myshop", Item( grid, "Shop Id" ).Value );
				password = Item( grid, "Password" );

				// The grid's toolbar holds the two filter buttons.
				ToolStrip toolbar = grid.Controls.OfType<ToolStrip>().Single();
				toolbar.Items.Cast<ToolStripItem>().Single( i => i.Text == "必須のみ表示" ).PerformClick();
				required = Labels( grid );
				toolbar.Items.Cast<ToolStripItem>().Single( i => i.Text == "すべて表示" ).PerformClick();
				allAgain = Labels( grid );

				// Edited through the grid's entry, then OK.
				GridItem shopId = Item( grid, "Shop Id" );
				shopId.PropertyDescriptor.SetValue( grid.SelectedObject, "othershop" );
				grid.Refresh();
				Assert.Equal( "othershop", Item( grid, "Shop Id" ).Value );
				editor.AcceptButton.PerformClick();
			} );

			Assert.Equal( DialogResult.OK, result );
			Assert.Equal( "Member Authentication Code", opened.Label );
			Assert.Contains( "Auto Cache", all );
			Assert.Contains( "Members Access Code", all );
			Assert.DoesNotContain( "ConnectionString", all );
			Assert.Equal( new[] { "Members Access Code", "Orders Access Code", "Products Access Code", "Shop Id" }, required.OrderBy( n => n ) );
			Assert.Equal( all, allAgain );
			Assert.Equal( PasswordPropertyTextAttribute.Yes, password.PropertyDescriptor.Attributes[typeof( PasswordPropertyTextAttribute )] );
			PropertyInfo isPassword = password.GetType().GetProperty( "IsPassword", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );
			if ( isPassword != null )
			{
				Assert.True( (bool)isPassword.GetValue( password, null ) );
			}
			string edited = editor.ConnectionStringBuilder.ConnectionString;
			Assert.Contains( "shop id=othershop", edited );
			Assert.Contains( "members access code=mcode", edited );
			Assert.Contains( "password=secret", edited );
		}

		[Fact]
		public void BuilderGivesTheGridItsCategoriesDescriptionsOrderAndValueLists()
		{
			var builder = new GMOMakeShopConnectionStringBuilder();
			PropertyDescriptor firewallType = TypeDescriptor.GetProperties( builder )["FirewallType"];

			Assert.Equal( "Firewall", firewallType.Category );
			Assert.Equal( "プロキシベースのファイアウォールで使われるプロトコル。", firewallType.Description );
			Assert.True( firewallType.Converter.GetStandardValuesSupported( new Row( firewallType ) ) );
			Assert.Equal( new[] { "NONE", "TUNNEL", "SOCKS4", "SOCKS5" }, firewallType.Converter.GetStandardValues( new Row( firewallType ) ).Cast<string>() );
			Assert.Equal( "MemberAuthenticationCode", TypeDescriptor.GetDefaultProperty( builder ).Name );
			PropertyDescriptorCollection ordered = TypeDescriptor.GetConverter( builder ).GetProperties( builder );
			Assert.Equal( new[] { "MemberAuthenticationCode", "MembersAccessCode", "OrdersAccessCode", "Password", "ProductsAccessCode", "ShopId", "AutoCache" },
				ordered.Cast<PropertyDescriptor>().Take( 7 ).Select( p => p.Name ) );
		}

		[Fact]
		public void DesignerVerbEditsTheConnectionStringOnOkAndCancelLeavesIt()
		{
			using ( var surface = new DesignSurface( typeof( UserControl ) ) )
			{
				var host = (IDesignerHost)surface.GetService( typeof( IDesignerHost ) );
				var connection = new GMOMakeShopConnection( "shop id=first" );
				host.Container.Add( connection, "connection1" );
				var designer = new GMOMakeShopConnectionDesigner();
				designer.Initialize( connection );

				Assert.Equal( new[] { "接続文字列" }, designer.Verbs.Cast<DesignerVerb>().Select( v => v.Text ) );

				ShowDialogOf<GMOMakeShopConnectionStringEditor>( () => designer.Verbs[0].Invoke(), editor =>
				{
					editor.ConnectionStringBuilder.ShopId = "changed";
					editor.CancelButton.PerformClick();
				} );
				Assert.Equal( "first", ShopId( connection ) );

				ShowDialogOf<GMOMakeShopConnectionStringEditor>( () => designer.Verbs[0].Invoke(), editor =>
				{
					Assert.Equal( "first", editor.ConnectionStringBuilder.ShopId );
					editor.ConnectionStringBuilder.ShopId = "second";
					editor.AcceptButton.PerformClick();
				} );
				Assert.Equal( "second", ShopId( connection ) );
			}
		}

		[Fact]
		public void ToolboxItemCreatesTheConnectionWithAStringLoadedFromServerExplorer()
		{
			// Server Explorer's connections, as the host offers them.
			var connections = new ConnectionStringSettingsCollection();
			connections.Add( new ConnectionStringSettings( "Other provider", "Data Source=x", "System.Data.SqlClient" ) );
			connections.Add( new ConnectionStringSettings( "My shop", "Shop Id=saved;Members Access Code=savedcode;HideConnectionStringInLog=true", "System.Data.CData.GMOMakeShop" ) );
			var services = new ServiceContainer();
			services.AddService( typeof( ConnectionStringSettingsCollection ), connections );
			using ( var surface = new DesignSurface( services, typeof( UserControl ) ) )
			{
				var host = (IDesignerHost)surface.GetService( typeof( IDesignerHost ) );
				ToolboxItem item = new GMOMakeShopConnectionToolboxItem();

				IComponent[] created = null;
				ShowDialogOf<GMOMakeShopConnectionStringEditor>( () => created = item.CreateComponents( host, new Hashtable() ), editor =>
				{
					// Only the provider's own connection is offered; Load puts its settings in the grid.
					ComboBox existing = editor.Controls.OfType<ComboBox>().Single();
					Assert.Equal( new[] { "My shop" }, existing.Items.Cast<ConnectionInfo>().Select( c => c.ConnectionName ) );
					existing.SelectedIndex = 0;
					editor.Controls.OfType<Button>().Single( b => b.Text == "読み込み" ).PerformClick();
					Assert.Equal( "saved", editor.ConnectionStringBuilder.ShopId );
					editor.AcceptButton.PerformClick();
				} );

				GMOMakeShopConnection connection = Assert.IsType<GMOMakeShopConnection>( Assert.Single( created ) );
				Assert.Contains( connection, host.Container.Components.Cast<IComponent>() );
				var settings = new GMOMakeShopConnectionStringBuilder( connection.ConnectionString );
				Assert.Equal( "saved", settings.ShopId );
				Assert.Equal( "savedcode", settings.MembersAccessCode );
				Assert.Contains( "hideconnectionstringinlog=true", connection.ConnectionString );
			}
		}

		[Fact]
		public void TestButtonTestsTheConnection()
		{
			using ( var shop = new ShopServer() )
			{
				shop.Start( 0 );
				// HideConnectionStringInLog is a hidden setting: the tested connection keeps it, as the editor's string does.
				string log = System.IO.Path.GetTempFileName();
				var editor = new GMOMakeShopConnectionStringEditor( Services() );
				editor.ConnectionStringBuilder = new GMOMakeShopConnectionStringBuilder( "Shop Id=" + ShopServer.ShopId
					+ ";Members Access Code=" + ShopServer.MembersAccessCode + ";Orders Access Code=" + ShopServer.OrdersAccessCode
					+ ";Products Access Code=" + ShopServer.ProductsAccessCode + ";Member Authentication Code=" + ShopServer.MemberAuthenticationCode
					+ ";Other=\"BaseURL=" + shop.BaseUrl + "\";Logfile=" + log + ";Verbosity=2;HideConnectionStringInLog=true" );
				string message = null;

				ShowDialog( editor, () =>
				{
					// The result comes in a message box, closed from the timer once it shows.
					Form box = null;
					var timer = new Timer { Interval = 50 };
					timer.Tick += ( sender, e ) =>
					{
						box = Application.OpenForms.Cast<Form>().FirstOrDefault( f => f != editor && f.Visible );
						if ( box != null )
						{
							timer.Stop();
							message = string.Join( "\n", box.GetType().GetFields( BindingFlags.Instance | BindingFlags.NonPublic )
								.Where( f => f.FieldType == typeof( string ) ).Select( f => (string)f.GetValue( box ) ) );
							box.Close();
						}
					};
					timer.Start();
					editor.Controls.OfType<Button>().Single( b => b.Text == "接続テスト" ).PerformClick();
					timer.Dispose();
					Assert.True( editor.Enabled );
					editor.CancelButton.PerformClick();
				} );

				Assert.Contains( "テスト接続に成功しました。", message );
				string[] logged = System.IO.File.ReadAllLines( log ).Where( l => l.Contains( "Connection String:" ) ).ToArray();
				System.IO.File.Delete( log );
				Assert.NotEmpty( logged );
				Assert.All( logged, l => Assert.EndsWith( "Connection String: ***connection string masked***", l ) );
			}
		}

		[Fact]
		public void AdapterPreviewVerbShowsTheExpiryChecksRefusal()
		{
			using ( var shop = new Shop() )
			using ( var surface = new DesignSurface( typeof( UserControl ) ) )
			{
				var host = (IDesignerHost)surface.GetService( typeof( IDesignerHost ) );
				var adapter = (GMOMakeShopDataAdapter)host.CreateComponent( typeof( GMOMakeShopDataAdapter ) );
				adapter.SelectCommand = new GMOMakeShopCommand( "SELECT MemberId FROM Members", new GMOMakeShopConnection( shop.ConnectionString ) );
				var designer = new GMOMakeShopDataAdapterDesigner();
				designer.Initialize( adapter );
				string shown = null;

				ShowDialogOf<Microsoft.VSDesigner.Data.VS.DataPreviewDialog>( () => designer.Verbs[2].Invoke(), dialog =>
				{
					shown = dialog.Controls.OfType<Label>().Single().Text;
					dialog.CancelButton.PerformClick();
				} );
				Assert.Contains( "has expired", shown );
			}
		}

		private static string ShopId( GMOMakeShopConnection connection )
		{
			return new GMOMakeShopConnectionStringBuilder( connection.ConnectionString ).ShopId;
		}

		private static IServiceProvider Services()
		{
			return new ServiceContainer();
		}

		// A grid row's context, as a property's converter is given it.
		private sealed class Row : ITypeDescriptorContext
		{
			public Row( PropertyDescriptor property )
			{
				PropertyDescriptor = property;
			}

			public PropertyDescriptor PropertyDescriptor { get; private set; }
			public IContainer Container { get { return null; } }
			public object Instance { get { return null; } }
			public void OnComponentChanged() { }
			public bool OnComponentChanging() { return true; }
			public object GetService( Type serviceType ) { return null; }
		}

		// Shows the form modally and runs the action once it is on screen; an assertion that fails in the action
		// closes the form and is thrown again here.
		private static DialogResult ShowDialog( Form form, Action action )
		{
			DialogResult result = DialogResult.None;
			ShowDialogOf<Form>( () => result = form.ShowDialog(), shown =>
			{
				Assert.Same( form, shown );
				action();
			} );
			return result;
		}

		// Runs show, which opens a dialog of type T modally, and works the dialog with the action.
		private static void ShowDialogOf<T>( Action show, Action<T> action ) where T : Form
		{
			Exception failure = null;
			var timer = new Timer { Interval = 50 };
			timer.Tick += ( sender, e ) =>
			{
				T editor = Application.OpenForms.OfType<T>().FirstOrDefault( f => f.Visible );
				if ( editor == null )
				{
					return;
				}
				timer.Stop();
				try
				{
					action( editor );
				}
				catch ( Exception ex )
				{
					failure = ex;
					editor.DialogResult = DialogResult.Abort;
				}
			};
			timer.Start();
			try
			{
				show();
			}
			finally
			{
				timer.Dispose();
			}
			if ( failure != null )
			{
				throw new Exception( "In the dialog: " + failure.Message, failure );
			}
		}

		// The labels of the properties the grid lists (category rows left out).
		private static List<string> Labels( PropertyGrid grid )
		{
			return Entries( grid ).Where( i => i.GridItemType == GridItemType.Property ).Select( i => i.Label ).ToList();
		}

		private static GridItem Item( PropertyGrid grid, string label )
		{
			return Entries( grid ).Single( i => i.GridItemType == GridItemType.Property && i.Label == label );
		}

		private static IEnumerable<GridItem> Entries( PropertyGrid grid )
		{
			GridItem root = grid.SelectedGridItem;
			while ( root.Parent != null )
			{
				root = root.Parent;
			}
			return Flatten( root.GridItems );
		}

		private static IEnumerable<GridItem> Flatten( GridItemCollection items )
		{
			foreach ( GridItem item in items )
			{
				yield return item;
				foreach ( GridItem child in Flatten( item.GridItems ) )
				{
					yield return child;
				}
			}
		}
	}
}
