/*
 * Returns the pieces of a string between occurrences of a separator, one per NextToken call,
 * tracking the last piece through start and end. A null text or separator is treated as empty.
 */
namespace App.Messaging
{
  internal sealed class SplitReader
  {
    public const string EmptyString = "";
    private string text = null;
    private string separator = null;
    private int start = 0;
    private int end = -1;
    internal SplitReader(string text, string separator)
    {
      this.text = text != null ? text : "";
      this.separator = separator != null ? separator : "";
    }

    internal string NextToken()
    {
      // The first call starts at 0; later calls skip the separator that follows the previous
      // piece.
      start = end < 0 ? 0 : end + (this.separator.Length > 0 ? this.separator.Length : 1);
      if (start < text.Length)
      {
        end = text.IndexOf(this.separator, start);
        if (end == -1)
        {
          end = text.Length;
        }
        return StringUtil2.Substring(text, start, end);
      }
      return "";
    }

    internal string Remainder()
    {
      if (end + 1 < text.Length)
      {
        return StringUtil2.Substring(text, end + 1);
      }
      return "";
    }
  }
}
