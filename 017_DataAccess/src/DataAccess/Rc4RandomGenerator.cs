/*
 * Produces an RC4 keystream through the RandomNumberGenerator interface. ScheduleKey builds the
 * 256-entry permutation from a key and resets both stream indexes. GetNonZeroBytes then fills
 * buffers with keystream and saves the indexes, so successive calls continue one stream. Before
 * any key is scheduled, the permutation is all zeros.
 */
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class Rc4RandomGenerator : RandomNumberGenerator
	{
		private int[] state = new int[256];
		private int[] indexes = new int[2];

		public Rc4RandomGenerator()
		{
			this.indexes[0] = this.indexes[1] = 0;
		}

		public void ScheduleKey(byte[] key)
		{
			this.indexes[0] = this.indexes[1] = 0;
			// A null or empty key returns after the index reset and leaves the permutation as it
			// was.
			if (key == null || key.Length == 0)
				return;
			for (int i = 0; i < 256; i++)
				this.state[i] = i;
			int j = 0;
			for (int i = 0; i < 256; i++)
			{
				// & binds looser than +, so the whole sum wraps to 0–255. The key repeats: with a
				// 5-byte key, i = 7 uses key[2].
				j = j + this.state[i] + key[i % key.Length] & 255;
				int swap = this.state[i];
				this.state[i] = this.state[j];
				this.state[j] = swap;
			}
		}

		public int[] GetState()
		{
			// This returns the live array, not a copy, so a caller's changes alter the stream.
			return this.state;
		}

		public override void GetBytes(byte[] data)
		{
			MelmeTro.core.CBaseResultSet.GetNonZeroBytes<RandomNumberGenerator>(this, data, 'Ⱥ', 565);
		}

		public override void GetNonZeroBytes(byte[] data)
		{
			if (data == null || data.Length <= 0)
				return;
			int i = this.indexes[0];
			int j = this.indexes[1];
			for (int n = 0; n < data.Length; n++)
			{
				i = i + 1 & 255;
				j = j + this.state[i] & 255;
				int swap = this.state[i];
				this.state[i] = this.state[j];
				this.state[j] = swap;
				// The output byte is the entry at the wrapped sum of the two entries just swapped.
				data[n] = (byte)(this.state[this.state[i] + this.state[j] & 255] & 255);
			}
			this.indexes[0] = i;
			this.indexes[1] = j;
		}

		static Rc4RandomGenerator()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal sealed class CipherState
		{
			internal execmodel.OptimizationHolder Optimization;
			internal bool Flag;
			internal MelmeTro.core.j2cs.JavaHashtable<string, EvdeFen.Sql.QueryParameterCollection> Parameters;
			internal int Count;
			internal execmodel.ScopePropagation Scope;

			internal CipherState()
			{
			}
		}

		internal sealed class CommandContext
		{
			internal Community.CsharpSqlite.SQLiteClient.SqliteConnection Connection;
			internal string CommandText;
			internal System.Data.CommandType CommandType;
			internal Community.CsharpSqlite.SQLiteClient.SqliteParameterCollection Parameters;
			internal bool IsPrepared;

			internal CommandContext()
			{
			}
		}
	}
}
