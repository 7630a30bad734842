// Stand-in for a type of the csharp-sqlite library's ADO.NET client (Community.CsharpSqlite.SQLiteClient),
// which is not part of this tree and has no package here: only the nested holders the 017 part uses
// (an error list a normalizer keeps, the public key DiffieHellmanManaged keeps) and the readers and
// adapters the part names, with only the static tables its flattened state machines read (declared
// unfilled, as the part's own tables are).

using System;
using System.Collections.Generic;

namespace Community.CsharpSqlite.SQLiteClient
{
	internal class SqliteRowUpdatingEventArgs
	{
		internal struct Ⴃ
		{
			internal IList<Exception> Ⴅ;
		}
	}

	internal class SqliteException
	{
		internal sealed class ValueHolder
		{
			internal DataAccess.BigNumber Value;
		}
	}

	internal class SqliteDataReader
	{
		internal static byte[] ByteTable;
		internal static byte[] Codes;
		internal static byte[] ႣႳ;
	}

	internal class SqliteDataAdapter
	{
		internal static byte[] ByteTable;
		internal static byte[] Buffer;
	}
}
