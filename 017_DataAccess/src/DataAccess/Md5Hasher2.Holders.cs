namespace DataAccess
{
	internal sealed partial class Md5Hasher2
	{
		/// <summary>
		/// The trace source a TraceDaemonLogger writes to.
		/// </summary>
		internal struct TraceHolder
		{
			internal System.Diagnostics.TraceSource Tracer;
		}
	}
}
