/*
 * Stores named values in numbered slots: a name table maps each name to a slot index, and a slot
 * vector holds, per slot, null, a single string, or a JavaVector sequence of strings. Names get
 * the next free index when first stored and are lowercased unless the cache is case-sensitive.
 * Lookups try the exact name, then a lowercased form, then each pending key combined with the
 * name. AddKeyedValue, InsertAt and FillRange turn a single string into a sequence as repeated or
 * positional values arrive. DeepCopy, Snapshot and CopyFrom build or merge caches from others, and
 * ApplyFilter matches stored names against a ConnectionState2.
 */
namespace DataAccess
{
    using MelmeTro;
    using MelmeTro.core;
    using MelmeTro.core.j2cs;
    using System;

    /// <summary>
    /// Slot indexes handed out by PutKeyed and AddKeyedValue equal the name count at that moment,
    /// so they stay dense as long as names are only added through those methods and never removed.
    /// </summary>
    internal sealed class ValueCache
    {
        /// <summary>
        /// Created on the first AddKeyedValue call; holds slot indexes whose value was stored as
        /// null by AddKeyedValue, so that a later value for the same name becomes a sequence with
        /// the null kept in front.
        /// </summary>
        internal JavaVector<int> indexList = null;
        /// <summary>
        /// True while indexList may hold pending null slots; AddKeyedValue only searches indexList
        /// when this is set and clears it once the list is empty.
        /// </summary>
        internal bool isDirty = false;
        /// <summary>
        /// Holds the CaseSensitive flag and NameSlots, the table from name to boxed int slot index;
        /// every lookup casts the stored object back to int.
        /// </summary>
        private ByteTableHelper.StoreState state = new ByteTableHelper.StoreState();
        private JavaVector values;
        /// <summary>
        /// Prefixes that LookupIndex combines with an unqualified name when the plain name is not
        /// found, tried in vector order.
        /// </summary>
        private JavaVector pendingKeys;

        /// <summary>
        /// A new cache is case-insensitive, so names are lowercased on the way in.
        /// </summary>
        public ValueCache()
        {
            this.state.CaseSensitive = false;
            this.pendingKeys = new JavaVector();
            this.state.NameSlots = new JavaHashtable();
            this.values = new JavaVector();
        }

        public ValueCache(bool newConcat)
        {
            this.state.CaseSensitive = newConcat;
            this.pendingKeys = new JavaVector();
            this.state.NameSlots = new JavaHashtable();
            this.values = new JavaVector();
        }

        /// <summary>
        /// The given table and vectors are stored as they are, so the new cache and the caller
        /// share them and changes through either are seen by both.
        /// </summary>
        public ValueCache(bool newConcat, JavaHashtable names, JavaVector values, JavaVector seqValues)
        {
            this.state.CaseSensitive = newConcat;
            this.pendingKeys = seqValues;
            this.state.NameSlots = names;
            this.values = values;
        }

        /// <summary>
        /// Builds new containers: every name is copied with its slot index, and the slot vector is
        /// sized to match and filled position by position. Slot objects are put into the copy as
        /// they are, so sequence vectors are shared with the source. Pending keys are not copied;
        /// the copy starts with an empty list. A null source gives null.
        /// </summary>
        public static ValueCache DeepCopy(ValueCache c)
        {
            if (c == null)
            {
                return null;
            }
            ValueCache copy = new ValueCache(c.IsEnabled());
            JavaHashtable hashtable = copy.GetEntries();
            JavaEnumeration keys = (JavaEnumeration) ConfigParser.GetKeyEnumerator(c.state.NameSlots);
            while (keys.HasMoreElements())
            {
                string key = (string) keys.NextElement();
                int num = (int) c.state.NameSlots.Get(key);
                hashtable.Put(key, num);
            }
            JavaVector valueList = copy.GetValues();
            valueList.SetSize(c.values.Size());
            for (int i = 0; i < c.values.Size(); i++)
            {
                valueList.SetElementAt(c.values.ElementAt(i), i);
            }
            return copy;
        }

