namespace EvdeFen.Sql
{
	/// <summary>
	/// One column of a foreign key: the referenced (primary key) column, the referencing column,
	/// the two key names and the deferrability code.
	/// </summary>
	public sealed class ForeignKeyInfo
	{
		private readonly string pkCatalogName;
		private readonly string pkSchemaName;
		private readonly string pkTableName;
		private readonly string pkColumnName;
		private readonly string fkCatalogName;
		private readonly string fkSchemaName;
		private readonly string fkTableName;
		private readonly string fkColumnName;
		private readonly string pkName;
		private readonly string fkName;
		private readonly int deferrability;

		public ForeignKeyInfo(string pkCatalogName, string pkSchemaName, string pkTableName, string pkColumnName,
			string fkCatalogName, string fkSchemaName, string fkTableName, string fkColumnName,
			string pkName, string fkName, int deferrability)
		{
			this.pkCatalogName = pkCatalogName;
			this.pkSchemaName = pkSchemaName;
			this.pkTableName = pkTableName;
			this.pkColumnName = pkColumnName;
			this.fkCatalogName = fkCatalogName;
			this.fkSchemaName = fkSchemaName;
			this.fkTableName = fkTableName;
			this.fkColumnName = fkColumnName;
			this.pkName = pkName;
			this.fkName = fkName;
			this.deferrability = deferrability;
		}

		public string GetPkCatalogName()
		{
			return pkCatalogName;
		}

		public string GetPkSchemaName()
		{
			return pkSchemaName;
		}

		public string GetPkTableName()
		{
			return pkTableName;
		}

		public string GetPkColumnName()
		{
			return pkColumnName;
		}

		public string GetFkCatalogName()
		{
			return fkCatalogName;
		}

		public string GetFkSchemaName()
		{
			return fkSchemaName;
		}

		public string GetFkTableName()
		{
			return fkTableName;
		}

		public string GetFkColumnName()
		{
			return fkColumnName;
		}

		public string GetPkName()
		{
			return pkName;
		}

		public string GetFkName()
		{
			return fkName;
		}

		public int GetDeferrability()
		{
			return deferrability;
		}
	}
}
