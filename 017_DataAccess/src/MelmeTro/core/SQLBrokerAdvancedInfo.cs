using EvdeFen.Sql;

namespace MelmeTro.core
{
	internal partial class SQLBrokerAdvancedInfo
	{
		/// <summary>
		/// The tables of a statement and the metadata their columns are looked up in.
		/// </summary>
		internal struct StatementTables
		{
			internal SqlCollection<SqlTable> Tables;

			internal IDataMetadata Metadata;
		}
	}
}
