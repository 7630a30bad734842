/*
 * Readonly pair of a window-frame option type and its expression.
 */
namespace EvdeFen.Sql
{
  public sealed class WinFrameOption
  {
    private readonly WinFrameOptionType _type;
    private readonly SqlExpression _expr;

    public WinFrameOption(WinFrameOptionType type, SqlExpression expr)
    {
      _type = type;
      _expr = expr;
    }

    /// <summary>
    /// Hides object.GetType, so calling this on a WinFrameOption-typed variable returns the option
    /// type.
    /// </summary>
    public WinFrameOptionType GetType()
    {
      return _type;
    }

    public SqlExpression GetExpr()
    {
      return _expr;
    }
  }
}
