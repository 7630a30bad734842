/*
 * FileLoader stores a name and a directory, and SetAck combines them into a path. It opens that
 * path through a file service resolved from the FeedContext, reads the file in chunks, decodes
 * each chunk to text and feeds it to an XmlSaxHandler. After the whole file is read it raises a
 * MIRORELException if the handler reports an error, and it also wraps I/O failures in that
 * exception. GetAckState always throws. SetTimestamps is a table-driven state loop that sets
 * either LastWriteTime or CreationTime on a file, or returns without changing anything.
 */
using System;
using System.IO;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Resources;
using MelmeTro;
using MelmeTro.core;
namespace DataAccess
{
    internal sealed class FileLoader : IPacketSink
    {
        private string directory;
        private XmlSaxHandler handler;
        private FeedSession.StringHolder nameHolder;
        /// <summary>
        /// Runs once before the first FileLoader is used, so the resource resolver is registered
        /// before any constructor or SetAck call.
        /// </summary>
        static FileLoader()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
        /// <summary>
        /// The directory starts at a built-in default until SendText replaces it, and the handler
        /// stays null until SetAck runs.
        /// </summary>
        public FileLoader(string name)
        {
            nameHolder = new FeedSession.StringHolder();
            directory = ResponseParser.DecodeStringAlternate(4, 333513046, '5');
            handler = null;
            nameHolder.Text = ResponseParser.DecodeStringAlternate(2, 333513040, '\u001C');
            nameHolder.Text = name;
        }

        public FileLoader(string name, bool flag)
        {
            nameHolder = new FeedSession.StringHolder();
            directory = ResponseParser.DecodeStringAlternate(5, 333513047, 'À');
            handler = null;
            nameHolder.Text = ResponseParser.DecodeStringAlternate(7, 333513045, '4');
            nameHolder.Text = name;
        }

        /// <summary>
        /// Replaces the directory that the next SetAck call combines with the stored name.
        /// </summary>
        public void SendText(string path)
        {
            directory = path;
        }

        public void SetAck(FeedContext context, bool ack)
        {
            // The path is rebuilt on every call, so a SendText call made between calls changes
            // which file is opened.
            string path = QueryPreparationStatement.ConcatenateValues<string, string>(nameHolder.Text, directory, 274, 260) as string;
            MelmeTro.core.j2cs.CoreStream stream = null;
            try
            {
                byte[] buffer = new byte[2048];
                int count = 0;
                MelmeTro.MIRORELFileService fileService = (MelmeTro.MIRORELFileService)context.ResolveTypeFor(ResponseParser.DecodeStringAlternate(7, 333518449, '©'));
                stream = new MelmeTro.core.j2cs.CoreStream(fileService.Open(path, MelmeTro.Formatters.toitalic.Ⴃ(991548646, '\u0019', 7), false));
                // A new handler is created for each call and kept in the field, so it holds only
                // the latest file's parse state.
                handler = new XmlSaxHandler(context);
                // Read returns -1 at end of stream, and each pass decodes only the first count
                // bytes, so stale bytes from an earlier, longer chunk are never fed.
                while ((count = stream.Read(buffer)) != -1)
                {
                    string text = ByteConverter.DecodeEncodedRange(buffer, 0, count);
                    handler.FeedText(text);
                }
                // The error code is checked only after every chunk has been fed, so the handler
                // may already have processed part of a bad document.
                if (handler.GetErrorCode() != null)
                {
                    throw new MelmeTro.MIRORELException(handler.GetErrorCode(), handler.GetErrorMessage());
                }
            }
            catch (System.IO.IOException ex)
            {
                // An IOException from opening or reading is rethrown as a MIRORELException whose
                // message includes the path and the formatted exception.
                throw new MelmeTro.MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(14, 1116040002, 1), EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'P', 278979348), path, ResponseParser.DecodeStringAlternate(3, 333537135, '\u0006'), ProtocolException.FormatException(ex), '̭', '̱'));
            }
            finally
            {
                try
                {
                    // Stream stays null if the service or Open failed, so there is nothing to
                    // close.
                    if (stream != null)
                    {
                        // Errors from Close are swallowed so they cannot replace an exception
                        // already thrown from the try block.
                        stream.Close();
                    }
                }
                catch (System.IO.IOException)
                {
                }
            }
        }

        /// <summary>
        /// Unconditionally throws, so callers cannot obtain a QueryBuilder from this sink.
        /// </summary>
        public QueryBuilder GetAckState(FeedContext context)
        {
            throw new MelmeTro.MIRORELException(ResponseParser.DecodeStringFromTable(1, 851949333, 'ñ'), MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'Ä', 278979449));
        }

        internal static void SetTimestamps<T0>(T0 file, System.DateTime time, short keyA, short keyB) where T0 : System.IO.FileSystemInfo
        {
            // Starting state 8 hits the default case, so the first real state comes from the
            // lookup table.
            int state = 8;
            while (true)
            {
                switch (state)
                {
                    case 0:
                        state = ConditionCollector.Lookup[123] - 8015;
                        break;
                    case 1:
                    case 5:
                    case 6:
                        return;
                    case 2:
                    case 7:
                        file.LastWriteTime = time;
                        return;
                    case 3:
                    case 9:
                        file.CreationTime = time;
                        return;
                    case 4:
                        // The two keys choose the branch. For keyA 60 and keyB 2, 60 ^ 2 = 62, so
                        // the result is 0 and the next state comes from
                        // ConditionCollector.Lookup[17]. Any result other than 0 or 1 goes to
                        // state 0.
                        switch ((keyA ^ keyB) - 62)
                        {
                            case 0:
                                state = ConditionCollector.Lookup[17] - 15499;
                                break;
                            case 1:
                                state = PatternMatcher.LookupTable[65] - 49791;
                                break;
                            default:
                                state = 0;
                                break;
                        }
                        break;
                    default:
                        state = Community.CsharpSqlite.SQLiteClient.SqliteDataReader.ႣႳ[2];
                        break;
                }
            }
        }
    }
}
