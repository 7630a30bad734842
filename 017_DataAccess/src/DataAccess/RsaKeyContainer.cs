/*
 * Stores the parts of an RSA key in separate byte buffers and converts them to and from
 * RSAParameters and several text forms. Every route in or out passes through SetParameters or
 * GetParameters, which map each RSAParameters field to one buffer. Text export picks one of three
 * writers from the state field. Loading text first checks its prefix with ValidateKeyText, then
 * either parses it through a ConnectionDescriptor or imports it through ParseParameters.
 */
namespace DataAccess;
using System.Security.Cryptography;
using MelmeTro.core;
using MelmeTro.Formatters;
using nsoftware.IPWorks;
using TDS.Core;

internal sealed class RsaKeyContainer : RecordBase
{
    private ByteBuffer6 exponent;
    private ByteBuffer6 modulus;
    private ByteBuffer6 dp;
    private ByteBuffer6 inverseQ;
    /// <summary>
    /// Scratch buffer for ReadSecretString; it is cleared and rewritten on each call, so it holds
    /// no lasting state.
    /// </summary>
    private ByteBuffer6 textBuffer;
    /// <summary>
    /// Selects the text writer: 0 uses WriteKeyString, 2 uses WritePrivateKeyString, and any other
    /// value uses the XML writer WriteKeyParameters.
    /// </summary>
    private int state;
    /// <summary>
    /// Holds four of the private parts: input is P, output is Q, window is DQ and tail is D, as the
    /// setters and GetParameters map them.
    /// </summary>
    private WriteAdapter.PacketBuffers privateParts;

    public RsaKeyContainer()
    {
        privateParts = new WriteAdapter.PacketBuffers();
        exponent = new ByteBuffer6();
        modulus = new ByteBuffer6();
        privateParts.input = new ByteBuffer6();
        privateParts.output = new ByteBuffer6();
        dp = new ByteBuffer6();
        privateParts.window = new ByteBuffer6();
        inverseQ = new ByteBuffer6();
        privateParts.tail = new ByteBuffer6();
        textBuffer = new ByteBuffer6();
        base.ModifiedTime = new ByteBuffer6();
        // This must come after every allocation above, because it calls Clear on each buffer,
        // including base.ModifiedTime.
        this.InitializeBuffers();
        state = 0;
    }

    public RsaKeyContainer(byte[] modulusBytes, byte[] exponentBytes):this()
    {
        modulus.SetBytes(modulusBytes);
        exponent.SetBytes(exponentBytes);
    }

    /// <summary>
    /// Exponent and InverseQ are not set here and stay empty until SetExponent or SetInverseQ is
    /// called.
    /// </summary>
    public RsaKeyContainer(byte[] modulusBytes, byte[] d, byte[] p, byte[] q, byte[] dpBytes, byte[] dq):this()
    {
        modulus.SetBytes(modulusBytes);
        privateParts.tail.SetBytes(d);
        privateParts.input.SetBytes(p);
        privateParts.output.SetBytes(q);
        dp.SetBytes(dpBytes);
        privateParts.window.SetBytes(dq);
    }

    public byte[] GetOsMajorVersion()
    {
        return GetBufferBytes(exponent);
    }

    public void SetExponent(byte[] a)
    {
        // A null or empty array clears the buffer. Because offset 0 and the full length are
        // passed, the bounds check in SetBufferBytes can never throw from this setter.
        this.SetBufferBytes(exponent, a, 0, a == null ? 0 : a.Length);
    }

    public byte[] GetModulus()
    {
        return GetBufferBytes(modulus);
    }

    public void SetModulus(byte[] a)
    {
        this.SetBufferBytes(modulus, a, 0, a == null ? 0 : a.Length);
    }

    public byte[] GetQuoteString()
    {
        return GetBufferBytes(privateParts.output);
    }

    public void SetQ(byte[] a)
    {
        this.SetBufferBytes(privateParts.output, a, 0, a == null ? 0 : a.Length);
    }

    public byte[] GetP()
    {
        return GetBufferBytes(privateParts.input);
    }

    public void SetP(byte[] a)
    {
        this.SetBufferBytes(privateParts.input, a, 0, a == null ? 0 : a.Length);
    }

    public byte[] GetCrLf()
    {
        return GetBufferBytes(dp);
    }

    public void SetDP(byte[] a)
    {
        this.SetBufferBytes(dp, a, 0, a == null ? 0 : a.Length);
    }

    public byte[] GetDQ()
    {
        return GetBufferBytes(privateParts.window);
    }

    public void SetDQ(byte[] a)
    {
        this.SetBufferBytes(privateParts.window, a, 0, a == null ? 0 : a.Length);
    }

