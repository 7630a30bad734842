namespace App.Messaging
{
	/// <summary>
	/// A message carried as a flag word followed by a length-prefixed byte payload.
	/// </summary>
	internal sealed class ChallengeToken
	{
		internal ChallengeToken(ByteReader byteBuf)
		{
			this.Flags = byteBuf.M();
			int dataLength = byteBuf.M();
			this.Data = byteBuf.bt(dataLength);
		}

		public ChallengeToken()
		{
			this.Flags = 0;
		}

		public ChallengeToken(int messageType, byte[] data)
		{
			this.Flags = messageType;
			this.Data = data;
		}

		public byte[] Serialize()
		{
			ByteWriter byteBuf = new ByteWriter();
			byteBuf.p(Flags);
			// A null payload is written as length zero, so a reader sees the same bytes as for an
			// empty array.
			int length = Data == null ? 0 : Data.Length;
			byteBuf.p(length);
			if (length > 0)
			{
				byteBuf.F(Data);
			}
			return byteBuf.y();
		}

		public const int Kind0 = 0;
		public const int Kind1 = 1;
		public const int Kind2 = 2;
		public const int Kind3 = 3;
		public const int Kind4 = 4;
		public const int Kind5 = 5;
		public const int Kind6 = 6;
		public const int Kind7 = 7;
		public const int Kind8 = 8;
		public const int Kind9 = 9;
		public const int Kind10 = 10;

		public int Flags;
		public byte[] Data = ByteConstants.Empty;
	}
}
