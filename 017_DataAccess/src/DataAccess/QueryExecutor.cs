/*
 * Runs a parsed query against the command's data source and hands the result to the packet writer
 * given at construction. Before running, qualifiers are stripped from the SELECT if there is one.
 * A normalizer keyed by the connection id then rewrites the parsed statement.
 */
using System;
using TDS.Core;
using EvdeFen.Sql;

using MelmeTro.core;
using System.Windows.Forms;

namespace DataAccess
{
    sealed class QueryExecutor : DaemonCommand
    {
        private TdsPacketWriter output;

        public QueryExecutor(TdsPacketWriter a, IDaemonHost b, MelmeTro.core.IDaemonLogger c)
            : base(a, c)
        {
            SecondaryRequest = b;
            output = a;
        }

        public override TdsPacketWriter Execute(EvdeFen.Sql.SqlParser a, object[] b)
        {
            object l = null;
            object d = DataSource;

            try
            {
                if (a.GetSelect() != null)
                {
                    new RemoveQualifier((QryNormalizePipeLine)null).Normalize(a.GetSelect(), null);
                }

                new TdsQryNormalizer(SecondaryRequest.GetSettings().ConnectionId).Modify(a);
                object e = ((DaemonDataSource)d).ExecuteQuery(a, DaemonCommand.ToParameterCollection(b), 0);

                l = new TDSGeneralResult(a.GetStatement().GetTable(), e as EvdeFen.Sql.IResultSet, SecondaryRequest.GetUptime());
            }
            catch (Exception ex)
            {
                // A failure while normalizing, running or wrapping the result is logged, and the
                // writer is returned without the result being handed to it.
                LogException(ex, SecondaryRequest);
                return output;
            }

            try
            {
                output.HandleResult(l as MelmeTro.core.TDSGeneralResult);
            }
            catch (TDSProtocolException ex)
            {
                // Only protocol errors from handing over the result are caught here; other
                // exceptions reach the caller.
                LogException(ex, SecondaryRequest);
            }

            return (TdsPacketWriter)output;
        }

        internal static void PrintMessage<T0>(T0 message, int key1, char key2) where T0 : class
        {
            System.Console.WriteLine((string)(object)message);
        }
    }
}
