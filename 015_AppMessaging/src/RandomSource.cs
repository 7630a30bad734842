/*
 * Produces random integers and random byte blocks from one of five sources selected by number:
 * RandomBlockGenerator, a RandomNumberGenerator from CryptographyHelper, System.Random,
 * XorshiftGenerator or Rc4KeyStream. Changing the source or seed only marks the generator stale;
 * the next FillRandomBytes or NextValue then builds it from the seed and current settings.
 * NextValue folds each draw into the min-max range. FillRandomBytes fills a buffer that
 * NextOutputBytes returns encoded according to OutputEncoding.
 */
using System;
namespace App.Messaging
{
    internal sealed class RandomSource : AuthenticatorSettings
    {
        //Constants
        public const int SourceCustom = 0;
        /// <summary>
        /// SourceCustom equals DefaultSource (0) and SourceProvider equals ProviderSource (1), so
        /// the switches treat each pair alike.
        /// </summary>
        public const int SourceProvider = 1;
        public const int SourceSystem = 2;
        public const int SourceAlternate = 3;
        public const int SourceRc4 = 4;
        private const int DefaultSource = 0;
        private const int ProviderSource = 1;

        //Member Variables
        private int source;
        private int maxValue;
        private int minValue;
        private int randomBytesLength;
        private int lastValue;
        /// <summary>
        /// 0 means the generator must be built before the next draw; InvalidateGenerator sets it
        /// back to 0, and the draw methods set 1 after building.
        /// </summary>
        private int generatorState;
        private RandomBlockGenerator blockGenerator;
        private Rc4KeyStream rc4Generator;
        // Crypto API Random Number Generator
        private System.Security.Cryptography.RandomNumberGenerator cryptoRng;
        // System Random Number Generator
        internal System.Random systemGenerator;
        private XorshiftGenerator xorshiftGenerator;
        private OutputSink outputSink;
        private int outputEncoding;
        // Global Seed
        private ByteBuffer2 seed = new ByteBuffer2();
        // output bytes.
        private BinaryBuffer outputBytes = new BinaryBuffer();
        // The bytes to be outputed.
        private BinaryBuffer encodedBytes = new BinaryBuffer();

        //Constructors
        public RandomSource(object sink, object settings) : base(settings)
        {
            if (sink is OutputSink)
            {
                this.outputSink = (OutputSink)sink;
            }
            this.ResetState();
            // OutputEncoding is set only here and through GetProperty; ResetState keeps it.
            this.outputEncoding = 0;
        }

        //Methods
        public void SetSource(int value)
        {
            // Setting the same source again keeps the current generator and its position.
            if (this.source != value)
            {
                this.InvalidateGenerator();
                this.source = value;
            }
        }

        public int GetSource()
        {
            return this.source;
        }

        public void SetMaxValue(int value)
        {
            this.maxValue = value;
        }

        public int GetMaxValue()
        {
            return this.maxValue;
        }

        public void SetMinValue(int value)
        {
            this.minValue = value;
        }

        public int GetMinValue()
        {
            return this.minValue;
        }

        public void SetRandomBytesLength(int value)
        {
            this.randomBytesLength = value;
        }

        public int GetRandomBytesLength()
        {
            return this.randomBytesLength;
        }

        public void SetSeed(byte[] value)
        {
            this.InvalidateGenerator();
            // The seed is appended to, so repeated calls build a longer seed until Reset.
            this.seed.Append(value);
        }

        public byte[] GetSeed()
        {
            return this.seed.GetBuffer();
        }

        public int GetLastValue()
        {
            return this.lastValue;
        }

        public byte[] NextOutputBytes()
        {
            this.encodedBytes.Reset();
            // Encodes the last filled bytes according to OutputEncoding into a fresh result on
            // each call.
            SignatureHelpers.DecodeBuffer(this.outputBytes, this.outputEncoding, this.encodedBytes);
            return this.encodedBytes.ToArray();
        }

