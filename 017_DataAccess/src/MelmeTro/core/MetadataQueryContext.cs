/*
 * Converts data-source metadata into lists of MIRORELItem records for catalogs, schemas and
 * tables. Each builder asks _db for the raw metadata and wraps any exception in a MIRORELException
 * that keeps the original as its inner exception. It then creates one empty item per returned
 * entry and sets named attributes on it. The catalog and table builders also copy caller-chosen
 * extra attributes by looking up each CatalogEntry's InfoKey. The table builder first sets
 * connection flags from database and provider options, then may narrow the result with
 * catalog-matching filters before converting it.
 */
using System;
using System.Data.Common;
using TDS.Core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;
using execmodel;
using EvdeFen.Sql;
using DataAccess;

namespace MelmeTro.core
{
    internal partial class MetadataQueryContext : EvdeFen.Sql.ProxyIDataAccess, IQueryEvaluation
    {
        /// <summary>
        /// Returns an empty list, never null, when GetCatalogs yields null or anything other than a
        /// CatalogInfo array, so callers cannot tell "no catalogs" from an unexpected result type.
        /// </summary>
        private JavaArrayList<MIRORELItem> BuildCatalogItems(JavaArrayList<CatalogEntry> attributes)
        {
            object objects, filecatalog;
            try
            {
                objects = _db.GetCatalogs();
            }
            catch (Exception e)
            {
                // Any failure from the data source is rethrown as MIRORELException carrying the
                // original exception and its message.
                throw new MIRORELException(TDS_Token.DecodeCachedString(typeof(BaseValue.InternalType), 7, 1094175416), Utilities.GetExceptionMessage(e), e);
            }

            JavaArrayList<MIRORELItem> catalogs = new JavaArrayList<MIRORELItem>();
            if (objects is CatalogInfo[])
            {
                foreach (CatalogInfo c in objects as CatalogInfo[])
                {
                    filecatalog = MelmeTroUtil.GetEmptyItem();
                    (filecatalog as MIRORELItem).SetAttr(ResponseParser.DecodeStringAlternate(0, 333521032, 'É'), c.GetCatalogName());
                    // A null attribute list leaves each item with only the catalog name. Otherwise
                    // each CatalogEntry adds one attribute named AttributeName, whose value is the
                    // entry's extra info for InfoKey.
                    if (attributes != null)
                    {
                        foreach (CatalogEntry attribute in attributes)
                        {
                            (filecatalog as MIRORELItem).SetAttr(attribute.AttributeName, c.GetExtraInfo(attribute.InfoKey));
                        }
                    }
                    catalogs.Add(filecatalog as MIRORELItem);
                }
            }
            return catalogs;
        }

        /// <summary>
        /// The catalog argument goes to GetSchemas unchanged. Each resulting item carries exactly
        /// two attributes, the catalog name and the schema name.
        /// </summary>
        private JavaArrayList<MIRORELItem> BuildSchemaItems(String catalog)
        {
            object objects;

            try
            {
                objects = _db.GetSchemas(catalog);
            }
            catch (Exception b)
            {
                throw new MIRORELException(TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.sqlite3_module), 2, 1094175400), Utilities.GetExceptionMessage(b as Exception), (Exception)b);
            }

