/*
 * Computes SHA-512 digests, and through the derived class SHA-384 digests, as a HashAlgorithm.
 * HashCore copies input bytes into a 128-byte block buffer and counts message bits in a 128-bit
 * counter, running ProcessBlock each time the buffer fills. HashFinal pads once, compresses the
 * last block or blocks, and writes the eight 64-bit state words out big-endian, truncated to
 * HashSizeValue bits. All state lives in HashState and the shared buffer object, so Initialize
 * must run before the first HashCore.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace DataAccess
{
	internal class Sha512Hasher : HashAlgorithm
	{
		/// <summary>
		/// Eight 64-bit chaining words; ProcessBlock adds each block's result into them, and
		/// HashFinal serializes them.
		/// </summary>
		protected ulong[] HashState;
		/// <summary>
		/// High 64 bits of the message bit count; buffer.Position holds the low 64 bits.
		/// </summary>
		private ulong bitCountHigh;
		/// <summary>
		/// Set once the whole 128-bit counter wraps to zero, after which HashCore takes no more
		/// bytes.
		/// </summary>
		private bool counterOverflow;
		/// <summary>
		/// Holds the pending block bytes (Data, Count), the low bit count (Position) and whether
		/// the digest has been finalized (IsComplete).
		/// </summary>
		private ConnectionOptions.ReadBuffer buffer;

		/// <summary>
		/// The 80 per-round constants indexed by ProcessBlock, one for each round.
		/// </summary>
		public static ulong[] RoundConstants;

		public Sha512Hasher()
		{
			buffer = new ConnectionOptions.ReadBuffer();
			HashState = new ulong[8];
			buffer.Count = 0;
			buffer.Data = new byte[128];
			bitCountHigh = 0UL;
			buffer.Position = 0UL;
			buffer.IsComplete = false;
			counterOverflow = false;
			HashSizeValue = 512;
			// Any exception from this call is caught and ignored, so construction still succeeds.
			try
			{
				MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(this, 131, '\u0087');
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Overwrites the target's existing arrays element by element, so the target must already
		/// have an 8-word state and a 128-byte block buffer, as any constructed instance does.
		/// </summary>
		protected void CopyStateTo(Sha512Hasher target)
		{
			for (int i = 0; i < HashState.Length; i++)
			{
				target.HashState[i] = HashState[i];
			}
			target.buffer.Count = buffer.Count;
			for (int i = 0; i < buffer.Data.Length; i++)
			{
				target.buffer.Data[i] = buffer.Data[i];
			}
			target.bitCountHigh = bitCountHigh;
			target.buffer.Position = buffer.Position;
			target.buffer.IsComplete = buffer.IsComplete;
			target.counterOverflow = counterOverflow;
		}

		/// <summary>
		/// Builds a fresh instance and copies the full running state into it, so both hashers can
		/// continue independently from the same point.
		/// </summary>
		public virtual object Duplicate()
		{
			Sha512Hasher copy = new Sha512Hasher();
			this.CopyStateTo(copy);
			return copy;
		}

		/// <summary>
		/// Resets the counters, the buffered byte count and the finalized flag, and loads the fixed
		/// starting values of the chaining state.
		/// </summary>
		public override void Initialize()
		{
			buffer.Position = 0UL;
			bitCountHigh = 0UL;
			buffer.Count = 0;
			HashState[0] = 7640891576956012808UL;
			HashState[1] = 13503953896175478587UL;
			HashState[2] = 4354685564936845355UL;
			HashState[3] = 11912009170470909681UL;
			HashState[4] = 5840696475078001361UL;
			HashState[5] = 11170449401992604703UL;
			HashState[6] = 2270897969802886507UL;
			HashState[7] = 6620516959819538809UL;
			buffer.IsComplete = false;
			counterOverflow = false;
		}

		private ulong RotateRight(ulong value, int bits)
		{
			return value >> bits | value << 64 - bits;
		}

		/// <summary>
		/// Pads only on the first call after input; a second call skips padding and serializes the
		/// same state again. Old block bytes are wiped after padding.
		/// </summary>
		protected override byte[] HashFinal()
		{
			if (!buffer.IsComplete)
			{
				PadMessage();
				for (int i = 0; i < buffer.Data.Length; i++)
				{
					buffer.Data[i] = 0;
				}
				buffer.Position = 0UL;
				bitCountHigh = 0UL;
				buffer.IsComplete = true;
			}
			HashValue = new byte[HashSizeValue / 8];
			for (int i = 0; i < HashValue.Length; i++)
			{
				// Byte i comes from word i/8, most significant byte first; for i = 9 the shift is
				// ((7 - 9) & 7) * 8 = 48, the second-highest byte of word 1. With HashSizeValue
				// 384 only 48 bytes, words 0 to 5, are written.
				HashValue[i] = (byte)(HashState[i >> 3] >> (((7 - i) & 7) << 3));
			}
			return HashValue;
		}

		protected override void HashCore(byte[] array, int offset, int count)
		{
			if (array == null)
			{
				throw new ArgumentNullException(ResponseParser.DecodeStringAlternate(5, 333518430, '\u00e3'));
			}
			// Each byte adds 8 to the low counter; a wrap to zero carries into bitCountHigh,
			// giving a 128-bit bit length.
			while (count > 0 && !counterOverflow)
			{
				count--;
				buffer.Data[buffer.Count++] = array[offset++];
				buffer.Position += 8UL;
				if (buffer.Position == 0UL)
				{
					bitCountHigh++;
					if (bitCountHigh == 0UL)
					{
						counterOverflow = true;
					}
				}
				// A full 128-byte block is compressed at once, and ProcessBlock resets Count to 0.
				if (buffer.Count == 128)
				{
					ProcessBlock();
				}
			}
		}

		private void ProcessBlock()
		{
			ulong[] words = new ulong[80];
			// Reads the block as sixteen big-endian 64-bit words.
			for (int t = 0; t < 16; t++)
			{
				int index = t * 8;
				words[t] = (ulong)buffer.Data[index] << 56
					| (ulong)buffer.Data[index + 1] << 48
					| (ulong)buffer.Data[index + 2] << 40
					| (ulong)buffer.Data[index + 3] << 32
					| (ulong)buffer.Data[index + 4] << 24
					| (ulong)buffer.Data[index + 5] << 16
					| (ulong)buffer.Data[index + 6] << 8
					| buffer.Data[index + 7];
			}
			// Expands the schedule to 80 words, each from four earlier words mixed by rotates and
			// shifts.
			for (int t = 16; t < 80; t++)
			{
				ulong sigma0 = RotateRight(words[t - 15], 1) ^ RotateRight(words[t - 15], 8) ^ words[t - 15] >> 7;
				ulong sigma1 = RotateRight(words[t - 2], 19) ^ RotateRight(words[t - 2], 61) ^ words[t - 2] >> 6;
				words[t] = words[t - 16] + sigma0 + words[t - 7] + sigma1;
			}

			ulong a = HashState[0];
			ulong b = HashState[1];
			ulong c = HashState[2];
			ulong d = HashState[3];
			ulong e = HashState[4];
			ulong f = HashState[5];
			ulong g = HashState[6];
			ulong h = HashState[7];

			// Eighty rounds; each new a and e mix the round constant and schedule word, and the
			// other registers shift down by one.
			for (int t = 0; t < 80; t++)
			{
				ulong bigSigma0 = RotateRight(a, 28) ^ RotateRight(a, 34) ^ RotateRight(a, 39);
				ulong majority = a & b ^ a & c ^ b & c;
				ulong temp2 = bigSigma0 + majority;
				ulong bigSigma1 = RotateRight(e, 14) ^ RotateRight(e, 18) ^ RotateRight(e, 41);
				ulong choice = e & f ^ ~e & g;
				ulong temp1 = h + bigSigma1 + choice + RoundConstants[t] + words[t];
				h = g;
				g = f;
				f = e;
				e = d + temp1;
				d = c;
				c = b;
				b = a;
				a = temp1 + temp2;
			}

			// Adds the round results into the chaining state, wrapping on overflow as unsigned
			// arithmetic does.
			HashState[0] += a;
			HashState[1] += b;
			HashState[2] += c;
			HashState[3] += d;
			HashState[4] += e;
			HashState[5] += f;
			HashState[6] += g;
			HashState[7] += h;
			buffer.Count = 0;
		}

		/// <summary>
		/// Appends a 0x80 byte and zeros, then the 128-bit bit length in the last 16 bytes of a
		/// block.
		/// </summary>
		private void PadMessage()
		{
			// With at most 111 bytes buffered, the marker and zeros fit before byte 112, leaving
			// room for the length in this block.
			if (buffer.Count <= 111)
			{
				buffer.Data[buffer.Count++] = 128;
				while (buffer.Count < 112)
				{
					buffer.Data[buffer.Count++] = 0;
				}
			}
			else
			{
				// With 112 to 127 bytes buffered the length does not fit: for Count 120 the marker
				// goes at 120, zeros fill to 128, that block is compressed, and a second block of
				// zeros to 112 holds the length.
				buffer.Data[buffer.Count++] = 128;
				while (buffer.Count < 128)
				{
					buffer.Data[buffer.Count++] = 0;
				}
				ProcessBlock();
				while (buffer.Count < 112)
				{
					buffer.Data[buffer.Count++] = 0;
				}
			}
			// The high counter word goes to bytes 112 to 119 and the low word to 120 to 127, both
			// big-endian.
			for (int i = 0; i < 8; i++)
			{
				int shift = 56 - i * 8;
				buffer.Data[112 + i] = (byte)(bitCountHigh >> shift);
				buffer.Data[120 + i] = (byte)(buffer.Position >> shift);
			}
			ProcessBlock();
		}

		/// <summary>
		/// Calls QueryNormalizer2.RegisterResourceResolver, then fills the 80-entry round constant
		/// table before any instance can use it.
		/// </summary>
		static Sha512Hasher()
		{
			QueryNormalizer2.RegisterResourceResolver();
			Sha512Hasher.RoundConstants = new ulong[]
			{
				4794697086780616226UL,
				8158064640168781261UL,
				13096744586834688815UL,
				16840607885511220156UL,
				4131703408338449720UL,
				6480981068601479193UL,
				10538285296894168987UL,
				12329834152419229976UL,
				15566598209576043074UL,
				1334009975649890238UL,
				2608012711638119052UL,
				6128411473006802146UL,
				8268148722764581231UL,
				9286055187155687089UL,
				11230858885718282805UL,
				13951009754708518548UL,
				16472876342353939154UL,
				17275323862435702243UL,
				1135362057144423861UL,
				2597628984639134821UL,
				3308224258029322869UL,
				5365058923640841347UL,
				6679025012923562964UL,
				8573033837759648693UL,
				10970295158949994411UL,
				12119686244451234320UL,
				12683024718118986047UL,
				13788192230050041572UL,
				14330467153632333762UL,
				15395433587784984357UL,
				489312712824947311UL,
				1452737877330783856UL,
				2861767655752347644UL,
				3322285676063803686UL,
				5560940570517711597UL,
				5996557281743188959UL,
				7280758554555802590UL,
				8532644243296465576UL,
				9350256976987008742UL,
				10552545826968843579UL,
				11727347734174303076UL,
				12113106623233404929UL,
				14000437183269869457UL,
				14369950271660146224UL,
				15101387698204529176UL,
				15463397548674623760UL,
				17586052441742319658UL,
				1182934255886127544UL,
				1847814050463011016UL,
				2177327727835720531UL,
				2830643537854262169UL,
				3796741975233480872UL,
				4115178125766777443UL,
				5681478168544905931UL,
				6601373596472566643UL,
				7507060721942968483UL,
				8399075790359081724UL,
				8693463985226723168UL,
				9568029438360202098UL,
				10144078919501101548UL,
				10430055236837252648UL,
				11840083180663258601UL,
				13761210420658862357UL,
				14299343276471374635UL,
				14566680578165727644UL,
				15097957966210449927UL,
				16922976911328602910UL,
				17689382322260857208UL,
				500013540394364858UL,
				748580250866718886UL,
				1242879168328830382UL,
				1977374033974150939UL,
				2944078676154940804UL,
				3659926193048069267UL,
				4368137639120453308UL,
				4836135668995329356UL,
				5532061633213252278UL,
				6448918945643986474UL,
				6902733635092675308UL,
				7801388544844847127UL
			};
		}
	}

	/// <summary>
	/// Shares the whole block algorithm with its base and changes only the output length and the
	/// starting state.
	/// </summary>
	internal sealed class Sha384Hasher : Sha512Hasher
	{
		public Sha384Hasher()
		{
			HashSizeValue = 384;
			try
			{
				MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(this, 256, '\u0104');
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Overridden so the copy stays a Sha384Hasher with HashSizeValue 384; the base version
		/// would give a 512-bit hasher.
		/// </summary>
		public override object Duplicate()
		{
			Sha384Hasher copy = new Sha384Hasher();
			this.CopyStateTo(copy);
			return copy;
		}

		/// <summary>
		/// Runs the base reset for counters and flags, then replaces all eight starting state
		/// words.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			this.HashState[0] = 14680500436340154072UL;
			this.HashState[1] = 7105036623409894663UL;
			this.HashState[2] = 10473403895298186519UL;
			this.HashState[3] = 1526699215303891257UL;
			this.HashState[4] = 7436329637833083697UL;
			this.HashState[5] = 10282925794625328401UL;
			this.HashState[6] = 15784041429090275239UL;
			this.HashState[7] = 5167115440072839076UL;
		}

		static Sha384Hasher()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