    public byte[] GetHeaderSeparator()
    {
        return GetBufferBytes(inverseQ);
    }

    public void SetInverseQ(byte[] a)
    {
        this.SetBufferBytes(inverseQ, a, 0, a == null ? 0 : a.Length);
    }

    public byte[] GetD()
    {
        return GetBufferBytes(privateParts.tail);
    }

    public void SetD(byte[] a)
    {
        this.SetBufferBytes(privateParts.tail, a, 0, a == null ? 0 : a.Length);
    }

    public int GetState()
    {
        return state;
    }

    public void SetState(int a)
    {
        state = a;
    }

    public string ReadSecretString()
    {
        object result;
        // HasPublicKeyData is true only when all eight buffers are empty, so an empty container
        // returns a fixed decoded string instead of writing any key text.
        if (this.HasPublicKeyData())
        {
            result = ResponseParser.DecodeStringAlternate(5, 333513047, '\u0091');
            return (string)result;
        }

        textBuffer.Clear();
        // Writes the public form only (includePrivate false). ExportKeyString makes the same
        // choice with private parts included.
        if (state == 0)
        {
            WriteKeyString(false, textBuffer);
        }
        else if (state == 2)
        {
            WritePrivateKeyString(false, textBuffer);
        }
        else
        {
            this.WriteKeyParameters(false, textBuffer);
        }

        result = textBuffer.GetText();
        return (string)result;
    }

    public void LoadKeyString(string a)
    {
        // Null or empty text is ignored, and the current key parts are left unchanged.
        if (a == null || a.Length <= 0)
        {
            return;
        }

        // Rejected text throws AppException 122 here, before any buffer is touched.
        this.ValidateKeyText(a, false);
        // Text that TryLoadRecord accepts goes through the descriptor-based ParseKeyString;
        // anything else is parsed by ParseParameters inside ImportKeyText.
        if (RecordWriter6.TryLoadRecord(a))
        {
            this.ParseKeyString(a, false);
        }
        else
        {
            ImportKeyText(a, false);
        }
    }

    public string ExportKeyString()
    {
        object result;
        // If the key is empty, or lacks D and any of P, Q, DP or DQ, a fixed decoded string is
        // returned instead of a partial export.
        if (this.HasPrivateKeyData())
        {
            result = ResponseParser.DecodeStringAlternate(4, 333513046, '\u0084');
            return result as string;
        }

        // base.ModifiedTime serves as the output buffer here, separate from the textBuffer used by
        // ReadSecretString.
        base.ModifiedTime.Clear();
        if (state == 0)
        {
            WriteKeyString(true, base.ModifiedTime);
        }
        else if (state == 2)
        {
            WritePrivateKeyString(true, base.ModifiedTime);
        }
        else
        {
            this.WriteKeyParameters(true, base.ModifiedTime);
        }

        result = base.ModifiedTime.GetText();
        return result as string;
    }

    /// <summary>
    /// Works like LoadKeyString, except that validation uses the private prefix set and
    /// SetParameters also stores D, P, Q, DP, DQ and InverseQ.
    /// </summary>
    public void LoadKeyStringChecked(string a)
    {
        if (a == null || a.Length <= 0)
        {
            return;
        }

        this.ValidateKeyText(a, true);
        if (RecordWriter6.TryLoadRecord(a))
        {
            this.ParseKeyString(a, true);
        }
        else
        {
            ImportKeyText(a, true);
        }
    }

    public void ImportParameters(RSAParameters a)
    {
        SetParameters(a, true);
    }

    /// <summary>
    /// When includePrivate is false, only Exponent and Modulus are stored. The six private buffers
    /// keep whatever they held before rather than being cleared.
    /// </summary>
    public void SetParameters(RSAParameters a, bool includePrivate)
    {
        this.SetExponent(a.Exponent);
        this.SetModulus(a.Modulus);
        if (!includePrivate)
        {
            return;
        }

        this.SetD(a.D);
        this.SetP(a.P);
        this.SetQ(a.Q);
        this.SetDP(a.DP);
        this.SetDQ(a.DQ);
        this.SetInverseQ(a.InverseQ);
    }

    public void ExportParameters(ref RSAParameters a)
    {
        GetParameters(ref a, true);
    }

