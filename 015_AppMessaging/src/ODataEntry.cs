/*
 * Represents one OData entry read either from a JSON payload node or from an Atom XML element, and
 * writes it back as JSON bytes or as an Atom entry document. Each public getter checks isJson and
 * either reads the JSON node or calls the XML reader inherited from FeedEntry. Properties are
 * flattened into EntryProperty items whose slash-separated names mirror the nesting. The property
 * and link lists are built lazily, cached in fields shared by both paths, and dropped by
 * SetProperty and ResetCachedState. The ETag and edit link are filled as a side effect of reading
 * links.
 */
using System;
using System.Text;

namespace App.Messaging
{
    internal sealed class ODataEntry : FeedEntry
	{
		/// <summary>
		/// Shared by the JSON and XML readers; null means not built yet.
		/// </summary>
		private ObjectList properties;

		private ObjectList links;

		private string editLink;

		private string etag;

		private string basePath;

		private bool isJson;

		/// <summary>
		/// Set only by the JSON constructor; the XML path reads rootNode from the base instead.
		/// </summary>
		private JsonPathNode jsonNode;

		/// <summary>
		/// Used as the key when an identity is built from the context URL.
		/// </summary>
		private int ordinal;

		private string contextUrl;

		private string entryId = "";

		/// <summary>
		/// One of MetadataMinimal, MetadataFull or MetadataNone; only MetadataFull changes how
		/// GetIdentity works.
		/// </summary>
		private int metadataLevel = MetadataMinimal;

		internal ODataEntry(JsonPathNode node, int ordinal, string entryId, string basePath, int metadataLevel, string contextUrl, string editLink)
		{
			this.basePath = basePath;
			jsonNode = node;
			this.ordinal = ordinal;
			this.entryId = entryId;
			this.metadataLevel = metadataLevel;
			this.contextUrl = contextUrl;
			this.editLink = editLink;
			isJson = true;
		}

		/// <summary>
		/// Searches the content type for the odata.metadata parameter, checking "full" first. Any
		/// other or missing value gives minimal, and "application/json;odata.metadata=none" gives
		/// MetadataNone. A null contentType throws NullReferenceException.
		/// </summary>
		public static int DetectMetadataLevel(string contentType)
		{
			if (contentType.IndexOf("odata.metadata=full") >= 0)
			{
				return MetadataFull;
			}
			if (contentType.IndexOf("odata.metadata=none") >= 0)
			{
				return MetadataNone;
			}
			return MetadataMinimal;
		}

		/// <summary>
		/// Returns true only for entries built by the JSON constructor.
		/// </summary>
		public bool IsAtom()
		{
			return isJson;
		}

		public string GetProperty(string name)
		{
			if (isJson)
			{
				return this.GetJsonValue(name);
			}
			return GetXmlProperty(name);
		}

		public string GetIdentity()
		{
			if (isJson)
			{
				// With full metadata the payload carries @odata.id; otherwise the identity is
				// derived from the context URL and the ordinal.
				if (metadataLevel == MetadataFull)
				{
					return this.GetJsonValue(IdKey);
				}
				return BuildIdentityFromContext();
			}
			return GetXmlIdentity();
		}

		public string GetTitle()
		{
			if (isJson)
			{
				return this.GetJsonValue(TitleKey);
			}
			return GetXmlTitle();
		}

		public string GetEntryId()
		{
			if (isJson)
			{
				return entryId;
			}
			return GetXmlEntryId();
		}

		public string GetTypeName()
		{
			if (isJson)
			{
				return this.GetJsonValue(TypeKey);
			}
			return GetXmlTypeName();
		}

		public ObjectList GetLinks()
		{
			if (isJson)
			{
				return ReadLinks();
			}
			return ReadXmlLinks();
		}

		public ObjectList GetProperties()
		{
			if (isJson)
			{
				return this.LoadProperties();
			}
			return GetPropertiesFromContent();
		}

