namespace MelmeTro.Formatters
{
	public partial class startswith
	{
		/// <summary>
		/// The column converters and memory table of an insert into the memory cache.
		/// </summary>
		internal sealed class MemoryInsertState
		{
			internal global::DataAccess.ColumnConverter[] Converters;
			internal MelmeTro.core.MemoryTable Table;
		}
	}
}
