using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// A JSON parser that takes its input whole (SetInputText, then ParseInput) or in parts (Write, then Flush). It
	/// reports what it reads to a handler and can keep the document as a tree of JsonNode to be
	/// walked by path.
	/// <para>
	/// Events: every document is wrapped in an element named "json"; a member raises
	/// OnStartToken(name), its value, then OnEndToken(name); a scalar raises OnValue(text), and
	/// inside an array it is closed by OnEndToken(""); "{", "[", "}" and "]" raise start and end
	/// events of their own when FireEventsOnBrackets is set. The name stack (GetNameStackDepth, GetNameAt, GetIndexAt) holds
	/// "json", the member names and "{" / "[" for the open containers; start events come after
	/// the push, end events after the pop unless FireEndElementBeforeStackUpdate is set. With
	/// TrackNameStackIndexes, GetIndexAt gives for "[" the index of the current element (0-based) and for
	/// a member the number of members of that name before it in its object.
	/// </para>
	/// <para>
	/// Value kinds (GetValueType): 0 object, 1 array, 2 string, 3 number, 4 boolean, 5 null.
	/// StringProcessingOptions 0 gives string values as written (quotes and escapes); with bit 1
	/// set they are decoded.
	/// </para>
	/// <para>
	/// Paths: "$" is the document; ".name", "[n]" and ".[n]" follow it (n from 0). A path starting
	/// with "/" is split at "/": "json" first is the document, "[n]" is the n-th child (from 1, or
	/// from 0 after SetZeroBasedPaths(true)), ".." the parent, other steps name a child. Any other path is taken
	/// from the current node the same way.
	/// </para>
	/// </summary>
	internal class JsonReader
	{
		public const int TypeObject = 0;
		public const int TypeArray = 1;
		public const int TypeString = 2;
		public const int TypeNumber = 3;
		public const int TypeBoolean = 4;
		public const int TypeNull = 5;

		private const string RootName = "json";

		private sealed class Frame
		{
			public bool IsObject;
			// Object: 0 key or end, 1 colon, 2 value, 3 comma or end, 4 key. Array: 0 value or
			// end, 2 value, 3 comma or end.
			public int State;
			public JsonNode Node;
			public string PendingName;
			public Dictionary<string, int> NameCounts;
		}

		private IJsonHandler handler;
		private bool buildDom = true;
		private bool fireEventsOnBrackets;
		private bool fireEndBeforeStackUpdate;
		private bool trackIndexes;
		private bool cacheContent = true;
		private string charset = "utf-8";
		private int inputFormat;
		private int stringProcessingOptions;
		private bool zeroBasedPaths;

		private string inputText = "";
		private readonly StringBuilder pending = new StringBuilder();
		private bool documentDone;
		private readonly List<Frame> frames = new List<Frame>();
		private readonly List<string> names = new List<string>();
		private readonly List<int> indexes = new List<int>();
		private int valueType = TypeNull;

		private JsonNode root;
		private JsonNode current;

		public JsonReader() : this(null)
		{
		}

		public JsonReader(IJsonHandler handler)
		{
			this.handler = handler;
		}

		/// <summary>
		/// The second argument is not used.
		/// </summary>
		public JsonReader(IJsonHandler handler, object state) : this(handler)
		{
		}

		/// <summary>
		/// Whether the document is kept as a tree (on at first).
		/// </summary>
		public void SetBuildDom(bool value)
		{
			buildDom = value;
		}

		/// <summary>
		/// Reads ("Name") or sets ("Name=Value") a setting.
		/// </summary>
		public string Config(string setting)
		{
			ConfigParser request = new ConfigParser(setting);
			if (request.IsNamed("CacheContent"))
				return BoolSetting(request, ref cacheContent);
			if (request.IsNamed("TrackNameStackIndexes"))
				return BoolSetting(request, ref trackIndexes);
			if (request.IsNamed("FireEndElementBeforeStackUpdate"))
				return BoolSetting(request, ref fireEndBeforeStackUpdate);
			if (request.IsNamed("FireEventsOnBrackets"))
				return BoolSetting(request, ref fireEventsOnBrackets);
			if (request.IsNamed("Charset"))
			{
				if (request.IsRead())
					return charset;
				charset = request.GetRawValue().Trim();
				return "";
			}
			if (request.IsNamed("InputFormat"))
				return IntSetting(request, ref inputFormat);
			if (request.IsNamed("StringProcessingOptions"))
				return IntSetting(request, ref stringProcessingOptions);
			throw new MirorelException("JSON", "Unknown setting: " + setting);
		}

		private static string BoolSetting(ConfigParser request, ref bool field)
		{
			if (request.IsRead())
				return field ? "True" : "False";
			field = StringUtil.ParseBool(request.GetRawValue().Trim(), false);
			return "";
		}

		private static string IntSetting(ConfigParser request, ref int field)
		{
			if (request.IsRead())
				return field.ToString(CultureInfo.InvariantCulture);
			field = int.Parse(request.GetRawValue().Trim(), CultureInfo.InvariantCulture);
			return "";
		}

		/// <summary>
		/// Forgets the input, the parse state, the tree and the settings.
		/// </summary>
		public void Reset()
		{
			buildDom = true;
			fireEventsOnBrackets = false;
			fireEndBeforeStackUpdate = false;
			trackIndexes = false;
			cacheContent = true;
			charset = "utf-8";
			inputFormat = 0;
			stringProcessingOptions = 0;
			zeroBasedPaths = false;
			inputText = "";
			ResetParse();
			root = null;
			current = null;
		}

		private void ResetParse()
		{
			pending.Length = 0;
			documentDone = false;
			frames.Clear();
			names.Clear();
			indexes.Clear();
			valueType = TypeNull;
		}

		/// <summary>
		/// The text ParseInput parses.
		/// </summary>
		public void SetInputText(string text)
		{
			inputText = text ?? "";
		}

		/// <summary>
		/// Whether "[n]" in a path counts from 0 (from 1 at first).
		/// </summary>
		public void SetZeroBasedPaths(bool zeroBased)
		{
			zeroBasedPaths = zeroBased;
		}

		/// <summary>
		/// Whether string values are decoded (quotes removed, escapes resolved).
		/// </summary>
		public void SetDecodeStrings(bool decode)
		{
			if (decode)
				stringProcessingOptions |= 1;
			else
				stringProcessingOptions &= ~1;
		}

		/// <summary>
		/// Parses the text given to SetInputText.
		/// </summary>
		public void ParseInput()
		{
			ResetParse();
			root = null;
			current = null;
			pending.Append(inputText);
			Run(true);
		}

		public void Parse(string text)
		{
			SetInputText(text);
			ParseInput();
		}

		/// <summary>
		/// Parses the text and keeps its tree.
		/// </summary>
		public void ParseTree(string text)
		{
			buildDom = true;
			Parse(text);
		}

		/// <summary>
		/// Parses a further part of the input; Flush ends it.
		/// </summary>
		public void Write(char[] buffer, int offset, int count)
		{
			pending.Append(buffer, offset, count);
			Run(false);
		}

		public void Write(string text)
		{
			pending.Append(text);
			Run(false);
		}

		/// <summary>
		/// Ends input given in parts: what is left is parsed, and an unfinished document is an
		/// error.
		/// </summary>
		public void Flush()
		{
			Run(true);
			ResetParse();
		}

		public int GetNameStackDepth()
		{
			return names.Count;
		}

		public string GetNameAt(int level)
		{
			return names[level];
		}

		public int GetIndexAt(int level)
		{
			return trackIndexes ? indexes[level] : 0;
		}

		/// <summary>
		/// The kind of the node at the current path, or while parsing the kind of the value just
		/// read.
		/// </summary>
		public int GetValueType()
		{
			return current != null ? KindOf(current) : valueType;
		}

		// ---- the tree ----

		public void MoveTo(string path)
		{
			JsonNode node = Resolve(path);
			if (node == null)
				throw new MirorelException("JSON", "Path not found: " + path);
			current = node;
		}

		public bool HasPath(string path)
		{
			return Resolve(path) != null;
		}

		/// <summary>
		/// Moves to the path when it exists.
		/// </summary>
		public bool TryMoveTo(string path)
		{
			JsonNode node = Resolve(path);
			if (node == null)
				return false;
			current = node;
			return true;
		}

		/// <summary>
		/// The node at the path, or null.
		/// </summary>
		public JsonNode FindNode(string path)
		{
			return Resolve(path);
		}

		/// <summary>
		/// The path of the current node ("/json/name/[2]").
		/// </summary>
		public string GetCurrentPath()
		{
			JsonNode node = Current();
			StringBuilder path = new StringBuilder();
			while (node != null && node != root)
			{
				JsonNode parent = node.GetParent();
				string step = (parent != null && parent.GetNodeType() == JsonNode.ArrayNode)
					? "[" + (IndexOfChild(parent, node) + (zeroBasedPaths ? 0 : 1)) + "]"
					: node.GetName();
				path.Insert(0, "/" + step);
				node = parent;
			}
			return "/" + RootName + path;
		}

		public string GetCurrentName()
		{
			return Current().GetName();
		}

		/// <summary>
		/// The value of the current node ("" for an object or array).
		/// </summary>
		public string GetValue()
		{
			JsonNode node = Current();
			if (node.GetNodeType() != JsonNode.ValueNode)
				return "";
			if (node.GetValueType() == JsonNode.StringValue && (stringProcessingOptions & 1) != 0)
				return node.GetValue();
			return node.GetJsonValue();
		}

		/// <summary>
		/// The current node as JSON text.
		/// </summary>
		public string GetCurrentJson()
		{
			TextBuilder text = new TextBuilder();
			Current().WriteTo("", text, false);
			return text.ToString();
		}

		/// <summary>
		/// The number of children of the current node.
		/// </summary>
		public int GetChildCount()
		{
			return Current().GetChildren().Size();
		}

		/// <summary>
		/// The name of the child at the index (from 0).
		/// </summary>
		public string GetChildName(int index)
		{
			return Current().GetChild(index).GetName();
		}

		private JsonNode Current()
		{
			if (current == null)
				current = root;
			if (current == null)
				throw new MirorelException("JSON", "No document has been parsed.");
			return current;
		}

		private static int KindOf(JsonNode node)
		{
			if (node.GetNodeType() == JsonNode.ObjectNode)
				return TypeObject;
			if (node.GetNodeType() == JsonNode.ArrayNode)
				return TypeArray;
			int kind = node.GetValueType();
			if (kind == JsonNode.StringValue)
				return TypeString;
			if (kind == JsonNode.BooleanValue)
				return TypeBoolean;
			if (kind == JsonNode.NullValue)
				return TypeNull;
			return TypeNumber;
		}

		private static int IndexOfChild(JsonNode parent, JsonNode child)
		{
			for (int index = 0; index < parent.GetChildren().Size(); index++)
			{
				if (parent.GetChild(index) == child)
					return index;
			}
			return -1;
		}

		private JsonNode Resolve(string path)
		{
			if (root == null || path == null)
				return null;
			path = path.Trim();
			if (path.StartsWith("$"))
				return ResolveJsonPath(path.Substring(1));
			JsonNode node = current ?? root;
			bool first = false;
			if (path.StartsWith("/"))
			{
				node = root;
				first = true;
			}
			foreach (string part in path.Split('/'))
			{
				if (part.Length == 0 || part == ".")
					continue;
				if (first && part == RootName)
				{
					first = false;
					continue;
				}
				first = false;
				node = Step(node, part, zeroBasedPaths ? 0 : 1);
				if (node == null)
					return null;
			}
			return node;
		}

		private JsonNode ResolveJsonPath(string path)
		{
			JsonNode node = root;
			int at = 0;
			while (node != null && at < path.Length)
			{
				char c = path[at];
				if (c == '.')
				{
					at++;
					continue;
				}
				int end;
				string step;
				if (c == '[')
				{
					end = path.IndexOf(']', at);
					if (end < 0)
						return null;
					step = path.Substring(at, end - at + 1);
					at = end + 1;
				}
				else
				{
					end = at;
					while (end < path.Length && path[end] != '.' && path[end] != '[')
						end++;
					step = path.Substring(at, end - at);
					at = end;
				}
				node = Step(node, step, 0);
			}
			return node;
		}

		/// <summary>
		/// One step down (or up, for ".."): "[n]" is a child by position, "['name']" and other
		/// text a child by name, "name[n]" the named child's n-th child.
		/// </summary>
		private static JsonNode Step(JsonNode node, string step, int indexBase)
		{
			if (step == "..")
				return node.GetParent();
			int open = step.IndexOf('[');
			if (open < 0)
				return ChildByName(node, step);
			if (!step.EndsWith("]"))
				return null;
			string inside = step.Substring(open + 1, step.Length - open - 2).Trim();
			if (open > 0)
			{
				node = ChildByName(node, step.Substring(0, open));
				if (node == null)
					return null;
			}
			if (inside.Length > 1 && (inside[0] == '\'' || inside[0] == '"') && inside[inside.Length - 1] == inside[0])
				return ChildByName(node, inside.Substring(1, inside.Length - 2));
			int position;
			if (!int.TryParse(inside, NumberStyles.Integer, CultureInfo.InvariantCulture, out position))
				return null;
			position -= indexBase;
			if (position < 0 || position >= node.GetChildren().Size())
				return null;
			return node.GetChild(position);
		}

		private static JsonNode ChildByName(JsonNode node, string name)
		{
			for (int index = 0; index < node.GetChildren().Size(); index++)
			{
				if (node.GetChild(index).GetName() == name)
					return node.GetChild(index);
			}
			return null;
		}

		// ---- parsing ----

		private static MirorelException Invalid(string message)
		{
			return new MirorelException("JSON", "Invalid JSON markup: " + message);
		}

		/// <summary>
		/// Reads as many tokens as the input holds. A token cut off at the end of the input waits
		/// for more, unless this is the end.
		/// </summary>
		private void Run(bool final)
		{
			int at = 0;
			try
			{
				while (true)
				{
					while (at < pending.Length && char.IsWhiteSpace(pending[at]))
						at++;
					if (at >= pending.Length)
						break;
					char c = pending[at];
					if (c == '{' || c == '[')
					{
						OpenContainer(c == '{');
						at++;
					}
					else if (c == '}' || c == ']')
					{
						CloseContainer(c == '}');
						at++;
					}
					else if (c == ':')
					{
						Frame frame = Top();
						if (frame == null || !frame.IsObject || frame.State != 1)
							throw Invalid("unexpected ':'.");
						frame.State = 2;
						at++;
					}
					else if (c == ',')
					{
						Frame frame = Top();
						if (frame == null || frame.State != 3)
							throw Invalid("unexpected ','.");
						frame.State = frame.IsObject ? 4 : 2;
						at++;
					}
					else if (c == '"')
					{
						int end = FindStringEnd(at);
						if (end < 0)
						{
							if (final)
								throw Invalid("unterminated string.");
							break;
						}
						string token = pending.ToString(at, end - at + 1);
						at = end + 1;
						Frame frame = Top();
						if (frame != null && frame.IsObject && (frame.State == 0 || frame.State == 4))
							StartMember(frame, StringUtil.UnescapeJson(token.Substring(1, token.Length - 2)));
						else
							Scalar(token, TypeString);
					}
					else
					{
						int end = at;
						while (end < pending.Length && !IsDelimiter(pending[end]))
							end++;
						if (end >= pending.Length && !final)
							break;
						string token = pending.ToString(at, end - at);
						at = end;
						Scalar(token, LiteralKind(token));
					}
				}
				if (final && (frames.Count > 0 || (names.Count > 0)))
					throw Invalid("the document ends before it is complete.");
			}
			finally
			{
				pending.Remove(0, Math.Min(at, pending.Length));
			}
		}

		private static bool IsDelimiter(char c)
		{
			return char.IsWhiteSpace(c) || c == ',' || c == ':' || c == '{' || c == '}' || c == '[' || c == ']' || c == '"';
		}

		private int FindStringEnd(int start)
		{
			for (int index = start + 1; index < pending.Length; index++)
			{
				char c = pending[index];
				if (c == '\\')
					index++;
				else if (c == '"')
					return index;
			}
			return -1;
		}

		private static int LiteralKind(string token)
		{
			if (token == "true" || token == "false")
				return TypeBoolean;
			if (token == "null")
				return TypeNull;
			double number;
			if (token.Length > 0 && (token[0] == '-' || char.IsDigit(token[0]))
				&& double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
				return TypeNumber;
			throw Invalid("unexpected text '" + token + "'.");
		}

		private Frame Top()
		{
			return frames.Count == 0 ? null : frames[frames.Count - 1];
		}

		private void Push(string name, int index)
		{
			names.Add(name);
			indexes.Add(index);
		}

		private void Pop()
		{
			names.RemoveAt(names.Count - 1);
			indexes.RemoveAt(indexes.Count - 1);
		}

		private void FireStart(string name)
		{
			if (handler != null)
				handler.OnStartToken(name);
		}

		private void FireEnd(string name)
		{
			if (handler != null)
				handler.OnEndToken(name);
		}

		/// <summary>
		/// Pops the top of the name stack and raises its end event, in the configured order.
		/// </summary>
		private void EndAndPop(string name, bool fire)
		{
			if (fireEndBeforeStackUpdate)
			{
				if (fire)
					FireEnd(name);
				Pop();
			}
			else
			{
				Pop();
				if (fire)
					FireEnd(name);
			}
		}

		private void StartMember(Frame frame, string name)
		{
			int count;
			frame.NameCounts.TryGetValue(name, out count);
			frame.NameCounts[name] = count + 1;
			frame.PendingName = name;
			frame.State = 1;
			Push(name, count);
			FireStart(name);
		}

		/// <summary>
		/// Everything a value needs before it starts: a new document, or the next array element.
		/// Returns the name the value's node takes.
		/// </summary>
		private string BeginValue()
		{
			Frame frame = Top();
			if (frame == null)
			{
				if (documentDone && inputFormat == 0)
					throw Invalid("unexpected text after the end of the document.");
				Push(RootName, 0);
				FireStart(RootName);
				return RootName;
			}
			if (frame.IsObject)
			{
				if (frame.State != 2)
					throw Invalid("a value where a member name was expected.");
				return frame.PendingName;
			}
			if (frame.State != 0 && frame.State != 2)
				throw Invalid("a value where ',' or ']' was expected.");
			indexes[indexes.Count - 1]++;
			return "";
		}

		private void AddNode(JsonNode node)
		{
			if (!buildDom)
				return;
			Frame frame = Top();
			if (frame == null)
			{
				root = node;
				current = null;
			}
			else if (frame.Node != null)
			{
				node.SetParent(frame.Node);
				frame.Node.AddChild(node);
			}
		}

		private void OpenContainer(bool isObject)
		{
			string name = BeginValue();
			valueType = isObject ? TypeObject : TypeArray;
			JsonNode node = null;
			if (buildDom)
			{
				node = new JsonNode(isObject ? JsonNode.ObjectNode : JsonNode.ArrayNode, name);
				AddNode(node);
			}
			Frame frame = new Frame();
			frame.IsObject = isObject;
			frame.Node = node;
			if (isObject)
				frame.NameCounts = new Dictionary<string, int>();
			frames.Add(frame);
			string bracket = isObject ? "{" : "[";
			Push(bracket, isObject ? 0 : -1);
			if (fireEventsOnBrackets)
				FireStart(bracket);
		}

		private void CloseContainer(bool isObject)
		{
			Frame frame = Top();
			if (frame == null || frame.IsObject != isObject || (frame.State != 0 && frame.State != 3))
				throw Invalid("unexpected '" + (isObject ? "}" : "]") + "'.");
			valueType = isObject ? TypeObject : TypeArray;
			EndAndPop(isObject ? "}" : "]", fireEventsOnBrackets);
			frames.RemoveAt(frames.Count - 1);
			EndValue(false);
		}

		private void Scalar(string token, int kind)
		{
			string name = BeginValue();
			valueType = kind;
			string decoded = kind == TypeString ? StringUtil.UnescapeJson(token.Substring(1, token.Length - 2)) : token;
			if (buildDom)
			{
				int nodeValueType = kind == TypeString ? JsonNode.StringValue
					: kind == TypeBoolean ? JsonNode.BooleanValue
					: kind == TypeNull ? JsonNode.NullValue
					: JsonNode.NumberValue;
				AddNode(new JsonNode(JsonNode.ValueNode, name, kind == TypeNull ? null : decoded, nodeValueType));
			}
			if (handler != null)
				handler.OnValue(kind == TypeString && (stringProcessingOptions & 1) != 0 ? decoded : token);
			EndValue(true);
		}

		/// <summary>
		/// A value is complete: it closes its member, its array element or its document.
		/// </summary>
		private void EndValue(bool scalar)
		{
			Frame frame = Top();
			if (frame == null)
			{
				EndAndPop(RootName, true);
				documentDone = true;
				return;
			}
			if (frame.IsObject)
			{
				EndAndPop(frame.PendingName, true);
				frame.PendingName = null;
			}
			else if (scalar)
			{
				FireEnd("");
			}
			frame.State = 3;
		}
	}
}
