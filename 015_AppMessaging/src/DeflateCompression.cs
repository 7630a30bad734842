/*
 * Compresses and decompresses byte data as raw deflate, zlib or gzip, chosen by the Format value.
 * CompressionCodec works in two ways: OpenRead and OpenWrite wrap a caller's stream, while the
 * push path takes bytes from SetPendingInput and runs them through FinishOutput or
 * DecompressInput, which send results to the sink through EmitOutput and, during CompleteWrite or
 * CompleteRead, into a capture buffer. On the write side, CompressedWriter passes data to
 * DeflateEngine in chunks. DeflateEngine drives a TransformBase codec and writes what it produces
 * to the output, through an optional cipher. On the read side, GzipReader parses the gzip header
 * and footer around a DecoderStream, and Inflater is a resumable state machine that decodes
 * deflate blocks into a 32768-byte sliding window.
 */
using System;
using System.IO;
namespace App.Messaging {
internal sealed partial class CompressionCodec : BaseCodec {
/// <summary>
/// Compared against the static Raw (0), Zlib (1) and Gzip (2) values; with any other value
/// CreateDecoder returns null.
/// </summary>
public int Format;
/// <summary>
/// Holds the caller's array by reference, not as a copy; FinishOutput and DecompressInput set it
/// back to null once they have consumed it.
/// </summary>
private byte[] pendingInput;
private DataSink sink;
/// <summary>
/// In-memory target of writeStream; after each FinishOutput its bytes are emitted, then it is
/// reset, or dropped on the final call.
/// </summary>
private MemoryOutputStream memoryOutput;
/// <summary>
/// Kept across non-final FinishOutput calls so that one compressed stream spans them; it is closed
/// and cleared only on the final call.
/// </summary>
private ByteStream writeStream;
/// <summary>
/// Created on the first DecompressInput that runs after the header is complete, then reused so
/// decoding state carries over between calls.
/// </summary>
private DecoderStream decoderStream;
/// <summary>
/// Collects compressed bytes that follow the header; DiscardConsumed drops the part the decoder has
/// already read.
/// </summary>
private OutputBuffer inputBuffer;
/// <summary>
/// True only while CompleteWrite or CompleteRead runs; while it is set, emitted bytes are also
/// appended to capturedOutput.
/// </summary>
private bool captureOutput;
/// <summary>
/// Chosen from Format on first use; it consumes the format header before any bytes reach
/// inputBuffer.
/// </summary>
private StateDecoder headerDecoder;
/// <summary>
/// Passed to SetVerify on readers and to FinishWrite on writers. It starts false, but
/// GetHashAlgorithm sets it to true.
/// </summary>
private bool finished;
/// <summary>
/// Passed to GzipReader.ReadHeader; when it is empty, header strings are decoded as Latin-1.
/// </summary>
private string charset = "";
private ByteBuffer4 capturedOutput = new ByteBuffer4();
/// <summary>
/// Passed to each writer's SetLevel and from there to DeflateEngine.ApplyLevel.
/// </summary>
private int level = 4;
/// <summary>
/// If sinkObject is not a DataSink, sink stays null and results reach only the capture buffer.
/// </summary>
public CompressionCodec(object sinkObject, object settings) : base(settings) {
if(sinkObject is DataSink) {
sink = (DataSink)sinkObject;
}
}
public int GetLevel() {
return level;
}
public void SetLevel(int value) {
level = value;
}
public bool IsFinished2() {
return finished;
}
public void SetFinished(bool value) {
finished = value;
}
public int IsOaepEnabled() {
return Format;
}
public void SetFormat(int value) {
Format = value;
}
/// <summary>
/// The cast means input must really be a ByteStream. A zlib reader is marked as having read its
/// header, because that header is handled elsewhere: OpenRead calls ReadHeader, and the push path
/// strips it with headerDecoder. Any IOException is rethrown as a CodedException.
/// </summary>
private DecoderStream CreateDecoder(System.IO.Stream input) {
try {
DecoderStream decoder = null;
if(Format == Gzip) {
decoder = new GzipReader((ByteStream)input);
}
else if(Format == Zlib) {
decoder = new ZlibReader((ByteStream)input, false);
((ZlibReader)decoder).SetHeaderRead(true);
}
else if(Format == Raw) {
decoder = new DecoderStream((ByteStream)input);
}
if(decoder != null) {
decoder.SetVerify(finished);
}
return decoder;
}
catch(System.IO.IOException ex) {
throw new CodedException(ex);
}
}
/// <summary>
/// The header is parsed here, before the stream is returned, so reads from the result start at
/// compressed data. An IOException during header parsing is discarded.
/// </summary>
public System.IO.Stream OpenRead(System.IO.Stream input) {
ByteStream stream = new ByteStream(input);
DecoderStream decoder = CreateDecoder(stream);
if(decoder is GzipReader) {
try {
((GzipReader)decoder).ReadHeader(charset);
}
catch(System.IO.IOException) { }
}
else if(decoder is ZlibReader) {
try {
((ZlibReader)decoder).ReadHeader();
}
catch(System.IO.IOException) { }
}
return new ReaderStream(decoder);
}
/// <summary>
/// The level and the finished flag are applied before wrapping, so they are in place before the
/// first byte is written.
/// </summary>
private ByteStream CreateWriter(System.IO.Stream output) {
CompressedWriter writer = null;
if(Format == Gzip) {
writer = new GzipWriter((ByteStream)output);
}
else if(Format == Zlib) {
writer = new ZlibOutputStream((ByteStream)output);
}
else if(Format == Raw) {
writer = new CompressedWriter((ByteStream)output);
}
if(writer != null) {
writer.FinishWrite(finished);
writer.SetLevel(level);
}
return (ByteStream)(System.IO.Stream)new WriterStream(writer);
}
public System.IO.Stream OpenWrite(System.IO.Stream output) {
return CreateWriter(output);
}
/// <summary>
/// Compresses pendingInput into memoryOutput and emits whatever compressed bytes are ready.
/// Example: two calls with final false, then one with true. The first call builds the writer and
/// emits any buffered output; EmitOutput skips an empty array. The last call closes the writer so
/// its remaining output lands in memoryOutput, then drops memoryOutput, so the next call starts a
/// new stream.
/// </summary>
public void FinishOutput(bool final) {
try {
if(writeStream == null) {
if(memoryOutput == null) {
memoryOutput = new MemoryOutputStream();
}
writeStream = CreateWriter(memoryOutput);
}
if(pendingInput != null && pendingInput.Length != 0) {
writeStream.Write2(pendingInput, 0, pendingInput.Length);
pendingInput = null;
}
// Flushing and closing must come before ToArray; otherwise the writer's final bytes would not yet
// be in memoryOutput.
if(final) {
writeStream.Flush();
writeStream.Close();
writeStream = null;
}
byte[] data = memoryOutput.ToArray();
this.EmitOutput(data);
if(final) {
memoryOutput = null;
}
else {
memoryOutput.Reset();
}
}
catch(System.IO.IOException ex) {
throw new CodedException(ex);
}
}
/// <summary>
/// Runs in two phases: first strip the header, then inflate. While the header is incomplete, each
/// pending chunk goes to headerDecoder and is cleared. Example: a 30-byte chunk where Process
/// returns 10 and completes the header puts the 20 bytes from offset 10 into inputBuffer. A chunk
/// that does not complete the header makes the method return and wait for more input.
/// </summary>
public void DecompressInput() {
try {
if(inputBuffer == null) {
inputBuffer = new OutputBuffer();
}
if(this.headerDecoder == null) {
if(Gzip == Format) {
this.headerDecoder = new HeaderStateDecoder();
}
else if(Zlib == Format) {
this.headerDecoder = new FixedSkipDecoder();
}
else {
this.headerDecoder = new StateDecoder();
}
}
byte[] chunk;
if(!this.headerDecoder.IsComplete()) {
// With no pending bytes and the header still incomplete, there is nothing to do yet.
if(pendingInput == null) {
return;
}
int consumed = this.headerDecoder.Process(pendingInput, 0, pendingInput.Length);
if(this.headerDecoder.IsComplete()) {
inputBuffer.AppendRange(pendingInput, consumed, pendingInput.Length - consumed);
pendingInput = null;
}
else {
pendingInput = null;
return;
}
}
if(pendingInput != null && pendingInput.Length != 0) {
inputBuffer.AppendBytes(pendingInput);
pendingInput = null;
}
if(this.decoderStream == null) {
this.decoderStream = CreateDecoder(new ByteStream(inputBuffer));
this.decoderStream.SetAllowEmpty(true);
this.decoderStream.MarkEndOfStream(true);
}
// The 1 MiB array is reused on each pass, which is why EmitOutputRange copies each range before
// handing it on.
chunk = new byte[1048576];
// Reads while the decoder reports available bytes; a read of zero or less ends the loop early.
while(this.decoderStream.Available() > 0) {
int read = this.decoderStream.Read(chunk, 0, chunk.Length);
if(read <= 0) {
break;
}
this.EmitOutputRange(chunk, 0, read);
}
// Without this, inputBuffer would keep every byte the decoder has already read.
inputBuffer.DiscardConsumed();
}
catch(System.IO.IOException ex) {
throw new CodedException(ex);
}
}
/// <summary>
/// Returns the codec to a starting state: finished true, level 4, Format Raw. It closes or disposes
/// any open streams and ignores their IOExceptions, then clears all buffers, so the next
/// FinishOutput or DecompressInput starts a new stream.
/// </summary>
public void GetHashAlgorithm() {
finished = true;
level = 4;
Format = 0;
if(writeStream != null) {
try {
writeStream.Close();
}
catch(System.IO.IOException) { }
writeStream = null;
}
if(memoryOutput != null) {
try {
memoryOutput.Close();
}
catch(System.IO.IOException) { }
memoryOutput = null;
}
if(this.decoderStream != null) {
try {
this.decoderStream.Dispose();
}
catch(System.IO.IOException) { }
this.decoderStream = null;
}
if(inputBuffer != null) {
try {
inputBuffer.Reset();
}
catch(System.IO.IOException) { }
inputBuffer = null;
}
pendingInput = null;
capturedOutput.Reset();
captureOutput = false;
}
public void SetPendingInput(byte[] data) {
pendingInput = data;
}
/// <summary>
/// Returns the same array given to SetPendingInput, or null once it has been consumed.
/// </summary>
public byte[] GetContentKeyAlias() {
return pendingInput;
}
/// <summary>
/// Null or empty data is skipped entirely. The sink receives the same array reference that is
/// captured.
/// </summary>
private void EmitOutput(byte[] data) {
if(data != null && data.Length != 0) {
if(captureOutput) {
capturedOutput.Append(data);
}
if(sink != null) {
sink.p(data);
}
}
}
/// <summary>
/// Copies the range because the caller reuses data. Example: offset 0 and count 500 give a new
/// 500-byte array. A count of zero or less emits nothing.
/// </summary>
private void EmitOutputRange(byte[] data, int offset, int count) {
if(data != null && data.Length != 0 && count > 0) {
byte[] copy = new byte[count];
ArrayUtil.Copy(data, offset, copy, 0, count);
if(captureOutput) {
capturedOutput.Append(copy);
}
if(sink != null) {
sink.u(copy);
}
}
}
/// <summary>
/// Holds only the output of the latest CompleteWrite or CompleteRead, since both reset the buffer
/// before running.
/// </summary>
public byte[] GetDigest() {
return capturedOutput.ToArray();
}
/// <summary>
/// The finally block turns capturing off even when compression throws, so later calls do not keep
/// appending.
/// </summary>
public void CompleteWrite() {
try {
captureOutput = true;
capturedOutput.Reset();
FinishOutput(true);
}
finally {
captureOutput = false;
}
}
public void CompleteRead() {
try {
captureOutput = true;
capturedOutput.Reset();
DecompressInput();
}
finally {
captureOutput = false;
}
}
/// <summary>
/// Format values read by CreateDecoder, CreateWriter and DecompressInput.
/// </summary>
public static int Raw = 0;
public static int Zlib = 1;
public static int Gzip = 2;
}
/// <summary>
/// Shared state for transforms that write into a BitBuffer. The state field holds 0 to 3:
/// MarkFinishing sets 1, MarkDone sets 3, and subclasses move between the states in Transform.
/// </summary>
internal abstract class TransformBase {
internal const int StateIdle = 0;
internal const int StateRunning = 1;
internal const int StateFlushing = 2;
internal const int StateDone = 3;
internal const int MaxStoredBlock = 65535;
internal const int LengthCodeBase = 257;
public const int ChunkSize = 1000;
internal byte[] outputBuffer;
internal int phase;
internal int blockIndex;
internal byte[] inputArray;
internal int inputPos;
internal int inputEnd;
internal long totalBytes;
internal BitBuffer bits;
internal int state;
public abstract int Transform(byte[] dest, int offset, int count);
/// <summary>
/// bits must already exist when this runs; BlockEncoder creates its BitBuffer before calling Reset.
/// </summary>
public virtual void Reset() {
state = 0;
totalBytes = 0L;
bits.Clear();
phase = 1;
blockIndex = 1;
}
public long GetTotalBytes() {
return totalBytes;
}
/// <summary>
/// True only when the input range is used up and the bit buffer holds no stored bytes. IsEmpty
/// checks only writePos, so bits still in the accumulator do not count.
/// </summary>
public bool IsInputConsumed() {
return inputPos == inputEnd && bits.IsEmpty();
}
/// <summary>
/// BlockEncoder sets state 2 once its match finder has finished, so this is the end condition for
/// DeflateEngine.FinishStream.
/// </summary>
public bool IsFlushed() {
return state == 2 && bits.IsEmpty();
}
public bool IsIdle() {
return state == 0 && bits.IsEmpty();
}
/// <summary>
/// Drains buffered bytes into dest and adds the amount copied to the running total.
/// </summary>
public int CopyOutput(byte[] dest, int offset, int count) {
int copied = bits.ReadBytes(dest, offset, count);
totalBytes += copied;
return copied;
}
/// <summary>
/// If partial bits are pending, this writes the three-bit header of a non-final stored block, pads
/// to a byte, then writes LEN 0 and NLEN 65535. The result is an empty stored block that brings the
/// output to a byte boundary.
/// </summary>
public int FlushRemaining(byte[] dest, int offset, int count) {
if(bits.bitCount > 0) {
bits.WriteBits(0, 3);
bits.FlushBits();
bits.WriteBits(0, 16);
bits.WriteBits(MaxStoredBlock, 16);
}
return bits.ReadBytes(dest, offset, count);
}
public void SetInputArray(byte[] input) {
this.SetInput(input, 0, input.Length);
}
/// <summary>
/// Keeps a reference to input; the readable range is [offset, offset + count).
/// </summary>
public void SetInput(byte[] input, int offset, int count) {
inputArray = input;
inputPos = offset;
inputEnd = offset + count;
}
public void MarkFinishing() {
state = 1;
}
public void MarkDone() {
state = 3;
}
/// <summary>
/// Returns 0 to 255, or -1 once inputPos reaches inputEnd.
/// </summary>
internal int ReadByte() {
if(inputPos < inputEnd) {
return inputArray[inputPos++] & 255;
}
return -1;
}
protected TransformBase() { }
internal static short EmptyMarker = -1;
}
/// <summary>
/// Pushes input bytes into a MatchFinder that has this object as its sink. Compressed data comes
/// back through Write and goes to downstream, not into the dest array given to Transform.
/// </summary>
internal sealed class BlockEncoder : TransformBase, IEncoder, IArchiveSink {
private MatchFinder matchFinder;
private IArchiveSink downstream;
private int windowBits = 16;
public BlockEncoder(int windowBits) {
this.windowBits = windowBits;
state = 0;
bits = new BitBuffer();
Reset();
}
/// <summary>
/// In state 1 it finishes the match finder, creating one if needed, and moves to state 2. In state
/// 0 it creates a finder sized by count, or 4096 when count is zero or less, and moves to state 3.
/// States 0 and 3 then push all remaining input bytes. State 2 does nothing. Any exception becomes
/// CodedException 104.
/// </summary>
public override int Transform(byte[] dest, int offset, int count) {
try {
int current = state;
if(current == 1) {
if(this.matchFinder == null) {
this.matchFinder = new MatchFinder((ByteStream)null, windowBits, this, count);
}
this.matchFinder.Finish();
state = 2;
return 0;
}
if(current != 0 && current != 3) {
return 0;
}
if(current == 0) {
state = 3;
this.matchFinder = new MatchFinder((ByteStream)null, windowBits, this, count > 0 ? count : 4096);
}
if(!this.IsInputConsumed()) {
while(true) {
int value = ReadByte();
if(value == -1) {
break;
}
this.matchFinder.WriteByte(value);
}
}
return 0;
}
catch (System.Exception) {
throw new CodedException(104, "Error encoding data.");
}
}
public void SetDownstream(IArchiveSink sink) {
this.downstream = sink;
}
/// <summary>
/// totalBytes counts every byte passed here, even when no downstream is set.
/// </summary>
public void Write(byte[] data, int offset, int count) {
if(this.downstream != null) {
this.downstream.Write(data, offset, count);
}
totalBytes += count;
}
}
/// <summary>
/// Packs bits least-significant first into a growable byte array. bitBuf holds bits that have not
/// yet formed whole bytes.
/// </summary>
internal sealed class BitBuffer {
public const int WindowSize = 33068;
protected internal byte[] buffer;
internal int readPos;
internal int writePos;
internal int bitBuf;
internal int bitCount;
internal int growThreshold;
public BitBuffer() {
buffer = new byte[BitBuffer.WindowSize];
// Set 20 bytes below the end (33068 - 20) so that writes between checks cannot run past the array.
this.growThreshold = 33048;
}
public void Clear() {
readPos = 0;
writePos = 0;
this.bitBuf = 0;
bitCount = 0;
}
/// <summary>
/// Doubles capacity, keeping the same 20-byte margin: 33068 becomes 66136, with a threshold of
/// 66116.
/// </summary>
public void Grow() {
byte[] larger = new byte[buffer.Length * 2];
ArrayUtil.Copy(buffer, 0, larger, 0, buffer.Length);
buffer = larger;
this.growThreshold = buffer.Length - 20;
}
/// <summary>
/// Writes out leftover bits with zero padding: 3 pending bits become one byte, and 10 pending bits
/// become two.
/// </summary>
public void FlushBits() {
if(writePos == buffer.Length) {
Grow();
}
if(bitCount > 0) {
buffer[writePos++] = (byte)this.bitBuf;
}
if(bitCount > 8) {
buffer[writePos++] = (byte)(this.bitBuf >> 8);
}
this.bitBuf = 0;
bitCount = 0;
}
/// <summary>
/// value must fit in count bits, because it is ORed in without masking. Example: with 14 bits
/// pending, writing 3 bits makes 17, so the low 16 bits go out as two bytes and 1 bit remains.
/// </summary>
public void WriteBits(int value, int count) {
this.bitBuf |= value << bitCount;
bitCount += count;
if(bitCount >= 16) {
if(writePos > this.growThreshold) {
Grow();
}
buffer[writePos++] = (byte)this.bitBuf;
buffer[writePos++] = (byte)(this.bitBuf >> 8);
this.bitBuf >>= 16;
bitCount -= 16;
}
}
public bool IsEmpty() {
return writePos == 0;
}
/// <summary>
/// First moves one whole byte out of the accumulator if at least 8 bits wait there, then copies up
/// to count stored bytes. Example: readPos 4, writePos 10, count 100 copies 6 bytes, and both
/// positions reset to 0 so the array is reused from the start.
/// </summary>
public int ReadBytes(byte[] dest, int offset, int count) {
if(bitCount >= 8) {
buffer[writePos++] = (byte)this.bitBuf;
this.bitBuf >>= 8;
bitCount -= 8;
}
count = System.Math.Min(count, writePos - readPos);
ArrayUtil.Copy(buffer, readPos, dest, offset, count);
readPos += count;
if(readPos == writePos) {
writePos = readPos = 0;
}
return count;
}
}
/// <summary>
/// Drives a TransformBase codec through a 4096-byte scratch buffer and writes what it produces to
/// output.
/// </summary>
internal class DeflateEngine {
protected internal IEncryptor cipher;
private byte[] buffer;
protected internal TransformBase codec;
protected internal IDeflateOutput output;
public DeflateEngine(IDeflateOutput output, TransformBase codec) {
this.output = output;
buffer = new byte[4096];
this.codec = codec;
}
public DeflateEngine(IDeflateOutput output) : this(output, new LzMatchFinder()) { }
/// <summary>
/// Has no effect unless the codec is an LzMatchFinder.
/// </summary>
public void ApplyLevel(int level) {
if(this.codec is LzMatchFinder) {
((LzMatchFinder)this.codec).SetLevel(level);
}
}
private int TransformChunk() {
int produced = this.codec.Transform(buffer, 0, buffer.Length);
this.EmitBytes(buffer, produced);
return produced;
}
/// <summary>
/// When a cipher is set, each byte is replaced in place by its XOR with the value cipher.w()
/// returns, and the original byte is then passed to cipher.H. A count of zero or less writes
/// nothing.
/// </summary>
public void EmitBytes(byte[] data, int count) {
if(cipher != null) {
for(int i = 0; i < count; i++) {
byte encrypted = (byte)(data[i] ^ cipher.w());
cipher.H(data[i]);
data[i] = encrypted;
}
}
if(count > 0) {
output.Write(data, 0, count);
}
}
/// <summary>
/// Feeds at most 1000 bytes at a time; for example, 2500 bytes go in as 1000, 1000 and 500. A
/// transform that produces nothing while input remains raises an IOException instead of looping
/// forever.
/// </summary>
public virtual void WriteInput(byte[] data, int offset, int count) {
while(count > 0) {
int chunk = count < 1000 ? count : 1000;
this.codec.SetInput(data, offset, chunk);
while(!this.codec.IsInputConsumed()) {
if(TransformChunk() <= 0 && !this.codec.IsInputConsumed()) {
throw new System.IO.IOException("Failed to deflate input.");
}
}
offset += chunk;
count -= chunk;
}
}
/// <summary>
/// Requests state 1 and transforms until IsFlushed; unlike FlushStream, this loop has no guard
/// against a pass that makes no progress.
/// </summary>
public virtual void FinishStream() {
this.codec.MarkFinishing();
while(!this.codec.IsFlushed()) {
TransformChunk();
}
output.Flush();
}
/// <summary>
/// Sets state 3 and transforms until the codec is idle. It then emits the empty stored block from
/// FlushRemaining so the output so far ends on a byte boundary.
/// </summary>
public virtual void FlushStream() {
this.codec.MarkDone();
while(!this.codec.IsIdle()) {
if(TransformChunk() <= 0 && !this.codec.IsIdle()) {
throw new CodedException(199, "Unable to deflate all input.");
}
}
int remaining = this.codec.FlushRemaining(buffer, 0, buffer.Length);
this.EmitBytes(buffer, remaining);
output.Flush();
}
public virtual void FlushOutput() {
output.Close();
}
/// <summary>
/// Writes little-endian, low byte first; 0x1234 becomes 0x34 then 0x12. These bytes go straight to
/// output, bypassing both the codec and the cipher.
/// </summary>
protected internal void WriteUInt16(int value) {
output.WriteByte((byte)value);
output.WriteByte((byte)(value >> 8));
}
protected internal void WriteInt32(int value) {
WriteUInt16(value);
WriteUInt16(value >> 16);
}
protected internal void WriteInt64(long value) {
WriteInt32((int)value);
WriteInt32((int)(value >> 32));
}
}
/// <summary>
/// Subclasses supply the framing through WriteHeader and WriteTrailer. The header is written at the
/// first write or at Close, whichever comes first.
/// </summary>
internal class CompressedWriter : ByteStream {
protected internal DeflateEngine deflater;
protected internal IDeflateOutput output;
protected internal bool headerWritten;
internal bool closed = true;
public CompressedWriter() {
output = null;
this.deflater = null;
closed = false;
}
public CompressedWriter(ByteStream target) {
output = new DeflateOutput(target, null);
this.deflater = new DeflateEngine(output);
headerWritten = false;
closed = false;
}
internal void FinishWrite(bool value) {
if(output != null) {
output.SetCloseOnFinish(value);
}
}
internal void SetLevel(int level) {
this.deflater.ApplyLevel(level);
}
protected internal virtual void WriteHeader() { }
protected internal virtual void WriteTrailer() { }
public override void WriteByte(int value) {
byte[] single = new byte[1];
single[0] = (byte)value;
Write2(single, 0, 1);
}
public override void WriteBytes(byte[] data) {
Write2(data, 0, data.Length);
}
/// <summary>
/// Checks the range before writing the header, so a bad call leaves the header unwritten.
/// </summary>
public override void Write2(byte[] data, int offset, int count) {
if(closed) {
throw new System.IO.IOException("Output stream was already closed.");
}
if(offset < 0 || offset + count > data.Length) {
throw new System.Exception("Array index out of bounds.");
}
if(!headerWritten) {
WriteHeader();
headerWritten = true;
}
this.deflater.WriteInput(data, offset, count);
}
/// <summary>
/// Does nothing a second time. An empty stream still gets its header. FinishStream runs before
/// WriteTrailer so the trailer follows the last compressed byte.
/// </summary>
public override void Close() {
if(closed) {
return;
}
if(!headerWritten) {
WriteHeader();
}
this.deflater.FinishStream();
WriteTrailer();
output.Flush();
output.Close();
closed = true;
}
/// <summary>
/// Unlike Close, this leaves the stream open for further writes.
/// </summary>
public override void Flush() {
if(closed) {
throw new System.IO.IOException("Output stream was already closed.");
}
this.deflater.FlushStream();
output.Flush();
}
protected internal void WriteUInt16(int value) {
this.deflater.WriteUInt16(value);
}
protected internal void WriteInt32(int value) {
this.deflater.WriteInt32(value);
}
protected internal void WriteInt64(int value) {
this.deflater.WriteInt64(value);
}
}
/// <summary>
/// Wraps the input in a BufferedReadStream2 so that ResetDecoder can push unused bytes back.
/// rawStream keeps the unwrapped stream for seeking in ReadTrailer.
/// </summary>
internal sealed class GzipReader : DecoderStream {
private int modTime;
private ByteStream rawStream;
private const int BufferSize = 4096;
internal string GetComment() {
return this.comment;
}
internal string FillBuffer() {
return fileName;
}
/// <summary>
/// Converts seconds to milliseconds using long arithmetic; 1000 becomes 1000000.
/// </summary>
internal long GetModifiedTime() {
return modTime * 1000L;
}
private static BufferedReadStream2 EnsureBuffered(ByteStream stream, int size) {
if(!((object)stream is BufferedReadStream2)) {
return new BufferedReadStream2(stream, size);
}
return (BufferedReadStream2)(object)stream;
}
private string comment = "";
private string fileName = "";
private long trailerCrc = -1L;
public GzipReader(ByteStream input) : base((ByteStream)EnsureBuffered(input, 4096), new Inflater(), 4096) {
rawStream = input;
SetVerify(true);
}
/// <summary>
/// Reads bytes up to a zero byte, capped at 500 bytes. Reaching end of stream or the cap throws
/// CodedException 102. The bytes are decoded with encoding when it is given, otherwise as Latin-1.
/// </summary>
private string ReadZeroTerminatedString(string encoding) {
ByteBuffer4 bytes = new ByteBuffer4();
int value;
int count = 0;
while((value = baseStream.ReadByte()) > 0 && count++ < 500) {
bytes.AppendByte((byte)(value & 255));
}
totalRead = totalRead + (count + (value > 0 ? 0 : 1));
if(value == -1 || count == 500) {
throw new CodedException(102, "File name unreadable.");
}
if(!StringUtil2.IsNullOrEmpty(encoding)) {
return StringUtil2.GetString(bytes.ToArray(), encoding);
}
return StringUtil2.ToLatin1String(bytes.ToArray());
}
/// <summary>
/// An IOException counts as no more data.
/// </summary>
public bool HasMoreData() {
try {
return baseStream.Available() > 0;
}
catch (System.IO.IOException) {
return false;
}
}
internal long GetExpectedCrc() {
return trailerCrc;
}
/// <summary>
/// Saves the current position, reads the last four bytes of the stream as an unsigned little-endian
/// value, then seeks back. This needs a seekable stream; on any failure trailerCrc keeps its
/// previous value, which starts at -1.
/// </summary>
public void ReadTrailer() {
try {
long position = rawStream.baseStream.Position;
rawStream.baseStream.Seek(-4L, System.IO.SeekOrigin.End);
byte[] trailer = new byte[4];
rawStream.ReadOrMinusOne(trailer, 0, 4);
trailerCrc = ReadLittleEndian(trailer, 0, 4) & 4294967295L;
rawStream.baseStream.Seek(position, System.IO.SeekOrigin.Begin);
}
catch (System.Exception) { }
}
/// <summary>
/// Checks the gzip ID bytes 31 and 139 and method 8 (deflate), and requires the three reserved flag
/// bits (224) to be clear. It then reads four bytes through ReadCrc into modTime, skips two more
/// bytes, and handles the optional fields in gzip order: extra (flag 4), name (8), comment (16) and
/// header CRC (2).
/// </summary>
public void ReadHeader(string encoding) {
if(baseStream.ReadByte() != 31) {
throw new CodedException(102, "The GZIP header is invalid.");
}
if(baseStream.ReadByte() != 139) {
throw new CodedException(102, "The GZIP header is invalid.");
}
if(baseStream.ReadByte() != 8) {
throw new CodedException(102, "The GZIP header is invalid.");
}
int flags = baseStream.ReadByte();
if((flags & 224) != 0) {
throw new CodedException(102, "The GZIP header is invalid.");
}
totalRead = totalRead + 4L;
modTime = this.ReadCrc();
ReadHeaderByte();
ReadHeaderByte();
if((flags & 4) != 0) {
int low = baseStream.ReadByte();
totalRead = totalRead + 1L;
if(low == -1) {
throw new CodedException(102, "The GZIP header is invalid.");
}
byte lowByte = (byte)(low & 255);
int high = baseStream.ReadByte();
totalRead = totalRead + 1L;
if(high == -1) {
throw new CodedException(102, "The GZIP header is invalid.");
}
int highByte = (byte)(high & 255);
// The extra field's length is little-endian; a low byte of 16 and a high byte of 1 mean 16 + 256 =
// 272 bytes to skip.
byte[] extra = new byte[lowByte + (highByte << 8)];
for(int r = 0; r < extra.Length; r++) {
ReadHeaderByte();
}
}
if((flags & 8) != 0) {
fileName = this.ReadZeroTerminatedString(encoding);
}
if((flags & 16) != 0) {
this.comment = this.ReadZeroTerminatedString(encoding);
}
if((flags & 2) != 0) {
ReadHeaderByte();
ReadHeaderByte();
}
// A fresh CRC-32 starts here so that only decompressed data is checksummed, never header bytes.
this.checksum = new Crc32();
}
/// <summary>
/// Hands bytes the inflater has buffered but not used back to the buffered stream, corrects
/// totalRead, and starts a new Inflater, so the next read begins with those bytes.
/// </summary>
public void ResetDecoder() {
byte[] remaining = decoder.GetRemainingBytes();
((BufferedReadStream2)(object)baseStream).PushBack(remaining, 0, remaining.Length);
totalRead = totalRead - remaining.Length;
decoder = new Inflater();
}
/// <summary>
/// Reads the 8-byte footer; the first four little-endian bytes must equal the running CRC-32, or
/// CodedException 127 is thrown.
/// </summary>
protected internal override void OnDispose() {
byte[] footer = ReadFooter(FooterLength);
long crc = ReadLittleEndian(footer, 0, 4) & 4294967295L;
ReadLittleEndian(footer, 4, 4);
if(crc != this.checksum.GetValue()) {
throw new CodedException(127, "The CRC-32 checksum is incorrect.");
}
}
/// <summary>
/// Does nothing a second time. A nonzero expectedCrc is compared with the computed checksum, and
/// the underlying stream is closed only when verifyChecksum is set.
/// </summary>
public override void Dispose() {
if(this.closed) {
return;
}
if(expectedCrc != 0 && this.checksum != null && (long)(uint)expectedCrc != this.checksum.GetValue()) {
throw new CodedException(127, "The CRC checksum is incorrect.");
}
if(verifyChecksum) {
baseStream.Close();
}
this.closed = true;
}
private static int FooterLength = 8;
}
/// <summary>
/// Keeps a CRC-32 and a byte count of the uncompressed data so that WriteTrailer can write them.
/// </summary>
internal sealed class GzipWriter : CompressedWriter {
internal long uncompressedSize;
internal long modTime;
/// <summary>
/// Truncates to whole seconds; 1999 ms becomes 1.
/// </summary>
internal void SetModifiedTime(long millis) {
modTime = millis / 1000L;
}
public void SetComment(string value) {
comment = value;
}
public string GetComment() {
return comment;
}
public void SetFileName(string value) {
fileName = value;
}
public string GetFileName() {
return fileName;
}
private string comment = "";
private string fileName = "";
private string charset = "";
private Crc32 crc = new Crc32();
internal GzipWriter(ByteStream target, string charset, IArchiveSink sink) {
output = new DeflateOutput(target, sink);
this.deflater = new DeflateEngine(output);
headerWritten = false;
uncompressedSize = 0L;
this.charset = charset;
}
public GzipWriter(ByteStream target) : this(target, "", (IArchiveSink)null) { }
/// <summary>
/// Writes the ID bytes and method 8, then sets the name and comment flags only for non-empty
/// strings. A zero modTime is replaced with the current time. Then come extra flags 0 and OS 255,
/// followed by the name and comment, each ending in a zero byte and encoded with charset or
/// Latin-1.
/// </summary>
protected internal override void WriteHeader() {
output.Write(GzipMagic, 0, 2);
output.WriteByte(8);
int flags = 0;
if(comment.Length > 0) {
flags |= 16;
}
if(fileName.Length > 0) {
flags |= 8;
}
output.WriteByte(flags);
if(modTime == 0L) {
SetModifiedTime(FlagConverter.ToUnixMillis(System.DateTime.Now.Ticks));
}
this.WriteInt32((int)(modTime & 4294967295L));
output.WriteByte(0);
output.WriteByte(255);
if(fileName.Length > 0) {
byte[] nameBytes = StringUtil2.IsNullOrEmpty(this.charset) ? StringUtil2.GetLatin1Bytes(fileName) : StringUtil2.GetBytes(fileName, this.charset);
output.Write(nameBytes, 0, nameBytes.Length);
output.WriteByte(0);
}
if(comment.Length > 0) {
byte[] commentBytes = StringUtil2.IsNullOrEmpty(this.charset) ? StringUtil2.GetLatin1Bytes(comment) : StringUtil2.GetBytes(comment, this.charset);
output.Write(commentBytes, 0, commentBytes.Length);
output.WriteByte(0);
}
}
/// <summary>
/// The base call runs first, so its closed-stream and bounds errors leave the CRC and the size
/// unchanged.
/// </summary>
public override void Write2(byte[] data, int offset, int count) {
base.Write2(data, offset, count);
crc.Update(data, offset, count);
uncompressedSize += count;
}
/// <summary>
/// Both values are kept modulo 2^32, so a 5 GiB input records a size of 1 GiB.
/// </summary>
protected internal override void WriteTrailer() {
this.WriteInt32((int)(crc.GetValue() & 4294967295L));
this.WriteInt32((int)(uncompressedSize & 4294967295L));
}
private static byte[] GzipMagic = new byte[]{31, 139};
}
/// <summary>
/// Resumable deflate decoder. blockState is 0 (block header), 1 to 3 (stored block), 6 (dynamic
/// header), 8 (Huffman data) or 7 (done); subState 10 to 13 tracks progress inside one
/// length/distance pair.
/// </summary>
internal class Inflater {
protected internal int blockState;
protected internal const int StateHeader = 0;
protected internal const int StateStoredBlock = 1;
protected internal const int StateStoredLength = 2;
protected internal const int StateStoredCopy = 3;
private const int StateDynamicHeader = 6;
protected internal const int StateDone2 = 7;
private const int StateHuffman = 8;
internal int subState;
private const int SubStateLiteral = 10;
private const int SubStateLengthExtra = 11;
private const int SubStateDistance = 12;
private const int SubStateDistanceExtra = 13;
internal int extraBits;
internal int copyLength;
internal int distance;
internal int storedLength;
protected internal BitReader bitReader;
private bool lastBlock;
protected internal SlidingWindow window;
protected internal int inputCount;
protected internal int outputCount;
private DynamicHeaderReader dynamicHeader;
private HuffmanDecoder literalDecoder;
private HuffmanDecoder distanceDecoder;
/// <summary>
/// Fills the static lookup tables each time an Inflater is built. Example: symbol 265 is index 8,
/// base 11 with 1 extra bit, giving lengths 11 to 12; distance code 4 is base 5 with 1 extra bit,
/// giving distances 5 to 6.
/// </summary>
protected internal virtual void InitTables() {
int[] lengthBase = new int[] {3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31, 35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258};
int[] lengthExtra = new int[] {0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0};
int[] distanceBase = new int[] {1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193, 257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577};
int[] distanceExtra = new int[] {0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13};
System.Array.Copy(lengthBase, LengthBase, lengthBase.Length);
System.Array.Copy(lengthExtra, LengthExtraBits, lengthExtra.Length);
System.Array.Copy(distanceBase, DistanceBase, distanceBase.Length);
System.Array.Copy(distanceExtra, DistanceExtraBits, distanceExtra.Length);
}
public Inflater() {
this.InitTables();
inputCount = 0;
this.outputCount = 0;
bitReader = new BitReader();
window = new SlidingWindow(32768);
blockState = 0;
}
/// <summary>
/// True only after the final block is decoded and the window has been fully copied out.
/// </summary>
public bool IsFinished() {
return blockState == 7 && window.FilledCount() == 0;
}
public int GetWindowBytes() {
return window.FilledCount();
}
public bool IsEndOfInput() {
return bitReader.IsAtEnd();
}
/// <summary>
/// Decodes while at least 258 window bytes are free, enough for the longest match. It returns true
/// when the window is nearly full or the block ends, and false when input bits run out. subState
/// records the position, so the next call resumes mid-pair.
/// </summary>
private bool DecodeHuffman() {
int symbol;
int free = window.Available();
while(free >= 258) {
if(this.subState == SubStateLiteral) {
// Symbols below 256 (no bits set by the -256 mask) are literals; -1 means there are not enough
// bits yet.
while(((symbol = literalDecoder.DecodeSymbol(bitReader)) & -256) == 0) {
window.PutByte(symbol);
if((free = free - 1) < 258) {
return true;
}
}
if(symbol == -1) {
return false;
}
if(symbol == 256) {
blockState = StateHeader;
return true;
}
copyLength = LengthBase[symbol - 257];
this.extraBits = LengthExtraBits[symbol - 257];
this.subState = SubStateLengthExtra;
}
if(this.subState == SubStateLengthExtra) {
if(this.extraBits > 0) {
int lengthBits = bitReader.PeekBits(this.extraBits);
if(lengthBits < 0) {
return false;
}
copyLength += lengthBits;
bitReader.DropBits(this.extraBits);
}
this.subState = SubStateDistance;
}
if(this.subState == SubStateDistance) {
symbol = distanceDecoder.DecodeSymbol(bitReader);
if(symbol == -1) {
return false;
}
distance = DistanceBase[symbol];
this.extraBits = DistanceExtraBits[symbol];
this.subState = SubStateDistanceExtra;
}
if(this.subState == SubStateDistanceExtra) {
// A match longer than the free space waits; the distance is already decoded, so decoding resumes
// here after the caller drains the window.
if(copyLength > free) {
return true;
}
if(this.extraBits > 0) {
int distanceBits = bitReader.PeekBits(this.extraBits);
if(distanceBits < 0) {
return false;
}
distance += distanceBits;
bitReader.DropBits(this.extraBits);
}
window.CopyMatch(copyLength, distance);
free -= copyLength;
this.subState = SubStateLiteral;
}
}
return true;
}
/// <summary>
/// Returns true after progress that may be followed by more, and false when input is exhausted or
/// the stream is done. Every exception, including bad block type or bad length, is rethrown as
/// CodedException 101.
/// </summary>
protected internal virtual bool DecodeStep() {
try {
if(blockState == StateDone2) {
return false;
}
if(blockState == StateHeader) {
// The end of the last block leads here, and this is the step that moves to the done state.
if(lastBlock) {
blockState = StateDone2;
return false;
}
int header = bitReader.ReadBits(3);
if(header == -1) {
return false;
}
lastBlock = (header & 1) == 1;
switch(header >> 1) {
case 0: {
bitReader.AlignToByte();
blockState = StateStoredBlock;
break;
}
case 1: {
literalDecoder = HuffmanDecoder.CreateFixedLiteralDecoder();
distanceDecoder = HuffmanDecoder.CreateFixedDistanceDecoder();
this.subState = SubStateLiteral;
blockState = StateHuffman;
break;
}
case 2: {
blockState = StateDynamicHeader;
dynamicHeader = new DynamicHeaderReader();
break;
}
default: {
throw new CodedException(101, "Unknown block type.");
}
}
return true;
}
if(blockState == StateStoredBlock) {
storedLength = bitReader.ReadBits(16);
if(storedLength == -1) {
return false;
}
blockState = StateStoredLength;
}
if(blockState == StateStoredLength) {
int lengthComplement = bitReader.ReadBits(16);
if(lengthComplement == -1) {
return false;
}
// A stored block's NLEN must be the complement of LEN; LEN 5 requires NLEN 65530.
if(lengthComplement != (storedLength ^ 65535)) {
throw new CodedException(101, "Bad length.");
}
blockState = StateStoredCopy;
}
if(blockState == StateStoredCopy) {
// A stored block may arrive in pieces; storedLength holds what is still to copy.
int copied = window.ReadFrom(bitReader, storedLength);
storedLength -= copied;
if(storedLength == 0) {
blockState = StateHeader;
return true;
}
return !bitReader.IsAtEnd();
}
if(blockState == StateDynamicHeader) {
if(!dynamicHeader.ReadHeader(bitReader)) {
return false;
}
literalDecoder = dynamicHeader.CreateLiteralDecoder();
distanceDecoder = dynamicHeader.CreateDistanceDecoder();
blockState = StateHuffman;
this.subState = SubStateLiteral;
}
if(blockState == StateHuffman) {
return DecodeHuffman();
}
throw new CodedException(199, "End of case statement!");
}
catch (System.Exception) {
throw new CodedException(101, "Error decoding compressed data.");
}
}
public void SetInput(byte[] input) {
this.AppendInput(input, 0, input.Length);
}
public void AppendInput(byte[] input, int offset, int count) {
bitReader.SetInput(input, offset, count);
inputCount += count;
}
/// <summary>
/// Copies window bytes into dest and decodes more whenever the window runs dry. It stops when dest
/// is full, or when decoding stalls and the window is empty. When dest fills exactly and the window
/// is empty, one more step runs, so the move to done can happen and IsFinished can report true.
/// </summary>
public int Inflate(byte[] dest, int offset, int count) {
if(count <= 0) {
throw new CodedException(199, "Can't inflate <= 0 bytes of input!");
}
int total = 0;
do {
int copied = window.CopyOut(dest, offset, count);
offset += copied;
total += copied;
this.outputCount += copied;
count -= copied;
if(count == 0) {
if(window.FilledCount() <= 0) {
DecodeStep();
}
return total;
}
} while(DecodeStep() || window.FilledCount() > 0);
return total;
}
public int GetAvailableInput() {
return bitReader.RemainingBytes();
}
/// <summary>
/// Takes the size before AlignToByte, then copies that many bytes out of the bit reader.
/// </summary>
public byte[] GetRemainingBytes() {
byte[] remaining = new byte[bitReader.RemainingBytes()];
bitReader.AlignToByte();
bitReader.CopyStoredBytes(remaining, 0, remaining.Length);
return remaining;
}
/// <summary>
/// Clamps count to the bytes that are available.
/// </summary>
public byte[] ReadAvailable(int count) {
if(count > GetAvailableInput()) {
count = GetAvailableInput();
}
byte[] data = new byte[count];
bitReader.AlignToByte();
bitReader.CopyStoredBytes(data, 0, data.Length);
return data;
}
public virtual void OnUnexpectedEnd() {
throw new CodedException(150, "Deflated stream ends early.");
}
/// <summary>
/// Filled by InitTables; the distance tables use 30 of their 32 entries.
/// </summary>
protected internal static int[] LengthBase = new int[29];
protected internal static int[] LengthExtraBits = new int[29];
protected internal static int[] DistanceBase = new int[32];
protected internal static int[] DistanceExtraBits = new int[32];
}
}
