namespace App.Messaging
{
	/// <summary>mirorel:throw: raises an error with a code, a description and details.</summary>
	internal sealed class ThrowStatement : IScriptBuilder
	{
		internal static KeywordMatcher Descriptor = new KeywordMatcher("throw", "mirorel:throw", "api:throw");

		private readonly ElementNode node;
		private readonly string tagName;
		private FormatString code;
		private FormatString description;
		private FormatString details;

		public ThrowStatement(ElementNode element)
		{
			node = element;
			tagName = Descriptor.GetNodeName(element);
			IReadable attributes = node.AttributeList.Iterator();
			while (attributes.HasValue())
			{
				AttributeNode attribute = (AttributeNode)attributes.GetValueObject();
				string name = attribute.GetName();
				if (StringHelper.EqualsIgnoreCase(name, "code"))
					code = new FormatString(attribute.GetValue(), node);
				else if (name.ToLower().StartsWith("desc"))
					description = new FormatString(attribute.GetValue(), node);
				else if (StringHelper.EqualsIgnoreCase(name, "details"))
					details = new FormatString(attribute.GetValue(), node);
				else
					throw new ScriptException(ToText(), "Unknown attribute " + name + ".", node);
			}
		}

		public void Append(RequestContext context)
		{
			context.NotifyObserver();
			context.SetStatusCode(node.StartLine);
			string errorCode = code == null ? ToText() : code.Evaluate(context);
			string message = description == null ? "" : description.Evaluate(context);
			if (details == null)
				throw new MirorelException(errorCode, message);
			throw new MirorelException(errorCode, message, details.Evaluate(context));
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
			builder.CommentFormatted(node).NewLine();
			builder.Write("MIRORELThrowKeyWord.Exec(");
			builder.WriteConstructorCall("MIRORELThrowKeyWord", new object[] { ToText(), code, description, details });
			builder.Write(", ").WriteCurrentVariable().Write(")").EndStatement();
		}
	}
}
