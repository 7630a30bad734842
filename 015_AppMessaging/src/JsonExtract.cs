/*
 * JSON_EXTRACT takes a JSON text and a path and returns the matched content as text. The path is
 * normalized once into a slash-separated form and cached in a static map keyed by the raw path.
 * JsonReader2 then parses the JSON and calls back into this object: OnStartToken, OnValue and
 * OnEndToken build a JsonNode tree under route, with currentTag as the insertion point and
 * tempValue as the last value seen. GetValue walks that tree one step at a time, applying bracket
 * positions through GetRoute. Node names and path steps are both lowercased, so name matching
 * ignores case.
 */
using System;
using EvdeFen;

namespace App.Messaging
{
	internal class JsonExtract : SqlFunctionBase, IJsonHandler2, IJsonHandler
	{
		public JsonExtract() : base("JSON_EXTRACT", 16, 2, 2)
		{}

		public override object Evaluate(object[] arguments)
		{
			CheckArgumentCount(arguments);
			string[] ARGUMENTS = new string[arguments.Length];
			for (int i = 0; i < arguments.Length; i++)
			{
				object v = arguments[i];
				ARGUMENTS[i] = Converter.ToStringValue(v, null);
			}
			if (ARGUMENTS.Length < 2)
			{
				throw ErrorMessages.CreateException("Function", ErrorMessages.Format(ErrorMessages.AtLeastTwoParametersRequired), new object[0]);
			}
			string json = ARGUMENTS[0];
			// Stored in an instance field that every call overwrites, like route and currentTag.
			pathExpression = ARGUMENTS[1];
			// A null JSON text returns null before the path is normalized or cached.
			if (json == null) return json;

			if (!xpathCache.ContainsKey(pathExpression))
			{
				lock("")
				{
					// Checked again inside the lock before the entry is built.
					if (!xpathCache.Contains(pathExpression))
					{
						string xpath = pathExpression;
						// A leading "$", the "x" of "x.", or "/json" is dropped, then one leading
						// "/"; the dots that remain become separators.
						if (xpath.StartsWith("$"))
						{
							xpath = StringHelper.Substring(xpath, 1);
						}
						else if (xpath.StartsWith("x."))
						{
							xpath = StringHelper.Substring(xpath, 1);
						}
						else if (xpath.StartsWith("/json"))
						{
							xpath = StringHelper.Substring(xpath, 5);
						}
						if (xpath.StartsWith("/"))
						{
							xpath = StringHelper.Substring(xpath, 1);
						}

						// Example: "$.store.book[0].title" becomes "/store/book[0]/title". "$['a
						// b']" becomes "/a b", because quoted bracket content is added as a plain
						// step.
						TextBuilder newXPath = new TextBuilder("/");
						bool hasMark = false;
						TextBuilder markTemp = new TextBuilder();
						char lastChar = '/';
						for (int i = 0; i < xpath.Length; i++)
						{
							// Outside brackets, a dot adds "/" unless the builder already ends
							// with one, so doubled dots collapse. Inside brackets the dot stays in
							// the bracket text.
							if (xpath[i] == '.')
							{
								if (hasMark)
								{
									markTemp.Append(".");
								}
								else if (newXPath[newXPath.Length - 1] != '/')
								{
									newXPath.Append("/");
								}
							}
							else if (xpath[i] == '[')
							{
								hasMark = true;
							}
							else
							{
								// Quotes inside brackets are dropped but still recorded in
								// lastChar, which tells the closing bracket that its content was
								// quoted.
								if (hasMark && xpath[i] == '\'')
								{

								}
								else
								{
									if (xpath[i] == ']')
									{
										hasMark = false;
										string mark = markTemp.ToString();
										if (lastChar == '\'')
										{
											newXPath.Append(mark);
										}
										else if (StringUtil.IsNumeric(mark) || mark.StartsWith("last()") || mark.StartsWith("@") || mark.Equals("*"))
										{
											newXPath.Append("[").Append(markTemp).Append("]");
										}
										else
										{
											newXPath.Append(mark);
										}
										markTemp.SetLength(0);
									}
									else
									{
										if (hasMark)
										{
											markTemp.Append(xpath[i]);
										}
										else
										{
											newXPath.Append(xpath[i]);
										}
									}
								}
							}
							lastChar = xpath[i];
						}
						if (newXPath.ToString().Equals("/"))
						{
							newXPath.SetLength(0);
							newXPath.Append("/*");
						}
						xpathCache.Put(pathExpression, newXPath.ToString());
					}
				}
			}

			// The parse callbacks write into these fields, so they are cleared before each parse.
			// route stays null when no start token arrives, and the function then returns null.
			route = null;
			currentTag = null;

			// A fresh reader per call. It is told not to build its own DOM, so the tree comes only
			// from this object's callbacks, and its config asks for events on brackets, which
			// OnStartToken's "[" and "{" branches handle.
			reader = new JsonReader2(this);
			reader.SetBuildDom(false);
			reader.Config("CacheContent=False");
			reader.Config("FireEventsOnBrackets=True");
			reader.Parse(json);

			if (route == null)
			{
				return null;
			}

			// Lowercased to match the names stored by OnStartToken, with empty segments dropped.
			// Example: "/store/book[0]/title" gives "store", "book[0]" and "title".
			string[] paths = StringUtil.SplitNonEmpty(xpathCache.Get(pathExpression).ToLower(), true, "/");
			string result = null;
			try
			{
				result = GetValue(route, paths, 0);
			}
			catch (MirorelException e)
			{
				return null;
			}
			if (result == null) return null;
			return result;
		}

