/*
 * Bundles mutable working state as public fields with defaults, among them byte and ulong buffers,
 * a uint round-key array, counters, IsFirst set to true and LastRound set to -1. A nested class
 * holds a query parameter collection.
 */
using System;
using System.IO;

namespace DataAccess
{
	internal sealed class StreamEncoderState
	{
		public byte[] Buffer = null;
		public byte[] Input = null;
		public byte[] Output = null;
		public byte[] Scratch = null;
		public uint Counter = 0U;
		public int Position = 0;
		public bool IsFirst = true;
		public ulong TotalBits = 0uL;
		public ulong ProcessedBits = 0uL;
		public ulong[] InputWords = null;
		public ulong[] OutputWords = null;
		public byte[] Residue = null;
		public uint[] RoundKeys = null;
		public int Round = 0;
		public int LastRound = -1;
		/// <summary>
		/// Writes b to a only when c XOR d equals 88.
		/// </summary>
		internal static void WriteByteSequence<T0>(T0 a, byte b, int c, int d) where T0 : Stream
		{
			if ((d ^ c) - 88 == 0)
			{
				a.WriteByte(b);
			}
		}
		static StreamEncoderState()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal sealed class ParameterHolder
		{
			internal EvdeFen.Sql.QueryParameterCollection Parameters;
		}
	}
}
