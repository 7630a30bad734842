/*
 * Maps SQL column metadata between ColumnInfo objects and 23-slot rows, in both directions. The
 * static constructor builds one FieldDescriptor per slot and collects them in Fields, which
 * GetColumns hands to the base ResultSetMapper. ToVector flattens a ColumnInfo into a JavaVector
 * in slot order, and ReadRow rebuilds a ColumnInfo from a result set by reading the same slot
 * positions. The layout that ToVector writes and the ordinals that ReadRow reads must change
 * together, or values land in the wrong constructor arguments.
 */
namespace DataAccess
{
	/// <summary>
	/// Holds no instance state, so all instances share the static descriptors below.
	/// </summary>
	internal sealed class ColumnInfoRowMapper : DataAccess.ResultSetMapper<EvdeFen.Sql.ColumnInfo>
	{
		public ColumnInfoRowMapper() : base()
		{
		}
		/// <summary>
		/// Each descriptor pairs a column name with its fixed position. The positions run from 0 to
		/// 22 in the order the fields are declared.
		/// </summary>
		public static DataAccess.FieldDescriptor OrdinalField;
		public static DataAccess.FieldDescriptor TypeNameField;
		public static DataAccess.FieldDescriptor CatalogNameField;
		public static DataAccess.FieldDescriptor SchemaNameField;
		public static DataAccess.FieldDescriptor TableNameField;
		public static DataAccess.FieldDescriptor TableAliasField;
		public static DataAccess.FieldDescriptor ColumnNameField;
		public static DataAccess.FieldDescriptor ColumnAliasField;
		public static DataAccess.FieldDescriptor ColumnSizeField;
		public static DataAccess.FieldDescriptor PrecisionField;
		public static DataAccess.FieldDescriptor ScaleField;
		public static DataAccess.FieldDescriptor DataTypeField;
		public static DataAccess.FieldDescriptor IsDbGeneratedField;
		public static DataAccess.FieldDescriptor IsOwnedByDbField;
		public static DataAccess.FieldDescriptor IsHiddenField;
		public static DataAccess.FieldDescriptor IsNullableField;
		public static DataAccess.FieldDescriptor IsReadonlyField;
		public static DataAccess.FieldDescriptor IsKeyField;
		public static DataAccess.FieldDescriptor IsAutoIncrementField;
		public static DataAccess.FieldDescriptor DescriptionField;
		public static DataAccess.FieldDescriptor ReferenceField;
		public static DataAccess.FieldDescriptor ExtraPropertiesField;
		public static DataAccess.FieldDescriptor CacheFlagsField;
		/// <summary>
		/// Listed in ordinal order, so Fields[i].Ordinal equals i for every entry.
		/// </summary>
		public static DataAccess.FieldDescriptor[] Fields;

