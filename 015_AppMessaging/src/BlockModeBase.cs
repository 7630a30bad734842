/*
 * Implements the shared block-cipher mode layer. BlockModeBase holds the block sizes, the chaining
 * IV, a work block and a two-block holding buffer, and Transform and TransformCore dispatch to a
 * mode routine chosen by cipherMode and feedbackSize. EncryptModeBase and DecryptModeBase build
 * every mode on one abstract EncryptBlock or DecryptBlock that works on workBlock, and their
 * Process methods add or strip padding around a one-shot call. Chaining state stays in iv between
 * calls, so successive Transform calls continue one stream. With bypassMode set, both entry points
 * skip modes and padding and pass the whole input to a single block call.
 */
namespace App.Messaging
{
using System;

internal abstract class BlockModeBase : IStreamCodec,System.IDisposable
{
protected BlockModeBase(byte[] initVector, int inputSize, int outputSize, CipherMode2 mode, CacheLevel padding, int feedback) {
inputBlockSize = inputSize;
outputBlockSize = outputSize;
feedbackSize = feedback;
cipherMode = mode;
paddingMode = padding;
// The IV is cloned because CBC, OFB and CFB write their final chaining state back into iv. A null
// IV stays null, which only ECB and the bypass path can run with.
iv = initVector != null?(byte[]) initVector.Clone():null;
workBlock = new byte[inputBlockSize];
// Two blocks, because BufferPartialBlocks holds back up to two blocks of input for ciphertext
// stealing.
ctsBuffer = new byte[inputBlockSize * 2];
bufferedCount = 0;
}

public virtual bool IsReusable() {
return reusable;
}

public virtual bool SupportsMultipleBlocks() {
return multiBlock;
}

public virtual int GetInputBlockSize() {
return inputBlockSize;
}

public virtual int GetOutputBlockSize() {
return outputBlockSize;
}

public virtual bool CanRead {
get {
return IsReusable();
}
}

public virtual bool CanTransformMultipleBlocks {
get {
return SupportsMultipleBlocks();
}
}

public virtual int BlockSize {
get {
return this.GetInputBlockSize();
}
}

public virtual int OutputBlockSize {
get {
return GetOutputBlockSize();
}
}

/// <summary>
/// Only sets the disposed flag; a second call returns at once and nothing is released here.
/// </summary>
protected virtual void DisposeResources(bool disposing) {
if (disposed) {
return;
}
disposed = true;
}

~BlockModeBase() {
DisposeResources(false);
}

public void Dispose() {
DisposeResources(true);
}

public int Transform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
// Both bounds checks use the caller's count, before it is rounded down to whole blocks below.
if (inputOffset + count > input.Length) {
throw new System.Exception("Input offset and length combination goes beyond bounds of array.");
}

if (outputOffset + count > output.Length) {
throw new System.Exception("Output offset and length combination goes beyond bounds of array.");
}

// In bypass mode the whole span goes through one TransformWholeBlock call, and every byte counts
// as processed.
if (bypassMode) {
TransformWholeBlock(input, inputOffset, count, output, outputOffset);
return count;
}

if (cipherMode != CipherMode2.OFB && cipherMode != CipherMode2.CFB) {
// Block modes keep only whole blocks. With 16-byte blocks a count of 40 becomes 32, and the last 8
// bytes are left for the caller. OFB and CFB take any length.
count = (count / inputBlockSize) * inputBlockSize;
}

return TransformCore(input, inputOffset, count, output, outputOffset);
}

/// <summary>
/// Dispatches on cipherMode, and for CFB and OFB on a feedbackSize of 8 to pick the byte-wise
/// variants. A mode not listed here transforms nothing yet still reports count.
/// </summary>
public int TransformCore(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
if (cipherMode == CipherMode2.ECB) {
EcbTransform(input, inputOffset, count, output, outputOffset);
}
else if (cipherMode == CipherMode2.CBC) {
CbcTransform(input, inputOffset, count, output, outputOffset);
}
else if (cipherMode == CipherMode2.CFB) {
if (feedbackSize == 8) {
Cfb8Transform(input, inputOffset, count, output, outputOffset);
} else {
CfbTransform(input, inputOffset, count, output, outputOffset);
}
}
else if (cipherMode == CipherMode2.OFB) {
if (feedbackSize == 8) {
Ofb8Transform(input, inputOffset, count, output, outputOffset);
} else {
OfbTransform(input, inputOffset, count, output, outputOffset);
}
}
else if (cipherMode == CipherMode2.CTS) {
// CTS does not write the held-back tail yet, so it reports only the bytes that BufferPartialBlocks
// actually encrypted.
return BufferPartialBlocks(input, inputOffset, count, output, outputOffset);
}

return count;
}

/// <summary>
/// Sets aside the final, possibly partial, blocks for ciphertext stealing. The empty loop counts
/// the whole blocks that can be CBC-encrypted while more than two blocks would remain, and the rest
/// goes to ctsBuffer.
/// </summary>
protected int BufferPartialBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
int processed= 0;
// Example with 16-byte blocks, nothing buffered and a count of 40: 40 > 32 gives processed 16,
// then 24 > 32 fails, so 16 bytes are encrypted and 24 are buffered. A total of 32 or less is only
// buffered.
for (; bufferedCount + count - processed > inputBlockSize * 2; processed += inputBlockSize) {
}

if (processed > 0) {
// Buffered bytes go first so that the encrypted prefix keeps stream order across calls.
byte[] combined= new byte[bufferedCount + count];
System.Array.Copy(ctsBuffer, 0, combined, 0, bufferedCount);
System.Array.Copy(input, inputOffset, combined, bufferedCount, count);
CbcTransform(combined, 0, processed, output, outputOffset);
bufferedCount = combined.Length - processed;
System.Array.Copy(combined, processed, ctsBuffer, 0, bufferedCount);
} else {
System.Array.Copy(input, inputOffset, ctsBuffer, bufferedCount, count);
bufferedCount += count;
}

return processed;
}

