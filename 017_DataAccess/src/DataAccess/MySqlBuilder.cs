/*
 * Builds SQL for the MySQL dialect. The builder is configured from a clone of the MySQL rebuild
 * options and reports its dialect name through a string-resolving call.
 */
namespace DataAccess
{
    internal sealed class MySqlBuilder : global::EvdeFen.Sql.SqlBuilder
    {
        public MySqlBuilder() : base(new global::EvdeFen.Sql.MySQLDialect())
        {
            SetBuildOptions(global::EvdeFen.Sql.RebuildOptions.MySQL.Clone());
        }

        public override string GetDialect()
        {
            return
                (string)
                    global::MelmeTro.core.MIMEPart.DecodeString(null, 5, 'l', 278969607)
                ;
        }

        /// <summary>
        /// Clone returns a freshly constructed builder with default options and does not copy this
        /// instance's current settings.
        /// </summary>
        public override global::EvdeFen.Sql.SqlBuilder Clone()
        {
            return new MySqlBuilder() as global::EvdeFen.Sql.SqlBuilder;
        }

        static MySqlBuilder()
        {
            global::DataAccess.QueryNormalizer2.RegisterResourceResolver();
        }

        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct VectorState
        {
            internal global::MelmeTro.core.j2cs.JavaVector Items;

            internal int Size;
        }
    }
}
