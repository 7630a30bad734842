namespace DataAccess
{
	/// <summary>
	/// An issuer or subject name (015's NameWithRawBytes): the parsed names, and the bytes they
	/// were read from, which are written back unchanged while they are held.
	/// </summary>
	internal sealed class DistinguishedName : MessageBase
	{
		internal byte[] RawData;

		internal NameSequence Name = new NameSequence();

		public override void WriteTo(ByteBuffer4 buffer)
		{
			if (RawData != null)
			{
				buffer.Append(RawData);
				return;
			}
			Name.WriteTo(buffer);
		}

		public override int ParseFrame(byte[] data, int offset)
		{
			if (IsDone)
			{
				return offset;
			}
			int start = offset;
			offset = Name.ParseFrame(data, offset);
			RawData = StringDecoder.SliceBytes(data, start, offset - start);
			IsDone = Name.IsDone;
			return offset;
		}
	}
}
