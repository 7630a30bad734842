using System.Text;

namespace App.Messaging
{
    /// <summary>
    /// Reads delimited text and hands it to a writer field by field: WriteLog for each field and
    /// ClearLog at the end of each record. Append adds text, Finish ends the input and reads it all. With
    /// quotes on, a field in double quotes may hold delimiters and line breaks, and "" stands for
    /// one quote.
    /// </summary>
    internal sealed class CsvParser
    {
        private ILogWriter writer;
        private string delimiter;
        private bool quotes;
        private StringBuilder input = new StringBuilder();

        public CsvParser(ILogWriter writer, string delimiter, bool quotes)
        {
            this.writer = writer;
            this.delimiter = string.IsNullOrEmpty(delimiter) ? "," : delimiter;
            this.quotes = quotes;
        }

        public void Append(string text)
        {
            input.Append(text);
        }

        public void Finish()
        {
            string text = input.ToString();
            input.Length = 0;
            StringBuilder field = new StringBuilder();
            bool inQuotes = false;
            bool recordHasData = false;
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (inQuotes)
                {
                    if (c == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            field.Append('"');
                            i += 2;
                            continue;
                        }
                        inQuotes = false;
                    }
                    else
                    {
                        field.Append(c);
                    }
                    i++;
                }
                else if (quotes && c == '"' && field.Length == 0)
                {
                    inQuotes = true;
                    recordHasData = true;
                    i++;
                }
                else if (string.CompareOrdinal(text, i, delimiter, 0, delimiter.Length) == 0)
                {
                    writer.WriteLog(field.ToString());
                    field.Length = 0;
                    recordHasData = true;
                    i += delimiter.Length;
                }
                else if (c == '\r' || c == '\n')
                {
                    if (recordHasData || field.Length > 0)
                    {
                        writer.WriteLog(field.ToString());
                        writer.ClearLog();
                    }
                    field.Length = 0;
                    recordHasData = false;
                    i += (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ? 2 : 1;
                }
                else
                {
                    field.Append(c);
                    recordHasData = true;
                    i++;
                }
            }
            if (recordHasData || field.Length > 0)
            {
                writer.WriteLog(field.ToString());
                writer.ClearLog();
            }
        }
    }
}
