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

		public virtual bool GetEachGroupBy()
		{
			return false;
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
