using System;
using System.Text;

namespace EvdeFen.Sql
{
	/// <summary>
	/// How a builder writes SQL for a target: the identifier quote pattern and the parameter name
	/// pattern ("[%s]" or "\"{0}\"", "@{0}" or "?"), whether row limits are written as LIMIT, TOP
	/// or OFFSET, whether the target folds names to upper or lower case, and whether bound
	/// parameter values are written in place of the parameters.
	/// </summary>
	public class RebuildOptions
	{
		public static readonly RebuildOptions SQLite = new RebuildOptions("[{0}]", "@{0}", true, false, true, false, false);
		public static readonly RebuildOptions MySQL = new RebuildOptions("`{0}`", "@{0}", true, false, true, false, false);
		public static readonly RebuildOptions Oracle = new RebuildOptions("\"{0}\"", ":{0}", false, false, false, true, false);
		public static readonly RebuildOptions PostgreSQL = new RebuildOptions("\"{0}\"", "@{0}", true, false, true, false, true);
		public static readonly RebuildOptions DB2 = new RebuildOptions("\"{0}\"", "?", false, false, false, true, false);
		public static readonly RebuildOptions SQL = new RebuildOptions("[{0}]", "@{0}", false, true, false, false, false);

		private string identifierQuotePattern;
		private string paraNamePattern;
		private bool useLimit;
		private bool useTop;
		private bool useOffset;
		private bool storesUpperCaseIdentifiers;
		private bool storesLowercaseIdentifiers;
		private bool resolveParameterValues;

		public RebuildOptions(string identifierQuotePattern, string paraNamePattern, bool useLimit, bool useTop, bool useOffset,
			bool storesUpperCaseIdentifiers, bool storesLowercaseIdentifiers)
			: this(identifierQuotePattern, paraNamePattern, useLimit, useTop, useOffset, storesUpperCaseIdentifiers, storesLowercaseIdentifiers, false)
		{
		}

		public RebuildOptions(string identifierQuotePattern, string paraNamePattern, bool useLimit, bool useTop, bool useOffset,
			bool storesUpperCaseIdentifiers, bool storesLowercaseIdentifiers, bool resolveParameterValues)
		{
			this.identifierQuotePattern = identifierQuotePattern;
			this.paraNamePattern = paraNamePattern;
			this.useLimit = useLimit;
			this.useTop = useTop;
			this.useOffset = useOffset;
			this.storesUpperCaseIdentifiers = storesUpperCaseIdentifiers;
			this.storesLowercaseIdentifiers = storesLowercaseIdentifiers;
			this.resolveParameterValues = resolveParameterValues;
		}

		public RebuildOptions Clone()
		{
			return new RebuildOptions(identifierQuotePattern, paraNamePattern, useLimit, useTop, useOffset,
				storesUpperCaseIdentifiers, storesLowercaseIdentifiers, resolveParameterValues);
		}

		public string GetIdentifierQuotePattern()
		{
			return identifierQuotePattern;
		}

		public void SetIdentifierQuotePattern(string pattern)
		{
			identifierQuotePattern = pattern;
		}

		public string GetParaNamePattern()
		{
			return paraNamePattern;
		}

		public void SetParaNamePattern(string pattern)
		{
			paraNamePattern = pattern;
		}

		public bool GetUseLimit()
		{
			return useLimit;
		}

		public void SetUseLimit(bool value)
		{
			useLimit = value;
		}

		public bool GetUseTop()
		{
			return useTop;
		}

		public void SetUseTop(bool value)
		{
			useTop = value;
		}

		public bool GetUseOffset()
		{
			return useOffset;
		}

		public void SetUseOffset(bool value)
		{
			useOffset = value;
		}

		public bool GetStoresUpperCaseIdentifiers()
		{
			return storesUpperCaseIdentifiers;
		}

		public void SetStoresUpperCaseIdentifiers(bool value)
		{
			storesUpperCaseIdentifiers = value;
		}

		public bool GetStoresLowercaseIdentifiers()
		{
			return storesLowercaseIdentifiers;
		}

		public void SetStoresLowercaseIdentifiers(bool value)
		{
			storesLowercaseIdentifiers = value;
		}

		public bool GetResolveParameterValues()
		{
			return resolveParameterValues;
		}

		public void SetResolveParameterValues(bool value)
		{
			resolveParameterValues = value;
		}

		/// <summary>
		/// Puts the name into the quote pattern (%s or {0} marks its place); the name is expected
		/// to be encoded for the quotes already (see Dialect.EncodeIdentifier). Without a pattern
		/// the name is returned as it is.
		/// </summary>
		public string QuoteIdentifier(string name)
		{
			string open;
			string close;
			if (name == null || !SplitPattern(out open, out close))
			{
				return name;
			}
			return open + name + close;
		}

		/// <summary>
		/// The text before and after the name in the quote pattern.
		/// </summary>
		internal bool SplitPattern(out string open, out string close)
		{
			open = null;
			close = null;
			if (string.IsNullOrEmpty(identifierQuotePattern))
			{
				return false;
			}
			int at = identifierQuotePattern.IndexOf("%s", StringComparison.Ordinal);
			int length = 2;
			if (at < 0)
			{
				at = identifierQuotePattern.IndexOf("{0}", StringComparison.Ordinal);
				length = 3;
			}
			if (at < 0)
			{
				return false;
			}
			open = identifierQuotePattern.Substring(0, at);
			close = identifierQuotePattern.Substring(at + length);
			return true;
		}

		/// <summary>
		/// Quotes each dot-separated part of a name: a.b gives [a].[b].
		/// </summary>
		public string QuoteIdentifierWithDot(string name)
		{
			if (name == null)
			{
				return null;
			}
			string[] parts = name.Split('.');
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < parts.Length; i++)
			{
				if (i > 0)
				{
					text.Append('.');
				}
				text.Append(QuoteIdentifier(parts[i]));
			}
			return text.ToString();
		}

		/// <summary>
		/// A parameter as the target writes it: ? stays ?, otherwise the name (without @ or :)
		/// goes into the pattern; without a pattern the name is written as it is.
		/// </summary>
		public string FormatParameter(string name)
		{
			if (name == null || name == "?" || string.IsNullOrEmpty(paraNamePattern) || name.StartsWith("@@", StringComparison.Ordinal))
			{
				return name;
			}
			if (paraNamePattern == "?")
			{
				return "?";
			}
			string bare = name.Length > 1 && (name[0] == '@' || name[0] == ':') ? name.Substring(1) : name;
			if (paraNamePattern.IndexOf("{0}", StringComparison.Ordinal) >= 0)
			{
				return paraNamePattern.Replace("{0}", bare);
			}
			if (paraNamePattern.IndexOf("%s", StringComparison.Ordinal) >= 0)
			{
				return paraNamePattern.Replace("%s", bare);
			}
			return paraNamePattern + bare;
		}
	}
}
