namespace MelmeTro.Formatters
{
	partial class sha1hash
	{
		internal static void CollectGarbage(char key1, int key2)
		{
			System.GC.Collect();
		}
	}
}
