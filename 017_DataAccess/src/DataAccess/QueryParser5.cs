using System;
using System.ServiceProcess;
using Community.CsharpSqlite;

namespace DataAccess
{
    internal sealed class QueryParser5
    {
        private ByteBuffer6 nameBuffer;
        private ByteBuffer6 commandBuffer;
        private int number;
        private PageHandle.StateHolder state;

        static QueryParser5()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public QueryParser5()
        {
            this.state = new PageHandle.StateHolder();
            this.nameBuffer = new ByteBuffer6();
            this.state.Context = new ByteBuffer6();
            commandBuffer = new ByteBuffer6();
            this.FlushBuffers();
        }

        public void FlushBuffers()
        {
            number = -1;
            this.nameBuffer.Clear();
            this.state.Context.Clear();
            this.commandBuffer.Clear();
        }

        private void KeepRange(ByteBuffer6 buffer, int start, int end)
        {
            buffer.Slice(start, end);
        }
        private void DropPrefix(ByteBuffer6 buffer, int count)
        {
            buffer.Remove(count);
        }

        /// <summary>
        /// Returns 0 on success and 1 on a malformed query; every call starts from flushed buffers,
        /// so nothing from an earlier parse survives.
        /// </summary>
        public int ParseQuery(string query)
        {
            this.FlushBuffers();
            ByteBuffer6 text = new ByteBuffer6();
            text.SetText(query);

            if (text.Contains(nsoftware.IPWorks.ECertMgr.GetString(12, 3, 675265717)))
            {
                return this.ParseAssignment(text.GetText());
            }

            int open = text.IndexOf(MelmeTro.Formatters.toitalic.GetString(991545752, 'y', 2));
            int close = text.IndexOf(StringResolver.DecodeString(5L, null, 994157580, 1));

            // With no opening bracket, a stray closing bracket is an error; otherwise the whole
            // trimmed query is the command.
            if (open < 0)
            {
                if (close >= 0)
                {
                    return 1;
                }
                this.commandBuffer.SetText(query);
                this.commandBuffer.Trim();
                return 0;
            }

            // A closing bracket before or at the opening one is malformed and returns 1, leaving
            // the command buffer empty from the flush.
            if (close <= open)
            {
                return 1;
            }

            ByteBuffer6 arguments = new ByteBuffer6();
            this.commandBuffer.SetText(query);
            this.KeepRange(this.commandBuffer, 0, open);
            this.commandBuffer.Trim();
            arguments.SetText(query);
            this.KeepRange(arguments, open + 1, close);
            arguments.Trim();
            // Anything left after the closing bracket makes the whole query invalid, so the
            // command is cleared before returning 1.
            this.DropPrefix(text, close + 1);
            text.Trim();

            if (text.GetLength() > 0)
            {
                this.commandBuffer.Clear();
                return 1;
            }

            if (!arguments.Contains(nsoftware.IPWorks.ECertMgr.GetString(13, 6, 675265712)))
            {
                return this.ParseNumber(arguments.GetText());
            }
            return this.ParseAssignment(arguments.GetText());
        }

        public bool HasMatches()
        {
            return number > 0;
        }

        /// <summary>
        /// True only when both a name and a value were parsed, so a bare name never triggers
        /// per-record value matching.
        /// </summary>
        public bool TryAdvance()
        {
            if (this.nameBuffer.GetLength() <= 0)
            {
                return false;
            }
            return this.state.Context.GetLength() > 0;
        }

        public bool HasPending()
        {
            bool pending = this.commandBuffer.GetLength() > 0;
            return pending;
        }

        public string GetText()
        {
            return this.commandBuffer.GetText();
        }

        public int CurrentCount()
        {
            return number;
        }

        public bool MatchRecord(QueryExecutor3 record)
        {
            ByteBuffer6 row = new ByteBuffer6();
            if (!record.TryParseRow(this.nameBuffer.GetText(), row))
            {
                return false;
            }
            return row.EqualsText(this.state.Context.GetText());
        }

        /// <summary>
        /// A record passes when its label equals the command or starts with the decoded prefix
        /// followed by the command.
        /// </summary>
        public bool ValidateRecord(QueryExecutor3 record)
        {
            if (this.commandBuffer.EqualsText(record.ReadLabel()))
            {
                return true;
            }

            ByteBuffer6 label = new ByteBuffer6();
            label.AppendText(record.ReadLabel());
            ByteBuffer6 prefix = new ByteBuffer6();
            prefix.AppendText(ResponseParser.DecodeStringFromTable(1, 851956695, '\x008c'));
            prefix.AppendText(this.commandBuffer.GetText());

            // The label must be strictly longer than the prefix, so an exact prefix match with
            // nothing after it does not count.
            if (prefix.GetLength() >= label.GetLength())
            {
                return false;
            }
            return label.StartsWith(prefix.GetText());
        }

