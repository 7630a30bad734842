using System;
using System.Windows.Forms;
using MelmeTro.core;

namespace EvdeFen.SQLBroker
{
	/// <summary>
	/// The gateway's start: hands the window its settings store (the user's SQLBroker.ini) and
	/// opens it (built as programs/SQLBroker).
	/// </summary>
	internal static partial class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			SQLBrokerConfig.SettingsBuilder = new SQLBrokerSettingsFile(SQLBrokerSettingsFile.DefaultPath);
			Application.Run(new SQLBrokerForm());
		}
	}
}
