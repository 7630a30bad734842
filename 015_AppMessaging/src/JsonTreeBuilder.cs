/*
 * Collects slash-separated paths and their values into a tree of JsonNode objects and writes that
 * tree out as JSON text. Each add call walks its path step by step from the root with the same
 * name, using the currentNode field as a cursor that is cleared when the call ends. Indexed steps
 * go through AddIndexedNodes, which turns nodes into arrays and pads any gap before the index.
 * When JSON values are parsed, JsonReader reads the value and AddJsonValues feeds each scalar back
 * through AddTypedPathValue under a longer path. ToString writes the roots in the order they were
 * added.
 */
using System;

namespace App.Messaging
{
	/// <summary>
	/// Builds a JSON document from paths and the values added for them.
	/// </summary>
	internal class JsonTreeBuilder
	{
		/// <summary>
		/// Root nodes of the paths that have been added to the builder </summary>
		private ObjectList3 roots;
		/// <summary>
		/// Walk cursor of a single AddTypedPathValue call; null means the next step is looked up
		/// among the roots.
		/// </summary>
		private JsonNode currentNode;
		/// <summary>
		/// Reused by ToString and cleared before each write, so repeated calls do not pile up
		/// output.
		/// </summary>
		private TextBuilder output = new TextBuilder();

		/// <summary>
		/// Rewrites the /Row steps of added paths as array indexes </summary>
		protected internal bool rowArrayMode = false;

		/// <summary>
		/// Parses values that hold JSON markup into nested nodes </summary>
		protected internal bool parseJsonValues = false;

		/// <summary>
		/// Replaces the existing value of a path instead of keeping the first one </summary>
		protected internal bool replaceExisting = false;

		/// <summary>
		/// Passed on to the nodes when the output is written </summary>
		protected internal bool includeEmpty = true;

		protected internal TextBuilder scratchBuffer = new TextBuilder(1024);

		protected internal ItemList2<int> indexList = new ItemList2<int>();

		private string lastValue = "";

		public JsonTreeBuilder() : base()
		{
			roots = new ObjectList3();
		}

		/// <summary>
		/// Loads paths together with their values. Lists of different sizes are ignored. </summary>
		public JsonTreeBuilder(ObjectList3 paths, ObjectList3 values) : base()
		{
			roots = new ObjectList3();
			if (paths.Size() != values.Size())
			{
				return;
			}
			// Each pair is added on its own and any failure is swallowed, so one bad path does not
			// stop the rest from loading.
			for (int index = 0; index < paths.Size(); index++)
			{
				try
				{
					AddPathValue(StringUtil.DefaultIfEmpty((string) paths.Get(index), ""), StringUtil.DefaultIfEmpty((string) values.Get(index), ""));
				}
				catch (System.Exception)
				{
				}
			}
		}

		public void SetIncludeEmpty(bool value)
		{
			this.includeEmpty = value;
		}

		public void SetParseJsonValues(bool value)
		{
			parseJsonValues = value;
		}

		public void SetReplaceExisting(bool value)
		{
			replaceExisting = value;
		}

		public void SetRowArrayMode(bool value)
		{
			rowArrayMode = value;
		}

		public void AddPath(string path)
		{
			// The empty value still makes the last step a value node holding "".
			AddPathValue(path, "");
		}

		public void AddPathValue(string path, string value)
		{
			// The raw value type is what lets AddTypedPathValue parse a JSON value when
			// parseJsonValues is set.
			AddTypedPathValue(path, value, NodeKinds<JsonNode>.RawValue);
		}

