/*
 * Walks a string one token at a time, where a token is a run of characters not found in a
 * delimiter string. Step and SkipDelimiters find where the next token starts and cache that
 * position in Current. ReadToken consumes the cached start, or skips afresh, and ScanToken finds
 * the token's end, using _lastChar as a quick filter before the delimiter lookup. The Finished
 * flag decides whether delimiter runs are skipped, and the reader flag decides whether a lone
 * delimiter is returned as its own token.
 */
namespace DataAccess
{
    // Splits a text into tokens separated by any of a set of delimiter characters.
    internal sealed class TokenReader : ResultCursor
    {
        private int _idx;
        private int _count;
        private string _connectionString;
        private bool _isBatch;
        private char _lastChar;

        /// <summary>
        /// _reader holds the current text in Text and the return-delimiters switch in Flag.
        /// </summary>
        private Remote.Common.CoreReader.ReaderSettings _reader;

        /// <summary>
        /// Runs once for the type, before the first instance is created.
        /// </summary>
        static TokenReader()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal TokenReader()
        {
            _reader = new Remote.Common.CoreReader.ReaderSettings();
            Finished = true;
            Initialize();
        }

        internal TokenReader(string text, string delimiters, bool returnDelimiters)
        {
            _reader = new Remote.Common.CoreReader.ReaderSettings();
            Finished = true;
            _idx = 0;
            // -1 marks that no lookahead position from Step is cached.
            Current = -1;
            _isBatch = false;
            _reader.Text = text;
            // _count bounds every scan over the text below.
            _count = execmodel.ExistsExecutor.ParseOrLength<string>(text, '͉', 'ͽ');
            this._connectionString = delimiters;
            _reader.Flag = returnDelimiters;
            UpdateMaxDelimiter();
            Finished = true;
        }

        // When set, runs of delimiters are skipped instead of producing empty tokens.
        public void SetEnabled(bool value)
        {
            Finished = value;
        }

        // Resets the reader to its default text and delimiters.
        public void Initialize()
        {
            _reader.Text = ResponseParser.DecodeStringAlternate(1, 333513043, '\u0093');
            _idx = 0;
            Current = -1;
            _isBatch = false;
            _count = 0;
            this._connectionString = ReturnValueCommand.DecodeTableEntry(1079389107, 12, 3, 9L);
            _reader.Flag = false;
            Finished = true;
        }

        // Starts reading the given text with the given delimiters.
        public void Open(string literal, string separator)
        {
            // Finished is left unchanged, so an earlier SetEnabled choice survives reopening,
            // while returning delimiters is switched off.
            _idx = 0;
            Current = -1;
            _isBatch = false;
            _reader.Text = literal;
            _count = execmodel.ExistsExecutor.ParseOrLength<string>(_reader.Text, 'ƥ', 'Ƒ');
            this._connectionString = separator;
            _reader.Flag = false;
            UpdateMaxDelimiter();
        }

        public string ReadValue()
        {
            return ReadToken();
        }

        // Stores the highest delimiter character for a quick range check.
        private void UpdateMaxDelimiter()
        {
            if (this._connectionString == null)
            {
                _lastChar = '\0';
                return;
            }

            char max = '\0';
            // Example: for delimiters " ,;" the maximum is ';' (0x3B), so any character above
            // 0x3B, such as a letter, is known not to be a delimiter without a lookup.
            for (int i = 0; i < execmodel.ExistsExecutor.ParseOrLength<string>(this._connectionString, '\u038D', 'ι'); i++)
            {
                char cur = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(this._connectionString, i, 'ǈ', 422);
                if (!(max >= cur))
                    max = cur;
            }
            _lastChar = max;
        }

        // Returns the first position at or after pos that is not a delimiter.
        private int SkipDelimiters(int pos)
        {
            // A null delimiter string is replaced before the lookups below use it.
            if (this._connectionString == null)
                this._connectionString = ResponseParser.DecodeStringAlternate(6, 333513044, '\u009E');

            int position = pos;
            if (Finished)
            {
                // Skipping happens only when delimiters are not returned as tokens; otherwise a
                // delimiter at pos must reach ScanToken.
                while (!_reader.Flag && position < _count)
                {
                    char cur = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(_reader.Text, position, 'ϸ', 918);
                    // The _lastChar comparison short-circuits the lookup for characters above
                    // every delimiter.
                    if (cur > _lastChar || Sha256Variant.IndexOfChar<string>(this._connectionString, cur, 1020, 906) < 0)
                        break;
                    position++;
                }
            }
            return position;
        }

        // Returns the position just past the token that starts at pos.
        private int ScanToken(int pos)
        {
            int position = pos;
            while (position < _count)
            {
                char cur = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(_reader.Text, position, '\u0013', 125);
                if (cur <= _lastChar && Sha256Variant.IndexOfChar<string>(this._connectionString, cur, 867, 789) >= 0)
                    break;
                position++;
            }

            // With delimiters returned, an empty scan means pos sits on a delimiter, which then
            // becomes a one-character token.
            if (_reader.Flag && pos == position)
            {
                char cur = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(_reader.Text, position, 'ɍ', 547);
                if (cur <= _lastChar && Sha256Variant.IndexOfChar<string>(this._connectionString, cur, 87, 33) >= 0)
                    position++;
            }
            return position;
        }

        // Returns whether another token is available.
        public bool Step()
        {
            // The start is cached in Current, so the following ReadToken does not skip again.
            Current = SkipDelimiters(_idx);
            return Current < _count;
        }

        // Returns the next token.
        public string ReadToken()
        {
            // Reuses the position Step cached, unless none is cached or _isBatch is set.
            _idx = (Current >= 0 && !_isBatch) ? Current : SkipDelimiters(_idx);
            _isBatch = false;
            Current = -1;

            // Past the end, a fixed string is returned rather than null.
            if (!(_idx < _count))
                return ResponseParser.DecodeStringAlternate(2, 333513040, 'U');

            int start = _idx;
            _idx = ScanToken(_idx);
            if (Finished)
                return StringDecoder.Substring(_reader.Text, start, _idx);

            // Without skipping, the delimiter that ended the token is consumed here. For "a,,"
            // followed by "b" with _count 4, the calls return "a" (_idx becomes 2), then an empty
            // token (the ',' at 2 stops the scan at once, _idx becomes 3), then "b".
            _idx++;
            return StringDecoder.Substring(_reader.Text, start, _idx - 1);
        }

        /// <summary>
        /// HasNext and ReadNext expose Step and ReadToken through ResultCursor, so callers should
        /// call HasNext before each ReadNext to reuse the cached start.
        /// </summary>
        public override bool HasNext()
        {
            return Step();
        }

        public override object ReadNext()
        {
            object a = ReadToken();
            return a;
        }
    }
}