        /// <summary>
        /// Unlike DeepCopy, the snapshot reuses the source's name table, slot vector and pending
        /// keys, so writes to either cache show up in the other.
        /// </summary>
        public static ValueCache Snapshot(ValueCache c)
        {
            return new ValueCache(c.IsEnabled(), c.state.NameSlots, c.values, c.GetPendingKeys());
        }

        /// <summary>
        /// When both caches already hold names, the source's names are merged in through PutKeyed,
        /// in source slot order. Otherwise the name table, slot vector and pending keys are
        /// replaced by copies of the source's contents.
        /// </summary>
        public void CopyFrom(ValueCache c)
        {
            if (c == null)
            {
                return;
            }
            if ((c.state.NameSlots != null) && (c.state.NameSlots.Size() > 0) && (this.state.NameSlots != null) && (this.state.NameSlots.Size() > 0))
            {
                // Sizes the name array to cover every slot index up to the larger of the name
                // count and the slot count.
                int count = c.state.NameSlots.Size();
                if ((c.values != null) && (c.values.Size() > count))
                {
                    count = c.values.Size();
                }
                JavaVector extraNames = null;
                string[] names = new string[count];
                JavaEnumeration nameKeys = (JavaEnumeration) ConfigParser.GetKeyEnumerator(c.state.NameSlots);
                while (nameKeys.HasMoreElements())
                {
                    string name = (string) nameKeys.NextElement();
                    if (name == null)
                    {
                        continue;
                    }
                    int index = (int) c.state.NameSlots.Get(name);
                    // A slot index past that bound has no value to carry over, so the name is kept
                    // in extraNames and added later with a null value.
                    if (index >= count)
                    {
                        if (extraNames == null)
                        {
                            extraNames = new JavaVector();
                        }
                        extraNames.Add(name);
                    }
                    else
                    {
                        names[index] = name;
                    }
                }
                int valueCount = (c.values != null) ? c.values.Size() : 0;
                // PutKeyed reuses this cache's slot for a name it already has and appends new
                // names. For example, if the source has a at 0 and b at 1 with values x and y, and
                // this cache holds only b at 0, then b at 0 becomes y and a is added at 1 with x.
                for (int i = 0; i < count; i++)
                {
                    if (names[i] != null)
                    {
                        this.PutKeyed(names[i], (i < valueCount) ? c.values.ElementAt(i) : null);
                    }
                }
                if (extraNames != null)
                {
                    for (int i = 0; i < extraNames.Size(); i++)
                    {
                        this.PutKeyed((string) extraNames.Get(i), null);
                    }
                }
                return;
            }
            // Replace branch: each source entry is copied with its source slot index, and the
            // source's slots and pending keys are then copied, but only when the source vectors
            // are not null.
            if (this.state.NameSlots != null)
            {
                this.state.NameSlots.Clear();
            }
            else
            {
                this.state.NameSlots = new JavaHashtable();
            }
            JavaEnumeration keys = (JavaEnumeration) ConfigParser.GetKeyEnumerator(c.state.NameSlots);
            while (keys.HasMoreElements())
            {
                object key = keys.NextElement();
                this.state.NameSlots.Put(key, c.state.NameSlots.Get(key));
            }
            if (c.values != null)
            {
                if (values != null)
                {
                    values.Clear();
                }
                else
                {
                    values = new JavaVector();
                }
                foreach (object item in c.values)
                {
                    values.Add(item);
                }
            }
            if (c.pendingKeys != null)
            {
                if (pendingKeys != null)
                {
                    pendingKeys.Clear();
                }
                else
                {
                    pendingKeys = new JavaVector();
                }
                foreach (object item in c.pendingKeys)
                {
                    pendingKeys.Add(item);
                }
            }
        }

