/*
 * Looks up column metadata for a source column through a lazily filled cache keyed by lowercased
 * "table.column[.schema][.catalog]" strings. On a cache miss, GetMetaData fetches every column of
 * the table from the connection and caches each under a key from GetMetaCacheKey until one equals
 * the key MetaCacheKey built for the request. Both key builders must produce the same format, or a
 * hit is never found.
 */
using System;
using EvdeFen;
using EvdeFen.Sql;

namespace execmodel
{
    public class MetaDataHandler
    {

        /// <summary>
        /// Shared by all lookups on this handler; entries stay for its lifetime.
        /// </summary>
        private MelmeTro.core.j2cs.JavaHashtable<String, ColumnInfo> metaDataCache;
        private MelmeTro.Formatters.greaterthan.ConnectionHolder connectionHolder;

		public MetaDataHandler(IDataConnection connection)
        {
			connectionHolder = new MelmeTro.Formatters.greaterthan.ConnectionHolder();
            metaDataCache = new MelmeTro.core.j2cs.JavaHashtable<String, ColumnInfo>();
			connectionHolder.Connection = connection;
        }

		private string MetaCacheKey(IPlugOperand srcColumn)
        {
			SqlTable sqlTable = (SqlTable) srcColumn.SourceTable();
			// Example: table "Orders", column "Id", schema "dbo", empty catalog gives
			// "orders.id.dbo"; schema is appended before catalog, the same order GetMetaCacheKey
			// uses.
			object metaCacheKey = (new MelmeTro.core.j2cs.ByteBuffer(sqlTable.GetName())).Append(".").Append(srcColumn.SourcColumn());
			object schema = sqlTable.GetSchema();
			if (!MelmeTro.core.Utilities.IsNullOrEmpty__(schema as String))
            {
				((MelmeTro.core.j2cs.ByteBuffer)metaCacheKey).Append(".").Append((String) schema);
            }
			object catalog = sqlTable.GetCatalog();
			if (!MelmeTro.core.Utilities.IsNullOrEmpty__((String) catalog))
            {
				((MelmeTro.core.j2cs.ByteBuffer)metaCacheKey).Append(".").Append((String) catalog);
            }
			return ((MelmeTro.core.j2cs.ByteBuffer) metaCacheKey).ToString().ToLower();
        }

		private string GetMetaCacheKey(ColumnInfo colInfo, String catalog, String schema)
        {
			object metaCacheKey = (new MelmeTro.core.j2cs.ByteBuffer(colInfo.GetTableName())).Append(".").Append(colInfo.GetColumnName());
			// Whether a part is appended depends on the table's schema and catalog, but the text
			// appended is the column's own schema and catalog name.
			if (!MelmeTro.core.Utilities.IsNullOrEmpty__(schema))
            {
				((MelmeTro.core.j2cs.ByteBuffer)metaCacheKey).Append(".").Append(colInfo.GetSchemaName());
            }
			if (!MelmeTro.core.Utilities.IsNullOrEmpty__(catalog))
            {
				((MelmeTro.core.j2cs.ByteBuffer)metaCacheKey).Append(".").Append(colInfo.GetCatalogName());
            }
			return ((MelmeTro.core.j2cs.ByteBuffer) metaCacheKey).ToString().ToLower();
        }

        public ColumnInfo GetMetaData(IPlugOperand srcColumn)
        {
            String metaCacheKey;
            ColumnInfo colInfo = null;
			object sqlTable = srcColumn.SourceTable();
			// A null source table yields null without touching the cache.
			if (sqlTable != null)
            {
				metaCacheKey = MetaCacheKey(srcColumn);
				if (this.metaDataCache.ContainsKey(metaCacheKey))
                {
					colInfo = this.metaDataCache.Get(metaCacheKey);
                }
				else
                {
					if (ExecModel.ToTrace)
                    {
						Console.Out.WriteLine((new MelmeTro.core.j2cs.ByteBuffer("Getting column metadata for table ")).Append(((SqlTable) sqlTable).GetName()));
                    }
					object columnInfo = connectionHolder.Connection.GetColumns(((SqlTable)sqlTable).GetCatalog(), ((SqlTable)sqlTable).GetSchema(), ((SqlTable) sqlTable).GetName());
					bool found = false;
					// The break stops caching at the match, so columns after it are fetched again
					// on a later miss.
					foreach(ColumnInfo columnInfo1 in ((ColumnInfo[])(ColumnInfo[])columnInfo))
					{
						object infocacheKey = GetMetaCacheKey(columnInfo1, ((SqlTable) sqlTable).GetCatalog(), ((SqlTable)sqlTable).GetSchema());
						this.metaDataCache.Put((String) infocacheKey, columnInfo1);
						if (MelmeTro.core.Utilities.EqualsIgnoreCase__((String) infocacheKey, metaCacheKey))
                        {
							colInfo = (ColumnInfo) columnInfo1;
							found = true;
							break;
                        }
                    }
					// Columns fetched before giving up stay cached even when none matched.
					if (!found)
                    {
						return null;
                    }
                }
            }
			return colInfo as ColumnInfo;
        }
    }
}
