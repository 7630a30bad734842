using System;
using TDS.Core;
using S = EvdeFen.Sql;
using EvdeFen.Sql;
using Community.CsharpSqlite;
using nsoftware.IPWorks;
    
namespace DataAccess
{
    /// <summary>
    /// Parses an aliased source. The alias flag is set only when the optional keyword pair is
    /// present.
    /// </summary>
    internal  sealed class AliasStatement : S.SqlStatement
	{
		private string source;
		private bool hasAlias = false;
		private nsoftware.IPWorks.EHTTP.AliasParts parts = new nsoftware.IPWorks.EHTTP.AliasParts();
        public AliasStatement(S.SqlTokenizer tokens)
            : base(null)
        {
            tokens.EnsureNextToken(nsoftware.IPWorks.ECertMgr.DecodeString(8, 4, 675261714));
            object afterNext = tokens.LookaheadToken2();
            object token;
            // Looks two tokens ahead so the optional clause can be recognised before any token is
            // consumed.
            bool flag = !CbcCipher.ObjectsEqual<object, object>( afterNext as S.SqlToken, MelmeTro.Formatters.toitalic.DecodeString(991534049, '\u00B6', 0), 654, 676);
            if (!flag)
            {
                tokens.NextToken();
                tokens.EnsureNextToken(DaemonDataSourceFactory.ResolveName('t', 7, 1485120066, typeof(Community.CsharpSqlite.Sqlite3.Module)));
                tokens.EnsureNextToken(MelmeTro.Formatters.toitalic.DecodeString(991534054, '\u008C', 2));
                afterNext = tokens.NextToken();
                hasAlias = true;
            }
            // An empty token at this point means the source is missing, and a malformed-SQL error
            // with the token value and position is thrown.
            flag = !( (S.SqlToken) afterNext).IsEmpty();
            System.Array objArray;
            if (!flag)
            {
                S.SqlTokenizer tokenizer = tokens;
                string message = TDS_Token.DecodeCachedString(typeof (MelmeTro.core.MIMEEncodeResult), 1, 1094179390);
                objArray = new object[2];
                ((object[])objArray)[0] = ((S.SqlToken)afterNext).Value;
                ((object[])objArray)[1] = tokens.CurrentPosition();
                throw tokenizer.MalformedSql( ErrorMessages.FormatMessage( message, (object[])objArray));
            }
            // The source value and header come from a separate reader that consumes tokens from
            // the same tokenizer.
            token = new RequestTokenReader(tokens);
            (token as RequestTokenReader).ReadTokenValues();
            source = ((RequestTokenReader) token).GetRequestValue();
            AliasStatement self = this;
            object header = (token as RequestTokenReader).GetRequestHeader();
            self.parts.Header = (string) header;
            tokens.EnsureNextToken( MelmeTro.Formatters.toitalic.DecodeString(991494812, '\u00D6', 8));
            tokens.EnsureNextToken( DaemonDataSourceFactory.ResolveName('\u00A7', 8, 1485120590, typeof(DateTimeParseException)));
            afterNext = tokens.NextToken();
            IConvertible target = ( (S.SqlToken) afterNext).Value;
            self.parts.Target = target as string;
        }
        public AliasStatement() : base(null)
        {
        }
        public string GetSource()
        {
            System.IComparable value;
            value = source;
            return value as string;
        }
        public bool HasAlias()
        {
            bool value = hasAlias;
            return value;
        }
        public override void Accept( S.ISqlQueryVisitor visitor)
        {
        }
        /// <summary>
        /// The clone copies source, target and the alias flag but not the header.
        /// </summary>
        public override object Clone()
        {
            object clonedStatement = new AliasStatement();
            ((AliasStatement)clonedStatement).source = source;
            AliasStatement casted = clonedStatement as AliasStatement;
            casted.parts.Target = parts.Target;
            casted.hasAlias = hasAlias;
            return casted;
        }
        static  AliasStatement()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
	} // end of class AliasStatement : SqlStatement
}
