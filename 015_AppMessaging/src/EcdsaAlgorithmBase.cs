namespace App.Messaging
{
	/// <summary>
	/// Base of the elliptic curve algorithms: keys go in and out as DsaPublicKey values. EC keys
	/// take their hash per call and have no XML form.
	/// </summary>
	internal abstract class EcdsaAlgorithmBase : AsymmetricAlgorithmBase
	{
		public abstract DsaPublicKey ExportParameters(bool includePrivate);

		public abstract void ImportParameters(DsaPublicKey parameters);

		public abstract void SetKeyName(string name);

		public abstract string GetKeyExportName(bool includePrivate);

		public abstract string AlgorithmName { get; }

		public abstract string ExchangeName { get; }

		protected abstract void DisposeCore(bool disposing);

		public override void SetHashAlgorithm(string name)
		{
		}

		public override string ExportXml(bool includePrivateParameters)
		{
			throw new CryptoException("ECC keys have no XML form.");
		}

		protected override void ReleaseResources(bool disposing)
		{
			DisposeCore(disposing);
		}
	}
}
