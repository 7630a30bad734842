/*
 * Produces a result set with one row for every entry of MySqlCharset.CHARSETS, in table order,
 * using the column metadata passed to the constructor.
 */
namespace DataAccess {
    using MelmeTro.core.j2cs;
    using EvdeFen.Sql;
    using MelmeTro;
    using MelmeTro.core;
    using MySQL.Core;

    internal sealed class CharsetResultSetBuilder : QueryResultBuilder {
        /// <summary>
        /// Only the column metadata is supplied; the other two base arguments are passed as null.
        /// </summary>
        public CharsetResultSetBuilder(MetaInfo[] cre) : base(null, null, (cre)) {
        }

        public override IResultSet BuildResultSet() {
            // The variables are declared as object and cast at each use, and the list gains one
            // item per charset.
            object mirorel = new JavaArrayList<MIRORELItem>(), item = null, charset = null;
            int i;
            for (i = 0; i < MySqlCharset.CHARSETS.Length; i++) {
                charset = MySqlCharset.CHARSETS[i];
                item = MelmeTroUtil.GetEmptyItem();
                (item as MIRORELItem).SetAttr("Collation", (charset as MySqlCharset).GetCollation());
                (item as MIRORELItem).SetAttr("Charset", (charset as MySqlCharset).GetCharsetName());
                (item as MIRORELItem).SetAttr("Id", (charset as MySqlCharset).GetId().ToString());
                (item as MIRORELItem).SetAttr("Default", (charset as MySqlCharset).GetIsDefault() ? "YES" : "");
                (item as MIRORELItem).SetAttr("Compiled", (charset as MySqlCharset).GetIsCompiled() ? "YES" : "");
                (item as MIRORELItem).SetAttr("Sortlen", (charset as MySqlCharset).GetSortlen().ToString());
                (mirorel as JavaArrayList<MIRORELItem>).Add(item as MIRORELItem);
            }
            return (IResultSet)(new DaemonSysResultSet(this.ColumnInfos, (JavaArrayList<MIRORELItem>)mirorel, this.TypeConverter));
        }

        /// <summary>
        /// Runs QueryNormalizer2.RegisterResourceResolver once, before the type is first used.
        /// </summary>
        static CharsetResultSetBuilder() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
