using System;

namespace TDS.Core
{
	/// <summary>
	/// A failure of the TDS server in answering a request; the number is the error's class
	/// (severity) the server reports with the message.
	/// </summary>
	internal class TDSProtocolException : DataAccess.ProtocolException
	{
		public TDSProtocolException(int code, string message) : base(code, message)
		{
		}

		public TDSProtocolException(int code, string message, Exception innerException) : base(innerException, code, message)
		{
		}
	}
}
