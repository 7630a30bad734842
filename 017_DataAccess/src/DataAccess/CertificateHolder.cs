/*
 * A SecureKeyedHashBase subclass whose constructors hand the base a computed name and an optional
 * key; it also nests a plain record of certificate fields.
 */
namespace DataAccess
{
	internal sealed class CertificateHolder : SecureKeyedHashBase
	{
		/// <summary>
		/// Passes null as the key.
		/// </summary>
		public CertificateHolder() : this(null)
		{
		}

		public CertificateHolder(byte[] key) : base(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 0, 675225982), key)
		{
		}

		static CertificateHolder()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal sealed class CertificateInfo
		{
			internal CertificateInfo()
			{
			}

			internal byte[] CertificateData;

			internal byte[] FileBytes;

			internal string Subject;

			internal string Alias;

			internal bool IsPrivateKeyIncluded;

			internal bool IsExportable;

			internal bool IsValid;
		}
	}
}