		/// <summary>
		/// Builds the list once from the JSON node; later calls return the cached list, which may
		/// be one that GetPropertiesFromContent built. With no cache and no JSON node, null is
		/// returned.
		/// </summary>
		public ObjectList LoadProperties()
		{
			if (properties == null && jsonNode != null)
			{
				properties = new ObjectList();
				if (jsonNode != null)
				{
					this.CollectJsonProperties(jsonNode, "");
				}
			}
			return properties;
		}

		/// <summary>
		/// For JSON entries nothing is added to the list: the scan over top-level annotation
		/// children only fills editLink and etag. The first ETag found wins, because etag is set
		/// only while it is empty.
		/// </summary>
		public ObjectList ReadLinks()
		{
			if (links == null)
			{
				links = new ObjectList();
				if (jsonNode != null)
				{
					for (JsonPathNode child = jsonNode.GetFirstChild(); child != null; child = child.GetNextSibling())
					{
						string name = child.GetName();
						string value = child.GetValueText();
						if (!StringUtil2.IsNullOrEmpty(name) && name[0] == '@')
						{
							if (name.Equals(EditLinkKey))
							{
								editLink = value;
								// The ETag is looked up in this child and the siblings after it,
								// so an @odata.etag placed before @odata.editLink is not found
								// here.
								string linkEtag = FindSiblingValue(child, EtagKey);
								if (!ClientEngine.IsEmpty(linkEtag) && ClientEngine.IsEmpty(etag))
								{
									etag = linkEtag;
								}
							}
							else if (name.Equals(MediaEditLinkKey))
							{
								string mediaEtag = FindSiblingValue(child, MediaEtagKey);
								if (!ClientEngine.IsEmpty(mediaEtag) && ClientEngine.IsEmpty(etag))
								{
									etag = mediaEtag;
								}
							}
						}
					}
				}
			}
			return links;
		}

		/// <summary>
		/// Returns the value of the first node at or after start with exactly that name, or null
		/// when there is none.
		/// </summary>
		private string FindSiblingValue(JsonPathNode start, string name)
		{
			for (JsonPathNode node = start; node != null; node = node.GetNextSibling())
			{
				if (node.GetName().Equals(name))
				{
					return node.GetValueText();
				}
			}
			return null;
		}

		/// <summary>
		/// Example with ordinal 3: "svc/$metadata#Customers" gives "svc/Customers(3)", and
		/// "svc/$metadata#Customers/$entity" gives "svc/Customers(3)/$entity", the key going before
		/// the first slash after the marker. No context URL, or no marker in it, yields "".
		/// </summary>
		private string BuildIdentityFromContext()
		{
			if (StringUtil2.IsNullOrEmpty(contextUrl))
			{
				return "";
			}
			int markerIndex = contextUrl.IndexOf(MetadataMarker);
			if (markerIndex >= 0)
			{
				int end = contextUrl.IndexOf('/', markerIndex);
				if (end < 0)
				{
					end = contextUrl.Length;
				}
				StringBuilder builder = new StringBuilder();
				builder.Append(StringUtil2.Substring(contextUrl, 0, markerIndex));
				builder.Append(StringUtil2.Substring(contextUrl, markerIndex + MetadataMarker.Length, end));
				builder.Append('(');
				builder.Append(ordinal);
				builder.Append(')');
				builder.Append(StringUtil2.Substring(contextUrl, end));
				return builder.ToString();
			}
			return "";
		}

		/// <summary>
		/// A missing child gives "" rather than null.
		/// </summary>
		private string GetJsonValue(string name)
		{
			JsonPathNode node = jsonNode.FindChild(name);
			if (node == null)
			{
				return "";
			}
			return node.GetValueText();
		}

