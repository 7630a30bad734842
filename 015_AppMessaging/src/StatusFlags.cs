/*
 * Holds two integer constants: Idle is 0 and Active is 1.
 */
namespace App.Messaging
{
	internal sealed class StatusFlags
	{
		internal const int Idle = 0;

		internal const int Active = 1;
	}
}
