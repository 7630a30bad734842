namespace DataAccess
{
	partial class CipherStream
	{
		internal static System.DateTime GetLastAccessTime<T0>(T0 info, int key1, int key2) where T0 : System.IO.FileSystemInfo
		{
			return info.LastAccessTime;
		}
	}
}
