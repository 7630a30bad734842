using System;
using System.Windows.Forms;
using MelmeTro.core;

namespace EvdeFen.SQLBroker
{
	/// <summary>
	/// The gateway's start: opens its admin window (built as programs/SQLBroker).
	/// </summary>
	internal static partial class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new SQLBrokerForm());
		}
	}
}
