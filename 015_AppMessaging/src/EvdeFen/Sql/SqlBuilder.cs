using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using App.Messaging;

namespace EvdeFen.Sql
{
	/// <summary>
	/// Writes statements back to SQL text for a target: names are quoted and parameters and row
	/// limits written the way the rebuild options say, and the dialect's hooks are asked for the
	/// terms and DDL parts it writes itself. Parts of the statement set with SetStatement can be
	/// replaced through the other Set methods before Build.
	/// </summary>
	public class SqlBuilder
	{
		public const string DEFAULT_DIALECT = "SQLite";
		public const string MYSQL_DIALECT = "MySQL";
		public const string ORACLE_DIALECT = "Oracle";

		private static readonly HashSet<string> ReservedWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"NULL", "TRUE", "FALSE", "OPTION", "EACH", "SEMI", "ANTI", "ROWS", "ROW", "NULLS", "FOR", "WINDOW", "LAST",
			"GO", "KEY", "PRIMARY", "DEFAULT", "UNIQUE", "ONLY", "FIRST", "NEXT", "MATCHED", "TO", "IF", "RENAME",
		};

		private Dialect dialectProcessor;
		private RebuildOptions options;
		private string dialectName;

		private SqlStatement statement;
		private SqlTable table;
		private SqlCollection<SqlColumn> columns;
		private SqlConditionNode criteria;
		private bool criteriaSet;
		private SqlCollection<SqlColumn> values;
		private SqlCollection<SqlColumn> updateColumns;
		private SqlCollection<SqlColumnDefinition> createColumns;
		private SqlCollection<SqlExpression> groupBy;
		private SqlCollection<SqlOrderSpec> orderBy;
		private SqlExpression limit;
		private SqlExpression offset;
		private bool limitSet;
		private bool distinct;
		private bool distinctSet;

		public SqlBuilder(Dialect dialectProcessor)
		{
			this.dialectProcessor = dialectProcessor;
			options = dialectProcessor == null ? null : dialectProcessor.GetRebuildOptions();
		}

		public static SqlBuilder CreateBuilder()
		{
			return CreateBuilder((string)null);
		}

		/// <summary>
		/// The builder for a dialect name: MySQL, Oracle, or SQLite for an empty or unknown name.
		/// </summary>
		public static SqlBuilder CreateBuilder(string dialect)
		{
			if (string.Equals(dialect, MYSQL_DIALECT, StringComparison.OrdinalIgnoreCase))
			{
				return new MySqlQueryBuilder();
			}
			if (string.Equals(dialect, ORACLE_DIALECT, StringComparison.OrdinalIgnoreCase))
			{
				return new OracleQueryBuilder();
			}
			return new SqliteQueryBuilder();
		}

		/// <summary>
		/// A builder writing through the dialect's hooks and rebuild options (the default ones
		/// when it has none).
		/// </summary>
		public static SqlBuilder CreateBuilder(Dialect dialect)
		{
			if (dialect == null)
			{
				return CreateBuilder((string)null);
			}
			SqlBuilder builder = new SqlBuilder(dialect);
			if (builder.options == null)
			{
				builder.options = RebuildOptions.SQLite.Clone();
			}
			return builder;
		}

		public virtual string GetDialect()
		{
			return dialectName;
		}

		public virtual SqlBuilder Clone()
		{
			SqlBuilder copy = new SqlBuilder(dialectProcessor);
			copy.options = options == null ? null : options.Clone();
			copy.dialectName = dialectName;
			return copy;
		}

		public Dialect GetDialectProcessor()
		{
			return dialectProcessor;
		}

		public void SetBuildOptions(RebuildOptions options)
		{
			this.options = options;
		}

		public RebuildOptions GetBuildOptions()
		{
			return options;
		}

		// ---- the statement and the parts that replace its own

		public void SetStatement(SqlStatement statement)
		{
			this.statement = statement;
		}

		public void SetCreateStatement(SqlCreateTableStatement statement)
		{
			this.statement = statement;
		}

		public void SetUpdateStatement(SqlUpdateStatement statement)
		{
			this.statement = statement;
		}

		public void SetTable(SqlTable table)
		{
			this.table = table;
		}

		public void SetColumns(IEnumerable<SqlColumn> columns)
		{
			this.columns = columns == null ? null : new SqlCollection<SqlColumn>(columns);
		}

		/// <summary>
		/// The columns whose value expressions make the VALUES row of an INSERT.
		/// </summary>
		public void SetValues(IEnumerable<SqlColumn> values)
		{
			this.values = values == null ? null : new SqlCollection<SqlColumn>(values);
		}

		/// <summary>
		/// The SET columns of an UPDATE, each carrying its value.
		/// </summary>
		public void SetUpdateColumns(IEnumerable<SqlColumn> columns)
		{
			updateColumns = columns == null ? null : new SqlCollection<SqlColumn>(columns);
		}

		public void SetCreateColumns(IEnumerable<SqlColumnDefinition> columns)
		{
			createColumns = columns == null ? null : new SqlCollection<SqlColumnDefinition>(columns);
		}

		/// <summary>
		/// Replaces the WHERE condition; null removes it.
		/// </summary>
		public void SetCriteria(SqlConditionNode criteria)
		{
			this.criteria = criteria;
			criteriaSet = true;
		}

		public void SetGroupBy(IEnumerable<SqlExpression> groupBy)
		{
			this.groupBy = groupBy == null ? null : new SqlCollection<SqlExpression>(groupBy);
		}

		public void SetOrderBy(IEnumerable<SqlOrderSpec> orderBy)
		{
			this.orderBy = orderBy == null ? null : new SqlCollection<SqlOrderSpec>(orderBy);
		}

		public void SetLimitOrTop(SqlExpression limit, SqlExpression offset)
		{
			this.limit = limit;
			this.offset = offset;
			limitSet = true;
		}

		/// <summary>
		/// DISTINCT or ALL for the select list; ALL is what SELECT means without either.
		/// </summary>
		public void SetSelectOptionsPart(bool distinct, bool selectAll)
		{
			this.distinct = distinct;
			distinctSet = true;
		}

		/// <summary>
		/// Builds the statement given with SetStatement, with the parts set since.
		/// </summary>
		public string Build()
		{
			if (statement == null)
			{
				throw new MirorelException("SqlBuilder", "No statement to build.");
			}
			return Build(statement, true);
		}

		public string Build(SqlStatement statement)
		{
			return Build(statement, false);
		}

		private string Build(SqlStatement statement, bool overrides)
		{
			StringBuilder text = new StringBuilder();
			WriteStatement(text, statement, overrides);
			return text.ToString();
		}

		// ---- statements

