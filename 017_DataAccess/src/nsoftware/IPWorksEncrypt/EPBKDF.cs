namespace nsoftware.IPWorksEncrypt
{
	internal static class EPBKDF
	{
		internal static int ReadChars<T0>(T0 reader, char[] buffer, int index, int count, char key1, int key2) where T0 : System.IO.TextReader
		{
			return reader.Read(buffer, index, count);
		}
	}
}
