/*
 * An ExecutionPlanBuilder that reads limit and offset from the SqlSelectUnionStatement held by the
 * node; if the node holds any other statement type, the casts throw InvalidCastException.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class UnionLimitPlan : ExecutionPlanBuilder
	{
		public UnionLimitPlan(IDataConnection connection, QueryContext context, QueryContext2 queryContext)
			: base(connection, context, queryContext)
		{
		}

		protected override int GetLimit2(StatementNode<IDataConnection> node)
		{
			return ((SqlSelectUnionStatement)node.GetStatement()).GetLimit();
		}

		protected override int GetOffset2(StatementNode<IDataConnection> node)
		{
			return ((SqlSelectUnionStatement)node.GetStatement()).GetOffset();
		}
	}
}