protected bool reusable;

protected bool multiBlock;

protected int inputBlockSize;

protected int outputBlockSize;

protected CipherMode2 cipherMode= CipherMode2.ECB;

protected CacheLevel paddingMode= CacheLevel.None;

protected int feedbackSize;

protected byte[] workBlock;

protected byte[] iv;

protected bool bypassMode;

protected byte[] ctsBuffer;

protected int bufferedCount;

private bool disposed= false;

public abstract byte[] Process(byte[] input, int offset, int count);

protected abstract void EcbTransform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

protected abstract void CbcTransform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

protected abstract void CfbTransform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

protected abstract void Cfb8Transform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

protected abstract void OfbTransform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

protected abstract void Ofb8Transform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

protected abstract void TransformWholeBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

protected abstract byte[] CtsTransform(byte[] input, int inputOffset, int count);
}

/// <summary>
/// Adds the encrypting side of every mode on top of EncryptBlock, which the subclass applies to
/// workBlock.
/// </summary>
internal abstract class EncryptModeBase : BlockModeBase
{
protected EncryptModeBase(byte[] initVector, int inputSize, int outputSize, CipherMode2 mode, CacheLevel padding, int feedback) : base(initVector, inputSize, outputSize, mode, padding, feedback) {
}

protected override void EcbTransform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
// count is expected to be a whole number of blocks here; Transform rounds it down, and Process
// pads or rejects the input before reaching this.
while (count > 0) {
System.Array.Copy(input, inputOffset, workBlock, 0, inputBlockSize);
inputOffset += inputBlockSize;
EncryptBlock();
System.Array.Copy(workBlock, 0, output, outputOffset, inputBlockSize);
outputOffset += inputBlockSize;
count -= inputBlockSize;
}
}

protected override void CbcTransform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
// Chaining starts from iv. After each EncryptBlock, workBlock holds the previous ciphertext, so
// XORing the next plaintext into it forms the next block's input.
System.Array.Copy(iv, 0, workBlock, 0, inputBlockSize);
while (count > 0) {
for (int i= 0; i < inputBlockSize; i++) {
workBlock[i] ^= input[inputOffset++];
}

EncryptBlock();
System.Array.Copy(workBlock, 0, output, outputOffset, inputBlockSize);
outputOffset += inputBlockSize;
count -= inputBlockSize;
}

// Saving the last ciphertext block into iv lets the next call continue the same CBC chain.
System.Array.Copy(workBlock, 0, iv, 0, inputBlockSize);
}