		private void WriteStatement(StringBuilder text, SqlStatement statement, bool overrides)
		{
			if (statement != null && statement.GetWithClause() != null && statement.GetWithClause().Size() > 0)
			{
				text.Append("WITH ");
				for (int i = 0; i < statement.GetWithClause().Size(); i++)
				{
					SqlTable named = statement.GetWithClause().Get(i);
					if (i > 0)
					{
						text.Append(", ");
					}
					text.Append(Identifier(named.GetValidName())).Append(" AS (");
					WriteStatement(text, named.GetQuery(), false);
					text.Append(')');
				}
				text.Append(' ');
			}
			if (statement is SqlSelectStatement)
			{
				WriteSelect(text, (SqlSelectStatement)statement, overrides, null);
			}
			else if (statement is SqlSelectUnionStatement)
			{
				WriteUnion(text, (SqlSelectUnionStatement)statement);
			}
			else if (statement is SqlXsertStatement)
			{
				WriteXsert(text, (SqlXsertStatement)statement, overrides);
			}
			else if (statement is SqlUpdateStatement)
			{
				WriteUpdate(text, (SqlUpdateStatement)statement, overrides);
			}
			else if (statement is SqlDeleteStatement)
			{
				WriteDelete(text, (SqlDeleteStatement)statement, overrides);
			}
			else if (statement is SqlExecStatement)
			{
				WriteExec(text, (SqlExecStatement)statement, overrides);
			}
			else if (statement is SqlCreateTableStatement)
			{
				WriteCreateTable(text, (SqlCreateTableStatement)statement, overrides);
			}
			else if (statement is SqlDropStatement)
			{
				SqlDropStatement drop = (SqlDropStatement)statement;
				text.Append("DROP TABLE ");
				if (drop.HasIfExists())
				{
					text.Append("IF EXISTS ");
				}
				text.Append(TableName(Pick(overrides, drop.GetTable())));
			}
			else if (statement is SqlAlterTableStatement)
			{
				SqlAlterTableStatement alter = (SqlAlterTableStatement)statement;
				text.Append("ALTER TABLE ");
				if (alter.HasIfExists())
				{
					text.Append("IF EXISTS ");
				}
				text.Append(TableName(Pick(overrides, alter.GetTable())));
				text.Append((dialectProcessor ?? Dialect.Default).BuildAlterAction(alter.GetAlterAction()));
			}
			else if (statement is SqlSelectIntoStatement)
			{
				SqlSelectIntoStatement into = (SqlSelectIntoStatement)statement;
				WriteSelect(text, into.GetSelectStatement(), overrides, into);
			}
			else if (statement is SqlReplicateStatement)
			{
				WriteReplicate(text, (SqlReplicateStatement)statement);
			}
			else if (statement is SqlCacheStatement)
			{
				WriteCache(text, (SqlCacheStatement)statement);
			}
			else if (statement is SqlCheckCacheStatement)
			{
				WriteCheckCache(text, (SqlCheckCacheStatement)statement);
			}
			else if (statement is SqlGetDeletedStatement)
			{
				SqlGetDeletedStatement getDeleted = (SqlGetDeletedStatement)statement;
				text.Append("GETDELETED FROM ").Append(TableName(getDeleted.GetTable()));
				WriteWhere(text, getDeleted.GetCriteria());
				WriteOrderBy(text, getDeleted.GetOrderBy());
				WriteLimit(text, getDeleted.GetLimitExpr(), getDeleted.GetOffsetExpr());
			}
			else if (statement is SqlMemoryQueryStatement)
			{
				SqlMemoryQueryStatement memory = (SqlMemoryQueryStatement)statement;
				text.Append("MEMORYQUERY ").Append(Identifier(memory.GetTableName())).Append(' ').Append(SqlTokenizer.Quote(memory.GetQuery()));
			}
			else if (statement is SqlLoadMemoryQueryStatement)
			{
				SqlLoadMemoryQueryStatement load = (SqlLoadMemoryQueryStatement)statement;
				text.Append("LOADMEMORYQUERY ").Append(Identifier(load.GetTableName())).Append(' ').Append(SqlTokenizer.Quote(load.GetQuery()));
			}
			else if (statement is SqlMetaQueryStatement)
			{
				text.Append("METAQUERY ").Append(SqlTokenizer.Quote(((SqlMetaQueryStatement)statement).GetQuery()));
			}
			else if (statement is SqlMergeStatement)
			{
				WriteMerge(text, (SqlMergeStatement)statement);
			}
			else if (statement is SqlCommitStatement)
			{
				text.Append("COMMIT");
			}
			else if (statement is SqlResetStatement)
			{
				text.Append(((SqlResetStatement)statement).GetResetSchemaCache() ? "RESET SCHEMA CACHE" : "RESET");
			}
			else if (statement is SqlPassThroughStatement)
			{
				text.Append(((SqlPassThroughStatement)statement).GetText());
			}
			else if (statement is SqlXmlStatement)
			{
				text.Append(((SqlXmlStatement)statement).GetXml());
			}
			else
			{
				throw new MirorelException("SqlBuilder", "Unsupported statement: " + (statement == null ? "null" : statement.GetType().Name) + ".");
			}
		}

		private SqlTable Pick(bool overrides, SqlTable own)
		{
			return overrides && table != null ? table : own;
		}

		private void WriteSelect(StringBuilder text, SqlSelectStatement select, bool overrides, SqlSelectIntoStatement into)
		{
			SqlCollection<SqlColumn> selectColumns = overrides && columns != null ? columns : select.GetColumns();
			SqlCollection<SqlTable> tables = select.GetTables();
			if (overrides && table != null)
			{
				tables = new SqlCollection<SqlTable>();
				tables.Add(table);
			}
			SqlConditionNode where = overrides && criteriaSet ? criteria : select.GetCriteria();
			SqlCollection<SqlExpression> groups = overrides && groupBy != null ? groupBy : select.GetGroupBy();
			SqlCollection<SqlOrderSpec> orders = overrides && orderBy != null ? orderBy : select.GetOrderBy();
			SqlExpression limitExpr = overrides && limitSet ? limit : select.GetLimitExpr();
			SqlExpression offsetExpr = overrides && limitSet ? offset : select.GetOffsetExpr();
			bool isDistinct = overrides && distinctSet ? distinct : select.IsDistinct();
			RebuildOptions o = Options();

			text.Append("SELECT ");
			if (isDistinct)
			{
				text.Append("DISTINCT ");
			}
			if (limitExpr != null && o.GetUseTop())
			{
				text.Append("TOP ");
				WriteExpr(text, limitExpr, Precedence.Primary);
				text.Append(' ');
			}
			if (selectColumns == null || selectColumns.Size() == 0)
			{
				text.Append('*');
			}
			else
			{
				WriteColumns(text, selectColumns);
			}
			if (into != null)
			{
				text.Append(" INTO ").Append(TableName(into.GetSelectIntoTable()));
				if (into.GetSelectIntoDatabase() != null)
				{
					text.Append(" IN ").Append(SqlTokenizer.Quote(into.GetSelectIntoDatabase()));
				}
			}
			if (tables != null && tables.Size() > 0)
			{
				text.Append(" FROM ");
				if (select.GetFromLast())
				{
					text.Append("LAST ");
				}
				for (int i = 0; i < tables.Size(); i++)
				{
					if (i > 0)
					{
						text.Append(", ");
					}
					WriteTable(text, tables.Get(i));
				}
			}
			WriteWhere(text, where);
			if (groups != null && groups.Size() > 0)
			{
				text.Append(select.GetEachGroupBy() ? " GROUP EACH BY " : " GROUP BY ");
				WriteList(text, groups);
			}
			if (select.GetHavingClause() != null)
			{
				text.Append(" HAVING ");
				WriteExpr(text, select.GetHavingClause(), Precedence.Lowest);
			}
			WriteOrderBy(text, orders);
			WriteLimit(text, o.GetUseTop() ? null : limitExpr, offsetExpr);
			if (select.GetOption() != null)
			{
				text.Append(" OPTION (").Append(select.GetOption()).Append(')');
			}
		}

