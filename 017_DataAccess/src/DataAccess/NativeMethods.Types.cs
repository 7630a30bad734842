using System.Runtime.InteropServices;

namespace DataAccess
{
	internal sealed partial class NativeMethods
	{
		/// <summary>
		/// The calendar fields FileTimeToSystemTime fills (SYSTEMTIME: eight 16-bit fields in this
		/// order).
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct SystemTime
		{
			public ushort Year;
			public ushort Month;
			public ushort DayOfWeek;
			public ushort Day;
			public ushort Hour;
			public ushort Minute;
			public ushort Second;
			public ushort Milliseconds;
		}

		/// <summary>
		/// The native version query resolved by name: it fills the version record and returns 0
		/// on success.
		/// </summary>
		internal delegate int VersionQueryCallback(ref OsVersionInfo versionInfo);
	}
}
