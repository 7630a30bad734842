// Example: the Report Designer's part for the SSRS query designer (011). Like the Report Designer opening
// the query of a dataset on a GMOMakeShop data source, it gives the designer the data source's connection
// (here to the shop API stand-in, started on a free port of 127.0.0.1) and the dataset's command with its
// query, initializes the designer and shows it in a window. When the window closes it prints the query the
// designer's query builder holds.
//
// Usage: mono QueryDesignerHost.exe [seconds]   (needs a display; with seconds, the window closes after that
// time, e.g. under xvfb-run -a)
using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;

using EvdeFen.SSRS;
using Microsoft.DataWarehouse.Controls;
using Microsoft.ReportingServices.DataProcessing;
using ShopStub;

namespace QueryDesignerHost
{
	internal static class Program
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

		[STAThread]
		private static int Main(string[] args)
		{
			ShopServer shop = new ShopServer();
			shop.Start(0);
			try
			{
				Connection connection = new Connection { ConnectionString = "Shop Id=" + ShopServer.ShopId
					+ ";Members Access Code=" + ShopServer.MembersAccessCode + ";Orders Access Code=" + ShopServer.OrdersAccessCode
					+ ";Products Access Code=" + ShopServer.ProductsAccessCode + ";Member Authentication Code=" + ShopServer.MemberAuthenticationCode
					+ ";Other=\"BaseURL=" + shop.BaseUrl + "\"" };
				Command command = new Command { CommandText = "SELECT MemberId, MemberName, Email FROM Members", CommandTimeout = 30, CommandType = CommandType.Text };

				GMOMakeShopQueryDesigner designer = new GMOMakeShopQueryDesigner { Dock = DockStyle.Fill };
				designer.Initialize(new ServiceContainer(), connection, command);
				if (!designer.InitializeQueryDesigner())
				{
					Console.Error.WriteLine("The query designer did not initialize.");
					return 1;
				}
				QueryBuilderCtlWithToolBar builder = designer.Controls.OfType<QueryBuilderCtlWithToolBar>().Single();
				using (Form form = new Form { Text = "Query Designer", Width = 640, Height = 400 })
				{
					form.Controls.Add(designer);
					form.FormClosed += (sender, e) => Console.WriteLine("Query: " + builder.InitDml);
					if (args.Length > 0)
					{
						Timer timer = new Timer { Interval = int.Parse(args[0]) * 1000 };
						timer.Tick += (sender, e) => form.Close();
						timer.Start();
					}
					Application.Run(form);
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
	}
}
