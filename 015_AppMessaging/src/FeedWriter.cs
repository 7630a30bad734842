/*
 * Turns a request's data records into an Atom XML feed, or into one bare entry when single-entry
 * mode is on. End reads the root metadata record into shared state that Handle and Begin later
 * read: base URI, resource name, the select and field maps, the key fields and the top limit.
 * Handle writes the feed header once, guarded by IsDefaultVersion, and then builds one entry per
 * record. Begin writes that header if no record did, then closes the feed. Output collects in
 * OutputBuffer, which is flushed in batches, and the HTTP status code is set just before the first
 * flush.
 */
using System;
using System.Globalization;
namespace App.Messaging
{
	internal class FeedWriter : FeedWriterBase
	{
		/// <summary>
		/// Writes the header with no record if none was written yet, then the closing part, so an
		/// empty result still gives a complete feed.
		/// </summary>
		public override void Begin(RequestContext context)
		{
			// OpenFeed sets IsDefaultVersion to true, so this flag means "header already written"
			// and is shared with Handle.
			if (!IsDefaultVersion)
			{
				if (!FormatAsEntry)
				{
					OpenFeed(context, null);
				}
			}
			WriteFeedClose(context);
		}

		/// <summary>
		/// Fills the per-request state from base state, the response trace and the root metadata
		/// record; later methods read these fields without checking them again.
		/// </summary>
		public override void End(RequestContext context)
		{
			base.End(context);
			// A trace entry named FormatAsEntry switches output to one entry with no surrounding
			// feed element.
			if (MirorelHelpers.TraceContains("FormatAsEntry", context.responseState))
			{
				FormatAsEntry = true;
			}

			// Entity falls back to the root metadata record; the lines below dereference it with
			// no further null check.
			if (Entity == null)
			{
				Entity = context.GetRootMeta();
			}
			httpMethod = Entity.Get("data:httpmethod");
			// The resource type comes from the top of the script stack when the stack is not
			// empty; otherwise it is looked up in the operations table by the "_opname" attribute.
			if (context.responseState.ScriptStack.Count() > 0)
			{
				ScriptBlock block = (ScriptBlock)context.responseState.ScriptStack.Peek();
				if (block != null)
				{
					base.CurrentResourceType = block.GetInfo();
				}
			}
			else
			{
				string operationName = Entity.GetAttr("_opname", false);
				if (operationName != null)
				{
					base.CurrentResourceType = (OperationInfo)context.responseState.Operations.Get(operationName);
				}
			}

			// BaseUri and ResourceName are set only when the title key has a value; otherwise they
			// keep their previous values, which start as empty strings.
			if (Entity != null && Entity.Get(TitleKey) != null)
			{
				ResourceName = Entity.Get(TitleKey);
				BaseUri = Entity.Get(LinkKey);
				if (BaseUri == null)
				{
					BaseUri = "";
				}
				// Cuts the URI just after ".rsc" and adds a slash: "a/b.rsc/c" gives index 3,
				// keeps the first 7 characters "a/b.rsc" and becomes "a/b.rsc/".
				int index = BaseUri.IndexOf(".rsc");
				if (index > -1)
				{
					BaseUri = StringHelper.Substring(BaseUri, 0, index + 4) + "/";
				}
				// When the default context yields a path token, it is appended as "@token/", so
				// entry ids and links include it.
				string contextName = PageOperation.GetPathAuthToken(ContextProvider.GetDefaultContext());
				if (!StringUtil.IsNullOrEmpty(contextName))
				{
					BaseUri = BaseUri + "@" + contextName + "/";
				}
			}

			// In single-entry mode there is no feed element, so the namespace declarations are
			// collected here for BuildEntry to place on the entry element itself.
			if (FormatAsEntry && namespaceAttributes != null)
			{
				namespaceAttributes.Append(" xmlns:d=\"").Append(GetDataNamespace()).Append("\"");
				namespaceAttributes.Append(" xmlns=\"").Append(FeedWriterBase.AtomNamespace).Append("\"");
				namespaceAttributes.Append(" xmlns:m=\"").Append(GetMetadataNamespace()).Append("\"");
				namespaceAttributes.Append(" xmlns:info=\"").Append("http://ops.example/ns/v2/").Append("\"");
				namespaceAttributes.Append(" xml:base=\"").Append(MirorelHelpers.XmlEncode(BaseUri)).Append("\"");
			}
			// Each selected column is lowercased and looked up in FieldMap; if no mapping is
			// found, the column as given is used. The lowercased result becomes the key and the
			// original column the value, so a select of "Id" with no mapping stores "id" mapped to
			// "Id".
			string select = Entity.GetAttr("odata:select", true);
			if (!MirorelHelpers.IsEmpty(select))
			{
				string[] columns = StringUtil.SplitCommaList(select, true);
				for (int index = 0; index < columns.Length; index++)
				{
					string mapped = GetMappedName(columns[index].ToLower());
					if (MirorelHelpers.IsEmpty(mapped))
					{
						mapped = columns[index];
					}
					SelectMap.Put(mapped.ToLower(), columns[index]);
				}
			}

			// Raw names are used only when nothing is selected and the resource type reports a
			// wildcard select; BuildEntry then lists the record's own attributes instead of
			// FieldMap keys.
			UseRawNames = SelectMap.Size() <= 0 && FeedWriterBase.HasWildcardSelect(base.CurrentResourceType);
			if (base.CurrentResourceType != null && !UseRawNames)
			{
				// Each attribute of the resource type becomes a FieldMap entry keyed by its
				// lowercased alias. The entry holds the hint, or the alias when the hint is empty,
				// as the output name and the schema as the type; grouped attributes also become
				// key fields.
				for (int index = 0; index < base.CurrentResourceType.Attributes.Size(); index++)
				{
					QueryOptions attribute = (QueryOptions)base.CurrentResourceType.Attributes.Get(index);
					string alias = attribute.Alias;
					string hint = attribute.Hint;
					if (StringUtil.IsNullOrEmpty(hint))
					{
						hint = alias;
					}
					string schema = attribute.Schema;
					FieldMap.Put(alias.ToLower(), new FieldMapping(hint, schema));
					if (attribute.IsGrouped)
					{
						keyFields.Add(alias);
					}
				}
			}
			else if (Entity.GetValueCount("odata:key") > 0)
			{
				// Without a resource type, or when raw names are used, the key fields come from
				// the "odata:key" values, which are indexed from 1.
				for (int count = Entity.GetValueCount("odata:key"), index = 1; index <= count; index++)
				{
					keyFields.Add(Entity.GetValueAt("odata:key", index));
				}
			}

			// Drops everything up to the first colon, so a key field "odata:id" becomes "id" and
			// can be looked up directly on the record.
			for (int index = 0; index < keyFields.Size(); index++)
			{
				string key = keyFields.Get(index);
				if (key != null && key.IndexOf(':') > -1)
				{
					keyFields.Set(StringHelper.Substring(key, key.IndexOf(':') + 1), index);
				}
			}

			// A missing "odata:top" falls back to -1; only a value of 0 changes behavior, because
			// Handle then writes no entries.
			TopLimit = StringUtil.ParseInt(Entity.Get("odata:top"), -1);
		}

