namespace MelmeTro.core
{
	/// <summary>
	/// A decoder type key (SecureChannel4) that also holds the TLS handler the TLS streams and
	/// TDSBase hand their data to (TlsState). The error of a filter expression is 015's
	/// ExpressionException, which its caller catches.
	/// </summary>
	internal class ExprEvalException
	{
		internal sealed class TlsState
		{
			internal ISrvTlsHandler Handler;
		}
	}
}