        /// <summary>
        /// Positions outside 0 to 4096 throw here, whereas SetValueAt ignores them without an
        /// error.
        /// </summary>
        public void StoreAt(string value, int requestedPosition)
        {
            if ((requestedPosition < 0) || (requestedPosition > 4096))
            {
                throw new MIRORELException(nsoftware.IPWorks.ECertMgr.Ⴍ(10, 6, 675253685), SQLBrokerSettingsBuilder.Concat2<object, object>(DaemonDataSourceFactory.ResolveName('i', 0, 1485114337, typeof(JsonStream)), requestedPosition, '>', 108));
            }
            this.SetValueAt(value, requestedPosition);
        }

        /// <summary>
        /// Despite its name, paramName is the value being stored: it is added to the sequence at
        /// position requestedPosition. A slot holding neither a string nor a sequence throws.
        /// </summary>
        public void FillRange(string paramName, int requestedPosition, int totalSeqCount)
        {
            if ((requestedPosition < 0) || (requestedPosition > 4096))
            {
                throw new MIRORELException(nsoftware.IPWorks.ECertMgr.Ⴍ(14, 3, 675253680), SQLBrokerSettingsBuilder.Concat2<object, object>(DaemonDataSourceFactory.ResolveName(' ', 7, 1485114342, typeof(CellReader)), requestedPosition, 'ķ', 357));
            }
            object current = this.values.Get(requestedPosition);
            if (current is string)
            {
                // With a count of zero the single string is replaced rather than turned into a
                // sequence.
                if (totalSeqCount == 0)
                {
                    this.SetValueAt(paramName, requestedPosition);
                    return;
                }
                // Padding places the new value at index totalSeqCount. For example, with the
                // current string s and a count of 3, the slot becomes s, null, null, paramName.
                JavaVector sequence = new JavaVector();
                sequence.Add((string) current);
                while (sequence.Size() < totalSeqCount)
                {
                    sequence.Add(null);
                }
                sequence.Add(paramName);
                this.SetValueAt(sequence, requestedPosition);
                return;
            }
            if (!(current is JavaVector))
            {
                throw new MIRORELException(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 6, 675253685), string.Concat(nsoftware.IPWorks.ECertMgr.Ⴍ(totalSeqCount, 8, 675269238), requestedPosition));
            }
            JavaVector existing = (JavaVector) current;
            // The padding only brings a short sequence up to totalSeqCount; when the sequence is
            // already longer, the value is appended after its last element.
            while (existing.Size() < totalSeqCount)
            {
                existing.Add(null);
            }
            existing.Add(paramName);
            this.SetValueAt(existing, requestedPosition);
        }

        /// <summary>
        /// Positions outside 0 to 4096 are dropped without an error, so a name registered at a slot
        /// past 4096 keeps no value. A shorter vector is grown to requestedPosition + 1 before the
        /// value is set.
        /// </summary>
        public void SetValueAt(object value, int requestedPosition)
        {
            if ((requestedPosition < 0) || (requestedPosition > 4096))
            {
                return;
            }
            if (this.values.Size() < requestedPosition + 1)
            {
                this.values.SetSize(requestedPosition + 1);
            }
            this.values.SetElementAt(value, requestedPosition);
        }

        /// <summary>
        /// Clears the stored value of each listed name but keeps the names and their slot indexes.
        /// A null list instead replaces the whole slot vector with an empty one.
        /// </summary>
        public void LoadFromVector(JavaVector paramNames)
        {
            if (paramNames == null)
            {
                this.values = new JavaVector();
                return;
            }
            for (int i = 0; i < paramNames.Size(); i++)
            {
                string paramName = this.state.CaseSensitive ? (string) paramNames.ElementAt(i) : ConfigParser.ToLowerInvariant((string) paramNames.ElementAt(i));
                // When the cache is not case-sensitive the name is already lowercased, so exact
                // lookup is asked for and the lowercase retry in FindIndex is skipped.
                int index = this.FindIndex(paramName, !this.state.CaseSensitive);
                if ((index != -1) && (this.values.Size() > index))
                {
                    this.values.SetElementAt(null, index);
                }
            }
        }

