/*
 * Builds an execution plan as a chain of join sources, one per table registered at depth 0 in the
 * shared context, and returns the head of the chain. Each later table is linked to the previous
 * source using the join type of the previous table's join. The head receives the row limit,
 * offset, thread count and cache size, and the chain is then initialized with the context. Plain
 * result-set nodes produce no plan.
 */
using EvdeFen.Sql;
using System;

namespace App.Messaging
{
	internal class ExecutionPlanBuilder : ResultBuilder<IJoinSource, EvdeFen.Sql.IDataConnection>
	{
		private QueryContext2 context;

		private IJoinSource root;

		private static int DEFAULT_MAX_THREADS = 10;

		private static int DEFAULT_CACHE_SIZE = 150;

		private QueryContext queryContext;

		public override IJoinSource GetResult()
		{
			return root;
		}

		internal ExecutionPlanBuilder(EvdeFen.Sql.IDataConnection ih, QueryContext pd, QueryContext2 tw)
			: base(ih)
		{
			queryContext = pd;
			context = tw;
		}

		private IJoinSource BuildPlan(StatementNode<EvdeFen.Sql.IDataConnection> itj, EvdeFen.Sql.IDataConnection ih)
		{
			try
			{
				root = CreateJoinedPlan(itj, ih);
				root.Initialize(context, 0, null);
				return root;
			}
			catch (System.Exception jw)
			{
				throw jw;
			}
		}

		private void ApplyLimits(IJoinSource source, StatementNode<EvdeFen.Sql.IDataConnection> itj, EvdeFen.Sql.IDataConnection ih)
		{
			// When the context's parameter mode counts as nullable, the limit is forced to 1;
			// otherwise it comes from the statement.
			int lg = ResultFlags.IsNullable(context.GetMetaSource().GetParameterMode()) ? 1 : GetLimit2(itj);
			int vsr = GetOffset2(itj);
			int aj = DEFAULT_MAX_THREADS;
			int cb = DEFAULT_CACHE_SIZE;
			// SQLEngineCacheSize overrides the default of 150. An unparsable value is logged and
			// the default is kept, and values below 1 become 1. The result is then multiplied by
			// 1000, so 150 becomes 150000 and -5 becomes 1000.
			string cacheSizeValue = ih.GetConnectionProperty("SQLEngineCacheSize");
			if (cacheSizeValue != null)
			{
				try
				{
					cb = int.Parse(cacheSizeValue);
				}
				catch (System.Exception d)
				{
					if (ParameterContext.IsLogging())
					{
						ParameterContext.WriteLog("Wrong connection property value: " + cacheSizeValue + "[" + d.Message + "]", 2);
					}
				}
			}
			if (cb < 1)
			{
				cb = 1;
			}
			cb *= 1000;
			source.SetLimits(lg, vsr, aj, cb);
		}

		protected virtual IJoinSource CreateJoinedPlan(StatementNode<EvdeFen.Sql.IDataConnection> itj, EvdeFen.Sql.IDataConnection ih)
		{
			System.Collections.Generic.IList<SqlTable> qba = context.GetTables(0);
			// At least one table must be registered at depth 0, because the first table is read
			// without a check.
			SqlTable mt = qba[0];
			SqlJoin jd = mt.GetJoin();
			IJoinSource first = this.CreateSource(itj.GetStatement(), mt, EvdeFen.Sql.JoinType.NONE);
			IJoinSource current = first;
			for (int i = 1; i < qba.Count; i++)
			{
				SqlTable mt2 = qba[i];
				IJoinSource next = this.CreateSource(itj.GetStatement(), mt2, jd.GetJoinType());
				current.SetNextJoin(next);
				current = next;
				jd = mt2.GetJoin();
			}
			this.ApplyLimits(first, itj, ih);
			return first;
		}

		protected virtual int GetLimit2(StatementNode<EvdeFen.Sql.IDataConnection> itj)
		{
			return ((SqlSelectStatement)(object)itj.GetStatement()).GetLimit();
		}

		protected virtual int GetOffset2(StatementNode<EvdeFen.Sql.IDataConnection> itj)
		{
			return ((SqlSelectStatement)(object)itj.GetStatement()).GetOffset();
		}

		private IJoinSource CreateSource(SqlStatement gl, SqlTable mt, EvdeFen.Sql.JoinType hi)
		{
			return queryContext.CreateSource(gl, mt, hi);
		}

		protected override IJoinSource ResolveStatement(StatementNode<EvdeFen.Sql.IDataConnection> itj, EvdeFen.Sql.IDataConnection ih)
		{
			return BuildPlan(itj, ih);
		}

		protected override IJoinSource ResolveNode(ResultSet<EvdeFen.Sql.IDataConnection> mz, EvdeFen.Sql.IDataConnection ih)
		{
			return null;
		}

		protected override void Initialize(EvdeFen.Sql.IDataConnection ih)
		{
		}
	}
}
