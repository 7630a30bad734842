using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// The key columns of a table.
	/// </summary>
	internal class KeyColumnCollection : ColumnCollection
	{
		public KeyColumnCollection(ColumnInfo[] columns) : base(columns)
		{
		}
	}
}