protected override void OfbTransform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
// Only the keystream in workBlock is encrypted again and input never feeds back, so the output
// depends on the input only through the final XOR.
System.Array.Copy(iv, 0, workBlock, 0, inputBlockSize);
while (count > 0) {
EncryptBlock();
// The last chunk may be shorter than a block.
int chunk= System.Math.Min(count, inputBlockSize);
for (int i= 0; i < chunk; i++) {
output[outputOffset++] = (byte) (workBlock[i] ^ input[inputOffset++]);
count--;
}
}

System.Array.Copy(workBlock, 0, iv, 0, inputBlockSize);
}

protected override void Ofb8Transform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
System.Array.Copy(iv, 0, workBlock, 0, inputBlockSize);
// register keeps the shift register as it was before EncryptBlock overwrote workBlock.
byte[] register= new byte[inputBlockSize];
while (count > 0) {
System.Array.Copy(workBlock, 0, register, 0, inputBlockSize);
EncryptBlock();
output[outputOffset++] = (byte) (workBlock[0] ^ input[inputOffset++]);
count--;
// The keystream byte is stored in the last slot before the copy because the copy overwrites
// workBlock[0]. Together the two steps shift the old register left by one byte and append that
// byte.
workBlock[inputBlockSize - 1] = workBlock[0];
System.Array.Copy(register, 1, workBlock, 0, inputBlockSize - 1);
}

System.Array.Copy(workBlock, 0, iv, 0, inputBlockSize);
}

/// <summary>
/// The ciphertext byte is shifted into the register.
/// </summary>
protected override void Cfb8Transform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
System.Array.Copy(iv, 0, workBlock, 0, inputBlockSize);
byte[] register= new byte[inputBlockSize];
while (count > 0) {
System.Array.Copy(workBlock, 0, register, 0, inputBlockSize);
EncryptBlock();
byte b= (byte) (workBlock[0] ^ input[inputOffset++]);
// b survives the copy that follows, since the copy fills only the first inputBlockSize - 1 bytes.
workBlock[inputBlockSize - 1] = b;
output[outputOffset++] = b;
count--;
System.Array.Copy(register, 1, workBlock, 0, inputBlockSize - 1);
}

System.Array.Copy(workBlock, 0, iv, 0, inputBlockSize);
}

protected override void CfbTransform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
System.Array.Copy(iv, 0, workBlock, 0, inputBlockSize);
while (count > 0) {
EncryptBlock();
int chunk= System.Math.Min(count, inputBlockSize);
for (int i= 0; i < chunk; i++) {
// Output is fed back into workBlock before the next EncryptBlock, so each block chains on the
// ciphertext.
byte b= (byte) (workBlock[i] ^ input[inputOffset++]);
workBlock[i] = b;
output[outputOffset++] = b;
count--;
}
}

System.Array.Copy(workBlock, 0, iv, 0, inputBlockSize);
}

/// <summary>
/// Used in bypass mode. workBlock is resized to the whole span so that a single EncryptBlock call
/// covers any length, and it keeps that size afterwards.
/// </summary>
protected override void TransformWholeBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
if (workBlock == null || workBlock.Length != count) {
workBlock = new byte[count];
}

System.Array.Copy(input, inputOffset, workBlock, 0, count);
EncryptBlock();
System.Array.Copy(workBlock, 0, output, outputOffset, count);
}

/// <summary>
/// One-shot ciphertext stealing. BufferPartialBlocks first encrypts the leading blocks into buffer,
/// and the held-back tail must then be longer than one block and at most two.
/// </summary>
protected override byte[] CtsTransform(byte[] input, int inputOffset, int count) {
byte[] buffer= new byte[count + bufferedCount];
int processed= BufferPartialBlocks(input, inputOffset, count, buffer, 0);
if (bufferedCount <= inputBlockSize) {
throw new System.Exception("CTS require the plaintext to be longer than one block.");
}

byte[] firstBlock= new byte[inputBlockSize];
// Encrypting the first held block also advances iv, so the second CBC call chains on this
// ciphertext.
CbcTransform(ctsBuffer, 0, inputBlockSize, firstBlock, 0);
// Zero-fills the short second block up to a full block before it is encrypted.
for (int i= bufferedCount; i < ctsBuffer.Length; i++) {
ctsBuffer[i] = (byte) 0;
}

byte[] lastBlock= new byte[inputBlockSize];
CbcTransform(ctsBuffer, inputBlockSize, inputBlockSize, lastBlock, 0);
// Example with 16-byte blocks and 24 bytes held: the result is the encrypted prefix, then the full
// 16-byte encryption of the zero-filled second block, then the first 8 bytes of the first block's
// ciphertext. That is 24 bytes for the tail, as long as the input tail.
byte[] result= new byte[processed + bufferedCount];
System.Array.Copy(buffer, 0, result, 0, processed);
System.Array.Copy(lastBlock, 0, result, processed, lastBlock.Length);
System.Array.Copy(firstBlock, 0, result, processed + lastBlock.Length, bufferedCount - inputBlockSize);
return result;
}

