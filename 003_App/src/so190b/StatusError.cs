/*
 * Declares two error types on oRe whose constructors pass a code, a message, or both to it.
 */
namespace so190b
{
	internal class StatusError : oRe
	{
		public StatusError(int code, string message) : base(code, message)
		{
		}
	}

	internal class DriverError : oRe
	{
		/// <summary>
		/// Passes only a zero code, with no message.
		/// </summary>
		public DriverError() : base(0)
		{
		}

		public DriverError(int code, string message) : base(code, message)
		{
		}

		public DriverError(string message) : base(message)
		{
		}
	}
}
