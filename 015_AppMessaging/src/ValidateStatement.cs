namespace App.Messaging
{
	/// <summary>
	/// mirorel:validate: fails with the description ("desc") when the input has no value for the
	/// attribute ("attr").
	/// </summary>
	internal sealed class ValidateStatement : IScriptBuilder
	{
		internal static KeywordMatcher Descriptor = new KeywordMatcher("validate", "mirorel:validate", "api:validate");

		private readonly ElementNode node;
		private readonly string tagName;
		private FormatString attr;
		private FormatString description;

		public ValidateStatement(ElementNode element)
		{
			node = element;
			tagName = Descriptor.GetNodeName(element);
			IReadable attributes = node.AttributeList.Iterator();
			while (attributes.HasValue())
			{
				AttributeNode attribute = (AttributeNode)attributes.GetValueObject();
				string name = attribute.GetName();
				if (StringHelper.EqualsIgnoreCase(name, "attr"))
					attr = new FormatString(attribute.GetValue(), node);
				else if (name.ToLower().StartsWith("desc"))
					description = new FormatString(attribute.GetValue(), node);
				else
					throw new ScriptException(ToText(), "Unknown attribute " + name + ".", node);
			}
			if (attr == null)
				throw new ScriptException(ToText(), "The attr parameter is required.", node);
		}

		public void Append(RequestContext context)
		{
			context.NotifyObserver();
			context.SetStatusCode(node.StartLine);
			string name = attr.Evaluate(context);
			DataRecord input = context.PeekInput();
			if (input == null || string.IsNullOrEmpty(input.Get(name)))
			{
				string message = description == null ? "" : description.Evaluate(context);
				if (message.Length == 0)
					message = "The attribute " + name + " is required.";
				throw new ScriptException(ToText(), message, node);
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
			builder.CommentFormatted(node).NewLine();
			builder.Write("MIRORELValidateKeyWord.Exec(");
			builder.WriteConstructorCall("MIRORELValidateKeyWord", new object[] { ToText(), attr, description });
			builder.Write(", ").WriteCurrentVariable().Write(")").EndStatement();
		}
	}
}