/// <summary>
/// Empty by default; AeadEncryptor overrides it to hand the data to its engine.
/// </summary>
public virtual void ProcessAad(byte[] input, byte[] associatedData, int count) {
}

public override byte[] Process(byte[] input, int offset, int count) {
if (offset + count > input.Length) {
throw new System.Exception("Offset and length combination goes beyond bounds of array.");
}

// Bypass mode skips CTS handling and padding and returns exactly count bytes.
if (bypassMode) {
byte[] direct= new byte[count];
TransformWholeBlock(input, offset, count, direct, 0);
return direct;
}

if (cipherMode == CipherMode2.CTS) {
return CtsTransform(input, offset, count);
}

// OFB and CFB are never padded, so they never use remainder.
int remainder= count % inputBlockSize;
if (cipherMode != CipherMode2.OFB && cipherMode != CipherMode2.CFB) {
if (remainder > 0 && paddingMode == CacheLevel.None) {
throw new System.Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
}

if (paddingMode != CacheLevel.None) {
// When remainder is 0, padLength is a full block (none under Disk, the zeros padding). With any
// other padding, exactly divisible input still gets a whole extra block.
int padLength= (paddingMode == CacheLevel.Disk && remainder == 0) ? 0 : inputBlockSize - remainder;
if (padLength > 0) {
byte[] padded= new byte[count + padLength];
System.Array.Copy(input, offset, padded, 0, count);
byte padByte= (byte) 0;
switch (paddingMode) {
case CacheLevel.Memory:
case CacheLevel.Shared:
case CacheLevel.Remote:
padByte= (byte) padLength;
break;
case CacheLevel.Disk:
padByte= (byte) 0;
break;
}

byte[] randomBytes= CryptographyHelper.GenerateRandomBytes(inputBlockSize);
// Example with 16-byte blocks and a count of 20: remainder is 4, padLength is 12, and padded holds
// 32 bytes whose last byte is 12. The 11 bytes before it are 12 under Memory, 0 under Shared and
// random under Remote, and all 12 are 0 under Disk.
for (int i= count; i < count + padLength; i++) {
byte value= padByte;
if (i < count + padLength - 1) {
if (paddingMode == CacheLevel.Shared) {
value= (byte) 0;
}
if (paddingMode == CacheLevel.Remote) {
value= randomBytes[i % inputBlockSize];
}
}
padded[i]= value;
}

input= padded;
offset= 0;
count += padLength;
}
}
}

byte[] output= new byte[count];
// For block modes the length is now whole blocks, so TransformCore processes all of it, and its
// returned count is not needed.
TransformCore(input, offset, count, output, 0);
return output;
}

protected abstract void EncryptBlock();
}

/// <summary>
/// Mirrors EncryptModeBase using DecryptBlock. The feedback modes still take their keystream from
/// that call, while ECB, CBC and CTS invert the block.
/// </summary>
internal abstract class DecryptModeBase : BlockModeBase
{
protected DecryptModeBase(byte[] initVector, int inputSize, int outputSize, CipherMode2 mode, CacheLevel padding, int feedback) : base(initVector, inputSize, outputSize, mode, padding, feedback) {
}

protected override void EcbTransform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
while (count > 0) {
System.Array.Copy(input, inputOffset, workBlock, 0, inputBlockSize);
inputOffset += inputBlockSize;
DecryptBlock();
System.Array.Copy(workBlock, 0, output, outputOffset, inputBlockSize);
outputOffset += inputBlockSize;
count -= inputBlockSize;
}
}

