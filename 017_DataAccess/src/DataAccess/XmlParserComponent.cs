namespace DataAccess
{
	internal static class XmlParserComponent
	{
		internal static void EnqueueItem<T0, T1>(T0 queue, T1 item, int key1, int key2) where T0 : System.Collections.Queue where T1 : class
		{
			queue.Enqueue(item);
		}
	}
}
