namespace App.Messaging
{
	/// <summary>
	/// The datagram base of the UDP protocol components (syslog, time, TFTP, DNS): the owner is
	/// their event listener, which each subclass takes itself; the second object is the lock.
	/// </summary>
	internal class ConnectionBridge : DatagramSocketControl
	{
		internal ConnectionBridge(object owner, object syncRoot) : base(syncRoot)
		{
		}
	}
}
