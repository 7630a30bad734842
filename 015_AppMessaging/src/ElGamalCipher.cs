using System;
using System.Security.Cryptography;

namespace App.Messaging
{
  // Base class for ElGamal encryption implementations.
  internal abstract class ElGamalCipherBase : AsymmetricCipher {
    public static AsymmetricCipher CreateDefault2() {
      return CreateByName("ElGamal");
    }
    public static AsymmetricCipher CreateByName(string algname) {
      if (algname.Equals("ElGamal"))
        return (AsymmetricCipher) new ElGamalCipher();
      else
        throw new CipherException("ElGamal implementation " + algname + " is not supported.");
    }

    // Summary:
    // Decrypts the two-part cipher text and removes the ElGamal specific padding.
    //
    // Parameters:
    // rgbData:
    // The two parts of the cipher text.
    //
    // Returns:
    // The decrypted, unpadded data.
    //
    public abstract byte[] Decrypt(byte[][] rgbData);
    public abstract byte[][] Encrypt(byte[] rgbData);
    public abstract ElGamalKeyParameters ExportParameters2 ( bool includePrivateParameters );

    public abstract void ImportParameters(ElGamalKeyParameters parameters);

    public override void SetHashAlgorithm(string algname) {}
    public override string ExportParameters( bool p ) { return ""; }

    protected ElGamalCipherBase() {}
  }

  // Summary:
  // ElGamal encryption.
  internal sealed class ElGamalCipher : ElGamalCipherBase {
    private BigNumber prime;
    private BigNumber generator;
    private BigNumber publicValue;
    private BigNumber privateValue;
    private bool checkKeySize;

    // Summary:
    // Pads and encrypts, or decrypts and unpads, the provided data; exports the
    // key parameters, generating a key first when none is held.
    public override byte[] Decrypt(byte[][] rgbData) { return DecryptMessage(rgbData); }
    public override byte[][] Encrypt(byte[] rgbData) { return EncryptMessage(rgbData); }
    public override ElGamalKeyParameters ExportParameters2( bool p )
    {
        // With no key held, a key is generated here with a full-size exponent, so exporting never
        // returns empty parameters.
        if (this.generator == null) { this.GenerateKeys ( true ); }
            ElGamalKeyParameters pz = new ElGamalKeyParameters();
            pz.Prime = CryptoHelper.ToUnsignedBytes(this.prime);
            pz.Generator = CryptoHelper.ToUnsignedBytes(this.generator);
            pz.PublicValue = CryptoHelper.ToUnsignedBytes(this.publicValue);
            if (p) pz.PrivateValue = CryptoHelper.ToUnsignedBytes(this.privateValue);
        return pz;
    }

    public ElGamalKeyParameters ExportOrGenerate(bool includePrivateParameters, bool randomKeyFlag) {
      // A key is generated with the smaller exponent size only when none is held and randomKeyFlag
      // is false; otherwise ExportParameters2 generates a full-size one.
      if (this.generator == null && !randomKeyFlag)
          this.GenerateKeys(false);

      return this.ExportParameters2(includePrivateParameters);
    }

    // Summary:
    // Imports the key represented by the key parameters provided.
    //
    // Parameters:
    // parameters:
    // The key parameters representing the key to import.
    //
    // Exceptions:
    // CipherException:
    // This exception is thrown if the ElGamal parameters are invalid.
    public override void ImportParameters (ElGamalKeyParameters parameters)
    {
        BigNumber p = null;
        // The prime, generator and public value are required, and a prime whose sign is zero is
        // rejected, so later modular operations never work with a zero modulus.
        if (parameters.Prime == null || ((p = new BigNumber ( 1, parameters.Prime )).IntValue() == 0) || parameters.Generator == null || parameters.PublicValue == null) { throw new CipherException("Specified ElGamal parameters are invalid."); }

        // Size checking applies only when the constructor asked for it; otherwise any prime bit
        // length is accepted.
        if (checkKeySize && !CryptoHelper.IsValidKeySize(legalKeySizes, p.BitLength())) { CryptoHelper.ThrowInvalidKeySize(legalKeySizes); }

        // The current key size follows the imported prime, so padding length and exponent sizes
        // match that key.
        currentKeySize = p.BitLength();

        this.prime = p;
        this.generator = new BigNumber ( 1, parameters.Generator );

        if (parameters.PublicValue != null) { this.publicValue = new BigNumber ( 1, parameters.PublicValue ); }
        // The private value is optional, and without it this instance can only encrypt.
        this.privateValue = parameters.PrivateValue != null ? new BigNumber ( 1, parameters.PrivateValue ) : null;
    }

    public override string GetName() { return null; }
    public override string GetShortName() { return "http://www.w3.org/2000/09/xmldsig#elgamal"; }
    //
    // Remarks:
    // This implementation does not support signing.
    //
    public override string Name { get { return null; } }
    public override string ShortName { get { return "http://www.w3.org/2000/09/xmldsig#elgamal"; } }

    public ElGamalCipher() : this(false) { }
    //
    // Parameters:
    // checkKeySize:
    // Whether imported keys must have one of the legal key sizes.
    public ElGamalCipher(bool checkKeySize) {
        this.checkKeySize = checkKeySize;
        // Legal key sizes run from 512 to 4096 bits in steps of 64, and the default size is 1024
        // bits.
        legalKeySizes = new KeySizeRange[]{ new KeySizeRange( 512, 4096, 64 ) };
        currentKeySize = 1024;
    }

    ~ElGamalCipher() {
      this.DisposeCore(false);
    }

    protected override void DisposeCore(bool disposing) { }

