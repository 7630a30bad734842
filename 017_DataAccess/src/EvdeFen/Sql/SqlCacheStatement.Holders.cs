namespace EvdeFen.Sql
{
	public partial class SqlCacheStatement
	{
		/// <summary>
		/// 017's CacheStatement2: its text, name and suffix.
		/// </summary>
		internal sealed class bk
		{
			internal DataAccess.ByteBuffer6 Ⴀ;
			internal DataAccess.ByteBuffer6 Ⴅ;
			internal DataAccess.ByteBuffer6 Ⴈ;
		}
	}
}