        public void FillRandomBytes()
        {
            if (this.randomBytesLength < 0)
            {
                throw new CodedException(105, "RandBytesLength must not be negative.");
            }
            // Builds the generator on first use; this also enforces min < max, even though byte
            // output does not use the range.
            if (this.generatorState == 0)
            {
                this.InitializeGenerator();
                this.generatorState = 1;
            }
            if (this.outputBytes.CountBytes() != this.randomBytesLength)
            {
                // Sizes the buffer to the requested length, 16 bytes unless changed.
                this.outputBytes.SetLength(this.randomBytesLength);
            }
            byte[] buffer = this.outputBytes.ToArray();
            switch (this.source)
            {
                case ProviderSource:
                    CryptographyHelper.FillRandomRangeFrom(this.cryptoRng, buffer, 0, buffer.Length);
                    // The provider path adds its bytes with Append, while the other sources store
                    // the whole array with SetArray.
                    this.outputBytes.Append(buffer, buffer.Length);
                    break;
                case DefaultSource:
                    this.blockGenerator.k(ref buffer);
                    this.outputBytes.SetArray(buffer);
                    break;
                case SourceSystem:
                    this.systemGenerator.NextBytes(buffer);
                    this.outputBytes.SetArray(buffer);
                    break;
                case SourceAlternate:
                    this.xorshiftGenerator.GetBytes(buffer);
                    this.outputBytes.SetArray(buffer);
                    break;
                case SourceRc4:
                    this.rc4Generator.GetBytes(buffer);
                    this.outputBytes.SetArray(buffer);
                    break;
                default:
                    // Unknown source numbers reach this throw, because InitializeGenerator builds
                    // nothing for them.
                    throw new CodedException(101, "Unsupported algorithm.");
            }
        }

        public void NextValue()
        {
            if (this.generatorState == 0)
            {
                this.InitializeGenerator();
                this.generatorState = 1;
            }
            // For the sources that produce bytes, four bytes are read as one number by ReadNumber.
            byte[] buffer = new byte[4];
            switch (this.source)
            {
                case ProviderSource:
                    CryptographyHelper.FillRandomRangeFrom(this.cryptoRng, buffer, 0, buffer.Length);
                    this.lastValue = SignatureHelpers.ReadNumber(buffer, 0, buffer.Length);
                    break;
                case DefaultSource:
                    this.lastValue = this.blockGenerator.p();
                    break;
                case SourceSystem:
                    // System.Random.Next yields a non-negative int, which ClampToRange then folds.
                    this.lastValue = this.systemGenerator.Next();
                    break;
                case SourceAlternate:
                    this.xorshiftGenerator.GetBytes(buffer);
                    this.lastValue = SignatureHelpers.ReadNumber(buffer, 0, buffer.Length);
                    break;
                case SourceRc4:
                    this.rc4Generator.GetBytes(buffer);
                    this.lastValue = SignatureHelpers.ReadNumber(buffer, 0, buffer.Length);
                    break;
                default:
                    throw new CodedException(101, "Unsupported algorithm.");
            }
            // Folds the draw into [min, max); ClampToRange holds the arithmetic.
            this.lastValue = this.ClampToRange(this.lastValue, this.minValue, this.maxValue);
        }

        public void Reset()
        {
            this.ResetState();
        }

        protected internal override string GetProperty(ConfigRequest request)
        {
            if (request.IsNamed("RC4SArray"))
            {
                // RC4SArray is read-only: writes are ignored and return an empty string.
                if (request.IsRead())
                {
                    ByteBuffer2 state = new ByteBuffer2();
                    this.WriteRc4State(state);
                    return state.GetText() ?? "";
                }
            }
            else if (request.IsNamed("OutputEncoding"))
            {
                if (request.IsRead())
                {
                    return this.outputEncoding + "";
                }
                this.outputEncoding = request.GetInt();
            }
            else
            {
                return base.GetProperty(request);
            }
            return "";
        }

