/*
 * Builds SQL for the Oracle dialect. It starts from a clone of the Oracle rebuild options and
 * returns its dialect name from a string-resolving call.
 */
namespace DataAccess
{
    internal sealed class OracleBuilder : global::EvdeFen.Sql.SqlBuilder
    {
        public OracleBuilder() : base(new global::EvdeFen.Sql.OracleDialect())
        {
            SetBuildOptions(global::EvdeFen.Sql.RebuildOptions.Oracle.Clone());
        }

        public override string GetDialect()
        {
            return
                (string)
                    global::DataAccess.ResponseParser.DecodeStringAlternate(3, 333521477, '\u008C')
                ;
        }

        /// <summary>
        /// The copy is a new builder with default options, so any options set on this instance are
        /// not carried over.
        /// </summary>
        public override global::EvdeFen.Sql.SqlBuilder Clone()
        {
            return new OracleBuilder() as global::EvdeFen.Sql.SqlBuilder;
        }

        static OracleBuilder()
        {
            global::DataAccess.QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
