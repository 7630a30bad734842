namespace MelmeTro.Formatters
{
	partial class urldecode
	{
		internal static void Ⴍ<T0>(T0 reader, int key1, int key2) where T0 : System.IO.TextReader
		{
			reader.Close();
		}
	}
}
