/*
 * Maps stored-procedure metadata between SpInfo objects and six-slot rows. Descriptors for slots 0
 * to 5 are built once in the static constructor and returned by GetColumns. ToVector writes
 * catalog, schema, procedure name, procedure type, description and serialized extra info in that
 * order. ReadRow reads them back from the same positions, so both methods' orders must stay
 * aligned with the descriptor ordinals.
 */
using System.Collections.Generic;

namespace DataAccess
{
	internal sealed class SpInfoRowMapper : DataAccess.ResultSetMapper<EvdeFen.Sql.SpInfo>
	{
		public SpInfoRowMapper() : base()
		{
		}
		public static DataAccess.FieldDescriptor CatalogNameField;
		public static DataAccess.FieldDescriptor SchemaNameField;
		public static DataAccess.FieldDescriptor ProcedureNameField;
		public static DataAccess.FieldDescriptor ProcedureTypeField;
		public static DataAccess.FieldDescriptor DescriptionField;
		public static DataAccess.FieldDescriptor ReferenceField;
		public static DataAccess.FieldDescriptor[] Fields;

		static SpInfoRowMapper()
		{
			// Runs before any descriptor name is computed and must stay first.
			DataAccess.QueryNormalizer2.RegisterResourceResolver();
			CatalogNameField = new DataAccess.FieldDescriptor(DataAccess.ResponseParser.DecodeStringAlternate(7, 333521039, '³'), 0);
			SchemaNameField = new DataAccess.FieldDescriptor(DataAccess.ReturnValueCommand.DecodeTableEntry(1079457063, 0, 1, 10L), 1);
			ProcedureNameField = new DataAccess.FieldDescriptor(DataAccess.ReturnValueCommand.DecodeTableEntry(1079444146, 6, 6, 14L), 2);
			ProcedureTypeField = new DataAccess.FieldDescriptor(DataAccess.StringResolver.DecodeString(0L, null, 994153854, 6), 3);
			DescriptionField = new DataAccess.FieldDescriptor(MelmeTro.Formatters.toitalic.DecodeString(991553328, 'W', 2), 4);
			// Only this descriptor takes the two extra arguments, like the last one in
			// ColumnInfoRowMapper.
			ReferenceField = new DataAccess.FieldDescriptor(MelmeTro.core.ConnectionOption.DecodeString(0, 1116031185, 8), 5, 16, 65535);
			Fields = new DataAccess.FieldDescriptor[6] {CatalogNameField, SchemaNameField, ProcedureNameField, ProcedureTypeField, DescriptionField, ReferenceField};
		}
		public override DataAccess.FieldDescriptor[] GetColumns()
		{
			return Fields;
		}
		/// <summary>
		/// A non-SpInfo argument makes the cast throw InvalidCastException.
		/// </summary>
		public override MelmeTro.core.j2cs.JavaVector ToVector(object objInfo)
		{
			EvdeFen.Sql.SpInfo info = (EvdeFen.Sql.SpInfo)objInfo;
			MelmeTro.core.j2cs.JavaVector objVector = new MelmeTro.core.j2cs.JavaVector();
			objVector.Add(info.GetCatalogName());
			objVector.Add(info.GetSchemaName());
			objVector.Add(info.GetProcedureName());
			objVector.Add(info.GetProcedureType());
			objVector.Add(info.GetDescription());
			// The final slot holds the extra info as one string, which ReadRow turns back into a
			// list.
			objVector.Add(this.SerializeExtraInfo(info));
			return objVector;
		}
		/// <summary>
		/// Unlike ColumnInfoRowMapper, each value is read at the ordinal of its matching
		/// descriptor. A missing string falls back to null.
		/// </summary>
		public override EvdeFen.Sql.SpInfo ReadRow(EvdeFen.Sql.IResultSet rs)
		{
			string catalogName = this.ReadStringOrDefault(rs, CatalogNameField.Ordinal, null);
			string schemaName = this.ReadStringOrDefault(rs, SchemaNameField.Ordinal, null);
			string procedureName = this.ReadStringOrDefault(rs, ProcedureNameField.Ordinal, null);
			string procedureType = this.ReadStringOrDefault(rs, ProcedureTypeField.Ordinal, null);
			string description = this.ReadStringOrDefault(rs, DescriptionField.Ordinal, null);
			// ParseXmlToList returns object, and the cast on the next line throws
			// InvalidCastException if the result is not a JavaArrayList<string>.
			object properties = this.ParseXmlToList(this.ReadStringOrDefault(rs, ReferenceField.Ordinal, null));
			return new EvdeFen.Sql.SpInfo(catalogName, schemaName, procedureName, procedureType, description, (MelmeTro.core.j2cs.JavaArrayList<string>)properties);
		}
	}

}
