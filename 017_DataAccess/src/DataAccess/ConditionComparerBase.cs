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
		public abstract bool IsReplaced(SqlExpression expression, SqlExpression parent);

		/// <summary>
		/// The replacement of an expression for which IsReplaced held.
		/// </summary>
		public abstract SqlExpression GetReplacement(SqlExpression expression, SqlExpression parent);
	}
}
