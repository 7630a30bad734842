using System;

namespace DataAccess {
    /// <summary>
    /// Message record with a four-byte position and two strings, each string's encoded length sent
    /// as a two-byte field.
    /// </summary>
    sealed class TextSession : Envelope2
    {
        private ByteBuffer6 detail;
        private MelmeTro.Formatters.regexmatch.MatchState match;

        public TextSession()
        {
            match = new MelmeTro.Formatters.regexmatch.MatchState();
            match.Owner = new ByteBuffer6();
            detail = new ByteBuffer6();
            Activate(20, false);
            match.Position = 0;
        }

        public new int GetOsMajorVersion()
        {
            base.Process();
            int result = match.Position;
            return result;
        }

        public new System.String Process()
        {
            System.String result;
            base.Process();
            result = match.Owner.GetText();
            return result;
        }

        public new System.String GetCrLf()
        {
            System.String result;

            base.Process();

            result = detail.GetText();

            return result;
        }

        protected internal override void OnBufferReady(ByteBuffer6 buffer)
        {
            // Both strings are encoded into scratch buffers first, because their lengths must be
            // written before any string bytes.
            ByteBuffer6 ownerBuffer = new ByteBuffer6();
            ByteBuffer6 detailBuffer = new ByteBuffer6();
            Envelope2.WriteString(ownerBuffer, match.Owner.GetText());
            Envelope2.WriteString(detailBuffer, detail.GetText());
            // Layout is position (4 bytes), owner length (2), detail length (2), owner bytes,
            // detail bytes; OnStart relies on this order.
            Envelope2.WriteInt(buffer, match.Position, 4);
            Envelope2.WriteInt(buffer, ownerBuffer.GetLength(), 2);
            Envelope2.WriteInt(buffer, detailBuffer.GetLength(), 2);
            buffer.Append(ownerBuffer.GetBytes(), ownerBuffer.GetLength());
            buffer.Append(detailBuffer.GetBytes(), detailBuffer.GetLength());
        }

        protected internal override void OnStart()
        {
            int position = ReadValue(4);
            match.Position = position;
            int ownerLength = ReadValue(2);
            int detailLength = ReadValue(2);
            // Each buffer is cleared before reading so that old text does not remain in front of
            // the new data.
            match.Owner.Clear();
            ReadInto(match.Owner, ownerLength);
            detail.Clear();
            ReadInto(detail, detailLength);
        }

        public override System.String ToString()
        {
            base.ToString();
            Output.AppendText(MelmeTro.core.ConnectionOption.DecodeString(9, 1116076554, 1));
            Output.AppendNumber(GetOsMajorVersion());
            Output.AppendText(MelmeTro.core.MIMEPart.DecodeString(null, 3, '³', 279026142));
            Output.AppendText(Process());
            Output.AppendText(ResponseParser.DecodeStringFromTable(8, 851906008, 'Ü'));
            Output.AppendText(GetCrLf());
            System.String result = Output.GetText();
            return result;
        }

        static TextSession()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
