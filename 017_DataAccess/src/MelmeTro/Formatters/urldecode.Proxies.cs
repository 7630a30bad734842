namespace MelmeTro.Formatters
{
	partial class urldecode
	{
		internal static void CloseReader<T0>(T0 reader, int key1, int key2) where T0 : System.IO.TextReader
		{
			reader.Close();
		}

		internal static long GetTicks(ref System.DateTime value, int key1, int key2)
		{
			return value.Ticks;
		}
	}
}
