// Example: Visual Studio's part for the provider's design-time classes. Like the forms designer it opens a
// design surface, lists Server Explorer's connections (here one to the shop API stand-in, started on a free
// port of 127.0.0.1), makes the connection's toolbox item by its type name and lets it create the connection,
// which opens the connection-string editor (Load a saved connection, Test it, OK or Cancel). It makes the data
// adapter's toolbox item the same way (on this runtime it shows its version message and adds a plain adapter)
// and adds a command that the adapter selects with. Then it makes the connection's, the adapter's and the
// command's designers and runs each of their verbs. Last, as Server Explorer does, it creates the provider's
// connection support and equivalency comparer by their registered type names, asks the comparer whether the
// saved connection is the one the editor made, and runs a query through the support on the saved connection.
// The previews and the query stop at the provider's beta-expiry check, whose message they show.
//
// Usage: mono DesignerHost.exe [seconds]   (needs a display; with seconds, each editor loads the first saved
// connection and is closed with OK after that time, and each other dialog is closed, e.g. under xvfb-run -a)
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Configuration;
using System.Data.Common;
using System.Data.CData.DrabeDex;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.VisualStudio.Data.Framework;
using Microsoft.VisualStudio.Data.Framework.AdoDotNet;
using Microsoft.VisualStudio.Data.Services;
using Microsoft.VisualStudio.Data.Services.SupportEntities;

using ShopStub;

namespace DesignerHost
{
	internal static class Program
	{
		[STAThread]
		private static int Main(string[] args)
		{
			// Visual Studio's designer assembly, which the editor reaches by name for Server Explorer's
			// connections: that name leads to the stand-in built into the library.
			Assembly library = typeof(GMOMakeShopConnectionStringEditor).Assembly;
			AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => new AssemblyName(e.Name).Name == "Microsoft.VSDesigner" ? library : null;
			if (args.Length > 0)
			{
				CloseEditorsAfter(int.Parse(args[0]) * 1000);
			}

			ShopServer shop = new ShopServer();
			shop.Start(0);
			try
			{
				ConnectionStringSettingsCollection serverExplorer = new ConnectionStringSettingsCollection();
				serverExplorer.Add(new ConnectionStringSettings("GMOMakeShop stand-in", "Shop Id=" + ShopServer.ShopId
					+ ";Members Access Code=" + ShopServer.MembersAccessCode + ";Orders Access Code=" + ShopServer.OrdersAccessCode
					+ ";Products Access Code=" + ShopServer.ProductsAccessCode + ";Member Authentication Code=" + ShopServer.MemberAuthenticationCode
					+ ";Other=\"BaseURL=" + shop.BaseUrl + "\"", "System.Data.CData.GMOMakeShop"));
				ServiceContainer services = new ServiceContainer();
				services.AddService(typeof(ConnectionStringSettingsCollection), serverExplorer);

				using (DesignSurface surface = new DesignSurface(services, typeof(UserControl)))
				{
					IDesignerHost host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));

					ToolboxItem item = (ToolboxItem)Activator.CreateInstance(library.GetType("System.Data.CData.DrabeDex.GMOMakeShopConnectionToolboxItem", true));
					GMOMakeShopConnection connection = (GMOMakeShopConnection)item.CreateComponents(host, new Hashtable())[0];
					Console.WriteLine("Created the connection: " + connection.ConnectionString);

					ToolboxItem adapterItem = (ToolboxItem)Activator.CreateInstance(library.GetType("System.Data.CData.DrabeDex.GMOMakeShopDataAdapterToolboxItem", true));
					GMOMakeShopDataAdapter adapter = (GMOMakeShopDataAdapter)adapterItem.CreateComponents(host)[0];
					GMOMakeShopCommand command = (GMOMakeShopCommand)host.CreateComponent(typeof(GMOMakeShopCommand));
					command.CommandText = "SELECT * FROM Members";
					command.Connection = connection;
					adapter.SelectCommand = command;

					RunVerbs(new GMOMakeShopConnectionDesigner(), connection);
					Console.WriteLine("After the verb: " + connection.ConnectionString);
					RunVerbs(new GMOMakeShopDataAdapterDesigner(), adapter);
					RunVerbs(new GMOMakeShopCommandDesigner(), command);

					DataConnectionEquivalencyComparer comparer = (DataConnectionEquivalencyComparer)Activator.CreateInstance(library.GetType("System.Data.CData.DrabeDex.GMOMakeShopConnectionEquivalencyComparer", true));
					Console.WriteLine("Saved connection is the editor's: " + comparer.Equals(new ConnectionProperties(serverExplorer[0].ConnectionString), new ConnectionProperties(connection.ConnectionString)));
				}

				AdoDotNetConnectionSupport support = (AdoDotNetConnectionSupport)Activator.CreateInstance(library.GetType("System.Data.CData.DrabeDex.GMOMakeShopConnectionSupport", true));
				DbConnection saved = GMOMakeShopProviderFactory.Instance.CreateConnection();
				saved.ConnectionString = serverExplorer[0].ConnectionString;
				support.Initialize(saved);
				support.Connection.Open();
				Console.WriteLine("Server Explorer's connection: " + support.Connection.State);
				try
				{
					support.Execute("SELECT * FROM Members", DataCommandType.Text, null, 30).Dispose();
				}
				catch (Exception e)
				{
					// The expiry check's refusal.
					Console.WriteLine("Query: " + e.Message);
				}
				return 0;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				return 1;
			}
			finally
			{
				shop.Stop();
			}
		}

		private static void RunVerbs(ComponentDesigner designer, IComponent component)
		{
			designer.Initialize(component);
			foreach (DesignerVerb verb in designer.Verbs)
			{
				Console.WriteLine(designer.GetType().Name + ": " + verb.Text);
				verb.Invoke();
			}
		}

		private static void CloseEditorsAfter(int milliseconds)
		{
			Timer timer = new Timer { Interval = milliseconds };
			timer.Tick += (sender, e) =>
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
				{
					GMOMakeShopConnectionStringEditor editor = form as GMOMakeShopConnectionStringEditor;
					if (editor == null)
					{
						Console.WriteLine("  " + form.Text + " " + string.Join(" ", form.Controls.OfType<Label>().Select(l => l.Text)));
						form.Close();
						continue;
					}
					editor.Controls.OfType<ComboBox>().Single().SelectedIndex = 0;
					editor.Controls.OfType<Button>().Single(b => b.Text == "読み込み").PerformClick();
					editor.AcceptButton.PerformClick();
				}
			};
			timer.Start();
		}

		// Server Explorer's settings of one connection, read by keyword.
		private sealed class ConnectionProperties : IVsDataConnectionProperties
		{
			private DbConnectionStringBuilder settings = new DbConnectionStringBuilder();

			public ConnectionProperties(string connectionString)
			{
				settings.ConnectionString = connectionString;
			}

			public object this[string key]
			{
				get
				{
					object value;
					return settings.TryGetValue(key, out value) ? value : null;
				}
			}
		}
	}
}
