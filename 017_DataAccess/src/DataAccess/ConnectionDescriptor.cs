namespace DataAccess
{
	/// <summary>
	/// 017's certificate: 015's CertificateHolder under the names 017's callers use. Chains come
	/// back as ConnectionDescriptor entries over the same certificate records.
	/// </summary>
	internal class ConnectionDescriptor : App.Messaging.CertificateHolder, nsoftware.core.ISelfDescriptor
	{
		public ConnectionDescriptor()
		{
		}

		private ConnectionDescriptor(App.Messaging.DocumentInfo entry) : base(entry)
		{
		}

		public ConnectionDescriptor(byte[] data) : base(data)
		{
		}

		public ConnectionDescriptor(string data) : base(data)
		{
		}

		public ConnectionDescriptor(int storeType, string store, string password, string subject) : base(storeType, store, password, subject)
		{
		}

		public ConnectionDescriptor(int storeType, string store, string password, string subject, string options) : base(storeType, store, password, subject, options)
		{
		}

		public ConnectionDescriptor(int storeType, string store, string password, byte[] encoded) : base(storeType, store, password, encoded)
		{
		}

		public ConnectionDescriptor(int storeType, byte[] store, string password, string subject) : base(storeType, store, password, subject)
		{
		}

		public ConnectionDescriptor(int storeType, byte[] store, string password, string subject, string options) : base(storeType, store, password, subject, options)
		{
		}

		public ConnectionDescriptor(int storeType, byte[] store, string password, byte[] encoded) : base(storeType, store, password, encoded)
		{
		}

		string[] nsoftware.core.ISelfDescriptor.GetDescriptiveProps()
		{
			return ((App.Messaging.ICertificateOptions)this).J();
		}

		bool nsoftware.core.ISelfDescriptor.GetShouldSerialize()
		{
			return ((App.Messaging.ICertificateOptions)this).O();
		}

		public string GetTitle()
		{
			return GetStoreAlias();
		}

		public string GetText()
		{
			return GetSubjectAltNameText();
		}

		/// <summary>
		/// The certificate's own DER bytes.
		/// </summary>
		public new byte[] GetEncoded()
		{
			return GetRawCertBytes();
		}

		public object GetRecordSet()
		{
			return GetPrivateKey();
		}

		public object GetRecord()
		{
			return GetAsymmetricKey();
		}

		/// <summary>
		/// The certificate as the component gives it (PEM or DER).
		/// </summary>
		public byte[] GetBytes()
		{
			return base.GetEncoded();
		}

		// The certificate fields ESSLFilter reads and sets (SSLCert_*), in its order; 015's
		// GatewaySettings reads the same fields of CertificateHolder.

		/// <summary>
		/// The public key length.
		/// </summary>
		public int GetFlags()
		{
			return GetKeySize();
		}

		/// <summary>
		/// The store the certificate is read from.
		/// </summary>
		public byte[] GetData()
		{
			return GetStoreBytes();
		}

		public void SetPayload(byte[] store)
		{
			SetStoreBytes(store);
		}

		/// <summary>
		/// The store password.
		/// </summary>
		public string GetName()
		{
			return GetPassword();
		}

		/// <summary>
		/// The store type.
		/// </summary>
		public int GetPosition()
		{
			return GetStoreType();
		}

		public void SetState(int storeType)
		{
			SetStoreType(storeType);
		}

		/// <summary>
		/// The subject alternative names.
		/// </summary>
		public string GetKey()
		{
			return GetDnsNames();
		}

		public ConnectionDescriptor[] GetRecords()
		{
			App.Messaging.CertificateHolder[] chain = GetChain();
			if (chain == null)
			{
				return null;
			}
			ConnectionDescriptor[] result = new ConnectionDescriptor[chain.Length];
			for (int index = 0; index < chain.Length; index++)
			{
				result[index] = chain[index] as ConnectionDescriptor ?? new ConnectionDescriptor(chain[index].GetEntry());
			}
			return result;
		}

		/// <summary>
		/// The chain, as GetRecords gives it; the argument does not select anything.
		/// </summary>
		public ConnectionDescriptor[] ReadEntries(string cipherList)
		{
			return GetRecords();
		}
	}
}