    // Summary:
    // Decrypts and then unformats the provided data with ElGamal specific formatting.
    //
    // Parameters:
    // rgb:
    // An array of two chunks of arbitrary-length binary data.
    //
    // Returns:
    // The decrypted, unformatted data.
    //
    // Exceptions:
    // CipherException:
    // This exception is thrown if the provided array does not contain
    // exactly two chunks of data.
    private byte[] DecryptMessage(byte[][] rgb) {
        if (rgb == null)
            throw new System.ArgumentNullException("rgb");

        if (rgb.Length != 2)
          throw new CipherException("Invlid ElGamal data.");

        if (generator == null)
          throw new CipherException("ElGamal parameters not set.");

        if (privateValue == null)
          throw new CipherException("Cannot decrypt without a private key.");

        // The block length is the prime's bit length rounded up to whole bytes, for example 1024
        // bits gives 128 bytes.
        int num = (prime.BitLength() + 7) / 8;
        BigNumber bigint1 = new BigNumber(1, rgb[0]);
        BigNumber bigint2 = new BigNumber(1, rgb[1]);
        // Decryption computes c2 * c1^(p-1-x) mod p, because raising c1 to p-1-x gives the inverse
        // of c1^x without a separate modular inversion.
        byte[] rgBuf = bigint1.ModPow(prime.Subtract(BigNumber.One).Subtract(privateValue), prime).Multiply(bigint2).Mod(prime).ToByteArray();

        // A result longer than the modulus block cannot come from valid padding.
        if (rgBuf.Length > num) throw new CipherException("Invalid cipher text length.");

        // Padded messages begin with a zero byte that drops off the big-integer form, so the first
        // byte left here is the block type; any value above 2 is rejected.
        if (rgBuf[0] > 2) throw new CipherException("Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.");

        int index = 1;

        while (index < rgBuf.Length && rgBuf[index] != 0)
          ++index;

        // At least eight non-zero padding bytes must come before the zero delimiter; a delimiter
        // at index 8 or earlier means too little padding.
        if (index < 9) throw new CipherException("Inadequate amount of padding in encrypted message.");
        if (index == rgBuf.Length) throw new CipherException("No delimiter between padding and encrypted data found.");

        // The message is whatever follows the zero delimiter; a delimiter in the last byte gives
        // an empty message.
        byte[] destinationArray = new byte[rgBuf.Length - index - 1];

        ArrayUtil.Copy(rgBuf, index + 1, destinationArray, 0, destinationArray.Length);

        return destinationArray;
    }

    public byte[][] EncryptMessage(byte[] rgb) {
      if (rgb == null)
          throw new System.ArgumentNullException("rgb");

      if (generator == null) throw new CipherException("ElGamal parameters not set.");


      int num = (prime.BitLength() + 7) / 8;

      // Eleven bytes are reserved for the leading zero, the block type and at least eight non-zero
      // padding bytes plus the zero delimiter. For example, a 1024-bit prime gives 128 bytes, so
      // at most 117 bytes of message fit.
      if (rgb.Length > num - 11) throw new CipherException("Message too long.");

      byte[] rgBuf = new byte[num];

      // Byte 0 stays zero, which keeps the padded value below the prime; byte 1 marks the block
      // type 2 that decryption checks for.
      rgBuf[1] = 2;

      CryptoHelper.FillRandomBytesRange(rgBuf, 2, num - rgb.Length - 3);

      // Zero bytes in the random padding are replaced with 1, because the first zero after the
      // block type is taken as the delimiter on decryption.
      for (int index = 2; index < num - rgb.Length - 1; ++index) {
        if (rgBuf[index] == 0)
          rgBuf[index] = 1;
      }

      // The message fills the end of the buffer, and the zero byte just before it is left as the
      // delimiter.
      ArrayUtil.Copy(rgb, 0, rgBuf, num - rgb.Length, rgb.Length);

      BigNumber bigint1 = new BigNumber ( 1, rgBuf );
      // The ephemeral exponent is drawn from random bytes and compared against p-1; when it is
      // larger, a single fresh draw replaces it.
      BigNumber bigint2 = new BigNumber ( 1, CryptoHelper.GenerateRandomBytes(currentKeySize - 1) );

      if (bigint2.CompareTo(this.prime.Subtract(BigNumber.One)) > 0)
        bigint2 = new BigNumber ( 1, CryptoHelper.GenerateRandomBytes(currentKeySize - 1) );

      // The first part is g^k mod p, and the second part is m * y^k mod p, where y is the public
      // value.
      byte[][] rgData = new byte[][] {
          generator.ModPow(bigint2, this.prime).ToByteArray(),
          null
        };

      BigNumber bigint3 = publicValue.ModPow(bigint2, this.prime);

      rgData[1] = bigint1.Multiply(bigint3).Mod(this.prime).ToByteArray();

      return rgData;
    }

    // Summary:
    // Clears out the key information held by this object.
    public void ClearKeys() {
      this.prime = null;
      this.generator = null;
      this.publicValue = null;
      this.privateValue = null;
    }

    // Summary:
    // Generates a new key of the current key size.
    //
    // Parameters:
    // fullSizeExponent:
    // Whether the subgroup order has the full key size or a size taken from GetExponentSize.
    private void GenerateKeys ( bool fullSizeExponent ) {
      System.Random crng = new CryptoRandom();
      int num = this.currentKeySize - 1;
      // Without a full-size exponent, the subgroup order size comes from a table indexed by key
      // size, which keeps generation faster for large primes.
      if (!fullSizeExponent) num = this.GetExponentSize(this.currentKeySize);
      BigNumber bigint = new BigNumber ( num, 100, crng );

      this.prime = new BigNumber ( this.currentKeySize, 100, crng );
      BigNumber bigint1, bigint2;

      // Generators g for which g^2 or g^q is 1 are rejected, so g has neither order 2 nor the
      // order of the chosen value.
      do {
          this.generator = new BigNumber ( this.currentKeySize / 2, crng );
          bigint1 = this.generator.ModPow(new BigNumber ( 2, crng ), this.prime);
          bigint2 = this.generator.ModPow(bigint, this.prime);
      } while (bigint1.IntValue() == 1 || bigint2.IntValue() == 1);

      // The private value is redrawn until it is below p-1, which keeps it inside the exponent
      // range.
      do { this.privateValue = new BigNumber ( this.currentKeySize, crng ); } while (this.privateValue.CompareTo(this.prime.Subtract(BigNumber.One)) >= 0);

      this.publicValue = this.generator.ModPow ( this.privateValue, this.prime );
    }

