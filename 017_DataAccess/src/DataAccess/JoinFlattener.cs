using System;
using System.Collections.Generic;
using MelmeTro.core;
using EvdeFen.Sql;

namespace DataAccess
{
	/// <summary>
	/// Flattens equi inner joins: an inner join whose condition only equates columns (one
	/// equality, or equalities joined by AND) becomes an implicit join, and its condition is ANDed
	/// onto the WHERE criteria. Other joins, nested queries aside, stay as they are.
	/// </summary>
	internal sealed class JoinFlattener : QryNormalizePipeLine
	{
		public JoinFlattener(QryNormalizePipeLine next, IList<Exception> exceptions)
			: base(next, exceptions)
		{
		}

		static JoinFlattener()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public override void Normalize(SqlStatement statement, IDataMetadata metadata)
		{
			if (!(statement is SqlQueryStatement))
			{
				return;
			}
			if (statement is SqlSelectUnionStatement)
			{
				Normalize(((SqlSelectUnionStatement)statement).GetLeft(), metadata);
				Normalize(((SqlSelectUnionStatement)statement).GetRight(), metadata);
				return;
			}
			SqlSelectStatement select = (SqlSelectStatement)statement;
			select.Accept(new NormalizingQueryVisitor(this, exceptions, metadata));
			SqlTable table = select.GetTable();
			if (table == null)
			{
				return;
			}
			SqlConditionNode criteria = select.GetCriteria();
			SqlJoin join = table.GetJoin();
			bool changed = false;
			while (join != null)
			{
				if (join.GetJoinType() == JoinType.INNER && IsEquiCondition(join.GetCondition()))
				{
					// The join conditions go after the WHERE criteria, in join order.
					criteria = (SqlConditionNode)QueryRewriter.CombineConditions(criteria, join.GetCondition());
					SqlJoin replacement = new SqlJoin(JoinType.COMMA, join.GetTable(), null, join.IsEach(), join.HasOuter());
					table = QueryRewriter.RebindJoinTable(table, join, replacement);
					join = replacement;
					changed = true;
				}
				join = join.GetTable().GetJoin();
			}
			if (changed)
			{
				select.SetTable(table);
				select.SetCriteria(criteria);
			}
		}

		private static bool IsEquiCondition(SqlConditionNode condition)
		{
			if (condition is SqlCriteria)
			{
				SqlCriteria criteria = (SqlCriteria)condition;
				return criteria.GetOperator() == ComparisonType.EQUAL && criteria.GetLeft() is SqlColumn && criteria.GetRight() is SqlColumn;
			}
			if (condition is SqlCondition)
			{
				SqlCondition and = (SqlCondition)condition;
				return and.GetLogicOp() == SqlLogicalOperator.And && IsEquiCondition(and.GetLeft() as SqlConditionNode) && IsEquiCondition(and.GetRight() as SqlConditionNode);
			}
			return false;
		}
	}
}
