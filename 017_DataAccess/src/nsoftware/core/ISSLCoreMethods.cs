namespace nsoftware.core {
	/// <summary>
	/// Methods that set and get a certificate handle and read the store's password and type.
	/// </summary>
	public interface ISSLCoreMethods {
		void SetSSLCertHandle(object sslCertHandle);
		object GetSSLCertHandle();
		string GetSSLCertStorePassword();
		int GetSSLCertStoreType();
	}
}
