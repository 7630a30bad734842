/*
 * Result builder that gathers table information into one QueryPlan, which is created while the
 * base constructor runs and starts with distinct off. For a plain result-set node it registers
 * tables only if the node is a statement node. For a statement node it runs ResolveAll, which
 * registers tables, binds children and turns distinct on. Both paths return the same plan.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class DefaultResultBuilder : ResultBuilder<QueryContext2, EvdeFen.Sql.IDataConnection>
	{

		private QueryPlan plan;

		internal DefaultResultBuilder(EvdeFen.Sql.IDataConnection ce)
			: base(ce)
		{
		}

		protected override void Initialize(EvdeFen.Sql.IDataConnection ih)
		{
			plan = new QueryPlan();
			SetDistinct(false);
		}

		public override QueryContext2 GetResult()
		{
			return plan;
		}

		private void SetDistinct(bool q)
		{
			GetResult().SetDistinct(q);
		}

		protected override QueryContext2 ResolveNode(ResultSet<EvdeFen.Sql.IDataConnection> mz, EvdeFen.Sql.IDataConnection ih)
		{
			if (mz is StatementNode<EvdeFen.Sql.IDataConnection>)
			{
				((StatementNode<EvdeFen.Sql.IDataConnection>)mz).RegisterTables(GetResult());
			}
			return GetResult();
		}

		protected override QueryContext2 ResolveStatement(StatementNode<EvdeFen.Sql.IDataConnection> ist, EvdeFen.Sql.IDataConnection ih)
		{
			ist.ResolveAll(GetResult());
			return GetResult();
		}
	}
}
