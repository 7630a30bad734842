namespace DataAccess
{
	partial class RandomFillWriter
	{
		internal static void FillRandom<T0>(T0 random, byte[] buffer, int key1, int key2) where T0 : System.Random
		{
			random.NextBytes(buffer);
		}
	}
}
