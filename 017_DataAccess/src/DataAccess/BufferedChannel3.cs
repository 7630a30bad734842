using System;

namespace DataAccess {
    /// <summary>
    /// Message record with two one-byte fields followed by a raw byte payload that runs to the end
    /// of the written record.
    /// </summary>
    sealed class BufferedChannel3 : Envelope2
    {
        private ByteBuffer6 payload;
        private KeyBlobBase.SignatureState state;

        public BufferedChannel3()
        {
            state = new KeyBlobBase.SignatureState();
            payload = new ByteBuffer6();
            Activate(12, false);
            state.ReadCount = 0;
            state.Offset = 0;
        }

        public new int Reset()
        {
            Process();
            int result = state.ReadCount;
            return result;
        }

        public void UpdateFirst(int value)
        {
            // A change is flagged only when the value actually differs, so setting the same value
            // twice leaves the record unchanged.
            if (state.ReadCount != value)
            {
                state.ReadCount = value;
                BeginRead();
            }
        }

        public void UpdateFlag(bool value)
        {
            // Maps the flag to one of two fixed field values, 0x0040 for true and 0x0080 for
            // false.
            UpdateFirst(value ? 0x0040 : 0x0080);
        }

        public new int IsMarked()
        {
            Process();
            int result = state.Offset;
            return result;
        }

        public new byte[] GetHeaderSeparator()
        {
            Process();
            System.Object result = payload.GetBytes();
            return result as byte[];
        }

        public new int GetCrLf()
        {
            Process();
            int result = payload.GetLength();
            return result;
        }

        /// <summary>
        /// Replaces the payload and always flags a change, even when the bytes are the same.
        /// </summary>
        public void WriteBytes(byte[] data, int length)
        {
            payload.SetBytes(data, length);
            BeginRead();
        }

        protected internal override void OnBufferReady(ByteBuffer6 buffer)
        {
            // The payload has no length prefix, so it must come after the two fixed one-byte
            // fields.
            Envelope2.WriteInt(buffer, state.ReadCount, 1);
            Envelope2.WriteInt(buffer, state.Offset, 1);
            buffer.Append(payload.GetBytes(), payload.GetLength());
        }

        protected internal override void OnStart()
        {
            int count = ReadValue(1);
            state.ReadCount = count;
            int offset = ReadValue(1);
            state.Offset = offset;
            // The payload is cleared before the copy so that data left from an earlier read is not
            // kept.
            payload.Clear();
            CopyTo(payload, 20);
        }

        public override System.String ToString()
        {
            base.ToString();
            base.Output.AppendText(MelmeTro.core.MIMEPart.DecodeString(null, 5, 'd', 279026119));
            base.Output.AppendNumber(Reset());
            base.Output.AppendText(ResponseParser.DecodeStringFromTable(2, 851906096, '±'));
            base.Output.AppendText(CryptoHelpers2.LookupCharName(IsMarked()));
            base.Output.AppendText(DaemonDataSourceFactory.ResolveName('©', 2, 1485156709, typeof(CryptoRandom)));
            CryptoHelpers2.WriteEncodedBlock(GetHeaderSeparator(), GetCrLf(), base.Output);
            System.String result = base.Output.GetText();
            return result;
        }

        static BufferedChannel3()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal static System.Net.EndPoint GetLocalEndPoint<TSocket>(TSocket socket, short key, char salt) where TSocket : System.Net.Sockets.Socket {
            System.Net.EndPoint result = null;

            // Returns the local endpoint only when salt XOR key equals 0x59; for any other pair it
            // returns null.
            switch ((salt ^ key) - 0x59) {
                case 0:
                    result = socket.LocalEndPoint;
                    return result;
                default:
                    return result;
            }
        }

        internal sealed class ColumnList2 {
            internal EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns;

            internal ColumnList2() {
            }
        }
    }
}
