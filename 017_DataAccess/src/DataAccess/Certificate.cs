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

		// The four parts in the order ESSLFilter.SetSSLCert and the tunnel's SetSSHCert take them:
		// store type, store, store password, subject.
		public int ႠႷ()
		{
			return GetStoreType();
		}

		public byte[] ႠႠ()
		{
			return GetStoreBytes();
		}

		public string ႠႤ()
		{
			return GetPassword();
		}

		public string ႣႨႣ()
		{
			return GetSubjectName();
		}

		// Accessors under the names the chain builder (ConfigTables), the key readers and the TLS
		// engine's certificate check call them, as ConnectionDescriptor's for the same holder.
		public string ႣႨႭ()
		{
			return GetIssuerName();
		}

		public byte[] ႼႳ()
		{
			return GetRawCertBytes();
		}

		public object ႣႣႠ()
		{
			return GetPrivateKey();
		}

		public object ႣႣႤ()
		{
			return GetAsymmetricKey();
		}

		public string ႣႨႠ()
		{
			return GetStoreDataText();
		}

		public bool ႣႨႳ()
		{
			return HasPrivateKey();
		}

		public int ႣႨႼ()
		{
			return GetKeyType();
		}

		public int ႣႨႨ()
		{
			return GetValidityState();
		}

		public string ႼႥ()
		{
			return GetSubjectAltNameText();
		}

		public string ႣႣႣ()
		{
			return GetSerialNumber();
		}

		public string ႣႣႭ()
		{
			return GetSignatureAlgorithm();
		}

		// The certificate chooser (MainForm) matches list entries by ႣႣႳ (the SHA-1 thumbprint,
		// hex), shows ႣႨႥ (the serial number, as ConnectionDescriptor's ႣႨႥ over the same holder)
		// and the encoded certificate ႼႨ.
		public string ႣႣႳ()
		{
			return GetPublicKeyText();
		}

		public string ႣႨႥ()
		{
			return GetKeyParams();
		}

		public byte[] ႼႨ()
		{
			return GetEncoded();
		}

		/// <summary>
		/// The chain, each entry as a Certificate (the TLS engine sends them in order).
		/// </summary>
		public Certificate[] ႠႼ()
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
