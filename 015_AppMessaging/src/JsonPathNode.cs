/*
 * Builds HTTP Digest authentication headers, runs one deferred host callback under a shared lock,
 * tracks container nesting and formats numbers and strings for a JSON writer, and stores a tree of
 * named nodes addressed by slash or bracket paths. DigestAuthenticator needs SetCredentials and
 * SetRequest, plus ParseChallenge to supply realm and nonce, before BuildAuthorizationHeader gives
 * a header, and each header advances its nonce count. PendingOperation holds at most one scheduled
 * callback, which Execute runs and clears before waking waiters. JsonWriterState keeps a stack of
 * ContainerFrame entries, and while any frame is open the innermost frame's State stands in for
 * the top-level state. JsonPathNode links its children in a doubly linked list with first and last
 * pointers and a count, and its path resolvers walk that list one segment at a time.
 */
using System;

namespace App.Messaging
{
    /// <summary>
    /// Holds one challenge's parameters plus the caller's credentials and request, and derives the
    /// Digest response and header from them; ParseChallenge overwrites all challenge fields, so an
    /// instance serves one server challenge at a time.
    /// </summary>
    sealed class DigestAuthenticator
    {
        /// <summary>
        /// Clears only what a challenge supplies, plus the client nonce and count, so credentials
        /// and request survive a new challenge; algorithm falls back to MD5 rather than staying
        /// empty.
        /// </summary>
        public void ResetFields()
        {
            realm = "";
            this.qop = "";
            this.nonce = "";
            this.opaque = "";
            algorithm = "MD5";
            cnonce = "";
            nonceCount = 0;
        }
        /// <summary>
        /// Full reset of challenge state, credentials, request target and body; the constructor
        /// calls it, so no string field starts null.
        /// </summary>
        public void Initialize()
        {
            this.ResetFields();
            user = "";
            password = "";
            uri = "";
            method = "";
            body = new byte [0];
        }
        private string realm = "";
        private string qop = "";
        private string nonce = "";
        private string opaque = "";
        private string algorithm = "";
        private string cnonce = "";
        private string user = "";
        private string password = "";
        private string uri = "";
        private string method = "";
        /// <summary>
        /// SetRequest replaces a null body with an empty array, so auth-int hashing always has
        /// bytes to read.
        /// </summary>
        private byte[] body = new byte [0];
        /// <summary>
        /// Counts the headers built for the current challenge; BuildAuthorizationHeader raises it
        /// before hashing, and ParseChallenge sets it back to 0 when it makes a new client nonce.
        /// </summary>
        private int nonceCount;
        public DigestAuthenticator()
        {
            Initialize();
        }
        /// <summary>
        /// Stored as given; BuildAuthorizationHeader treats an empty user name as no credentials
        /// and returns an empty header.
        /// </summary>
        public void SetCredentials(string userName, string userPassword)
        {
            user = userName;
            password = userPassword;
        }
        /// <summary>
        /// The method and URI become the second hashed part as method:uri, and the body is hashed
        /// only when the chosen qop is auth-int.
        /// </summary>
        public void SetRequest(string requestMethod, string requestUri, byte[] requestBody)
        {
            method = requestMethod;
            uri = requestUri;
            body = requestBody;
            if (body == null)
            {
                body = new byte [0];
            }
        }