    private int GetExponentSize(int keyGenParam) {
      // Each bound maps a key size in bits to an exponent size in bits. Above 5120 bits the size
      // is keySize/8 + 200, so 6144 gives 968.
      if (keyGenParam <= 512) return 119;
      if (keyGenParam <= 768) return 145;
      if (keyGenParam <= 1024) return 165;
      if (keyGenParam <= 1280) return 183;
      if (keyGenParam <= 1536) return 198;
      if (keyGenParam <= 1792) return 212;
      if (keyGenParam <= 2048) return 225;
      if (keyGenParam <= 2304) return 237;
      if (keyGenParam <= 2560) return 249;
      if (keyGenParam <= 2816) return 249;
      if (keyGenParam <= 3072) return 259;
      if (keyGenParam <= 3328) return 269;
      if (keyGenParam <= 3584) return 279;
      if (keyGenParam <= 3840) return 288;
      if (keyGenParam <= 4096) return 296;
      if (keyGenParam <= 4352) return 305;
      if (keyGenParam <= 4608) return 313;
      if (keyGenParam <= 4864) return 320;
      if (keyGenParam <= 5120) return 328;
      return keyGenParam / 8 + 200;
    }

    // Random source for key generation backed by the system's cryptographic generator.
    private sealed class CryptoRandom : System.Random {
      private readonly RandomNumberGenerator source = RandomNumberGenerator.Create();

      protected override double Sample() {
        byte[] bytes = new byte[8];
        source.GetBytes(bytes);
        // The top 53 bits of a random 64-bit value are scaled into [0, 1), which matches double
        // precision with no rounding up to 1.0.
        return (BitConverter.ToUInt64(bytes, 0) >> 11) * (1.0 / (1UL << 53));
      }
      public override int Next() { return (int)(Sample() * int.MaxValue); }
      public override int Next(int maxValue) { return (int)(Sample() * maxValue); }
      /// <summary>
      /// The span is computed as a long, so a range wider than int.MaxValue does not overflow.
      /// </summary>
      public override int Next(int minValue, int maxValue) { return (int)(minValue + Sample() * ((long)maxValue - minValue)); }
      public override void NextBytes(byte[] buffer) { source.GetBytes(buffer); }
    }
  }

  // Summary:
  // ElGamal key parameters.
  internal sealed class ElGamalKeyParameters {
    // The prime modulus P.
    public byte[] Prime;

    // The generator G.
    public byte[] Generator;

    // The public value Y.
    public byte[] PublicValue;

    // The private value X.
    public byte[] PrivateValue;
  }

  // Summary:
  // Working state of a message digest computation.
  internal sealed class DigestState {
    public DigestState () {}

    public byte[] Buffer;
    public byte[] Output;
    public byte[] Pad;
    public byte[] Residual;
    public uint LowWordCount;
    public int BufferLength;
    public ulong BitCount;
    public ulong BitCountHigh;
    public ulong[] State64;
    public ulong[] Schedule64;
    public byte[] Padding;

    public uint[] Schedule32;
    public int Round;

    public bool NeedsPadding = true;

    public int CurrentIndex = -1;
  }

  // Summary:
  // Base class for hash algorithms.
  internal abstract class DigestBase : IBlockCodec, System.IDisposable {
    public const string Md5Name = "MD5";
    public const string Sha1Name = "SHA1";
    public const string Sha256Name = "SHA256";
    public const string Sha224Name = "SHA224";
    public const string Sha384Name = "SHA384";
    public const string Sha512Name = "SHA512";

    public abstract void Reset();
    protected abstract void HashCore(byte[] rgbData, int ibStart, int cbSize);

    // Summary:
    // When overridden in a derived class, returns the computed hash code.
    //
    // Returns:
    // The computed hash code.
    protected abstract byte[] HashFinal();

    public static DigestBase CreateSha1() { return CreateByName("SHA1"); }
    public static DigestBase CreateByName(string hashName) {
      if (!StringUtilities.IsNullOrEmpty(hashName)) {
        hashName = hashName.ToUpper();
        if (hashName.Equals("SHA1"))
          return new Sha1Digest3();
        else if (hashName.Equals("MD5"))
          return new Md5Digest2();
        else if (hashName.Equals("SHA-256") || hashName.Equals("SHA256"))
          return new Sha256Digest2();
        else if (hashName.Equals("SHA-384") || hashName.Equals("SHA384"))
          return new Sha384Digest2();
        else if (hashName.Equals("SHA-512") || hashName.Equals("SHA512"))
          return new Sha512Digest();
      }

      throw new CipherException("Hash algorithm " + hashName + " is not supported.");
    }
    public virtual bool GetIsReusable () { return true; }
    public virtual bool GetIsMultiBlock () { return true; }

    public virtual int GetInputBlockSize() { return 0; }
    public virtual int GetOutputBlockSize() { return 0; }
    public virtual int GetHashSize() { return HashSizeBits; }
    public virtual byte[] GetHashValue() { return HashBytes; }

    public virtual bool IsReusable { get { return this.GetIsReusable(); } }
    public virtual bool CanTransformMultipleBlocks { get { return this.GetIsMultiBlock(); } }
    public virtual int InputBlockSize { get { return GetInputBlockSize(); } }
    public virtual int OutputBlockSize { get { return GetOutputBlockSize(); } }
    public virtual int HashSize { get { return GetHashSize(); } }
    public virtual byte[] HashValue { get { return GetHashValue(); } }

    // Summary:
    // Hashes the provided data and copies it unchanged to the output.
    public virtual int Transform(byte[] rgbData, int ibStart, int cbSize, byte[] rgbOutput, int ibDest) {
      this.HashCore(rgbData, ibStart, cbSize);
      ArrayUtil.Copy(rgbData, ibStart, rgbOutput, ibDest, cbSize);
      return cbSize;
    }
    // Summary:
    // Hashes the final block, stores the hash code and returns a copy of the block.
    public virtual byte[] ProcessBlock(byte[] rgbData, int ibStart, int cbSize) {
        this.HashCore(rgbData, ibStart, cbSize);
        HashBytes = this.HashFinal();
        byte[] rgb = new byte[cbSize];
        ArrayUtil.Copy(rgbData, ibStart, rgb, 0, cbSize);
        return rgb;
    }

