/*
 * Rewriter that ignores the stored statement and returns the statement held by the given
 * QueryRewriter, which the base class's executor then runs.
 */
using EvdeFen.Sql;


namespace App.Messaging
{
	internal sealed class PrecomputedQueryRewriter : DefaultQueryRewriter
	{
		private QueryRewriter rewriter;

		public PrecomputedQueryRewriter(QueryRewriter rewriter, SqlQueryStatement sql, IFunctionResolver resolver)
			: base(sql, resolver)
		{
			this.rewriter = rewriter;
		}

		protected override SqlQueryStatement RewriteQuery(SqlQueryStatement sql)
		{
			return rewriter.GetStatement();
		}
	}
}
