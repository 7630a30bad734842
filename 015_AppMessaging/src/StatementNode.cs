/*
 * Builds a tree of statement nodes, each of which wraps an inner result set in a chain; a nested
 * node joins its inner node's children through AddToParent. ProcessItems dispatches every child
 * before building this node. ResolveAll registers the FROM tables under this node's depth, binds
 * the nested nodes deepest first, and then marks the context distinct.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	internal abstract class StatementNode<TContext> : ChainedProcessor<TContext>
	{
		private SqlStatement sql;

		private TContext data;

		private ItemList<ResultSet<TContext>> children;

		protected StatementNode(TContext i, SqlStatement sql, ResultSet<TContext> a)
			: base(a)
		{
			children = new ItemList<ResultSet<TContext>>();
			this.sql = sql;
			data = i;
		}

		private SqlTable GetFromTable()
		{
			return ResolveFromTable(GetStatement());
		}

		protected TContext GetData()
		{
			return data;
		}

		public ItemList<ResultSet<TContext>> GetChildren()
		{
			return children;
		}

		public SqlStatement GetStatement()
		{
			return sql;
		}

		/// <summary>
		/// Counts the links in the inner chain; a node whose inner node has no inner node of its
		/// own has depth 1.
		/// </summary>
		protected int GetDepth()
		{
			int lg = 0;
			ResultSet<TContext> la = GetInner();
			while (la != null)
			{
				la = la.GetInner();
				lg++;
			}
			return lg;
		}

		/// <summary>
		/// Adds this node to the children of the node it is nested in.
		/// </summary>
		protected void AddToParent()
		{
			if (GetInner() is StatementNode<TContext>)
			{
				((StatementNode<TContext>)GetInner()).AddChild(this);
			}
		}

		protected void AddChild(ResultSet<TContext> i)
		{
			children.Add(i);
		}

		/// <summary>
		/// Any exception thrown by ResetColumns, including one from an override, is swallowed here.
		/// </summary>
		protected void ClearChildren()
		{
			try
			{
				ResetColumns(children);
			}
			catch (System.Exception)
			{
			}
		}

		protected virtual void ResetColumns(ItemList<ResultSet<TContext>> x)
		{
			x.Clear();
		}

		protected override void ProcessItems<TResult>(IResultBuilder<TResult, TContext> ist)
		{
			using (ItemEnumerator2<ResultSet<TContext>> qk = GetChildren().GetItemEnumerator())
			{
				while (qk.MoveNext())
				{
					qk.Item.Dispatch<TResult>(ist);
				}
			}
			ist.Build2222(this, GetData());
		}

		public void ResolveAll(QueryContext2 mr)
		{
			RegisterTables(mr);
			BindAll(0, mr);
			mr.SetDistinct(true);
		}

		public void RegisterTables(QueryContext2 mr)
		{
			ItemList<SqlTable> eh = ResolveTables(mr, GetStatement());
			mr.SetTables(GetDepth(), eh);
		}

		/// <summary>
		/// Children are bound at depth i + 1 before this node's own BindResult, so the innermost
		/// statements bind first; children that are not statement nodes are skipped.
		/// </summary>
		private void BindAll(int i, QueryContext2 mr)
		{
			using (ItemEnumerator2<ResultSet<TContext>> qk = GetChildren().GetItemEnumerator())
			{
				while (qk.MoveNext())
				{
					ResultSet<TContext> mz = qk.Item;
					if (mz is StatementNode<TContext>)
					{
						((StatementNode<TContext>)mz).BindAll(i + 1, mr);
					}
				}
			}
			BindResult(i, mr);
		}

		/// <summary>
		/// Yields at most the one FROM table, or an empty list when there is none; both parameters
		/// go unused, and the table is taken from this node's own statement.
		/// </summary>
		protected virtual ItemList<SqlTable> ResolveTables(QueryContext2 tw, SqlStatement ew)
		{
			ItemList<SqlTable> fbk = new ItemList<SqlTable>();
			SqlTable wsy = GetFromTable();
			if (wsy != null)
			{
				fbk.Add(wsy);
			}
			return fbk;
		}

		protected virtual SqlTable ResolveFromTable(SqlStatement ek)
		{
			return ek.GetTable();
		}

		protected abstract void BindResult(int s, QueryContext2 ift);
	}
}
