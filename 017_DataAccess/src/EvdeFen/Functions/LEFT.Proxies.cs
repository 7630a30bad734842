namespace EvdeFen.Functions
{
	partial class LEFT
	{
		internal static string GetEncodedString<T0>(T0 encoding, byte[] bytes, int index, int count, int key1, char key2) where T0 : System.Text.Encoding
		{
			return encoding.GetString(bytes, index, count);
		}

		internal static string DecodeBytes<T0>(T0 encoding, byte[] bytes, int index, int count, int key1, char key2) where T0 : System.Text.Encoding
		{
			return encoding.GetString(bytes, index, count);
		}
	}
}
