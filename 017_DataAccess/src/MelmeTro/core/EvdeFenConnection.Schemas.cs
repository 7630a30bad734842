/*
 * Lists schemas, builds a layered data-access chain and derives key-column and foreign-key lists
 * for a table from connection options, connection properties and catalog metadata. ListSchemas
 * reads two source options to choose one of four branches, then either pairs given names or asks
 * GetCatalogs and GetSchemas for them. BuildDataAccess wraps the data context chain in optional
 * caching and view layers once and stores the result in constraintState. ListColumns and
 * ListForeignKeys both filter the array from GetColumnCollection.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.Runtime;
using System.Runtime.CompilerServices;
using EvdeFen.Sql;
using Community.CsharpSqlite.SQLiteClient;
using DataAccess;
using nsoftware.IPWorks;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	internal abstract partial class EvdeFenConnection : ICoreConnection, IDataConnection, LogEventHandler
	{
		/// <summary>
		/// Builds the catalog/schema pairs to list. A null catalog or schema means "not given";
		/// each falls back to a connection property only when the source supports multiple catalogs
		/// or schemas. Any failure is rethrown wrapped in MIRORELException with the original as inner
		/// exception.
		/// </summary>
		private JavaArrayList<SchemaInfo> ListSchemas(string catalog, string schema)
		{
			CatalogInfo[] catalogs = null;
			SchemaInfo[] allSchemas;
			JavaArrayList<SchemaInfo> result = new JavaArrayList<SchemaInfo>();
			// Both options default to false when unset, which sends control to the final branch
			// that returns the arguments unchanged.
			bool supportMultipleCatalogs = GetDbOptionAsBoolean(DbOptions.SupportsMultipleCatalogs, false);
			bool supportMultipleSchemas = GetDbOptionAsBoolean(DbOptions.SupportsMultipleSchemas, false);
			if (supportMultipleCatalogs)
			{
				// Only null counts as not given; an empty string passed by the caller is kept and
				// never replaced by a property.
				bool checkEmpty = catalog == null;
				if (checkEmpty)
				{
					// The property named by the CatalogProperty option is tried first, then a
					// second property whose name is resolved at runtime.
					if (!Utilities.IsNullOrEmpty(GetConnectionProperty(GetDbOptionAsString(DbOptions.CatalogProperty))))
					{
						catalog = GetConnectionProperty(GetDbOptionAsString(DbOptions.CatalogProperty));
					}
					else if (!Utilities.IsNullOrEmpty(GetConnectionProperty(DaemonDataSourceFactory.ResolveName('Ï', 8, 1485127853, typeof(ColumnAliasRewriter)))))
					{
						catalog = GetConnectionProperty(DaemonDataSourceFactory.ResolveName('ç', 7, 1485127842, typeof(execmodel.IAggregate)));
					}
				}
			}
			if (supportMultipleSchemas)
			{
				bool checkEmpty = schema == null;
				if (checkEmpty)
				{
					if (!Utilities.IsNullOrEmpty(GetConnectionProperty(GetDbOptionAsString(DbOptions.SchemaProperty))))
					{
						schema = GetConnectionProperty(GetDbOptionAsString(DbOptions.SchemaProperty));
					}
					else if (!Utilities.IsNullOrEmpty(GetConnectionProperty(MelmeTro.Formatters.toitalic.DecodeString(991551879, '\'', 7))))
					{
						schema = GetConnectionProperty(MelmeTro.Formatters.toitalic.DecodeString(991551874, '\u0011', 2));
					}
				}
			}
			try
			{
				if (supportMultipleCatalogs && supportMultipleSchemas)
				{
					// An explicit catalog becomes a single-entry array without querying the
					// source; only a null catalog triggers GetCatalogs.
					if (catalog != null)
					{
						catalogs = new CatalogInfo[1];
						catalogs[0] = new CatalogInfo(catalog, null);
					}
					else
					{
						catalogs = GetCatalogs();
					}
					// With no catalogs the empty list returns here, so the schema value is never
					// used.
					bool checkLength = catalogs == null || catalogs.Length <= 0;
					if (checkLength)
					{
						return result;
					}
					// A given schema is paired with every catalog, so 3 catalogs and schema "S"
					// yield 3 entries.
					if (schema != null)
					{
						for (int i = 0; i < catalogs.Length; i++)
						{
							result.Add(new SchemaInfo(catalogs[i].GetCatalogName(), schema, (App.Messaging.PropertyMap)null));
						}
					}
					else
					{
						for (int i = 0; i < catalogs.Length; i++)
						{
							// The as-cast gives null for any other return type, and that catalog
							// is then skipped rather than failing.
							allSchemas = GetSchemas(catalogs[i].GetCatalogName()) as SchemaInfo[];
							if (allSchemas == null)
							{
								continue;
							}
							for (int j = 0; j < allSchemas.Length; j++)
							{
								result.Add(allSchemas[j]);
							}
						}
					}
				}
				else if (supportMultipleCatalogs)
				{
					if (catalog != null)
					{
						// Schema can still be null here, because the schema fallback runs only
						// when multiple schemas are supported.
						result.Add(new SchemaInfo(catalog, schema, (App.Messaging.PropertyMap)null));
					}
					else
					{
						catalogs = GetCatalogs();
						for (int i = 0; catalogs != null && i < catalogs.Length; i++)
						{
							result.Add(new SchemaInfo(catalogs[i].GetCatalogName(), schema, (App.Messaging.PropertyMap)null));
						}
					}
				}
				else if (supportMultipleSchemas)
				{
					if (schema != null)
					{
						result.Add(new SchemaInfo(catalog, schema, (App.Messaging.PropertyMap)null));
					}
					else
					{
						allSchemas = GetSchemas(null) as SchemaInfo[];
						if (allSchemas != null)
						{
							for (int i = 0; i < allSchemas.Length; i++)
							{
								result.Add(allSchemas[i]);
							}
						}
					}
				}
				else
				{
					// With neither option set, exactly one entry is returned, holding the values
					// as given, possibly both null.
					result.Add(new SchemaInfo(catalog, schema, (App.Messaging.PropertyMap)null));
				}
			}
			catch (Exception e)
			{
				// Any exception from the branches above is wrapped, keeping its message and the
				// original as inner exception.
				throw new MIRORELException(ConnectionOption.DecodeString(10, 1116021669, 4), ProtocolException.GetMessage(e), e);
			}
			return result;
		}

		internal IDataAccess BuildDataAccess()
		{
			object dc;
			bool value;

			// The chain is built once and cached in constraintState; later calls return it even if
			// the properties have changed since.
			if (constraintState.SecondaryDataAccess == null)
			{
				dc = GetDataContextChain();
				// Each later layer wraps the previous one, so the last added is outermost: with
				// all enabled, calls pass CustomizedSchemaDataContext, InMemoryMetaCacheContext,
				// DbMetaCacheContext, ConnectionDataAccess, then the base chain.
				dc = new ConnectionDataAccess((IDataAccess)dc, this);
				// The database meta-cache layer needs the resolved provider name to differ,
				// ignoring case, from a resolved constant, and a boolean connection property that
				// defaults to false.
				if (!Utilities.EqualIgnoreCase(ProviderConstants.ResolveName(ECertMgr.DecodeString(3, 4, 675254091)), ResponseParser.DecodeStringAlternate(2, 333518439, '\u0099')))
				{
					value = GetConnectionPropertyAsBoolean(StringResolver.DecodeString(8L, null, 994155529, 0), false);
				}
				else
				{
					value = false;
				}
				
				if (value)
				{
					dc = new DbMetaCacheContext((IDataConnection)this, (IDataAccess)dc);
				}
				// Cache options parsed from this connection decide whether the in-memory layer is
				// added.
				MetaCacheOptions options = InMemoryMetaCacheContext.ParserCacheOptions(this);
				if (UseInMemoryMetaCache(options))
				{
					dc = new InMemoryMetaCacheContext(this, (IDataAccess)dc);
				}

				if (!Utilities.EqualIgnoreCase(ProviderConstants.ResolveName(ECertMgr.DecodeString(3, 5, 675254090)), ResponseParser.DecodeStringAlternate(4, 333518433, 'Í')))
				{
					// The view layer needs UserDefinedViews to be non-empty and Utilities.IsExists
					// to accept it.
					value = !Utilities.IsNullOrEmpty(_properties.UserDefinedViews) && Utilities.IsExists(_properties.UserDefinedViews);
				}
				else
				{
					value = false;
				}
				if (value)
				{
					dc = new CustomizedSchemaDataContext(this, (IDataAccess)dc);
					((CustomizedSchemaDataContext)(IDataAccess)dc).AddProxy(new TableSchemaProxy(this, _properties.UserDefinedViews));
				}
				constraintState.SecondaryDataAccess = (IDataAccess)dc;
			}
			
			return constraintState.SecondaryDataAccess;
		}

        private ColumnInfo[] ListColumns(string catalog, string schemaName, string tableName)
        {
            // The cast to ColumnInfo[] assumes ToArray returns that array type and throws
            // InvalidCastException otherwise.
            System.Array array = ((ColumnCollection)GetColumnCollection(catalog, schemaName, tableName, true)).ToArray();
            ColumnCollection columnCollection = new ColumnCollection();
            ColumnInfo[] columns = (ColumnInfo[])array;
            for (int i = 0; i < columns.Length; i++)
            {
                ColumnInfo column = columns[i];
                // Only columns whose GetIsKey is true are kept, so a table without key columns
                // yields an empty array.
                bool getIsKey = column.GetIsKey();
                if (getIsKey)
                {
                    columnCollection.Add(column);
                }
            }
            return columnCollection.ToArray() as ColumnInfo[];
        }

        private ForeignKeyInfo[] ListForeignKeys(string catalog, string schemaName, string tableName)
        {
            ItemCollectionBase<ForeignKeyInfo> foreignKeyCollection = new ForeignKeyCollection();
            System.Array array = ((ColumnCollection)GetColumnCollection(catalog, schemaName, tableName, true)).ToArray();
            for (int i = 0; i < ((ColumnInfo[])array).Length; i++)
            {
                ColumnInfo column = ((ColumnInfo[])array)[i];
                // Each column with a non-empty reference adds one entry built by
                // CreateForeignKeyInfo, in column order.
                bool isNullOrEmpty = Utilities.IsNullOrEmpty(column.GetReference());
                if (!isNullOrEmpty)
                {
                    ((ForeignKeyCollection)foreignKeyCollection).Add(CreateForeignKeyInfo(column));
                }
            }
            object a = ((ForeignKeyCollection)foreignKeyCollection).ToArray();
            return (ForeignKeyInfo[])a;
        }
    }
}