        /// <summary>
        /// Takes the text of a Digest challenge; each parameter is looked up by name wherever it
        /// appears, so the order of parameters in the challenge does not matter.
        /// </summary>
        public void ParseChallenge(string challenge)
        {
            // Clearing first means a parameter the new challenge omits reads as empty instead of
            // keeping the previous challenge's value.
            this.ResetFields();
            this.qop = ExtractParameter(challenge, "qop");
            algorithm = ExtractParameter(challenge, "algorithm");
            if (algorithm.Length == 0)
            {
                algorithm = "MD5";
            }
            realm = ExtractParameter(challenge, "realm");
            this.nonce = ExtractParameter(challenge, "nonce");
            this.opaque = ExtractParameter(challenge, "opaque");
            // The server may list several qop values; the first of auth or auth-int in listed
            // order is kept, so qop="auth-int,auth" selects auth-int, and a list with neither
            // leaves qop empty, which drops nc, cnonce and qop from the hashed text.
            if (this.qop.Length > 0)
            {
                string[] options = StringUtil2.Split(this.qop, ",", true);
                this.qop = "";
                for (int index = 0; index < options.Length; index++)
                {
                    if (options [index].Equals("auth") || options [index].Equals("auth-int"))
                    {
                        this.qop = options [index];
                        break;
                    }
                }
            }
            // A client nonce is made only when a qop was chosen: the challenge fields and the
            // ArrayUtil.y() result are joined and hashed with code 6, and the count restarts at 0
            // so the next header carries count 1.
            if (this.qop.Length > 0 && !cnonce.StartsWith("*"))
            {
                cnonce = (this.qop + algorithm + realm + this.nonce + this.opaque + ArrayUtil.y());
                cnonce = Hash(6, cnonce);
                nonceCount = 0;
            }
        }
        /// <summary>
        /// Returns the response value and reads nonceCount as it stands, so
        /// BuildAuthorizationHeader must raise the count first for the header's nc and the hashed
        /// nc to agree.
        /// </summary>
        public string ComputeResponse()
        {
            int hashType = -1;
            string clientNonce = cnonce;
            // Strips a leading * the same way BuildAuthorizationHeader does, so the hashed cnonce
            // equals the one sent.
            if (clientNonce.StartsWith("*"))
            {
                clientNonce = StringUtil2.Substring(clientNonce, 1);
            }
            string ha1 = "";
            // Hash code 6 is chosen for every algorithm name starting with MD5; ha1 starts as
            // user:realm:password, and for MD5-sess it becomes H(that):nonce:cnonce, tying the
            // session key to both nonces.
            if (algorithm.StartsWith("MD5"))
            {
                hashType = 6;
                ha1 = user + ":" + realm + ":" + password;
                if (algorithm.Equals("MD5-sess"))
                {
                    ha1 = Hash(hashType, ha1) + ":" + this.nonce + ":" + clientNonce;
                }
            }
            // ha2 is method:uri, and with auth-int the body's hash is appended, giving for example
            // GET:/a:H(body); the comparison ignores case, though ParseChallenge stores only the
            // exact lower-case names.
            string ha2 = method + ":" + uri;
            if (StringUtil2.EqualsIgnoreCase(this.qop, "auth-int"))
            {
                ha2 = ha2 + ":" + Hash(hashType, StringUtil2.ToLatin1String(body));
            }
            // The text hashed last is nonce:H(ha2) with no qop, or nonce:nc:cnonce:qop:H(ha2) with
            // one; nc is the four big-endian bytes of nonceCount in the Encode(8, ...) text form.
            string response = this.nonce + ":";
            if (this.qop.Length > 0)
            {
                string count = StringUtil2.ToLatin1String(StringUtil2.Encode(8, StringUtil2.ToBigEndian(nonceCount, 4)));
                response = response + count + ":" + clientNonce + ":" + this.qop + ":";
            }
            response += Hash(hashType, ha2);
            // KeyedHash prefixes H(ha1) and a colon, so the result is H(H(ha1):nonce:...:H(ha2)).
            response = KeyedHash(hashType, Hash(hashType, ha1), response);
            return response;
        }
        /// <summary>
        /// Returns an empty string until both a user name and a server nonce are known, so calling
        /// it before ParseChallenge yields no header.
        /// </summary>
        public string BuildAuthorizationHeader()
        {
            if (user.Length == 0 || this.nonce.Length == 0)
            {
                return "";
            }
            TextBuffer2 header = new TextBuffer2("Digest username=\"" + user + "\"");
            header.Append(", realm=\"" + realm + "\"");
            if (this.qop.Length > 0)
            {
                header.Append(", qop=\"" + this.qop + "\"");
            }
            header.Append(", algorithm=\"" + algorithm + "\"");
            header.Append(", uri=\"" + uri + "\"");
            header.Append(", nonce=\"" + this.nonce + "\"");
            // Each call raises the count before ComputeResponse reads it, so the first header
            // after a challenge sends count 1, the next 2, and repeated calls never reuse a count.
            int count = nonceCount + 1;
            nonceCount = count;
            byte[] countBytes = StringUtil2.Encode(8, StringUtil2.ToBigEndian(count, 4));
            header.Append(", nc=" + StringUtil2.ToLatin1String(countBytes));
            string clientNonce = cnonce;
            if (clientNonce.StartsWith("*"))
            {
                clientNonce = StringUtil2.Substring(clientNonce, 1);
            }
            header.Append(", cnonce=\"" + clientNonce + "\"");
            header.Append(", response=\"" + ComputeResponse() + "\"");
            // Opaque is echoed only when the challenge carried one.
            if (this.opaque.Length > 0)
            {
                header.Append(", opaque=\"" + this.opaque + "\"");
            }
            return header.ToString();
        }

