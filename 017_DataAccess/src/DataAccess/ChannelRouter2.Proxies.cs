namespace DataAccess
{
	partial class ChannelRouter2
	{
		internal static int GetPointerSize(char key1, int key2)
		{
			return System.IntPtr.Size;
		}
	}
}