		private void WriteWhere(StringBuilder text, SqlConditionNode where)
		{
			if (where != null)
			{
				text.Append(" WHERE ");
				WriteExpr(text, where, Precedence.Lowest);
			}
		}

		private void WriteOrderBy(StringBuilder text, SqlCollection<SqlOrderSpec> orders)
		{
			if (orders != null && orders.Size() > 0)
			{
				text.Append(" ORDER BY ");
				text.Append(BuildOrderBy(orders));
			}
		}

		/// <summary>
		/// LIMIT n [OFFSET m] when the options use LIMIT, else OFFSET m ROWS [FETCH NEXT n ROWS
		/// ONLY]; a limit already written as TOP is passed as null.
		/// </summary>
		private void WriteLimit(StringBuilder text, SqlExpression limitExpr, SqlExpression offsetExpr)
		{
			RebuildOptions o = Options();
			if (limitExpr == null && offsetExpr == null)
			{
				return;
			}
			if (o.GetUseLimit())
			{
				if (limitExpr != null)
				{
					text.Append(" LIMIT ");
					WriteExpr(text, limitExpr, Precedence.Additive);
				}
				else if (offsetExpr != null)
				{
					text.Append(" LIMIT -1");
				}
				if (offsetExpr != null)
				{
					text.Append(" OFFSET ");
					WriteExpr(text, offsetExpr, Precedence.Additive);
				}
				return;
			}
			if (offsetExpr != null || limitExpr != null)
			{
				text.Append(" OFFSET ");
				if (offsetExpr != null)
				{
					WriteExpr(text, offsetExpr, Precedence.Additive);
				}
				else
				{
					text.Append('0');
				}
				text.Append(" ROWS");
			}
			if (limitExpr != null)
			{
				text.Append(" FETCH NEXT ");
				WriteExpr(text, limitExpr, Precedence.Additive);
				text.Append(" ROWS ONLY");
			}
		}

		private void WriteUnion(StringBuilder text, SqlSelectUnionStatement union)
		{
			WriteQueryOperand(text, union.GetLeft(), false);
			switch (union.GetUnionType())
			{
				case UnionType.UNION_ALL:
					text.Append(" UNION ALL ");
					break;
				case UnionType.EXCEPT:
					text.Append(" EXCEPT ");
					break;
				case UnionType.INTERSECT:
					text.Append(" INTERSECT ");
					break;
				default:
					text.Append(" UNION ");
					break;
			}
			WriteQueryOperand(text, union.GetRight(), true);
			WriteOrderBy(text, union.GetOrderBy());
			WriteLimit(text, union.GetLimitExpr(), union.GetOffsetExpr());
		}

		private void WriteQueryOperand(StringBuilder text, SqlQueryStatement query, bool right)
		{
			bool ownTail = query.GetOrderBy().Size() > 0 || query.GetLimitExpr() != null || query.GetOffsetExpr() != null;
			bool wrap = ownTail || (right && query is SqlSelectUnionStatement);
			if (wrap)
			{
				text.Append('(');
			}
			WriteStatement(text, query, false);
			if (wrap)
			{
				text.Append(')');
			}
		}

		private void WriteOutput(StringBuilder text, SqlStatement statement)
		{
			SqlOutputClause output = statement.GetOutputClause();
			if (output == null)
			{
				return;
			}
			text.Append(" OUTPUT ");
			WriteColumns(text, output.GetDmlSelectList());
			if (output.GetIntoTable() != null)
			{
				text.Append(" INTO ").Append(TableName(output.GetIntoTable()));
			}
		}

		private void WriteXsert(StringBuilder text, SqlXsertStatement xsert, bool overrides)
		{
			SqlCollection<SqlColumn> names = overrides && columns != null ? columns : xsert.GetColumns();
			SqlCollection<SqlColumn> valueColumns = overrides && values != null ? values : names;
			text.Append(xsert is SqlUpsertStatement ? "UPSERT INTO " : "INSERT INTO ");
			text.Append(TableName(Pick(overrides, xsert.GetTable())));
			bool named = false;
			foreach (SqlColumn column in names)
			{
				named |= column.GetColumnName() != null;
			}
			if (named)
			{
				text.Append(" (");
				for (int i = 0; i < names.Size(); i++)
				{
					if (i > 0)
					{
						text.Append(", ");
					}
					text.Append(Identifier(names.Get(i).GetColumnName()));
				}
				text.Append(')');
			}
			WriteOutput(text, xsert);
			if (xsert.GetSelect() != null && !(overrides && values != null))
			{
				text.Append(' ');
				WriteStatement(text, xsert.GetSelect(), false);
				return;
			}
			text.Append(" VALUES (");
			for (int i = 0; i < valueColumns.Size(); i++)
			{
				if (i > 0)
				{
					text.Append(", ");
				}
				SqlExpression value = valueColumns.Get(i).GetValueExpr();
				if (value == null)
				{
					text.Append("NULL");
				}
				else
				{
					WriteExpr(text, value, Precedence.Lowest);
				}
			}
			text.Append(')');
			if (!(overrides && values != null))
			{
				foreach (SqlCollection<SqlExpression> row in xsert.GetValues())
				{
					text.Append(", (");
					WriteList(text, row);
					text.Append(')');
				}
			}
		}