/// <summary>
/// Each block is copied to workBlock and decrypted, then XORed with iv, the previous ciphertext. iv
/// is then replaced byte by byte with the current ciphertext from input, and reading iv[i] before
/// overwriting it keeps the chain intact.
/// </summary>
protected override void CbcTransform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
while (count > 0) {
System.Array.Copy(input, inputOffset, workBlock, 0, inputBlockSize);
DecryptBlock();
for (int i= 0; i < inputBlockSize; i++) {
workBlock[i] ^= iv[i];
iv[i] = input[inputOffset++];
}

System.Array.Copy(workBlock, 0, output, outputOffset, inputBlockSize);
outputOffset += inputBlockSize;
count -= inputBlockSize;
}
}

/// <summary>
/// In the feedback modes the subclasses' DecryptBlock runs the block cipher forward.
/// </summary>
protected override void OfbTransform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
System.Array.Copy(iv, 0, workBlock, 0, inputBlockSize);
while (count > 0) {
DecryptBlock();
int chunk= System.Math.Min(count, inputBlockSize);
for (int i= 0; i < chunk; i++) {
output[outputOffset++] = (byte) (workBlock[i] ^ input[inputOffset++]);
count--;
}
}

System.Array.Copy(workBlock, 0, iv, 0, inputBlockSize);
}

protected override void Ofb8Transform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
System.Array.Copy(iv, 0, workBlock, 0, inputBlockSize);
byte[] register= new byte[inputBlockSize];
while (count > 0) {
System.Array.Copy(workBlock, 0, register, 0, inputBlockSize);
DecryptBlock();
output[outputOffset++] = (byte) (workBlock[0] ^ input[inputOffset++]);
count--;
// As on the encrypt side, the keystream byte, not the input, enters the register.
workBlock[inputBlockSize - 1] = workBlock[0];
System.Array.Copy(register, 1, workBlock, 0, inputBlockSize - 1);
}

System.Array.Copy(workBlock, 0, iv, 0, inputBlockSize);
}

protected override void Cfb8Transform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
System.Array.Copy(iv, 0, workBlock, 0, inputBlockSize);
byte[] register= new byte[inputBlockSize];
while (count > 0) {
System.Array.Copy(workBlock, 0, register, 0, inputBlockSize);
DecryptBlock();
byte b= (byte) (workBlock[0] ^ input[inputOffset]);
// The incoming ciphertext byte goes into the register, which is what Cfb8 encryption feeds back,
// so both sides keep the same register.
workBlock[inputBlockSize - 1] = input[inputOffset++];
output[outputOffset++] = b;
count--;
System.Array.Copy(register, 1, workBlock, 0, inputBlockSize - 1);
}

System.Array.Copy(workBlock, 0, iv, 0, inputBlockSize);
}

protected override void CfbTransform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
System.Array.Copy(iv, 0, workBlock, 0, inputBlockSize);
while (count > 0) {
DecryptBlock();
int chunk= System.Math.Min(count, inputBlockSize);
for (int i= 0; i < chunk; i++) {
byte b= (byte) (workBlock[i] ^ input[inputOffset]);
// The ciphertext read from input, not the output, goes back into workBlock, matching the encrypt
// side's feedback.
workBlock[i] = input[inputOffset++];
output[outputOffset++] = b;
count--;
}
}

System.Array.Copy(workBlock, 0, iv, 0, inputBlockSize);
}

protected override void TransformWholeBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
if (workBlock == null || workBlock.Length != count) {
workBlock = new byte[count];
}

System.Array.Copy(input, inputOffset, workBlock, 0, count);
DecryptBlock();
System.Array.Copy(workBlock, 0, output, outputOffset, count);
}

