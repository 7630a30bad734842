/*
 * Turns buffered parser input into start-element, end-element, character and ignorable-whitespace
 * events, sent to header.Events, while keeping a stack of open element names in header.Source.
 * ProcessInput and RunStateMachine take the text between bufferStart and header.Retries and handle
 * it according to a mode number. ProcessAttribute pushes a name and raises a start event, and
 * ProcessElementName decides whether to pop that stack and when to raise the end event. When
 * isClosed is set, a few fixed names also refresh offset, the source marker and currentName.
 * IntStack2 is an int stack whose array doubles as it fills.
 */
namespace DataAccess
{
    using System;
    using TDS.Core;

    internal sealed partial class ColumnReader3 : ConnectionHandler2
    {
        private static int[] CharClasses;

        /// <summary>
        /// Handles the pending text slice for the given mode, then moves bufferStart up to
        /// header.Retries so the next call starts after it; modes other than 0, 1 and 2 only move
        /// that start.
        /// </summary>
        private void RunStateMachine(int mode)
        {
            switch (mode)
            {
                case 0:
                    // Text is read only when the slice spans more than one position: with
                    // bufferStart 10, Retries 12 gives 2 and is read, while Retries 11 gives 1 and
                    // is skipped, though bufferStart still advances to 11.
                    if (this.header.Retries - this.bufferStart > 1)
                    {
                        // A modeFlags value of zero reads the value as it stands; any other value
                        // decodes it from the raw buffer, ending one position before Retries.
                        string strValue = this.modeFlags == 0
                            ? this.ReadCurrentValue()
                            : this.ReadEscapedValue(this.buffer, this.bufferStart, this.header.Retries - 1);
                        this.SendCharacters(strValue);
                        if (this.CurrentBinder != null)
                        {
                            // The same text goes to the events and, when a binder is active, is
                            // also collected in its buffer.
                            this.CurrentBinder.Buffer.Append(strValue);
                            // With KeepAlive on, a binder buffer that is still empty after the
                            // append has its Rank reset to zero.
                            if (this.header.KeepAlive && this.CurrentBinder.Buffer.GetLength() == 0)
                            {
                                this.CurrentBinder.Rank = 0;
                            }
                        }
                    }
                    break;

                case 1:
                    if (this.header.Retries - this.bufferStart > 1)
                    {
                        this.SendIgnorableWhitespace(this.ReadCurrentValue());
                    }
                    break;

                // Mode 2 has no length check, so ProcessAttribute runs even for an empty slice.
                case 2:
                    this.ProcessAttribute(this.ReadCurrentValue());
                    break;
            }

            this.bufferStart = this.header.Retries;
        }

        private void ProcessInput(int mode, int position)
        {
            // In synchronous character mode the source marker is set to the position before the
            // slice is consumed by RunStateMachine.
            if (!this.header.IsAsync && mode == 0)
            {
                this.header.Source.SetMarker(position);
                if (this.isClosed)
                {
                    this.offset = position;
                    string current = this.header.Source.PeekString() as string;
                    // currentName becomes one shared decoded value when the top of the stack
                    // matches either of two fixed names; otherwise it is that top entry.
                    this.currentName = SmpSessionTable.KeysEqual<string, string>(current, nsoftware.IPWorks.ECertMgr.Ⴍ(mode, 7, 675264714), 'N', ' ')
                                       || SmpSessionTable.KeysEqual<string, string>(current, MelmeTro.Formatters.toitalic.Ⴃ(991545753, '0', 3), 'ũ', 'ć')
                        ? ResponseParser.DecodeStringAlternate(4, 333513046, 'Ø')
                        : current;
                }
            }

            this.RunStateMachine(mode);
        }

