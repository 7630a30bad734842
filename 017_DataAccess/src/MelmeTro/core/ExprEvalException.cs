namespace MelmeTro.core
{
	/// <summary>
	/// A decoder type key (SecureChannel4) that also holds the TLS handler the TLS streams and
	/// TDSBase hand their data to (TlsState). The error of a filter expression is 015's
	/// ExpressionException, which its caller catches.
	/// </summary>
	internal class ExprEvalException
	{
using System;

	/// A failure to compile or evaluate an expression, with the index of the evaluator it
	/// happened in.
	internal class ExprEvalException : Exception
		public readonly int Index;
		public ExprEvalException(int index, string message, Exception innerException) : base(message, innerException)
		{
			Index = index;
		}
		/// <summary>
		/// The TLS handler a TLS socket writer and packet processor pass their plain data to.
		/// </summary>
		internal sealed class TlsState
		{
			internal ISrvTlsHandler zf;
		}
	}
}