		/// <summary>
		/// Resolves paths[index] below route and recurses for the later steps; text found along
		/// several branches is concatenated.
		/// </summary>
		private string GetValue(JsonNode route, string[] paths, int index)
		{
			if (paths == null || paths.Length == 0 || index > paths.Length) return null;

			string result = null;
			string path = paths[index];
			string position = "";
			// A bracket splits the step into its name and a position, which is lowercased and
			// trimmed.
			if (path.IndexOf('[') >= 0)
			{
				try
				{
					position = StringHelper.Substring(path, path.IndexOf('[') + 1, path.IndexOf(']')).ToLower().Trim();
					// After spaces are removed, "last()" may be followed only by "-" and a number,
					// so "last()+1" is rejected. Every failure in this block becomes the same
					// index error.
					if  (position.StartsWith("last()"))
					{
						position = StringUtil.Replace(position, " ", "");
						if (position.Length > 6 && position[6] != '-')
						{
							throw new MirorelException("JSON_EXTRACT", "Invalid index value specified.");
						}
					}
					path = StringHelper.Substring(path, 0, path.IndexOf('['));
				}
				catch (Exception e)
				{
					throw new MirorelException("JSON_EXTRACT", "Invalid index value specified.");
				}
			}

			// At the first step, "*" on a root of kind ArrayNode, or a bracket with no name, applies the
			// position to the root itself.
			if (index == 0 && ((path.Equals("*") && route.GetNodeType() == NodeKinds<JsonNode>.ArrayNode) || (path.Length == 0 && position.Length > 0)))
			{
				route = GetRoute(route, position);
				if (paths.Length == 1)
				{
					return GetValue(route);
				}
				else
				{
					string v = GetValue(route, paths, index + 1);
					if (v != null)
					{
						if (result != null)
						{
							result += v;
						}
						else
						{
							result = v;
						}
					}
				}
			}
			else
			{
				bool flag = false;
				// Only the first child matching by name or "*" is followed, because flag stops the
				// loop.
				for (int i = 0; !flag && i < route.GetChildren().Size(); i++)
				{
					// When the current node is of kind ArrayNode and this child is of kind ObjectNode, the child is
					// searched with the same step, and results are joined with commas.
					if (route.GetNodeType() == NodeKinds<JsonNode>.ArrayNode && route.GetChildren().Get(i).GetNodeType() == NodeKinds<JsonNode>.ObjectNode)
					{
						if (result != null && result.Length > 0)
						{
							result += ",";
						}
						var v = GetValue(route.GetChildren().Get(i), paths, index);

						if (v != null)
						{
							if (result != null)
							{
								result += v;
							}
							else
							{
								result = v;
							}
						}
					}
					else if (path.Equals(route.GetChildren().Get(i).GetName()) || path.Equals("*"))
					{
						flag = true;
						route = route.GetChildren().Get(i);
						route = GetRoute(route, position);

						// At the last step the node is rendered by the one-argument GetValue.
						if (index == paths.Length - 1)
						{
							return GetValue(route);
						}

						var v = GetValue(route, paths, index + 1);

						if (v != null)
						{
							if (result != null)
							{
								result += v;
							}
							else
							{
								result = v;
							}
						}
					}
				}
			}

			return result;
		}

