namespace EvdeFen.Sql
{
	/// <summary>
	/// One WITH option of a CACHE or REPLICATE statement: a name and an optional value.
	/// </summary>
	public sealed class SqlCacheOption : ISqlCloneable
	{
		private readonly string name;
		private readonly string value;

		public SqlCacheOption(string name, string value)
		{
			this.name = name;
			this.value = value;
		}

		public string GetOpName()
		{
			return name;
		}

		public string GetOpValue()
		{
			return value;
		}

		public object Clone()
		{
			return new SqlCacheOption(name, value);
		}
	}
}