    /// <summary>
    /// A field is assigned only when its buffer is non-empty, so otherwise the caller's value stays
    /// in place. The writers pass default(RSAParameters), so missing parts stay null.
    /// </summary>
    public void GetParameters(ref RSAParameters a, bool includePrivate)
    {
        if (exponent.GetLength() > 0)
        {
            a.Exponent = this.GetOsMajorVersion();
        }

        if (modulus.GetLength() > 0)
        {
            a.Modulus = this.GetModulus();
        }

        if (includePrivate)
        {
            if (privateParts.tail.GetLength() > 0)
            {
                a.D = GetD();
            }

            if (privateParts.input.GetLength() > 0)
            {
                a.P = GetP();
            }

            if (privateParts.output.GetLength() > 0)
            {
                a.Q = this.GetQuoteString();
            }

            if (dp.GetLength() > 0)
            {
                a.DP = this.GetCrLf();
            }

            if (privateParts.window.GetLength() > 0)
            {
                a.DQ = GetDQ();
            }

            if (inverseQ.GetLength() > 0)
            {
                a.InverseQ = this.GetHeaderSeparator();
            }
        }

        KeyExporter.PadRsaParameters(ref a);
    }

    public void InitializeBuffers()
    {
        exponent.Clear();
        modulus.Clear();
        privateParts.input.Clear();
        privateParts.output.Clear();
        dp.Clear();
        privateParts.window.Clear();
        inverseQ.Clear();
        privateParts.tail.Clear();
        textBuffer.Clear();
        base.ModifiedTime.Clear();
    }

    /// <summary>
    /// Returns true only when every one of the eight key buffers is empty. For example, a container
    /// with just a modulus returns false.
    /// </summary>
    public bool HasPublicKeyData()
    {
        bool hasData = modulus.GetLength() > 0
            || exponent.GetLength() > 0
            || privateParts.input.GetLength() > 0
            || privateParts.output.GetLength() > 0
            || dp.GetLength() > 0
            || privateParts.window.GetLength() > 0
            || inverseQ.GetLength() > 0
            || privateParts.tail.GetLength() > 0;
        return !hasData;
    }

    /// <summary>
    /// Returns true when the key cannot serve as a private key: it is entirely empty, or it has no
    /// D and is missing a CRT part.
    /// </summary>
    public bool HasPrivateKeyData()
    {
        bool incomplete;
        if (this.HasPublicKeyData())
        {
            incomplete = true;
        }
        else if (privateParts.tail.GetLength() > 0)
        {
            incomplete = false;
        }
        else
        {
            // Without D, all of P, Q, DP and DQ are needed; InverseQ is not checked. Example: P, Q
            // and DP set but DQ empty gives true.
            incomplete = privateParts.input.GetLength() <= 0
                || privateParts.output.GetLength() <= 0
                || dp.GetLength() <= 0
                || privateParts.window.GetLength() <= 0;
        }

        return incomplete;
    }

    private byte[] GetBufferBytes(ByteBuffer6 buffer)
    {
        return buffer.GetBytes() as byte[];
    }

    /// <summary>
    /// Null data or a count of zero or less clears the buffer. Otherwise the range must fit: data
    /// of length 4 with offset 1 and count 4 gives 5 &gt; 4 and throws AppException 105, while
    /// offset 1 and count 3 stores bytes 1 to 3.
    /// </summary>
    private void SetBufferBytes(ByteBuffer6 buffer, byte[] data, int offset, int count)
    {
        if (data == null || count <= 0)
        {
            buffer.Clear();
            return;
        }

        if (offset + count > data.Length)
        {
            throw new AppException(105, ConnectionOption.DecodeString(offset, 1116071157, 7));
        }

        buffer.SetBytes(StringDecoder.SliceBytes(data, offset, count));
    }

    private void WriteKeyString(bool includePrivate, ByteBuffer6 target)
    {
        RSAParameters parameters = default(RSAParameters);
        GetParameters(ref parameters, includePrivate);
        WriteParametersTo(parameters, target);
    }

    /// <summary>
    /// The text is copied into a buffer only to test that it is non-empty after conversion. The
    /// string itself is then parsed.
    /// </summary>
    private void ImportKeyText(string text, bool includePrivate)
    {
        ByteBuffer6 buffer = new ByteBuffer6();
        buffer.SetText(text);
        if (buffer.GetLength() <= 0)
        {
            return;
        }

        RSAParameters parameters = ParseParameters(text);
        SetParameters(parameters, includePrivate);
    }

    public void WriteKeyParameters(bool includePrivate, ByteBuffer6 target)
    {
        // Throws AppException 102 when every key buffer is empty, so an empty key is never written
        // as XML.
        if (this.HasPublicKeyData())
        {
            throw new AppException(102, ResponseParser.DecodeStringFromTable(4, 851902697, '×'));
        }

        RSAParameters parameters = default(RSAParameters);
        GetParameters(ref parameters, includePrivate);
        target.SetText(KeyExporter.ExportRsaXml(parameters, includePrivate));
    }

