/*
 * Builds SQLite SQL, giving the base no dialect object and reporting the default dialect name,
 * with SQLite build options.
 */
namespace App.Messaging {
	using EvdeFen.Sql;

	/// <summary>
	/// SQLite SQL builder.
	/// </summary>
	internal sealed class SqliteQueryBuilder : SqlBuilder
	{
		public SqliteQueryBuilder() : base(null)
		{
			SetBuildOptions(RebuildOptions.SQLite.Clone());
		}

		public override string GetDialect()
		{
			return DEFAULT_DIALECT;
		}

		public override SqlBuilder Clone()
		{
			// The new builder starts from the SQLite preset, so options changed on this instance
			// are not carried over.
			return new SqliteQueryBuilder();
		}

	}
}
