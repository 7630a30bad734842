/*
 * Compresses bytes with LZ77 matching over hash chains, feeding literals and back-references to a
 * DeflateBlockWriter2 and writing finished blocks into the BitWriter juq as Read is called.
 * FillWindow copies input into the array o, sliding it down and rebasing the chains once juo
 * passes 32768. DeflateFast then moves juo forward, looking up three-byte hashes in HashHead and
 * following PrevChain through FindLongestMatch, with a one-byte lazy check before each match. When
 * jur is 1 or 3, Read finishes the input through FlushRemaining. HashHead and PrevChain hold
 * positions in o, so they must be shifted whenever the data is.
 */
using System;

namespace App.Messaging
{
	internal sealed class CompressionStream : DeflaterBase
	{
		/// <summary>
		/// Hash masks with 16383, so the lookup covers the whole table only while this stays 16384.
		/// </summary>
		public static int HashSize = 16384;
		internal DeflateBlockWriter2 Encoder;
		internal int MaxMatch;
		internal short[] HashHead;
		internal short[] PrevChain;
		internal int BestMatchLength;
		internal int BestMatchPosition;
		/// <summary>
		/// Chain-search limits indexed by compression level minus one; SetLevel picks one.
		/// </summary>
		private int[] searchDepths;
		internal int SearchDepth;
		public CompressionStream()
		{
			this.searchDepths = new int[]
			{
				6,
				20,
				45,
				80,
				200,
				DeflaterBase.h
			};
			// A default depth of 80 matches level 4 in searchDepths.
			this.SearchDepth = 80;
			this.Encoder = new DeflateBlockWriter2();
			this.juq = new BitWriter();
			this.jur = 0;
			base.D = 0L;
			base.o = new byte[g];
			this.juo = 0;
			this.E = 0;
			this.HashHead = new short[HashSize];
			for (int i = 0; i < HashSize; i++)
			{
				this.HashHead[i] = -1;
			}
			this.PrevChain = new short[g];
			for (int j = 0; j < g; j++)
			{
				this.PrevChain[j] = -1;
			}
			this.Reset();
		}
		public void SetLevel(int level)
		{
			// Levels outside 1 to 6 are clamped, so level 0 uses 6 and level 9 uses
			// DeflaterBase.h.
			if (level < 1)
			{
				level = 1;
			}
			if (level > 6)
			{
				level = 6;
			}
			this.SearchDepth = this.searchDepths[level - 1];
		}
		private int Hash(int first, int second, int third)
		{
			// Mixes three bytes into 14 bits; for bytes 1, 2, 3 the value is 64 ^ 16 ^ 3 = 83.
			return (first << 6 ^ second << 3 ^ third) & 16383;
		}
		private void InsertString(int first, int second, int third, int position)
		{
			// Pushes position onto the front of its chain: the old head goes into
			// PrevChain[position], so FindLongestMatch walks from newest to oldest.
			int hash = (first << 6 ^ second << 3 ^ third) & 16383;
			short previous = this.HashHead[hash];
			this.HashHead[hash] = (short)position;
			this.PrevChain[position] = previous;
		}
		private void SlideWindow(int offset)
		{
			for (int j = 0; j < HashSize; j++)
			{
				// A stored -1 masks to g, which marks an empty slot here and in every chain walk.
				int head = (int)(this.HashHead[j] & g);
				if (head != g)
				{
					// Positions before offset have been copied out of o, so they are dropped; the
					// rest move down by offset to match the shifted bytes.
					if (head < offset)
					{
						this.HashHead[j] = -1;
					}
					else
					{
						this.HashHead[j] -= (short)offset;
					}
				}
			}
			// Links for the kept positions move down to slot k - offset, and links into the
			// discarded part are cut to -1.
			for (int k = offset; k < this.juo; k++)
			{
				int previous = (int)(this.PrevChain[k] & g);
				if (previous == g || previous < offset)
				{
					this.PrevChain[k - offset] = -1;
				}
				else
				{
					this.PrevChain[k - offset] = (short)(previous - offset);
				}
			}
		}
		public override void Reset()
		{
			base.Reset();
			this.Encoder.Reset();
			for (int i = 0; i < HashSize; i++)
			{
				this.HashHead[i] = -1;
			}
			for (int j = 0; j < g; j++)
			{
				this.PrevChain[j] = -1;
			}
		}
		private void FindLongestMatch(int hash, int lookahead)
		{
			int chainLength = this.SearchDepth;
			int candidate = (int)(this.HashHead[hash] & g);
			// With lookahead 1 the search starts one byte after juo, as DeflateFast's lazy check
			// needs.
			int current = this.juo + lookahead;
			// Stops at an empty link, at a candidate more than 32768 bytes behind current, or when
			// the depth is used up.
			while (candidate != g && candidate >= current - 32768 && chainLength-- > 0)
			{
				// Checking the byte at the current best length first skips candidates that cannot
				// beat it without a full compare.
				if (base.o[candidate + this.BestMatchLength] == base.o[current + this.BestMatchLength])
				{
					int length;
					// Counts equal bytes up to MaxMatch; reaching MaxMatch ends the search, since
					// no longer match is allowed.
					for (length = 0; length < this.MaxMatch && base.o[candidate + length] == base.o[current + length]; length++)
					{
					}
					if (length > this.BestMatchLength)
					{
						this.BestMatchLength = length;
						this.BestMatchPosition = candidate;
						if (length == this.MaxMatch)
						{
							break;
						}
					}
				}
				if (--chainLength == 0)
				{
					// When the depth runs out, the link from this candidate is cut, so later walks
					// through it stop here.
					this.PrevChain[candidate] = -1;
					return;
				}
				candidate = (int)(this.PrevChain[candidate] & g);
			}
		}
		private bool DeflateFast(bool partial)
		{
			bool full = false;
			// The loop stops W + 2 bytes short of E; only FlushRemaining, with its bounded
			// MaxMatch, handles bytes past this limit.
			int limit = this.E - DeflaterBase.W - 2;
			this.MaxMatch = 258;
			while (this.juo < limit)
			{
				int hash = this.Hash((int)base.o[this.juo], (int)base.o[this.juo + 1], (int)base.o[this.juo + 2]);
				// Reset before each search because FindLongestMatch only replaces it with a longer
				// match.
				this.BestMatchLength = 0;
				if (this.HashHead[hash] != -1)
				{
					this.FindLongestMatch(hash, 0);
				}
				// Only matches of three or more bytes are encoded; shorter ones take the literal
				// branch.
				if (this.BestMatchLength > 2)
				{
					int firstLength = this.BestMatchLength;
					// Lazy check: BestMatchLength is not reset, so the search at juo + 1 only wins
					// with a longer match, e.g. 4 then 6; juo is then sent as a literal and the
					// 6-byte match is emitted from the next position.
					hash = this.Hash((int)base.o[this.juo + 1], (int)base.o[this.juo + 2], (int)base.o[this.juo + 3]);
					if (this.HashHead[hash] != -1)
					{
						this.FindLongestMatch(hash, 1);
						if (firstLength < this.BestMatchLength)
						{
							this.InsertString((int)base.o[this.juo], (int)base.o[this.juo + 1], (int)base.o[this.juo + 2], this.juo);
							full = this.Encoder.AddLiteral((int)base.o[this.juo++] & 255);
							if (full)
							{
								return true;
							}
						}
					}
					this.InsertString((int)base.o[this.juo], (int)base.o[this.juo + 1], (int)base.o[this.juo + 2], this.juo);
					// The distance is juo minus the match start, e.g. juo 1000 with a match at 990
					// gives 10.
					full = this.Encoder.AddMatch(this.BestMatchLength, this.juo - this.BestMatchPosition);
					int matchEnd = this.juo + this.BestMatchLength;
					this.juo++;
					// On a full block juo still jumps past the match, so those positions never
					// enter the chains.
					if (full)
					{
						this.juo = matchEnd;
						return true;
					}
					// Each remaining position inside the match is added to the chains so later
					// data can refer back to it.
					while (this.juo < matchEnd)
					{
						hash = ((int)base.o[this.juo] << 6 ^ (int)base.o[this.juo + 1] << 3 ^ (int)base.o[this.juo + 2]) & 16383;
						int previous = (int)this.HashHead[hash];
						this.HashHead[hash] = (short)this.juo;
						this.PrevChain[this.juo] = (short)previous;
						this.juo++;
					}
				}
				else
				{
					hash = ((int)base.o[this.juo] << 6 ^ (int)base.o[this.juo + 1] << 3 ^ (int)base.o[this.juo + 2]) & 16383;
					int previous = (int)this.HashHead[hash];
					this.HashHead[hash] = (short)this.juo;
					this.PrevChain[this.juo] = (short)previous;
					full = this.Encoder.AddLiteral((int)base.o[this.juo++] & 255);
				}
				if (full)
				{
					return true;
				}
			}
			// With partial set, the tail is left for a later call; otherwise FlushRemaining
			// processes it now.
			if (partial)
			{
				return false;
			}
			this.FlushRemaining();
			return true;
		}
		private void FlushRemaining()
		{
			bool full = true;
			while (this.juo < this.E - 2)
			{
				int hash = this.Hash((int)base.o[this.juo], (int)base.o[this.juo + 1], (int)base.o[this.juo + 2]);
				this.BestMatchLength = 0;
				if (this.HashHead[hash] != -1)
				{
					// MaxMatch is capped at the bytes left before E, so a match never reads past
					// the data, e.g. 100 bytes left caps it at 100.
					this.MaxMatch = ((this.E - this.juo < 258) ? (this.E - this.juo) : 258);
					this.FindLongestMatch(hash, 0);
				}
				this.InsertString((int)base.o[this.juo], (int)base.o[this.juo + 1], (int)base.o[this.juo + 2], this.juo);
				if (this.BestMatchLength >= 3)
				{
					full = this.Encoder.AddMatch(this.BestMatchLength, this.juo - this.BestMatchPosition);
					int matchEnd = this.juo + this.BestMatchLength;
					this.juo++;
					while (this.juo < matchEnd)
					{
						// Positions within two bytes of E have no three-byte hash and are not
						// inserted.
						if (this.juo < this.E - 2)
						{
							this.InsertString((int)base.o[this.juo], (int)base.o[this.juo + 1], (int)base.o[this.juo + 2], this.juo);
						}
						this.juo++;
					}
				}
				else
				{
					full = this.Encoder.AddLiteral((int)base.o[this.juo++] & 255);
				}
				// A full block stops the flush part-way; Read then sees juo != E and writes a
				// non-final block.
				if (full)
				{
					return;
				}
			}
			// The last bytes, fewer than three, are sent as literals.
			while (this.juo < this.E)
			{
				full = this.Encoder.AddLiteral((int)base.o[this.juo++] & 255);
				if (full)
				{
					return;
				}
			}
		}
		private void FillWindow()
		{
			// When the remaining input would not fit and juo is past 32768, the data shifts so juo
			// lands at 32768, keeping 32768 bytes behind it for back-references; e.g. juo 40000
			// gives offset 7232.
			if (this.E + base.N - this.jup >= g && this.juo > 32768)
			{
				int offset = this.juo - 32768;
				ArrayUtil.Copy(base.o, offset, base.o, 0, this.E - offset);
				this.SlideWindow(offset);
				this.juo -= offset;
				this.E -= offset;
			}
			// Copies as much of A from jup as the room left in o allows.
			int count = System.Math.Min(g - this.E, base.N - this.jup);
			ArrayUtil.Copy(base.A, this.jup, base.o, this.E, count);
			this.E += count;
			this.jup += count;
		}
		public override int Read(byte[] buffer, int offset, int count)
		{
			if (!this.juq.H())
			{
				return this.p(buffer, offset, count);
			}
			if (this.jup < base.N)
			{
				this.FillWindow();
			}
			// DeflateFast(true) returns true only when the encoder block fills; that block is
			// written as non-final.
			if (this.juo + DeflaterBase.W <= this.E && this.DeflateFast(true))
			{
				this.Encoder.WriteBlock(this.juq, false);
				this.Encoder.Reset();
				return this.p(buffer, offset, count);
			}
			// jur 1 and 3 flush all remaining input; 1 writes the block as last and calls juq.E(),
			// then moves to 2, while 3 returns to 0.
			if (this.jur == 1 || this.jur == 3)
			{
				this.DeflateFast(false);
				// The block filled before the tail was done, so it is written as non-final and the
				// flush resumes on the next Read.
				if (this.juo != this.E)
				{
					this.Encoder.WriteBlock(this.juq, false);
					this.Encoder.Reset();
					return this.p(buffer, offset, count);
				}
				this.Encoder.WriteBlock(this.juq, this.jur == 1);
				this.Encoder.Reset();
				if (this.jur == 1)
				{
					this.juq.E();
				}
				this.jur = ((this.jur == 1) ? 2 : 0);
				return this.p(buffer, offset, count);
			}
			else
			{
				// State 2 keeps returning output through p; any other state returns 0.
				if (this.jur == 2)
				{
					return this.p(buffer, offset, count);
				}
				return 0;
			}
		}
	}
}
