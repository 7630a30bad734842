/*
 * Tokenizes JSON text that arrives in segments and reports what it finds to an optional ILogSink
 * given to the constructor. AppendSegment joins each segment onto the retained buffer and keeps
 * calling Tokenize until base.Offset reaches the end of the new text. EmitToken cuts tokens from
 * the buffer between parseState.Position and base.Offset and passes them to the sink callbacks.
 * When parseState.IsQuoted is set, finished values are attached into a ParseNode tree through
 * CurrentNode; otherwise scope names are pushed onto and matched against the parseState.Context
 * stack. ResolveNode finds nodes by path, starting from CurrentNode or PendingNode.
 */
using System;
using MelmeTro;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    internal sealed partial class JsonParser : ConnectionBuffer
    {
        private static int[] CharClasses = new int[]{
                /* 0x00 */
            8,8,8,8,8,8,8,8,8,1,1,8,1,1,8,8,
                /* 0x10 */
            8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,8,
                /* 0x20 */
            1,8,8,8,8,8,8,8,8,8,8,2,4,2,2,8,
                /* 0x30 */
            2,2,2,2,2,2,2,2,2,2,8,8,8,8,8,8,
                /* 0x40 */
            8,8,8,8,8,2,8,8,8,8,8,8,8,8,8,8,
                /* 0x50 */
            8,8,8,8,8,8,8,8,8,8,8,8,8,4,8,8,
                /* 0x60 */
            8,8,8,8,8,2,8,8,8,8,8,8,8,8,8,8,
                /* 0x70 */
            8,8,8,8,8,8,8,8,8,8,8,8,8,4,8,8
    };
        /// <summary>
        /// Scope stack that Reset clears before each parse.
        /// </summary>
        private IntStack scopes;
        protected internal ParseNode CurrentNode;
        protected internal ParseNode PendingNode;
        private int state;
        private string buffer;
        private string quoteText;
        private bool rawStrings;
        private bool atStart;
        private char lastChar;
        private bool strictMode;
        private bool trailing;
        /// <summary>
        /// Holds most of the parser state: the sink (Token), the scope stack (Context), the token
        /// start (Position) and the mode flags read by the methods below.
        /// </summary>
        private TextStreamFormatter.ParseState parseState;

        /// <summary>
        /// Registers the resource resolver once, before any instance is built.
        /// </summary>
        static JsonParser()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Only an ILogSink argument is kept as the sink; any other value leaves Token null, and
        /// then every report method does nothing.
        /// </summary>
        public JsonParser(object a, object b) : base(b)
        {
            this.parseState = new TextStreamFormatter.ParseState();
            this.scopes = new IntStack();
            this.parseState.Context = (StringStack)null;
            this.CurrentNode = null;
            this.PendingNode = null;
            base.Offset = 0;
            this.state = 0;
            this.buffer = null;
            this.quoteText = ResponseParser.DecodeStringAlternate(0, 333513042, '\u009D');
            this.Limit = 0;
            this.parseState.Length = 0;
            this.rawStrings = false;
            this.parseState.IsEscaped = false;
            this.parseState.Index = 0;
            this.parseState.IsQuoted = false;
            this.atStart = true;
            this.lastChar = '\0';
            this.parseState.IsFirst = false;
            this.parseState.IsLast = false;
            this.strictMode = false;
            this.Paused = false;
            this.Closing = false;
            this.parseState.IsNull = true;
            this.Flushed = false;
            this.Disposed = false;
            this.trailing = false;
            this.parseState.Token = (ILogSink)null;
            // Token is set before Reset runs, so the label that Reset reports already reaches the
            // sink.
            if (a is ILogSink)
            {
                this.parseState.Token = a as ILogSink;
            }
            this.Reset();
        }
        /// <summary>
        /// Puts the parse back at its start and empties the buffer, scopes and nodes; Position goes
        /// to 1, not 0.
        /// </summary>
        private void Reset()
        {
            this.lastChar = '\0';
            this.Limit = 0;
            base.Offset = 0;
            this.state = 0;
            this.parseState.IsFirst = false;
            this.parseState.IsLast = false;
            this.scopes.Reset();
            this.parseState.Context = (StringStack)null;
            this.parseState.Position = 1;
            this.buffer = null;
            this.CurrentNode = null;
            this.PendingNode = null;
            ((DeferredResult)this).SetLabel(ResponseParser.DecodeStringFromTable(2, 851957642, '¯'));
        }
        /// <summary>
        /// Handles one named setting here and passes every other setting on to the base class. A
        /// query returns the IsNull flag as text; an assignment stores the setting's boolean
        /// through SetKeepOpen and returns a fixed reply.
        /// </summary>
        protected internal override string ReadSettingValue(MelmeTro.core.ConfigSetting a)
        {
            object obj;
            if (a.Matches(nsoftware.IPWorks.ECertMgr.Ⴍ(10, 5, 675273983)))
            {
                if (a.IsQuery())
                {
                    obj = SubExpressionWrapper.ToText<object>((object)this.IsFlagSet(), 'ψ', 907);
                }
                else
                {
                    SetKeepOpen(a.GetValueAsBoolean());
                    obj = ResponseParser.DecodeStringAlternate(1, 333513043, '_');
                }
            }
            else
                obj = base.ReadSettingValue(a);
            return (string)obj;
        }
        /// <summary>
        /// Chooses the mode used by EndValue, PushToken and CloseScope: true builds the node tree,
        /// false uses the scope stack.
        /// </summary>
        public void SetCursorFlag(bool a)
        {
            this.parseState.IsQuoted = a;
        }
        /// <summary>
        /// The stored flag decides whether AppendSegment concatenates onto the whole old buffer or
        /// rebuilds it.
        /// </summary>
        public void SetKeepOpen(bool a)
        {
            this.parseState.IsNull = a;
        }
        /// <summary>
        /// Closing is later passed to ParseNode.Parse as its third argument.
        /// </summary>
        public void SetLenient(bool a)
        {
            this.Closing = a;
        }
        public bool IsFlagSet()
        {
            return this.parseState.IsNull;
        }
        public ParseNode SetFilePath(string a)
        {
            return (ParseNode)this.ResolveNode(a, false);
        }
        /// <summary>
        /// Starts from PendingNode unless the path equals a particular marker string or no
        /// PendingNode exists; in those cases it starts from CurrentNode. With b false, the path is
        /// read by FieldReader; with b true, it is split into elements on a delimiter and also
        /// passes useCurrent and Closing. If there is no path left or no start node, the start node
        /// itself (or null) is returned.
        /// </summary>
        public ParseNode ResolveNode(string a, bool b)
        {
            object obj1 = this.PendingNode;
            bool useCurrent;
            if (!b)
            {
                FieldReader reader = new FieldReader();
                reader.Load(a);
                useCurrent = StringMatcher3.Matches<string, string>(a, ResponseParser.DecodeStringAlternate(1, 333518712, '%'), 'ɹ', 'ș') || this.PendingNode == null;
                if (useCurrent)
                    obj1 = this.CurrentNode;
                if (reader.HasNext() && obj1 as ParseNode != null)
                    obj1 = ((ParseNode)obj1).ResolveNode(reader);
            }
            else
            {
                useCurrent = StringMatcher3.Matches<string, string>(a, ResponseParser.DecodeStringAlternate(8, 333515560, 'z'), 'ʎ', 'ˮ') || this.PendingNode == null;
                StringEnumeration elements = new StringEnumeration(a, ResponseParser.DecodeStringAlternate(5, 333515557, '\u0085'));
                if (useCurrent)
                    obj1 = this.CurrentNode;
                if (elements.HasPendingElement() && obj1 as ParseNode != null)
                    obj1 = ((ParseNode)obj1).Parse(elements, useCurrent, this.Closing);
            }
            return obj1 as ParseNode;
        }
        /// <summary>
        /// With no buffer yet, the text becomes the buffer. With IsNull set, the text is appended
        /// to the whole old buffer. Otherwise only the old buffer trimmed at Position - 1 is kept,
        /// and Offset moves to where the new text begins.
        /// </summary>
        public void AppendSegment(string text)
        {
            object obj;
            if (this.buffer == null)
            {
                this.buffer = text;
            }
            else if (this.parseState.IsNull)
            {
                this.buffer = QueryPreparationStatement.ConcatenateValues<string, string>(this.buffer, text, 569, 559);
            }
            else
            {
                obj = (object)new ByteBuffer();
                ((ByteBuffer)obj).Append(ByteConverter.TrimToLength(this.buffer, this.parseState.Position - 1));
                // Position is reset here because the characters before it were dropped, so old
                // positions no longer fit the new buffer.
                this.parseState.Position = 1;
                base.Offset = ((ByteBuffer)obj).Length;
                ((ByteBuffer)obj).Append(text);
                this.buffer = ((ByteBuffer)obj).ToString();
            }
            // The loop ends only as Tokenize moves base.Offset forward. It stops once Offset
            // reaches the end of the appended text.
            int end = base.Offset + text.Length;
            while (end > base.Offset)
                this.Tokenize();
        }
        /// <summary>
        /// Linear scan of the range [i, end). It returns -1 when the character is absent or when i
        /// &gt;= end.
        /// </summary>
        private int IndexOfChar(char ch, string text, int i, int end)
        {
            for (int index = i; index < end; ++index)
            {
                if (ch == text[index])
                    return index;
            }
            return -1;
        }
        /// <summary>
        /// JSON转义反序列化
        /// </summary>
        private string Unescape(string text, int i, int end)
        {
            object obj;
            // One leading quote is skipped, and then one trailing quote if present. For example,
            // "ab" becomes the range ab.
            if (!this.rawStrings && i < end && text[i] == '"')
            {
                i++;
                if (i < end && text[end - 1] == '"')
                    end--;
            }
            if (end - i < 1)
                return ResponseParser.DecodeStringAlternate(4, 333513046, 'ª');
            // When IsEscaped is set, the range is returned as it is, with no escape handling.
            if (this.parseState.IsEscaped)
                return ByteConverter.SubstringRange(text, i, end);
            int index = this.IndexOfChar('\\', text, i, end);
            if (index < 0)
                return ByteConverter.SubstringRange(text, i, end);
            obj = (object)new ByteBuffer();
            while (index >= 0)
            {
                if (i < index)
                    ((ByteBuffer)obj).Append(ByteConverter.SubstringRange(text, i, index));
                // index now points at the escape letter, and i at the first character after it. A
                // backslash at the very end is kept as a literal backslash.
                index++;
                i = index + 1;
                if (index >= end)
                {
                    ((ByteBuffer)obj).Append('\\');
                    break;
                }
                // Example: a\nb is copied as "a", then the escape becomes a newline, then "b" is
                // copied by the tail append below. Unknown escapes keep both the backslash and the
                // letter.
                char ch = text[index];
                switch (ch)
                {
                    case '"':
                    case '/':
                    case '\\':
                        ((ByteBuffer)obj).Append(ch);
                        break;
                    case 'b':
                        ((ByteBuffer)obj).Append('\u0008');
                        break;
                    case 'f':
                        ((ByteBuffer)obj).Append('\u000C');
                        break;
                    case 'n':
                        ((ByteBuffer)obj).Append('\n');
                        break;
                    case 'r':
                        ((ByteBuffer)obj).Append('\r');
                        break;
                    case 't':
                        ((ByteBuffer)obj).Append('\t');
                        break;
                    case 'u':
                        if (index + 4 >= end)
                        {
                            ((ByteBuffer)obj).Append('\\');
                            ((ByteBuffer)obj).Append(ch);
                            break;
                        }
                        byte[] bytes = new byte[2];
                        bytes[0] = (byte)(MemoryQueryStatement.ParseNumber<string>(ByteConverter.SubstringRange(text, index + 1, index + 3), System.Globalization.NumberStyles.HexNumber, 145, 185) & 255);
                        bytes[1] = (byte)(MemoryQueryStatement.ParseNumber<string>(ByteConverter.SubstringRange(text, index + 3, index + 5), System.Globalization.NumberStyles.HexNumber, 942, 902) & 255);
                        ((ByteBuffer)obj).Append((char)((bytes[0] & 255) << 8 | bytes[1] & 255));
                        i += 4;
                        break;
                    default:
                        ((ByteBuffer)obj).Append('\\');
                        ((ByteBuffer)obj).Append(ch);
                        break;
                }
                index = this.IndexOfChar('\\', text, i, end);
            }
            // Copies whatever follows the last escape.
            if (i < end)
                ((ByteBuffer)obj).Append(ByteConverter.SubstringRange(text, i, end));
            return ((ByteBuffer)obj).ToString();
        }

        /// <summary>
        /// Scope mode records the offset on the context and closes the scope named by its top
        /// entry. Tree mode records base.Offset and the flags on CurrentNode and reports its text.
        /// A node with a parent is inserted into that parent, and CurrentNode moves up so the next
        /// value attaches one level higher; a root node stays current.
        /// </summary>
        private void EndValue(int c)
        {
            if (!this.parseState.IsQuoted)
            {
                this.parseState.Context.SetOffset(c);
                this.CloseScope(this.parseState.Context.Top());
                return;
            }
            this.CurrentNode.Marker = base.Offset;
            this.CurrentNode.SetFlags(c);
            this.SetLabel(this.CurrentNode.GetText());
            if (this.CurrentNode.GetParent() != null)
            {
                this.CurrentNode.GetParent().InsertAfter(this.CurrentNode);
                this.CurrentNode = this.CurrentNode.GetParent();
            }
        }

        /// <summary>
        /// The token runs from Position up to the bound base.Offset - 1.
        /// </summary>
        private string CurrentToken()
        {
            return ByteConverter.SubstringRange(this.buffer, this.parseState.Position, base.Offset - 1);
        }

        /// <summary>
        /// Kind 0 pushes the token, kind 1 reports it as a boolean, and kind 2 reports it as a key.
        /// Kinds 1 and 2 skip empty spans, for example Position 5 with Offset 6. Every kind then
        /// moves Position to Offset, so the next token starts after this one.
        /// </summary>
        private void EmitToken(int kind)
        {
            object value;
            switch (kind)
            {
                case 0:
                    this.PushToken(this.CurrentToken());
                    break;
                case 1:
                    if (base.Offset - this.parseState.Position > 1)
                        this.EmitBoolean(this.CurrentToken());
                    break;
                case 2:
                    if (base.Offset - this.parseState.Position > 1)
                    {
                        // Escape processing, including quote stripping, runs only when
                        // parseState.Length is non-zero; otherwise the raw substring is used.
                        value = this.parseState.Length == 0 ? this.CurrentToken() : this.Unescape(this.buffer, this.parseState.Position, base.Offset - 1);
                        this.EmitKey(value as string);
                        if (this.CurrentNode != null)
                            this.CurrentNode.Buffer5.Append((string)value);
                    }
                    break;
            }
            this.parseState.Position = base.Offset;
        }

        /// <summary>
        /// In scope mode the text is pushed as a new scope. While Flushed is set, its value is -1
        /// if the text equals a particular marker and 0 otherwise. The text is reported through
        /// EmitNull in both modes.
        /// </summary>
        private void PushToken(string text)
        {
            if (!this.parseState.IsQuoted)
            {
                this.parseState.Context.Push(text);
                if (this.Flushed)
                    this.parseState.Context.SetTopValue(SmpSessionTable.KeysEqual<string, string>(text, MelmeTro.Formatters.toitalic.Ⴃ(991545753, '*', 3), 'ˤ', 'ʊ') ? -1 : 0);
            }
            this.EmitNull(text);
        }

        /// <summary>
        /// The top scope is popped only when it equals text or forms one of two recognised pairs
        /// with it. Any other text is reported, unless Disposed is set, and the stack is left
        /// unchanged. In tree mode, or with an empty stack, text is only reported.
        /// </summary>
        private void CloseScope(string text)
        {
            object top;
            bool mismatch;
            if (this.parseState.IsQuoted || this.parseState.Context.Depth() <= 0)
            {
                if (!this.Disposed)
                    this.SetLabel(text);
                return;
            }
            if (this.Paused && this.Disposed)
                this.SetLabel(text);
            top = this.parseState.Context.Top();
            if (SmpSessionTable.KeysEqual<string, string>(top as string, text, '\u008D', 'ã'))
                mismatch = false;
            else if (SmpSessionTable.KeysEqual<string, string>(text, StringResolver.DecodeString(6L, null, 994157573, 8), 'ǁ', 'Ư') && SmpSessionTable.KeysEqual<string, string>(top as string, MelmeTro.Formatters.toitalic.Ⴃ(991545756, '÷', 6), 'ͅ', '̫'))
                mismatch = true;
            else if (SmpSessionTable.KeysEqual<string, string>(text, ResponseParser.DecodeStringAlternate(4, 333518268, '\u0001'), 'ʷ', '˙'))
                mismatch = SmpSessionTable.KeysEqual<string, string>((string)top, nsoftware.IPWorks.ECertMgr.Ⴍ(5, 8, 675264709), 'v', '\u0018') ? false : SmpSessionTable.KeysEqual<string, string>((string)top, MelmeTro.Formatters.toitalic.Ⴃ(991545746, '\u0011', 8), 'õ', '\u009B');
            else
            {
                if (!this.Disposed)
                    this.SetLabel(text);
                return;
            }
            // A recognised but unequal pair is reported only while Disposed is set; the scope is
            // popped either way.
            if (mismatch && this.Disposed)
                this.SetLabel(text);
            this.parseState.Context.Drop();
        }
        /// <summary>
        /// The next five methods each pass their argument to one ILogSink method and do nothing
        /// without a sink.
        /// </summary>
        public void EmitKey(string a)
        {
            if (this.parseState.Token == null)
                return;
            this.parseState.Token.LogInfo(a);
        }
        public void SetLabel(string a)
        {
            if (this.parseState.Token == null)
                return;
            this.parseState.Token.LogWarning(a);
        }
        public override void OnError(int code, string b)
        {
            if (this.parseState.Token == null)
                return;
            this.parseState.Token.LogEvent(code, b);
        }
        public void EmitBoolean(string a)
        {
            if (this.parseState.Token == null)
                return;
            this.parseState.Token.LogDebug(a);
        }
        public void EmitNull(string a)
        {
            if (this.parseState.Token == null)
                return;
            this.parseState.Token.LogError(a);
        }
    }
}
