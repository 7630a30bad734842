/*
 * Drives the login and setup phase of a command session over a socket transfer. SendRequest either
 * connects or, when state is already complete, reports status and runs ConfigureSession.
 * ConfigureSession finishes the pending reply by mode, then may call ApplyOptions, which sends the
 * configured values and reacts to the first reply character. Shared state lives in the session
 * object and in fields such as commandText, password and currentDirectory.
 */
using DataAccess;
using System;

namespace DataAccess
{
    internal sealed partial class CommandExecutor : SocketTransfer
    {
        internal override void WaitForDelay(int a)
        {
            // The signal check sits in finally so the worker thread's source is signaled even when
            // the base wait throws.
            try
            {
                base.WaitForDelay(a);
            }
            finally
            {
                // Only the worker thread signals, and only once: an already signaled source is
                // left alone.
                if (NetworkUtilities.GetCurrentThread() == workerThread && !session.Source.IsSignaled())
                {
                    session.Source.Signal();
                }
            }
        }

        private void ReleaseHandles()
        {
            object lockObject = Payload;
            // The matching call is in finally, so the second Release on the same object runs even
            // if disposal throws.
            QueryParser3.Release<object>(lockObject, 204, 232);
            try
            {
                NetworkUtilities.DisposeObject(Payload);
                if (!session.Source.IsSignaled())
                {
                    NetworkUtilities.ApplySetting(Payload, 20);
                }
                else
                {
                    NetworkUtilities.DisposeObject(Payload);
                }
            }
            finally
            {
                QueryParser3.Release<object>(lockObject, 941, 904);
            }
        }

        private string ResolveParameter(string a, string b)
        {
            // When the two keys compare equal, a is returned without parsing b.
            if (!SmpSessionTable.KeysEqual<string, string>(a, b, '&', 'H'))
            {
                // Only the first two parts of b are read, so b must split into at least two
                // numeric parts.
                string[] parts = StringDecoder.SplitStringNoEmpty(b, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.DefaultEAESEvents), 4, 1094158634), true);
                int first = StringDecoder.ParseInt32Strict(parts[0]);
                int second = StringDecoder.ParseInt32Strict(parts[1]);
                bool isPrivate = first == 10
                                 || (first == 172 && second > 15 && second < 32)
                                 || (first == 192 && second == 168);
                if (!isPrivate)
                {
                    return b;
                }
            }

