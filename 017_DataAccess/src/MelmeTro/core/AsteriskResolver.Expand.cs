using App.Messaging;
using EvdeFen.Sql;

namespace MelmeTro.core
{
	internal static partial class AsteriskResolver
	{
		/// <summary>
		/// The query with every * of its SELECT replaced by the columns of the tables it names:
		/// 015's SqlWildcardResolver.ResolveWithSchema, over the table columns the statement's
		/// connection builds for the query (015's GetColumnMap).
		/// </summary>
		internal static SqlParser ExpandAsterisk(SqlParser parser, EvdeFenStatement statement)
		{
			KeyValueMap<string, ColumnInfoCollection> columnMap = MetadataSchemaMgr.ToColumnMap(statement.GetDataConnection().BuildSchemas(parser.GetStatement()));
			return SqlWildcardResolver.ResolveParser(parser, columnMap, null);
		}
	}
}
