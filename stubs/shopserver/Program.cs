// Stand-in for the web shop's HTTP API, for tests and the example: runs ShopServer (ShopServer.cs) until
// stopped. Usage: ShopServer.exe <port> [page size]
using System;
using System.Threading;

namespace ShopStub
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			int port, pageSize = 100;
			if (args.Length < 1 || !int.TryParse(args[0], out port) || (args.Length > 1 && !int.TryParse(args[1], out pageSize)))
			{
				Console.Error.WriteLine("usage: ShopServer.exe <port> [page size]");
				return 2;
			}
			ShopServer server = new ShopServer { PageSize = pageSize, Log = Console.Out };
			server.Start(port);
			Console.WriteLine("Shop API stand-in at " + server.BaseUrl);
			Console.WriteLine("Shop Id=" + ShopServer.ShopId + ";Members Access Code=" + ShopServer.MembersAccessCode
				+ ";Orders Access Code=" + ShopServer.OrdersAccessCode + ";Products Access Code=" + ShopServer.ProductsAccessCode
				+ ";Member Authentication Code=" + ShopServer.MemberAuthenticationCode + ";Password=" + ShopServer.Password);
			ManualResetEvent stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			stop.WaitOne();
			server.Stop();
			return 0;
		}
	}
}
