namespace DataAccess
{
    /// <summary>
    /// One open element of the namespace-aware XML filter QueryExecutor4: its name, the namespace
    /// declarations and the other attributes it carries, and whether a path match started on it
    /// (015's NamespaceScope with 017's buffers).
    /// </summary>
    internal sealed class QueryExecutor3
    {
        private bool finished;
        private ObjectFormatter prefixes = new ObjectFormatter();
        private ObjectFormatter uris = new ObjectFormatter();
        private ObjectFormatter names = new ObjectFormatter();
        private ObjectFormatter values = new ObjectFormatter();
        private ByteBuffer6 label = new ByteBuffer6();

        public string ReadLabel()
        {
            return label.GetText();
        }

        public void SetLabel(string name)
        {
            label.SetText(name);
        }

        public bool IsFinished()
        {
            return finished;
        }

        public void SetFinished(bool value)
        {
            finished = value;
        }

        /// <summary>
        /// A namespace declaration; prefixes and uris stay parallel.
        /// </summary>
        public void AddPair(string prefix, string uri)
        {
            prefixes.WriteName(prefix);
            uris.WriteName(uri);
        }

        /// <summary>
        /// Any other attribute; names and values stay parallel.
        /// </summary>
        public void AddTitledPair(string name, string value)
        {
            names.WriteName(name);
            values.WriteName(value);
        }

        /// <summary>
        /// The uri of a prefix declared on this element; the first declaration wins.
        /// </summary>
        public bool TryMatchFirst(string prefix, ByteBuffer6 result)
        {
            return Find(prefixes, uris, prefix, result);
        }

        /// <summary>
        /// The value of an attribute of this element, by its full name.
        /// </summary>
        public bool TryAppendColumn(string name, ByteBuffer6 result)
        {
            return Find(names, values, name, result);
        }

        /// <summary>
        /// The value of an attribute compared by the part after the first colon on both sides, so
        /// "x:lang" finds "xml:lang".
        /// </summary>
        public bool TryParseRow(string name, ByteBuffer6 result)
        {
            string local = LocalPart(name);
            for (int i = 0; i < names.ReadSize(); i++)
            {
                if (LocalPart(names.FormatValue(i)) == local)
                {
                    result.SetText(values.FormatValue(i));
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Appends the declared prefixes to rows; with skipExisting, only those rows lacks.
        /// </summary>
        public void WriteRows(ObjectFormatter rows, bool skipExisting)
        {
            for (int i = 0; i < prefixes.ReadSize(); i++)
            {
                if (!skipExisting || rows.WriteLabel(prefixes.FormatValue(i)) == -1)
                {
                    rows.WriteName(prefixes.FormatValue(i));
                }
            }
        }

        private static bool Find(ObjectFormatter keys, ObjectFormatter found, string key, ByteBuffer6 result)
        {
            for (int i = 0; i < keys.ReadSize(); i++)
            {
                if (keys.FormatValue(i) == key)
                {
                    result.SetText(found.FormatValue(i));
                    return true;
                }
            }
            return false;
        }

        private static string LocalPart(string name)
        {
            int colon = name.IndexOf(':');
            return colon >= 0 ? name.Substring(colon + 1) : name;
        }
    }
}
