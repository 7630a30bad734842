namespace App.Messaging
{
	/// <summary>
	/// mirorel:unset: removes an attribute ("attr", which may name its item as "item.attr") from an
	/// item, by default the current one.
	/// </summary>
	internal sealed class UnsetStatement : IScriptBuilder
	{
		internal static KeywordMatcher Descriptor = new KeywordMatcher("unset", "mirorel:unset", "api:unset");

		private readonly ElementNode node;
		private readonly string tagName;
		private FormatString item;
		private FormatString attr;

		public UnsetStatement(ElementNode element)
		{
			node = element;
			tagName = Descriptor.GetNodeName(element);
			IReadable attributes = node.AttributeList.Iterator();
			while (attributes.HasValue())
			{
				AttributeNode attribute = (AttributeNode)attributes.GetValueObject();
				string name = attribute.GetName();
				if (StringHelper.EqualsIgnoreCase(name, "item"))
					item = new FormatString(attribute.GetValue(), node);
				else if (StringHelper.EqualsIgnoreCase(name, "attr"))
					attr = new FormatString(attribute.GetValue(), node);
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
			string itemName = item == null ? null : item.Evaluate(context);
			int dot = name.IndexOf('.');
			if (itemName == null && dot > 0)
			{
				itemName = name.Substring(0, dot);
				name = name.Substring(dot + 1);
			}
			DataRecord target = itemName == null ? context.GetCurrentItem() : context.LookupItem(itemName);
			if (target == null)
				throw new ScriptException(ToText(), "The item " + itemName + " does not exist.", node);
			target.ClearAttr(name);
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
			builder.Write("MIRORELUnsetKeyWord.Exec(");
			builder.WriteConstructorCall("MIRORELUnsetKeyWord", new object[] { ToText(), item, attr });
			builder.Write(", ").WriteCurrentVariable().Write(")").EndStatement();
		}
	}
}
