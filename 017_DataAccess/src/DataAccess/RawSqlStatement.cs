/*
 * Holds a SQL string as a statement without parsing it; Clone and Copy carry the text over, and
 * Accept visits nothing.
 */
using EvdeFen.Sql;

namespace DataAccess
{
	internal sealed class RawSqlStatement : SqlStatement
	{
		private FeedSession.StringHolder text = new FeedSession.StringHolder();

		public RawSqlStatement(string sql) : base(null)
		{
			text.Text = sql as string;
		}

		#region methods

		public override void Accept(ISqlQueryVisitor v)
		{
		}

		public override object Clone()
		{
			SqlStatement ret = new RawSqlStatement();
			(ret as RawSqlStatement).Copy(this);
			return ret as RawSqlStatement;
		}

		private RawSqlStatement() : base(null)
		{
		}

		protected override void Copy(SqlStatement bc)
		{
			base.Copy(bc as SqlStatement);
			RawSqlStatement n = (RawSqlStatement)(object)bc;
			// Assigns the text into this instance's own holder, so the two holders stay separate.
			text.Text = ((RawSqlStatement)(object)n).text.Text as string;
		}

		#endregion
	}
}