		/// <summary>
		/// Called once per record: the header is opened at most once, then the entry is built
		/// unless top is 0.
		/// </summary>
		public override void Handle(RequestContext context, DataRecord record)
		{
			if (!IsDefaultVersion)
			{
				if (!FormatAsEntry)
				{
					OpenFeed(context, record);
				}
			}
			bool writeEntry = true;
			if (TopLimit == 0)
			{
				writeEntry = false;
			}

			if (writeEntry)
			{
				WriteEntryItem(context, record);
			}
		}

		/// <summary>
		/// Builds the key predicate in KeyBuffer and the comma-joined raw key values in KeyValues.
		/// With keys Id (int) and Code (string) and a record where Id=5 and Code=A, the result is
		/// "(Id=5,Code='A')" and KeyValues becomes "5,A". A single key is written without the
		/// "name=" part, for example "(5)".
		/// </summary>
		protected internal void WriteKeyPredicate(DataRecord record)
		{
			KeyBuffer.SetLength(0);
			KeyBuffer.Append("(");
			KeyValues = "";
			// Only non-null entries count, so the "name=" prefix is written only when more than
			// one real key exists.
			int keyCount = 0;
			for (int index = 0; index < keyFields.Size(); index++)
			{
				if (keyFields.Get(index) != null)
				{
					keyCount++;
				}
			}

			if (keyCount > 0)
			{
				for (int index = 0; index < keyFields.Size(); index++)
				{
					string key = keyFields.Get(index);
					if (key != null)
					{
						string value = record.Get(key);
						if (value == null)
						{
							// A record with no value for a key uses the current row number;
							// RowCount is incremented before the entry is built, so the first row
							// is 1.
							value = string.Concat(RowCount);
						}
						if (!MirorelHelpers.IsEmpty(KeyValues))
						{
							KeyValues += ",";
							KeyBuffer.Append(",");
						}
						KeyValues += value;
						string type = GetMappedType(key.ToLower());
						if (keyCount > 1)
						{
							KeyBuffer.Append(key).Append("=");
						}
						// Unmapped keys return an empty type, so they are quoted like strings.
						if (MirorelHelpers.IsEmpty(type) || type.ToLower().Equals("string"))
						{
							KeyBuffer.Append("'" + MirorelHelpers.XmlEncode(value) + "'");
						}
						else
						{
							KeyBuffer.Append(MirorelHelpers.XmlEncode(value));
						}
					}
				}
			}
			else
			{
				// With no key fields at all, the predicate is just the row number, for example
				// "(3)" for the third entry.
				KeyValues = string.Concat(RowCount);
				KeyBuffer.Append(KeyValues);
			}
			KeyBuffer.Append(")");
		}

		/// <summary>
		/// Resolves the type from FieldMap by name; the name must already be lowercase to match a
		/// FieldMap key.
		/// </summary>
		protected internal string ResolveEdmType(string name)
		{
			return ResolveEdmType(name, null);
		}

