/*
 * Parses a name/value SQL statement from a tokenizer and exposes its entries by index as a name, a
 * key and a value. The constructor requires a specific next token, moves past it, runs Parse, and
 * throws if no entries were recorded. Clone builds an empty instance through the private
 * constructor and then fills it with Copy.
 */
using System;
using EvdeFen.Sql;

namespace DataAccess
{
    internal sealed partial class NameValueStatement : SqlStatement
    {
        /// <summary>
        /// Set once by the static constructor to three entries.
        /// </summary>
        private static string[] keywords;
        private string[] keys;
        private object[] values;
        private DualBufferStream.NameTable table = new DualBufferStream.NameTable();

        static NameValueStatement()
        {
            QueryNormalizer2.RegisterResourceResolver();
            string[] words = new string[3];
            words[0] = MelmeTro.core.ConnectionOption.DecodeString(7, 1116058007, 4);
            words[1] = DaemonDataSourceFactory.ResolveName('O', 6, 1485164374, typeof(MelmeTro.Formatters.nchar));
            words[2] = DaemonDataSourceFactory.ResolveName('T', 5, 1485120721, typeof(IBlockStreamReader));
            keywords = words;
        }

        public NameValueStatement(SqlTokenizer _tokenizer, Dialect _dialect)
            : base(_dialect)
        {
            // Count starts at zero so the check after Parse tells whether Parse recorded any
            // entry.
            table.Count = 0;
            _tokenizer.EnsureNextToken(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 6, 675275373));
            _tokenizer.NextToken();

            Parse(_tokenizer);
            if (table.Count == 0)
            {
                throw MySQL.Core.MySqlExceptions.Exception(ResponseParser.DecodeStringFromTable(5, 851934563, 'Ò'), StringResolver.DecodeString(2L, null, 994096233, 0), new object[0]);
            }
        }

        /// <summary>
        /// Passes a null dialect; Clone then fills the instance through Copy.
        /// </summary>
        private NameValueStatement() : base(null)
        {
        }

        public override object Clone()
        {
            NameValueStatement statement = new NameValueStatement();
            statement.Copy(this);
            return statement;
        }

        protected override void Copy(SqlStatement source)
        {
            base.Copy(source);
            NameValueStatement other = (NameValueStatement)source;
            // References are assigned, so the clone and the source share the same Names, keys and
            // values arrays.
            table.Names = other.table.Names;
            keys = other.keys;
            values = other.values;
            table.Count = other.table.Count;
        }

        public int GetCount()
        {
            return table.Count;
        }

        /// <summary>
        /// No range check here, so a bad index fails as plain array indexing does.
        /// </summary>
        public string GetName(int index)
        {
            return table.Names[index];
        }

        public string GetKey(int index)
        {
            return keys[index];
        }

        public object GetValue(int index)
        {
            return values[index];
        }

        /// <summary>
        /// Visitors get no callback for this statement.
        /// </summary>
        public override void Accept(ISqlQueryVisitor visitor)
        {
        }
    }
}
