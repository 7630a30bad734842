namespace DataAccess
{
	internal static class EncodingAwareValueReader
	{
		internal static int GetCodePage<T0>(T0 encoding, char key1, int key2) where T0 : System.Text.Encoding
		{
			return encoding.CodePage;
		}
	}
}
