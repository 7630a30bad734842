/*
 * Holds mutable hashing state in public fields and offers two generic accessors that read a data
 * reader's field count or a numeric control's value.
 */
using System.Data.Common;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EvdeFen.Sql;

namespace DataAccess
{
	internal sealed class HashState
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct ExpressionList
		{
			internal SqlCollection<SqlExpression> Expressions;
		}

		/// <summary>
		/// These buffers and the arrays below start null and are not allocated here.
		/// </summary>
		public byte[] Buffer1 = null;
		public byte[] Buffer2 = null;
		public byte[] Buffer3 = null;
		public byte[] Buffer4 = null;
		public uint Checksum = 0u;
		public int position = 0;
		public bool isFinal = true;
		public ulong totalBits = 0;
		public ulong processedBits = 0;
		public ulong[] words = null;
		public ulong[] lengths = null;
		public byte[] workBytes = null;
		public uint[] workWords = null;
		public int rounds = 0;
		/// <summary>
		/// Starts at -1, unlike the other counters, which start at zero.
		/// </summary>
		public int lastIndex = -1;

		static HashState()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Returns the reader's FieldCount; only the reader argument affects the result.
		/// </summary>
		internal static int GetFieldCount<T>(T reader, int value, short key) where T : DbDataReader
		{
			return reader.FieldCount;
		}

		internal static decimal GetNumericValue<T>(T control, short key, int seed) where T : NumericUpDown
		{
			return control.Value;
		}
	}
}
