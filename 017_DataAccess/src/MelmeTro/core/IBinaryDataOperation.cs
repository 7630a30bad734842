using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// Reads the value of a binary column of an item (the provider names the type in its
	/// BinaryDataOperation option).
	/// </summary>
	internal interface IBinaryDataOperation
	{
		object ReadColumn(EvdeFenConnection connection, ColumnInfo column, MIRORELItem item);
	}
}
