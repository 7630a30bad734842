namespace MelmeTro.core
{
	/// <summary>
	/// The DB2 dialect (ALTER TABLE column actions and column definitions) that DialectDbFactory2
	/// hands out: 015's Db2Dialect under 017's name.
	/// </summary>
	internal class DB2Dialect : App.Messaging.Db2Dialect
	{
	}
}
