/*
 * Derives a name for a parsed SQL statement from the session's selected database, the statement's
 * table schema or catalog, a command alias, or a decoded default. WithSource, which returns the
 * resolver for chaining, must set the statement before ResolveTableName is called. TableMatcher
 * makes sure only the first qualified simple table is captured.
 */
using MelmeTro.core;
using EvdeFen.Sql;
using prirolor;
using execmodel;

namespace DataAccess
{
	sealed class TableNameResolver
    {

		SqlStatementInfo statementInfo;
		MelmeTro.core.SessionBase session;

		static TableNameResolver()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public TableNameResolver(SessionBase _session)
        {
			session = _session;
		}

		public TableNameResolver WithSource(SqlStatementInfo _model)
        {
			statementInfo = _model;
			return this;
        }

		public string ResolveTableName()
        {
			SqlStatement _sqlStatement = statementInfo.GetStatement();
			// Statements that failed to parse, and all inserts, use the selected database when it
			// is non-empty, otherwise a default.
			if (_sqlStatement == null || statementInfo.GetKind() == StatementKind.Insert)
			{
				if (session.GetSelectedDatabase() != null && session.GetSelectedDatabase().Length > 0)
					return session.GetSelectedDatabase();
				return TDS.Core.TDS_Token.DecodeCachedString(typeof(TDS.Core.TDS_LOGIN7), 4, 1094169709);
			}

			if (statementInfo.GetKind() == StatementKind.Update)
			{
				if (_sqlStatement.GetTable().GetSchema() != null)
					return _sqlStatement.GetTable().GetSchema();
				if (session.GetSelectedDatabase() != null && session.GetSelectedDatabase().Length > 0)
					return session.GetSelectedDatabase();
				return TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.CancelWatcher), 2, 1094169707);
			}

			SqlCommandStatement _command = (object)_sqlStatement as SqlCommandStatement;
			if (_command != null && _command.GetAlias() != null)
				return _command.GetAlias();

			if (session.HasSelectedDatabase())
				return session.GetSelectedDatabase();

			if (_sqlStatement.GetTable() == null)
				return TDS.Core.TDS_Token.DecodeCachedString(typeof(prirolor.RealDbModifier), 7, 1094169710);

			SqlCollection<SqlTable> _tables = new SqlCollection<SqlTable>();
			try
			{
				// Extraction errors are swallowed, which leaves the empty collection so the
				// fallback below applies.
				_tables = SqlUtilities.GetTables(_sqlStatement, new TableMatcher());
			}
			catch { }

			if (_tables.Size() == 0)
			{
				// Only null is checked here, so an empty selected database is returned as it is.
				if (session.GetSelectedDatabase() != null)
					return session.GetSelectedDatabase();
				return TDS.Core.TDS_Token.DecodeCachedString(typeof(ActionHandler), 8, 1094169697);
			}

			// The first extracted table's catalog is preferred over its schema, and the schema may
			// be null.
			if (_tables.Get(0).GetCatalog() != null)
				return (_tables.Get(0).GetCatalog());

			return (_tables.Get(0).GetSchema());
		}

		internal sealed class TableMatcher : ITableMatch
		{
			private SqlTable target;

			static TableMatcher()
			{
				QueryNormalizer2.RegisterResourceResolver();
			}

			public TableMatcher()
			{
			}

			public SqlTable Create(SqlTable _table, TablePartType _type)
			{
				SqlTable _copy = new SqlTable(_table.GetCatalog(), _table.GetSchema(), _table.GetName(), _table.GetAlias());
				if (target == null)
					target = _copy;
				return _copy;
			}

			/// <summary>
			/// Accepts only a simple table qualified by a schema or a catalog, and accepts nothing
			/// once a target has been captured.
			/// </summary>
			public bool Accept(SqlTable _table, TablePartType _type)
			{
				if (target != null)
					return false;
				if (_type != TablePartType.SimpleTable)
					return false;
				return _table.GetSchema() != null || _table.GetCatalog() != null;
			}

			/// <summary>
			/// Descends into any part that is not a simple table, nested queries included, until a
			/// target exists.
			/// </summary>
			public bool Unwind(SqlTable _table, TablePartType _type)
			{
				if (target != null)
					return false;
				if (_type == TablePartType.NestedQuery)
					return true;
				return _type != TablePartType.SimpleTable;
			}
		}

    }
}
