/*
 * Fills caller arrays with bytes drawn from HashBase's NextWord and feeds input to AbsorbWords,
 * both handled as big-endian 32-bit words. AppendBytes overwrites the passed array with successive
 * words. Unused bytes of the last word stay in buffer, so the next call resumes mid-word.
 * ProcessInput zero-pads input to whole words before absorbing.
 */
using System;

namespace DataAccess {
	internal sealed class BigEndianHasher : HashBase {
		private byte[] buffer = new byte[4];
		/// <summary>
		/// Bytes of buffer already handed out; kept in 0..3 between calls, with 0 meaning no
		/// leftovers.
		/// </summary>
		private int position = 0;
		public BigEndianHasher() { }
		public void AppendBytes(ref byte[] data) {
			int count, offset;
			byte[] block;
			int taken;
			if (data == null || data.Length == 0) return;
			count = 0; offset = 0; block = buffer;
			// Leftover bytes of the previous word go first; for example, position 3 yields one
			// byte.
			if (position > 0) {
				if (data.Length - offset >= 4 - position) count = 4 - position;
				else count = data.Length - offset;
				Array.Copy(buffer, position, data, 0, count);
				position += count; offset += count;
			}
			count = data.Length - offset;
			while (count > 0) {
				WriteInt32(NextWord(), block, 0);
				if (count > 4) taken = 4;
				else taken = count;
				Array.Copy(block, 0, data, offset, taken);
				offset += taken;
				position += taken;
				count = data.Length - offset;
			}
			buffer = block;
			// Example: at position 0, a request for 6 bytes takes 4 then 2, leaving position at 2.
			position %= 4;
		}
		public void ProcessInput(byte[] data) {
			byte[] padded;
			int[] words;
			int index;
			if (data == null || data.Length == 0)
				return;
			// Rounds up to whole words: 5 bytes become 8 with zero padding, giving 2 words.
			padded = new byte[(data.Length + 3) / 4 * 4];
			Array.Copy(data, 0, padded, 0, data.Length);
			words = new int[(data.Length + 3) / 4];
			for (index = 0; index < words.Length; index++)
				words[index] |= ReadInt32(padded, index * 4);
			AbsorbWords(words);
		}
		private static void WriteInt32(int value, byte[] target, int offset) {
			target[offset] = (byte)(value >> 24);
			target[offset + 1] = (byte)(value >> 16);
			target[offset + 2] = (byte)(value >> 8);
			target[offset + 3] = (byte)value;
		}
		private static int ReadInt32(byte[] source, int offset) {
			return source[offset] << 24 | source[offset + 1] << 16 | source[offset + 2] << 8 | source[offset + 3];
		}
		static BigEndianHasher() {
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
