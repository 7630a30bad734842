namespace DataAccess
{
	partial class ByteArrayBridge
	{
		/// <summary>
		/// The type of the native SessionInfo's Range field (GatewayServices), which nothing sets
		/// or reads; SessionInfo itself is otherwise only a decoder type key.
		/// </summary>
		internal struct CipherWorker
		{
		}
	}
}
