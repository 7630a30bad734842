using System;
using TDS.Core;
using S = EvdeFen.Sql;
using EvdeFen.Sql;
using Community.CsharpSqlite;
using nsoftware.IPWorks;
    
namespace DataAccess
{
    /// <summary>
    /// Parses a named list of column and value pairs separated by a list delimiter. The flag
    /// records whether the optional leading clause was present.
    /// </summary>
    internal  sealed class ColumnListStatement : S.SqlStatement
	{
		private string statementName;
		private bool flagged;
		private MelmeTro.Formatters.toitalic.AssignmentList assignments;
        public ColumnListStatement()
            : base(null)
        {
            assignments = new MelmeTro.Formatters.toitalic.AssignmentList();
            flagged = false;
            object obj = new S.SqlCollection<SqlAssignment>();
            assignments.Items = obj as S.SqlCollection<SqlAssignment>;
        }
        public  ColumnListStatement(S.SqlTokenizer tokens)
            : base(null)
        {
            assignments = new  MelmeTro.Formatters.toitalic.AssignmentList();
            flagged = false;
            object nextName;
            object typeName;
            object afterNext;
            bool flag;
            object obj;
            object obj1 = new S.SqlCollection<SqlAssignment>();
            assignments.Items = obj1 as S.SqlCollection<SqlAssignment>;
            tokens.EnsureNextToken(MelmeTro.core.MIMEPart.DecodeString(null, 1, '\u00A1', 278982509));
            afterNext = tokens.LookaheadToken2();
            // The optional clause is detected by a two-token lookahead before the name is read.
            flag = !CbcCipher.ObjectsEqual<object, object>( (S.SqlToken) afterNext, MelmeTro.Formatters.toitalic.DecodeString(991534053, '\u0087', 4), 552, 514);
            if (!flag)
            {
                tokens.NextToken();
                tokens.EnsureNextToken(DaemonDataSourceFactory.ResolveName('\u00A9', 0, 1485120069, typeof(Community.CsharpSqlite.SQLiteClient.SqliteBusyException)));
                tokens.EnsureNextToken( MelmeTro.Formatters.toitalic.DecodeString(991534060, '\u0091', 8));
                flagged = true;
            }
            afterNext = tokens.NextToken();
            // An empty token where the statement name is expected raises a malformed-SQL error
            // with the token value and current position.
            flag = !(afterNext as S.SqlToken).IsEmpty();
            if (!flag)
            {
                S.SqlTokenizer tokenizer = tokens;
                string message = TDS_Token.DecodeCachedString(typeof (ChainedDecoder), 2, 1094179389);
                obj = new object[2];
                ((object[])obj)[0] = (afterNext as S.SqlToken).Value;
                (obj as object[])[1] = (object) tokens.CurrentPosition();
                throw tokenizer.MalformedSql( ErrorMessages.FormatMessage( message, (object[]) obj));
            }
            statementName = (afterNext as S.SqlToken).Value;
            // Each pass reads one name, a required separator and a value. The loop ends on an
            // empty token or when no list delimiter follows.
            do
            {
                nextName = tokens.NextToken();
                flag = !((S.SqlToken)nextName).IsEmpty();
                if (!flag)
                {
                    break;
                }
                tokens.EnsureNextToken( ResponseParser.DecodeStringAlternate(8, 333513755, ']'));
                typeName = tokens.NextToken();
                obj1 = new  SqlAssignment();
                // Three names matched without regard to case are stored under fixed column names.
                // Any other name is stored as written.
                flag = !MelmeTro.core.Utilities.EqualIgnoreCase( ReturnValueCommand.DecodeTableEntry(1079432916, 30, 6, 10L), ((S.SqlToken) nextName).Value);
                if (!flag)
                {
                    (obj1 as SqlAssignment).ColumnName = ReturnValueCommand.DecodeTableEntry(1079432913, 29, 3, 8L);
                    ((SqlAssignment) obj1).Value = ((S.SqlToken) typeName).Value;
                }
                else
                {
                    flag = !MelmeTro.core.Utilities.EqualIgnoreCase( ResponseParser.DecodeStringAlternate(5, 333554169, ' '), (nextName as S.SqlToken).Value);
                    if (!flag)
                    {
                        ((SqlAssignment) obj1).ColumnName = ResponseParser.DecodeStringAlternate(0, 333554172, '\u00EB');
                        ((SqlAssignment) obj1).Value = ((S.SqlToken) typeName).Value;
                    }
                    else
                    {
                        flag = !MelmeTro.core.Utilities.EqualIgnoreCase( TDS_Token.DecodeCachedString( typeof (DecoderStream), 8, 1094127476), (nextName as S.SqlToken).Value);
                        if (!flag)
                        {
                            ((SqlAssignment) obj1).ColumnName = TDS_Token.DecodeCachedString( typeof (MelmeTro.Formatters.capitalize), 2, 1094127486);
                            ((SqlAssignment) obj1).Value = ((S.SqlToken) typeName).Value;
                        }
                        else
                        {
                            (obj1 as SqlAssignment).ColumnName = (nextName as S.SqlToken).Value;
                            ((SqlAssignment) obj1).Value = ((S.SqlToken) typeName).Value;
                        }
                    }
                }
                // Items keep the order they appear in the input, and duplicate names are not
                // merged.
                assignments.Items.Add( obj1 as SqlAssignment);
                afterNext = tokens.LookaheadToken2();
                flag = !CbcCipher.ObjectsEqual<object, object>( afterNext as S.SqlToken, nsoftware.IPWorks.ECertMgr.DecodeString(0, 4, 675265678), 463, 485);
                if (!flag)
                {
                    tokens.NextToken();
                    flag = true;
                    continue;
                }
                break;
            }
            while (flag);

        }
        public int GetItemCount()
        {
            int value = assignments.Items.Size();
            return value;
        }
        public SqlAssignment GetItem(int i)
        {
            object col = assignments.Items.Get(i);
            return col as SqlAssignment;
        }
        public string GetStatementName()
        {
            System.IEquatable<string> value;
            value = statementName;
            return value as string;
        }
        public bool IsFlagged()
        {
            bool value = flagged;
            return value;
        }
        public override void Accept( S.ISqlQueryVisitor visitor)
        {
        }
        public override object Clone()
        {
            object clonedStatement = new ColumnListStatement();
            (clonedStatement as ColumnListStatement).statementName = statementName;
            ((ColumnListStatement)clonedStatement).flagged = flagged;
            ColumnListStatement casted = clonedStatement as ColumnListStatement;
            // The item collection is cloned so that changes to the copy's list do not alter the
            // original list.
            casted.assignments.Items = (S.SqlCollection<SqlAssignment>)assignments.Items.Clone();
            return casted;
        }
        static  ColumnListStatement()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
        sealed internal class IntHolder
        {
            internal int[] values;
            internal IntHolder(){
			}
        }
	} // end of class ColumnListStatement : SqlStatement
}
