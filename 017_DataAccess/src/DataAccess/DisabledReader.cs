namespace DataAccess
{
	/// <summary>
	/// Accepts any tag and adopts the parsed one as its Level after each record.
	/// </summary>
	internal sealed class DisabledReader : BufferReader
	{
		public DisabledReader()
		{
			this.IsEnabled = false;
		}

		protected internal override void Reset()
		{
			this.SyncLevel();
		}
	}
}
