/*
 * Writes a feed context's closing bytes or an error report into the context's input stream,
 * flushing after each write and turning any IOException into a MIRORELException. OnEvent and
 * Prepare are empty, so only the two write methods do work. The static constructor registers a
 * resource resolver once, before the type is first used. The nested SessionState class only holds
 * per-session fields and has no logic.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;

namespace DataAccess
{

    internal sealed class ConnectionEventHandler : IOperationListener, IEventSink
    {
        public void OnEvent(FeedContext context, ConfigNode node)
        {
        }

        public void WriteClosing(FeedContext context)
        {
            // ClosingBytes is read as a plain object and written only when it is really a byte
            // array; null or any other type is skipped without error.
            object result = context.ResultState.ClosingBytes;
            try
            {
                // A null InputStream makes the call a no-op rather than an error.
                if (context.InputStream != null && result is byte[])
                {
                    context.InputStream.Write((byte[])result);
                    // Flushing right after the write pushes the bytes out before the method
                    // returns.
                    context.InputStream.Flush();
                }
            }
            catch (IOException ex)
            {
                // An I/O failure is rethrown as MIRORELException, with the original message appended
                // to a fixed prefix.
                throw new MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(13, 1116043999, 4), QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079497789, 6, 4, 14L), ProtocolException.FormatException(ex), 748, 762));
            }
        }

        public void WriteError(FeedContext context, MelmeTro.MIRORELException error)
        {
            try
            {
                // A null error, like a null stream, writes nothing at all.
                if (context.InputStream != null && error != null)
                {
                    context.InputStream.Write(ByteConverter.EncodeUtf8Bytes(MelmeTro.core.MIMEPart.Ⴃ(null, 3, '\u001C', 278979837)));
                    // The middle segment is written only when this ContainsValue check against
                    // ResultState passes, so the output is either two or three UTF-8 pieces.
                    if (ConfigParser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(7, 1116044021, 1), context.ResultState))
                    {
                        context.InputStream.Write(ByteConverter.EncodeUtf8Bytes(MelmeTro.core.ConnectionOption.DecodeString(13, 1116044010, 6)));
                    }
                    // The formatted error text always comes last, after the fixed leading text.
                    context.InputStream.Write(ByteConverter.EncodeUtf8Bytes(ProtocolException.FormatException(error)));
                    context.InputStream.Flush();
                }
            }
            catch (IOException ex)
            {
                // IOException is wrapped the same way as in WriteClosing, with the formatted
                // exception joined to a fixed prefix.
                throw new MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(11, 1116043998, 5), QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079497790, 12, 7, 4L), ProtocolException.FormatException(ex), 201, 223));
            }
        }

        public void Prepare(FeedContext context)
        {
        }

        public ConnectionEventHandler()
        {
        }

        static ConnectionEventHandler()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }



        /// <summary>
        /// Plain field holder: until other code fills it, references are null, RetryCount is 0 and
        /// IsEnabled is false.
        /// </summary>
        internal sealed class SessionState
        {
            internal IDataAccess DataAccess;
            internal IDataAccess SecondaryDataAccess;
            internal ILogger Logger;
            internal string ConnectionString;
            internal ITransformEvents TransformEvents;
            internal LogSinkEvent LogSink;
            internal IProfileManager ProfileManager;
            internal uint RetryCount;
            internal FunctionResolver Resolver;
            internal bool IsEnabled;
            internal IStateStore StateStore;
            internal Regex UrlPattern;

            internal SessionState()
            {
            }
        }
    }

}
