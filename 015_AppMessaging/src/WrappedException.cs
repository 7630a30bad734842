/*
 * MirorelException built from a code and message, optional details, or the code, message and full
 * message of another exception.
 */
namespace App.Messaging
{
	internal sealed class WrappedException : MirorelException
	{
		internal WrappedException(string code, string message) : base(code, message)
		{
		}

		internal WrappedException(string code, string message, string details) : base(code, message, details)
		{
		}

		internal WrappedException(MirorelException e) : base(e.GetErrorCode(), e.GetMessage(), e.GetFullMessage())
		{
		}
	}
}
