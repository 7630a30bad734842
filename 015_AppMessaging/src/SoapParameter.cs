/*
 * Holds one SOAP parameter: a name, a raw attribute string and a value kept as bytes in a UTF-8
 * ByteBuffer4. SoapClient writes the value into envelopes by length and in chunks, and reads it
 * back as text after parsing a response.
 */
namespace App.Messaging
{
    internal sealed class SoapParameter : CloneableBase
    {
        private string name; // Name
        /// <summary>
        /// Raw attribute text for the start tag. The byte-array constructor leaves it null, which
        /// BuildEnvelope treats as no attributes.
        /// </summary>
        private string attributes;

        public SoapParameter() : this("", "", "")
        {
        }

        public SoapParameter(string name, string value) : this(name, value, "")
        {
        }

        private ByteBuffer4 buffer = new ByteBuffer4(); // Value

        public SoapParameter(string name, string value, string attributes)
        {
            this.name = name;
            this.buffer.SetEncoding("UTF-8");
            this.buffer.AssignString(value);
            this.attributes = attributes;
        }

        public SoapParameter(string name, byte[] data, int length)
        {
            this.name = name;
            this.buffer.SetEncoding("UTF-8");
            this.buffer.AssignPrefix(data, length);
        }

        public string GetName()
        {
            return this.name;
        }

        public string GetText()
        {
            return this.buffer.GetEncodedString();
        }

        public byte[] GetChunk(int offset, int count)
        {
            // GetRange receives an end position, offset + count, rather than a length.
            return this.buffer.GetRange(offset, offset + count);
        }

        public int GetLength()
        {
            return this.buffer.GetLength();
        }

        public string GetNamespaceUri()
        {
            return this.attributes;
        }
        
        public void SetName(string value)
        {
            this.name = value;
        }

        public void AppendText(string value)
        {
            this.buffer.AssignString(value);
        }

        public void AppendBytes(byte[] value)
        {
            this.buffer.AssignAll(value);
        }

        public void SetNamespaceUri(string value)
        {
            this.attributes = value;
        }

        public override object Clone()
        {
            // MemberwiseClone would share the buffer reference, so the copy gets a new ByteBuffer4
            // made from this buffer's bytes, with UTF-8 set again.
            SoapParameter copy = (SoapParameter)this.MemberwiseClone();
            copy.buffer = new ByteBuffer4(this.buffer.ToArray()).SetEncoding("UTF-8");
            return copy;
        }
    }
}