        /// <summary>
        /// For each stored name, adds the name to usableCols when its qualifier and its column both
        /// match c and c.IsEscaped is false.
        /// </summary>
        public void ApplyFilter(ConnectionState2 c, JavaHashtable usableCols, bool ignoreCase)
        {
            JavaEnumeration keys = (JavaEnumeration) ConfigParser.GetKeyEnumerator(this.state.NameSlots);
            while (keys.HasMoreElements())
            {
                bool qualifierMatched = false;
                bool columnMatched = false;
                string key = (string) keys.NextElement();
                string qualifier = ResponseParser.DecodeStringAlternate(3, 333513041, '×');
                string column = ResponseParser.DecodeStringAlternate(2, 333513040, '\u0089');
                // The name is split at its first colon, but only when no '@' comes before that
                // colon. For example, t:col gives the qualifier t and the column col, while
                // u@h:col is taken whole as the column.
                int separator = key.IndexOf(':');
                if (separator != -1)
                {
                    int at = key.IndexOf('@');
                    if ((at >= 0) && (separator > at))
                    {
                        separator = -1;
                    }
                }
                if (separator == -1)
                {
                    column = key;
                }
                else
                {
                    qualifier = MelmeTro.core.j2cs.Converter.GetSubstring(key, 0, separator);
                    column = MelmeTro.core.j2cs.Converter.GetSubstring(key, separator + 1);
                }
                // A non-null c.Suffix is matched against the qualifier with StringMatcher.
                // Otherwise the qualifier matches only if it equals a fixed string, or if the
                // IsKnownCode check passes and c.Prefix equals another fixed string.
                if (c.Suffix != null)
                {
                    if (StringMatcher.Match(qualifier, c.Suffix))
                    {
                        qualifierMatched = true;
                    }
                }
                else if (string.Equals(qualifier, ResponseParser.DecodeStringAlternate(4, 333513046, 'M')))
                {
                    qualifierMatched = true;
                }
                else if (SessionHelper.IsKnownCode(5) && string.Equals(c.Prefix, ResponseParser.DecodeStringFromTable(0, 851956680, 'f')))
                {
                    qualifierMatched = true;
                }
                // With a null c.Prefix no column matches, so no name is added. IsOptional selects
                // StringMatcher matching over exact equality.
                if (c.Prefix != null)
                {
                    if (c.IsOptional)
                    {
                        if (StringMatcher.Match(column, c.Prefix))
                        {
                            columnMatched = true;
                        }
                    }
                    else if (string.Equals(c.Prefix, column))
                    {
                        columnMatched = true;
                    }
                }
                if (qualifierMatched && columnMatched && !c.IsEscaped)
                {
                    usableCols.Put(key, ResponseParser.DecodeStringAlternate(7, 333513045, '\u0081'));
                }
            }
        }

        /// <summary>
        /// Direct table lookup only, with none of the lowercase retry or pending-key prefixes that
        /// IndexOfKey applies.
        /// </summary>
        public int IndexOf(string paramName)
        {
            if (this.state.NameSlots.ContainsKey(paramName))
            {
                return (int) this.state.NameSlots.Get(paramName);
            }
            return -1;
        }

        public int IndexOfKey(string paramName)
        {
            return this.FindIndex(paramName, false);
        }

        /// <summary>
        /// Returns -1 for an empty table or a null or empty name. A miss in a case-insensitive
        /// cache is retried with the lowercased name unless exactMatch is set, and only when
        /// lowercasing changes the name.
        /// </summary>
        public int FindIndex(string paramName, bool exactMatch)
        {
            int num = -1;
            if ((this.state.NameSlots.Size() > 0) && (paramName != null) && (paramName.Length > 0))
            {
                num = this.LookupIndex(paramName);
                if ((num == -1) && !this.state.CaseSensitive && !exactMatch)
                {
                    string lowerName = ConfigParser.ToLowerInvariant(paramName);
                    if (!string.Equals(paramName, lowerName))
                    {
                        num = this.LookupIndex(lowerName);
                    }
                }
            }
            return num;
        }

