namespace DataAccess
{
	partial class StreamAdapter
	{
		internal static System.Text.Encoding GetEncodingByName<T0>(T0 name, int key1, int key2) where T0 : class
		{
			return System.Text.Encoding.GetEncoding((string)(object)name);
		}
	}
}
