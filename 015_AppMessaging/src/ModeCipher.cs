/*
 * Provides a cipher with a 256-bit key and a 512-bit (64-byte) block. Its encryptors and
 * decryptors wrap a BlockEngine set up from the key, the IV and a counter. The mode and padding it
 * stores, CBC and None, are passed to the transforms. Each transform sets bypassMode, so Transform
 * and Process hand the whole input to one engine call. The counter is copied into each transform
 * when it is created.
 */
namespace App.Messaging
{
internal sealed class ModeCipher : CipherAlgorithmBase
{
public ModeCipher() {
legalKeySizes = new KeySizes[]{new KeySizes(256, 256, 0)};
legalBlockSizes = new KeySizes[]{new KeySizes(512, 512, 0)};
blockSize = 512;
feedbackSize = 512;
keySize = 256;
mode = CipherMode2.CBC;
padding = CacheLevel.None;
}

public void SetCounter(long value) {
counter = value;
}

/// <summary>
/// Returns the counter set by SetCounter.
/// </summary>
public long GetLegalKeySizes() {
return counter;
}

public override byte[] IV {
get {
return GetIV();
}
set {
this.SetIV(value);
}
}

public override void SetIV(byte[] ivBytes) {
// The IV is cloned, so later changes to the caller's array do not reach it; a null IV throws.
iv = (byte[]) ivBytes.Clone();
}

public override byte[] GetIV() {
return iv;
}

public override void GenerateKey() {
SetKey(CryptographyHelper.GenerateRandomBytes(keySize / 8));
}

public override void GenerateIV() {
// blockSize is 512, so this makes a 64-byte IV.
this.SetIV(CryptographyHelper.GenerateRandomBytes(blockSize / 8));
}

public override IStreamCodec CreateDecryptor(byte[] rgbKey, byte[] rgbIV) {
return new DecryptionTransform(rgbKey, rgbIV, mode, padding, counter);
}

public override IStreamCodec CreateEncryptor(byte[] rgbKey, byte[] rgbIV) {
return new EncryptionTransform(rgbKey, rgbIV, mode, padding, counter);
}

private long counter= 0;
}

internal sealed class EncryptionTransform : EncryptModeBase
{
internal EncryptionTransform(byte[] rgbKey, byte[] rgbIV, CipherMode2 mode, CacheLevel padding, long counter) : base(rgbIV, 64, 64, mode, padding, 64) {
engine.Init(rgbKey, rgbIV, counter);
bypassMode = true;
reusable = true;
multiBlock = true;
}

protected override void EncryptBlock() {
// Nothing is taken back from the call; TransformWholeBlock copies out whatever BlockEngine leaves
// in workBlock.
engine.EncryptBlock(workBlock);
}

private BlockEngine engine= new BlockEngine();
}

internal sealed class DecryptionTransform : DecryptModeBase
{
internal DecryptionTransform(byte[] rgbKey, byte[] rgbIV, CipherMode2 mode, CacheLevel padding, long counter) : base(rgbIV, 64, 64, mode, padding, 64) {
// The engine is set up before bypassMode is switched on. The 64-byte sizes given to the base apply
// only outside bypass mode.
engine.Init(rgbKey, rgbIV, counter);
bypassMode = true;
reusable = true;
multiBlock = true;
}

protected override void DecryptBlock() {
engine.DecryptBlock(workBlock);
}

private BlockEngine engine= new BlockEngine();
}
}
