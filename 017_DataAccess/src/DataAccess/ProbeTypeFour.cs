namespace DataAccess
{
	internal sealed class ProbeTypeFour : ByteStreamBase, IStreamSink, IWriteBuffer
	{
		private Message2 encoder;
		private PlainStream.Cursor2 cursor = new PlainStream.Cursor2();
		public ProbeTypeFour(int a)
		{
			this.cursor.Offset = 16;
			this.encoder = null;
			IWriteBuffer target = null;
			this.cursor.Source = target;
			this.cursor.Offset = a;
			this.ProgressState = 0;
			this.Bits = new BitWriter();
			this.Reset();
		}
		public override int ReadBytes(byte[] a, int b, int c)
		{
			try
			{
				// State 1 creates the encoder and moves to 3, and state 3 continues. Any other
				// state returns 0 without reading. A non-positive c gives a chunk size of 4096.
				switch (this.ProgressState)
				{
					case 1:
						this.ProgressState = 3;
						this.encoder = new Message2(null, this.cursor.Offset, this, (c > 0) ? c : 4096);
						break;
					case 3:
						break;
					default:
						return 0;
				}
				int value;
				while ((value = this.ReadByte()) != -1)
				{
					this.encoder.Append(value);
				}
				if (this.encoder == null)
				{
					this.encoder = new Message2(null, this.cursor.Offset, this, c);
				}
				// Output goes out through WriteChunk on this object, so ReadBytes always returns 0
				// and leaves the state at 2.
				this.encoder.Complete();
				this.ProgressState = 2;
				return 0;
			}
			catch (System.Exception)
			{
				throw new ProtocolException(104, TDS.Core.TDS_Token.DecodeCachedString(typeof(SqlSelectStatement2), 5, 1094133284));
			}
		}
		public void SetInnerTarget(IWriteBuffer a)
		{
			this.cursor.Source = a;
		}
		public void WriteChunk(byte[] a, int b, int c)
		{
			if (this.cursor.Source != null)
			{
				try
				{
					this.cursor.Source.WriteChunk(a, b, c);
				}
				catch (System.Exception)
				{
				}
			}
			// TotalBytes counts c even when no inner target is set or the inner write throws.
			this.TotalBytes += c;
		}
		static ProbeTypeFour()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
		internal static System.DateTime ToUtcTime(ref System.DateTime a, short b, short c)
		{
			System.DateTime result;
			if (((b ^ c) - 3) == 0)
			{
				result = a.ToUniversalTime();
			}
			else
			{
				result = default(System.DateTime);
			}
			return result;
		}
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct EntryHeader
		{
			internal string Key;
			internal string Value;
			internal string Extra;
		}
	}
}
