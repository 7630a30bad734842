namespace DataAccess
{
	partial class ByteArrayBridge
	{
		internal static void CopyBytes<T0, T1>(T0 source, int sourceIndex, T1 destination, int destinationIndex, int length, int key1, int key2) where T0 : class where T1 : class
		{
			System.Array.Copy((System.Array)(object)source, sourceIndex, (System.Array)(object)destination, destinationIndex, length);
		}

		internal static void CopyBlock<T0, T1>(T0 source, int sourceIndex, T1 destination, int destinationIndex, int length, int key1, int key2) where T0 : class where T1 : class
		{
			System.Array.Copy((System.Array)(object)source, sourceIndex, (System.Array)(object)destination, destinationIndex, length);
		}

		internal static void CopyArray<T0, T1>(T0 source, int sourceIndex, T1 destination, int destinationIndex, int length, int key1, int key2) where T0 : class where T1 : class
		{
			System.Array.Copy((System.Array)(object)source, sourceIndex, (System.Array)(object)destination, destinationIndex, length);
		}

		internal static void CopyRange<T0, T1>(T0 source, int sourceIndex, T1 destination, int destinationIndex, int length, int key1, int key2) where T0 : class where T1 : class
		{
			System.Array.Copy((System.Array)(object)source, sourceIndex, (System.Array)(object)destination, destinationIndex, length);
		}

		internal static void WriteAndFlush<T0>(T0 writer, int key1, char key2) where T0 : System.IO.TextWriter
		{
			writer.Flush();
		}
	}
}
