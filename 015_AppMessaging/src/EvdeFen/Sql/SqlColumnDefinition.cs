namespace EvdeFen.Sql
{
	/// <summary>
	/// A column of CREATE TABLE, ALTER TABLE or a CROSS APPLY WITH clause. Sizes stay text as
	/// written. Path is the optional path string of a WITH definition.
	/// </summary>
	public class SqlColumnDefinition : ISqlCloneable
	{
		public string ColumnName;
		public string DataType;
		public string ProviderDataType;
		public string ColumnSize;
		public string Precision;
		public string Scale;
		public string DefaultValue;
		public string Path;
		public bool IsKey;
		public bool IsNullable = true;
		public bool IsUnique;
		public string AutoIncrement = "";

		public SqlColumnDefinition()
		{
		}

		/// <summary>
		/// The DbType code of the data type name (16, string, when it is not known).
		/// </summary>
		public int GetDataTypeAsMIRORELType()
		{
			return DialectUtilities.GetDataTypeCode(DataType);
		}

		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