    public void ParseKeyString(string text, bool includePrivate)
    {
        // Descriptor code 17 is used here, while ParseParameters uses 7 with different decoded
        // strings, so the two load paths are not interchangeable.
        ConnectionDescriptor descriptor = new ConnectionDescriptor(17, text, ResponseParser.DecodeStringAlternate(0, 333513042, '|'), ResponseParser.DecodeStringFromTable(0, 851956680, '\u0008'));
        RSAParameters parameters = (RSAParameters)KeyExporter.CreateKeyObject(descriptor);
        SetParameters(parameters, includePrivate);
    }

    private void WritePrivateKeyString(bool includePrivate, ByteBuffer6 target)
    {
        RSAParameters parameters = default(RSAParameters);
        GetParameters(ref parameters, includePrivate);
        target.SetText(KeyExporter.ExportRsaPrivateKeyString(parameters));
    }

    /// <summary>
    /// Throws AppException 122 unless the trimmed text starts with one of the expected prefixes for
    /// its mode. The public and private modes accept different prefix sets.
    /// </summary>
    private void ValidateKeyText(string text, bool includePrivate)
    {
        bool valid;
        ByteBuffer6 buffer = new ByteBuffer6();
        buffer.SetText(text);
        buffer.Trim();
        if (!includePrivate)
        {
            object first = ECertMgr.DecodeString(14, 7, 675241362);
            object second = ReturnValueCommand.DecodeTableEntry(1079315416, 29, 7, 0L);
            object third = toitalic.DecodeString(991517322, 'Ë', 0);
            // Either of the first two prefixes is enough on its own. The third prefix is accepted
            // only when one of two extra markers also appears.
            if (buffer.StartsWith(first as string) || buffer.StartsWith(second as string))
            {
                valid = true;
            }
            else if (!buffer.StartsWith(third as string))
            {
                valid = false;
            }
            else
            {
                // IndexOf must be greater than 0, so a marker found at the very start of the text
                // does not count.
                valid = buffer.IndexOf(ConnectionOption.DecodeString(0, 1116071189, 7)) > 0
                    || buffer.IndexOf(MIMEPart.DecodeString(null, 3, '\u009A', 279024552)) > 0;
            }
        }
        else
        {
            object first = ResponseParser.DecodeStringAlternate(4, 333562956, '\u0087');
            object second = DaemonDataSourceFactory.ResolveName('ú', 7, 1485153941, typeof(IECalDAVEvents));
            object third = toitalic.DecodeString(991517321, '¯', 3);
            // In private mode any of the three prefixes is enough, and no marker search is made.
            valid = buffer.StartsWith(first as string)
                || buffer.StartsWith(second as string)
                || buffer.StartsWith(third as string);
        }

        if (!valid)
        {
            throw new AppException(122, TDS_Token.DecodeCachedString(typeof(QueryNormalizer3), 0, 1094150463));
        }
    }

    public static void WriteParametersTo(RSAParameters parameters, ByteBuffer6 target)
    {
        target.SetText(KeyExporter.ExportRsaKeyString(parameters));
    }

    public static RSAParameters ParseParameters(string text)
    {
        object descriptor = new ConnectionDescriptor(7, text, ResponseParser.DecodeStringAlternate(7, 333513045, 'Ä'), ResponseParser.DecodeStringFromTable(1, 851956681, 's'));
        return (RSAParameters)KeyExporter.CreateKeyObject((ConnectionDescriptor)descriptor);
    }

    /// <summary>
    /// state is copied by MemberwiseClone, and textBuffer and base.ModifiedTime are not replaced.
    /// Both are cleared before each write, so only the key parts need their own copies.
    /// </summary>
    public override object Clone()
    {
        object a;
        // MemberwiseClone is shallow, so each key part gets its own buffer in the clone.
        RsaKeyContainer copy = (RsaKeyContainer)MemberwiseClone();
        copy.exponent = CopyBuffer(exponent);
        copy.modulus = CopyBuffer(modulus);
        copy.dp = CopyBuffer(dp);
        copy.inverseQ = CopyBuffer(inverseQ);
        copy.privateParts = new WriteAdapter.PacketBuffers();
        copy.privateParts.input = CopyBuffer(privateParts.input);
        copy.privateParts.output = CopyBuffer(privateParts.output);
        copy.privateParts.window = CopyBuffer(privateParts.window);
        copy.privateParts.tail = CopyBuffer(privateParts.tail);
        a = copy;
        return a;
    }

    private static ByteBuffer6 CopyBuffer(ByteBuffer6 source)
    {
        // GetBytes already returns a copy of the content, so the clone's buffer shares nothing.
        ByteBuffer6 copy = new ByteBuffer6();
        copy.SetBytes(source.GetBytes());
        return copy;
    }
}
