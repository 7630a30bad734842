namespace App.Messaging
{
	internal class ScriptException : MirorelException
	{
		private static string FormatLocation(ElementNode el)
		{
			string text = "";
			bool flag = el != null && el.Parser.ino != null;
			if (flag)
			{
				text = string.Concat(new object[]
				{
					"\n File: ",
					MirorelHelpers.GetFileName(el.Parser.ino),
					"\n Line: ",
					el.StartLine - el.Parser.ys
				});
			}
			return text;
		}

		internal ScriptException(string code, string message, ElementNode el) : base(code, message, ScriptException.FormatLocation(el))
		{
			bool flag = el != null && el.Parser != null;
			if (flag)
			{
				this.fileName = MirorelHelpers.GetFileName(el.Parser.ino);
				this.LineNumber = el.StartLine - el.Parser.ys;
			}
			this.elementNode = el;
		}

		internal int LineNumber;

		internal string fileName = "";

		internal ElementNode elementNode;
	}
}
