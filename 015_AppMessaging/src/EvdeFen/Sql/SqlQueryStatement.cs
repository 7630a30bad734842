using System;

namespace EvdeFen.Sql
{
	/// <summary>
	/// Base of the statements that return rows: SELECT and the set operations (UNION, EXCEPT,
	/// INTERSECT). Holds the parts they share: ORDER BY, LIMIT and OFFSET.
	/// </summary>
	public abstract class SqlQueryStatement : SqlStatement
	{
		protected SqlCollection<SqlOrderSpec> orderBy = new SqlCollection<SqlOrderSpec>();
		protected SqlExpression limitExpr;
		protected SqlExpression offsetExpr;

		protected SqlQueryStatement(Dialect dialectProcessor) : base(dialectProcessor)
		{
		}

		public virtual SqlCollection<SqlOrderSpec> GetOrderBy()
		{
			return orderBy;
		}

		public virtual void SetOrderBy(SqlCollection<SqlOrderSpec> orderBy)
		{
			this.orderBy = orderBy ?? new SqlCollection<SqlOrderSpec>();
		}

		public SqlExpression GetLimitExpr()
		{
			return limitExpr;
		}

		public void SetLimitExpr(SqlExpression limit)
		{
			limitExpr = limit;
		}

		public SqlExpression GetOffsetExpr()
		{
			return offsetExpr;
		}

		public void SetOffsetExpr(SqlExpression offset)
		{
			offsetExpr = offset;
		}

		/// <summary>
		/// The row limit when it is a constant number, else -1.
		/// </summary>
		public int GetLimit()
		{
			return ConstantInt(limitExpr);
		}

		/// <summary>
		/// The row offset when it is a constant number, else -1 (0 when no offset is given).
		/// </summary>
		public int GetOffset()
		{
			return offsetExpr == null ? 0 : ConstantInt(offsetExpr);
		}

		private static int ConstantInt(SqlExpression expr)
		{
			if (expr == null || !expr.IsEvaluatable())
			{
				return -1;
			}
			return expr.Evaluate().GetValueAsInt(-1);
		}

		public virtual SqlCollection<SqlExpression> GetGroupBy()
		{
			return new SqlCollection<SqlExpression>();
		}

		public virtual SqlConditionNode GetHavingClause()
		{
			return null;
		}

		public virtual bool IsDistinct()
		{
			return false;
		}

		public virtual bool GetFromLast()
		{
			return false;
		}

		public virtual void SetFromLast(bool fromLast)
		{
		}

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
		/// The joins of the FROM clause, in order.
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
		/// True when the select list holds * or table.*.
		/// </summary>
		public bool IsAsteriskQuery()
		{
			SqlCollection<SqlColumn> columns = GetColumns();
			if (columns == null)
			{
				return false;
			}
			foreach (SqlColumn column in columns)
			{
				if (column is SqlWildcardColumn)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The FROM source whose alias (or name) matches, ignoring case, searched through joins
		/// and nested joins; with a null alias, the first table.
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
			return null;
		}

		public string GetResolvedTableName(string alias)
		{
			SqlTable resolved = GetResolvedTable(alias);
			return resolved == null ? null : resolved.GetName();
		}

		private static SqlTable FindTable(SqlTable table, string alias)
		{
			for (SqlTable t = table; t != null; t = t.HasJoin() ? t.GetJoin().GetTable() : null)
			{
				if (string.Equals(t.GetAlias(), alias, StringComparison.OrdinalIgnoreCase))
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
					if (string.Equals(apply.GetAlias(), alias, StringComparison.OrdinalIgnoreCase))
					{
						return apply.GetPseudoTable();
					}
				}
			}
			for (SqlTable t = table; t != null; t = t.HasJoin() ? t.GetJoin().GetTable() : null)
			{
				if (!t.HasAlias() && string.Equals(t.GetName(), alias, StringComparison.OrdinalIgnoreCase))
				{
					return t;
				}
			}
			return null;
		}

		protected override void Copy(SqlStatement obj)
		{
			base.Copy(obj);
			SqlQueryStatement other = (SqlQueryStatement)obj;
			orderBy = other.orderBy == null ? new SqlCollection<SqlOrderSpec>() : (SqlCollection<SqlOrderSpec>)other.orderBy.Clone();
			limitExpr = CloneOf(other.limitExpr);
			offsetExpr = CloneOf(other.offsetExpr);
		}
	}
}
