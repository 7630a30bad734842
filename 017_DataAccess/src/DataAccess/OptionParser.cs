namespace DataAccess
{
    /// <summary>
    /// The base of the XML security components (signer, encryptor, canonicalizer, the key and value
    /// validators) over the XML parser FileTransfer: the tracer they share, messages to it at three
    /// levels, the progress range it keeps, and the text helpers they all use (015's
    /// XmlAlgorithmMapper under 017's names).
    /// </summary>
    internal class OptionParser : FileTransfer
    {
        private IProgressTracer tracer;

        /// <summary>
        /// The result text of the namespace and attribute lookups.
        /// </summary>
        protected internal ByteBuffer6 Keys = new ByteBuffer6();

        public OptionParser()
            : this(null, new object())
        {
        }

        public OptionParser(object a, object b)
            : base(a, b)
        {
            tracer = null;
        }

        /// <summary>
        /// Equal texts, ignoring case.
        /// </summary>
        public static bool MatchOption(string text, string other)
        {
            ByteBuffer6 buffer = new ByteBuffer6();
            buffer.SetText(text);
            return buffer.Matches(other);
        }

        /// <summary>
        /// The MGF1 URI of a digest name; SHA-1's for any name that is not SHA-224/256/384/512.
        /// </summary>
        public static void ParseDriverOption(string digest, ByteBuffer6 result)
        {
            string[] names = { "SHA224", "SHA256", "SHA384", "SHA512" };
            string[] uris = { "mgf1sha224", "mgf1sha256", "mgf1sha384", "mgf1sha512" };
            string uri = "mgf1sha1";
            for (int i = 0; i < names.Length; i++)
            {
                if (MatchOption(digest, names[i]))
                {
                    uri = uris[i];
                    break;
                }
            }
            result.SetText("http://www.w3.org/2009/xmlenc11#" + uri);
        }

        /// <summary>
        /// The format with its {0} replaced by the value.
        /// </summary>
        public string ReadStringOption(string format, string value)
        {
            ByteBuffer6 buffer = new ByteBuffer6();
            buffer.SetText(format);
            buffer.ReplaceToken("{0}", value);
            return buffer.GetText();
        }

        public string ReadIdOption(string format, int value)
        {
            return ReadStringOption(format, FormatNumber(value));
        }

        /// <summary>
        /// The format with its {0} and {1} replaced.
        /// </summary>
        public string ReadTripleOption(string format, string first, string second)
        {
            ByteBuffer6 buffer = new ByteBuffer6();
            buffer.SetText(format);
            buffer.ReplaceToken("{0}", first);
            buffer.ReplaceToken("{1}", second);
            return buffer.GetText();
        }

        /// <summary>
        /// Equal texts.
        /// </summary>
        public bool MatchTextOption(string text, string other)
        {
            return text == other;
        }

        /// <summary>
        /// Whether text starts with prefix.
        /// </summary>
        public bool MatchFlag(string text, string prefix)
        {
            return text.StartsWith(prefix, System.StringComparison.Ordinal);
        }

        /// <summary>
        /// Splits a qualified name at its first colon into prefix and local name.
        /// </summary>
        public void ApplyPair(string qualifiedName, ByteBuffer6 prefix, ByteBuffer6 localName)
        {
            int separator = qualifiedName.IndexOf(':');
            localName.SetText(separator >= 0 ? qualifiedName.Substring(separator + 1) : qualifiedName);
            prefix.SetText(separator > 0 ? qualifiedName.Substring(0, separator) : "");
        }

        /// <summary>
        /// The non-empty trimmed parts of text between any of the delimiter characters.
        /// </summary>
        public void ApplyMappedValue(string text, string delimiters, ObjectFormatter list)
        {
            list.Reset();
            foreach (string part in text.Split(delimiters.ToCharArray()))
            {
                string token = part.Trim();
                if (token.Length > 0)
                {
                    list.WriteName(token);
                }
            }
        }

        public IProgressTracer GetTarget()
        {
            return tracer;
        }

        public void SetTarget(IProgressTracer target)
        {
            tracer = target;
        }

        private void Trace(string message, int level)
        {
            if (tracer != null)
            {
                tracer.Trace(message, level);
            }
        }

        public void ForwardOptionOne(string message)
        {
            Trace(message, 1);
        }

        public void ForwardOptionTwo(string message)
        {
            Trace(message, 2);
        }

        public void ParseEntries(string message)
        {
            Trace(message, 3);
        }

        /// <summary>
        /// Sets where the progress of the current step starts.
        /// </summary>
        public void CreateNode(int start)
        {
            if (tracer != null)
            {
                tracer.SetRangeStart(start);
            }
        }

        /// <summary>
        /// Sets where the progress of the current step ends.
        /// </summary>
        public void ResetMode(int end)
        {
            if (tracer != null)
            {
                tracer.SetRangeEnd(end);
            }
        }

        /// <summary>
        /// Tells the tracer of the current range's part from start (percent) over count units.
        /// </summary>
        public void ForwardIntPair(int start, int count)
        {
            if (tracer != null)
            {
                tracer.Replace(tracer.GetPosition(), tracer.GetRangeStart(), tracer.GetRangeEnd(), start, count, new bool[2]);
            }
        }

        /// <summary>
        /// Tells the tracer of a part of the range first..second, from third over fourth units.
        /// </summary>
        public void ForwardIntQuad(int first, int second, int third, int fourth)
        {
            if (tracer != null)
            {
                tracer.Replace(tracer.GetPosition(), first, second, third, fourth, new bool[2]);
            }
        }

        /// <summary>
        /// Moves the tracer's position on by offset bytes and tells it of count units there.
        /// </summary>
        public void ForwardLongValue(long offset, int count)
        {
            if (tracer != null)
            {
                tracer.SetPosition(tracer.GetPosition() + offset);
                tracer.Process(tracer.GetPosition(), count, new bool[2]);
            }
        }

        public int GetFlag()
        {
            return tracer != null ? tracer.GetRangeStart() : 0;
        }

        public int OnReset()
        {
            return tracer != null ? tracer.GetRangeEnd() : 0;
        }
    }

    /// <summary>
    /// Where an XML security component sends its messages and progress. Its level is read as
    /// GetMode by the encryptor and as GetLimit by the signature verifier: 3 keeps every header.
    /// </summary>
    internal interface IProgressTracer
    {
        void Trace(string message, int level);

        void SetRangeStart(int start);

        void SetRangeEnd(int end);

        int GetRangeStart();

        int GetRangeEnd();

        int GetMode();

        long GetPosition();

        void SetPosition(long position);

        void Process(long position, int count, bool[] flags);

        void Replace(long position, int rangeStart, int rangeEnd, int start, int count, bool[] flags);

        int GetLimit();
    }
}
