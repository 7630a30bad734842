namespace DataAccess
{
	partial class SectionReader
	{
		/// <summary>
		/// The connection pair ChannelFactory's route adapter wraps.
		/// </summary>
		internal sealed class SectionState
		{
			internal ConnectionPair2 pair;
		}
	}
}
