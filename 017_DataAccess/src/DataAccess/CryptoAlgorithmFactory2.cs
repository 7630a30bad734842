/*
 * Maps algorithm names to .NET cryptography objects and publishes the names it supports for each
 * family: signature, hash, cipher, keyed hash, random and symmetric. The static constructor
 * resolves up to four optional algorithm types by name before any instance exists. The instance
 * constructor fills one name list per family, and each Get…Names method returns its list. Each
 * Create… method passes the requested name through StringConverter2.ToLowerOrFullPath and then
 * compares the result with KeysEqual against fixed names. A match returns a new algorithm object,
 * and no match throws CryptographicException.
 */
namespace DataAccess {

using System;
using System.Collections;

/// <summary>
/// Each instance builds its own name lists, so the lists are not shared between instances.
/// </summary>
internal sealed class CryptoAlgorithmFactory2 : CryptoFactory {
  /// <summary>
  /// Set once by the static constructor and may stay null. When it is null, its name is left out of
  /// the symmetric list and CreateSymmetric rejects that name.
  /// </summary>
  private static readonly Type symmetricType;

  /// <summary>
  /// These three fields are resolved by name in the static constructor and instantiated by
  /// CreateHash, each for its own pair of accepted names.
  /// </summary>
  private static readonly Type hashType1;

  private static readonly Type hashType2;

  private static readonly Type hashType3;

  /// <summary>
  /// Holds the names returned by GetSymmetricNames. Its first entry exists only if symmetricType
  /// was resolved.
  /// </summary>
  private ArrayList symmetricNames;

  /// <summary>
  /// Holds the names returned by GetCipherNames: a copy of the hash names plus two extra names.
  /// </summary>
  private prirolor.DriverInfo.CipherNameList cipherNames;

