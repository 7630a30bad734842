using System.IO;
using System.Text;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// An INI file: [section] headers, then "key=value" (or "key: value") lines; lines starting with
	/// ';' or '#' are comments. Section and key names compare without case; values are unescaped
	/// (IniUnescape).
	/// </summary>
	public class IniFile
	{
		private JavaHashtable<string, JavaArrayList<string[]>> sections = new JavaHashtable<string, JavaArrayList<string[]>>();

		public static IniFile Load(string path)
		{
			IniFile ini = new IniFile();
			JavaArrayList<string[]> section = null;
			foreach (string raw in File.ReadAllLines(path))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line[0] == ';' || line[0] == '#')
				{
					continue;
				}
				if (line[0] == '[' && line.EndsWith("]"))
				{
					string name = line.Substring(1, line.Length - 2).Trim().ToLowerInvariant();
					section = ini.sections.Get(name);
					if (section == null)
					{
						section = new JavaArrayList<string[]>();
						ini.sections.Put(name, section);
					}
					continue;
				}
				if (section == null)
				{
					continue;
				}
				int split = line.IndexOfAny(new char[] { '=', ':' });
				string key = split < 0 ? line : line.Substring(0, split).Trim();
				string value = split < 0 ? null : IniUnescape(line.Substring(split + 1).Trim());
				section.Add(new string[] { IniUnescape(key), value });
			}
			return ini;
		}

		public bool HasSection(string section)
		{
			return section != null && sections.ContainsKey(section.ToLowerInvariant());
		}

		public JavaVector<string> ListProperties(string section)
		{
			JavaVector<string> keys = new JavaVector<string>();
			JavaArrayList<string[]> entries = section == null ? null : sections.Get(section.ToLowerInvariant());
			if (entries != null)
			{
				foreach (string[] entry in entries)
				{
					keys.Add(entry[0]);
				}
			}
			return keys;
		}

		/// <summary>
		/// The value of the key in the section, or null.
		/// </summary>
		public string GetProperty(string section, string key)
		{
			JavaArrayList<string[]> entries = section == null ? null : sections.Get(section.ToLowerInvariant());
			if (entries != null)
			{
				foreach (string[] entry in entries)
				{
					if (Utilities.EqualIgnoreCase(entry[0], key))
					{
						return entry[1];
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Escapes the backslash, line breaks, tabs and the '=', ':', ';' and '#' that would
		/// otherwise end a key or start a comment.
		/// </summary>
		public static string IniEscape(string text)
		{
			if (text == null)
			{
				return null;
			}
			StringBuilder result = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				switch (c)
				{
					case '\\': result.Append("\\\\"); break;
					case '\r': result.Append("\\r"); break;
					case '\n': result.Append("\\n"); break;
					case '\t': result.Append("\\t"); break;
					case '=':
					case ':':
					case ';':
					case '#':
						result.Append('\\').Append(c);
						break;
					default: result.Append(c); break;
				}
			}
			return result.ToString();
		}

		public static string IniUnescape(string text)
		{
			if (text == null || text.IndexOf('\\') < 0)
			{
				return text;
			}
			StringBuilder result = new StringBuilder(text.Length);
			for (int index = 0; index < text.Length; index++)
			{
				char c = text[index];
				if (c != '\\' || index + 1 == text.Length)
				{
					result.Append(c);
					continue;
				}
				c = text[++index];
				switch (c)
				{
					case 'r': result.Append('\r'); break;
					case 'n': result.Append('\n'); break;
					case 't': result.Append('\t'); break;
					default: result.Append(c); break;
				}
			}
			return result.ToString();
		}
	}
}
