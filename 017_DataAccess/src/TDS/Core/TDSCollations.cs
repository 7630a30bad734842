namespace TDS.Core
{
	/// <summary>
	/// The collations the server names, keyed by their five wire bytes read as one big-endian
	/// number (0x0904D00034: locale 0x0409, sort id 52).
	/// </summary>
	public static class TDSCollations
	{
		private const long SQL_Latin1_General_CP1_CI_AS = 0x0904D00034L;

		public static TDS_COLLATION GetCollaction(long value)
		{
			byte[] raw = new byte[5];
			for (int index = 0; index < raw.Length; index++)
			{
				raw[index] = (byte)(value >> (8 * (4 - index)));
			}
			return new TDS_COLLATION(raw, value == SQL_Latin1_General_CP1_CI_AS ? "SQL_Latin1_General_CP1_CI_AS" : null);
		}

		/// <summary>
		/// The collation of five bytes read off the wire.
		/// </summary>
		public static TDS_COLLATION GetCollaction(byte[] raw)
		{
			long value = 0;
			foreach (byte b in raw)
			{
				value = (value << 8) | b;
			}
			return GetCollaction(value);
		}
	}
}
