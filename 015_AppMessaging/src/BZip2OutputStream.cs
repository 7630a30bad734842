/*
 * The constructor wires a DeflateOutput over the stream and sink, a BlockEncoder at the given
 * level with this object as its downstream, and a DeflateEngine joining them; Write2 feeds input
 * to that engine and Write hands bytes to its EmitBytes. Header, trailer, file-name and comment
 * members store nothing.
 */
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
            // A nonzero offset is first copied out so EmitBytes always receives data starting at
            // index 0 together with count.
            this.deflater.EmitBytes(offset == 0 ? data : StringUtilities.CopyRange(data, offset, count), count);
        }
    }
}
