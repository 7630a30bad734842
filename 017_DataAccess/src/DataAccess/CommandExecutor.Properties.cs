using System;

namespace DataAccess
{
    internal sealed partial class CommandExecutor : SocketTransfer
    {
        private void RunCommand(bool stopOnPreliminary, bool raiseErrors)
        {
            char[] code = new char[5];
            bool done = false;
            AppException error = null;
            this.session.Alias = ResponseParser.Encode(0, 333513042, 'M');
            while (!done)
            {
                this.FinishSend();
                this.OnStatus(1, this.DecodedText);
                if (this.DecodedText.Length == 0)
                {
                    continue;
                }
                if (code[0] != '\0')
                {
                    bool lastLine = code[0] == this.DecodedText[0]
                        && code[1] == this.DecodedText[1]
                        && code[2] == this.DecodedText[2]
                        && (this.DecodedText[3] == '\0' || code[3] == this.DecodedText[3]);
                    if (!lastLine)
                    {
                        this.session.Alias = this.session.Alias + this.DecodedText + DaemonDataSourceFactory.ResolveName('T', 8, 1485138182, typeof(QueryCursor));
                        continue;
                    }
                    code[0] = '\0';
                }
                else if (this.DecodedText.Length > 3 && this.DecodedText[3] == '-')
                {
                    code[0] = this.DecodedText[0];
                    code[1] = this.DecodedText[1];
                    code[2] = this.DecodedText[2];
                    code[3] = ' ';
                    code[4] = '\0';
                    this.session.Alias = this.session.Alias + this.DecodedText + DaemonDataSourceFactory.ResolveName('T', 8, 1485138182, typeof(QueryCursor));
                    continue;
                }
                switch (this.DecodedText[0])
                {
                    case '1':
                        this.session.Projection.StopThreads();
                        if (stopOnPreliminary)
                        {
                            done = true;
                        }
                        break;
                    case '2':
                    case '3':
                        done = true;
                        break;
                    case '5':
                        if (this.session.Projection.IsStateActive())
                        {
                            ((ProtocolSession2)this.session.Projection).FlushResults(false, false);
                            if (!this.session.Projection.IsStateComplete())
                            {
                                this.session.Projection.SetStatusCode(0);
                                this.session.Projection.ScheduleCheck();
                            }
                        }
                        if (StringDecoder.ContainsObject(this.session.Keys, StringDecoder.Substring(this.DecodedText, 0, 3)))
                        {
                            raiseErrors = false;
                        }
                        if (raiseErrors)
                        {
                            error = new AppException(141, TDS.Core.TDS_Token.DecodeCachedString(typeof(MySQL.Core.MySqlPrepareOKPacket), 1, 1094141473) + this.DecodedText);
                        }
                        done = true;
                        break;
                    default:
                        if (raiseErrors)
                        {
                            error = new AppException(141, ReturnValueCommand.DecodeTableEntry(1079327469, 17, 2, 14L) + this.DecodedText);
                        }
                        done = true;
                        break;
                }
            }
            this.Overwrite = true;
            if (raiseErrors && error != null)
            {
                throw error;
            }
        }

        public void SetUserName22(string value)
        {
            this.commandText = ((value == null) ? ResponseParser.Encode(1, 333513043, '\u0099') : value);
        }

        public string GetUserName5()
        {
            return this.commandText;
        }

        public void SetPassword(string value)
        {
            this.password = ((value == null) ? ResponseParser.Encode(6, 333513044, '`') : value);
        }

        public string GetPassword()
        {
            return this.password;
        }

        public void SetHostName3(string value)
        {
            this.currentDirectory = ((value == null) ? ResponseParser.Encode(3, 333513041, '\\') : value);
        }

        public string GetHostName()
        {
            return this.currentDirectory;
        }

        public void SetPendingValue(string value)
        {
            if (this.retryCount != 0)
            {
                throw new AppException(143, DaemonDataSourceFactory.ResolveName('\u001A', 7, 1485165949, typeof(MelmeTro.core.IDaemonEvent)));
            }
            if (value == null)
            {
                value = ResponseParser.Encode(5, 333513047, '\u000B');
            }
            this.session.Prefix = value;
            if (this.IsStateComplete())
            {
                this.ProcessRequest(16);
            }
        }

