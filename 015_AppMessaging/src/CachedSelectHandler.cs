namespace App.Messaging {
	/// <summary>
	/// Returns the results of the last query.
	/// </summary>
	internal sealed class CachedSelectHandler : StatementBase
	{
		protected internal override void ApplyDefaults()
		{
			// Initialize the base
			base.ApplyDefaults();

			// Iterate the query to obtain the columns' data types
			formulaFactory = new FormulaFactory(Connection);
			formulaFactory.Build(Query, null);
			EvdeFen.Sql.SqlQueryStatement select = Query.GetSelect();
			SqlMetadataVisitor visitor = new SqlMetadataVisitor(Connection, formulaFactory, (string)null, (string)null, (string)null, (KeyValueMap<string, ColumnInfoCollection>)null);
			select.Accept(visitor);
		}

		protected internal override EvdeFen.Sql.IResultSet ExecuteCore()
		{
			// Get the result info
			QueryState state = Connection.GetMetadataLoader();
			if (state == null)
				return new EmptyResultCursor();

			return new PagedResultSet(state.LoadResults(), Query.GetStatement(), Connection, this);
		}

		private FormulaFactory formulaFactory;
	}
}