    // Summary:
    // Computes the hash code of a byte array.
    //
    // Parameters:
    // rgbData:
    // The data to be processed.
    //
    // Returns:
    // The hash code of rgbData.
    public byte[] ComputeHash( byte[] rgbData ) { return ComputeHash(rgbData, 0, rgbData.Length); }
    // Summary:
    // Computes the hash code of a region of a byte array.
    //
    // Parameters:
    // rgbData:
    // A byte array containing the subsection to be processed.
    //
    // ibStart:
    // An integer containing the offset to begin processing of rgbData
    // at.
    //
    // cbSize:
    // An integer containing the length of the subsection of rgbData to
    // process.
    //
    // Returns:
    // The hash code of rgbData.
    public byte[] ComputeHash(byte[] rgbData, int ibStart, int cbSize) {
      Reset();
      this.HashCore(rgbData, ibStart, cbSize);
      HashBytes = this.HashFinal();
      // A copy is returned, so callers cannot change the stored HashBytes.
      return (byte[]) HashBytes.Clone();
    }

    // Summary:
    // Computes the hash code of a binary stream.
    //
    // Parameters:
    // rgbData:
    // The stream to process.
    //
    // Returns:
    // The hash code of the stream.
    public byte[] ComputeHash(ByteStream2 rgbData) {
      Reset();

      // Streams are read in 32 KB chunks until a read returns zero or less.
      byte[] rgb = new byte[32768];
      int cb = 0;

      while ((cb = rgbData.Read(rgb, 0, rgb.Length)) > 0) {
        this.HashCore(rgb, 0, cb);
      }
      HashBytes = this.HashFinal();
      return (byte[]) HashBytes.Clone();
    }

    public void Dispose() {
      this.ReleaseResources(false);
    }
    public void Close() { Dispose(); }

    ~DigestBase() {
      this.ReleaseResources(true);
    }

    protected virtual void ReleaseResources(bool disposing) {
      this.disposed = true;
    }

    protected byte[] HashBytes = new byte[0];

    protected DigestBase() {}
    private bool disposed;
    protected int HashSizeBits;
    protected int BlockSizeBits;
  }

  // Summary:
  // Base class for HMAC algorithms.
  internal abstract class HmacBase : KeyedHashBase {
    private const byte InnerPadByte = 0x36;
    private const byte OuterPadByte = 0x5C;
    private bool hashing;
    private DigestBase innerHash;
    private DigestBase outerHash;
    private string hashName;
    private byte[] innerPad;
    private byte[] outerPad;
    private byte[] buffer;
    private int bufferLength;

    public static DigestBase CreateDefaultHmac() {
      return CreateHmacByName("HMACSHA1");
    }
    public static DigestBase CreateHmacByName(string name) {
      if (StringUtilities.EqualsIgnoreCase(name, "HMACSHA1"))
    return new HmacSha12();
      else if (StringUtilities.EqualsIgnoreCase(name, "HMACMD5"))
    return new HmacMd5();
      else if (StringUtilities.EqualsIgnoreCase(name, "HMACSHA224"))
    return new HmacSha2242();
      else if (StringUtilities.EqualsIgnoreCase(name, "HMACSHA256"))
    return new HmacSha2562();
      else if (StringUtilities.EqualsIgnoreCase(name, "HMACSHA384"))
    return new HmacSha3842();
      else if (StringUtilities.EqualsIgnoreCase(name, "HMACSHA512"))
    return new HmacSha5122();
      else if (StringUtilities.EqualsIgnoreCase(name, "HMACRIPEMD160"))
    return new HmacRipemd1602();

      throw new CipherException("Keyed hash algorithm " + name + " is not supported.");
    }

    // Summary:
    // Initializes a new instance of the HmacBase class.
    protected HmacBase(string name) : this(name, null) {}
    //
    // Summary:
    // Initializes a new instance of the HmacBase class
    // using the specified hash name and secret key.
    protected HmacBase(string name, byte[] key) {
      this.CreateByName(name);
      InitializeAlgorithm(name);
      SetKey(key);
    }
    public void CreateByName(string name) {
      // The HMAC pad length has to equal the block size of the underlying hash: 64 bytes for
      // SHA-1, SHA-224, SHA-256, MD5 and RIPEMD-160, and 128 bytes for SHA-384 and SHA-512.
      if (StringUtilities.EqualsIgnoreCase(name, "SHA1")) { blockSize = 64; }
      else if (StringUtilities.EqualsIgnoreCase(name, "SHA224")) { blockSize = 64; }
      else if (StringUtilities.EqualsIgnoreCase(name, "SHA256")) { blockSize = 64; }
      else if (StringUtilities.EqualsIgnoreCase(name, "SHA384")) { blockSize = 128; }
      else if (StringUtilities.EqualsIgnoreCase(name, "SHA512")) { blockSize = 128; }
      else if (StringUtilities.EqualsIgnoreCase(name, "MD5")) { blockSize = 64; }
      else if (StringUtilities.EqualsIgnoreCase(name, "RIPEMD160")) { blockSize = 64; }
      else { throw new CipherException("Keyed hash algorithm " + name + " is not supported."); }

      innerPad = new byte[blockSize];
      outerPad = new byte[blockSize];
    }
    //
    // Summary:
    // Gets the name of the underlying hash algorithm.
    public string GetAlgorithmName() { return hashName; }
    //
    // Summary:
    // Sets the underlying hash algorithm and creates its inner and outer instances.
    public void InitializeAlgorithm(string name) {
      hashName = name;
      innerHash = CreateHash(hashName);
      outerHash = CreateHash(hashName);
      hashing = false;
      HashSizeBits = CryptoHelper.GetHashSizeBits(outerHash);
      HashBytes = new byte[HashSizeBits / 8];
    }
    protected virtual DigestBase CreateHash(string name) { return CryptoHelper.CreateHashAlgorithm(name); }
    //
    // Summary:
    // Sets the secret key.
    //
    // Exceptions:
    // CipherException:
    // The secret key cannot be set after work has already started on the hash.
    public override void SetKey(byte[] rgbKey) {
      // The pads come from the key, so changing the key partway through a hash would mix two keys
      // in one result.
      if (hashing)
        throw new CipherException("Cannot set key once hashing has begun.");

      if (rgbKey == null) {
        KeyBytes = new byte[0];
      }
      else if (rgbKey.Length > blockSize) {
        // Keys longer than the block size are first hashed down, as HMAC requires; shorter keys
        // are zero-padded up to the block size below.
        KeyBytes = innerHash.ComputeHash ( rgbKey );
      }
      else {
        KeyBytes = (byte[]) rgbKey.Clone();
      }

      // Both pads are zeroed first, so bytes left over from a longer earlier key cannot remain
      // past the new key's length.
      for (int n = 0; n < blockSize; n++) {
        innerPad[n] = outerPad[n] = 0;
      }

      ArrayUtil.Copy(KeyBytes, 0, innerPad, 0, KeyBytes.Length);

      ArrayUtil.Copy(KeyBytes, 0, outerPad, 0, KeyBytes.Length);
      for (int n = 0; n < blockSize; n++) {
        innerPad[n] ^= InnerPadByte;
        outerPad[n] ^= OuterPadByte;
      }
    }
    //
    // Summary:
    // Gets or sets the name of the underlying hash algorithm.
    public string AlgorithmName {
      get { return this.GetAlgorithmName(); }
      set { InitializeAlgorithm(value); }
    }