		private void WriteUpdate(StringBuilder text, SqlUpdateStatement update, bool overrides)
		{
			SqlCollection<SqlColumn> sets = overrides && updateColumns != null ? updateColumns
				: overrides && columns != null ? columns : update.GetColumns();
			SqlConditionNode where = overrides && criteriaSet ? criteria : update.GetCriteria();
			text.Append("UPDATE ");
			WriteTable(text, Pick(overrides, update.GetTable()));
			if (update.GetSelect() != null && sets.Size() == 0)
			{
				text.Append(' ');
				WriteStatement(text, update.GetSelect(), false);
				return;
			}
			text.Append(" SET ");
			for (int i = 0; i < sets.Size(); i++)
			{
				if (i > 0)
				{
					text.Append(", ");
				}
				SqlColumn column = sets.Get(i);
				WriteColumnName(text, column.GetTable(), column.GetColumnName());
				text.Append(" = ");
				if (column.GetValueExpr() == null)
				{
					text.Append("NULL");
				}
				else
				{
					WriteExpr(text, column.GetValueExpr(), Precedence.Lowest);
				}
			}
			WriteOutput(text, update);
			if (update.GetFromClause().Size() > 0)
			{
				text.Append(" FROM ");
				for (int i = 0; i < update.GetFromClause().Size(); i++)
				{
					if (i > 0)
					{
						text.Append(", ");
					}
					WriteTable(text, update.GetFromClause().Get(i));
				}
			}
			WriteWhere(text, where);
		}

		private void WriteDelete(StringBuilder text, SqlDeleteStatement delete, bool overrides)
		{
			SqlConditionNode where = overrides && criteriaSet ? criteria : delete.GetCriteria();
			text.Append("DELETE FROM ");
			WriteTable(text, Pick(overrides, delete.GetTable()));
			WriteOutput(text, delete);
			if (delete.GetSelect() != null)
			{
				text.Append(' ');
				WriteStatement(text, delete.GetSelect(), false);
				return;
			}
			WriteWhere(text, where);
		}

		private void WriteExec(StringBuilder text, SqlExecStatement exec, bool overrides)
		{
			SqlCollection<SqlColumn> arguments = overrides && columns != null ? columns : exec.GetColumns();
			text.Append(exec.IsCall() ? "CALL " : "EXEC ");
			text.Append(TableName(Pick(overrides, exec.GetTable())));
			text.Append(exec.IsCall() ? "(" : (arguments.Size() > 0 ? " " : ""));
			for (int i = 0; i < arguments.Size(); i++)
			{
				if (i > 0)
				{
					text.Append(", ");
				}
				SqlColumn argument = arguments.Get(i);
				if (argument.GetColumnName() != null)
				{
					text.Append(argument.GetColumnName()).Append(" = ");
				}
				if (argument.GetValueExpr() == null)
				{
					text.Append("NULL");
				}
				else
				{
					WriteExpr(text, argument.GetValueExpr(), Precedence.Lowest);
				}
			}
			if (exec.IsCall())
			{
				text.Append(')');
			}
		}

		private void WriteCreateTable(StringBuilder text, SqlCreateTableStatement create, bool overrides)
		{
			Dialect dialect = dialectProcessor ?? Dialect.Default;
			SqlCollection<SqlColumnDefinition> definitions = overrides && createColumns != null ? createColumns : create.GetColumnDefinitions();
			text.Append("CREATE TABLE ");
			if (create.GetCreateIfNotExists())
			{
				text.Append("IF NOT EXISTS ");
			}
			text.Append(TableName(Pick(overrides, create.GetTable())));
			text.Append(" (");
			for (int i = 0; i < definitions.Size(); i++)
			{
				if (i > 0)
				{
					text.Append(", ");
				}
				text.Append(dialectProcessor != null ? dialect.BuildColumnDefinition(definitions.Get(i))
					: DialectUtilities.BuildColumnDefinition(definitions.Get(i), Options()).TrimStart());
			}
			string constraint = dialectProcessor != null ? dialect.BuildTableConstraint(definitions) : BuildKeyConstraint(definitions);
			if (!string.IsNullOrEmpty(constraint))
			{
				text.Append(", ").Append(constraint);
			}
			text.Append(')');
		}

		private string BuildKeyConstraint(SqlCollection<SqlColumnDefinition> definitions)
		{
			StringBuilder keys = new StringBuilder();
			foreach (SqlColumnDefinition definition in definitions)
			{
				if (definition.IsKey)
				{
					if (keys.Length > 0)
					{
						keys.Append(", ");
					}
					keys.Append(Identifier(definition.ColumnName));
				}
			}
			return keys.Length == 0 ? null : "PRIMARY KEY(" + keys + ")";
		}

		private void WriteCacheOptions(StringBuilder text, SqlCollection<SqlCacheOption> cacheOptions)
		{
			if (cacheOptions.Size() == 0)
			{
				return;
			}
			text.Append(" WITH ");
			for (int i = 0; i < cacheOptions.Size(); i++)
			{
				if (i > 0)
				{
					text.Append(", ");
				}
				SqlCacheOption option = cacheOptions.Get(i);
				text.Append(option.GetOpName());
				if (option.GetOpValue() != null)
				{
					text.Append(" = ").Append(SqlTokenizer.Quote(option.GetOpValue()));
				}
			}
		}

		private void WriteCache(StringBuilder text, SqlCacheStatement cache)
		{
			text.Append("CACHE");
			if (cache.IsRenameStatement())
			{
				text.Append(" RENAME ").Append(TableName(cache.GetTable())).Append(" TO ").Append(Identifier(cache.GetNewTableName()));
				return;
			}
			if (cache.IsTransactionStatement())
			{
				text.Append(' ').Append(cache.GetTransactionCommand()).Append(" TRANSACTION");
				if (cache.GetTransactionId() != null)
				{
					text.Append(' ').Append(cache.GetTransactionId());
				}
				return;
			}
			SqlStatement query = cache.GetCacheStatement();
			SqlTable target = query != null && ReferenceEquals(cache.GetTable(), query.GetTable()) ? null : cache.GetTable();
			if (target != null)
			{
				text.Append(' ').Append(TableName(target));
			}
			WriteCacheOptions(text, cache.GetOptions());
			if (query != null)
			{
				text.Append(' ');
				WriteStatement(text, query, false);
			}
		}

