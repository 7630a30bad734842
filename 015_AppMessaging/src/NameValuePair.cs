/*
 * Parses separator-delimited name=value text into a list of NameValuePair objects and writes such
 * lists back out. ParseInto runs a two-state scan, name then value, in which a separator inside
 * double quotes stays part of the value; ParseAll calls it with a fresh list. JoinPairs and
 * Serialize render each pair as name="value", and GetValueByName finds a value by name, ignoring
 * case.
 */
using System;
using System.Data;


namespace App.Messaging
{
	internal sealed class NameValuePair
	{
		private const int StateName = 0;
		private const int StateValue = 1;
		/// <summary>
		/// Trims whitespace first, then drops at most one double quote from each end, each end on
		/// its own, so a lone leading quote is also removed.
		/// </summary>
		private static string Slice(char[] chars, int start, int end, bool trim, bool unquote)
		{
			if (trim)
			{
				while (start < chars.Length && NameValuePair.IsSpace(chars[start]))
				{
					start++;
				}
				while (end > start && NameValuePair.IsSpace(chars[end - 1]))
				{
					end--;
				}
			}
			if (unquote)
			{
				if (start < end && chars[start] == '"')
				{
					start++;
				}
				if (start < end && chars[end - 1] == '"')
				{
					end--;
				}
			}
			return new string(chars, start, end - start);
		}
		private static bool IsSpace(char c)
		{
			return char.IsWhiteSpace(c);
		}
		public static ObjectList3 ParseAll(string text, char separator)
		{
			ObjectList3 list = new ObjectList3();
			NameValuePair.ParseInto(list, text, separator);
			return list;
		}
		/// <summary>
		/// With ';', the text host=db; name="x;y"; flag gives host/db, name/x;y and flag with an
		/// empty value, because the quotes hide the middle separator. The text must not be null.
		/// </summary>
		public static ObjectList3 ParseInto(ObjectList3 list, string text, char separator)
		{
			int state = 0;
			int start = 0;
			int index = 0;
			string name = "";
			string value = "";
			bool inQuotes = false;
			char[] chars = text.ToCharArray();
			start = index = 0;
			for (; index < chars.Length; index++)
			{
				char c = chars[index];
				switch (state)
				{
					case 0:
					{
						if (c == '=')
						{
							name = NameValuePair.Slice(chars, start, index, true, false);
							start = index + 1;
							state = 1;
							break;
						}
						// A separator before any '=' ends a name-only pair whose value is empty.
						if (c == separator)
						{
							name = NameValuePair.Slice(chars, start, index, true, false);
							list.Add(new NameValuePair(name, ""));
							start = index + 1;
						}
						break;
					}
					case 1:
					{
						// Quotes only toggle the flag here and are stripped later by Slice; an '='
						// met in this state stays in the value.
						if (c == '"')
						{
							inQuotes = !inQuotes;
						}
						else
						{
							if (c == separator && !inQuotes)
							{
								value = NameValuePair.Slice(chars, start, index, true, true);
								list.Add(new NameValuePair(name, value));
								start = index + 1;
								state = 0;
							}
						}
						break;
					}
				}
			}
			// A pending value is always added, even an empty one, so "a=" gives a with value "".
			// In the name state, leftover characters form a name-only pair, so "a=1; " ends with a
			// pair whose name is empty after trimming.
			if (state == 1)
			{
				value = NameValuePair.Slice(chars, start, index, true, true);
				list.Add(new NameValuePair(name, value));
			}
			else
			{
				if (index > start)
				{
					name = NameValuePair.Slice(chars, start, index, true, false);
					list.Add(new NameValuePair(name, ""));
				}
			}
			return list;
		}
		public static string Serialize(ObjectList3 list)
		{
			return NameValuePair.JoinPairs(list, ";");
		}
		public static string JoinPairs(ObjectList3 list, string separator)
		{
			TextBuilder builder = new TextBuilder();
			for (int index = 0; index < list.Count(); index++)
			{
				NameValuePair pair = (NameValuePair)list.Get(index);
				builder.Append(pair.ToString());
				if (index < list.Count() - 1)
				{
					builder.Append(separator);
				}
			}
			return builder.ToString();
		}
		/// <summary>
		/// Returns the first match. An absent name and a present empty value both give an empty
		/// string.
		/// </summary>
		public static string GetValueByName(ObjectList3 list, string name)
		{
			for (int index = 0; index < list.Count(); index++)
			{
				NameValuePair pair = (NameValuePair)list.Get(index);
				if (pair.MatchesName(name))
				{
					return pair.GetValue();
				}
			}
			return "";
		}
		private string name = "";
		private string value = "";
		public NameValuePair(string name, string value)
		{
			this.name = name;
			this.value = value;
		}
		public void SetName(string name)
		{
			this.name = name;
		}
		public string GetName()
		{
			return this.name;
		}
		public void SetValue(string value)
		{
			this.value = value;
		}
		public string GetValue()
		{
			return this.value;
		}
		public bool MatchesName(string name)
		{
			return StringHelper.EqualsIgnoreCase(name, this.name);
		}
		/// <summary>
		/// The value is always wrapped in quotes, so a separator inside a value survives a later
		/// ParseAll with ';'.
		/// </summary>
		public override string ToString()
		{
			return this.name + "=\"" + this.value + "\"";
		}
	}
}
