namespace MelmeTro.Formatters
{
	public partial class startswith
	{
		/// <summary>
		/// The column converters and memory table of an insert into the memory cache.
		/// </summary>
		internal sealed class Ⴀ
		{
			internal global::DataAccess.ColumnConverter[] Ⴗ;
			internal MelmeTro.core.MemoryTable Ⴐ;
		}
	}
}
