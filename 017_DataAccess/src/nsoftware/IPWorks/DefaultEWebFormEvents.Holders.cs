namespace nsoftware.IPWorks
{
	public abstract partial class DefaultEWebFormEvents
	{
		/// <summary>
		/// DsaKeyAdapter's key: a DSACryptoServiceProvider or a DsaKeyOperations.
		/// </summary>
		internal sealed class AlgorithmHolder
		{
			internal System.Security.Cryptography.AsymmetricAlgorithm Algorithm;
		}
	}
}