		/// <summary>
		/// Maps a schema type name, case-insensitively, to an EDM type name, choosing the version 4
		/// constant or the older constant by ProtocolVersion. Null, "string" and unknown names all
		/// become the string type.
		/// </summary>
		protected internal string ResolveEdmType(string name, string type)
		{
			if (type == null)
			{
				type = GetMappedType(name);
			}
			// GetMappedType returns "" rather than null for unmapped names; "" matches no case
			// below and reaches the same string default at the end.
			if (type == null || type.ToLower().Equals("string"))
			{
				if (ProtocolVersion >= Version4)
				{
					return StringTypeName;
				}
				return EdmString;
			}
			type = type.ToLower();
			// This check must come before the datetime branch: in version 4 "date" becomes the
			// Date type, while older versions treat it as DateTime.
			if (ProtocolVersion >= Version4 && type.Equals("date"))
			{
				return DateTypeName;
			}
			if (type.Equals("datetime") || type.Equals("date"))
			{
				if (ProtocolVersion >= Version4)
				{
					return DateTimeOffsetTypeName;
				}
				return EdmDateTime;
			}
			if (type.Equals("int") || type.Equals("integer"))
			{
				if (ProtocolVersion >= Version4)
				{
					return Int32TypeName;
				}
				return EdmInt32;
			}
			if (type.Equals("bool") || type.Equals("boolean"))
			{
				if (ProtocolVersion >= Version4)
				{
					return BooleanTypeName;
				}
				return EdmBoolean;
			}
			if (type.Equals("double"))
			{
				if (ProtocolVersion >= Version4)
				{
					return DoubleTypeName;
				}
				return EdmDouble;
			}
			if (type.Equals("decimal"))
			{
				if (ProtocolVersion >= Version4)
				{
					return DecimalTypeName;
				}
				return EdmDecimal;
			}
			if (type.Equals("binary") || type.Equals("base64binary") || type.Equals("hexbinary"))
			{
				if (ProtocolVersion >= Version4)
				{
					return BinaryTypeName;
				}
				return EdmBinary;
			}
			if (type.Equals("guid"))
			{
				if (ProtocolVersion >= Version4)
				{
					return GuidTypeName;
				}
				return EdmGuid;
			}
			if (ProtocolVersion >= Version4)
			{
				return StringTypeName;
			}
			return EdmString;
		}

		/// <summary>
		/// StatusWritten makes the status code get computed only before the first flush; later
		/// flushes of the same response skip it.
		/// </summary>
		protected internal override void FlushOutput(RequestContext context)
		{
			if (!StatusWritten)
			{
				SetResponseStatus(context);
				StatusWritten = true;
			}
			base.FlushOutput(context);
		}

		protected internal void SetResponseStatus(RequestContext context)
		{
			SetStatusCode(context, false);
		}

		/// <summary>
		/// With isError, 400 is written unless a default view exists whose writer returns 400 or
		/// more. Otherwise the status depends on httpMethod, which End read from the metadata, and
		/// on whether the request item with the empty key is present; any other method leaves the
		/// status unchanged.
		/// </summary>
		protected internal virtual void SetStatusCode(RequestContext context, bool isError)
		{
			if (isError)
			{
				IRecordView view = ContextProvider.GetDefaultContext();
				if (view == null || view.GetWriter().I() < 400)
				{
					context.GetItemByKey("_response").WriteAttr("statuscode", "400");
					return;
				}
			}
			else if (StringUtil.EqualsIgnoreCase(httpMethod, "post"))
			{
				// For POST, the Location value is BaseUri + ResourceName + KeyBuffer, for example
				// "svc.rsc/" + "Orders" + "(5)". KeyBuffer holds the predicate of the last entry
				// built.
				if (context.GetItemByKey("") != null)
				{
					if (KeyBuffer != null && KeyBuffer.Length > 0)
					{
						context.GetItemByKey("").WriteAttr("Location", string.Concat(BaseUri, ResourceName, KeyBuffer));
					}
					context.GetItemByKey("_response").WriteAttr("statuscode", "201");
					return;
				}
			}
			else if (StringUtil.EqualsIgnoreCase(httpMethod, "put") || StringUtil.EqualsIgnoreCase(httpMethod, "patch") || StringUtil.EqualsIgnoreCase(httpMethod, "merge"))
			{
				if (context.GetItemByKey("") != null)
				{
					// PUT, PATCH and MERGE set a status only when ProtocolVersion equals Version4
					// exactly: 200 if there is buffered output to send, otherwise 204.
					if (ProtocolVersion == Version4)
					{
						if (OutputBuffer != null && OutputBuffer.Length > 0)
						{
							context.GetItemByKey("_response").WriteAttr("statuscode", "200");
							return;
						}
						context.GetItemByKey("_response").WriteAttr("statuscode", "204");
						return;
					}
				}
			}
			else if (StringUtil.EqualsIgnoreCase(httpMethod, "delete"))
			{
				if (context.GetItemByKey("") != null)
				{
					context.GetItemByKey("_response").WriteAttr("statuscode", "204");
				}
			}
		}

