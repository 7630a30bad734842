namespace MelmeTro.Formatters
{
	partial class isleap
	{
		internal static int ReadInt32(byte[] bytes, int startIndex, char key1, char key2)
		{
			return System.BitConverter.ToInt32(bytes, startIndex);
		}
	}
}