		public void AddTypedPathValue(string path, string value, int valueType)
		{
			try
			{
				// Only raw values are parsed, so typed scalars coming back from AddJsonValues are
				// stored as they are and never parsed again.
				if (parseJsonValues && valueType == NodeKinds<JsonNode>.RawValue && !string.IsNullOrEmpty(value) && value.Trim().Length > 0)
				{
					if (value.Trim()[0] == '[' || value.Trim()[0] == '{')
					{
						if (this.replaceExisting)
						{
							// The old subtree is cleared first, so the parsed values do not merge
							// into what the path already held.
							RemovePath(path);
						}

						// "[]" is not parsed; it falls through and is stored as a plain value of
						// the path.
						if (!value.Trim().Equals("[]"))
						{
							JsonReader reader = new JsonReader();
							reader.Config("StringProcessingOptions=1");
							reader.SetInputText(value);
							reader.ParseInput();
							AddJsonValues(reader, "$", path);
							return;
						}
					}
				}

				// With rowArrayMode, "a/Row[2]/b" becomes "a[2]/b" and "a/Row/b" becomes "a[0]/b";
				// RemovePath rewrites paths the same way so both reach the same nodes.
				path = JsonRecordReader.NormalizePath(path);
				if (rowArrayMode)
				{
					path = StringUtil.Replace(path, "/Row[", "[");
					path = StringUtil.Replace(path, "/Row", "[0]");
				}
				string[] steps = StringUtil.Split(path, false, '/', true);
				for (int stepIndex = 0; stepIndex < steps.Length; stepIndex++)
				{
					string step = steps[stepIndex];
					if (!step.Equals(""))
					{
						if (step.IndexOf('/') >= 0)
						{
							// A step that still holds a slash gets it written back as an escaped
							// slash in the node name.
							step = step.Replace("/", "\\/");
						}
						bool isLast = stepIndex == steps.Length - 1;
						string name = StripPredicate(step);
						int[] indexes = new int[] {-1};
						// The check is > 0, so a step that starts with '[' such as "[2]" keeps
						// index -1 and is looked up under the empty name.
						if (step.IndexOf('[') > 0)
						{
							indexes = ParseIndexes(step);
						}

						// Indexed steps become arrays, the last plain step becomes a value, and
						// any other step becomes an object.
						int nodeType = NodeKinds<JsonNode>.ObjectNode;
						if (indexes[0] >= 0)
						{
							nodeType = NodeKinds<JsonNode>.ArrayNode;
						}
						else if (isLast)
						{
							nodeType = NodeKinds<JsonNode>.ValueNode;
						}

						string nodeValue = "";
						if (isLast)
						{
							if (!StringUtil.IsNullOrEmpty(value) && value.Trim().Length > 0)
							{
								// Values that start with '[' or '{' are stored trimmed; other
								// values keep their surrounding spaces.
								if (value.Trim()[0] == '[' || value.Trim()[0] == '{')
								{
									nodeValue = value.Trim();
								}
								else
								{
									nodeValue = value;
								}
							}
							else
							{
								nodeValue = value;
							}
						}

						if (currentNode == null)
						{
							foreach (object root in roots)
							{
								if (((JsonNode) root).GetName().Equals(name))
								{
									currentNode = (JsonNode) root;
									break;
								}
							}

							if (currentNode == null)
							{
								currentNode = new JsonNode(nodeType, name, "");
								roots.Add(currentNode);
							}
							if (indexes[0] >= 0)
							{
								AddIndexedNodes(indexes, isLast, nodeType, nodeValue, valueType);
							}
							else if (isLast)
							{
								// A root that already has children keeps them and does not take
								// the value, even with replaceExisting.
								if (currentNode.GetChildren().Size() == 0)
								{
									currentNode.SetNodeType(nodeType);
									currentNode.SetValue(nodeValue);
								}
							}
							else
							{
								currentNode.SetNodeType(NodeKinds<JsonNode>.ObjectNode);
							}
						}
						else
						{
							bool found = false;
							int foundIndex = -1;
							// Only the first child with a matching name is used, so duplicate
							// names never get a second node.
							for (int childIndex = 0; !found && childIndex < currentNode.GetChildren().Size(); childIndex++)
							{
								if (currentNode.GetChild(childIndex).GetName().Equals(name))
								{
									found = true;
									foundIndex = childIndex;
								}
							}

							if (!found)
							{
								if (nodeType == NodeKinds<JsonNode>.ArrayNode)
								{
									JsonNode child = new JsonNode(NodeKinds<JsonNode>.ArrayNode, name, "");
									currentNode.AddChild(child);
									currentNode = child;
									AddIndexedNodes(indexes, isLast, nodeType, nodeValue, valueType);
								}
								else
								{
									// Only the last step carries the value and its type;
									// intermediate objects get an empty raw value.
									JsonNode child = new JsonNode(nodeType, name, isLast ? nodeValue : "", isLast ? valueType : NodeKinds<JsonNode>.RawValue);

									currentNode.AddChild(child);
									currentNode = child;
								}
							}
							else if (indexes[0] >= 0)
							{
								currentNode = currentNode.GetChild(foundIndex);
								AddIndexedNodes(indexes, isLast, nodeType, nodeValue, valueType);
							}
							else
							{
								currentNode = currentNode.GetChild(foundIndex);
								if (isLast)
								{
									// A childless node takes the new value whether or not
									// replaceExisting is set; a node with children only takes it
									// when replaceExisting clears them first.
									if (currentNode.GetChildren().Size() == 0)
									{
										currentNode.SetNodeType(nodeType);
										currentNode.SetValue(nodeValue);
									}
									else if (this.replaceExisting)
									{
										currentNode.ClearChildren();
										currentNode.SetNodeType(nodeType);
										currentNode.SetValue(nodeValue);
									}
								}
							}
						}
					}
				}
			}
			catch (MirorelException ex)
			{
				// Only MirorelException is wrapped here; other exceptions pass through unchanged.
				throw new WrappedException2("Error adding XPath: " + ex.GetFullMessage());
			}
			finally
			{
				// Cleared even when an exception is thrown, so the next call starts its walk from
				// the roots.
				currentNode = null;
			}
		}