        /// <summary>
        /// Finds the first name= in the header and returns its value without surrounding quotes; a
        /// missing parameter gives an empty string.
        /// </summary>
        private static string ExtractParameter(string header, string name)
        {
            int start = 0;
            int end = -1;
            int quotes = 0;
            start = header.IndexOf(name + "=");
            if (start == -1)
            {
                return "";
            }
            start += name.Length + 1;
            // Skips an opening quote and sets quotes to 1, so commas inside the quoted value do
            // not end it.
            if (header [start] == '"')
            {
                start += quotes = quotes + 1;
            }
            // Trace for realm="a, b", nonce=...: the comma after a is ignored since quotes is 1,
            // the closing quote drops quotes to 0, the next comma sets end, and end steps back
            // over the quote, giving a, b; for algorithm=MD5, the first comma ends the value at
            // once.
            for (int index = start; end == -1 && index < header.Length; index++)
            {
                char current = header [index];
                if (current != '"')
                {
                    if (current == ',')
                    {
                        if (quotes == 0)
                        {
                            end = index;
                        }
                        if (end > 0 && header [end - 1] == '"')
                        {
                            end--;
                        }
                    }
                }
                else
                {
                    quotes--;
                }
            }
            if (end == -1)
            {
                // With no closing comma the value runs to the end of the header, less a closing
                // quote.
                end = header.Length;
                if (end > start && header [end - 1] == '"')
                {
                    end--;
                }
            }
            return StringUtil2.Substring(header, start, end);
        }

        /// <summary>
        /// Hashes the text bytes with the given algorithm and returns the digest in the text form
        /// of StringUtil2.Encode(8, ...).
        /// </summary>
        private static string Hash(int hashType, string text)
        {
            byte[] data = StringUtil2.GetLatin1Bytes(text);
            data = StringUtil2.Encode(hashType, data);
            data = StringUtil2.Encode(8, data);
            return StringUtil2.ToLatin1String(data);
        }

        /// <summary>
        /// A plain hash of key:data rather than a separate keyed construction; ComputeResponse uses
        /// it for the final step of the response.
        /// </summary>
        private static string KeyedHash(int hashType, string key, string data)
        {
            return Hash(hashType, key + ":" + data);
        }
    }

    /// <summary>
    /// Holds one deferred host callback: a Schedule method stores a code and its arguments, and
    /// Execute later runs the matching host method under the shared lock.
    /// </summary>
    sealed class PendingOperation
    {
        /// <summary>
        /// These values match the literals the Schedule methods store; 0 means nothing is pending.
        /// </summary>
        private const int OpText = 2;
        private const int OpBinary = 3;
        private const int OpOpenNode = 4;
        private const int OpCloseNode = 5;
        private const int OpPair = 6;
        private const int OpNamed = 7;
        private const int OpRemove = 8;
        private ChannelHost host;
        private object syncRoot;
        private int pending;
        /// <summary>
        /// Arguments wait in fields between scheduling and Execute; scheduling again overwrites the
        /// pending code and whichever fields the new call sets.
        /// </summary>
        private CodedException error;
        private string name;
        private object first;
        private object second;
        private byte[] data;
        private string argument1;
        private string argument2;
        private string text;
        private bool[] flags;
        internal PendingOperation(ChannelHost channelHost)
        {
            host = channelHost;
            // The lock object is read from the host viewed as AuthenticatorSettings, so Execute
            // serializes with any other code that locks the same object.
            syncRoot = (( AuthenticatorSettings)channelHost).a;
        }

        /// <summary>
        /// Schedule methods take no lock and run nothing; the stored code decides the host method
        /// Execute calls, here code 4 for OnConnectComplete.
        /// </summary>
        internal void ScheduleOpenNode(CodedException value)
        {
            this.pending = 4;
            error = value;
        }

        /// <summary>
        /// Code 7 later passes the name and error to ReportConnectionStatus.
        /// </summary>
        internal void ScheduleNamed(string operationName, CodedException value)
        {
            this.pending = 7;
            name = operationName;
            error = value;
        }

        /// <summary>
        /// Code 5 later leads to OnDisconnectComplete with the error.
        /// </summary>
        internal void ScheduleCloseNode(CodedException value)
        {
            this.pending = 5;
            error = value;
        }

        /// <summary>
        /// Code 3 later hands the bytes, both arguments, the text and the flags to
        /// OnCertificateReceived; the array references are stored, so the caller's arrays are what
        /// the callback sees.
        /// </summary>
        internal void ScheduleBinary(byte[] bytes, string firstArgument, string secondArgument, string textArgument, bool[] options)
        {
            this.pending = 3;
            data = bytes;
            argument1 = firstArgument;
            argument2 = secondArgument;
            text = textArgument;
            flags = options;
        }

        /// <summary>
        /// Code 2 later sends the text to OnDebugMessage.
        /// </summary>
        internal void ScheduleText(string value)
        {
            this.pending = 2;
            text = value;
        }

