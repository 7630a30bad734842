using System;
using System.Globalization;
namespace App.Messaging
{
	internal class FeedWriter : FeedWriterBase
	{
		public override void Begin(RequestContext context)
		{
			if (!IsDefaultVersion)
			{
				if (!FormatAsEntry)
				{
					OpenFeed(context, null);
				}
			}
			WriteFeedClose(context);
		}

		public override void End(RequestContext context)
		{
			base.End(context);
			if (MirorelHelpers.TraceContains("FormatAsEntry", context.responseState))
			{
				FormatAsEntry = true;
			}

			if (Entity == null)
			{
				Entity = context.GetRootMeta();
			}
			httpMethod = Entity.Get("data:httpmethod");
			if (context.responseState.ScriptStack.p() > 0)
			{
				ScriptBlock block = (ScriptBlock)context.responseState.ScriptStack.i();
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
					base.CurrentResourceType = (OperationInfo)context.responseState.Operations.c(operationName);
				}
			}

			if (Entity != null && Entity.Get(TitleKey) != null)
			{
				ResourceName = Entity.Get(TitleKey);
				BaseUri = Entity.Get(LinkKey);
				if (BaseUri == null)
				{
					BaseUri = "";
				}
				int index = BaseUri.IndexOf(".rsc");
				if (index > -1)
				{
					BaseUri = StringHelper.Substring(BaseUri, 0, index + 4) + "/";
				}
				string contextName = PageOperation.GetPathAuthToken(ContextProvider.GetDefaultContext());
				if (!StringUtil.IsNullOrEmpty(contextName))
				{
					BaseUri = BaseUri + "@" + contextName + "/";
				}
			}

