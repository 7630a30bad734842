/*
 * Computes a RIPEMD-160 digest through the HashAlgorithm streaming contract. HashCore counts the
 * input length and gathers bytes into a 64-byte buffer, handing each full buffer to ProcessBuffer,
 * which reads sixteen little-endian words and runs Compress. Compress pushes one block through two
 * parallel 80-step lines built from the round helpers and folds both results into the five
 * chaining words. HashFinal pads the tail with a marker bit and the bit length, compresses the
 * last one or two blocks and writes the chaining words out as 20 bytes. Initialize loads the
 * starting chaining values; the constructor itself only allocates the array.
 */
using MelmeTro.core.j2cs;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class Sha1Hasher : HashAlgorithm
	{
		/// <summary>
		/// Low 32 bits of the total input length in bytes; it stays within 0..4294967295 because
		/// HashCore wraps it and carries into state.rounds.
		/// </summary>
		private long count;

		/// <summary>
		/// Holds the bytes of a partial 64-byte block between HashCore calls; only the first
		/// state.keyWords bytes are meaningful.
		/// </summary>
		private byte[] buffer;

		/// <summary>
		/// Shared hashing state: rounds counts how many times count wrapped past 2^32 (the high
		/// part of the byte length), keyWords is the number of bytes waiting in buffer, and
		/// roundKeys holds the five 32-bit chaining words.
		/// </summary>
		private BlockEncryptor64.KeySchedule state;

		static Sha1Hasher()
		{
			// Runs once per type, before the first instance is built.
			QueryNormalizer2.RegisterResourceResolver();
		}

		public Sha1Hasher()
		{
			state = new BlockEncryptor64.KeySchedule();
			state.rounds = 0;
			count = 0L;
			state.keyWords = 0;
			buffer = new byte[64];
			// Five chaining words; they receive their starting values in Initialize, not here.
			state.roundKeys = new uint[5];
			// The digest length in bits, so HashFinal allocates 160 / 8 = 20 output bytes.
			HashSizeValue = 160;
			try
			{
				// Any exception thrown by this call is discarded, so construction always
				// completes.
				MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(this, 477, 'Ǚ');
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Builds a fresh instance and copies the length counters, the pending-byte count, every
		/// buffer byte and every chaining word element by element, so the copy can keep hashing
		/// independently without sharing either array.
		/// </summary>
		public object Clone()
		{
			Sha1Hasher copy = new Sha1Hasher();
			copy.state.rounds = state.rounds;
			copy.count = count;
			copy.state.keyWords = state.keyWords;
			for (int i = 0; i < buffer.Length; i++)
			{
				copy.buffer[i] = buffer[i];
			}
			for (int i = 0; i < state.roundKeys.Length; i++)
			{
				copy.state.roundKeys[i] = state.roundKeys[i];
			}
			return copy;
		}

		/// <summary>
		/// Resets the length counters and the pending-byte count and loads the five RIPEMD-160
		/// starting chaining values. The buffer bytes are not cleared; they are ignored because
		/// keyWords is zero.
		/// </summary>
		public override void Initialize()
		{
			state.keyWords = 0;
			state.rounds = 0;
			count = 0L;
			state.roundKeys[0] = 1732584193u;
			state.roundKeys[1] = 4023233417u;
			state.roundKeys[2] = 2562383102u;
			state.roundKeys[3] = 271733878u;
			state.roundKeys[4] = 3285377520u;
		}

		/// <summary>
		/// Pads and finishes the message without touching the buffer. Bytes still pending are count
		/// &amp; 63; this matches keyWords because 2^32 is a multiple of 64, so wrapping count
		/// never shifts the remainder.
		/// </summary>
		protected override byte[] HashFinal()
		{
			uint[] block = new uint[16];
			// Packs the pending bytes into little-endian words: byte i lands in word i / 4 at bit
			// offset 8 * (i mod 4).
			for (int i = 0; i < ((int)count & 63); i++)
			{
				block[i >> 2] |= (uint)((buffer[i] & 255) << (8 * (i & 3) & 31));
			}
			// Appends the 0x80 marker right after the last byte. Example: count = 3 gives word 0
			// and shift 8 * 3 + 7 = 31, i.e. a 0x80 byte at position 3.
			block[(int)count >> 2 & 15] |= 1u << 8 * ((int)count & 3) + 7;
			// Bytes 56..63 of the final block carry the length, so with more than 55 bytes pending
			// (plus the marker) there is no room; that block is compressed and a zeroed block
			// takes the length.
			if (((int)count & 63) > 55)
			{
				Compress(block);
				block = new uint[16];
			}
			// Length in bits, low word: count * 8 truncated to 32 bits. Example: count = 100 gives
			// 800.
			block[14] = (uint)((int)count << 3);
			// High word of the bit length: the top three bits of count shifted out by the
			// multiply, plus rounds * 8 because each wrap of count stands for 2^32 bytes = 2^35
			// bits.
			block[15] = (uint)((uint)count >> 29 | (uint)state.rounds << 3);
			Compress(block);
			// The chaining words are written little-endian in order, giving the 20-byte digest
			// that is also stored in HashValue.
			HashValue = new byte[HashSizeValue / 8];
			WriteUInt32(state.roundKeys[0], HashValue, 0);
			WriteUInt32(state.roundKeys[1], HashValue, 4);
			WriteUInt32(state.roundKeys[2], HashValue, 8);
			WriteUInt32(state.roundKeys[3], HashValue, 12);
			WriteUInt32(state.roundKeys[4], HashValue, 16);
			return HashValue;
		}

		/// <summary>
		/// Adds cbSize bytes starting at ibStart to the running message, compressing each 64-byte
		/// block as soon as it is complete and keeping any remainder in buffer for the next call or
		/// for HashFinal.
		/// </summary>
		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			if (array == null)
			{
				throw new ArgumentNullException(ResponseParser.DecodeStringAlternate(3, 333518424, '1'));
			}
			// Keeps the byte length as a two-part counter. Example: count = 4294967290 and cbSize
			// = 10 exceeds the limit, so rounds grows by one and count becomes 4294967300 -
			// 4294967296 = 4.
			if (count + cbSize <= 4294967295L)
			{
				count += cbSize;
			}
			else
			{
				state.rounds = state.rounds + 1;
				count = count + cbSize - 4294967295L - 1L;
			}
			while (cbSize > 0)
			{
				// True when this input can fill the rest of the buffer; with an empty buffer that
				// means at least 64 bytes remain.
				if (cbSize >= buffer.Length - state.keyWords)
				{
					// Receives the source, its offset, the buffer, the fill position and the
					// number of bytes needed to complete the block.
					ByteArrayBridge.CopyArray<Array, Array>(array, ibStart, buffer, state.keyWords, buffer.Length - state.keyWords, 538, 605);
					ProcessBuffer();
					// Both adjustments use keyWords before it is reset, so keyWords must be
					// cleared only after them; clearing it first would subtract a whole 64 bytes
					// instead of the part actually copied.
					cbSize -= buffer.Length - state.keyWords;
					ibStart += buffer.Length - state.keyWords;
					state.keyWords = 0;
				}
				else
				{
					// Fewer bytes remain than a block needs, so they are appended at the fill
					// position and the method returns without compressing.
					ByteArrayBridge.CopyArray<Array, Array>(array, ibStart, buffer, state.keyWords, cbSize, 996, 931);
					state.keyWords = state.keyWords + cbSize;
					return;
				}
			}
		}

		/// <summary>
		/// Turns the full 64-byte buffer into sixteen little-endian words and compresses them into
		/// the chaining state.
		/// </summary>
		private void ProcessBuffer()
		{
			uint[] block = new uint[16];
			int offset = 0;
			for (int i = 0; i < buffer.Length / 4; i++)
			{
				block[i] = ReadUInt32(buffer, offset);
				offset += 4;
			}
			Compress(block);
		}

		/// <summary>
		/// Runs one 16-word block through two independent lines of 80 steps, five groups of 16,
		/// each starting from the current chaining words. Each step returns the new a and the
		/// rotated c, which the caller writes back into whichever variables played those roles, so
		/// the five names rotate position from step to step.
		/// </summary>
		private void Compress(uint[] x)
		{
			uint al = state.roundKeys[0];
			uint bl = state.roundKeys[1];
			uint cl = state.roundKeys[2];
			uint dl = state.roundKeys[3];
			uint el = state.roundKeys[4];
			uint ar = state.roundKeys[0];
			uint br = state.roundKeys[1];
			uint cr = state.roundKeys[2];
			uint dr = state.roundKeys[3];
			uint er = state.roundKeys[4];
			uint[] r;

			r = LeftRound1(al, bl, cl, dl, el, x[0], 11);
			al = r[0]; cl = r[1];
			r = LeftRound1(el, al, bl, cl, dl, x[1], 14);
			el = r[0]; bl = r[1];
			r = LeftRound1(dl, el, al, bl, cl, x[2], 15);
			dl = r[0]; al = r[1];
			r = LeftRound1(cl, dl, el, al, bl, x[3], 12);
			cl = r[0]; el = r[1];
			r = LeftRound1(bl, cl, dl, el, al, x[4], 5);
			bl = r[0]; dl = r[1];
			r = LeftRound1(al, bl, cl, dl, el, x[5], 8);
			al = r[0]; cl = r[1];
			r = LeftRound1(el, al, bl, cl, dl, x[6], 7);
			el = r[0]; bl = r[1];
			r = LeftRound1(dl, el, al, bl, cl, x[7], 9);
			dl = r[0]; al = r[1];
			r = LeftRound1(cl, dl, el, al, bl, x[8], 11);
			cl = r[0]; el = r[1];
			r = LeftRound1(bl, cl, dl, el, al, x[9], 13);
			bl = r[0]; dl = r[1];
			r = LeftRound1(al, bl, cl, dl, el, x[10], 14);
			al = r[0]; cl = r[1];
			r = LeftRound1(el, al, bl, cl, dl, x[11], 15);
			el = r[0]; bl = r[1];
			r = LeftRound1(dl, el, al, bl, cl, x[12], 6);
			dl = r[0]; al = r[1];
			r = LeftRound1(cl, dl, el, al, bl, x[13], 7);
			cl = r[0]; el = r[1];
			r = LeftRound1(bl, cl, dl, el, al, x[14], 9);
			bl = r[0]; dl = r[1];
			r = LeftRound1(al, bl, cl, dl, el, x[15], 8);
			al = r[0]; cl = r[1];

			r = LeftRound2(el, al, bl, cl, dl, x[7], 7);
			el = r[0]; bl = r[1];
			r = LeftRound2(dl, el, al, bl, cl, x[4], 6);
			dl = r[0]; al = r[1];
			r = LeftRound2(cl, dl, el, al, bl, x[13], 8);
			cl = r[0]; el = r[1];
			r = LeftRound2(bl, cl, dl, el, al, x[1], 13);
			bl = r[0]; dl = r[1];
			r = LeftRound2(al, bl, cl, dl, el, x[10], 11);
			al = r[0]; cl = r[1];
			r = LeftRound2(el, al, bl, cl, dl, x[6], 9);
			el = r[0]; bl = r[1];
			r = LeftRound2(dl, el, al, bl, cl, x[15], 7);
			dl = r[0]; al = r[1];
			r = LeftRound2(cl, dl, el, al, bl, x[3], 15);
			cl = r[0]; el = r[1];
			r = LeftRound2(bl, cl, dl, el, al, x[12], 7);
			bl = r[0]; dl = r[1];
			r = LeftRound2(al, bl, cl, dl, el, x[0], 12);
			al = r[0]; cl = r[1];
			r = LeftRound2(el, al, bl, cl, dl, x[9], 15);
			el = r[0]; bl = r[1];
			r = LeftRound2(dl, el, al, bl, cl, x[5], 9);
			dl = r[0]; al = r[1];
			r = LeftRound2(cl, dl, el, al, bl, x[2], 11);
			cl = r[0]; el = r[1];
			r = LeftRound2(bl, cl, dl, el, al, x[14], 7);
			bl = r[0]; dl = r[1];
			r = LeftRound2(al, bl, cl, dl, el, x[11], 13);
			al = r[0]; cl = r[1];
			r = LeftRound2(el, al, bl, cl, dl, x[8], 12);
			el = r[0]; bl = r[1];

			r = LeftRound3(dl, el, al, bl, cl, x[3], 11);
			dl = r[0]; al = r[1];
			r = LeftRound3(cl, dl, el, al, bl, x[10], 13);
			cl = r[0]; el = r[1];
			r = LeftRound3(bl, cl, dl, el, al, x[14], 6);
			bl = r[0]; dl = r[1];
			r = LeftRound3(al, bl, cl, dl, el, x[4], 7);
			al = r[0]; cl = r[1];
			r = LeftRound3(el, al, bl, cl, dl, x[9], 14);
			el = r[0]; bl = r[1];
			r = LeftRound3(dl, el, al, bl, cl, x[15], 9);
			dl = r[0]; al = r[1];
			r = LeftRound3(cl, dl, el, al, bl, x[8], 13);
			cl = r[0]; el = r[1];
			r = LeftRound3(bl, cl, dl, el, al, x[1], 15);
			bl = r[0]; dl = r[1];
			r = LeftRound3(al, bl, cl, dl, el, x[2], 14);
			al = r[0]; cl = r[1];
			r = LeftRound3(el, al, bl, cl, dl, x[7], 8);
			el = r[0]; bl = r[1];
			r = LeftRound3(dl, el, al, bl, cl, x[0], 13);
			dl = r[0]; al = r[1];
			r = LeftRound3(cl, dl, el, al, bl, x[6], 6);
			cl = r[0]; el = r[1];
			r = LeftRound3(bl, cl, dl, el, al, x[13], 5);
			bl = r[0]; dl = r[1];
			r = LeftRound3(al, bl, cl, dl, el, x[11], 12);
			al = r[0]; cl = r[1];
			r = LeftRound3(el, al, bl, cl, dl, x[5], 7);
			el = r[0]; bl = r[1];
			r = LeftRound3(dl, el, al, bl, cl, x[12], 5);
			dl = r[0]; al = r[1];

			r = LeftRound4(cl, dl, el, al, bl, x[1], 11);
			cl = r[0]; el = r[1];
			r = LeftRound4(bl, cl, dl, el, al, x[9], 12);
			bl = r[0]; dl = r[1];
			r = LeftRound4(al, bl, cl, dl, el, x[11], 14);
			al = r[0]; cl = r[1];
			r = LeftRound4(el, al, bl, cl, dl, x[10], 15);
			el = r[0]; bl = r[1];
			r = LeftRound4(dl, el, al, bl, cl, x[0], 14);
			dl = r[0]; al = r[1];
			r = LeftRound4(cl, dl, el, al, bl, x[8], 15);
			cl = r[0]; el = r[1];
			r = LeftRound4(bl, cl, dl, el, al, x[12], 9);
			bl = r[0]; dl = r[1];
			r = LeftRound4(al, bl, cl, dl, el, x[4], 8);
			al = r[0]; cl = r[1];
			r = LeftRound4(el, al, bl, cl, dl, x[13], 9);
			el = r[0]; bl = r[1];
			r = LeftRound4(dl, el, al, bl, cl, x[3], 14);
			dl = r[0]; al = r[1];
			r = LeftRound4(cl, dl, el, al, bl, x[7], 5);
			cl = r[0]; el = r[1];
			r = LeftRound4(bl, cl, dl, el, al, x[15], 6);
			bl = r[0]; dl = r[1];
			r = LeftRound4(al, bl, cl, dl, el, x[14], 8);
			al = r[0]; cl = r[1];
			r = LeftRound4(el, al, bl, cl, dl, x[5], 6);
			el = r[0]; bl = r[1];
			r = LeftRound4(dl, el, al, bl, cl, x[6], 5);
			dl = r[0]; al = r[1];
			r = LeftRound4(cl, dl, el, al, bl, x[2], 12);
			cl = r[0]; el = r[1];

			r = LeftRound5(bl, cl, dl, el, al, x[4], 9);
			bl = r[0]; dl = r[1];
			r = LeftRound5(al, bl, cl, dl, el, x[0], 15);
			al = r[0]; cl = r[1];
			r = LeftRound5(el, al, bl, cl, dl, x[5], 5);
			el = r[0]; bl = r[1];
			r = LeftRound5(dl, el, al, bl, cl, x[9], 11);
			dl = r[0]; al = r[1];
			r = LeftRound5(cl, dl, el, al, bl, x[7], 6);
			cl = r[0]; el = r[1];
			r = LeftRound5(bl, cl, dl, el, al, x[12], 8);
			bl = r[0]; dl = r[1];
			r = LeftRound5(al, bl, cl, dl, el, x[2], 13);
			al = r[0]; cl = r[1];
			r = LeftRound5(el, al, bl, cl, dl, x[10], 12);
			el = r[0]; bl = r[1];
			r = LeftRound5(dl, el, al, bl, cl, x[14], 5);
			dl = r[0]; al = r[1];
			r = LeftRound5(cl, dl, el, al, bl, x[1], 12);
			cl = r[0]; el = r[1];
			r = LeftRound5(bl, cl, dl, el, al, x[3], 13);
			bl = r[0]; dl = r[1];
			r = LeftRound5(al, bl, cl, dl, el, x[8], 14);
			al = r[0]; cl = r[1];
			r = LeftRound5(el, al, bl, cl, dl, x[11], 11);
			el = r[0]; bl = r[1];
			r = LeftRound5(dl, el, al, bl, cl, x[6], 8);
			dl = r[0]; al = r[1];
			r = LeftRound5(cl, dl, el, al, bl, x[15], 5);
			cl = r[0]; el = r[1];
			r = LeftRound5(bl, cl, dl, el, al, x[13], 6);
			bl = r[0]; dl = r[1];

			// The right line repeats the pattern with its own word order, shift amounts and the
			// round functions in reverse order, F5 down to F1.
			r = RightRound1(ar, br, cr, dr, er, x[5], 8);
			ar = r[0]; cr = r[1];
			r = RightRound1(er, ar, br, cr, dr, x[14], 9);
			er = r[0]; br = r[1];
			r = RightRound1(dr, er, ar, br, cr, x[7], 9);
			dr = r[0]; ar = r[1];
			r = RightRound1(cr, dr, er, ar, br, x[0], 11);
			cr = r[0]; er = r[1];
			r = RightRound1(br, cr, dr, er, ar, x[9], 13);
			br = r[0]; dr = r[1];
			r = RightRound1(ar, br, cr, dr, er, x[2], 15);
			ar = r[0]; cr = r[1];
			r = RightRound1(er, ar, br, cr, dr, x[11], 15);
			er = r[0]; br = r[1];
			r = RightRound1(dr, er, ar, br, cr, x[4], 5);
			dr = r[0]; ar = r[1];
			r = RightRound1(cr, dr, er, ar, br, x[13], 7);
			cr = r[0]; er = r[1];
			r = RightRound1(br, cr, dr, er, ar, x[6], 7);
			br = r[0]; dr = r[1];
			r = RightRound1(ar, br, cr, dr, er, x[15], 8);
			ar = r[0]; cr = r[1];
			r = RightRound1(er, ar, br, cr, dr, x[8], 11);
			er = r[0]; br = r[1];
			r = RightRound1(dr, er, ar, br, cr, x[1], 14);
			dr = r[0]; ar = r[1];
			r = RightRound1(cr, dr, er, ar, br, x[10], 14);
			cr = r[0]; er = r[1];
			r = RightRound1(br, cr, dr, er, ar, x[3], 12);
			br = r[0]; dr = r[1];
			r = RightRound1(ar, br, cr, dr, er, x[12], 6);
			ar = r[0]; cr = r[1];

			r = RightRound2(er, ar, br, cr, dr, x[6], 9);
			er = r[0]; br = r[1];
			r = RightRound2(dr, er, ar, br, cr, x[11], 13);
			dr = r[0]; ar = r[1];
			r = RightRound2(cr, dr, er, ar, br, x[3], 15);
			cr = r[0]; er = r[1];
			r = RightRound2(br, cr, dr, er, ar, x[7], 7);
			br = r[0]; dr = r[1];
			r = RightRound2(ar, br, cr, dr, er, x[0], 12);
			ar = r[0]; cr = r[1];
			r = RightRound2(er, ar, br, cr, dr, x[13], 8);
			er = r[0]; br = r[1];
			r = RightRound2(dr, er, ar, br, cr, x[5], 9);
			dr = r[0]; ar = r[1];
			r = RightRound2(cr, dr, er, ar, br, x[10], 11);
			cr = r[0]; er = r[1];
			r = RightRound2(br, cr, dr, er, ar, x[14], 7);
			br = r[0]; dr = r[1];
			r = RightRound2(ar, br, cr, dr, er, x[15], 7);
			ar = r[0]; cr = r[1];
			r = RightRound2(er, ar, br, cr, dr, x[8], 12);
			er = r[0]; br = r[1];
			r = RightRound2(dr, er, ar, br, cr, x[12], 7);
			dr = r[0]; ar = r[1];
			r = RightRound2(cr, dr, er, ar, br, x[4], 6);
			cr = r[0]; er = r[1];
			r = RightRound2(br, cr, dr, er, ar, x[9], 15);
			br = r[0]; dr = r[1];
			r = RightRound2(ar, br, cr, dr, er, x[1], 13);
			ar = r[0]; cr = r[1];
			r = RightRound2(er, ar, br, cr, dr, x[2], 11);
			er = r[0]; br = r[1];

			r = RightRound3(dr, er, ar, br, cr, x[15], 9);
			dr = r[0]; ar = r[1];
			r = RightRound3(cr, dr, er, ar, br, x[5], 7);
			cr = r[0]; er = r[1];
			r = RightRound3(br, cr, dr, er, ar, x[1], 15);
			br = r[0]; dr = r[1];
			r = RightRound3(ar, br, cr, dr, er, x[3], 11);
			ar = r[0]; cr = r[1];
			r = RightRound3(er, ar, br, cr, dr, x[7], 8);
			er = r[0]; br = r[1];
			r = RightRound3(dr, er, ar, br, cr, x[14], 6);
			dr = r[0]; ar = r[1];
			r = RightRound3(cr, dr, er, ar, br, x[6], 6);
			cr = r[0]; er = r[1];
			r = RightRound3(br, cr, dr, er, ar, x[9], 14);
			br = r[0]; dr = r[1];
			r = RightRound3(ar, br, cr, dr, er, x[11], 12);
			ar = r[0]; cr = r[1];
			r = RightRound3(er, ar, br, cr, dr, x[8], 13);
			er = r[0]; br = r[1];
			r = RightRound3(dr, er, ar, br, cr, x[12], 5);
			dr = r[0]; ar = r[1];
			r = RightRound3(cr, dr, er, ar, br, x[2], 14);
			cr = r[0]; er = r[1];
			r = RightRound3(br, cr, dr, er, ar, x[10], 13);
			br = r[0]; dr = r[1];
			r = RightRound3(ar, br, cr, dr, er, x[0], 13);
			ar = r[0]; cr = r[1];
			r = RightRound3(er, ar, br, cr, dr, x[4], 7);
			er = r[0]; br = r[1];
			r = RightRound3(dr, er, ar, br, cr, x[13], 5);
			dr = r[0]; ar = r[1];

			r = RightRound4(cr, dr, er, ar, br, x[8], 15);
			cr = r[0]; er = r[1];
			r = RightRound4(br, cr, dr, er, ar, x[6], 5);
			br = r[0]; dr = r[1];
			r = RightRound4(ar, br, cr, dr, er, x[4], 8);
			ar = r[0]; cr = r[1];
			r = RightRound4(er, ar, br, cr, dr, x[1], 11);
			er = r[0]; br = r[1];
			r = RightRound4(dr, er, ar, br, cr, x[3], 14);
			dr = r[0]; ar = r[1];
			r = RightRound4(cr, dr, er, ar, br, x[11], 14);
			cr = r[0]; er = r[1];
			r = RightRound4(br, cr, dr, er, ar, x[15], 6);
			br = r[0]; dr = r[1];
			r = RightRound4(ar, br, cr, dr, er, x[0], 14);
			ar = r[0]; cr = r[1];
			r = RightRound4(er, ar, br, cr, dr, x[5], 6);
			er = r[0]; br = r[1];
			r = RightRound4(dr, er, ar, br, cr, x[12], 9);
			dr = r[0]; ar = r[1];
			r = RightRound4(cr, dr, er, ar, br, x[2], 12);
			cr = r[0]; er = r[1];
			r = RightRound4(br, cr, dr, er, ar, x[13], 9);
			br = r[0]; dr = r[1];
			r = RightRound4(ar, br, cr, dr, er, x[9], 12);
			ar = r[0]; cr = r[1];
			r = RightRound4(er, ar, br, cr, dr, x[7], 5);
			er = r[0]; br = r[1];
			r = RightRound4(dr, er, ar, br, cr, x[10], 15);
			dr = r[0]; ar = r[1];
			r = RightRound4(cr, dr, er, ar, br, x[14], 8);
			cr = r[0]; er = r[1];

			r = RightRound5(br, cr, dr, er, ar, x[12], 8);
			br = r[0]; dr = r[1];
			r = RightRound5(ar, br, cr, dr, er, x[15], 5);
			ar = r[0]; cr = r[1];
			r = RightRound5(er, ar, br, cr, dr, x[10], 12);
			er = r[0]; br = r[1];
			r = RightRound5(dr, er, ar, br, cr, x[4], 9);
			dr = r[0]; ar = r[1];
			r = RightRound5(cr, dr, er, ar, br, x[1], 12);
			cr = r[0]; er = r[1];
			r = RightRound5(br, cr, dr, er, ar, x[5], 5);
			br = r[0]; dr = r[1];
			r = RightRound5(ar, br, cr, dr, er, x[8], 14);
			ar = r[0]; cr = r[1];
			r = RightRound5(er, ar, br, cr, dr, x[7], 6);
			er = r[0]; br = r[1];
			r = RightRound5(dr, er, ar, br, cr, x[6], 8);
			dr = r[0]; ar = r[1];
			r = RightRound5(cr, dr, er, ar, br, x[2], 13);
			cr = r[0]; er = r[1];
			r = RightRound5(br, cr, dr, er, ar, x[13], 6);
			br = r[0]; dr = r[1];
			r = RightRound5(ar, br, cr, dr, er, x[14], 5);
			ar = r[0]; cr = r[1];
			r = RightRound5(er, ar, br, cr, dr, x[0], 15);
			er = r[0]; br = r[1];
			r = RightRound5(dr, er, ar, br, cr, x[3], 13);
			dr = r[0]; ar = r[1];
			r = RightRound5(cr, dr, er, ar, br, x[9], 11);
			cr = r[0]; er = r[1];
			r = RightRound5(br, cr, dr, er, ar, x[11], 11);
			br = r[0]; dr = r[1];

			// Combines both lines with the old chaining words: new h0 = h1 + cl + dr, h1 = h2 + dl
			// + er, and so on. dr serves as the temporary so the old h0 is still available when
			// line h4 is computed, and each line reads the next chaining word before that word is
			// overwritten.
			dr += cl + state.roundKeys[1];
			state.roundKeys[1] = state.roundKeys[2] + dl + er;
			state.roundKeys[2] = state.roundKeys[3] + el + ar;
			state.roundKeys[3] = state.roundKeys[4] + al + br;
			state.roundKeys[4] = state.roundKeys[0] + bl + cr;
			state.roundKeys[0] = dr;
		}

		/// <summary>
		/// Little-endian read: bytes 01 02 03 04 at offset give 0x04030201.
		/// </summary>
		private static uint ReadUInt32(byte[] bytes, int offset)
		{
			return (uint)bytes[offset + 3] << 24 & 4278190080u | (uint)bytes[offset + 2] << 16 & 16711680u | (uint)bytes[offset + 1] << 8 & 65280u | bytes[offset] & 255u;
		}

		/// <summary>
		/// Inverse of ReadUInt32: the lowest byte of value goes first.
		/// </summary>
		private static void WriteUInt32(uint value, byte[] bytes, int offset)
		{
			bytes[offset + 3] = (byte)(value >> 24 & 255u);
			bytes[offset + 2] = (byte)(value >> 16 & 255u);
			bytes[offset + 1] = (byte)(value >> 8 & 255u);
			bytes[offset] = (byte)(value & 255u);
		}

		/// <summary>
		/// Circular left shift; masking the right shift keeps bits = 0 from shifting by 32, and
		/// then the method returns value unchanged.
		/// </summary>
		private static uint RotateLeft(uint value, uint bits)
		{
			return value << (int)bits | value >> (int)(32u - bits & 31u);
		}

		/// <summary>
		/// Bitwise parity of the three inputs; used by the first left group and the last right
		/// group.
		/// </summary>
		private static uint F1(uint x, uint y, uint z)
		{
			return x ^ y ^ z;
		}

		/// <summary>
		/// Bitwise choice: takes y where x has a 1 bit and z where it has a 0 bit.
		/// </summary>
		private static uint F2(uint x, uint y, uint z)
		{
			return x & y | ~x & z;
		}

		/// <summary>
		/// Ors x with the complement of y, then xors z.
		/// </summary>
		private static uint F3(uint x, uint y, uint z)
		{
			return (x | ~y) ^ z;
		}

		/// <summary>
		/// Bitwise choice driven by z: x where z has a 1 bit, y where it has a 0 bit.
		/// </summary>
		private static uint F4(uint x, uint y, uint z)
		{
			return x & z | y & ~z;
		}

		/// <summary>
		/// Ors y with the complement of z, then xors x.
		/// </summary>
		private static uint F5(uint x, uint y, uint z)
		{
			return x ^ (y | ~z);
		}

		/// <summary>
		/// One step: a becomes rol(a + F(b, c, d) + x + K, s) + e and c is rotated left by 10; this
		/// group uses no added constant. All ten step helpers share this shape and differ only in F
		/// and K, with all arithmetic wrapping modulo 2^32.
		/// </summary>
		private static uint[] LeftRound1(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
		{
			a += F1(b, c, d) + x;
			a = RotateLeft(a, s) + e;
			c = RotateLeft(c, 10u);
			return new uint[] { a, c };
		}

		private static uint[] LeftRound2(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
		{
			a += F2(b, c, d) + x + 1518500249u;
			a = RotateLeft(a, s) + e;
			c = RotateLeft(c, 10u);
			return new uint[] { a, c };
		}

		private static uint[] LeftRound3(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
		{
			a += F3(b, c, d) + x + 1859775393u;
			a = RotateLeft(a, s) + e;
			c = RotateLeft(c, 10u);
			return new uint[] { a, c };
		}

		private static uint[] LeftRound4(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
		{
			a += F4(b, c, d) + x + 2400959708u;
			a = RotateLeft(a, s) + e;
			c = RotateLeft(c, 10u);
			return new uint[] { a, c };
		}

		private static uint[] LeftRound5(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
		{
			a += F5(b, c, d) + x + 2840853838u;
			a = RotateLeft(a, s) + e;
			c = RotateLeft(c, 10u);
			return new uint[] { a, c };
		}

		private static uint[] RightRound1(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
		{
			a += F5(b, c, d) + x + 1352829926u;
			a = RotateLeft(a, s) + e;
			c = RotateLeft(c, 10u);
			return new uint[] { a, c };
		}

		private static uint[] RightRound2(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
		{
			a += F4(b, c, d) + x + 1548603684u;
			a = RotateLeft(a, s) + e;
			c = RotateLeft(c, 10u);
			return new uint[] { a, c };
		}

		private static uint[] RightRound3(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
		{
			a += F3(b, c, d) + x + 1836072691u;
			a = RotateLeft(a, s) + e;
			c = RotateLeft(c, 10u);
			return new uint[] { a, c };
		}

		private static uint[] RightRound4(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
		{
			a += F2(b, c, d) + x + 2053994217u;
			a = RotateLeft(a, s) + e;
			c = RotateLeft(c, 10u);
			return new uint[] { a, c };
		}

		private static uint[] RightRound5(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
		{
			a += F1(b, c, d) + x;
			a = RotateLeft(a, s) + e;
			c = RotateLeft(c, 10u);
			return new uint[] { a, c };
		}

		/// <summary>
		/// Auto layout lets the runtime choose field order and packing, so the struct's memory
		/// layout must not be relied on for interop.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct ResultRecord
		{
			/// <summary>
			/// Numeric result code carried by the record.
			/// </summary>
			internal int Code;

			/// <summary>
			/// Keyed property values carried with the record; it is null unless assigned.
			/// </summary>
			internal JavaHashtable<string, object> Properties;

			internal string Label;
		}
	}
}
