using System.Net.Sockets;

namespace DataAccess
{
    internal partial class BufferedDataStream : ConnectionBuffer, ICertificateHolder, IMessageSender
    {
        static BufferedDataStream()
        {
            // The resource resolver is registered before the name tables are decoded, since the
            // decode calls below run in this static constructor.
            QueryNormalizer2.RegisterResourceResolver();
            // KnownNames, FullNames and CachedBytes are shared by every derived session and are
            // built once per type.
            KnownNames = new string[]
            {
                ResponseParser.DecodeStringAlternate(0, 333513042, 'À'),
                DaemonDataSourceFactory.ResolveName('\u0089', 7, 1485169549, typeof(ReadableStream)),
                TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.DB2Dialect), 2, 1094135274),
                DaemonDataSourceFactory.ResolveName('¥', 4, 1485169646, typeof(MelmeTro.Formatters.replicate)),
                TDS.Core.TDS_Token.DecodeCachedString(typeof(DescriptorHolder), 5, 1094135174),
                DaemonDataSourceFactory.ResolveName('\u0090', 5, 1485169620, typeof(SqlQueryPreparer)),
                TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.ADOUtil.TypeDetectionScheme), 7, 1094135200),
                DaemonDataSourceFactory.ResolveName('¾', 2, 1485169213, typeof(Community.CsharpSqlite.Sqlite3.smdxNext)),
                TDS.Core.TDS_Token.DecodeCachedString(typeof(EventRouter), 2, 1094135122)
            };
            FullNames = new string[]
            {
                ResponseParser.DecodeStringAlternate(5, 333513047, '>'),
                ReturnValueCommand.DecodeTableEntry(1079440602, 31, 1, 10L),
                MelmeTro.core.ConnectionOption.DecodeString(0, 1116050031, 0),
                ReturnValueCommand.DecodeTableEntry(1079440639, 21, 6, 13L)
            };
            // CachedBytes holds the UTF-8 encoding of a decoded string, so its length can exceed
            // the character count.
            CachedBytes = ByteConverter.EncodeUtf8Bytes(ResponseParser.DecodeStringFromTable(6, 851956686, '2'));
        }
    }
}
