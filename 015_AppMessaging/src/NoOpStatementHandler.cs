namespace App.Messaging {
	/// <summary>
	/// Executes a statement and returns its result unchanged.
	/// </summary>
	internal sealed class NoOpStatementHandler : SelectExecutor
	{
		protected internal override void ApplyDefaults()
		{
		}

		protected internal override EvdeFen.Sql.IResultSet ExecuteCore()
		{
			return CreateResultSet();
		}

		protected internal override EvdeFen.Sql.IResultSet ProcessResult(EvdeFen.Sql.IResultSet result)
		{
			return result;
		}
	}
}