  public CryptoAlgorithmFactory2() {
    this.cipherNames = new prirolor.DriverInfo.CipherNameList();
    this.CachedSymmetric = new ArrayList();
    this.CachedHashes = new ArrayList();
    this.cipherNames.Names = new ArrayList();
    this.CachedKeyed = new ArrayList();
    this.CachedRandom = new ArrayList();
    symmetricNames = new ArrayList();
    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.CachedSymmetric, ResponseParser.DecodeStringFromTable(7, 851927038, '\u0095'), 217, 232);
    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.CachedSymmetric, ResponseParser.DecodeStringFromTable(2, 851927029, '6'), 716, 765);
    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.CachedHashes, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.round), 1, 1094184771), 137, 184);
    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.CachedHashes, MelmeTro.core.ConnectionOption.DecodeString(3, 1116046149, 0), 252, 205);
    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.CachedHashes, StringResolver.DecodeString(7L, null, 994140062, 3), 866, 851);
    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.CachedHashes, TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.ReversedFloatOperand), 7, 1094128601), 229, 212);
    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.CachedHashes, ResponseParser.DecodeStringFromTable(8, 851926933, '\u009E'), 517, 564);
    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.CachedHashes, MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'ä', 278921301), 777, 824);
    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.CachedHashes, MelmeTro.core.ConnectionOption.DecodeString(5, 1116046291, 5), 163, 146);
    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.CachedKeyed, StringResolver.DecodeString(11L, null, 994140117, 3), 150, 167);
    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.CachedHashes, StringResolver.DecodeString(1L, null, 994140110, 7), 428, 413);
    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.CachedRandom, StringResolver.DecodeString(6L, null, 994136126, 1), 664, 681);
    // The static constructor always finishes before this instance constructor runs, so this check
    // sees the final value of symmetricType.
    if (symmetricType != null)
    {
      MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.symmetricNames, MelmeTro.Formatters.toitalic.Ⴃ(991527726, '-', 7), 990, 1007);
    }
    MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.symmetricNames, StringResolver.DecodeString(7L, null, 994136100, 0), 76, 125);
    // Added directly with ArrayList.Add, unlike the AddToList calls above it.
    this.symmetricNames.Add(StringResolver.DecodeString(1L, null, 994136102, 5));
    // This must come after every addition to CachedHashes. AddRange copies the entries present at
    // this moment, so later changes to CachedHashes do not appear in the cipher list.
    this.cipherNames.Names.AddRange(this.CachedHashes);
    this.cipherNames.Names.Add(StringResolver.DecodeString(9L, null, 994177135, 1));
    this.cipherNames.Names.Add(StringResolver.DecodeString(15L, null, 994140120, 4));
  }

  /// <summary>
  /// Returns a fixed name produced by ReturnValueCommand.DecodeTableEntry and takes no input.
  /// </summary>
  public override string GetProviderName() {
    return ReturnValueCommand.DecodeTableEntry(1079441762, 16, 4, 10L);
  }

  /// <summary>
  /// Returns the CachedSymmetric field itself, not a copy. This holds for every Get…Names method,
  /// so a caller that changes the returned list changes what this instance reports.
  /// </summary>
  public override IList GetSignatureNames() {
    return this.CachedSymmetric;
  }

  public override IList GetHashNames() {
    return this.CachedHashes;
  }

  /// <summary>
  /// The cast is needed because Names is read from a separate CipherNameList object.
  /// </summary>
  public override IList GetCipherNames() {
    return (IList)this.cipherNames.Names;
  }

  public override IList GetKeyedHashNames() {
    return this.CachedKeyed;
  }

  public override IList GetRandomNames() {
    return this.CachedRandom;
  }

  public override IList GetSymmetricNames() {
    return this.symmetricNames;
  }

  /// <summary>
  /// Accepts two names, one that creates an RSA provider and one that creates a DSA provider. Any
  /// other name throws.
  /// </summary>
  public override System.Security.Cryptography.AsymmetricAlgorithm CreateAsymmetric(string algorithmName) {
    string key = StringConverter2.ToLowerOrFullPath<string>(algorithmName, 'ɤ', 'ɾ');
    // Every Create… method compares the normalized key, not the raw argument. The original
    // algorithmName is used only in the error message.
    if (SmpSessionTable.KeysEqual<string, string>(key, ResponseParser.DecodeStringFromTable(6, 851927039, 'h'), 'ϰ', 'Ξ'))
    {
      return new System.Security.Cryptography.RSACryptoServiceProvider();
    }
    if (SmpSessionTable.KeysEqual<string, string>(key, ResponseParser.DecodeStringFromTable(2, 851927029, '\u001F'), 'Ŭ', 'Ă'))
    {
      return new System.Security.Cryptography.DSACryptoServiceProvider();
    }
    // The exception message places the caller's unmodified name between two fixed fragments.
    throw new System.Security.Cryptography.CryptographicException(TDS.Core.TDS_Token.DecodeCachedString(typeof(ProviderOptions3), 1, 1094128625) + algorithmName + nsoftware.IPWorks.ECertMgr.Ⴍ(11, 5, 675225867));
  }

  /// <summary>
  /// Checks the names in a fixed order, and the first match wins. One name gives
  /// SHA1CryptoServiceProvider, three pairs of names create the runtime-resolved hash types, and
  /// any other name throws.
  /// </summary>
  public override System.Security.Cryptography.HashAlgorithm CreateHash(string algorithmName) {
    string key = StringConverter2.ToLowerOrFullPath<string>(algorithmName, 'ǈ', 'ǒ');
    if (SmpSessionTable.KeysEqual<string, string>(key, TDS.Core.TDS_Token.DecodeCachedString(typeof(prirolor.RealDbDataAccess.BatchOperation2), 0, 1094184770), 'ƚ', 'Ǵ'))
    {
      return new System.Security.Cryptography.SHA1CryptoServiceProvider();
    }
    // Either name of the pair creates hashType1. The cast assumes that the resolved type derives
    // from HashAlgorithm.
    if (SmpSessionTable.KeysEqual<string, string>(key, MelmeTro.core.ConnectionOption.DecodeString(1, 1116046146, 7), 'Ǭ', 'Ƃ')
        || SmpSessionTable.KeysEqual<string, string>(key, StringResolver.DecodeString(6L, null, 994140057, 4), 'Ɓ', 'ǯ'))
    {
      return (System.Security.Cryptography.HashAlgorithm)MelmeTro.core.CustomizedSchemaDataContext.CreateInstance<Type>(hashType1, 340, 357);
    }
    if (SmpSessionTable.KeysEqual<string, string>(key, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.FILETIME), 7, 1094128601), 'n', '\0')
        || SmpSessionTable.KeysEqual<string, string>(key, ResponseParser.DecodeStringFromTable(2, 851926943, 'æ'), 'ç', '\u0089'))
    {
      return (System.Security.Cryptography.HashAlgorithm)MelmeTro.core.CustomizedSchemaDataContext.CreateInstance<Type>(hashType2, 267, 314);
    }
    if (SmpSessionTable.KeysEqual<string, string>(key, MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'g', 278921299), 'ŉ', 'ħ')
        || SmpSessionTable.KeysEqual<string, string>(key, MelmeTro.core.ConnectionOption.DecodeString(5, 1116046302, 8), '\u0084', 'ê'))
    {
      return (System.Security.Cryptography.HashAlgorithm)MelmeTro.core.CustomizedSchemaDataContext.CreateInstance<Type>(hashType3, 491, 474);
    }
    // This pair is recognized but still refused. Its exception message differs from the final
    // catch-all message used for unknown names.
    if (SmpSessionTable.KeysEqual<string, string>(key, StringResolver.DecodeString(6L, null, 994177126, 8), '%', 'K')
        || SmpSessionTable.KeysEqual<string, string>(key, ResponseParser.DecodeStringAlternate(4, 333545512, '\u0091'), 'ƿ', 'Ǒ'))
    {
      throw new System.Security.Cryptography.CryptographicException(MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'Q', 278921446) + algorithmName + ResponseParser.DecodeStringAlternate(2, 333545685, 'Ä'));
    }
    throw new System.Security.Cryptography.CryptographicException(MelmeTro.Formatters.toitalic.Ⴃ(991511419, '\u0012', 8) + algorithmName + nsoftware.IPWorks.ECertMgr.Ⴍ(3, 4, 675225866));
  }

  /// <summary>
  /// Two names are handled here before falling back to CreateHash. For these two names,
  /// CreateDigest and CreateHash give different results.
  /// </summary>
  public override System.Security.Cryptography.HashAlgorithm CreateDigest(string algorithmName) {
    string key = StringConverter2.ToLowerOrFullPath<string>(algorithmName, '͍', '͗');
    if (SmpSessionTable.KeysEqual<string, string>(key, StringResolver.DecodeString(15L, null, 994177129, 7), 'ϝ', 'γ'))
    {
      return new Md5Hasher2();
    }
    if (SmpSessionTable.KeysEqual<string, string>(key, StringResolver.DecodeString(9L, null, 994140125, 1), 's', '\u001D'))
    {
      return new CustomHashAlgorithm();
    }
    // The original argument is passed on, not the key, so CreateHash normalizes the name again.
    // Unknown names therefore throw from CreateHash.
    return CreateHash(algorithmName);
  }

  /// <summary>
  /// Accepts exactly two names, one for HMACSHA1 and one for HMACSHA256. Each call returns a new
  /// instance that has its own generated key.
  /// </summary>
  public override System.Security.Cryptography.KeyedHashAlgorithm CreateKeyedHash(string algorithmName) {
    string key = StringConverter2.ToLowerOrFullPath<string>(algorithmName, 'ǒ', 'ǈ');
    if (SmpSessionTable.KeysEqual<string, string>(key, StringResolver.DecodeString(8L, null, 994140112, 6), 'τ', 'Ϊ'))
    {
      return new System.Security.Cryptography.HMACSHA1();
    }
    if (SmpSessionTable.KeysEqual<string, string>(key, StringResolver.DecodeString(11L, null, 994140108, 5), 'ǁ', 'Ư'))
    {
      return new System.Security.Cryptography.HMACSHA256();
    }
    throw new System.Security.Cryptography.CryptographicException(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.MIRORELCaller), 7, 1094128554) + algorithmName + nsoftware.IPWorks.ECertMgr.Ⴍ(6, 2, 675225868));
  }

  /// <summary>
  /// Accepts a single name, which creates RNGCryptoServiceProvider. Any other name throws.
  /// </summary>
  public override System.Security.Cryptography.RandomNumberGenerator CreateRandomGenerator(string algorithmName) {
    string key = StringConverter2.ToLowerOrFullPath<string>(algorithmName, '\u038D', 'Η');
    if (SmpSessionTable.KeysEqual<string, string>(key, StringResolver.DecodeString(10L, null, 994136126, 1), 'Ȗ', 'ɸ'))
    {
      return new System.Security.Cryptography.RNGCryptoServiceProvider();
    }
    throw new System.Security.Cryptography.CryptographicException(ResponseParser.DecodeStringFromTable(2, 851926828, '$') + algorithmName + nsoftware.IPWorks.ECertMgr.Ⴍ(1, 1, 675225871));
  }

  /// <summary>
  /// One name maps to the runtime-resolved symmetricType, and a pair of names maps to
  /// TripleDESCryptoServiceProvider.
  /// </summary>
  public override System.Security.Cryptography.SymmetricAlgorithm CreateSymmetric(string algorithmName) {
    string key = StringConverter2.ToLowerOrFullPath<string>(algorithmName, 'đ', 'ċ');
    if (SmpSessionTable.KeysEqual<string, string>(key, MelmeTro.Formatters.toitalic.Ⴃ(991527726, '\u0019', 7), 'ɞ', 'Ȱ'))
    {
      // If the type could not be resolved, the name is refused with the same message used for
      // unknown names, so callers cannot tell the two cases apart.
      if (symmetricType == null)
      {
        throw new System.Security.Cryptography.CryptographicException(nsoftware.IPWorks.ECertMgr.Ⴍ(9, 5, 675225901) + algorithmName + nsoftware.IPWorks.ECertMgr.Ⴍ(4, 1, 675225871));
      }
      else
      {
        return (System.Security.Cryptography.SymmetricAlgorithm)MelmeTro.core.CustomizedSchemaDataContext.CreateInstance<Type>(symmetricType, 953, 904);
      }
    }
    // Either name of this pair returns a new TripleDESCryptoServiceProvider.
    if (SmpSessionTable.KeysEqual<string, string>(key, StringResolver.DecodeString(6L, null, 994136098, 6), 'ˊ', 'ʤ')
        || SmpSessionTable.KeysEqual<string, string>(key, StringResolver.DecodeString(13L, null, 994136103, 4), 'ʸ', '˖'))
    {
      return new System.Security.Cryptography.TripleDESCryptoServiceProvider();
    }
    throw new System.Security.Cryptography.CryptographicException(nsoftware.IPWorks.ECertMgr.Ⴍ(9, 5, 675225901) + algorithmName + nsoftware.IPWorks.ECertMgr.Ⴍ(4, 1, 675225871));
  }

  /// <summary>
  /// Runs once per application domain, before the first instance is built or any static field is
  /// read.
  /// </summary>
  static CryptoAlgorithmFactory2() {
    // Called before the type lookups so that it has already run when they execute.
    QueryNormalizer2.RegisterResourceResolver();
    symmetricType = MelmeTro.Formatters.toutc.GetTypeByName<string>(ResponseParser.DecodeStringAlternate(4, 333545618, 'R'), 'ƭ', 485);
    hashType1 = MelmeTro.Formatters.toutc.GetTypeByName<string>(ResponseParser.DecodeStringFromTable(0, 851926737, 'Ç'), 'º', 242);
    hashType2 = MelmeTro.Formatters.toutc.GetTypeByName<string>(ResponseParser.DecodeStringAlternate(4, 333546266, '='), 'ȷ', 639);
    // Unlike the three lookups above, this one uses the one-argument System.Type.GetType, which
    // returns null instead of throwing when the type cannot be found.
    hashType3 = System.Type.GetType(ResponseParser.DecodeStringFromTable(5, 851926639, 'à'));
  }
}

}
