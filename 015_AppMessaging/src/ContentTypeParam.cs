using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// One name=value parameter of a header such as Content-Type or a digest challenge. The value
	/// may be quoted; separators inside quotes belong to the value.
	/// </summary>
	internal sealed class ContentTypeParam
	{
		private string name;

		private string value;

		private string rawValue;

		public ContentTypeParam(string name, string rawValue)
		{
			this.name = name;
			this.rawValue = rawValue;
			value = rawValue.Length > 1 && rawValue[0] == '"' && rawValue[rawValue.Length - 1] == '"' ? rawValue.Substring(1, rawValue.Length - 2).Replace("\\\"", "\"") : rawValue;
		}

		/// <summary>Whether the parameter has the name (ignoring case).</summary>
		public bool HasName(string other)
		{
			return string.Compare(name, other, true) == 0;
		}

		/// <summary>The value without its quotes.</summary>
		public string GetValue()
		{
			return value;
		}

		public override string ToString()
		{
			return name + "=" + rawValue;
		}

		/// <summary>The parameters of a ';' separated list.</summary>
		public static ObjectList ParseList(string text)
		{
			return ParseList(text, ';');
		}

		/// <summary>The parameters of a list with the separator; pieces without '=' are skipped.</summary>
		public static ObjectList ParseList(string text, char separator)
		{
			ObjectList result = new ObjectList();
			StringBuilder piece = new StringBuilder();
			bool quoted = false;
			for (int index = 0; index <= text.Length; index++)
			{
				char ch = index < text.Length ? text[index] : separator;
				if (ch == '"' && (index == 0 || text[index - 1] != '\\'))
				{
					quoted = !quoted;
				}
				if (ch == separator && (!quoted || index == text.Length))
				{
					string part = piece.ToString().Trim();
					int equals = part.IndexOf('=');
					if (equals > 0)
					{
						result.Put(new ContentTypeParam(part.Substring(0, equals).Trim(), part.Substring(equals + 1).Trim()));
					}
					piece.Length = 0;
					continue;
				}
				piece.Append(ch);
			}
			return result;
		}

		/// <summary>The value of the named parameter, or "" when the list has none.</summary>
		public static string FindValue(ObjectList parameters, string parameterName)
		{
			for (int index = 0; index < parameters.Size(); index++)
			{
				ContentTypeParam parameter = (ContentTypeParam)parameters.Get(index);
				if (parameter.HasName(parameterName))
				{
					return parameter.GetValue();
				}
			}
			return "";
		}
	}
}
