/*
 * Computes a 160-bit digest of a byte stream by collecting input into 64-byte blocks and folding
 * each block into five 32-bit chain variables. HashCore counts the bytes and passes each full
 * block to ProcessBuffer. ProcessBuffer reads sixteen little-endian words and hands them to
 * Compress. Compress runs two separate lines of eighty steps each, both starting from the same
 * chain values, and merges them back into the state. HashFinal pads the leftover bytes, appends
 * the bit length and writes the chain variables out as twenty bytes; Reset restores the start
 * state, and the constructor calls it once.
 */
using System;
using System.Security.Cryptography;
using System.Resources;
namespace App.Messaging {
	//Computes a 160-bit message digest using two parallel lines of five rounds each.
	internal sealed class Hasher160 : DigestBase {
		//Number of times the byte counter wrapped past 32 bits.
		private int overflowCount;
		//Number of message bytes processed.
		private long byteCount;
		//Number of bytes currently held in the buffer.
		private int bufferOffset;
		//The byte buffer with the incoming byte data.
		private byte[] buffer = new byte[64];
		//Chain variables.
		private uint[] state = new uint[5];
		/// <summary>
		/// HashSizeBits is set before anything else because HashFinal sizes its output from it: 160
		/// / 8 = 20 bytes.
		/// </summary>
		public Hasher160() : base() 
        {
			HashSizeBits = 160;
			try {
			  Reset();
			}
			catch (Exception exception) {
			}
		}
		//Clones the object for the state calculated to this point.
		public Object CreateSha1() {
			// The new instance has already been reset by its own constructor; the assignments
			// below then overwrite that start state with this object's progress.
			Hasher160 clone = new Hasher160();
			clone.overflowCount = overflowCount;
			clone.byteCount = byteCount;
			clone.bufferOffset = bufferOffset;
			// Buffer and chain words are copied element by element into the clone's own arrays.
			// Further input to either object therefore leaves the other unchanged, and each one
			// can be finished on its own.
			for (int i = 0; i < buffer.Length; i++) {
				clone.buffer[i] = buffer[i];
			}
			for (int i = 0; i < state.Length; i++) {
				clone.state[i] = state[i];
			}
			return clone;
		}
		//Initialises the algorithm.
		public override void Reset() {
			//Clear the buffer offset to 0.
			bufferOffset = 0;
			//Clear the overflow counter to 0.
			overflowCount = 0;
			//Clear message length to 0.
			byteCount = 0L;
			//Initialise the chain variables to the start constants.
			state[0] = (uint) 0x67452301;
			state[1] = (uint) 0xefcdab89;
			state[2] = (uint) 0x98badcfe;
			state[3] = (uint) 0x10325476;
			state[4] = (uint) 0xc3d2e1f0;
		}
		//Pads the message, appends its length in bits and returns the 160-bit digest.
		protected override byte[] HashFinal() {
			// Builds the final block from the bytes still buffered; starting from a fresh zeroed
			// array means every unused word is already padding zeros.
			uint[] block = new uint[16];
			// byteCount & 0x3f equals bufferOffset, because 2^32 is a multiple of 64 and the wrap
			// in HashCore keeps the low six bits. Each byte i lands in word i >> 2 at bit 8 * (i &
			// 3), the same little-endian order that ReadUInt32 uses.
			for (int i = 0; i < (((int) byteCount) & 0x3f); i++) {
				block[i >> 2] |= (uint) (((buffer[i] & 0xff)) << (8 * (i & 0x03)));
			}
			// Sets the single 0x80 marker byte directly after the last data byte. For byteCount =
			// 5 the word index is 5 >> 2 = 1 and the shift is 8 * 1 + 7 = 15, so byte 5 of the
			// block becomes 0x80.
			block[((int) (((uint) byteCount) >> 2)) & 0x0f] |= (uint) (((uint) 1) << ((8 * (((int) byteCount) & 0x03)) + 7));
			// The length needs words 14 and 15, which are bytes 56 to 63. With more than 55 bytes
			// buffered, the marker already reaches that area, so this block is compressed as it is
			// and the length goes into a new all-zero block.
			if ((((int) byteCount) & 0x3f) > 0x37) {
				Compress(block);
				block = new uint[16];
			}
			// Low 32 bits of the message length in bits. For a 100-byte message this is 800, and
			// word 15 stays 0.
			block[14] = (uint) (((int) byteCount) << 3);
			// High 32 bits of the bit length. The top three bits of byteCount are shifted down by
			// 29, and each 2^32-byte wrap counted in overflowCount is worth 2^35 bits, which is
			// 2^3 in this word.
			block[15] = (((uint) byteCount) >> 29) | (((uint) overflowCount) << 3);
			Compress(block);
			//The chain variables are written out in little-endian order.
			HashBytes = new byte[(HashSizeBits / 8)];
			WriteUInt32(state[0], HashBytes, 0);
			WriteUInt32(state[1], HashBytes, 4);
			WriteUInt32(state[2], HashBytes, 8);
			WriteUInt32(state[3], HashBytes, 12);
			WriteUInt32(state[4], HashBytes, 16);
			return HashBytes;
		}
		protected override void HashCore(byte[] data, int offset, int count) {
			// The null check comes before any counter update, so a rejected call leaves the
			// recorded length unchanged.
			if (data == null) {
				throw new ArgumentNullException("data");
			}
			// byteCount holds the length modulo 2^32 and overflowCount the number of wraps. For
			// byteCount = 4294967290 and count = 10 the sum is 4294967300, so overflowCount
			// becomes 1 and byteCount becomes 4294967300 - 4294967295 - 1 = 4.
			if (byteCount + count > 4294967295L) {
				overflowCount++;
				byteCount = byteCount + count - 4294967295L - 1;
			}
			else {
				byteCount += count;
			}
			//Successively copy to the 512 bit (16*32bit) buffer the byte data till no
			//full block is left.
			while (count >= buffer.Length - bufferOffset) {
				// Fills the buffer up to its 64 bytes and compresses it. The two lines after
				// ProcessBuffer still read the old bufferOffset, so they advance by exactly the
				// number of bytes just copied; resetting bufferOffset before them would skip
				// input. For bufferOffset = 60 and count = 10, 4 bytes are copied, count drops to
				// 6, and those 6 bytes are kept below with bufferOffset = 6.
				ArrayUtil.Copy(data, offset, buffer, bufferOffset, buffer.Length - bufferOffset);
				this.ProcessBuffer();
				count -= buffer.Length - bufferOffset;
				offset += buffer.Length - bufferOffset;
				//Offset is reset to 0 after the first copy.
				bufferOffset = 0;
			}
			//Handle any remaining bytes after the master loop.
			if (count > 0) {
				// Fewer bytes than the free space remain here, so they wait in the buffer for the
				// next call or for HashFinal.
				ArrayUtil.Copy(data, offset, buffer, bufferOffset, count);
				bufferOffset += count;
			}
		}
		private void ProcessBuffer() {
			// Called from the loop only when the buffer holds all 64 bytes, so every one of the
			// sixteen words comes from message data.
			uint[] block = new uint[16];
			int offset = 0;
			//Accumulate four bytes into one in each uint of the 16 length uint buffer.
			int i;
			// Word i is built from bytes 4i to 4i + 3, with the lowest byte first.
			for (i = 0; i < buffer.Length / 4; i++) {
				block[i] = ReadUInt32(buffer, offset);
				offset += 4;
			}
			Compress(block);
		}
		private void Compress(uint[] block) {
			//Both lines start from the current chain variables.
			uint a1 = state[0], b1 = state[1], c1 = state[2], d1 = state[3], e1 = state[4];
			// This second copy feeds the right-hand line; the two lines never read each other's
			// variables until the merge at the end.
			uint a2 = state[0], b2 = state[1], c2 = state[2], d2 = state[3], e2 = state[4];
			// Each step helper returns two values in a two-element array: the new a and the
			// rotated c. The caller writes them back into the variables it passed as a and c. The
			// five variables shift one place in the argument list at every step, so each one is
			// updated in turn.
			uint[] step;
			// First left-hand round: sixteen steps that use block words 0 to 15 in order, each
			// step with its own rotate count.
			step = Left1(a1, b1, c1, d1, e1, block[0], 11);
			a1 = step[0];
			c1 = step[1];
			step = Left1(e1, a1, b1, c1, d1, block[1], 14);
			e1 = step[0];
			b1 = step[1];
			step = Left1(d1, e1, a1, b1, c1, block[2], 15);
			d1 = step[0];
			a1 = step[1];
			step = Left1(c1, d1, e1, a1, b1, block[3], 12);
			c1 = step[0];
			e1 = step[1];
			step = Left1(b1, c1, d1, e1, a1, block[4], 5);
			b1 = step[0];
			d1 = step[1];
			step = Left1(a1, b1, c1, d1, e1, block[5], 8);
			a1 = step[0];
			c1 = step[1];
			step = Left1(e1, a1, b1, c1, d1, block[6], 7);
			e1 = step[0];
			b1 = step[1];
			step = Left1(d1, e1, a1, b1, c1, block[7], 9);
			d1 = step[0];
			a1 = step[1];
			step = Left1(c1, d1, e1, a1, b1, block[8], 11);
			c1 = step[0];
			e1 = step[1];
			step = Left1(b1, c1, d1, e1, a1, block[9], 13);
			b1 = step[0];
			d1 = step[1];
			step = Left1(a1, b1, c1, d1, e1, block[10], 14);
			a1 = step[0];
			c1 = step[1];
			step = Left1(e1, a1, b1, c1, d1, block[11], 15);
			e1 = step[0];
			b1 = step[1];
			step = Left1(d1, e1, a1, b1, c1, block[12], 6);
			d1 = step[0];
			a1 = step[1];
			step = Left1(c1, d1, e1, a1, b1, block[13], 7);
			c1 = step[0];
			e1 = step[1];
			step = Left1(b1, c1, d1, e1, a1, block[14], 9);
			b1 = step[0];
			d1 = step[1];
			step = Left1(a1, b1, c1, d1, e1, block[15], 8);
			a1 = step[0];
			c1 = step[1];
			// The second to fifth left-hand rounds start here and at the first Left3, Left4 and
			// Left5 calls. They reuse the same sixteen block words in other orders with other
			// rotate counts. The digest depends on this exact sequence, so swapping any two calls
			// or arguments changes the result.
			step = Left2(e1, a1, b1, c1, d1, block[7], 7);
			e1 = step[0];
			b1 = step[1];
			step = Left2(d1, e1, a1, b1, c1, block[4], 6);
			d1 = step[0];
			a1 = step[1];
			step = Left2(c1, d1, e1, a1, b1, block[13], 8);
			c1 = step[0];
			e1 = step[1];
			step = Left2(b1, c1, d1, e1, a1, block[1], 13);
			b1 = step[0];
			d1 = step[1];
			step = Left2(a1, b1, c1, d1, e1, block[10], 11);
			a1 = step[0];
			c1 = step[1];
			step = Left2(e1, a1, b1, c1, d1, block[6], 9);
			e1 = step[0];
			b1 = step[1];
			step = Left2(d1, e1, a1, b1, c1, block[15], 7);
			d1 = step[0];
			a1 = step[1];
			step = Left2(c1, d1, e1, a1, b1, block[3], 15);
			c1 = step[0];
			e1 = step[1];
			step = Left2(b1, c1, d1, e1, a1, block[12], 7);
			b1 = step[0];
			d1 = step[1];
			step = Left2(a1, b1, c1, d1, e1, block[0], 12);
			a1 = step[0];
			c1 = step[1];
			step = Left2(e1, a1, b1, c1, d1, block[9], 15);
			e1 = step[0];
			b1 = step[1];
			step = Left2(d1, e1, a1, b1, c1, block[5], 9);
			d1 = step[0];
			a1 = step[1];
			step = Left2(c1, d1, e1, a1, b1, block[2], 11);
			c1 = step[0];
			e1 = step[1];
			step = Left2(b1, c1, d1, e1, a1, block[14], 7);
			b1 = step[0];
			d1 = step[1];
			step = Left2(a1, b1, c1, d1, e1, block[11], 13);
			a1 = step[0];
			c1 = step[1];
			step = Left2(e1, a1, b1, c1, d1, block[8], 12);
			e1 = step[0];
			b1 = step[1];
			step = Left3(d1, e1, a1, b1, c1, block[3], 11);
			d1 = step[0];
			a1 = step[1];
			step = Left3(c1, d1, e1, a1, b1, block[10], 13);
			c1 = step[0];
			e1 = step[1];
			step = Left3(b1, c1, d1, e1, a1, block[14], 6);
			b1 = step[0];
			d1 = step[1];
			step = Left3(a1, b1, c1, d1, e1, block[4], 7);
			a1 = step[0];
			c1 = step[1];
			step = Left3(e1, a1, b1, c1, d1, block[9], 14);
			e1 = step[0];
			b1 = step[1];
			step = Left3(d1, e1, a1, b1, c1, block[15], 9);
			d1 = step[0];
			a1 = step[1];
			step = Left3(c1, d1, e1, a1, b1, block[8], 13);
			c1 = step[0];
			e1 = step[1];
			step = Left3(b1, c1, d1, e1, a1, block[1], 15);
			b1 = step[0];
			d1 = step[1];
			step = Left3(a1, b1, c1, d1, e1, block[2], 14);
			a1 = step[0];
			c1 = step[1];
			step = Left3(e1, a1, b1, c1, d1, block[7], 8);
			e1 = step[0];
			b1 = step[1];
			step = Left3(d1, e1, a1, b1, c1, block[0], 13);
			d1 = step[0];
			a1 = step[1];
			step = Left3(c1, d1, e1, a1, b1, block[6], 6);
			c1 = step[0];
			e1 = step[1];
			step = Left3(b1, c1, d1, e1, a1, block[13], 5);
			b1 = step[0];
			d1 = step[1];
			step = Left3(a1, b1, c1, d1, e1, block[11], 12);
			a1 = step[0];
			c1 = step[1];
			step = Left3(e1, a1, b1, c1, d1, block[5], 7);
			e1 = step[0];
			b1 = step[1];
			step = Left3(d1, e1, a1, b1, c1, block[12], 5);
			d1 = step[0];
			a1 = step[1];
			step = Left4(c1, d1, e1, a1, b1, block[1], 11);
			c1 = step[0];
			e1 = step[1];
			step = Left4(b1, c1, d1, e1, a1, block[9], 12);
			b1 = step[0];
			d1 = step[1];
			step = Left4(a1, b1, c1, d1, e1, block[11], 14);
			a1 = step[0];
			c1 = step[1];
			step = Left4(e1, a1, b1, c1, d1, block[10], 15);
			e1 = step[0];
			b1 = step[1];
			step = Left4(d1, e1, a1, b1, c1, block[0], 14);
			d1 = step[0];
			a1 = step[1];
			step = Left4(c1, d1, e1, a1, b1, block[8], 15);
			c1 = step[0];
			e1 = step[1];
			step = Left4(b1, c1, d1, e1, a1, block[12], 9);
			b1 = step[0];
			d1 = step[1];
			step = Left4(a1, b1, c1, d1, e1, block[4], 8);
			a1 = step[0];
			c1 = step[1];
			step = Left4(e1, a1, b1, c1, d1, block[13], 9);
			e1 = step[0];
			b1 = step[1];
			step = Left4(d1, e1, a1, b1, c1, block[3], 14);
			d1 = step[0];
			a1 = step[1];
			step = Left4(c1, d1, e1, a1, b1, block[7], 5);
			c1 = step[0];
			e1 = step[1];
			step = Left4(b1, c1, d1, e1, a1, block[15], 6);
			b1 = step[0];
			d1 = step[1];
			step = Left4(a1, b1, c1, d1, e1, block[14], 8);
			a1 = step[0];
			c1 = step[1];
			step = Left4(e1, a1, b1, c1, d1, block[5], 6);
			e1 = step[0];
			b1 = step[1];
			step = Left4(d1, e1, a1, b1, c1, block[6], 5);
			d1 = step[0];
			a1 = step[1];
			step = Left4(c1, d1, e1, a1, b1, block[2], 12);
			c1 = step[0];
			e1 = step[1];
			step = Left5(b1, c1, d1, e1, a1, block[4], 9);
			b1 = step[0];
			d1 = step[1];
			step = Left5(a1, b1, c1, d1, e1, block[0], 15);
			a1 = step[0];
			c1 = step[1];
			step = Left5(e1, a1, b1, c1, d1, block[5], 5);
			e1 = step[0];
			b1 = step[1];
			step = Left5(d1, e1, a1, b1, c1, block[9], 11);
			d1 = step[0];
			a1 = step[1];
			step = Left5(c1, d1, e1, a1, b1, block[7], 6);
			c1 = step[0];
			e1 = step[1];
			step = Left5(b1, c1, d1, e1, a1, block[12], 8);
			b1 = step[0];
			d1 = step[1];
			step = Left5(a1, b1, c1, d1, e1, block[2], 13);
			a1 = step[0];
			c1 = step[1];
			step = Left5(e1, a1, b1, c1, d1, block[10], 12);
			e1 = step[0];
			b1 = step[1];
			step = Left5(d1, e1, a1, b1, c1, block[14], 5);
			d1 = step[0];
			a1 = step[1];
			step = Left5(c1, d1, e1, a1, b1, block[1], 12);
			c1 = step[0];
			e1 = step[1];
			step = Left5(b1, c1, d1, e1, a1, block[3], 13);
			b1 = step[0];
			d1 = step[1];
			step = Left5(a1, b1, c1, d1, e1, block[8], 14);
			a1 = step[0];
			c1 = step[1];
			step = Left5(e1, a1, b1, c1, d1, block[11], 11);
			e1 = step[0];
			b1 = step[1];
			step = Left5(d1, e1, a1, b1, c1, block[6], 8);
			d1 = step[0];
			a1 = step[1];
			step = Left5(c1, d1, e1, a1, b1, block[15], 5);
			c1 = step[0];
			e1 = step[1];
			step = Left5(b1, c1, d1, e1, a1, block[13], 6);
			b1 = step[0];
			d1 = step[1];
			// The right-hand line runs its own eighty steps with different word orders and rotate
			// counts. Its round helpers apply the round functions in the reverse order.
			step = Right1(a2, b2, c2, d2, e2, block[5], 8);
			a2 = step[0];
			c2 = step[1];
			step = Right1(e2, a2, b2, c2, d2, block[14], 9);
			e2 = step[0];
			b2 = step[1];
			step = Right1(d2, e2, a2, b2, c2, block[7], 9);
			d2 = step[0];
			a2 = step[1];
			step = Right1(c2, d2, e2, a2, b2, block[0], 11);
			c2 = step[0];
			e2 = step[1];
			step = Right1(b2, c2, d2, e2, a2, block[9], 13);
			b2 = step[0];
			d2 = step[1];
			step = Right1(a2, b2, c2, d2, e2, block[2], 15);
			a2 = step[0];
			c2 = step[1];
			step = Right1(e2, a2, b2, c2, d2, block[11], 15);
			e2 = step[0];
			b2 = step[1];
			step = Right1(d2, e2, a2, b2, c2, block[4], 5);
			d2 = step[0];
			a2 = step[1];
			step = Right1(c2, d2, e2, a2, b2, block[13], 7);
			c2 = step[0];
			e2 = step[1];
			step = Right1(b2, c2, d2, e2, a2, block[6], 7);
			b2 = step[0];
			d2 = step[1];
			step = Right1(a2, b2, c2, d2, e2, block[15], 8);
			a2 = step[0];
			c2 = step[1];
			step = Right1(e2, a2, b2, c2, d2, block[8], 11);
			e2 = step[0];
			b2 = step[1];
			step = Right1(d2, e2, a2, b2, c2, block[1], 14);
			d2 = step[0];
			a2 = step[1];
			step = Right1(c2, d2, e2, a2, b2, block[10], 14);
			c2 = step[0];
			e2 = step[1];
			step = Right1(b2, c2, d2, e2, a2, block[3], 12);
			b2 = step[0];
			d2 = step[1];
			step = Right1(a2, b2, c2, d2, e2, block[12], 6);
			a2 = step[0];
			c2 = step[1];
			step = Right2(e2, a2, b2, c2, d2, block[6], 9);
			e2 = step[0];
			b2 = step[1];
			step = Right2(d2, e2, a2, b2, c2, block[11], 13);
			d2 = step[0];
			a2 = step[1];
			step = Right2(c2, d2, e2, a2, b2, block[3], 15);
			c2 = step[0];
			e2 = step[1];
			step = Right2(b2, c2, d2, e2, a2, block[7], 7);
			b2 = step[0];
			d2 = step[1];
			step = Right2(a2, b2, c2, d2, e2, block[0], 12);
			a2 = step[0];
			c2 = step[1];
			step = Right2(e2, a2, b2, c2, d2, block[13], 8);
			e2 = step[0];
			b2 = step[1];
			step = Right2(d2, e2, a2, b2, c2, block[5], 9);
			d2 = step[0];
			a2 = step[1];
			step = Right2(c2, d2, e2, a2, b2, block[10], 11);
			c2 = step[0];
			e2 = step[1];
			step = Right2(b2, c2, d2, e2, a2, block[14], 7);
			b2 = step[0];
			d2 = step[1];
			step = Right2(a2, b2, c2, d2, e2, block[15], 7);
			a2 = step[0];
			c2 = step[1];
			step = Right2(e2, a2, b2, c2, d2, block[8], 12);
			e2 = step[0];
			b2 = step[1];
			step = Right2(d2, e2, a2, b2, c2, block[12], 7);
			d2 = step[0];
			a2 = step[1];
			step = Right2(c2, d2, e2, a2, b2, block[4], 6);
			c2 = step[0];
			e2 = step[1];
			step = Right2(b2, c2, d2, e2, a2, block[9], 15);
			b2 = step[0];
			d2 = step[1];
			step = Right2(a2, b2, c2, d2, e2, block[1], 13);
			a2 = step[0];
			c2 = step[1];
			step = Right2(e2, a2, b2, c2, d2, block[2], 11);
			e2 = step[0];
			b2 = step[1];
			step = Right3(d2, e2, a2, b2, c2, block[15], 9);
			d2 = step[0];
			a2 = step[1];
			step = Right3(c2, d2, e2, a2, b2, block[5], 7);
			c2 = step[0];
			e2 = step[1];
			step = Right3(b2, c2, d2, e2, a2, block[1], 15);
			b2 = step[0];
			d2 = step[1];
			step = Right3(a2, b2, c2, d2, e2, block[3], 11);
			a2 = step[0];
			c2 = step[1];
			step = Right3(e2, a2, b2, c2, d2, block[7], 8);
			e2 = step[0];
			b2 = step[1];
			step = Right3(d2, e2, a2, b2, c2, block[14], 6);
			d2 = step[0];
			a2 = step[1];
			step = Right3(c2, d2, e2, a2, b2, block[6], 6);
			c2 = step[0];
			e2 = step[1];
			step = Right3(b2, c2, d2, e2, a2, block[9], 14);
			b2 = step[0];
			d2 = step[1];
			step = Right3(a2, b2, c2, d2, e2, block[11], 12);
			a2 = step[0];
			c2 = step[1];
			step = Right3(e2, a2, b2, c2, d2, block[8], 13);
			e2 = step[0];
			b2 = step[1];
			step = Right3(d2, e2, a2, b2, c2, block[12], 5);
			d2 = step[0];
			a2 = step[1];
			step = Right3(c2, d2, e2, a2, b2, block[2], 14);
			c2 = step[0];
			e2 = step[1];
			step = Right3(b2, c2, d2, e2, a2, block[10], 13);
			b2 = step[0];
			d2 = step[1];
			step = Right3(a2, b2, c2, d2, e2, block[0], 13);
			a2 = step[0];
			c2 = step[1];
			step = Right3(e2, a2, b2, c2, d2, block[4], 7);
			e2 = step[0];
			b2 = step[1];
			step = Right3(d2, e2, a2, b2, c2, block[13], 5);
			d2 = step[0];
			a2 = step[1];
			step = Right4(c2, d2, e2, a2, b2, block[8], 15);
			c2 = step[0];
			e2 = step[1];
			step = Right4(b2, c2, d2, e2, a2, block[6], 5);
			b2 = step[0];
			d2 = step[1];
			step = Right4(a2, b2, c2, d2, e2, block[4], 8);
			a2 = step[0];
			c2 = step[1];
			step = Right4(e2, a2, b2, c2, d2, block[1], 11);
			e2 = step[0];
			b2 = step[1];
			step = Right4(d2, e2, a2, b2, c2, block[3], 14);
			d2 = step[0];
			a2 = step[1];
			step = Right4(c2, d2, e2, a2, b2, block[11], 14);
			c2 = step[0];
			e2 = step[1];
			step = Right4(b2, c2, d2, e2, a2, block[15], 6);
			b2 = step[0];
			d2 = step[1];
			step = Right4(a2, b2, c2, d2, e2, block[0], 14);
			a2 = step[0];
			c2 = step[1];
			step = Right4(e2, a2, b2, c2, d2, block[5], 6);
			e2 = step[0];
			b2 = step[1];
			step = Right4(d2, e2, a2, b2, c2, block[12], 9);
			d2 = step[0];
			a2 = step[1];
			step = Right4(c2, d2, e2, a2, b2, block[2], 12);
			c2 = step[0];
			e2 = step[1];
			step = Right4(b2, c2, d2, e2, a2, block[13], 9);
			b2 = step[0];
			d2 = step[1];
			step = Right4(a2, b2, c2, d2, e2, block[9], 12);
			a2 = step[0];
			c2 = step[1];
			step = Right4(e2, a2, b2, c2, d2, block[7], 5);
			e2 = step[0];
			b2 = step[1];
			step = Right4(d2, e2, a2, b2, c2, block[10], 15);
			d2 = step[0];
			a2 = step[1];
			step = Right4(c2, d2, e2, a2, b2, block[14], 8);
			c2 = step[0];
			e2 = step[1];
			step = Right5(b2, c2, d2, e2, a2, block[12], 8);
			b2 = step[0];
			d2 = step[1];
			step = Right5(a2, b2, c2, d2, e2, block[15], 5);
			a2 = step[0];
			c2 = step[1];
			step = Right5(e2, a2, b2, c2, d2, block[10], 12);
			e2 = step[0];
			b2 = step[1];
			step = Right5(d2, e2, a2, b2, c2, block[4], 9);
			d2 = step[0];
			a2 = step[1];
			step = Right5(c2, d2, e2, a2, b2, block[1], 12);
			c2 = step[0];
			e2 = step[1];
			step = Right5(b2, c2, d2, e2, a2, block[5], 5);
			b2 = step[0];
			d2 = step[1];
			step = Right5(a2, b2, c2, d2, e2, block[8], 14);
			a2 = step[0];
			c2 = step[1];
			step = Right5(e2, a2, b2, c2, d2, block[7], 6);
			e2 = step[0];
			b2 = step[1];
			step = Right5(d2, e2, a2, b2, c2, block[6], 8);
			d2 = step[0];
			a2 = step[1];
			step = Right5(c2, d2, e2, a2, b2, block[2], 13);
			c2 = step[0];
			e2 = step[1];
			step = Right5(b2, c2, d2, e2, a2, block[13], 6);
			b2 = step[0];
			d2 = step[1];
			step = Right5(a2, b2, c2, d2, e2, block[14], 5);
			a2 = step[0];
			c2 = step[1];
			step = Right5(e2, a2, b2, c2, d2, block[0], 15);
			e2 = step[0];
			b2 = step[1];
			step = Right5(d2, e2, a2, b2, c2, block[3], 13);
			d2 = step[0];
			a2 = step[1];
			step = Right5(c2, d2, e2, a2, b2, block[9], 11);
			c2 = step[0];
			e2 = step[1];
			step = Right5(b2, c2, d2, e2, a2, block[11], 11);
			b2 = step[0];
			d2 = step[1];
			//Combine both lines into the chain variables.
			d2 += c1 + state[1];
			// d2 now holds the new state[0]. It is kept in a local because the line above reads
			// the old state[1] before it is overwritten here, and the state[4] line still needs
			// the old state[0]. Each new word adds one old chain word to one variable from each
			// line, shifted by one position.
			state[1] = (state[2] + d1) + e2;
			state[2] = (state[3] + e1) + a2;
			state[3] = (state[4] + a1) + b2;
			state[4] = (state[0] + b1) + c2;
			// Written last, after the state[4] line has used the old value of state[0].
			state[0] = d2;
		}
		/// <summary>
		/// Assembles four bytes into a word with data[offset] as the lowest byte; the bytes 01 23
		/// 45 67 give 0x67452301.
		/// </summary>
		private static uint ReadUInt32(byte[] data, int offset) {
			return (uint) (((data[offset + 3] & 0xff)) << 24 | ((data[offset + 2] & 0xff)) << 16 | ((data[offset + 1] & 0xff)) << 8 | ((data[offset] & 0xff)));
		}
		/// <summary>
		/// Inverse of ReadUInt32: the lowest byte of value goes to data[offset] and the highest to
		/// data[offset + 3].
		/// </summary>
		private static void WriteUInt32(uint value, byte[] data, int offset) {
			data[offset + 3] = (byte) ((((value >> 24)) & 0xff));
			data[offset + 2] = (byte) ((((value >> 16)) & 0xff));
			data[offset + 1] = (byte) ((((value >> 8)) & 0xff));
			data[offset] = (byte) ((value & 0xff));
		}
		/// <summary>
		/// Every count passed by the callers lies between 5 and 15, so both shift amounts stay
		/// within 1 to 31.
		/// </summary>
		private static uint RotateLeft(uint value, uint count) {
			return (uint) ((value << (int) count) | (value >> (32 - (int) count)));
		}
		/// <summary>
		/// Bitwise XOR of all three inputs. It is used by Left1 and by Right5.
		/// </summary>
		private static uint F1(uint x, uint y, uint z) {
			return x ^ y ^ z;
		}
		/// <summary>
		/// Bitwise choice: where x has a 1, the bit comes from y; otherwise it comes from z.
		/// </summary>
		private static uint F2(uint x, uint y, uint z) {
			return (x & y) | (~x & z);
		}
		/// <summary>
		/// Each bit of (x OR NOT y) is XORed with the matching bit of z.
		/// </summary>
		private static uint F3(uint x, uint y, uint z) {
			return (x | ~y) ^ z;
		}
		/// <summary>
		/// Bitwise choice with z as the selector: bits of x where z is 1, bits of y where z is 0.
		/// </summary>
		private static uint F4(uint x, uint y, uint z) {
			return (x & z) | (y & ~z);
		}
		/// <summary>
		/// x XORed with (y OR NOT z), bit by bit.
		/// </summary>
		private static uint F5(uint x, uint y, uint z) {
			return x ^ (y | ~z);
		}
		/// <summary>
		/// One step: a gets the round function of b, c and d plus the block word x, is rotated left
		/// by s, and then has e added. c is rotated left by 10. All arithmetic wraps modulo 2^32.
		/// The other Left helpers differ only in the round function and the constant they add.
		/// </summary>
		private static uint[] Left1(uint a, uint b, uint c, uint d, uint e, uint x, uint s) {
			a += F1(b, c, d) + x;
			a = RotateLeft(a, s) + e;
			c = RotateLeft(c, 10);
			return new uint[] { a, c };
		}
		private static uint[] Left2(uint a, uint b, uint c, uint d, uint e, uint x, uint s) {
			a += F2(b, c, d) + x + 0x5a827999;
			a = RotateLeft(a, s) + e;
			c = RotateLeft(c, 10);
			return new uint[] { a, c };
		}
		private static uint[] Left3(uint a, uint b, uint c, uint d, uint e, uint x, uint s) {
			a += F3(b, c, d) + x + 0x6ed9eba1;
			a = RotateLeft(a, s) + e;
			c = RotateLeft(c, 10);
			return new uint[] { a, c };
		}
		private static uint[] Left4(uint a, uint b, uint c, uint d, uint e, uint x, uint s) {
			a += F4(b, c, d) + x + 0x8f1bbcdc;
			a = RotateLeft(a, s) + e;
			c = RotateLeft(c, 10);
			return new uint[] { a, c };
		}
		private static uint[] Left5(uint a, uint b, uint c, uint d, uint e, uint x, uint s) {
			a += F5(b, c, d) + x + 0xa953fd4e;
			a = RotateLeft(a, s) + e;
			c = RotateLeft(c, 10);
			return new uint[] { a, c };
		}
		/// <summary>
		/// The right-hand helpers use the same step shape as the Left helpers, with F1 to F5 in
		/// reverse order, so Right1 uses F5 and Right5 uses F1. Each adds its own constant, except
		/// Right5, which, like Left1, adds none.
		/// </summary>
		private static uint[] Right5(uint a, uint b, uint c, uint d, uint e, uint x, uint s) {
			a += F1(b, c, d) + x;
			a = RotateLeft(a, s) + e;
			c = RotateLeft(c, 10);
			return new uint[] { a, c };
		}
		private static uint[] Right4(uint a, uint b, uint c, uint d, uint e, uint x, uint s) {
			a += F2(b, c, d) + x + 0x7a6d76e9;
			a = RotateLeft(a, s) + e;
			c = RotateLeft(c, 10);
			return new uint[] { a, c };
		}
		private static uint[] Right3(uint a, uint b, uint c, uint d, uint e, uint x, uint s) {
			a += F3(b, c, d) + x + 0x6d703ef3;
			a = RotateLeft(a, s) + e;
			c = RotateLeft(c, 10);
			return new uint[] { a, c };
		}
		private static uint[] Right2(uint a, uint b, uint c, uint d, uint e, uint x, uint s) {
			a += F4(b, c, d) + x + 0x5c4dd124;
			a = RotateLeft(a, s) + e;
			c = RotateLeft(c, 10);
			return new uint[] { a, c };
		}
		private static uint[] Right1(uint a, uint b, uint c, uint d, uint e, uint x, uint s) {
			a += F5(b, c, d) + x + 0x50a28be6;
			a = RotateLeft(a, s) + e;
			c = RotateLeft(c, 10);
			return new uint[] { a, c };
		}
	}
}