		/// <summary>
		/// Flattens the JSON tree into EntryProperty items. A node with children is recursed into
		/// with its name appended to the path, and each leaf becomes a property named by the path
		/// plus its own name.
		/// </summary>
		private void CollectJsonProperties(JsonPathNode node, string path)
		{
			if (node == null)
			{
				return;
			}
			int arrayIndex = 0;
			string prefix = path;
			if (!ClientEngine.IsEmpty(prefix))
			{
				// For a node whose GetLevel() is 1 and whose path is not empty, the children get
				// bracketed indexes. With path "Items" the first child's prefix is "Items/[1]",
				// and the update after each child gives the next one "Items/[2]".
				if (node.GetLevel() == 1)
				{
					prefix = string.Concat(new object[]
					{
						prefix,
						"/[",
						arrayIndex = arrayIndex + 1,
						"]"
					});
				}
				else if (!path.EndsWith("/"))
				{
					prefix += "/";
				}
			}
			JsonPathNode child = node.GetFirstChild();
			string annotatedName = null;
			string annotatedType = null;
			string typeName = null;
			while (child != null)
			{
				if (child.GetChildCount() > 0)
				{
					this.CollectJsonProperties(child, prefix + child.GetName());
				}
				else
				{
					string name = child.GetName();
					// Annotations on the entry itself, such as @odata.etag, are skipped.
					if (!StringUtil2.IsNullOrEmpty(name) && name[0] == '@')
					{
						child = child.GetNextSibling();
						continue;
					}
					int at = name.IndexOf('@');
					if (at > 0)
					{
						annotatedName = StringUtil2.Substring(name, 0, at);
						if (StringUtil2.Substring(name, at).Equals("@odata.type"))
						{
							annotatedType = child.GetValueText();
						}
						child = child.GetNextSibling();
						continue;
					}
					if (annotatedName != null && name.Equals(annotatedName))
					{
						typeName = annotatedType;
						if (typeName != null && typeName.StartsWith("#"))
						{
							typeName = StringUtil2.Substring(typeName, 1);
						}
						annotatedName = null;
						annotatedType = null;
					}
					else
					{
						// Leaves without an annotation get their type from GetLevel(): 3 gives
						// "Int32", 4 gives "Boolean" and anything else gives no type.
						switch (child.GetLevel())
						{
						case 3:
							typeName = "Int32";
							break;
						case 4:
							typeName = "Boolean";
							break;
						default:
							typeName = null;
							break;
						}
					}
					string value = child.GetValueText();
					EntryProperty property = new EntryProperty();
					property.SetName(prefix + name);
					property.SetValue(value);
					// Called after SetValue so the flag is kept. A value matching "null" by
					// ClientEngine.SameText marks the property null and empties its value.
					property.SetIsNull(ClientEngine.SameText(value, "null"));
					property.SetTypeName(typeName);
					// basePath is prefixed only to the full path, not to the name.
					property.SetFullPath(basePath + prefix + name);
					property.SetAttributes(null);
					properties.Add(property);
				}
				if (arrayIndex > 0)
				{
					prefix = string.Concat(new object[]
					{
						path,
						"/[",
						arrayIndex = arrayIndex + 1,
						"]"
					});
				}
				child = child.GetNextSibling();
			}
		}

		internal ODataEntry()
		{
		}

		internal ODataEntry(XmlNode2 entryNode, XmlNode2 feedNode, int position, string path, string basePath) : base(entryNode, feedNode, position, path)
		{
			this.basePath = basePath;
		}

		/// <summary>
		/// etag is set to "" before GetLinks, so null keeps meaning "not looked up" and the link
		/// scan, which fills only an empty etag, can fill it. If the link list is already cached,
		/// GetLinks does not scan again and "" stays.
		/// </summary>
		public string GetETag()
		{
			if (etag == null)
			{
				etag = "";
				GetLinks();
			}
			return etag;
		}

		public void SetETag(string value)
		{
			etag = value;
		}

