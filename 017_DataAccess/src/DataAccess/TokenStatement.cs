using EvdeFen.Sql;
using EvdeFen.Functions;
using MelmeTro.core.j2cs;

namespace DataAccess
{
  /// <summary>
  /// A USE statement (the router gives it to UseDatabaseHandler); all parsing happens in the
  /// IdentifierStatement base.
  /// </summary>
  internal sealed class TokenStatement : IdentifierStatement
  {
    public TokenStatement(SqlTokenizer tokenizer, Dialect dialect) : base(tokenizer, dialect)
    {

    }
  }
}
