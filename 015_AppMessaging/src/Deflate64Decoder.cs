/*
 * Decodes Deflate64 by reusing the DeflateInflateEngine state machine with wider tables and a
 * 65536-byte window. The base constructor runs first and already calls this InitTables override
 * through virtual dispatch, so the tables are filled twice and the base's 32768-byte window is
 * replaced.
 */
using System;

namespace App.Messaging
{
	/// <summary>
	/// Decompresses data in the Deflate64 format with its 64K window.
	/// </summary>
	internal sealed class Deflate64Decoder : DeflateInflateEngine
	{
		public Deflate64Decoder()
		{
			InitTables();
			totalIn = 0;
			totalOut = 0;
			bitReader = new BitReader2();
			window = new SlidingWindow2(65536);
			state = StateBlockType;
		}

		/// <summary>
		/// Writes into the static tables shared with every DeflateInflateEngine instance. Length
		/// symbol 285 maps to base 3 with 16 extra bits, giving lengths 3 to 65538. The two extra
		/// distance codes reach 49153 + 16383 = 65536.
		/// </summary>
		protected internal override void InitTables()
		{
			int[] lengthBase =
			{
				3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31,
				35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 3
			};
			int[] lengthExtra =
			{
				0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2,
				3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 16
			};
			int[] distanceBase =
			{
				1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193,
				257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577,
				32769, 49153
			};
			int[] distanceExtra =
			{
				0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6,
				7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13, 14, 14
			};
			Array.Copy(lengthBase, LengthBase, lengthBase.Length);
			Array.Copy(lengthExtra, LengthExtraBits, lengthExtra.Length);
			Array.Copy(distanceBase, DistanceBase, distanceBase.Length);
			Array.Copy(distanceExtra, DistanceExtraBits, distanceExtra.Length);
		}
	}
}
