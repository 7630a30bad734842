namespace EvdeFen.Sql
{
	public partial class SqlCacheStatement
	{
		/// <summary>
		/// 017's CacheStatement2: its text, name and suffix.
		/// </summary>
		internal sealed class CacheStatementParts
		{
			internal DataAccess.ByteBuffer6 Text;
			internal DataAccess.ByteBuffer6 Name;
			internal DataAccess.ByteBuffer6 Suffix;
		}
	}
}