		private JsonNode GetRoute(JsonNode route, string position)
		{
			// Positions are zero-based, and an empty position or "*" keeps the node. Example: with
			// 5 children, "2" selects the third child, "last()" index 4 and "last()-1" index 3.
			// Anything outside 0..4 throws the index error.
			if (StringUtil.IsNullOrEmpty(position) || position.Equals("*"))
			{
				return route;
			}
			else
			{
				int index = -1;
				if (position.StartsWith("last()"))
				{
					index = route.GetChildren().Size() - 1;
					if (position.Length > 6)
					{
						try
						{
							index = index - StringUtil.ParseInt(StringHelper.Substring(position, 7));
						}
						catch (Exception e)
						{
							throw new MirorelException("JSON_EXTRACT", "Invalid index value specified.");
						}
					}
				}
				else
				{
					try
					{
						index = StringUtil.ParseInt(position);
					}
					catch (Exception e)
					{
						throw new MirorelException("JSON_EXTRACT", "Invalid index value specified.");
					}
				}

				if (index < 0 || index >= route.GetChildren().Size())
				{
					throw new MirorelException("JSON_EXTRACT", "Invalid index value specified.");
				}

				return route.GetChild(index);
			}
		}

		/// <summary>
		/// Kind ValueNode yields its text and kind ObjectNode its serialized JSON. Kind ArrayNode yields a comma list when
		/// its first child is of kind ValueNode, and serialized JSON otherwise. Any other kind yields
		/// null.
		/// </summary>
		private string GetValue(JsonNode route)
		{
			string result = null;

			if (route.GetNodeType() == NodeKinds<JsonNode>.ValueNode)
			{
				if (result == null)
				{
					result = "";
				}
				result += route.GetValue();
				return result;
			}
			
			if (route.GetNodeType() == NodeKinds<JsonNode>.ObjectNode)
			{
				if (result == null)
				{
					result = "";
				}
				TextBuilder json = new TextBuilder();
				route.WriteTo("", json, false);
				result += json.ToString();
				return result;
			}

			if (route.GetNodeType() == NodeKinds<JsonNode>.ArrayNode)
			{
				if (result == null)
				{
					result = "";
				}
				// An array with no children yields the empty string rather than null.
				if (route.GetChildren().Size() > 0)
				{
					if (route.GetChild(0).GetNodeType() == NodeKinds<JsonNode>.ValueNode)
					{
						foreach(JsonNode r in route.GetChildren())
						{
							if (result.Length > 0)
							{
								result += ",";
							}
							result += r.GetValue();
						}
					}
					else
					{
						TextBuilder json = new TextBuilder();
						route.WriteTo("", json, false);
						result += json.ToString();
					}
				}
				return result;

			}
			return null;
		}

		/// <summary>
		/// Static, so normalized paths are shared by every instance and never removed.
		/// </summary>
		private static KeyValueMap<string, string> xpathCache = new KeyValueMap<string, string>();

		private JsonReader2 reader;

		public void ParseBytes(byte[] C)
		{
			// Byte input is converted by StringUtil.GetString and handled as a value token.
			OnValue(StringUtil.GetString(C));
		}

		public void OnValue(string n)
		{
			// n must be non-empty. Surrounding double quotes are stripped and kind StringValue is
			// recorded; unquoted tokens get kind RawValue.
			if (n[0] == '"' && n[n.Length - 1] == '"')
			{
				tempValueType = NodeKinds<JsonNode>.StringValue;
				n = StringHelper.Substring(n, 1, n.Length - 1);
			}
			else
			{
				tempValueType = NodeKinds<JsonNode>.RawValue;
			}

			tempValue = StringUtil.UnescapeJson(n);
		}