            return a;
        }

        internal override void UpdateChunkSize()
        {
            ProtocolVersion = 3;
        }

        private void ConfigureSession()
        {
            base.PumpWorker();
            bool handled = false;
            bool commentSent = false;
            // Mode 2, or mode 0 with a count of 21, takes the first branch. Other mode 0 and mode
            // 1 values only read the payload. Any other mode reads nothing.
            int mode = GetMode2();
            if (mode == 2 || (mode == 0 && GetCount() == 21))
            {
                CompleteRequest(false);
                handled = true;
                SendText(ReturnValueCommand.DecodeTableEntry(1079327526, 20, 4, 1L), session.HasWhere ? ResponseParser.DecodeStringFromTable(6, 851929876, '8') : MelmeTro.core.ConnectionOption.DecodeString(6, 1116068132, 6));
                GetPayload();
            }
            else if (mode == 0 || mode == 1)
            {
                GetPayload();
            }

            // Every path except the first branch still completes the request here, so
            // CompleteRequest(false) runs exactly once.
            if (!handled)
            {
                CompleteRequest(false);
            }

            // Inside this block commentSent becomes true even when there is no comment. This stops
            // the comment from being sent a second time below under the other key.
            if (!session.HasWhere)
            {
                if (!StringDecoder.IsNullOrEmpty(session.Comment))
                {
                    SendText(ResponseParser.DecodeStringFromTable(0, 851908391, 'T'), session.Comment);
                }

                ApplyOptions();
                if (!session.HasJoin)
                {
                    SendCommand(DaemonDataSourceFactory.ResolveName('¾', 2, 1485166407, typeof(ColumnAliasRewriter)));
                    SendCommand(TDS.Core.TDS_Token.DecodeCachedString(typeof(TelnetOption), 8, 1094141889));
                }

                commentSent = true;
            }

            if (!commentSent && !StringDecoder.IsNullOrEmpty(session.Comment))
            {
                SendText(ResponseParser.DecodeStringFromTable(2, 851908389, 'b'), session.Comment);
            }
        }

        private void ApplyOptions()
        {
            // A value is only sent when its length is above zero, so empty fields are skipped.
            if (execmodel.ExistsExecutor.GetLength<string>(commandText, '̦', '̒') > 0)
            {
                SendParameter(nsoftware.IPWorks.ECertMgr.DecodeString(6, 0, 675261718), commandText, false, false);
            }

            // The password goes out when it is set, or when the current reply starts with the
            // decoded prefix, even if the password is empty.
            if (execmodel.ExistsExecutor.GetLength<string>(password, 'ǣ', 'Ǘ') > 0
                || StringMatcher3.StartsWith<string, string>(base.DecodedText, MelmeTro.core.MIMEPart.DecodeString(null, 2, 'È', 278952305), 'ǹ', 'ƙ'))
            {
                SendText(MelmeTro.core.MIMEPart.DecodeString(null, 0, '\u00A0', 278952150), password);
            }

            // The second command text and its schema name are sent only when resultType is 1.
            if (resultType == 1 && execmodel.ExistsExecutor.GetLength<string>(commandText2, 'Ȟ', 'Ȫ') > 0)
            {
                SendParameter(nsoftware.IPWorks.ECertMgr.DecodeString(3, 3, 675261717), commandText2, false, true);
                if (execmodel.ExistsExecutor.GetLength<string>(session.SchemaName, 'Ȅ', 'Ȱ') > 0)
                {
                    SendText(MelmeTro.core.MIMEPart.DecodeString(null, 8, 'q', 278952158), session.SchemaName);
                }
            }

            if (currentDirectory.Length > 0)
            {
                SendText(nsoftware.IPWorks.ECertMgr.DecodeString(11, 2, 675246573), currentDirectory);
            }

            FinishSend();
            SetTransportEnabled(false);
            OnStatus(1, base.DecodedText);
            // Only a reply that starts with a digit is inspected further. An empty reply skips
            // straight to setting IsDirectory.
            if (execmodel.ExistsExecutor.GetLength<string>(base.DecodedText, '»', '\u008F') != 0
                && SqlTextVisitor.IsDigitFlag(EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(base.DecodedText, 0, 'ê', 132), 679, 673))
            {
                if (StringMatcher3.StartsWith<string, string>(base.DecodedText, StringResolver.DecodeString(11L, null, 994090288, 0), '́', '͡'))
                {
                    string value = commandText2;
                    // With no commandText2, the fallback is commandText cut before the decoded
                    // separator, or all of it if the separator is absent. For example, "abc" +
                    // separator + "def" yields "abc".
                    if (execmodel.ExistsExecutor.GetLength<string>(value, 'ƽ', 'Ɖ') == 0)
                    {
                        int index = IndexEncoder.IndexOfSequence<string, string>(commandText, nsoftware.IPWorks.ECertMgr.DecodeString(11, 3, 675265717), 19, 12);
                        value = index <= -1 ? commandText : StringDecoder.Substring(commandText, 0, index);
                    }

                    SendParameter(nsoftware.IPWorks.ECertMgr.DecodeString(2, 7, 675261713), value, false, true);
                }
                else if (EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(base.DecodedText, 3, 'ͭ', 771) == '-')
                {
                    Overwrite = true;
                }
                else
                {
                    CompleteRequest(false);
                }
            }

            IsDirectory = true;
        }

        public void SendRequest(bool a)
        {
            // The already-complete path reports the stored path and count, enables keep-alive,
            // then runs the full session setup.
            if (a && IsStateComplete())
            {
                OnStatus(2, ArrayJoiner.JoinValues(new object[]
                {
                    ResponseParser.DecodeStringFromTable(7, 851908411, '\u009A'),
                    GetStoredPath(),
                    ResponseParser.DecodeStringFromTable(2, 851956692, '÷'),
                    GetCount(),
                    TDS.Core.TDS_Token.DecodeCachedString(typeof(BufferReader), 1, 1094158639)
                }, 'ƃ', 'ǩ'));
                SetKeepAlive2(true);
                ConfigureSession();
            }
            else
            {
                // Otherwise the connection is made with the same flag, and the session projection
                // is flushed. The cast assumes the projection is a ProtocolSession2.
                Connect(a);
                ((ProtocolSession2)session.Projection).FlushResults(false, false);
            }
        }

        public void SetUserName3(string a)
        {
            // A null name falls back to a decoded default before the request with code 17 is
            // processed.
            session.TableName = a ?? ResponseParser.DecodeStringAlternate(3, 333513041, 'ß');
            ProcessRequest(17);
        }

        internal override void FlushPending()
        {
            ProcessRequest(0);
        }

        public bool IsIdle()
        {
            // The object counts as idle only while no retries are outstanding.
            return retryCount == 0;
        }
    }
}
