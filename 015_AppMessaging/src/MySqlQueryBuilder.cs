/*
 * Builds SQL for MySQL by pairing the MySQL dialect with the MySQL build options.
 */
namespace App.Messaging {
	using EvdeFen.Sql;

	/// <summary>
	/// MySQL SQL builder.
	/// </summary>
	internal sealed class MySqlQueryBuilder : SqlBuilder
	{
		public MySqlQueryBuilder() : base(new MySQLDialect())
		{
			SetBuildOptions(RebuildOptions.MySQL.Clone());
		}

		public override string GetDialect()
		{
			return MYSQL_DIALECT;
		}

		public override SqlBuilder Clone()
		{
			// The new builder starts from the MySQL preset, so options changed on this instance
			// are not carried over.
			return new MySqlQueryBuilder();
		}

	}
}
