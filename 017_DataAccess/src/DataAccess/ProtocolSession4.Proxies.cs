namespace DataAccess
{
	/// <summary>
	/// The XML signature engine ProtocolSession4 stands in the left-out ProtocolSession4.cs; its
	/// byte proxy, which the MySQL value converter and StreamWriterBase call, stays here.
	/// </summary>
	internal sealed class ProtocolSession4
	{
		internal static byte ParseByte<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return byte.Parse((string)(object)text);
		}
	}
}
