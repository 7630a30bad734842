/*
 * Computes a SHA-512 digest. HashCore copies bytes into a 128-byte buffer, runs ProcessBlock on
 * each full block and counts bits across two 64-bit counters. HashFinal pads once, then writes the
 * state words big-endian, truncated to HashSizeBits/8 bytes. Subclasses only override Reset to
 * load other initial words and set a shorter HashSizeBits, so every variant shares this buffering,
 * padding and compression.
 */
using System;
using App.Messaging;

namespace App.Messaging
{
	internal class Sha512Digest : DigestBase
	{
		/// <summary>
		/// Next free buffer slot, 0 to 127; ProcessBlock sets it back to 0.
		/// </summary>
		private int bufferOffset;

		private const int BlockSizeBytes = 128;

		/// <summary>
		/// The high and low counters together form a 128-bit bit count, and the low counter carries
		/// into the high one.
		/// </summary>
		private ulong highBitCount;

		private ulong lowBitCount;

		/// <summary>
		/// Set after padding, so padding happens at most once per Reset.
		/// </summary>
		private bool finalized;

		/// <summary>
		/// Set when the 128-bit count wraps; HashCore then drops all further input.
		/// </summary>
		private bool overflowed;

		/// <summary>
		/// Protected so that the Reset overrides in subclasses can replace the initial words after
		/// base.Reset.
		/// </summary>
		protected ulong[] state = new ulong[8];

		private byte[] buffer = new byte[128];

		public Sha512Digest()
		{
			this.HashSizeBits = 512;
			try
			{
				// Reset is virtual, so while a subclass is being built this call already runs the
				// subclass override.
				this.Reset();
			}
			catch (Exception)
			{
			}
		}

		protected void CopyTo(Sha512Digest target)
		{
			// Used by each Copy override; the target's constructor has already allocated its
			// 8-word state and 128-byte buffer.
			for (int i = 0; i < this.state.Length; i++)
			{
				target.state[i] = this.state[i];
			}
			target.bufferOffset = this.bufferOffset;
			for (int i = 0; i < this.buffer.Length; i++)
			{
				target.buffer[i] = this.buffer[i];
			}
			target.highBitCount = this.highBitCount;
			target.lowBitCount = this.lowBitCount;
			target.finalized = this.finalized;
			target.overflowed = this.overflowed;
		}

		public virtual object Copy()
		{
			Sha512Digest copy = new Sha512Digest();
			this.CopyTo(copy);
			return copy;
		}

		public override void Reset()
		{
			this.lowBitCount = 0uL;
			this.highBitCount = 0uL;
			this.bufferOffset = 0;
			// Loads the fixed initial chaining words and clears the counters and flags, so the
			// instance can be reused.
			this.state[0] = 7640891576956012808uL;
			this.state[1] = 13503953896175478587uL;
			this.state[2] = 4354685564936845355uL;
			this.state[3] = 11912009170470909681uL;
			this.state[4] = 5840696475078001361uL;
			this.state[5] = 11170449401992604703uL;
			this.state[6] = 2270897969802886507uL;
			this.state[7] = 6620516959819538809uL;
			this.finalized = false;
			this.overflowed = false;
		}

		private ulong RotateRight(ulong value, int bits)
		{
			// bits is always between 1 and 61 here, so neither shift is 0 or 64.
			return (value >> bits) | (value << 64 - bits);
		}

		protected override byte[] HashFinal()
		{
			if (!this.finalized)
			{
				// After padding, the buffer and counters are wiped, so only the state holds the
				// result.
				this.AddPadding();
				for (int i = 0; i < this.buffer.Length; i++)
				{
					this.buffer[i] = 0;
				}
				this.lowBitCount = 0uL;
				this.highBitCount = 0uL;
				this.finalized = true;
			}
			this.HashBytes = new byte[this.HashSizeBits / 8];
			for (int i = 0; i < this.HashBytes.Length; i++)
			{
				// Big-endian output; for example, i = 10 reads state[1] >> ((7 − 2) << 3) =
				// state[1] >> 40. A 224-bit size takes 28 bytes: words 0 to 2 plus the top four
				// bytes of word 3.
				this.HashBytes[i] = (byte)(this.state[i >> 3] >> ((7 - (i & 7) << 3)));
			}
			return this.HashBytes;
		}

