namespace DataAccess
{
	/// <summary>
	/// The certificate manager: 015's CertificateProvider under the names 017's callers give it.
	/// The gateway window's certificate chooser (MainForm) lists a store's certificates with it,
	/// CertEventSink and ChannelSession4's evaluator check a presented chain against a CA bundle
	/// (SetCaBundlePaths, SetCertificate, ListCertificates of the provider) and collect the subjects
	/// of the root store; the key stores hand their certificates back through AddRow. Its events go
	/// to an ICertmgrEvents as the provider's ExportLogger events, in the same order of arguments.
	/// </summary>
	internal sealed class CertificateBuilder
	{
		private readonly App.Messaging.CertificateProvider provider;

		public CertificateBuilder(object events, object owner) : this(events, owner, false)
		{
		}

		public CertificateBuilder(object events, object owner, bool internalApi)
		{
			this.provider = new App.Messaging.CertificateProvider(new EventRelay(events), owner, internalApi);
		}

		public bool UseInternalApi
		{
			get { return this.provider.useInternalApi; }
			set { this.provider.useInternalApi = value; }
		}

		public int GetStoreType()
		{
			return this.provider.GetStoreType();
		}

		public void SetStoreType(int storeType)
		{
			this.provider.SetStoreType(storeType);
		}

		public byte[] GetStore()
		{
			return this.provider.GetStoreBytes();
		}

		public void SetStore(byte[] store)
		{
			this.provider.SetStoreBytes(store);
		}

		// The provider keeps the store's password as the third part of its store (storePath).
		public string GetStorePassword()
		{
			return this.provider.GetStorePath();
		}

		public void SetStorePassword(string password)
		{
			this.provider.SetStorePath(password);
		}

		public void SetCertificate(App.Messaging.CertificateHolder certificate)
		{
			this.provider.SetCertificate(certificate);
		}

		/// <summary>The CA bundle files (or store) a certificate's chain is checked against.</summary>
		public void SetCaBundlePaths(string caBundlePaths)
		{
			this.provider.SetCaBundlePaths(caBundlePaths);
		}

		/// <summary>The chain of the certificate, each entry through FireCertChain.</summary>
		public string ListChain()
		{
			return this.provider.ListCertificates();
		}

		/// <summary>The store's certificates, each through FireCertList.</summary>
		public string ListCertificates()
		{
			return this.provider.ExportStoreAsText();
		}

		/// <summary>The system's store names: the provider lists none off Windows (error 702).</summary>
		public string ListStores()
		{
			return this.provider.GetUnsupportedText();
		}

		public void Reset()
		{
			this.provider.ResetState();
		}

		public void AddRow(byte[] encoded, string subject, string issuer, string serialNumber, bool hasPrivateKey)
		{
			this.provider.WriteFlagEntry(encoded, subject, issuer, serialNumber, hasPrivateKey);
		}

		// A decoder type key (NativeCrypto).
		internal class ႳႥႷ { }

		private sealed class EventRelay : App.Messaging.ExportLogger
		{
			private readonly nsoftware.core.ICertmgrEvents events;

			public EventRelay(object events)
			{
				this.events = events as nsoftware.core.ICertmgrEvents;
			}

			public void CheckChainElement(byte[] data, string subject, string issuer, string serialNumber, int trustStatus, int trustInfo)
			{
				if (this.events != null)
				{
					this.events.FireCertChain(data, subject, issuer, serialNumber, trustStatus, trustInfo);
				}
			}

			public void AddRootIfMissing(byte[] data, string subject, string issuer, string serialNumber, bool hasPrivateKey)
			{
				if (this.events != null)
				{
					this.events.FireCertList(data, subject, issuer, serialNumber, hasPrivateKey);
				}
			}

			public void OnChainDepth(string keyContainer, int keyType, string algId, int keyLength)
			{
				if (this.events != null)
				{
					this.events.FireKeyList(keyContainer, keyType, algId, keyLength);
				}
			}

			public void OnChainStart(int code, string description)
			{
				if (this.events != null)
				{
					this.events.FireError(code, description);
				}
			}

			public void OnChainEnd(string storeName)
			{
				if (this.events != null)
				{
					this.events.FireStoreList(storeName);
				}
			}
		}
	}
}
