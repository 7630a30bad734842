using System;

namespace DataAccess
{
	/// <summary>
	/// The number reader of the IMAP engine (left out, README) that the SQL argument parser calls.
	/// </summary>
	internal sealed partial class ColumnReader2
	{
		internal static int ParseIntOrZero(string text)
		{
			try
			{
				return execmodel.ExistsExecutor.Evaluate<string>(text, '΄', 'α');
			}
			catch (Exception ex)
			{
				return 0;
			}
		}
	}
}
