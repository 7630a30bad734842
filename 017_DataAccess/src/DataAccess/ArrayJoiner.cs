namespace DataAccess;

internal sealed partial class ArrayJoiner : Envelope2
{
  public ArrayJoiner() => this.SetMode(10);

  static ArrayJoiner() => QueryNormalizer2.RegisterResourceResolver();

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
