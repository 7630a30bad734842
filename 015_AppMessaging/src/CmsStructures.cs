/*
 * Encodes and decodes nested ASN.1 structures: attributes, names, algorithm identifiers and their
 * parameters, signer information, encapsulated content and certificates. Each structure is a type
 * whose fields are its child elements. Encoding writes the children into a fresh Asn1Writer, puts
 * them under the element's tag (48 for SEQUENCE, 49 for SET, 160 and up for context tags) and
 * appends the result to the caller's writer, so the byte nesting follows the object nesting.
 * Decoding can be resumed: most DecodeContents methods decode their fields in order, return the
 * offset reached as soon as one field reports IsDecoded false, and call FinishDecode only after
 * every field is complete. Optional fields are detected by peeking the next tag byte, and object
 * identifiers choose which concrete type decodes the bytes that follow. Content can go to an
 * IDecryptSink instead of being kept in memory.
 */
using System;
namespace App.Messaging
{
    /// <summary>
    /// A SEQUENCE (tag 48) of a type element followed by a value of any kind;
    /// RelativeDistinguishedName requires its children to be of this type.
    /// </summary>
    internal sealed class AttributeTypeAndValue : AlgorithmParams
    {
        internal PasswordBasedParams AttributeType = new PasswordBasedParams();

        internal AlgorithmParams AttributeValue = new AlgorithmParams();

        public AttributeTypeAndValue()
        {
            this.Tag = 48;
            // The value slot is a generic AlgorithmParams with SetCheckTag(false), so it can take
            // whatever element follows the type.
            this.AttributeValue.SetCheckTag(false);
        }

        /// <summary>
        /// Both fields are written to a scratch writer, which is marked as a sequence and then
        /// appended as one block, so output receives nothing unless both encodes finish.
        /// </summary>
        public override void Encode(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            this.AttributeType.Encode(writer);
            this.AttributeValue.Encode(writer);
            writer.MarkSequence();
            output.Append(writer.GetBytes());
        }

