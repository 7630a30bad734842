/*
 * Wraps a single SQL condition node as a query element, so a visitor walking the query is handed
 * that node directly.
 */
using EvdeFen.Sql;

namespace DataAccess
{
	internal sealed class ConditionElement : EvdeFen.Sql.ISqlElement
	{
		private readonly EvdeFen.Sql.SqlConditionNode root;

		public ConditionElement(EvdeFen.Sql.SqlConditionNode root)
		{
			this.root = root;
		}

		public void Accept(EvdeFen.Sql.ISqlQueryVisitor visitor)
		{
			visitor.Visit(this.root);
		}

		static ConditionElement()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
