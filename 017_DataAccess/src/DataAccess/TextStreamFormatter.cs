/*
 * A StreamFormatter fixed to mode 13 and string tag 1 that adds text aliases for reading and
 * writing, plus a record of parsing flags and positions.
 */
namespace DataAccess;

internal sealed class TextStreamFormatter : StreamFormatter
{
  public TextStreamFormatter() => this.Configure(13, 1);

  /// <summary>
  /// Hides the base integer reader; under tag 1 it returns the stored string.
  /// </summary>
  public new string GetOsMajorVersion()
  {
    return this.GetMode();
  }

  public void WriteText(string value) => this.WriteString(value);

  static TextStreamFormatter() => QueryNormalizer2.RegisterResourceResolver();

  internal sealed class ParseState
  {
    internal StringStack Context;
    internal int Position;
    internal int Length;
    internal bool IsEscaped;
    internal int Index;
    internal bool IsQuoted;
    internal bool IsFirst;
    internal bool IsLast;
    internal bool IsNull;
    internal ILogSink Token;
  }
}