        /// <summary>
        /// On a miss, a name without a colon is tried with each pending key in front, joined by a
        /// fixed separator, and the first hit wins. A name containing a colon, or a null
        /// pending-key list, gives -1 at once.
        /// </summary>
        private int LookupIndex(string paramName)
        {
            object obj2 = this.state.NameSlots.Get(paramName);
            if (obj2 == null)
            {
                if ((paramName.IndexOf(':') != -1) || (this.pendingKeys == null))
                {
                    return -1;
                }
                for (int i = 0; i < this.pendingKeys.Size(); i++)
                {
                    string prefix = (string) this.pendingKeys.ElementAt(i);
                    obj2 = this.state.NameSlots.Get(ConditionNormalizer2.ConcatOrReplace<string, string, string>(prefix, ResponseParser.DecodeStringFromTable(2, 851956692, 'ä'), paramName, '7', 93));
                    if (obj2 != null)
                    {
                        break;
                    }
                }
                if (obj2 == null)
                {
                    return -1;
                }
            }
            return (int) obj2;
        }

        /// <summary>
        /// Always returns true; the work is done by InsertAt.
        /// </summary>
        public bool TryInsert(string paramName, string value, int requestedPosition, bool replace)
        {
            this.InsertAt(paramName, value, requestedPosition);
            return true;
        }

        /// <summary>
        /// Collects repeated values under one name. Storing 1, then 2, then 3 for a gives 1, then
        /// the sequence 1, 2, then 1, 2, 3.
        /// </summary>
        public void AddKeyedValue(string paramName, string value)
        {
            if (this.indexList == null)
            {
                this.indexList = new JavaVector<int>();
            }
            if (!this.state.CaseSensitive)
            {
                paramName = ConfigParser.ToLowerInvariant(paramName);
            }
            int index = this.FindIndex(paramName, !this.state.CaseSensitive);
            // A new name takes the next slot index, equal to the current name count. A null value
            // is recorded as pending so the next value for this name can keep the null in front.
            if (index == -1)
            {
                index = this.state.NameSlots.Size();
                this.state.NameSlots.Put(paramName, index);
                this.SetValueAt(value, index);
                if (value == null)
                {
                    this.indexList.Add(index);
                    this.isDirty = true;
                }
                return;
            }
            object current = null;
            if (this.values.Size() > index)
            {
                current = this.values.Get(index);
            }
            if (current == null)
            {
                // A null slot that is recorded as pending becomes the sequence null, value. For
                // example, null then x for a gives null, x rather than just x. A null slot that is
                // not pending is simply overwritten.
                int pending = this.isDirty ? this.indexList.IndexOf(index) : -1;
                if (pending < 0)
                {
                    this.SetValueAt(value, index);
                    if (value == null)
                    {
                        this.indexList.Add(index);
                        this.isDirty = true;
                    }
                }
                else
                {
                    JavaVector sequence = new JavaVector();
                    sequence.Add(null);
                    sequence.Add(value);
                    this.SetValueAt(sequence, index);
                    this.indexList.Remove(pending);
                    if (this.indexList.Size() == 0)
                    {
                        this.isDirty = false;
                    }
                }
            }
            else if (current is string)
            {
                JavaVector sequence = new JavaVector();
                sequence.Add(current);
                sequence.Add(value);
                this.SetValueAt(sequence, index);
            }
            else if (current is JavaVector)
            {
                ((JavaVector) current).Add(value);
            }
        }

