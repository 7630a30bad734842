namespace TDS.Core
{
	/// <summary>
	/// Builds TDS tokens in memory; the lengths and texts are written as the TDS reader reads
	/// them (little-endian, UCS-2 text).
	/// </summary>
	public class TDSWriter : Remote.Common.BytesWriter
	{
		/// <summary>
		/// A byte count and the bytes; null is written as no bytes.
		/// </summary>
		public void WriteB_VARBYTE(byte[] val)
		{
			if (val == null)
			{
				Write1Byte(0);
				return;
			}
			Write1Byte(val.Length);
			WriteBytes(val);
		}

		/// <summary>
		/// A character count in one byte and the UCS-2 text; null is written as an empty text.
		/// </summary>
		public void WriteB_VARCHAR(string val)
		{
			val = val ?? "";
			Write1Byte(val.Length);
			WriteString(val, TDSCharsets.Unicode);
		}

		/// <summary>
		/// A character count in two bytes and the UCS-2 text; null is written as an empty text.
		/// </summary>
		public void WriteUS_VARCHAR(string val)
		{
			val = val ?? "";
			Write2Bytes_LE(val.Length);
			WriteString(val, TDSCharsets.Unicode);
		}
	}
}
