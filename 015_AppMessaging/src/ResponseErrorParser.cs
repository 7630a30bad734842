/*
 * Collects error codes and messages from a streamed parse, along with retry rules. The parse
 * reports each element's path at start and end. ResponseErrorParser reads its configuration from
 * the request input, limits collection to a root path taken from the configured paths, and
 * BuildResult returns a matched retry rule or one combined error. JsonWriter3 keeps a stack of
 * JsonWriterContext objects, each building its own JsonNode tree. Its "All" methods send each
 * event to every open scope, so each scope holds only what was written after it was opened.
 */
using System;

namespace App.Messaging {
	internal class ResponseErrorParser : ErrorParserBase
	{
		/// <summary>
		/// Holds the last retry rule whose subject matched; a later match replaces it, and
		/// BuildResult returns it before any collected errors.
		/// </summary>
		private ValidationException matchedRule;
		/// <summary>
		/// Turns on when an element path equals rootPath (or at the first element if rootPath is
		/// null) and turns off when that same element ends.
		/// </summary>
		private bool inScope;
		private string rootPath;
		private ItemList2<string> errorCodes;
		private ItemList2<string> errorMessages;
		protected internal static readonly string DefaultErrorCode = "500";
		protected internal ItemList2<string> ErrorCodePaths;
		protected internal ItemList2<string> ErrorMessagePaths;
		protected internal ItemList2<string> RetryMatchPaths;
		protected internal ItemList2<ValidationException> RetryRules;

		public ResponseErrorParser(RequestContext3 context)
		{
			Initialize(context);
		}

		/// <summary>
		/// Returns null when no message was collected, even if codes were. Example: codes ["E1"]
		/// and messages ["Bad input", "Retry."] give code E1 and text "[E1] Bad input. [500] Retry.
		/// ".
		/// </summary>
		public MirorelException BuildResult()
		{
			if (matchedRule != null)
			{
				return matchedRule;
			}

			MirorelException result = null;
			if (errorMessages != null)
			{
				string errorCode = DefaultErrorCode;
				TextBuilder sb = new TextBuilder();
				if (errorCodes != null)
				{
					errorCode = errorCodes.Get(0);
					// Loops up to the longer list, so a missing code becomes DefaultErrorCode and
					// a missing message becomes "", which renders as "[code] . ".
					for (int count = errorMessages.Size() > errorCodes.Size() ? errorMessages.Size() : errorCodes.Size(), index = 0; index < count; index++)
					{
						string code = index < errorCodes.Size() ? errorCodes.Get(index) : DefaultErrorCode;
						string message = index < errorMessages.Size() ? errorMessages.Get(index) : "";
						sb.Append("[" + code + "] " + message + (message.EndsWith(".") ? " " : ". "));
					}
				}
				else
				{
					// With no codes, the messages are joined and the result keeps
					// DefaultErrorCode.
					foreach (string s in errorMessages)
					{
						sb.Append(s + (s.EndsWith(".") ? " " : ". "));
					}
				}
				result = new MirorelException(errorCode, sb.ToString());
			}
			return result;
		}

		public void OnStartElement(TextBuilder sb)
		{
			if (!inScope)
			{
				// Here sb holds the path of the element being opened; once the scope is open,
				// nested starts are ignored.
				if (rootPath == null || sb.ToString().Equals(rootPath))
				{
					inScope = true;
				}
			}
		}

		public void OnEndElement(TextBuilder sb, TextBuilder value)
		{
			if (inScope)
			{
				string path = sb.ToString();
				// The root element's own value is processed before the scope closes.
				ProcessValue(path, value);
				if (rootPath != null && path.Equals(rootPath))
				{
					inScope = false;
				}
			}
		}

		private void ProcessValue(string path, TextBuilder value)
		{
			// The retry check runs even for empty values, unlike the code and message collection
			// below.
			if (RetryMatchPaths != null && RetryMatchPaths.Contains(path))
			{
				// Initialize fills RetryRules and RetryMatchPaths in parallel, so the rule sits at
				// the path's index; with duplicate paths, only the first rule is ever used.
				ValidationException rule = RetryRules.Get(RetryMatchPaths.IndexOf(path));
				if (StringUtil.EqualsIgnoreCase(rule.GetOperator(), "CONTAINS"))
				{
					if (value.IndexOf(rule.GetSubject()) > -1)
					{
						matchedRule = rule;
					}
				}
				else
				{
					if (value.Equals(rule.GetSubject()))
					{
						matchedRule = rule;
					}
				}
			}

			// A path listed as both a code path and a message path adds its unescaped value to
			// both lists.
			if (value.Length > 0)
			{
				if (ErrorCodePaths != null && ErrorCodePaths.Contains(path))
				{
					if (errorCodes == null)
					{
						errorCodes = new ItemList2<string>();
					}
					errorCodes.Add(StringUtil.UnescapeJson(value.ToString()));
				}
				if (ErrorMessagePaths != null && ErrorMessagePaths.Contains(path))
				{
					if (errorMessages == null)
					{
						errorMessages = new ItemList2<string>();
					}
					errorMessages.Add(StringUtil.UnescapeJson(value.ToString()));
				}
			}
		}

