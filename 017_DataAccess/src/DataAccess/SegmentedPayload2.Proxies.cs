namespace DataAccess
{
	partial class SegmentedPayload2
	{
		internal static unsafe System.IntPtr ConvertPointer(void* pointer, int key1, int key2)
		{
			return new System.IntPtr(pointer);
		}
	}
}
