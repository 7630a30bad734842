/*
 * Lists stored procedure parameters from registered data sources as a result set, one row per
 * parameter. BuildResultSet picks the data sources (all entries, or only the one named by
 * TableName) and collects procedure names for each source: the single ColumnName if set, else
 * every procedure the source reports. It then fetches each procedure's parameters and turns each
 * into a row through PrepareProcedureRow. Failed lookups are logged and treated as empty, so one
 * failing source or procedure does not stop the rest. The rows are wrapped with the base class's
 * ColumnInfos and TypeConverter.
 */
using System;

using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro;
using EvdeFen.Sql;

namespace DataAccess
{
    internal sealed class ProcedureParameterResultSet : QueryResultBuilder
    {
        public ProcedureParameterResultSet(SqlQueryStatement statement, DataSourceRegistry registry, MetaInfo[] metaInfo)
            : base(statement, registry, metaInfo)
        {
        }

        public override IResultSet BuildResultSet()
        {
            JavaArrayList<MIRORELItem> items = new JavaArrayList<MIRORELItem>();
            JavaArrayList<DataSourceEntry> connections = Schema.Entries;
            // When TableName is set but matches no entry, connections stays empty and the result
            // set has no rows.
            if (TableName != null)
            {
                connections = new JavaArrayList<DataSourceEntry>();
                DataSourceEntry conn = Schema.FindByName(TableName);
                if (conn != null)
                {
                    connections.Add(conn);
                }
            }
            foreach (DataSourceEntry sqlConn in connections)
            {
                JavaArrayList<String> pNames = new JavaArrayList<String>();
                // ColumnName is used as the procedure name for every selected source without
                // checking that the procedure exists there; the parameter lookup below just
                // returns nothing or fails and is logged.
                if (ColumnName != null)
                {
                    pNames.Add(ColumnName);
                }
                else
                {
                    // Starting from an empty array means a thrown exception leaves this source
                    // with no procedure names rather than stale or null data.
                    SpInfo[] procedures = new SpInfo[0];
                    try
                    {
                        procedures = sqlConn.DataSource.GetProcedures(null, null);
                    }
                    catch (Exception e)
                    {
                        if (Logger != null)
                            Logger.Log(0, LogCategory, Utilities.GetExceptionMessage(e));
                    }

                    for (int x = 0; x < procedures.Length; x++)
                    {
                        SpInfo procedure = procedures[x];
                        pNames.Add(procedure.GetProcedureName());
                    }
                }

                foreach (String pName in pNames)
                {
                    // Empty by default for the same reason, so a failed lookup adds no rows for
                    // this procedure.
                    SpParameterInfo[] pInfos = new SpParameterInfo[0];

                    try
                    {
                        pInfos = sqlConn.DataSource.GetProcedureParameters(null, null, pName);
                    }
                    catch (Exception e)
                    {
                        if (Logger != null)
                            Logger.Log(0, LogCategory, Utilities.GetExceptionMessage(e));
                    }

                    for (int y = 0; y < pInfos.Length; y++)
                    {
                        SpParameterInfo pInfo = pInfos[y];
                        items.Add(PrepareProcedureRow(sqlConn, pInfo));
                    }
                }
            }

            IResultSet rs = new DaemonSysResultSet(ColumnInfos, items, TypeConverter);

            return rs;
        }

        /// <summary>
        /// Builds one row by setting named attributes; IsFunction, IsNullable, IsArray and
        /// IsDataContract get the same fixed values for every parameter.
        /// </summary>
        private MIRORELItem PrepareProcedureRow(DataSourceEntry sqlConn, SpParameterInfo pInfo)
        {
            MIRORELItem values = MelmeTroUtil.GetEmptyItem();

            values.SetAttr("IsFunction", "false");
            values.SetAttr("ServerName", sqlConn.Name);
            values.SetAttr("ProcedureName", pInfo.GetProcedureName());
            values.SetAttr("ParameterName", pInfo.GetParameterName());
            values.SetAttr("Ordinal", pInfo.GetOrdinal().ToString());

            #region DirectionType
            // Parameter type code 1 sets only In, 4 sets only Out, and 2 sets both; any other code
            // leaves both attributes unset.
            if (pInfo.GetParamType() == 1)
                values.SetAttr("In", "true");

            if (pInfo.GetParamType() == 4)
                values.SetAttr("Out", "true");

            if (pInfo.GetParamType() == 2)
            {
                values.SetAttr("In", "true");
                values.SetAttr("Out", "true");
            }
            #endregion

            #region DataType
            values.SetAttr("DataTypeName", pInfo.GetDataTypeName());
            #endregion

            // Length attributes are written only for data type code 16; for example, a column size
            // of 10 gives Length "10" and LengthWithNulls "30". Other types leave both unset.
            if (pInfo.GetDataType() == 16)
            {
                values.SetAttr("Length", pInfo.GetColumnSize().ToString());
                values.SetAttr("LengthWithNulls", (pInfo.GetColumnSize() * 3).ToString());
            }

            #region IsNullable
            values.SetAttr("IsNullable", "true");
            #endregion

            #region IsArray
            values.SetAttr("IsArray", "false");
            #endregion

            values.SetAttr("Precision", pInfo.GetPrecision().ToString());
            values.SetAttr("Scale", pInfo.GetScale().ToString());
            // NativeType is a display string built from the same data type code and column size
            // used above.
            values.SetAttr("NativeType", MySqlValueConverter.BuildDisplayString(pInfo.GetDataType(), pInfo.GetColumnSize(), true));

            #region IsDataContract
            values.SetAttr("IsDataContract", "false");
            #endregion

            return values;
        }
    }
}
