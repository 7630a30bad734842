namespace App.Messaging
{
	/// <summary>
	/// Skips a fixed two-byte header.
	/// </summary>
	internal sealed class TrailerDecoder : ChunkDecoder
	{
		/// <summary>
		/// Drops the first two bytes, then passes everything through.
		/// </summary>
		public TrailerDecoder()
		{
			SetRemaining(2);
		}

		public override void OnChunk(byte[] bytesArray, int offset, int length)
		{
			SetRemaining(0);
		}
	}
}
