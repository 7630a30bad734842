namespace MelmeTro.core
{
	partial class PageProvider
	{
		internal static bool MonitorWait<T0>(T0 target, int millisecondsTimeout, int key1, char key2) where T0 : class
		{
			return System.Threading.Monitor.Wait(target, millisecondsTimeout);
		}
	}
}
