namespace DataAccess
{
	partial class FrameCodec
	{
		/// <summary>
		/// QueryCommand's state: the router that makes the command for each statement it prepares.
		/// </summary>
		internal sealed class SegmentState
		{
			internal StatementRouter Cursor;
		}
	}
}
