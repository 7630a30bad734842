namespace DataAccess
{
	/// <summary>
	/// 017's name for a certificate (a store type, the store, its password and the subject of the
	/// certificate in it); the certificate itself is 015's CertificateHolder.
	/// </summary>
	internal class Certificate : App.Messaging.CertificateHolder
	{
		public Certificate()
		{
		}

		public Certificate(byte[] encoded) : base(encoded)
		{
		}

		public Certificate(int storeType, string store, string password, string subject) : base(storeType, store, password, subject)
		{
		}

		public Certificate(int storeType, byte[] store, string password, string subject) : base(storeType, store, password, subject)
		{
		}

		public string GetSubject()
		{
			return GetSubjectName();
		}

		// The four parts in the order ESSLFilter.SetSSLCert and the tunnel's SetSSHCert take them:
		// store type, store, store password, subject.
		public int ႠႷ()
		{
			return GetStoreType();
		}

		public string ႠႠ()
		{
			return System.Text.Encoding.UTF8.GetString(GetStoreBytes());
		}

		public string ႠႤ()
		{
			return GetPassword();
		}

		public string ႣႨႣ()
		{
			return GetSubjectName();
		}
	}
}
