namespace EvdeFen.Sql
{
	/// <summary>
	/// ROWS or RANGE frame of a window: BETWEEN start AND end, or only start when end is null.
	/// </summary>
	public sealed class SqlFrameClause : ISqlElement
	{
		private readonly WinFrameType _frameType;
		private readonly WinFrameOption _start;
		private readonly WinFrameOption _end;

		public SqlFrameClause(WinFrameType frameType, WinFrameOption start, WinFrameOption end)
		{
			_frameType = frameType;
			_start = start;
			_end = end;
		}

		public WinFrameType GetFrameType()
		{
			return _frameType;
		}

		public WinFrameOption GetStart()
		{
			return _start;
		}

		public WinFrameOption GetEnd()
		{
			return _end;
		}

		public void Accept(ISqlQueryVisitor visitor)
		{
		}
	}
}
