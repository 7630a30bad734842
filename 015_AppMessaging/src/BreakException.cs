/*
 * Script error coded mirorel:break that carries the element node where it was thrown.
 */
namespace App.Messaging
{
	internal sealed class BreakException : ScriptException
	{
		public BreakException(ElementNode el) : base("mirorel:break", "mirorel:break can only be used within a loop or call.", el)
		{
		}
	}
}
