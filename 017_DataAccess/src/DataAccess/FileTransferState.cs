using System;

namespace DataAccess {
    /// <summary>
    /// Message record with one-byte offset and length fields followed by a frame of raw bytes that
    /// runs to the end.
    /// </summary>
    sealed class FileTransferState : Envelope2
    {
        private nsoftware.IPWorksSSH.DefaultESFTPEvents.ParseState state;

        public FileTransferState()
        {
            state = new nsoftware.IPWorksSSH.DefaultESFTPEvents.ParseState();
            state.Frame = new ByteBuffer6();
            Activate(31, false);
            state.Offset = 0;
            state.Length = 0;
        }

        public new int Process()
        {
            base.Process();
            int result = state.Offset;
            return result;
        }

        public new int IsMarked()
        {
            base.Process();
            int result = state.Length;
            return result;
        }

        public new byte[] GetCrLf()
        {
            System.Object data;

            base.Process();

            data = state.Frame.GetBytes();

            return (byte[]) data;
        }

        public new int BeginRead()
        {
            int result;

            base.Process();

            result = state.Frame.GetLength();

            return result;
        }

        protected internal override void OnBufferReady(ByteBuffer6 buffer)
        {
            // The order offset, length, frame must match OnStart; the frame has no length prefix
            // of its own.
            Envelope2.WriteInt(buffer, state.Offset, 1);
            Envelope2.WriteInt(buffer, state.Length, 1);
            buffer.Append(state.Frame.GetBytes(), state.Frame.GetLength());
        }

        protected internal override void OnStart()
        {
            int offset = ReadValue(1);
            state.Offset = offset;
            // The length field is read from the data as sent; it is not compared with the number
            // of frame bytes that follow.
            int length = ReadValue(1);
            state.Length = length;
            // The frame is cleared and then filled with all remaining data, passing -1, so it
            // always holds the last message read.
            state.Frame.Clear();
            CopyTo(state.Frame, -1);
        }

        public override System.String ToString()
        {
            base.ToString();
            Output.AppendText(ResponseParser.DecodeStringFromTable(3, 851906097, '$'));
            Output.AppendText(CryptoHelpers2.LookupCharName(Process()));
            Output.AppendText(MelmeTro.core.ConnectionOption.DecodeString(9, 1116076606, 4));
            Output.AppendText(CryptoHelpers2.GetCodeName(IsMarked()));
            Output.AppendText(MelmeTro.Formatters.toitalic.DecodeString(991506468, 'É', 4));
            CryptoHelpers2.WriteEncodedBlock(GetCrLf(), BeginRead(), Output);
            System.String result = Output.GetText();
            return result;
        }

        static FileTransferState()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct TransferChunk {
            internal byte[] data;
            internal MelmeTro.core.j2cs.JavaVector vector;
            internal ChannelSession info;
        }
    }
}