		protected override void HashCore(byte[] data, int offset, int count)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			// The loop ends early once overflowed is set, and any remaining bytes are skipped
			// without an error.
			while (count-- > 0 && !this.overflowed)
			{
				this.buffer[this.bufferOffset++] = data[offset++];
				// Each byte adds 8 bits; lowBitCount wraps to 0 after every 2^61 bytes, which
				// carries into highBitCount.
				this.lowBitCount += 8uL;
				if (this.lowBitCount == 0uL)
				{
					this.highBitCount += 1uL;
					if (this.highBitCount == 0uL)
					{
						this.overflowed = true;
					}
				}
				// A full block is processed at once, so bufferOffset is always below 128 between
				// calls.
				if (this.bufferOffset == 128)
				{
					this.ProcessBlock();
				}
			}
		}

		private void ProcessBlock()
		{
			ulong[] schedule = new ulong[80];
			for (int i = 0; i < 16; i++)
			{
				// Words are loaded big-endian from eight bytes; each mask keeps exactly one byte
				// in its shifted slot.
				schedule[i] = ((ulong)this.buffer[i * 8] << 56 & 18374686479671623680uL);
				schedule[i] |= ((ulong)this.buffer[i * 8 + 1] << 48 & 71776119061217280uL);
				schedule[i] |= ((ulong)this.buffer[i * 8 + 2] << 40 & 280375465082880uL);
				schedule[i] |= ((ulong)this.buffer[i * 8 + 3] << 32 & 1095216660480uL);
				schedule[i] |= ((ulong)((ulong)this.buffer[i * 8 + 4] << 24) & 4278190080uL);
				schedule[i] |= ((ulong)((ulong)this.buffer[i * 8 + 5] << 16) & 16711680uL);
				schedule[i] |= ((ulong)((ulong)this.buffer[i * 8 + 6] << 8) & 65280uL);
				schedule[i] |= (ulong)this.buffer[i * 8 + 7] & 255uL;
			}
			for (int i = 16; i < 80; i++)
			{
				// Expands the 16 loaded words to 80, each one built from words i−16, i−15, i−7 and
				// i−2.
				ulong sigma0 = this.RotateRight(schedule[i - 15], 1) ^ this.RotateRight(schedule[i - 15], 8) ^ schedule[i - 15] >> 7;
				ulong sigma1 = this.RotateRight(schedule[i - 2], 19) ^ this.RotateRight(schedule[i - 2], 61) ^ schedule[i - 2] >> 6;
				schedule[i] = schedule[i - 16] + sigma0 + schedule[i - 7] + sigma1;
			}
			ulong hashA = this.state[0];
			ulong hashB = this.state[1];
			ulong hashC = this.state[2];
			ulong hashD = this.state[3];
			ulong hashE = this.state[4];
			ulong hashF = this.state[5];
			ulong hashG = this.state[6];
			ulong hashH = this.state[7];
			// Each of the 80 rounds uses RoundConstants[i] and schedule[i], then shifts the eight
			// working values down by one.
			for (int i = 0; i < 80; i++)
			{
				ulong bigSigma0 = this.RotateRight(hashA, 28) ^ this.RotateRight(hashA, 34) ^ this.RotateRight(hashA, 39);
				ulong majority = (hashA & hashB) ^ (hashA & hashC) ^ (hashB & hashC);
				ulong temp2 = bigSigma0 + majority;
				ulong bigSigma1 = this.RotateRight(hashE, 14) ^ this.RotateRight(hashE, 18) ^ this.RotateRight(hashE, 41);
				ulong choice = (hashE & hashF) ^ (~hashE & hashG);
				ulong temp1 = hashH + bigSigma1 + choice + RoundConstants[i] + schedule[i];
				hashH = hashG;
				hashG = hashF;
				hashF = hashE;
				hashE = hashD + temp1;
				hashD = hashC;
				hashC = hashB;
				hashB = hashA;
				hashA = temp1 + temp2;
			}
			// Adds the block result into the chaining words, relying on ulong addition wrapping
			// modulo 2^64.
			this.state[0] += hashA;
			this.state[1] += hashB;
			this.state[2] += hashC;
			this.state[3] += hashD;
			this.state[4] += hashE;
			this.state[5] += hashF;
			this.state[6] += hashG;
			this.state[7] += hashH;
			this.bufferOffset = 0;
		}

