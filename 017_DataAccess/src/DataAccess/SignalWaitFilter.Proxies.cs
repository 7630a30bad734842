namespace DataAccess
{
	partial class SignalWaitFilter
	{
		internal static void SignalWaiters<T0>(T0 target, int key1, char key2) where T0 : class
		{
			System.Threading.Monitor.PulseAll(target);
		}
	}
}
