using System.Runtime.InteropServices;

namespace DataAccess
{
	/// <summary>
	/// The outer type of a holder; the factory itself is left out (README).
	/// </summary>
	internal sealed partial class ConnectionDbFactory
	{
		/// <summary>
		/// The state TelnetEventForwarder keeps: its step and the telnet events it forwards to.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct TelnetState {
			internal int Index;
			internal nsoftware.core.ITelnetEvents TelnetEvents;
		}
	}
}
