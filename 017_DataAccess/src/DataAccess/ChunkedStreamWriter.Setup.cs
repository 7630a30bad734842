/*
 * Prepares and validates the per-session state of a chunked stream writer. OnPrepare runs
 * LoadSettings, which assigns shared decoded values to many string fields, reloads the log writer
 * and header configuration, clears the request and connection lists, and then calls ResetState.
 * RunSessionLoop uses the attempt counter and Position2 to choose the arguments for ApplyState.
 * ApplyState changes the handshake, payload and offset while the transport is switched off.
 * GetContext zeroes the position and counters, and ValidateSession checks the reader's Indent and
 * Position and the command before it forwards and parses the command.
 */
using MelmeTro.core;
using System;
using System.Collections;

namespace DataAccess
{
    internal partial class ChunkedStreamWriter : SocketTransfer
    {
        // Methods
        private void RunSessionLoop()
        {
            // Attempts 1 or 3 with Position2 at zero switches to attempt 2 and restarts from the
            // first row at offset 0. A nonzero Position2 below GetTimeout2() resumes there without
            // first-row handling; for example, Position2 500 with a timeout of 1000 gives
            // ApplyState(false, 500). Any other value of Attempts does nothing here.
            switch (base.Attempts)
            {
                case 1:
                case 3:
                    if (Position2 == 0L)
                    {
                        base.Attempts = 2;
                        this.ApplyState(true, 0L);
                    }
                    else if (Position2 < base.GetTimeout2())
                    {
                        this.ApplyState(false, Position2);
                    }
                    break;

                case 2:
                    Attempts2 = 3;
                    this.ApplyState(true, 0L);
                    break;
            }
        }

        protected internal void ApplyState(bool bFirstRow, long lInc)
        {
            // The current enabled flag is saved and restored at the end, so the transport returns
            // to whatever state it had before, enabled or not.
            bool transportEnabled = this.IsTransportEnabled();
            this.SetTransportEnabled(false);
            this.SetHandshakeState(bFirstRow);
            // Only a first-row call sends the CRLF payload; every other call gets the empty byte
            // array.
            this.SetPayload(bFirstRow ? DataChannelBase.CrLfBytes : DataChannelBase.EmptyBytes);
            // In an unchecked context the cast keeps only the low 32 bits, so an offset above
            // int.MaxValue wraps.
            transport.SetOffset((int) lInc);
            this.SetTransportEnabled(transportEnabled);
        }

        protected internal virtual void OnPrepare()
        {
            this.LoadSettings();
        }

        private long ReadLength()
        {
            // Returns 0 when IsSecure4 is false, when no file is found at HostName2, or when
            // locating or sizing the file throws; otherwise it returns the file's size.
            if (!this.IsSecure4)
            {
                return 0L;
            }
            long num;
            try
            {
                FileLocator file = new FileLocator(this.HostName2);
                num = file.HasFile() ? file.Size() : 0L;
            }
            catch (Exception)
            {
                num = 0L;
            }
            return num;
        }

        private void LoadSettings()
        {
            // Padding, BytesPerFrame and Separator are overwritten only for a reader that is not
            // quoted; a quoted reader keeps its values.
            if (!this.reader.IsQuoted)
            {
                this.reader.Padding = this.reader.Precision;
                this.reader.BytesPerFrame = this.DisplayName;
                this.reader.Separator = ResponseParser.DecodeStringAlternate(3, 333513041, 'ñ');
            }
            this.buffer = DataChannelBase.EmptyBytes;
            // A single decoded value is shared by all of the string fields below, so they all end
            // up holding the same string.
            string empty = ResponseParser.DecodeStringAlternate(4, 333513046, '\u0015');
            this.reader.Locale = empty;
            this.Label4 = empty;
            this.Command = empty;
            this.Signature = empty;
            this.HostName2 = empty;
            this.FilePath = empty;
            this.reader.Footer = empty;
            this.Password2 = empty;
            this.UserName3 = empty;
            this.reader.Header = empty;
            this.Host3 = empty;
            this.sessionId = empty;
            this.reader.Prefix = empty;
            this.ReplyText = empty;
            this.Version = empty;
            this.Label2 = empty;
            this.ContentType2 = empty;

            this.logWriter.LoadConfiguration();
            this.Header.LoadConfiguration();
            // IsComplete is true only for TransferMode 4 or 5.
            this.IsComplete = (this.TransferMode == 4) || (this.TransferMode == 5);
            string proxyValue = ResponseParser.DecodeStringAlternate(1, 333513043, 'i');
            this.ProxyHost = proxyValue;
            this.Domain = proxyValue;
            this.ProxyPassword = proxyValue;

            this.reader.Width = 0;
            this.Cursor2.SetUserName(ResponseParser.DecodeStringAlternate(4, 333513046, '\u0096'));
            this.Cursor2.SetSettingsName(ResponseParser.DecodeStringAlternate(4, 333513046, '¥'));
            this.Cursor2.Title4 = ResponseParser.DecodeStringAlternate(5, 333513047, 'í');

            // TableName and ColumnName are reset together when sorting is missing, disabled or
            // overridden by ShowBorders; otherwise they keep their earlier values.
            if ((this.reader.Sorting == null) || !this.reader.Sorting.IsEnabled() || this.reader.ShowBorders)
            {
                this.TableName = this.ColumnName = ResponseParser.DecodeStringAlternate(7, 333513045, 'E');
            }
            this.Filter = ResponseParser.DecodeStringAlternate(4, 333513046, '0');
            NextMonthRange2.ClearList<ArrayList>(this.Request, 'ŉ', 312);
            NextMonthRange2.ClearList<ArrayList>(this.Connection, '\'', 86);
            if (!this.reader.IsQuoted)
            {
                this.reader.Align.Reset();
            }
            // ResetState runs last, so it also clears the reader's escape, delimiter list and
            // output stream after the fields above are reset.
            this.ResetState();
        }