		private void WriteReplicate(StringBuilder text, SqlReplicateStatement replicate)
		{
			text.Append("REPLICATE");
			if (replicate.IsReplicateAllQuery())
			{
				text.Append(" ALL");
				WriteTableNames(text, " INCLUDE (", replicate.GetIncludedTables());
				WriteTableNames(text, " EXCLUDE (", replicate.GetExcludedTables());
				if (replicate.GetExcludedColumns().Size() > 0)
				{
					text.Append(" EXCLUDE COLUMNS (");
					for (int i = 0; i < replicate.GetExcludedColumns().Size(); i++)
					{
						if (i > 0)
						{
							text.Append(", ");
						}
						SqlColumn column = replicate.GetExcludedColumns().Get(i);
						WriteColumnName(text, column.GetTable(), column.GetColumnName());
					}
					text.Append(')');
				}
				WriteCacheOptions(text, replicate.GetOptions());
				return;
			}
			SqlStatement query = replicate.GetCacheStatement();
			SqlTable target = query != null && ReferenceEquals(replicate.GetTable(), query.GetTable()) ? null : replicate.GetTable();
			if (target != null)
			{
				text.Append(' ').Append(TableName(target));
			}
			WriteCacheOptions(text, replicate.GetOptions());
			if (query != null)
			{
				text.Append(' ');
				WriteStatement(text, query, false);
			}
		}

		private void WriteTableNames(StringBuilder text, string head, SqlCollection<SqlTable> tables)
		{
			if (tables.Size() == 0)
			{
				return;
			}
			text.Append(head);
			for (int i = 0; i < tables.Size(); i++)
			{
				if (i > 0)
				{
					text.Append(", ");
				}
				text.Append(TableName(tables.Get(i)));
			}
			text.Append(')');
		}

		private void WriteCheckCache(StringBuilder text, SqlCheckCacheStatement check)
		{
			text.Append("CHECKCACHE ").Append(TableName(check.GetTable()));
			if (check.GetAgainstTable() != null)
			{
				text.Append(" AGAINST ").Append(TableName(check.GetAgainstTable()));
			}
			if (check.IsRepair())
			{
				text.Append(" WITH REPAIR");
				if (check.GetStartExpr() != null)
				{
					text.Append(" START ");
					WriteExpr(text, check.GetStartExpr(), Precedence.Additive);
				}
				if (check.GetEndExpr() != null)
				{
					text.Append(" END ");
					WriteExpr(text, check.GetEndExpr(), Precedence.Additive);
				}
			}
		}

		private void WriteMerge(StringBuilder text, SqlMergeStatement merge)
		{
			text.Append("MERGE INTO ");
			WriteTable(text, merge.GetTable());
			text.Append(" USING ");
			WriteTable(text, merge.GetSourceTable());
			text.Append(" ON ");
			WriteExpr(text, merge.GetCondition(), Precedence.Lowest);
			SqlMergeOpSpec matched = merge.GetMatchedSpec();
			if (matched is SqlMergeUpdateSpec)
			{
				text.Append(" WHEN MATCHED THEN UPDATE SET ");
				SqlCollection<SqlColumn> sets = ((SqlMergeUpdateSpec)matched).GetUpdateColumns();
				for (int i = 0; i < sets.Size(); i++)
				{
					if (i > 0)
					{
						text.Append(", ");
					}
					WriteColumnName(text, sets.Get(i).GetTable(), sets.Get(i).GetColumnName());
					text.Append(" = ");
					WriteExpr(text, sets.Get(i).GetValueExpr(), Precedence.Lowest);
				}
			}
			else if (matched is SqlMergeDeleteSpec)
			{
				text.Append(" WHEN MATCHED THEN DELETE");
			}
			SqlMergeInsertSpec insert = merge.GetNotMatchedSpec() as SqlMergeInsertSpec;
			if (insert != null)
			{
				SqlCollection<SqlColumn> inserts = insert.GetInsertColumns();
				text.Append(" WHEN NOT MATCHED THEN INSERT");
				if (inserts.Size() > 0 && inserts.Get(0).GetColumnName() != null)
				{
					text.Append(" (");
					for (int i = 0; i < inserts.Size(); i++)
					{
						if (i > 0)
						{
							text.Append(", ");
						}
						text.Append(Identifier(inserts.Get(i).GetColumnName()));
					}
					text.Append(')');
				}
				text.Append(" VALUES (");
				for (int i = 0; i < inserts.Size(); i++)
				{
					if (i > 0)
					{
						text.Append(", ");
					}
					WriteExpr(text, inserts.Get(i).GetValueExpr(), Precedence.Lowest);
				}
				text.Append(')');
			}
		}

		// ---- parts

		public string BuildTable(SqlTable table)
		{
			StringBuilder text = new StringBuilder();
			WriteTable(text, table);
			return text.ToString();
		}

		public string BuildColumns(SqlCollection<SqlColumn> columns)
		{
			StringBuilder text = new StringBuilder();
			WriteColumns(text, columns);
			return text.ToString();
		}

		public string BuildCriteria(SqlConditionNode criteria)
		{
			return BuildExpr(criteria);
		}

		public string BuildExpr(SqlExpression expression)
		{
			StringBuilder text = new StringBuilder();
			WriteExpr(text, expression, Precedence.Lowest);
			return text.ToString();
		}

		public string BuildGroupBy(SqlCollection<SqlExpression> groupBy)
		{
			StringBuilder text = new StringBuilder();
			WriteList(text, groupBy);
			return text.ToString();
		}

