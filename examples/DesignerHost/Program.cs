// Example: Visual Studio's part for the provider's design-time classes. Like the forms designer it opens a
// design surface, lists Server Explorer's connections (here one to the shop API stand-in, started on a free
// port of 127.0.0.1), makes the connection's toolbox item by its type name and lets it create the connection,
// which opens the connection-string editor (Load a saved connection, Test it, OK or Cancel). Then it makes the
// connection's designer, lists its verbs and runs the first one, which opens the editor again.
//
// Usage: mono DesignerHost.exe [seconds]   (needs a display; with seconds, each editor loads the first saved
// connection and is closed with OK after that time, e.g. under xvfb-run -a)
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Configuration;
using System.Data.CData.DrabeDex;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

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

					GMOMakeShopConnectionDesigner designer = new GMOMakeShopConnectionDesigner();
					designer.Initialize(connection);
					Console.WriteLine("Verbs: " + string.Join(", ", designer.Verbs.Cast<DesignerVerb>().Select(v => v.Text)));
					designer.Verbs[0].Invoke();
					Console.WriteLine("After the verb: " + connection.ConnectionString);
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

		private static void CloseEditorsAfter(int milliseconds)
		{
			Timer timer = new Timer { Interval = milliseconds };
			timer.Tick += (sender, e) =>
			{
				foreach (GMOMakeShopConnectionStringEditor editor in Application.OpenForms.OfType<GMOMakeShopConnectionStringEditor>().ToList())
				{
					editor.Controls.OfType<ComboBox>().Single().SelectedIndex = 0;
					editor.Controls.OfType<Button>().Single(b => b.Text == "読み込み").PerformClick();
					editor.AcceptButton.PerformClick();
				}
			};
			timer.Start();
		}
	}
}
