/*
 * Abstract no-op base for IEEzRandEvents: FireError does nothing until a subclass overrides it,
 * and a nested holder carries one SqlFrameClause.
 */
using EvdeFen.Sql;
using System.Runtime.CompilerServices;
namespace nsoftware.IPWorksEncrypt {
  public abstract class DefaultEEzRandEvents : IEEzRandEvents {
    #pragma warning disable 1591
    #pragma warning restore 1591
    #pragma warning disable 0067

    #pragma warning restore 0067
    public virtual void FireError(int errorCode, string description) {
    }
    protected DefaultEEzRandEvents() {
    }
    internal sealed class FrameClauseHolder {
      internal EvdeFen.Sql.SqlFrameClause FrameClause;
      internal FrameClauseHolder() {
      }
    }
    #pragma warning disable 1591
    #pragma warning restore 1591

    internal static int ComputeTimeSpanCode(ref System.TimeSpan span, int key1, char key2)
    {
        // Yields only the minutes component, e.g. a span of 1 h 25 min gives 25; key1 and key2 do
        // not change the result.
        return span.Minutes;
    }
  }
}
