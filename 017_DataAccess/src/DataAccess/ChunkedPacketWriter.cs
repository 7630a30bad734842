/*
 * Writes and reads a packet of header, body and optional trailer parts in that order; ReadTail
 * returns early whenever a part is incomplete, so a later call resumes from the returned offset.
 */
namespace DataAccess
{
    internal sealed class ChunkedPacketWriter : BufferReader
    {
        internal UpgradeSyncContainer headerWriter;
        internal PipelineEncoder bodyWriter;
        internal BlockEncoder2 trailerWriter;

        /// <summary>
        /// Set once the byte after the body has been examined, so the trailer check happens at most
        /// once per instance.
        /// </summary>
        private bool cng;
        
        public ChunkedPacketWriter()
        {
            cng = false;
            headerWriter = new UpgradeSyncContainer();
            bodyWriter = new PipelineEncoder();
            trailerWriter = new BlockEncoder2();
            this.Level = 48;
        }		

        public override void Accept(ByteBuffer4 b)
        {
            ByteBuffer4 nb = new ByteBuffer4();
            headerWriter.Accept(nb);

            bodyWriter.Accept(nb);

            // The trailer is written only when marked visible, which ReadTail does when the byte
            // after the body is 48.
            if (trailerWriter.IsVisible2())
            {
                trailerWriter.Accept(nb);
            }
            nb.WrapAs(this.Level);
            b.Append(nb.ToArray());
        }


        protected internal override int ReadTail(byte[] inbuf, int off) 
        {
            off = headerWriter.ReadValue(inbuf, off);
            if (!headerWriter.IsDone)
                return off;

            off = bodyWriter.ReadValue(inbuf, off);
            if (!bodyWriter.IsDone)
                return off;

            // If no byte follows the body yet, return and repeat this check on the next call.
            if (!cng)
            {
                if (off >= inbuf.Length)
                    return off;
                CheckTrailer(inbuf, off);
            }

            if (trailerWriter.IsVisible2())
                off = trailerWriter.ReadValue(inbuf, off);

            off = this.SkipBytes(inbuf, off);
            return off;
        }

        private void CheckTrailer(byte[] inbuf, int off)
        {
            if (ReadByte(inbuf, off) == 48)
                trailerWriter.SetVisible(true);
            cng = true;
        }
    }
}
