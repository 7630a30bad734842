/*
 * Log channel whose Write prints non-null messages through QueryExecutor.PrintMessage inside a
 * try/finally on SyncRoot; Close and OpenWriter do nothing.
 */
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed class ShellChannel : LogWriterBase
	{
		public ShellChannel(string name, JavaVector values) : base(name, values)
		{
		}

		protected internal override void Write(string message, bool option)
		{
			object obj;
			// obj captures SyncRoot once so the finally exits the monitor on that same object.
			QueryParser3.Release<object>(obj = SyncRoot, 210, 246);
			try
			{
				if (message != null)
				{
					QueryExecutor.PrintMessage<string>(message, 717, 'ˤ');
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(obj);
			}
		}

		protected internal override void Close()
		{
		}

		protected internal override void OpenWriter()
		{
		}
		static ShellChannel()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
		internal static bool ContainsKeyOf<T, S>(T table, S key, int code, short check)
			where T : System.Collections.Hashtable
		{
			// The lookup runs only when code XOR check equals 18; for example, code 16 and check 2
			// give 18.
			if ((code ^ check) - 18 != 0)
			{
				return false;
			}
			return table.ContainsKey((object)key);
		}
		internal static string GetColumnName<T>(T column, int code, short check)
			where T : System.Data.DataColumn
		{
			// A mismatch returns null instead of the name.
			if ((check ^ code) - 18 != 0)
			{
				return null;
			}
			return column.ColumnName;
		}
	}
}
