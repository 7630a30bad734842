/*
 * Builds .NET regex options from an integer of bit flags, runs the stored pattern over input text
 * and wraps the input with every match in an Fwb. The static helper applies a pattern with default
 * options and returns Fwb's Q output, or the input itself when T() is false.
 */
using System.Text.RegularExpressions;

namespace so190b
{
    internal sealed class Fwj
    {
        RegexOptions options = RegexOptions.None;
        string a_Expression = "";

        public Fwj(string inputRegExp) : this(inputRegExp, 0) { }

        public Fwj(string inputRegExp, int inputRegExpType)
        {
            options = RegexOptions.None;
            // Bit 1 wins over bit 2, so a type of 3 gives Singleline without Multiline.
            if ((inputRegExpType & 1) == 1) // Singleline
                options |= RegexOptions.Singleline;
            else if ((inputRegExpType & 2) == 2) // Multiline
                options |= RegexOptions.Multiline;
            if ((inputRegExpType & 4) == 4) // IgnoreCase
                options |= RegexOptions.IgnoreCase;
            // CultureInvariant is added for every flag value, including zero.
            options |= RegexOptions.CultureInvariant;
            this.a_Expression = inputRegExp;
        }

        public Fwb c(string input)
        {
		    Fwb result = new Fwb(input, Regex.Matches(input, this.a_Expression, this.options));
		    return result;
	    }
        public static string s(string input, string inputRegExp, string ReplaceMessage)
        {
            Fwj regExp = new Fwj(inputRegExp);
            Fwb output = regExp.c(input);
            // Q is only called when T() returns true.
            string result = output.T() ? output.Q(ReplaceMessage) : input;
            return result;
        }
    }
}
