/*
 * Produces a fixed result set of exactly two rows built from constant values, without querying any
 * data source. Each row is assembled by CreateItem from six values and then paired with this
 * provider's columns in a DaemonSysResultSet. Because the content never changes, nothing is held
 * between calls.
 */
using Community.CsharpSqlite;
using EvdeFen.Sql;
using nsoftware.IPWorks;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;
using TDS.Core;

namespace DataAccess
{
    internal sealed class ProviderInfoTable : ResultSetProvider
    {
        public ProviderInfoTable(DataSourceRegistry a, ColumnInfo[] b)
            : base(a, b)
        {
        }

        public override IResultSet BuildResultSet()
        {
            JavaArrayList<MIRORELItem> javaArrayList = new JavaArrayList<MIRORELItem>();
            javaArrayList.Add(CreateItem(MIMEPart.Ⴃ(null, 2, '$', 278940059), ResponseParser.DecodeStringFromTable(1, 851953104, 'Y'), ConnectionOption.DecodeString(4, 1116023731, 3), ConnectionOption.DecodeString(11, 1116023736, 8), MIMEPart.Ⴃ(null, 5, 'å', 278940053), toitalic.Ⴃ(991495637, '®', 6)));
            javaArrayList.Add(CreateItem(MIMEPart.Ⴃ(null, 8, 'è', 278940049), MIMEPart.Ⴃ(null, 2, 'Ý', 278967176), ConnectionOption.DecodeString(13, 1116023733, 5), ConnectionOption.DecodeString(2, 1116023735, 7), MIMEPart.Ⴃ(null, 6, 'ê', 278944924), TDS_Token.DecodeCachedString(typeof(Sqlite3._aTable), 5, 1094142142)));
            return new DaemonSysResultSet(Columns, javaArrayList, CoreTypeConverter.Default);
        }

        /// <summary>
        /// Assigns the six arguments to six attributes in order, then gives two further attributes
        /// a null value, so every row carries the same eight attributes.
        /// </summary>
        private MIRORELItem CreateItem(string value1, string value2, string value3, string value4, string value5, string value6)
        {
            MIRORELItem item = MelmeTroUtil.GetEmptyItem();
            item.SetAttr(TDS_Token.DecodeCachedString(typeof(HttpFileService.HttpFileStream), 7, 1094170400), value1);
            item.SetAttr(ECertMgr.Ⴍ(3, 6, 675257945), value2);
            item.SetAttr(ConnectionOption.DecodeString(0, 1116063511, 8), value3);
            item.SetAttr(ResponseParser.DecodeStringAlternate(0, 333554331, '¥'), value4);
            item.SetAttr(ResponseParser.DecodeStringFromTable(4, 851954566, '4'), value5);
            item.SetAttr(ResponseParser.DecodeStringFromTable(8, 851960546, '¶'), value6);
            // The cast to string selects the string overload of SetAttr, so the value is stored as
            // a null string.
            item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079323536, 12, 4, 11L), (string)null);
            item.SetAttr(ResponseParser.DecodeStringFromTable(8, 851928869, 'Ä'), (string)null);
            return item;
        }

        /// <summary>
        /// There is nothing to release, because the rows are constants built on each call.
        /// </summary>
        public override void CloseResources()
        {
        }
    }
}
