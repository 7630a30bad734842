/*
 * Rewrites SELECT queries before they run so that related tables are narrowed by an added IN
 * condition, unless the query already filters the relating column. ExecuteQuery calls
 * ApplyTableFilters whenever connection.Dk() is false. ApplyTableFilters walks the main table and
 * every join. For each one, AddSubqueryCondition gathers = and IN filters from the WHERE clause
 * into columnFilters and then checks them against the relations from GetJoinRelations.
 * columnFilters is state shared across those calls and is replaced with an empty map at the end of
 * each ApplyTableFilters. GetJoinRelations returns null here, so conditions are added only by a
 * subclass that overrides it.
 */
using System;

namespace App.ConnectionSettings
{
	class FilteredDataAccess : EvdeFen.Sql.ProxyIDataAccess
	{
		/// <summary>
		/// Cast from the constructor argument; a connection that is not a DataConnectionBase makes
		/// the constructor throw InvalidCastException.
		/// </summary>
		protected DataConnectionBase connection = null;

		/// <summary>
		/// Filters found in the current query's WHERE clause, keyed by lowercased field name; they
		/// are meaningful only during one ApplyTableFilters run.
		/// </summary>
		protected KeyValueMap<string, QueryFilterCondition> columnFilters = new KeyValueMap<string, QueryFilterCondition>();

		public FilteredDataAccess(EvdeFen.Sql.IDataConnection dataConnection, EvdeFen.Sql.IDataAccess dataAccess) : base(dataConnection, dataAccess)
		{
			connection = (DataConnectionBase)dataConnection;
		}

		public override EvdeFen.Sql.IResultSet ExecuteQuery(EvdeFen.Sql.SQLQuery query, EvdeFen.Sql.QueryParameterCollection parameters, int flags)
		{
			EvdeFen.Sql.IResultSet resultSet;
			// When Dk() returns true the query runs untouched; otherwise it is changed in place
			// before the base call runs it.
			if (this.connection.Dk())
			{
				resultSet = base.ExecuteQuery(query, parameters, flags);
			}
			else
			{
				this.ApplyTableFilters(query);
				resultSet = base.ExecuteQuery(query, parameters, flags);
			}
			return resultSet;
		}

		public virtual void ApplyTableFilters(EvdeFen.Sql.SQLQuery query)
		{
			EvdeFen.Sql.SqlQueryStatement select = query.GetQuery().GetSelect();
			if (query.GetQuery().GetStatementType() == EvdeFen.Sql.StatementType.SELECT)
			{
				// The main table is checked first, then each join under its own alias, so a
				// condition can be added for every table in the statement.
				this.AddSubqueryCondition(query, select.GetTableName(), select.GetTable().GetAlias());
				EvdeFen.Sql.SqlCollectionEnum<EvdeFen.Sql.SqlJoin> joins = select.GetJoins().GetEnumerator();
				try
				{
					while (joins.MoveNext())
					{
						EvdeFen.Sql.SqlJoin current = joins.Current;
						this.AddSubqueryCondition(query, current.GetTableName(), current.GetTable().GetAlias());
					}
				}
				finally
				{
					if (joins != null)
					{
						joins.Dispose();
					}
				}
			}
			// Replaced for every statement type, so filters gathered for one query never decide
			// another.
			this.columnFilters = new KeyValueMap<string, QueryFilterCondition>();
		}

		public virtual void AddSubqueryCondition(EvdeFen.Sql.SQLQuery query, string tableName, string alias)
		{
			// With no WHERE clause nothing is collected, and every relation then counts as
			// unfiltered.
			EvdeFen.Sql.SqlExpression criteria = query.GetQuery().GetSelect().GetCriteria();
			if (criteria != null)
			{
				this.CollectColumnFilters(criteria, alias);
			}
			ItemList<FilteredDataAccess.TableColumnRef> relations = this.GetJoinRelations(tableName);
			if (relations != null && relations.T() > 0)
			{
				// found becomes true at the first relation column that already has a filter for
				// this alias, and then no condition is added.
				bool found = false;
				ItemEnumerator<FilteredDataAccess.TableColumnRef> enumerator = relations.S();
				try
				{
					while (enumerator.MoveNext())
					{
						FilteredDataAccess.TableColumnRef current = enumerator.get_Current();
						found = this.HasFilterForColumn(alias, current.ColumnName);
						if (found)
						{
							break;
						}
					}
				}
				finally
				{
					if (enumerator != null)
					{
						enumerator.Dispose();
					}
				}
				if (!found)
				{
					// Only relations.bW(0) supplies the added condition, whatever the other
					// relations hold.
					FilteredDataAccess.TableColumnRef relation = relations.bW(0);
					// The Dummy SELECT is never run; it is parsed only so that its WHERE criteria
					// can be grafted onto the real query.
					string text = "Select * From Dummy WHERE {0}.{1} IN (SELECT {2}.{3} FROM {2} {4})";
					if (!StringHelper.bw(relation.ConnectionPropertyName))
					{
						// When neither StringHelper.bw check holds, the subquery gives way to the
						// property's value as a single literal with quotes doubled, so O'Brien
						// becomes IN ('O''Brien').
						string connectionProperty = this.connection.GetConnectionProperty(relation.ConnectionPropertyName);
						if (!StringHelper.bw(connectionProperty))
						{
							text = "Select * From Dummy WHERE {0}.{1} IN ('" + connectionProperty.Replace("'", "''") + "')";
						}
					}
					// Placeholders {0} to {4} line up with the alias, ColumnName, TableName,
					// ReferencedColumn and the StringHelper.tO result. For alias o, column
					// cust_id, table customers and referenced column id, the template reads
					// o.cust_id IN (SELECT customers.id FROM customers ...).
					text = StringHelper.xc(text, new string[]
					{
						alias,
						relation.ColumnName,
						relation.TableName,
						relation.ReferencedColumn,
						StringHelper.tO(relation.ExtraCondition, "")
					});
					EvdeFen.Sql.SqlParser expr = EvdeFen.Sql.SqlParser.Parse(text);
					query.GetQuery().GetStatement().AddCondition(expr.GetSelect().GetCriteria());
				}
			}
		}

