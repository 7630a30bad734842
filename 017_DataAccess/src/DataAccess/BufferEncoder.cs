namespace DataAccess
{
	internal static class BufferEncoder
	{
		internal static int FindLastIndex<T0, T1>(T0 text, T1 value, int key1, int key2) where T0 : class where T1 : class
		{
			return ((string)(object)text).LastIndexOf((string)(object)value);
		}

		internal static bool IsMessageLoopActive(char key1, int key2)
		{
			return System.Windows.Forms.Application.MessageLoop;
		}
	}
}
