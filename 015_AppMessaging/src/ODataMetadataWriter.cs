/*
 * Builds an OData metadata document from records that describe tables and actions. The first
 * record writes a header whose form depends on ProtocolVersion. Each table record appends an
 * EntityType to the output and queues an EntitySet or Singleton entry. Each action record appends
 * its types and queues an import entry. Relationship columns add navigation properties and, below
 * version 4, associations. Begin then writes the collected associations, the EntityContainer with
 * the queued entries and, for version 3 only, the association sets, and closes the document.
 */
using System;
using System.Linq;

namespace App.Messaging
{
	internal sealed class ODataMetadataWriter : FeedWriterBase
	{
		/// <summary>
		/// EntityContainer children collected across records; only Begin writes them.
		/// </summary>
		private string containerEntries = "";

		/// <summary>
		/// Association elements built below version 4; Begin writes them ahead of the container.
		/// </summary>
		private string associations = "";

		/// <summary>
		/// AssociationSet elements, which Begin writes inside the container only when the version
		/// is exactly 3.
		/// </summary>
		private string associationSets = "";

		private bool headerWritten;

		public ByteStream2 outputStream;

		private DataRecord inputItem;

		internal MirorelException lastError;

		public override void Begin(RequestContext context)
		{
			if (!headerWritten)
			{
				WriteHeader(context);
			}
			if (!StringUtil.IsEmpty(associations))
			{
				OutputBuffer.Append(FeedWriterBase.Indent3 + associations);
			}
			OutputBuffer.Append(FeedWriterBase.Indent3 + "<EntityContainer Name=\"" + ContainerName + "\"");
			// m:IsDefaultEntityContainer is written only for versions below 4.
			if (ProtocolVersion < FeedWriterBase.Version4)
			{
				OutputBuffer.Append(" m:IsDefaultEntityContainer=\"true\"");
			}
			OutputBuffer.Append(">\r\n");
			OutputBuffer.Append(containerEntries);
			if (FeedWriterBase.Version3 == ProtocolVersion)
			{
				OutputBuffer.Append(associationSets);
			}
			OutputBuffer.Append(FeedWriterBase.Indent3 + "</EntityContainer>\r\n");
			OutputBuffer.Append(FeedWriterBase.Indent2 + "</Schema>\r\n");
			OutputBuffer.Append(FeedWriterBase.Indent + "</edmx:DataServices>\r\n</edmx:Edmx>\r\n");
			FlushOutput(context);
		}

		public override void Handle(RequestContext context, DataRecord item)
		{
			if (!headerWritten)
			{
				WriteHeader(context);
			}
			string type = item.Get("odata:type");
			// Records typed "action" become actions. "singleton" becomes a Singleton only above
			// version 3 and otherwise falls back to an EntitySet, like any other record.
			if (type != null && type.Equals("action"))
			{
				this.WriteAction(context, item);
			}
			else if (type != null && type.Equals("singleton") && ProtocolVersion > FeedWriterBase.Version3)
			{
				this.WriteEntityType(context, item, true);
			}
			else
			{
				this.WriteEntityType(context, item, false);
			}
		}

		protected internal override void WriteError(RequestContext context, MirorelException error)
		{
			// An error resets the default context's writer and adds nothing to the metadata.
			ContextProvider.GetDefaultContext().GetWriter().Reset();
		}

