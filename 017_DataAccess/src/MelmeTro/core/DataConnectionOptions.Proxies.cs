namespace MelmeTro.core
{
	partial class DataConnectionOptions
	{
		internal static bool TryParseInt<T0>(T0 text, ref int value, char key1, char key2) where T0 : class
		{
			return int.TryParse((string)(object)text, out value);
		}
	}
}
