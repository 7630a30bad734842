namespace DataAccess
{
	partial class ProxyFormula
	{
		internal static System.IntPtr AllocUnmanaged(int size, int key1, int key2)
		{
			return System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
		}
	}
}
