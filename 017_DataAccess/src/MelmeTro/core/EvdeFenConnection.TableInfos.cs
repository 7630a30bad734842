/*
 * Holds connection settings and builds the list of tables or views that a connection reports.
 * GetTableInfos merges entries from the comma-separated Tables or Views setting with what the next
 * data access in the chain returns. It then rewrites each entry to drop the catalog or schema,
 * upper-case identifiers, or relabel views as tables, as the settings ask. When views are reported
 * as tables, the table pass calls itself again for views and appends that result.
 */
using System;
using System.Linq;

using EvdeFen;
using EvdeFen.Sql;
using DataAccess;

using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
    internal abstract partial class EvdeFenConnection : ICoreConnection, EvdeFen.Sql.IDataConnection, LogEventHandler
    {        
        protected internal partial class Properties
        {
            /// <summary>
            /// The nullable settings stay null until a value is set.
            /// </summary>
            public int? DefaultStringColumnSize = null;
            public int? DefaultDecimalPrecision = null;
            public int? DefaultDecimalScale = null;
            public int? DefaultTimeStampScale = null;
            public int? BooleanColumnSize;
            public int? DateTimeColumnSize;
            public int? TimeColumnSize;
            public int? DateColumnSize;
            public String LogFile = null;
            public int? LogVerbosity = null;
            public int? MaxPrecision = null;
            public int? MaxKeyColumnSize;
            public bool? Offline;
            public bool? QueryPassthrough;
            public bool? DisableTelemetry;

            public bool ReturnCatalog = false;
            public bool ReturnSchema;
            public bool ReturnViewsAsTables = false;
            /// <summary>
            /// Tables and Views hold the comma-separated, optionally qualified names that
            /// GetTableInfos adds to what the next data access returns.
            /// </summary>
            public String Tables = null;
            public String Views = null;
            public bool UpperCaseIdentifiers;
            public bool ConvertDateTimeToGMT = false;
            public String UserDefinedViews = null;

            private FormatterStateHolder.ConnectionStateFlags innerSettings = new FormatterStateHolder.ConnectionStateFlags();

            public Properties()
            {
                // New settings start with the inner flags disabled.
                innerSettings.Enabled = false;
            }
        }

        internal sealed partial class ConnectionDataAccess : EvdeFen.Sql.ProxyIDataAccess, IColumnMetadataSource, EvdeFen.Sql.IDataAccess, EvdeFen.Sql.IRelationalDataAccess
        {
            #region Methods
            /// <summary>
            /// Returns tables when script is ST_TABLE and views for any other script value. The
            /// types filter reaches only the next data access, and only through
            /// IColumnMetadataSource when dataFlags is enabled. User-defined entries are filtered
            /// by catalog and schema but not by the table argument.
            /// </summary>
            private TableInfo[] GetTableInfos(String catalogName, String schema, String table, String[] types, SCRIPT_TYPE script)
            {
                Object obj = null;
                TableCollection collection = null;
                Object proxy = null;
                // filters is true only for the table pass. It chooses Tables over Views, the
                // "Table" type label, and whether the view pass is appended at the end.
                bool catalog = false, scheme = false, filters = script == SCRIPT_TYPE.ST_TABLE;
                // includeNext starts true, so the next data access is queried whenever no
                // user-defined list is set. A non-empty list turns it off unless the list contains
                // an empty entry.
                bool includeNext = true;
                // userDefinedViews starts null and is later reused to hold each entry's table
                // type.
                String tables, userDefinedViews = (String)obj;
                String conCatalog, conSchema;

                // put the user defined tables in the collection
                connection._properties.Initialize(connection);
                // The properties are initialized before any setting is read, and obj keeps the
                // reference that every read below goes through.
                obj = connection._properties;
                collection = new TableCollection();
                if (filters)
                {
                    tables = ((Properties)obj).Tables;
                }
                else
                    tables = ((Properties)obj).Views;

                proxy = tables;

                if (!Utilities.IsNullOrEmpty((String)((object)proxy as String)))
                {
                    //get the list of tables/catalogs/catalogs/types we want to return, based on if we area processing a table
                    catalog = connection.GetDbOptionAsBoolean(EvdeFen.Sql.DbOptions.SupportsMultipleCatalogs, false);
                    scheme = connection.GetDbOptionAsBoolean(EvdeFen.Sql.DbOptions.SupportsMultipleSchemas, false);
                    {
                        conCatalog = connection.GetCatalogName();
                        conSchema = connection.GetSchemaName();
                    }
                    // When the connection supports multiple catalogs or schemas, entries are
                    // matched against the requested catalogName and schema; otherwise they are
                    // matched against the connection's own. Example: with multiple catalogs
                    // supported and catalogName "A", an entry qualified with catalog "B" is
                    // skipped.
                    String filterCatalog = catalog ? catalogName : conCatalog;
                    String filterSchema = scheme ? schema : conSchema;
                    includeNext = false;

                    foreach (var it in Utilities.SplitString((String)((object)proxy as String), true, ',', true, true))
                    {
                        // An empty entry makes the next data access's results be added to the
                        // user-defined ones instead of being replaced by them.
                        if (it == "")
                        {
                            includeNext = true;
                            continue;
                        }

                        var st = new SqlTokenizer(it as String);
                        // The parts are used as catalog, schema and name. A missing qualifier is
                        // null, which skips its check and is then filled from the connection, so
                        // an unqualified entry always passes the catalog and schema checks.
                        String[] userDefinedTableParts = ParserCore.ParsePeriodTableName(st);

                        if (userDefinedTableParts[0] != null && !Utilities.EqualIgnoreCase((String)userDefinedTableParts[0], filterCatalog))
                            continue;
                        if (userDefinedTableParts[1] != null && !Utilities.EqualIgnoreCase((String)userDefinedTableParts[1], filterSchema))
                            continue;

                        userDefinedTableParts[0] = userDefinedTableParts[0] == null ? (String)(object)conCatalog : userDefinedTableParts[0];
                    
                        userDefinedTableParts[1] = userDefinedTableParts[1] == null ? (object)conSchema as String : userDefinedTableParts[1];
                        // Only the name is upper-cased here; the rewrite loop below upper-cases
                        // catalog, schema and name of every entry when this setting is on.
                        userDefinedTableParts[2] = ((Properties)obj).UpperCaseIdentifiers ? Utilities.ToUpper((String)userDefinedTableParts[2]) : userDefinedTableParts[2];

                        ((TableCollection)collection).Add(new TableInfo(userDefinedTableParts[0], userDefinedTableParts[1], userDefinedTableParts[2], filters ? "Table" : "View", null, null, false, null));
                    }

                }

                TableCollection al = new TableCollection();
                if (includeNext)
                {
                    // Tables go through the type-aware GetTables only when the next layer
                    // implements IColumnMetadataSource and dataFlags is enabled; otherwise types
                    // is dropped.
                    EvdeFen.Sql.IDataAccess cnn = (EvdeFen.Sql.IDataAccess)GetNext();
                    if (filters)
                    {
                        // add all the tables
                        if (cnn is IColumnMetadataSource && dataFlags.Enabled)
                            al.Add(((IColumnMetadataSource)cnn).GetTables(catalogName, schema, table, types));
                        else
                            al.Add(cnn.GetTables(catalogName, schema, table));
                    }
                    else
                        al.Add(GetNext().GetViews(catalogName, schema, table));
                }
                  
                //add in all the ones in the user defined set
                foreach (TableInfo tt in collection)
                {
                    // Results from the next data access take precedence, so a user-defined entry
                    // with the same catalog, schema and name is not added a second time.
                    if (al.IndexOf(tt.GetCatalogName(), tt.GetSchemaName(), tt.GetTableName()) < 0)        // if we don't already have this one
                        al.Add(tt);
                }

                // The rewrite loop is skipped only when the settings already leave entries as they
                // are: catalog and schema returned, no upper-casing, and views not relabeled.
                bool nothingToUpdate = !((Properties)obj).UpperCaseIdentifiers && ((Properties)obj).ReturnCatalog && ((Properties)obj).ReturnSchema && !((Properties)obj).ReturnViewsAsTables;
                if (!nothingToUpdate)
                {
                    // now update with proper case, removing the catalog/schema etc
                    for (int i = 0, l = al.GetCount(); i < l; i++)
                    {
                        proxy = al.GetItem(i);
                        conCatalog = ((TableInfo)proxy).GetCatalogName();
                        conSchema = ((TableInfo)proxy).GetSchemaName();
                        String name = ((TableInfo)proxy).GetTableName();
                        userDefinedViews = ((TableInfo)proxy).GetTableType();

                        bool updated = false;
                        // Example: with ReturnCatalog false and ReturnSchema true, an entry in
                        // catalog "A" and schema "dbo" is rebuilt with a null catalog and schema
                        // "dbo".
                        if (!((Properties)obj).ReturnCatalog && conCatalog != null)
                        {
                            conCatalog = null;
                            updated = true;
                        }
                        if (!(obj as Properties).ReturnSchema && conSchema != null)
                        {
                            conSchema = null;
                            updated = true;
                        }
                        if (((Properties)obj).UpperCaseIdentifiers)
                        {
                            conCatalog = Utilities.ToUpper((String)(object)conCatalog);
                            conSchema = Utilities.ToUpper((String)(object)conSchema);
                            name = Utilities.ToUpper((String)(object)name);
                            updated = true;
                        }
                        if (((Properties)obj).ReturnViewsAsTables)
                        {
                            // In the table pass every entry is relabeled "Table"; in the view pass
                            // only entries whose type equals "View" are relabeled.
                            if (script != SCRIPT_TYPE.ST_VIEW || Utilities.EqualIgnoreCase((String)userDefinedViews, "View"))
                            {
                                userDefinedViews = "Table";
                                updated = true;
                            }
                        }
                        // Unchanged entries are left in place. Changed ones are rebuilt with
                        // CreateFrom, which keeps their properties, remark and hidden flag.
                        if (!updated)
                            continue;

                        Object object_0 = TableInfo.CreateFrom((TableInfo)proxy, (String)conCatalog, (object)conSchema as String, (String)(object)name, (object)userDefinedViews as String, ((TableInfo)proxy).GetProperties(), ((TableInfo)proxy).GetRemark(), ((TableInfo)proxy).GetIsHidden());
                        al.SetItem(i, (TableInfo)object_0);
                    }
                }

                // The recursive call passes ST_VIEW, so filters is false there and the recursion
                // stops after one level. Its relabeled views are appended without the duplicate
                // check used for user-defined entries.
                if (filters && ((Properties)obj).ReturnViewsAsTables)
                    al.Add(GetTableInfos(catalogName, schema, table, types, SCRIPT_TYPE.ST_VIEW));

                TableInfo[] tblinfos = al.ToArray() as TableInfo[];
                return tblinfos;

            }
            #endregion 
        }
    }
}