        /// <summary>
        /// Code 6 later passes the error and both values to OnSslNegotiated.
        /// </summary>
        internal void SchedulePair(CodedException value, object firstValue, object secondValue)
        {
            this.pending = 6;
            error = value;
            this.first = firstValue;
            second = secondValue;
        }

        /// <summary>
        /// Code 8 clears both values and later calls OnSslHandshakeComplete with the error only.
        /// </summary>
        internal void ScheduleRemove(CodedException value)
        {
            this.pending = 8;
            error = value;
            this.first = null;
            second = null;
        }

        /// <summary>
        /// Reads and clears the code before dispatching, so IsIdle is already true while the
        /// callback runs; with code 0 nothing is called but waiters are still woken.
        /// </summary>
        internal void Execute()
        {
            lock (syncRoot)
            {
                int operation = this.pending;
                this.pending = 0;
                switch (operation)
                {
                    case 2:
                        host.OnDebugMessage(text);
                        break;
                    case 3:
                        host.OnCertificateReceived(data, argument1, argument2, text, flags);
                        break;
                    case 6:
                        host.OnSslNegotiated(error, this.first, second);
                        break;
                    case 8:
                        host.OnSslHandshakeComplete(error);
                        break;
                    case 4:
                        host.OnConnectComplete(error);
                        break;
                    case 7:
                        host.ReportConnectionStatus(name, error);
                        break;
                    case 5:
                        host.OnDisconnectComplete(error);
                        break;
                }
                // Wakes all threads waiting on the lock object once the callback has returned.
                Platform.PulseAll(syncRoot);
            }
        }

        /// <summary>
        /// Reads the code without taking the lock.
        /// </summary>
        internal bool IsIdle()
        {
            return this.pending == 0;
        }
    }

    /// <summary>
    /// One open container on the writer stack, holding its kind, its item count so far and its own
    /// state, which starts at 3 for kind 1 and at 1 for every other kind.
    /// </summary>
    sealed class ContainerFrame
    {
        public int Kind;
        public int ItemCount;
        public int State = 1;
        public ContainerFrame(int kind)
        {
            Kind = kind;
            if (kind == 1)
            {
                State = 3;
            }
        }
    }

    /// <summary>
    /// Keeps the stack of open containers for a JSON writer plus one state used when none is open;
    /// GetState and SetState use the innermost frame's State whenever a frame exists.
    /// </summary>
    sealed class JsonWriterState
    {
        private ObjectList frames = new ObjectList();
        private ContainerFrame current;
        private int state;
        private System.Text.StringBuilder builder = new System.Text.StringBuilder();
        /// <summary>
        /// Only kinds 0 and 1 open a frame; any other kind leaves the stack and current unchanged.
        /// </summary>
        public void Push(int kind)
        {
            if (kind == 0 || kind == 1)
            {
                frames.Add(new ContainerFrame(kind));
                current = (ContainerFrame)frames.Get(frames.Size() - 1);
            }
        }

        /// <summary>
        /// Popping the last frame sets the top-level state to 4, so IsIdle stays false until Reset;
        /// popping an empty stack does nothing.
        /// </summary>
        public void Pop()
        {
            if (frames.Size() > 0)
            {
                frames.RemoveAt(frames.Size() - 1);
                current = frames.Size() > 0 ? (ContainerFrame)frames.Get(frames.Size() - 1) : null;
                if (current == null)
                {
                    state = 4;
                }
            }
        }

        /// <summary>
        /// IncrementCount and GetItemCount dereference current, so call them only while HasFrame is
        /// true or they throw NullReferenceException.
        /// </summary>
        public void IncrementCount()
        {
            current.ItemCount++;
        }

        public int GetItemCount()
        {
            return current.ItemCount;
        }

        public bool HasFrame()
        {
            return current != null;
        }

        /// <summary>
        /// True only after Reset or before anything was pushed, since closing the outermost
        /// container leaves state 4.
        /// </summary>
        public bool IsIdle()
        {
            return current == null && frames.Size() == 0 && state == 0;
        }

        public void Reset()
        {
            frames.Clear();
            current = null;
            state = 0;
        }

        public int GetState()
        {
            if (current == null)
            {
                return state;
            }
            return current.State;
        }

        public void SetState(int value)
        {
            if (current != null)
            {
                current.State = value;
            }
            else
            {
                state = value;
            }
        }