        public string ReadPendingValue()
        {
            if (!this.IsStateComplete())
            {
                return this.session.Prefix;
            }
            this.session.Prefix = ResponseParser.Encode(0, 333513042, 'ø');
            this.SendCommand(MelmeTro.core.MIMEPart.DecodeString(null, 1, '\u0012', 278952232));
            int start = 0;
            while (start < this.DecodedText.Length)
            {
                if (this.DecodedText[start++] == '"')
                {
                    int end = start;
                    while (end < this.DecodedText.Length && this.DecodedText[end] != '"')
                    {
                        end++;
                    }
                    this.session.Prefix = StringDecoder.Substring(this.DecodedText, start, end);
                    break;
                }
            }
            return this.session.Prefix;
        }

        public void SetApplicationName(string value)
        {
            this.applicationName = ((value == null) ? ResponseParser.Encode(1, 333513043, 'R') : value);
        }

        public string GetApplicationName()
        {
            return this.applicationName;
        }

        private string ConvertToLocalTimestamp(string value)
        {
            int milliseconds = 0;
            int dot = value.IndexOf('.');
            if (dot > 0)
            {
                string fraction = StringDecoder.SubstringFrom(value, dot + 1);
                try
                {
                    milliseconds = (int)StringDecoder.ParseInt64(fraction);
                }
                catch (Exception)
                {
                }
                value = StringDecoder.Substring(value, 0, dot);
            }
            DateTime time = new DateTime(
                int.Parse(value.Substring(0, 4)),
                int.Parse(value.Substring(4, 2)),
                int.Parse(value.Substring(6, 2)),
                int.Parse(value.Substring(8, 2)),
                int.Parse(value.Substring(10, 2)),
                int.Parse(value.Substring(12)),
                milliseconds);
            return DateValue.FormatDate(time.ToLocalTime(), this.session.DefaultValue);
        }

        public string ReadStringSafe()
        {
            try
            {
                return this.ReadLastValue();
            }
            catch (Exception)
            {
                return ResponseParser.Encode(2, 333513040, 'u');
            }
        }

        public string ReadLastValue()
        {
            this.ProcessRequest(19);
            string value = StringDecoder.SubstringFrom(this.DecodedText, 4);
            if (this.session.DefaultValue == null || this.session.DefaultValue.Length <= 0)
            {
                return value;
            }
            return this.ConvertToLocalTimestamp(value);
        }

        public long ReadCountSafe()
        {
            try
            {
                return this.ReadCount();
            }
            catch (Exception)
            {
                return 0L;
            }
        }

        public long ReadCount()
        {
            this.ProcessRequest(18);
            return long.Parse(StringDecoder.SubstringFrom(this.DecodedText, 4));
        }

        public void SetIsActive(bool value)
        {
            this.session.IsCached = value;
        }

        public bool IsActive6()
        {
            return this.session.IsCached;
        }

        public void SetPendingMode(int value)
        {
            if (this.IsStateComplete())
            {
                if (value == 1)
                {
                    this.ProcessRequest(14);
                }
                else if (value == 2)
                {
                    this.ProcessRequest(15);
                }
            }
            this.RowCount = value;
        }

        public int GetPendingMode()
        {
            return this.RowCount;
        }

        public void SetIsEnabled(bool value)
        {
            if (this.IsStateComplete())
            {
                this.ProcessRequest(value ? 20 : 21);
            }
            this.ignoreErrors = value;
        }

        public bool GetIsEnabled2()
        {
            return this.ignoreErrors;
        }

        public void SetRetryLimit(int value)
        {
            this.session.Depth = value;
            if (this.IsStateComplete())
            {
                this.ProcessRequest(22);
            }
        }

        public int GetRetryLimit()
        {
            return this.session.Depth;
        }

        public string GetDatabaseName()
        {
            return this.remoteHost;
        }

        public void SetDatabaseName(string value)
        {
            this.remoteHost = (value == null || value.Length == 0) ? MelmeTro.core.ConnectionOption.DecodeString(0, 1116023729, 1) : value;
        }
    }
}
