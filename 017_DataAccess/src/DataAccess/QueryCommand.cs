/*
 * Four TDS command handlers each turn an array of request parameters into a response written on a
 * TdsPacketWriter. Each parses SQL text with the session's Dialect, maps the parsed statement to a
 * data source name through Session.Describe and Session.GetDataSource, then executes and writes
 * results, or writes an error, on the writer. BatchQueryCommand stores its parsed statements in
 * the session under a newly issued integer id and returns that id to the client. CloseCommand
 * passes an integer from its first parameter to Session.CloseSession.
 */
using System;
using System.Collections.Generic;
using System.Collections;


using TDS.Core;
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
    /// <summary>
    /// This is a specific RPC service request handler that executes a parameterized statement.
    /// </summary>
    sealed class QueryCommand : TdsCommandHandler
    {
        /// <summary>
        /// The same writer instance is written to and returned by every CreateResponse call on this
        /// handler.
        /// </summary>
        readonly TdsPacketWriter writer;

        FrameCodec.SegmentState state = new FrameCodec.SegmentState();

        /// <summary>
        /// The constant passed to the base constructor differs per handler: 13 here, 11, 15 and 10
        /// in the others.
        /// </summary>
        public QueryCommand( IDaemonHost host, TdsPacketWriter writer, MelmeTro.core.IDaemonLogger logger ) 
            : base( host, 13, logger )
        {
            this.writer = writer;
            // The router is built from the host's ConnectionId and later creates the command
            // object for each parsed statement.
            this.state.Cursor = new StatementRouter( host.GetSettings().ConnectionId , host, Logger );
        }

        /// <summary>
        /// Executes the dynamic SQL statement and returns the results to client.
        /// </summary>
        public override TdsPacketWriter CreateResponse( TDS.Core.TDS_ParameterData [] parameters )
        {
            SqlParser parser;

            TDS.Core.TDS_ParameterData [] values = null;

            string [] names = null;
            string sourceName;

            object source = null;

            // Expected layout: index 1 holds the parameter definitions, index 2 the statement
            // text, and index 3 onward the values, so at least three entries are required.
            IEnumerable statement = ( string )parameters[2].Value;

            names = ParseParameterNames( ( string )parameters[1].Value );

            // Each value gets the name at the same position: with 5 parameters, values has length
            // 2, and values[0] is parameters[3] named names[0].
            values = new TDS_ParameterData [ parameters.Length  - 3];

            for ( int index = 0 ; index < ( ( TDS_ParameterData [] )values ).Length ; index++ )
            {
                ( values as TDS_ParameterData[])[index]           = parameters[index + 3];
                ( values as TDS_ParameterData[])[index].ParamName = names[index];
            }

            parser = SqlParser.Parse( (string)statement, Dialect );

            // The command is created before the data source is known; the source is attached only
            // after the lookup below succeeds.
            object command = this.state.Cursor.CreateCommand( writer , parser );
            sourceName = Session.Describe( parser as SqlParser, false );

            source = Session.GetDataSource( sourceName as string );

            // A missing source, or one that is not a DaemonDataSource, is reported through
            // ExecuteAndReport with the source name, and the writer is returned without executing
            // anything.
            if ( source as DaemonDataSource == null )
            {
                ExecuteAndReport( Remote.Common.RemoteExceptions.LocalizedMessage( MelmeTro.core.ConnectionOption.DecodeString( 0, 1116058511, 6 ), new object[] { sourceName as string } ), Session, writer );
                return writer;
            }

            (command as DaemonCommand).SetDataSource( source as DaemonDataSource );
            // The "as" cast yields null if Execute returns something other than a TdsPacketWriter.
            return ((DaemonCommand)command).Execute( parser , values ) as TdsPacketWriter;
        }

        /// <summary>
        /// Splits the definition string into entries and keeps the text before a delimiter in each,
        /// dropping one leading character when a prefix matches.
        /// </summary>
        static string [] ParseParameterNames( string definitions )
        {
            // Null or empty definitions produce null rather than an empty array.
            if ( definitions == null || definitions.Length == 0 )
                return null;

            string [] names = MelmeTro.core.Utilities.SplitString( definitions, nsoftware.IPWorks.ECertMgr.DecodeString( 14, 4, 675265678 ) );

            for ( int index = 0 ; index < names.Length ; index++ )
            {
                int end = names[index].IndexOf( ReturnValueCommand.DecodeTableEntry( 1079453765, 2, 2, 6L ) );

                // A result of -1 (delimiter absent) or 0 (delimiter first) leaves the entry whole,
                // and its prefix is not stripped; a delimiter at index 5 keeps the first five
                // characters.
                if ( end <= 0 )
                    continue;

                names[index] = names[index].Substring( 0, end );

                // Substring(1) removes exactly one character, and only from entries that were
                // truncated.
                if ( names[index].StartsWith( nsoftware.IPWorks.ECertMgr.DecodeString( 5, 1, 675265719 ) ) )
                    names[index] = names[index].Substring( 1 );
            }

            return names;
        }
    }

    sealed class BatchQueryCommand : TdsCommandHandler
    {
        /// <summary>
        /// context.state holds the writer that receives all output and is returned.
        /// </summary>
        XorMaskHelper.MaskState context = new XorMaskHelper.MaskState();

        public BatchQueryCommand( IDaemonHost host, TdsPacketWriter writer, MelmeTro.core.IDaemonLogger logger ) 
            : base( host, 11, logger )
        {
            this.context.state = writer;
        }

        /// <summary>
        /// Runs each SQL statement, returns its column metadata to client and registers the statements under a new handle.
        /// </summary>
        public override TdsPacketWriter CreateResponse( TDS.Core.TDS_ParameterData [] parameters )
        {
            IEnumerable statement = ( string )parameters[2].Value;
            // ParseAll yields one parser per statement, and the loop handles them in order.
            SqlParser [] parsers = SqlParser.ParseAll( (string)statement , Dialect);            

            for ( int index = 0 ; index < parsers.Length ; index++ )
            {
                object parser = parsers[index];
                object source;

                string sourceName = Session.Describe( parser as SqlParser, false );

                // Unlike the single-statement handlers, an unknown source throws here, and output
                // already written for earlier statements remains on the writer.
                if ( ( source = Session.GetDataSource( sourceName ) ) == null )
                {
                    throw new TDSProtocolException( 20 , Remote.Common.RemoteExceptions.LocalizedMessage( MelmeTro.core.ConnectionOption.DecodeString( 12, 1116058497, 8 ), new object[] { sourceName } ) );
                }

                ITDSResult result = null;

                try
                {
                    result = new TDSGeneralResult( ( parser as SqlParser).GetStatement().GetTable() , ( (DaemonDataSource)source ).ExecuteQuery( (SqlParser)parser, null, 2 ) , Session.GetUptime());
                }
                catch ( Exception error )
                {
                    // Any execution error is reported and the writer returned at once: later
                    // statements are skipped and no handle is issued.
                    ReportError( error , Session , context.state );
                    return context.state;
                }
                finally
                {
                    // The result is closed whether or not construction succeeded.
                    if ( result as TDSGeneralResult != null )
                        ( result as TDSGeneralResult).Close();
                }

                string [] tableParts = TDSTableNameHelper.GetParts( ( parser as SqlParser).GetStatement().GetTable() );
                
                // Each statement contributes its column metadata, with the table name split into
                // parts, followed by a done-in-proc token.
                context.state.WriteColumnInfo( Session.GetUptime() , Session.GetCollation() , tableParts as string [] , ( result as TDSGeneralResult ).GetColumns() );
                context.state.WriteDoneInProc( Session.GetUptime(), 17 , 193, 0L );
            }

            // The id comes from NextId before it is written and before SetSessionA, so the client
            // receives the same key the statements are stored under. The cast throws
            // InvalidCastException if Session is not a CommandContext2.
            context.state.WriteReturnStatus( 0 );
            parameters[0].Value = ( ( CommandContext2 )Session ).NextId();
            
            context.state.WriteReturnValue( Session.GetUptime(), 0 , parameters[0].ParamName , 1 , 0 , 0 , parameters[0].TypeInfo , parameters[0].Value );
            context.state.WriteDoneProc( Session.GetUptime() , 0, 224 , 0L ); 

            // The request holds every parser from this batch, keyed in the session by the id cast
            // to int.
            object request = new BatchRequest();
            (request as BatchRequest).Statements = parsers as SqlParser[];

            Session.SetSessionA(( int ) parameters[0].Value , ( BatchRequest )request);

            return context.state as TdsPacketWriter;
        }
    }

    sealed class CloseCommand : TdsCommandHandler
    {
        readonly TdsPacketWriter writer;

        public CloseCommand( IDaemonHost host, TdsPacketWriter writer, MelmeTro.core.IDaemonLogger logger ) 
            : base( host, 15, logger )
        {
            this.writer = writer;
        }

        /// <summary>
        /// Handle the unprepare request, and release the prepared handle from the session.
        /// </summary>
        public override TdsPacketWriter CreateResponse( TDS.Core.TDS_ParameterData [] parameters )
        {
            // No check is made on the id. The status and done-proc tokens are written only if
            // CloseSession returns normally.
            Session.CloseSession( ( int ) parameters[0].Value );

            writer.WriteReturnStatus(0);
            writer.WriteDoneProc( Session.GetUptime() , 0 , 224 , 0L );

            return writer as TdsPacketWriter;
        }

        /// <summary>
        /// A plain holder whose constructor sets nothing, so its fields start at null, false and 0.
        /// </summary>
        internal sealed class ResultContext
        {
            internal EvdeFen.Sql.IResultSet ResultSet;
            internal EvdeFen.Sql.SqlCrossApply CrossApply;
            internal bool IsComplete;
            internal int RowIndex;
            internal int ColumnIndex;
            internal string Label;

            internal ResultContext()
            {
            }
        }
    }

    sealed class StoredProcedureCommand : TdsCommandHandler
    {
        readonly TdsPacketWriter writer;

        public StoredProcedureCommand( IDaemonHost host, TdsPacketWriter writer, MelmeTro.core.IDaemonLogger logger ) 
            : base( host, 10, logger )
        {
            this.writer = writer;
        }

        /// <summary>
        /// Handle a parameterized statement request: execute the statement's procedure against
        /// its data source with the given parameters and return the result to the client.
        /// </summary>
        public override TdsPacketWriter CreateResponse( TDS.Core.TDS_ParameterData [] parameters )
        {
            IEnumerable statement;
            object parser;
            object sourceName;
            object source;
            EvdeFen.Sql.SqlCollection<EvdeFen.Sql.QueryParameter> queryParameters;
            
            int index;

            // A null or empty parameter array returns the writer with nothing written.
            if ( parameters == null || parameters.Length < 1 )
                return writer as TdsPacketWriter;

            // Here the statement text is at index 0, not at index 2 as in QueryCommand.
            statement = ( string )parameters[0].Value;
            parser = EvdeFen.Sql.SqlParser.Parse( ( string )statement ,  Dialect );

            // A failed parse rethrows the parser's own exception. A statement without an exec
            // clause returns the writer unwritten.
            if ( (parser as SqlParser).GetFailedParseException() != null )
                throw ((EvdeFen.Sql.SqlParser)parser).GetFailedParseException();
            else if ( ((EvdeFen.Sql.SqlParser)parser).GetExec() == null )
            {
                return writer as TdsPacketWriter;
            }

            sourceName = Session.Describe( ( EvdeFen.Sql.SqlParser )parser, false );
            source = Session.GetDataSource( ( string )sourceName );

            if ( source as DaemonDataSource == null )
            {
                ExecuteAndReport( Remote.Common.RemoteExceptions.LocalizedMessage( MelmeTro.core.ConnectionOption.DecodeString( 5, 1116058506, 3 ) , new object[] { sourceName as string } ), Session, writer );
                return writer as TdsPacketWriter;
            }

            queryParameters = new EvdeFen.Sql.QueryParameterCollection();

            // Parameters 0 and 1 are skipped. With 4 parameters, indexes 2 and 3 become two named
            // query parameters.
            for ( index = 2 ; index < parameters.Length ; index++ )
            {
                ( queryParameters as QueryParameterCollection ).Add( new QueryParameter( ( parameters[index] as TDS.Core.TDS_ParameterData ).ParamName, ((TDS.Core.TDS_ParameterData)parameters[index]).Value ) );
            }


            object result = null;

            try
            {
                // The procedure name comes from the exec clause's table name. Any exception from
                // execution is reported and ends the call.
                result = ((DaemonDataSource)source).ExecuteSP( ( (SqlParser)parser).GetExec().GetTableName() , queryParameters as QueryParameterCollection );
            }
            catch ( Exception error )
            {
                ReportError( error as Exception , Session , writer );
                return writer as TdsPacketWriter;
            }

            // Only TDSProtocolException is caught here; other exceptions from building or writing
            // the result propagate to the caller.
            try
            {
                object generalResult = new TDSGeneralResult( ((SqlParser)parser).GetExec().GetTable() , ( EvdeFen.Sql.IResultSet )result , Session.GetUptime() );
                writer.HandleResult( generalResult as TDSGeneralResult);
            }
            catch ( TDSProtocolException protocolError )
            {
                ReportError( protocolError as TDS.Core.TDSProtocolException , Session , writer );
            }

            return writer as TdsPacketWriter;
        }
    }
}
