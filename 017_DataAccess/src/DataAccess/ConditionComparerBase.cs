using EvdeFen.Sql;

namespace DataAccess
{
	/// <summary>
	/// Decides, node by node, which expressions QueryRewriter.RewriteExpression replaces and with
	/// what; parent is the node above the expression, or null at the top.
	/// </summary>
	internal abstract class ConditionComparerBase
	{
		/// <summary>
		/// Whether the expression is replaced.
		/// </summary>
		public abstract bool ႳႳ(SqlExpression expression, SqlExpression parent);

		/// <summary>
		/// The replacement of an expression for which ႳႳ held.
		/// </summary>
		public abstract SqlExpression ႳႷ(SqlExpression expression, SqlExpression parent);
	}
}
