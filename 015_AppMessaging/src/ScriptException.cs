namespace App.Messaging
{
	internal class ScriptException : MirorelException
	{
		private static string FormatLocation(ElementNode el)
		{
			string text = "";
			bool flag = el != null && el.ily.ino != null;
			if (flag)
			{
				text = string.Concat(new object[]
				{
					"\n File: ",
					MirorelHelpers.GetFileName(el.ily.ino),
					"\n Line: ",
					el.V - el.ily.ys
				});
			}
			return text;
		}

		internal ScriptException(string code, string message, ElementNode el) : base(code, message, ScriptException.FormatLocation(el))
		{
			bool flag = el != null && el.ily != null;
			if (flag)
			{
				this.fileName = MirorelHelpers.GetFileName(el.ily.ino);
				this.LineNumber = el.V - el.ily.ys;
			}
			this.elementNode = el;
		}

		internal int LineNumber;

		internal string fileName = "";

		internal ElementNode elementNode;
	}
}
