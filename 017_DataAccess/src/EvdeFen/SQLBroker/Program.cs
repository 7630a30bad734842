using System;
using System.Windows.Forms;
using MelmeTro.core;

namespace EvdeFen.SQLBroker
{
	/// <summary>
	/// The gateway's start: hands the window its settings store (the user's SQLBroker.ini) and
	/// opens it (built as programs/SQLBroker); a second start, while the first one's window runs
	/// (its mutex, named after the window's type, is held), runs RestoreAppCommand instead.
	/// </summary>
	internal static partial class Program
	{
		[STAThread]
		private static void Main()
		{
			bool first;
			using (new System.Threading.Mutex(true, typeof(SQLBrokerForm).FullName, out first))
			{
				if (!first)
				{
					new RestoreAppCommand().Execute();
					return;
				}
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				SQLBrokerConfig.SettingsBuilder = new SQLBrokerSettingsFile(SQLBrokerSettingsFile.DefaultPath);
				Application.Run(new SQLBrokerForm());
			}
		}
	}
}