        /// <summary>
        /// Decodes the type and then the value. If either stops short, it returns the offset
        /// reached and leaves IsDecoded false so that a later call with more data can continue.
        /// CompleteDecode runs on the value only after the value is fully decoded, and it runs
        /// before FinishDecode closes this sequence.
        /// </summary>
        protected internal override int DecodeContents(byte[] data, int offset)
        {
            offset = this.AttributeType.Decode(data, offset);
            if (!this.AttributeType.IsDecoded)
            {
                return offset;
            }
            offset = this.AttributeValue.Decode(data, offset);
            if (!this.AttributeValue.IsDecoded)
            {
                return offset;
            }
            this.AttributeValue.CompleteDecode();
            offset = this.FinishDecode(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// A SET (tag 49) whose children are generic AlgorithmParams values; Attribute2 uses it for its
    /// values.
    /// </summary>
    internal sealed class AttributeValueSet : ConstructedElement
    {
        internal static byte[] CachedBytes;

        public AttributeValueSet()
        {
            this.Tag = 49;
        }

        /// <summary>
        /// Each child is type-checked before the cast, and a child of another type stops encoding
        /// with error 222. Because the children are gathered in a scratch writer, nothing reaches
        /// output in that case. Children are written in list order.
        /// </summary>
        public override void Write(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            for (int i = 0; i < this.Children.Size(); i++)
            {
                if (!(this.Children.Get(i) is AlgorithmParams))
                {
                    throw new CodedException(222, "Type validation error in SetOfAttributeValues.");
                }
                ((AlgorithmParams)this.Children.Get(i)).Encode(writer);
            }
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }

        /// <summary>
        /// Supplies a generic AlgorithmParams for each child, which is the type Write accepts.
        /// </summary>
        protected internal override AlgorithmParams CreateChild()
        {
            return new AlgorithmParams();
        }
    }
    /// <summary>
    /// An attribute: a SEQUENCE of a type element followed by a SET of values. AttributeSet
    /// requires its children to be of this type.
    /// </summary>
    internal class Attribute2 : AlgorithmParams
    {
        internal PasswordBasedParams AttributeType = new PasswordBasedParams();

        internal AttributeValueSet Values = new AttributeValueSet();

        public Attribute2()
        {
            this.Tag = 48;
        }

        public override void Encode(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            this.AttributeType.Encode(writer);
            this.Values.Write(writer);
            writer.MarkSequence();
            output.Append(writer.GetBytes());
        }

        /// <summary>
        /// The values set is tried only after the type is complete, and FinishDecode runs only
        /// after both are complete.
        /// </summary>
        protected internal override int DecodeContents(byte[] data, int offset)
        {
            offset = this.AttributeType.Decode(data, offset);
            if (!this.AttributeType.IsDecoded)
            {
                return offset;
            }
            offset = this.Values.Decode(data, offset);
            if (!this.Values.IsDecoded)
            {
                return offset;
            }
            offset = this.FinishDecode(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// A SET (tag 49) of Attribute2 elements; writing any other child type throws error 222.
    /// </summary>
    internal sealed class AttributeSet : ConstructedElement
    {
        public AttributeSet()
        {
            this.Tag = 49;
        }

        public override void Write(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            for (int i = 0; i < this.Children.Size(); i++)
            {
                if (!(this.Children.Get(i) is Attribute2))
                {
                    throw new CodedException(222, "Type validation error in SetOfAttributeValues.");
                }
                ((Attribute2)this.Children.Get(i)).Encode(writer);
            }
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }

        /// <summary>
        /// Before the base class parses the children, the ContentLength bytes starting at offset
        /// are copied into RawContent. The set's exact content bytes therefore stay available
        /// alongside the parsed attributes.
        /// </summary>
        protected internal override int DecodeBody(byte[] data, int offset)
        {
            this.RawContent = StringUtil2.CopyRange(data, offset, this.ContentLength);
            return base.DecodeBody(data, offset);
        }

        protected internal override AlgorithmParams CreateChild()
        {
            return new Attribute2();
        }
    }
    /// <summary>
    /// One name component: a SET (tag 49) of AttributeTypeAndValue, with any other child type
    /// rejected with error 222 when written.
    /// </summary>
    internal sealed class RelativeDistinguishedName : ConstructedElement
    {
        public RelativeDistinguishedName()
        {
            this.Tag = 49;
        }

        public override void Write(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            for (int i = 0; i < this.Children.Size(); i++)
            {
                if (!(this.Children.Get(i) is AttributeTypeAndValue))
                {
                    throw new CodedException(222, "Type validation error in RDNSequence.");
                }
                ((AttributeTypeAndValue)this.Children.Get(i)).Encode(writer);
            }
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }

        protected internal override AlgorithmParams CreateChild()
        {
            return new AttributeTypeAndValue();
        }
    }
    /// <summary>
    /// A name: a SEQUENCE (tag 48) of RelativeDistinguishedName sets, each written through its own
    /// Write method.
    /// </summary>
    internal sealed class RdnSequence : ConstructedElement
    {
        public RdnSequence()
        {
            this.Tag = 48;
        }

        public override void Write(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            for (int i = 0; i < this.Children.Size(); i++)
            {
                if (!(this.Children.Get(i) is RelativeDistinguishedName))
                {
                    throw new CodedException(222, "Type validation error in RDNSequence.");
                }
                ((RelativeDistinguishedName)this.Children.Get(i)).Write(writer);
            }
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }

        protected internal override AlgorithmParams CreateChild()
        {
            return new RelativeDistinguishedName();
        }
    }
    /// <summary>
    /// Holds a name both as a parsed RdnSequence and as the exact bytes it was decoded from.
    /// </summary>
    internal sealed class NameWithRawBytes : AlgorithmParams
    {
        internal byte[] RawBytes;

        internal RdnSequence Names = new RdnSequence();

        /// <summary>
        /// When RawBytes is set, it is emitted unchanged and Names is ignored, so a decoded name
        /// re-encodes byte for byte. RawBytes must be cleared for edits to Names to be written.
        /// </summary>
        public override void Encode(Asn1Writer output)
        {
            if (this.RawBytes != null)
            {
                output.AppendRaw(this.RawBytes);
                return;
            }
            this.Names.Write(output);
        }

        /// <summary>
        /// RawBytes covers the range from the starting offset to the point where Names stopped. For
        /// example, a name that starts at offset 10 and ends at offset 35 gives RawBytes of 25
        /// bytes. IsDecoded copies the state of Names, so a short buffer leaves it false.
        /// </summary>
        public override int Decode(byte[] data, int offset)
        {
            // An element that is already decoded consumes nothing and returns the offset
            // unchanged, so a parent can safely run its whole field chain again.
            if (this.IsDecoded)
            {
                return offset;
            }
            int start = offset;
            offset = this.Names.Decode(data, offset);
            this.RawBytes = StringUtil2.CopyRange(data, start, offset - start);
            this.IsDecoded = this.Names.IsDecoded;
            return offset;
        }
    }
    /// <summary>
    /// A primitive element that keeps its content bytes so they can be written back unchanged.
    /// </summary>
    internal sealed class RawOctetValue : Asn1Primitive
    {
        internal byte[] Bytes;

        /// <summary>
        /// When bytes are stored, they are written under this element's own Tag; otherwise the base
        /// encoding is used.
        /// </summary>
        public override void Encode(Asn1Writer output)
        {
            if (this.Bytes != null)
            {
                output.WriteTagged(this.Bytes, this.Tag);
                return;
            }
            base.Encode(output);
        }

        protected internal override int DecodeContents(byte[] data, int offset)
        {
            // Content of zero length leaves Bytes null, so Encode then falls back to the base
            // encoding.
            if (this.ContentLength > 0)
            {
                this.Bytes = StringUtil2.CopyRange(data, offset, this.ContentLength);
            }
            return base.DecodeContents(data, offset);
        }
    }
    /// <summary>
    /// A SEQUENCE of a name and a raw primitive value; SignerInfo decodes it when its version is 0.
    /// </summary>
    internal sealed class IssuerAndValue : AlgorithmParams
    {
        internal NameWithRawBytes Name = new NameWithRawBytes();

        internal RawOctetValue RawValue = new RawOctetValue();

        public IssuerAndValue()
        {
            this.Tag = 48;
        }

        public override void Encode(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            this.Name.Encode(writer);
            this.RawValue.Encode(writer);
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }

        protected internal override int DecodeContents(byte[] data, int offset)
        {
            offset = this.Name.Decode(data, offset);
            if (!this.Name.IsDecoded)
            {
                return offset;
            }
            offset = this.RawValue.Decode(data, offset);
            if (!this.RawValue.IsDecoded)
            {
                return offset;
            }
            offset = this.FinishDecode(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// A SEQUENCE of an integer key code and an octet-string IV. A key size in bits is stored as a
    /// code through SetKeySize and turned back into bits through GetKeySize.
    /// </summary>
    internal sealed class Rc2Parameters : AlgorithmParams
    {
        public const int KeySizeErrorCode = 223;
        internal Asn1Integer KeyCode = new Asn1Integer();

        internal OctetStringElement Iv = new OctetStringElement();

        public Rc2Parameters()
        {
            this.Tag = 48;
        }

        /// <summary>
        /// Maps the size in bits to the stored code: 40 becomes 160, 64 becomes 120 and 128 becomes
        /// 58. Any other size, such as 56, throws error 223 and leaves KeyCode unchanged.
        /// </summary>
        public void SetKeySize(int keySize)
        {
            switch (keySize)
            {
                case 40:
                    this.KeyCode.Value = 160;
                    return;
                case 64:
                    this.KeyCode.Value = 120;
                    return;
                case 128:
                    this.KeyCode.Value = 58;
                    return;
                default:
                    throw new CodedException(KeySizeErrorCode, "Unsupported key size for RC2.");
            }
        }

        /// <summary>
        /// Reverses SetKeySize: code 120 gives 64, code 58 gives 128 and code 160 gives 40. Any
        /// other decoded code throws error 223.
        /// </summary>
        public int GetKeySize()
        {
            int keyCode = this.KeyCode.Value;
            switch (keyCode)
            {
                case 120:
                    return 64;
                case 58:
                    return 128;
            }
            if (keyCode == 160)
            {
                return 40;
            }
            throw new CodedException(KeySizeErrorCode, "Unsupported key size for RC2.");
        }

        public override void Encode(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            this.KeyCode.Encode(writer);
            this.Iv.Write(writer);
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }

        protected internal override int DecodeContents(byte[] data, int offset)
        {
            offset = this.KeyCode.Decode(data, offset);
            if (!this.KeyCode.IsDecoded)
            {
                return offset;
            }
            offset = this.Iv.Decode(data, offset);
            if (!this.Iv.IsDecoded)
            {
                return offset;
            }
            offset = this.FinishDecode(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// Parameters made of three optional context-tagged fields, [0] to [2] (tags 160 to 162): a
    /// hash identifier, a mask generation algorithm and a third identifier. A field that is absent
    /// keeps the default object created here.
    /// </summary>
    internal sealed class DigestAndSignatureParams : ObjectIdentifierElement
    {
        internal AlgorithmIdentifier HashAlgorithm = new AlgorithmIdentifier();

        internal MaskGenAlgorithm MaskGen = new MaskGenAlgorithm();

        internal AlgorithmIdentifier TrailerField = new AlgorithmIdentifier();

        public DigestAndSignatureParams()
        {
            this.Tag = 48;
            // 1.3.14.3.2.26 is the default hash OID; Write leaves out the [0] field while the hash
            // still holds it.
            this.HashAlgorithm.AlgorithmOid.Value = "1.3.14.3.2.26";
        }

        protected internal override void Read()
        {
        }

        /// <summary>
        /// Each optional field is recognised by peeking its context tag. The whole tagged element
        /// is decoded as a generic wrapper, and a fresh object is then decoded from the wrapper's
        /// RawContent. Fields are read only in tag order, because each tag is checked once at the
        /// current offset. IsDecoded is set directly, without FinishDecode, even when no field was
        /// present.
        /// </summary>
        protected internal override int DecodeContents(byte[] data, int offset)
        {
            if (this.PeekByte(data, offset) == 160)
            {
                AlgorithmParams element = new AlgorithmParams();
                element.SetTag(160);
                offset = element.Decode(data, offset);
                this.HashAlgorithm = new AlgorithmIdentifier();
                this.HashAlgorithm.DecodeFrom(element.RawContent);
            }
            if (this.PeekByte(data, offset) == 161)
            {
                AlgorithmParams element2 = new AlgorithmParams();
                element2.SetTag(161);
                offset = element2.Decode(data, offset);
                this.MaskGen = new MaskGenAlgorithm();
                this.MaskGen.DecodeFrom(element2.RawContent);
            }
            if (this.PeekByte(data, offset) == 162)
            {
                AlgorithmParams element3 = new AlgorithmParams();
                element3.SetTag(162);
                offset = element3.Decode(data, offset);
                this.TrailerField = new AlgorithmIdentifier();
                this.TrailerField.DecodeFrom(element3.RawContent);
            }
            this.IsDecoded = true;
            return offset;
        }

        /// <summary>
        /// Leaves out [0] when the hash OID equals the default and [1] when the mask generation
        /// hash does, but always writes [2]. Each field that is written gets its own writer and is
        /// wrapped with its context tag before being added to the sequence.
        /// </summary>
        public override void Write(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            if (!this.HashAlgorithm.AlgorithmOid.Value.Equals("1.3.14.3.2.26"))
            {
                Asn1Writer writer2 = new Asn1Writer();
                this.HashAlgorithm.Encode(writer2);
                writer2.WrapWithTag(160);
                writer.Append(writer2.GetBytes());
            }
            if (!this.MaskGen.HashAlgorithm.AlgorithmOid.Value.Equals("1.3.14.3.2.26"))
            {
                Asn1Writer writer3 = new Asn1Writer();
                this.MaskGen.Encode(writer3);
                writer3.WrapWithTag(161);
                writer.Append(writer3.GetBytes());
            }
            Asn1Writer writer4 = new Asn1Writer();
            this.TrailerField.Encode(writer4);
            writer4.WrapWithTag(162);
            writer.Append(writer4.GetBytes());
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }
    }
    /// <summary>
    /// A SEQUENCE of an object identifier and optional parameters; decoding picks the concrete
    /// parameter type from the OID.
    /// </summary>
    internal class AlgorithmIdentifier : AlgorithmParams
    {
        /// <summary>
        /// Set once it has been decided whether parameters are present, so a resumed decode does
        /// not decide again.
        /// </summary>
        private bool parametersChecked;

        internal ObjectIdentifierElement AlgorithmOid = new ObjectIdentifierElement();

        /// <summary>
        /// Starts as a generic element marked present. CheckTrailingBytes may mark it absent, and
        /// DecodeContents may replace it with a type chosen by the OID.
        /// </summary>
        public AlgorithmParams Parameters = new AlgorithmParams();

        public AlgorithmIdentifier()
        {
            this.Tag = 48;
            this.Parameters.SetCheckTag(false);
            this.Parameters.SetPresent(true);
        }

        /// <summary>
        /// Parameters are written only while they are marked present, so an identifier decoded
        /// without parameters is also encoded without them.
        /// </summary>
        public override void Encode(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            this.AlgorithmOid.Write(writer);
            if (this.Parameters.IsPresent())
            {
                this.Parameters.Encode(writer);
            }
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }

        /// <summary>
        /// After the OID, an identifier of indefinite length needs at least two more bytes to test
        /// for the end-of-contents marker; otherwise it returns and waits for more data.
        /// </summary>
        protected internal override int DecodeContents(byte[] data, int offset)
        {
            offset = this.AlgorithmOid.Decode(data, offset);
            if (!this.AlgorithmOid.IsDecoded || this.IsIndefinite && offset + 1 >= data.Length)
            {
                return offset;
            }
            // The presence check runs once per instance; the flag keeps the decision across
            // resumed calls.
            if (!this.parametersChecked)
            {
                this.CheckTrailingBytes(this.AlgorithmOid.HeaderLength + this.AlgorithmOid.ContentLength, data, offset);
            }
            // Four OIDs put a dedicated parameter type in place before decoding; any other OID
            // keeps the generic element. CompleteDecode follows only a complete decode of the
            // parameters.
            if (this.Parameters.IsPresent())
            {
                if (this.AlgorithmOid.Value.Equals("1.2.840.113549.1.1.10"))
                {
                    this.Parameters = new RsaSsaPssParameters();
                }
                else if (this.AlgorithmOid.Value.Equals("1.2.840.10045.2.1"))
                {
                    this.Parameters = new ObjectIdentifierElement();
                }
                else if (this.AlgorithmOid.Value.Equals("1.2.840.113549.1.1.7"))
                {
                    this.Parameters = new DigestAndSignatureParams();
                }
                else if (this.AlgorithmOid.Value.Equals("1.2.840.113549.1.1.9"))
                {
                    this.Parameters = new OctetStringElement();
                }
                offset = this.Parameters.Decode(data, offset);
                if (!this.Parameters.IsDecoded)
                {
                    return offset;
                }
                this.Parameters.CompleteDecode();
            }
            offset = this.FinishDecode(data, offset);
            return offset;
        }

        /// <summary>
        /// Decides whether parameters follow the OID. With indefinite length, two zero bytes
        /// (end-of-contents) at offset mean there are none. With definite length, consumed is the
        /// size of the OID element, and if it already covers ContentLength nothing is left. For
        /// example, a 2-byte header plus 9 bytes of content gives 11: with ContentLength 11 the
        /// parameters are absent, and with 13 a two-byte element remains and they stay present.
        /// </summary>
        protected internal void CheckTrailingBytes(int consumed, byte[] data, int offset)
        {
            if (this.IsIndefinite)
            {
                if (this.PeekByte(data, offset) == 0 && this.PeekByte(data, offset + 1) == 0)
                {
                    this.Parameters.SetPresent(false);
                }
            }
            else if (consumed >= this.ContentLength)
            {
                this.Parameters.SetPresent(false);
            }
            this.parametersChecked = true;
        }
    }
    internal sealed class SignerDigestAlgorithm : AlgorithmIdentifier
    {
    }
    internal sealed class EmptyAlgorithmIdentifier : AlgorithmIdentifier
    {
    }
    internal sealed class SignerSignatureAlgorithm : OctetStringElement
    {
    }
    internal sealed class VersionNumber : Asn1Integer
    {
    }
    /// <summary>
    /// An octet string carried under context tag [0] (160); SignerInfo decodes it when its version
    /// is 2.
    /// </summary>
    internal sealed class SubjectKeyIdentifierField : OctetStringElement
    {
        public SubjectKeyIdentifierField()
        {
            this.Tag = 160;
        }
    }
    /// <summary>
    /// Signer information: a version, then a signer identifier chosen by that version, then the
    /// digest and signature fields.
    /// </summary>
    internal sealed class SignerInfo : AlgorithmParams
    {
        internal VersionNumber Version = new VersionNumber();

        internal IssuerAndValue Issuer = new IssuerAndValue();

        internal SubjectKeyIdentifierField SubjectKeyId = new SubjectKeyIdentifierField();

        internal SignerDigestAlgorithm DigestAlgorithm = new SignerDigestAlgorithm();

        internal SignerSignatureAlgorithm SignatureAlgorithm = new SignerSignatureAlgorithm();

        public SignerInfo()
        {
            this.Tag = 48;
        }

        /// <summary>
        /// Encode always writes the Issuer form and never SubjectKeyId, whatever Version holds.
        /// </summary>
        public override void Encode(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            this.Version.Encode(writer);
            this.Issuer.Encode(writer);
            this.DigestAlgorithm.Encode(writer);
            this.SignatureAlgorithm.Write(writer);
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }

        /// <summary>
        /// Version 0 reads an IssuerAndValue and version 2 reads a SubjectKeyIdentifierField. Any
        /// other version reads neither and goes straight to the digest algorithm. Each step returns
        /// early with the offset reached if its field is incomplete.
        /// </summary>
        protected internal override int DecodeContents(byte[] data, int offset)
        {
            offset = this.Version.Decode(data, offset);
            if (!this.Version.IsDecoded)
            {
                return offset;
            }
            if (this.Version.Value == 0)
            {
                offset = this.Issuer.Decode(data, offset);
                if (!this.Issuer.IsDecoded)
                {
                    return offset;
                }
            }
            else if (this.Version.Value == 2)
            {
                offset = this.SubjectKeyId.Decode(data, offset);
                if (!this.SubjectKeyId.IsDecoded)
                {
                    return offset;
                }
            }
            offset = this.DigestAlgorithm.Decode(data, offset);
            if (!this.DigestAlgorithm.IsDecoded)
            {
                return offset;
            }
            offset = this.SignatureAlgorithm.Decode(data, offset);
            if (!this.SignatureAlgorithm.IsDecoded)
            {
                return offset;
            }
            offset = this.FinishDecode(data, offset);
            return offset;
        }
    }
    internal sealed class ContentTypeIdentifier : ObjectIdentifierElement
    {
    }
    /// <summary>
    /// A SET (tag 49) of SignerInfo elements, each written with its Encode method; any other child
    /// type throws error 222.
    /// </summary>
    internal sealed class SignerInfoSet : ConstructedElement
    {
        public SignerInfoSet()
        {
            this.Tag = 49;
        }

        public override void Write(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            for (int i = 0; i < this.Children.Size(); i++)
            {
                if (!(this.Children.Get(i) is SignerInfo))
                {
                    throw new CodedException(222, "Type validation error in RDNSequence.");
                }
                ((SignerInfo)this.Children.Get(i)).Encode(writer);
            }
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }

        protected internal override AlgorithmParams CreateChild()
        {
            return new SignerInfo();
        }
    }
    /// <summary>
    /// A SEQUENCE of a content type, an algorithm identifier and the content, which is held as a
    /// ConstructedOctetString.
    /// </summary>
    internal sealed class ContentInfo : AlgorithmParams
    {
        internal ConstructedOctetString Content;

        internal ContentTypeIdentifier ContentType = new ContentTypeIdentifier();

        internal EmptyAlgorithmIdentifier Algorithm = new EmptyAlgorithmIdentifier();

        public ContentInfo()
        {
            this.Tag = 48;
            this.Content = new ConstructedOctetString();
            // With no sink, the content is tagged 128 (context [0], primitive form) and its bytes
            // collect in RawContent.
            this.Content.SetTag(128);
        }

        public ContentInfo(IDecryptSink sink)
        {
            this.Tag = 48;
            this.Content = new ConstructedOctetString(sink);
            // With a sink, the content is tagged 160 (context [0], constructed form) and decoded
            // bytes are handed to the sink.
            this.Content.SetTag(160);
        }

        public override void Encode(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            this.ContentType.Write(writer);
            this.Algorithm.Encode(writer);
            this.Content.Write(writer);
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }

        /// <summary>
        /// Decodes the content type, then the algorithm, then the content. The content is tried
        /// only after both identifiers are complete.
        /// </summary>
        protected internal override int DecodeContents(byte[] data, int offset)
        {
            offset = this.ContentType.Decode(data, offset);
            if (!this.ContentType.IsDecoded)
            {
                return offset;
            }
            offset = this.Algorithm.Decode(data, offset);
            if (!this.Algorithm.IsDecoded)
            {
                return offset;
            }
            offset = this.Content.Decode(data, offset);
            if (!this.Content.IsDecoded)
            {
                return offset;
            }
            offset = this.FinishDecode(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// A SEQUENCE of a version, the signer infos and a ContentInfo. The sink constructor passes the
    /// sink down so that the content is streamed to it.
    /// </summary>
    internal sealed class SignedData : AlgorithmParams
    {
        internal ContentInfo Content;

        internal VersionNumber Version = new VersionNumber();

        internal SignerInfoSet SignerInfos = new SignerInfoSet();

        public SignedData()
        {
            this.Tag = 48;
            this.Content = new ContentInfo();
        }

        public SignedData(IDecryptSink sink)
        {
            this.Tag = 48;
            this.Content = new ContentInfo(sink);
        }

        /// <summary>
        /// Fields are written in the same order DecodeContents reads them: version, signer infos,
        /// content.
        /// </summary>
        public override void Encode(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            this.Version.Encode(writer);
            this.SignerInfos.Write(writer);
            this.Content.Encode(writer);
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }

        protected internal override int DecodeContents(byte[] data, int offset)
        {
            offset = this.Version.Decode(data, offset);
            if (!this.Version.IsDecoded)
            {
                return offset;
            }
            offset = this.SignerInfos.Decode(data, offset);
            if (!this.SignerInfos.IsDecoded)
            {
                return offset;
            }
            offset = this.Content.Decode(data, offset);
            if (!this.Content.IsDecoded)
            {
                return offset;
            }
            offset = this.FinishDecode(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// An explicitly tagged wrapper around one inner element; the default tag is context [0] (160).
    /// </summary>
    internal sealed class TaggedValue : AlgorithmParams
    {
        internal AlgorithmParams Inner;

        public TaggedValue()
        {
            this.Tag = 160;
        }

        public TaggedValue(int tag)
        {
            this.Tag = tag;
        }

        public override void Encode(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            this.Inner.Encode(writer);
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }

        /// <summary>
        /// base.Decode handles this element itself. Because this class's DecodeContents returns the
        /// offset unchanged, the contents are left for Inner. If no Inner is set beforehand, a
        /// generic AlgorithmParams is created. The method returns early while Inner is incomplete.
        /// </summary>
        public override int Decode(byte[] data, int offset)
        {
            if (this.IsDecoded)
            {
                return offset;
            }
            offset = base.Decode(data, offset);
            if (this.Inner == null)
            {
                this.Inner = new AlgorithmParams();
            }
            offset = this.Inner.Decode(data, offset);
            if (!this.Inner.IsDecoded)
            {
                return offset;
            }
            offset = this.FinishDecode(data, offset);
            return offset;
        }

        /// <summary>
        /// Works like Decode, but Inner is taken from the argument only if none is set yet, so on a
        /// repeated call the first inner object stays. EncapsulatedContent uses this to choose the
        /// inner type from the content type.
        /// </summary>
        public int DecodeWith(byte[] data, int offset, AlgorithmParams inner)
        {
            offset = base.Decode(data, offset);
            if (this.Inner == null)
            {
                this.Inner = inner;
            }
            offset = this.Inner.Decode(data, offset);
            if (!this.Inner.IsDecoded)
            {
                return offset;
            }
            offset = this.FinishDecode(data, offset);
            return offset;
        }

        /// <summary>
        /// Consumes nothing, so the contents are parsed by Inner and not by the base decoder.
        /// </summary>
        protected internal override int DecodeContents(byte[] data, int offset)
        {
            return offset;
        }
    }
    /// <summary>
    /// An octet string that may arrive in one piece or as a series of chunks. Each piece is
    /// appended to RawContent, or passed to Sink when one is set.
    /// </summary>
    internal sealed class ConstructedOctetString : OctetStringElement
    {
        internal IDecryptSink Sink;

        /// <summary>
        /// Counts the bytes already passed to Sink for primitive content of definite length that
        /// spans several Decode calls.
        /// </summary>
        internal int ConsumedLength;

        public ConstructedOctetString()
        {
            this.Tag = 4;
        }

        public ConstructedOctetString(IDecryptSink sink)
        {
            this.Tag = 4;
            this.Sink = sink;
            this.ConsumedLength = 0;
        }

        /// <summary>
        /// Empty content is written under the constructed form of the tag (Tag | 32, which is 36
        /// for tag 4) with a false BOOLEAN inside; otherwise the base writer emits the content.
        /// </summary>
        public override void Write(Asn1Writer output)
        {
            if (this.RawContent.Length == 0)
            {
                Asn1Writer writer = new Asn1Writer();
                writer.WriteBoolean(false);
                writer.WrapWithTag(this.Tag | 32);
                output.Append(writer.GetBytes());
                return;
            }
            base.Write(output);
        }

        /// <summary>
        /// Handles three cases. With indefinite length, it reads chunks until ReadHeader reports
        /// the end. With definite length and all the content present in data, it reads either
        /// chunks (constructed form) or one block. With primitive content of definite length and a
        /// sink, it streams whatever part is present. In any other case it returns the offset and
        /// waits for more data.
        /// </summary>
        protected internal override int DecodeContents(byte[] data, int offset)
        {
            if (this.IsIndefinite)
            {
                // Each pass reads one chunk header at offset. The same header fields are reused
                // for every chunk, so IsIndefinite is set back to true after each read.
                while (!this.IsDecoded)
                {
                    this.HeaderRead = false;
                    int contentStart = this.ReadHeader(data, offset);
                    this.IsIndefinite = true;
                    if (this.IsDecoded)
                    {
                        break;
                    }
                    // If the header is incomplete, HeaderRead is restored and the offset before
                    // the header is returned, so the header is read again on the next call.
                    if (!this.HeaderRead)
                    {
                        this.HeaderRead = true;
                        return offset;
                    }
                    if (this.IsDecoded)
                    {
                        break;
                    }
                    // A chunk is taken only when its bytes are already in data. Its content goes
                    // to Sink, or is appended to RawContent by copying into a new array one chunk
                    // longer. For example, 5 bytes already held plus a 3-byte chunk give an 8-byte
                    // RawContent.
                    if (this.ActualTag > 0 && contentStart + this.ContentLength < data.Length)
                    {
                        if (this.Sink != null)
                        {
                            this.Sink.Write(data, contentStart, this.ContentLength);
                        }
                        else
                        {
                            byte[] previous = StringUtil2.CloneBytes(this.RawContent);
                            this.RawContent = new byte[previous.Length + this.ContentLength];
                            ArrayUtil.Copy(previous, 0, this.RawContent, 0, previous.Length);
                            ArrayUtil.Copy(data, contentStart, this.RawContent, previous.Length, this.ContentLength);
                        }
                        offset = contentStart + this.ContentLength;
                    }
                    else
                    {
                        return offset;
                    }
                }
            }
            else if (this.HeaderRead && offset + this.ContentLength <= data.Length)
            {
                // In the constructed form of definite length, chunks are read up to end, the end
                // of this element's content. The loop stops on a chunk whose header runs past end,
                // on an incomplete header, or on a chunk that goes beyond data.
                if ((this.ActualTag & 32) == 32)
                {
                    int end = offset + this.ContentLength;
                    while (!this.IsDecoded && offset < end)
                    {
                        this.HeaderRead = false;
                        int chunkStart = this.ReadHeader(data, offset);
                        if (this.IsDecoded || chunkStart > end)
                        {
                            break;
                        }
                        if (!this.HeaderRead)
                        {
                            this.HeaderRead = true;
                            break;
                        }
                        if (this.ActualTag <= 0 || chunkStart + this.ContentLength > data.Length)
                        {
                            break;
                        }
                        if (this.Sink != null)
                        {
                            this.Sink.Write(data, chunkStart, this.ContentLength);
                        }
                        else
                        {
                            byte[] previous2 = StringUtil2.CloneBytes(this.RawContent);
                            this.RawContent = new byte[previous2.Length + this.ContentLength];
                            ArrayUtil.Copy(previous2, 0, this.RawContent, 0, previous2.Length);
                            ArrayUtil.Copy(data, chunkStart, this.RawContent, previous2.Length, this.ContentLength);
                        }
                        offset = chunkStart + this.ContentLength;
                    }
                    // The element is marked decoded and end is returned directly, without
                    // FinishDecode, even if the loop stopped before reaching end.
                    this.IsDecoded = true;
                    return end;
                }
                // In the primitive form of definite length with all content present, the content
                // goes as one block to Sink or is copied into RawContent.
                if (this.Sink != null)
                {
                    this.Sink.Write(data, offset, this.ContentLength);
                }
                else
                {
                    this.RawContent = StringUtil2.CopyRange(data, offset, this.ContentLength);
                }
                offset += this.ContentLength;
            }
            else if (this.HeaderRead && this.Sink != null)
            {
                // Covers primitive content of definite length that is only partly present, with a
                // sink. As much as is present is passed on and added to ConsumedLength. For
                // example, with ContentLength 100 and 60 bytes present, it writes 60 and returns;
                // the next call, with 50 bytes present, writes min(40, 50) = 40 and finishes.
                int count = System.Math.Min(this.ContentLength - this.ConsumedLength, data.Length - offset);
                this.Sink.Write(data, offset, count);
                offset += count;
                this.ConsumedLength += count;
                if (this.ConsumedLength < this.ContentLength)
                {
                    return offset;
                }
            }
            else
            {
                // Covers the cases where the header is not read yet, or the content is incomplete
                // and there is no sink; nothing is consumed.
                return offset;
            }
            offset = this.FinishDecode(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// A SEQUENCE of a content type OID and an optional explicit [0] content, whose inner type is
    /// chosen by that OID.
    /// </summary>
    internal sealed class EncapsulatedContent : AlgorithmParams
    {
        public const int ContentErrorCode = 224;

        private IDecryptSink sink;

        internal ContentTypeIdentifier ContentType = new ContentTypeIdentifier();

        /// <summary>
        /// A tag 160 wrapper; DecodeContents decides whether it is present.
        /// </summary>
        internal TaggedValue ExplicitContent = new TaggedValue(160);

        public EncapsulatedContent()
        {
            this.Tag = 48;
        }

        public EncapsulatedContent(IDecryptSink sink)
        {
            this.sink = sink;
            this.Tag = 48;
        }

        /// <summary>
        /// The [0] content is written only while it is marked present.
        /// </summary>
        public override void Encode(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            this.ContentType.Write(writer);
            if (this.ExplicitContent.IsPresent())
            {
                this.ExplicitContent.Encode(writer);
            }
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }

        protected internal override int DecodeContents(byte[] data, int offset)
        {
            offset = this.ContentType.Decode(data, offset);
            if (!this.ContentType.IsDecoded)
            {
                return offset;
            }
            // consumed is the size of the content type element. With definite length, if it fills
            // ContentLength there is no [0] content; for example, ContentLength 11 with an 11-byte
            // OID element means the content is absent.
            int consumed = this.ContentType.HeaderLength + this.ContentType.ContentLength;
            // With indefinite length, at least two bytes are needed to look for the 00 00
            // end-of-contents pair, so the method waits until they arrive.
            if (this.IsIndefinite)
            {
                if (offset + 1 >= data.Length)
                {
                    return offset;
                }
                if (this.PeekByte(data, offset) == 0 && this.PeekByte(data, offset + 1) == 0)
                {
                    this.ExplicitContent.SetPresent(false);
                }
            }
            else if (consumed >= this.ContentLength)
            {
                this.ExplicitContent.SetPresent(false);
            }
            // Each listed content type OID maps to one inner type, which is given the sink when
            // that type takes one. An unlisted OID throws error 224 with the OID in the message.
            if (this.ExplicitContent.IsPresent())
            {
                if (this.ContentType.Value.Equals("1.2.840.113549.1.7.3"))
                {
                    offset = this.ExplicitContent.DecodeWith(data, offset, new SignedData(this.sink));
                }
                else if (this.ContentType.Value.Equals("1.2.840.113549.1.7.2"))
                {
                    offset = this.ExplicitContent.DecodeWith(data, offset, new Asn1SignedContent(this.sink));
                }
                else if (this.ContentType.Value.Equals("1.2.840.113549.1.7.1"))
                {
                    offset = this.ExplicitContent.DecodeWith(data, offset, new ConstructedOctetString(this.sink));
                }
                else if (this.ContentType.Value.Equals("1.2.840.113549.1.9.16.1.9"))
                {
                    offset = this.ExplicitContent.DecodeWith(data, offset, new Asn1CompressedContent(this.sink));
                }
                else if (this.ContentType.Value.Equals("1.2.840.113549.1.7.6"))
                {
                    offset = this.ExplicitContent.DecodeWith(data, offset, new Asn1PlainContent());
                }
                else
                {
                    if (!this.ContentType.Value.Equals("1.3.6.1.5.5.7.12.3"))
                    {
                        throw new CodedException(224, "Unrecognized Content-Type object identifier " + this.ContentType.Value);
                    }
                    offset = this.ExplicitContent.DecodeWith(data, offset, new Asn1AuthenticatedContent());
                }
            }
            // An absent [0] counts as complete, so FinishDecode then runs right after the content
            // type.
            if (this.ExplicitContent.IsPresent() && !this.ExplicitContent.IsDecoded)
            {
                return offset;
            }
            offset = this.FinishDecode(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// A SEQUENCE that holds certificates decoded one after another.
    /// </summary>
    internal sealed class CertificateCollection : AlgorithmParams
    {
        internal ObjectList Items = new ObjectList();

        public CertificateCollection()
        {
            this.Tag = 48;
        }

        /// <summary>
        /// Certificates are decoded until the end of data itself, not until ContentLength, so any
        /// bytes after the collection in data would also be read as certificates.
        /// </summary>
        protected internal override int DecodeContents(byte[] data, int offset)
        {
            while (offset < data.Length)
            {
                Certificate certificate = new Certificate();
                offset = certificate.Decode(data, offset);
                this.Items.Add(certificate);
            }
            offset = this.FinishDecode(data, offset);
            return offset;
        }

        /// <summary>
        /// Items are cast to Certificate without a type check, so each item has to be a
        /// Certificate.
        /// </summary>
        public override void Encode(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            for (int i = 0; i < this.Items.Size(); i++)
            {
                ((Certificate)this.Items.Get(i)).Encode(writer);
            }
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }
    }
    /// <summary>
    /// A SEQUENCE of a modulus and a public exponent, kept as primitive elements; PublicKeyInfo
    /// decodes it from the key bits.
    /// </summary>
    internal sealed class RsaPublicKey : AlgorithmParams
    {
        internal Asn1Primitive Modulus = new Asn1Primitive();

        internal Asn1Primitive PublicExponent = new Asn1Primitive();

        public RsaPublicKey()
        {
            this.Tag = 48;
        }

        public override void Encode(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            this.Modulus.Encode(writer);
            this.PublicExponent.Encode(writer);
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }

        protected internal override int DecodeContents(byte[] data, int offset)
        {
            offset = this.Modulus.Decode(data, offset);
            if (!this.Modulus.IsDecoded)
            {
                return offset;
            }
            offset = this.PublicExponent.Decode(data, offset);
            if (!this.PublicExponent.IsDecoded)
            {
                return offset;
            }
            offset = this.FinishDecode(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// Encode only: writes the fixed EcdsaCng2.OidEcPublicKey OID, the OID held in Text, and Data
    /// as a BIT STRING. Tag is not used by Encode.
    /// </summary>
    internal sealed class TypedStringValue : AlgorithmParams
    {
        internal string Text;

        internal byte[] Data;

        public TypedStringValue()
        {
            this.Tag = 48;
        }

        public override void Encode(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            // The OID of the EC public key is written before the curve OID held in Text, and the
            // key bytes are then written as a BIT STRING (tag 3) after its zero unused-bits octet.
            writer.MarkSequence();
            writer.WriteOid(EcdsaCng2.OidEcPublicKey);
            writer.WriteOid(this.Text);
            Asn1Writer writer2 = new Asn1Writer();
            writer2.MarkSequence();
            writer2.Append(writer.GetBytes());
            writer2.WriteBitStringPadded(this.Data, 3);
            output.Append(writer2.GetBytes());
        }
    }
    /// <summary>
    /// Encode only: writes an indefinite-length SEQUENCE that holds an inner indefinite SEQUENCE
    /// with the OID in Text, followed by Data as a BIT STRING (tag 3). Tag is not used by Encode.
    /// </summary>
    internal sealed class StringWithBytes : AlgorithmParams
    {
        internal string Text;

        internal byte[] Data;

        public StringWithBytes()
        {
            this.Tag = 48;
        }

        public override void Encode(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            writer.BeginIndefiniteSequence();
            writer.BeginIndefiniteSequence();
            writer.WriteOid(this.Text);
            writer.EndSequence();
            writer.WriteBitStringPadded(this.Data, 3);
            writer.EndSequence();
            output.Append(writer.GetBytes());
        }
    }
    /// <summary>
    /// A SEQUENCE of two UtcTimeElement values read in order; TbsCertificate uses it for its
    /// Validity field.
    /// </summary>
    internal sealed class AlgorithmPair : AlgorithmParams
    {
        internal UtcTimeElement First = new UtcTimeElement();

        internal UtcTimeElement Second = new UtcTimeElement();

        public AlgorithmPair()
        {
            this.Tag = 48;
        }

        public override void Encode(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            this.First.Write(writer);
            this.Second.Write(writer);
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }

        protected internal override int DecodeContents(byte[] data, int offset)
        {
            offset = this.First.Decode(data, offset);
            if (!this.First.IsDecoded)
            {
                return offset;
            }
            offset = this.Second.Decode(data, offset);
            if (!this.Second.IsDecoded)
            {
                return offset;
            }
            offset = this.FinishDecode(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// A SEQUENCE of an algorithm identifier and a BIT STRING of key bits, with the key parsed
    /// according to the algorithm OID.
    /// </summary>
    internal sealed class PublicKeyInfo : AlgorithmParams
    {
        public const int KeyFormatErrorCode = 225;

        /// <summary>
        /// Set by DecodeContents from the key bits; Encode writes KeyBits, not this field.
        /// </summary>
        internal AlgorithmParams PublicKey;

        internal AlgorithmIdentifier Algorithm = new AlgorithmIdentifier();

        internal BitStringElement KeyBits = new BitStringElement();

        public PublicKeyInfo()
        {
            this.Tag = 48;
        }

        public override void Encode(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            this.Algorithm.Encode(writer);
            this.KeyBits.Write(writer);
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }

        protected internal override int DecodeContents(byte[] data, int offset)
        {
            offset = this.Algorithm.Decode(data, offset);
            if (!this.Algorithm.IsDecoded)
            {
                return offset;
            }
            offset = this.KeyBits.Decode(data, offset);
            if (!this.KeyBits.IsDecoded)
            {
                return offset;
            }
            // The first content byte of a BIT STRING counts its unused bits, and only 0 is
            // accepted; any other value throws error 225. The remaining bytes are copied out, so
            // 71 content bytes starting with 0 give a 70-byte key array.
            byte[] bits = this.KeyBits.RawContent;
            if (bits[0] != 0)
            {
                throw new CodedException(225, "Unrecognized public key format.");
            }
            byte[] array = new byte[bits.Length - 1];
            ArrayUtil.Copy(bits, 1, array, 0, array.Length);
            if (this.Algorithm.AlgorithmOid.Value.Equals("1.2.840.113549.1.1.1"))
            {
                this.PublicKey = new RsaPublicKey();
                this.PublicKey.Decode(array, 0);
            }
            else if (this.Algorithm.AlgorithmOid.Value.Equals("1.2.840.10040.4.1"))
            {
                this.PublicKey = new Asn1Primitive();
                this.PublicKey.Decode(array, 0);
            }
            else if (this.Algorithm.AlgorithmOid.Value.Equals("1.2.840.10045.2.1"))
            {
                this.PublicKey = new BitStringElement(array);
            }
            else
            {
                if (!this.Algorithm.AlgorithmOid.Value.Equals("1.3.101.112") && !this.Algorithm.AlgorithmOid.Value.Equals("1.3.101.113"))
                {
                    throw new CodedException(225, "Unrecognized public key format.");
                }
                this.PublicKey = new BitStringElement(array);
            }
            offset = this.FinishDecode(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// The signed body of a certificate: an optional version [0], the serial number, signature
    /// algorithm, issuer, validity, subject and public key, then the optional fields [1], [2] and
    /// [3].
    /// </summary>
    internal sealed class TbsCertificate : AlgorithmParams
    {
        /// <summary>
        /// These three flags record that the presence of each optional trailing field has been
        /// decided, so a resumed decode keeps each decision.
        /// </summary>
        private bool issuerUniqueIdChecked;

        private bool subjectUniqueIdChecked;

        private bool extensionsChecked;

        internal TaggedValue Version = new TaggedValue(160);

        internal RawOctetValue SerialNumber = new RawOctetValue();

        internal AlgorithmIdentifier Signature = new AlgorithmIdentifier();

        internal NameWithRawBytes Issuer = new NameWithRawBytes();

        internal AlgorithmPair Validity = new AlgorithmPair();

        internal NameWithRawBytes Subject = new NameWithRawBytes();

        internal PublicKeyInfo SubjectPublicKey = new PublicKeyInfo();

        internal Asn1OptionalField IssuerUniqueId = new Asn1OptionalField();

        internal Asn1OptionalField SubjectUniqueId = new Asn1OptionalField();

        internal Asn1OptionalField Extensions = new Asn1OptionalField();

        public TbsCertificate()
        {
            this.Tag = 48;
            this.IssuerUniqueId.SetTag(161);
            this.SubjectUniqueId.SetTag(162);
            this.Extensions.SetTag(163);
            this.IssuerUniqueId.SetPresent(false);
            this.SubjectUniqueId.SetPresent(false);
            this.Extensions.SetPresent(false);
            // Version wraps a VersionNumber, so TaggedValue.Decode uses it instead of creating a
            // generic element.
            this.Version.Inner = new VersionNumber();
        }

        /// <summary>
        /// Version is written only when HasValue is true, and each optional trailing field only
        /// when it is marked present, with its tag set again first.
        /// </summary>
        public override void Encode(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            if (this.Version.HasValue)
            {
                this.Version.Encode(writer);
            }
            this.SerialNumber.Encode(writer);
            this.Signature.Encode(writer);
            this.Issuer.Encode(writer);
            this.Validity.Encode(writer);
            this.Subject.Encode(writer);
            this.SubjectPublicKey.Encode(writer);
            // The tag is set before the optional [1], [2] and [3] fields are appended; it is
            // applied when the bytes are taken, so those fields are still inside the sequence.
            writer.WrapWithTag(this.Tag);
            if (this.IssuerUniqueId.IsPresent())
            {
                this.IssuerUniqueId.SetTag(161);
                this.IssuerUniqueId.Encode(writer);
            }
            if (this.SubjectUniqueId.IsPresent())
            {
                this.SubjectUniqueId.SetTag(162);
                this.SubjectUniqueId.Encode(writer);
            }
            if (this.Extensions.IsPresent())
            {
                this.Extensions.SetTag(163);
                this.Extensions.Encode(writer);
            }
            output.Append(writer.GetBytes());
        }

        protected internal override int DecodeContents(byte[] data, int offset)
        {
            if (offset >= data.Length)
            {
                return offset;
            }
            // Version counts as present only if the first byte is tag 160; otherwise it is marked
            // absent and decoding starts at the serial number.
            if (this.PeekByte(data, offset) == 160)
            {
                offset = this.Version.Decode(data, offset);
            }
            else
            {
                this.Version.SetPresent(false);
            }
            offset = this.SerialNumber.Decode(data, offset);
            if (!this.SerialNumber.IsDecoded)
            {
                return offset;
            }
            offset = this.Signature.Decode(data, offset);
            if (!this.Signature.IsDecoded)
            {
                return offset;
            }
            offset = this.Issuer.Decode(data, offset);
            if (!this.Issuer.IsDecoded)
            {
                return offset;
            }
            offset = this.Validity.Decode(data, offset);
            if (!this.Validity.IsDecoded)
            {
                return offset;
            }
            offset = this.Subject.Decode(data, offset);
            if (!this.Subject.IsDecoded)
            {
                return offset;
            }
            offset = this.SubjectPublicKey.Decode(data, offset);
            if (!this.SubjectPublicKey.IsDecoded)
            {
                return offset;
            }
            // Each optional field needs one byte at offset before it can be judged. If data ends
            // first, the method returns and the field is judged on a later call. Once judged, a
            // present field is decoded and an absent one is skipped.
            if (!this.issuerUniqueIdChecked)
            {
                if (offset >= data.Length)
                {
                    return offset;
                }
                this.CheckIssuerUniqueId(data, offset);
            }
            if (this.IssuerUniqueId.IsPresent())
            {
                offset = this.IssuerUniqueId.Decode(data, offset);
            }
            if (!this.subjectUniqueIdChecked)
            {
                if (offset >= data.Length)
                {
                    return offset;
                }
                this.CheckSubjectUniqueId(data, offset);
            }
            if (this.SubjectUniqueId.IsPresent())
            {
                offset = this.SubjectUniqueId.Decode(data, offset);
            }
            if (!this.extensionsChecked)
            {
                if (offset >= data.Length)
                {
                    return offset;
                }
                this.CheckExtensions(data, offset);
            }
            if (this.Extensions.IsPresent())
            {
                offset = this.Extensions.Decode(data, offset);
            }
            offset = this.FinishDecode(data, offset);
            return offset;
        }

        /// <summary>
        /// Marks [1] present when the next byte is 161. It never marks the field absent, because
        /// the constructor already sets that default.
        /// </summary>
        private void CheckIssuerUniqueId(byte[] data, int offset)
        {
            if (this.PeekByte(data, offset) == 161)
            {
                this.IssuerUniqueId.SetPresent(true);
            }
            this.issuerUniqueIdChecked = true;
        }

        /// <summary>
        /// Marks [2] present when the next byte is 162, and records that the check is done.
        /// </summary>
        private void CheckSubjectUniqueId(byte[] data, int offset)
        {
            if (this.PeekByte(data, offset) == 162)
            {
                this.SubjectUniqueId.SetPresent(true);
            }
            this.subjectUniqueIdChecked = true;
        }

        /// <summary>
        /// Marks [3] present when the next byte is 163, and records that the check is done.
        /// </summary>
        private void CheckExtensions(byte[] data, int offset)
        {
            if (this.PeekByte(data, offset) == 163)
            {
                this.Extensions.SetPresent(true);
            }
            this.extensionsChecked = true;
        }
    }
    /// <summary>
    /// A certificate SEQUENCE of the signed body, the signature algorithm and the signature bits.
    /// </summary>
    internal sealed class Certificate : AlgorithmParams
    {
        /// <summary>
        /// When set, Encode writes these bytes unchanged instead of encoding the fields again.
        /// </summary>
        internal byte[] Encoded;

        internal TbsCertificate TbsCertificate = new TbsCertificate();

        internal AlgorithmIdentifier SignatureAlgorithm = new AlgorithmIdentifier();

        internal BitStringElement Signature = new BitStringElement();

        public Certificate()
        {
            this.Tag = 48;
        }

        public override void Encode(Asn1Writer output)
        {
            if (this.Encoded != null)
            {
                output.AppendRaw(this.Encoded);
                return;
            }
            Asn1Writer writer = new Asn1Writer();
            this.TbsCertificate.Encode(writer);
            this.SignatureAlgorithm.Encode(writer);
            this.Signature.Write(writer);
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }

        protected internal override int DecodeContents(byte[] data, int offset)
        {
            offset = this.TbsCertificate.Decode(data, offset);
            if (!this.TbsCertificate.IsDecoded)
            {
                return offset;
            }
            offset = this.SignatureAlgorithm.Decode(data, offset);
            if (!this.SignatureAlgorithm.IsDecoded)
            {
                return offset;
            }
            offset = this.Signature.Decode(data, offset);
            if (!this.Signature.IsDecoded)
            {
                return offset;
            }
            offset = this.FinishDecode(data, offset);
            return offset;
        }
    }
    internal sealed class EncryptionAlgorithm : AlgorithmIdentifier
    {
    }
    /// <summary>
    /// An identifier with the fixed OID 1.2.840.113549.1.1.8. Its Parameters is the same object as
    /// HashAlgorithm, so a change to HashAlgorithm changes what is encoded as its parameters. The
    /// hash defaults to OID 1.3.14.3.2.26, with its own parameters absent.
    /// </summary>
    internal sealed class MaskGenAlgorithm : AlgorithmIdentifier
    {
        internal DigestAlgorithmIdentifier HashAlgorithm = new DigestAlgorithmIdentifier();

        public MaskGenAlgorithm()
        {
            this.AlgorithmOid.Value = "1.2.840.113549.1.1.8";
            this.Parameters = this.HashAlgorithm;
            this.HashAlgorithm.Parameters.SetPresent(false);
            this.HashAlgorithm.AlgorithmOid.Value = "1.3.14.3.2.26";
        }
    }
    /// <summary>
    /// Parameters with an optional [0] hash, [1] mask generation, [2] salt length and [3] trailer
    /// field. The defaults are hash 1.3.14.3.2.26, salt length 20 and trailer 1.
    /// </summary>
    internal sealed class RsaSsaPssParameters : AlgorithmParams
    {
        internal DigestAlgorithmIdentifier HashAlgorithm = new DigestAlgorithmIdentifier();

        internal MaskGenAlgorithm MaskGen = new MaskGenAlgorithm();

        internal Asn1Integer SaltLength = new Asn1Integer();

        internal Asn1Integer TrailerField = new Asn1Integer();

        public RsaSsaPssParameters()
        {
            this.HashAlgorithm.AlgorithmOid.Value = "1.3.14.3.2.26";
            this.HashAlgorithm.Parameters.SetPresent(false);
            this.SaltLength.Value = 20;
            this.TrailerField.Value = 1;
            this.Tag = 48;
        }

        /// <summary>
        /// Starts from the same defaults and then applies the given OIDs. A negative saltLength is
        /// replaced by the hash size divided by 8, so a 256-bit hash gives 32; zero and positive
        /// values are kept.
        /// </summary>
        public RsaSsaPssParameters(string hashOid, string maskHashOid, int saltLength)
        {
            this.HashAlgorithm.AlgorithmOid.Value = "1.3.14.3.2.26";
            this.HashAlgorithm.Parameters.SetPresent(false);
            this.SaltLength.Value = 20;
            this.TrailerField.Value = 1;
            this.Tag = 48;
            this.HashAlgorithm.AlgorithmOid.Value = hashOid;
            this.MaskGen.HashAlgorithm.AlgorithmOid.Value = maskHashOid;
            if (saltLength < 0)
            {
                saltLength = CryptographyHelper.GetHashSizeByName(Oids.GetHashNameFromOid(hashOid)) / 8;
            }
            this.SaltLength.Value = saltLength;
        }

        /// <summary>
        /// Uses the same tagged-field pattern as DigestAndSignatureParams, except that decoded
        /// values go into the existing objects instead of new ones. IsDecoded is set without
        /// FinishDecode.
        /// </summary>
        protected internal override int DecodeContents(byte[] data, int offset)
        {
            if (this.PeekByte(data, offset) == 160)
            {
                AlgorithmParams element = new AlgorithmParams();
                element.SetTag(160);
                offset = element.Decode(data, offset);
                this.HashAlgorithm.DecodeFrom(element.RawContent);
            }
            if (this.PeekByte(data, offset) == 161)
            {
                AlgorithmParams element2 = new AlgorithmParams();
                element2.SetTag(161);
                offset = element2.Decode(data, offset);
                this.MaskGen.DecodeFrom(element2.RawContent);
            }
            if (this.PeekByte(data, offset) == 162)
            {
                AlgorithmParams element3 = new AlgorithmParams();
                element3.SetTag(162);
                offset = element3.Decode(data, offset);
                this.SaltLength.DecodeFrom(element3.RawContent);
            }
            if (this.PeekByte(data, offset) == 163)
            {
                AlgorithmParams element4 = new AlgorithmParams();
                element4.SetTag(163);
                offset = element4.Decode(data, offset);
                this.TrailerField.DecodeFrom(element4.RawContent);
            }
            this.IsDecoded = true;
            return offset;
        }

        /// <summary>
        /// [0] and [1] are left out when their hash OID is the default. [2] and [3] are always
        /// written, even when they hold their defaults.
        /// </summary>
        public override void Encode(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            if (this.HashAlgorithm != null && !this.HashAlgorithm.AlgorithmOid.Value.Equals("1.3.14.3.2.26"))
            {
                Asn1Writer writer2 = new Asn1Writer();
                this.HashAlgorithm.Encode(writer2);
                writer2.WrapWithTag(160);
                writer.Append(writer2.GetBytes());
            }
            if (this.MaskGen != null && this.MaskGen.HashAlgorithm != null && !this.MaskGen.HashAlgorithm.AlgorithmOid.Value.Equals("1.3.14.3.2.26"))
            {
                Asn1Writer writer3 = new Asn1Writer();
                this.MaskGen.Encode(writer3);
                writer3.WrapWithTag(161);
                writer.Append(writer3.GetBytes());
            }
            Asn1Writer writer4 = new Asn1Writer();
            this.SaltLength.Encode(writer4);
            writer4.WrapWithTag(162);
            writer.Append(writer4.GetBytes());
            Asn1Writer writer5 = new Asn1Writer();
            this.TrailerField.Encode(writer5);
            writer5.WrapWithTag(163);
            writer.Append(writer5.GetBytes());
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }
    }
    /// <summary>
    /// A SEQUENCE of a version, a certificate and an Asn1OptionalField, decoded in turn; Encode
    /// writes all three every time.
    /// </summary>
    internal sealed class VersionedCertificate : AlgorithmParams
    {
        internal VersionNumber Version = new VersionNumber();

        internal Certificate Certificate = new Certificate();

        internal Asn1OptionalField OptionalData = new Asn1OptionalField();

        public VersionedCertificate()
        {
            this.Tag = 48;
        }

        public override void Encode(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            this.Version.Encode(writer);
            this.Certificate.Encode(writer);
            this.OptionalData.Encode(writer);
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }

        protected internal override int DecodeContents(byte[] data, int offset)
        {
            offset = this.Version.Decode(data, offset);
            if (!this.Version.IsDecoded)
            {
                return offset;
            }
            offset = this.Certificate.Decode(data, offset);
            if (!this.Certificate.IsDecoded)
            {
                return offset;
            }
            offset = this.OptionalData.Decode(data, offset);
            if (!this.OptionalData.IsDecoded)
            {
                return offset;
            }
            offset = this.FinishDecode(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// A SEQUENCE of a VersionedCertificate, its algorithm identifier and the signature bits,
    /// decoded in that order.
    /// </summary>
    internal sealed class ExtendedCertificateInfo : AlgorithmParams
    {
        internal VersionedCertificate Certificate = new VersionedCertificate();

        internal EncryptionAlgorithm Algorithm = new EncryptionAlgorithm();

        internal BitStringElement Signature = new BitStringElement();

        public ExtendedCertificateInfo()
        {
            this.Tag = 48;
        }

        public override void Encode(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            this.Certificate.Encode(writer);
            this.Algorithm.Encode(writer);
            this.Signature.Write(writer);
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }

        protected internal override int DecodeContents(byte[] data, int offset)
        {
            offset = this.Certificate.Decode(data, offset);
            if (!this.Certificate.IsDecoded)
            {
                return offset;
            }
            offset = this.Algorithm.Decode(data, offset);
            if (!this.Algorithm.IsDecoded)
            {
                return offset;
            }
            offset = this.Signature.Decode(data, offset);
            if (!this.Signature.IsDecoded)
            {
                return offset;
            }
            offset = this.FinishDecode(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// A choice between a plain Certificate and an ExtendedCertificateInfo, picked from the first
    /// byte of the element.
    /// </summary>
    internal sealed class CertificateChoice : Asn1ChoiceBase
    {
        public const int ErrorCode = 226;

        internal Certificate Certificate;

        internal ExtendedCertificateInfo ExtendedCertificate;

        /// <summary>
        /// Set once the first byte has been seen and an alternative has been created.
        /// </summary>
        private bool choiceDetected;

        public CertificateChoice()
        {
        }

        /// <summary>
        /// Certificate is used if both alternatives are set; if neither is set, error 226 is
        /// thrown.
        /// </summary>
        public override void Encode(Asn1Writer output)
        {
            if (this.Certificate == null && this.ExtendedCertificate == null)
            {
                throw new CodedException(ErrorCode, "None of the choices were specified in ExtendedCertificateOrCertificate.");
            }
            if (this.Certificate != null)
            {
                this.Certificate.Encode(output);
                return;
            }
            if (this.ExtendedCertificate != null)
            {
                this.ExtendedCertificate.Encode(output);
            }
        }

        public override int Decode(byte[] data, int offset)
        {
            if (this.IsDecoded)
            {
                return offset;
            }
            this.Certificate = null;
            this.ExtendedCertificate = null;
            // The choice needs one byte, and with none the method returns the offset unchanged.
            // Tag 160 picks the extended form, 48 (SEQUENCE) picks a Certificate, and any other
            // byte throws error 222.
            if (!this.choiceDetected)
            {
                if (offset >= data.Length)
                {
                    return offset;
                }
                if (this.PeekByte(data, offset) == 160)
                {
                    this.ExtendedCertificate = new ExtendedCertificateInfo();
                    this.choiceDetected = true;
                }
                else
                {
                    if (this.PeekByte(data, offset) != 48)
                    {
                        throw new CodedException(222, "Unrecognized ASN type found in ExtendedCertificateOrCertificate.");
                    }
                    this.Certificate = new Certificate();
                    this.choiceDetected = true;
                }
            }
            // The chosen alternative's header length, content length and decoded state are copied
            // to this choice, so a parent sees the choice as the element it wraps.
            if (this.ExtendedCertificate != null)
            {
                offset = this.ExtendedCertificate.Decode(data, offset);
                this.HeaderLength = this.ExtendedCertificate.HeaderLength;
                this.ContentLength = this.ExtendedCertificate.ContentLength;
                this.IsDecoded = this.ExtendedCertificate.IsDecoded;
            }
            else if (this.Certificate != null)
            {
                offset = this.Certificate.Decode(data, offset);
                this.HeaderLength = this.Certificate.HeaderLength;
                this.ContentLength = this.Certificate.ContentLength;
                this.IsDecoded = this.Certificate.IsDecoded;
            }
            return offset;
        }
    }
    /// <summary>
    /// A SET (tag 49) whose children are CertificateChoice elements, as CreateChild supplies them.
    /// </summary>
    internal sealed class ExtendedCertificateChoicesSet : ConstructedElement
    {
        public ExtendedCertificateChoicesSet()
        {
            this.Tag = 49;
        }

        public override void Write(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            for (int i = 0; i < this.Children.Size(); i++)
            {
                if (!(this.Children.Get(i) is AlgorithmParams))
                {
                    throw new CodedException(222, "Type validation error in ExtendedCertificatesAndCertificates.");
                }
                ((CertificateChoice)this.Children.Get(i)).Encode(writer);
            }
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }

        protected internal override AlgorithmParams CreateChild()
        {
            return new CertificateChoice();
        }
    }
    /// <summary>
    /// A distinct type that DigestAlgorithmIdentifierSet requires of its children; MaskGenAlgorithm
    /// and RsaSsaPssParameters also use it for their hash fields.
    /// </summary>
    internal sealed class DigestAlgorithmIdentifier : AlgorithmIdentifier
    {
    }
    /// <summary>
    /// A SET (tag 49) of DigestAlgorithmIdentifier elements; writing any other child type throws
    /// error 222.
    /// </summary>
    internal sealed class DigestAlgorithmIdentifierSet : ConstructedElement
    {
        public DigestAlgorithmIdentifierSet()
        {
            this.Tag = 49;
        }

        public override void Write(Asn1Writer output)
        {
            Asn1Writer writer = new Asn1Writer();
            for (int i = 0; i < this.Children.Size(); i++)
            {
                if (!(this.Children.Get(i) is DigestAlgorithmIdentifier))
                {
                    throw new CodedException(222, "Type validation error in DigestAlgorithmIdentifiers.");
                }
                ((DigestAlgorithmIdentifier)this.Children.Get(i)).Encode(writer);
            }
            writer.WrapWithTag(this.Tag);
            output.Append(writer.GetBytes());
        }

        protected internal override AlgorithmParams CreateChild()
        {
            return new DigestAlgorithmIdentifier();
        }
    }
    internal sealed class EmptyOctets : OctetStringElement
    {
    }
}
