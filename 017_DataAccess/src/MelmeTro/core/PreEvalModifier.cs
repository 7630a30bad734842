namespace MelmeTro.core
{
	internal static class PreEvalModifier
	{
		internal static void CloseStream<T0>(T0 stream, int key1, char key2) where T0 : System.IO.Stream
		{
			stream.Close();
		}
	}
}
