using System.Collections;

namespace DataAccess
{
	/// <summary>
	/// The store members of IClientSession, as 015's PemKeyStore gives them (GetCertificateChain,
	/// OnLoaded, GetAttributes). 017 creates this store only as the base of the PKCS #12 reader
	/// ResultSetReader (a PEM store is 015's PemKeyStore, which CertificateBuilder opens), so the
	/// members that read a loaded store's own format are its subclass's.
	/// </summary>
	internal abstract partial class ConnectionStringParser3
	{
		protected internal Hashtable Attributes = new Hashtable();

		public abstract void SendSessionBytes(int format, byte[] data, string password);

		public abstract string MakeSessionB(string alias, byte[] thumbprint);

		public abstract ComparableValue MakeSessionC(string alias, byte[] thumbprint);

		public abstract string FindSession(string alias, string password);

		public abstract bool HasSession(string alias);

		public abstract string GetSessionName(string alias);

		public abstract int GetSessionCount();

		/// <summary>
		/// The certificate of an alias (else the first one) and its issuers in the store, each
		/// whose signature checks, as WriteEntries follows them.
		/// </summary>
		public virtual ConnectionDescriptor[] GetSessionList(string alias)
		{
			ItemList chain = new ItemList();
			DigestBuilder certificate = null;
			for (int index = 0; index < this.Entries.CountItems(); index++)
			{
				SqlSettings entry = (SqlSettings)this.Entries.GetValueAt(index);
				if (entry.ConnectionText == alias)
				{
					certificate = entry.ActiveSession;
				}
			}
			if (certificate == null && this.Entries.CountItems() > 0)
			{
				certificate = ((SqlSettings)this.Entries.GetValueAt(0)).ActiveSession;
			}
			if (certificate != null)
			{
				chain.AppendItem(new ConnectionDescriptor(StringDecoder.DecryptWithKey(this.GetPayloadBytes(certificate), ResponseParser.DecodeStringFromTable(6, 851946228, 'ò'))));
				this.WriteEntries(certificate, chain);
			}
			return (ConnectionDescriptor[])chain.ToArray(typeof(ConnectionDescriptor));
		}

		public virtual void CloseAllSessions()
		{
		}

		public virtual Hashtable GetSessionTable()
		{
			return this.Attributes;
		}
	}
}
