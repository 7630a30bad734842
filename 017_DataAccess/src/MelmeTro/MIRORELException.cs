using System;

namespace MelmeTro
{
	/// <summary>
	/// An error with a code. Unless given, the details join code and message: ("mirorel:StrFormat",
	/// "bad") gives "mirorel:StrFormat -- bad", as App.Messaging.MirorelException's full message.
	/// </summary>
	public partial class MIRORELException : Exception
	{
		/// <summary>
		/// The code of an error that has none of its own (DataAccess.StringHelpers raises those with
		/// a null code).
		/// </summary>
		public const string MIROREL_ERROR_GENERIC = null;

		private readonly string code;

		private readonly string details;

		public MIRORELException(string code, string message)
			: base(message)
		{
			this.code = code;
			details = (code == null ? "" : code) + " -- " + message;
		}

		public MIRORELException(string code, string message, Exception cause)
			: base(message, cause)
		{
			this.code = code;
			details = (code == null ? "" : code) + " -- " + message;
		}

		public MIRORELException(string code, string message, string details)
			: base(message)
		{
			this.code = code;
			this.details = details;
		}

		public string GetCode()
		{
			return code;
		}

		public string GetMessage()
		{
			return Message;
		}

		public string GetDetails()
		{
			return details;
		}
	}
}