		static ColumnInfoRowMapper()
		{
			// Runs before any descriptor name is computed, so it must stay the first statement.
			DataAccess.QueryNormalizer2.RegisterResourceResolver();
			// Each name comes from a string lookup helper; only the second constructor argument,
			// the position, is read by this class.
			OrdinalField = new DataAccess.FieldDescriptor(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.InMemoryMetaCacheContext.CacheState), 5, 1094172507), 0);
			TypeNameField = new DataAccess.FieldDescriptor(MelmeTro.core.MIMEPart.DecodeString(null, 3, 'q', 278965943), 1);
			CatalogNameField = new DataAccess.FieldDescriptor(DataAccess.ResponseParser.DecodeStringAlternate(2, 333521034, '\r'), 2);
			SchemaNameField = new DataAccess.FieldDescriptor(DataAccess.ReturnValueCommand.DecodeTableEntry(1079457058, 0, 4, 6L), 3);
			TableNameField = new DataAccess.FieldDescriptor(MelmeTro.core.MIMEPart.DecodeString(null, 7, 'q', 278969624), 4);
			TableAliasField = new DataAccess.FieldDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(7, 851962787, 'Ð'), 5);
			ColumnNameField = new DataAccess.FieldDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(4, 851965928, 'ú'), 6);
			ColumnAliasField = new DataAccess.FieldDescriptor(MelmeTro.core.ConnectionOption.DecodeString(13, 1116031259, 5), 7);
			ColumnSizeField = new DataAccess.FieldDescriptor(DataAccess.ReturnValueCommand.DecodeTableEntry(1079456150, 30, 3, 4L), 8);
			PrecisionField = new DataAccess.FieldDescriptor(DataAccess.StringResolver.DecodeString(1L, null, 994152181, 1), 9);
			ScaleField = new DataAccess.FieldDescriptor(MelmeTro.Formatters.toitalic.DecodeString(991557369, '\u009E', 1), 10);
			DataTypeField = new DataAccess.FieldDescriptor(DataAccess.StringResolver.DecodeString(6L, null, 994153616, 1), 11);
			IsDbGeneratedField = new DataAccess.FieldDescriptor(DataAccess.ResponseParser.DecodeStringAlternate(3, 333522183, 'p'), 12);
			IsOwnedByDbField = new DataAccess.FieldDescriptor(MelmeTro.core.ConnectionOption.DecodeString(13, 1116031239, 7), 13);
			IsHiddenField = new DataAccess.FieldDescriptor(DataAccess.DaemonDataSourceFactory.ResolveName('\u000B', 8, 1485132067, typeof(EvdeFen.Sql.SqlLoadMemoryQueryStatement)), 14);
			IsNullableField = new DataAccess.FieldDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(3, 851964986, '\u0089'), 15);
			IsReadonlyField = new DataAccess.FieldDescriptor(MelmeTro.core.ConnectionOption.DecodeString(3, 1116028864, 1), 16);
			IsKeyField = new DataAccess.FieldDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(3, 851962808, 'D'), 17);
			IsAutoIncrementField = new DataAccess.FieldDescriptor(DataAccess.ReturnValueCommand.DecodeTableEntry(1079456128, 6, 0, 8L), 18);
			DescriptionField = new DataAccess.FieldDescriptor(TDS.Core.TDS_Token.DecodeCachedString(typeof(DataAccess.CipherHelper2), 1, 1094172474), 19);
			ReferenceField = new DataAccess.FieldDescriptor(MelmeTro.Formatters.toitalic.DecodeString(991553331, '\u0091', 1), 20);
			ExtraPropertiesField = new DataAccess.FieldDescriptor(DataAccess.StringResolver.DecodeString(1L, null, 994153695, 1), 21);
			// Only this last descriptor takes the two extra arguments.
			CacheFlagsField = new DataAccess.FieldDescriptor(MelmeTro.core.ConnectionOption.DecodeString(5, 1116031192, 1), 22, 16, 65535);
			Fields = new DataAccess.FieldDescriptor[23] {OrdinalField, TypeNameField, CatalogNameField, SchemaNameField, TableNameField, TableAliasField, ColumnNameField, ColumnAliasField, ColumnSizeField, PrecisionField, ScaleField, DataTypeField, IsDbGeneratedField, IsOwnedByDbField, IsHiddenField, IsNullableField, IsReadonlyField, IsKeyField, IsAutoIncrementField, DescriptionField, ReferenceField, ExtraPropertiesField, CacheFlagsField};
		}
		/// <summary>
		/// Returns the shared static array itself, not a copy, so a caller that changes it changes
		/// it for every mapper.
		/// </summary>
		public override DataAccess.FieldDescriptor[] GetColumns()
		{
			return Fields;
		}
		/// <summary>
		/// A non-ColumnInfo argument makes the cast throw InvalidCastException. A null argument
		/// throws NullReferenceException at the first getter call.
		/// </summary>
		public override MelmeTro.core.j2cs.JavaVector ToVector(object objInfo)
		{
			EvdeFen.Sql.ColumnInfo info = (EvdeFen.Sql.ColumnInfo)objInfo;
			MelmeTro.core.j2cs.JavaVector objVector = new MelmeTro.core.j2cs.JavaVector();
			objVector.Add(info.GetOrdinal());
			// Slot 1 holds a fixed string instead of a ColumnInfo value.
			objVector.Add(DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, '\u009F'));
			objVector.Add(info.GetCatalogName());
			objVector.Add(info.GetSchemaName());
			objVector.Add(info.GetTableName());
			objVector.Add(info.GetTableAlias());
			objVector.Add(info.GetColumnName());
			objVector.Add(info.GetColumnAlias());
			// From slot 8 on, the order is data type, size, precision, scale. ReadRow reads back
			// in this order.
			objVector.Add(info.GetDataType());
			objVector.Add(info.GetColumnSize());
			objVector.Add(info.GetPrecision());
			objVector.Add(info.GetScale());
			// Slot 12 is another fixed string, so the boolean flags occupy slots 13 to 19.
			objVector.Add(DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, 's'));
			objVector.Add(info.GetIsDbGenerated());
			objVector.Add(info.GetIsOwnedByDB());
			objVector.Add(info.GetIsHidden());
			objVector.Add(info.GetIsNullable());
			objVector.Add(info.GetIsReadonly());
			objVector.Add(info.GetIsKey());
			objVector.Add(info.GetIsAutoIncrement());
			objVector.Add(info.GetDescription());
			objVector.Add(info.GetReference());
			// Slot 22 carries the extra properties as one serialized string, which ReadRow parses
			// back into a Hashtable.
			objVector.Add(this.SerializeExtraInfo(info));
			return objVector;
		}
		/// <summary>
		/// Reads each slot at the position where ToVector wrote it, and ignores slots 1 and 12.
		/// From slot 8 on, the descriptor used for a value is not the one with the same name. For
		/// example, dataType is read at ColumnSizeField.Ordinal, which is 8, the slot ToVector
		/// fills with GetDataType.
		/// </summary>
		public override EvdeFen.Sql.ColumnInfo ReadRow(EvdeFen.Sql.IResultSet rs)
		{
			// The last argument of each Read call is the fallback value, so an absent ordinal
			// reads as 0.
			int ordinal = this.ReadInt(rs, OrdinalField.Ordinal, 0);
			string catalogName = this.ReadStringOrDefault(rs, CatalogNameField.Ordinal, null);
			string schemaName = this.ReadStringOrDefault(rs, SchemaNameField.Ordinal, null);
			string tableName = this.ReadStringOrDefault(rs, TableNameField.Ordinal, null);
			string tableAlias = this.ReadStringOrDefault(rs, TableAliasField.Ordinal, null);
			string columnName = this.ReadStringOrDefault(rs, ColumnNameField.Ordinal, null);
			string columnAlias = this.ReadStringOrDefault(rs, ColumnAliasField.Ordinal, null);
			// Fallbacks are 16 for the data type, 255 for both size and precision, and 0 for
			// scale.
			int dataType = this.ReadInt(rs, ColumnSizeField.Ordinal, 16);
			int columnSize = this.ReadInt(rs, PrecisionField.Ordinal, 255);
			int precision = this.ReadInt(rs, ScaleField.Ordinal, 255);
			int scale = this.ReadInt(rs, DataTypeField.Ordinal, 0);
			// The flags come from slots 13 to 19. isNullable falls back to true, and the other
			// flags fall back to false.
			bool isDbGenerated = this.ReadBool(rs, IsOwnedByDbField.Ordinal, false);
			bool isOwnedByDB = this.ReadBool(rs, IsHiddenField.Ordinal, false);
			bool isHidden = this.ReadBool(rs, IsNullableField.Ordinal, false);
			bool isNullable = this.ReadBool(rs, IsReadonlyField.Ordinal, true);
			bool isReadonly = this.ReadBool(rs, IsKeyField.Ordinal, false);
			bool isKey = this.ReadBool(rs, IsAutoIncrementField.Ordinal, false);
			bool isAutoIncrement = this.ReadBool(rs, DescriptionField.Ordinal, false);
			// Description and reference come from slots 20 and 21.
			string description = this.ReadStringOrDefault(rs, ReferenceField.Ordinal, null);
			string reference = this.ReadStringOrDefault(rs, ExtraPropertiesField.Ordinal, null);
			// The serialized properties in slot 22 go through ParseXmlToHashtable before the
			// ColumnInfo is built.
			System.Collections.Hashtable properties = this.ParseXmlToHashtable(this.ReadStringOrDefault(rs, CacheFlagsField.Ordinal, null));
			return new EvdeFen.Sql.ColumnInfo(ordinal, catalogName, schemaName, tableName, tableAlias, columnName, columnAlias, dataType, columnSize, precision, scale, isDbGenerated, isOwnedByDB, isHidden, isNullable, isReadonly, isKey, isAutoIncrement, description, reference, properties);
		}
	}

}