		/// <summary>
		/// Same pattern as GetETag; a JSON entry built with a non-null edit link skips the lookup.
		/// </summary>
		public string GetEditLink()
		{
			if (editLink == null)
			{
				editLink = "";
				GetLinks();
			}
			return editLink;
		}

		/// <summary>
		/// Clears the cached property and link lists so that they are rebuilt from the new content.
		/// A JSON entry keeps its ETag and edit link, which come from its JSON node, not the text.
		/// </summary>
		public override void ResetCachedState(string text)
		{
			base.ResetCachedState(text);
			properties = null;
			links = null;
			if (!isJson)
			{
				etag = null;
				editLink = null;
			}
		}

		/// <summary>
		/// Part 0 joins the author name and the base IsAtom() text as "N &lt;E&gt;", dropping
		/// either piece when it is empty, so both empty gives "". Part 1 is the name alone, part 2
		/// the second text alone, and any other part gives "".
		/// </summary>
		public string GetDisplayValue(int part)
		{
			if (part == 0)
			{
				string result = "";
				string authorName = this.GetAuthorName();
				string authorEmail = base.IsAtom();
				if (!ClientEngine.IsEmpty(authorName))
				{
					result += authorName;
				}
				if (!ClientEngine.IsEmpty(authorEmail))
				{
					result += " <";
					result += authorEmail;
					result += ">";
				}
				return result;
			}
			if (part == 1)
			{
				return this.GetAuthorName();
			}
			if (part == 2)
			{
				return base.IsAtom();
			}
			return "";
		}

		public void SetDisplayValue(int part, string value)
		{
			if (part == 0)
			{
				// Splits "N <E>" at " <" (index 1) and ">" (index 4). "N" goes to SetAuthorName
				// and "E", from index 3 up to 4, goes to base.GetProperty. Without both markers
				// the whole value becomes the name and "" is passed on.
				int open = value.IndexOf(" <");
				int close = value.IndexOf(">");
				if (open == -1 || close == -1)
				{
					base.SetAuthorName(value);
					base.GetProperty("");
					return;
				}
				base.SetAuthorName(StringUtil2.Substring(value, 0, open));
				base.GetProperty(StringUtil2.Substring(value, open + 2, close));
				return;
			}
			else
			{
				if (part == 1)
				{
					base.SetAuthorName(value);
					return;
				}
				if (part == 2)
				{
					base.GetProperty(value);
					return;
				}
				return;
			}
		}

		/// <summary>
		/// Scans the entry element's link children. A rel value starting with the schemas prefix
		/// tested here becomes an AtomLink item, and "edit" sets the edit link. Both "edit" and
		/// "edit-media" supply the ETag, but only while it is still empty.
		/// </summary>
		public ObjectList ReadXmlLinks()
		{
			if (links == null)
			{
				links = new ObjectList();
				if (rootNode != null)
				{
					for (XmlNode2 child = rootNode.GetFirstChild(); child != null; child = child.GetNextSibling())
					{
						if (ClientEngine.SameText("link", child.GetLocalName()))
						{
							string relation = this.GetAttribute(child, "rel");
							string href = this.GetAttribute(child, "href");
							if (relation != null)
							{
								if (relation.StartsWith("http://schemas.microsoft.com"))
								{
									links.Add(new AtomLink(this.GetAttribute(child, TitleName), href, relation));
								}
								else if (relation.Equals("edit"))
								{
									editLink = href;
									if (!ClientEngine.IsEmpty(this.GetAttribute(child, "etag")) && ClientEngine.IsEmpty(etag))
									{
										etag = this.GetAttribute(child, "etag");
									}
								}
								else if (relation.Equals("edit-media") && !ClientEngine.IsEmpty(this.GetAttribute(child, "etag")) && ClientEngine.IsEmpty(etag))
								{
									etag = this.GetAttribute(child, "etag");
								}
							}
						}
					}
				}
			}
			return links;
		}

