namespace MelmeTro.Formatters
{
	partial class xmlencode
	{
		internal static System.IntPtr ReadIntPtr(System.IntPtr pointer, int key1, int key2)
		{
			return System.Runtime.InteropServices.Marshal.ReadIntPtr(pointer);
		}
	}
}