		private void Initialize(RequestContext3 context)
		{
			// Each setting is read as a repeated input key, one value per index.
			DataRow2 input = context.GetInputItem();
			if (input.GetCount("errormessagepath") > 0)
			{
				ErrorMessagePaths = new ItemList2<string>();
				for (int index = 0; index < input.GetCount("errormessagepath"); index++)
				{
					string path = input.GetValueAt("errormessagepath", index);
					ErrorMessagePaths.Add(path);
				}
			}

			if (input.GetCount("errorcodepath") > 0)
			{
				ErrorCodePaths = new ItemList2<string>();
				for (int index = 0; index < input.GetCount("errorcodepath"); index++)
				{
					ErrorCodePaths.Add(input.GetValueAt("errorcodepath", index));
				}
			}

			// Only message paths set rootPath; with only code paths configured it stays null, so
			// every element is in scope.
			if (ErrorMessagePaths != null && ErrorMessagePaths.Size() > 0)
			{
				rootPath = CommonPrefix(null, ErrorMessagePaths);
				if (ErrorCodePaths != null)
				{
					rootPath = CommonPrefix(rootPath, ErrorCodePaths);
				}
			}

			// Retry rules are built only when the path and value counts are equal and nonzero;
			// otherwise none exist.
			if (input.GetCount("errorretrypath") > 0 && input.GetCount("errorretryvalue") > 0 && input.GetCount("errorretrypath") == input.GetCount("errorretryvalue"))
			{
				string match = "EQUALS";
				// A single operator, EQUALS unless retrymatch is CONTAINS, applies to every rule.
				if (!StringUtil.IsNullOrEmpty(input.GetValue("retrymatch")) && StringUtil.EqualsIgnoreCase(input.GetValue("retrymatch"), "CONTAINS"))
				{
					match = "CONTAINS";
				}

				RetryRules = new ItemList2<ValidationException>();
				RetryMatchPaths = new ItemList2<string>();
				for (int index = 0; index < input.GetCount("errorretrypath"); index++)
				{
					ValidationException rule = new ValidationException("");
					rule.SetValue(input.GetValueAt("errorretrypath", index));
					rule.SetSubject(input.GetValueAt("errorretryvalue", index));
					// Max retries and wait time are optional per index and stored in the rule's
					// Code and Index; a value that fails to parse becomes -1.
					if (input.GetCount("errormaxreqretries") > index)
					{
						rule.SetCode(StringUtil.ParseInt(input.GetValueAt("errormaxreqretries", index), -1));
					}

					if (input.GetCount("errorretrywaittime") > index)
					{
						rule.SetIndex(StringUtil.ParseInt(input.GetValueAt("errorretrywaittime", index), -1));
					}

					rule.SetOperator(match);
					RetryMatchPaths.Add(input.GetValueAt("errorretrypath", index));
					RetryRules.Add(rule);
				}
			}
		}

		/// <summary>
		/// Cuts the prefix at the first differing character against each path in turn. Example:
		/// "/resp/err/msg" and "/resp/err/code" give "/resp/err/", trimmed to "/resp/err".
		/// </summary>
		private static string CommonPrefix(string prefix, ItemList2<string> paths)
		{
			foreach (string path in paths)
			{
				if (prefix == null)
				{
					prefix = path;
				}
				else
				{
					int length = prefix.Length < path.Length ? prefix.Length : path.Length;
					for (int i = 0; i < length; i++)
					{
						if (prefix[i] != path[i])
						{
							prefix = StringHelper.Substring(prefix, 0, i);
							break;
						}
					}
				}
			}

			// Drops the trailing slash so the prefix can equal an element path in OnStartElement.
			if (StringUtil.EndsWith(prefix, "/", true))
			{
				prefix = StringHelper.Substring(prefix, 0, prefix.Length - 1);
			}

			return prefix;
		}
	}

	internal class JsonWriter3
	{
		private ItemList2<JsonWriterContext> contexts;
		/// <summary>
		/// Index of the top context; -1 means no scope is open.
		/// </summary>
		private int index = -1;
		private bool prettyPrint = true;

		public JsonWriter3()
		{
			contexts = new ItemList2<JsonWriterContext>();
			index = -1;
		}

		public void SetPrettyPrint(bool pretty)
		{
			prettyPrint = pretty;
		}

		public bool IsRoot()
		{
			return index < 0;
		}

		public int GetDepth()
		{
			return index + 1;
		}

