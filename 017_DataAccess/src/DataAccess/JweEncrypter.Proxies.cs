namespace DataAccess
{
	partial class JweEncrypter
	{
		internal static int ReadInt32At(System.IntPtr pointer, int offset, int key1, char key2)
		{
			return System.Runtime.InteropServices.Marshal.ReadInt32(pointer, offset);
		}
	}
}
