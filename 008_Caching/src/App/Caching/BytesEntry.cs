/*
 * Defines element kinds that each set a numeric tag in cdq in their constructors and, in Write,
 * hand their payload and that tag to the writer. Most pass the bytes in b to c.b, while
 * AlternateBytesEntry uses c.Y. StringEntry keeps its value in Text and converts it through
 * TextCodec on both write and read.
 */
namespace App.Caching
{

    // ---------------------------------------------------------
    internal class BytesEntry : Element
	{
		public BytesEntry()
		{
			cdq = 2;
		}

		public override void Write(Writer c)
		{
			c.b(b,cdq);
		}
	} // End of class

    // ---------------------------------------------------------
    internal sealed class StringEntry : Element
    {
        internal string Text="";

        public StringEntry()
        {
            cdq = 23;

            M(false);
        }

        public override void Write(Writer c)
        {
            c.b(TextCodec.ES(Text),cdq);
        }

        protected internal override void Read()
        {
            Text = TextCodec.Eb(b);
            // After decoding, the tag is replaced by f, so a later Write sends f rather than the
            // constructor's 23.
            cdq = f;
        }
    } // End of class

    // ---------------------------------------------------------
    internal class ByteArrayEntry : Element
    {
        public ByteArrayEntry()
        {
            cdq = 4;
        }

        public ByteArrayEntry(byte[] c)
        {
            cdq = 4;
            // Arrays are reference types, so later changes to the caller's array show up when
            // Write runs.
            b = c;
        }

        public override void Write(Writer c)
        {
            c.b(b, cdq);
        }
    } // End of class

    // ---------------------------------------------------------
    internal sealed class FixedBytesEntry : ByteArrayEntry
    {
        public FixedBytesEntry()
        {
            // The base constructor sets 4 first; this overrides it to 22, and Write is inherited
            // unchanged.
            cdq = 22;
        }
    } // End of class

    // ---------------------------------------------------------
    internal sealed class RawBytesEntry : Element
	{
		public RawBytesEntry()
        {
            cdq = 12;
        }

		public override void Write(Writer c)
		{
			c.b(b,cdq);
		}
	} // End of class

    //---------------------------------------------------------
    internal class AlternateBytesEntry : Element
    {
        public AlternateBytesEntry()
        {
            cdq = 3;
        }

        public AlternateBytesEntry(byte[] c)
        {
            cdq = 3;
            b = c;
        }

        public override void Write(Writer c)
        {
            // Unlike the other entries, the payload goes to c.Y rather than c.b.
            c.Y(b, cdq);
        }
    } // End of class
}
