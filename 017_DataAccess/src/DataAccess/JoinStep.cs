/*
 * Defines the shared base for join steps nested in ReplicateStatement. The constructor takes the
 * logger, cache options and replicate statement from the owning statement. Each step keeps the
 * source table it was built for and tracks a row index and batch count, which Reset clears along
 * with the key column. Subclasses supply the table, statement, column and name handling.
 */
using System.Data.Common;
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed partial class ReplicateStatement
	{
		internal abstract partial class JoinStep
		{
			public SqlTable SourceTable;

			public SqlReplicateStatement ReplicateStatement;

			protected SqlTable TargetTable;

			protected SqlTable Table;

			protected SqlCollection<SqlColumn> ColumnList;

			protected ReplicateStatement Owner;

			protected ILogger Logger;

			protected CacheOptions Options;

			protected int RowIndex;

			protected int BatchCount;

			protected SqlColumn KeyColumn;

			internal SqlStatement Statement;

			public abstract void ApplyName(string name);

			public abstract SqlTable GetTable3();

			public abstract SqlStatement GetStatement();

			public abstract SqlTable GetTargetTable();

			public abstract SqlColumn GetColumn();

			protected abstract ColumnCollection GetColumns2(SqlTable table);

			protected JoinStep(ReplicateStatement owner, SqlTable sourceTable)
			{
				Owner = owner;
				SourceTable = sourceTable;
				Logger = Owner._dataConnection.GetLogger();
				Options = Owner.Options;
				// The owner's query must already be set when a step is constructed, since the
				// replicate statement is read from it here.
				ReplicateStatement = owner.GetQuery().GetReplicate();
			}

			public int GetIndex()
			{
				int result = RowIndex;
				return result;
			}

			/// <summary>
			/// The offset reported here is the batch count, not a separately stored value.
			/// </summary>
			public int GetOffset()
			{
				int result;
				result = BatchCount;
				return result;
			}

			public virtual void Reset()
			{
				RowIndex = 0;
				BatchCount = 0;
				KeyColumn = null;
			}
		}
	}
}