            JavaArrayList<MIRORELItem> schemas = new JavaArrayList<MIRORELItem>();
            // As with catalogs, a null or differently typed result produces an empty list rather
            // than an error.
            if (objects is SchemaInfo[])
            {
                foreach (SchemaInfo s in objects as SchemaInfo[])
                {
                    object sh = MelmeTroUtil.GetEmptyItem();
                    (sh as MIRORELItem).SetAttr(ResponseParser.DecodeStringAlternate(0, 333521032, 'À'), s.GetCatalogName());
                    (sh as MIRORELItem).SetAttr(ReturnValueCommand.DecodeTableEntry(1079457062, 25, 0, 15L), s.GetSchemaName());
                    schemas.Add(sh as MIRORELItem);
                }
            }
            return schemas;
        }

        private JavaArrayList<MIRORELItem> BuildTableItems(String catalog, String schema, String table, String[] types, JavaArrayList<CatalogEntry> attributes)
        {
            TableCollection objects;
            // Only caching and retry come from configuration, both defaulting to true when unset.
            // Encryption is always turned off for this lookup.
            ConnectionFlags p = new ConnectionFlags();
            p.UseCache = _db.GetDbOptionAsBoolean(EvdeFen.Sql.DbOptions.ExpandCatalogSchemas, true);
            p.UseEncryption = false;
            p.AllowRetry = ProviderOptions.Configurations.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.SortTables, true);
            try
            {
                // A non-null CustomizedTableTypeExtension setting selects the type-extension
                // variant. Otherwise plain GetTables runs, and both calls receive the same
                // arguments and flags.
                objects = ProviderOptions.Configurations.GetConfigAsObject(EvdeFen.Sql.DbOptions.CustomizedTableTypeExtension, null) != null ? 
                    _db.GetTablesWithTypeExtension(catalog, schema, table, types, p) : _db.GetTables(catalog, schema, table, types, p);
            }
            catch (Exception e)
            {
                throw new MIRORELException(ResponseParser.DecodeStringAlternate(8, 333513050, '\u0098'), Utilities.GetExceptionMessage(e as Exception), e as Exception);
            }

            // A filter runs only when DecodeWildcard accepts the pattern and the pattern is
            // non-null. DecodeWildcard is called before the null check, so it may receive null.
            if (Utilities.DecodeWildcard(this.CatalogPattern, null) && this.CatalogPattern != null)
            {
                objects.Filter(MetadataFilterTypes.CatalogMatching, this.CatalogPattern, ReturnValueCommand.DecodeTableEntry(1079457070, 20, 8, 0L));
            }
            // This second catalog-matching filter is applied after the first, so both patterns
            // narrow the same collection.
            if (Utilities.DecodeWildcard(wildcardFilter, null) && wildcardFilter != null)
            {
                objects.Filter(MetadataFilterTypes.CatalogMatching, wildcardFilter, MIMEPart.DecodeString(null, 7, 'Ì', 278969624));
            }

            JavaArrayList<MIRORELItem> tableArray = new JavaArrayList<MIRORELItem>();
            // The count is read after filtering, so only entries that survived both filters become
            // items.
            for (int i = 0; i < objects.GetCount(); i++)
            {
                object tableEmpty = MelmeTroUtil.GetEmptyItem();
                // The explicit cast throws InvalidCastException if the collection holds an entry
                // that is not a TableInfo.
                TableInfo t = (TableInfo)objects.GetTableInfo(i);
                (tableEmpty as MIRORELItem).SetAttr(ResponseParser.DecodeStringAlternate(7, 333521039, '&'), t.GetCatalogName());
                (tableEmpty as MIRORELItem).SetAttr(ReturnValueCommand.DecodeTableEntry(1079457058, 22, 4, 15L), (t as EvdeFen.Sql.TableInfo).GetSchemaName());
                (tableEmpty as MIRORELItem).SetAttr(MIMEPart.DecodeString(null, 4, '»', 278969627), (t as EvdeFen.Sql.TableInfo).GetTableName());
                (tableEmpty as MIRORELItem).SetAttr(toitalic.DecodeString(991553380, '÷', 2), (t as EvdeFen.Sql.TableInfo).GetTableType());
                (tableEmpty as MIRORELItem).SetAttr(toitalic.DecodeString(991553335, 'Å', 5), (t as EvdeFen.Sql.TableInfo).GetRemark());
                // Extra attributes are set after the five fixed ones, so an AttributeName that
                // equals a fixed attribute name is applied last on the item.
                if (attributes != null)
                {
                    foreach (CatalogEntry attribute in attributes)
                    {
                        (tableEmpty as MIRORELItem).SetAttr(attribute.AttributeName, t.GetExtraInfo(attribute.InfoKey));
                    }
                }
                tableArray.Add(tableEmpty as MIRORELItem);
            }
            return tableArray;
        }
    }
}
