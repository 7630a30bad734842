using System;

namespace MelmeTro.core
{
	/// <summary>
	/// A failure to compile or evaluate an expression, with the index of the evaluator it
	/// happened in.
	/// </summary>
	internal class ExprEvalException : Exception
	{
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
