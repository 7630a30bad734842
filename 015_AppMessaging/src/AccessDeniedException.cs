/*
 * Script error with code mirorel:auth, the message "Access denied." and no element node.
 */
namespace App.Messaging
{
	internal sealed class AccessDeniedException : ScriptException
	{
		public AccessDeniedException() : base("mirorel:auth", "Access denied.", null)
		{
		}
	}
}
