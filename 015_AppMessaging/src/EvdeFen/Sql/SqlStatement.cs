namespace EvdeFen.Sql
{
	/// <summary>
	/// Base of every statement: the target table, the dialect it was read with and the list of
	/// parameter expressions found in it (shared with its subqueries), in order of appearance.
	/// </summary>
	public abstract class SqlStatement : ISqlElement, ISqlCloneable
	{
		protected SqlTable table;
		protected string tableName;
		protected SqlCollection<SqlValueExpression> parameterList = new SqlCollection<SqlValueExpression>();
		protected SqlCollection<SqlTable> withClause;
		protected SqlOutputClause outputClause;
		private Dialect _dialect;

		protected SqlStatement(Dialect dialectProcessor)
		{
			_dialect = dialectProcessor;
		}

		public Dialect GetDialectProcessor()
		{
			return _dialect;
		}

		public void SetDialectProcessor(Dialect dialectProcessor)
		{
			_dialect = dialectProcessor;
		}

		public virtual SqlTable GetTable()
		{
			return table;
		}

		public virtual void SetTable(SqlTable table)
		{
			this.table = table;
			this.tableName = table == null ? null : table.GetValidName();
		}

		/// <summary>
		/// Empty, not null, without a table (SELECT 1): callers compare it with "".
		/// </summary>
		public virtual string GetTableName()
		{
			return tableName == null ? "" : tableName;
		}

		public string GetCatalogName()
		{
			return table == null ? null : table.GetCatalog();
		}

		public string GetSchemaName()
		{
			return table == null ? null : table.GetSchema();
		}

		public virtual SqlCollection<SqlColumn> GetColumns()
		{
			return null;
		}

		/// <summary>
		/// The names of the columns: the alias of a select-list item, else its name.
		/// </summary>
		public SqlCollection<string> GetColumnNames()
		{
			SqlCollection<string> names = new SqlCollection<string>();
			SqlCollection<SqlColumn> columns = GetColumns();
			if (columns != null)
			{
				foreach (SqlColumn column in columns)
				{
					names.Add(column.HasAlias() ? column.GetAlias() : column.GetColumnName());
				}
			}
			return names;
		}

		/// <summary>
		/// The queries named in a WITH clause before the statement, as tables holding them.
		/// </summary>
		public SqlCollection<SqlTable> GetWithClause()
		{
			return withClause;
		}

		public void SetWithClause(SqlCollection<SqlTable> withClause)
		{
			this.withClause = withClause;
		}

		/// <summary>
		/// The FROM sources; the target table for statements without a FROM clause.
		/// </summary>
		public virtual SqlCollection<SqlTable> GetTables()
		{
			SqlCollection<SqlTable> tables = new SqlCollection<SqlTable>();
			if (table != null)
			{
				tables.Add(table);
			}
			return tables;
		}

		/// <summary>
		/// The joins of the FROM sources, in order.
		/// </summary>
		public SqlCollection<SqlJoin> GetJoins()
		{
			SqlCollection<SqlJoin> joins = new SqlCollection<SqlJoin>();
			foreach (SqlTable source in GetTables())
			{
				for (SqlTable t = source; t != null && t.HasJoin(); t = t.GetJoin().GetTable())
				{
					joins.Add(t.GetJoin());
				}
			}
			return joins;
		}

		public bool IsJoinQuery()
		{
			return GetJoins().Size() > 0 || GetTables().Size() > 1;
		}

		/// <summary>
		/// The FROM source whose alias (or name) matches, ignoring case, searched through joins,
		/// nested joins, CROSS APPLY aliases and the WITH clause; with a null alias, the first
		/// table.
		/// </summary>
		public SqlTable GetResolvedTable(string alias)
		{
			if (alias == null)
			{
				return GetTable();
			}
			foreach (SqlTable source in GetTables())
			{
				SqlTable found = FindTable(source, alias);
				if (found != null)
				{
					return found;
				}
			}
			if (withClause != null)
			{
				foreach (SqlTable named in withClause)
				{
					if (string.Equals(named.GetAlias(), alias, System.StringComparison.OrdinalIgnoreCase))
					{
						return named;
					}
				}
			}
			return null;
		}

		public string GetResolvedTableName(string alias)
		{
			SqlTable resolved = GetResolvedTable(alias);
			return resolved == null ? alias : resolved.GetValidName();
		}

		/// <summary>
		/// The column a reference table.column stands for: for a subquery table, the item of its
		/// select list with that name (followed into further subqueries); else the column of the
		/// resolved table.
		/// </summary>
		public SqlColumn GetResolvedColumn(string tableAlias, string columnName)
		{
			SqlTable resolved = GetResolvedTable(tableAlias);
			if (resolved != null && resolved.GetQuery() != null)
			{
				SqlQueryStatement query = resolved.GetQuery();
				SqlCollection<SqlColumn> columns = query.GetColumns();
				if (columns != null)
				{
					foreach (SqlColumn column in columns)
					{
						string name = column.HasAlias() ? column.GetAlias() : column.GetColumnName();
						if (string.Equals(name, columnName, System.StringComparison.OrdinalIgnoreCase))
						{
							if (column is SqlGeneralColumn && !(column is SqlWildcardColumn))
							{
								return query.GetResolvedColumn(column.GetTable() == null ? null : column.GetTable().GetAlias(), column.GetColumnName());
							}
							return column;
						}
					}
				}
			}
			return new SqlGeneralColumn(resolved, columnName);
		}

		private static SqlTable FindTable(SqlTable table, string alias)
		{
			for (SqlTable t = table; t != null; t = t.HasJoin() ? t.GetJoin().GetTable() : null)
			{
				if (string.Equals(t.GetAlias(), alias, System.StringComparison.OrdinalIgnoreCase))
				{
					return t;
				}
				if (t.GetNestedJoin() != null)
				{
					SqlTable nested = FindTable(t.GetNestedJoin(), alias);
					if (nested != null)
					{
						return nested;
					}
				}
				for (SqlCrossApply apply = t.GetCrossApply(); apply != null; apply = apply.GetCrossApply())
				{
					if (string.Equals(apply.GetAlias(), alias, System.StringComparison.OrdinalIgnoreCase))
					{
						return apply.GetPseudoTable();
					}
				}
			}
			for (SqlTable t = table; t != null; t = t.HasJoin() ? t.GetJoin().GetTable() : null)
			{
				if (string.Equals(t.GetName(), alias, System.StringComparison.OrdinalIgnoreCase))
				{
					return t;
				}
			}
			return null;
		}

		public virtual void SetColumns(SqlCollection<SqlColumn> columns)
		{
		}

		public virtual SqlConditionNode GetCriteria()
		{
			return null;
		}

		public virtual void SetCriteria(SqlConditionNode criteria)
		{
		}

		/// <summary>
		/// ANDs the condition onto the existing criteria.
		/// </summary>
		public virtual void AddCondition(SqlConditionNode condition)
		{
			SqlConditionNode criteria = GetCriteria();
			SetCriteria(criteria == null ? condition : new SqlCondition(criteria, SqlLogicalOperator.And, condition));
		}

		/// <summary>
		/// The OUTPUT clause of an INSERT, UPDATE or DELETE, or null.
		/// </summary>
		public SqlOutputClause GetOutputClause()
		{
			return outputClause;
		}

		public void SetOutputClause(SqlOutputClause outputClause)
		{
			this.outputClause = outputClause;
		}

		public SqlCollection<SqlValueExpression> GetParameterList()
		{
			return parameterList;
		}

		public void SetParameterList(SqlCollection<SqlValueExpression> parameters)
		{
			parameterList = parameters ?? new SqlCollection<SqlValueExpression>();
		}

		public abstract object Clone();

		public abstract void Accept(ISqlQueryVisitor visitor);

		/// <summary>
		/// Copies the common parts of another statement into this one, cloning the table and the
		/// parameter list.
		/// </summary>
		protected virtual void Copy(SqlStatement obj)
		{
			_dialect = obj._dialect;
			tableName = obj.tableName;
			table = obj.table == null ? null : (SqlTable)obj.table.Clone();
			parameterList = obj.parameterList == null ? new SqlCollection<SqlValueExpression>() : (SqlCollection<SqlValueExpression>)obj.parameterList.Clone();
			withClause = obj.withClause == null ? null : (SqlCollection<SqlTable>)obj.withClause.Clone();
			outputClause = obj.outputClause == null ? null : (SqlOutputClause)obj.outputClause.Clone();
		}

		protected static T CloneOf<T>(T item) where T : class, ISqlCloneable
		{
			return item == null ? null : (T)item.Clone();
		}

		public override string ToString()
		{
			return SqlBuilder.CreateBuilder(_dialect).Build(this);
		}
	}
}
