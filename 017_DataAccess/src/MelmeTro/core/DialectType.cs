namespace MelmeTro.core
{
	/// <summary>
	/// The dialects a connection's Dialect option may name by text.
	/// </summary>
	internal enum DialectType
	{
		MY_SQL
	}
}
