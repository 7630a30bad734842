using System;
using System.Collections.Generic;

namespace DataAccess
{
	/// <summary>
	/// ServiceManager's wait for services to reach a status: the services still pending, when the
	/// wait began, the polling timer and the outcome (0 waiting, 1 all reached it, 2 timed out).
	/// </summary>
	internal sealed class ServiceWaitState
	{
		public int Result;
		public object SyncRoot;
		public List<string> ServiceNames;
		public List<string> Pending;
		public DateTime StartTime;
		public System.Threading.Timer Timer;
	}
}
