namespace DataAccess {
    // The proxy of HtmlDetailFormatter (HtmlDetailFormatter.cs, left out of the build) that
    // MatchCursor calls.
    internal sealed partial class HtmlDetailFormatter {
        internal static System.Text.RegularExpressions.Match GetMatchAt<T0>(T0 a, int b, int c, short d) where T0 : System.Text.RegularExpressions.MatchCollection {
            // Returns null unless (d ^ c) equals 102; otherwise the match at index b, which throws
            // when b is out of range.
            if (((d ^ c) - 102) != 0)
                return null;
            return a[b];
        }
    }
}