		public void Reset()
		{
			for (int index = 0; index < roots.Size(); index++)
			{
				((JsonNode) roots.Get(index)).ClearChildren();
			}
			roots.Clear();
			currentNode = null;
			// Set to null here, while a new builder starts with "".
			lastValue = null;
			output.SetLength(0);
		}

		/// <summary>
		/// Finds the node of the path and clears its children, leaving the node itself and its name
		/// in place; it returns without change as soon as a name or index is missing.
		/// </summary>
		private void RemovePath(string path)
		{
			path = JsonRecordReader.NormalizePath(path);
			if (rowArrayMode)
			{
				path = StringUtil.Replace(path, "/Row[", "[");
				path = StringUtil.Replace(path, "/Row", "[0]");
			}
			string[] steps = StringUtil.Split(path, false, '/', true);
			JsonNode node = null;
			for (int stepIndex = 0; stepIndex < steps.Length; stepIndex++)
			{
				string step = steps[stepIndex];
				if (!step.Equals(""))
				{
					if (step.IndexOf('/') >= 0)
					{
						step = step.Replace("/", "\\/");
					}
					bool isLast = stepIndex == steps.Length - 1;
					string name = StripPredicate(step);
					int[] indexes = new int[] {-1};
					if (step.IndexOf('[') > 0)
					{
						indexes = ParseIndexes(step);
					}

					if (node == null)
					{
						foreach (object root in roots)
						{
							if (((JsonNode) root).GetName().Equals(name))
							{
								node = (JsonNode) root;
								break;
							}
						}
						if (node == null)
						{
							return;
						}
					}
					else
					{
						bool found = false;
						int foundIndex = -1;
						for (int childIndex = 0; !found && childIndex < node.GetChildren().Size(); childIndex++)
						{
							if (node.GetChild(childIndex).GetName().Equals(name))
							{
								found = true;
								foundIndex = childIndex;
							}
						}
						if (!found)
						{
							return;
						}
						node = node.GetChild(foundIndex);
					}
					if (indexes[0] >= 0)
					{
						// Each index picks a child by position, so "a[1][0]" goes to child 1 of a
						// and then to child 0 of that child.
						for (int level = 0; level < indexes.Length; level++)
						{
							if (indexes[level] < node.GetChildren().Size())
							{
								node = node.GetChild(indexes[level]);
							}
							else
							{
								return;
							}
						}
					}

					if (isLast)
					{
						node.ClearChildren();
					}
				}
			}
		}

