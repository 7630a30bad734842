/*
 * Holds an envelope type set to mode 10, a helper that joins an object array into one string, and
 * a plain record of connection settings and column collections.
 */
namespace DataAccess;

internal sealed class ArrayJoiner : Envelope2
{
  public ArrayJoiner() => this.SetMode(10);

  static ArrayJoiner() => QueryNormalizer2.RegisterResourceResolver();

  /// <summary>
  /// Result is string.Concat of the elements in array order, so {1, "a"} gives "1a".
  /// </summary>
  internal static string JoinValues(object[] values, char first, char second)
  {
    return string.Concat(values);
  }

  internal sealed class ConnectionContext
  {
    internal int Flags;
    internal int Rank;
    internal int Step;
    internal MelmeTro.core.EvdeFenConnection Connection;
    internal MelmeTro.core.j2cs.JavaHashtable<string, string> Options;
    internal MelmeTro.core.j2cs.JavaHashtable<string, MelmeTro.core.ColumnCollection> Columns;
  }
}
