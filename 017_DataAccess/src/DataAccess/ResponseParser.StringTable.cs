namespace DataAccess
{
	internal partial class ResponseParser
	{
		/// <summary>
		/// The same entries as DecodeStringAlternate and DecodeStringFromTable, read under the other
		/// names their callers use.
		/// </summary>
		internal static string Encode(int a, int b, char c)
		{
			return DecodeStringAlternate(a, b, c);
		}

		internal static string GetString2(int a, int b, char c)
		{
			return DecodeStringFromTable(a, b, c);
		}
	}
}
