/*
 * Script error that adds the failing element's source file name and line to its details and also
 * keeps them as fields.
 */
namespace App.Messaging
{
	internal class ScriptException : MirorelException
	{
		/// <summary>
		/// The line is StartLine minus the parser's SourceOffset. Without a file name the details
		/// stay empty, although fileName and LineNumber are still set whenever a parser exists.
		/// </summary>
		private static string FormatLocation(ElementNode el)
		{
			string text = "";
			bool flag = el != null && el.Parser != null && el.Parser.FileName != null;
			if (flag)
			{
				text = string.Concat(new object[]
				{
					"\n File: ",
					MirorelHelpers.GetFileName(el.Parser.FileName),
					"\n Line: ",
					el.StartLine - el.Parser.SourceOffset
				});
			}
			return text;
		}

		internal ScriptException(string code, string message, ElementNode el) : base(code, message, ScriptException.FormatLocation(el))
		{
			bool flag = el != null && el.Parser != null;
			if (flag)
			{
				this.fileName = MirorelHelpers.GetFileName(el.Parser.FileName);
				this.LineNumber = el.StartLine - el.Parser.SourceOffset;
			}
			this.elementNode = el;
		}

		internal int LineNumber;

		internal string fileName = "";

		internal ElementNode elementNode;
	}
}