		public void OnEndToken(string n)
		{
			// For a named member, the end token stores the value and kind last seen by OnValue on
			// the member, then returns to its parent. "]" changes nothing. A MirorelException
			// raised while updating the tree is swallowed.
			try
			{
				// An empty end token appends an unnamed ValueNode node holding the last value.
				if (StringUtil.IsNullOrEmpty(n))
				{//null
					currentTag.AddChild(new JsonNode(NodeKinds<JsonNode>.ValueNode, "", tempValue, tempValueType));
				}
				else if (n.Equals("}"))
				{
					// A closing brace climbs only when the parent is of kind ArrayNode.
					if ((currentTag.GetParent() != null) && (currentTag.GetParent().GetNodeType() == NodeKinds<JsonNode>.ArrayNode))
					{
						currentTag = currentTag.GetParent();
					}
				}
				else if (!n.Equals("}") && !n.Equals("]"))
				{
					currentTag.SetValueType(tempValueType);
					currentTag.SetValue(tempValue);
					currentTag = currentTag.GetParent();
				}
			}
			catch(MirorelException e)
			{
				
			}
		}

		public void OnStartToken(string externalName)
		{
			try
			{
				// The first start token of a parse only creates the root, an ObjectNode named
				// "json", and makes it current; that token is not otherwise applied.
				if (currentTag == null)
				{
					route = new JsonNode(NodeKinds<JsonNode>.ObjectNode, "json", "");
					currentTag = route;
				}
				else if (externalName.Equals("["))
				{
					// "[" turns the current node into an array. Its elements arrive later as
					// unnamed value children or as object children.
					currentTag.SetNodeType(NodeKinds<JsonNode>.ArrayNode);
				}
				else if (externalName.Equals("{"))
				{
					// An opening brace inside a kind ArrayNode node becomes a new child. Elsewhere the
					// current node itself changes kind.
					if (currentTag.GetNodeType() == NodeKinds<JsonNode>.ArrayNode)
					{
						JsonNode temp = new JsonNode(NodeKinds<JsonNode>.ObjectNode);
						temp.SetParent(currentTag);
						currentTag.AddChild(temp);
						currentTag = temp;
					}
					else
					{
						currentTag.SetNodeType(NodeKinds<JsonNode>.ObjectNode);
					}
				}
				else
				{
					// Any other token is a member name: a ValueNode child with the lowercased name
					// is added and stays current until its end token.
					JsonNode temp = new JsonNode(NodeKinds<JsonNode>.ValueNode, externalName.ToLower());
					temp.SetParent(currentTag);
					currentTag.AddChild(temp);
					currentTag = temp;
				}
			}
			catch(MirorelException e)
			{

			}
		}

		/// <summary>
		/// The handler methods from here to the fields have empty bodies, so these events leave the
		/// tree unchanged.
		/// </summary>
		public void HandleIndex(int iNTERNALDATATYPE, string externalName)
		{}

		public void HandleComment(string externalName)
		{}

		public void HandleWarning(string externalName)
		{}

		public void OnArrayStart()
		{}

		public void OnArrayEnd()
		{}

		public void OnIntegerToken(int buferSize, string externalName)
		{}

		public void OnPositionToken(string documentURI, int lineOnDocument, string message)
		{}

		public void OnErrorToken(int sourceType, string attributes)
		{}

		public void OnPairToken(string objectName, string sQL)
		{}

		public void OnFlagToken(string objectName, bool[] columnsMask)
		{}

		public void OnTokenDetail(string objectName, string rowId, string objectVersion, string columnName, string beginString, bool isSystemObject)
		{}

		public void OnOffsetToken(string objectName, int modificationType, string condition)
		{}

		public void OnRawToken(string externalName)
		{}

		public void OnBlockToken(byte[] compressed, string className, string assemblyInfo, string databaseName, bool[] columnsMask)
		{}

		/// <summary>
		/// The last value and kind from OnValue, consumed by the next OnEndToken.
		/// </summary>
		private int tempValueType = NodeKinds<JsonNode>.RawValue;

		private string tempValue = "";

		/// <summary>
		/// Root of the tree for the current call, null until the first start token.
		/// </summary>
		private JsonNode route;

		/// <summary>
		/// The xpathCache key for the current call.
		/// </summary>
		private string pathExpression;

		/// <summary>
		/// The node that start and end tokens currently add to or close.
		/// </summary>
		private JsonNode currentTag;
	}
}
