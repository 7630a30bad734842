/*
 * Produces random bytes and integers from one of five generators chosen by an algorithm number: a
 * hasher, a system RNG, System.Random, RNGCryptoServiceProvider or an RC4-style generator. Feeding
 * seed bytes or switching algorithm clears the Ready flag, so the next Refill or InitializeSources
 * rebuilds the generator from the accumulated seed before drawing. Refill fills the block buffer
 * with Count bytes. InitializeSources draws one integer and clamps it into [minimum,
 * OutputLength). ReadValue exposes the block count and the RC4 permutation as text.
 */
using System;
using System.Security.Cryptography;
using nsoftware.core;

namespace DataAccess
{
  internal sealed class RandomSource2 : DataChannelBase
  {
    private int algorithm;
    private int minimum;
    private ByteWriter output;
    private BigEndianHasher hasher;
    private RandomNumberGenerator rng;
    internal Random random;
    private IEzrandEvents events;
    private int blockCount;
    private AesDecryptor.DecryptorState state;

    /// <summary>
    /// The events sink is kept only when a implements IEzrandEvents, and b goes to the base
    /// channel; ResetState then applies the defaults before the block count is zeroed.
    /// </summary>
    public RandomSource2(object a, object b)
      : base(b)
    {
      this.state = new AesDecryptor.DecryptorState();
      this.state.Seed = (ByteBuffer6) new ByteBuffer6();
      this.state.Blocks = new ByteWriter() as ByteWriter;
      this.output = new ByteWriter();
      this.events = (IEzrandEvents) null;
      if (a is IEzrandEvents)
        this.events = (IEzrandEvents) a;
      this.ResetState();
      this.blockCount = 0;
    }

    /// <summary>
    /// Only a real change of algorithm clears Ready, so setting the current value again keeps the
    /// live generator and its position in the stream.
    /// </summary>
    public void SetFlags(int a)
    {
      if (this.algorithm != a)
      {
        this.Invalidate();
        this.algorithm = a;
      }
    }

    public int GetMode() => this.algorithm;

    public void SetOutputLength(int a) => this.state.OutputLength = a;

    public int GetOutputLength() => this.state.OutputLength;

    public void SetPosition(int a) => this.minimum = a;

    public int GetPosition9() => this.minimum;

    public void SetCount(int a) => this.state.Count = a;

    public int GetCount() => this.state.Count;

    /// <summary>
    /// Bytes are appended to the existing seed rather than replacing it, and clearing Ready makes
    /// the next draw reseed from the whole accumulated buffer.
    /// </summary>
    public void Feed(byte[] a)
    {
      this.Invalidate();
      this.state.Seed.AppendBytes(a);
    }

    /// <summary>
    /// Returns the seed bytes without clearing them, so a later Feed still adds to this seed.
    /// </summary>
    public byte[] Drain() => this.state.Seed.GetBytes() as byte[];

    public int GetResult() => this.state.Result;

    public byte[] Generate()
    {
      this.output.Flush();
      RecordWriter6.CopyBlocksChecked(this.state.Blocks, this.blockCount, this.output);
      return this.output.ReadBytes() as byte[];
    }

