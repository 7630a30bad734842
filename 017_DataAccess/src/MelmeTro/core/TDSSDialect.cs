/*
 * Defines a SQL dialect that peeks at the first token to claim SET, USE, DECLARE and EXTERN
 * statements. It turns parameter tokens and some numeric literals into terms, writes parameter
 * columns by column name, and quotes identifiers with square brackets by default. GO is its only
 * statement delimiter. Parse and ReadTerm return null for input they do not claim and leave the
 * tokenizer where it was in that case.
 */
using System;
using System.Linq;

using EvdeFen.Sql;
using DataAccess;

namespace MelmeTro.core
{
  /// <summary>
  /// SQL dialect that routes SET, USE, DECLARE and EXTERN statements to their own handlers
  /// and uses GO as the batch separator.
  /// </summary>
  public class TDSSDialect : Dialect
  {
    /// <summary>
    /// Marker text that must be the token after EXTERN for the token that follows it to be parsed
    /// as an embedded statement.
    /// </summary>
    static readonly string RowNumberColumn;

    static TDSSDialect()
    {
      RowNumberColumn = "/*RowNumberColumn*/ROW_NUMBER() OVER(ORDER BY GetDate())";
    }

    public override string GetProviderType(string ddlType)
    {
      // Only the STRING DDL type is remapped, compared without regard to case; every other type
      // goes to the base dialect.
      if (Utilities.EqualIgnoreCase(ddlType, "STRING")) return "someDBType";
      return base.GetProviderType(ddlType);
    }
 
    public override SqlStatement Parse(SqlTokenizer tokenizer)
    {
      SqlStatement statement = null;

      SqlToken token = tokenizer.LookaheadToken2() as SqlToken;
      // Matching uses object.Equals against a keyword string, so it relies on how SqlToken defines
      // equality; each statement constructor gets the tokenizer still positioned at the keyword.
      if (object.Equals(token, "SET"))
      {
        statement = new TDS.Core.TDSSetStatement(tokenizer, this);
      }
      else if (object.Equals(token, "USE"))
      {
        statement = new TokenStatement(tokenizer, this);
      }
      else if (object.Equals(token, "DECLARE"))
      {
        statement = new TDS.Core.TDSDeclareStatement(tokenizer, this);
      }
      else if (object.Equals(token, "EXTERN"))
      {
        // Saved so the two tokens read below can be undone if the marker does not match.
        int position = tokenizer.CurrentPosition();

        // Skips EXTERN itself; the next read gives the token compared with the marker.
        tokenizer.NextToken();
        token = tokenizer.NextToken() as SqlToken;

        if (object.Equals(token, RowNumberColumn))
        {
          token = tokenizer.NextToken() as SqlToken;
          // The third token's text is parsed as a whole statement with this dialect, so EXTERN,
          // marker, text yields whatever statement that text holds.
          SqlParser parser = SqlParser.Parse(token.Value, this);
          statement = parser.GetStatement();
        }
        else
        {
          // Restores the position so a null result leaves the tokenizer as it was before EXTERN.
          tokenizer.Backtrack(position);
        }
      }

      return statement;
    }

    public override SqlExpression ReadTerm(SqlTokenizer tokenizer)
    {
      object target = null;

      SqlToken token = tokenizer.LookaheadToken2() as SqlToken;
      // A parameter is always consumed and becomes a ROW_NUMBER() formula whose arguments are the
      // parameter name and an option string.
      if (token.Kind == TokenKind.Parameter)
      {
        tokenizer.NextToken();
        string name = token.Value;
        string option = ConnectionOption.DecodeString(2, 1116058007, 4);

        // An exact, case-sensitive match; any other parameter name gets a different option string.
        if (token.Value != "@row_number_column")
        {
          option = DaemonDataSourceFactory.ResolveName('3', 6, 1485164374, typeof(EvdeFen.Functions.ENDSWITH));
        }

        SqlCollection<SqlExpression> args = new SqlCollection<SqlExpression>();
        args.Add(new SqlValueExpression(SqlValueType.STRING, name));
        args.Add(new SqlValueExpression(SqlValueType.STRING, option));
        target = new SqlFormulaColumn("ROW_NUMBER()", args);
      }
      else if (token.Kind == TokenKind.Number)
      {
        string value = InfoConsts.ToUpperText<string>(token.Value, 509, 'Ǆ');
        if (Utilities.IsNumber(value, true) && !Utilities.IsNumber(value, false) &&
          value.IndexOf(MIMEPart.Ⴃ(null, 8, '5', 278964013)) > -1)
        {
          double number = Utilities.GetValueAsDouble(token.Value, 0d);
          target = new SqlValueExpression(SqlValueType.NUMBER, string.Format(ConnectionOption.DecodeString(10, 1116023494, 1), number));
          tokenizer.NextToken();
        }
      }

      return target as SqlExpression;
    }

    public override string WriteTerm(SqlExpression column)
    {
      object target = null;

      // Only parameter columns are written; any other expression yields null.
      if (column as TDS.Core.TDSParameterColumn is object)
      {
        TDS.Core.TDSParameterColumn parameterTerm = (TDS.Core.TDSParameterColumn)column;
        target = parameterTerm.GetColumnName();
      }

      return target as string;
    }

    public override string EncodeIdentifier(string identifier, string openQuote, string closeQuote)
    {
      object target = identifier;

      if (identifier is object && identifier.Length > 0)
      {
        // An empty quote on either side returns the identifier unchanged; a null on either side
        // replaces both quotes with square brackets.
        if ((openQuote == null || openQuote.Length > 0) && (closeQuote == null || closeQuote.Length > 0))
        {
          if (openQuote == null || closeQuote == null)
          {
            openQuote = "[";
            closeQuote = "]";
          }

          // Only the first character of the closing quote is doubled, so a multi-character closing
          // quote is escaped by that character alone.
          char closeChar = closeQuote[0];
          core.j2cs.ByteBuffer sb = new core.j2cs.ByteBuffer();

          for (int i = 0; i < identifier.Length; i++)
          {
            char c = identifier[i];
            // Every occurrence of the closing quote character is doubled; e.g. a]b
            // becomes a]]b.
            if (c == closeChar)
            {
              sb.Append(closeChar);
            }

            sb.Append(c);
          }

          target = sb.ToString();
        }
      }

      return target as string;
    }

    public override string[] GetStatementDelimiter()
    {
      object target;
      target = new string[] { "GO" };
      return (string[])target;
    }
  }

}
