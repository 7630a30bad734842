namespace DataAccess
{
	/// <summary>
	/// An elliptic curve private key block (KeyExchange.GetPayload) over its key data (curve id, private value,
	/// public coordinates), encoded by 015's CertificateEntry3 (PKCS #8) over the same fields of 015's
	/// DsaPublicKey.
	/// </summary>
	internal sealed class ClientAuthStage
	{
		internal CipherTransform2 Connection;

		public byte[] GetBytes()
		{
			App.Messaging.CertificateEntry3 entry = new App.Messaging.CertificateEntry3();
			entry.Certificate = new App.Messaging.DsaPublicKey();
			entry.Certificate.CurveId = Connection.Position;
			entry.Certificate.PrivateValue = Connection.Header;
			entry.Certificate.PublicX = Connection.Trailer;
			entry.Certificate.PublicY = Connection.Digest;
			return entry.GetEncodedBytes();
		}
	}
}
