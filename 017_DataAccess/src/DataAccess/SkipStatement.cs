using EvdeFen.Sql;

namespace DataAccess
{
	/// <summary>
	/// Consumes every remaining token without storing any, so it keeps no state beyond the base
	/// statement and visitors see nothing.
	/// </summary>
	internal sealed class SkipStatement : SqlStatement
	{
		public SkipStatement(SqlTokenizer tokenizer, Dialect dialect) : base(dialect)
		{
			// Ends with the tokenizer at EOF; on already-empty input the loop body never runs.
			for (; !tokenizer.EOF(); tokenizer.NextToken())
			{
			}
		}
		private SkipStatement() : base(null)
		{
		}
		#region methods
		/// <summary>
		/// Copies the state of the <param name="bb"></param> instance into this instance.
		/// </summary>
		/// <param name="bb">The source object for the copy.</param>
		protected override void Copy(SqlStatement bb)
		{
			base.Copy(bb as SqlStatement);
		}
		/// <summary>
		/// Accepts a vistior for a statement or query.
		/// </summary>
		/// <param name="visitor">The visitor to accept.</param>
		public override void Accept(ISqlQueryVisitor visitor)
		{
		}
		/// <summary>
		/// Gets a new clone of this statement or query.
		/// </summary>
		/// <returns>Returns a clone of this instance.</returns>
		public override object Clone()
		{
			// Copy adds nothing beyond the base state because the constructor kept no tokens.
			SqlStatement clone = new SkipStatement();
			(clone as SkipStatement).Copy(this);
			return (clone as SkipStatement);
		}
		#endregion
	}
}
