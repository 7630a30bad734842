using System;
using TDS.Core;
using MelmeTro.Formatters;using S = EvdeFen.Sql;
using MelmeTro.core;
using EvdeFen.Sql;
using Community.CsharpSqlite;
using nsoftware.IPWorks;
    
namespace DataAccess
{
    /// <summary>
    /// Parses a join: the first token must name one of two join kinds, followed by an optional
    /// keyword pair and then the joined source.
    /// </summary>
    internal  sealed class JoinStatement : S.SqlStatement
	{
        private  ColumnQualifier.QualifierState state = new ColumnQualifier.QualifierState();
        public JoinStatement() : base(null) { }
        public JoinStatement(S.SqlTokenizer tokens)
            : base(null)
        {
            object table = tokens.NextToken();
            object beforeNextToken;
            object alias;
            bool flag = !CbcCipher.ObjectsEqual<object, object>( table as S.SqlToken, MIMEPart.DecodeString(null, 1, 'I', 278982509), 214, 252);
            System.Array errorArgs;
            if (!flag)
            {
                JoinStatement self = this;
                self.state.source = JoinKind.Inner;
            }
            else
            {
                flag = !CbcCipher.ObjectsEqual<object, object>( (S.SqlToken) table, nsoftware.IPWorks.ECertMgr.DecodeString(4, 5, 675261715), 918, 956);
                if (!flag)
                {
                    JoinStatement self = this;
                    self.state.source = JoinKind.Outer;
                }
                else
                {
                    // Any other first token is rejected with a malformed-SQL error that includes
                    // its value and position.
                    S.SqlTokenizer tokenizer = tokens;
                    string message = TDS_Token.DecodeCachedString(typeof (JoinDesc), 5, 1094179386);
                    errorArgs = new object[2];
                    ((object[])(object)errorArgs)[0] = ((S.SqlToken)table).Value;
                    ((object[])(object)errorArgs)[1] = tokens.CurrentPosition();
                    throw tokenizer.MalformedSql(ErrorMessages.FormatMessage(message, (object)errorArgs as object[]));
                }
            }
            beforeNextToken = tokens.LookaheadToken2();
            // The optional keyword pair is consumed only when the lookahead matches, so the source
            // reader starts at the source token.
            flag = !CbcCipher.ObjectsEqual<object, object>( (S.SqlToken) beforeNextToken, MelmeTro.Formatters.toitalic.DecodeString(991534054, '\u009A', 7), 356, 334);
            if (!flag)
            {
                tokens.NextToken();
                tokens.EnsureNextToken( MelmeTro.Formatters.toitalic.DecodeString(991534060, '\u00AA', 8));
            }
            alias = new  RequestTokenReader(tokens);
            (alias as RequestTokenReader).ReadTokenValues();
            JoinStatement statement = this;
            object aliasName = (alias as RequestTokenReader).GetRequestValue();
            statement.state.alias = (aliasName as string);
        }
        public override void Accept( S.ISqlQueryVisitor visitor)
        {
        }
        public override  object Clone()
        {
            // The clone copies only the join kind and the alias, which are the only fields this
            // class keeps.
            S.SqlStatement clonedStatement = new JoinStatement();
            JoinStatement casted = (JoinStatement)(object)clonedStatement;
            casted.state.source = state.source;
            casted.state.alias = state.alias;
            return casted;
        }
        static  JoinStatement()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
        sealed internal class ColumnHolder
        {
            internal EvdeFen.Sql.SqlQueryStatement query;
            internal EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns;
            internal ColumnHolder(){
			}
        }
	} // end of class JoinStatement : SqlStatement
}
