/*
 * Stores three public string fields, Name, Key and Value, and nests a holder pairing a regex
 * pattern with RegexOptions.
 */
using System.Text.RegularExpressions;

namespace MelmeTro.core
{
	public partial class ConnectionOption
	{
		public string Name;

		public string Key;

		public string Value;

		public ConnectionOption()
		{
		}

		internal sealed class PatternHolder
		{
			internal RegexOptions Options;

			internal string Pattern;

			internal PatternHolder()
			{
			}
		}
	}
}
