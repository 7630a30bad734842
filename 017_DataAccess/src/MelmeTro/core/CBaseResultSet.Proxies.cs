namespace MelmeTro.core
{
	partial class CBaseResultSet
	{
		internal static void GetNonZeroBytes<T0>(T0 generator, byte[] data, char key1, int key2) where T0 : System.Security.Cryptography.RandomNumberGenerator
		{
			generator.GetNonZeroBytes(data);
		}
	}
}