        /// <summary>
        /// Trims the text and drops leading zeros, keeping one zero before a decimal point or
        /// exponent: 007 gives 7, 00.5 gives 0.5, -0012 gives -12, and 000 or -0 give 0, since
        /// all-zero input loses its sign; empty input after trimming is returned as is.
        /// </summary>
        public string FormatNumber(string value)
        {
            // builder is shared with EscapeString and cleared at the start of each call, so the
            // two must not run at once on one instance; each returns a new string, so earlier
            // results are unaffected.
            this.builder.Length = 0;
            ByteBuffer2 buffer = new ByteBuffer2();
            buffer.SetText(value);
            buffer.Trim();
            if (buffer.CountBytes() == 0)
            {
                return buffer.GetText();
            }
            bool negative = false;
            bool allZero = true;
            int position = 0;
            // The scan stops at the first character that is neither - nor 0; a - in the leading
            // run only sets the sign flag and is skipped.
            for (; position < buffer.CountBytes() & allZero; position++)
            {
                char current = buffer.CharAt(position);
                if (current == '-')
                {
                    negative = true;
                }
                else if (current != '0')
                {
                    allZero = false;
                    // Stepping back one keeps the zero before '.', 'e' or 'E', so 0.5 stays 0.5
                    // rather than becoming .5.
                    if ((current == '.' || current == 'e' || current == 'E') && position > 0 && buffer.CharAt(position - 1) == '0')
                    {
                        position--;
                    }
                    if (position < 0)
                    {
                        position = 0;
                    }
                    break;
                }
            }
            if (allZero)
            {
                this.builder.Append("0");
                return this.builder.ToString();
            }
            if (negative)
            {
                this.builder.Append('-');
            }
            // Everything from the first kept character on is copied unchanged, so later zeros and
            // digits are untouched.
            this.builder.Append(buffer.GetTextFrom(position));
            return this.builder.ToString();
        }

        public string EscapeString(string value)
        {
            this.builder.Length = 0;
            string hexDigits = "0123456789ABCDEF";
            for (int index = 0; index < value.Length; index++)
            {
                char current = value [index];
                // The backslash is only a prefix; these three characters are printable, so the
                // final branch then appends the character itself.
                if (current == '"' || current == '\\' || current == '/')
                {
                    this.builder.Append('\\');
                }
                if (current == 8)
                {
                    this.builder.Append("\\b");
                }
                else if (current == 12)
                {
                    this.builder.Append("\\f");
                }
                else if (current == '\n')
                {
                    this.builder.Append("\\n");
                }
                else if (current == '\r')
                {
                    this.builder.Append("\\r");
                }
                else if (current == '\t')
                {
                    this.builder.Append("\\t");
                }
                else if ((current & 65535) < 32 || (current & 65535) > 126 && (current & 65535) < 255)
                {
                    this.builder.Append("\\u00");
                    this.builder.Append(hexDigits [(current & 255) >> 4]);
                    this.builder.Append(hexDigits [current & 15]);
                }
                else
                {
                    this.builder.Append(current);
                }
            }
            return builder.ToString();
        }
    }

    /// <summary>
    /// A node of a tree whose children form a doubly linked list with first and last pointers and a
    /// count; besides its name and value text it records the index a predicate last picked it by,
    /// used when printing its path.
    /// </summary>
    sealed class JsonPathNode : CloneableBase
    {
        private JsonPathNode parent;
        private JsonPathNode previous;
        private JsonPathNode next;
        private JsonPathNode firstChild;
        private JsonPathNode lastChild;
        /// <summary>
        /// Position and InitialPosition are both set from the constructor argument; ToNodeList
        /// copies only Position.
        /// </summary>
        internal int Position;
        internal int Ordinal;
        internal int InitialPosition;
        private int childCount;
        /// <summary>
        /// Set only when ResolvePath or ResolveQuery picks this node through a numeric or last()
        /// predicate, and printed as [index] for an unnamed node; otherwise it stays 0.
        /// </summary>
        private int index;
        private int level;
        private string name = "";
        /// <summary>
        /// Holds the value text; SetValueText replaces its contents rather than appending.
        /// </summary>
        internal TextBuffer2 ValueBuilder = new TextBuffer2();
        public JsonPathNode()
        {
        }

        public JsonPathNode(JsonPathNode parentNode, int position) : this (parentNode, "", position)
        {
        }

        /// <summary>
        /// Records the parent but does not link this node into the parent's child list; AddChild or
        /// InsertAt does that.
        /// </summary>
        public JsonPathNode(JsonPathNode parentNode, string nodeName, int position)
        {
            name = nodeName;
            parent = parentNode;
            Position = position;
            InitialPosition = position;
        }

        public int GetLevel()
        {
            return level;
        }

        public void SetLevel(int value)
        {
            level = value;
        }

        public string GetName()
        {
            return name;
        }

        public void SetName(string value)
        {
            name = value;
        }

        private string GetSegment()
        {
            if (name.Length > 0)
            {
                return name;
            }
            return "[" + index + "]";
        }

        /// <summary>
        /// false gives the slash form from GetSimplePath, true the bracket form from GetFullPath.
        /// </summary>
        public string GetPath(bool jsonNotation)
        {
            if (!jsonNotation)
            {
                return GetSimplePath();
            }
            return GetFullPath();
        }

