/*
 * Extends EIPDaemon and adds a helper that encrypts bytes with Windows DPAPI only when two short
 * arguments pass a check.
 */
namespace nsoftware.IPWorksSSL {
  public class EIPDaemonS : nsoftware.IPWorks.EIPDaemon {
    public EIPDaemonS() : this(null) { }
	public EIPDaemonS(IEIPDaemonSEvents sink) : base(sink) { }

	static EIPDaemonS() { DataAccess.QueryNormalizer2.RegisterResourceResolver(); }

	internal static byte[] ProtectData(byte[] data, byte[] optionalEntropy, System.Security.Cryptography.DataProtectionScope scope, short numberA, short numberB) {
	  byte[] rvalue = null;

	  for (int i=0; i<1; i++) {
    	// The loop runs once with i as 0, so this holds only when numberA XOR numberB equals 32
    	// (33 and 1 do); otherwise null is returned.
    	if (((numberA ^ numberB) - 32 ^ i) == 0) {
    	    rvalue = System.Security.Cryptography.ProtectedData.Protect(data, optionalEntropy, scope);
    	}
	  }

      return rvalue;
  }
 }
}
