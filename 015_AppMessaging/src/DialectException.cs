/*
 * Exception subtype that forwards only a message to its MirorelException base.
 */
namespace App.Messaging
{
	internal class DialectException : MirorelException
	{

		public DialectException(string message) : base("", message)
		{
		}
	}
}
