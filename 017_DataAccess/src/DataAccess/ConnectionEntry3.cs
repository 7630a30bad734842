namespace DataAccess
{
    /// <summary>
    /// A named entry holding a key, a value, an optional group and a tag.
    /// </summary>
    internal sealed class ConnectionEntry3 : RecordBase
    {
        /// <summary>
        /// Key, Value, Group and Tag are plain fields that are also read directly elsewhere; the
        /// accessors below add no checks, so any of them may be null.
        /// </summary>
        internal string Key;
        internal string Value;
        internal string Group;
        internal string Tag;

        #region Constructors/Finalizers

        static ConnectionEntry3()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Constructs a new ConnectionEntry3 object.
        /// </summary>
        public ConnectionEntry3()
        {
            // The default constructor fills all four fields from decoded strings instead of
            // leaving them null.
            Key = ResponseParser.DecodeStringAlternate(4, 333513046, 'Z');
            Value = ResponseParser.DecodeStringAlternate(1, 333513043, 'ÿ');
            Group = ResponseParser.DecodeStringAlternate(3, 333513041, 'ª');
            Tag = ResponseParser.DecodeStringAlternate(5, 333513047, 'G');
        }

        public ConnectionEntry3(string key, string value, string group, string tag)
        {
            Key = key;
            Value = value;
            Group = group;
            Tag = tag;
        }

        #endregion


        #region Accessors

        /// <summary>
        /// Gets the key of the entry.
        /// </summary>
        ///
        /// <value>A string with the key.</value>
        ///
        public string GetCrLf()
        {
            return Key;
        }

        /// <summary>
        /// Gets the value of the entry.
        /// </summary>
        ///
        /// <value>A string with the value.</value>
        ///
        public string GetHeaderSeparator()
        {
            return Value;
        }

        /// <summary>
        /// Sets the value of the entry.
        /// </summary>
        ///
        /// <value>A string with the value.</value>
        ///
        public void SetValue(string connstring)
        {
            Value = connstring;
        }

        /// <summary>
        /// Gets the group of the entry.
        /// </summary>
        ///
        /// <value>A string with the group.</value>
        ///
        public string GetQuoteString()
        {
            return Group;
        }

        /// <summary>
        /// Gets the tag of the entry.
        /// </summary>
        ///
        /// <value>A string with the tag.</value>
        ///
        public string GetOsMajorVersion()
        {
            return Tag;
        }

        /// <summary>
        /// Returns true if the given name matches the key of this entry,
        /// either plain or qualified by its group, false otherwise
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool Matches(string key)
        {
            // A result of zero or below means the separator is absent or the string starts with
            // it; the name then has to equal the plain key exactly.
            if (IndexEncoder.IndexOfSequence<string, string>(key, ResponseParser.DecodeStringFromTable(7, 851956689, '('), 896, 927) <= 0)
            {
                return key.Equals(Key);
            }

            // Otherwise the name is compared with Group joined to Key by the decoded separator, so
            // a qualified name never matches the bare key.
            return SmpSessionTable.KeysEqual<string, string>(key, ConditionNormalizer2.ConcatOrReplace<string, string, string>(Group, ResponseParser.DecodeStringFromTable(1, 851956695, 'À'), Key, '\u0303', 873), 'i', '\u0007');
        }

        #region Conversions

        /// <summary>
        /// A string argument is treated as a lookup name and goes through Matches, so Equals is not
        /// symmetric with string.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is string)
                return Matches((string)obj);

            if (!(obj is ConnectionEntry3))
                return base.Equals(obj);

            ConnectionEntry3 props = (ConnectionEntry3)obj;

            // Two entries are equal on Value and Key only; Group and Tag are ignored.
            return SmpSessionTable.KeysEqual<string, string>(Value, props.Value, '\u01C5', '\u01AB')
                && SmpSessionTable.KeysEqual<string, string>(Key, props.Key, '~', '\u0010');

        }

        /// <summary>
        /// The hash comes from Key and Value, the same fields that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return (Key == null ? 0 : Key.GetHashCode()) ^ (Value == null ? 0 : Value.GetHashCode());
        }

        /// <summary>
        /// Returns a string with the information of this entry
        /// </summary>
        public override string ToString()
        {
            TextBuffer csb = new TextBuffer();

            // The group prefix and its separator are written only when the group has a positive
            // length.
            if (execmodel.ExistsExecutor.GetLength<string>(Group, '\u0379', '\u034D') > 0)
            {
                csb.Append(QueryPreparationStatement.ConcatenateValues<string, string>(Group, ResponseParser.DecodeStringFromTable(5, 851956691, 'ä'), 5, 19));
            }

            // The quote switches to a single quote only when the decoded sequence occurs past the
            // first character of Tag.
            char quote = (IndexEncoder.IndexOfSequence<string, string>(Tag, StringResolver.DecodeString(11L, null, 994163251, 5), 398, 401) > 0) ? '\'' : '"';

            csb.Append(string.Concat(new object[] { Key, ResponseParser.DecodeStringAlternate(8, 333513755, ')'), quote, Tag, quote }));

            return csb.ToText();
        }


        /// <summary>
        /// MemberwiseClone is shallow, but every field is an immutable string, so the copy shares
        /// nothing that can change.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }

        #endregion

        #endregion

    }
}
