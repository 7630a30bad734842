/*
 * Provides an authenticated cipher with a 256-bit key and a 128-bit block. Its CreateEncryptor and
 * CreateDecryptor return wrappers around an AuthenticatedEngine. The cipher object holds a counter
 * and an authenticated flag, which are copied into each wrapper when it is created, so later
 * setter calls affect only wrappers made afterwards. In both wrappers Process goes straight to the
 * engine. Because bypassMode is set, the base class's Transform hands the whole span to a single
 * engine call instead of splitting it into blocks.
 */
namespace App.Messaging
{
using System;

internal sealed class AeadCipher : AeadCipher2
{
public AeadCipher() {
legalBlockSizes = new KeySizes[]{new KeySizes(128, 128, 0)};
legalKeySizes = new KeySizes[]{new KeySizes(256, 256, 0)};
validTagLengths = new KeySizes[]{new KeySizes(128, 128, 64)};
keySize = 256;
blockSize = 128;
feedbackSize = 128;
authenticated = false;
// SetTagLength(128) is checked against validTagLengths, which lists 128; a rejection here would
// be swallowed and the tag length would keep whatever default the base class holds.
try {
((AeadCipher2)this).SetTagLength(128);
}
catch(CryptoException) {
}
}

/// <summary>
/// TrySetTag checks the IV with this: only 64- and 96-bit IVs pass.
/// </summary>
protected override bool IsValidTagBits(int tagBits) {
if (tagBits == 64 || tagBits == 96) {
return true;
}
return false;
}

public override void GenerateKey() {
// keySize is 256 after construction, so this draws 32 random bytes.
SetKey(CryptographyHelper.GenerateRandomBytes(keySize / 8));
}

public override void GenerateIV() {
// Always twelve random bytes (96 bits), independent of blockSize.
this.SetIV(CryptographyHelper.GenerateRandomBytes(12));
}

public void SetCounter(long value) {
counter = value;
}

public long GetCounter() {
return counter;
}

public void SetAuthenticated(bool value) {
authenticated = value;
}

public bool IsAuthenticated() {
return authenticated;
}

public override IBufferedCodec CreateEncryptor(byte[] rgbKey, byte[] rgbIV, byte[] associatedData) {
// The tag length is read at this call, so a later SetTagLength does not reach the returned
// encryptor.
return new AeadEncryptor(rgbKey, rgbIV, associatedData, GetTagLength(), counter, authenticated);
}

public override IBufferedCodec CreateDecryptor(byte[] rgbKey, byte[] rgbIV, byte[] associatedData, byte[] tag) {
return new AeadDecryptor(rgbKey, rgbIV, associatedData, tag, counter, authenticated);
}

private long counter= 0;

private bool authenticated;

internal sealed class AeadEncryptor : EncryptModeBase,IBufferedCodec,IStreamCodec,System.IDisposable
{
/// <summary>
/// The CBC mode, None padding and 16-byte sizes given to the base matter only outside bypassMode,
/// which is switched on below. The base keeps its own clone of the IV, while the engine receives
/// rgbIV.
/// </summary>
internal AeadEncryptor(byte[] rgbKey, byte[] rgbIV, byte[] associatedData, int tagLength, long counter, bool authenticated) : base(rgbIV, 16, 16, CipherMode2.CBC, CacheLevel.None, 16) {
reusable = true;
multiBlock = true;
bypassMode = true;
// Init failures propagate, so a bad key or IV is reported when the encryptor is created.
engine.Init(rgbKey, rgbIV, associatedData, null, tagLength, counter, true);
engine.SetAuthenticated(authenticated);
}

public override void ProcessAad(byte[] input, byte[] associatedData, int count) {
engine.ProcessAad(input, associatedData, null, count);
}

protected override void EncryptBlock() {
workBlock = engine.EncryptBlock(workBlock);
}

public override byte[] Process(byte[] input, int offset, int count) {
return engine.Process(input, offset, count);
}

/// <summary>
/// The tag is produced by the engine, so the encryptor only hands it out, and SetBuffer throws.
/// </summary>
public byte[] GetBuffer() {
return engine.GetTag();
}

public void SetBuffer(byte[] buffer) {
throw new CodedException("Encrypt can not set tag.");
}

private AuthenticatedEngine engine= new AuthenticatedEngine();
}

internal sealed class AeadDecryptor : DecryptModeBase,IBufferedCodec,IStreamCodec,System.IDisposable
{
internal AeadDecryptor(byte[] rgbKey, byte[] rgbIV, byte[] associatedData, byte[] tag, long counter, bool authenticated) : base(rgbIV, 16, 16, CipherMode2.CBC, CacheLevel.None, 16) {
reusable = true;
multiBlock = true;
bypassMode = true;
// Unlike the encryptor, the received tag is passed in here and the final argument is false. A
// fixed 16 stands where the encryptor passes its tag length.
engine.Init(rgbKey, rgbIV, associatedData, tag, 16, counter, false);
engine.SetAuthenticated(authenticated);
}

public override void ProcessAad(byte[] input, byte[] associatedData, byte[] tag, int count) {
engine.ProcessAad(input, associatedData, tag, count);
}

protected override void DecryptBlock() {
workBlock = engine.DecryptBlock(workBlock);
}

public override byte[] Process(byte[] input, int offset, int count) {
return engine.Process(input, offset, count);
}

public byte[] GetBuffer() {
return engine.GetTag();
}

public void SetBuffer(byte[] buffer) {
// Replaces the tag given to CreateDecryptor by handing the new one to the engine.
engine.SetTag(buffer);
}

private AuthenticatedEngine engine= new AuthenticatedEngine();
}
}
}