		/// <summary>
		/// A failure while setting the status is swallowed so that the error body is still written.
		/// FormatAsEntry is then turned on, so a later WriteFeedClose does not append the feed
		/// closing tags; it only writes a pending entry, if one exists.
		/// </summary>
		protected internal override void WriteError(RequestContext context, MirorelException error)
		{
			try
			{
				if (!StatusWritten)
				{
					SetStatusCode(context, true);
					StatusWritten = true;
				}
			}
			catch (Exception)
			{
			}
			base.WriteError(context, error);
			FormatAsEntry = true;
		}

		/// <summary>
		/// Writes the feed start: XML declaration, namespaces, title, id, updated time, resource
		/// type info, self link and an optional count element. The "atom:updated" attribute
		/// overrides the current timestamp.
		/// </summary>
		protected internal virtual void WriteFeedOpen(RequestContext context, DataRecord record)
		{
			OutputBuffer.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
			OutputBuffer.Append("<feed xmlns=\"http://www.w3.org/2005/Atom\" ");
			OutputBuffer.Append("xml:base=\"" + MirorelHelpers.XmlEncode(BaseUri) + "\" ");
			OutputBuffer.Append("xmlns:m=\"" + GetMetadataNamespace() + "\" ");
			OutputBuffer.Append("xmlns:info=\"http://ops.example/ns/v2/\" ");
			OutputBuffer.Append("xmlns:d=\"").Append(GetDataNamespace()).Append("\"");
			OutputBuffer.Append(">\n");
			OutputBuffer.Append(FeedWriterBase.Indent + "<title type=\"text\">");
			OutputBuffer.Append(MirorelHelpers.XmlEncode(ResourceName));
			OutputBuffer.Append("</title>\n");
			OutputBuffer.Append(FeedWriterBase.Indent + "<id>" + MirorelHelpers.XmlEncode(BaseUri) + MirorelHelpers.XmlEncode(ResourceName) + "/</id>\n");
			OutputBuffer.Append(FeedWriterBase.Indent + "<updated>");
			if (Entity.GetAttr("atom:updated", true) == null)
			{
				OutputBuffer.Append(MirorelHelpers.NowIsoTimestamp());
			}
			else
			{
				OutputBuffer.Append(MirorelHelpers.XmlEncode(Entity.GetAttr("atom:updated", true)));
			}
			OutputBuffer.Append("</updated>\n");
			if (base.CurrentResourceType != null)
			{
				OutputBuffer.Append(FeedWriterBase.Indent).Append(base.CurrentResourceType.BuildInfoXml()).Append("\n");
			}
			OutputBuffer.Append(FeedWriterBase.Indent + "<link rel=\"self\" title=\"" + MirorelHelpers.XmlEncode(ResourceName) + "\" href=\"" + MirorelHelpers.XmlEncode(ResourceName) + "\" />\n");
			// The count element is written below version 4 when inlinecount is "allpages", and in
			// version 4 or later when "odata:count" is true. Its value comes from
			// "odata:return_count", or "0" when that is missing.
			string countElement = "";
			string returnCount = Entity.GetAttr("odata:return_count", true);
			if (ProtocolVersion < Version4)
			{
				if (StringUtil.EqualsIgnoreCase(Entity.GetAttr("odata:inlinecount", true), "allpages"))
				{
					countElement = "<m:count>" + (returnCount == null ? "0" : MirorelHelpers.XmlEncode(returnCount)) + "</m:count>";
				}
			}
			else if (StringUtil.ParseBool(Entity.GetAttr("odata:count", true), false))
			{
				countElement = "<m:count>" + (returnCount == null ? "0" : MirorelHelpers.XmlEncode(returnCount)) + "</m:count>";
			}
			if (!StringUtil.IsNullOrEmpty(countElement))
			{
				OutputBuffer.Append(FeedWriterBase.Indent + countElement);
			}
		}

		/// <summary>
		/// In single-entry mode the first entry is held in pendingEntry and written at close, and a
		/// second entry throws. In feed mode entries are appended and output is flushed each time
		/// EntryCount exceeds 150, that is after every 151 entries.
		/// </summary>
		protected internal virtual void WriteEntryItem(RequestContext context, DataRecord record)
		{
			RowCount++;
			if (FormatAsEntry)
			{
				if (!singleEntryWritten)
				{
					pendingEntry = "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>";
					pendingEntry += BuildEntry(context, record);
					singleEntryWritten = true;
					return;
				}
				IsServerError = true;
				throw new MirorelException("mirorel:dataservices", "Multiple entries found for key-based query.");
			}
			OutputBuffer.Append(BuildEntry(context, record));
			EntryCount++;
			if (EntryCount > 150)
			{
				FlushOutput(context);
				EntryCount = 0;
			}
		}

		/// <summary>
		/// In feed mode this writes the next-page link with "&amp;" escaped for XML, then
		/// "&lt;/feed&gt;", then flushes. In single-entry mode it writes the held entry only if one
		/// was built.
		/// </summary>
		protected internal virtual void WriteFeedClose(RequestContext context)
		{
			if (!FormatAsEntry)
			{
				string nextLink = GetNextPageLink(context);
				if (nextLink != null)
				{
					OutputBuffer.Append("<link rel=\"next\" href=\"").Append(nextLink.Replace("&", "&amp;")).Append("\" />\n");
				}
				OutputBuffer.Append("</feed>\n");
				FlushOutput(context);
			}
			else if (singleEntryWritten)
			{
				OutputBuffer.Append(pendingEntry);
				FlushOutput(context);
			}
		}