		public void BeginScope(string name)
		{
			// The pretty-print flag is copied when the scope is pushed, so SetPrettyPrint affects
			// only scopes opened afterwards.
			contexts.Add(new JsonWriterContext(name, prettyPrint));
			index++;
		}

		public void EndScope()
		{
			// Clears the top tree's children before popping it.
			contexts.Get(index).FinishContext();
			contexts.RemoveAt(index);
			index--;
		}

		public bool IsCurrentEmpty()
		{
			return contexts.Get(index).IsEmpty();
		}

		public int GetCurrentState()
		{
			return contexts.Get(index).GetState();
		}

		public string GetCurrentName()
		{
			return contexts.Get(index).GetName();
		}

		public string RenderCurrent()
		{
			return contexts.Get(index).ToString();
		}

		public void AddArrayItemToAll(string name)
		{
			// Each broadcast walks the open contexts from the oldest to the newest.
			for (int i = 0; i <= index; i++)
			{
				contexts.Get(i).AddArrayItem(name);
			}
		}

		public void EndArrayAll()
		{
			for (int i = 0; i <= index; i++)
			{
				contexts.Get(i).EndArray();
			}
		}

		public void BeginObjectAll(string text)
		{
			for (int i = 0; i <= index; i++)
			{
				contexts.Get(i).BeginObject(text);
			}
		}

		public void EndObjectAll()
		{
			for (int i = 0; i <= index; i++)
			{
				contexts.Get(i).EndObject();
			}
		}

		public void AddPropertyAll(string name, string value)
		{
			for (int i = 0; i <= index; i++)
			{
				contexts.Get(i).AddProperty(name, value);
			}
		}
	}

	internal sealed class JsonWriterContext
	{
		/// <summary>
		/// The node now being filled; closing a node moves it up to its parent, and at the root it
		/// stays put, so ToString renders the whole tree once everything is closed.
		/// </summary>
		private JsonNode current;
		private string name = "";
		/// <summary>
		/// InitialState when the root is an array, ObjectState when the root is an object,
		/// ArrayState once an object opens directly under the root array.
		/// </summary>
		private int state = InitialState;
		private bool isEmpty = true;
		private bool prettyPrint = true;

		public JsonWriterContext(string json, bool pretty)
		{
			name = json;
			prettyPrint = pretty;
		}

		public int GetState()
		{
			return state;
		}

		public string GetName()
		{
			return name;
		}

		public bool IsEmpty()
		{
			return isEmpty;
		}

		public override string ToString()
		{
			TextBuilder sb = new TextBuilder();
			this.current.WriteTo("", sb, prettyPrint);
			// A tree with no content renders as "" instead of "[]" or "{}".
			if (sb.ToString().Equals("[]") || sb.ToString().Equals("{}"))
			{
				return "";
			}
			return sb.ToString();
		}

		public void FinishContext()
		{
			this.current.ClearChildren();
		}

		public void AddArrayItem(string name)
		{
			// The first call creates the root; later calls nest a new array under the current
			// node.
			if (this.current == null)
			{
				this.current = new JsonNode(ColumnTypeCodes.NodeArray);
				state = InitialState;
			}
			else
			{
				JsonNode next = new JsonNode(ColumnTypeCodes.NodeArray);
				next.SetParent(this.current);
				this.current.AddChild(next);
				this.current = next;
			}

			this.current.SetName(name);
			isEmpty = false;
		}

		public void EndArray()
		{
			if (this.current.GetParent() != null)
			{
				this.current = this.current.GetParent();
			}
			else
			{
				// Closing the root leaves current on it and marks the context empty again.
				isEmpty = true;
			}
		}

		public void BeginObject(string text)
		{
			if (this.current == null)
			{
				this.current = new JsonNode(ColumnTypeCodes.NodeObject);
				state = ObjectState;
			}
			else
			{
				if (this.current.GetParent() == null && this.current.GetNodeType() == ColumnTypeCodes.NodeArray)
				{
					state = ArrayState;
				}

				JsonNode next = new JsonNode(ColumnTypeCodes.NodeObject);
				next.SetParent(this.current);
				this.current.AddChild(next);
				this.current = next;
			}

			this.current.SetName(text);
			isEmpty = false;
		}

		public void EndObject()
		{
			if (this.current.GetParent() != null)
			{
				this.current = this.current.GetParent();
			}
			else
			{
				isEmpty = true;
			}
		}

		public void AddProperty(string name, string value)
		{
			JsonNode entry = new JsonNode(ColumnTypeCodes.NodeValue, name, value);
			// Needs current to be set, so an array or object must be begun first.
			this.current.AddChild(entry);
		}

		/// <summary>
		/// The state values that GetState reports; they are compared by value, not by name.
		/// </summary>
		public static int ObjectState = 0;
		public static int InitialState = 1;
		public static int ArrayState = 2;
	}
}