		/// <summary>
		/// Recurses only through AND branches, so comparisons under any other logical operator add
		/// no filter. Every path returns false.
		/// </summary>
		public bool CollectColumnFilters(EvdeFen.Sql.SqlExpression expression, string alias)
		{
			if (expression is EvdeFen.Sql.SqlCondition)
			{
				EvdeFen.Sql.SqlCondition sqlCondition = (EvdeFen.Sql.SqlCondition)expression;
				EvdeFen.Sql.SqlLogicalOperator logicOp = sqlCondition.GetLogicOp();
				if (logicOp == EvdeFen.Sql.SqlLogicalOperator.And)
				{
					this.CollectColumnFilters(sqlCondition.GetLeft(), alias);
					this.CollectColumnFilters(sqlCondition.GetRight(), alias);
				}
			}
			else
			{
				if (expression is EvdeFen.Sql.SqlConditionNot)
				{
					// A negated condition does not filter the column, so it is not collected.
					return false;
				}
				EvdeFen.Sql.SqlCriteria sqlCriteria = (EvdeFen.Sql.SqlCriteria)expression;
				EvdeFen.Sql.ComparisonType cOperator = sqlCriteria.GetOperator();
				if (this.IsFilterableOperator(cOperator))
				{
					EvdeFen.Sql.SqlGeneralColumn sqlGeneralColumn = null;
					EvdeFen.Sql.SqlExpression sqlExpression = null;
					// The column may stand on either side, so both a.id = 5 and 5 = a.id give a
					// filter on id with value 5.
					if (sqlCriteria.GetLeft() is EvdeFen.Sql.SqlGeneralColumn)
					{
						sqlGeneralColumn = (EvdeFen.Sql.SqlGeneralColumn)sqlCriteria.GetLeft();
						sqlExpression = sqlCriteria.GetRight();
					}
					else if (sqlCriteria.GetRight() is EvdeFen.Sql.SqlGeneralColumn)
					{
						sqlGeneralColumn = (EvdeFen.Sql.SqlGeneralColumn)sqlCriteria.GetRight();
						sqlExpression = sqlCriteria.GetLeft();
					}
					if (sqlGeneralColumn != null && sqlExpression != null)
					{
						QueryFilterCondition condition = new QueryFilterCondition();
						condition.SetFieldName(sqlGeneralColumn.GetColumnName());
						condition.SetFieldValue(sqlExpression.Evaluate().GetValueAsString(null));
						condition.SetSqlTable(sqlGeneralColumn.GetTable());
						condition.SetComparison(cOperator);
						// The key is lowercased to match the lowercased lookup in
						// HasFilterForColumn, and a second filter on the same field name passes
						// the same key.
						this.columnFilters.p(condition.GetFieldName().ToLower(), condition);
					}
				}
			}
			return false;
		}

		public virtual bool IsFilterableOperator(EvdeFen.Sql.ComparisonType comparison)
		{
			// Only = and IN tie a column to fixed values; a subclass can widen this set by
			// overriding.
			bool filterable = comparison == EvdeFen.Sql.ComparisonType.EQUAL || comparison == EvdeFen.Sql.ComparisonType.IN;
			return filterable;
		}

		private bool HasFilterForColumn(string alias, string columnName)
		{
			QueryFilterCondition condition = this.columnFilters.j(columnName.ToLower());
			bool result;
			if (condition == null)
			{
				result = false;
			}
			else
			{
				// A filter with no table counts for any alias; otherwise StringHelper.tH is
				// applied to the table's alias and the given alias.
				result = (condition.GetSqlTable() == null || StringHelper.tH(condition.GetSqlTable().GetAlias(), alias));
			}
			return result;
		}

		public virtual ItemList<FilteredDataAccess.TableColumnRef> GetJoinRelations(string tableName)
		{
			// Always null here, so AddSubqueryCondition adds nothing unless this is overridden.
			ItemList<FilteredDataAccess.TableColumnRef> relations = null;
			return relations;
		}

		/// <summary>
		/// One relation: ColumnName on the filtered table must lie in ReferencedColumn of
		/// TableName, or in the value of the connection property named by ConnectionPropertyName.
		/// ExtraCondition is placed after the subquery's FROM.
		/// </summary>
		public sealed class TableColumnRef
		{
			public string ColumnName;

			public string TableName;

			public string ReferencedColumn;

			public string ConnectionPropertyName;

			public string ExtraCondition;

			/// <summary>
			/// Leaves ConnectionPropertyName and ExtraCondition null.
			/// </summary>
			public TableColumnRef(string columnName, string tableName, string referencedColumn) : this(columnName, tableName, referencedColumn, null, null)
			{
			}

			public TableColumnRef(string columnName, string tableName, string referencedColumn, string connectionPropertyName, string extraCondition)
			{
				this.ColumnName = columnName;
				this.TableName = tableName;
				this.ReferencedColumn = referencedColumn;
				this.ConnectionPropertyName = connectionPropertyName;
				this.ExtraCondition = extraCondition;
			}
		}
	}
}