    protected override void ReleaseResources(bool disposing) {
      base.ReleaseResources(disposing);
    }

    public override void Reset() {
      hashing = false;
      bufferLength = 0;
      innerHash.Reset();
      outerHash.Reset();
    }

    protected override void HashCore ( byte[] data, int offset, int count ) {
        // Initialize computation on first block...
        if (!hashing) {
            innerHash.Reset();
            // The inner hash takes the inner pad as its first full block before any message data.
            innerHash.Transform(innerPad, 0, blockSize, innerPad, 0);
            buffer = new byte[blockSize];
            hashing = true;
        }
        int done = 0;
        while (done < count) {
            // Data is collected into whole blocks and only full blocks go to the inner hash; any
            // remainder waits for HashFinal.
            int chunk = System.Math.Min(buffer.Length - bufferLength, count - done);
            ArrayUtil.Copy(data, offset + done, buffer, bufferLength, chunk);
            bufferLength += chunk;
            done += chunk;

            if (bufferLength == buffer.Length) {
                innerHash.Transform(buffer, 0, buffer.Length, buffer, 0);
                bufferLength = 0;
            }
        }
    }

    // Summary:
    // Computes the HMAC value.
    //
    // Returns:
    // The HMAC value.
    protected override byte[] HashFinal() {
      // The last partial block finishes the inner digest, then the outer hash works over the outer
      // pad followed by the inner result.
      innerHash.ProcessBlock(buffer, 0, bufferLength);
      bufferLength = 0;
      hashing = false;
      byte[] innerResult = CryptoHelper.GetHash(innerHash);
      outerHash.Reset();
      outerHash.Transform(outerPad, 0, blockSize, outerPad, 0);
      outerHash.ProcessBlock(innerResult, 0, innerResult.Length);
      // Only HashSizeBits/8 bytes are copied, which sets the length of the returned value.
      ArrayUtil.Copy(CryptoHelper.GetHash(outerHash), 0, HashBytes, 0, HashSizeBits/8);
      return HashBytes;
    }

    // Block size of the underlying hash, in bytes.
    private int blockSize = 64;
  }

    // Summary:
    // HMAC using the MD5 algorithm as the underlying hash function.
    internal sealed class HmacMd5 : HmacBase {
      public HmacMd5() : this((byte[])null) {}
      public HmacMd5(byte[] key) : base("MD5", key) {}
    }

  // Summary:
  // HMAC using the RIPEMD160 algorithm as the underlying hash function.
  internal sealed class HmacRipemd1602 : HmacBase {
    public HmacRipemd1602() : this((byte[])null) {}
    public HmacRipemd1602(byte[] key) : base("RIPEMD160", key) {}
  }

    // Summary:
    // HMAC using the SHA1 algorithm as the underlying hash function.
    internal sealed class HmacSha12 : HmacBase {
      public HmacSha12() : this((byte[])null) {}
      public HmacSha12(byte[] key) : base("SHA1", key) {}
    }

    // Summary:
    // HMAC using the SHA224 algorithm as the underlying hash function.
    internal sealed class HmacSha2242 : HmacBase {
      public HmacSha2242() : this((byte[])null) {}
      public HmacSha2242(byte[] key) : base("SHA224", key) {}
    }

      // Summary:
      // HMAC using the SHA256 algorithm as the underlying hash function.
      internal sealed class HmacSha2562 : HmacBase {
        public HmacSha2562() : this((byte[])null) {}
        public HmacSha2562(byte[] key) : base("SHA256", key) {}
      }

      // Summary:
      // HMAC using the SHA384 algorithm as the underlying hash function.
      internal sealed class HmacSha3842 : HmacBase {
        public HmacSha3842() : this((byte[])null) {}
        public HmacSha3842(byte[] key) : base("SHA384", key) {}
      }

    // Summary:
    // HMAC using the SHA512 algorithm as the underlying hash function.
    internal sealed class HmacSha5122 : HmacBase {
      public HmacSha5122() : this((byte[])null) {}
      public HmacSha5122(byte[] key) : base("SHA512", key) {}
    }

  // Summary:
  // The IDEA block cipher: 128-bit key, 64-bit block.
  internal class IdeaCipher : SymmetricCipherBase {
    public IdeaCipher() : base() {
      legalKeySizes = new KeySizeRange[]{ new KeySizeRange( 128, 128, 0 ) };
      legalBlockSizes = new KeySizeRange[]{ new KeySizeRange( 64, 64, 0 ) };
      blockSize = 64;
      feedbackSize = 64;
      keySize = 128;
      cipherMode = ReportKind.Summary;
      paddingMode = ResultState.Pending;
    }

