namespace EvdeFen.Sql
{
	partial class SqlLoadMemoryQueryStatement
	{
		internal static int GetCaptureIndex<T0>(T0 capture, int key1, char key2) where T0 : class
		{
			return ((System.Text.RegularExpressions.Capture)(object)capture).Index;
		}
	}
}
