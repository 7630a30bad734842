/*
 * Builds tabular metadata results for the TDS layer. Each builder takes a column layout from
 * ColumnCatalog, collects rows as JavaVector lists and wraps both in a new TdsResultSet.
 * BuildSchemaResult merges the data source's tables and views and turns every key column that
 * carries a reference into one 18-value row. It reports any failure as a TDSProtocolException with
 * code 20. The other builders return header-only results or one row per supplied name.
 */
using System;
using System.Collections;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using TDS.Core;
namespace DataAccess
{
    internal sealed partial class MetadataBuilder
    {
        public static ITDSResult BuildSchemaResult(DaemonDataSource dataSource, TDS_ParameterData[] parameters, EvdeFen.Sql.SqlTable table)
        {
            IComparable firstValue = null;
            IEquatable<string> secondValue = null;
            ICloneable thirdValue = null;
            IComparable fourthValue = null;
            for (int index = 0; index < parameters.Length; index++)
            {
                IComparable paramName = parameters[index].ParamName;
                bool hasName = !Utilities.IsNullOrEmpty((string)paramName);
                if (hasName)
                {
                    if (Converter.GetEqualsIgnoreCase(paramName as string, MetadataBuilder.ConfigText28))
                    {
                        fourthValue = (string)parameters[index].Value;
                    }
                    else if (Converter.GetEqualsIgnoreCase(paramName as string, MetadataBuilder.ConfigText27))
                    {
                        thirdValue = (string)parameters[index].Value;
                    }
                    else if (Converter.GetEqualsIgnoreCase(paramName as string, MetadataBuilder.ConfigText30))
                    {
                        secondValue = (string)parameters[index].Value;
                    }
                    else if (Converter.GetEqualsIgnoreCase((string)paramName, MetadataBuilder.ConfigText29))
                    {
                        firstValue = (string)parameters[index].Value;
                    }
                }
                else if (index == 0)
                {
                    firstValue = (string)parameters[index].Value;
                }
                else if (index == 1)
                {
                    secondValue = (string)parameters[index].Value;
                }
                else if (index == 2)
                {
                    thirdValue = (string)parameters[index].Value;
                }
                else if (index == 3)
                {
                    fourthValue = (string)parameters[index].Value;
                }
            }
            ITDSResult result;
            // Everything from fetching tables to building rows sits in this try block. A failed
            // cast, a failed lookup or a null from the data source therefore reaches the caller
            // only as TDSProtocolException code 20, carrying the formatted original exception.
            try
            {
                // Each row below receives 18 values in a fixed order. Changing this column set
                // means changing the row building to match, and the reverse.
                ArrayList columns = ColumnCatalog.BuildResultColumns(ColumnCatalog.ColumnSetThree, null);
                JavaVector rows = new JavaVector();
                // Both lists are fetched with null arguments. The casts further down require each
                // result to be a TableInfo array, and anything else throws inside the try.
                object tableList = dataSource.GetTables(null, null);
                object viewList = dataSource.GetViews(null, null);
                // Tables and views go into one list, tables first and then views, so a single loop
                // handles both kinds alike.
                JavaVector<EvdeFen.Sql.TableInfo> tables = new JavaVector<EvdeFen.Sql.TableInfo>();
                EvdeFen.Sql.TableInfo[] tableInfos = (EvdeFen.Sql.TableInfo[])tableList;
                for (int index = 0; index < tableInfos.Length; index++)
                {
                    object item = tableInfos[index];
                    tables.Add((EvdeFen.Sql.TableInfo)item);
                }
                EvdeFen.Sql.TableInfo[] viewInfos = (EvdeFen.Sql.TableInfo[])viewList;
                for (int index = 0; index < viewInfos.Length; index++)
                {
                    object item = viewInfos[index];
                    tables.Add((EvdeFen.Sql.TableInfo)item);
                }
                for (int tableIndex = 0; tableIndex < tables.Size(); tableIndex++)
                {
                    object tableName = tables.Get(tableIndex).GetTableName();
                    // Key columns are loaded separately for each table name, so the data source is
                    // queried once per table or view.
                    object keyColumnList = MetadataBuilder.ColumnCollectionFactory.LoadKeyColumns(dataSource, (string)tableName);
                    KeyColumnCollection keyColumns = (KeyColumnCollection)keyColumnList;
                    for (int columnIndex = 0; columnIndex < keyColumns.GetCount(); columnIndex++)
                    {
                        EvdeFen.Sql.ColumnInfo column = (EvdeFen.Sql.ColumnInfo)keyColumns.GetItem(columnIndex);
                        IComparable<string> reference = column.GetReference();
                        {
                            // Columns whose reference is null or empty are skipped. A table with
                            // no referencing columns adds no rows, and a data source with none at
                            // all still yields a result with columns and zero rows.
                            bool hasReference = !Utilities.IsNullOrEmpty(reference as string);
                            if (hasReference == false)
                            {
                                continue;
                            }
                        }
                        // The first four values come from the referenced side: the catalog of the
                        // table argument, the schema, and the two extra-info entries. The catalog
                        // comes from the table argument, not from the column.
                        ArrayList row = new JavaVector();
                        row.Add(table.GetCatalog());
                        row.Add(column.GetSchemaName());
                        row.Add(column.GetExtraInfo(MetadataBuilder.ConfigText57));
                        row.Add(column.GetExtraInfo(MetadataBuilder.ConfigText58));
                        row.Add(null);
                        row.Add(null);
                        // The next four values describe the referencing column itself: catalog,
                        // schema, table name and column name.
                        row.Add(table.GetCatalog());
                        row.Add(column.GetSchemaName());
                        row.Add(column.GetTableName());
                        row.Add(column.GetColumnName());
                        row.Add(null);
                        row.Add(null);
                        // Every row gets the constant 1 here and the constant 3 as its last value.
                        row.Add(1);
                        // These two values come unchanged from the library calls and are the same
                        // for every row.
                        row.Add(nsoftware.IPWorks.ECertMgr.Ⴍ(14, 7, 675271348));
                        row.Add(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 4, 675271351));
                        // The first name joins four parts: a resolver-returned string, the
                        // ConfigText57 extra info, a parser-returned string and the ConfigText58
                        // extra info.
                        IComparable foreignKeyName = EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(StringResolver.DecodeString(10L, null, 994086242, 4), column.GetExtraInfo(MetadataBuilder.ConfigText57), ResponseParser.DecodeStringAlternate(1, 333518608, 'S'), column.GetExtraInfo(MetadataBuilder.ConfigText58), 'ɇ', 'ɛ');
                        // Six parts are joined in this order: a looked-up string, the table name,
                        // a looked-up string, the ConfigText57 extra info, a looked-up string and
                        // the column name.
                        string[] nameParts = new string[] { ResponseParser.DecodeStringFromTable(5, 851927065, '¡'), column.GetTableName(), ResponseParser.DecodeStringAlternate(7, 333518614, 'A'), column.GetExtraInfo(MetadataBuilder.ConfigText57), ResponseParser.DecodeStringAlternate(1, 333518608, 'ð'), column.GetColumnName() };
                        IEnumerable primaryKeyName = nsoftware.IPWorksSSH.ESExec.ConcatValues(nameParts, 973, 1006);
                        row.Add((string)foreignKeyName);
                        row.Add(primaryKeyName as string);
                        row.Add(3);
                        rows.Add((JavaVector)row);
                    }
                }
                // The collected rows are passed on as they are, with no sorting or removal of
                // duplicates.
                result = new TdsResultSet((JavaVector)columns, rows);
            }
            catch (Exception rc) { throw new TDS.Core.TDSProtocolException(20, ProtocolException.FormatException(rc)); }
            return result;
        }
        /// <summary>
        /// Returns a zero-row result with the ColumnSetFour layout. Each call builds new vectors,
        /// so no result is shared between callers.
        /// </summary>
        public static ITDSResult BuildEmptyTablesResult()
        {
            ArrayList columns = ColumnCatalog.BuildResultColumns(ColumnCatalog.ColumnSetFour, null);
            object rows = new JavaVector();
            object result = new TdsResultSet((JavaVector)columns, (JavaVector)rows);
            return (ITDSResult)result;
        }
        /// <summary>
        /// Same body as BuildEmptyTablesResult: a header-only ColumnSetFour result built from new
        /// vectors on each call.
        /// </summary>
        public static ITDSResult BuildEmptyViewsResult()
        {
            ArrayList columns = ColumnCatalog.BuildResultColumns(ColumnCatalog.ColumnSetFour, null);
            object rows = new JavaVector();
            object result = new TdsResultSet((JavaVector)columns, (JavaVector)rows);
            return (ITDSResult)result;
        }
        /// <summary>
        /// Makes one row per item, holding the item's name and a null in the second column, in
        /// array order. An empty array gives zero rows, and a null array throws when its Length is
        /// read.
        /// </summary>
        public static ITDSResult BuildNameListResult(MelmeTro.core.DbInfoBase[] items)
        {
            ArrayList columns = ColumnCatalog.BuildResultColumns(ColumnCatalog.ColumnSetSix, null);
            object rows = new JavaVector();
            for (int index = 0; index < items.Length; index++)
            {
                object row = new JavaVector();
                ((JavaVector)row).Add(items[index].GetName());
                ((JavaVector)row).Add(null);
                ((JavaVector)rows).Add((JavaVector)row);
            }
            object result = new TdsResultSet((JavaVector)columns, (JavaVector)rows);
            return (ITDSResult)result;
        }
    }
}