    public override IBlockCodec CreateDecryptor(byte[] rgbKey, byte[] rgbIV) {
      return new IdeaDecryptor2(rgbKey, rgbIV, cipherMode, paddingMode);
    }
    public override IBlockCodec CreateEncryptor(byte[] rgbKey, byte[] rgbIV) {
      return new IdeaEncryptor2(rgbKey, rgbIV, cipherMode, paddingMode);
    }
    //
    // Summary:
    // Generates a random key.
    public override void GenerateKey() {
      this.SetKey(CryptoHelper.GenerateRandomBytes(keySize / 8));
    }
    //
    // Summary:
    // Generates a random IV.
    public override void GenerateIV() { SetIV(CryptoHelper.GenerateRandomBytes(feedbackSize / 8)); }
    public override void SetKey(byte[] rgb) { base.SetKey(rgb); }
  }

  // Summary:
  // IDEA encryption transform.
  internal sealed class IdeaEncryptor2 : StreamTransformBase {
    // The round keys.
    private ushort[] roundKeys = new ushort[52];

    internal IdeaEncryptor2(byte[] rgbKey, byte[] rgbIV, ReportKind jce, ResultState pmode )
     : base(rgbIV, 8, 8, jce, pmode) {

      // Set up the round keys
      IdeaCore.ExpandKey(rgbKey, roundKeys);

      ReuseAllowed = true;
      MultiBlockAllowed = true;
    }

    protected override void ProcessKeystream() {
      IdeaCore.ProcessBlock(WorkBlock, roundKeys);
    }
  }

  // Summary:
  // IDEA decryption transform.
  internal sealed class IdeaDecryptor2 : BlockTransformBase {
    // The round keys.
    private ushort[] roundKeys = new ushort[52];

    internal IdeaDecryptor2(byte[] rgbKey, byte[] rgbIV, ReportKind jce, ResultState pmode )
     : base(rgbIV, 8, 8, jce, pmode) {
      // For the modes selected here, decryption runs the block cipher forward with the encryption
      // schedule, as feedback modes do.
      if (Mode == ReportKind.Errors || Mode == ReportKind.Totals) {
        IdeaCore.ExpandKey(rgbKey, roundKeys);
      } else {
        IdeaCore.ExpandDecryptKey(rgbKey, roundKeys);
      }
      ReuseAllowed = true;
      MultiBlockAllowed = true;
    }

    protected override void ProcessBlockCipher() {
      IdeaCore.ProcessBlock(WorkBlock, roundKeys);
    }
  }

  // Summary:
  // IDEA key schedule and round function.
  internal sealed class IdeaCore : IdeaCipher {
    private static ushort ReadWord (byte[] rgbBytes, int start)
    {
      // Words are read big-endian: the first byte is the high byte.
      return (ushort)((ushort)(rgbBytes[start] << 8) & 0xFF00 | rgbBytes[start + 1] & 0xFF);
    }
    private static void WriteWord(ushort n, byte[] rgbBytes, int Start)
    {
      rgbBytes[Start] = (byte)(n >> 8);
      rgbBytes[Start + 1] = (byte)n;
    }

    // Summary:
    // Expands the key into the encryption round keys.
    internal static void ExpandKey(byte[] rgbKey, ushort[] pKS) {
      for (int i = 0; i < pKS.Length; i++) {
        // The first eight words come straight from the 128-bit key. Each later word is a 25-bit
        // left rotation across the previous eight words, taken from two earlier words chosen by
        // the word's position.
        if (i < rgbKey.Length / 2) {
          pKS[i] = ReadWord(rgbKey, i * 2 /* bytes per word */);
        } else {
          uint prefix = (uint)(pKS[((i + 1) % 8 != 0 ? i - 7 : i - 15) /* (i + 1) mod 8 */ ] & 0xffff);
          uint suffix = (uint)(pKS[((i + 2) % 8 < 2 ? i - 14 : i - 6)] & 0xffff);
          pKS[i] = (ushort)((prefix << 9 | suffix >> 7) & 0xffff);
        }
      }
    }

    // Summary:
    // Expands the key into the decryption round keys.
    internal static void ExpandDecryptKey(byte[] rgbKey, ushort[] pKS) {
      ushort[] newKeys = new ushort[52];

      // Generate a set of encryption keys
      ExpandKey(rgbKey, newKeys);

      // Convert key schedule to decryption key schedule
      int k1 = 0;
      // The decryption schedule reverses the encryption rounds, using multiplicative inverses for
      // multiplied keys and additive negations for added keys.
      pKS[48] = Invert(newKeys[k1++]);
      pKS[49] = (ushort)(-newKeys[k1++] & 0xffff);
      pKS[50] = (ushort)(-newKeys[k1++] & 0xffff);
      pKS[51] = Invert(newKeys[k1++]);
      for (int round = 7 * 6; round >= 0; round -= 6) {
        pKS[round + 4] = newKeys[k1++];
        pKS[round + 5] = newKeys[k1++];
        pKS[round] = Invert(newKeys[k1++]);
        // In the middle rounds the two additive keys change places, because each round swaps x2
        // and x3; the first and last rounds do not swap, so their order stays.
        if (round > 0) {
          pKS[round + 2] = (ushort)(-newKeys[k1++] & 0xffff);
          pKS[round + 1] = (ushort)(-newKeys[k1++] & 0xffff);
        } else {
          pKS[1] = (ushort)(-newKeys[k1++] & 0xffff);
          pKS[2] = (ushort)(-newKeys[k1++] & 0xffff);
        }
        pKS[round + 3] = Invert(newKeys[k1++]);
      }
    }