		public string BuildOrderBy(SqlCollection<SqlOrderSpec> orderBy)
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < orderBy.Size(); i++)
			{
				if (i > 0)
				{
					text.Append(", ");
				}
				SqlOrderSpec spec = orderBy.Get(i);
				WriteExpr(text, spec.GetExpr(), Precedence.Lowest);
				if (spec.GetOrder() == SortOrder.Desc)
				{
					text.Append(" DESC");
				}
				if (spec.HasNulls())
				{
					text.Append(spec.IsNullsFirst() ? " NULLS FIRST" : " NULLS LAST");
				}
			}
			return text.ToString();
		}

		public string BuildCrossApply(SqlCrossApply crossApply)
		{
			StringBuilder text = new StringBuilder();
			WriteCrossApply(text, crossApply);
			return text.ToString();
		}

		private void WriteColumns(StringBuilder text, SqlCollection<SqlColumn> columns)
		{
			for (int i = 0; i < columns.Size(); i++)
			{
				if (i > 0)
				{
					text.Append(", ");
				}
				SqlColumn column = columns.Get(i);
				WriteExpr(text, column, Precedence.Lowest);
				if (column.HasAlias() && !(column is SqlWildcardColumn))
				{
					text.Append(" AS ").Append(Identifier(column.GetAlias()));
				}
			}
		}

		private void WriteList(StringBuilder text, IEnumerable<SqlExpression> items)
		{
			bool first = true;
			foreach (SqlExpression item in items)
			{
				if (!first)
				{
					text.Append(", ");
				}
				first = false;
				WriteExpr(text, item, Precedence.Lowest);
			}
		}

		/// <summary>
		/// A FROM source with its alias, its CROSS APPLY chain and the joins that follow it.
		/// </summary>
		private void WriteTable(StringBuilder text, SqlTable table)
		{
			if (table == null)
			{
				return;
			}
			WriteTableSource(text, table);
			WriteJoins(text, table);
		}

		private void WriteJoins(StringBuilder text, SqlTable from)
		{
			for (SqlTable t = from; t != null && t.HasJoin(); t = t.GetJoin().GetTable())
			{
				SqlJoin join = t.GetJoin();
				text.Append(' ').Append(JoinKeyword(join)).Append(' ');
				WriteTableSource(text, join.GetTable());
				if (join.GetCondition() != null)
				{
					text.Append(" ON ");
					WriteExpr(text, join.GetCondition(), Precedence.Lowest);
				}
			}
		}

		private static string JoinKeyword(SqlJoin join)
		{
			string outer = join.HasOuter() ? " OUTER" : "";
			string each = join.IsEach() ? " EACH" : "";
			switch (join.GetJoinType())
			{
				case JoinType.LEFT:
					return "LEFT" + outer + " JOIN" + each;
				case JoinType.RIGHT:
					return "RIGHT" + outer + " JOIN" + each;
				case JoinType.FULL:
					return "FULL" + outer + " JOIN" + each;
				case JoinType.CROSS:
					return "CROSS JOIN" + each;
				case JoinType.NATURAL:
					return "NATURAL JOIN" + each;
				case JoinType.LEFT_SEMI:
					return "LEFT SEMI JOIN" + each;
				case JoinType.LEFT_ANTI:
					return "LEFT ANTI JOIN" + each;
				case JoinType.INNER:
					return "INNER JOIN" + each;
				default:
					return "JOIN" + each;
			}
		}

		private void WriteTableSource(StringBuilder text, SqlTable table)
		{
			if (table.GetQuery() != null)
			{
				text.Append('(');
				WriteStatement(text, table.GetQuery(), false);
				text.Append(')');
			}
			else if (table.GetNestedJoin() != null)
			{
				text.Append('(');
				WriteTable(text, table.GetNestedJoin());
				text.Append(')');
			}
			else if (table.GetTableValueFunction() != null)
			{
				WriteExpr(text, table.GetTableValueFunction(), Precedence.Primary);
			}
			else
			{
				text.Append(TableName(table));
			}
			if (table.GetQuery() != null || table.GetNestedJoin() != null || table.GetTableValueFunction() != null)
			{
				if (table.GetAlias() != null && table.GetAlias() != table.GetName())
				{
					text.Append(dialectProcessor != null ? dialectProcessor.BuildTableAlias(table) : " AS " + Identifier(table.GetAlias()));
				}
			}
			else if (table.HasAlias())
			{
				text.Append(dialectProcessor != null ? dialectProcessor.BuildTableAlias(table) : " AS " + Identifier(table.GetAlias()));
			}
			for (SqlCrossApply apply = table.GetCrossApply(); apply != null; apply = apply.GetCrossApply())
			{
				text.Append(' ');
				WriteCrossApply(text, apply);
			}
		}

		private void WriteCrossApply(StringBuilder text, SqlCrossApply apply)
		{
			text.Append("CROSS APPLY ");
			WriteExpr(text, apply.GetTableValuedFunction(), Precedence.Primary);
			SqlCollection<SqlColumnDefinition> definitions = apply.GetColumnDefinitions();
			if (definitions.Size() > 0)
			{
				text.Append(" WITH (");
				for (int i = 0; i < definitions.Size(); i++)
				{
					if (i > 0)
					{
						text.Append(", ");
					}
					SqlColumnDefinition definition = definitions.Get(i);
					text.Append(Identifier(definition.ColumnName)).Append(' ')
						.Append(DialectUtilities.AppendDataType(definition.DataType, definition.ColumnSize, definition.Scale));
					if (definition.Path != null)
					{
						text.Append(' ').Append(SqlTokenizer.Quote(definition.Path));
					}
				}
				text.Append(')');
			}
			if (apply.GetAlias() != null)
			{
				text.Append(" AS ").Append(Identifier(apply.GetAlias()));
			}
		}

		// ---- expressions

		private enum Precedence
		{
			Lowest,
			Or,
			And,
			Not,
			Comparison,
			Additive,
			Multiplicative,
			Unary,
			Primary,
		}

		private static Precedence PrecedenceOf(SqlExpression expression)
		{
			if (expression is SqlCondition)
			{
				return ((SqlCondition)expression).GetLogicOp() == SqlLogicalOperator.Or ? Precedence.Or : Precedence.And;
			}
			if (expression is SqlConditionNot)
			{
				return Precedence.Not;
			}
			if (expression is SqlCriteria || expression is SqlConditionInSelect)
			{
				return Precedence.Comparison;
			}
			if (expression is SqlOperationExpression)
			{
				SqlOperationType op = ((SqlOperationExpression)expression).GetOperator();
				return op == SqlOperationType.MULTIPLY || op == SqlOperationType.DIVIDE || op == SqlOperationType.MODULUS
					? Precedence.Multiplicative : Precedence.Additive;
			}
			if (expression is SqlOperationColumn)
			{
				return PrecedenceOf(((SqlOperationColumn)expression).GetExpr());
			}
			if (expression is SqlFormulaColumn && IsName(((SqlFormulaColumn)expression).GetColumnName(), "NEGATE"))
			{
				return Precedence.Unary;
			}
			if (expression is SqlFormulaColumn && IsName(((SqlFormulaColumn)expression).GetColumnName(), "EXPR")
				&& ((SqlFormulaColumn)expression).GetParameters().Size() == 1)
			{
				return PrecedenceOf(((SqlFormulaColumn)expression).GetParameters().Get(0));
			}
			if (expression is SqlValueExpression && ((SqlValueExpression)expression).GetValueType() == SqlValueType.NUMBER
				&& ((SqlValueExpression)expression).Evaluate().GetValueAsString("").StartsWith("-"))
			{
				return Precedence.Unary;
			}
			return Precedence.Primary;
		}

		private void WriteExpr(StringBuilder text, SqlExpression expression, Precedence context)
		{
			if (expression == null)
			{
				text.Append("NULL");
				return;
			}
			bool wrap = PrecedenceOf(expression) < context;
			if (wrap)
			{
				text.Append('(');
			}
			WriteBareExpr(text, expression);
			if (wrap)
			{
				text.Append(')');
			}
		}

		private void WriteBareExpr(StringBuilder text, SqlExpression expression)
		{
			if (dialectProcessor != null)
			{
				string own = dialectProcessor.WriteTerm(expression);
				if (own != null)
				{
					text.Append(own);
					return;
				}
			}
			if (expression is SqlValueExpression)
			{
				WriteValueExpression(text, (SqlValueExpression)expression);
			}
			else if (expression is SqlValue)
			{
				WriteValue(text, (SqlValue)expression);
			}
			else if (expression is SqlWildcardColumn)
			{
				SqlTable qualifier = ((SqlColumn)expression).GetTable();
				if (qualifier != null)
				{
					text.Append(Qualifier(qualifier)).Append('.');
				}
				text.Append('*');
			}
			else if (expression is SqlFormulaColumn)
			{
				WriteFormula(text, (SqlFormulaColumn)expression);
			}
			else if (expression is SqlOperationColumn || expression is SqlConstantColumn || expression is SqlSubQueryColumn)
			{
				WriteBareExpr(text, ((SqlColumn)expression).GetExpr());
			}
			else if (expression is SqlColumn)
			{
				SqlColumn column = (SqlColumn)expression;
				WriteColumnName(text, column.GetTable(), column.GetColumnName());
			}
			else if (expression is SqlOperationExpression)
			{
				SqlOperationExpression operation = (SqlOperationExpression)expression;
				Precedence own = PrecedenceOf(operation);
				WriteExpr(text, operation.GetLeft(), own);
				text.Append(' ').Append(operation.GetOperatorAsString()).Append(' ');
				WriteExpr(text, operation.GetRight(), own + 1);
			}
			else if (expression is SqlSubQueryExpression)
			{
				text.Append('(');
				WriteStatement(text, ((SqlSubQueryExpression)expression).GetQuery(), false);
				text.Append(')');
			}
			else if (expression is SqlExpressionList)
			{
				text.Append('(');
				WriteList(text, ((SqlExpressionList)expression).GetExprList());
				text.Append(')');
			}
			else if (expression is SqlCriteria && !(expression is SqlConditionInSelect))
			{
				WriteCriteria(text, (SqlCriteria)expression);
			}
			else if (expression is SqlCondition)
			{
				SqlCondition condition = (SqlCondition)expression;
				Precedence own = PrecedenceOf(condition);
				WriteExpr(text, condition.GetLeft(), own);
				text.Append(condition.GetLogicOp() == SqlLogicalOperator.Or ? " OR " : " AND ");
				WriteExpr(text, condition.GetRight(), own);
			}
			else if (expression is SqlConditionNot)
			{
				SqlExpression inner = ((SqlConditionNot)expression).GetCondition();
				text.Append("NOT ");
				if (inner is SqlConditionExists)
				{
					WriteBareExpr(text, inner);
				}
				else
				{
					text.Append('(');
					WriteExpr(text, inner, Precedence.Lowest);
					text.Append(')');
				}
			}
			else if (expression is SqlConditionExists)
			{
				text.Append("EXISTS (");
				WriteStatement(text, ((SqlConditionExists)expression).GetSubQuery(), false);
				text.Append(')');
			}
			else if (expression is SqlConditionInSelect)
			{
				SqlConditionInSelect inSelect = (SqlConditionInSelect)expression;
				WriteExpr(text, inSelect.GetLeft(), Precedence.Additive);
				if (inSelect.GetOperator() == ComparisonType.IN)
				{
					text.Append(" IN (");
				}
				else if (inSelect.GetOperator() == ComparisonType.NOT_IN)
				{
					text.Append(" NOT IN (");
				}
				else
				{
					text.Append(' ').Append(SqlCriteria.OperatorToString(inSelect.GetOperator(), null)).Append(inSelect.IsAll() ? " ALL (" : " ANY (");
				}
				WriteStatement(text, inSelect.GetRightQuery(), false);
				text.Append(')');
			}
			else if (expression is SqlLiteralExpression)
			{
				text.Append(((SqlLiteralExpression)expression).GetLiteralValue());
			}
			else
			{
				SqlValue value = expression.IsEvaluatable() ? expression.Evaluate() : null;
				if (value == null)
				{
					throw new MirorelException("SqlBuilder", "Unsupported expression: " + expression.GetType().Name + ".");
				}
				WriteValue(text, value);
			}
		}

		private void WriteCriteria(StringBuilder text, SqlCriteria criteria)
		{
			ComparisonType op = criteria.GetOperator();
			if (op == ComparisonType.FALSE)
			{
				text.Append("1 = 0");
				return;
			}
			WriteExpr(text, criteria.GetLeft(), Precedence.Additive);
			text.Append(' ');
			text.Append(op == ComparisonType.NONE ? "=" : criteria.GetOperatorAsString());
			text.Append(' ');
			SqlExpression right = criteria.GetRight();
			if ((op == ComparisonType.IN || op == ComparisonType.NOT_IN) && !(right is SqlExpressionList) && !(right is SqlSubQueryExpression))
			{
				text.Append('(');
				WriteExpr(text, right, Precedence.Lowest);
				text.Append(')');
			}
			else
			{
				WriteExpr(text, right, Precedence.Additive);
			}
			if (criteria.GetEscape() != null)
			{
				text.Append(" ESCAPE ");
				WriteExpr(text, criteria.GetEscape(), Precedence.Additive);
			}
		}

		private void WriteFormula(StringBuilder text, SqlFormulaColumn formula)
		{
			string name = formula.GetColumnName();
			SqlCollection<SqlExpression> parameters = formula.GetParameters();
			if (IsName(name, "CASE") && parameters.Size() >= 3)
			{
				text.Append("CASE");
				if (parameters.Get(0) != null)
				{
					text.Append(' ');
					WriteExpr(text, parameters.Get(0), Precedence.Lowest);
				}
				int pairsEnd = parameters.Size() % 2 == 0 ? parameters.Size() - 1 : parameters.Size();
				for (int i = 1; i < pairsEnd; i += 2)
				{
					text.Append(" WHEN ");
					WriteExpr(text, parameters.Get(i), Precedence.Lowest);
					text.Append(" THEN ");
					WriteExpr(text, parameters.Get(i + 1), Precedence.Lowest);
				}
				if (parameters.Size() % 2 == 0)
				{
					text.Append(" ELSE ");
					WriteExpr(text, parameters.Get(parameters.Size() - 1), Precedence.Lowest);
				}
				text.Append(" END");
				return;
			}
			if (IsName(name, "CAST") && parameters.Size() >= 2 && parameters.Get(1) is SqlValueExpression && !((SqlValueExpression)parameters.Get(1)).IsParameter())
			{
				text.Append("CAST(");
				WriteExpr(text, parameters.Get(0), Precedence.Lowest);
				text.Append(" AS ").Append(((SqlValueExpression)parameters.Get(1)).GetValueAsString());
				if (parameters.Size() > 2)
				{
					text.Append('(');
					for (int i = 2; i < parameters.Size(); i++)
					{
						if (i > 2)
						{
							text.Append(", ");
						}
						SqlExpression factor = parameters.Get(i);
						text.Append(factor is SqlValueExpression ? ((SqlValueExpression)factor).GetValueAsString() : BuildExpr(factor));
					}
					text.Append(')');
				}
				text.Append(')');
				return;
			}
			if (IsName(name, "EXPR") && parameters.Size() == 1 && formula.GetOverClause() == null)
			{
				WriteBareExpr(text, parameters.Get(0));
				return;
			}
			if (IsName(name, "NEGATE") && parameters.Size() == 1 && formula.GetOverClause() == null)
			{
				text.Append('-');
				WriteExpr(text, parameters.Get(0), Precedence.Primary);
				return;
			}
			text.Append(name).Append('(');
			if (formula.IsDistinct())
			{
				text.Append("DISTINCT ");
			}
			WriteList(text, parameters);
			text.Append(')');
			SqlOverClause over = formula.GetOverClause();
			if (over != null)
			{
				WriteOver(text, over);
			}
		}

		private void WriteOver(StringBuilder text, SqlOverClause over)
		{
			text.Append(" OVER (");
			bool space = false;
			if (over.GetPartitionClause() != null && over.GetPartitionClause().Size() > 0)
			{
				text.Append("PARTITION BY ");
				WriteList(text, over.GetPartitionClause());
				space = true;
			}
			if (over.GetOrderClause() != null && over.GetOrderClause().Size() > 0)
			{
				text.Append(space ? " " : "").Append("ORDER BY ").Append(BuildOrderBy(over.GetOrderClause()));
				space = true;
			}
			SqlFrameClause frame = over.GetFrameClause();
			if (frame != null)
			{
				text.Append(space ? " " : "").Append(frame.GetFrameType() == WinFrameType.ROWS ? "ROWS " : "RANGE ");
				if (frame.GetEnd() != null)
				{
					text.Append("BETWEEN ");
					WriteFrameBound(text, frame.GetStart());
					text.Append(" AND ");
					WriteFrameBound(text, frame.GetEnd());
				}
				else
				{
					WriteFrameBound(text, frame.GetStart());
				}
			}
			text.Append(')');
		}

		private void WriteFrameBound(StringBuilder text, WinFrameOption bound)
		{
			switch (bound.GetType())
			{
				case WinFrameOptionType.UNBOUNDED_PRECEDING:
					text.Append("UNBOUNDED PRECEDING");
					break;
				case WinFrameOptionType.UNBOUNDED_FOLLOWING:
					text.Append("UNBOUNDED FOLLOWING");
					break;
				case WinFrameOptionType.CURRENT_ROW:
					text.Append("CURRENT ROW");
					break;
				case WinFrameOptionType.PRECEDING:
					WriteExpr(text, bound.GetExpr(), Precedence.Additive);
					text.Append(" PRECEDING");
					break;
				default:
					WriteExpr(text, bound.GetExpr(), Precedence.Additive);
					text.Append(" FOLLOWING");
					break;
			}
		}

		private void WriteValueExpression(StringBuilder text, SqlValueExpression value)
		{
			if (value.IsParameter())
			{
				RebuildOptions o = Options();
				if (o.GetResolveParameterValues() && value.GetValue() != null && !value.GetParameterName().StartsWith("@@"))
				{
					WriteValue(text, value.GetValue());
					return;
				}
				text.Append(o.FormatParameter(value.GetParameterName()));
				return;
			}
			WriteValue(text, value.Evaluate());
		}

		private static void WriteValue(StringBuilder text, SqlValue value)
		{
			string raw = value.GetValueAsString();
			switch (value.GetValueType())
			{
				case SqlValueType.NULL:
					text.Append("NULL");
					break;
				case SqlValueType.STRING:
				case SqlValueType.DATETIME:
				case SqlValueType.TABLE_COLUMN:
					text.Append(SqlTokenizer.Quote(raw));
					break;
				case SqlValueType.BINARY:
					text.Append("0x").Append(raw);
					break;
				case SqlValueType.NUMBER:
					text.Append(NumberText(raw));
					break;
				default:
					text.Append(raw);
					break;
			}
		}

		/// <summary>
		/// A number as the parser reads it again; text that is no number is quoted.
		/// </summary>
		private static string NumberText(string raw)
		{
			if (raw == null)
			{
				return "NULL";
			}
			double number;
			if (double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out number) && raw.Trim().Length == raw.Length)
			{
				return raw;
			}
			if (raw.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
			{
				return raw;
			}
			return SqlTokenizer.Quote(raw);
		}

		private void WriteColumnName(StringBuilder text, SqlTable table, string name)
		{
			if (table != null)
			{
				text.Append(Qualifier(table)).Append('.');
			}
			text.Append(Identifier(name));
		}

		/// <summary>
		/// How a column names its table: the alias, or the full name when the table has no alias
		/// of its own.
		/// </summary>
		private string Qualifier(SqlTable table)
		{
			if (table.GetCatalog() != null || table.GetSchema() != null)
			{
				if (!table.HasAlias())
				{
					return TableName(table);
				}
			}
			return Identifier(table.GetAlias() ?? table.GetName());
		}

		private string TableName(SqlTable table)
		{
			if (table == null)
			{
				return "";
			}
			StringBuilder text = new StringBuilder();
			if (table.GetCatalog() != null)
			{
				text.Append(Identifier(table.GetCatalog())).Append('.');
				if (table.GetSchema() == null)
				{
					text.Append('.');
				}
			}
			if (table.GetSchema() != null)
			{
				text.Append(Identifier(table.GetSchema())).Append('.');
			}
			text.Append(Identifier(table.GetValidName()));
			return text.ToString();
		}

		private string Identifier(string name)
		{
			if (name == null)
			{
				return "";
			}
			RebuildOptions o = Options();
			string open;
			string close;
			if (o.SplitPattern(out open, out close))
			{
				return o.QuoteIdentifier((dialectProcessor ?? Dialect.Default).EncodeIdentifier(name, open, close));
			}
			return QuoteIfNeeded(name);
		}

		private RebuildOptions Options()
		{
			if (options == null)
			{
				options = RebuildOptions.SQLite.Clone();
			}
			return options;
		}

		private static bool IsName(string name, string expected)
		{
			return string.Equals(name, expected, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The name as it is when it reads back as the same identifier, else between brackets.
		/// </summary>
		public static string QuoteIfNeeded(string name)
		{
			if (name == null)
			{
				return null;
			}
			bool plain = name.Length > 0 && (char.IsLetter(name[0]) || name[0] == '_' || name[0] == '#');
			for (int i = 1; plain && i < name.Length; i++)
			{
				char c = name[i];
				plain = char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$';
			}
			if (plain && !SqlTokenizer.IsKeyword(name) && !ReservedWords.Contains(name))
			{
				return name;
			}
			return "[" + name.Replace("]", "]]") + "]";
		}
	}
}
