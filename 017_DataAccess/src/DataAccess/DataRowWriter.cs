namespace DataAccess
{
	/// <summary>
	/// A small INTEGER such as a version number (015's Asn1Integer): Value is written in the fewest
	/// octets and read back from the content once a parse is done.
	/// </summary>
	internal sealed partial class DataRowWriter : MessageBase
	{
		internal int Value;

		public DataRowWriter()
		{
			Length = 2;
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			buffer.WriteInteger(Value, Length);
		}

		protected internal override void OnBeforeWrite()
		{
			// A set top bit makes the value negative, as in two's complement.
			int value = Buffer.Length > 0 && (Buffer[0] & 128) != 0 ? -1 : 0;
			for (int i = 0; i < Buffer.Length; i++)
			{
				value = value << 8 | Buffer[i];
			}
			Value = value;
		}
	}
}
