namespace DataAccess
{
	partial class SessionHandler3
	{
		/// <summary>
		/// Writes the digits into an archive header's numeric field as its readers expect: right-aligned,
		/// led by '0' digits, the last byte left 0 (three digits "644" give "0000644" and a 0 in eight).
		/// </summary>
		internal static void WriteFrameHeader(byte[] digits, byte[] field)
		{
			int start = field.Length - 1 - digits.Length;
			for (int i = 0; i < start; i++)
			{
				field[i] = 48;
			}
			System.Array.Copy(digits, 0, field, start, digits.Length);
			field[field.Length - 1] = 0;
		}
	}
}