		private void AddPadding()
		{
			// More than 111 used bytes leave no room for 128 plus the 16-byte length (112 + 16 =
			// 128). For example, at offset 120 the code writes 128 at 120 and zeros at 121–127,
			// processes the block, then writes zeros at 0–111.
			if (this.bufferOffset > 111)
			{
				this.buffer[this.bufferOffset++] = 128;
				while (this.bufferOffset < 128)
				{
					this.buffer[this.bufferOffset++] = 0;
				}
				this.ProcessBlock();
				while (this.bufferOffset < 112)
				{
					this.buffer[this.bufferOffset++] = 0;
				}
			}
			else
			{
				this.buffer[this.bufferOffset++] = 128;
				while (this.bufferOffset < 112)
				{
					this.buffer[this.bufferOffset++] = 0;
				}
			}
			// The 128-bit bit length goes in big-endian, high word first, filling bytes 112 to
			// 127.
			this.buffer[112] = (byte)(this.highBitCount >> 56);
			this.buffer[113] = (byte)(this.highBitCount >> 48);
			this.buffer[114] = (byte)(this.highBitCount >> 40);
			this.buffer[115] = (byte)(this.highBitCount >> 32);
			this.buffer[116] = (byte)(this.highBitCount >> 24);
			this.buffer[117] = (byte)(this.highBitCount >> 16);
			this.buffer[118] = (byte)(this.highBitCount >> 8);
			this.buffer[119] = (byte)this.highBitCount;
			this.buffer[120] = (byte)(this.lowBitCount >> 56);
			this.buffer[121] = (byte)(this.lowBitCount >> 48);
			this.buffer[122] = (byte)(this.lowBitCount >> 40);
			this.buffer[123] = (byte)(this.lowBitCount >> 32);
			this.buffer[124] = (byte)(this.lowBitCount >> 24);
			this.buffer[125] = (byte)(this.lowBitCount >> 16);
			this.buffer[126] = (byte)(this.lowBitCount >> 8);
			this.buffer[127] = (byte)this.lowBitCount;
			this.ProcessBlock();
		}

		/// <summary>
		/// ProcessBlock reads indexes 0 to 79; the array is public, static and mutable.
		/// </summary>
		public static ulong[] RoundConstants = new ulong[]
		{
			4794697086780616226uL, 8158064640168781261uL, 13096744586834688815uL, 16840607885511220156uL,
			4131703408338449720uL, 6480981068601479193uL, 10538285296894168987uL, 12329834152419229976uL,
			15566598209576043074uL, 1334009975649890238uL, 2608012711638119052uL, 6128411473006802146uL,
			8268148722764581231uL, 9286055187155687089uL, 11230858885718282805uL, 13951009754708518548uL,
			16472876342353939154uL, 17275323862435702243uL, 1135362057144423861uL, 2597628984639134821uL,
			3308224258029322869uL, 5365058923640841347uL, 6679025012923562964uL, 8573033837759648693uL,
			10970295158949994411uL, 12119686244451234320uL, 12683024718118986047uL, 13788192230050041572uL,
			14330467153632333762uL, 15395433587784984357uL, 489312712824947311uL, 1452737877330783856uL,
			2861767655752347644uL, 3322285676063803686uL, 5560940570517711597uL, 5996557281743188959uL,
			7280758554555802590uL, 8532644243296465576uL, 9350256976987008742uL, 10552545826968843579uL,
			11727347734174303076uL, 12113106623233404929uL, 14000437183269869457uL, 14369950271660146224uL,
			15101387698204529176uL, 15463397548674623760uL, 17586052441742319658uL, 1182934255886127544uL,
			1847814050463011016uL, 2177327727835720531uL, 2830643537854262169uL, 3796741975233480872uL,
			4115178125766777443uL, 5681478168544905931uL, 6601373596472566643uL, 7507060721942968483uL,
			8399075790359081724uL, 8693463985226723168uL, 9568029438360202098uL, 10144078919501101548uL,
			10430055236837252648uL, 11840083180663258601uL, 13761210420658862357uL, 14299343276471374635uL,
			14566680578165727644uL, 15097957966210449927uL, 16922976911328602910uL, 17689382322260857208uL,
			500013540394364858uL, 748580250866718886uL, 1242879168328830382uL, 1977374033974150939uL,
			2944078676154940804uL, 3659926193048069267uL, 4368137639120453308uL, 4836135668995329356uL,
			5532061633213252278uL, 6448918945643986474uL, 6902733635092675308uL, 7801388544844847127uL
		};
	}
}
