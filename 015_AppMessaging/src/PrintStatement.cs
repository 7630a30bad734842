namespace App.Messaging
{
	/// <summary>
	/// Text of a script that is not a keyword (mirorel:print). Running it writes the text, with its
	/// formatters evaluated, to the response stream; a literal print gives its text as read.
	/// </summary>
	internal sealed class PrintStatement : IScriptBuilder
	{
		internal static KeywordMatcher PrintKeyword = new KeywordMatcher("print", "mirorel:print", "api:print");

		private readonly ElementNode node;
		private readonly string tagName;
		private FormatString content;
		public bool IsLiteral;

		public PrintStatement(ElementNode element)
		{
			node = element;
			tagName = PrintKeyword.GetNodeName(element);
		}

		/// <summary>Adds text read after the print was made.</summary>
		public void AppendText(string text)
		{
			node.TextContent.Append(text);
			content = null;
		}

		/// <summary>The text of the print; with a context and not literal, its formatters evaluated.</summary>
		public static string EvaluateContent(PrintStatement print, RequestContext context)
		{
			string text = print.node.GetText();
			if (print.IsLiteral || context == null)
				return text;
			if (print.content == null)
				print.content = new FormatString(text, print.node);
			return print.content.Evaluate(context);
		}

		public void Append(RequestContext context)
		{
			context.NotifyObserver();
			context.SetStatusCode(node.StartLine);
			string text = EvaluateContent(this, context);
			if (context.OutputStream == null || string.IsNullOrEmpty(text))
				return;
			try
			{
				context.OutputStream.WriteBytes(StringUtilities.GetUtf8Bytes(text));
			}
			catch (System.IO.IOException ex)
			{
				throw new ScriptException(ToText(), "Unable to write to the response. " + MailException.GetMessage(ex), node);
			}
		}

		public string ToText()
		{
			return tagName;
		}

		public void AppendClause(CodeBuilder builder)
		{
			if (!(builder is DefaultCodeBuilder))
			{
				builder.ThrowUnsupported(ToText());
				return;
			}
			builder.Write("MIRORELPrintKeyWord.Exec(");
			builder.WriteConstructorCall("MIRORELPrintKeyWord", new object[] { ToText(), node.GetText(), IsLiteral });
			builder.Write(", ").WriteCurrentVariable().Write(")").EndStatement();
		}
	}
}