		/// <summary>
		/// For {"a":[1,2]} added at "x", the object level adds "/a", the array level adds "[0]" and
		/// "[1]", and AddTypedPathValue receives "x/a[0]" and "x/a[1]" with the number type.
		/// </summary>
		private void AddJsonValues(JsonReader reader, string jsonPath, string path)
		{
			string currentPath = jsonPath;
			reader.MoveTo(currentPath);
			for (int count = reader.GetChildCount(), index = 0; index < count; index++)
			{
				// The type is read at the container's level, and that is why the reader must be
				// back at jsonPath before every iteration.
				if (reader.GetValueType() == 1) // array
				{
					currentPath = jsonPath + ".[" + index + "]";
					reader.MoveTo(currentPath);
					if (reader.GetValueType() == 1 || reader.GetValueType() == 0)
					{
						AddJsonValues(reader, currentPath, path + "[" + index + "]");
					}
					else
					{
						AddTypedPathValue(path + "[" + index + "]", reader.GetValue(), MapValueType(reader.GetValueType()));
					}
				}
				else if (reader.GetValueType() == 0) // object
				{
					reader.MoveTo(currentPath + ".[" + index + "]");
					currentPath = currentPath + "." + reader.GetCurrentName();
					if (reader.GetValueType() == 1 || reader.GetValueType() == 0)
					{
						AddJsonValues(reader, currentPath, path + "/" + reader.GetCurrentName());
					}
					else
					{
						AddTypedPathValue(path + "/" + reader.GetCurrentName(), reader.GetValue(), MapValueType(reader.GetValueType()));
					}
				}
				// move the position back to the starting level
				currentPath = jsonPath;
				// Reading a child moves the reader, so it goes back to the container before the
				// next child is read.
				reader.MoveTo(currentPath);
			}
		}

		/// <summary>
		/// Reader codes 2, 3, 4 and 5 become string, number, boolean and null; any other code is
		/// kept as a raw value.
		/// </summary>
		private int MapValueType(int jsonType)
		{
			switch (jsonType)
			{
				case 3:
					return NodeKinds<JsonNode>.NumberValue;
				case 4:
					return NodeKinds<JsonNode>.BooleanValue;
				case 5:
					return NodeKinds<JsonNode>.NullValue;
				case 2:
					return NodeKinds<JsonNode>.StringValue;
				default:
					return NodeKinds<JsonNode>.RawValue;
			}
		}

		private void PadChildren(JsonNode parent, int count, int nodeType)
		{
			// Fills positions up to count - 1 with null-valued nodes, so index 3 on an empty array
			// adds fillers at 0, 1 and 2 before the real element.
			for (int index = parent.GetChildren().Size(); index < count; index++)
			{
				JsonNode filler = new JsonNode(nodeType, "", null, NodeKinds<JsonNode>.NullValue);
				parent.AddChild(filler);
			}
		}

