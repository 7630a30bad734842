/*
 * Chooses a wait signal for a sync mode: Full gives a NamedSignal for the name, Incremental
 * throws, and any other mode returns null.
 */
namespace App.Messaging
{
	internal sealed class DialectFactory
	{
		internal static WaitSignal Create(string name, SyncMode mode)
		{
			switch (mode)
			{
				case SyncMode.Full:
				{
					return new NamedSignal(name);
				}
				case SyncMode.Incremental:
				{
					throw new MirorelException("NotImplemented", "This feature is not yet implemented.");
				}
			}
			return null;
		}
	}
}
