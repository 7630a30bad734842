using System;

namespace DataAccess
{
    internal sealed partial class ArchiveReader2 : ConnectionHandler2
    {
        private byte[] buffer;

        internal ByteStream Source;

        internal ByteStream Target;

        private int lineLength;

        private bool isActive;

        protected internal int Mode;

        private string label;

        private byte[] outputBuffer;

        private string remoteHost;

        private string localAddress;

        private ByteStream FallbackStream;

        private bool isReady;

        private bool finished;

        internal int Position;

        internal int inputOffset;

        internal int nextIndex;

        internal byte[][] bufferPair;

        internal byte[] DataBuffer;

        internal byte[] currentChunk;

        private int blockSize;

        private int pendingCount;

        private int errorCount;

        private bool canSeek;

        private bool canWrite;

        private bool isDisposed;

        private bool isLocked;

        private string serverName;

        private nsoftware.core.INetcodeEvents eventSink;

        private static char[] alphabet;

        private static char[] charTableB;

        private static sbyte[] decodeTable;

        private static sbyte[] decodeTable2;

        private static int signLimit;

        private static int decodeLimit;

        internal bool[] flagTable;

        private static char[] charTableC;

        private static char[] HexDigits;

        private NotNullFormulaRewriter.ReaderState settings;

        public ArchiveReader2(object a, object b) : base(b)
        {
            settings = new NotNullFormulaRewriter.ReaderState();
            buffer = DataChannelBase.EmptyBytes;
            settings.Name = (string)ReturnValueCommand.DecodeTableEntry(1079448491, 25, 8, 3L);
            settings.Position = 0;
            Source = null;
            Target = null;
            lineLength = 1;
            settings.Length = 1;
            settings.Offset = 0;
            isActive = true;
            settings.IsComplete = false;
            Mode = 0;
            label = ResponseParser.DecodeStringAlternate(1, 333513043, 'Ï');
            settings.CommandText = ResponseParser.DecodeStringFromTable(5, 851946367, 'i') as string;
            outputBuffer = DataChannelBase.EmptyBytes;
            settings.Buffer = DataChannelBase.EmptyBytes;
            remoteHost = ResponseParser.DecodeStringAlternate(4, 333513046, '\u009B');
            localAddress = ResponseParser.DecodeStringAlternate(4, 333513046, '&');
            FallbackStream = null;
            settings.Kind = null;
            isReady = false;
            settings.IsOpen = false;
            finished = false;
            settings.Depth = 76;
            settings.HasValue = false;
            settings.StartOffset = 0L;
            Position = 0;
            inputOffset = -1;
            nextIndex = -1;
            bufferPair = null;
            DataBuffer = null;
            currentChunk = null;
            settings.EndOffset = 0L;
            blockSize = 128;
            pendingCount = 2;
            errorCount = 0;
            canSeek = false;
            canWrite = false;
            isDisposed = true;
            isLocked = true;
            serverName = ResponseParser.DecodeStringAlternate(3, 333513041, 'ñ');
            eventSink = null;
            ShouldLog = true;
            flagTable = new bool[]
            {
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                true,
                true,
                false,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                false,
                false,
                false,
                false,
                true,
                false,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                true,
                false,
                false,
                false,
                true,
                false
            };

            IsEncrypted = false;
            if (a is nsoftware.core.INetcodeEvents)
            {
                eventSink = (nsoftware.core.INetcodeEvents)a;
            }
            GetStatusDetail();
        }

        public void GetStatusDetail()
        {
            buffer = DataChannelBase.EmptyBytes;
            settings.Name = ReturnValueCommand.DecodeTableEntry(1079448486, 17, 5, 7L) as string;
            settings.Position = 0;
            Source = null;
            Target = null;
            lineLength = 1;
            settings.Length = 1;
            settings.Offset = 0;
            isActive = true;
            settings.IsComplete = false;
            Mode = 0;
            label = ResponseParser.DecodeStringAlternate(1, 333513043, '\b');
            settings.CommandText = ResponseParser.DecodeStringFromTable(8, 851946354, '9') as string;
            outputBuffer = DataChannelBase.EmptyBytes;
            settings.Buffer = DataChannelBase.EmptyBytes;
            remoteHost = ResponseParser.DecodeStringAlternate(6, 333513044, 's');
            localAddress = ResponseParser.DecodeStringAlternate(1, 333513043, '\u009C');
            FallbackStream = null;
            settings.Kind = null;
            isReady = false;
            settings.IsOpen = false;
            finished = false;
            settings.Depth = 76;
            settings.HasValue = false;
            settings.StartOffset = 0L;
            Position = 0;
            inputOffset = -1;
            nextIndex = -1;
            bufferPair = null;
            DataBuffer = null;
            currentChunk = null;
            settings.EndOffset = 0L;
            blockSize = 128;
            pendingCount = 2;
            errorCount = 0;
            canSeek = false;
            canWrite = false;
            isDisposed = true;
            serverName = ResponseParser.DecodeStringAlternate(7, 333513045, '\u009C');
            bufferPair = new byte[2][]
            {
                new byte[100],
                new byte[100]
            };
            DataBuffer = new byte[63];
            currentChunk = bufferPair[Position];
            InitializeTables();
            SetText(ResponseParser.DecodeStringFromTable(7, 851956687, 'ê'));
        }

