namespace MelmeTro.core
{
	partial class SyncBlock
	{
		internal static bool IsLetter(char c, int key1, char key2)
		{
			return char.IsLetter(c);
		}
	}
}
