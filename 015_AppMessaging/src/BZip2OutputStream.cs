namespace App.Messaging {
    internal sealed class BZip2OutputStream : CompressedWriter, IArchiveSink {
        public void SetFileName(string name) {
        }

        public string GetFileName() {
            return "";
        }

        public void SetComment(string comment) {
        }

        public string GetComment() {
            return "";
        }

        public BZip2OutputStream(ByteStream stream,int level,IArchiveSink sink) {
            output = new DeflateOutput(stream, sink);
            BlockEncoder encoder = new BlockEncoder(level);
            encoder.SetDownstream(this);
            this.deflater = new DeflateEngine(output, encoder);
            headerWritten = true;
        }

        protected internal override void WriteHeader() {
        }

        public override void Write2(byte[] data,int offset,int count) {
            this.deflater.WriteInput(data, offset, count);
        }

        protected internal override void WriteTrailer() {
        }

        public void Write(byte[] data,int offset,int count) {
            try {
                byte[] chunk = data;
                if (offset != 0) {
                    chunk = new byte[count];
                    System.Array.Copy(data, offset, chunk, 0, count);
                }
                this.deflater.EmitBytes(chunk, count);
            } catch (System.IO.IOException) {
                throw;
            }
        }
    }
}
