using System;
using System.Collections;
using System.IO;
using nsoftware.IPWorks;
using MelmeTro.core;
using MelmeTro.Formatters;
using TDS.Core;

namespace DataAccess
{
    internal sealed partial class SessionHandler4 : SocketTransfer, nsoftware.core.IXmlpEvents
    {
        public void RunCommand(string target, string title, string values)
        {
            UriParts uri = GetValueLength(target);
            PageCache3 entry = FindMatchingNode(uri) as PageCache3;
            if (entry == null)
            {
                // A new entry takes the target's parsed key and the given title; an existing entry
                // keeps its own title.
                entry = new PageCache3(this);
                entry.Key = uri;
                entry.Title = title;
            }

            string[] existingValues = StringDecoder.SplitStringSimple(entry.GetOsMajorVersion(), ECertMgr.DecodeString(2, 2, 675265672));
            string[] addedValues = StringDecoder.SplitStringSimple(values, ECertMgr.DecodeString(7, 4, 675265678));
            ArrayList valueList = new ItemList();

            // Duplicates among the stored values are dropped first, so the merged list holds each
            // value once and keeps first-seen order.
            for (int i = 0; i < existingValues.Length; i++)
            {
                if (valueList.IndexOf(existingValues[i]) < 0)
                    valueList.Add(existingValues[i]);
            }

            // Added values go after the stored ones and only when not already present, so
            // repeating a call with the same values leaves the entry unchanged.
            for (int i = 0; i < addedValues.Length; i++)
            {
                if (valueList.IndexOf(addedValues[i]) < 0)
                    valueList.Add(addedValues[i]);
            }

            entry.Name5 = StringDecoder.JoinWithSeparator((string[])valueList.ToArray(typeof(string)), ECertMgr.DecodeString(8, 8, 675265666));
            WriteElement(entry);
        }

        public void ExecuteWithOptions(string target, string title, string values)
        {
            UriParts uri = GetValueLength(target);
            PageCache3 entry = FindMatchingNode(uri) as PageCache3;

            // With no stored entry, or nothing to remove, a command is sent for the target's
            // scheme instead of the entry being changed, and nothing is saved.
            if (entry == null || values == null || values.Length == 0)
            {
                string command = string.Concat(new string[] {
                    TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.mathadd), 6, 1094150323),
                    GetCounter(),
                    TDS_Token.DecodeCachedString(typeof(StoreFactory.StoreNode), 5, 1094150276),
                    GenerateSessionId(),
                    StringResolver.DecodeString(1L, null, 994110983, 1),
                    uri.Scheme,
                    MIMEPart.DecodeString(null, 7, '\u009E', 278949564)
                });
                ExecuteCommand(command);
                return;
            }

            string[] existingValues = StringDecoder.SplitStringSimple(entry.GetOsMajorVersion(), ECertMgr.DecodeString(0, 7, 675265677));
            string[] removedValues = StringDecoder.SplitStringSimple(values, ECertMgr.DecodeString(7, 4, 675265678));
            ItemList valueList = new ItemList();

            // Duplicates are collapsed before removal because Remove drops only the first match; a
            // value stored twice would otherwise survive one removal.
            for (int i = 0; i < existingValues.Length; i++)
            {
                if (valueList.IndexOf(existingValues[i]) < 0)
                    valueList.Add(existingValues[i]);
            }

            for (int i = 0; i < removedValues.Length; i++)
            {
                // A value that is not in the list is ignored.
                valueList.Remove(removedValues[i]);
            }

