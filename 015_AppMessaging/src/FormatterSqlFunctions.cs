/*
 * Each class here is one SQL-style scalar function: Describe returns a fixed metadata descriptor,
 * and Evaluate takes the arguments as strings and returns a string, or null for null or unusable
 * input. JSON_EXTRACT first normalizes its JSONPath into a slash-separated form and caches it. It
 * then builds a node tree from the callbacks of its own parser and walks that tree segment by
 * segment. JSON_MAX, JSON_MIN and JSON_SUM all call JsonSumFunction.SelectValues, which picks
 * array entries by a bracketed position or range and returns their raw values for numeric folding.
 * The remaining classes are string and math functions, and several of them forward their single
 * input to a shared static formatter instance.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
namespace App.Messaging {
    /// <summary>
    /// JSON_EXTRACT. The class is its own parser handler, so OnStartToken, OnEndToken and OnValue
    /// fill root while Parse runs inside Evaluate. FindValue, SelectIndex and FormatNode then read
    /// that tree. The instance fields hold the state of one call, and Evaluate resets them at the
    /// start of each call.
    /// </summary>
    internal class JsonExtractFunction : SqlFunction, ElementFormatterBase, IJsonHandler2, IJsonHandler {
        /// <summary>
        /// Created anew on each Evaluate call, with this instance passed to it as the event
        /// handler.
        /// </summary>
        internal JsonReader2 parser;
        internal string tag;

        /// <summary>
        /// Top of the tree built from parser events. OnStartToken sets it on the first start event
        /// of a parse. If it is still null after Parse, Evaluate returns null.
        /// </summary>
        internal JsonNode root;

        /// <summary>
        /// Shared by all instances and never cleared. The key is the path exactly as the caller
        /// passed it, and the value is the normalized slash form, for example "$.a.b" maps to
        /// "/a/b".
        /// </summary>
        private static KeyValueMap<string, string> pathCache = new KeyValueMap<string, string>();

        /// <summary>
        /// The lock object for the check-then-insert on pathCache in Evaluate. Reads outside the
        /// lock go straight to the map.
        /// </summary>
        private const string CacheLock = "";

        /// <summary>
        /// The unescaped text of the most recent scalar from OnValue. The next OnEndToken stores it
        /// into a node.
        /// </summary>
        internal string currentValue;

        /// <summary>
        /// The node that new children are attached to while the tree is built. OnStartToken moves
        /// it down and OnEndToken moves it back up.
        /// </summary>
        internal JsonNode currentNode;
        /// <summary>
        /// Returns the fixed descriptor for this function. Each class in this file has a Describe
        /// of the same shape, which only returns a constant string.
        /// </summary>
        public string Describe()
        {
            return @"<mirorel:info title='JSON_EXTRACT(json, jsonpath)' desc='Selects a value in json according to the JSONPath expression. The JSONPath must be a string constant. Returns the value in JSON string format.'><ns prefix=SqlString         name=http://www.sqlformat.example/formatters/string /><input name='json' desc='The JSON document to extract.' required='true'/><input name='jsonpath' desc='The JSONPath used to select the nodes. The value of the nodes selected will be returned in a token-separated list.' required='true'/><output desc='Selects a value in JSON according to the JSONPath expression. The jsonpath parameter must be a string constant. Returns the value in JSON string format.' xsi:type='string'/></mirorel:info>";
        }

        /// <summary>
        /// args[0] is the JSON text and args[1] the path. The path is normalized once and cached,
        /// the JSON is parsed into a fresh tree, and the lowercased cached path is split into
        /// segments for FindValue. Any MirorelException raised during the walk turns into a null
        /// result rather than an error.
        /// </summary>
        public override string Evaluate(string[] args) {
            // Only the argument count is checked. Arguments beyond the second are ignored.
            if (args.Length < 2) {
                throw ErrorMessages2.CreateException("JSON_EXTRACT", "You must set at least two parameters.");
            }
            // A null document gives null before the path is touched, so a null document never
            // causes a path to be cached.
            if (args[0] == null) {
                return null;
            }
            string json = args[0];
            string path = args[1];
            // Double-checked insert: the first test avoids taking the lock on a cache hit, and the
            // second test, made inside the lock, stops two callers from both normalizing the same
            // new path.
            if (!pathCache.ContainsKey(path)) {
                lock (CacheLock) {
                    if (!pathCache.Contains(path)) {
                        string trimmed = path;
                        // Strips one leading root marker: "$" or "/json", or the "x" of "x.". For
                        // "$.store.book[0].title" this leaves ".store.book[0].title". With "x."
                        // the leading dot that remains is absorbed by the dot rule in the loop.
                        if (trimmed.StartsWith("$")) {
                            trimmed = StringHelper.Substring(path, 1);
                        } else if (trimmed.StartsWith("x.")) {
                            trimmed = StringHelper.Substring(path, 1);
                        } else if (trimmed.StartsWith("/json")) {
                            trimmed = StringHelper.Substring(path, 5);
                        }
                        // One leading slash is dropped so that "/a/b" and "a/b" normalize the same
                        // way. Later slashes are copied through like ordinary characters.
                        if (trimmed.StartsWith("/")) {
                            trimmed = StringHelper.Substring(trimmed, 1);
                        }
                        // The result always starts with "/". That starting slash is also why a
                        // leading dot adds nothing: the dot rule only appends "/" after a
                        // character that is not already a slash.
                        TextBuilder normalized = new TextBuilder("/");
                        bool inBracket = false;
                        TextBuilder bracket = new TextBuilder();
                        // Seeded with '/' so that the first character is never treated as
                        // following a quote.
                        char previous = '/';
                        for (int i = 0; i < trimmed.Length; i++) {
                            // Outside brackets, a dot becomes a single slash, and consecutive dots
                            // collapse. Inside brackets, the dot is kept as part of the bracket
                            // content, so "['a.b']" stays one name.
                            if (trimmed[i] == '.') {
                                if (inBracket) {
                                    bracket.Append(".");
                                } else if (normalized[normalized.Length - 1] != '/') {
                                    normalized.Append("/");
                                }
                            } else if (trimmed[i] == '[') {
                                // The '[' itself is not copied. The characters that follow gather
                                // in bracket until the matching ']'.
                                inBracket = true;
                            } else if (!inBracket || trimmed[i] != '\'') {
                                if (trimmed[i] == ']') {
                                    inBracket = false;
                                    string content = bracket.ToString();
                                    // Quoted bracket content is a property name. It is appended
                                    // directly to the current segment without brackets or a new
                                    // slash, so "$['first name']" becomes "/first name".
                                    if (previous == '\'') {
                                        normalized.Append(content);
                                    } else if (StringUtil.IsNumeric(content) || content.StartsWith("last()") || content.StartsWith("@") || content.Equals("*")) {
                                        normalized.Append("[").Append(bracket).Append("]");
                                    } else {
                                        // Any other unquoted content is also appended as plain
                                        // text to the current segment, without brackets.
                                        normalized.Append(content);
                                    }
                                    bracket.SetLength(0);
                                } else if (inBracket) {
                                    bracket.Append(trimmed[i]);
                                } else {
                                    normalized.Append(trimmed[i]);
                                }
                            }
                            // Updated for every character, including dropped quotes and brackets.
                            // So at a ']', previous is whatever character came just before it.
                            previous = trimmed[i];
                        }
                        if (normalized.ToString().Equals("/")) {
                            normalized.SetLength(0);
                            normalized.Append("/*");
                        }
                        pathCache.Put(path, normalized.ToString());
                    }
                }
            }

            // Clears the tree from the previous call. The null currentNode is what makes the first
            // start event of this parse create a new root.
            this.root = null;
            this.currentNode = null;
            this.parser = new JsonReader2((IJsonHandler2)this);
            // The handler callbacks build the tree themselves, so the parser's own DOM is turned
            // off. The two Config strings are passed through unchanged to JsonReader2.
            this.parser.SetBuildDom(false);
            this.parser.Config("CacheContent=False");
            this.parser.Config("FireEventsOnBrackets=True");
            this.parser.Parse(json);
            bool noRoot = this.root == null;

            if (noRoot) {
                return null;
            } else {
                // The path is lowercased to match the names, which OnStartToken lowercases, so
                // matching ignores case. "/store/book[0]/title" splits into ["store", "book[0]",
                // "title"] with empty pieces removed.
                string[] segments = StringUtil.SplitNonEmpty(pathCache.Get(path).ToLower(), true, "/");
                string value = null;
                try {
                    // Malformed or out-of-range indexes raise MirorelException in FindValue or
                    // SelectIndex. This catch maps all of them to a null result.
                    value = this.FindValue(this.root, segments, 0);
                } catch (MirorelException) {
                    return null;
                }

                bool noValue = value == null;

                if (noValue) {
                    return null;
                } else {
                    return value;
                }
            }
        }

        /// <summary>
        /// Recursively matches segments[index] against the children of node. It returns the
        /// formatted value of the node reached by the last segment, or matches joined by commas
        /// when an array of objects fans out. For a tree where store.book is an array of two
        /// objects whose titles are A and B, "$.store.book.title" recurses into each object with
        /// the same segment and returns "A,B".
        /// </summary>
        private string FindValue(JsonNode node, string[] segments, int index) {
            // Covers a missing or empty segment list. The recursive calls only advance index while
            // it is below the last position.
            bool noSegments = segments == null || segments.Length == 0 || index > segments.Length;
            if (noSegments) {
                return null;
            } else {
                string result = null;
                string name = segments[index];
                string indexText = "";
                // Splits "book[1]" into the name "book" and the index text "1". A segment such as
                // "[0]" gives an empty name. Any exception while cutting is re-raised as
                // MirorelException.
                bool hasIndex = name.IndexOf('[') >= 0;
                if (hasIndex) {
                    try {
                        indexText = StringHelper.Substring(name, name.IndexOf('[') + 1, name.IndexOf(']')).ToLower().Trim();
                        // After spaces are removed, anything beyond "last()" must start with '-',
                        // so "last() - 1" becomes "last()-1" and passes, while "last()+1" is
                        // rejected.
                        bool isLast = indexText.StartsWith("last()");
                        if (isLast) {
                            indexText = StringUtil.Replace(indexText, " ", "");
                            bool badOffset = indexText.Length > 6 && indexText[6] != '-';
                            if (badOffset) {
                                throw new MirorelException("JSON_EXTRACT", "Invalid index value specified.");
                            }
                        }
                        name = StringHelper.Substring(name, 0, name.IndexOf('['));
                    } catch (Exception) {
                        throw new MirorelException("JSON_EXTRACT", "Invalid index value specified.");
                    }
                }
                bool isFirst = index == 0;
                if (isFirst) {
                    // The first segment can address the root itself: either "*" when the root is
                    // an array, or a bare index such as "[2]" with no name. SelectIndex applies
                    // the index to the root's children, and the walk then either formats that node
                    // or continues with the next segment.
                    bool selectsTop = name.Equals("*") && node.GetNodeType() == NodeKinds<JsonNode>.ArrayNode || name.Length == 0 && indexText.Length > 0;
                    if (selectsTop) {
                        node = this.SelectIndex(node, indexText);
                        bool singleSegment = segments.Length == 1;
                        if (singleSegment) {
                            return this.FormatNode(node);
                        }
                        string childValue = this.FindValue(node, segments, index + 1);
                        bool noChild = childValue == null;
                        if (noChild) {
                            return result;
                        }
                        bool hasResult = result != null;
                        if (hasResult) {
                            result += childValue;
                            return result;
                        }
                        result = childValue;
                        return result;
                    }
                }
                bool found = false;
                // found stops the loop at the first child whose name matches, or at the first
                // child of any kind for "*", so later children with the same name are not visited.
                // Object items inside an array never set found, so every one of them is searched.
                for (int i = 0; !found && i < node.GetChildren().Size(); i++) {
                    // Array items that are objects are not matched by name. Instead the same
                    // segment is retried inside each item, and the results are joined with commas.
                    if (node.GetNodeType() == NodeKinds<JsonNode>.ArrayNode && node.GetChildren().Get(i).GetNodeType() == NodeKinds<JsonNode>.ObjectNode) {
                        bool needsSeparator = result != null && result.Length > 0;
                        if (needsSeparator) {
                            result += ",";
                        }
                        string itemValue = this.FindValue(node.GetChildren().Get(i), segments, index);
                        bool hasItem = itemValue != null;
                        if (hasItem) {
                            bool hasResult = result != null;
                            if (hasResult) {
                                result += itemValue;
                            } else {
                                result = itemValue;
                            }
                        }
                    } else {
                        // The child name comes from OnStartToken, which stored it lowercased, and
                        // the segment is lowercased too. An index on the segment is applied to the
                        // matched child before going deeper, so "book[1]" picks the second item of
                        // book.
                        bool nameMatches = name.Equals(node.GetChildren().Get(i).GetName());
                        if (nameMatches || name.Equals("*")) {
                            found = true;
                            node = node.GetChildren().Get(i);
                            node = this.SelectIndex(node, indexText);
                            // When the last segment has matched, the node is formatted at once and
                            // returned. Any siblings not yet visited are not examined.
                            bool lastSegment = index == segments.Length - 1;
                            if (lastSegment) {
                                return this.FormatNode(node);
                            }
                            string childValue = this.FindValue(node, segments, index + 1);
                            bool hasChild = childValue != null;
                            if (hasChild) {
                                bool hasResult = result != null;
                                if (hasResult) {
                                    result += childValue;
                                } else {
                                    result = childValue;
                                }
                            }
                        }
                    }
                }
                // Null if nothing matched at this level. Callers treat null as no contribution.
                return result;
            }
        }

        /// <summary>
        /// Applies an index text to node's children. Empty text or "*" leaves the node unchanged.
        /// Any bad or out-of-range index throws MirorelException.
        /// </summary>
        private JsonNode SelectIndex(JsonNode node, string indexText) {
            // Indexes are zero-based. Both the "last()" form and plain numbers are resolved
            // against GetChildren().Size() of the node passed in.
            bool noIndex = StringUtil.IsNullOrEmpty(indexText) || indexText.Equals("*");
            if (noIndex) {
                return node;
            }
            int position = -1;
            bool isLast = indexText.StartsWith("last()");
            if (isLast) {
                // "last()" is the final child. An offset is read from the eighth character onward,
                // so for five children "last()-1" gives 4 - 1 = 3.
                position = node.GetChildren().Size() - 1;
                bool hasOffset = indexText.Length > 6;
                if (hasOffset) {
                    try {
                        position -= StringUtil.ParseInt(StringHelper.Substring(indexText, 7));
                    } catch (Exception) {
                        throw new MirorelException("JSON_EXTRACT", "Invalid index value specified.");
                    }
                }
            } else {
                try {
                    // A non-numeric index, such as an "@" filter kept by normalization, fails here
                    // and becomes MirorelException.
                    position = StringUtil.ParseInt(indexText);
                } catch (Exception) {
                    throw new MirorelException("JSON_EXTRACT", "Invalid index value specified.");
                }
            }
            // A negative result, for example "last()-9" on three children, is rejected the same
            // way as an index past the end.
            bool outOfRange = position < 0 || position >= node.GetChildren().Size();
            if (outOfRange) {
                throw new MirorelException("JSON_EXTRACT", "Invalid index value specified.");
            }
            return node.GetChild(position);
        }

        /// <summary>
        /// Turns a matched node into text. A scalar gives its stored value. An object gives its
        /// WriteTo text. An array of scalars gives the values joined by commas, so [1,2,3] becomes
        /// "1,2,3". Any other array gives its WriteTo text. An empty array gives "". Any other node
        /// kind gives null.
        /// </summary>
        private string FormatNode(JsonNode node) {
            string result = null;
            int kind = node.GetNodeType();
            // The result == null tests below are always true at this point. Each branch starts
            // from "" and appends.
            if (kind == NodeKinds<JsonNode>.ValueNode) {
                result = ((result == null) ? "" : result);
                result += node.GetValue();
                return result;
            }
            kind = node.GetNodeType();
            bool isObject = kind == NodeKinds<JsonNode>.ObjectNode;
            if (isObject) {
                result = ((result == null) ? "" : result);
                TextBuilder text = new TextBuilder();
                node.WriteTo("", text, false);
                result += text.ToString();
                return result;
            }
            kind = node.GetNodeType();
            bool isArray = kind == NodeKinds<JsonNode>.ArrayNode;
            if (isArray) {
                result = ((result == null) ? "" : result);
                bool hasItems = node.GetChildren().Size() > 0;
                if (hasItems) {
                    kind = node.GetChild(0).GetNodeType();
                    // Only the first child's kind is checked. If it is a scalar, every child is
                    // read through GetValue and joined with commas.
                    if (kind == NodeKinds<JsonNode>.ValueNode) {
                        foreach (JsonNode current in node.GetChildren()) {
                            bool needsSeparator = result.Length > 0;
                            if (needsSeparator) {
                                result += ",";
                            }
                            result += current.GetValue();
                        }
                    } else {
                        TextBuilder text = new TextBuilder();
                        node.WriteTo("", text, false);
                        result += text.ToString();
                    }
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Raw bytes are decoded to a string and handled in the same way as a textual scalar.
        /// </summary>
        public void WriteBytes(byte[] data) {
            this.OnValue(StringUtil.GetString(data));
        }

        /// <summary>
        /// Records a scalar for the next OnEndToken. A value wrapped in double quotes loses the
        /// quotes and is marked as a string. Anything else, such as numbers, true or null, is kept
        /// as raw text. In both cases JSON escapes are then decoded.
        /// </summary>
        public void OnValue(string value) {
            bool isQuoted = value[0] == '"' && value[value.Length - 1] == '"';
            if (isQuoted) {
                this.valueKind = NodeKinds<JsonNode>.StringValue;
                value = StringHelper.Substring(value, 1, value.Length - 1);
            } else {
                this.valueKind = NodeKinds<JsonNode>.RawValue;
            }
            this.currentValue = StringUtil.UnescapeJson(value);
        }

        /// <summary>
        /// An empty token adds an unnamed scalar child, which is an array element, and stays on the
        /// current node. A "}" climbs out of an object only when that object is an array item. A
        /// property-name token stores the pending value on the property node and climbs to its
        /// parent. A "]" changes nothing.
        /// </summary>
        public void OnEndToken(string token) {
            try {
                if (StringUtil.IsNullOrEmpty(token)) {
                    this.currentNode.AddChild(new JsonNode(NodeKinds<JsonNode>.ValueNode, "", this.currentValue, this.valueKind));
                } else if (token.Equals("}")) {
                    if (this.currentNode.GetParent() != null && this.currentNode.GetParent().GetNodeType() == NodeKinds<JsonNode>.ArrayNode) {
                        this.currentNode = this.currentNode.GetParent();
                    }
                } else if (!token.Equals("}") && !token.Equals("]")) {
                    // Closing a named property: the last scalar seen becomes its value and type,
                    // and the cursor returns to the object that holds the property.
                    this.currentNode.SetValueType(this.valueKind);
                    this.currentNode.SetValue(this.currentValue);
                    this.currentNode = this.currentNode.GetParent();
                }
            } catch (MirorelException) {
            }
        }

        /// <summary>
        /// Builds structure as tokens open. Any MirorelException raised here is swallowed, so
        /// parsing carries on and the tree may be left incomplete.
        /// </summary>
        public void OnStartToken(string token) {
            try {
                bool noCurrent = this.currentNode == null;
                // The first start event of a parse only creates root, an object node named "json",
                // and the token itself is not otherwise handled. Every later event attaches to the
                // tree under it.
                if (noCurrent) {
                    this.root = new JsonNode(NodeKinds<JsonNode>.ObjectNode, "json", "");
                    this.currentNode = this.root;
                    return;
                }
                // The current node, usually a property that was just opened, becomes an array in
                // place, and later children are added to it as elements.
                if (token.Equals("[")) {
                    this.currentNode.SetNodeType(NodeKinds<JsonNode>.ArrayNode);
                } else if (token.Equals("{")) {
                    int kind = this.currentNode.GetNodeType();
                    bool inArray = kind == NodeKinds<JsonNode>.ArrayNode;
                    // An object inside an array gets its own unnamed child node, and the cursor
                    // moves into it. The matching "}" in OnEndToken climbs back out. An object
                    // elsewhere just retypes the current property node.
                    if (inArray) {
                        JsonNode item = new JsonNode(NodeKinds<JsonNode>.ObjectNode);
                        item.SetParent(this.currentNode);
                        this.currentNode.AddChild(item);
                        this.currentNode = item;
                    } else {
                        this.currentNode.SetNodeType(NodeKinds<JsonNode>.ObjectNode);
                    }
                } else {
                    // Any other token is a property name. It is stored lowercased as a new child,
                    // which becomes the cursor until its end token.
                    JsonNode property = new JsonNode(NodeKinds<JsonNode>.ValueNode, token.ToLower());
                    property.SetParent(this.currentNode);
                    this.currentNode.AddChild(property);
                    this.currentNode = property;
                }
            } catch (MirorelException) {
            }
        }

        /// <summary>
        /// These handler callbacks have empty bodies, so the events they receive do not affect the
        /// tree.
        /// </summary>
        public void HandleIndex(int index, string text) {
        }

        public void HandleComment(string text) {
        }

        public void HandleWarning(string text) {
        }

        public void OnDocumentStart() {
        }

        public void OnDocumentEnd() {
        }

        public void OnNumberToken(int index, string text) {
        }

        public void OnNamedNumber(string name, int number, string text) {
        }

        public void OnIntegerProperty(int number, string text) {
        }

        public void OnStringPair(string name, string value) {
        }

        public void OnBoolArray(string name, bool[] values) {
        }

        public void OnSchemaItem(string name, string type, string format, string description, string value, bool required) {
        }

        public void OnIndexedString(string name, int index, string text) {
        }

        public void OnTypedText(string text) {
        }

        public void OnBinaryItem(byte[] data, string name, string type, string text, bool[] flags) {
        }
        /// <summary>
        /// The kind of the pending scalar. OnValue sets it and OnEndToken copies it into nodes. Its
        /// initial value is the raw kind.
        /// </summary>
        internal int valueKind = NodeKinds<JsonNode>.RawValue;
    }
    /// <summary>
    /// JSON_MAX. Values come from the SelectValues range selection, not from the JSON_EXTRACT walk,
    /// so it accepts the "[x]", "[2..]", "[..8]" and "[1..12]" forms.
    /// </summary>
    internal class JsonMaxFunction : SqlFunction, ElementFormatterBase {
        public string Describe()
        {
            return @"<mirorel:info title='JSON_MAX(json, jsonpath)' desc='Get the maximum value in json according to the JSONPath expression. Return value is numeric or null.'><ns prefix=SqlString         name=http://www.sqlformat.example/formatters/string /><input name='json' desc='The JSON document to compute.' required='true'/><input name='jsonpath' desc='The JSONPath used to select the nodes, [x], [2..], [..8] or [1..12] are accepted.'/><output desc='Get the maximum value in json according to the JSONPath expression. Return value is numeric or null.' xsi:type='string'/></mirorel:info>";
        }

        public override string Evaluate(string[] args) {
            // Only the JSON argument is required. Without a path, SelectValues reads every child
            // of the document root.
            bool missingArgs = args.Length < 1;
            if (missingArgs) {
                throw ErrorMessages2.CreateException("JSON_MAX", "You must set at least one parameter.");
            }
            bool noJson = args[0] == null;
            if (noJson) {
                return null;
            }
            // Entries that are null or empty are skipped. When nothing is selected, the result is
            // null.
            ObjectList3 arrayList = JsonSumFunction.SelectValues(args);
            double? maxValue = null;
            foreach (object current in arrayList) {
                string text = (string)current;
                bool hasText = !StringUtil.IsNullOrEmpty(text);
                if (hasText) {
                    try {
                        // Each value passes through StringUtil.ParseDouble with 0.0 as the second
                        // argument. Any exception, wherever it arises in the try block, is
                        // reported as a non-numeric value.
                        double number = StringUtil.ParseDouble(text, 0.0);
                        // A null maxValue means no number has been seen yet, so the first parsed
                        // value is always taken.
                        bool isGreater = maxValue == null || number > maxValue;
                        if (isGreater) {
                            maxValue = number;
                        }
                    } catch (Exception) {
                        throw new WrappedException2("The value " + current + " is not a numeric.");
                    }
                }
            }
            // With no non-empty values, the result stays null instead of a formatted zero.
            return maxValue == null ? null : StringUtil.FormatDouble(maxValue.Value);
        }
    }
    /// <summary>
    /// JSON_MIN. Apart from its name in messages, it follows JSON_MAX step for step, with the
    /// comparison reversed.
    /// </summary>
    internal class JsonMinFunction : SqlFunction, ElementFormatterBase {
        public string Describe()
        {
            return @"<mirorel:info title='JSON_MIN(json, jsonpath)' desc='Get the minimum value in json according to the JSONPath expression. Return value is numeric or null.'><ns prefix=SqlString         name=http://www.sqlformat.example/formatters/string /><input name='json' desc='The JSON document to compute.' required='true'/><input name='jsonpath' desc='The JSONPath used to select the nodes, [x], [2..], [..8] or [1..12] are accepted.'/><output desc='Get the minimum value in json according to the JSONPath expression. Return value is numeric or null.' xsi:type='string'/></mirorel:info>";
        }

        public override string Evaluate(string[] args) {
            bool missingArgs = args.Length < 1;
            if (missingArgs) {
                throw ErrorMessages2.CreateException("JSON_MIN", "You must set at least one parameter.");
            }
            bool noJson = args[0] == null;
            if (noJson) {
                return null;
            }
            // Entries that are null or empty are skipped. When nothing is selected, the result is
            // null.
            ObjectList3 arrayList = JsonSumFunction.SelectValues(args);
            double? minValue = null;
            foreach (object current in arrayList) {
                string text = (string)current;
                bool hasText = !StringUtil.IsNullOrEmpty(text);
                if (hasText) {
                    try {
                        double number = StringUtil.ParseDouble(text, 0.0);
                        // The first parsed value is always taken, and later values replace it only
                        // if they are strictly smaller.
                        bool isLess = minValue == null || number < minValue;
                        if (isLess) {
                            minValue = number;
                        }
                    } catch (Exception) {
                        throw new WrappedException2("The value " + current + " is not a numeric.");
                    }
                }
            }
            return minValue == null ? null : StringUtil.FormatDouble(minValue.Value);
        }
    }
    /// <summary>
    /// JSON_SUM. It also owns the SelectValues helper that the JSON_MAX and JSON_MIN classes call.
    /// </summary>
    internal class JsonSumFunction : SqlFunction, ElementFormatterBase {
        public string Describe()
        {
            return @"<mirorel:info title='JSON_SUM(json, jsonpath)' desc='Compute the summary value in json according to the JSONPath expression. Return value is numeric or null.'><ns prefix=SqlString         name=http://www.sqlformat.example/formatters/string /><input name='json' desc='The JSON document to compute.' required='true'/><input name='jsonpath' desc='The JSONPath used to select the nodes, [x], [2..], [..8] or [1..12] are accepted.'/><output desc='Compute the summary value in json according to the JSONPath expression. Return value is numeric or null.' xsi:type='string'/></mirorel:info>";
        }

        public override string Evaluate(string[] args) {
            bool missingArgs = args.Length < 1;
            if (missingArgs) {
                throw ErrorMessages2.CreateException("JSON_SUM", "You must set at least one parameter.");
            }
            bool noJson = args[0] == null;
            if (noJson) {
                return null;
            }
            // Unlike JSON_MAX and JSON_MIN, null entries are not skipped here. They go to
            // StringUtil.ParseDouble with the 0.0 default.
            ObjectList3 arrayList = JsonSumFunction.SelectValues(args);
            // Starts at zero, so an empty selection returns the formatted 0.0 rather than null,
            // unlike JSON_MAX and JSON_MIN.
            double sum = 0.0;
            foreach (object current in arrayList) {
                string value = (string)current;
                try {
                    double number = StringUtil.ParseDouble(value, 0.0);
                    sum += number;
                } catch (Exception) {
                    throw new WrappedException2("The value " + current + " is not a numeric.");
                }
            }
            return StringUtil.FormatDouble(sum);
        }

        /// <summary>
        /// Turns a path with one bracketed range into a node prefix, a suffix and a position
        /// filter. It parses the JSON with JsonReader and collects the raw value found at
        /// prefix[position]suffix for each selected child of the prefix node. Missing items add
        /// null entries, so the list keeps one entry per selected position. Any exception is
        /// re-thrown as WrappedException2.
        /// </summary>
        public static ObjectList3 SelectValues(string[] args) {
            try {
                string json = args[0];
                string path = "";
                // The path is optional. Without it, the path stays "" and everything below treats
                // the request as "all children of the root".
                bool hasPath = args.Length >= 2;
                if (hasPath) {
                    path = args[1];
                }
                bool zeroBased = false;
                // Paths that do not start with "/", which includes every "$" path, count positions
                // from 0. Paths starting with "/" count from 1, and the same flag is passed to the
                // reader.
                bool isRelative = !path.StartsWith("/");
                if (isRelative) {
                    zeroBased = true;
                }
                bool hasRoot = path.StartsWith("$");
                if (hasRoot) {
                    path = StringHelper.Substring(path, 1);
                }
                TextBuilder prefix = new TextBuilder();
                TextBuilder suffix = new TextBuilder();
                string range = "";
                // Every lookup is rooted at "/json/".
                prefix.Append("/json/");
                // Only the first '[' and the first ']' are used. Without both, the path text is
                // never added to prefix, and the children of the document root are read.
                int open = path.IndexOf("[");
                int close = path.IndexOf("]");
                bool hasRange = open != -1 && close != -1;
                if (hasRange) {
                    // The part before the bracket becomes a slash path. For "$.items[1..3].price"
                    // the path is ".items[1..3].price" after "$" is stripped, head is "items", and
                    // prefix becomes "/json/items/".
                    string head = StringHelper.Substring(path, 0, open).Replace('.', '/').TrimStart('/');
                    prefix.Append(head);
                    bool needsSlash = !head.EndsWith("/") && head.Length > 0;
                    if (needsSlash) {
                        prefix.Append("/");
                    }
                    // The part after the bracket becomes the suffix applied inside each item.
                    // ".price" turns into "/price", and a missing leading slash is added.
                    string tail = StringHelper.Substring(path, close + 1).Replace('.', '/');
                    bool tailNeedsSlash = !tail.StartsWith("/") && tail.Length > 0;
                    if (tailNeedsSlash) {
                        suffix.Append("/");
                    }
                    suffix.Append(tail);
                    // The text between the brackets, "1..3" in the example above.
                    range = StringHelper.Substring(path, open + 1, close);
                }
                bool selectAll = false;
                bool isInterval = false;
                int from = -1;
                int to = -1;
                try {
                    if (range.Length > 0) {
                        // "a..b" is an inclusive interval, and either side may be left empty, as
                        // in "2.." or "..8". A bound that parses to -1 leaves that side open: to
                        // == -1 is tested explicitly, and from = -1 lies below every position.
                        int dots = range.IndexOf("..");
                        if (dots > -1) {
                            isInterval = true;
                            from = StringUtil.ParseInt(StringHelper.Substring(range, 0, dots), -1);
                            to = StringUtil.ParseInt(StringHelper.Substring(range, dots + 2), -1);
                        } else if (StringHelper.EqualsIgnoreCase(range, "x")) {
                            selectAll = true;
                        } else {
                            // A single number selects exactly one position, counted from 0 or from
                            // 1 according to zeroBased.
                            from = StringUtil.ParseInt(range, -1);
                        }
                    } else {
                        selectAll = true;
                    }
                } catch (MirorelException ex) {
                    // A MirorelException from parsing a bound is reported together with the path.
                    // The outer catch then wraps this exception once more.
                    throw new WrappedException2("Invalid path : " + path + ", " + MailException.GetMessage(ex));
                }
                // The zero-based flag is set after ParseTree but before any FindNode call, which
                // is where positions are interpreted.
                JsonReader reader = new JsonReader(null, new object());
                reader.SetDecodeStrings(true);
                reader.ParseTree(json);
                reader.SetZeroBasedPaths(zeroBased);
                ObjectList3 result = new ObjectList3();
                // If the prefix node is not found, the result is an empty list, which JSON_MAX and
                // JSON_MIN turn into null and JSON_SUM into "0".
                JsonNode arrayNode = reader.FindNode(prefix.ToString());
                bool hasArray = arrayNode != null;
                if (hasArray) {
                    int count = arrayNode.GetChildCount();
                    for (int i = 0; i < count; i++) {
                        // The position of the i-th child is i in zero-based mode and i + 1
                        // otherwise, so the same range picks different items in the two modes.
                        int position = zeroBased ? i : i + 1;
                        bool selected = false;
                        if (isInterval) {
                            bool inInterval = position >= from && (position <= to || to == -1);
                            if (inInterval) {
                                selected = true;
                            }
                        } else if (selectAll) {
                            selected = true;
                        } else if (position == from) {
                            selected = true;
                        }
                        if (selected) {
                            string value = null;
                            // In the example, position 1 gives the lookup "/json/items/[1]/price".
                            JsonNode item = reader.FindNode(prefix.ToString() + "[" + position + "]" + suffix.ToString());
                            bool hasItem = item != null;
                            if (hasItem) {
                                value = item.GetJsonValue();
                            }
                            // A null is added when the item or its suffix is missing. JSON_MAX and
                            // JSON_MIN skip such entries, while JSON_SUM passes them to
                            // ParseDouble.
                            result.Add(value);
                        }
                    }
                }
                return result;
            } catch (Exception ex) {
                throw new WrappedException2(MailException.GetMessage(ex));
            }
        }
    }
    /// <summary>
    /// LEFT. It returns the first count characters of the text.
    /// </summary>
    internal class LeftFunction3 : SqlFunction, ElementFormatterBase {
        public string Describe()
        {
            return "<mirorel:info title='LEFT ( character_expression , integer_expression )' desc='Returns the specified number of characters counting from the left of the specified string.'><ns prefix=SqlString         name=http://www.sqlformat.example/formatters/string /><input name='character_expression' desc='The character expression.' required='true' /><input name='integer_expression' desc='The positive integer that specifies how many characters will be returned counting from the left of character_expression.' required='true' /><output desc='The substring.'/></mirorel:info>";
        }

        public override string Evaluate(string[] args) {
            // Exactly two arguments are required, and a null text returns null before the count is
            // read.
            bool wrongCount = args.Length != 2;
            if (wrongCount) {
                throw ErrorMessages2.CreateException("left", "Two parameters are required.");
            }
            bool noText = args[0] == null;
            if (noText) {
                return null;
            }
            string text = args[0];
            int count = -1;
            try {
                // A count that fails to parse leaves -1 and is reported with the "positive number"
                // message below, as a negative count is.
                count = int.Parse(s: args[1]);
            } catch (Exception) {
            }
            bool negative = count < 0;
            if (negative) {
                throw ErrorMessages2.CreateException("left", "The count value requires a positive number.");
            }
            // The count is capped at the text length, so LEFT("abc", "5") is "abc" and a count of
            // 0 gives "".
            return StringHelper.Substring(text, 0, Math.Min(val1: text.Length, val2: count));
        }
    }
    /// <summary>
    /// LEN. It passes its single argument, null included, to a shared LengthFormatter with no extra
    /// arguments.
    /// </summary>
    internal class LenFunction : SqlFunction, ElementFormatterBase {
        private static LengthFormatter formatter = new LengthFormatter();

        public string Describe()
        {
            return @"<mirorel:info title='LEN(string_expression)' desc='Returns the number of characters of the specified string expression.'><ns prefix=SqlString         name=http://www.sqlformat.example/formatters/string /><input name='string_expression' desc='The string expression.' req='true'/><output desc='The number of characters of the specified string expression.' xs:type='int'/></mirorel:info>";
        }

        public override string Evaluate(string[] args) {
            bool wrongCount = args.Length != 1;
            if (wrongCount) {
                throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "You must set one parameter.");
            }
            return formatter.Format(args[0], new string[0]);
        }
    }
    /// <summary>
    /// LOG. By default it takes the natural logarithm, and an optional second argument sets the
    /// base.
    /// </summary>
    internal class LogFunction2 : SqlFunction, ElementFormatterBase {
        public string Describe() {
            return "<mirorel:info title='LOG ( float_expression [, base ] )' desc='Returns the natural logarithm of the specified float expression.'><ns prefix=SqlMath        name=http://www.sqlformat.example/formatters/string /><input name='float_expression' desc='The float expression.' required='true' /><input name='base' desc='The optional integer argument that sets the base for the logarithm.'/><output desc='The natural logarithm.' xs:type='double'/></mirorel:info>";
        }

        public override string Evaluate(string[] args) {
            bool missingArgs = args.Length < 1;
            if (missingArgs) {
                throw ErrorMessages2.CreateException("LOG", "At least one parameter is required.");
            }
            double[] array = new double[1];
            // TryParseDouble writes the parsed number into array[0]. A failure is passed to
            // ThrowCastToNumber.
            bool notNumber = !NumericHelpers.TryParseDouble(args[0], array);
            if (notNumber) {
                NumericHelpers.ThrowCastToNumber("LOG", args[0]);
            }
            // The value is copied out before the same one-element array is reused to parse the
            // base.
            double a = array[0];
            // This constant is e, so the default base-e result is Math.Log(a) divided by
            // Math.Log(e).
            double logBase = 2.718281828459045;
            bool hasBase = args.Length > 1;
            if (hasBase) {
                bool baseNotNumber = !NumericHelpers.TryParseDouble(args[1], array);
                if (baseNotNumber) {
                    NumericHelpers.ThrowCastToNumber("LOG", args[1]);
                }
                logBase = array[0];
            }
            // Change of base: LOG(8, 2) is ln 8 / ln 2, about 3. Math.Log gives NaN for negative
            // input and negative infinity for zero, and those values are passed on as text.
            return string.Concat((Math.Log(a) / Math.Log(logBase)));
        }
    }
    /// <summary>
    /// LOG10. It uses the same parse-then-compute pattern as LOG, with a fixed base of 10.
    /// </summary>
    internal class Log10Function2 : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='LOG10 ( float_expression )' desc='Returns the base-10 logarithm of the specified float expression.'><ns prefix=SqlMath        name=http://www.sqlformat.example/formatters/string /><input name='float_expression' desc='The expression of type float.' required='true' /><output desc='The base 10 logarithm of the specified float expression.' xs:type='double'/></mirorel:info>";
        }

        public override string Evaluate(string[] args) {
            bool missingArgs = args.Length < 1;
            if (missingArgs) {
                throw ErrorMessages2.CreateException("LOG10", "You must set one parameter.");
            }
            double[] array = new double[1];
            bool notNumber = !NumericHelpers.TryParseDouble(args[0], array);
            if (notNumber) {
                NumericHelpers.ThrowCastToNumber("LOG10", args[0]);
            }
            return string.Concat(Math.Log10(d: array[0]));
        }
    }
    /// <summary>
    /// LOWER. It requires exactly one argument and maps null to null.
    /// </summary>
    internal class LowerFunction2 : SqlFunction, ElementFormatterBase {
        public string Describe()
        {
            return "<mirorel:info title='LOWER ( character_expression )' desc='Returns the character expression with the uppercase character data converted to lowercase.'><ns prefix=SqlString         name=http://www.sqlformat.example/formatters/string /><input name='character_expression' desc='The character expression.' required='true' /><output desc='The string in lowercase.'/></mirorel:info>";
        }

        public override string Evaluate(string[] args) {
            bool wrongCount = args.Length != 1;
            if (wrongCount) {
                throw ErrorMessages2.CreateException("lower", "You must set one parameter.");
            }
            bool noText = args[0] == null;
            if (noText) {
                return null;
            }
            // string.ToLower() without arguments uses the current culture's casing rules.
            return args[0].ToLower();
        }
    }
    /// <summary>
    /// LTRIM. It passes its single argument to a shared TrimStartFormatter with no extra arguments.
    /// </summary>
    internal class LtrimFunction : SqlFunction, ElementFormatterBase {
        private static TrimStartFormatter trimmer = new TrimStartFormatter();

        public string Describe()
        {
            return "<mirorel:info title='LTRIM(character_expression)' desc='Returns the character expression with leading blanks removed.'><ns prefix=String         name=http://www.sqlformat.example/formatters/string /><input name='character_expression' desc='The character expression.' req='true'/><output desc='The character expression with leading blanks removed.'/></mirorel:info>";
        }

        public override string Evaluate(string[] args) {
            bool wrongCount = args.Length != 1;
            if (wrongCount) {
                throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "You must set one parameter.");
            }
            return trimmer.Format(args[0], new string[0]);
        }
    }
    /// <summary>
    /// MONTH. The date parsing is left to a shared MonthFormatter, which receives the raw argument.
    /// </summary>
    internal class MonthFunction2 : SqlFunction, ElementFormatterBase {
        private static MonthFormatter formatter = new MonthFormatter();

        public string Describe()
        {
            return "<mirorel:info title='MONTH(date)' desc='Returns the integer that represents the month of the specified date.'><ns prefix=String         name=http://www.sqlformat.example/formatters/string /><input name='date' desc='The datetime string.' req=true/><output desc='The integer that represents the month of the specified date.' xs:type='int'/></mirorel:info>";
        }

        public override string Evaluate(string[] args) {
            bool wrongCount = args.Length != 1;
            if (wrongCount) {
                throw ErrorMessages2.CreateException("MONTH", "You must set one parameter.");
            }
            return formatter.Format(args[0], new string[0]);
        }
    }
    /// <summary>
    /// NCHAR. It converts an integer code to a single UTF-16 character, so "97" gives "a".
    /// </summary>
    internal class NcharFunction : SqlFunction, ElementFormatterBase {
        public string Describe()
        {
            return "<mirorel:info title='NCHAR(integer_expression)' desc='Returns the Unicode character with the specified integer code as defined by the Unicode standard.'><ns prefix=SqlString         name=http://www.sqlformat.example/formatters/string /><input name='integer_expression' desc='The integer from 0 through 255. ' req=true/><output desc='The Unicode character corresponding to the specified integer code.'/></mirorel:info>";
        }

        public override string Evaluate(string[] args) {
            bool wrongCount = args.Length != 1;
            if (wrongCount) {
                throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "You must set one parameter.");
            }
            bool noCode = args[0] == null;
            if (noCode) {
                // A null argument gives a string that holds one NUL character, not null.
                return "\0";
            }
            int code = -1;
            try {
                code = int.Parse(s: args[0]);
            } catch (Exception) {
            }
            // Text that does not parse leaves -1 and so falls into this range check. Codes outside
            // 0 to 65535 return null.
            bool outOfRange = code < 0 || code > 65535;
            if (outOfRange) {
                return null;
            }
            return ((char)code).ToString();
        }
    }
    /// <summary>
    /// PATINDEX. It translates a SQL LIKE-style pattern into a regular expression and returns the
    /// 1-based position of the first match.
    /// </summary>
    internal class PatindexFunction : SqlFunction, ElementFormatterBase {
        public string Describe()
        {
            return "<mirorel:info title='PATINDEX(pattern, expression)' desc='Returns the starting position of the first occurrence of the pattern in the expression. Returns 0 if the pattern is not found.'><ns prefix=SqlString         name=http://www.sqlformat.example/formatters/string /><input name='pattern' desc='The character expression that contains the sequence to be found. The wild-card character % can be used only at the start or end of the expression.' req='true'/><input name='expression' desc='The expression, typically a column, to search for the pattern.' req='true'/><output desc='The starting position of the first occurrence of the pattern in the expression.' xs:type='int'/></mirorel:info>";
        }

        /// <summary>
        /// Only "%" at the start, the end, or both is supported. A pattern with neither returns
        /// "0". Other characters in the pattern are matched literally.
        /// </summary>
        public override string Evaluate(string[] args) {
            // Only the pattern is checked for null or empty. The searched text is passed straight
            // to Regex.Match.
            bool noPattern = args[0] == null || args[0].Length <= 0;
            if (noPattern) {
                return null;
            }
            string text = args[0];
            bool flag = false;
            bool flag2 = false;
            bool startsWithWildcard = text.StartsWith("%");
            if (startsWithWildcard) {
                flag = true;
            }
            bool endsWithWildcard = text.EndsWith("%");
            if (endsWithWildcard) {
                flag2 = true;
            }
            // "%x%" becomes an unanchored search, "%x" is anchored to the end with "$", and "x%"
            // is anchored to the start with "^". The inner text is escaped in all three cases, so
            // other regex characters match literally.
            bool bothWildcards = flag && flag2;
            if (bothWildcards) {
                text = Regex.Escape(StringHelper.Substring(text, 1, text.Length - 1));
            } else {
                bool leadingOnly = flag && !flag2;
                if (leadingOnly) {
                    text = Regex.Escape(StringHelper.Substring(text, 1)) + "$";
                } else {
                    bool trailingOnly = !flag && flag2;
                    if (trailingOnly) {
                        text = "^" + Regex.Escape(StringHelper.Substring(text, 0, text.Length - 1));
                    } else {
                        return "0";
                    }
                }
            }
            StringBuilder stringBuilder = new StringBuilder();
            // Regex.Escape leaves '_' unescaped, so it is still present here to be turned into a
            // single-character wildcard. The "^" and "$" added earlier pass through unchanged.
            for (int i = 0; i < text.Length; i++) {
                char c = text[i];
                bool isWildcard = c == '_';
                if (isWildcard) {
                    // Each "_" becomes ".", matching exactly one character. For example "%ab_"
                    // becomes the regex "ab.$".
                    stringBuilder.Append(value: ".");
                } else {
                    stringBuilder.Append(value: c);
                }
            }
            text = stringBuilder.ToString();
            // Singleline mode lets "." match newlines too, so "_" matches any one character, line
            // breaks included.
            Regex regex = new Regex(pattern: text, options: RegexOptions.Singleline);
            Match match = regex.Match(input: args[1]);
            bool matched = match.Success;
            if (matched) {
                // Regex positions start at 0 and the result starts at 1: PATINDEX("%ter%",
                // "interesting") matches at index 2 and returns "3".
                return string.Concat(match.Index + 1);
            }
            return "0";
        }
    }
    /// <summary>
    /// PI. It accepts no arguments and returns the double constant formatted by string.Concat.
    /// </summary>
    internal class PiFunction2 : SqlFunction, ElementFormatterBase {
        public string Describe()
        {
            return "<mirorel:info title='PI ( )' desc='Returns the constant value of pi.'><ns prefix=SqlMath        name=http://www.sqlformat.example/formatters/string /><output desc='The constant value of pi.' xs:type='double'/></mirorel:info>";
        }

        public override string Evaluate(string[] args) {
            bool hasArgs = args.Length != 0;
            if (hasArgs) {
                throw ErrorMessages2.CreateException("PI", "No parameters are accepted.");
            }
            return string.Concat(3.141592653589793);
        }
    }
    /// <summary>
    /// POWER. It requires exactly two numeric arguments.
    /// </summary>
    internal class PowerFunction2 : SqlFunction, ElementFormatterBase {
        public string Describe()
        {
            return "<mirorel:info title='POWER ( float_expression , y )' desc='Returns the value of the specified expression raised to the specified power.'><ns prefix=SqlMath        name=http://www.sqlformat.example/formatters/string /><input name='float_expression' desc='The float expression.' required='true' /><input name='y' desc='The power to raise float_expression to.' required='true' /><output desc='The value of the specified expression raised to the specified power.' xs:type='double'/></mirorel:info>";
        }

        public override string Evaluate(string[] args) {
            bool wrongCount = args.Length != 2;
            if (wrongCount) {
                throw ErrorMessages2.CreateException("POWER", "Two parameters are required.");
            }
            double[] array = new double[1];
            bool baseNotNumber = !NumericHelpers.TryParseDouble(args[0], array);
            if (baseNotNumber) {
                NumericHelpers.ThrowCastToNumber("POWER", args[0]);
            }
            // The base is copied out before the shared array is reused to parse the exponent.
            double a = array[0];
            bool exponentNotNumber = !NumericHelpers.TryParseDouble(args[1], array);
            if (exponentNotNumber) {
                NumericHelpers.ThrowCastToNumber("POWER", args[1]);
            }
            double d = array[0];
            return string.Concat(Math.Pow(x: a, y: d));
        }
    }
    /// <summary>
    /// QUOTENAME. It wraps an identifier in delimiters and doubles every closing delimiter inside
    /// it.
    /// </summary>
    internal class QuotenameFunction : SqlFunction, ElementFormatterBase {
        public string Describe()
        {
            return "<mirorel:info title='QUOTENAME(character_string [, quote_character])' desc='Returns a valid SQL Server-delimited identifier by adding the necessary delimiters to the specified Unicode string.'><ns prefix=SqlString         name=http://www.sqlformat.example/formatters/string /><input name='character_string' desc='The string of Unicode character data. The string is limited to 128 characters. Inputs greater than 128 characters return null.' req='true' /><input name='quote_character' desc='The optional single character to be used as the delimiter. Can be a single quotation mark, a left or right bracket, or a double quotation mark. If quote_character is not specified brackets are used.' /><output desc='The quoted string.'/></mirorel:info>";
        }

        public override string Evaluate(string[] args) {
            bool missingArgs = args.Length < 1;
            if (missingArgs) {
                throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "At least one parameter is required.");
            }
            bool tooManyArgs = args.Length > 2;
            if (tooManyArgs) {
                throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "You must set two parameters.");
            }
            // Null, empty, or longer than 128 characters returns null rather than an error.
            bool invalidText = args[0] == null || args[0].Length <= 0 || args[0].Length > 128;
            if (invalidText) {
                return null;
            }
            string text = args[0];
            char c;
            // Without a usable second argument, brackets are used. Otherwise only the first
            // character of the second argument is used, and any character is accepted.
            bool noQuote = args.Length <= 1 || args[1] == null || args[1].Length <= 0;
            if (noQuote) {
                c = ']';
            } else {
                c = args[1][0];
            }
            // "[" and "]" both select bracket quoting. The character kept in c is always the
            // closing one, which is what gets doubled.
            bool isOpenBracket = c == '[';
            if (isOpenBracket) {
                c = ']';
            }
            StringBuilder stringBuilder = new StringBuilder();
            // Brackets open with "[" and close with "]". Any other delimiter is used on both
            // sides.
            bool isBracket = c == ']';
            if (isBracket) {
                stringBuilder.Append('[');
            } else {
                stringBuilder.Append(c);
            }
            for (int i = 0; i < text.Length; i++) {
                char c2 = text[i];
                // Only occurrences of the closing delimiter are doubled, so QUOTENAME("a]b") gives
                // "[a]]b]" and QUOTENAME("it's", "'") gives "'it''s'".
                bool isQuote = c2 == c;
                if (isQuote) {
                    stringBuilder.Append(c2).Append(c2);
                } else {
                    stringBuilder.Append(c2);
                }
            }
            stringBuilder.Append(c);
            return stringBuilder.ToString();
        }
    }
    /// <summary>
    /// RADIANS. It converts degrees to radians with NumericHelpers.DegreesToRadians after the usual
    /// numeric parse.
    /// </summary>
    internal class RadiansFunction2 : SqlFunction, ElementFormatterBase {
        public string Describe() {
            return "<mirorel:info title='RADIANS ( float_expression )' desc='Returns the angle in radians of the angle in degrees.'><ns prefix=SqlMath        name=http://www.sqlformat.example/formatters/string /><input name='float_expression' desc='The degrees of the angle as a float expression.' required='true' /><output desc='The angle in radians.' xs:type='double'/></mirorel:info>";
        }

        public override string Evaluate(string[] args) {
            bool missingArgs = args.Length < 1;
            if (missingArgs) {
                throw ErrorMessages2.CreateException("RADIANS", "You must set one parameter.");
            }
            double[] array = new double[1];
            bool notNumber = !NumericHelpers.TryParseDouble(args[0], array);
            if (notNumber) {
                NumericHelpers.ThrowCastToNumber("RADIANS", args[0]);
            }
            return string.Concat(NumericHelpers.DegreesToRadians(array[0]));
        }
    }
    /// <summary>
    /// RAND. With no argument it returns NextRandom(). With an argument, that argument is parsed as
    /// an integer seed for SeededRandom, and any further arguments are ignored.
    /// </summary>
    internal class RandFunction : SqlFunction, ElementFormatterBase {
        public string Describe()
        {
            return "<mirorel:info title='RAND ( [ integer_seed ] )' desc='Returns a pseudorandom float value from 0 through 1, exclusive.'><ns prefix=SqlMath        name=http://www.sqlformat.example/formatters/string /><input name='seed' desc='The optional integer expression that specifies the seed value. If seed is not specified, a seed value at random will be assigned.' /><output desc='The random number generated.' xs:type='double'/></mirorel:info>";
        }

        public override string Evaluate(string[] args) {
            bool noSeed = args.Length == 0;
            if (noSeed) {
                return string.Concat(NumericHelpers.NextRandom());
            }
            int[] seed = new int[1];
            // The seed must parse as an integer. A failure is passed to ThrowCastToInteger.
            bool notInteger = !NumericHelpers.TryParseInt(args[0], seed);
            if (notInteger) {
                NumericHelpers.ThrowCastToInteger("RAND", args[0]);
            }
            return string.Concat(NumericHelpers.SeededRandom(seed[0]));
        }
    }
    /// <summary>
    /// REPLACE. It needs exactly three arguments, and the pattern and replacement go to a shared
    /// ReplaceFormatter as its extra arguments.
    /// </summary>
    internal class ReplaceFunction2 : SqlFunction, ElementFormatterBase {
        private static ReplaceFormatter replacer = new ReplaceFormatter();

        public string Describe()
        {
            return "<mirorel:info title='REPLACE(string_expression, string_pattern, string_replacement)' desc='Replaces all occurrences of a string with another string.'><ns prefix=SqlString         name=http://www.sqlformat.example/formatters/string /><input name='string_expression' desc='The string expression to be searched. Can be a character or binary data type.' req='true' /><input name='string_pattern' desc='The substring to be found. Cannot be an empty string.' req='true'/><input name='string_replacement' desc='The replacement string.' req='true'/><output desc='The new string.'/></mirorel:info>";
        }

        public override string Evaluate(string[] args) {
            bool wrongCount = args == null || args.Length != 3;
            if (wrongCount) {
                throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "You must set three parameters.");
            }
            // A null in any of the three positions gives null before the formatter is called.
            bool hasNull = args[0] == null || args[1] == null || args[2] == null;
            if (hasNull) {
                return null;
            }
            return replacer.Format(args[0], new string[] { args[1], args[2] });
        }
    }
    /// <summary>
    /// REPLICATE. It repeats a string a given number of times.
    /// </summary>
    internal class ReplicateFunction : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='REPLICATE ( string_expression ,integer_expression ) ' desc='Repeats the string value the specified number of times.'><ns prefix=SqlString         name=http://www.sqlformat.example/formatters/string /><input name='string_expression' desc='The string to replicate.' req='true' /><input name='integer_expression' desc='The repeat count.' req='true' /><output desc='The replicated string.'/></mirorel:info>";
        }

        public override string Evaluate(string[] args) {
            bool wrongCount = args.Length != 2;
            if (wrongCount) {
                throw ErrorMessages2.CreateException(StringUtil.GetUpperName(this), "You must set two parameters.");
            }
            // A null string gives "" rather than null, unlike the count check below, which gives
            // null.
            bool noText = args[0] == null;
            if (noText) {
                return "";
            }
            int count = 0;
            try {
                // A count that does not parse is an error. A count of zero or less returns null.
                count = int.Parse(args[1]);
            } catch (Exception) {
                throw ErrorMessages2.CreateException("replicate", "You must provide a positive number for the repeat count.");
            }
            bool notPositive = count < 1;
            if (notPositive) {
                return null;
            }
            StringBuilder stringBuilder = new StringBuilder();
            string value = args[0];
            // Each pass appends one copy, so ("ab", "3") gives "ababab". The builder grows to the
            // text length times the count.
            while (count > 0) {
                stringBuilder.Append(value);
                count--;
            }
            return stringBuilder.ToString();
        }
    }
    /// <summary>
    /// REVERSE. It requires exactly one argument, maps null to null, and reverses the text through
    /// TextBuilder.Reverse.
    /// </summary>
    internal class ReverseFunction2 : SqlFunction, ElementFormatterBase {
        public string Describe()
        {
            return "<mirorel:info title='REVERSE ( string_expression )' desc='Returns the reverse order of the string expression.'><ns prefix=SqlString         name=http://www.sqlformat.example/formatters/string /><input name='string_expression' desc='The string.' required='true' /><output desc='The reversed string.'/></mirorel:info>";
        }

        public override string Evaluate(string[] args) {
            bool wrongCount = args.Length != 1;
            if (wrongCount) {
                throw ErrorMessages2.CreateException("reverse", "You must set one parameter.");
            }
            bool noText = args[0] == null;
            if (noText) {
                return null;
            }
            TextBuilder value = new TextBuilder(args[0]);
            return value.Reverse().ToString();
        }
    }
}
