namespace DataAccess
{
	using System.Threading;

	internal sealed partial class ReportWriter2
	{
		/// <summary>
		/// SingleInstanceLock's named handles.
		/// </summary>
		internal sealed class LockEntry
		{
			internal EventWaitHandle Signal;

			internal Semaphore Gate;

			internal string Name;

			internal bool IsReady;
		}

		/// <summary>
		/// The columns of a TDS result (TDSGeneralResult): their metadata, the TDS version the
		/// field types are converted for, and the converted fields, built once.
		/// </summary>
		internal sealed class ColumnSet
		{
			internal EvdeFen.Sql.ColumnInfo[] Columns;

			internal long RowCount;

			internal MelmeTro.core.TDSFieldInfo[] Fields;
		}
	}
}
