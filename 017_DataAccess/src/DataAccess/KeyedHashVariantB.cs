/*
 * Keyed-hash variant with a fixed algorithm name. It also has two nested holder classes for data
 * paired with a vector or a config.
 */
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed class KeyedHashVariantB : KeyedHashAlgorithmBase
	{
		internal sealed class VectorState
		{
			internal byte[] Data;
			internal JavaVector Vector;
		}
		/// <summary>
		/// With no argument the key is null, which the base turns into an empty key.
		/// </summary>
		public KeyedHashVariantB()
			: this(null)
		{
		}

		public KeyedHashVariantB(byte[] A_0)
			: base(StringResolver.DecodeString(12L, null, 994126759, 8), A_0)
		{
		}
		static KeyedHashVariantB(){
			QueryNormalizer2.RegisterResourceResolver();
		}
		internal sealed class KeyConfig
		{
			internal string Name;

			internal AES256MasterKeyEncryption Config;

			internal byte[] Payload;
		}
	}
}