    /// <summary>
    /// A negative Count throws. Otherwise the generator is built on first use, the block buffer is
    /// resized to Count when it differs, filled in place, and written back; mode 1 writes with an
    /// explicit length, the other modes write a frame.
    /// </summary>
    public void Refill()
    {
      if (this.state.Count >= 0)
      {
        if (this.state.Ready == 0)
        {
          this.InitializeGenerator();
          this.state.Ready = 1;
        }
        if (this.state.Blocks.ReadCount() != this.state.Count)
          this.state.Blocks.ႣႠႼ(this.state.Count);
        byte[] a = this.state.Blocks.ReadBytes();
        switch (this.algorithm)
        {
          case 0:
            this.hasher.AppendBytes(ref a);
            this.state.Blocks.WriteFrame(a);
            break;
          case 1:
            CryptoHelpers.CopyRandom(this.rng, a, 0, a.Length);
            this.state.Blocks.WriteSegment(a, a.Length);
            break;
          case 2:
            RandomFillWriter.FillRandom<Random>(this.random, a, 681, 703);
            this.state.Blocks.WriteFrame(a);
            break;
          case 3:
            NestedTableNameNormalizer.FillRandomBytes<RandomNumberGenerator>(this.state.Ⴀ, a, 134, 246);
            this.state.Blocks.WriteFrame(a);
            break;
          case 4:
            NestedTableNameNormalizer.FillRandomBytes<RandomNumberGenerator>(this.state.Rc4Generator, a, 367, 287);
            this.state.Blocks.WriteFrame(a);
            break;
          default:
            throw new AppException(101, DaemonDataSourceFactory.ResolveName('\x0014', 2, 1485158711, typeof (LookupTables.FixedBlock64)));
        }
      }
      else
        throw new AppException(105, StringResolver.DecodeString(5L, null, 994107716, 8));
    }

    /// <summary>
    /// Builds the generator if needed, draws one value and stores it in Result. Modes 1, 3 and 4
    /// fill four bytes and hash them to an int, while modes 0 and 2 take an int directly.
    /// </summary>
    public void InitializeSources()
    {
      if (this.state.Ready == 0)
      {
        this.InitializeGenerator();
        this.state.Ready = 1;
      }
      byte[] a = new byte[4];
      switch (this.algorithm)
      {
        case 0:
          this.state.Result = this.hasher.ႠႨ();
          break;
        case 1:
          CryptoHelpers.CopyRandom(this.rng, a, 0, a.Length);
          this.state.Result = RecordWriter6.HashBytes(a, 0, a.Length);
          break;
        case 2:
          this.state.Result = TableWriter.NextValue<Random>(this.random, 819, 837);
          break;
        case 3:
          NestedTableNameNormalizer.FillRandomBytes<RandomNumberGenerator>(this.state.Ⴀ, a, 327, 311);
          this.state.Result = RecordWriter6.HashBytes(a, 0, a.Length);
          break;
        case 4:
          NestedTableNameNormalizer.FillRandomBytes<RandomNumberGenerator>(this.state.Rc4Generator, a, 231, 151);
          this.state.Result = RecordWriter6.HashBytes(a, 0, a.Length);
          break;
        default:
          throw new AppException(101, DaemonDataSourceFactory.ResolveName('^', 0, 1485158709, typeof (DaemonManager.ServiceRunner)));
      }
      // Every mode's raw value passes through Clamp, so Result always lands in [minimum,
      // OutputLength) unless Clamp throws.
      this.state.Result = this.Clamp(this.state.Result, this.minimum, this.state.OutputLength);
    }

    public void Reset() => this.ResetState();

