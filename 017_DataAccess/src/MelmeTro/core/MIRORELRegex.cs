/*
 * Holds a pattern string with RegexOptions built from integer flags and passes both to helpers for
 * a yes/no match or a collection of matches. CultureInvariant is added to every pattern.
 */
using System.Text.RegularExpressions;

namespace MelmeTro.core
{
	public class MIRORELRegex
	{
		public const int NONE = 0;

		public const int SINGLELINE = 1;

		public const int MULTILINE = 2;

		public const int IGNORECASE = 4;

		private ConnectionOption.PatternHolder holder = new ConnectionOption.PatternHolder();

		static MIRORELRegex()
		{
			DataAccess.QueryNormalizer2.RegisterResourceResolver();
		}

		public MIRORELRegex(string regex)
			: this(regex, 0)
		{
		}

		public MIRORELRegex(string regex, int flags)
		{
			holder.Options = RegexOptions.None;
			// SINGLELINE wins over MULTILINE: flags 3 give only Singleline, while flags 6 give
			// Multiline and IgnoreCase.
			if ((flags & SINGLELINE) == SINGLELINE)
			{
				holder.Options |= RegexOptions.Singleline;
			}
			else if ((flags & MULTILINE) == MULTILINE)
			{
				holder.Options |= RegexOptions.Multiline;
			}
			if ((flags & IGNORECASE) == IGNORECASE)
			{
				holder.Options |= RegexOptions.IgnoreCase;
			}
			holder.Options |= RegexOptions.CultureInvariant;
			holder.Pattern = regex;
		}

		public string GetPattern()
		{
			return holder.Pattern;
		}

		public bool Matches(string input)
		{
			return DataAccess.PatternFilter2.IsMatch<string, string>(input, holder.Pattern, holder.Options, 'Ǣ', 448);
		}

		public MIRORELMatches GetMatches(string input)
		{
			return new MIRORELMatches(input, EvdeFen.Functions.GETUTCDATE.FindMatches<string, string>(input, holder.Pattern, holder.Options, 611, 568));
		}

		/// <summary>
		/// Uses flags 0, so only CultureInvariant applies; with no successful match the input comes
		/// back unchanged.
		/// </summary>
		public static string ReplaceMatches(string input, string regex, string replacement)
		{
			MIRORELRegex pattern = new MIRORELRegex(regex);
			MIRORELMatches matches = pattern.GetMatches(input);
			string result;
			if (matches.Success())
			{
				result = matches.ReplaceMatches(replacement);
			}
			else
			{
				result = input;
			}
			return result;
		}
	}
}