        private void ProcessAttribute(string name)
        {
            if (!this.header.IsAsync)
            {
                // The name is pushed first, so the stack depth already includes it when the steps
                // below read it.
                this.header.Source.Push(name);
                if (this.UseProxy)
                {
                    // With UseProxy set, the entry just pushed gets an int of -1 for one fixed
                    // name and 0 for every other name.
                    this.header.Source.SetTopInt(SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.Formatters.toitalic.Ⴃ(991545755, ';', 1), 'j', '\u0004') ? -1 : 0);
                }

                // When isClosed is set, only the two matching names update offset and
                // currentName. Every other name skips that work, but the start event still fires.
                if (this.isClosed
                    && (SmpSessionTable.KeysEqual<string, string>(name, nsoftware.IPWorks.ECertMgr.Ⴍ(0, 3, 675264718), 'ɀ', 'Ȯ')
                        || SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.Formatters.toitalic.Ⴃ(991545752, 'p', 2), 'Ģ', 'Ō')))
                {
                    this.offset = SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.Formatters.toitalic.Ⴃ(991545754, 'Ô', 0), '\u008D', 'ã') ? 1 : 0;
                    this.header.Source.SetMarker(this.offset);
                    // Depth minus 2 reaches the entry below the name just pushed; with depth 3
                    // after the push, index 1 is read.
                    string parent = this.header.Source.GetString(this.header.Source.GetDepth() - 2) as string;
                    this.currentName = SmpSessionTable.KeysEqual<string, string>(parent, nsoftware.IPWorks.ECertMgr.Ⴍ(7, 6, 675264715), '¥', 'Ë')
                                       || SmpSessionTable.KeysEqual<string, string>(parent, MelmeTro.Formatters.toitalic.Ⴃ(991545753, 'a', 3), 'Ə', 'ǡ')
                        ? ResponseParser.DecodeStringAlternate(4, 333513046, 'Ø')
                        : parent;
                }
            }

            this.SendStartElement(name);
        }

        private void ProcessElementName(string name)
        {
            if (!this.header.IsAsync && this.header.Source.GetDepth() > 0)
            {
                // With PreserveTimestamps set, the end event fires before the stack is changed,
                // and only when not async with a non-empty stack; otherwise it fires at the end of
                // the method.
                if (this.PreserveTimestamps)
                {
                    this.SendEndElement(name);
                }

                // Pop stays true when CanRead is off, so the top entry is removed without any name
                // check.
                bool pop = true;
                if (this.header.CanRead)
                {
                    string top = this.header.Source.PeekString() as string;
                    // A top entry equal to the closing name is always popped; the branches below
                    // handle mismatches for particular closing names.
                    if (SmpSessionTable.KeysEqual<string, string>(top, name, 'ψ', 'Φ'))
                    {
                        pop = true;
                    }
                    else if (SmpSessionTable.KeysEqual<string, string>(name, StringResolver.DecodeString(2L, null, 994157573, 8), '·', 'Ù'))
                    {
                        pop = !SmpSessionTable.KeysEqual<string, string>(top, MelmeTro.Formatters.toitalic.Ⴃ(991545756, '-', 6), 'Ϋ', 'υ');
                    }
                    else if (!SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringAlternate(2, 333518266, 'Ó'), 'µ', 'Û'))
                    {
                        // A mismatched name that is not one of the two special closing names
                        // leaves the stack untouched.
                        pop = false;
                    }
                    else
                    {
                        // For the other special closing name, the stack is popped unless the top
                        // is one of two fixed names.
                        pop = !(SmpSessionTable.KeysEqual<string, string>(top, nsoftware.IPWorks.ECertMgr.Ⴍ(9, 3, 675264718), 'Ε', 'ϻ')
                                || SmpSessionTable.KeysEqual<string, string>(top, MelmeTro.Formatters.toitalic.Ⴃ(991545754, 'S', 0), '·', 'ϩ'));
                    }
                }

                if (pop)
                {
                    this.header.Source.Pop();
                }

                // When isClosed is set, only the two matching names update offset and
                // currentName. The end event still fires for every other name.
                if (this.isClosed
                    && (SmpSessionTable.KeysEqual<string, string>(name, StringResolver.DecodeString(0L, null, 994157578, 7), '̼', '͒')
                        || SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringAlternate(7, 333518271, '\u000E'), 'ȥ', 'ɋ')))
                {
                    // offset becomes 1 for one of the two names and 0 for the other, and the
                    // marker is set to match.
                    this.offset = SmpSessionTable.KeysEqual<string, string>(name, StringResolver.DecodeString(8L, null, 994157579, 6), 'n', '\0') ? 1 : 0;
                    this.header.Source.SetMarker(this.offset);
                    // This reads the top entry after any pop, so it reflects the element that now
                    // encloses the closed one.
                    string current = this.header.Source.PeekString() as string;
                    this.currentName = SmpSessionTable.KeysEqual<string, string>(current, MelmeTro.Formatters.toitalic.Ⴃ(991545756, '\u009F', 6), 'ρ', 'ί')
                                       || current.Equals(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 6, 675264715))
                        ? ResponseParser.DecodeStringAlternate(4, 333513046, '\u0083')
                        : current;
                }
            }

            // End events that were not sent early are sent here, after the stack work, whatever
            // the async state or depth.
            if (!this.PreserveTimestamps)
            {
                this.SendEndElement(name);
            }
        }

        private bool IsReservedName(string name)
        {
            // Only a BufferSize of 2 checks the name; every other size accepts it.
            if (this.header.BufferSize == 2)
            {
                return QueryParser2.IsQualifiedName(name);
            }

            return true;
        }

        public void SendCharacters(string text)
        {
            // Each Send method and FireError forwards to header.Events and does nothing when no
            // events object is attached.
            if (this.header.Events != null)
            {
                this.header.Events.FireCharacters(text);
            }
        }

        public void SendEndElement(string name)
        {
            if (this.header.Events != null)
            {
                this.header.Events.FireEndElement(name);
            }
        }

        public override void FireError(int code, string description)
        {
            if (this.header.Events != null)
            {
                this.header.Events.FireError(code, description);
            }
        }

        public void SendIgnorableWhitespace(string text)
        {
            if (this.header.Events != null)
            {
                this.header.Events.FireIgnorableWhitespace(text);
            }
        }

        public void SendStartElement(string name)
        {
            if (this.header.Events != null)
            {
                this.header.Events.FireStartElement(name);
            }
        }

        public void Reset()
        {
        }

        public void Flush()
        {
        }

        static ColumnReader3()
        {
            QueryNormalizer2.RegisterResourceResolver();

            // Filled once when the type is first initialized, right after the resolver
            // registration above.
            CharClasses = new int[] { 8, 8, 8, 8, 8, 8, 8, 8, 8, 1, 1, 8, 1, 1, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 1, 8, 8, 8, 8, 8, 8,
                8, 8, 8, 8, 2, 4, 2, 2, 8, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 2, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8,
                8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 4, 8, 8, 8, 8, 8, 8, 8, 2, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8,
                8, 8, 4, 8, 8 };
        }
    }

    /// <summary>
    /// Holds ints in a BlockBuffer whose Values array and Count are managed here, with capacity
    /// tracking the array length.
    /// </summary>
    internal sealed class IntStack2
    {
        private int capacity;

        private nsoftware.IPWorksEncrypt.DefaultEAESEvents.BlockBuffer items;

        public void Clear()
        {
            this.items.Count = 0;
        }

        public void Push(int value)
        {
            // The value is written at Count before growing, so the array must already have a free
            // slot; the growth step below keeps one free.
            this.items.Values[this.items.Count++] = value;
            // Growth happens as soon as the array becomes full: the 16th push raises capacity to
            // 32 and copies all 16 values.
            if (this.items.Count == this.capacity)
            {
                this.capacity *= 2;
                int[] grown = new int[this.capacity];
                TimeHelper.CopyBlock(this.items.Values, 0, grown, 0, this.items.Count);
                this.items.Values = grown;
            }
        }

        public int Pop()
        {
            // Count is decremented first, so the value returned is the last one pushed.
            return this.items.Values[--this.items.Count];
        }

        public int Peek()
        {
            // Returns the last value pushed without changing Count.
            return this.items.Values[this.items.Count - 1];
        }

        public int Count()
        {
            return this.items.Count;
        }

        /// <summary>
        /// Starts with a 16-slot array and an empty count.
        /// </summary>
        public IntStack2()
        {
            this.items = new nsoftware.IPWorksEncrypt.DefaultEAESEvents.BlockBuffer();
            this.items.Values = new int[16];
            this.capacity = 16;
            this.items.Count = 0;
        }

        static IntStack2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
