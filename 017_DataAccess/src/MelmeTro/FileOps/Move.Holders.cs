using System;

namespace MelmeTro.FileOps
{
	/// <summary>
	/// The run state of a REPLICATE statement, nested in the file move operation: its steps, the
	/// window it replicates, the cache data context it opened, the written and deleted row totals
	/// and the error building its options gave.
	/// </summary>
	public partial class Move
	{
		internal sealed class ExecState
		{
			internal global::DataAccess.ReplicateStatement.JoinStep[] Items;
			internal MelmeTro.core.MIRORELDateTime StartTime;
			internal MelmeTro.core.MIRORELDateTime EndTime;
			internal EvdeFen.Sql.IDataAccess DataAccess;
			internal int Attempts;
			internal int Index;
			internal Exception LastError;
		}
	}
}