    // Summary:
    // Transforms one 64-bit block in place with the given round keys.
    internal static void ProcessBlock(byte[] rgbBytes, ushort[] pKS) {
      int start = 0;
      ushort x1 = ReadWord(rgbBytes, start);
      start += 2;

      ushort x2 = ReadWord(rgbBytes, start);
      start += 2;

      ushort x3 = ReadWord(rgbBytes, start);
      start += 2;

      ushort x4 = ReadWord(rgbBytes, start);

      int round = 0;

      ushort t;
      // The loop runs eight full rounds of six subkeys, and the output transform then uses subkeys
      // 48 to 51.
      for (int simLoopUnroll = 8; simLoopUnroll > 0; simLoopUnroll--) {
    x1 = Multiply(x1, pKS[round++]);
        x2 = (ushort)(x2 + pKS[round++] & 0xffff);
        x3 = (ushort)(x3 + pKS[round++] & 0xffff);
        x4 = Multiply(x4, pKS[round++]);

    t = (ushort)(x1 ^ x3);
    t = Multiply(t, pKS[round++]);
    ushort u = (ushort)(t + (x2 ^ x4) & 0xffff);
    u = Multiply(u, pKS[round++]);
    t = (ushort)(u + t & 0xffff);
    x1 ^= u;
    x4 ^= t;
    t ^= x2;
    x2 = (ushort)(x3 ^ u);
    x3 = t;
      }

      x1 = Multiply(x1, pKS[round++]);
      WriteWord(x1, rgbBytes, 0);
      // The output transform undoes the last round's swap by writing x3 before x2.
      WriteWord((ushort)(x3 + pKS[round++] & 0xffff), rgbBytes, 2);
      WriteWord((ushort)(x2 + pKS[round++] & 0xffff), rgbBytes, 4);
      x4 = Multiply(x4, pKS[round]);
      WriteWord(x4, rgbBytes, 6);
    }

    // Summary:
    // Multiplication modulo 2^16 + 1.
    private static ushort Multiply(ushort x, ushort y) {
      // Multiplication modulo 65537, where a zero word stands for 65536. Each operand is shifted
      // down by one so that 0 maps to 65535, and the high half of the product is then subtracted
      // from the low half, with a borrow correction, to reduce it.
      x = (ushort)((x & 0xffff) - 1 & 0xffff);
      y = (ushort)((y & 0xffff) - 1 & 0xffff);
      int u = (x & 0xffff) * (y & 0xffff) + (x & 0xffff) + (y & 0xffff) + 1;
      x = (ushort)(u & 0xffff);
      y = (ushort)(u >>> 16 & 0xffff);
      int r = (x & 0xffff) - (y & 0xffff) + ((x & 0xffff) > (y & 0xffff) ? 0 : 1);
      x = (ushort)(r & 0xffff);
      return x;
    }

    // Summary:
    // Multiplicative inverse modulo 2^16 + 1.
    private static ushort Invert(ushort x) {
      int n1 = 0x10001;
      int x2 = x & 0xffff;
      int t0 = 0;
      int t1 = 1;
      // 0 and 1 are their own inverses here, because 0 stands for 65536, which is -1 modulo 65537.
      if (x2 <= 1) {
        return x;
      }

      // Extended Euclid on 65537 and x; a negative coefficient is moved into range by adding
      // 65537.
      while (true) {
        int q, y;
        y = n1 % x2;
        q = (int)(n1 / x2);
        if (y == 0)
          return (ushort)((t1 < 0 ? t1 + 0x10001 : t1) & 0xffff);
        n1 = x2;
        x2 = y;
        int j = t1;
        t1 = t0 - q * t1;
        t0 = j;
      }
    }
  }

    // Summary:
    // ISAAC-style pseudo-random number generator.
    internal class PseudoRandomGenerator
    {
        protected const int LogStateSize = 8;
        protected const int StateSize = 256;

        public PseudoRandomGenerator ()
        {
          memory = new int[StateSize];
          results = new int[StateSize];
          Initialize(false);
        }
        public PseudoRandomGenerator(int[] seed)
        {
          memory = new int[StateSize];
          results = new int[StateSize];
          // At most 256 seed words are used; a shorter seed leaves the remaining results zero.
          ArrayUtil.Copy(seed, 0, results, 0, results.Length < seed.Length ? results.Length : seed.Length);
          Initialize(true);
        }

        // Returns the next value, generating a new block of results when the current one is used up.
        public int NextValue()
        {
            // Results are handed out from the end of the block backwards, and a new block is
            // generated once index passes zero.
            if (index-- == 0)
            {
                Generate();
                index = StateSize - 1;
            }
            return results[index];
        }

        // Mixes the given words into the internal state and generates a new block of results.
        public void MixSeed(int[] seed)
        {
            for (int i = 0; i < seed.Length; i++)
            {
                // Seeds longer than 256 words wrap around and are XORed again into the same state
                // words.
                memory[i % StateSize] ^= seed[i];
            }
            Generate();
            index = StateSize - 1;
        }

        // Sets up the internal state, from the seed held in the results when useSeed is true.
        private void Initialize(bool useSeed)
        {
            int a, b, c, d, e, f, g, h;
            // All eight mixing words start from the same constant and are stirred four times
            // before any seed is added.
            a = b = c = d = e = f = g = h = -1640531527;
            for (int i = 0; i < 4; i++)
            {
                Mix(ref a, ref b, ref c, ref d, ref e, ref f, ref g, ref h);
            }

            if (useSeed)
            {
                // The first pass adds the seed, the second the memory filled by the first pass.
                for (int pass = 0; pass < 2; pass++)
                {
                    int[] source = pass == 0 ? results : memory;
                    for (int i = 0; i < StateSize; i += 8)
                    {
                        a += source[i];
                        b += source[i + 1];
                        c += source[i + 2];
                        d += source[i + 3];
                        e += source[i + 4];
                        f += source[i + 5];
                        g += source[i + 6];
                        h += source[i + 7];
                        Mix(ref a, ref b, ref c, ref d, ref e, ref f, ref g, ref h);
                        Store(i, a, b, c, d, e, f, g, h);
                    }
                }
            }
            else
            {
                for (int i = 0; i < StateSize; i += 8)
                {
                    Mix(ref a, ref b, ref c, ref d, ref e, ref f, ref g, ref h);
                    Store(i, a, b, c, d, e, f, g, h);
                }
            }
            Generate();
            // index is 256, so the first NextValue returns results[255] from the block just
            // generated.
            index = StateSize;
        }

