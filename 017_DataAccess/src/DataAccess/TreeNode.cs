/*
 * Keeps a tree of named nodes as a parent link plus a doubly linked chain of children, and
 * resolves slash-style path expressions against it. Each node stores its parent in the inherited
 * Header, its last child in Trailer and its previous sibling in Footer, while it keeps its first
 * child and next sibling in its own fields. AttachChild, InsertAfter, AddFirstChild and RemoveNode
 * must keep these links and childCount in step, and they clear the lazily built cacheList after a
 * change. ResolvePath takes one step at a time from a StringEnumeration and calls itself on the
 * chosen child. Each step is matched by name, by a prefix resolved through the entries of this
 * node and its ancestors, and by an optional bracketed predicate.
 */
using MelmeTro.core.j2cs;

namespace DataAccess
{
    internal sealed class TreeNode : AbstractMessage
    {
        /// <summary>
        /// Next child of the same parent; it is the forward half of the sibling chain, and Footer
        /// is the backward half.
        /// </summary>
        private TreeNode nextSibling;
        /// <summary>
        /// Head of the child chain; it is null when the node has no children.
        /// </summary>
        private TreeNode firstChild;
        /// <summary>
        /// Holds ConnectionKey items; LookupValue scans them to map a prefix to its token.
        /// </summary>
        internal JavaVector entries;
        /// <summary>
        /// Holds ConnectionSetting items; MatchesKeyValue compares predicate names and values
        /// against them.
        /// </summary>
        internal JavaVector values;
        /// <summary>
        /// Array snapshot of the children built by GetCacheList; any change to the chain sets it
        /// back to null so that it is rebuilt.
        /// </summary>
        internal JavaVector cacheList;
        internal int level;
        internal int rowCount;
        internal int position;
        internal int maxSize;
        internal int kind;
        private int childCount;
        private bool isTopLevel;
        private QualifiedName qualifiedName;
        /// <summary>
        /// Children that RemoveNode could not find in the chain are recorded here, and InsertAfter
        /// then refuses to insert them.
        /// </summary>
        internal JavaVector listeners = new JavaVector();
        /// <summary>
        /// Text returned by ToDisplayString.
        /// </summary>
        internal ByteBuffer buffer = new ByteBuffer(16);
        internal object tag = null;
        internal EntityEncoder navigator = null;
        public TreeNode()
            : base()
        {
            entries = new JavaVector();
            values = new JavaVector();
            qualifiedName = new QualifiedName();
            isTopLevel = true;
        }
        /// <summary>
        /// The parameters reach QualifiedName in a different order (local, full, prefix, uri) from
        /// the order they are declared in.
        /// </summary>
        public TreeNode(TreeNode parent, string prefix, string namespaceUri, string localName, string fullName, JavaVector settings, JavaVector keys, int level, int position, EntityEncoder navigator, int kind)
            : base()
        {
            Header = parent;
            qualifiedName = new QualifiedName(localName, fullName, prefix, namespaceUri);
            isTopLevel = true;
            values = settings;
            entries = keys;
            this.level = level;
            this.position = position;
            this.navigator = navigator;
            this.kind = kind;
        }
        /// <summary>
        /// Takes a QualifiedName that already exists and marks the node as not top-level, unlike
        /// the two public constructors.
        /// </summary>
        internal TreeNode(TreeNode parent, QualifiedName name, JavaVector settings, JavaVector keys, int level, int position, EntityEncoder navigator, int kind)
            : base()
        {
            Header = parent;
            qualifiedName = name;
            isTopLevel = false;
            values = settings;
            entries = keys;
            this.level = level;
            this.position = position;
            this.kind = kind;
            this.navigator = navigator;
        }
        /// <summary>
        /// Walks the sibling chain and compares references, so an equal but distinct node is not
        /// found.
        /// </summary>
        public bool ContainsNode(TreeNode node)
        {
            for (TreeNode child = this.firstChild; child != null; child = child.nextSibling)
            {
                if (child == node)
                {
                    return true;
                }
            }
            return false;
        }
        public string GetLabel()
        {
            return qualifiedName.FullName;
        }
        /// <summary>
        /// Returns the namespace URI, not anything derived from a sort order.
        /// </summary>
        public string GetSortKey()
        {
            return qualifiedName.NamespaceUri;
        }
        /// <summary>
        /// Returns the name prefix.
        /// </summary>
        public string GetItemsText()
        {
            return qualifiedName.Prefix;
        }
        /// <summary>
        /// Returns the local name.
        /// </summary>
        public string GetKeyText()
        {
            return qualifiedName.LocalName;
        }
        /// <summary>
        /// Builds the path by recursing up to the root first, so the labels come out from root to
        /// leaf with a separator before each label.
        /// </summary>
        public string GetQualifiedName()
        {
            string path = ResponseParser.DecodeStringAlternate(8, 333513050, 'U');
            if (Header != null)
            {
                path = Header.GetQualifiedName();
            }
            return path + ResponseParser.DecodeStringAlternate(7, 333515559, 'F') + this.GetLabel();
        }
        public TreeNode GetParent()
        {
            return Header as TreeNode;
        }
        public void SetParent(TreeNode parent)
        {
            Header = parent;
        }
        /// <summary>
        /// Reports the counter that InsertAfter and RemoveNode keep up to date, not a fresh count
        /// of the chain.
        /// </summary>
        public int GetNodeCount()
        {
            int r = this.childCount;
            return r;
        }
        /// <summary>
        /// The list is built once from the chain in order and then reused until an insert or
        /// removal clears it.
        /// </summary>
        public JavaVector GetCacheList()
        {
            if (this.cacheList == null)
            {
                this.cacheList = new JavaVector(this.childCount);
                for (TreeNode child = this.firstChild; child != null; child = child.nextSibling)
                {
                    this.cacheList.Add(child);
                }
            }
            return this.cacheList;
        }
        /// <summary>
        /// A key matches an entry's secondary value or its token, and the token is what is
        /// returned. If no entry matches, the search moves to the parent, and at the root a fixed
        /// default is returned.
        /// </summary>
        public string LookupValue(string key)
        {
            for (int i = 0; i < this.entries.Size(); i++)
            {
                ConnectionKey entry = (ConnectionKey)this.entries.Get(i);
                if (string.Equals(entry.GetSecondaryValue(), key) || string.Equals(entry.BuildToken(), key))
                {
                    return entry.BuildToken();
                }
            }
            if (Header != null)
            {
                return Header.LookupValue(key);
            }
            return ResponseParser.DecodeStringAlternate(7, 333513045, '\u000C');
        }
        /// <summary>
        /// When matchSelf is true, the step is tested against this node itself rather than its
        /// children. Every later step recurses with matchSelf false, so the search goes down one
        /// level per step.
        /// </summary>
        public TreeNode ResolvePath(StringEnumeration path, bool matchSelf)
        {
            TreeNode node = null;
            string step = path.ReadNextElement();
            // Two reserved step tokens select this node or its parent directly, with no name or
            // predicate checks.
            if (string.Equals(step, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.smdxUpdate), 4, 1094158634)))
            {
                node = this;
            }
            else if (string.Equals(step, ResponseParser.DecodeStringFromTable(3, 851954058, '_')))
            {
                node = Header as TreeNode;
            }
            else
            {
                string predicate = ResponseParser.DecodeStringAlternate(8, 333513050, 'Z');
                // A bracketed suffix is split off as the predicate, and the part before the
                // bracket stays as the name step.
                int start = step.IndexOf('[');
                if (start > -1)
                {
                    int end = step.IndexOf(']', start);
                    predicate = MelmeTro.core.j2cs.Converter.GetSubstring(step, start + 1, end).Trim();
                    step = MelmeTro.core.j2cs.Converter.GetSubstring(step, 0, start).Trim();
                }
                // A prefix before the colon is swapped for the value LookupValue finds. If nothing
                // is found the path fails, and a separator is added when the value does not
                // already start with one.
                int colon = step.IndexOf(':');
                if (colon != -1)
                {
                    string uri = this.LookupValue(MelmeTro.core.j2cs.Converter.GetSubstring(step, 0, colon).Trim());
                    if (uri.Length == 0)
                    {
                        return null;
                    }
                    if (!uri.StartsWith(ResponseParser.DecodeStringAlternate(7, 333515559, '\u0006')))
                    {
                        uri = uri + ResponseParser.DecodeStringAlternate(3, 333515555, '3');
                    }
                    step = uri + MelmeTro.core.j2cs.Converter.GetSubstring(step, colon + 1).Trim();
                }
                if (step.Length > 0 && matchSelf && !this.ContainsKey(step))
                {
                    return null;
                }
                // With no predicate, or when there are no children, the first child whose name
                // matches is chosen.
                if (predicate.Length == 0 || this.firstChild == null)
                {
                    if (!matchSelf)
                    {
                        node = this.firstChild;
                        while (node != null && !node.ContainsKey(step))
                        {
                            node = node.nextSibling;
                        }
                    }
                }
                else if (IsAllDigits(predicate))
                {
                    int index = ParseDigits(predicate);
                    if (index < 1 || index > this.childCount)
                    {
                        return null;
                    }
                    // When matching itself, only position 1 is accepted, because the node is
                    // treated as a sequence of one.
                    if (matchSelf)
                    {
                        if (index != 1)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        node = this.firstChild;
                        while (node != null)
                        {
                            if (node.ContainsKey(step))
                            {
                                index--;
                                if (index == 0)
                                {
                                    break;
                                }
                            }
                            node = node.nextSibling;
                        }
                    }
                }
                else if (predicate.StartsWith(nsoftware.IPWorks.ECertMgr.Ⴍ(4, 3, 675265717)))
                {
                    string name;
                    string value = ResponseParser.DecodeStringAlternate(2, 333513040, '\u000E');
                    int equals = predicate.IndexOf('=', 1);
                    // If there is no equals sign after the first character, only the name is taken
                    // and the value keeps its default.
                    if (equals <= 1)
                    {
                        name = MelmeTro.core.j2cs.Converter.GetSubstring(predicate, 1).Trim();
                    }
                    else
                    {
                        name = MelmeTro.core.j2cs.Converter.GetSubstring(predicate, 1, equals).Trim();
                        int first = equals + 1;
                        int last = predicate.Length - 1;
                        while (first < last && char.IsWhiteSpace(predicate[first]))
                        {
                            first++;
                        }
                        char quote = predicate[last];
                        if (quote == '"' || quote == '\'')
                        {
                            while (first < last && predicate[first] == quote)
                            {
                                first++;
                            }
                            while (last >= first && predicate[last] == quote)
                            {
                                last--;
                            }
                        }
                        value = MelmeTro.core.j2cs.Converter.GetSubstring(predicate, first, last + 1).Trim();
                    }
                    if (matchSelf)
                    {
                        if (!this.MatchesKeyValue(name, value))
                        {
                            return null;
                        }
                    }
                    else
                    {
                        node = this.firstChild;
                        while (node != null && !(node.ContainsKey(step) && node.MatchesKeyValue(name, value)))
                        {
                            node = node.nextSibling;
                        }
                    }
                }
                else if (predicate.StartsWith(ResponseParser.DecodeStringAlternate(6, 333531885, 'ý')))
                {
                    int offset = 0;
                    int dash = predicate.IndexOf('-');
                    if (dash > -1)
                    {
                        string count = MelmeTro.core.j2cs.Converter.GetSubstring(predicate, dash + 1).Trim();
                        if (!IsAllDigits(count))
                        {
                            return null;
                        }
                        offset = ParseDigits(count);
                    }
                    node = Trailer as TreeNode;
                    while (node != null)
                    {
                        if (node.ContainsKey(step))
                        {
                            if (offset == 0)
                            {
                                break;
                            }
                            offset--;
                        }
                        node = node.Footer as TreeNode;
                    }
                }
                else
                {
                    return null;
                }
            }
            if (matchSelf)
            {
                node = this;
            }
            // Returns the node once the path is used up or a step found nothing; otherwise it goes
            // on from the chosen node.
            if (!path.HasPendingElement() || node == null)
            {
                return node;
            }
            return node.ResolvePath(path, false);
        }
        /// <summary>
        /// An empty name or one reserved token works as a wildcard and matches any node.
        /// </summary>
        public bool ContainsKey(string name)
        {
            if (name.Length == 0 || string.Equals(name, ResponseParser.DecodeStringFromTable(1, 851956681, '(')))
            {
                return true;
            }
            return qualifiedName.MatchesName(name);
        }
        private static bool IsAllDigits(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (!char.IsDigit(text[i]))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Adds the digits with no range check; callers first make sure that every character is a
        /// digit.
        /// </summary>
        private static int ParseDigits(string text)
        {
            int result = 0;
            for (int i = 0; i < text.Length; i++)
            {
                result = result * 10 + (text[i] - 48);
            }
            return result;
        }
        /// <summary>
        /// The text before a colon must equal each setting's label. Without a colon, colon + 1 is
        /// 0, so the whole string is used as the name.
        /// </summary>
        public bool MatchesKeyValue(string name, string value)
        {
            string prefix = ResponseParser.DecodeStringAlternate(1, 333513043, 'B');
            int colon = name.IndexOf(':');
            if (colon >= 0)
            {
                prefix = MelmeTro.core.j2cs.Converter.GetSubstring(name, 0, colon);
            }
            name = MelmeTro.core.j2cs.Converter.GetSubstring(name, colon + 1);
            for (int i = 0; i < this.values.Size(); i++)
            {
                ConnectionSetting setting = (ConnectionSetting)this.values.ElementAt(i);
                if (prefix.Length > 0 && !string.Equals(setting.GetLabel(), prefix))
                {
                    continue;
                }
                if (string.Equals(setting.GetName(), name) && string.Equals(setting.GetDescription(), value))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Passing Trailer appends the child after the current last child, or makes it the first
        /// child when the list is empty.
        /// </summary>
        public void AttachChild(TreeNode child)
        {
            child.Header = this;
            this.InsertAfter(Trailer as TreeNode, child);
        }
        private void InsertAfter(TreeNode after, TreeNode child)
        {
            // Children recorded by RemoveNode as not found are ignored here, so childCount does
            // not change for them.
            if (this.listeners.IndexOf(child) != -1)
            {
                return;
            }
            // The count goes up before the choice of branch, so both the prepend path and the
            // splice path count the child once.
            this.childCount++;
            // Any missing anchor falls back to putting the child at the front of the chain.
            if (this.firstChild == null || Trailer == null || after == null)
            {
                this.AddFirstChild(child);
                return;
            }
            TreeNode next = after.nextSibling;
            after.nextSibling = child;
            child.Footer = after;
            child.nextSibling = next;
            // Inserting after the old last child makes the new child the last.
            if (next == null)
            {
                Trailer = child;
            }
            this.cacheList = null;
        }
        private void AddFirstChild(TreeNode child)
        {
            if (this.firstChild == null)
            {
                Trailer = child;
                this.firstChild = child;
                child.nextSibling = null;
                child.Footer = null;
            }
            else
            {
                child.nextSibling = this.firstChild;
                this.firstChild.Footer = child;
                this.firstChild = child;
            }
            this.cacheList = null;
        }
        /// <summary>
        /// Does nothing for a node that belongs to another parent. The removed child keeps its own
        /// Header and sibling links, and only the neighbours are relinked around it.
        /// </summary>
        public void RemoveNode(TreeNode child)
        {
            if (child.Header != this)
            {
                return;
            }
            if (!this.ContainsNode(child))
            {
                this.listeners.Add(child);
                return;
            }
            this.childCount--;
            // Footer gives the previous sibling, so removal takes constant time after the
            // ContainsNode scan.
            TreeNode previous = child.Footer as TreeNode;
            TreeNode next = child.nextSibling;
            if (previous == null)
            {
                this.firstChild = next;
            }
            else
            {
                previous.nextSibling = next;
            }
            if (next == null)
            {
                Trailer = previous;
            }
            else
            {
                next.Footer = previous;
            }
            this.cacheList = null;
        }
        /// <summary>
        /// Returns the first child that matches the name, so a wildcard name returns the first
        /// child.
        /// </summary>
        public TreeNode FindByName(string name)
        {
            for (TreeNode child = this.firstChild; child != null; child = child.nextSibling)
            {
                if (child.ContainsKey(name))
                {
                    return child;
                }
            }
            return null;
        }
        /// <summary>
        /// Uses a zero-based index. Past the end it returns null, and a zero or negative index
        /// returns the first child.
        /// </summary>
        public TreeNode GetNodeAt(int index)
        {
            TreeNode child = this.firstChild;
            while (index-- > 0 && child != null)
            {
                child = child.nextSibling;
            }
            return child;
        }
        public string ToDisplayString()
        {
            return this.buffer.ToString();
        }
        /// <summary>
        /// MemberwiseClone copies field references only, so the clone shares its vectors, buffer
        /// and sibling links with the original.
        /// </summary>
        public override object Clone()
        {
            object ret = MemberwiseClone();
            return ret;
        }
        /// <summary>
        /// Runs once, before the type is first used, so the registration is in place before any
        /// node is made.
        /// </summary>
        static TreeNode()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
