namespace DataAccess
{
	internal static class RuntimeProxies
	{
		internal static object Invoke<T0, T1>(T1 method, T0 target, object[] args, int key1, int key2) where T0 : class where T1 : System.Reflection.MethodBase
		{
			return method.Invoke(target, args);
		}

		internal static int GetLastWin32Error()
		{
			return System.Runtime.InteropServices.Marshal.GetLastWin32Error();
		}
	}
}
