namespace DataAccess
{
	/// <summary>
	/// The elliptic-curve key exchange of the TLS handshake (BlockHashBase.CreateCombined): 015's
	/// EcdhKeyExchange under 017's names. Apply picks the curve by its handshake id, GetBitLength
	/// makes the local key pair on it, ReadForward gives the local public point, FeedBytes takes the
	/// peer's and GetOutputBytes gives the shared secret; SetCount and SetData take the peer's fixed
	/// key from its certificate, SetRecord the local one. The finite-field steps of the base do not
	/// apply.
	/// </summary>
	internal sealed class BlobSessionStore : BlockHashBase
	{
		private readonly App.Messaging.EcdhKeyExchange exchange = new App.Messaging.EcdhKeyExchange();

		public void Apply(int curveId, bool keepCurveId)
		{
			exchange.SelectCurve(curveId, keepCurveId);
		}

		public new void GetBitLength()
		{
			exchange.GetExactSizeBits();
		}

		/// <summary>The peer's curve as a handshake id.</summary>
		public int GetCount()
		{
			return exchange.GetGeneratorBytes();
		}

		/// <summary>The handshake id of a key's curve.</summary>
		public static int GetFieldSize(int curve)
		{
			return App.Messaging.EcdhKeyExchange.ToWireCurveId(curve);
		}

		public void SetCount(int curve)
		{
			exchange.SetCurve(curve);
		}

		public void SetData(byte[] x, byte[] y)
		{
			exchange.SetPublicPoint(x, y);
		}

		/// <summary>The local key: its curve, public point (Trailer, Digest) and private value (Header).</summary>
		public void SetRecord(CipherTransform2 key)
		{
			App.Messaging.DsaPublicKey pair = new App.Messaging.DsaPublicKey();
			pair.curveId = key.Position;
			pair.publicX = key.Trailer;
			pair.publicY = key.Digest;
			pair.privateValue = key.Header;
			exchange.SetKeyPair(pair);
		}

		public override byte[] ReadForward()
		{
			return exchange.ExportPublicValue();
		}

		public override void FeedBytes(byte[] data)
		{
			exchange.SetRemoteValueBytes(data);
		}

		public override byte[] GetOutputBytes()
		{
			return exchange.GetSharedSecretBytes();
		}

		public override void WriteForward(BigNumber value)
		{
		}

		public override void WriteReverse(BigNumber value)
		{
		}

		public override void ComputeResult()
		{
		}
	}
}