/// <summary>
/// Reverses EncryptModeBase.CtsTransform. The first held block is the encrypted zero-filled final
/// block, and the short second part is the head of the previous block's ciphertext.
/// </summary>
protected override byte[] CtsTransform(byte[] input, int inputOffset, int count) {
byte[] buffer= new byte[count + bufferedCount];
int processed= BufferPartialBlocks(input, inputOffset, count, buffer, 0);
if (bufferedCount <= inputBlockSize) {
throw new System.Exception("CTS require the cipher text to be longer than one block.");
}

byte[] savedIv= new byte[inputBlockSize];
// The original iv is saved so that the stolen ciphertext tail can serve as iv for one CBC step and
// then be put back.
System.Array.Copy(iv, 0, savedIv, 0, inputBlockSize);
// iv becomes the short tail followed by zeros. After the first held block is decrypted, the XOR
// then yields the last plaintext in its head and the missing ciphertext bytes in its tail.
System.Array.Copy(ctsBuffer, inputBlockSize, iv, 0, bufferedCount - inputBlockSize);
for (int i= bufferedCount - inputBlockSize; i < inputBlockSize; i++) {
iv[i] = (byte) 0;
}

byte[] decrypted= new byte[inputBlockSize];
CbcTransform(ctsBuffer, 0, inputBlockSize, decrypted, 0);
System.Array.Copy(savedIv, 0, iv, 0, inputBlockSize);
byte[] reordered= new byte[inputBlockSize];
// The full previous ciphertext block is rebuilt from the held tail plus the bytes recovered into
// decrypted, then decrypted with the restored iv.
System.Array.Copy(ctsBuffer, inputBlockSize, reordered, 0, bufferedCount - inputBlockSize);
System.Array.Copy(decrypted, bufferedCount - inputBlockSize, reordered, bufferedCount - inputBlockSize, 2 * inputBlockSize - bufferedCount);
byte[] lastBlock= new byte[inputBlockSize];
CbcTransform(reordered, 0, inputBlockSize, lastBlock, 0);
// Example with 16-byte blocks and 24 held bytes: decrypted gives the last 8 plaintext bytes plus 8
// recovered ciphertext bytes, and lastBlock decrypts to the 16 plaintext bytes before them. The
// result is the prefix, those 16 bytes, then the 8.
byte[] result= new byte[processed + bufferedCount];
System.Array.Copy(buffer, 0, result, 0, processed);
System.Array.Copy(lastBlock, 0, result, processed, lastBlock.Length);
System.Array.Copy(decrypted, 0, result, processed + lastBlock.Length, bufferedCount - inputBlockSize);
return result;
}

public virtual void ProcessAad(byte[] input, byte[] associatedData, byte[] tag, int count) {
}

public override byte[] Process(byte[] input, int offset, int count) {
if (offset + count > input.Length) {
throw new System.Exception("Offset and length combination goes beyond bounds of array.");
}

if (bypassMode) {
byte[] direct= new byte[count];
TransformWholeBlock(input, offset, count, direct, 0);
return direct;
}

if (cipherMode == CipherMode2.CTS) {
return CtsTransform(input, offset, count);
}

// Block-mode ciphertext must be whole blocks; OFB and CFB accept any length.
if (cipherMode != CipherMode2.OFB && cipherMode != CipherMode2.CFB && count % inputBlockSize != 0) {
throw new System.Exception("Length must be a multiple of InputBlockSize.");
}

byte[] output= new byte[count];
TransformCore(input, offset, count, output, 0);
if (cipherMode != CipherMode2.OFB && cipherMode != CipherMode2.CFB) {
int padLength= 0;
switch (paddingMode) {
case CacheLevel.Memory:
case CacheLevel.Shared:
case CacheLevel.Remote:
// The last byte gives the padding length. For a 32-byte output ending in 12, the first 20 bytes
// are kept, and a last byte of 0 trims nothing.
padLength= (int) output[output.Length - 1];
break;
case CacheLevel.Disk:
// Every trailing zero byte is counted, so zero bytes at the end of the plaintext are removed as
// well, and an all-zero output becomes empty.
while (output.Length > padLength && output[output.Length - (1 + padLength)] == 0) {
padLength++;
}
break;
}

// A padding length beyond the output is rejected as a CryptoException.
if (padLength > output.Length) {
throw new CryptoException("Invalid padding. This may be an indication that the key is incorrect.");
}

if (padLength > 0) {
byte[] trimmed= new byte[output.Length - padLength];
System.Array.Copy(output, 0, trimmed, 0, trimmed.Length);
output= trimmed;
}
}

return output;
}

protected abstract void DecryptBlock();
}

internal sealed class TransformErrorCodes {
public TransformErrorCodes() {
}

internal const int FirstCode= 2800;

internal const int SecondCode= 2801;

internal const int ThirdCode= 2802;

internal const int FourthCode= 2803;
}

/// <summary>
/// Thrown for bad padding in DecryptModeBase.Process and caught in the AeadCipher constructor.
/// </summary>
internal sealed class CryptoException : System.Exception
{
public CryptoException() {
}

public CryptoException(string message) : base(message) {
}
}
}
