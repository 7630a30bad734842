/*
 * Maps stored-procedure parameter metadata between result-set rows, SpParameterInfo objects and
 * value vectors. A static constructor builds fifteen FieldDescriptor entries, whose ordinals 0 to
 * 14 match their positions in Descriptors, and GetColumns returns that array. ReadRow reads each
 * column by ordinal with a fallback and parses the extra column's text. ToVector turns an object
 * back into fifteen values, and AppendXmlFields writes the required flag as XML text.
 */
using System;
using MelmeTro.core.j2cs;
using MelmeTro.core;
using EvdeFen.Sql;

namespace DataAccess
{
	// Sp parameters MetaType class
	internal sealed class SpParameterMapper:ResultSetMapper<SpParameterInfo>
	{
		public static FieldDescriptor OrdinalColumn;
		public static FieldDescriptor IdColumn;
		public static FieldDescriptor CatalogColumn;
		public static FieldDescriptor SchemaColumn;
		public static FieldDescriptor ProcedureColumn;
		
		public static FieldDescriptor ParameterColumn;
		public static FieldDescriptor TypeColumn;
		public static FieldDescriptor SizeColumn;
		public static FieldDescriptor PrecisionColumn;
		public static FieldDescriptor ScaleColumn;
		public static FieldDescriptor NullableColumn;
		public static FieldDescriptor RequiredColumn;
		public static FieldDescriptor DataTypeColumn;
		public static FieldDescriptor DescriptionColumn;
		public static FieldDescriptor ExtraColumn;
		public static FieldDescriptor[] Descriptors;
		
		/// <summary>
		/// Runs once, before the type is first used, so every mapper shares the same descriptor
		/// objects.
		/// </summary>
		static SpParameterMapper()
		{
			OrdinalColumn = new FieldDescriptor(TDS.Core.TDS_Token.DecodeCachedString(typeof(TokenTypes), 0, 1094172510), 0);
			IdColumn = new FieldDescriptor(MIMEPart.Ⴃ(null, 0, 'û', 278965940), 1);
			CatalogColumn = new FieldDescriptor(ResponseParser.DecodeStringAlternate(6, 333521038, '+'), 2);
			SchemaColumn = new FieldDescriptor(ReturnValueCommand.DecodeTableEntry(1079457060, 7, 2, 4L), 3);
			ProcedureColumn = new FieldDescriptor(ReturnValueCommand.DecodeTableEntry(1079444146, 28, 6, 11L), 4);
			ParameterColumn = new FieldDescriptor(MelmeTro.Formatters.toitalic.Ⴃ(991557228, 'î', 1), 5);
			TypeColumn = new FieldDescriptor(ReturnValueCommand.DecodeTableEntry(1079450401, 23, 8, 6L), 6);
			SizeColumn = new FieldDescriptor(ReturnValueCommand.DecodeTableEntry(1079456151, 26, 2, 14L), 7);
			PrecisionColumn = new FieldDescriptor(StringResolver.DecodeString(11L, null, 994152179, 7), 8);
			ScaleColumn = new FieldDescriptor(MelmeTro.Formatters.toitalic.Ⴃ(991557369, 'Ï', 1), 9);
			NullableColumn = new FieldDescriptor(StringResolver.DecodeString(10L, null, 994153618, 3), 10);
			RequiredColumn = new FieldDescriptor(ConnectionOption.DecodeString(7, 1116028873, 8), 11);
			DataTypeColumn = new FieldDescriptor(ResponseParser.DecodeStringAlternate(2, 333522182, 'Â'), 12);
			DescriptionColumn = new FieldDescriptor(MelmeTro.Formatters.toitalic.Ⴃ(991553338, 'z', 8), 13);
			// Only the extra column is built with maximum size 65535 rather than the default 2000;
			// its width stays 16.
			ExtraColumn = new FieldDescriptor(ConnectionOption.DecodeString(7, 1116031194, 3), 14, 16, 65535);
			// The order here matches ordinals 0 to 14, so each descriptor's index in Descriptors
			// equals its Ordinal.
			FieldDescriptor[] columns = new FieldDescriptor[] {OrdinalColumn, IdColumn, CatalogColumn, SchemaColumn, ProcedureColumn, ParameterColumn, TypeColumn, SizeColumn, PrecisionColumn, ScaleColumn, NullableColumn, RequiredColumn, DataTypeColumn, DescriptionColumn, ExtraColumn};
			Descriptors = columns;
		}
		/// <summary>
		/// Returns the shared static array itself, so a caller that changes an element changes it
		/// for every mapper.
		/// </summary>
		public override FieldDescriptor[] GetColumns()
		{
			return Descriptors;
		}