			if (FormatAsEntry && namespaceAttributes != null)
			{
				namespaceAttributes.RCa(" xmlns:d=\"").RCa(GetDataNamespace()).RCa("\"");
				namespaceAttributes.RCa(" xmlns=\"").RCa(FeedWriterBase.AtomNamespace).RCa("\"");
				namespaceAttributes.RCa(" xmlns:m=\"").RCa(GetMetadataNamespace()).RCa("\"");
				namespaceAttributes.RCa(" xmlns:info=\"").RCa("http://ops.example/ns/v2/").RCa("\"");
				namespaceAttributes.RCa(" xml:base=\"").RCa(MirorelHelpers.XmlEncode(BaseUri)).RCa("\"");
			}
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
					SelectMap.L(mapped.ToLower(), columns[index]);
				}
			}

			UseRawNames = SelectMap.u() <= 0 && FeedWriterBase.HasWildcardSelect(base.CurrentResourceType);
			if (base.CurrentResourceType != null && !UseRawNames)
			{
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
					FieldMap.L(alias.ToLower(), new FieldMapping(hint, schema));
					if (attribute.IsGrouped)
					{
						keyFields.Add(alias);
					}
				}
			}
			else if (Entity.GetValueCount("odata:key") > 0)
			{
				for (int count = Entity.GetValueCount("odata:key"), index = 1; index <= count; index++)
				{
					keyFields.Add(Entity.GetValueAt("odata:key", index));
				}
			}

			for (int index = 0; index < keyFields.k(); index++)
			{
				string key = keyFields.u(index);
				if (key != null && key.IndexOf(':') > -1)
				{
					keyFields.B(StringHelper.Substring(key, key.IndexOf(':') + 1), index);
				}
			}

			TopLimit = StringUtil.ParseInt(Entity.Get("odata:top"), -1);
		}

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

		protected internal void WriteKeyPredicate(DataRecord record)
		{
			KeyBuffer.SetLength(0);
			KeyBuffer.RCa("(");
			KeyValues = "";
			int keyCount = 0;
			for (int index = 0; index < keyFields.k(); index++)
			{
				if (keyFields.u(index) != null)
				{
					keyCount++;
				}
			}

			if (keyCount > 0)
			{
				for (int index = 0; index < keyFields.k(); index++)
				{
					string key = keyFields.u(index);
					if (key != null)
					{
						string value = record.Get(key);
						if (value == null)
						{
							value = string.Concat(RowCount);
						}
						if (!MirorelHelpers.IsEmpty(KeyValues))
						{
							KeyValues += ",";
							KeyBuffer.RCa(",");
						}
						KeyValues += value;
						string type = GetMappedType(key.ToLower());
						if (keyCount > 1)
						{
							KeyBuffer.RCa(key).RCa("=");
						}
						if (MirorelHelpers.IsEmpty(type) || type.ToLower().Equals("string"))
						{
							KeyBuffer.RCa("'" + MirorelHelpers.XmlEncode(value) + "'");
						}
						else
						{
							KeyBuffer.RCa(MirorelHelpers.XmlEncode(value));
						}
					}
				}
			}
			else
			{
				KeyValues = string.Concat(RowCount);
				KeyBuffer.RCa(KeyValues);
			}
			KeyBuffer.RCa(")");
		}

		protected internal string ResolveEdmType(string name)
		{
			return ResolveEdmType(name, null);
		}

		protected internal string ResolveEdmType(string name, string type)
		{
			if (type == null)
			{
				type = GetMappedType(name);
			}
			if (type == null || type.ToLower().Equals("string"))
			{
				if (ProtocolVersion >= Version4)
				{
					return StringTypeName;
				}
				return EdmString;
			}
			type = type.ToLower();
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
				if (context.GetItemByKey("") != null)
				{
					if (KeyBuffer != null && KeyBuffer.I > 0)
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
					if (ProtocolVersion == Version4)
					{
						if (OutputBuffer != null && OutputBuffer.I > 0)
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

		protected internal virtual void WriteFeedOpen(RequestContext context, DataRecord record)
		{
			OutputBuffer.RCa("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
			OutputBuffer.RCa("<feed xmlns=\"http://www.w3.org/2005/Atom\" ");
			OutputBuffer.RCa("xml:base=\"" + MirorelHelpers.XmlEncode(BaseUri) + "\" ");
			OutputBuffer.RCa("xmlns:m=\"" + GetMetadataNamespace() + "\" ");
			OutputBuffer.RCa("xmlns:info=\"http://ops.example/ns/v2/\" ");
			OutputBuffer.RCa("xmlns:d=\"").RCa(GetDataNamespace()).RCa("\"");
			OutputBuffer.RCa(">\n");
			OutputBuffer.RCa(FeedWriterBase.Indent + "<title type=\"text\">");
			OutputBuffer.RCa(MirorelHelpers.XmlEncode(ResourceName));
			OutputBuffer.RCa("</title>\n");
			OutputBuffer.RCa(FeedWriterBase.Indent + "<id>" + MirorelHelpers.XmlEncode(BaseUri) + MirorelHelpers.XmlEncode(ResourceName) + "/</id>\n");
			OutputBuffer.RCa(FeedWriterBase.Indent + "<updated>");
			if (Entity.GetAttr("atom:updated", true) == null)
			{
				OutputBuffer.RCa(MirorelHelpers.NowIsoTimestamp());
			}
			else
			{
				OutputBuffer.RCa(MirorelHelpers.XmlEncode(Entity.GetAttr("atom:updated", true)));
			}
			OutputBuffer.RCa("</updated>\n");
			if (base.CurrentResourceType != null)
			{
				OutputBuffer.RCa(FeedWriterBase.Indent).RCa(base.CurrentResourceType.BuildInfoXml()).RCa("\n");
			}
			OutputBuffer.RCa(FeedWriterBase.Indent + "<link rel=\"self\" title=\"" + MirorelHelpers.XmlEncode(ResourceName) + "\" href=\"" + MirorelHelpers.XmlEncode(ResourceName) + "\" />\n");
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
				OutputBuffer.RCa(FeedWriterBase.Indent + countElement);
			}
		}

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
			OutputBuffer.RCa(BuildEntry(context, record));
			EntryCount++;
			if (EntryCount > 150)
			{
				FlushOutput(context);
				EntryCount = 0;
			}
		}

		protected internal virtual void WriteFeedClose(RequestContext context)
		{
			if (!FormatAsEntry)
			{
				string nextLink = GetNextPageLink(context);
				if (nextLink != null)
				{
					OutputBuffer.RCa("<link rel=\"next\" href=\"").RCa(nextLink.Replace("&", "&amp;")).RCa("\" />\n");
				}
				OutputBuffer.RCa("</feed>\n");
				FlushOutput(context);
			}
			else if (singleEntryWritten)
			{
				OutputBuffer.RCa(pendingEntry);
				FlushOutput(context);
			}
		}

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

		protected internal FieldMapping GetFieldMapping(string name)
		{
			if (MirorelHelpers.IsEmpty(name) || !FieldMap.ContainsKey(name))
			{
				return new FieldMapping("", "");
			}
			return (FieldMapping)FieldMap.c(name);
		}

		protected internal string GetMappedName(string name)
		{
			if (MirorelHelpers.IsEmpty(name) || !FieldMap.ContainsKey(name))
			{
				return "";
			}
			return ((FieldMapping)FieldMap.c(name)).Name;
		}

		protected internal string GetMappedType(string name)
		{
			if (MirorelHelpers.IsEmpty(name) || !FieldMap.ContainsKey(name))
			{
				return "";
			}
			return ((FieldMapping)FieldMap.c(name)).Type;
		}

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

		private string BuildPageLink(string parameter, string value)
		{
			TextBuilder link = new TextBuilder();
			string baseLink = MirorelHelpers.XmlEncode(BaseUri) + MirorelHelpers.XmlEncode(ResourceName);
			int start = baseLink.IndexOf(parameter);
			if (start > 0)
			{
				int end = baseLink.IndexOf("&;", start + 1);
				link.RCa(StringHelper.Substring(baseLink, 0, start - 1));
				if (end > start)
				{
					link.RCa(StringHelper.Substring(baseLink, end));
				}
			}
			else
			{
				link.RCa(baseLink);
			}
			if (link.ToString().IndexOf('?') > -1)
			{
				link.RCa("&;");
			}
			else
			{
				link.RCa("?");
			}
			link.RCa(parameter).RCa("=").RCa(value);
			return link.ToString();
		}

		private string BuildEntry(RequestContext context, DataRecord record)
		{
			entryBuffer.SetLength(0);
			WriteKeyPredicate(record);
			if (FormatAsEntry)
			{
				entryBuffer.RCa(FeedWriterBase.Indent + "<entry");
				entryBuffer.RCa(namespaceAttributes.ToString());
				entryBuffer.RCa(">\n");
			}
			else
			{
				entryBuffer.RCa(FeedWriterBase.Indent + "<entry>\n");
			}

			entryBuffer.RCa(FeedWriterBase.Indent2 + "<title>").RCa(StringUtil.XmlEncode(KeyValues)).RCa("</title>\n");
			entryBuffer.RCa(FeedWriterBase.Indent2 + "<id>").RCa(MirorelHelpers.XmlEncode(BaseUri) + MirorelHelpers.XmlEncode(ResourceName) + KeyBuffer.ToString()).RCa("</id>\n");
			if (ContainerName != null && ContainerName.Length > 0)
			{
				entryBuffer.RCa(FeedWriterBase.Indent2 + "<category term=\"" + ContainerName + "." + MirorelHelpers.XmlEncode(ResourceName) + "\" scheme=\"").RCa(GetSchemeNamespace()).RCa("\"/>\n");
			}
			bool hasKey = false;
			for (int index = 0; index < keyFields.k() && !hasKey; index++)
			{
				hasKey = !MirorelHelpers.IsEmpty(keyFields.u(index)) && !MirorelHelpers.IsEmpty(record.Get(keyFields.u(index)));
			}
			if (hasKey)
			{
				entryBuffer.RCa(FeedWriterBase.Indent2 + "<link rel=\"edit\" title=\"").RCa(MirorelHelpers.XmlEncode(ResourceName)).RCa("\" href=\"").RCa(MirorelHelpers.XmlEncode(ResourceName)).RCa(KeyBuffer.ToString()).RCa("\"/>\n");
			}
			DataRecord settings = context.GetRootMeta();
			for (int relation = 1; relation <= record.GetValueCount("relationship:name"); relation++)
			{
				string relationName = record.GetValueAt("relationship:name", relation);
				string prefix = StringUtil.ToLower(relationName);
				string relationTable = record.GetValueAt("relationship:table", relation);
				string relationType = record.GetValueAt("relationship:type", relation);
				entryBuffer.RCa(FeedWriterBase.Indent2 + "<link rel=\"http://schemas.microsoft.com/ado/2007/08/dataservices/related/").RCa(relationName).RCa("\" type=\"application/atom+xml;type=feed\" ");
				entryBuffer.RCa("title=\"").RCa(relationName).RCa("\" href=\"").RCa(MirorelHelpers.XmlEncode(ResourceName)).RCa(KeyBuffer.ToString()).RCa("/").RCa(relationName).RCa("\">\n");
				entryBuffer.RCa(FeedWriterBase.Indent3).RCa("<inline>\n");
				entryBuffer.RCa(FeedWriterBase.Indent4).RCa("<feed>\n");
				entryBuffer.RCa(FeedWriterBase.Indent5).RCa("<id>").RCa(MirorelHelpers.XmlEncode(BaseUri) + MirorelHelpers.XmlEncode(ResourceName) + KeyBuffer.ToString()).RCa("/" + relationName).RCa("</id>\n");
				entryBuffer.RCa(FeedWriterBase.Indent5).RCa("<title>").RCa(relationName).RCa("</title>\n");
				entryBuffer.RCa(FeedWriterBase.Indent5).RCa("<updated>");
				if (Entity.GetAttr("atom:updated", true) == null)
				{
					entryBuffer.RCa(MirorelHelpers.NowIsoTimestamp());
				}
				else
				{
					entryBuffer.RCa(MirorelHelpers.XmlEncode(Entity.GetAttr("atom:updated", true)));
				}
				entryBuffer.RCa("</updated>\n");
				entryBuffer.RCa(FeedWriterBase.Indent5).RCa("<link rel=\"self\" ");
				entryBuffer.RCa("title=\"").RCa(relationName).RCa("\" href=\"").RCa(MirorelHelpers.XmlEncode(ResourceName)).RCa(KeyBuffer.ToString()).RCa("/").RCa(relationTable).RCa("\"/>\n");
				ObjectList3 columns = settings.FindAttrs(prefix + ":*");
				if (columns.Size() > 0)
				{
					int count = StringUtil.ParseInt(record.Get(prefix + "_count"), 0);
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
						entryBuffer.RCa(FeedWriterBase.Indent5).RCa("<entry>\n");
						entryBuffer.RCa(FeedWriterBase.Indent5 + FeedWriterBase.Indent).RCa("<id>").RCa(MirorelHelpers.XmlEncode(BaseUri) + MirorelHelpers.XmlEncode(relationName) + keyPredicate).RCa("</id>\n");
						entryBuffer.RCa(FeedWriterBase.Indent5 + FeedWriterBase.Indent).RCa("<title type=\"text\">").RCa(MirorelHelpers.XmlEncode(key)).RCa("</title>\n");
						entryBuffer.RCa(FeedWriterBase.Indent5 + FeedWriterBase.Indent).RCa("<updated>");
						if (Entity.GetAttr("atom:updated", true) == null)
						{
							entryBuffer.RCa(MirorelHelpers.NowIsoTimestamp());
						}
						else
						{
							entryBuffer.RCa(MirorelHelpers.XmlEncode(Entity.GetAttr("atom:updated", true)));
						}
						entryBuffer.RCa("</updated>\n");
						entryBuffer.RCa(FeedWriterBase.Indent5 + FeedWriterBase.Indent).RCa("<link rel=\"edit\" title=\"").RCa(relationName).RCa("\" href=\"").RCa(relationTable + keyPredicate).RCa("\"/>\n");
						entryBuffer.RCa(FeedWriterBase.Indent5 + FeedWriterBase.Indent + "<link rel=\"http://schemas.microsoft.com/ado/2007/08/dataservices/related/").RCa(MirorelHelpers.XmlEncode(ResourceName)).RCa("\" type=\"application/atom+xml;type=entry\" ");
						entryBuffer.RCa("title=\"").RCa(MirorelHelpers.XmlEncode(ResourceName)).RCa("\" href=\"").RCa(relationTable + keyPredicate).RCa("/").RCa(MirorelHelpers.XmlEncode(ResourceName)).RCa("\"/>\n");
						for (int other = 1; other <= record.GetValueCount("relationship:name"); other++)
						{
							string otherName = record.GetValueAt("relationship:name", other);
							string otherTable = record.GetValueAt("relationship:table", other);
							if (!StringUtil.EqualsIgnoreCase(otherName, prefix))
							{
								entryBuffer.RCa(FeedWriterBase.Indent5 + FeedWriterBase.Indent + "<link rel=\"http://schemas.microsoft.com/ado/2007/08/dataservices/related/").RCa(otherTable).RCa("\" type=\"application/atom+xml;type=entry\" ");
								entryBuffer.RCa("title=\"").RCa(MirorelHelpers.XmlEncode(ResourceName)).RCa("\" href=\"").RCa(relationTable + keyPredicate).RCa("/").RCa(otherTable).RCa("\"/>\n");
							}
						}
						if (ContainerName != null && ContainerName.Length > 0)
						{
							entryBuffer.RCa(FeedWriterBase.Indent5 + FeedWriterBase.Indent).RCa("<category term=\"" + ContainerName + "." + relationName + "\" scheme=\"").RCa(GetSchemeNamespace()).RCa("\"/>\n");
						}
						entryBuffer.RCa(FeedWriterBase.Indent5 + FeedWriterBase.Indent).RCa("<content type=\"application/xml\">\n");
						entryBuffer.RCa(FeedWriterBase.Indent5 + FeedWriterBase.Indent2).RCa("<m:properties>\n");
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
								entryBuffer.RCa(FeedWriterBase.Indent5 + FeedWriterBase.Indent3).RCa("<d:").RCa(elementName);
								if (!MirorelHelpers.IsEmpty(type))
								{
									if ("".Equals(value))
									{
										if (!type.Equals(ProtocolVersion < Version4 ? EdmString : StringTypeName))
										{
											value = null;
										}
									}
									entryBuffer.RCa(" m:type=\"").RCa(type).RCa("\"");
									if (value == null)
									{
										entryBuffer.RCa(" m:null=\"true\"");
									}
									else
									{
										value = FormatValue(value, type, ProtocolVersion, GetDateTimeFormat());
									}
								}
								if (value == null)
								{
									entryBuffer.RCa("/>\n");
								}
								else
								{
									entryBuffer.RCa(">").RCa(MirorelHelpers.XmlEncode(value)).RCa("</d:").RCa(elementName).RCa(">\n");
								}
							}
						}
						entryBuffer.RCa(FeedWriterBase.Indent5 + FeedWriterBase.Indent2).RCa("</m:properties>\n");
						entryBuffer.RCa(FeedWriterBase.Indent5 + FeedWriterBase.Indent).RCa("</content>\n");
						entryBuffer.RCa(FeedWriterBase.Indent5).RCa("</entry>\n");
					}
				}
				entryBuffer.RCa(FeedWriterBase.Indent4).RCa("</feed>\n");
				entryBuffer.RCa(FeedWriterBase.Indent3).RCa("</inline>\n");
				entryBuffer.RCa(FeedWriterBase.Indent2).RCa("</link>\n");
			}
			entryBuffer.RCa(FeedWriterBase.Indent2).RCa("<content type=\"application/xml\">\n");
			entryBuffer.RCa(FeedWriterBase.Indent3).RCa("<m:properties>\n");
			IReadable names = UseRawNames ? record.FindAttrs((string)null).Iterator() : FieldMap.y();
			while (names.HasValue())
			{
				string name = (string)names.GetValueObject();
				if (SelectMap.u() > 0)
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
				entryBuffer.RCa("\n");
			}
			entryBuffer.RCa(FeedWriterBase.Indent3).RCa("</m:properties>\n");
			entryBuffer.RCa(FeedWriterBase.Indent2).RCa("</content>\n");
			entryBuffer.RCa(FeedWriterBase.Indent).RCa("</entry>\n");
			return entryBuffer.ToString();
		}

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
			entryBuffer.RCa(FeedWriterBase.Indent4).RCa("<d:").RCa(name);
			if (!MirorelHelpers.IsEmpty(type))
			{
				if ("".Equals(value))
				{
					if (!type.Equals(ProtocolVersion < Version4 ? EdmString : StringTypeName))
					{
						value = null;
					}
				}
				entryBuffer.RCa(" m:type=\"").RCa(type).RCa("\"");
				if (value == null)
				{
					entryBuffer.RCa(" m:null=\"true\"");
				}
				else
				{
					value = FormatValue(value, type, ProtocolVersion, GetDateTimeFormat());
				}
			}
			if (value == null)
			{
				entryBuffer.RCa("/>");
				return;
			}
			entryBuffer.RCa(">").RCa(MirorelHelpers.XmlEncode(value)).RCa("</d:").RCa(name).RCa(">");
		}

		public static string FormatValueDefault(string value, string type, double version)
		{
			return FormatValue(value, type, version, DateTimeFormat);
		}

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
		private string pendingEntry = "";
		protected internal string BaseUri = "";
		protected internal string ResourceName = "";
		protected internal PropertyMap SelectMap = new PropertyMap();
		private TextBuilder entryBuffer = new TextBuilder();
		private TextBuilder namespaceAttributes = new TextBuilder();
		protected internal TextBuilder KeyBuffer = new TextBuilder();
		internal string KeyValues = "";
		protected internal PropertyMap FieldMap = new PropertyMap();
		private ItemList2<string> keyFields = new ItemList2<string>();
		protected internal int TopLimit = -1;
		private bool singleEntryWritten;
		protected internal bool FormatAsEntry;
		protected internal DataRecord Entity;
		private string httpMethod;
		protected internal int EntryCount;
		protected internal int RowCount;
		protected internal bool StatusWritten;
		protected internal bool UseRawNames;

		public FeedWriter()
		{
		}
	}
}
