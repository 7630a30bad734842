/*
 * Splits a comma- or semicolon-separated address list into entries, each either a bare address or
 * a display name followed by an address in angle brackets, and syncs those entries into an
 * ObjectList by scope. A parser instance keeps its character array, read position and state across
 * MoveNext calls. After each call that returns true, GetDisplayName and GetAddress hold the
 * current entry. ReplaceEntries drops every entry of one scope and appends the parsed ones, and
 * JoinDisplayNames turns one scope back into a comma-separated string.
 */
namespace App.Messaging
{
  internal sealed class AddressListParser
  {
    private const int StateStart = 0;
    private const int StateName = 1;
    private const int StateAddress = 2;
    /// <summary>
    /// Carries over between MoveNext calls: StateStart skips separators, StateName collects a name
    /// or a bare address, and StateAddress collects the bracketed part.
    /// </summary>
    private int state = 0;
    private int position = 0;
    private int length = 0;
    private char[] chars = null;
    public static void ReplaceEntries(ObjectList list, string addresses, int scope)
    {
      // Walks backward so RemoveAt never shifts an index that is still to be visited.
      for (int index = list.Size() - 1; index >= 0; index--)
      {
        if (((ObjectReference) list.Get(index)).GetScope() == scope)
        {
          list.RemoveAt(index);
        }
      }
      AddressListParser parser = new AddressListParser(addresses);
      while (parser.MoveNext())
      {
        list.Add(new ObjectReference(parser.GetDisplayName(), parser.GetAddress(), "", scope));
      }
    }

    public static string JoinDisplayNames(ObjectList list, int scope)
    {
      TextBuffer2 text = new TextBuffer2();
      for (int index = 0; index < list.Size(); index++)
      {
        ObjectReference entry = (ObjectReference) list.Get(index);
        if (entry.GetScope() == scope)
        {
          if (text.Length != 0)
          {
            text.Append(", ");
          }
          text.Append(entry.ToDisplayString());
        }
      }
      return text.ToString();
    }

    private string address = "";
    private string displayName = "";
    internal AddressListParser(string value)
    {
      chars = value.ToCharArray();
      length = chars.Length;
    }

    /// <summary>
    /// Whitespace is skipped before any state test, so end only moves past non-space characters and
    /// trailing spaces never reach a result. For "Doe, J" &lt;j@x&gt;, k@y the first call yields
    /// name Doe, J and address j@x, because the quoted comma is not a separator. The second call
    /// yields address k@y with an empty name, and the third returns false.
    /// </summary>
    public bool MoveNext()
    {
      if (position == length)
      {
        return false;
      }
      displayName = address = "";
      int start;
      int end;
      bool quoted;
      start = position;
      end = position;
      quoted = false;
      while (position < length)
      {
        char c = chars[position++];
        if (char.IsWhiteSpace(c))
        {
          continue;
        }
        if (state == StateStart)
        {
          switch (c)
          {
            case ',':

              continue;
            case ';':

              continue;
          }
          start = position - 1;
          state = StateName;
        }
        if (state == StateName)
        {
          // A '<' outside quotes after some text ends the name: surrounding quotes are trimmed and
          // the address span restarts at the '<'.
          if (c == '<' && end > start && !quoted)
          {
            if (chars[start] == '"')
            {
              start++;
            }
            if (chars[end - 1] == '"')
            {
              end--;
            }
            displayName = new string(chars, start, end - start);
            start = position - 1;
            state = StateAddress;
          }
          else if (!char.IsWhiteSpace(c))
          {
            if (c == '"')
            {
              quoted = !quoted;
            }
            if (!quoted && (c == ',' || c == ';'))
            {
              if (chars[start] == '<')
              {
                start++;
              }
              if (chars[end - 1] == '>')
              {
                end--;
              }
              address = new string(chars, start, end - start);
              state = StateStart;
              return true;
            }
            // Inside quotes a backslash consumes the next character, so an escaped quote does not
            // toggle quoted.
            if (c == '\\' & quoted && position < length)
            {
              position++;
            }
          }
          end = position;
        }
        else if (state == StateAddress)
        {
          if (!char.IsWhiteSpace(c))
          {
            if (c == ',' || c == ';')
            {
              if (chars[start] == '<')
              {
                start++;
              }
              if (chars[end - 1] == '>')
              {
                end--;
              }
              address = new string(chars, start, end - start);
              state = StateStart;
              return true;
            }
          }
          end = position;
        }
      }
      // When input ends without a separator, the last span becomes the address. Input holding only
      // separators or spaces leaves start equal to end, so the call returns false.
      if (start != end)
      {
        if (chars[start] == '<')
        {
          start++;
        }
        if (chars[end - 1] == '>')
        {
          end--;
        }
        address = new string(chars, start, end - start);
      }
      return !(start == end);
    }

    public string GetAddress()
    {
      return address;
    }

    public string GetDisplayName()
    {
      return displayName;
    }
  }
}
