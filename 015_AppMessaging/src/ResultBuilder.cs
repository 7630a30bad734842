/*
 * Base for builders that turn a result-set tree into one result of type TResult. The constructor
 * calls the abstract Initialize, so subclass setup runs before any subclass constructor body.
 * Build2222 passes a node with no inner node to ResolveStatement, and that node must then be a
 * statement node. Every nested node goes to ResolveNode.
 */
using System;

namespace App.Messaging
{
	internal abstract class ResultBuilder<TResult, TContext> : IResultBuilder<TResult, TContext>
	{
		public abstract TResult GetResult();

		private TResult ResolveNodeSafe(ResultSet<TContext> mz, TContext ih)
		{
			try
			{
				return ResolveNode(mz, ih);
			}
			catch (System.Exception jw)
			{
				throw jw;
			}
		}

		private TResult ResolveStatementSafe(StatementNode<TContext> itj, TContext ih)
		{
			try
			{
				return ResolveStatement(itj, ih);
			}
			catch (System.Exception jw)
			{
				throw jw;
			}
		}

		public TResult Build2222(ResultSet<TContext> mz, TContext ih)
		{
			if (mz.GetInner() == null)
			{
				return ResolveStatementSafe((StatementNode<TContext>)mz, ih);
			}
			if (mz != null)
			{
				return this.ResolveNodeSafe(mz, ih);
			}
			return default(TResult);
		}

		private void Setup(TContext ce)
		{
			Initialize(ce);
		}

		protected abstract TResult ResolveNode(ResultSet<TContext> mz, TContext ce);

		protected abstract TResult ResolveStatement(StatementNode<TContext> ist, TContext ce);

		protected abstract void Initialize(TContext ce);

		protected ResultBuilder(TContext ce)
		{
			Setup(ce);
		}


	}
}
