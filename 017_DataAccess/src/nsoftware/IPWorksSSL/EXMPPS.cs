using nsoftware.IPWorksSSL;

namespace nsoftware.IPWorksSSL
{
	/// <summary>
	/// Derives from the plain messaging component; the only members defined here are two
	/// constructors, each passing the handler to the base.
	/// </summary>
	public class EXMPPS : nsoftware.IPWorks.EXMPP
	{
		/// <summary>
		/// Creates a new EXMPPS instance without an event handler.
		/// </summary>
		public EXMPPS() : this((IEXMPPSEvents)null)
		{
		}

		/// <summary>
		/// Creates a new EXMPPS instance using the specified event handler.
		/// </summary>
		public EXMPPS(IEXMPPSEvents sink) : base((nsoftware.IPWorks.IEXMPPEvents)sink)
		{
		}
	}
}