        private int ParseAssignment(string expression)
        {
            ByteBuffer6 text = new ByteBuffer6();
            text.SetText(expression);

            if (!text.Contains(nsoftware.IPWorks.ECertMgr.GetString(14, 0, 675265718)))
            {
                this.nameBuffer.Clear();
                this.state.Context.Clear();
                return 1;
            }

            // Only an '=' after the first character counts; an empty name (separator at 0) is
            // rejected and both name and value are cleared.
            int separator = text.IndexOf("=");
            if (separator <= 0)
            {
                this.nameBuffer.Clear();
                this.state.Context.Clear();
                return 1;
            }

            this.nameBuffer.SetText(text.GetText());
            this.state.Context.SetText(text.GetText());
            // The name is taken from index 1, not 0, so the first character of the expression is
            // skipped along with the part from the separator on.
            this.KeepRange(this.nameBuffer, 1, separator);
            // The value is everything after the '=', so "x=5" leaves "5" here.
            this.DropPrefix(this.state.Context, separator + 1);
            this.nameBuffer.Trim();
            this.state.Context.Trim();

            if (this.state.Context.Contains(StringResolver.DecodeString(10L, null, 994163252, 2))
                && this.state.Context.StartsWith(StringResolver.DecodeString(15L, null, 994163251, 5)))
            {
                // When the value passes both checks, the quote character is stripped from its
                // ends; any other value is kept as written and still returns 0.
                this.state.Context.TrimChar('"');
                return 0;
            }

            if (this.state.Context.Contains(StringResolver.DecodeString(5L, null, 994161535, 7))
                && this.state.Context.StartsWith(StringResolver.DecodeString(12L, null, 994161528, 0)))
            {
                this.state.Context.TrimChar('\'');
                return 0;
            }

            return 0;
        }

        private int ParseNumber(string expression)
        {
            ByteBuffer6 text = new ByteBuffer6();
            text.SetText(expression);
            this.number = text.ToInt32();

            // Positions count from 1, so zero, negatives and text that converts to a non-positive
            // value are rejected and reset to -1, which HasMatches treats as no position.
            if (this.number <= 0)
            {
                this.number = -1;
                return 1;
            }
            return 0;
        }
    }

    internal sealed class ResultCursor3
    {
        private QueryExecutor3 currentRecord;
        private int recordCount;
        private int matchCount;
        private int rowCount;
        private MelmeTro.core.ADODaemonDSFactory.StatementState state;

        static ResultCursor3()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public ResultCursor3()
        {
            this.state = new MelmeTro.core.ADODaemonDSFactory.StatementState();
            this.state.Statement = new ByteBuffer6();

            this.Initialize();
        }

        public void Initialize()
        {
            this.state.Statement.Clear();
            recordCount = 0;
            matchCount = 0;
            // Row count starts at -1 so an unset count stays distinct from an empty result of
            // zero.
            rowCount = -1;
            this.state.Record = null;
            currentRecord = null;
        }

        public int GetRowCount()
        {
            return rowCount;
        }

        public QueryExecutor3 GetRecord()
        {
            return this.state.Record;
        }

        public QueryExecutor3 TakeRecord()
        {
            QueryExecutor3 result = currentRecord;
            return result;
        }

        public void SetRowCount(int count)
        {
            rowCount = count;
        }

        public void SetRecord(QueryExecutor3 record)
        {
            state.Record = record;
        }

        public void ExecuteStatement(string statement)
        {
            this.state.Statement.SetText(statement);
        }

        /// <summary>
        /// Every record raises recordCount, but matchCount rises only when a statement is set and
        /// the record satisfies it, so matchCount never exceeds recordCount.
        /// </summary>
        public void MoveNext(QueryExecutor3 record)
        {
            currentRecord = record;

            recordCount++;

            if (this.state.Statement.GetLength() > 0
                && this.MatchesStatement(record, this.state.Statement.GetText()))
            {
                this.matchCount++;
            }
        }

        /// <summary>
        /// Only the record most recently passed to MoveNext can match, since both counters describe
        /// the cursor's position at that record.
        /// </summary>
        public bool Matches(QueryExecutor3 record, QueryParser5 parser)
        {
            if (currentRecord != record)
                return false;

            if (parser.HasPending() && !MatchesStatement(record, parser.GetText()))
                return false;

            // With a command set, the position is compared with the count of matching records;
            // without one, with the count of all records seen.
            if (parser.HasMatches())
            {
                if (parser.HasPending())
                {
                    // Positions are 1-based and counters rise before this check, so a position of
                    // 2 accepts the second counted record.
                    if (matchCount != parser.CurrentCount())
                        return false;
                }
                else if (recordCount != parser.CurrentCount())
                {
                    return false;
                }
            }

            // Without a name=value condition the record matches once the command and position
            // checks pass.
            if (!parser.TryAdvance())
                return true;

            return parser.MatchRecord(record);
        }

        private bool MatchesStatement(QueryExecutor3 record, string statement)
        {
            ByteBuffer6 text = new ByteBuffer6();
            text.SetText(statement);

            if (text.EqualsText(record.ReadLabel()))
                return true;

            ByteBuffer6 label = new ByteBuffer6();
            label.AppendText(record.ReadLabel());

            ByteBuffer6 prefix = new ByteBuffer6();
            prefix.AppendText(ResponseParser.DecodeStringFromTable(1, 851956695, '\x000E'));
            prefix.AppendText(text.GetText());

            // The label must be longer than the prefix for a prefix match; equal lengths were
            // already handled by the exact comparison above.
            if (prefix.GetLength() >= label.GetLength())
                return false;

            return label.StartsWith(prefix.GetText());
        }
    }
}
