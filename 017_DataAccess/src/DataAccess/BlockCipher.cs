/*
 * Defines an abstract counter-capable symmetric cipher that keeps a scratch buffer (used as the
 * counter) and an extra key alongside the inherited key and IV, and passes them to the concrete
 * CreateEncryptorCore and CreateDecryptorCore methods. The static factory turns an algorithm name
 * into a numeric kind via ParseCipherId, then builds GcmEngine2 or AesCipher4 from that kind. The
 * name constants are resolved once in the static constructor, which must run before ParseCipherId
 * can match anything.
 */
namespace DataAccess;

using System.Security.Cryptography;

internal abstract class BlockCipher : SymmetricCipherBase
{
	public static string Prefix;

	public static string Suffix;

	public static string Label;

	protected byte[] ExtraKey;

	protected KeySizes[] LegalKeySizes;

	internal string Identifier;

	internal bool IsEnabled;

	static BlockCipher()
	{
		// The resolver is registered before the three ResolveName calls below so those calls can
		// use it.
		QueryNormalizer2.RegisterResourceResolver();
		Prefix = DaemonDataSourceFactory.ResolveName('\u0015', 4, 1485172926, typeof(NestedTableNameNormalizer));
		Suffix = DaemonDataSourceFactory.ResolveName('Ñ', 5, 1485167592, typeof(SecureChannel2));
		Label = DaemonDataSourceFactory.ResolveName('e', 8, 1485167569, typeof(InputStream));
	}

	protected BlockCipher()
	{
		// Empty arrays rather than null, so GetKey and GetExtraKey return an empty array until a
		// setter runs.
		ExtraKey = new byte[0];
		base.ScratchBuffer = new byte[0];
		LegalKeySizes = null;
	}

	public abstract ICryptoStreamTransform CreateEncryptorCore(byte[] key, byte[] rgbIV, byte[] rgbCounter);

	public abstract ICryptoStreamTransform CreateDecryptorCore(byte[] key, byte[] rgbIV, byte[] rgbCounter, byte[] rgbUnencryptedCounterBits);

	public virtual void SetKey(byte[] IV)
	{
		// The array is cloned, so later changes to the caller's array do not reach the cipher;
		// GetKey returns this stored array itself.
		base.ScratchBuffer = (byte[])IV.Clone();
	}

	public virtual byte[] GetKey()
	{
		return base.ScratchBuffer;
	}

	public virtual void SetExtraKey(byte[] UICounterBits)
	{
		// Stored by reference without cloning, unlike SetKey and SetIVBytes.
		ExtraKey = UICounterBits;
	}

	public virtual byte[] GetExtraKey()
	{
		return ExtraKey;
	}

	public virtual int GetKeyBits()
	{
		return RoundCount;
	}

	public virtual void SetKeyBits(int value)
	{
		// LegalKeySizes is null after construction; a subclass is expected to set it before this
		// check.
		if (!IsLegalKeySize(value))
		{
			throw new CryptographicException(DaemonDataSourceFactory.ResolveName('i', 3, 1485170794, typeof(MelmeTro.core.InfoConsts)));
		}
		RoundCount = value;
	}

	public override void SetIVBytes(byte[] rgbIV)
	{
		IVValue = (byte[])rgbIV.Clone();
	}

	public virtual bool TrySetIV(byte[] counter)
	{
		bool result;
		// The byte length is converted to bits, so a 16-byte counter is checked as 128; the base
		// check accepts every length.
		if (!IsValidBitLength(counter.Length * 8))
		{
			result = false;
		}
		else
		{
			IVValue = (byte[])counter.Clone();
			result = true;
		}
		return result;
	}

	public override ICryptoTransform CreateEncryptor()
	{
		if (KeyValue == null)
		{
			// A key is generated only when none is set yet; CreateDecryptor below generates no
			// key.
			this.GenerateKey();
		}
		return CreateEncryptorInternal(KeyValue, IVValue, base.ScratchBuffer) as ICryptoTransform;
	}

	public override ICryptoTransform CreateDecryptor()
	{
		return CreateDecryptorInternal(KeyValue, IVValue, base.ScratchBuffer) as ICryptoTransform;
	}

	public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
	{
		return (ICryptoTransform)CreateEncryptorCore(rgbKey, rgbIV, base.ScratchBuffer);
	}

	public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
	{
		// The extra key is passed only to decryptors, as the unencrypted counter bits.
		return (ICryptoTransform)CreateDecryptorCore(rgbKey, rgbIV, base.ScratchBuffer, ExtraKey);
	}

	public ICryptoStreamTransform CreateEncryptorInternal(byte[] key, byte[] iv, byte[] counter)
	{
		return (ICryptoStreamTransform)this.CreateEncryptorCore(key, iv, counter);
	}

	public ICryptoStreamTransform CreateDecryptorInternal(byte[] key, byte[] iv, byte[] counter)
	{
		return CreateDecryptorCore(key, iv, counter, ExtraKey) as ICryptoStreamTransform;
	}

	public static BlockCipher Create()
	{
		return CreateFromName(DaemonDataSourceFactory.ResolveName('Ù', 7, 1485172925, typeof(NCryptKeyStore.ExportKeyInfo))) as BlockCipher;
	}

	public static BlockCipher CreateFromName(string algName)
	{
		return CreateFromKind(ParseCipherId(algName));
	}

	public static BlockCipher CreateFromKind(int mtID)
	{
		object result = default(object);
		// Kind 0 is what ParseCipherId returns for Prefix and kind 1 for Suffix; any other kind
		// throws.
		if (mtID == 0)
		{
			result = new GcmEngine2();
		}
		else if (mtID == 1)
		{
			result = new AesCipher4();
		}
		else
		{
			throw new CryptographicException(MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'ï', 278949961) + mtID + MelmeTro.core.ConnectionOption.DecodeString(15, 1116039903, 0));
		}
		return result as BlockCipher;
	}

	private bool IsLegalKeySize(int bitLength)
	{
		// A SkipSize of zero allows only MinSize.
		return CryptoHelpers.IsValidKeySize(LegalKeySizes, bitLength);
	}

	protected virtual bool IsValidBitLength(int bitLength)
	{
		return true;
	}

	public static int ParseCipherId(string name)
	{
		// The name is passed through ToUpperText before it is compared, and the normalized name
		// appears in the error message.
		name = MelmeTro.core.InfoConsts.ToUpperText<string>(name, 57, '\0');
		if (SmpSessionTable.KeysEqual<string, string>(Prefix, name, 'T', ':'))
		{
			return 0;
		}
		if (SmpSessionTable.KeysEqual<string, string>(Suffix, name, 'ʸ', '˖'))
		{
			return 1;
		}
		throw new CryptographicException(ResponseParser.DecodeStringFromTable(6, 851929488, '/') + name + MelmeTro.core.ConnectionOption.DecodeString(0, 1116039896, 7));
	}
}