        /// <summary>
        /// Recurses up to the root, so a root named json with child items and an unnamed grandchild
        /// at index 2 gives /json/items/[2].
        /// </summary>
        public string GetSimplePath()
        {
            string path = "";
            if (parent != null)
            {
                path = parent.GetSimplePath();
            }
            return path + "/" + GetSegment();
        }

        /// <summary>
        /// A node named json prints as $, so the same tree gives $['items'][2]; the name goes
        /// inside the quotes as it stands.
        /// </summary>
        private string GetJsonSegment()
        {
            if (name.Length > 0)
            {
                if (name.Equals("json"))
                {
                    return "$";
                }
                return "['" + name + "']";
            }
            return "[" + index + "]";
        }

        public string GetFullPath()
        {
            string path = "";
            if (parent != null)
            {
                path = parent.GetFullPath();
            }
            return path + GetJsonSegment();
        }

        public int GetChildTotal()
        {
            return childCount;
        }

        public JsonPathNode GetFirstChild()
        {
            return firstChild;
        }

        public JsonPathNode GetLastChild()
        {
            return lastChild;
        }

        public JsonPathNode GetNextSibling()
        {
            return next;
        }

        public JsonPathNode GetPreviousSibling()
        {
            return previous;
        }

        public JsonPathNode GetParent()
        {
            return parent;
        }

        public int GetChildCount()
        {
            return childCount;
        }

        /// <summary>
        /// Copies each direct child's name, position and value text into a new parentless node with
        /// no children, so the list shares no nodes with this tree.
        /// </summary>
        public ObjectList ToNodeList()
        {
            ObjectList list = new ObjectList(childCount);
            for (JsonPathNode child = firstChild; child != null; child = child.next)
            {
                JsonPathNode copy = new JsonPathNode(null, child.name, child.Position);
                copy.SetValueText(child.GetValueText());
                list.Add(copy);
            }
            return list;
        }

        /// <summary>
        /// Returns the parent's child count, or 0 for a root.
        /// </summary>
        public int GetParentChildCount(string nodeName)
        {
            if (parent != null)
            {
                return parent.childCount;
            }
            return 0;
        }

        /// <summary>
        /// Splits the path on / and resolves it from this node with 1-based indexes, without
        /// matching this node itself.
        /// </summary>
        public JsonPathNode FindChild(string path)
        {
            return FindPath(new PathSplitter(path, "/"));
        }

        public JsonPathNode FindPath(PathSplitter path)
        {
            return ResolvePath(path, false, false);
        }

        public JsonPathNode FindPathIn(PathSplitter path, bool includeSelf)
        {
            return ResolvePath(path, includeSelf, false);
        }

        /// <summary>
        /// Resolves one segment per call and recurses into the chosen node for the rest: . is this
        /// node, .. the parent, and name[k] the k-th child whose name matches, counting from 1, or
        /// from 0 when zeroBased adds one; an empty name or * matches any child, and a segment with
        /// no predicate picks the first match.
        /// </summary>
        public JsonPathNode ResolvePath(PathSplitter path, bool includeSelf, bool zeroBased)
        {
            JsonPathNode node = null;
            string segment = path.NextToken();
            if (segment.Equals("."))
            {
                node = this;
            }
            else if (segment.Equals(".."))
            {
                node = parent;
            }
            else
            {
                int position = 0;
                int closing = 0;
                string predicate = "";
                if ((position = segment.IndexOf('[')) > -1)
                {
                    closing = segment.IndexOf(']', position);
                    predicate = StringUtil2.Substring(segment, position + 1, closing).Trim();
                    segment = StringUtil2.Substring(segment, 0, position).Trim();
                }
                if (predicate.Length > 0 && firstChild != null)
                {
                    // position is checked against the total child count, then decremented on each
                    // matching child until it reaches 0: with children a, b, a, the path a[2]
                    // skips b and stops on the third child.
                    if (IsNumber(predicate))
                    {
                        position = ParseNumber(predicate);
                        if (zeroBased)
                        {
                            position++;
                        }
                        if (position < 1 || position > childCount)
                        {
                            return null;
                        }
                        // With includeSelf only index 1 is accepted, and the node then comes from
                        // the self match below rather than from the children.
                        if (!includeSelf)
                        {
                            node = firstChild;
                            for (; node != null; node = node.next)
                            {
                                if (node.MatchesNodeName(segment))
                                {
                                    position--;
                                }
                                if (position == 0)
                                {
                                    break;
                                }
                            }
                            if (node == null)
                            {
                                return null;
                            }
                            node.index = ParseNumber(predicate);
                        }
                        else if (position != 1)
                        {
                            return null;
                        }
                    }
                    else if (predicate.StartsWith("last()"))
                    {
                        // last()-n counts matching children backwards from the last, skipping n of
                        // them: with children a, b, a, a[last()-1] skips the third child and stops
                        // on the first, and the recorded index is the child count minus n, here 3
                        // - 1 = 2.
                        closing = 0;
                        int lastIndex;
                        if ((position = predicate.IndexOf('-')) > -1)
                        {
                            string offsetText = StringUtil2.Substring(predicate, position + 1).Trim();
                            if (IsNumber(offsetText))
                            {
                                closing = ParseNumber(offsetText);
                            }
                            else
                            {
                                // An offset that is not all digits fails the whole lookup.
                                return null;
                            }
                        }
                        node = lastChild;
                        lastIndex = node.parent.childCount - closing;
                        for (; node != null; node = node.previous)
                        {
                            if (node.MatchesNodeName(segment))
                            {
                                if (closing == 0)
                                {
                                    break;
                                }
                                closing--;
                            }
                        }
                        if (node == null)
                        {
                            return null;
                        }
                        node.index = lastIndex;
                    }
                    else
                    {
                        // Any other predicate text fails the lookup.
                        return null;
                    }
                }
                else if (!includeSelf)
                {
                    node = firstChild;
                    for (; node != null; node = node.next)
                    {
                        if (node.MatchesNodeName(segment))
                        {
                            break;
                        }
                    }
                }
            }
            // With includeSelf this node wins whenever its own name matches the segment,
            // overriding the child search.
            if (includeSelf && MatchesNodeName(segment))
            {
                node = this;
            }
            // Later segments resolve from the chosen node with includeSelf off; a null node ends
            // the walk and is returned.
            if (path.HasMoreTokens() && node != null)
            {
                return node.ResolvePath(path, false, zeroBased);
            }
            return node;
        }