		/// <summary>
		/// Needs a JSON node or a property list already cached by GetProperties, since otherwise
		/// LoadProperties leaves properties null. GetPrimitiveKind maps each property's type name
		/// to the code JsonPayloadWriter uses for quoting.
		/// </summary>
		public byte[] WriteJsonBytes()
		{
			JsonPayloadWriter writer = new JsonPayloadWriter();
			this.LoadProperties();
			ObjectList pending = new ObjectList();
			for (int i = 0; i < properties.Count(); i++)
			{
				EntryProperty property = (EntryProperty)properties.Get(i);
				PendingProperty item = new PendingProperty(property.GetName(), property.GetValue(), property.GetPrimitiveKind());
				pending.Add(item);
			}
			return writer.WriteEntry(pending);
		}

		/// <summary>
		/// Writes an Atom entry with an id when present, a title, a summary when present, an
		/// author, links when includeLinks is set, and a category from the type name. A content
		/// element then holds the properties as nested data elements. Version 2 selects the
		/// version-2 data, metadata and scheme namespaces, and any other version selects the older
		/// ones.
		/// </summary>
		public byte[] WriteAtom(ObjectList namespaces, bool includeLinks, int version)
		{
			XmlWriter writer = new XmlWriter(null, new object());
			writer.SetIndent(" ");
			string metadataNamespace = GetMetadataNamespace(version);
			string dataNamespace = this.GetDataNamespace(version);
			// Without namespaces, the Atom default, d for data and m for metadata are used; an
			// empty list passed in is filled in place.
			if (namespaces == null || namespaces.Count() <= 0)
			{
				if (namespaces == null)
				{
					namespaces = new ObjectList();
				}
				namespaces.Add(new XmlAttribute("http://www.w3.org/2005/Atom", ""));
				namespaces.Add(new XmlAttribute(dataNamespace, "d"));
				namespaces.Add(new XmlAttribute(metadataNamespace, "m"));
			}
			string atomPrefix = "";
			string dataPrefix = "";
			string metadataPrefix = "";
			writer.WriteDeclaration("1.0", true, true);
			// An empty root namespace is set to Atom on rootNode itself, so the change stays with
			// the entry.
			if (ClientEngine.IsEmpty(rootNode.GetValue()))
			{
				rootNode.SetValue("http://www.w3.org/2005/Atom");
			}
			writer.StartElement(rootNode.GetName(), rootNode.GetValue());
			string text;
			for (int i = 0; i < namespaces.Count(); i++)
			{
				XmlAttribute ns = (XmlAttribute)namespaces.Get(i);
				string attributeName = "xmlns";
				if (!ClientEngine.IsEmpty(ns.GetName()))
				{
					attributeName = attributeName + ":" + ns.GetName();
				}
				writer.WriteAttribute(attributeName, "", ns.GetValue());
				// Prefixes are taken from the namespace list by matching values, so a caller may
				// choose other prefixes. A namespace missing from the list leaves its prefix empty
				// and its elements unprefixed.
				if (ClientEngine.SameText(ns.GetValue(), "http://www.w3.org/2005/Atom"))
				{
					atomPrefix = ns.GetName();
				}
				else if (ClientEngine.SameText(ns.GetValue(), dataNamespace))
				{
					dataPrefix = ns.GetName();
				}
				else if (ClientEngine.SameText(ns.GetValue(), metadataNamespace))
				{
					metadataPrefix = ns.GetName();
				}
			}
			if (!ClientEngine.IsEmpty(atomPrefix))
			{
				atomPrefix += ":";
			}
			if (!ClientEngine.IsEmpty(dataPrefix))
			{
				dataPrefix += ":";
			}
			if (!ClientEngine.IsEmpty(metadataPrefix))
			{
				metadataPrefix += ":";
			}
			text = this.GetIdentity();
			if (!ClientEngine.IsEmpty(text))
			{
				writer.WriteElement(atomPrefix + FeedEntry.IdName, "http://www.w3.org/2005/Atom", text);
			}
			writer.StartElement(atomPrefix + TitleName, "http://www.w3.org/2005/Atom");
			writer.WriteAttribute("type", "http://www.w3.org/2005/Atom", "text");
			writer.WriteText(GetTitle());
			writer.EndElement();
			text = GetSummary();
			if (!ClientEngine.IsEmpty(text))
			{
				writer.StartElement(atomPrefix + SummaryName, "http://www.w3.org/2005/Atom");
				writer.WriteAttribute("type", "http://www.w3.org/2005/Atom", "text");
				writer.WriteText(text);
				writer.EndElement();
			}
			text = base.IsAtom();
			writer.StartElement(atomPrefix + "author", "http://www.w3.org/2005/Atom");
			writer.WriteElement(atomPrefix + "name", "http://www.w3.org/2005/Atom", this.GetAuthorName());
			if (!ClientEngine.IsEmpty(text))
			{
				writer.WriteElement(atomPrefix + "email", "http://www.w3.org/2005/Atom", text);
			}
			writer.EndElement();
			if (includeLinks)
			{
				// GetLinks builds the link list if needed. For JSON entries the list is empty, so
				// no link elements are written.
				GetLinks();
				for (int i = 0; i < links.Count(); i++)
				{
					AtomLink link = (AtomLink)links.Get(i);
					writer.StartElement(atomPrefix + "link", "http://www.w3.org/2005/Atom");
					writer.WriteAttribute("rel", "http://www.w3.org/2005/Atom", link.GetRelation());
					writer.WriteAttribute(TitleName, "http://www.w3.org/2005/Atom", link.GetTitle());
					writer.WriteAttribute("href", "http://www.w3.org/2005/Atom", link.GetHref());
					writer.WriteAttribute("type", "http://www.w3.org/2005/Atom", "application/atom+xml;type=entry");
					writer.EndElement();
				}
			}
			text = this.GetTypeName();
			// A leading # on the type name, as in JSON @odata.type values, is removed before it
			// becomes the category term.
			if (!ClientEngine.IsEmpty(text) && text[0] == '#')
			{
				text = StringUtil2.Substring(text, 1);
			}
			if (!ClientEngine.IsEmpty(text))
			{
				writer.StartElement(atomPrefix + "category", "http://www.w3.org/2005/Atom");
				writer.WriteAttribute("term", "http://www.w3.org/2005/Atom", text);
				writer.WriteAttribute("scheme", "http://www.w3.org/2005/Atom", this.GetSchemeNamespace(version));
				writer.EndElement();
			}
			writer.StartElement(atomPrefix + "content", "http://www.w3.org/2005/Atom");
			writer.WriteAttribute("type", "http://www.w3.org/2005/Atom", "application/xml");
			writer.StartElement(metadataPrefix + "properties", metadataNamespace);
			GetProperties();
			// Sorting reorders the cached list in place, so properties sharing a path prefix sit
			// together and share their open elements.
			if (properties.Count() > 0)
			{
				SortByName(properties);
				ObjectList openPath = new ObjectList();
				for (int i = 0; i < properties.Count(); i++)
				{
					EntryProperty property = (EntryProperty)properties.Get(i);
					OpenPropertyPath(writer, dataPrefix, property.GetName(), openPath, version);
					// Type and null attributes must come directly after OpenPropertyPath, while
					// the leaf element is still the open one.
					if (!ClientEngine.IsEmpty(property.GetTypeName()))
					{
						writer.WriteAttribute(metadataPrefix + "type", metadataNamespace, property.GetTypeName());
					}
					if (property.IsNull())
					{
						writer.WriteAttribute(metadataPrefix + "null", metadataNamespace, "true");
					}
					else
					{
						writer.WriteText(property.GetValue());
					}
				}
				// Closes the last property's elements; the three EndElement calls that follow
				// close properties, content and the root entry.
				while (openPath.Count() > 0)
				{
					writer.EndElement();
					openPath.RemoveAt(openPath.Count() - 1);
				}
			}
			writer.EndElement();
			writer.EndElement();
			writer.EndElement();
			return writer.ToBytes();
		}

