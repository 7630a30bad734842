namespace DataAccess
{
    using MelmeTro;
    using MelmeTro.core;
    using MelmeTro.core.j2cs;

    /// <summary>
    /// The map store of a ConfigNode (its default): each name maps straight to its value, null, a
    /// single string, or a JavaVector of strings by sequence position. It keeps the rules of the
    /// node's other store, ValueCache, which maps names to slots of a value list instead: names
    /// are lower-cased unless case is kept, and the node's own value vector is held beside them.
    /// </summary>
    internal sealed class ValueMap
    {
        private bool keepCase;
        private JavaHashtable table = new JavaHashtable();
        private JavaVector cachedValues = new JavaVector();

        public ValueMap(bool keepCase)
        {
            this.keepCase = keepCase;
        }

        /// <summary>
        /// Copies the table into a new one; sequence vectors inside it are still shared, and the
        /// value vector is not carried over (as ValueCache.DeepCopy).
        /// </summary>
        public static ValueMap Copy(ValueMap c)
        {
            if (c == null)
            {
                return null;
            }
            ValueMap copy = new ValueMap(c.keepCase);
            copy.CopyFrom(c);
            return copy;
        }

        public void CopyFrom(ValueMap c)
        {
            if (c == null)
            {
                return;
            }
            foreach (System.Collections.DictionaryEntry entry in c.table)
            {
                this.table.Put(entry.Key, entry.Value);
            }
        }

        private string KeyOf(string name)
        {
            return this.keepCase ? name : ConfigParser.ToLowerInvariant(name);
        }

        public bool IsActive()
        {
            return this.keepCase;
        }

        /// <summary>
        /// Switching to case-folded names is refused once names exist, as ValueCache.SetEnabled
        /// refuses it.
        /// </summary>
        public void SetActive(bool keepCase)
        {
            if (!keepCase && this.table.Count > 0)
            {
                throw new MIRORELException(ReturnValueCommand.DecodeTableEntry(1079497928, 4, 7, 1L), ConnectionOption.DecodeString(14, 1116044120, 3));
            }
            this.keepCase = keepCase;
        }

        /// <summary>
        /// Adds a value after those the name has (ValueCache.AddKeyedValue): a second value turns a
        /// single one into a sequence, and a name given null first keeps the null as entry 0.
        /// </summary>
        public void AddValue(string name, string value)
        {
            name = KeyOf(name);
            if (!this.table.ContainsKey(name))
            {
                this.table.Put(name, value);
                return;
            }
            object current = this.table.Get(name);
            if (current is JavaVector)
            {
                ((JavaVector)current).Add(value);
                return;
            }
            JavaVector sequence = new JavaVector();
            sequence.Add(current);
            sequence.Add(value);
            this.table.Put(name, sequence);
        }

        /// <summary>
        /// Sets the name's only value; a null value removes the name.
        /// </summary>
        public void SetSingleValue(string name, string value)
        {
            if (value == null)
            {
                this.table.Remove(KeyOf(name));
                return;
            }
            this.table.Put(KeyOf(name), value);
        }

        /// <summary>
        /// Always returns true; the replace flag has no effect (ValueCache.TryInsert).
        /// </summary>
        public bool MatchesValue(string name, string value, bool replace)
        {
            this.SetSingleValue(name, value);
            return true;
        }

        public void SetValues(string name, JavaVector values)
        {
            this.table.Put(KeyOf(name), values);
        }

        /// <summary>
        /// Removes the names given; null removes every value (ValueCache.LoadFromVector).
        /// </summary>
        public void RemoveKeys(JavaVector names)
        {
            if (names == null)
            {
                this.table.Clear();
                return;
            }
            for (int i = 0; i < names.Size(); i++)
            {
                this.table.Remove(KeyOf((string)names.ElementAt(i)));
            }
        }

        /// <summary>
        /// The name's values as a vector: a single value becomes a one-entry vector (ValueCache.GetVector).
        /// </summary>
        public JavaVector GetValues(string name)
        {
            object value = this.table.Get(KeyOf(name));
            if (value is string)
            {
                JavaVector vector = new JavaVector();
                vector.Add(value);
                return vector;
            }
            return value as JavaVector;
        }

        /// <summary>
        /// The value at a sequence position (ValueCache.ResolveValue): without a position, a name
        /// holding more than one value is ambiguous and throws.
        /// </summary>
        public object GetValueAt(string name, int index)
        {
            object value = this.table.Get(KeyOf(name));
            if (value is JavaVector)
            {
                JavaVector vector = (JavaVector)value;
                if (vector.Size() > 1 && index < 0)
                {
                    throw new MIRORELException(nsoftware.IPWorks.ECertMgr.Ⴍ(index, 6, 675253685), ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(2, 851950561, '\u008E'), name, TDS.Core.TDS_Token.DecodeCachedString(typeof(MIRORELResults), 1, 1094188778), 'ϸ', 914));
                }
                if (index < 0)
                {
                    index = 0;
                }
                return index < vector.Size() ? vector.Get(index) : null;
            }
            return index > 0 ? null : value;
        }

        /// <summary>
        /// Puts the names the handler selects into usableCols, by ValueCache.ApplyFilter's rules
        /// over this table's names.
        /// </summary>
        public void FillFromTable(ConnectionState2 c, JavaHashtable usableCols, bool ignoreCase)
        {
            new ValueCache(this.keepCase, this.table, null, null).ApplyFilter(c, usableCols, ignoreCase);
        }

        public JavaHashtable GetTable()
        {
            return this.table;
        }

        public void SetTable(JavaHashtable table)
        {
            this.table = table;
        }

        public JavaVector GetCachedValues()
        {
            return this.cachedValues;
        }

        public void SetCachedValues(JavaVector values)
        {
            this.cachedValues = values;
        }
    }
}
