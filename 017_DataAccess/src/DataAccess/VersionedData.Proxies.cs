namespace DataAccess
{
	partial class VersionedData
	{
		internal static string SelectPathPart<T0>(T0 path, int key1, int key2) where T0 : class
		{
			if ((key1 ^ key2) == 72)
			{
				return System.IO.Path.GetFileName((string)(object)path);
			}
			return System.IO.Path.GetDirectoryName((string)(object)path);
		}
	}
}