    protected internal override string ReadValue(QueryParser a)
    {
      IComparable comparable;
      if (a.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079315592, 0, 1, 5L)))
      {
        if (a.HasNoSeparator())
        {
          // With no separator this reads the block count; otherwise the character count from the
          // parser becomes the new block count that Generate passes to the copy.
          comparable = (IComparable) SubExpressionWrapper.ToText<object>((object) this.blockCount, 'ͧ', 804);
        }
        else
        {
          this.blockCount = a.GetCharCount();
          comparable = (IComparable) ResponseParser.DecodeStringAlternate(2, 333513040, '\u0098');
        }
      }
      else if (a.ContainsValue(MelmeTro.Formatters.toitalic.Ⴃ(991509130, '{', 0)) && a.HasNoSeparator())
      {
        ByteBuffer6 a1 = new ByteBuffer6();
        this.WriteGeneratorState(a1);
        // When the state buffer yields no text, a fallback string is returned, as in algorithms
        // other than 4, which write nothing.
        comparable = a1.GetText() ?? (IComparable) ResponseParser.DecodeStringAlternate(0, 333513042, '<');
      }
      else
      {
        comparable = base.ReadValue(a);
      }
      return comparable as string;
    }

    protected internal void ResetState()
    {
      this.minimum = 0;
      this.Invalidate();
      // Defaults give a range of 0 to 100 and 16 bytes per Refill.
      this.state.OutputLength = 100;
      this.state.Count = 16;
      this.state.Result = 0;
      this.state.Seed.Clear();
      this.state.Blocks.Flush();
    }

    private void EnsureSeed()
    {
      // Repeats until the seed holds at least one byte, so no generator is keyed from an empty
      // seed.
      while (this.state.Seed.GetLength() <= 0)
        RecordWriter6.WriteIntValue(this.state.Seed, 256);
    }

    private void InitializeGenerator()
    {
      // An empty or inverted range is rejected before any generator is built.
      if (this.minimum >= this.state.OutputLength)
        throw new AppException(105, ResponseParser.DecodeStringFromTable(3, 851904475, 'Á'));
      this.EnsureSeed();
      if (this.algorithm == 0)
      {
        // The hasher object is reused across rebuilds, and each rebuild feeds it the current seed
        // again.
        if (this.hasher == null)
          this.hasher = new BigEndianHasher();
        this.hasher.ProcessInput(this.state.Seed.GetBytes());
      }
      else if (this.algorithm == 2)
        this.random = new Random(this.state.Seed.ႠႷ() != 0 ? this.state.Seed.ႠႷ() : StringDecoder.ReadUInt32(this.state.Seed.GetBytes(), 0, this.state.Seed.GetLength()));
      else if (this.algorithm == 3)
        this.state.Ⴀ = new RNGCryptoServiceProvider();
      else if (this.algorithm == 4)
      {
        this.state.Rc4Generator = new Rc4RandomGenerator() as Rc4RandomGenerator;
        this.state.Rc4Generator.ScheduleKey(this.state.Seed.GetBytes());
      }
      else if (this.algorithm == 1)
        this.rng = CryptoHelpers.TryCreateRng(ResponseParser.DecodeStringFromTable(2, 851925190, '\x0092'));
    }

    private int Clamp(int a, int b, int c)
    {
      if (b >= c)
        throw new AppException(105, ResponseParser.DecodeStringFromTable(8, 851904464, '´'));
      // Values already in range pass through unchanged. Others are made non-negative and folded:
      // a=150, b=0, c=100 gives 150 % 100 + 0 = 50, and a=-7, b=10, c=20 gives 7 % 10 + 10 = 17.
      return a >= c || a < b ? (a < 0 ? -a : a) % (c - b) + b : a;
    }

    private void Invalidate() => this.state.Ready = 0;

    private void WriteGeneratorState(ByteBuffer6 a)
    {
      if (this.algorithm != 4)
        return;
      object obj;
      Rc4RandomGenerator rc4 = new Rc4RandomGenerator();
      // A live generator reports its current state. Otherwise a separate generator keyed with the
      // seed shows the state a fresh rebuild would start from, without touching Ready.
      if (this.state.Ready != 0)
      {
        obj = this.state.Rc4Generator.GetState();
      }
      else
      {
        rc4.ScheduleKey(this.state.Seed.GetBytes());
        obj = rc4.GetState();
      }
      if (!(obj is int[]))
        return;
      byte[] sequence = new byte[256];
      // Each of the 256 state entries keeps only its low eight bits before being encoded into the
      // buffer.
      for (int index = 0; index < 256; ++index)
        sequence[index] = (byte) ((uint) ((int[]) obj)[index] & (uint) byte.MaxValue);
      RecordWriter6.WriteEncodedBytes(sequence, 256, a);
    }

    /// <summary>
    /// The resolver is registered once, before any member of this type first runs.
    /// </summary>
    static RandomSource2() => QueryNormalizer2.RegisterResourceResolver();
  }
}
