using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	public partial class MetadataQueryContext
	{
		/// <summary>
		/// Guards the column layouts below: each is built once per process under this lock and
		/// shared by every context afterwards.
		/// </summary>
		private static readonly object syncRoot = new object();

		private static JavaArrayList<ColumnInfo> CachedColumnsSecondary;
		private static JavaArrayList<ColumnInfo> CachedColumnsTertiary;
		private static JavaArrayList<ColumnInfo> CachedColumnsQuaternary;
		private static JavaArrayList<ColumnInfo> CachedColumnsQuinary;
		private static JavaArrayList<ColumnInfo> CachedColumnsSenary;
		private static JavaArrayList<ColumnInfo> CachedColumnsSeptenary;
		private static JavaArrayList<ColumnInfo> CachedColumnsOctonary;
		private static JavaArrayList<ColumnInfo> CachedColumnsNonary;
		private static JavaArrayList<ColumnInfo> columnInfos;
		private static JavaArrayList<ColumnInfo> fallbackColumns;
		private static JavaArrayList<ColumnInfo> columnList;

		/// <summary>
		/// The connection whose metadata the context answers for (015's MetadataDataAccess keeps
		/// it the same way); the pieces read it as _db.
		/// </summary>
		private EvdeFenConnection _db;

		public MetadataQueryContext(EvdeFenConnection db) : base(db, null)
		{
			_db = db;
		}
	}
}
