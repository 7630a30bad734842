namespace EvdeFen.Functions
{
	partial class CONTAINS
	{
		internal static bool CheckWritable<T0>(T0 stream, int key1, int key2) where T0 : System.IO.Stream
		{
			return stream.CanWrite;
		}
	}
}