		private void WriteHeader(RequestContext context)
		{
			// The flag is set before the body, so a header that failed and was passed to Apply is
			// not written again.
			headerWritten = true;
			try
			{
				if (inputItem == null)
				{
					inputItem = context.GetInputItem();
				}
				if (context.GetResponseHeaders("") != null)
				{
					context.GetResponseHeaders("").Set("Content-Type", "application/xml;charset=utf-8");
				}
				// A null or empty container name falls back to a fixed default, which also serves
				// as the schema namespace and qualifies every type reference.
				if (ContainerName == null || ContainerName.Length <= 0)
				{
					ContainerName = "MelmeTroDB";
				}
				// Version 4 and above uses the edmx 4.0 namespaces, exactly version 3 uses data
				// service version 3.0, and anything else gets the 2.0 form.
				if (ProtocolVersion >= FeedWriterBase.Version4)
				{
					OutputBuffer.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<edmx:Edmx Version=\"4.0\" xmlns:edmx=\"http://docs.oasis-open.org/odata/ns/edmx\">\r\n  <edmx:DataServices>\r\n    <Schema Namespace=\"" + ContainerName + "\" xmlns=\"http://docs.oasis-open.org/odata/ns/edm\">\r\n");
				}
				else if (ProtocolVersion == FeedWriterBase.Version3)
				{
					OutputBuffer.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<edmx:Edmx Version=\"1.0\" xmlns:edmx=\"http://schemas.microsoft.com/ado/2007/06/edmx\">\r\n  <edmx:DataServices m:DataServiceVersion=\"3.0\" m:MaxDataServiceVersion=\"3.0\" xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\">\r\n    <Schema Namespace=\"" + ContainerName + "\" xmlns=\"http://schemas.microsoft.com/ado/2009/11/edm\">\r\n");
				}
				else
				{
					OutputBuffer.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>\r\n<edmx:Edmx Version=\"1.0\" xmlns:edmx=\"http://schemas.microsoft.com/ado/2007/06/edmx\">\r\n    <edmx:DataServices xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\" m:DataServiceVersion=\"2.0\">\r\n        <Schema Namespace=\"" + ContainerName + "\" xmlns:d=\"http://schemas.microsoft.com/ado/2007/08/dataservices\" xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\" xmlns=\"http://schemas.microsoft.com/ado/2007/05/edm\">\r\n");
				}
			}
			catch (MirorelException error)
			{
				this.Apply(context, error);
			}
		}

		/// <summary>
		/// Maps a data type to an Edm type through prefix and suffix tests in a fixed order, so the
		/// first match wins. "datetime" takes the date branch, "integer" the int branch, and
		/// anything unmatched becomes Edm.String. For example, "DateTime" gives Edm.DateTimeOffset
		/// at version 4 and Edm.DateTime at version 3, while "date" at version 4 gives Edm.Date.
		/// Binary and string types carry MaxLength, which is "Max" when size is empty, and also
		/// FixedLength below version 4.
		/// </summary>
		private string BuildProperty(string name, string dataType, string size, string isKey, string isNullable)
		{
			string maxLength = MirorelHelpers.IsEmpty(size) ? "Max" : size;
			// Nullable is written as the lowercased input text; key columns override it to false.
			string nullable = isNullable.ToLower();
			if (isKey.ToLower().Equals("true"))
			{
				nullable = "false";
			}
			string property = "\t<Property Name=\"" + name + "\" Type=\"";
			string type = dataType.ToLower().Trim();
			if (ProtocolVersion >= FeedWriterBase.Version4 && type.Equals("date"))
			{
				property = property + "Edm.Date\" Nullable=\"" + nullable + "\"";
			}
			else if (type.StartsWith("date") || type.StartsWith("datetime"))
			{
				property += "Edm.DateTime";
				if (ProtocolVersion >= FeedWriterBase.Version4)
				{
					property += "Offset";
				}
				property = property + "\" Nullable=\"" + nullable + "\"";
			}
			else if (type.Equals("time"))
			{
				property += "Edm.Time";
				if (ProtocolVersion >= FeedWriterBase.Version4)
				{
					property += "OfDay";
				}
				property = property + "\" Nullable=\"" + nullable + "\"";
			}
			else if (type.StartsWith("int64") || type.StartsWith("long"))
			{
				property = property + "Edm.Int64\" Nullable=\"" + nullable + "\"";
			}
			else if (type.StartsWith("int") || type.StartsWith("integer"))
			{
				property = property + "Edm.Int32\" Nullable=\"" + nullable + "\"";
			}
			else if (type.StartsWith("double"))
			{
				property = property + "Edm.Double\" Nullable=\"" + nullable + "\"";
			}
			else if (type.StartsWith("bool") || type.StartsWith("boolean"))
			{
				property = property + "Edm.Boolean\" Nullable=\"" + nullable + "\"";
			}
			else if (type.StartsWith("decimal"))
			{
				property = property + "Edm.Decimal\" Nullable=\"" + nullable + "\"";
			}
			else if (type.EndsWith("binary"))
			{
				property = property + "Edm.Binary\" Nullable=\"" + nullable + "\" MaxLength=\"" + maxLength + "\" ";
				if (ProtocolVersion < FeedWriterBase.Version4)
				{
					property += "FixedLength=\"false\" ";
				}
			}
			else if (type.EndsWith("guid"))
			{
				property = property + "Edm.Guid\" Nullable=\"" + nullable + "\"";
			}
			else
			{
				property = property + "Edm.String\" Nullable=\"" + nullable + "\" MaxLength=\"" + maxLength + "\" ";
				if (ProtocolVersion < FeedWriterBase.Version4)
				{
					property += "FixedLength=\"false\" ";
				}
			}
			property += "/>\r\n";
			return property;
		}

		private void WriteEntityType(RequestContext context, DataRecord item, bool singleton)
		{
			// Column data comes as parallel lists indexed by position, so cname, iskey,
			// isnullable, cdatatype, csize and relationships each need an entry for every column.
			// A record without odata:cname adds nothing.
			ObjectList3 columnNames = item.GetList("odata:cname", false);
			string table = item.Get("odata:table");
			string entityType = "";
			string keys = "";
			string properties = "";
			string navigation = "";
			ItemList2<ColumnReference> relationships = null;
			if (columnNames == null)
			{
				return;
			}
			// For example, table Orders in container Db queues <EntitySet Name="Orders"
			// EntityType="Db.Orders" />.
			containerEntries = containerEntries + FeedWriterBase.Indent4 + "<" + (singleton ? "Singleton" : "EntitySet") + " Name=\"" + table + "\" " + (singleton ? "Type" : "EntityType") + "=\"" + ContainerName + "." + table + "\" />\r\n";
			for (int column = 0; column < columnNames.Count(); column++)
			{
				string columnName = MirorelHelpers.StripSchemePrefix((string)columnNames.Get(column));
				string isKey = (string)item.GetList("odata:iskey", false).ItemAt(column);
				string isNullable = (string)item.GetList("odata:isnullable", false).ItemAt(column);
				string dataType = (string)item.GetList("odata:cdatatype", false).ItemAt(column);
				string size = (string)item.GetList("odata:csize", false).ItemAt(column);
				string relationshipText = (string)item.GetList("odata:relationships", false).ItemAt(column);
				if (isKey.ToLower().Equals("true"))
				{
					keys = keys + FeedWriterBase.Indent5 + "<PropertyRef Name=\"" + columnName + "\" />\r\n";
				}
				properties += BuildProperty(columnName, dataType, size, isKey, isNullable);
				if (!StringUtil.IsEmpty(relationshipText))
				{
					// relationships is overwritten for each column, so after the loop it holds the
					// references of the last column that had any.
					relationships = ColumnReference.Parse(relationshipText);
					if (relationships != null)
					{
						for (int index = 0; index < relationships.Count(); index++)
						{
							// The index restarts at 0 for each column, so navigation names are
							// numbered from 1 within each column.
							navigation += BuildNavigationProperty(relationships.Get(index), table, index);
						}
					}
				}
			}
			if (relationships != null && ProtocolVersion < FeedWriterBase.Version4)
			{
				for (int index = 0; index < relationships.Count(); index++)
				{
					associations += BuildAssociation(relationships.Get(index), table, index);
				}
			}
			entityType = FeedWriterBase.Indent3 + "<EntityType Name=\"" + table + "\">\r\n";
			entityType = entityType + FeedWriterBase.Indent4 + "<Key>\r\n";
			entityType += keys;
			entityType = entityType + FeedWriterBase.Indent4 + "</Key>\r\n";
			entityType += properties;
			entityType += navigation;
			entityType = entityType + FeedWriterBase.Indent3 + "</EntityType>\r\n";
			// Each entity type is flushed at once, while its container entry waits for Begin.
			OutputBuffer.Append(entityType);
			FlushOutput(context);
		}

		/// <summary>
		/// Returns one Association element and also appends the matching AssociationSet to
		/// associationSets. Names use a 1-based index. For example, container Db, table Orders,
		/// function Customer, target Customers and index 0 give association Db_Orders_Customer_1
		/// and set Orders_Customer_Customers_1. By default the referenced end is 0..1 and this
		/// table's end is *; when kind is 0, the two swap.
		/// </summary>
		private string BuildAssociation(ColumnReference reference, string table, int index)
		{
			string associationName = ContainerName + "_" + table + "_" + reference.FunctionName + "_" + (index + 1);
			string fromMultiplicity = "0..1";
			string toMultiplicity = "*";
			if (reference != null && reference.kind == 0)
			{
				fromMultiplicity = "*";
				toMultiplicity = "0..1";
			}
			TextBuilder association = new TextBuilder("<Association Name=\"").Append(associationName).Append("\">");
			association.Append("<End Type=\"").Append(ContainerName + "." + reference.TableName).Append("\" Role=\"").Append(reference.TableName + "_" + table).Append("\" Multiplicity=\"")
				.Append(fromMultiplicity)
				.Append("\" />");
			association.Append("<End Type=\"").Append(ContainerName + "." + table).Append("\" Role=\"").Append(table + "_" + reference.TableName).Append("\" Multiplicity=\"")
				.Append(toMultiplicity)
				.Append("\" />");
			association.Append("</Association>");
			string setName = table + "_" + reference.FunctionName + "_" + reference.TableName + "_" + (index + 1);
			TextBuilder associationSet = new TextBuilder(FeedWriterBase.Indent4).Append("<AssociationSet Name=\"").Append(setName).Append("\" Association=\"")
				.Append(ContainerName + "." + associationName)
				.Append("\">\r\n");
			associationSet.Append(FeedWriterBase.Indent5).Append("<End Role=\"").Append(reference.TableName + "_" + table).Append("\" EntitySet=\"").Append(reference.TableName)
				.Append("\" />\r\n");
			associationSet.Append(FeedWriterBase.Indent5).Append("<End Role=\"").Append(table + "_" + reference.TableName).Append("\" EntitySet=\"").Append(table)
				.Append("\" />\r\n");
			associationSet.Append(FeedWriterBase.Indent4).Append("</AssociationSet>\r\n");
			associationSets += associationSet.ToString();
			return association.ToString();
		}

		/// <summary>
		/// At version 4 and above, Type names the target as, for example, Db.Customers_1. Below
		/// version 4, Relationship uses the same name BuildAssociation gives its Association, so
		/// the two naming schemes must stay in step.
		/// </summary>
		private string BuildNavigationProperty(ColumnReference reference, string table, int index)
		{
			TextBuilder builder = new TextBuilder("<NavigationProperty Name=\"").Append(reference.FunctionName).Append("\" ");
			if (ProtocolVersion >= FeedWriterBase.Version4)
			{
				builder.Append("Type=\"").Append(ContainerName + "." + reference.TableName + "_" + (index + 1)).Append("\"/>");
			}
			else
			{
				string relationship = ContainerName + "_" + table + "_" + reference.FunctionName + "_" + (index + 1);
				builder.Append("Relationship=\"").Append(ContainerName + "." + relationship).Append("\" ");
				builder.Append("ToRole=\"").Append(reference.TableName).Append("\" ");
				builder.Append("FromRole=\"").Append(table).Append("\"/>");
			}
			return builder.ToString();
		}

		/// <summary>
		/// Input parameters become Edm.String parameters, and output parameters become properties
		/// of a complex type named after the action plus "Output"; other modes are ignored. Below
		/// 4.0 the action is a container import carrying its parameters and return type. From 4.0
		/// on, the container gets an import that refers to a separate Action element. The appended
		/// text is not flushed here and goes out with the next flush.
		/// </summary>
		private void WriteAction(RequestContext context, DataRecord item)
		{
			ObjectList3 parameterNames = item.GetList("odata:pname", false);
			string actionName = item.Get("odata:action");
			if (parameterNames == null)
			{
				return;
			}
			ObjectList3 outputs = new ObjectList3();
			TextBuilder parameters = new TextBuilder();
			for (int index = 0; index < parameterNames.Count(); index++)
			{
				string parameterName = (string)parameterNames.Get(index);
				string required = (string)item.GetList("odata:prequired", false).ItemAt(index);
				string mode = (string)item.GetList("odata:pmode", false).ItemAt(index);
				if (StringHelper.EqualsIgnoreCase(mode, "input"))
				{
					parameters.Append(FeedWriterBase.Indent5 + "<Parameter Name=\"" + parameterName + "\" Type=\"Edm.String\" ");
					if (ProtocolVersion < 4.0)
					{
						parameters.Append("Mode=\"In\" ");
					}
					// Nullable="false" is written only when prequired equals "true" in any case;
					// null or any other value leaves it out.
					if (required != null && StringHelper.EqualsIgnoreCase(required, "true"))
					{
						parameters.Append("Nullable=\"false\" ");
					}
					parameters.Append("/>\r\n");
				}
				else if (StringHelper.EqualsIgnoreCase(mode, "output"))
				{
					outputs.Add(parameterName);
				}
			}
			if (outputs.Count() > 0)
			{
				TextBuilder complexType = new TextBuilder(FeedWriterBase.Indent4 + "<ComplexType Name=\"" + actionName + "Output\">\r\n");
				for (int index = 0; index < outputs.Count(); index++)
				{
					complexType.Append(FeedWriterBase.Indent5 + "<Property Name=\"" + outputs.Get(index) + "\" Type=\"Edm.String\"/>\r\n");
				}
				complexType.Append(FeedWriterBase.Indent4 + "</ComplexType>\r\n");
				OutputBuffer.Append(complexType.ToString());
			}
			if (ProtocolVersion < 4.0)
			{
				containerEntries = containerEntries + FeedWriterBase.Indent4 + "<" + this.GetImportElement() + " Name=\"" + actionName + "\" ";
				if (outputs.Count() > 0)
				{
					containerEntries = containerEntries + "ReturnType=\"Collection(" + ContainerName + "." + actionName + "Output)\"";
				}
				containerEntries += ">\r\n";
				containerEntries = containerEntries + FeedWriterBase.Indent5 + parameters.ToString();
				containerEntries = containerEntries + FeedWriterBase.Indent4 + "</" + this.GetImportElement() + ">\r\n";
				return;
			}
			containerEntries = containerEntries + FeedWriterBase.Indent4 + "<" + this.GetImportElement() + " Name=\"" + actionName + "\" Action=\"" + ContainerName + "." + actionName + "\" />\r\n";
			TextBuilder action = new TextBuilder();
			action.Append(FeedWriterBase.Indent4 + "<Action Name=\"" + actionName + "\" IsBound=\"false\">\r\n");
			action.Append(parameters.ToString());
			if (outputs.Count() > 0)
			{
				action.Append(FeedWriterBase.Indent5 + "<ReturnType Type=\"Collection(" + ContainerName + "." + actionName + "Output)\" />\r\n");
			}
			action.Append(FeedWriterBase.Indent4 + "</Action>\r\n");
			OutputBuffer.Append(action.ToString());
		}
	}
}
