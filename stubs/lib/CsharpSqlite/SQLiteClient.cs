// Stand-in for a type of the csharp-sqlite library's ADO.NET client (Community.CsharpSqlite.SQLiteClient),
// which is not part of this tree and has no package here: only the nested holder the 017 part uses
// (an error list a normalizer keeps) is declared.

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
}
