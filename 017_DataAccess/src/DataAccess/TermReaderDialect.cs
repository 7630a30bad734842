/*
 * Turns a numeric literal token into a SQL number term, but only when checks on a transformed copy
 * of its text pass. It consumes the token only in that case and otherwise returns null, leaving
 * the tokenizer untouched.
 */
using System;
using EvdeFen.Sql;
using EvdeFen.Functions;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
  internal sealed class TermReaderDialect : Dialect
  {
    public override SqlExpression ReadTerm(SqlTokenizer tokenizer)
    {
      object term = null;

      // Only peeks, so the token stays unread unless the number branch below accepts it.
      SqlToken token = tokenizer.LookaheadToken2() as SqlToken;
      if (token.Kind == TokenKind.Number)
      {
        string value = InfoConsts.ToUpperText<string>(token.Value, 381, 'ń');
        if (Utilities.IsNumber(value, true) && !Utilities.IsNumber(value, false) &&
          value.IndexOf(MIMEPart.Ⴃ(null, 5, 'F', 278964000)) > -1)
        {
          // The value is parsed from the raw token text, not the transformed copy, with 0 as
          // fallback.
          double number = Utilities.GetValueAsDouble(token.Value, 0d);
          term = new SqlValueExpression(SqlValueType.NUMBER, string.Format(ConnectionOption.DecodeString(12, 1116023489, 6), number));
          tokenizer.NextToken();
        }
      }

      return term as SqlExpression;
    }
  }
}
