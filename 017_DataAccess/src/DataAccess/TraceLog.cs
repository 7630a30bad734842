/*
 * Sends this component's trace messages to one shared TraceListener at verbose, information or
 * critical level. The static constructor installs an event-log listener by default, and
 * SetListener replaces it for all later writes. ReportBuilderErrors walks a settings builder's
 * error list and writes each entry as a critical message.
 */
namespace DataAccess
{
    using System;
    using System.Diagnostics;
    using System.Windows.Forms;
    using MelmeTro.core;

    internal static class TraceLog
    {
        /// <summary>
        /// Each Write method uses whichever listener is current when it runs.
        /// </summary>
        private static TraceListener fileWriter;

        static TraceLog()
        {
            QueryNormalizer2.RegisterResourceResolver();
            fileWriter = new EventLogTraceListener(ResponseParser.DecodeStringAlternate(3, 333555365, 'À'));
        }
        public static void SetListener(TraceListener writer)
        {
            fileWriter = writer;
        }

        /// <summary>
        /// Only builds the listener for the named event-log source; it takes effect once passed to
        /// SetListener.
        /// </summary>
        public static TraceListener CreateEventLogListener(String sourceName)
        {
            return new EventLogTraceListener(sourceName);
        }
        public static void WriteVerbose(string msg)
        {
            ParseState2.WriteTraceEvent<TraceListener, string, TraceEventCache, string>(fileWriter, null, null, TraceEventType.Verbose, -1, msg, 842, 801);
        }
        public static void WriteInformation(string msg, params object[] args)
        {
            ParseState2.WriteTraceEvent<TraceListener, string, TraceEventCache, string>(fileWriter, null, null, TraceEventType.Information, -1, msg, 560, 603);
        }

        public static void WriteCritical(string msg)
        {
            ParseState2.WriteTraceEvent<TraceListener, string, TraceEventCache, string>(fileWriter, null, null, TraceEventType.Critical, -1, msg, 609, 522);
        }
        
        /// <summary>
        /// With zero errors nothing is written; with three errors, three critical entries are
        /// written.
        /// </summary>
        public static void ReportBuilderErrors(SQLBrokerSettingsBuilder parser)
        {
            int num = parser.GetErrors();
            if (num > 0)
            {
                for (int i = 0; i < num; i++)
                {
                    // Each entry combines the error's category, its attribute and its exception
                    // message, or a fixed text when no exception was recorded.
                    WriteCritical(EvdeFen.Sql.SqlConditionNode.FormatText<object, string, object, object> (ReturnValueCommand.DecodeTableEntry(1079324322,2,5,7L), parser.GetErrorCategory(i), parser.GetErrorAttribute(i), parser.GetErrorException(i) == null ? ResponseParser.DecodeStringAlternate(5, 333513047, 'h'):prirolor.FileMakerDataAccess.GetExceptionMessage(parser.GetErrorException(i), 'ȭ', 548), 779, 885));
                }
            }
        }
    }
}