        public void GetStatusText()
        {
            GetStatusDetail();
        }

        protected internal override string ReadValue(QueryParser a)
        {
            if (a.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.DefaultEMIMEEvents),
                1, 1094123765)))
            {
                if (!a.HasNoSeparator())
                {
                    SetCounter(a.GetLongLength());

                    return ResponseParser.DecodeStringAlternate(7, 333513045, 'Ø');
                }

                return (string)(object)SubExpressionWrapper.ToText<object>((object)GetCounter2(), 'J', 9);
            }

            if (a.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(11, 1116041410, 4)))
            {
                if (!a.HasNoSeparator())
                {
                    ParseHex(a.GetSourceText());

                    return ResponseParser.DecodeStringAlternate(7, 333513045, 'Ø');
                }

                return GetDecodedText();
            }

            if (a.ContainsValue(ResponseParser.DecodeStringFromTable(5, 851946357, 'µ')))
            {
                if (!a.HasNoSeparator())
                {
                    SetSettingText(a.GetSourceText());

                    return ResponseParser.DecodeStringAlternate(7, 333513045, 'Ø');
                }

                return GetSettingText();
            }

            if (a.ContainsValue(StringResolver.DecodeString(12L, null, 994126741, 6)))
            {
                if (!a.HasNoSeparator())
                {
                    SetBufferSize(a.GetCharCount());

                    return ResponseParser.DecodeStringAlternate(7, 333513045, 'Ø');
                }

                return (string)(object)SubExpressionWrapper.ToText<object>((object)GetBufferSize(), 'ǐ', 403);
            }

            if (a.ContainsValue(MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'Y', 278925317)))
            {
                if (!a.HasNoSeparator())
                {
                    SetFinalFlag(a.ValidateTokens());

                    return ResponseParser.DecodeStringAlternate(7, 333513045, 'Ø');
                }

                return (string)(object)SubExpressionWrapper.ToText<object>((object)GetFinalFlag(), '\u009D', 222);
            }

            if (a.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.ExecModel.ႳႷႷ), 5, 1094123747)))
            {
                if (!a.HasNoSeparator())
                {
                    SetCanSeek(a.ValidateTokens());

                    return ResponseParser.DecodeStringAlternate(7, 333513045, 'Ø');
                }

                return (string)(object)SubExpressionWrapper.ToText<object>((object)GetCanSeek(), 'ȍ', 590);
            }

            if (a.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(12, 1116041417, 5)))
            {
                if (!a.HasNoSeparator())
                {
                    SetCanWrite(a.ValidateTokens());

                    return ResponseParser.DecodeStringAlternate(7, 333513045, 'Ø');
                }

                return (string)(object)SubExpressionWrapper.ToText<object>((object)GetCanWrite(), 'ǡ', 418);
            }

            if (a.ContainsValue(ResponseParser.DecodeStringFromTable(7, 851946247, '\u0081')))
            {
                if (!a.HasNoSeparator())
                {
                    SetIsDisposed(a.ValidateTokens());

                    return ResponseParser.DecodeStringAlternate(7, 333513045, 'Ø');
                }

                return (string)(object)SubExpressionWrapper.ToText<object>((object)GetIsDisposed(), 'Μ', 991);
            }

            if (a.ContainsValue(StringResolver.DecodeString(8L, null, 994126776, 6)))
            {
                if (!a.HasNoSeparator())
                {
                    isActive = a.ValidateTokens();

                    return ResponseParser.DecodeStringAlternate(7, 333513045, 'Ø');
                }

                return (string)(object)SubExpressionWrapper.ToText<object>((object)isActive, 'ʀ', 707);
            }

            if (a.ContainsValue(ResponseParser.DecodeStringAlternate(5, 333540817, '\n')))
            {
                if (!a.HasNoSeparator())
                {
                    SetText(a.GetSourceText());

                    return ResponseParser.DecodeStringAlternate(7, 333513045, 'Ø');
                }

                return GetText();
            }

            if (a.ContainsValue(nsoftware.IPWorks.ECertMgr.Ⴍ(7, 1, 675273964)))
            {
                if (!a.HasNoSeparator())
                {
                    isLocked = a.ValidateTokens();

                    return ResponseParser.DecodeStringAlternate(7, 333513045, 'Ø');
                }

                return (string)(object)SubExpressionWrapper.ToText<object>((object)isLocked, 'R', 17);
            }

            return base.ReadValue(a);
        }

        public void GetStatusMessage()
        {
            FallbackStream = null;
            settings.Kind = null;
            var emptyBytes = outputBuffer = DataChannelBase.EmptyBytes;
            settings.Buffer = emptyBytes;
            localAddress = (remoteHost = ResponseParser.DecodeStringAlternate(8, 333513050, '^'));
        }

        public void GetKeepAlive()
        {
            ExecuteSteps(1);
        }

        public void PumpWorker()
        {
            ExecuteSteps(2);
        }

        public int GetWorkerThread()
        {
            return lineLength;
        }

        public void SetState(int a)
        {
            lineLength = ((a > -1) ? a : 0);
        }

        public void SetActive5(bool a)
        {
            isActive = a;
        }

        public string StopThreads()
        {
            return label;
        }

        public void SetName(string a)
        {
            label = ((a != null) ? a : ResponseParser.DecodeStringAlternate(1, 333513043, '\u0084'));
        }

        public void StoreBytes(byte[] a)
        {
            a = StringDecoder.OrEmptyBytes(a);
            StoreSegment(a, 0, a.Length);
        }

        public void StoreSegment(byte[] a, int b, int c)
        {
            settings.Buffer = StringDecoder.SliceBytes(a, b, c);
        }

        public byte[] GetActive()
        {
            return settings.Buffer as byte[];
        }

        public void SetOutputBytes(byte[] a)
        {
            a = StringDecoder.OrEmptyBytes(a);
            StoreOutput(a, 0, a.Length);
        }

        public void StoreOutput(byte[] a, int b, int c)
        {
            outputBuffer = StringDecoder.SliceBytes(a, b, c);
        }

        public byte[] GetStopRequested()
        {
            return outputBuffer;
        }

        public void SetLocalAddress(string a)
        {
            localAddress = a;
        }

        public string GetCounter()
        {
            return localAddress;
        }

        public void SetRemoteHost(string a)
        {
            remoteHost = a;
        }

        public string GetRemoteHost()
        {
            return remoteHost;
        }

        public void SetActiveRecord(ByteStream a)
        {
            FallbackStream = a;
        }

        public void SetRecord(ByteStream a)
        {
            settings.Kind = a;
        }

        public bool GetFlag()
        {
            return settings.IsComplete;
        }

        public void SetFlag(bool a)
        {
            settings.IsComplete = a;
        }

        public void SetIsLocked(bool a)
        {
            isLocked = a;
        }

        public int GetPosition6()
        {
            return Mode;
        }

        public void SetPosition(int a)
        {
            Mode = a;
        }

        public int GetBufferSize()
        {
            return settings.Depth;
        }

        public void SetBufferSize(int a)
        {
            settings.Depth = a;
        }

        public long GetCounter2()
        {
            return settings.StartOffset;
        }

        public void SetCounter(long a)
        {
            settings.StartOffset = a;
        }

        public string GetDecodedText()
        {
            return StringDecoder.DecodeDefault(buffer) as string;
        }

        public void ParseHex(string a)
        {
            if (a == null || execmodel.ExistsExecutor.ParseOrLength<string>(a, 'ǁ', 'ǵ') == 0)
            {
                buffer = DataChannelBase.EmptyBytes;
                return;
            }
            buffer = StringDecoder.GetBytes(a);
            if (buffer.Length > 2 && buffer[0] == 48 && (buffer[1] == 120 || buffer[1] == 88))
            {
                buffer = TransformBytes(buffer, 2, buffer.Length - 2);
            }
        }

        public string GetSettingText()
        {
            return settings.Name;
        }

        public void SetSettingText(string a)
        {
            settings.Name = a;
        }

        public string GetSettingLabel()
        {
            return settings.CommandText;
        }

        public bool GetCanSeek()
        {
            return canSeek;
        }

        public void SetCanSeek(bool a)
        {
            canSeek = a;
        }

        public bool GetCanWrite()
        {
            return canWrite;
        }

        public void SetCanWrite(bool a)
        {
            canWrite = a;
        }

        public bool GetIsDisposed()
        {
            return isDisposed;
        }

        public void SetIsDisposed(bool a)
        {
            isDisposed = a;
        }

        public string GetText()
        {
            return serverName;
        }

        public void SetText(string a)
        {
            serverName = a;
        }

        private void FireProgress(int a)
        {
            if (eventSink != null)
            {
                eventSink.FireProgress(a);
            }
        }

        private void OpenStream(string a)
        {
            Target = new FileInputStream(a);
        }

        private void CloseStreams()
        {
            if (isReady && Source != null)
            {
                Source.CloseStream();
            }
            if (settings.IsOpen && Target != null)
            {
                Target.CloseStream();
            }
            Source = null;
            Target = null;
        }

        private void DecodePercentEscapes()
        {
            int c;
            while ((c = Source.ReadByte()) != -1)
            {
                ReleaseBuffer();
                if (c != 37)
                {
                    Target.WriteByte(c);
                    continue;
                }
                int high = Source.ReadByte();
                int low = Source.ReadByte();
                Target.WriteByte(Convert.ToInt32(new string(new char[] { (char)high, (char)low }), 16));
            }
        }

        private void EncodePercentEscapes()
        {
            int c;
            while ((c = Source.ReadByte()) != -1)
            {
                ReleaseBuffer();
                if (c >= 32 && c < 127 && flagTable[c - 32])
                {
                    Target.WriteByte(c);
                    continue;
                }
                Target.WriteByte('%');
                Target.WriteByte(HexDigits[c >> 4 & 15]);
                Target.WriteByte(HexDigits[c & 15]);
            }
        }
    }
}
