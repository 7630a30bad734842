/*
 * Builds SQL for Oracle by pairing the Oracle dialect with the Oracle build options.
 */
namespace App.Messaging {
	using EvdeFen.Sql;

	/// <summary>
	/// Oracle SQL builder.
	/// </summary>
	internal sealed class OracleQueryBuilder : SqlBuilder
	{
		public OracleQueryBuilder() : base(new OracleDialect())
		{
			SetBuildOptions(RebuildOptions.Oracle.Clone());
		}

		public override string GetDialect()
		{
			return ORACLE_DIALECT;
		}

		public override SqlBuilder Clone()
		{
			// The new builder starts from the Oracle preset, so options changed on this instance
			// are not carried over.
			return new OracleQueryBuilder();
		}

	}
}
