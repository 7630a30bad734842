using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// Writes the source a script compiles to: text with indentation, statements, comments, and
	/// the names of the context and helper variables the generated code declares. Create picks the
	/// writer for a target format; the settings (SetSettings) steer which parts are written.
	/// </summary>
	internal abstract class CodeBuilder
	{
		private const string ContextVariable = "mctx";
		private readonly StringBuilder text = new StringBuilder();
		private int indent;
		private bool lineStart = true;
		private int contextDepth;
		private readonly Dictionary<string, Stack<string>> variables = new Dictionary<string, Stack<string>>();
		private int variableCounter;
		private DataRow2 settings;

		/// <summary>The writer for a format: "aspx", "jsp", or the default writer for anything else.</summary>
		public static CodeBuilder Create(string format)
		{
			if (format != null && format.Equals("aspx", StringComparison.OrdinalIgnoreCase))
				return new AspxCodeBuilder();
			if (format != null && format.Equals("jsp", StringComparison.OrdinalIgnoreCase))
				return new JspCodeBuilder();
			return new DefaultCodeBuilder();
		}

		/// <summary>The class name for a script path: its file name without extension, as an identifier.</summary>
		public static string GetClassName(string path)
		{
			string name = Path.GetFileNameWithoutExtension(path ?? "");
			return ToIdentifier(name);
		}

		/// <summary>The namespace of a script's class, built from the script's directory.</summary>
		public static string GetDefaultNamespace(string path)
		{
			return BuildNamespace(path, false);
		}

		/// <summary>
		/// "MelmeTro.Scripts" followed by the name of the script's directory; lower case when
		/// written as a package name.
		/// </summary>
		public static string BuildNamespace(string path, bool package)
		{
			string result = "MelmeTro.Scripts";
			string directory = null;
			try
			{
				directory = Path.GetFileName(Path.GetDirectoryName(path ?? ""));
			}
			catch (ArgumentException)
			{
			}
			if (!string.IsNullOrEmpty(directory))
				result = result + "." + ToIdentifier(directory);
			return package ? result.ToLowerInvariant() : result;
		}

		private static string ToIdentifier(string name)
		{
			StringBuilder identifier = new StringBuilder();
			foreach (char c in name)
				identifier.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
			if (identifier.Length == 0 || char.IsDigit(identifier[0]))
				identifier.Insert(0, '_');
			return identifier.ToString();
		}

		public void SetSettings(DataRow2 values)
		{
			settings = values;
		}

		public string GetSetting(string name, string defaultValue)
		{
			if (settings == null)
				return defaultValue;
			string value = settings.GetValue(name);
			return string.IsNullOrEmpty(value) ? defaultValue : value;
		}

		public bool GetBoolSetting(string name, bool defaultValue)
		{
			string value = GetSetting(name, null);
			if (value == null)
				return defaultValue;
			return value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("1") || value.Equals("yes", StringComparison.OrdinalIgnoreCase);
		}

		public void ThrowUnsupported(string keyword)
		{
			throw new MirorelException("mirorel:compile", "The keyword " + keyword + " is not supported when compiling to " + GetType().Name + ".");
		}

		// ---- text ----

		public CodeBuilder Write(string value)
		{
			if (lineStart)
			{
				text.Append('\t', indent);
				lineStart = false;
			}
			text.Append(value);
			return this;
		}

		public CodeBuilder NewLine()
		{
			text.Append("\r\n");
			lineStart = true;
			return this;
		}

		public CodeBuilder EndStatement()
		{
			return Write(";").NewLine();
		}

		public CodeBuilder IndentIn()
		{
			indent++;
			return this;
		}

		public CodeBuilder IndentOut()
		{
			if (indent > 0)
				indent--;
			return this;
		}

		/// <summary>Drops the last characters written.</summary>
		public CodeBuilder Truncate(int count)
		{
			text.Length = Math.Max(0, text.Length - count);
			return this;
		}

		public CodeBuilder WriteFormat(string format, string[] args)
		{
			return Write(string.Format(format, args));
		}

		public CodeBuilder Comment(string value)
		{
			return Write("// " + (value ?? "").Replace("\r", " ").Replace("\n", " "));
		}

		/// <summary>A comment naming the element and the line it was read from.</summary>
		public CodeBuilder CommentFormatted(ElementNode node)
		{
			if (node == null)
				return this;
			return Comment(node.GetFullName() + " (line " + node.StartLine + ")");
		}

		// ---- variables ----

		public string CurrentContextVariable()
		{
			return contextDepth == 0 ? ContextVariable : ContextVariable + contextDepth;
		}

		/// <summary>Starts a nested context variable and returns its name.</summary>
		public string NextContextVariable()
		{
			contextDepth++;
			return CurrentContextVariable();
		}

		public void ReleaseContextVariable()
		{
			if (contextDepth > 0)
				contextDepth--;
		}

		public CodeBuilder WriteCurrentVariable()
		{
			return Write(CurrentContextVariable());
		}

		/// <summary>A new, unused variable name for a base name; ResolveVariable returns it until released.</summary>
		public string NewVariableName(string baseName)
		{
			Stack<string> names;
			if (!variables.TryGetValue(baseName, out names))
			{
				names = new Stack<string>();
				variables[baseName] = names;
			}
			string name = baseName + (++variableCounter);
			names.Push(name);
			return name;
		}

		public string ResolveVariable(string baseName)
		{
			Stack<string> names;
			if (variables.TryGetValue(baseName, out names) && names.Count > 0)
				return names.Peek();
			return baseName;
		}

		public void ReleaseVariable(string baseName)
		{
			Stack<string> names;
			if (variables.TryGetValue(baseName, out names) && names.Count > 0)
				names.Pop();
		}

		/// <summary>
		/// Writes the declaration of a variable holding a new instance of the class (the caller ends
		/// the statement) and returns the variable's name.
		/// </summary>
		public string DeclareVariable(string className, object[] args)
		{
			string name = NewVariableName(char.ToLowerInvariant(className[0]) + className.Substring(1));
			Write(className).Write(" ").Write(name).Write(" = ");
			WriteConstructorCall(className, args);
			return name;
		}

		public CodeBuilder WriteStringLiteral(string value)
		{
			return Write(value == null ? "null" : Quote(value));
		}

		public CodeBuilder WriteConstructorCall(string className, string name, object[] args)
		{
			object[] all = new object[(args == null ? 0 : args.Length) + 1];
			all[0] = name;
			if (args != null)
				Array.Copy(args, 0, all, 1, args.Length);
			return WriteConstructorCall(className, all);
		}

		/// <summary>"new ClassName(args)", each argument written as a literal.</summary>
		public CodeBuilder WriteConstructorCall(string className, object[] args)
		{
			Write("new ").Write(className).Write("(");
			for (int index = 0; args != null && index < args.Length; index++)
			{
				if (index > 0)
					Write(", ");
				Write(ToLiteral(args[index]));
			}
			return Write(")");
		}

		private static string ToLiteral(object value)
		{
			if (value == null)
				return "null";
			if (value is bool)
				return (bool)value ? "true" : "false";
			if (value is int || value is long || value is short)
				return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
			if (value is string[])
			{
				string[] items = (string[])value;
				StringBuilder list = new StringBuilder("new String[] {");
				for (int index = 0; index < items.Length; index++)
					list.Append(index > 0 ? ", " : "").Append(ToLiteral(items[index]));
				return list.Append("}").ToString();
			}
			string s = value.ToString();
			// a call such as "getWorkingDirectory()" is written as code, not as text
			if (s.EndsWith("()") && s.Length > 2 && IsIdentifier(s.Substring(0, s.Length - 2)))
				return s;
			return Quote(s);
		}

		private static bool IsIdentifier(string s)
		{
			if (s.Length == 0 || !(char.IsLetter(s[0]) || s[0] == '_'))
				return false;
			foreach (char c in s)
			{
				if (!(char.IsLetterOrDigit(c) || c == '_'))
					return false;
			}
			return true;
		}

		private static string Quote(string s)
		{
			StringBuilder quoted = new StringBuilder("\"");
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': quoted.Append("\\\""); break;
					case '\\': quoted.Append("\\\\"); break;
					case '\n': quoted.Append("\\n"); break;
					case '\r': quoted.Append("\\r"); break;
					case '\t': quoted.Append("\\t"); break;
					default: quoted.Append(c); break;
				}
			}
			return quoted.Append('"').ToString();
		}

		public override string ToString()
		{
			return text.ToString();
		}
	}
}
