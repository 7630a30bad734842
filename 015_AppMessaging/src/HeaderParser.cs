/*
 * Parses and formats CRLF-separated header text held as an ObjectList of CertificateEntry2
 * name/value entries. ParseIntoWithError does the parsing: it joins folded lines, splits each at
 * its first unquoted colon, and adds a new entry or extends the last one. The instance API wraps
 * this around one text and one list. SetText only stores the text, so Parse must follow before
 * GetCount, GetName or GetValue see it. FormatHeaders writes a list back as text, and the lookup
 * helpers use NameEquals to find the first matching entry.
 */
using System;
namespace App.Messaging {
internal sealed class HeaderParser
{
    private static bool IsWhitespace(char value)
    {
        return value == ' ' || value == '\t';
    }

    private String text = "";
    private ObjectList headers = new ObjectList();

    internal HeaderParser()
    {
    }

    internal HeaderParser(String value)
    {
        this.SetText(value);
        this.Parse();
    }

    public void SetText(String value)
    {
        this.text = value;
    }

    public int GetCount()
    {
        return this.headers.Size();
    }

    public String GetName(int index)
    {
        return ((CertificateEntry2) this.headers.ElementAt(index)).GetName();
    }

    public String GetValue(int index)
    {
        return ((CertificateEntry2) this.headers.ElementAt(index)).GetValue();
    }

    public void Parse()
    {
        HeaderParser.ParseInto(this.headers, this.text);
    }

    internal static String ExtractName(String line)
    {
        // Lines that are empty or begin with a space or tab are continuation lines and have no
        // name; a line with no colon is all name.
        if (line == null || line.Length == 0 || HeaderParser.IsWhitespace(line[0]))
        {
            return "";
        }
        int colon = line.IndexOf(':');
        if (colon == -1)
        {
            colon = line.Length;
        }
        return StringUtil2.Substring(line, 0, colon);
    }

    internal static String ExtractValue(String line)
    {
        if (line == null || line.Length == 0 || HeaderParser.IsWhitespace(line[0]))
        {
            return StringUtil2.Substring(line, 0);
        }
        // ": " is tried before a bare colon, so for "a:b: c" the value is "c", not "b: c".
        int colon = line.IndexOf(": ");
        if (colon != -1)
        {
            return StringUtil2.Substring(line, colon + 2);
        }
        colon = line.IndexOf(':');
        if (colon != -1)
        {
            return StringUtil2.Substring(line, colon + 1);
        }
        return "";
    }

    public static void ParseInto(ObjectList headers, String text)
    {
        HeaderParser.ParseIntoWithError(headers, text, null);
    }

    public static void ParseIntoWithError(ObjectList headers, String text, String[] errors)
    {
        // The list is cleared even for empty text, so earlier contents never survive a parse.
        headers.Clear();
        if (text == null || text.Length == 0)
        {
            return;
        }
        int index = 0;
        while (index < text.Length)
        {
            String line = "";
            while (index < text.Length)
            {
                int lineEnd = text.IndexOf("\r\n", index);
                if (lineEnd == -1)
                {
                    int start = index;
                    index = text.Length;
                    line += StringUtil2.Substring(text, start);
                    break;
                }
                line += StringUtil2.Substring(text, index, lineEnd);
                index = lineEnd + 2;
                // A CRLF followed by a space or tab folds the next physical line in, with the CRLF
                // kept. For example, "Subject: hi\r\n there\r\nTo: a" yields Subject = "hi\r\n
                // there" and To = "a".
                if (index == text.Length || !HeaderParser.IsWhitespace(text[index]))
                {
                    break;
                }
                line += "\r\n";
            }
            if (line.Length != 0)
            {
                int colon = 0;
                // Colons between double quotes are skipped, so a line like "a:b":c splits only
                // after the closing quote.
                bool inQuotes = false;
                for (; colon < line.Length; colon++)
                {
                    char current = line[colon];
                    if (current == '"')
                    {
                        inQuotes = !inQuotes;
                    }
                    if (current == ':' && !inQuotes)
                    {
                        break;
                    }
                }
                if (colon >= line.Length)
                {
                    if (errors != null)
                    {
                        // Each bad line overwrites errors[0], so only the last one is reported,
                        // and parsing goes on with the next line.
                        errors[0] = "Invalid header line '" + line + "'.";
                    }
                    continue;
                }
                // Trim removes outer whitespace but leaves the CRLFs inside a folded value in
                // place.
                String name = StringUtil2.Substring(line, 0, colon++).Trim();
                for (; colon < line.Length && HeaderParser.IsWhitespace(line[colon]); colon++)
                {
                }
                String value = StringUtil2.Substring(line, colon).Trim();
                // A line that starts with a colon appends its value to the previous header; as the
                // first line it is skipped.
                if (name.Length == 0)
                {
                    if (headers.Size() > 0)
                    {
                        ((CertificateEntry2) headers.LastElement()).AppendValue(value);
                    }
                }
                else
                {
                    headers.AddElement(new CertificateEntry2(name, value));
                }
            }
        }
    }

    public static String FormatHeaders(ObjectList headers)
    {
        String result = "";
        for (int index = 0; index < headers.Size(); index++)
        {
            CertificateEntry2 header = (CertificateEntry2) headers.ElementAt(index);
            // An entry with an empty name is written as a line starting with a space, which
            // ParseIntoWithError folds into the preceding header when read back.
            if (header.GetName().Length > 0)
            {
                result = result + header.GetName() + ":";
            }
            result = result + " " + header.GetValue() + "\r\n";
        }
        return result;
    }

    public static bool ContainsHeader(ObjectList headers, String name)
    {
        for (int index = 0; index < headers.Size(); index++)
        {
            if (((CertificateEntry2) headers.ElementAt(index)).NameEquals(name))
            {
                return true;
            }
        }
        return false;
    }

    public static CertificateEntry2 FindHeader(ObjectList headers, String name)
    {
        if (headers == null)
        {
            return null;
        }
        for (int index = 0; index < headers.Size(); index++)
        {
            CertificateEntry2 header = (CertificateEntry2) headers.ElementAt(index);
            if (header.NameEquals(name))
            {
                return header;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns "" both when the header is missing and when its value is empty; ContainsHeader tells
    /// the two apart.
    /// </summary>
    public static String GetHeaderValue(ObjectList headers, String name)
    {
        CertificateEntry2 header = HeaderParser.FindHeader(headers, name);
        if (header != null)
        {
            return header.GetValue();
        }
        return "";
    }

    /// <summary>
    /// Removes each CRLF that is followed by a space or tab, keeps the others, and drops a CRLF at
    /// the very end. For example, "a\r\n b\r\nc\r\n" becomes "a b\r\nc". The continuation's leading
    /// whitespace stays.
    /// </summary>
    public static String Unfold(String text)
    {
        String result = "";
        int index = 0;
        while (index < text.Length)
        {
            int lineEnd = text.IndexOf("\r\n", index);
            if (lineEnd < 0)
            {
                result += StringUtil2.Substring(text, index);
                index = text.Length;
            }
            else
            {
                result += StringUtil2.Substring(text, index, lineEnd);
                index = lineEnd + 2;
                if (index < text.Length && !HeaderParser.IsWhitespace(text[index]))
                {
                    result += "\r\n";
                }
            }
        }
        return result;
    }
}
}
