using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace App.Messaging
{
	/// <summary>The parameter handling the formatters share.</summary>
	internal static class FormatterArgs
	{
		public static readonly Random Random = new Random();

		/// <summary>The parameter at the index, or the default when there is none.</summary>
		public static string Get(string[] args, int index, string defaultValue)
		{
			return args != null && args.Length > index && args[index] != null ? args[index] : defaultValue;
		}

		/// <summary>The parameter at the index as a number, or the default when there is none or it does not parse.</summary>
		public static double GetDouble(string[] args, int index, double defaultValue)
		{
			return StringUtil.ParseDouble(Get(args, index, null), defaultValue);
		}

		/// <summary>Throws when fewer parameters are given than the formatter needs.</summary>
		public static void Require(object formatter, string[] args, int count)
		{
			if (args == null || args.Length < count)
			{
				throw new MirorelException(StringUtil.GetFormatterName(formatter), "You must provide at least " + count + " parameter" + (count == 1 ? "." : "s."));
			}
		}

		/// <summary>The truevalue parameter at the index ("true" by default) or the falsevalue after it ("false" by default).</summary>
		public static string Choose(bool condition, string[] args, int index)
		{
			return condition ? Get(args, index, "true") : Get(args, index + 1, "false");
		}

		/// <summary>Whether the text is 1, yes or true.</summary>
		public static bool IsTrue(string text)
		{
			try
			{
				return StringUtil.ParseBoolean(text, false);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>Compares as numbers when both texts are numbers, otherwise as text.</summary>
		public static int Compare(string first, string second)
		{
			double left, right;
			if (double.TryParse(first, NumberStyles.Float, CultureInfo.InvariantCulture, out left) && double.TryParse(second, NumberStyles.Float, CultureInfo.InvariantCulture, out right))
			{
				return left.CompareTo(right);
			}
			return string.CompareOrdinal(first, second);
		}

		public static bool All(string text, Func<char, bool> test)
		{
			foreach (char character in text)
			{
				if (!test(character))
				{
					return false;
				}
			}
			return true;
		}

		public static string Keep(string text, Func<char, bool> test)
		{
			StringBuilder kept = new StringBuilder();
			foreach (char character in text)
			{
				if (test(character))
				{
					kept.Append(character);
				}
			}
			return kept.ToString();
		}

		/// <summary>Escapes a string for a JavaScript (or, with json, a JSON) string literal.</summary>
		public static string EscapeScript(string text, bool json)
		{
			StringBuilder escaped = new StringBuilder();
			foreach (char character in text)
			{
				switch (character)
				{
					case '\\': escaped.Append("\\\\"); break;
					case '"': escaped.Append("\\\""); break;
					case '\'': escaped.Append(json ? "'" : "\\'"); break;
					case '\n': escaped.Append("\\n"); break;
					case '\r': escaped.Append("\\r"); break;
					case '\t': escaped.Append("\\t"); break;
					case '\b': escaped.Append("\\b"); break;
					case '\f': escaped.Append("\\f"); break;
					default:
						if (character < ' ')
						{
							escaped.Append("\\u").Append(((int)character).ToString("x4"));
						}
						else
						{
							escaped.Append(character);
						}
						break;
				}
			}
			return escaped.ToString();
		}

		/// <summary>Wraps every match of the pattern in a span with the style.</summary>
		public static string Highlight(string text, string pattern, string style)
		{
			return Regex.Replace(text, pattern, "<span style=\"" + style + "\">$0</span>", RegexOptions.IgnoreCase);
		}

		public static string Hex(byte[] data)
		{
			StringBuilder hex = new StringBuilder(data.Length * 2);
			foreach (byte b in data)
			{
				hex.Append(b.ToString("x2"));
			}
			return hex.ToString();
		}

		/// <summary>The elements as numbers (unparsable ones as 0), sorted.</summary>
		public static double[] Sorted(string[] values)
		{
			double[] numbers = new double[values.Length];
			for (int index = 0; index < values.Length; index++)
			{
				numbers[index] = StringUtil.ParseDouble(values[index], 0.0);
			}
			Array.Sort(numbers);
			return numbers;
		}
	}
}
