/*
 * Produces a result set with one row per data source entry in Schema. Each row carries the entry's
 * name as ConnectionID, fixed LogFile and ConnectionType values, a fixed extra attribute and a
 * null SQLPortSupport. Rows are wrapped in a DaemonSysResultSet using the builder's column infos
 * and type converter.
 */
using System.Data.Common;
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using nsoftware.IPWorks;

namespace DataAccess
{
internal sealed class ItemListQuery : QueryResultBuilder {
            
        /// <summary>
        /// Runs once before the type is first used, so the resolver is registered before any query
        /// is built.
        /// </summary>
        static ItemListQuery() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public ItemListQuery(EvdeFen.Sql.SqlQueryStatement statement, DataSourceRegistry registry, EvdeFen.Sql.MetaInfo[] columns): base( statement, registry, columns){
        }
        public override EvdeFen.Sql.IResultSet BuildResultSet(){            JavaArrayList<MIRORELItem> items = new JavaArrayList<MIRORELItem>();

            // An empty Schema yields a result set with no rows.
            foreach (DataSourceEntry entry in Schema.Entries) {
                MIRORELItem item = MelmeTroUtil.GetEmptyItem();

                item.SetAttr(MelmeTro.Formatters.toitalic.DecodeString(991494893, '©', 5), nsoftware.IPWorks.ECertMgr.DecodeString(0, 6, 675267955));
                item.SetAttr("ConnectionID", entry.Name);
                item.SetAttr("LogFile", ConnectionOption.DecodeString(3, 1116041455, 8));
                item.SetAttr("ConnectionType", MelmeTro.core.MIMEPart.DecodeString(null, 4, 'ë', 278945276));
                item.SetAttr("SQLPortSupport", (string)null);
                items.Add(item);
            }

            return new DaemonSysResultSet(this.ColumnInfos, items, TypeConverter);
        }

        /// <summary>
        /// Returns the 16-bit integer at the given ordinal of the reader; key1 and key2 do not
        /// affect the result.
        /// </summary>
        internal static short ReadInt16Value<T0>(T0 reader, int ordinal, char key1, int key2) where T0 : System.Data.Common.DbDataReader
        {
            return reader.GetInt16(ordinal);
        }
}
}