        private static void Mix(ref int a, ref int b, ref int c, ref int d, ref int e, ref int f, ref int g, ref int h)
        {
            a ^= b << 11; d += a; b += c;
            b ^= c >> 2; e += b; c += d;
            c ^= d << 8; f += c; d += e;
            d ^= e >> 16; g += d; e += f;
            e ^= f << 10; h += e; f += g;
            f ^= g >> 4; a += f; g += h;
            g ^= h << 8; b += g; h += a;
            h ^= a >> 9; c += h; a += b;
        }

        private void Store(int offset, int a, int b, int c, int d, int e, int f, int g, int h)
        {
            memory[offset] = a;
            memory[offset + 1] = b;
            memory[offset + 2] = c;
            memory[offset + 3] = d;
            memory[offset + 4] = e;
            memory[offset + 5] = f;
            memory[offset + 6] = g;
            memory[offset + 7] = h;
        }

        // Produces a new block of results from the internal state.
        private void Generate()
        {
            // mask 1020 is 255*4, so (x & mask) >> 2 picks a state index from 0 to 255 using bits
            // 2 to 9 of x.
            const int mask = 1020;
            counter++;
            lastResult += counter;
            for (int i = 0; i < StateSize; i++)
            {
                int x = memory[i];
                switch (i & 3)
                {
                    case 0: accumulator ^= accumulator << 13; break;
                    case 1: accumulator ^= accumulator >>> 6; break;
                    case 2: accumulator ^= accumulator << 2; break;
                    default: accumulator ^= accumulator >>> 16; break;
                }
                // Each step adds the word half the state away, after shifting the accumulator by
                // an amount that cycles through four steps.
                accumulator += memory[(i + StateSize / 2) % StateSize];
                int y = memory[(x & mask) >> 2] + accumulator + lastResult;
                memory[i] = y;
                lastResult = memory[(y & mask) >> 2] + x;
                results[i] = lastResult;
            }
        }

        private int index;
        private int[] results;
        private int[] memory;
        private int accumulator;
        private int lastResult;
        private int counter;
    }

  // Summary:
  // Byte stream drawn from the pseudo-random generator.
  internal sealed class RandomKeyStream : PseudoRandomGenerator {
    private int leftover;
    private byte[] block = new byte[4];

    public RandomKeyStream() {}
    public RandomKeyStream(int[] seed) : base(seed) {}

    // Fills the array with generated bytes, first using the bytes left over from the previous call.
    public void TransformBytes(ref byte[] data) {
      if (data == null || data.Length == 0) {
        return;
      }
      int offset = 0;
      if (leftover > 0) {
        // Leftover bytes from the last word are used first, so consecutive calls produce one
        // unbroken byte stream.
        int count = Math.Min(data.Length, 4 - leftover);
        ArrayUtil.Copy(block, leftover, data, 0, count);
        leftover += count;
        offset += count;
      }
      while (offset < data.Length) {
        WriteInt32(NextValue(), block, 0);
        int count = Math.Min(data.Length - offset, 4);
        ArrayUtil.Copy(block, 0, data, offset, count);
        offset += count;
        leftover += count;
      }
      // Only the position inside the current four-byte word is kept between calls.
      leftover %= 4;
    }

    // Mixes the bytes, read as big-endian words, into the generator state.
    public void ReseedFromBytes(byte[] data) {
      if (data == null || data.Length == 0) {
        return;
      }
      // The input is zero-padded to a multiple of four bytes, for example 5 bytes become 8, and
      // then read as big-endian words.
      byte[] padded = new byte[(data.Length + 3) / 4 * 4];
      ArrayUtil.Copy(data, 0, padded, 0, data.Length);
      int[] words = new int[padded.Length / 4];
      for (int i = 0; i < words.Length; i++) {
        words[i] = ReadInt32(padded, i * 4);
      }
      MixSeed(words);
    }

    private static void WriteInt32(int value, byte[] buffer, int offset) {
      buffer[offset] = (byte)(value >> 24);
      buffer[offset + 1] = (byte)(value >> 16);
      buffer[offset + 2] = (byte)(value >> 8);
      buffer[offset + 3] = (byte)value;
    }

    private static int ReadInt32(byte[] buffer, int offset) {
      return buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3];
    }
  }

  // Summary:
  // Base class for keyed hash algorithms.
  internal abstract class KeyedHashBase : DigestBase {
    public static DigestBase CreateDefaultKeyed() { return CreateKeyedByName("KeyedHashAlgorithm"); }

    // Summary:
    // Retrieves a keyed hash implementation by its algorithm name.
    //
    // Exceptions:
    // CipherException:
    // The specified keyed hash algorithm is not available.
    public static DigestBase CreateKeyedByName(string algName) {
      throw new CipherException("Keyed hash algorithm " + algName + " is not supported.");
    }
    // Summary:
    // Gets or sets a copy of the key used by the keyed hash algorithm.
    public virtual byte[] GetKey() { return (byte[]) KeyBytes.Clone(); }
    public virtual void SetKey(byte[] rgbKey) { this.KeyBytes = (byte[]) rgbKey.Clone(); }
    public virtual byte[] Capacity { get { return GetKey(); } set { SetKey(value); } }
    protected override void ReleaseResources(bool disposing) {
      base.ReleaseResources(disposing);
    }

    protected byte[] KeyBytes = new byte[0];

    protected KeyedHashBase() {}
  }

  // Summary:
  // A range of legal key or block sizes.
  internal sealed class KeySizeRange {
    public KeySizeRange(int minSize, int maxSize, int skipSize) {
      this.minSize = minSize;
      this.maxSize = maxSize;
      this.skipSize = skipSize;
    }

    public int GetMaxSize() {
      return maxSize;
    }
    public int GetMinSize() {
      return minSize;
    }
    public int GetSkipSize() {
      return skipSize;
    }

    // Summary:
    // Gets the maximum size.
    public int MaxSize {
      get {
        return GetMaxSize();
      }
    }
    // Summary:
    // Gets the minimum size.
    public int MinSize {
      get {
        return GetMinSize();
      }
    }
    // Summary:
    // Gets the step between legal sizes.
    public int SkipSize {
      get {
        return this.GetSkipSize();
      }
    }

    private int minSize;
    private int maxSize;
    private int skipSize;
  }
}
