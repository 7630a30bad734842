/*
 * Parses a table-name statement from a tokenizer into an optional upper-cased qualifier, a name,
 * and a start/length range. The constructor reads one token and tries two prefix rules in turn,
 * splitting the rest into qualifier and name. It then calls ParseRange to read optional trailing
 * range tokens. Clone and Copy rebuild an equal instance field by field, and GetQualifier and
 * GetName expose the parsed parts.
 */
using System;
using System.Collections;
using execmodel;
using TDS.Core;
using Community.CsharpSqlite.SQLiteClient;
using MelmeTro.Formatters;using S = EvdeFen.Sql;
using EvdeFen.Sql;
using Community.CsharpSqlite;
using nsoftware.IPWorks;
    
namespace DataAccess
{
    internal  sealed class TableNameStatement : S.SqlStatement
	{
		/// <summary>
		/// Stays null whenever the split does not give exactly two parts, so GetQualifier can
		/// return null.
		/// </summary>
		private string qualifier;
        public TableNameStatement(SqlTokenizer tokens,  Dialect dialect)
            : base(dialect)
        {
            // Replaces the instance made by the field initializer; Start and Length start at 0 and
            // keep that value unless ParseRange sets them.
            nameInfo = new  ConnectionOptions.TokenInfo();
            System.IComparable value;
            object parts;
            bool  flag = false;
            int start = 0;
            nameInfo.Start = start;
            int length = 0;
            nameInfo.Length = length;
            value = tokens.NextToken().Value;
            // The first rule needs both the StartsWith test to pass and the Evaluate result to
            // exceed 2; if either fails, flag is true and the second rule is tried instead.
            flag = !StringMatcher3.StartsWith<string, string>(value as string, DaemonDataSourceFactory.ResolveName('\u00CE', 8, 1485129646, typeof(S.TablePartType)), '\u012D', '\u014D')
                     || !( ExistsExecutor.Evaluate<string>( (string ) value, '\u01FB', '\u01CF') > 2);
            if (!flag)
            {
                // GetSubstring is given 2 here, but 1 under the second rule, so the two rules drop
                // different amounts from the token.
                value =  MelmeTro.core.j2cs.Converter.GetSubstring((string)value as string, 2);
                parts =  MelmeTro.core.j2cs.Converter.Split((string) value, TDS_Token.DecodeCachedString(typeof(MelmeTro.core.XmlStreamFlatten), 8, 1094158630));
                // Exactly two parts gives qualifier plus name; any other count keeps only the
                // first part as the name, and the qualifier stays unset.
                flag = !( ( (string[])parts ).Length == 2);
                if (!flag)
                {
                    qualifier = MelmeTro.core.InfoConsts.ToUpperText<string> ( ( ( parts as string[] )[ 0 ] ), 312, '\u0101' );
                    TableNameStatement self = this;
                    IEnumerable name = ( parts as string[] )[ 1 ];
                    self.nameInfo.Text = name as string;
                }
                else
                {
                    TableNameStatement self = this;
                    object name = ( ( string[] )parts )[ 0 ];
                    self.nameInfo.Text = name as string;
                }
            }
            else
            {
                // The second rule needs the Evaluate result above 1, one less than the first
                // rule's threshold of 2.
                flag = !StringMatcher3.StartsWith<string, string>((string) value, nsoftware.IPWorks.ECertMgr.DecodeString(8, 7, 675265713), '\u035C', '\u033C')
                        || !( ExistsExecutor.Evaluate<string>( (string ) value, '\u0129', '\u011D') > 1);
                if (!flag)
                {
                    value =  MelmeTro.core.j2cs.Converter.GetSubstring((string) value, 1);
                    parts =  MelmeTro.core.j2cs.Converter.Split((string) value, TDS_Token.DecodeCachedString(typeof (execmodel.BaseValue.ReversedDecimalOperand), 2, 1094158636));
                    flag = !( ( (string[])parts ).Length == 2);
                    if (!flag)
                    {
                        qualifier = MelmeTro.core.InfoConsts.ToUpperText<string> ( ( (string[])parts )[ 0 ], 270, '\u0137' );
                        TableNameStatement self = this;
                        ICloneable name = ( (string[])parts )[ 1 ];
                        self.nameInfo.Text = (string)name;
                    }
                    else
                    {
                        // Unlike the first rule, this branch guards against an empty split and
                        // falls back to the whole stripped value as the name.
                        flag = (parts as string[]).Length <= 0;
                        if (!flag)
                        {
                            TableNameStatement self = this;
                            IComparable name = ( (string[])parts )[ 0 ];
                            self.nameInfo.Text = (string)name;
                        }
                        else
                        {
                            TableNameStatement self = this;
                            IEnumerable name = (string) value;
                            self.nameInfo.Text = name as string;
                        }
                    }
                }
            }
            try
            {
                // Any exception from range parsing is passed to MySqlExceptions.Exception instead
                // of being rethrown here.
                this.ParseRange(tokens);
            }
            catch ( Exception )
            {
                MySQL.Core.MySqlExceptions.Exception( ResponseParser.DecodeStringFromTable(2, 851934564, '\u0097'), StringResolver.DecodeString(1L, null, 994096236, 5), new object[ 0 ]);
            }
            // A null name at this point is also reported through MySqlExceptions.Exception, after
            // range parsing has already run.
            flag = (nameInfo.Text == null);
            if (flag)
            {
                MySQL.Core.MySqlExceptions.Exception( ResponseParser.DecodeStringFromTable(8, 851934574, '\u00D5'), StringResolver.DecodeString(1L, null, 994096235, 2), new object[ 0 ]);
            }
        }
		/// <summary>
		/// Runs for both constructors, so an instance from the private constructor has its own
		/// TokenInfo that Copy can fill in place.
		/// </summary>
		private ConnectionOptions.TokenInfo nameInfo = new ConnectionOptions.TokenInfo();
        /// <summary>
        /// Used only by Clone; it passes a null dialect, and Copy then fills in the state.
        /// </summary>
        private TableNameStatement() : base(null)
        {
        }
        public string GetQualifier()
        {
            System.IComparable value;
            value = qualifier;
            return value as string;
        }
        public string GetName()
        {
            System.IConvertible value = nameInfo.Text;
            return value as string;
        }
        public override object Clone()
        {
            object clonedStatement = new TableNameStatement();
            (clonedStatement as TableNameStatement).Copy(this);
            return (TableNameStatement)clonedStatement;
        }
        /// <summary>
        /// Copies Text, Start and Length one by one into this instance's own TokenInfo rather than
        /// sharing the source's object.
        /// </summary>
        protected override void Copy(S.SqlStatement statement)
        {
            base.Copy(statement);
            object innerStatement = (TableNameStatement)((object) statement);
            qualifier = ((TableNameStatement)innerStatement).qualifier;
            nameInfo.Text = ((TableNameStatement)innerStatement).nameInfo.Text;
            nameInfo.Start = ((TableNameStatement)innerStatement).nameInfo.Start;
            nameInfo.Length = (innerStatement as TableNameStatement).nameInfo.Length;
        }
        /// <summary>
        /// Reads a range only when the last token matches the first marker; otherwise it returns
        /// with Start and Length unchanged. After that it reads a number, a second marker and
        /// sometimes a second number. For example, with 5 and then 3: under the first marker
        /// Start=5 and Length=3, under the second Start=3 and Length=5. With any other marker,
        /// Start=0 and Length=5, and the marker token is still consumed.
        /// </summary>
        private void ParseRange(S.SqlTokenizer tokens)
        {
            object beforeNextToken;
            int count;
            bool flag;
            beforeNextToken = tokens.LastToken();
            flag = !CbcCipher.ObjectsEqual<object, object>( (S.SqlToken) beforeNextToken, MelmeTro.Formatters.toitalic.DecodeString(991533444, '\u0006', 6), 256, 298);
            if (flag)
            {
                return;
            }
            beforeNextToken = tokens.NextToken();
            count = ExistsExecutor.Evaluate<string>( (beforeNextToken as S.SqlToken).Value, '\u02FC', '\u02C9');
            beforeNextToken = tokens.NextToken();
            flag = !CbcCipher.ObjectsEqual<object, object>( (S.SqlToken) beforeNextToken, nsoftware.IPWorks.ECertMgr.DecodeString(14, 6, 675265676), 362, 320);
            if (!flag)
            {
                beforeNextToken = tokens.NextToken();
                nameInfo.Start = count;
                nameInfo.Length = ExistsExecutor.Evaluate<string>( ( (S.SqlToken) beforeNextToken).Value, '\u024B', '\u027E');
                return;
            }
            flag = !CbcCipher.ObjectsEqual<object, object>( beforeNextToken as S.SqlToken, TDS_Token.DecodeCachedString(typeof (NativeMethods), 2, 1094184457), 57, 19);
            if (!flag)
            {
                beforeNextToken = tokens.NextToken();
                nameInfo.Start = ExistsExecutor.Evaluate<string>( (beforeNextToken as S.SqlToken).Value, '\u01FC', '\u01C9');
                nameInfo.Length = count;
            }
            else
            {
                nameInfo.Start = 0;
                nameInfo.Length = count;
            }
        }
        public override void Accept(S.ISqlQueryVisitor visitor)
        {
        }
        /// <summary>
        /// Calls RegisterResourceResolver before the first instance is created or any static member
        /// is used.
        /// </summary>
        static  TableNameStatement()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
	} // end of class TableNameStatement : SqlStatement
}
