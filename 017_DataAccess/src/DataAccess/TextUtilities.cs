/*
 * Null-tolerant string helpers test a string against encoded patterns and pass it through
 * substring calls, and a caret setter works on WinForms text boxes; a static constructor registers
 * a resource resolver before any of them runs.
 */
using System;
using System.Windows.Forms;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    internal sealed class TextUtilities
    {
        /// <summary>
        /// The runtime runs this once, before the first member call, so the resolver is registered
        /// before any pattern string is resolved.
        /// </summary>
        static TextUtilities()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// The two patterns are tested in order and only the first match applies, with start
        /// argument 2 or 1; null or non-matching input comes back unchanged.
        /// </summary>
        internal static string NormalizeText(string a)
        {
            if (a == null)
                return a;
            if (StringMatcher3.Matches<string, string>(a, DaemonDataSourceFactory.ResolveName('Õ', 7, 1485143888, typeof(MelmeTro.Formatters.atn2)), '˱', 'ʑ'))
                return Converter.GetSubstring(a, 2, execmodel.ExistsExecutor.ParseOrLength<string>(a, '̬', '̘'));
            if (StringMatcher3.Matches<string, string>(a, ConnectionOption.DecodeString(15, 1116017350, 5), 'Ǽ', 'Ɯ'))
                return Converter.GetSubstring(a, 1, execmodel.ExistsExecutor.ParseOrLength<string>(a, '¤', '\u0090'));
            return a;
        }

        /// <summary>
        /// Both checks can apply in turn, and the second one tests the already-shortened string;
        /// its length argument is reduced by one.
        /// </summary>
        internal static string TrimBoundaries(string a)
        {
            if (a == null)
                return a;
            if (StringMatcher3.Matches<string, string>(a, StringResolver.DecodeString(4L, null, 994163262, 8), '̖', 'Ͷ'))
                a = Converter.GetSubstring(a, 1, execmodel.ExistsExecutor.ParseOrLength<string>(a, 'ǭ', 'Ǚ'));
            if (StringMatcher3.Matches<string, string>(a, StringResolver.DecodeString(8L, null, 994163253, 3), 'Û', 'º'))
                a = Converter.GetSubstring(a, 0, execmodel.ExistsExecutor.ParseOrLength<string>(a, '\u001A', '.') - 1);
            return a;
        }

        /// <summary>
        /// Only SelectionStart is set, from b; the constraint accepts any TextBoxBase control, such
        /// as TextBox or RichTextBox.
        /// </summary>
        internal static void SetCaretPosition<T0>(T0 a, int b, char c, char d) where T0 : TextBoxBase
        {
            a.SelectionStart = b;
        }
    }
}
