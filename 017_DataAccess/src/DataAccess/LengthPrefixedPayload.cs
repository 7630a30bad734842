namespace DataAccess
{
	internal sealed class LengthPrefixedPayload : PayloadState
	{

		private NetworkUtilities.ParseState paddingState;

		public void CopyFrom(byte[] source, int offset, int count)
		{
			this.Data = new byte[count];
			if (count > 0)
			{
				TimeHelper.CopyBlock(source, 0, this.Data, 0, count);
			}
		}

		public int GetCount4()
		{
			return this.paddingState.Value;
		}

		public byte[] GetData()
		{
			return this.Data;
		}

		public bool IsFlagSet()
		{
			return (this.GetFlags() & 1) == 1;
		}

		public void SetDirtyFlag()
		{
			this.SetFlags(this.GetFlags() | 1);
		}

		/// <summary>
		/// With padding, the payload is one size byte, then Data, then that many zero bytes. Flag
		/// bit 8 marks it. For example, 3 bytes of Data plus padding 2 gives payload length 1 + 3 +
		/// 2 = 6.
		/// </summary>
		public override byte[] Serialize()
		{
			ByteBuffer3 buffer = new ByteBuffer3();
			if (this.paddingState.Value > 0)
			{
				// A single byte holds the size, so padding above 255 is truncated on write.
				buffer.WriteByte((byte)this.paddingState.Value);
				this.SetFlags(this.GetFlags() | 8);
			}
			buffer.WriteBytes(this.Data);
			if (this.paddingState.Value > 0)
			{
				buffer.WriteBytes(new byte[this.paddingState.Value]);
			}
			// The kind is always reset to 0 here, overwriting any value set earlier.
			this.SetKind(0);
			this.SetPayload(buffer.ToArray());
			return base.Serialize();
		}

		public override void Deserialize(byte[] data)
		{
			base.Deserialize(data);
			ByteBuffer3 reader = new ByteBuffer3(this.GetPayload());
			int count = this.GetCount();
			if ((this.GetFlags() & 8) == 8)
			{
				this.paddingState.Value = reader.ReadByte() & 255;
				// This removes the size byte and the padding from the count. With count 6 and
				// padding 2, 3 bytes of Data remain.
				count = count - 1 - this.paddingState.Value;
				// Padding must be smaller than the whole payload, otherwise the Data length would
				// go negative.
				if (this.GetCount4() >= this.GetCount())
				{
					object[] parts = new object[]
					{
						ReturnValueCommand.DecodeTableEntry(1079440724, 3, 0, 1L),
						this.GetCount4(),
						DaemonDataSourceFactory.ResolveName('\u00C4', 6, 1485169190, typeof(Community.CsharpSqlite.Sqlite3.dxDestroy)),
						count,
						TDS.Core.TDS_Token.DecodeCachedString(typeof(CmsPropertyHolder), 6, 1094158632)
					};
					throw new AppException(1, ArrayJoiner.JoinValues(parts, '\u0378', '\u0312'));
				}
			}
			this.Data = reader.ReadByteArray(count);
		}

		public LengthPrefixedPayload()
		{
			this.paddingState.Value = 0;
			this.Data = null;
		}

		static LengthPrefixedPayload()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