        protected internal void ResetState()
        {
            this.InvalidateGenerator();
            // Defaults are a range of 0 to 100, 16 bytes per fill and an empty seed; the source
            // and OutputEncoding are kept.
            this.maxValue = 100;
            this.minValue = 0;
            this.seed.Reset();
            this.randomBytesLength = 16;
            this.lastValue = 0;
            this.outputBytes.Reset();
        }

        private void EnsureSeed()
        {
            if (this.seed.CountBytes() <= 0)
            {
                // An empty seed gets AppendInt with 256, so seeded sources never start from an
                // empty buffer.
                SignatureHelpers.AppendInt(this.seed, 256);
            }
        }

        private void InitializeGenerator()
        {
            // Min must be strictly below max, e.g. min 5 with max 5 throws code 105.
            if (this.minValue >= this.maxValue)
            {
                throw new CodedException(105, "Min must be less than max.");
            }
            this.EnsureSeed();
            if (this.source == DefaultSource)
            {
                // The block generator is created once and reseeded through g on every rebuild.
                if (this.blockGenerator == null)
                {
                    this.blockGenerator = new RandomBlockGenerator();
                }
                this.blockGenerator.g(this.seed.GetBuffer());
                return;
            }
            if (this.source == SourceSystem)
            {
                // A seed that parses to a non-zero integer is used directly; otherwise
                // StringUtil2.GetInt takes an int from the seed bytes.
                this.systemGenerator = new System.Random((this.seed.ParseInt() != 0) ? this.seed.ParseInt() : StringUtil2.GetInt(this.seed.GetBuffer(), 0, this.seed.CountBytes()));
                return;
            }
            if (this.source == SourceAlternate)
            {
                // A new XorshiftGenerator is made each rebuild, and the seed is not passed to it.
                this.xorshiftGenerator = new XorshiftGenerator();
                return;
            }
            if (this.source == SourceRc4)
            {
                this.rc4Generator = new Rc4KeyStream();
                this.rc4Generator.Initialize(this.seed.GetBuffer());
                return;
            }
            if (this.source == ProviderSource)
            {
                this.cryptoRng = CryptographyHelper.TryCreateRandomNumberGenerator("RNG");
            }
        }

        private int ClampToRange(int value, int min, int max)
        {
            if (min >= max)
            {
                throw new CodedException(105, "Min must be less than max.");
            }
            // Values already in [min, max) are kept; others use the absolute value modulo the
            // range width plus min, e.g. with min 0 and max 100, 137 gives 37 and -250 gives 50;
            // with min 10 and max 20, 35 gives 15.
            if (value < max && value >= min)
            {
                return value;
            }
            return ((value < 0) ? -value : value) % (max - min) + min;
        }

        private void InvalidateGenerator()
        {
            this.generatorState = 0;
        }

        private void WriteRc4State(ByteBuffer2 output)
        {
            if (this.source == SourceRc4)
            {
                int[] state = null;
                Rc4KeyStream generator = new Rc4KeyStream();
                if (this.generatorState == 0)
                {
                    // Before the first draw, the permutation comes from a temporary generator
                    // built from the seed, so reading it does not change the live state.
                    generator.Initialize(this.seed.GetBuffer());
                    state = generator.GetPermutation();
                }
                else
                {
                    state = this.rc4Generator.GetPermutation();
                }
                if (state != null)
                {
                    byte[] bytes = new byte[256];
                    for (int index = 0; index < 256; index++)
                    {
                        // Each of the 256 entries is cut to its low 8 bits before ComputeHashBytes
                        // encodes them into output.
                        bytes[index] = (byte)(state[index] & 255);
                    }
                    SignatureHelpers.ComputeHashBytes(bytes, 256, output);
                }
            }
        }

    }
}
