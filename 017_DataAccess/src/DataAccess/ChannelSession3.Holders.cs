namespace DataAccess
{
	/// <summary>
	/// The outer type of two holders; the signing component itself is left out (README).
	/// </summary>
	internal sealed partial class ChannelSession3
	{
		internal sealed class ChannelOptions
		{
			internal bool useCompression;
			internal ValueCache settingsValue;

			internal ChannelOptions()
			{
			}
		}

		internal sealed class ChannelBuffers
		{
			internal ColumnDefinition[] segments;

			internal ChannelBuffers()
			{
			}
		}
	}
}