		public override JavaVector ToVector(System.Object value)
		{
			// A null value passes the cast but fails on the first getter, and any other type makes
			// the cast throw InvalidCastException.
			SpParameterInfo info = (SpParameterInfo) value;
			JavaVector vector = new JavaVector();
			vector.Add(info.GetOrdinal());
			vector.Add(info.GetId());
			vector.Add(info.GetCatalogName());
			vector.Add(info.GetSchemaName());
			vector.Add(info.GetProcedureName());
			vector.Add(info.GetParameterName());
			vector.Add(info.GetParamType());
			vector.Add(info.GetDataType());
			vector.Add(info.GetColumnSize());
			vector.Add(info.GetPrecision());
			vector.Add(info.GetScale());
			vector.Add(info.GetIsNullable());
			vector.Add(info.GetDataTypeName());
			vector.Add(info.GetDescription());
			// The fifteenth value is the text that SerializeExtraInfo builds from the whole info
			// object.
			vector.Add(this.SerializeExtraInfo(info));
			return vector;
		}

		/// <summary>
		/// Each column is read by its descriptor's ordinal with a fallback argument: 0 for the
		/// ordinal, type and nullable columns, 16 for size, 255 for precision and scale, true for
		/// required, and null for the strings.
		/// </summary>
		public override SpParameterInfo ReadRow(EvdeFen.Sql.IResultSet resultSet)
		{
			int ordinal = ReadInt(resultSet, OrdinalColumn.Ordinal, 0);
			String id = (String) ReadStringOrDefault(resultSet, IdColumn.Ordinal, null);
			String catalog = (String) ReadStringOrDefault(resultSet, CatalogColumn.Ordinal, null);
			String schema = (String) ReadStringOrDefault(resultSet, SchemaColumn.Ordinal, null);
			String procedure = (String) ReadStringOrDefault(resultSet, ProcedureColumn.Ordinal, null);
			String parameterName = (String) ReadStringOrDefault(resultSet, ParameterColumn.Ordinal, null);
			int type = ReadInt(resultSet, TypeColumn.Ordinal, 0);
			int size = ReadInt(resultSet, SizeColumn.Ordinal, 16);
			int precision = ReadInt(resultSet, PrecisionColumn.Ordinal, 255);
			int scale = ReadInt(resultSet, ScaleColumn.Ordinal, 255);
			int nullable = ReadInt(resultSet, NullableColumn.Ordinal, 0);
			bool required = this.ReadBool(resultSet, RequiredColumn.Ordinal, true);
			String dataType = (String) ReadStringOrDefault(resultSet, DataTypeColumn.Ordinal, null);
			String description = (String) ReadStringOrDefault(resultSet, DescriptionColumn.Ordinal, null);
			String extra = (String) ReadStringOrDefault(resultSet, ExtraColumn.Ordinal, null);
			// The extra column's text is parsed twice. The first pass fills a hashtable from which
			// one flag is read, with false passed as its fallback. The second pass fills a list
			// that becomes the parameter's value list.
			JavaHashtable attributes = (JavaHashtable) ParseXmlAttributes(extra);
			bool extraFlag = Utilities.GetValueAsBool((String) attributes.Get(TDS.Core.TDS_Token.DecodeCachedString(typeof(SpanInfo), 2, 1094175330)), false);
			JavaArrayList<String> values = (JavaArrayList<String>) ParseXmlToList(extra);
			return new SpParameterInfo(ordinal, id, catalog, schema, procedure, parameterName, type, size, precision, scale, nullable, required, extraFlag, dataType, description, values);
		}

		/// <summary>
		/// Appends three fixed strings, then one of two strings chosen by GetIsRequired, then one
		/// more fixed string. Nothing else from info is written into the caller's buffer.
		/// </summary>
		protected internal override void AppendXmlFields(SpParameterInfo info, ByteBuffer buffer)
		{
			buffer.Append(MelmeTro.Formatters.toitalic.Ⴃ(991557196, 'E', 8)).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(FileTransferState), 1, 1094175329)).Append(MIMEPart.Ⴃ(null, 7, '-', 278965842));
			buffer.Append(info.GetIsRequired() ? nsoftware.IPWorks.ECertMgr.Ⴍ(10, 5, 675263339) : MIMEPart.Ⴃ(null, 8, '\u0011', 278968230));
			buffer.Append(ResponseParser.DecodeStringFromTable(1, 851962600, '³'));
		}
	}
}
