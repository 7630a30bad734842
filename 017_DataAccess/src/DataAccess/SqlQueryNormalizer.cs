/*
 * Rewrites a parsed SELECT so its column references name their tables. Unions are split and each
 * side is handled on its own; other queries first pass through a NormalizingQueryVisitor. Then
 * ClauseRewriter, one instance reused clause by clause, qualifies bare column names in the select
 * list, join conditions, WHERE, GROUP BY, HAVING and ORDER BY, and nested join tables are
 * normalized by recursing through Normalize. For join queries only, ColumnExpander then resolves
 * the remaining bare columns against table metadata and its first error is thrown.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;
using CLAUSE_TYPE = EvdeFen.Sql.SqlModifier.CLAUSE_TYPE;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class SqlQueryNormalizer : QryNormalizePipeLine
	{
		/// <summary>
		/// Shared by Normalize and ClauseRewriter.FindTable to collect the tables of a statement;
		/// built once in the static constructor.
		/// </summary>
		private static readonly TableMatcher2 tableMatch;

		public SqlQueryNormalizer(QryNormalizePipeLine next, IList<Exception> errors) : base(next, errors)
		{
		}

		/// <summary>
		/// Normalizes a nested join by wrapping it as the FROM of a throwaway SELECT with an empty
		/// column list and running Normalize on that. If the table Normalize leaves there is the
		/// same object, the original is returned. Otherwise a new SqlTable is built that keeps the
		/// name, alias and outer join but carries the rewritten nested join. Catalog and schema are
		/// passed as null there.
		/// </summary>
		private SqlTable NormalizeNestedJoin(SqlTable table, IDataMetadata metadata)
		{
			if (!table.IsNestedJoinTable())
			{
				return table;
			}
			SqlSelectStatement query = new SqlSelectStatement((Dialect)null);
			query.SetColumns(new SqlCollection<SqlColumn>());
			query.SetTable(table.GetNestedJoin());
			this.Normalize(query, metadata);
			SqlTable nested = query.GetTable() as SqlTable;
			if (nested == table.GetNestedJoin())
			{
				return table;
			}
			return new SqlTable((string)null, (string)null, table.GetName(), table.GetAlias(), table.GetJoin(), nested, (SqlQueryStatement)null, (SqlFormulaColumn)null, (SqlCrossApply)null);
		}

		/// <summary>
		/// Runs once before the first use of the type, so the resolver is registered and tableMatch
		/// exists before any Normalize call.
		/// </summary>
		static SqlQueryNormalizer()
		{
			QueryNormalizer2.RegisterResourceResolver();
			tableMatch = new TableMatcher2(true);
		}

		/// <summary>
		/// Statements that are not SqlQueryStatement pass through untouched. A union recurses into
		/// both sides and does no further work itself. Any other query is then cast to
		/// SqlSelectStatement.
		/// </summary>
		public override void Normalize(SqlStatement statement, IDataMetadata metadata)
		{
			if (!(statement is SqlQueryStatement))
			{
				return;
			}
			if (statement is SqlSelectUnionStatement)
			{
				this.Normalize(((SqlSelectUnionStatement)statement).GetLeft(), metadata);
				this.Normalize(((SqlSelectUnionStatement)statement).GetRight(), metadata);
				return;
			}
			NormalizingQueryVisitor visitor = new NormalizingQueryVisitor(this, exceptions, metadata);
			statement.Accept(visitor);
			// The table list is taken after the visitor has run, so it reflects the visitor's
			// changes; the rewriter resolves names only against this list.
			SqlCollection<SqlTable> tables = SqlUtilities.GetTables(statement, tableMatch) as SqlCollection<SqlTable>;
			SqlSelectStatement sqlSelectStatement = (SqlSelectStatement)statement;
			SqlCollection<SqlColumn> columns = sqlSelectStatement.GetColumns();
			SqlCollection<SqlColumn> aliasedColumns = new SqlCollection<SqlColumn>();
			ClauseRewriter rewriter = new ClauseRewriter();
			rewriter.SetClause(CLAUSE_TYPE.COLUMNS);
			rewriter.SetMetadata(metadata);
			rewriter.SetTables(tables);
			// count and i are adjusted by hand because the list grows while it is walked. Trace
			// for select list [*, a] over tables T1, T2: the two inserts give [T1.*, T2.*, *, a],
			// removing index 2 gives [T1.*, T2.*, a], count becomes 3 and i becomes 2, so the next
			// step reads a. With no tables the bare * is simply removed.
			int count = sqlSelectStatement.GetColumns().Size();
			int i = 0;
			while (i < count)
			{
				SqlColumn sqlColumn = columns.Get(i);
				if (sqlColumn.GetTable() == null && sqlColumn is SqlWildcardColumn)
				{
					for (int k = 0; k < tables.Size(); k++)
					{
						SqlTable table = tables.Get(k);
						columns.Add(i + k, new SqlWildcardColumn(new SqlTable(table.GetAlias())));
					}
					int tableCount = tables.Size();
					columns.RemoveAt(i + tableCount);
					count--;
					i += tableCount;
					count += tableCount;
					continue;
				}
				// The rewriter is still in COLUMNS mode here, so every unqualified general column
				// it can place is qualified. Only select items left unchanged and carrying an
				// alias are collected for the alias check used in later clauses.
				SqlColumn sqlColumn2 = (SqlColumn)QueryRewriter.RewriteExpression(sqlColumn, null, rewriter);
				if (sqlColumn != sqlColumn2)
				{
					columns.Set(i, sqlColumn2);
				}
				else if (sqlColumn.HasAlias())
				{
					aliasedColumns.Add(sqlColumn);
				}
				i++;
			}
			rewriter.SetColumns2(aliasedColumns);
			sqlSelectStatement.SetColumns(columns);
			SqlTable sqlTable = sqlSelectStatement.GetTable() as SqlTable;
			if (sqlTable != null && sqlTable.IsNestedJoinTable())
			{
				sqlTable = this.NormalizeNestedJoin(sqlTable, metadata);
			}
			// Walks the join chain. Each nested join table is normalized first, and its condition
			// is rewritten while the rewriter is still in COLUMNS mode. A join is rebuilt with the
			// same type and flags only if its table or condition changed. The next join is read
			// from joinTable, which may be the replacement and keeps the original's outer join.
			SqlJoin sqlJoin = sqlTable == null ? null : sqlTable.GetJoin() as SqlJoin;
			while (sqlJoin != null)
			{
				SqlTable joinTable = sqlJoin.GetTable() as SqlTable;
				if (joinTable.IsNestedJoinTable())
				{
					joinTable = this.NormalizeNestedJoin(joinTable, metadata);
				}
				SqlConditionNode condition = (SqlConditionNode)QueryRewriter.RewriteExpression(sqlJoin.GetCondition(), null, rewriter);
				if (condition != sqlJoin.GetCondition() || joinTable != sqlJoin.GetTable())
				{
					SqlJoin newJoin = new SqlJoin(sqlJoin.GetJoinType(), joinTable, condition, sqlJoin.IsEach(), sqlJoin.HasOuter());
					sqlTable = QueryRewriter.RebindJoinTable(sqlTable, sqlJoin, newJoin) as SqlTable;
				}
				sqlJoin = joinTable.GetJoin() as SqlJoin;
			}
			if (sqlTable != sqlSelectStatement.GetTable())
			{
				sqlSelectStatement.SetTable(sqlTable);
			}
			// From here on the clause type changes before each rewrite, which decides whether a
			// bare name that matches a select-list alias is left unqualified.
			if (sqlSelectStatement.GetCriteria() != null)
			{
				rewriter.SetClause(CLAUSE_TYPE.CRITERIA);
				sqlSelectStatement.SetCriteria((SqlConditionNode)QueryRewriter.RewriteExpression(sqlSelectStatement.GetCriteria(), null, rewriter));
			}
			SqlCollection<SqlExpression> groupBy = sqlSelectStatement.GetGroupBy();
			if (groupBy != null && groupBy.Size() > 0)
			{
				rewriter.SetClause(CLAUSE_TYPE.GROUPBY);
				for (int j = 0; j < groupBy.Size(); j++)
				{
					SqlExpression sqlExpression = groupBy.Get(j);
					SqlExpression sqlExpression2 = QueryRewriter.RewriteExpression(sqlExpression, null, rewriter) as SqlExpression;
					if (sqlExpression != sqlExpression2)
					{
						groupBy.Set(j, sqlExpression2);
					}
				}
				// The same group-by list, edited in place, is set back, and the statement's own
				// each-group-by flag is passed through unchanged.
				sqlSelectStatement.SetGroupByClause(groupBy, sqlSelectStatement.GetEachGroupBy());
			}
			if (sqlSelectStatement.GetHavingClause() != null)
			{
				rewriter.SetClause(CLAUSE_TYPE.HAVING);
				sqlSelectStatement.SetHavingClause((SqlConditionNode)QueryRewriter.RewriteExpression(sqlSelectStatement.GetHavingClause(), null, rewriter));
			}
			SqlCollection<SqlOrderSpec> orderBy = sqlSelectStatement.GetOrderBy();
			if (orderBy != null && orderBy.Size() > 0)
			{
				rewriter.SetClause(CLAUSE_TYPE.ORDERBY);
				for (int j = 0; j < orderBy.Size(); j++)
				{
					SqlOrderSpec sqlOrderSpec = orderBy.Get(j);
					SqlExpression expr = sqlOrderSpec.GetExpr();
					SqlExpression rewritten = (SqlExpression)QueryRewriter.RewriteExpression(expr, null, rewriter);
					if (expr != rewritten)
					{
						// SqlOrderSpec is rebuilt rather than edited, carrying over its order and
						// both nulls settings.
						orderBy.Set(j, new SqlOrderSpec(rewritten, sqlOrderSpec.GetOrder(), sqlOrderSpec.IsNullsFirst(), sqlOrderSpec.HasNulls()));
					}
				}
				sqlSelectStatement.SetOrderBy(orderBy);
			}
			// Metadata-based expansion runs only for join queries. A single-table query keeps
			// whatever bare names are still left.
			if (!sqlSelectStatement.IsJoinQuery())
			{
				return;
			}
			ColumnExpander expander = new ColumnExpander(sqlSelectStatement, metadata);
			expander.Modify(new SqlParser(sqlSelectStatement));
			// Only the first error ColumnExpander recorded is thrown, after it has visited the
			// whole statement.
			Exception ex = expander.GetError();
			if (ex != null)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Hooked into QueryRewriter.RewriteExpression: IsReplaced selects the nodes to swap and
		/// GetReplacement supplies the new node. SetTables and SetMetadata must be called before
		/// rewriting, and SetColumns2 only matters for the GROUPBY, HAVING and ORDERBY modes.
		/// </summary>
		internal sealed class ClauseRewriter : ConditionComparerBase
		{
			public override bool IsReplaced(EvdeFen.Sql.SqlExpression expression, EvdeFen.Sql.SqlExpression parent) { return IsSameColumn(expression, parent); }
			public override EvdeFen.Sql.SqlExpression GetReplacement(EvdeFen.Sql.SqlExpression expression, EvdeFen.Sql.SqlExpression parent) { return ResolveColumn(expression, parent); }

			private CLAUSE_TYPE clause = CLAUSE_TYPE.COLUMNS;

			/// <summary>
			/// Aliased select items. A bare name equal to one of these aliases is treated as an
			/// alias reference in the later clauses and is left bare.
			/// </summary>
			private SqlCollection<SqlColumn> columns;

			private IDataMetadata metadata;

			private PageBuffer.SqlTableHolder tableHolder;

			public ClauseRewriter()
			{
			}

			public void SetClause(CLAUSE_TYPE clauseType)
			{
				this.clause = clauseType;
			}

			public void SetMetadata(IDataMetadata dataMetadata)
			{
				this.metadata = dataMetadata;
			}

			public void SetTables(SqlCollection<SqlTable> tables)
			{
				this.tableHolder.Tables = tables;
			}

			public void SetColumns2(SqlCollection<SqlColumn> aliasedColumns)
			{
				this.columns = aliasedColumns;
			}

			/// <summary>
			/// Only unqualified SqlGeneralColumn nodes qualify. In COLUMNS and CRITERIA mode every
			/// such node is replaced. In the other modes it is replaced unless its name matches an
			/// alias in columns, compared case-insensitively. With no aliases recorded, every
			/// unqualified column is replaced.
			/// </summary>
			public bool IsSameColumn(SqlExpression expression, SqlExpression parent)
			{
				if (!(expression is SqlGeneralColumn))
				{
					return false;
				}
				SqlGeneralColumn column = (SqlGeneralColumn)expression;
				if (column.GetTable() != null)
				{
					return false;
				}
				if (this.clause == CLAUSE_TYPE.COLUMNS || this.clause == CLAUSE_TYPE.CRITERIA)
				{
					return true;
				}
				if (this.columns == null || this.columns.Size() == 0)
				{
					return true;
				}
				foreach (SqlColumn aliased in this.columns)
				{
					if (MelmeTro.core.Utilities.EqualIgnoreCase(aliased.GetAlias(), column.GetColumnName()))
					{
						return false;
					}
				}
				return true;
			}

			/// <summary>
			/// Tries the tables in list order and qualifies the column with the alias of the first
			/// one FindTable accepts. If none accepts it, the column object itself is returned, so
			/// RewriteExpression sees no change.
			/// </summary>
			public SqlExpression ResolveColumn(SqlExpression expression, SqlExpression parent)
			{
				SqlGeneralColumn column = (SqlGeneralColumn)expression;
				for (int index = 0; this.tableHolder.Tables != null && index < this.tableHolder.Tables.Size(); index++)
				{
					SqlTable table = this.FindTable(this.tableHolder.Tables.Get(index) as SqlTable, column, this.metadata);
					if (table != null)
					{
						return this.Qualify(column, table);
					}
				}
				return column;
			}

			/// <summary>
			/// A derived table matches if its subquery has any wildcard column or a column aliased
			/// with the wanted name. A nested join matches if any table inside it matches, checked
			/// recursively. A plain base table is never matched here, so such columns are left for
			/// ColumnExpander.
			/// </summary>
			private SqlTable FindTable(SqlTable table, SqlGeneralColumn column, IDataMetadata dataMetadata)
			{
				SqlTable found = null;
				if (table.IsNestedQueryTable())
				{
					foreach (SqlColumn queryColumn in table.GetQuery().GetColumns())
					{
						if (queryColumn is SqlWildcardColumn || MelmeTro.core.Utilities.EqualIgnoreCase(queryColumn.GetAlias(), column.GetColumnName()))
						{
							found = table;
							break;
						}
					}
					return found;
				}
				if (table.IsNestedJoinTable())
				{
					SqlSelectStatement query = new SqlSelectStatement((Dialect)null);
					query.SetColumns(new SqlCollection<SqlColumn>());
					query.SetTable(table.GetNestedJoin());
					SqlCollection<SqlTable> nestedTables = SqlUtilities.GetTables(query, tableMatch) as SqlCollection<SqlTable>;
					foreach (SqlTable nested in nestedTables)
					{
						if (this.FindTable(nested, column, dataMetadata) != null)
						{
							found = table;
							break;
						}
					}
				}
				return found;
			}

			/// <summary>
			/// The table reference holds only the alias, and the column's own alias is kept if it
			/// has one.
			/// </summary>
			private SqlGeneralColumn Qualify(SqlGeneralColumn column, SqlTable table)
			{
				if (!column.HasAlias())
				{
					return new SqlGeneralColumn(new SqlTable(table.GetAlias()), column.GetColumnName());
				}
				return new SqlGeneralColumn(new SqlTable(table.GetAlias()), column.GetColumnName(), column.GetAlias());
			}
		}

		/// <summary>
		/// Qualifies bare columns of the top-level statement by looking each name up in the
		/// metadata of its tables. Errors are recorded rather than thrown so the visit can finish,
		/// and the caller reads them through GetError.
		/// </summary>
		internal sealed class ColumnExpander : SqlModifier
		{
			private readonly SqlStatement statement;

			private SQLBrokerAdvancedInfo.StatementTables scope;

			private Exception error = null;

			public ColumnExpander(SqlQueryStatement statement, IDataMetadata metadata)
			{
				// The TableMatcher here collects only plain tables, so derived tables and nested
				// joins are never candidates.
				this.scope.Tables = SqlUtilities.GetTables(statement, new TableMatcher()) as SqlCollection<SqlTable>;
				this.scope.Metadata = metadata;
				this.statement = statement;
			}

			protected override SqlTable Visit(SqlTable table)
			{
				return table;
			}

			/// <summary>
			/// The _statement check skips columns inside subqueries. Qualified columns and
			/// wildcards are returned as they are, and columns that are not SqlGeneralColumn go to
			/// the base visitor. Without metadata nothing is resolved.
			/// </summary>
			protected override SqlColumn Visit(SqlColumn column)
			{
				if (_statement != this.statement)
				{
					return column;
				}
				if (column.GetTable() != null)
				{
					return column;
				}
				if (!(column is SqlGeneralColumn))
				{
					return base.Visit(column);
				}
				if (column is SqlWildcardColumn)
				{
					return column;
				}
				SqlGeneralColumn generalColumn = (SqlGeneralColumn)column;
				if (this.scope.Metadata == null)
				{
					return generalColumn;
				}
				// A table is a candidate when its metadata lists a column with the same name,
				// compared case-insensitively. Tables whose metadata is null or empty are skipped.
				SqlCollection<SqlTable> candidates = new SqlCollection<SqlTable>();
				foreach (SqlTable table in this.scope.Tables)
				{
					ColumnInfo[] columnInfos = this.scope.Metadata.GetTableMetadata(table.GetCatalog(), table.GetSchema(), table.GetName()) as ColumnInfo[];
					if (columnInfos == null || columnInfos.Length == 0)
					{
						continue;
					}
					for (int i = 0; i < columnInfos.Length; i++)
					{
						if (MelmeTro.core.Utilities.EqualIgnoreCase(columnInfos[i].GetColumnName(), generalColumn.GetColumnName()))
						{
							candidates.Add(table);
							break;
						}
					}
				}
				// More than one candidate and no candidate are each errors. Only the first error
				// is kept, and the column is returned unchanged.
				if (candidates.Size() > 1)
				{
					if (this.error == null)
					{
						string message = ReturnValueCommand.DecodeTableEntry(1079472014, 19, 5, 5L);
						this.error = ErrorMessages.CreateException(null, message, new object[]
						{
							generalColumn.GetColumnName()
						});
					}
					return column;
				}
				if (candidates.Size() == 0)
				{
					if (this.error == null)
					{
						string message2 = ResponseParser.DecodeStringFromTable(3, 851937248, 'Æ');
						this.error = ErrorMessages.CreateException(null, message2, new object[]
						{
							generalColumn.GetColumnName()
						});
					}
					return column;
				}
				// Exactly one table matched, so the column is qualified with that table's alias
				// and keeps its own alias if it has one.
				SqlTable match = candidates.Get(0);
				if (!generalColumn.HasAlias())
				{
					generalColumn = new SqlGeneralColumn(new SqlTable(match.GetAlias()), generalColumn.GetColumnName());
				}
				else
				{
					generalColumn = new SqlGeneralColumn(new SqlTable(match.GetAlias()), generalColumn.GetColumnName(), generalColumn.GetAlias());
				}
				return generalColumn;
			}

			public Exception GetError()
			{
				return this.error;
			}

			static ColumnExpander()
			{
				QueryNormalizer2.RegisterResourceResolver();
			}

			/// <summary>
			/// Copies each accepted table as a bare catalog, schema, name and alias, without its
			/// join. Unwind returns false for every table.
			/// </summary>
			internal sealed class TableMatcher : ITableMatch
			{
				public TableMatcher()
				{
				}

				public SqlTable Create(SqlTable table, TablePartType partType)
				{
					return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias());
				}

				/// <summary>
				/// Simple tables are always accepted. Join parts are accepted only when they are
				/// neither a subquery nor a nested join, and every other part type is rejected.
				/// </summary>
				public bool Accept(SqlTable table, TablePartType partType)
				{
					if (partType == TablePartType.SimpleTable)
					{
						return true;
					}
					if (partType == TablePartType.JoinPart)
					{
						return table.GetQuery() == null && table.GetNestedJoin() == null;
					}
					return false;
				}

				public bool Unwind(SqlTable table, TablePartType partType)
				{
					return false;
				}

				static TableMatcher()
				{
					QueryNormalizer2.RegisterResourceResolver();
				}
			}
		}
	}
}