        /// <summary>
        /// Stores value at position requestedPosition within the name's sequence. A position of -1
        /// replaces the whole slot.
        /// </summary>
        public void InsertAt(string paramName, string value, int requestedPosition)
        {
            if (requestedPosition == -1)
            {
                this.PutKeyed(paramName, value);
                return;
            }
            object current = null;
            int index = this.IndexOfKey(paramName);
            if ((index != -1) && (this.values.Size() > index))
            {
                current = this.values.Get(index);
            }
            // With no sequence yet, positions 0 and below overwrite the slot with the single
            // value.
            if (!(current is JavaVector) && (requestedPosition <= 0))
            {
                this.PutKeyed(paramName, value);
                return;
            }
            if (current is JavaVector)
            {
                JavaVector existing = (JavaVector) current;
                // Pads an existing sequence until the position exists, then overwrites the element
                // there.
                while (existing.Size() <= requestedPosition)
                {
                    existing.Add(null);
                }
                existing.Set(requestedPosition, value);
                return;
            }
            // Turns the current value, which may be null, into element 0 and puts the new value at
            // requestedPosition. For example, a current value a and position 2 give a, null, v.
            JavaVector sequence = new JavaVector();
            sequence.Add(current);
            while (sequence.Size() < requestedPosition)
            {
                sequence.Add(null);
            }
            sequence.Add(value);
            this.PutKeyed(paramName, sequence);
        }

        /// <summary>
        /// Overwrites any existing value. The name is lowercased first in a case-insensitive cache,
        /// and a new name is appended at the next slot index.
        /// </summary>
        public void PutKeyed(string paramName, object value)
        {
            if (!this.state.CaseSensitive)
            {
                paramName = ConfigParser.ToLowerInvariant(paramName);
            }
            int index = this.IndexOfKey(paramName);
            if (index == -1)
            {
                index = this.state.NameSlots.Size();
                this.state.NameSlots.Put(paramName, index);
            }
            this.SetValueAt(value, index);
        }

        /// <summary>
        /// A single string counts only as position 0. A sequence returns its element at
        /// totalSeqCount, or null past its end.
        /// </summary>
        public string GetStringAt(int requestedPosition, int totalSeqCount)
        {
            if ((requestedPosition >= 0) && (requestedPosition + 1 <= this.values.Size()))
            {
                object obj2 = this.values.Get(requestedPosition);
                if (obj2 is string)
                {
                    if (totalSeqCount == 0)
                    {
                        return (string) obj2;
                    }
                    return null;
                }
                if ((obj2 is JavaVector) && ((JavaVector) obj2).Size() > totalSeqCount)
                {
                    return (string) ((JavaVector) obj2).Get(totalSeqCount);
                }
            }
            return null;
        }

        /// <summary>
        /// Indexes outside the slot vector, including the -1 returned for unknown names, give null.
        /// </summary>
        public object GetValueAt(int requestedPosition)
        {
            if ((requestedPosition >= 0) && (requestedPosition + 1 <= this.values.Size()))
            {
                return this.values.Get(requestedPosition);
            }
            return null;
        }

        public object GetValue(string lookupName)
        {
            return this.GetValueAt(this.IndexOfKey(lookupName));
        }

        /// <summary>
        /// A single string is wrapped in a new one-element vector that is not stored. A stored
        /// sequence is returned as it is, so changes to it change the cache.
        /// </summary>
        public JavaVector GetVector(string lookupName)
        {
            object obj2 = this.GetValue(lookupName);
            if (obj2 is string)
            {
                JavaVector vector = new JavaVector();
                vector.Add(obj2);
                return vector;
            }
            if (obj2 is JavaVector)
            {
                return (JavaVector) obj2;
            }
            return null;
        }

