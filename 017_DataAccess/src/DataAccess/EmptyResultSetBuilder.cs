/*
 * Builds a result set that has the given column metadata but no rows.
 */
namespace DataAccess {
    using MelmeTro.core.j2cs;
    using EvdeFen.Sql;
    using MelmeTro;
    using MelmeTro.core;

    internal sealed class EmptyResultSetBuilder : QueryResultBuilder {
        public EmptyResultSetBuilder(MetaInfo[] cre) : base(null, null, (cre)) {
        }

        public override IResultSet BuildResultSet() {
            // Each call creates a new empty list, so two result sets never share row storage.
            return (IResultSet)(new DaemonSysResultSet(this.ColumnInfos, new JavaArrayList<MIRORELItem>(), this.TypeConverter));
        }

        static EmptyResultSetBuilder() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
