namespace execmodel
{
	partial class PredicateFunc
	{
		internal static System.IO.FileAttributes GetAttributes<T0>(T0 info, int key1, int key2) where T0 : System.IO.FileSystemInfo
		{
			return info.Attributes;
		}
	}
}
