namespace DataAccess
{
	partial class BinaryCollationFunction
	{
		internal static byte[] IntToBytes(int value, char key1, int key2)
		{
			return System.BitConverter.GetBytes(value);
		}
	}
}
