/*
 * Keyed hash built on a resolved algorithm name, with a nested holder for session tables and a
 * helper that returns a ListView's selected indices.
 */
using System.Windows.Forms;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed class Sha1KeyedHash : SecureKeyedHashBase
	{
		internal sealed class SessionState
		{
			internal JavaHashtable<string, object> properties;

			internal CatalogCache2 handler;

			/// <summary>
			/// Readers here and writers below are kept in separate string-keyed tables.
			/// </summary>
			internal JavaHashtable<string, ConnectionHelpers> readers;

			internal JavaHashtable<string, ConnectionHelpers> writers;

			internal int count;
		}

		public Sha1KeyedHash()
			: this((byte[])null)
		{
		}

		public Sha1KeyedHash(byte[] key)
			: base(ReturnValueCommand.DecodeTableEntry(1079458858, 24, 7, 13L), key)
		{
		}

		static Sha1KeyedHash()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static ListView.SelectedIndexCollection GetSelectedIndices<T>(T control, short key, int seed) where T : ListView
		{
			return control.SelectedIndices;
		}
	}
}