		/// <summary>
		/// In token mode the link carries "prov:skiptoken", or there is no link when the token is
		/// empty. Otherwise, with page size 50, skip 100 and count 50, count reaches the page size
		/// and the link gets "$skip=150"; a count below the page size means the last page, so there
		/// is no link.
		/// </summary>
		protected internal string GetNextPageLink(RequestContext context)
		{
			if (StringUtil.ParseBool(context.GetRootMeta().GetAttr("prov:usepagingtoken", true), false))
			{
				string skipToken = context.GetRootMeta().GetAttr("prov:skiptoken", true);
				if (StringUtil.IsNullOrEmpty(skipToken))
				{
					return null;
				}
				return BuildPageLink("$skiptoken", skipToken);
			}
			int pageSize = StringUtil.ParseInt(context.GetRootMeta().GetAttr("odata:serverpagingsize", true), 0);
			if (pageSize > 0)
			{
				int skip = StringUtil.ParseInt(context.GetRootMeta().GetAttr("odata:skip", true), 0);
				int count = StringUtil.ParseInt(context.GetRootMeta().GetAttr("prov:count", true), 0);
				if (count >= pageSize)
				{
					return BuildPageLink("$skip", string.Concat(skip + count));
				}
			}
			return null;
		}

		/// <summary>
		/// Missing or empty names give empty values rather than null, so callers can use the
		/// results without null checks; the name must match a lowercased alias.
		/// </summary>
		protected internal FieldMapping GetFieldMapping(string name)
		{
			if (MirorelHelpers.IsEmpty(name) || !FieldMap.ContainsKey(name))
			{
				return new FieldMapping("", "");
			}
			return (FieldMapping)FieldMap.Get(name);
		}

		protected internal string GetMappedName(string name)
		{
			if (MirorelHelpers.IsEmpty(name) || !FieldMap.ContainsKey(name))
			{
				return "";
			}
			return ((FieldMapping)FieldMap.Get(name)).Name;
		}

		protected internal string GetMappedType(string name)
		{
			if (MirorelHelpers.IsEmpty(name) || !FieldMap.ContainsKey(name))
			{
				return "";
			}
			return ((FieldMapping)FieldMap.Get(name)).Type;
		}

		/// <summary>
		/// The header flag is set before writing, so a failed write is not retried by a later
		/// Handle or Begin; MirorelException errors go to Apply.
		/// </summary>
		private void OpenFeed(RequestContext context, DataRecord record)
		{
			IsDefaultVersion = true;
			try
			{
				WriteFeedOpen(context, record);
			}
			catch (MirorelException ex)
			{
				Apply(context, ex);
			}
		}

		/// <summary>
		/// Starts from the XML-encoded base URI plus resource name, cut at an existing occurrence
		/// of the parameter, then appends "parameter=value" after "?" or the separator. For
		/// example, "svc.rsc/Orders" with "$skip" and "150" gives "svc.rsc/Orders?$skip=150".
		/// </summary>
		private string BuildPageLink(string parameter, string value)
		{
			TextBuilder link = new TextBuilder();
			string baseLink = MirorelHelpers.XmlEncode(BaseUri) + MirorelHelpers.XmlEncode(ResourceName);
			int start = baseLink.IndexOf(parameter);
			if (start > 0)
			{
				int end = baseLink.IndexOf("&;", start + 1);
				link.Append(StringHelper.Substring(baseLink, 0, start - 1));
				if (end > start)
				{
					link.Append(StringHelper.Substring(baseLink, end));
				}
			}
			else
			{
				link.Append(baseLink);
			}
			if (link.ToString().IndexOf('?') > -1)
			{
				link.Append("&;");
			}
			else
			{
				link.Append("?");
			}
			link.Append(parameter).Append("=").Append(value);
			return link.ToString();
		}

