using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	internal partial class MetadataQueryContext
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
		/// The columns the provider adds to sys_catalogs, sys_tables, sys_tablecolumns, sys_views and
		/// sys_viewcolumns, read once from its customized sys options.
		/// </summary>
		private static JavaArrayList<CatalogEntry> CustomCatalogs;
		private static JavaArrayList<CatalogEntry> SysTables;
		private static JavaArrayList<CatalogEntry> SysTableColumns;
		private static JavaArrayList<CatalogEntry> SysViews;
		private static JavaArrayList<CatalogEntry> SysViewColumns;

		/// <summary>
		/// The connection whose metadata the context answers for (015's MetadataDataAccess keeps
		/// it the same way); the pieces read it as _db.
		/// </summary>
		private EvdeFenConnection _db;

		/// <summary>
		/// The LIKE patterns of the query being answered (015's MetadataDataAccess keeps them as
		/// schemaPattern, tablePattern and procedurePattern): the listings pass exact names to the
		/// connection and narrow the rows by these afterwards; null when the query names none.
		/// </summary>
		private string CatalogPattern;
		private string catalogFilter;
		private string schemaFilter;
		private string schemaName;
		private string procedureNameFilter;
		private string wildcardFilter;

		/// <summary>
		/// 015's MetadataDataAccess, its twin, answers the sys_ tables (GetColumns, ExecuteQuery,
		/// CanExecute) over the same connection, a ConnectionBase.
		/// </summary>
		public MetadataQueryContext(EvdeFenConnection db) : base(db)
		{
			_db = db;
		}

		internal EvdeFenConnection Connection
		{
			get { return _db; }
		}

		/// <summary>
		/// The name of the table's first key column; "" when it has none or the lookup fails (015's).
		/// </summary>
		private static string GetPrimaryKeyName(SqlTable table, IDataConnection connection)
		{
			return App.Messaging.MetadataDataAccess.GetPrimaryKeyName(table, connection);
		}

		/// <summary>
		/// The option's "Name = key" entries, parsed by 015's rule (an entry with an empty name or
		/// key is skipped, a malformed one fails the option); none when the option is not set.
		/// </summary>
		private static JavaArrayList<CatalogEntry> GetCustomSysCatalogs(DbOptions option)
		{
			App.Messaging.ItemList<App.Messaging.MetadataDataAccess.CustomColumn> columns = App.Messaging.MetadataDataAccess.ParseCustomColumns(ProviderOptions.Configurations.GetConfigAsStringArray(option));
			JavaArrayList<CatalogEntry> entries = new JavaArrayList<CatalogEntry>();
			for (int i = 0; i < columns.Size(); i++)
				entries.Add(new CatalogEntry(columns.Get(i).OutputName, columns.Get(i).SourceKey));
			return entries;
		}
	}
}
