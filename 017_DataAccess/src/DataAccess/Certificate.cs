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

		public Certificate(int storeType, byte[] store, string password, byte[] encoded) : base(storeType, store, password, encoded)
		{
		}

		public string GetSubject()
		{
			return GetSubjectName();
		}

		public string GetStorePassword()
		{
			return GetPassword();
		}

		public string GetExpirationDate()
		{
			return GetNotAfter();
		}

		/// <summary>
		/// The chain, each entry as a Certificate (the TLS engine sends them in order).
		/// </summary>
		public Certificate[] GetCertificateChain()
		{
			App.Messaging.CertificateHolder[] chain = GetChain();
			if (chain == null)
			{
				return null;
			}
			Certificate[] result = new Certificate[chain.Length];
			for (int index = 0; index < chain.Length; index++)
			{
				result[index] = chain[index] as Certificate ?? new Certificate(chain[index].GetRawCertBytes());
			}
			return result;
		}
	}
}
