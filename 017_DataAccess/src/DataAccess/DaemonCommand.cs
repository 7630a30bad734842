using System;
using EvdeFen.Sql;
using MelmeTro.core;
using TDS.Core;

namespace DataAccess
{
    /// <summary>
    /// An abstract DaemonCommand
    /// </summary>
    /// <remarks>All commands should extend this abstract class</remarks>
    internal abstract class DaemonCommand
    {
        /// <summary>
        /// Execute the given parsed query
        /// </summary>
        /// <param name="parser">The SQL query parser that parsed the given values</param>
        /// <param name="values">The parameter values given in the query</param>
        /// <returns>The packet writer</returns>
        public abstract TdsPacketWriter Execute(SqlParser parser, object[] values);

        /// <summary>
        /// If there is any default DataSource for the the specific command
        /// this method will set the DataSource
        /// </summary>
        /// <param name="ds">The default DataSource</param>
        public void SetDataSource(DaemonDataSource ds)
        {
            this.DataSource = ds;
        }

        /// <summary>
        /// The packet writer - provided with the constructor
        /// </summary>
        protected readonly TdsPacketWriter Connection;

        /// <summary>
        /// The logger - provided with the constructor
        /// </summary>
        protected readonly IDaemonLogger Logger;

        /// <summary>
        /// The current data source
        /// </summary>
        protected DaemonDataSource DataSource;

        /// <summary>
        /// Initialize a new command
        /// </summary>
        /// <param name="connection">The packet writer</param>
        /// <param name="logger">The logger</param>
        protected DaemonCommand(TdsPacketWriter connection, IDaemonLogger logger)
        {
            this.Connection = connection;
            this.Logger = logger;
        }

        /// <summary>
        /// Set by callers outside this class; nothing here reads it.
        /// </summary>
        internal IDaemonHost PrimaryRequest;

        internal IDaemonHost SecondaryRequest;

        /// <summary>
        /// Log the given text to the logger and send it to the client as an error
        /// </summary>
        /// <param name="text">The text to be logged</param>
        /// <param name="host">The host</param>
        protected void LogAndExecute(String text, IDaemonHost host)
        {
            // Logged with the settings value ctm as the source, before anything is written to the
            // client.
            Logger.Log(TraceLevel.Verbose, host.GetSettings().ConnectionId, text);
            try
            {
                // The writer is marked pending before the error is written, so the error goes out
                // as part of the current response.
                this.Connection.SetIsPending(true);
                this.Connection.WriteError(host.GetUptime(), 0, 1, 16, text, host.GetSettings().ServerName,
                    null, 1);
                // The error is followed by a packet of type 2, which closes the reply to the
                // client.
                Connection.BeginPacket(2, 0, 0L);
            }
            catch (Exception e)
            {
                // Any write failure is rethrown as a SystemException that keeps the original as
                // its inner exception, so callers see one exception type.
                throw new SystemException(ProtocolException.FormatException(e), e);
            }
        }

        /// <summary>
        /// Log the Exception and send its message to the client as an error
        /// </summary>
        /// <param name="e">The exception</param>
        /// <param name="host">The host</param>
        protected void LogException(Exception e, IDaemonHost host)
        {
            LogAndExecute(Utilities.GetExceptionMessage(e), host);
        }

        /// <summary>
        /// Get the query parameters as an array and returns QueryParameterCollection
        /// </summary>
        /// <param name="values">The query parameters in the form of an array</param>
        /// <returns>The QueryParameterCollection</returns>
        protected static QueryParameterCollection ToParameterCollection(object[] values)
        {
            // Null, not an empty collection, is returned when values is null or has no elements.
            QueryParameterCollection collection = null;
            if (values != null && values.Length > 0)
            {
                collection = new QueryParameterCollection();
                for (int i = 0; i < values.Length; ++i)
                {
                    // Every element must be a TDS_ParameterData; any other type throws
                    // InvalidCastException during the cast.
                    var value = (TDS_ParameterData)values[i];
                    collection.Add(new QueryParameter(value.ParamName, value.Value));
                }
            }
            return collection;
        }
    }
}
