using System;

namespace MelmeTro.core
{
	/// <summary>
	/// An operation of a script failed; the message says how (the HTTP requests raise it).
	/// </summary>
	public class MIRORELOperationException : Exception
	{
		public MIRORELOperationException(string message) : base(message)
		{
		}
	}
}
