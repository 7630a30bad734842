using System;
using EvdeFen.Sql;
namespace DataAccess
{
	internal sealed partial class JoinTableVisitor
	{
		internal sealed class JoinScope {
			internal SqlCollection<SqlTable> Tables;
			internal SqlCollection<SqlColumn> Columns;
		}
	}
}
