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

		public int GetStatus()
		{
			return GetKeyType();
		}

		public string GetDescription()
		{
			return GetIssuerName();
		}

		public string GetTableName()
		{
			return GetSubjectName();
		}

		public string GetTitle()
		{
			return GetStoreAlias();
		}

		public string GetSubject()
		{
			return GetKeyParams();
		}

		public string ႣႨႥ()
		{
			return GetKeyParams();
		}

		public string GetText()
		{
			return GetSubjectAltNameText();
		}

		public string GetSuffix()
		{
			return GetSignatureAlgorithm();
		}

		public string GetAuthor()
		{
			return GetStoreDataText();
		}

		public string GetEncodingName()
		{
			return GetMd5Fingerprint();
		}

		/// <summary>
		/// The certificate's own DER bytes.
		/// </summary>
		public new byte[] GetEncoded()
		{
			return GetRawCertBytes();
		}

		public byte[] GetBlob()
		{
			return GetSubjectKeyId();
		}

		public byte[] GetChecksum()
		{
			return GetRsaExponentBytes();
		}

		public byte[] GetSignature()
		{
			return GetRsaModulusBytes();
		}

		public byte[] BuildPayload(bool includeSubject)
		{
			return ExportKeyData(includeSubject);
		}

		public bool HasEntries()
		{
			return HasPrivateKey();
		}

		public int CompareVersions()
		{
			return GetValidityState();
		}

		public object GetRecordSet()
		{
			return GetPrivateKey();
		}

		public object GetRecord()
		{
			return GetAsymmetricKey();
		}

		public void OpenRecord(string subject, string password)
		{
			ReloadEntry(subject, password);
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
