namespace MelmeTro.core
{
	partial class JsonNode
	{
		internal static System.IO.DirectoryInfo CreateDirectory<T0>(T0 path, int key1, int key2) where T0 : class
		{
			return System.IO.Directory.CreateDirectory((string)(object)path);
		}
	}
}
