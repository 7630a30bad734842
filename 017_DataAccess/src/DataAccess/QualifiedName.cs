/*
 * Holds one qualified name as four public strings (prefix, local name, namespace URI and full
 * name) and tests a candidate name against it. MatchesName tries the full name, then the local
 * name, then the string built by BuildQualifiedName, each through Converter.GetEqualsIgnoreCase.
 * ParseState is a separate field holder for parser state with no behaviour of its own.
 */
namespace DataAccess
{
    internal sealed class QualifiedName
    {
        public string LocalName;

        public string Prefix;

        public string NamespaceUri;

        public string FullName;

        /// <summary>
        /// Arguments run prefix, local name, namespace URI, full name, so the first argument goes
        /// to Prefix, not LocalName.
        /// </summary>
        public QualifiedName(string A_0, string A_1, string A_2, string A_3)
        {
            this.LocalName = A_1;
            this.Prefix = A_0;
            this.NamespaceUri = A_2;
            this.FullName = A_3;
        }

        public QualifiedName()
        {
            this.LocalName = ResponseParser.Encode(6, (int)333513044, '\u009d');
            this.Prefix = ResponseParser.Encode(7, (int)333513045, 'µ');
            this.NamespaceUri = ResponseParser.Encode(2, (int)333513040, 'f');
            this.FullName = ResponseParser.Encode(6, (int)333513044, '}');
        }

        /// <summary>
        /// The one argument becomes both LocalName and FullName, while Prefix and NamespaceUri get
        /// fixed strings from ResponseParser.Encode.
        /// </summary>
        public QualifiedName(string A_0)
        {
            this.LocalName = A_0;
            this.Prefix = ResponseParser.Encode(2, (int)333513040, '4');
            this.NamespaceUri = ResponseParser.Encode(5, (int)333513047, 'Ï');
            this.FullName = A_0;
        }

        static QualifiedName()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// The checks short-circuit, so BuildQualifiedName runs only when neither FullName nor
        /// LocalName matched.
        /// </summary>
        public bool MatchesName(string A_0)
        {
            return MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(this.FullName, A_0)
                || MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(this.LocalName, A_0)
                || MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(A_0, this.BuildQualifiedName());
        }

        public string BuildQualifiedName()
        {
            string value = this.LocalName;
            // skipSeparator is true when Evaluate on NamespaceUri yields zero or less, or when
            // NamespaceUri matches the fixed encoded string; only otherwise is another encoded
            // string joined in front of LocalName.
            bool skipSeparator = execmodel.ExistsExecutor.Evaluate<string>(this.NamespaceUri, 'd', 'P') <= 0
                || StringMatcher2.Matches<string, string>(this.NamespaceUri, ResponseParser.Encode(0, (int)333515552, 'ì'), '͂', '̣');
            if (!skipSeparator)
            {
                value = QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.Encode(2, (int)333515554, 'ö'), value, 682, 700);
            }
            // NamespaceUri is put in front even when the join is skipped; a null NamespaceUri adds
            // nothing, because C# string concatenation treats null as empty.
            return this.NamespaceUri + value;
        }

        /// <summary>
        /// Fields are read and written directly by whoever holds an instance, and the constructor
        /// leaves every one at its default of zero, false or null.
        /// </summary>
        internal sealed class ParseState
        {
            internal int Position;

            internal int Length;

            internal bool IsComplete;

            internal string Name;

            internal byte[] Data;

            internal byte[] Buffer;

            internal ByteBuffer2 CurrentToken;

            internal bool IsClosed;

            internal byte[] Scratch;

            internal bool IsEscaped;

            internal int Depth;

            internal bool HasValue;

            internal object Value;

            internal EntryCache2 Attributes;

            internal string Prefix;

            internal bool IsEmpty;

            internal string Text;

            internal bool IsDeclared;

            internal bool IsStandalone;

            internal bool IsResolved;

            internal ByteBuffer2 PendingToken;

            internal string Encoding;

            internal string Version;

            internal bool HasDoctype;

            internal ParseState()
            {
            }
        }
    }
}
