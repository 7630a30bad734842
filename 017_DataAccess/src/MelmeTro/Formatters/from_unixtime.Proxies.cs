namespace MelmeTro.Formatters
{
	partial class from_unixtime
	{
		internal static System.DateTime GetLastWriteTime<T0>(T0 info, char key1, char key2) where T0 : System.IO.FileSystemInfo
		{
			return info.LastWriteTime;
		}
	}
}
