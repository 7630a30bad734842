/*
 * Handles a SET statement by walking its operations in order. A comparison whose left name matches
 * isolationlevel starts a packet on the connection, with a code chosen from the value. Any other
 * comparison updates a connection setting. The first subquery is cloned, given a fixed criteria
 * and run through a QueryExecutor, which ends the loop. If the statement has any operations, the
 * connection writer is returned. Otherwise the variable's value is evaluated and stored, and a
 * DONE reply is built.
 */
using System;
using System.Text;

using TDS.Core;

using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
    sealed class SetStatementExecutor : DaemonCommand
    {
        private IDaemonHost host;
        /// <summary>
        /// Holds the criteria applied to every cloned subquery; it is built once in the static
        /// constructor and shared by all executions.
        /// </summary>
        private static EvdeFen.Sql.SqlConditionNode subQueryCriteria;

        static SetStatementExecutor()
        {
            subQueryCriteria = new EvdeFen.Sql.SqlCriteria(
                new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.NUMBER, ResponseParser.DecodeStringFromTable(4, 851953109, '§')),
                EvdeFen.Sql.ComparisonType.EQUAL,
                new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.NUMBER, MelmeTro.core.ConnectionOption.DecodeString(11, 1116023731, 3)));
        }

        public SetStatementExecutor(TdsPacketWriter a, IDaemonHost b, MelmeTro.core.IDaemonLogger c)
            : base(a, c)
        {
            host = b;
        }
        public override TdsPacketWriter Execute(EvdeFen.Sql.SqlParser a, object[] b)
        {
            object d = (object)((TDSSetStatement)a.GetStatement());
            object g = ((TDSSetStatement) d).GetOperations();

            SqlCollectionEnum<SqlExpression> h = ((SqlCollection<SqlExpression>) g).GetEnumerator();
            try
            {
                object k;
                while (h.MoveNext())
                {
                    k = (object)(h.Current as EvdeFen.Sql.SqlExpression);
                    if (k is SqlCriteria)
                    {
                        EvdeFen.Sql.SqlConditionNode l = (EvdeFen.Sql.SqlCriteria)(object)(k as EvdeFen.Sql.SqlExpression);
                        object m = ((SqlCriteria)(object)l).GetResolvedLeftName();
                        object n = ((SqlCriteria)(object)l).GetRight().Evaluate().GetValueAsString(ResponseParser.DecodeStringAlternate(5, 333513047, '%'));
                        if (StringMatcher3.Matches<string, string>((string)(object)m, "isolationlevel", 'Ƀ', 'ȣ'))
                        {
                            // The code defaults to 186, and only a value equal to READ
                            // UNCOMMITTED, ignoring case, switches it to 185. For example, "read
                            // uncommitted" gives 185 and "SERIALIZABLE" gives 186.
                            short i = 186;
                            if (Utilities.EqualIgnoreCase((string)(object)n, "READ UNCOMMITTED"))
                            {
                                i = 185;
                            }
                            Connection.BeginPacket(0, i, 0L);
                        }
                        else
                        {
                            // The key and value come from the whole statement, not from this
                            // operation, so each non-isolation comparison applies the same update.
                            this.SetOption(host, (TDSSetStatement)d);
                        }
                    }
                    else if (k is EvdeFen.Sql.SqlSubQueryExpression)
                    {
                        object s = ((SqlSubQueryExpression)(object)(k as EvdeFen.Sql.SqlExpression)).GetQuery();
                        // The criteria is set on the object returned by Clone, not on the subquery
                        // held by the statement.
                        EvdeFen.Sql.SqlQueryStatement o = (EvdeFen.Sql.SqlQueryStatement)((SqlStatement)s).Clone();
                        ((SqlQueryStatement)(object)o).SetCriteria(SetStatementExecutor.subQueryCriteria);
                        object p = new QueryExecutor(Connection, host, Logger);
                        ((object)p as QueryExecutor).Execute(new EvdeFen.Sql.SqlParser((EvdeFen.Sql.SqlStatement)((object)o as EvdeFen.Sql.SqlQueryStatement)), new object[0]);
                        // Only the first subquery is run, and the writer returned by the
                        // QueryExecutor is ignored.
                        break;
                    }
                }
            }
            finally
            {
                // Disposes the enumerator even when handling an operation throws.
                if (h != null)
                {
                    ((System.IDisposable)h).Dispose();
                }
            }

            // Any statement with at least one operation returns here, so SetVariable and the DONE
            // reply run only when the operation list is empty.
            if (((SqlCollection<SqlExpression>)g).Size() != 0)
            {
                return Connection;
            }

            this.SetVariable(host, d as TDSSetStatement);
            object e = host.GetSettings();

            object t = new TDSWriter();
            TDSProtocol.WriteDONE((TDSWriter)t, ((ConnectionInfo)e).Uptime, 2, 0, 0L);
            object r = new RawPayloadResponse((int)((ConnectionInfo)e).PacketSize, (short)4, ((ConnectionInfo)e).SessionId, host.GetWriter(), ((TDSWriter)t).GetBytes());

            return r as TdsPacketWriter;
        }

        private void SetOption(IDaemonHost a, TDSSetStatement b)
        {
            object c = a.GetSettings();
            ((ConnectionInfo)c).Settings.Update(b.SettingKey, b.SettingValue);
        }

        /// <summary>
        /// Evaluates the variable's value by running it as the only column of a dialect-less SELECT
        /// against the connection's current database. It reads column 0 of the row reached by Next
        /// and stores that under the variable name.
        /// </summary>
        private void SetVariable(IDaemonHost a, TDSSetStatement b)
        {
            try
            {
                object e = a.GetSettings();

                object f = a.GetDataSource(((ConnectionInfo)e).DatabaseName);

                object g = new SqlCollection<SqlColumn>();
                (g as EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>).Add((SqlColumn)(SqlFormulaColumn)(object)b.VariableValue);

                object h = new EvdeFen.Sql.SqlSelectStatement((Dialect)null);
                ((SqlSelectStatement)h).SetColumns((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>)g);

                object i = ((DaemonDataSource)f).ExecuteQuery(new EvdeFen.Sql.SqlParser((EvdeFen.Sql.SqlStatement)(h as EvdeFen.Sql.SqlSelectStatement)), new EvdeFen.Sql.QueryParameterCollection(), 0);

                (i as EvdeFen.Sql.IResultSet).Next();
                object j = ((EvdeFen.Sql.IResultSet)i).GetValue(0);

                ((ConnectionInfo)e).Variables.Set(b.VariableName, j);
            }
            catch (Exception ex)
            {
                // Every failure, including the cast of VariableValue to a formula column, is
                // rethrown as a protocol exception with code 16 and the original as the inner
                // exception.
                throw new TDSProtocolException(16, ProtocolException.FormatException(ex), ex);
            }
        }
    }
}
