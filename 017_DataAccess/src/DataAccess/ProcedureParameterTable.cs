/*
 * Builds a result set that lists the parameters of every stored procedure in each data source
 * entry of the resolved connection. BuildResultSet walks the entries, asks each data source for
 * its procedures, and hands each procedure to AddParameters. AddParameters appends one row per
 * parameter to the list shared across the whole build. If listing an entry's procedures throws,
 * the error is logged when a logger is set, and that entry contributes no rows. The collected rows
 * are then wrapped, with this provider's columns, in a DaemonSysResultSet.
 */
using System;
using Community.CsharpSqlite;
using EvdeFen.Sql;
using nsoftware.IPWorks;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;
using TDS.Core;

namespace DataAccess
{
    internal sealed class ProcedureParameterTable : ResultSetProvider
    {
        public ProcedureParameterTable(DataSourceRegistry a, ColumnInfo[] b)
            : base(a, b)
        {
        }

        public override IResultSet BuildResultSet()
        {
            JavaArrayList<MIRORELItem> javaArrayList = new JavaArrayList<MIRORELItem>();
            foreach (DataSourceEntry item in ResolveConnection().Entries)
            {
                // Starts empty so that if GetProcedures throws, the loop below runs zero times and
                // the next entry is still processed.
                SpInfo[] array = new SpInfo[0];
                try
                {
                    array = item.DataSource.GetProcedures(null, null);
                }
                catch (Exception ex)
                {
                    // With no logger set, the exception is dropped without a trace.
                    if (Logger != null)
                    {
                        Logger.Log(LogLevel.Error, CommandText, Utilities.GetExceptionMessage(ex));
                    }
                }
                for (int num = 0; num < array.Length; num++)
                {
                    // Exceptions raised inside AddParameters are not caught here, so they leave
                    // BuildResultSet.
                    AddParameters(item.DataSource, array[num].GetProcedureName(), item.Name, javaArrayList);
                }
            }
            return new DaemonSysResultSet(Columns, javaArrayList, CoreTypeConverter.Default);
        }

        /// <summary>
        /// There is nothing to release, because all rows are built in memory during BuildResultSet.
        /// </summary>
        public override void CloseResources()
        {
        }

        private void AddParameters(DaemonDataSource dataSource, string procedureName, string dataSourceName, JavaArrayList<MIRORELItem> rows)
        {
            SpParameterInfo[] parameters = dataSource.GetProcedureParameters(null, null, procedureName) as SpParameterInfo[];
            for (int i = 0; i < parameters.Length; i++)
            {
                SpParameterInfo parameter = parameters[i];
                MIRORELItem item = MelmeTroUtil.GetEmptyItem();
                // The first three attributes of each row identify the parameter's data source
                // name, its schema name and its procedure name.
                item.SetAttr(ResponseParser.DecodeStringFromTable(3, 851933662, 'I'), dataSourceName);
                item.SetAttr(ResponseParser.DecodeStringAlternate(4, 333553120, 'Å'), parameter.GetSchemaName());
                item.SetAttr(ResponseParser.DecodeStringFromTable(1, 851933679, 'R'), procedureName);
                // The ordinal is stored as text, like the other numeric values in the row.
                item.SetAttr(StringResolver.DecodeString(5L, null, 994151622, 5), SubExpressionWrapper.ToText<object>(parameter.GetOrdinal(), '\u0012', 81));
                // Parameter type code 1 and code 2 each map to their own value, and any other code
                // falls through to a third value.
                item.SetAttr(DaemonDataSourceFactory.ResolveName('¥', 3, 1485163368, typeof(IParameterSet)), (parameter.GetParamType() == 1) ? ReturnValueCommand.DecodeTableEntry(1079445589, 13, 1, 6L) : ((parameter.GetParamType() == 2) ? ResponseParser.DecodeStringAlternate(8, 333521599, '\u0008') : MIMEPart.Ⴃ(null, 3, '³', 278962363)));
                item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079323467, 2, 4, 10L), MIMEPart.Ⴃ(null, 5, 's', 278973614));
                item.SetAttr(TDS_Token.DecodeCachedString(typeof(datefromparts), 7, 1094142095), MIMEPart.Ⴃ(null, 2, '~', 278973609));
                item.SetAttr(DaemonDataSourceFactory.ResolveName('\u0002', 1, 1485163349, typeof(DirListingRequest)), QueryPreparationStatement.ConcatenateValues<string, string>(ECertMgr.Ⴍ(13, 8, 675265726), parameter.GetParameterName(), 892, 874));
                // Looks up a schema row from the data type and column size; only elements 0 and 8
                // of it are read below.
                object[] schemaRow = (object[])DaemonSchemaReader.SelectSchemaRowBySize(parameter.GetDataType(), parameter.GetColumnSize());
                item.SetAttr(DaemonDataSourceFactory.ResolveName('/', 1, 1485128676, typeof(Sqlite3.dxMemInit)), SubExpressionWrapper.ToText<object>(schemaRow[0], '͚', 793));
                // The column size is written under two separate attributes, here and on the next
                // line.
                item.SetAttr(StringResolver.DecodeString(14L, null, 994098521, 3), SubExpressionWrapper.ToText<object>(parameter.GetColumnSize(), '˦', 677));
                item.SetAttr(MIMEPart.Ⴃ(null, 5, '¨', 278938251), SubExpressionWrapper.ToText<object>(parameter.GetColumnSize(), 'ȟ', 604));
                // This attribute is set only when schema element 8 is present, so some rows lack
                // it entirely.
                if (schemaRow[8] != null)
                {
                    item.SetAttr(toitalic.Ⴃ(991494861, 'ý', 7), SubExpressionWrapper.ToText<object>(schemaRow[8], '̶', 885));
                }
                item.SetAttr(ConnectionOption.DecodeString(12, 1116059010, 3), ConnectionOption.DecodeString(8, 1116035097, 6));
                item.SetAttr(DaemonDataSourceFactory.ResolveName('~', 5, 1485163274, typeof(ChecksumWriterBase)), SubExpressionWrapper.ToText<object>(parameter.GetPrecision(), '͑', 786));
                // This extra attribute is set only for a positive precision; a precision of 0
                // leaves it unset.
                if (parameter.GetPrecision() > 0)
                {
                    item.SetAttr(toitalic.Ⴃ(991495609, '¹', 3), ConnectionOption.DecodeString(8, 1116023958, 8));
                }
                // string.Concat turns the numeric scale into its decimal text, so a scale of 2
                // becomes "2".
                item.SetAttr(ResponseParser.DecodeStringFromTable(4, 851933641, '0'), string.Concat(parameter.GetScale()));
                rows.Add(item);
            }
        }
    }
}