        private void ResetState()
        {
            this.reader.Escape = null;
            // A MaxRetries value of -1 takes the place of any retry count left from an earlier
            // session.
            this.MaxRetries = -1;
            this.OutputStream = null;
            this.Payload3 = DataChannelBase.EmptyBytes;
            this.ExtractValue = false;
            this.reader.Delimiter.Clear();
        }

        internal void GetContext()
        {
            base.GetKeepAlive();
            this.Position2 = 0L;
            this.TotalBytes = 0L;
            base.Attempts = 0;
            this.BatchSize = 0;
            // Header2 is trimmed only when it exists; a null Header2 is skipped.
            if (this.Header2 != null)
            {
                this.Header2.Trim();
            }
        }

        public bool ReadText()
        {
            // True only while the reader's Position is 0.
            return (this.reader.Position == 0);
        }

        private bool ValidateSession(int count)
        {
            // When GetLength reports 0 for Command, this branch always returns false; it reports
            // errors only when the state checks below fail.
            if (execmodel.ExistsExecutor.GetLength<string>(this.Command, 'Ķ', 'Ă') == 0)
            {
                string text = ResponseParser.DecodeStringAlternate(4, 333513046, '\u0002');
                try
                {
                    // If ExtractText throws, the error is ignored and the default decoded text
                    // stays in place for the checks.
                    text = this.ExtractText(this.reader.Footer);
                }
                catch (Exception)
                {
                }
                bool invalid;
                // The state is invalid when Indent is nonzero or Position is outside 1 to 3;
                // otherwise it depends on the three text comparisons.
                if (this.reader.Indent != 0)
                {
                    invalid = true;
                }
                else if ((this.reader.Position != 1) && (this.reader.Position != 3) && (this.reader.Position != 2))
                {
                    invalid = true;
                }
                else
                {
                    invalid = !StringMatcher3.Matches<string, string>(text, nsoftware.IPWorks.ECertMgr.DecodeString(5, 4, 675276253), 'Ǽ', 'Ɯ')
                        || SmpSessionTable.KeysEqual<string, string>(text, ResponseParser.DecodeStringAlternate(0, 333549458, 'W'), 'D', '*')
                        || SmpSessionTable.KeysEqual<string, string>(text, nsoftware.IPWorks.ECertMgr.DecodeString(14, 7, 675225279), 'ͷ', '̙');
                }
                if (invalid)
                {
                    this.ReportException(null);
                    // Error code 151 is reported after a first call with null.
                    this.ReportException(new AppException(151, ConnectionOption.DecodeString(count, 1116060801, 8)));
                }
                return false;
            }

            bool valid;
            // With Indent 1, single-element arrays let PrepareCommand hand values back; the
            // command counts as valid only if BytesPerFrame still matches the returned group-by
            // entry, ignoring case. Indent 2 is valid without preparation, and any other Indent
            // fails.
            switch (this.reader.Indent)
            {
                case 1:
                    string[] sPGroupBys = new string[] { this.reader.BytesPerFrame };
                    string[] sPOrderBys = new string[] { this.reader.Separator };
                    int[] flagArray = new int[] { this.reader.Padding };
                    string[] sPHavingClauses = new string[] { this.Label2 };
                    string[] sPJoins = new string[] { this.ColumnName };
                    string[] sPJoinTypes = new string[] { this.TableName };
                    this.PrepareCommand(this.Command, sPGroupBys, sPOrderBys, sPHavingClauses, sPJoins, sPJoinTypes, flagArray, true);
                    valid = StringDecoder.EqualsIgnoreCase(this.reader.BytesPerFrame, sPGroupBys[0]);
                    break;

                case 2:
                    valid = true;
                    break;

                default:
                    valid = false;
                    break;
            }
            if (!valid)
            {
                return false;
            }
            // A non-positive count fails with error code 310 after the command has passed the
            // checks above.
            if (count <= 0)
            {
                this.ReportException(null);
                this.ReportException(new AppException(310, StringResolver.DecodeString(9L, null, 994091302, 2)));
                return false;
            }
            // The one-element array works as an output flag; ForwardRedirect can set it to false,
            // which stops the method before parsing.
            bool[] flagArray2 = new bool[] { true };
            this.ForwardRedirect(this.Command, flagArray2);
            if (!flagArray2[0])
            {
                return false;
            }
            this.ReportException(null);
            this.ParseSettingsString(this.Command, true);
            this.ExecutePending();
            // The flag was last checked as true, and settings parsing and ExecutePending run only
            // after that check.
            return flagArray2[0];
        }
    }
}
