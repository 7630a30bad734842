namespace MelmeTro.core
{
	internal partial class XmlStreamIndexed
	{
		/// <summary>
		/// The tag AesCipher's GCM decryptor checks the computed tag against (assigned in place).
		/// </summary>
		internal struct GcmTag
		{
			internal byte[] Tag;
		}
	}
}