		private void AddIndexedNodes(int[] indexes, bool isLast, int nodeType, string value, int valueType)
		{
			JsonNode node = null;
			// A node that is not yet an array is wrapped: its value, or its children, become
			// element 0 and the node becomes an array.
			if (currentNode.GetNodeType() != NodeKinds<JsonNode>.ArrayNode)
			{
				if (currentNode.GetNodeType() == NodeKinds<JsonNode>.ValueNode)
				{
					node = new JsonNode(NodeKinds<JsonNode>.ValueNode, "", currentNode.GetValue(), currentNode.GetValueType());
				}
				else
				{
					node = new JsonNode(NodeKinds<JsonNode>.ObjectNode, "", "", NodeKinds<JsonNode>.RawValue, currentNode.GetChildren());
				}
				currentNode.SetNodeType(NodeKinds<JsonNode>.ArrayNode);
				currentNode.ClearChildren();
				currentNode.AddChild(node);
				// Reset so that the wrapper is not added a second time when the append branch
				// below creates no node.
				node = null;
			}

			// For "a[2][1]" on an empty a, level 0 pads a to two fillers and appends an array at
			// 2, and level 1 pads that array to one filler and appends the value at 1.
			for (int level = 0; level < indexes.Length; level++)
			{
				if (isLast)
				{
					PadChildren(currentNode, indexes[level], level == indexes.Length - 1 ? NodeKinds<JsonNode>.ValueNode : nodeType);
				}
				else
				{
					PadChildren(currentNode, indexes[level], level == indexes.Length - 1 ? NodeKinds<JsonNode>.ObjectNode : nodeType);
				}

				// An index equal to the child count appends a new element; a smaller index reuses
				// the element already there.
				if (indexes[level] == currentNode.GetChildren().Size())
				{
					if (level == indexes.Length - 1)
					{
						if (isLast)
						{
							// A null value is only stored when its type is NullValue; otherwise
							// nothing is appended and the cursor stays on the array.
							if (value != null || valueType == NodeKinds<JsonNode>.NullValue)
							{
								node = new JsonNode(NodeKinds<JsonNode>.ValueNode, "", value, valueType);
							}
						}
						else
						{
							node = new JsonNode(NodeKinds<JsonNode>.ObjectNode, "", "");
						}
					}
					else
					{
						node = new JsonNode(nodeType, "", "");
					}
					if (node != null)
					{
						currentNode.AddChild(node);
						currentNode = node;
					}
				}
				else
				{
					currentNode = currentNode.GetChild(indexes[level]);
					if (level == indexes.Length - 1)
					{
						if (isLast)
						{
							// An existing element with children keeps them and does not take the
							// value.
							if (currentNode.GetChildren().Size() == 0)
							{
								currentNode.SetNodeType(NodeKinds<JsonNode>.ValueNode);
								currentNode.SetValue(value);
								currentNode.SetValueType(valueType);
							}
						}
						else
						{
							currentNode.SetNodeType(NodeKinds<JsonNode>.ObjectNode);
						}
					}
					else
					{
						// Inner levels of a multi-index step are always arrays.
						currentNode.SetNodeType(NodeKinds<JsonNode>.ArrayNode);
					}
				}
			}
		}

		private int[] ParseIndexes(string step)
		{
			int[] indexes;
			if (step.IndexOf(']') > 0)
			{
				string[] parts = StringUtil.Split(step, true, ']');
				indexes = new int[parts.Length];
				for (int index = 0; index < parts.Length; index++)
				{
					try
					{
						int bracket = parts[index].IndexOf('[');
						// The index is the text after '[' in each part, so a part such as
						// "items[3" yields 3; a part that does not parse raises MirorelException.
						indexes[index] = StringUtil.ParseInt(parts[index].Substring(bracket + 1));
					}
					catch (System.Exception)
					{
						throw new MirorelException("JsonWriter Error", "Illegal XPath, predicate only supports indicies. XPath=" + step);
					}
				}
			}
			else
			{
				indexes = new int[] {-1};
			}
			return indexes;
		}

		private string StripPredicate(string step)
		{
			// Returns the text before the first '[', so "[0]" gives the empty name.
			int bracket = step.IndexOf('[');
			if (bracket >= 0)
			{
				return StringHelper.Substring(step, 0, bracket);
			}
			return step;
		}

		/// <summary>
		/// Stores the given value. </summary>
		public void SetLastValue(string value)
		{
			lastValue = value;
		}

		/// <summary>
		/// Has no effect on the JSON output.
		/// </summary>
		public void BeginObject(string name)
		{
		}

		/// <summary>
		/// Has no effect on the JSON output.
		/// </summary>
		public void EndObject(string name)
		{
		}

		/// <summary>
		/// Returns the JSON generated from the paths and values that have been added,
		/// or an empty string when nothing but an empty array or object was produced.
		/// </summary>
		public override string ToString()
		{
			output.SetLength(0);
			for (int index = 0; index < roots.Size(); index++)
			{
				((JsonNode) roots.Get(index)).WriteTo("", output, this.includeEmpty);
			}

			// The whole output is compared, so any other content is returned as written.
			if (output.ToString().Equals("[]") || output.ToString().Equals("{}"))
			{
				return "";
			}
			return output.ToString();
		}

		/// <summary>
		/// Has no effect on the JSON output.
		/// </summary>
		public void SetLabel(string label)
		{
		}
	}

}
