using System;
using System.Data;


using System.Text;

using App.Messaging;

namespace App.Messaging
{
	/// <summary>
	///  Provides a connection to a generic XML feed.
	/// </summary>
	internal class DocumentNavigator
	{
		protected internal RequestContext3 Context = null;
		protected internal object Document = null;		// doc

		private String[] attributeFilter;
		private bool outputAll;

		public static DocumentNavigator Create(RequestContext3 context, String source)
		{
			// Create a new connection using the response from an APIConnection.

			byte[] bytes = StringUtil.ReadBytes(context, source);
			// The response bytes are decoded as UTF-8.
			String content = (new UTF8Encoding()).GetString(bytes);
			DocumentNavigator navigator = new DocumentNavigator(context, content);
			// Every navigator built from a response emits all attributes by default. Setting an
			// attribute filter later still switches this off, because ShouldOutputAll also
			// requires the filter to be empty.
			navigator.ApplyConfig("DefaultOutputAll=true");
			return navigator;
		}

		/// <summary>
		/// Matching is exact and case-sensitive, so "int" or "varchar" fall through to Text. Date
		/// and time names take whatever code the caller passes, and any unknown name becomes Text.
		/// </summary>
		public static int MapSqlType(string sqlType, int dateTypeCode)
		{
			int typeCode;

			if (sqlType.Equals("BIT"))
			{
				typeCode = ColumnTypeCodes.Boolean;
			}
			else if (sqlType.Equals("BIGINT") || sqlType.Equals("DECIMAL") || sqlType.Equals("FLOAT") || sqlType.Equals("REAL") || sqlType.Equals("INT") || sqlType.Equals("SMALLINT") || sqlType.Equals("TINYINT"))
			{
				typeCode = ColumnTypeCodes.Numeric;
			}
			else if (sqlType.Equals("TIMESTAMP") || sqlType.Equals("TIME") || sqlType.Equals("DATE"))
			{
				typeCode = dateTypeCode;
			}
			else
			{
				typeCode = ColumnTypeCodes.Text;
			}

			return typeCode;
		}

		/// <summary>
		/// Builds a readable message from an error reply. If an error condition matches, this
		/// throws a ValidationException carrying the title and message instead of returning. Parse
		/// failures are swallowed, and the plain message is then returned.
		/// </summary>
		public static String ExtractDescription(String response, String contentType, String title, String message, ItemList2<String> messagePaths, ItemList2<String> titlePaths, ItemList2<ValidationException> errorConditions)
		{
			String currentTitle = title;
			TextBuilder builder = new TextBuilder();

			// We will throw an exception if the specified filter column match.
			// Exceptions act just like ADO.NET errors and return a row with message.
			ValidationException matched = null;
			ItemList2<String> seen = new ItemList2<String>();

			try 
			{
				// A null or empty response, or a null content type, skips parsing and returns the
				// given message unchanged.
				if (!StringUtil.IsNullOrEmpty(response) && contentType != null) 
				{
					contentType = contentType.ToLower();

					if (contentType.IndexOf("json") > - 1) 
					{
						JsonReader2 json = new JsonReader2();

						json.Parse(response);

						if (errorConditions != null) 
						{
							// The first condition whose path exists and whose value matches wins.
							// Later conditions are not checked.
							for (int i = 0; i < errorConditions.GetCount(); i++) 
							{
								ValidationException condition = errorConditions.GetAt(i);

								if (json.HasPath(condition.GetValue())) 
								{
									json.MoveTo(condition.GetValue());
									String value = StringUtil.FormatValue(json.GetValue(), true);

									// CONTAINS is a case-sensitive substring test. Any other
									// operator is treated as exact equality.
									if (StringUtil.EqualsIgnoreCase(condition.GetOperator(), "CONTAINS")) 
									{
										if (!value.Contains(condition.GetSubject())) 
										{
											continue;
										}

										matched = condition;
										break;
									}

									if (value.Equals(condition.GetSubject())) 
									{
										matched = condition;
										break;
									}
								}
							}
						}

						if (titlePaths != null) 
						{
							foreach (String path in titlePaths) 
							{
								if (json.HasPath(path)) 
								{
									json.MoveTo(path);
									// A value of type code 5 counts as no title.
									String value = (json.GetValueType() == 5 ? null : StringUtil.FormatValue(json.GetValue(), true));
									if (!StringUtil.IsNullOrEmpty(value)) 
									{
										// The first title is appended and each later one is
										// inserted at the front. With titles A then B the text
										// starts "[B] [A] ", and currentTitle ends up as B.
										if (builder.Length > 0) 
										{
											builder.Insert(0, "[" + value + "] ");
										} 
										else 
										{
											builder.Append("[" + value + "] ");
										}

										currentTitle = value;
									}
								}
							}
						}

						if (messagePaths != null) 
						{
							foreach (String path in messagePaths) 
							{
								if (json.HasPath(path)) 
								{
									json.MoveTo(path);
									String text = StringUtil.FormatValue(json.GetValue(), true);
									// Messages that repeat an earlier one are dropped. Each kept
									// message ends with ". ", or just " " if it already ends with
									// a period, so "Bad id" becomes "Bad id. ".
									if (!StringUtil.IsNullOrEmpty(text) && !seen.Contains(text)) 
									{
										builder.Append(text + (text.EndsWith(".") ? " " : ". "));
										seen.Add(text);
									}
								}
							}
						}
					} 
					else if (contentType.IndexOf("xml") > - 1) 
					{
						XmlNavigator2 xml = new XmlNavigator2();
						xml.Parse(response);

						// In the XML branch, error conditions are only evaluated when title paths
						// are given.
						if (titlePaths != null) 
						{
							if (errorConditions != null) 
							{
								for (int i = 0; i < errorConditions.GetCount(); i++) 
								{
									ValidationException condition = errorConditions.GetAt(i);

									if (xml.HasPath(condition.GetValue())) 
									{
										xml.MoveTo(condition.GetValue());
										String value = StringUtil.FormatValue(xml.GetText(), true);

										if (StringUtil.EqualsIgnoreCase(condition.GetOperator(), "CONTAINS")) 
										{
											if (!value.Contains(condition.GetSubject())) 
											{
												continue;
											}

											matched = condition;

											break;
										}

										if (value.Equals(condition.GetSubject())) 
										{
											matched = condition;
											break;
										}
									}
								}
							}

							if (titlePaths != null)
							{
								foreach (String path in titlePaths) 
								{
									String nodePath = path;
									String attribute = null;

									// "Error@code" is read as node "Error", attribute "code". A
									// path without '@', or ending in '@', is used whole as a node
									// path.
									if (path.IndexOf('@') > - 1 && path.IndexOf('@') < path.Length - 1) 
									{
										nodePath = StringHelper.Substring(path, 0, path.IndexOf('@'));
										attribute = StringHelper.Substring(path, path.IndexOf('@') + 1);
									}

									if (xml.HasPath(nodePath)) 
									{
										xml.MoveTo(nodePath);
										String value = "";

										if (attribute != null) 
										{
											value = StringUtil.Trim(xml.GetAttribute(attribute));
										} 
										else 
										{
											value = StringUtil.Trim(xml.GetText());
										}

										if (!StringUtil.IsNullOrEmpty(value)) 
										{
											if (builder.Length > 0) 
											{
												builder.Insert(0, "[" + value + "] ");
											} 
											else 
											{
												builder.Append("[" + value + "] ");
											}

											currentTitle = value;
										}
									}
								}
							}
						}

						if (messagePaths != null) 
						{
							foreach (String path in messagePaths) 
							{
								if (xml.HasPath(path)) 
								{
									String nodePath = path;
									String attribute = null;

									if (path.IndexOf('@') > - 1 && path.IndexOf('@') < path.Length - 1) 
									{
										nodePath = StringHelper.Substring(path, 0, path.IndexOf('@'));
										attribute = StringHelper.Substring(path, path.IndexOf('@') + 1);
									}

									if (xml.HasPath(nodePath)) 
									{
										xml.MoveTo(nodePath);
										String text = "";

										if (attribute != null) 
										{
											text = StringUtil.Trim(xml.GetAttribute(attribute));
										} 
										else 
										{
											text = StringUtil.Trim(xml.GetText());
										}

										if (!StringUtil.IsNullOrEmpty(text) && !seen.Contains(text)) 
										{
											builder.Append(text + (text.EndsWith(".") ? " " : ". "));
											seen.Add(text);
										}
									}
								}
							}
						}
					}
				}

			} 
			catch (System.Exception) 
			{
			}

			// This is what gets returned.
			String result = message;

			if (builder.Length > 0) 
			{
				result = builder.ToString();
			}

			// The throw sits outside the try block, so the empty catch above never swallows it.
			if (matched != null) 
			{
				ValidationException error = new ValidationException(currentTitle, result);
				error.CopyFrom(matched);
				throw error;
			}

			return result;
		}

