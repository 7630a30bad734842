namespace DataAccess
{
    /// <summary>
    /// The base of the XML security components (signer, encryptor, canonicalizer, the key and value
    /// validators): the tracer they share, messages to it at three levels, the progress range it
    /// keeps, and the text helpers they all use (015's XmlAlgorithmMapper under 017's names).
    /// </summary>
    internal class OptionParser : DataChannelBase
    {
        private IProgressTracer tracer;

        public OptionParser()
            : this(null, new object())
        {
        }

        public OptionParser(object a, object b)
            : base(b)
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

        public int GetFlag()
        {
            return tracer != null ? tracer.GetRangeStart() : 0;
        }

        public int OnReset()
        {
            return tracer != null ? tracer.GetRangeEnd() : 0;
        }

        public virtual void ResetState()
        {
            LoadRecord();
        }

        public virtual void LoadRecord()
        {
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

        int GetLimit();
    }
}
