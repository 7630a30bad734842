/*
 * Maps rows of a result set to typed items, and items back to value vectors. An abstract generic
 * base supplies readers for strings, ints and bools that tolerate null, parsers that turn XML
 * metadata text into a hashtable or a string list, and a serializer that writes an item's extra
 * info as XML. Derived mappers declare their column descriptors and call these helpers from
 * ReadRow and ToVector. TableInfoMapper builds its eight column descriptors once, in a static
 * constructor, and reads each row by the ordinals stored in them.
 */
using System;
using System.Collections;
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	/// <summary>
	/// Subclasses supply the column list, the item-to-vector conversion and the row reader. The
	/// base declares no fields, so its helpers carry nothing from one row to the next.
	/// </summary>
	internal abstract class ResultSetMapper<TItem>
	{
		public abstract FieldDescriptor[] GetColumns();

		public abstract JavaVector ToVector(object item);

		public abstract TItem ReadRow(EvdeFen.Sql.IResultSet resultSet);

		protected internal string ReadString(EvdeFen.Sql.IResultSet resultSet, int index)
		{
			// A null from GetValue comes back as null, which ReadStringOrDefault relies on to
			// choose its default.
			string value = (string)resultSet.GetValue(index, 16);
			return value;
		}

		protected internal object ReadValue(EvdeFen.Sql.IResultSet resultSet, int index)
		{
			object result;
			object value = resultSet.GetValue(index);
			// Both a null reference and DBNull.Value become null, so callers test only one case.
			if ((value != null) && (value != DBNull.Value))
			{
				result = value;
			}
			else
			{
				result = null;
			}
			return result;
		}

		protected internal int ReadInt(EvdeFen.Sql.IResultSet resultSet, int index, int defaultValue)
		{
			int result;
			object value;

			// A present value is converted from its string form by Utilities.GetValueAsInt, which
			// also receives defaultValue. A missing value skips the conversion and yields
			// defaultValue directly.
			if ((value = this.ReadValue(resultSet, index)) != null)
			{
				result = Utilities.GetValueAsInt((string)value, defaultValue);
			}
			else
			{
				result = defaultValue;
			}
			return result;
		}

		protected internal bool ReadBool(EvdeFen.Sql.IResultSet resultSet, int index, bool defaultValue)
		{
			bool result;
			object value;

			// As in ReadInt, a missing value returns defaultValue. For example, a null IsHidden
			// column gives false in ReadRow.
			if ((value = this.ReadValue(resultSet, index)) != null)
			{
				result = Utilities.GetValueAsBool((string)value, defaultValue);
			}
			else
			{
				result = defaultValue;
			}
			return result;
		}

		protected internal string ReadStringOrDefault(EvdeFen.Sql.IResultSet resultSet, int index, string defaultValue)
		{
			string result;
			string value;

			if ((value = this.ReadString(resultSet, index)) != null)
			{
				result = value;
			}
			else
			{
				result = defaultValue;
			}
			return result;
		}

		protected internal JavaHashtable ParseXmlToHashtable(string xml)
		{
			AttributeMapHandler parser;
			Hashtable result;
			// Null or empty XML returns null without creating a parser. Otherwise only elements
			// matched by /metadata/option are collected as attributes.
			if (!Utilities.IsNullOrEmpty(xml))
			{
				parser = new AttributeMapHandler();
				parser.AddXPath("/metadata/option");
				parser.Parse(xml);
				result = parser.GetAttributes();
			}
			else
			{
				result = null;
			}
			return result as JavaHashtable;
		}

		protected internal JavaArrayList<string> ParseXmlToList(string xml)
		{
			ListElementHandler parser;
			object result;

			if (!Utilities.IsNullOrEmpty(xml))
			{
				parser = new ListElementHandler();
				// Collects the values of /metadata/column elements into a string list.
				parser.AddXPath("/metadata/column");
				parser.Parse(xml);
				result = parser.GetValues();
			}
			else
			{
				result = null;
			}
			return ((JavaArrayList<string>)result);
		}

		protected internal JavaHashtable ParseXmlAttributes(string xml)
		{
			AttributeMapHandler parser;
			object result;

			if (!Utilities.IsNullOrEmpty(xml))
			{
				parser = new AttributeMapHandler();
				// Uses the same path as ParseXmlToList but gathers attributes instead of element
				// values.
				parser.AddXPath("/metadata/column");
				parser.Parse(xml);
				result = parser.GetAttributes();
			}
			else
			{
				result = null;
			}
			return (JavaHashtable)result;
		}

		protected internal string SerializeExtraInfo(TItem item)
		{
			string result;

			// Items that do not implement IExtraInfo yield null, and ToVector stores that null in
			// its last slot.
			if (item is IExtraInfo)
			{
				IExtraInfo extraInfo = (IExtraInfo)item;
				ByteBuffer buffer = new ByteBuffer();
				buffer.Append("<metadata>");
				string[] names = (string[])extraInfo.ListExtraInfoNames();

				for (int i = 0; i < names.Length; i++)
				{
					string name = names[i];
					object value = extraInfo.GetExtraInfo(name);
					// Each name and value is XML-encoded, and a non-string value becomes null
					// through the as cast before encoding. For example, name a with value x gives
					// <option name="a">x</option>, the element shape that ParseXmlToHashtable
					// reads.
					buffer.Append("<option name=\"").Append(Utilities.XmlEncode(name)).Append("\">");
					buffer.Append(Utilities.XmlEncode(value as string));
					buffer.Append("</option>");
				}

				// Subclass fields are written after every option but inside the root element, so
				// the closing tag must stay after this call.
				AppendXmlFields(item, buffer);
				buffer.Append("</metadata>");
				result = buffer.ToString();
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Writes nothing by default, and TableInfoMapper does not override it.
		/// </summary>
		protected internal virtual void AppendXmlFields(TItem item, ByteBuffer buffer)
		{
		}
	}

	/// <summary>
	/// represents the metadata information for the table/view
	/// </summary>
	internal sealed class TableInfoMapper : ResultSetMapper<TableInfo>
	{
		public static FieldDescriptor CatalogColumn;
		public static FieldDescriptor SchemaColumn;
		public static FieldDescriptor TableNameColumn;
		public static FieldDescriptor TableTypeColumn;
		public static FieldDescriptor RemarkColumn;
		public static FieldDescriptor DescriptionColumn;
		public static FieldDescriptor IsHiddenColumn;
		public static FieldDescriptor PropertiesColumn;
		public static FieldDescriptor[] AllColumns;

		/// <summary>
		/// Runs once, before first use. It calls RegisterResourceResolver before any descriptor is
		/// built, and gives each descriptor the ordinal, 0 through 7, that ReadRow later passes to
		/// the readers.
		/// </summary>
		static TableInfoMapper()
		{
			QueryNormalizer2.RegisterResourceResolver();
			CatalogColumn = new FieldDescriptor(ResponseParser.DecodeStringAlternate(4, 333521036, '$'), 0);
			SchemaColumn = new FieldDescriptor(ReturnValueCommand.DecodeTableEntry(1079457062, 20, 0, 9L), 1);
			TableNameColumn = new FieldDescriptor(MIMEPart.Ⴃ(null, 6, '+', 278969625), 2);
			TableTypeColumn = new FieldDescriptor(MelmeTro.Formatters.toitalic.Ⴃ(991553380, '~', 2), 3);
			RemarkColumn = new FieldDescriptor(TDS.Core.TDS_Token.DecodeCachedString(typeof(MIRORELEngine), 7, 1094173214), 4);
			DescriptionColumn = new FieldDescriptor(ResponseParser.DecodeStringFromTable(5, 851962792, '5'), 5);
			IsHiddenColumn = new FieldDescriptor(ResponseParser.DecodeStringFromTable(1, 851964984, 'Æ'), 6);
			PropertiesColumn = new FieldDescriptor(ConnectionOption.DecodeString(13, 1116031193, 0), 7, 16, 65535);

			// Each descriptor's index in AllColumns equals its ordinal.
			FieldDescriptor[] columns = new FieldDescriptor[8];
			columns[0] = CatalogColumn;
			columns[1] = SchemaColumn;
			columns[2] = TableNameColumn;
			columns[3] = TableTypeColumn;
			columns[4] = RemarkColumn;
			columns[5] = DescriptionColumn;
			columns[6] = IsHiddenColumn;
			columns[7] = PropertiesColumn;
			AllColumns = columns;
		}

		public override FieldDescriptor[] GetColumns()
		{
			return AllColumns;
		}

		public override JavaVector ToVector(object item)
		{
			TableInfo table;
			JavaVector vector;

			// The cast throws InvalidCastException when item is not a TableInfo.
			table = (TableInfo)item;
			vector = new JavaVector();
			vector.Add(table.GetCatalogName());
			vector.Add(table.GetSchemaName());
			vector.Add(table.GetTableName());
			vector.Add(table.GetTableType());
			vector.Add(table.GetProperties());
			vector.Add(table.GetRemark());
			vector.Add(table.GetIsHidden());
			vector.Add(this.SerializeExtraInfo(table));
			return vector;
		}

		public override TableInfo ReadRow(EvdeFen.Sql.IResultSet resultSet)
		{
			string catalog;
			string schema;
			string tableName;
			string tableType;
			string remark;
			string description;
			bool isHidden;
			JavaArrayList<string> columns;
			TableInfo table;

			// Every string column falls back to null, and the hidden flag falls back to false.
			catalog = ReadStringOrDefault(resultSet, CatalogColumn.Ordinal, null);
			schema = ReadStringOrDefault(resultSet, SchemaColumn.Ordinal, null);
			tableName = ReadStringOrDefault(resultSet, TableNameColumn.Ordinal, null);
			tableType = ReadStringOrDefault(resultSet, TableTypeColumn.Ordinal, null);
			remark = ReadStringOrDefault(resultSet, RemarkColumn.Ordinal, null);
			description = ReadStringOrDefault(resultSet, DescriptionColumn.Ordinal, null);
			isHidden = this.ReadBool(resultSet, IsHiddenColumn.Ordinal, false);
			// The properties column text is parsed as /metadata/column elements into a string
			// list. A null or empty value passes a null list to TableInfo.
			columns = ParseXmlToList(ReadStringOrDefault(resultSet, PropertiesColumn.Ordinal, null));

			table = new TableInfo(catalog, schema, tableName, tableType, remark, description, isHidden, columns);
			return table;
		}
	}
}
