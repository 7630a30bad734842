namespace execmodel
{
	internal static class Debug
	{
		internal static void CloseWriter<T0>(T0 writer, int key1, int key2) where T0 : System.IO.TextWriter
		{
			writer.Close();
		}

		internal static string FormatDate(ref System.DateTime value, int key1, int key2)
		{
			return value.ToString();
		}
	}
}
