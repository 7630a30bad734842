namespace DataAccess
{
	partial class ConnectionSettings10
	{
		internal static System.Text.StringBuilder AppendNumber<T0>(T0 builder, long value, char key1, int key2) where T0 : class
		{
			return ((System.Text.StringBuilder)(object)builder).Append(value);
		}
	}
}
