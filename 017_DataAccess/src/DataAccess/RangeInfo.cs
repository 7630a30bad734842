/*
 * Pairs a start offset with an end value that is kept inside a ParseState's Value. Nothing checks
 * that start does not exceed end.
 */
namespace DataAccess
{
	internal sealed class RangeInfo : ItemBase
	{
		public RangeInfo(int start, int end)
		{
			this.offset = start;
			this.end.Value = end;
		}

		public int GetStart()
		{
			return this.offset;
		}

		public int GetEnd()
		{
			return this.end.Value;
		}

		private NetworkUtilities.ParseState end;

		internal sealed class Context2
		{
			internal EvdeFen.Sql.SqlExpression expression;
		}
	}
}
