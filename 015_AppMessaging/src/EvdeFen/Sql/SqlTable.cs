using System.Text;

namespace EvdeFen.Sql
{
	/// <summary>
	/// One source of a FROM clause: a named table, a subquery, a parenthesized join or a
	/// table-valued function, with the join that follows it and the CROSS APPLY chain attached to
	/// it. The alias defaults to the name; HasAlias tells whether a different one was written.
	/// </summary>
	public class SqlTable : ISqlElement, ISqlCloneable
	{
		private string _catalog;
		private string _schema;
		private string _name;
		private string _alias;
		private SqlJoin _join;
		private SqlTable _nestedJoin;
		private SqlQueryStatement _query;
		private SqlFormulaColumn _tableValueFunction;
		private SqlCrossApply _crossApply;
		private bool _pseudo;

		public SqlTable()
		{
		}

		public SqlTable(string name)
			: this(null, null, name, name)
		{
		}

		public SqlTable(string name, string alias)
			: this(null, null, name, alias)
		{
		}

		public SqlTable(SqlQueryStatement query, string alias)
			: this(null, null, null, alias, null, null, query, null, null)
		{
		}

		public SqlTable(SqlQueryStatement query, string name, string alias)
			: this(null, null, name, alias, null, null, query, null, null)
		{
		}

		public SqlTable(string alias, SqlTable nestedJoin)
			: this(null, null, null, alias, null, nestedJoin, null, null, null)
		{
		}

		public SqlTable(SqlFormulaColumn tableValueFunction)
			: this(null, null, tableValueFunction == null ? null : tableValueFunction.GetColumnName(),
				tableValueFunction == null ? null : tableValueFunction.GetAlias(), null, null, null, tableValueFunction, null)
		{
		}

		public SqlTable(string catalog, string schema, string name)
			: this(catalog, schema, name, name)
		{
		}

		public SqlTable(string catalog, string schema, string name, string alias)
			: this(catalog, schema, name, alias, null, null, null, null, null)
		{
		}

		public SqlTable(string catalog, string schema, string name, string alias, SqlJoin join, SqlTable nestedJoin, SqlQueryStatement query, SqlFormulaColumn tableValueFunction)
			: this(catalog, schema, name, alias, join, nestedJoin, query, tableValueFunction, null)
		{
		}

		public SqlTable(string catalog, string schema, string name, string alias, SqlJoin join, SqlTable nestedJoin, SqlQueryStatement query, SqlFormulaColumn tableValueFunction, SqlCrossApply crossApply)
		{
			_catalog = catalog;
			_schema = schema;
			_name = name;
			_alias = alias ?? name;
			_join = join;
			_nestedJoin = nestedJoin;
			_query = query;
			_tableValueFunction = tableValueFunction;
			_crossApply = crossApply;
		}

		public string GetCatalog()
		{
			return _catalog;
		}

		public string GetSchema()
		{
			return _schema;
		}

		public string GetName()
		{
			return _name;
		}

		public string GetAlias()
		{
			return _alias;
		}

		public bool HasAlias()
		{
			return _alias != null && _alias != _name;
		}

		/// <summary>
		/// The name, or the alias for a source without a name (a subquery or a nested join).
		/// </summary>
		public string GetValidName()
		{
			return _name ?? _alias;
		}

		public string GetCatalogName()
		{
			return _catalog;
		}

		public string GetSchemaName()
		{
			return _schema;
		}

		public string GetTableName()
		{
			return _name;
		}

		/// <summary>
		/// catalog.schema.name with the empty parts left out.
		/// </summary>
		public string GetFullName()
		{
			return JoinName(null, null);
		}

		/// <summary>
		/// Like GetFullName, with each part put between the given quotes.
		/// </summary>
		public string GetFullName(char openQuote, char closeQuote)
		{
			return JoinName(openQuote.ToString(), closeQuote.ToString());
		}

		private string JoinName(string open, string close)
		{
			StringBuilder text = new StringBuilder();
			foreach (string part in new string[] { _catalog, _schema, GetValidName() })
			{
				if (string.IsNullOrEmpty(part))
				{
					continue;
				}
				if (text.Length > 0)
				{
					text.Append('.');
				}
				text.Append(open).Append(part).Append(close);
			}
			return text.ToString();
		}

		public SqlJoin GetJoin()
		{
			return _join;
		}

		public bool HasJoin()
		{
			return _join != null;
		}

		public void SetJoin(SqlJoin join)
		{
			_join = join;
		}

		public SqlTable GetNestedJoin()
		{
			return _nestedJoin;
		}

		public SqlQueryStatement GetQuery()
		{
			return _query;
		}

		public SqlFormulaColumn GetTableValueFunction()
		{
			return _tableValueFunction;
		}

		public SqlCrossApply GetCrossApply()
		{
			return _crossApply;
		}

		public bool HasCrossApply()
		{
			return _crossApply != null;
		}

		public void SetCrossApply(SqlCrossApply crossApply)
		{
			_crossApply = crossApply;
		}

		public bool IsNestedQueryTable()
		{
			return _query != null;
		}

		public bool IsNestedJoinTable()
		{
			return _nestedJoin != null;
		}

		public bool IsFunctionValueTable()
		{
			return _tableValueFunction != null;
		}

		/// <summary>
		/// The table a source stands for: for a subquery that only reads one table, with no joins,
		/// conditions, grouping or limits, that table (resolved in turn); else this source.
		/// </summary>
		public SqlTable Resolve()
		{
			SqlSelectStatement select = _query as SqlSelectStatement;
			if (select == null || select.GetTables().Size() != 1 || select.IsJoinQuery() || select.GetCriteria() != null
				|| select.GetGroupBy().Size() > 0 || select.GetHavingClause() != null || select.GetLimitExpr() != null
				|| select.GetOffsetExpr() != null || select.IsDistinct())
			{
				return this;
			}
			foreach (SqlColumn column in select.GetColumns())
			{
				if (!(column is SqlWildcardColumn))
				{
					return this;
				}
			}
			return select.GetTable().Resolve();
		}

		/// <summary>
		/// A plain named table that is not joined to another.
		/// </summary>
		public bool IsSourceTable()
		{
			return _query == null && _nestedJoin == null && _tableValueFunction == null && _join == null && !_pseudo;
		}

		/// <summary>
		/// True for the table a CROSS APPLY makes of its function's rows.
		/// </summary>
		public bool IsPseudoTable()
		{
			return _pseudo;
		}

		internal void SetPseudoTable(bool pseudo)
		{
			_pseudo = pseudo;
		}

		/// <summary>
		/// Visits this table only; its join, nested join and subquery are left to the visitor.
		/// </summary>
		public void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
		}

		public object Clone()
		{
			SqlTable copy = new SqlTable(_catalog, _schema, _name, _alias,
				_join == null ? null : (SqlJoin)_join.Clone(),
				_nestedJoin == null ? null : (SqlTable)_nestedJoin.Clone(),
				_query == null ? null : (SqlQueryStatement)_query.Clone(),
				_tableValueFunction == null ? null : (SqlFormulaColumn)_tableValueFunction.Clone(),
				_crossApply == null ? null : (SqlCrossApply)_crossApply.Clone());
			copy._pseudo = _pseudo;
			return copy;
		}

		public override string ToString()
		{
			return SqlBuilder.CreateBuilder().BuildTable(this);
		}
	}
}
