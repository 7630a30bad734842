/*
 * Parses a GETDELETED FROM statement into a table, a condition, an ordering and a limit/offset,
 * and supports deep cloning, visiting and changing the criteria afterwards. The tokenizer
 * constructor reads tokens in a fixed order: keyword, FROM, table name, condition, then ORDER BY
 * and LIMIT. The last two are parsed into a temporary select statement and then read back into
 * this object's fields. Clone creates an empty instance and Copy fills it with clones of each
 * non-null part.
 */
using System;
using App.Messaging;

namespace EvdeFen.Sql
{
    public class SqlGetDeletedStatement : SqlStatement
    {
		private SqlConditionNode condition;
		protected SqlExpression limitExpr;
		protected SqlExpression offsetExpr;
		/// <summary>
		/// Starts as an empty collection, but the tokenizer constructor replaces it with whatever
		/// the temporary select statement returns, and Copy can set it to null.
		/// </summary>
		protected SqlCollection<SqlOrderSpec> orderBy = new SqlCollection<SqlOrderSpec>();
		public SqlGetDeletedStatement(SqlTokenizer tokenizer, Dialect dialectProcessor) : base(dialectProcessor)
		{
			// The leading keyword token is consumed without being checked.
			tokenizer.NextToken(); // GETDELETED
			tokenizer.EnsureNextToken("FROM");
			ParseTableName(tokenizer);
			this.condition = ExpressionParser.ParseConditionalExpression(tokenizer, this);
			// The ORDER BY and LIMIT parsers write into a select statement, so a throwaway one
			// collects their results before they are copied here.
			SqlSelectStatement sqlSelectStatement = new SqlSelectStatement(GetDialectProcessor());
			ExpressionParser.ParseOrderByClause(sqlSelectStatement, tokenizer);
			ExpressionParser.ParseLimitClause(sqlSelectStatement, tokenizer);
			this.orderBy = sqlSelectStatement.GetOrderBy();
			this.limitExpr = sqlSelectStatement.GetLimitExpr();
			this.offsetExpr = sqlSelectStatement.GetOffsetExpr();
		}

		public SqlGetDeletedStatement(Dialect dialectProcessor) : base(dialectProcessor)
		{
		}

		public override object Clone()
		{
			// A null dialect is passed here; Copy then supplies the state from the source
			// statement.
			SqlGetDeletedStatement sqlGetDeletedStatement = new SqlGetDeletedStatement((Dialect)null);
			sqlGetDeletedStatement.Copy((SqlStatement)this);
			return (object)sqlGetDeletedStatement;
		}

		protected override void Copy(SqlStatement obj)
		{
			base.Copy(obj);
			SqlGetDeletedStatement sqlGetDeletedStatement = (SqlGetDeletedStatement)obj;
			// Each part is cloned only when present, so a missing clause stays null in the copy
			// instead of failing.
			this.condition = ((sqlGetDeletedStatement.condition != null) ? ((SqlConditionNode)sqlGetDeletedStatement.condition.Clone()) : null);
			this.orderBy = ((sqlGetDeletedStatement.orderBy != null) ? ((SqlCollection<SqlOrderSpec>)sqlGetDeletedStatement.orderBy.Clone()) : null);
			this.limitExpr = ((sqlGetDeletedStatement.limitExpr != null) ? ((SqlExpression)sqlGetDeletedStatement.limitExpr.Clone()) : null);
			this.offsetExpr = ((sqlGetDeletedStatement.offsetExpr != null) ? ((SqlExpression)sqlGetDeletedStatement.offsetExpr.Clone()) : null);
		}

		/// <summary>
		/// Only the statement, the table and condition are visited; ordering, limit and offset are not.
		/// </summary>
		public override void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
			if (table != null)
			{
				table.Accept(visitor);
			}
			if (condition != null)
			{
				condition.Accept(visitor);
			}
		}

		public override SqlConditionNode GetCriteria()
		{
			return condition;
		}

		public override void SetCriteria(SqlConditionNode criteria)
		{
			condition = criteria;
		}

		public override void AddCondition(SqlConditionNode cond)
		{
			if (condition == null)
			{
				condition = cond;
				return;
			}
			// Conditions nest to the left: existing A plus B gives A AND B, and adding C later
			// gives (A AND B) AND C.
			condition = new SqlCondition(condition, SqlLogicalOperator.And, cond);
		}

		public void SetOrderBy(SqlCollection<SqlOrderSpec> orderBy)
		{
			this.orderBy = orderBy;
		}

		public SqlCollection<SqlOrderSpec> GetOrderBy()
		{
			return orderBy;
		}

		public void SetLimitExpr(SqlExpression limit)
		{
			limitExpr = limit;
		}

		public SqlExpression GetLimitExpr()
		{
			return limitExpr;
		}

		public void SetOffsetExpr(SqlExpression offset)
		{
			offsetExpr = offset;
		}

		public SqlExpression GetOffsetExpr()
		{
			return offsetExpr;
		}

		private void ParseTableName(SqlTokenizer tokenizer)
		{
			SqlToken sqlToken = tokenizer.LookaheadToken2();
			// An empty lookahead token means the input ended where the table name should be.
			if (sqlToken.IsEmpty())
			{
				throw tokenizer.MalformedSql(string.Format("Expected table name but statement ended prematurely.", new object[0]));
			}
			if (sqlToken.Equals((object)"WHERE"))
			{
				throw tokenizer.MalformedSql(string.Format("Expected table name before WHERE keyword.", new object[0]));
			}
			string[] array = ExpressionParser.ParseFrom(tokenizer, GetDialectProcessor());
			// Element 2 of the ParseFrom result is the table name; it is passed twice to SqlTable,
			// after elements 0 and 1.
			tableName = array[2];
			table = new SqlTable(array[0], array[1], tableName, tableName);
		}
    }
}