		/// <summary>
		/// Unlike the JSON writer, this makes every segment an element. Segments shared with the
		/// previous name stay open, deeper ones including the previous leaf are closed, and new
		/// ones are started. A previous "Address/City" followed by "Address/Zip" closes City and
		/// starts Zip inside Address. An empty name throws CodedException 906.
		/// </summary>
		private void OpenPropertyPath(XmlWriter writer, string prefix, string name, ObjectList openPath, int version)
		{
			if (ClientEngine.IsEmpty(name))
			{
				throw new CodedException(906, "Name cannot be empty.");
			}
			string[] segments = StringUtil2.Split(name, "/");
			int depth = 0;
			while (depth < openPath.Count() && depth < segments.Length && ClientEngine.SameText(segments[depth], (string)openPath.Get(depth)))
			{
				depth++;
			}
			while (openPath.Count() > depth)
			{
				writer.EndElement();
				openPath.RemoveAt(openPath.Count() - 1);
			}
			for (; depth < segments.Length; depth++)
			{
				writer.StartElement(prefix + segments[depth], this.GetDataNamespace(version));
				openPath.Add(segments[depth]);
			}
		}

		/// <summary>
		/// Same bubble sort as JsonPayloadWriter, over EntryProperty names: it stops after a pass
		/// without swaps and keeps equal names in their order.
		/// </summary>
		private void SortByName(ObjectList list)
		{
			if (list == null || list.Count() <= 1)
			{
				return;
			}
			int last = list.Count() - 1;
			bool swapped = false;
			int pass = 0;
			for (; pass < last; pass++)
			{
				swapped = false;
				for (int i = last; i > pass; i--)
				{
					string current = ((EntryProperty)list.Get(i)).GetName();
					string previous = ((EntryProperty)list.Get(i - 1)).GetName();
					if (current.CompareTo(previous) < 0)
					{
						object item = list.Get(i);
						list.RemoveAt(i);
						list.Insert(item, i - 1);
						swapped = true;
					}
				}
				if (!swapped)
				{
					return;
				}
			}
		}

