namespace DataAccess
{
	partial class DhKeyDecoder
	{
		internal static System.OperatingSystem GetOperatingSystemVersion(int key1, int key2)
		{
			return System.Environment.OSVersion;
		}
	}
}