		/// <summary>
		/// Prefixes used without a namespace declaration are bound to this base plus the prefix.
		/// ExpandPath later recognises that synthetic URI and strips the prefix again.
		/// </summary>
		private String namespaceBase = "http://www.w3.org/XML/melmetro/namespace/";
		protected internal DocumentNavigator()
		{
		}

		public DocumentNavigator(RequestContext3 context, String content)
		{
			Context = context;
			Document = new XmlNavigator2();

			((XmlNavigator2)Document).SetBuildDom(true);
			((XmlNavigator2)Document).SetConfig("CacheContent=true");
			((XmlNavigator2)Document).Parse(content);
			// Starts positioned at the root so that relative navigation has a defined current
			// node.
			MoveTo("//");

			if (Context != null) 
			{
				// Names of the "attr#" inputs become the attribute filter. A non-empty filter
				// disables output-all and the child-element columns in ReadRecords.
				attributeFilter = Context.GetInputItem().GetNamesWithPrefix("attr#");
			}
		}

		public DocumentNavigator(RequestContext3 context)
		{
			Context = context;

			string document = Context.GetValue("document");
			Document = new XmlNavigator2();

			((XmlNavigator2)Document).SetBuildDom(true);
			((XmlNavigator2)Document).SetValidate(false);
			((XmlNavigator2)Document).SetConfig("CacheContent=true");
			((XmlNavigator2)Document).LoadDocument(document);

			if (Context != null) 
			{
				attributeFilter = Context.GetInputItem().GetNamesWithPrefix("attr#");
			}
		}

		/// <summary> 
		/// Returns the 'local' part of a string containing 'prefix:local'. 
		/// </summary>
		/// <param name="name">The string to process.</param>
		/// <returns>Either the whole string, or just the final part after a colon.</returns>
		public String StripPrefix(String name)
		{
			int index = name.IndexOf(':');
			if (index > - 1)
			{
				return StringHelper.Substring(name, index + 1);
			}
			return name;
		}

		/// <summary>
		/// For name "x:b" and parent "/a" this gives "/a/b". With parent "/a/" no extra slash is
		/// added.
		/// </summary>
		internal String JoinPath(String name, String parent)
		{
			String path = StripPrefix(name);
			if (parent.Length > 0 && !parent.EndsWith("/"))
			{
				path = "/" + path;
			}

			path = parent + path;
			return path;
		}

		/// <summary>
		/// An empty key or "*" matches any node. Otherwise the key is compared, ignoring case, with
		/// the full name, the local name and the joined path.
		/// </summary>
		internal bool MatchesPath(String key, String name, String parent)
		{
			// Return true if the key matches the xPath.
			if (key.Length == 0 || key.Equals("*"))
			{
				return true;
			}

			// See if the next xPath node matches the first non-root portion of the dbKey.
			String localName = StripPrefix(name);
			return StringHelper.EqualsIgnoreCase(name, key) || StringHelper.EqualsIgnoreCase(localName, key) || StringHelper.EqualsIgnoreCase(key, JoinPath(name, parent));
		}