		/// <summary>
		/// Reuses entryBuffer and recomputes KeyBuffer and KeyValues for this record. It then
		/// writes the entry header, title, id and category, an edit link, one inline feed per
		/// relationship and finally the properties.
		/// </summary>
		private string BuildEntry(RequestContext context, DataRecord record)
		{
			entryBuffer.SetLength(0);
			WriteKeyPredicate(record);
			if (FormatAsEntry)
			{
				entryBuffer.Append(FeedWriterBase.Indent + "<entry");
				entryBuffer.Append(namespaceAttributes.ToString());
				entryBuffer.Append(">\n");
			}
			else
			{
				entryBuffer.Append(FeedWriterBase.Indent + "<entry>\n");
			}

			entryBuffer.Append(FeedWriterBase.Indent2 + "<title>").Append(StringUtil.XmlEncode(KeyValues)).Append("</title>\n");
			entryBuffer.Append(FeedWriterBase.Indent2 + "<id>").Append(MirorelHelpers.XmlEncode(BaseUri) + MirorelHelpers.XmlEncode(ResourceName) + KeyBuffer.ToString()).Append("</id>\n");
			if (ContainerName != null && ContainerName.Length > 0)
			{
				entryBuffer.Append(FeedWriterBase.Indent2 + "<category term=\"" + ContainerName + "." + MirorelHelpers.XmlEncode(ResourceName) + "\" scheme=\"").Append(GetSchemeNamespace()).Append("\"/>\n");
			}
			bool hasKey = false;
			// The loop stops at the first key field that has a non-empty value in the record; the
			// edit link is written only if such a field exists.
			for (int index = 0; index < keyFields.Size() && !hasKey; index++)
			{
				hasKey = !MirorelHelpers.IsEmpty(keyFields.Get(index)) && !MirorelHelpers.IsEmpty(record.Get(keyFields.Get(index)));
			}
			if (hasKey)
			{
				entryBuffer.Append(FeedWriterBase.Indent2 + "<link rel=\"edit\" title=\"").Append(MirorelHelpers.XmlEncode(ResourceName)).Append("\" href=\"").Append(MirorelHelpers.XmlEncode(ResourceName)).Append(KeyBuffer.ToString()).Append("\"/>\n");
			}
			DataRecord settings = context.GetRootMeta();
			// Relationships are parallel lists indexed from 1: "relationship:name",
			// "relationship:table" and "relationship:type".
			for (int relation = 1; relation <= record.GetValueCount("relationship:name"); relation++)
			{
				string relationName = record.GetValueAt("relationship:name", relation);
				string prefix = StringUtil.ToLower(relationName);
				string relationTable = record.GetValueAt("relationship:table", relation);
				string relationType = record.GetValueAt("relationship:type", relation);
				entryBuffer.Append(FeedWriterBase.Indent2 + "<link rel=\"http://schemas.microsoft.com/ado/2007/08/dataservices/related/").Append(relationName).Append("\" type=\"application/atom+xml;type=feed\" ");
				entryBuffer.Append("title=\"").Append(relationName).Append("\" href=\"").Append(MirorelHelpers.XmlEncode(ResourceName)).Append(KeyBuffer.ToString()).Append("/").Append(relationName).Append("\">\n");
				entryBuffer.Append(FeedWriterBase.Indent3).Append("<inline>\n");
				entryBuffer.Append(FeedWriterBase.Indent4).Append("<feed>\n");
				entryBuffer.Append(FeedWriterBase.Indent5).Append("<id>").Append(MirorelHelpers.XmlEncode(BaseUri) + MirorelHelpers.XmlEncode(ResourceName) + KeyBuffer.ToString()).Append("/" + relationName).Append("</id>\n");
				entryBuffer.Append(FeedWriterBase.Indent5).Append("<title>").Append(relationName).Append("</title>\n");
				entryBuffer.Append(FeedWriterBase.Indent5).Append("<updated>");
				if (Entity.GetAttr("atom:updated", true) == null)
				{
					entryBuffer.Append(MirorelHelpers.NowIsoTimestamp());
				}
				else
				{
					entryBuffer.Append(MirorelHelpers.XmlEncode(Entity.GetAttr("atom:updated", true)));
				}
				entryBuffer.Append("</updated>\n");
				entryBuffer.Append(FeedWriterBase.Indent5).Append("<link rel=\"self\" ");
				entryBuffer.Append("title=\"").Append(relationName).Append("\" href=\"").Append(MirorelHelpers.XmlEncode(ResourceName)).Append(KeyBuffer.ToString()).Append("/").Append(relationTable).Append("\"/>\n");
				// The related columns are root metadata attributes named "<lowercased
				// relation>:*", and each value is the element name to write. For relation "Items",
				// row 0 and column "items:price", the value comes from "items:price_0" and the
				// type from "items_price_type"; row keys are read by index row + 1.
				ObjectList3 columns = settings.FindAttrs(prefix + ":*");
				if (columns.Size() > 0)
				{
					int count = StringUtil.ParseInt(record.Get(prefix + "_count"), 0);
					// Relationship type 1 forces exactly one inline row, whatever the stored count
					// is.
					if (StringUtil.ParseInt(relationType) == 1)
					{
						count = 1;
					}
					for (int row = 0; row < count; row++)
					{
						string key = record.GetValueAt(prefix + "_key", row + 1);
						string keyPredicate = "";
						if (!StringUtil.IsNullOrEmpty(key))
						{
							keyPredicate = MirorelHelpers.XmlEncode(key);
							if (StringUtil.EqualsIgnoreCase(record.GetValueAt(prefix + "_key_type", row + 1), "string"))
							{
								keyPredicate = "'" + keyPredicate + "'";
							}
							keyPredicate = "(" + keyPredicate + ")";
						}
						entryBuffer.Append(FeedWriterBase.Indent5).Append("<entry>\n");
						entryBuffer.Append(FeedWriterBase.Indent5 + FeedWriterBase.Indent).Append("<id>").Append(MirorelHelpers.XmlEncode(BaseUri) + MirorelHelpers.XmlEncode(relationName) + keyPredicate).Append("</id>\n");
						entryBuffer.Append(FeedWriterBase.Indent5 + FeedWriterBase.Indent).Append("<title type=\"text\">").Append(MirorelHelpers.XmlEncode(key)).Append("</title>\n");
						entryBuffer.Append(FeedWriterBase.Indent5 + FeedWriterBase.Indent).Append("<updated>");
						if (Entity.GetAttr("atom:updated", true) == null)
						{
							entryBuffer.Append(MirorelHelpers.NowIsoTimestamp());
						}
						else
						{
							entryBuffer.Append(MirorelHelpers.XmlEncode(Entity.GetAttr("atom:updated", true)));
						}
						entryBuffer.Append("</updated>\n");
						entryBuffer.Append(FeedWriterBase.Indent5 + FeedWriterBase.Indent).Append("<link rel=\"edit\" title=\"").Append(relationName).Append("\" href=\"").Append(relationTable + keyPredicate).Append("\"/>\n");
						entryBuffer.Append(FeedWriterBase.Indent5 + FeedWriterBase.Indent + "<link rel=\"http://schemas.microsoft.com/ado/2007/08/dataservices/related/").Append(MirorelHelpers.XmlEncode(ResourceName)).Append("\" type=\"application/atom+xml;type=entry\" ");
						entryBuffer.Append("title=\"").Append(MirorelHelpers.XmlEncode(ResourceName)).Append("\" href=\"").Append(relationTable + keyPredicate).Append("/").Append(MirorelHelpers.XmlEncode(ResourceName)).Append("\"/>\n");
						// Links to the other relationships; the current one is skipped because its
						// name matches prefix when compared without regard to case.
						for (int other = 1; other <= record.GetValueCount("relationship:name"); other++)
						{
							string otherName = record.GetValueAt("relationship:name", other);
							string otherTable = record.GetValueAt("relationship:table", other);
							if (!StringUtil.EqualsIgnoreCase(otherName, prefix))
							{
								entryBuffer.Append(FeedWriterBase.Indent5 + FeedWriterBase.Indent + "<link rel=\"http://schemas.microsoft.com/ado/2007/08/dataservices/related/").Append(otherTable).Append("\" type=\"application/atom+xml;type=entry\" ");
								entryBuffer.Append("title=\"").Append(MirorelHelpers.XmlEncode(ResourceName)).Append("\" href=\"").Append(relationTable + keyPredicate).Append("/").Append(otherTable).Append("\"/>\n");
							}
						}
						if (ContainerName != null && ContainerName.Length > 0)
						{
							entryBuffer.Append(FeedWriterBase.Indent5 + FeedWriterBase.Indent).Append("<category term=\"" + ContainerName + "." + relationName + "\" scheme=\"").Append(GetSchemeNamespace()).Append("\"/>\n");
						}
						entryBuffer.Append(FeedWriterBase.Indent5 + FeedWriterBase.Indent).Append("<content type=\"application/xml\">\n");
						entryBuffer.Append(FeedWriterBase.Indent5 + FeedWriterBase.Indent2).Append("<m:properties>\n");
						for (int column = 0; column < columns.Size(); column++)
						{
							string columnKey = columns.Get(column).ToString();
							if (columnKey.StartsWith(prefix + ":"))
							{
								string elementName = settings.Get(columnKey);
								string value = record.Get(columnKey + "_" + row);
								string fieldName = StringHelper.Substring(columnKey, prefix.Length + 1);
								string type = record.Get(prefix + "_" + fieldName + "_type");
								type = ResolveEdmType(fieldName, type);
								entryBuffer.Append(FeedWriterBase.Indent5 + FeedWriterBase.Indent3).Append("<d:").Append(elementName);
								if (!MirorelHelpers.IsEmpty(type))
								{
									// An empty string on a non-string type is treated as null, so
									// the element is written self-closing with m:null="true".
									if ("".Equals(value))
									{
										if (!type.Equals(ProtocolVersion < Version4 ? EdmString : StringTypeName))
										{
											value = null;
										}
									}
									entryBuffer.Append(" m:type=\"").Append(type).Append("\"");
									if (value == null)
									{
										entryBuffer.Append(" m:null=\"true\"");
									}
									else
									{
										value = FormatValue(value, type, ProtocolVersion, GetDateTimeFormat());
									}
								}
								if (value == null)
								{
									entryBuffer.Append("/>\n");
								}
								else
								{
									entryBuffer.Append(">").Append(MirorelHelpers.XmlEncode(value)).Append("</d:").Append(elementName).Append(">\n");
								}
							}
						}
						entryBuffer.Append(FeedWriterBase.Indent5 + FeedWriterBase.Indent2).Append("</m:properties>\n");
						entryBuffer.Append(FeedWriterBase.Indent5 + FeedWriterBase.Indent).Append("</content>\n");
						entryBuffer.Append(FeedWriterBase.Indent5).Append("</entry>\n");
					}
				}
				entryBuffer.Append(FeedWriterBase.Indent4).Append("</feed>\n");
				entryBuffer.Append(FeedWriterBase.Indent3).Append("</inline>\n");
				entryBuffer.Append(FeedWriterBase.Indent2).Append("</link>\n");
			}
			entryBuffer.Append(FeedWriterBase.Indent2).Append("<content type=\"application/xml\">\n");
			entryBuffer.Append(FeedWriterBase.Indent3).Append("<m:properties>\n");
			// With a select map, "*" keeps every name; otherwise only names whose lowercased
			// mapped name is a select key are kept. Skipped names reach continue before the
			// newline is appended.
			IReadable names = UseRawNames ? record.FindAttrs((string)null).Iterator() : FieldMap.GetKeys();
			while (names.HasValue())
			{
				string name = (string)names.GetValueObject();
				if (SelectMap.Size() > 0)
				{
					string mapped = GetMappedName(name).ToLower();
					if (SelectMap.ContainsKey("*"))
					{
						WriteEntryProperty(record, name);
					}
					else if (SelectMap.ContainsKey(mapped))
					{
						WriteEntryProperty(record, name);
					}
					else
					{
						continue;
					}
				}
				else
				{
					WriteEntryProperty(record, name);
				}
				entryBuffer.Append("\n");
			}
			entryBuffer.Append(FeedWriterBase.Indent3).Append("</m:properties>\n");
			entryBuffer.Append(FeedWriterBase.Indent2).Append("</content>\n");
			entryBuffer.Append(FeedWriterBase.Indent).Append("</entry>\n");
			return entryBuffer.ToString();
		}