        /// <summary>
        /// A negative totalSeqCount asks for a single value: it throws when the sequence has more
        /// than one element, and otherwise reads element 0.
        /// </summary>
        public object ResolveValue(string lookupName, int totalSeqCount)
        {
            object obj2 = this.GetValue(lookupName);
            if (obj2 is JavaVector)
            {
                JavaVector vector = (JavaVector) obj2;
                if ((vector.Size() > 1) && (totalSeqCount < 0))
                {
                    throw new MIRORELException(nsoftware.IPWorks.ECertMgr.Ⴍ(totalSeqCount, 6, 675253685), ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(2, 851950561, '\u008E'), lookupName, TDS.Core.TDS_Token.DecodeCachedString(typeof(MIRORELResults), 1, 1094188778), 'ϸ', 914));
                }
                if (totalSeqCount < 0)
                {
                    totalSeqCount = 0;
                }
                if (totalSeqCount < vector.Size())
                {
                    return vector.Get(totalSeqCount);
                }
                return null;
            }
            // A non-sequence value exists only at position 0, so any higher position gives null.
            if (totalSeqCount > 0)
            {
                return null;
            }
            return obj2;
        }

        public void SetValues(JavaVector hv)
        {
            this.values = hv;
        }

        public JavaVector GetPendingKeys()
        {
            return this.pendingKeys;
        }

        public void SetPendingKeys(JavaVector hv)
        {
            this.pendingKeys = hv;
        }

        public bool IsEnabled()
        {
            return this.state.CaseSensitive;
        }

        /// <summary>
        /// Switching to case-insensitive mode throws once names exist, because names already stored
        /// without lowercasing would be missed by the lowercased lookups that mode uses. Switching
        /// to case-sensitive mode is always allowed.
        /// </summary>
        public void SetEnabled(bool newConcat)
        {
            if (!newConcat && (this.state.NameSlots.Size() > 0))
            {
                throw new MIRORELException(ReturnValueCommand.DecodeTableEntry(1079497928, 4, 7, 1L), ConnectionOption.DecodeString(14, 1116044120, 3));
            }
            this.state.CaseSensitive = newConcat;
        }

        /// <summary>
        /// Returns the live name table, not a copy.
        /// </summary>
        public JavaHashtable GetEntries()
        {
            return (JavaHashtable) this.state.NameSlots;
        }

        public void SetEntries(JavaHashtable hv)
        {
            this.state.NameSlots = hv;
        }

        public JavaVector GetValues()
        {
            return this.values;
        }

        public override string ToString()
        {
            // Each slot is written as a fixed prefix, its index, fixed separators, its value and a
            // fixed terminator.
            ByteBuffer buffer = new ByteBuffer();
            for (int i = 0; i < this.values.Size(); i++)
            {
                // A slot holds a string, null, or a sequence of strings; a sequence is written as
                // its items joined by ", ", since JavaVector has no ToString of its own.
                object slot = this.values.ElementAt(i);
                string value = (slot is JavaVector) ? string.Join(", ", (string[]) ((JavaVector) slot).ToArray(typeof(string))) : (string) slot;
                buffer.Append(MelmeTro.Formatters.toitalic.Ⴃ(991545755, 'â', 1)).Append((object) i).Append(StringResolver.DecodeString(1L, null, 994157573, 8)).Append(ResponseParser.DecodeStringAlternate(0, 333513747, '\u0090'));
                buffer.Append(value);
                buffer.Append(DaemonDataSourceFactory.ResolveName('ä', 5, 1485138187, typeof(SessionHandler5)));
            }
            return buffer.ToString();
        }

        /// <summary>
        /// Returns false unless key XOR check equals 82, for example a key of 80 and a check of 2.
        /// Otherwise bool.Parse reads the value as a string, which throws for text other than true
        /// or false.
        /// </summary>
        internal static bool ParseBool<T0>(T0 value, short key, int check) where T0 : class
        {
            if (((key ^ check) - 82) != 0)
            {
                return false;
            }
            return bool.Parse((string) (object) value);
        }

        /// <summary>
        /// Returns null unless key XOR check equals 117, for example a key of 0 and a check of 'u'.
        /// Otherwise returns the type's public constructors.
        /// </summary>
        internal static System.Reflection.ConstructorInfo[] GetConstructorsOf<T0>(T0 type, short key, char check) where T0 : System.Type
        {
            if (((key ^ check) - 117) != 0)
            {
                return null;
            }
            return type.GetConstructors();
        }

        /// <summary>
        /// Runs once, before the first use of the class, so that the resource resolver is
        /// registered before any of the string lookups above run.
        /// </summary>
        static ValueCache()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