		/// <summary>
		/// Turns each parent path into the indexed paths of its children named step. With parents
		/// {"/a[1]"} and two "b" children, step "b" gives "/a[1]/b[1]" and "/a[1]/b[2]". An empty
		/// step leaves the parents unchanged.
		/// </summary>
		private ObjectList3 ExpandPath(ObjectList3 parents, String step)
		{
			if (step.Equals(""))
			{
				return parents;
			}

			bool exactMatch = false;
			ObjectList3 result;

			for (int i = 0; i < parents.GetCount(); i++)
			{
				String parent = (String)parents.GetItem(i);
				MoveTo(parent);

				// This first pass registers synthetic namespaces for undeclared prefixes before
				// names are compared. It also records whether any child name equals step
				// literally.
				for (int count = GetChildCount(), j = 0; j < count; j++)
				{
					String prefix = GetChildPrefix(j);
					String childNamespace = GetChildNamespace(j);
					String childName = GetChildName(j);

					if (!StringUtil.IsNullOrEmpty(prefix) && StringUtil.IsNullOrEmpty(childNamespace))
					{
						ApplyConfig("CustomNamespace=" + prefix + ":" + this.namespaceBase + prefix);
					}

					if (childName.Equals(step))
					{
						exactMatch = true;
					}
				}
			}

			result = new ObjectList3();

			// We want to allow exact xpaths without regard to position.
			if (IsIndexedPath(step))
			{
				for (int i = 0; i < parents.GetCount(); i++)
				{
					String parent = (String)parents.GetItem(i);
					result.Add(parent + (parent.EndsWith("/")?"":"/") + step);
				}
			}
			else
			{
				// Find all qualified nodes.
				for (int i = 0; i < parents.GetCount(); i++)
				{
					String parent = (String)parents.GetItem(i);

					// Root node.
					if (parent.Equals("/"))
					{
						parent = parent + step + "/";
						result.Add(parent);
						return result;
					}

					MoveTo(parent);
					int count = GetChildCount();
					int position = 0;

					for (int j = 0; j < count; j++)
					{
						String childName = GetChildName(j);
						String prefix = GetChildPrefix(j);
						String childNamespace = GetChildNamespace(j);

						// The XMLNAMESPACE node has no namespace prefix.  Add the non-qualified 'xmlns' node.
						if (!exactMatch && !StringUtil.IsNullOrEmpty(prefix) && childNamespace.Equals(this.namespaceBase + prefix))
						{
							childName = StringHelper.Substring(childName, childName.IndexOf(':') + 1);
						}

						if (childName.Equals(step))
						{
							// Positions count only the matching children of one parent, starting
							// at 1, as XPath indexes do.
							position++;
							String path = parent + (parent.EndsWith("/") ? "" : "/") + step + "[" + position + "]";
							result.Add(path);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Expands a slash-separated path one step at a time from the root. Empty steps from
		/// leading or doubled slashes are no-ops. The result lists every concrete indexed node path
		/// that matches.
		/// </summary>
		private ObjectList3 ResolveNodePaths(String path)
		{
			String[] steps = StringHelper.Split(path, "/");
			ObjectList3 paths = new ObjectList3();
			paths.Add("/");
			for (int i = 0; i < steps.Length; i++)
			{
				paths = ExpandPath(paths, steps[i]);
			}
			return paths;
		}

		/// <summary>
		/// Lists the children of every node matching path, each with its per-name position. An
		/// empty name selects all children. Positions restart for each parent, so children a, b, a
		/// give "a[1]", "b[1]", "a[2]".
		/// </summary>
		public ObjectList3 SelectPaths(String path, String name)
		{
			PropertyMap counters = new PropertyMap();
			ObjectList3 result = new ObjectList3();
			String current = path;
			// We're at the root node.
			if (path.Equals("/"))
			{
				MoveTo(path);
				result.Add(GetCurrentPath());
				return result;
			}

			// If just getting all nodes of name: name.  Find all instances of: name.
			if (current == null)
			{
				current = "";
			}

			int position;
			ObjectList3 parents = ResolveNodePaths(current);
			for (int i = 0; i < parents.GetCount(); i++)
			{
				counters.Clear();
				current = (string)parents.GetItem(i);
				MoveTo(current);

				if (this.IsIndexedPath(name))
				{
					result.Add(current + "/" + name);
				}
				else
				{
					bool endsWithSlash = current.EndsWith("/");
					for (int count = GetChildCount(), j = 0; j < count; j++)
					{
						String prefix = GetChildPrefix(j);
						String childNamespace = GetChildNamespace(j);

						if (!StringUtil.IsNullOrEmpty(prefix) && StringUtil.IsNullOrEmpty(childNamespace))
						{
							ApplyConfig("CustomNamespace=" + prefix + ":" + this.namespaceBase + prefix);
						}

						String childName = GetChildName(j);
						// Name comparison ignores case, but the path uses the child's actual name.
						if (StringUtil.IsNullOrEmpty(name) || StringHelper.EqualsIgnoreCase(name, childName))
						{
							if (!counters.ContainsKey(childName))
							{
								counters.Put(childName, "" + 1);
							}
							else
							{
								position = int.Parse((string)counters.Get(childName));
								position++;
								counters.Put(childName, "" + position);
							}

							position = int.Parse((string)counters.Get(childName));
							String parentPath = current;
							if (!endsWithSlash)
							{
								parentPath += "/";
							}

							result.Add(parentPath + childName + "[" + position + "]");
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// "Column[7]" and "/a/b[7]" count as indexed. "b[x]" and "b[]" do not, since the index
		/// must parse as an int.
		/// </summary>
		public bool IsIndexedPath(String path)
		{
			// Return true if the key contains an intrinsic index, eg. "Column[7]"
			bool indexed = false;
			String lastStep = path;
			if (path.StartsWith("/") && path.Length > 1)
			{
				lastStep = StringHelper.Substring(path, path.LastIndexOf('/') + 1);
			}
			int bracket = lastStep.IndexOf('[');
			if (bracket > - 1 && lastStep.EndsWith("]") && lastStep.Length > 2)
			{
				String index = StringHelper.Substring(lastStep, bracket + 1, lastStep.Length - 1);
				bool numeric = true;
				try
				{
					int.Parse(index);
				}
				catch (FormatException)
				{
					numeric = false;
				}

				if (numeric)
				{
					indexed = true;
				}
			}

			return indexed;
		}

		/// <summary>
		/// "/a/b" gives "/a". A path with no slash after position 0, such as "/a", is returned
		/// unchanged.
		/// </summary>
		private String GetParentPath(String path)
		{
			String parent = path;
			int slash = path.LastIndexOf('/');
			if (slash > 0)
			{
				parent = StringHelper.Substring(path, 0, slash);
			}
			return parent;
		}

		public int CountElements()
		{
			return GetChildCount();
		}

		public ObjectList3 GetItems()
		{
			return ReadRecords(Context.GetValue("item"));
		}

		public ObjectList3 FindNodes(String path, String key, String value)
		{
			ObjectList3 result = new ObjectList3();
			ObjectList3 rows = ReadRecords(path);
			for (int i = 0; i < rows.GetCount(); i++)
			{
				PropertyMap row = (PropertyMap)rows.GetAt(i);
				// Only single string values can equal value. A column holding several values is an
				// ObjectList3 and never matches.
				if (row.ContainsKey(key) && row.Get(key).Equals(value))
				{
					result.Add(row);
				}
			}

			return result;
		}

		public ObjectList3 SelectWithFilter(String path, String[] attributes)
		{
			// A null filter leaves the current attribute filter in place rather than clearing it.
			if (attributes != null)
			{
				attributeFilter = attributes;
			}
			else
			{
				attributes = new String[0];
			}

			return ReadRecords(path);
		}

		/// <summary>
		/// Builds one row per node matching path. Filtered attributes come first, then all
		/// attributes when output-all is on, then the "rawxml#" columns. Child element values are
		/// added only when no filter is set. Any exception ends the read and returns the rows
		/// gathered so far.
		/// </summary>
		public ObjectList3 ReadRecords(String path)
		{
			// Gets XML representation of a Table or View.

			ObjectList3 rows = new ObjectList3();

			try 
			{
				ObjectList3 paths = ResolveNodePaths(path);
				for (int i = 0; i < paths.GetCount(); i++) 
				{
					String nodePath = (String)paths.GetItem(i);
					PropertyMap row = new PropertyMap();
					string[] rawXmlKeys;

					if (attributeFilter != null) 
					{
						for (int j = 0; j < attributeFilter.Length; j++) 
						{
							MoveTo(nodePath);
							ReadColumn(nodePath, attributeFilter[j], false, j, row);
						}
					}

					if (ShouldOutputAll()) 
					{
						MoveTo((string)paths.GetItem(i));
						ReadColumn(nodePath, "@", false, 0, row);
					}

					rawXmlKeys = Context.GetInputItem().GetNamesWithPrefix("rawxml#");
					for (int j = 0; j < rawXmlKeys.Length; j++) 
					{
						ReadColumn((string)paths.GetItem(i), Context.GetValue(rawXmlKeys[j]), true, j, row);
					}
					
					// Child elements become columns here. Nested children are flattened by
					// CollectChildValues, and leaf text goes under the aliased node name.
					if (attributeFilter == null || attributeFilter.Length == 0) 
					{
						MoveTo((string)paths.GetItem(i));
						ObjectList3 children = SelectPaths((string)paths.GetItem(i), "");

						if (children.GetCount() > 0) 
						{
							for (int j = 0; j < children.GetCount(); j++) 
							{
								MoveTo((string)children.GetItem(j));

								if (GetChildCount() > 0) 
								{
									CollectChildValues(SelectPaths((string)children.GetItem(j), ""), GetNodeName(), attributeFilter, row);
								} 
								else 
								{
									if (ShouldOutputAll()) 
									{
										this.ReadColumn((string)children.GetItem(j), "@" + GetNodeName() + "_", false, 0, row);
									}

									string column = ResolveAlias(Context, GetNodeName());
									string text = GetNodeText();
									if (text != null) 
									{
										// A repeated column name turns the value into an
										// ObjectList3 list in document order, so later values are
										// never overwritten.
										if (row.Get(column) != null) 
										{
											if (row.Get(column) is string) 
											{
												ObjectList3 values = new ObjectList3();
												values.Add(row.Get(column));
												values.Add(text);
												row.Put(column, values);
											} 
											else if (row.Get(column) is ObjectList3) 
											{
												((ObjectList3)row.Get(column)).Add(text);
											}
										} 
										else 
										{
											row.Put(column, text);
										}
									}
								}
							}
						} 
						else if (!StringUtil.IsNullOrEmpty(GetNodeText())) 
						{
							row.Put(GetNodeName(), GetNodeText());
						}
					}

					// Nodes that produced no values are skipped. "rss:title" carries the node
					// path, so every kept row identifies its source node.
					if (row.GetCount() > 0) 
					{
						row.Put("rss:title", (string)paths.GetItem(i));
						rows.Add(row);
					}
				}
			}
			catch(Exception) 
			{
			}

			return rows;
		}

		/// <summary>
		/// Returns the outer XML with the node's namespace declarations inserted just before the
		/// first '&gt;'. The declarations use single quotes, and an empty prefix is written as the
		/// default xmlns.
		/// </summary>
		public string GetStartTag(string path)
		{
			// Return the string representation of the current XML node.

			MoveTo(path);
			string outerXml = GetOuterXml();
			int index = outerXml.IndexOf('>');
			string start = StringHelper.Substring(outerXml, 0, index);
			string rest = StringHelper.Substring(outerXml, index);

			// Iterate table of the current namespaces.
			PropertyMap namespaces = GetNodeAttributes();

			IReadable keys = namespaces.GetKeys();

			string declarations = "";
			while (keys.HasValue())
			{
				String prefix = (String)keys.GetValueObject();

				// Default namespace.
				if (prefix == null || prefix.Equals(""))
				{
					declarations = declarations + " xmlns='" + namespaces.Get(prefix) + "'";
				}
				else
				{
					declarations = declarations + " xmlns:" + prefix + "='" + namespaces.Get(prefix) + "'";
				}
			}

			return start + declarations + rest;
		}

		public PropertyMap GetAttributes(String path)
		{
			// Return the name-value pairs associated with the attributes of the current node.

			PropertyMap attributes = new PropertyMap();
			MoveTo(path);
			for (int count = GetAttributeCount(), i = 0; i < count; i++)
			{
				attributes.Put(GetAttributeName(i), GetAttributeValue(i));
			}

			return attributes;
		}

		/// <summary>
		/// The current node's own prefix and URI are added last. They replace any declared entry
		/// with the same prefix.
		/// </summary>
		public PropertyMap GetNodeAttributes()
		{
			// Retrieve the current namespaces in the same manner as attributes.

			PropertyMap namespaces = new PropertyMap();
			for (int count = GetPropertyCount(), i = 0; i < count; i++)
			{
				namespaces.Put(GetPropertyName(i), GetPropertyValue(i));
			}
			namespaces.Put(GetNodePrefix(), GetNodeNamespaceUri());
			return namespaces;
		}

		/// <summary>
		/// Flattens nested elements into columns named by joining ancestor names with "_". For
		/// example, city under address becomes "address_city" before aliasing.
		/// </summary>
		private void CollectChildValues(ObjectList3 paths, string parentName, String[] filter, PropertyMap row)
		{
			// Create a collection of XML values for each node collection.

			String prefix = "";

			if (!StringUtil.IsNullOrEmpty(parentName))
			{
				prefix = parentName + "_";
			}

			for (int i = 0; i < paths.GetCount(); i++)
			{
				MoveTo((String)paths.GetItem(i));

				if (ShouldOutputAll())
				{
					this.ReadColumn((string)paths.GetItem(i), "@" + prefix + GetNodeName() + "_", false, 0, row);
				}

				if (GetChildCount() > 0)
				{
					CollectChildValues(this.SelectPaths((string)paths.GetItem(i), ""), prefix + GetNodeName(), filter, row);
				}
				else
				{
					String column = ResolveAlias(Context, prefix + GetNodeName());
					String text = GetNodeText();
					if (text != null)
					{
						if (row.ContainsKey(column))
						{
							if (row.Get(column) is string)
							{
								ObjectList3 values = new ObjectList3();
								values.Add(row.Get(column));
								values.Add(text);
								row.Put(column, values);
							}
							else
							{
								((ObjectList3)row.Get(column)).Add(text);
							}
						}
						else
						{
							row.Put(column, text);
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads one column relative to parentPath into row and returns whether a matching
		/// attribute was found. Element text reads leave the return value false.
		/// </summary>
		private bool ReadColumn(String parentPath, String columnPath, bool rawXml, int index, PropertyMap row)
		{
			// Get an xPath statement relative to the parent xPath.
			// Retrieve data and package the specific data into the Row supplied.

			// The key, which is the column name for the column we're trying to return.
			ObjectList3 nodes = null;
			String path = columnPath;
			String value = null;
			bool found = false;
			string prefix = "";
			string name = "";

			if (columnPath.IndexOf('@') == - 1)
			{
				columnPath = columnPath.StartsWith("/") ? columnPath : "/" + columnPath;
			}

			MoveTo(parentPath);
			// A column path with no '/' after normalising names an attribute of the parent node
			// itself.
			if (columnPath.IndexOf('/') == - 1)
			{
				// Is the xPath statement just specifying an XML Attribute on the parent node?
				int at = columnPath.IndexOf('@');
				columnPath = StringHelper.Substring(columnPath, at + 1);

				string[] parts = StringUtil.Split(columnPath, ':');
				
				if (parts.Length > 1) 
				{
					prefix = parts[0];
					name = parts[1];
				} 
				else 
				{
					prefix = "";
					name = parts[0];
				}

				// In output-all mode the name part of the column path becomes a prefix, and every
				// attribute is taken. For column "@item_" an attribute "id" is stored as
				// "item_id".
				if (ShouldOutputAll())
				{
					prefix = name;
				}

				// If there is a specified Attribute with a matching local name and, if the prefix is specifed and matches.
				for (int i = 0; i < GetAttributeCount(); i++)
				{
					string attributeName = GetAttributeName(i);

					// Should the supplied prefix be used to disambiguate the node as well?
					if ((GetAttributePrefix(i).Equals(prefix) && GetAttributeName(i).Equals(name)) || ShouldOutputAll())
					{
						value = GetAttributeValue(i);
						name = attributeName;
						found = true;

						// The alias is resolved first, and a non-empty "attrname" value at this
						// index then overrides it. Raw XML columns keep the attribute's own name.
						if (!rawXml && Context != null) 
						{
							name = ResolveAlias(Context, name);

							if (!StringUtil.IsNullOrEmpty(Context.GetValueAt("attrname", index))) 
							{
								name = Context.GetValueAt("attrname", index);
							}
						}

						if (ShouldOutputAll())
						{
							name = prefix + name;
						}
						
						// Raw XML columns store the pair as text, such as id="5", under a
						// column-safe name.
						if (rawXml) 
						{
							name = StringUtil.ToColumnName(name);
							value = name + "=\"" + value + "\"";
						}

						if (row.Get(name) != null)
						{
							if (row.Get(name) is String) 
							{
								ObjectList3 values = new ObjectList3();
								values.Add(row.Get(name));
								values.Add(value);
								row.Put(name, values);
							} 
							else if (row.Get(name) is ObjectList3) 
							{
								((ObjectList3)row.Get(name)).Add(value);
							}
						} 
						else 
						{
							row.Put(name, value);
						}

						// Without output-all only the first matching attribute is used.
						if (!ShouldOutputAll()) 
						{
							break;
						}
					}
				}
			}
			else
			{
				// Supports pathing into XML, Element, Attribute.
				// NOTE: Uses xPath syntax when supplied.
				// ** Attribute default is to NOT modify the namespace. Delimit with '@' to activate.
				
				String lastStep = StringHelper.Substring(columnPath, columnPath.LastIndexOf('/') + 1);
				// In a nested path only a final step containing '@' is an attribute. Its prefix
				// must match exactly, and the empty string stands for none.
				bool isAttribute = true;
				int at = lastStep.IndexOf('@');
				if (at > - 1)
				{
					name = StringHelper.Substring(lastStep, at + 1);
					path = StringHelper.Substring(path, 0, path.LastIndexOf('/'));

					string[] parts = StringUtil.Split(name, ':');

					if (parts.Length > 1) 
					{
						prefix = parts[0];
						name = parts[1];
					} 
					else 
					{
						prefix = "";
						name = parts[0];
					}
				} 
				else 
				{
					isAttribute = false;
				}

				if (parentPath.EndsWith("/"))
				{
					parentPath = StringHelper.Substring(parentPath, 0, parentPath.Length - 1);
				}

				if (path.StartsWith("/"))
				{
					path = StringHelper.Substring(path, 1);
				}

				String fullPath = parentPath + "/" + path;
				nodes = ResolveNodePaths(fullPath);

				bool aliased = false;
				String alias = "";

				if (!rawXml && Context != null) 
				{
					String mapped = ResolveAlias(Context, name);

					if (!mapped.Equals(name)) 
					{
						alias = mapped;
						aliased = true;
					}

					String configured = Context.GetValueAt("attrname", index);

					if (!StringUtil.IsNullOrEmpty(configured)) 
					{
						alias = configured;
						aliased = true;
					}
				}

				for (int i = 0; i < nodes.GetCount(); i++)
				{
					MoveTo((string)nodes.GetItem(i));

					if (isAttribute)
					{
						// If the discovered node is an attribute, ensure that it matches the local name and prefix (if specified) of the specified node.
						for (int j = 0; j < GetAttributeCount(); j++)
						{
							if (GetAttributePrefix(j).Equals(prefix) && GetAttributeName(j).Equals(name))
							{
								value = GetAttributeValue(j);
								found = true;

								if (!rawXml)
								{
									break;
								}

								name = StringUtil.ToColumnName(name);
								value = name + "=\"" + value + "\"";
								break;
							}
						}
					}
					else
					{
						value = GetNodeText();
						if (rawXml)
						{
							value = GetOuterXml();
						}
					}

					// The column defaults to the column path without its leading marker. An alias
					// from the map or from "attrname" replaces it.
					string column = StringUtil.ToColumnName(TrimMarker(columnPath));
					
					if (aliased) 
					{
						column = alias;
					}

					if (row.Get(column) != null)
					{
						if (row.Get(column) is String)
						{
							ObjectList3 values = new ObjectList3();
							values.Add(row.Get(column));
							values.Add(value);
							row.Put(column, values);
						}
						else if (row.Get(column) is ObjectList3)
						{
							((ObjectList3)row.Get(column)).Add(value);
						}
					}
					else
					{
						row.Put(column, value);
					}
				}
			}

			return found;
		}

		public int CountMatches(String path)
		{
			// Counts concrete nodes matching the path, 0 when nothing matches.
			return ResolveNodePaths(path).GetCount();
		}

		public String GetRawXml(String path)
		{
			MoveTo(path);
			return GetOuterXml();
		}

		/// <summary>
		/// The config must contain exactly one '=', so values containing '=' throw. Only
		/// DefaultOutputAll is handled here, and everything else goes to the navigator. A value
		/// that does not parse as a boolean turns output-all off.
		/// </summary>
		public void ApplyConfig(String config)
		{
			String[] pair = StringUtil.Split(config, '=');

			if (pair.Length != 2)
			{
				throw new System.ArgumentException("The config must be a key-value pair.");
			}

			if (pair[0].ToLower().Equals("defaultoutputall"))
			{
				try
				{
					outputAll = ValueConverter3.ParseBool(pair[1]);
				}
				catch (MirorelException)
				{
					outputAll = false;
				}
			}
			else
			{
				((XmlNavigator2)Document).SetConfig(config);
			}
		}

		/// <summary>
		/// Output-all applies only while no attribute filter is set.
		/// </summary>
		public bool ShouldOutputAll()
		{
			// The XML semantics when retrieving AttributeValues and AttributeCollectiondefault to returning all attribtes.
			return outputAll && (attributeFilter == null || attributeFilter.Length == 0);
		}

		public string GetValue(string path, string attribute)
		{
			return GetValueWithDefault(path, attribute, "");
		}

		/// <summary>
		/// Returns an attribute value, or the node text when attribute is null or empty. It returns
		/// "" when the path does not exist. A non-null attribute replaces the attribute filter, and
		/// that filter stays in effect for later reads.
		/// </summary>
		public string GetValueWithDefault(string path, string attribute, string defaultValue)
		{
			string result = "";

			if (attribute != null)
			{
				attributeFilter = new String[1];
				if (!attribute.StartsWith("@"))
				{
					attribute = "@" + attribute;
				}

				attributeFilter[0] = attribute;
			}

			string prefix = null;
			string name = null;

			// processedRows : ObjectList3
			ObjectList3 matches = new ObjectList3();

			// PredicatedINSERT, if required.
			if (path.IndexOf("[@") > - 1)
			{
				String basePath = StringHelper.Substring(path, 0, path.IndexOf("[@"));
				name = StringHelper.Substring(path, path.IndexOf("[@") + 2);
				String expected = StringHelper.Substring(name, name.IndexOf('=') + 2, name.IndexOf(']') - 1);
				name = StringHelper.Substring(name, 0, name.IndexOf('='));

				// The predicate attribute is put first in the filter so every row read carries it
				// for the comparison below.
				String[] previous = attributeFilter;
				attributeFilter = new String[previous.Length + 1];
				attributeFilter[0] = "@" + name;

				for (int i = 1; i < attributeFilter.Length; i++)
				{
					attributeFilter[i] = previous[i - 1];
				}

				// Add all the matching nodes.
				ObjectList3 rows = ReadRecords(basePath);

				for (int i = 0; i < rows.GetCount(); i++)
				{
					PropertyMap row = (PropertyMap)rows.GetAt(i);
					if (row.ContainsKey(name) && row.Get(name).Equals(expected))
					{
						matches.Add(row);
					}
				}
			}
			else
			{
				// Normal path (ignore the matter of specified prefixes for now).
				if (!StringUtil.IsNullOrEmpty(attribute))
				{
					string[] parts = StringUtil.Split(attribute, ':');

					if (parts.Length > 1)
					{
						prefix = parts[0];

						// Handle paths that use .../Element/@attribute syntax.
						if (prefix.StartsWith("@"))
						{
							prefix = StringHelper.Substring(prefix, 1);
						}

						name = parts[1];
					}
					else
					{
						prefix = "";
						name = parts[0];
					}
				}

				if (!CheckPathExists(path))
				{
					return "";
				}

				MoveTo(path);

				if (StringUtil.IsNullOrEmpty(attribute)) // If this works, then get the value of the root node and 'return'.
				{
					result = GetNodeText();
				}
				else
				{
					for (int count = GetAttributeCount(), i = 0; i < count; i++)
					{
						// Prefixes are compared exactly, and "" is used when the attribute has
						// none. The name may be given with or without a leading '@'.
						if (GetAttributePrefix(i).Equals(prefix))
						{
							if (GetAttributeName(i).Equals(name) || GetAttributeName(i).Equals(TrimMarker(name)))
							{
								result = GetAttributeValue(i);
								return result;
							}
						}
					}
				}
			}

			// Return the processed rows.
			int rowCount = matches.GetCount();

			// Only rows that matched the predicate are read here. When several match, the value
			// from the last one is returned.
			for (int i = 0; i < rowCount; i++)
			{
				PropertyMap row = (PropertyMap)matches.GetAt(i);
				IReadable keys = row.GetKeys();
				while (keys.HasValue())
				{
					String key = (String)keys.GetValueObject();
					if (!StringUtil.IsNullOrEmpty(attribute))
					{
						if (key.Equals(attribute) || key.Equals(TrimMarker(attribute)))
						{
							result = (string)row.Get(key);
							break;
						}
					}
				}
			}

			return result ?? "";
		}

		/// <summary>
		/// Removes a single leading '@' or '/' only. Other names are returned unchanged.
		/// </summary>
		private string TrimMarker(string name)
		{
			if (!name.StartsWith("@") && !name.StartsWith("/"))
			{
				return name;
			}

			return StringHelper.Substring(name, 1);
		}

		/// <summary>
		/// Without a mapping the alias is the name with every namespace prefix dropped per "_"
		/// segment, so "ns:item_x:id" gives "item_id". A "map:&lt;name&gt;" input, with the name
		/// compared case-insensitively, replaces it with the mapped value.
		/// </summary>
		public string ResolveAlias(RequestContext3 context, string name)
		{
			// Check if a mapping has been delivered in the provider mappings collection.
			// Format is: prefix_attribute_attribute, no delimiter between the ...
			// Strip off any Namespaces.

			if (Context == null)
			{
				return name;
			}

			String alias = "";
			String[] parts = StringUtil.Split(name, '_');

			for (int i = 0; i < parts.Length; i++)
			{
				String[] segments = StringUtil.Split(parts[i], ':');
				if (i > 0)
				{
					alias += "_";
				}
				alias += segments[segments.Length - 1];
			}

			String[] patterns = {"map:*"};
			PropertyMap mappings = ReadValues(context, patterns);

			IReadable keys = mappings.GetKeys();

			while (keys.HasValue())
			{
				String key = (String)keys.GetValueObject();

				// Four characters are stripped to remove the "map:" prefix before comparing.
				if (name != null && key != null && name.ToLower().Equals(StringHelper.Substring(key, 4).ToLower()))
				{
					alias = (String)mappings.Get(key);
					break;
				}
			}

			return alias;
		}

		/// <summary>
		/// Gathers the input values whose names match any of the patterns. A key matched by several
		/// patterns keeps the last value read.
		/// </summary>
		public static PropertyMap ReadValues(RequestContext3 context, string[] patterns)
		{
			// Return a collection of provider properties.

			PropertyMap values = new PropertyMap();

			for (int i = 0; i < patterns.Length; i++)
			{
				foreach (string key in context.GetInputItem().GetNamesWithPrefix(patterns[i]))
				{
					string value = context.GetValue(key);
					values.Put(key, value);
				}
			}

			return values;
		}

		public void SetAttributeFilter(string[] filter)
		{
			attributeFilter = filter;
		}

		/// <summary>
		/// Copies values found at path into the context field named field plus "#". Every matching
		/// node writes to that field, so the last one remains. Errors while reading are swallowed.
		/// </summary>
		public void SetResponseValue(string field, string path, string attribute)
		{
			// Retrieves the data from Provider memory or memory populated by Internal construct
			// and inserts the data into the supplied Connection part.

			if (Document == null)
			{
				throw new WrappedException2("Internal error. xmlDoc must be initialized before calling GetValueFromResponse.");
			}

			// Nothing is written when the work item already has an "attrName" attribute.
			if (Context != null && Context.GetWorkItem().GetValue("attrName") != null)
			{
				return;
			}

			if (!StringUtil.IsNullOrEmpty(attribute))
			{
				attributeFilter = new String[1];
				if (!attribute.StartsWith("@"))
				{
					attribute = "@" + attribute;
				}
				attributeFilter[0] = attribute;
			}

			// Predicated INSERT.
			if (path.IndexOf("[@") > - 1)
			{
				try
				{
					String basePath = StringHelper.Substring(path, 0, path.IndexOf("[@"));
					String name = StringHelper.Substring(path, path.IndexOf("[@") + 2);

					String expected = StringHelper.Substring(name, name.IndexOf('=') + 2, name.IndexOf(']') - 1);
					name = StringHelper.Substring(name, 0, name.IndexOf('='));

					String[] previous = attributeFilter;
					attributeFilter = new String[previous.Length + 1];
					attributeFilter[0] = "@" + name;

					for (int i = 1; i < attributeFilter.Length; i++)
					{
						attributeFilter[i] = previous[i - 1];
					}

					// Add all the matching nodes to the row.
					ObjectList3 rows = ReadRecords(basePath);

					for (int i = 0; i < rows.GetCount(); i++)
					{
						PropertyMap row = (PropertyMap)rows.GetAt(i);
						if (row.ContainsKey(name))
						{
							bool matches = false;
							if (row.Get(name) is String)
							{
								matches = row.Get(name).Equals(expected);
							}
							else if (row.Get(name) is ObjectList3)
							{
								matches = ((ObjectList3)row.Get(name)).GetAt(0).Equals(expected);
							}

							if (matches)
							{
								if (StringUtil.IsNullOrEmpty(attribute))
								{
									// The row index plus one is used as the XPath position of the
									// node under the base path.
									MoveTo(basePath + "[" + (i + 1) + "]");
									Context.SetField(field + "#", GetNodeText());
								}
								else if (row.ContainsKey(TrimMarker(attribute)))
								{
									String value = (string)row.Get(TrimMarker(attribute));
									Context.SetField(field + "#", value);
								}
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}
			else
			{
				// Normal path (use all of the specified path and then extract ALL the Attributes of the (possibly non-unique) discovered nodes.
				// ignore the matter of specified prefixes for now).
				try
				{
					// The path is split at its last slash into a parent path and a child name, and
					// SelectPaths then finds every child with that name.
					int slash = path.LastIndexOf('/');
					String parentPath = StringHelper.Substring(path, 0, slash);
					String childName = StringHelper.Substring(path, slash + 1);
					MoveTo(parentPath);

					ObjectList3 nodes = SelectPaths(parentPath, childName);

					for (int i = 0; i < nodes.GetCount(); i++)
					{
						MoveTo((string)nodes.GetItem(i));

						if (StringUtil.IsNullOrEmpty(attribute)) // If this works, then get the value of the root node and 'return'.
						{
							Context.SetField(field + "#", GetNodeText());
						}
						else
						{
							for (int count = GetAttributeCount(), j = 0; j < count; j++)
							{
								if (GetAttributeName(j).Equals(attribute) || GetAttributeName(j).Equals(TrimMarker(attribute)))
								{
									Context.SetField(field + "#", GetAttributeValue(j));
								}
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Returns one map per node matching path. Each map keys that node's child names to the
		/// list of their inner XML, in document order. Nodes without children are omitted.
		/// </summary>
		public ObjectList3 GroupChildren(String path)
		{
			// Deliver ObjectList3 of PropertyMap discovered at specified path (non-root) in non-standard format.
			// "Flattened" means no attributes (keys) of ROW include prefix - that's in the key.

			// Non-unique nodes at the specified path.
			ObjectList3 result = new ObjectList3();
			ObjectList3 paths = ResolveNodePaths(path);

			for (int i = 0; i < paths.GetCount(); i++)
			{
				PropertyMap group = new PropertyMap();
				ObjectList3 children = SelectPaths((String)paths.GetItem(i), "");
				for (int j = 0; j < children.GetCount(); j++)
				{
					MoveTo((String)children.GetItem(j));
					if (group.Get(GetNodeName()) == null)
					{
						group.Put(GetNodeName(), new ObjectList3());
					}

					((ObjectList3)group.Get(GetNodeName())).Add(GetInnerXml((String)children.GetItem(j)));
				}

				if (group.GetCount() > 0)
				{
					result.Add(group);
				}
			}

			return result;
		}

		/// <summary>
		/// Describes the node or attribute at path as metadata rows with the keys innerxml, name,
		/// nodetype, outerxml, value, rss:description and rss:title. The root is a single "Root"
		/// row.
		/// </summary>
		public ObjectList3 GetNodeDetails(String path)
		{
			// Return array of intrinsics for specified path (standard metadata type of query).
			// Ignores prefixes and namespaces - BE CAREFUL!

			ObjectList3 details = new ObjectList3();

			if (path.Equals("/"))
			{
				MoveTo("/");
				PropertyMap root = new PropertyMap();
				String innerXml = GetInnerXml("/");

				root.Put("innerxml", innerXml);
				root.Put("name", "");
				root.Put("nodetype", "Root");
				root.Put("outerxml", GetOuterXml());
				String text = GetTextContent("/");
				root.Put("value", text);
				root.Put("rss:description", "Root:  = " + text);
				root.Put("rss:title", "Root:");
				details.Add(root);

				return details;
			}

			String nodePath = path;
			String name = null;
			bool isAttribute = false;
			int at = path.LastIndexOf('@');
			if (at > - 1)
			{
				nodePath = StringHelper.Substring(path, 0, at);
				name = StringHelper.Substring(path, at + 1, path.Length);
				isAttribute = true;
			}

			if (nodePath.EndsWith("/") && nodePath.Length > 1)
			{
				nodePath = StringHelper.Substring(nodePath, 0, nodePath.Length - 1);
			}

			int position = - 1;
			int bracket = nodePath.LastIndexOf('[');

			String indexedName = "";

			// A trailing "[n]" restricts the output to the n-th sibling with that name. Without
			// it, or when n does not parse, position stays -1 and all siblings are described.
			if (bracket > - 1 && nodePath.EndsWith("]"))
			{
				int closing = nodePath.LastIndexOf(']');
				if (closing > bracket)
				{
					String index = StringHelper.Substring(nodePath, bracket + 1, closing);
					indexedName = StringHelper.Substring(nodePath, nodePath.LastIndexOf('/') + 1, bracket);

					try
					{
						position = int.Parse(index);
					}
					catch (FormatException)
					{
					}
				}
			}

			MoveTo(nodePath);

			if (name == null)
			{
				if (nodePath.LastIndexOf('/') == 0)
				{
					name = "";
				}
				else
				{
					name = GetNodeName();
				}
			}

			String currentParent = GetParentPath(GetCurrentPath());
			String parentPath = GetParentPath(nodePath);

			ObjectList3 siblings = SelectPaths(parentPath, isAttribute ? "" : name);

			if (!isAttribute)
			{
				MoveTo(nodePath);
				name = GetNodeName();
			}

			int count = siblings.GetCount();
			int matched = 0;
			
			for (int i = 0; i < count; i++)
			{
				String siblingPath = (string)siblings.GetAt(i);
				
				if (!parentPath.Equals("/"))
				{
					// Sibling paths are rewritten from the navigator's own form of the parent path
					// to the caller's form, so the paths given back match the input.
					siblingPath = siblingPath.Replace(currentParent, parentPath);
				}

				MoveTo(siblingPath);

				if (GetNodeName().Equals(indexedName))
				{
					matched++;
				}

				if (position <= - 1 || matched == position)
				{
					if (isAttribute)
					{
						for (int attrCount = GetAttributeCount(), j = 0; j < attrCount; j++)
						{
							String attrName = GetAttributeName(j);
							if (StringHelper.EqualsIgnoreCase(attrName, name))
							{
								PropertyMap detail = new PropertyMap();
								String attrValue = GetAttributeValue(j);

								detail.Put("innerxml", attrValue);
								detail.Put("name", attrName);
								String kind = "Attribute";
								detail.Put("nodetype", kind);
								detail.Put("outerxml", attrName + "=\"" + attrValue + "\"");
								detail.Put("value", attrValue);
								detail.Put("rss:description", kind + ": " + attrName + " = " + attrValue);
								detail.Put("rss:title", kind + ": " + attrName);

								details.Add(detail);
							}
						}
					}
					else
					{
						String value = GetTextContent(siblingPath);
						String inner = GetInnerXml(siblingPath);

						MoveTo(siblingPath);
						PropertyMap detail = new PropertyMap();
						detail.Put("innerxml", inner);
						detail.Put("name", name);

						string kind;
						if (name.StartsWith("@"))
						{
							kind = "Attribute";
						} 
						else 
						{
							kind = "Element";
						}

						detail.Put("nodetype", kind);
						detail.Put("outerxml", GetOuterXml());
						detail.Put("value", value);
						detail.Put("rss:description", kind + ": " + name + " = " + value);
						detail.Put("rss:title", kind + ": " + name);

						details.Add(detail);
					}
				}
			}
			
			return details;
		}

		/// <summary>
		/// A leaf returns its text. Otherwise the result is each child's outer XML with a space
		/// before each one, so it starts with a space.
		/// </summary>
		public String GetInnerXml(String path)
		{
			// Return the inner XML of the child nodes at the specified path.

			string xml = "";
			ObjectList3 children = SelectPaths(path, "");
			if (children.GetCount() == 0)
			{
				xml = GetNodeText();
			}

			for (int i = 0; i < children.GetCount(); i++)
			{
				String child = (String)children.GetAt(i);
				MoveTo(child);
				String outer = GetOuterXml();

				xml = xml + " " + outer;
			}

			return xml;
		}

		public String GetTextContent(String path)
		{
			// Return the string of all inner text in child nodes.

			return CollectText(path, true);
		}

		/// <summary>
		/// Concatenates text depth-first with no separators. A node's own text is used only when it
		/// is the starting node and has no element children.
		/// </summary>
		private String CollectText(String path, bool includeOwn)
		{
			MoveTo(path);

			String text = "";
			ObjectList3 children = SelectPaths(path, "");

			if (children.GetCount() == 0 & includeOwn) 
			{
				text = GetNodeText();
			}

			for (int i = 0; i < children.GetCount(); i++)
			{
				String child = (String)children.GetAt(i);
				MoveTo(child);
				String value = GetNodeText();

				if (value != null && !value.Equals(""))
				{
					text = text + value;
				}

				text = text + CollectText(child, false);
			}

			return text;
		}

		public ObjectList3 GetRows(String path)
		{
			// Return an array of PropertyMap of the results including namespaces from the xPath specified.

			return GetFilteredRows(path, null);
		}

		/// <summary>
		/// The root or an empty path returns no rows. Each row holds a node's attributes, filtered
		/// by names ignoring case when names is given. Nodes with nothing left are dropped.
		/// </summary>
		public ObjectList3 GetFilteredRows(String path, String[] names)
		{
			// Return an array of PropertyMap of the results including namespaces from the xPath specified.

			ObjectList3 rows = new ObjectList3();

			if (path.Equals("/") || path.Equals(""))
			{
				return rows;
			}

			// Look for a specified tag/element (obvious filter), and exclude XML nodes. 
			// These tags are specific to Json queries.
			ObjectList3 paths = ResolveNodePaths(path);
			for (int count = paths.GetCount(), i = 0; i < count; i++)
			{
				PropertyMap attributes = GetAttributes((string)paths.GetAt(i));

				IReadable keys = attributes.GetKeys();
				PropertyMap row = new PropertyMap();

				while (keys.HasValue())
				{
					string key = (string)keys.GetValueObject();
					
					bool include = false;
					if (names == null)
					{
						include = true;
					}
					else
					{
						for (int j = 0; j < names.Length; j++)
						{
							if (StringHelper.EqualsIgnoreCase(key, names[j]))
							{
								include = true;
								break;
							}
						}
					}

					if (include)
					{
						row.Put(key, attributes.Get(key));
					}
				}

				if (row.GetCount() > 0)
				{
					rows.Add(row);
				}
			}

			return rows;
		}

		#region Zippable

		/// <summary>
		///  Returns the number of attributes on the current XML node.
		/// </summary>
		public virtual int GetAttributeCount()
		{
			return ((XmlNavigator2)Document).GetAttributeCount();
		}

		/// <summary>
		///  Returns the name of the attribute at the specified index.
		/// </summary>
		public virtual String GetAttributeName(int index)
		{
			return ((XmlNavigator2)Document).GetAttributeName(index);
		}

		/// <summary>
		///  Returns the local-name of the attribute at the specified index.
		/// </summary>
		public virtual String GetAttributeQualifier(int index)
		{
			return ((XmlNavigator2)Document).GetAttributeLocalName(index);
		}

		/// <summary>
		///  Returns the prefix of the attribute at the specified index.
		/// </summary>
		public virtual String GetAttributePrefix(int index)
		{
			return ((XmlNavigator2)Document).GetAttributePrefix(index);
		}

		/// <summary>
		///  Returns the value of the attribute at the specified index.
		/// </summary>
		public virtual String GetAttributeValue(int index)
		{
			return ((XmlNavigator2)Document).GetAttributeValue(index);
		}

		/// <summary>
		///  Returns the number of children (elements/comments/evdefen etc.) of the current XML node.
		/// </summary>
		public virtual int GetChildCount()
		{
			return ((XmlNavigator2)Document).GetChildCount();
		}

		/// <summary>
		///  Returns the name of the child at the specified index.
		/// </summary>
		public virtual String GetChildName(int index)
		{
			return ((XmlNavigator2)Document).GetChildName(index);
		}

		/// <summary>
		///  Returns the namespace of the child at the specified index.
		/// </summary>
		public virtual String GetChildNamespace(int index)
		{
			return ((XmlNavigator2)Document).GetChildNamespace(index);
		}

		/// <summary>
		///  Returns the prefix of the child at the specified index.
		/// </summary>
		public virtual String GetChildPrefix(int index)
		{
			return ((XmlNavigator2)Document).GetChildPrefix(index);
		}

		/// <summary>
		///  Returns the node type of the child at the specified index.
		/// </summary>
		public virtual String GetChildValue(int index)
		{
			return ((XmlNavigator2)Document).GetChildText(index);
		}

		/// <summary>
		///  Returns the name of this XML node.
		/// </summary>
		public virtual String GetNodeName()
		{
			return ((XmlNavigator2)Document).GetNodeName();
		}

		/// <summary>
		///  Returns the namespace of the current XML node.
		/// </summary>
		public virtual String GetNodeNamespaceUri()
		{
			return ((XmlNavigator2)Document).GetNamespaceUri();
		}

		/// <summary>
		///  Returns the kind of the current XML node.
		/// </summary>
		public virtual String GetNodeKind()
		{
			return ((XmlNavigator2)Document).GetNodeType();
		}

		/// <summary>
		///  Returns the XPath of the current XML node.
		/// </summary>
		public virtual String GetCurrentPath()
		{
			return ((XmlNavigator2)Document).GetXPath();
		}

		/// <summary>
		///  Selects a node to use as the current node.
		///  Consult the documentation for a description of XPath support.
		/// </summary>
		/// <param name="path">A full XPath expression.</param>
		public virtual void MoveTo(string path)
		{
			((XmlNavigator2)Document).MoveTo(path);
		}

		/// <summary>
		/// Returns true if the specified XPath points to an existing node, or false if it does not.
		/// </summary>
		/// <param name="path">The XPath to check.</param>
		public virtual bool CheckPathExists(string path)
		{
			// Existence is checked through the "HasXPath" config. A reply that is not a boolean
			// counts as false.
			return StringUtil.ToBoolean(((XmlNavigator2)Document).SetConfig("HasXPath=" + path), false);
		}

		/// <summary>
		///  Returns the prefix of the current XML node.
		/// </summary>
		public virtual String GetNodePrefix()
		{
			return ((XmlNavigator2)Document).GetPrefix();
		}

		public virtual String GetOuterXml()
		{
			return ((XmlNavigator2)Document).GetOuterXml();
		}

		public virtual String GetNodeText()
		{
			// Returns the value of a TextNode, e.g. <Document>This is the text.</Document>
			// Part of the inner XML of a Document "This is the text." is the Value
			// of the TextNode.
			 return ((XmlNavigator2)Document).GetText();
		}

		/// <summary>
		///  Returns the name of the namespace definition (the part after the colon).
		/// </summary>
		public virtual String GetPropertyName(int index)
		{
			return ((XmlNavigator2)Document).GetNamespacePrefix(index);
		}

		/// <summary>
		///  Returns the number of namespace definitions on the current XML node.
		/// </summary>
		public virtual int GetPropertyCount()
		{
			return ((XmlNavigator2)Document).GetNamespaceCount();
		}

		/// <summary>
		///  Returns the URI of the namespace definition at the specified index.
		/// </summary>
		public virtual String GetPropertyValue(int index)
		{
			return ((XmlNavigator2)Document).GetNamespaceUri(index);
		}
		#endregion

		public static String RootPath = "/";
	}
}