		/// <summary>
		/// For JSON, walks the slash-separated path from the entry node, creating each missing
		/// child, then sets the leaf's value text and marks the entry dirty; "Address/City" adds
		/// Address and City if absent. The property cache is dropped in both modes, so the next
		/// read reflects the change.
		/// </summary>
		public void SetProperty(string path, string value)
		{
			if (isJson)
			{
				string[] segments = StringUtil2.Split(path, "/");
				JsonPathNode node = jsonNode;
				for (int i = 0; i < segments.Length; i++)
				{
					string segment = segments[i];
					if (node.FindByName(segment) != null)
					{
						node = node.FindByName(segment);
					}
					else
					{
						JsonPathNode child = new JsonPathNode();
						child.SetName(segment);
						node.AddChild(child);
						node = node.FindByName(segment);
					}
				}
				node.SetValueText(value);
				isDirty = true;
			}
			else
			{
				SetXmlProperty(path, value);
			}
			properties = null;
		}

		/// <summary>
		/// Uses the first child that is either a content element, when GetFeedFormat() returns 3,
		/// or a properties element. location records which one it was so that full paths can be
		/// built.
		/// </summary>
		public ObjectList GetPropertiesFromContent()
		{
			if (properties == null && rootNode != null)
			{
				properties = new ObjectList();
				if (rootNode != null)
				{
					for (XmlNode2 child = rootNode.GetFirstChild(); child != null; child = child.GetNextSibling())
					{
						if (ClientEngine.SameText("content", child.GetLocalName()) && GetFeedFormat() == 3)
						{
							CollectXmlProperties(child.FindChild("properties"), "", "/content/properties/");
							break;
						}
						if (ClientEngine.SameText("properties", child.GetLocalName()))
						{
							CollectXmlProperties(child, "", "/properties/");
							break;
						}
					}
				}
			}
			return properties;
		}

