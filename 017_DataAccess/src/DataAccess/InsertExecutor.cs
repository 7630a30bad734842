using System;

using EvdeFen.Sql;

using TDS.Core;

using MelmeTro.core;

namespace DataAccess
{
    /// <summary>
    /// Runs an INSERT and answers its OUTPUT clause with the column layout taken from the target
    /// table.
    /// </summary>
    sealed class InsertExecutor : DaemonCommand
    {
        private IDaemonHost host;

        public InsertExecutor(TdsPacketWriter a, IDaemonHost b, MelmeTro.core.IDaemonLogger c)
            : base(a, c)
        {
            this.host = b;
        }

        public override TdsPacketWriter Execute(EvdeFen.Sql.SqlParser a, object[] b)
        {
            // Create a shadow version of the statement
            EvdeFen.Sql.SqlXsertStatement d = a.GetInsert();
            // The data source gets a clone with no OUTPUT clause; the parsed statement keeps its
            // clause for building the reply.
            EvdeFen.Sql.SqlInsertStatement e = (EvdeFen.Sql.SqlInsertStatement)((EvdeFen.Sql.SqlInsertStatement)(object)d).Clone();
            ((EvdeFen.Sql.SqlInsertStatement)(object)e).SetOutputClause(null);

            // Execute the insert
            object c = DataSource;

            try
            {
                ((DaemonDataSource)c).ExecuteNonQuery(new EvdeFen.Sql.SqlParser((EvdeFen.Sql.SqlStatement)(EvdeFen.Sql.SqlInsertStatement)(object)e), null);
            }
            catch (Exception ex)
            {
                LogException(ex, this.host);

                // When the insert fails, only the logged error is sent and no result set follows.
                return (TdsPacketWriter)Connection;
            }

            // Execute the feedback
            EvdeFen.Sql.IResultSet f = null;

            EvdeFen.Sql.SqlOutputClause g = ((EvdeFen.Sql.SqlInsertStatement)(object)d).GetOutputClause();

            // The buffered set has column metadata only; no inserted rows are put into it, so the
            // client sees the OUTPUT columns with no rows.
            f = new BufferedResultSet(StatementBinder.GetColumnInfos(((object)g as EvdeFen.Sql.SqlOutputClause).GetDmlSelectList(),
                (MelmeTro.core.DaemonDataSource)c,
                null, ((EvdeFen.Sql.SqlInsertStatement)(object)d).GetTable().GetSchema(),
                ((EvdeFen.Sql.SqlInsertStatement)(object)d).GetTable().GetName()));

            object h = new MelmeTro.core.TDSGeneralResult(((EvdeFen.Sql.SqlInsertStatement)(object)d).GetTable(), (BufferedResultSet)(object)f, this.host.GetUptime());
            try
            {
                Connection.HandleResult(h as MelmeTro.core.TDSGeneralResult);
            }
            catch (TDSProtocolException q)
            {
                // A write failure is logged and the connection writer is still returned.
                LogException(q, this.host);
            }

            return (TdsPacketWriter)Connection;
        }

        internal static string GetAssemblyName(System.Reflection.Assembly assembly, int key1, char key2)
        {
            return assembly.FullName;
        }
    }
}
