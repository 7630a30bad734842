/*
 * Prepares upserts like updates, except that the table is resolved before the transport-flag
 * check. Every SQL builder returns null, so BuildKeyParser never yields a key select. The
 * preconditions then fall back to the WHERE filter path.
 */
namespace App.Messaging {
	/// <summary>
	/// Executes an upsert operation.
	/// </summary>
	internal sealed class UpsertStatementHandler : UpdateStatementHandler
	{
		protected internal override void ApplyDefaults()
		{
			// Prepare
			base.ApplyDateFormat();

			// Get the target table
			if (this.RewriteQuery())
				Table = GetResolvedTable();

			if (Connection.GetTransportFlag())
				return;

			// Evaluate the preconditions
			this.EvaluatePreConditions();
		}

		protected internal override bool HasBatchOperations()
		{
			// Only an UPSERT carrying its own SELECT counts as a batch operation.
			return Query != null && Query.GetUpsert() != null && Query.GetUpsert().GetSelect() != null;
		}

		protected internal override string BuildKeySelect(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> keyColumns, EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> whereColumns) {return null;}

		protected internal override string BuildTempUpdate(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns, EvdeFen.Sql.ColumnInfo[] keyColumns) {return null;}

		protected internal override string BuildUpdateSql(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns) {return null;}
	}
}
