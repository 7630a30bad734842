/*
 * Answers a catalog request for the foreign-key columns that point at a given table, returned as a
 * TDS result set. Parameters are taken by name or position, and a missing referenced table is
 * rejected before any catalog work starts. Every table of the data source, optionally narrowed by
 * a name filter, has its key columns loaded. Each column that carries a reference to the requested
 * table becomes one row of eighteen values. Failures during the build are rethrown as protocol
 * errors with code 20.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using TDS.Core;

namespace DataAccess
{
    sealed partial class MetadataBuilder
    {
        public static ITDSResult ExecuteKeyQuery(DaemonDataSource mydatasource, TDS_ParameterData[] args, SqlTable mytable)
        {
            string referencedTable = null;
            string referencedOwner = null;
            string tableFilter = null;
            string tableOwner = null;
            string tableQualifier = null;
            int i;
            bool flag;
            JavaVector javavector;
            JavaVector columns;
            JavaVector javavector2;
            int j;
            ColumnInfo columninfo;
            TableCollection tablecollection;
            NameParts nameParts;

            // Named arguments are matched case-insensitively against the configured names, while
            // unnamed arguments are mapped by position 0 to 4 and any later unnamed ones are
            // ignored; if the same parameter arrives twice, the last value wins.
            i = 0;
            while (i < args.Length)
            {
                string paramName = args[i].ParamName;
                if (!Utilities.IsNullOrEmpty(paramName))
                {
                    if (Converter.GetEqualsIgnoreCase(paramName, ConfigText15))
                        tableFilter = (string)args[i].Value;
                    else if (Converter.GetEqualsIgnoreCase(paramName, ConfigText16))
                        tableOwner = (string)args[i].Value;
                    else if (Converter.GetEqualsIgnoreCase(paramName, ConfigText17))
                        tableQualifier = (string)args[i].Value;
                    else if (Converter.GetEqualsIgnoreCase(paramName, ConfigText14))
                        referencedOwner = (string)args[i].Value;
                    else if (Converter.GetEqualsIgnoreCase(paramName, ConfigText13))
                        referencedTable = (string)args[i].Value;
                }
                else if (i == 0)
                    referencedTable = (string)args[i].Value;
                else if (i == 1)
                    referencedOwner = (string)args[i].Value;
                else if (i == 2)
                    tableFilter = (string)args[i].Value;
                else if (i == 3)
                    tableOwner = (string)args[i].Value;
                else if (i == 4)
                    tableQualifier = (string)args[i].Value;
                i++;
            }

            // This check sits before the try block, so the missing-parameter error reaches the
            // caller as raised rather than being wrapped again below.
            if (Utilities.IsNullOrEmpty(referencedTable))
                throw new TDSProtocolException(20, TDSErrors.GetErrExpectParameterMissed(ConfigText12, ConfigText13));

            try
            {
                // The column definitions come from a fixed column set and must stay in step with
                // the eighteen values appended per row further down.
                columns = (JavaVector)ColumnCatalog.BuildResultColumns(ColumnCatalog.ColumnSetThree, null);
                javavector = new JavaVector();
                //list of rows
                tablecollection = new TableCollection(mydatasource.GetTables(null, null));
                nameParts = NameParts.Parse(tableFilter);
                // The filter is applied only when the parsed filter reports a nonzero position;
                // otherwise every table of the data source is scanned.
                if (nameParts.Position != 0)
                    tablecollection.Filter(nameParts.Position, nameParts.Text);
                i = 0;
                while (i < tablecollection.GetCount())
                {
                    string str = tablecollection.GetItem(i).GetTableName();
                    // The `as` cast yields null for any other collection type, and the resulting
                    // null dereference in the loop is caught and reported as a code 20 protocol
                    // error.
                    KeyColumnCollection keyColCollecitonInfo = ColumnCollectionFactory.LoadKeyColumns(mydatasource, str) as KeyColumnCollection;
                    j = 0;
                    while (j < keyColCollecitonInfo.GetCount())
                    {
                        columninfo = keyColCollecitonInfo.GetItem(j) as ColumnInfo;
                        string reference = columninfo.GetReference();
                        // Only columns with a non-empty reference are foreign keys; plain key
                        // columns produce no row.
                        flag = !Utilities.IsNullOrEmpty(reference);
                        if (flag)
                        {
                            javavector2 = new JavaVector();
                            // The first catalog and schema pair is taken from the foreign-key
                            // column itself, the same values that are written again in positions
                            // seven and eight.
                            javavector2.Add(mytable.GetCatalog());
                            javavector2.Add(columninfo.GetSchemaName());
                            string primaryTable = columninfo.GetExtraInfo(ConfigText57);
                            // The referenced table name is compared case-insensitively, so a
                            // request for "orders" also matches a stored "ORDERS".
                            if (Converter.GetEqualsIgnoreCase(primaryTable, referencedTable))
                            {
                                // The stored primary table name is written rather than the
                                // requested spelling, so the row keeps the catalog's own casing.
                                javavector2.Add(primaryTable);
                                javavector2.Add(columninfo.GetExtraInfo(ConfigText58));
                                javavector2.Add(null);
                                javavector2.Add(null);
                                javavector2.Add(mytable.GetCatalog());
                                javavector2.Add(columninfo.GetSchemaName());
                                javavector2.Add(columninfo.GetTableName());
                                javavector2.Add(columninfo.GetColumnName());
                                javavector2.Add(null);
                                javavector2.Add(null);
                                // The constant values here and the final 3 are written identically
                                // for every row.
                                javavector2.Add(1);
                                javavector2.Add(nsoftware.IPWorks.ECertMgr.Ⴍ(0, 8, 675271355));
                                javavector2.Add(nsoftware.IPWorks.ECertMgr.Ⴍ(11, 2, 675271345));
                                // The key name joins decoded literals with the referenced table
                                // and the second extra-info value, so every foreign key pointing
                                // at the same target column shares a name.
                                string keyName = string.Concat(StringResolver.DecodeString(14L, null, 994086241, 7), columninfo.GetExtraInfo(ConfigText57), ResponseParser.DecodeStringAlternate(2, 333518611, '±'), columninfo.GetExtraInfo(ConfigText58));
                                // The constraint name additionally includes the referencing table
                                // and column, which keeps it distinct per foreign-key column.
                                string constraintName = string.Concat(new string[]
                                {
                                    ResponseParser.DecodeStringFromTable(1, 851927069, 'Â'),
                                    columninfo.GetTableName(),
                                    ResponseParser.DecodeStringAlternate(3, 333518610, '0'),
                                    columninfo.GetExtraInfo(ConfigText57),
                                    ResponseParser.DecodeStringAlternate(4, 333518613, '*'),
                                    columninfo.GetColumnName()
                                });
                                javavector2.Add(keyName);
                                javavector2.Add(constraintName);
                                javavector2.Add(3);
                                javavector.Add(javavector2);
                            }
                        }
                        j++;
                    }

                    i++;
                }
                // When nothing matches, the result still carries the full column definitions with
                // an empty row list.
                return new TdsResultSet(columns, javavector);
            }
            catch (System.Exception ex)
            {
                // Any exception, including a protocol exception raised inside the try, is
                // reformatted into a new code 20 error.
                throw new TDSProtocolException(20, ProtocolException.FormatException(ex));
            }
        }
    }
}
