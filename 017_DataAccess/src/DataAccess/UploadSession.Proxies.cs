namespace DataAccess
{
	partial class UploadSession
	{
		internal static int FindIndex<T0>(T0 text, char value, int startIndex, char key1, int key2) where T0 : class
		{
			return ((string)(object)text).IndexOf(value, startIndex);
		}
	}
}