		/// <summary>
		/// The value is looked up first by name, then by mapped name. The type is resolved from the
		/// unmapped name, and the element uses the mapped name unless raw names are on.
		/// </summary>
		private void WriteEntryProperty(DataRecord record, string name)
		{
			string value = record.Get(name);
			if (value == null)
			{
				value = record.Get(GetMappedName(name));
			}
			string type = ResolveEdmType(name);
			if (!UseRawNames)
			{
				name = GetMappedName(name);
			}
			entryBuffer.Append(FeedWriterBase.Indent4).Append("<d:").Append(name);
			if (!MirorelHelpers.IsEmpty(type))
			{
				if ("".Equals(value))
				{
					if (!type.Equals(ProtocolVersion < Version4 ? EdmString : StringTypeName))
					{
						value = null;
					}
				}
				entryBuffer.Append(" m:type=\"").Append(type).Append("\"");
				if (value == null)
				{
					entryBuffer.Append(" m:null=\"true\"");
				}
				else
				{
					value = FormatValue(value, type, ProtocolVersion, GetDateTimeFormat());
				}
			}
			if (value == null)
			{
				entryBuffer.Append("/>");
				return;
			}
			entryBuffer.Append(">").Append(MirorelHelpers.XmlEncode(value)).Append("</d:").Append(name).Append(">");
		}