		/// <summary>
		/// Example: when read from a direct properties element, the leaf of
		/// &lt;Address&gt;&lt;City&gt;X&lt;/City&gt;&lt;/Address&gt; becomes "Address/City" with
		/// full path basePath + "/properties/Address/City".
		/// </summary>
		private void CollectXmlProperties(XmlNode2 node, string path, string location)
		{
			if (node == null)
			{
				return;
			}
			if (!ClientEngine.IsEmpty(path) && !path.EndsWith("/"))
			{
				path += "/";
			}
			for (XmlNode2 child = node.GetFirstChild(); child != null; child = child.GetNextSibling())
			{
				if (child.GetChildTotal() > 0)
				{
					CollectXmlProperties(child, path + child.GetLocalName(), location);
				}
				else
				{
					EntryProperty property = new EntryProperty();
					property.SetName(path + child.GetLocalName());
					property.SetTypeName(this.GetAttribute(child, "type"));
					property.SetIsNull(ClientEngine.SameText(this.GetAttribute(child, "null"), "true"));
					property.SetValue(child.GetText());
					property.SetAttributes(GetAttributesText(child));
					property.SetFullPath(basePath + location + path + child.GetLocalName());
					properties.Add(property);
				}
			}
		}

		/// <summary>
		/// Returns "" when the node has no attribute of that name.
		/// </summary>
		private string GetAttribute(XmlNode2 node, string name)
		{
			XmlAttribute2 attribute = FindAttribute(node.namespaces, name);
			if (attribute == null)
			{
				return "";
			}
			return attribute.GetRawValue();
		}

		/// <summary>
		/// Joins each attribute as local name="raw value", separated by spaces, for example
		/// type="Edm.Int32" null="true".
		/// </summary>
		private string GetAttributesText(XmlNode2 node)
		{
			string text = "";
			for (int i = 0; i < node.namespaces.Count(); i++)
			{
				XmlAttribute2 attribute = (XmlAttribute2)node.namespaces.GetItem(i);
				text = text + attribute.GetLocalName() + "=\"" + attribute.GetRawValue() + "\" ";
			}
			return text.Trim();
		}

		/// <summary>
		/// Version 2 gives the version-2 namespace; every other value, including 0 and 1, gives the
		/// older one.
		/// </summary>
		private string GetDataNamespace(int version)
		{
			if (version != 2)
			{
				return "http://schemas.microsoft.com/ado/2007/08/dataservices";
			}
			return "http://docs.oasis-open.org/odata/ns/data";
		}

		private string GetMetadataNamespace(int version)
		{
			if (version != 2)
			{
				return "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";
			}
			return "http://docs.oasis-open.org/odata/ns/metadata";
		}

		private string GetSchemeNamespace(int version)
		{
			if (version != 2)
			{
				return "http://schemas.microsoft.com/ado/2007/08/dataservices/scheme";
			}
			return "http://docs.oasis-open.org/odata/ns/scheme";
		}

		private static int MetadataMinimal = 0;

		private static int MetadataFull = 1;

		private static int MetadataNone = 2;

		private static string TitleKey = "title";

		private static string MetadataMarker = "$metadata#";

		private static string IdKey = "@odata.id";

		private static string TypeKey = "@odata.type";

		private static string EtagKey = "@odata.etag";

		private static string EditLinkKey = "@odata.editLink";

		private static string MediaEtagKey = "@odata.mediaEtag";

		private static string MediaEditLinkKey = "@odata.mediaEditLink";
	}
}
