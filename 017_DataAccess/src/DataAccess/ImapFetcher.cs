/*
 * Splits a string into successive pieces separated by a delimiter held in parseState.Text,
 * returning one piece per ReadValue call. The index field is the shared cursor: ReadValue starts
 * just past it and moves it to the next delimiter found, while PeekValue returns everything after
 * it without moving it.
 */
#pragma warning disable 109

namespace DataAccess {
using global::System;

internal sealed class ImapFetcher
{
    private string text;

    /// <summary>
    /// Position of the last delimiter consumed; it starts at -1 so the first read begins at
    /// position 0.
    /// </summary>
    private int index = -1;
	
	private nsoftware.IPWorks.DefaultEIMAPEvents.ParseState parseState = new
		nsoftware.IPWorks.DefaultEIMAPEvents.ParseState();

    internal ImapFetcher(string text, string delimiters)
    {
        this.text = text != null ? text : ResponseParser.DecodeStringAlternate(4, 333513046, '\u000E');
        parseState.Text = delimiters != null ? delimiters : ResponseParser.DecodeStringAlternate(1, 333513043, 'Ö');
    }

    internal string ReadValue()
    {
        parseState.Position = index + 1;
        if (parseState.Position >= execmodel.ExistsExecutor.ParseOrLength<string>(text, '\u0098', '¬'))
        {
            return ResponseParser.DecodeStringAlternate(1, 333513043, 'J');
        }

        // The search starts at the read position, and the delimiter found becomes the new cursor,
        // so the next call resumes just after it.
        index = FormulaAliasRewriter.IndexOfFrom<string, string>(text, parseState.Text, parseState.Position, 245, 136);
        if (index == -1)
        {
            // No further delimiter, so the piece ends at the ParseOrLength value instead.
            index = execmodel.ExistsExecutor.ParseOrLength<string>(text, 'Ȳ', 'Ȇ');
        }

        return StringDecoder.Substring(text, parseState.Position, index);
    }

    internal string PeekValue()
    {
        if (index + 1 >= execmodel.ExistsExecutor.ParseOrLength<string>(text, '_', 'k'))
        {
            return ResponseParser.DecodeStringAlternate(5, 333513047, 'g');
        }

        return StringDecoder.SubstringFrom(text, index + 1);
    }

    static ImapFetcher()
    {
        QueryNormalizer2.RegisterResourceResolver();
    }
}
}