		public static string FormatValueDefault(string value, string type, double version)
		{
			return FormatValue(value, type, version, DateTimeFormat);
		}

		/// <summary>
		/// Date and DateTime types are parsed with the invariant culture and reformatted, using
		/// DateFormat for the Date type and the given format otherwise. Boolean values become
		/// "true" or "false", with unparsable input giving "false"; all other values pass through
		/// unchanged.
		/// </summary>
		public static string FormatValue(string value, string type, double version, string format)
		{
			if (type.Equals((version < Version4) ? EdmDateTime : DateTimeOffsetTypeName) || type.Equals(DateTypeName))
			{
				value = DateValue.ParseWithCulture(value, false, System.Globalization.CultureInfo.InvariantCulture).Format(type.Equals(DateTypeName) ? FeedWriterBase.DateFormat : format);
			}
			else if (type.Equals((version < Version4) ? EdmBoolean : BooleanTypeName))
			{
				value = StringUtil.ParseBool(value, false) ? "true" : "false";
			}
			return value;
		}

		/// <summary>
		/// Name is the output element name and Type the schema type string that ResolveEdmType
		/// reads.
		/// </summary>
		protected internal sealed class FieldMapping
		{
			public string Name;
			public string Type;
			public FieldMapping(string name, string type)
			{
				Name = name;
				Type = type;
			}
		}

		private const string LinkKey = "odata:link";
		/// <summary>
		/// Holds the single entry, with its XML declaration, until WriteFeedClose writes it.
		/// </summary>
		private string pendingEntry = "";
		protected internal string BaseUri = "";
		protected internal string ResourceName = "";
		/// <summary>
		/// Keys are lowercased mapped names; values are the columns as written in the select.
		/// </summary>
		protected internal PropertyMap SelectMap = new PropertyMap();
		private TextBuilder entryBuffer = new TextBuilder();
		private TextBuilder namespaceAttributes = new TextBuilder();
		/// <summary>
		/// Holds the key predicate of the last entry built; the POST Location value also reads it.
		/// </summary>
		protected internal TextBuilder KeyBuffer = new TextBuilder();
		internal string KeyValues = "";
		protected internal PropertyMap FieldMap = new PropertyMap();
		/// <summary>
		/// Key field names, without prefixes, used for key predicates and edit links.
		/// </summary>
		private ItemList2<string> keyFields = new ItemList2<string>();
		protected internal int TopLimit = -1;
		private bool singleEntryWritten;
		protected internal bool FormatAsEntry;
		protected internal DataRecord Entity;
		private string httpMethod;
		/// <summary>
		/// Entries written since the last batch flush; RowCount counts all rows and drives the
		/// fallback key numbering.
		/// </summary>
		protected internal int EntryCount;
		protected internal int RowCount;
		protected internal bool StatusWritten;
		protected internal bool UseRawNames;

		public FeedWriter()
		{
		}
	}
}