        /// <summary>
        /// Like ResolvePath but in JSONPath style: @ and $ mean this node, .. fails, numeric
        /// indexes count from 0, and there is no includeSelf handling.
        /// </summary>
        public JsonPathNode ResolveQuery(PathSplitter path)
        {
            JsonPathNode node = null;
            string segment = path.NextToken();
            if (segment.Equals("@") || segment.Equals("$"))
            {
                node = this;
            }
            else
            {
                if (segment.Equals(".."))
                {
                    return null;
                }
                int position = 0;
                int closing = 0;
                string predicate = "";
                if ((position = segment.IndexOf("[")) > -1)
                {
                    closing = segment.IndexOf("]", position);
                    predicate = StringUtil2.Substring(segment, position + 1, closing).Trim();
                    segment = StringUtil2.Substring(segment, 0, position).Trim();
                }
                if (predicate.Length > 0 && firstChild != null)
                {
                    if (IsNumber(predicate))
                    {
                        // position is checked against 0 up to but not including childCount, then
                        // decremented on each match until it goes below 0: with children b, a, the
                        // path a[0] skips b and stops on a.
                        position = ParseNumber(predicate);
                        if (position < 0 || position >= childCount)
                        {
                            return null;
                        }
                        node = firstChild;
                        for (; node != null; node = node.next)
                        {
                            if (node.MatchesNodeName(segment))
                            {
                                position--;
                            }
                            if (position < 0)
                            {
                                break;
                            }
                        }
                        if (node == null)
                        {
                            return null;
                        }
                        node.index = ParseNumber(predicate);
                    }
                    else if (predicate.StartsWith("last()"))
                    {
                        closing = 0;
                        int lastIndex;
                        if ((position = predicate.IndexOf("-")) > -1)
                        {
                            string offsetText = StringUtil2.Substring(predicate, position + 1).Trim();
                            if (IsNumber(offsetText))
                            {
                                closing = ParseNumber(offsetText);
                            }
                            else
                            {
                                return null;
                            }
                        }
                        node = lastChild;
                        lastIndex = node.parent.childCount - closing;
                        for (; node != null; node = node.previous)
                        {
                            if (node.MatchesNodeName(segment))
                            {
                                if (closing == 0)
                                {
                                    break;
                                }
                                closing--;
                            }
                        }
                        if (node == null)
                        {
                            return null;
                        }
                        node.index = lastIndex;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    node = firstChild;
                    for (; node != null; node = node.next)
                    {
                        if (node.MatchesNodeName(segment))
                        {
                            break;
                        }
                    }
                }
            }
            if (path.HasMoreTokens() && node != null)
            {
                return node.ResolveQuery(path);
            }
            return node;
        }

        /// <summary>
        /// An empty name or * matches every node; otherwise names compare without regard to case.
        /// </summary>
        public bool MatchesNodeName(string nodeName)
        {
            if (nodeName.Length == 0 || nodeName.Equals("*"))
            {
                return true;
            }
            return StringUtil2.EqualsIgnoreCase(name, nodeName);
        }

        /// <summary>
        /// An empty string counts as a number here, so last()- with nothing after the dash gives an
        /// offset of 0.
        /// </summary>
        private static bool IsNumber(string text)
        {
            for (int position = 0; position < text.Length; position++)
            {
                if (!char.IsDigit(text [position]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the value digit by digit from the character codes, so 42 gives 4*10+2; callers
        /// check IsNumber first.
        /// </summary>
        private static int ParseNumber(string text)
        {
            int result = 0;
            for (int position = 0; position < text.Length; position++)
            {
                result = result * 10 + (text [position] - 48);
            }
            return result;
        }

        /// <summary>
        /// Sets the parent and appends after the current last child, so children keep insertion
        /// order.
        /// </summary>
        public void AddChild(JsonPathNode child)
        {
            child.parent = this;
            InsertAfter(lastChild, child);
        }

        /// <summary>
        /// Counts the child first; with an empty list or no anchor the child goes to the front
        /// instead.
        /// </summary>
        private void InsertAfter(JsonPathNode after, JsonPathNode child)
        {
            childCount++;
            if (firstChild == null || lastChild == null || after == null)
            {
                InsertFirst(child);
                return;
            }
            JsonPathNode following = after.next;
            after.next = child;
            child.previous = after;
            child.next = following;
            if (following == null)
            {
                lastChild = child;
            }
            else
            {
                following.previous = child;
            }
        }

        /// <summary>
        /// The child either becomes the only child, with its links cleared, or is prepended before
        /// the current first child.
        /// </summary>
        private void InsertFirst(JsonPathNode child)
        {
            if (firstChild == null)
            {
                firstChild = lastChild = child;
                child.next = null;
                child.previous = null;
                return;
            }
            child.next = firstChild;
            firstChild.previous = child;
            firstChild = child;
        }

        /// <summary>
        /// Resolves the slash path from this node and removes the result only if it is a direct
        /// child, since RemoveNode skips other nodes.
        /// </summary>
        public void RemoveByName(string path)
        {
            JsonPathNode node = FindChild(path);
            if (node != null)
            {
                RemoveNode(node);
            }
        }

        /// <summary>
        /// Ignores nodes whose parent is not this one; the first and last pointers move when an end
        /// node is removed, and the removed node keeps its own parent and sibling links.
        /// </summary>
        public void RemoveNode(JsonPathNode child)
        {
            if (child.parent != this)
            {
                return;
            }
            childCount--;
            JsonPathNode before = child.previous;
            JsonPathNode after = child.next;
            if (before == null)
            {
                firstChild = after;
            }
            else
            {
                before.next = after;
            }
            if (after == null)
            {
                lastChild = before;
                return;
            }
            after.previous = before;
        }

        /// <summary>
        /// Uses the same 0-based walk as GetAt, so a position past the end removes nothing.
        /// </summary>
        public void RemoveAt(int position)
        {
            JsonPathNode node = GetAt(position);
            if (node != null)
            {
                RemoveNode(node);
            }
        }

        /// <summary>
        /// Returns the first direct child whose name matches, with the same empty and * wildcards.
        /// </summary>
        public JsonPathNode FindByName(string nodeName)
        {
            for (JsonPathNode node = firstChild; node != null; node = node.next)
            {
                if (node.MatchesNodeName(nodeName))
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks position steps from the first child, so 0 or a negative value gives the first
        /// child and a value at or beyond the count gives null.
        /// </summary>
        public JsonPathNode GetAt(int position)
        {
            JsonPathNode node = firstChild;
            for (; position-- > 0 && node != null; node = node.next)
            {
            }
            return node;
        }

        /// <summary>
        /// The child goes after the node at that position, so position 0 makes it second, and a
        /// position past the end gives no anchor, so the child is prepended; the child's parent is
        /// not set here.
        /// </summary>
        public void InsertAt(JsonPathNode child, int position)
        {
            JsonPathNode after = GetAt(position);
            InsertAfter(after, child);
        }

        public void InsertChildAt(JsonPathNode child, int position)
        {
            InsertAt(child, position);
        }

        public string GetValueText()
        {
            return ValueBuilder.ToString();
        }

        public void SetValueText(string value)
        {
            ValueBuilder.SetLength(0);
            ValueBuilder.Append(value);
        }

        /// <summary>
        /// MemberwiseClone copies fields shallowly, so a clone shares ValueBuilder and its parent
        /// and sibling links with the original.
        /// </summary>
        public override object Clone() => this.MemberwiseClone();

    }

}