            entry.Name5 = StringDecoder.JoinWithSeparator((string[])valueList.ToArray(typeof(string)), ECertMgr.DecodeString(4, 5, 675265679));
            WriteElement(entry);
        }

        public void RunDetailed(string details)
        {
            string command = string.Concat(new string[] {
                ResponseParser.DecodeStringFromTable(2, 851902994, '`'),
                GetCounter(),
                TDS_Token.DecodeCachedString(typeof(DefaultEWhoisEvents), 5, 1094150276),
                GenerateSessionId(),
                ResponseParser.DecodeStringFromTable(4, 851903011, '~'),
                state.Section.Port,
                ResponseParser.DecodeStringAlternate(2, 333562011, '\n'),
                details,
                TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.AggInfo_col), 4, 1094150307)
            });
            ExecuteCommand(command);
        }

        public void SetError(int code, string message)
        {
            ErrorCode = code;
            ErrorMessage = message;
            // Error code and message are always recorded; exec arguments are rebuilt only when the
            // state reports completion.
            if (IsStateComplete())
            {
                BuildExecArguments();
            }
        }

        public void WriteMessage(string target)
        {
            WriteOutput(string.Concat(ResponseParser.DecodeStringAlternate(4, 333562037, 'í'), GetValueLength(target).Host, ResponseParser.DecodeStringFromTable(3, 851951227, '>')));
        }

        public void OpenTarget(string target)
        {
            // A stream can be opened from either a non-empty domain or options; with neither,
            // error 610 is thrown before anything is opened.
            bool hasDomain = state.Domain != null && state.Domain.Length > 0;
            if (!hasDomain && state.Options == null)
            {
                throw new AppException(610, MIMEPart.DecodeString(null, 0, '\u009D', 278949520));
            }

            string hostText = string.Concat(ResponseParser.DecodeStringFromTable(2, 851903100, 'ä'), GetValueLength(target).Host, StringResolver.DecodeString(9L, null, 994161520, 8));
            string counterText = string.Concat(ReturnValueCommand.DecodeTableEntry(1079314879, 13, 2, 8L), GetCounter(), StringResolver.DecodeString(14L, null, 994161535, 7));

            BufferedFileStream stream = new BufferedFileStream(0);
            stream.headerText = GenerateSessionId();
            stream.footerText = GenerateSessionId();
            try
            {
                // An IO failure shuts the stream down before it is rethrown as error 611 with the
                // original message appended.
                stream.OpenTarget(state.Domain, state.Options, TargetPath2);
            }
            catch (IOException ex)
            {
                stream.TryShutdown(isConnected);
                throw new AppException(611, string.Concat(ReturnValueCommand.DecodeTableEntry(1079314919, 3, 1, 14L), ex.Message));
            }

            // Single-element arrays let transfer listeners veto the transfer or replace the file
            // path; the possibly changed path is copied back before it is checked.
            bool[] accept = new bool[] { true };
            string[] filePaths = new string[] { stream.filePath };
            OnStartTransfer(stream.bufferSize, stream.footerText, target, filePaths, stream.resolvedPath, stream.Total, accept);
            stream.filePath = filePaths[0];

            bool hasFilePath = stream.filePath != null && stream.filePath.Length > 0;
            // A vetoed transfer, or one whose path was cleared, is handed to RunCommand and is not
            // registered.
            if (!accept[0] || !hasFilePath)
            {
                RunCommand(stream, null, false, false);
                // Only a missing path raises error 611; a plain veto with a path returns quietly.
                if (stream.filePath == null || stream.filePath.Length == 0)
                {
                    throw new AppException(611, ResponseParser.DecodeStringFromTable(2, 851902932, 'º'));
                }
                return;
            }

            string summary = MIMEPart.DecodeString(null, 0, '÷', 278949570);
            summary = string.Concat(summary, MIMEPart.DecodeString(null, 4, 'û', 278949470), ParseValue(stream.filePath), StringResolver.DecodeString(14L, null, 994161532, 4));
            // The resolved path appears in the summary only when it is non-empty.
            if (stream.resolvedPath != null && stream.resolvedPath.Length > 0)
            {
                summary = string.Concat(summary, MIMEPart.DecodeString(null, 5, '\u008A', 278949635), stream.resolvedPath, StringResolver.DecodeString(6L, null, 994161520, 8));
            }
            summary = string.Concat(new object[] {
                summary,
                ResponseParser.DecodeStringFromTable(2, 851902854, '®'),
                stream.Total,
                ResponseParser.DecodeStringFromTable(8, 851951216, '*')
            });

            string message = string.Concat(new string[] {
                toitalic.DecodeString(991504034, '4', 1),
                stream.headerText,
                StringResolver.DecodeString(8L, null, 994161534, 6),
                hostText,
                counterText,
                StringResolver.DecodeString(4L, null, 994111058, 4),
                stream.footerText,
                ConnectionOption.DecodeString(9, 1116072069, 6),
                summary,
                toitalic.DecodeString(991503850, '÷', 5)
            });

            // The stream joins the sequence only after the message has been written; if writing or
            // registering throws an AppException, the stream goes to RunCommand and the error is
            // rethrown.
            try
            {
                WriteOutput(message);
                // The sequence is changed under the Payload lock.
                lock (Payload)
                {
                    state.Sequence.Add(stream);
                }
            }
            catch (AppException)
            {
                RunCommand(stream, null, false, false);
                throw;
            }
        }

        public void SetTarget(ByteStream options, string targetPath)
        {
            state.Options = options;
            TargetPath2 = targetPath;
            // Setting options also overwrites the domain, so OpenTarget's domain-or-options check
            // passes whenever options are present.
            if (state.Options != null)
            {
                state.Domain = ResponseParser.DecodeStringAlternate(8, 333513050, 'Í');
            }
        }

        public void SetOwner(ByteStream owner)
        {
            Owner3 = owner;
        }

        public override void Refresh()
        {
            // Configuration is initialized before the base refresh runs.
            InitializeConfiguration();
            base.Refresh();
        }
    }
}
