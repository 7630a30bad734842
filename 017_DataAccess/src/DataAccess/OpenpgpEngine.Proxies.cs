namespace DataAccess {
	internal abstract partial class OpenpgpEngine
	{
		internal static System.IO.FileAttributes ReadFileAttributes<T0>(T0 info, int key1, char key2) where T0 : System.IO.FileSystemInfo
		{
			return info.Attributes;
		}
	}
}
